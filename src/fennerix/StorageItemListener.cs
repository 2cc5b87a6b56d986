/*
 * Change notifications from a StorageItem: its own status, and children appended, removed along
 * with the index they held, replaced, or closed together as a batch.
 */
using Lib;

namespace fennerix
{
	internal interface StorageItemListener
	{
		void StorageItemStatusChanged(StorageItem sender);
		void StorageItemChildAppended(StorageItem sender, StorageItem child);
		void StorageItemChildRemoved(StorageItem sender, StorageItem child, int oldIndex);
		void StorageItemChildReplaced(StorageItem sender, StorageItem oldItem, StorageItem newItem);
		void StorageItemChildClosed(StorageItem sender, StorageItem[] children);
	}
}
