/*
 * Writes an object's access control list. Request builds an AccessControlPolicy XML body from the
 * owner and each grant, joins its lines with newlines and PUTs it to the object path with the
 * "acl" subresource. GrantsToXML, GrantToXML and GranteeToXML turn the grants into lines, one
 * Grant element per grant in array order, with each grantee written according to its type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Lib;
using LibS3.ACL;


namespace LibS3 {
  /// <summary>
  /// S3.オブジェクトのアクセス制御情報をセットする
  /// </summary>
  class S3PutObjectACLRequest : S3Request {
    public S3PutObjectACLRequest(S3Info s3Info)
    : base(s3Info) {
    }

    /// <summary>
    /// オブジェクトのACLを設定する
    /// </summary>
    /// <param name="bucketName">バケット名</param>
    /// <param name="regionName">リージョン名(nullの場合、S3Infoのデフォルト）</param>
    /// <param name="acl">ACL情報</param>
    /// <param name="remotePath">リモートパス名</param>
    public async Task Request(string bucketName, string regionName, string remotePath, S3ACL acl) {
      StringList xml = new StringList();
      xml.Add("<AccessControlPolicy>");
      xml.Add(" <Owner>");
      // Display names and e-mail addresses are XML-escaped; a missing display name gives an
      // empty element.
      xml.Add("  <ID>" + acl.Owner.ID + "</ID>");
      xml.Add("  <DisplayName>" + S3XML.Escape(acl.Owner.DisplayName ?? "") + "</DisplayName>");
      xml.Add(" </Owner>");
      xml.Add(" <AccessControlList>");
      xml.AddRange(GrantsToXML(acl.Grants));
      xml.Add(" </AccessControlList>");
      xml.Add("</AccessControlPolicy>");

      // A null value makes BuildPath write the bare key, so the path ends in "?acl".
      var q = new StringMap() { { "acl", null } };
      string path = BuildPath(bucketName, remotePath, q);
      Data body = new Data(string.Join("\n", xml));
      var headers = new StringMap() {
        { "Content-Type", "application/xml" }
      };
      // No XML reply is required, so any 2xx status counts as success.
      await RequestRest("PUT", regionName, path, body, headers, false);
    }

    /// <summary>乗せるXMLを作る</summary>
    /// <param name="grants">パーミッション情報</param>
    /// <returns>XML文字列の集合</returns>
    private StringList GrantsToXML(ACL.Grant[] grants) {
      var xml = new StringList();
      foreach (var g in grants) {
        xml.AddRange(GrantToXML(g));
      }
      return xml;
    }

    /// <summary>乗せるXMLを作る</summary>
    /// <param name="grant">パーミッション情報</param>
    /// <returns>XML文字列の集合</returns>
    private StringList GrantToXML(ACL.Grant grant) {
      // The grantee type's string goes into xsi:type, which is how S3 tells a user, an e-mail
      // address and a group apart.
      string granteeTypeStr = grant.Grantee.Type.StringValue();
      string xsi = "http://www.w3.org/2001/XMLSchema-instance";
      var xml = new StringList();
      xml.Add(" <Grant>");
      xml.Add("  <Grantee xmlns:xsi=\"" + xsi + "\" xsi:type=\"" + granteeTypeStr + "\">");
      xml.Add(GranteeToXML(grant.Grantee));
      xml.Add("  </Grantee>");
      xml.Add("  <Permission>" + grant.Permission.StringValue() + "</Permission>");
      xml.Add(" </Grant>");
      return xml;
    }

    /// <summary>乗せるXMLを作る</summary>
    /// <param name="grantee">パーミッション情報</param>
    /// <returns>XML文字列</returns>
    private string GranteeToXML(ACL.Grantee grantee) {
      // A user gives its ID and escaped display name, an e-mail grantee its escaped address, and a
      // group its URI string; any other type leaves an empty line inside the Grantee element.
      switch (grantee.Type) {
        case ACL.GranteeType.User:
          ACL.GranteeUser user = grantee.AsUser();
          return "   <ID>" + user.ID + "</ID> <DisplayName>" + S3XML.Escape(user.DisplayName ?? "") + "</DisplayName>";
        case ACL.GranteeType.EMail:
          ACL.GranteeEMail email = grantee.AsEMail();
          return "   <EmailAddress>" + S3XML.Escape(email.EMail) + "</EmailAddress>";
        case ACL.GranteeType.Group:
          ACL.GranteeGroup group = grantee.AsGroup();
          return "   <URI>" + group.Group.StringValue() + "</URI>";
        default:
          return "";
      };
    }
  }
}
