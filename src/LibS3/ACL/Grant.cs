/*
 * Pairs a grantee with one permission; neither can change after construction.
 */
namespace LibS3.ACL {
	public class Grant {
		public readonly Grantee Grantee;
		public readonly Permission Permission;

		public Grant(Grantee grantee, Permission permission) {
			Grantee = grantee;
			Permission = permission;
		}
	}
}
