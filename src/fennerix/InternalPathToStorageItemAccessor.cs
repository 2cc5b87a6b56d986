/*
 * Contract exposing all known accounts and the root storage item for a given account.
 */
namespace fennerix
{
	internal interface InternalPathToStorageItemAccessor
	{
		Account[] Accounts();
		StorageItem RootStorageItem(Account account);
	}
}
