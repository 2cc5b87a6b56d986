/*
 * Two access levels for a storage item: Private or Public.
 */
namespace fennerix
{
	internal enum StoragePermission
	{
		Private,
		Public
	}
}
