/*
 * Exception carrying an error code, message, resource and request id. It can be built directly,
 * from any caught exception, or from an error XML reply. Message joins code and text with a CRLF.
 */
using System;

namespace LibS3 {
  public class S3Error : System.Exception {
    public enum S3Code {
      InvalidAccessKeyId,
      SignatureDoesNotMatch,
      AccessDenied,
      QuotaExceeded,
    }

    public string Code;
    public string S3Message;
    public string Resource;
    public string RequestId;

    public override string ToString() {
      return string.Format("S3 Error code:{0} message:{1}", Code, S3Message);
    }

    public override string Message { get { return string.Format("{0}\r\n{1}", Code, S3Message); } }

    /// <summary>
    /// Matches both the Canceled static instance and errors made from OperationCanceledException,
    /// since both use the code "Canceled".
    /// </summary>
    public bool IsCanceled { get { return Code == CANCEL_ERROR_CODE; } }

    internal S3Error(string code, string message, string resource, string requestId) {
      Code = code;
      S3Message = message;
      Resource = resource;
      RequestId = requestId;
    }

    /// <summary>
    /// An S3Error keeps its code and message but loses Resource and RequestId. A cancellation
    /// becomes "Canceled". Any other exception becomes "NetworkError" with the message of its
    /// innermost exception.
    /// </summary>
    internal S3Error(Exception exception) {
      string code = "";
      string message = "";

      var s3Error = exception as S3Error;
      if (s3Error != null) {
        code = s3Error.Code;
        message = s3Error.S3Message ;

      } else if (exception is OperationCanceledException) {
        code = CANCEL_ERROR_CODE;
        message = "Canceled";
      } else {
        code = NETWORK_ERROR_CODE;
        message = exception.Message;

        var innerException = exception.InnerException;
        while (innerException != null) {
          message = innerException.Message;
          innerException = innerException.InnerException;
        }
      }

      Code = code;
      S3Message = message;
      Resource = "";
      RequestId = "";
    }

    internal S3Error(S3XmlDocument xml) {
      try{
        var errorNode = xml.SelectSingleNode("/Error", true);
        var code = errorNode.SelectSingleNode("Code", true).InnerText;
        // Message and Resource may be missing and default to empty text, while Code and RequestId
        // are looked up as required.
        var message = errorNode.SelectSingleNode("Message", false)?.InnerText ?? "";
        var resource = errorNode.SelectSingleNode("Resource", false)?.InnerText ?? "";
        var requestId = errorNode.SelectSingleNode("RequestId", true).InnerText;

        Code = code;
        S3Message = message;
        Resource = resource;
        RequestId = requestId;
      }catch(Exception){
        var s3Error = InvalidXml;
        Code = s3Error.Code;
        S3Message = s3Error.S3Message;
        Resource = s3Error.Resource;
        RequestId = s3Error.RequestId;
      }
    }

    /// <summary>
    /// Each access builds a new instance, so these can be thrown repeatedly without sharing state.
    /// </summary>
    public static S3Error Canceled { get { return new S3Error("Canceled", "Canceled.", "", ""); } }
    public static S3Error NotImplement { get { return new S3Error("NotImplement", "Not Implementation.", "", ""); } }
    public static S3Error InvalidResponse { get { return new S3Error("InvalidResponse", "Invalid response.", "", ""); } }
    public static S3Error InvalidXml { get { return new S3Error("InvalidXml", "Invalid XML.", "", ""); } }

    const string CANCEL_ERROR_CODE = "Canceled";
    const string NETWORK_ERROR_CODE = "NetworkError";
  }

  public static class S3Error_S3CodeExtensions {
    /// <summary>
    /// The "G" format gives the member name, such as "AccessDenied", for comparing with Code.
    /// </summary>
    public static string StringValue(this S3Error.S3Code code) {
      return code.ToString("G");
    }
  }
}
