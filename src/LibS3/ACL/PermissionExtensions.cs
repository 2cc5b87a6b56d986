namespace LibS3.ACL {
	/// <summary>
	/// The permission names of S3's ACL XML.
	/// </summary>
	public static class PermissionExtensions {
		public static string StringValue(this Permission permission) {
			switch (permission) {
			case Permission.FullControl: return "FULL_CONTROL";
			case Permission.Write: return "WRITE";
			case Permission.WriteACP: return "WRITE_ACP";
			case Permission.Read: return "READ";
			default: return "READ_ACP";
			}
		}
	}
}
