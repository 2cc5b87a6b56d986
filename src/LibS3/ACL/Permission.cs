/*
 * Enumerates five access permissions; Write and Read each have an ACP counterpart.
 */
namespace LibS3.ACL {
	public enum Permission {
		FullControl,
		Write,
		WriteACP,
		Read,
		ReadACP
	}
}
