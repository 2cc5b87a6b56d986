/*
 * Models the three kinds of ACL grantee as subclasses of Grantee, each reporting its kind through
 * a fixed Type, so callers can switch on it and then cast with the matching As method. The
 * extension classes turn a grantee kind or a group into the string S3's ACL XML uses for it.
 */
namespace LibS3.ACL {
	public enum GranteeType {
		User,
		EMail,
		Group
	}

	public enum GranteeGroupType {
		AuthenticatedUsers,
		AllUsers,
		LogDelivery
	}

	/// <summary>
	/// Type tells which kind this is; the As... method of the other kinds gives null.
	/// </summary>
	public abstract class Grantee {
		public abstract GranteeType Type { get; }

		public GranteeUser AsUser() { return this as GranteeUser; }
		public GranteeEMail AsEMail() { return this as GranteeEMail; }
		public GranteeGroup AsGroup() { return this as GranteeGroup; }
	}

	public class GranteeUser : Grantee {
		public readonly string ID;
		public readonly string DisplayName;

		public GranteeUser(string id, string displayName) {
			ID = id;
			DisplayName = displayName;
		}

		public override GranteeType Type { get { return GranteeType.User; } }
		/// <summary>
		/// string.Format prints a null field as empty, e.g. "user(id:abc, dn:)".
		/// </summary>
		public override string ToString() { return string.Format("user(id:{0}, dn:{1})", ID, DisplayName); }
	}

	public class GranteeEMail : Grantee {
		public readonly string EMail;

		public GranteeEMail(string email) {
			EMail = email;
		}

		public override GranteeType Type { get { return GranteeType.EMail; } }
		public override string ToString() { return string.Format("email({0})", EMail); }
	}

	public class GranteeGroup : Grantee {
		public readonly GranteeGroupType Group;

		public GranteeGroup(GranteeGroupType group) {
			Group = group;
		}

		public override GranteeType Type { get { return GranteeType.Group; } }
		/// <summary>
		/// The group prints by its enum name, as "group(AllUsers)".
		/// </summary>
		public override string ToString() { return string.Format("group({0})", Group); }
	}

	/// <summary>
	/// The xsi:type names of the grantee kinds in S3's ACL XML.
	/// </summary>
	public static class GranteeTypeExtensions {
		public static string StringValue(this GranteeType type) {
			switch (type) {
			case GranteeType.User: return "CanonicalUser";
			case GranteeType.EMail: return "AmazonCustomerByEmail";
			// The default branch serves Group and any value outside the enum.
			default: return "Group";
			}
		}
	}

	/// <summary>
	/// The group URIs of S3's ACL XML.
	/// </summary>
	public static class GranteeGroupTypeExtensions {
		public static string StringValue(this GranteeGroupType type) {
			switch (type) {
			case GranteeGroupType.AuthenticatedUsers: return "http://acs.amazonaws.com/groups/global/AuthenticatedUsers";
			case GranteeGroupType.AllUsers: return "http://acs.amazonaws.com/groups/global/AllUsers";
			// LogDelivery, and any value outside the enum, fall to this default.
			default: return "http://acs.amazonaws.com/groups/s3/LogDelivery";
			}
		}
	}
}
