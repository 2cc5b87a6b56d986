/*
 * Deletes a batch of keys in one call. It writes a Delete XML document listing each key, POSTs it
 * to the bucket with the "delete" query, and parses the DeleteResult reply into deleted keys and
 * per-key errors. It keeps that result, then throws if any key failed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Lib;

namespace LibS3 {
  public class S3DeleteMultipleRequest : S3Request {
    public S3DeleteMultipleRequest(S3Info s3Info) : base(s3Info) {}

    public S3DeleteMultipleRequest.DeleteResult Result { get { return m_deleteResult.Value; } }

    public async Task Request(string bucketName, string regionName, string[] keys) {
      // The document is built by string concatenation, with one Object element per key in the
      // order given.
      var deleteObjectXmlStr = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>";
      deleteObjectXmlStr += "<Delete>";
      foreach (var key in keys) {
        // Escaping keeps keys that hold XML special characters, such as '&' or '<', from breaking
        // the request document.
        var escapedKey = S3XML.Escape(key);
        deleteObjectXmlStr += "<Object><Key>" + escapedKey + "</Key></Object>";
      }
      deleteObjectXmlStr += "</Delete>";

      // The "delete" query parameter is given with no value and applied to the bucket root path.
      var resource = BuildPath(bucketName, "/", new StringMap() { { "delete", null } });
      var data = new Data(System.Text.Encoding.UTF8.GetBytes(deleteObjectXmlStr));
      var param = new StringMap() { { "Content-Type", "application/xml" } };

      var response = await RequestRest("POST", regionName, resource, data, param, false, null);
      var xmlbody = ToXml(response.Body);

      var deleteResult = XmlToDeleteResult(xmlbody);
      // Only the first per-key error is raised, but the full result is kept. Result is readable
      // once a reply has been read; before that it throws, because m_deleteResult is still null.
      m_deleteResult = deleteResult;
      if (deleteResult.Errors.Length > 0) {
        var error = deleteResult.Errors.First();
        throw new S3Error(error.Code, error.Message, "", "");
      }
    }

    /// <summary>
    /// Each Deleted entry contributes its Key, and each Error entry contributes Key, Code and
    /// Message, all looked up with the required flag set. A reply root with no children gives two
    /// empty arrays.
    /// </summary>
    S3DeleteMultipleRequest.DeleteResult XmlToDeleteResult(S3XmlDocument xml) {
      var deleteResultNode = xml.SelectSingleNode("/DeleteResult", true);
      var deletedNodes = deleteResultNode.SelectNodes("Deleted");
      var errorNodes = deleteResultNode.SelectNodes("Error");

      var deleteds = new StringList();
      foreach (S3XmlNode deletedNode in deletedNodes) {
        var key = deletedNode.SelectSingleNode("Key", true).InnerText;
        deleteds.Add(key);
      }

      var errors = new List<S3DeleteMultipleRequest.DeleteResult.Error>();
      foreach (S3XmlNode errorNode in errorNodes) {
        var key = errorNode.SelectSingleNode("Key", true).InnerText;
        var code = errorNode.SelectSingleNode("Code", true).InnerText;
        var message = errorNode.SelectSingleNode("Message", true).InnerText;
        errors.Add(new S3DeleteMultipleRequest.DeleteResult.Error(key, code, message));
      }

      return new S3DeleteMultipleRequest.DeleteResult(deleteds.ToArray(), errors.ToArray());
    }

    /// <summary>
    /// Holds the outcome of one batch: the keys the server confirmed as deleted, and one Error per
    /// key it refused.
    /// </summary>
    public struct DeleteResult {
      readonly public string[] Deleteds;
      readonly public Error[] Errors;
      public DeleteResult(string[] deleteds, Error[] errors) {
        Deleteds = deleteds;
        Errors = errors;
      }

      public struct Error {
        readonly public string Key;
        readonly public string Code;
        readonly public string Message;

        public Error(string key, string code, string message) {
          Key = key;
          Code = code;
          Message = message;
        }
      }
    }

    System.Nullable<DeleteResult> m_deleteResult;
  }
}
