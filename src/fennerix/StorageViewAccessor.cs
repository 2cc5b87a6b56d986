/*
 * Operations a StorageView passes to its owner: downloading items to a local folder, copying or
 * moving local paths into a storage item, confirming removal and deleting items, going up a
 * folder, supplying the context menu, queueing requests and updating controls.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace fennerix
{
	internal interface StorageViewAccessor
	{
		void Download(List<StorageItem> storageItems, string folderPath, bool moves);
		void Copy(string[] localPaths, StorageItem storageItem);
		void Move(string[] localPaths, StorageItem storageItem);
		void CopyOrMove(string[] froms, StorageItem to, bool moves);
		void ConfirmRemove(List<StorageItem> storageItems, Action<bool> completion);
		void Delete(List<StorageItem> storageItems);
		void UpFolder();

		ContextMenu ContextMenu(StorageView sender);

		void AddRequestQueue(StorageRequest request);

		void UpdateControls(StorageView sender);
	}
}
