/*
 * Per-account lookups a storage form asks its owner for: root item, request queue and window
 * state, plus showing file information.
 */
namespace fennerix
{
	internal interface StorageFormAccessor
	{
		StorageItem RootStorageItem(Account account);
		StorageRequestQueue StorageRequestQueue(Account account);
		StorageFormState WindowState(Account account);
		void FileInformation(StorageItem storageItem, Account account);
	}
}
