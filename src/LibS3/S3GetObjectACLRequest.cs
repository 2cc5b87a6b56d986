/*
 * Reads an object's access control list. It GETs the object path with the "acl" query, parses the
 * AccessControlPolicy reply into an owner and an array of grants, and returns them as an S3ACL.
 * Each Grant node goes through XmlToGrant, which takes the grantee from XmlToGrantee and the
 * permission from ToPermission.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Lib;

namespace LibS3 {
  public class S3GetObjectACLRequest : S3Request {
    public S3GetObjectACLRequest(S3Info s3Info) : base(s3Info) { }

    /// <summary>
    /// Owner and AccessControlList are required; a DisplayName the server leaves out gives null.
    /// An unknown grantee type, permission or group URI fails the whole read with InvalidXml
    /// rather than dropping the grant.
    /// </summary>
    public async Task<S3ACL> Request(string bucketName, string regionName, string remotePath) {
      // The "acl" query has no value; it selects the ACL subresource of the object instead of its
      // content.
      var path = BuildPath(bucketName, remotePath, new StringMap() { { "acl", null } });

      var response = await RequestRest("GET", regionName, path, null, null, true, null);
      var xmlBody = ToXml(response.Body);
      var xmlAcl = xmlBody.SelectSingleNode("/AccessControlPolicy", true);

      var xmlOwner = xmlAcl.SelectSingleNode("Owner", true);
      var xmlAclList = xmlAcl.SelectSingleNode("AccessControlList", true);

      var grants = new List<ACL.Grant>();
      // Grants keep the order in which they appear in the reply.
      foreach(S3XmlNode xmlGrant in xmlAclList.SelectNodes("Grant")){
        grants.Add(XmlToGrant(xmlGrant));
      }

      return new S3ACL(
            new ACL.Owner(xmlOwner.SelectSingleNode("ID", true).InnerText,
                          xmlOwner.SelectSingleNode("DisplayName", false)?.InnerText),
            grants.ToArray());
    }

    /// <summary>
    /// A grant needs both a Grantee and a Permission node, and the permission text is turned into
    /// an enum value only after the grantee has been read.
    /// </summary>
    ACL.Grant XmlToGrant(S3XmlNode xmlGrant) {
      var grantee = XmlToGrantee(xmlGrant);
      var permissionStr = xmlGrant.SelectSingleNode("Permission", true).InnerText;
      var permission = ToPermission(permissionStr);
      if (permission.HasValue == false) {
        throw S3Error.InvalidXml;
      }

      return new ACL.Grant(grantee, permission.Value);
    }

    ACL.Grantee XmlToGrantee(S3XmlNode xmlGrant) {
      var xmlGrantee = xmlGrant.SelectSingleNode("Grantee", true);
      // The xsi:type attribute decides which grantee fields are read: ID and optional DisplayName
      // for a user, EmailAddress for an e-mail grantee, URI for a group.
      var type = xmlGrantee.Attribute("xsi:type");
      if (type == null) {
        throw S3Error.InvalidXml;
      }

      // Types are matched by exact, case-sensitive comparison with each enum member's StringValue,
      // checked in the order user, e-mail, group.
      if (type == LibS3.ACL.GranteeTypeExtensions.StringValue(LibS3.ACL.GranteeType.User)) {
        return new ACL.GranteeUser(xmlGrantee.SelectSingleNode("ID", true).InnerText,
                                   xmlGrantee.SelectSingleNode("DisplayName", false)?.InnerText);
      }
      if (type == LibS3.ACL.GranteeTypeExtensions.StringValue(LibS3.ACL.GranteeType.EMail)) {
        return new ACL.GranteeEMail(xmlGrantee.SelectSingleNode("EmailAddress", true).InnerText);
      }
      if (type == LibS3.ACL.GranteeTypeExtensions.StringValue(LibS3.ACL.GranteeType.Group)) {
        var uri = xmlGrantee.SelectSingleNode("URI", true).InnerText;
        var groupType = ToGranteeGroupType(uri);
        if (groupType.HasValue == false) {
          throw S3Error.InvalidXml;
        }
        return new ACL.GranteeGroup(groupType.Value);
      }
      throw S3Error.InvalidXml;
    }

    /// <summary>
    /// Tries each of the five permissions in turn and returns null when none matches, leaving the
    /// caller to raise the error.
    /// </summary>
    LibS3.ACL.Permission? ToPermission(string value) {
      if (value == LibS3.ACL.PermissionExtensions.StringValue(LibS3.ACL.Permission.FullControl)) {
        return LibS3.ACL.Permission.FullControl;
      }
      if (value == LibS3.ACL.PermissionExtensions.StringValue(LibS3.ACL.Permission.Write)) {
        return LibS3.ACL.Permission.Write;
      }
      if (value == LibS3.ACL.PermissionExtensions.StringValue(LibS3.ACL.Permission.WriteACP)) {
        return LibS3.ACL.Permission.WriteACP;
      }
      if (value == LibS3.ACL.PermissionExtensions.StringValue(LibS3.ACL.Permission.Read)) {
        return LibS3.ACL.Permission.Read;
      }
      if (value == LibS3.ACL.PermissionExtensions.StringValue(LibS3.ACL.Permission.ReadACP)) {
        return LibS3.ACL.Permission.ReadACP;
      }
      return null;
    }

    /// <summary>
    /// Compares the URI with the StringValue of the three group types; a URI naming any other group
    /// gives null.
    /// </summary>
    LibS3.ACL.GranteeGroupType? ToGranteeGroupType(string uri) {
      if (uri == LibS3.ACL.GranteeGroupTypeExtensions.StringValue(LibS3.ACL.GranteeGroupType.AuthenticatedUsers)) {
        return LibS3.ACL.GranteeGroupType.AuthenticatedUsers;
      }
      if (uri == LibS3.ACL.GranteeGroupTypeExtensions.StringValue(LibS3.ACL.GranteeGroupType.AllUsers)) {
        return LibS3.ACL.GranteeGroupType.AllUsers;
      }
      if (uri == LibS3.ACL.GranteeGroupTypeExtensions.StringValue(LibS3.ACL.GranteeGroupType.LogDelivery)) {
        return LibS3.ACL.GranteeGroupType.LogDelivery;
      }
      return null;
    }
  }
}
