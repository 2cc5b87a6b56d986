/*
 * Contract for a view that shows a StorageItem's contents: selection, sort order, refresh,
 * clipboard copy, cut and paste, and saving and restoring a StorageViewState.
 */
using System.Collections.Generic;
using System.Windows.Forms;

namespace fennerix
{
	internal interface StorageView
	{
		void Set(StorageItem storageItem);
		void SelectAll();
		void Select(StorageItem storageItem);
		void SortOrder(StorageViewSortOrder order);

		List<StorageItem> TargetStorageItems();
		void Refresh();

		StorageViewState SaveState();
		void RestoreState(StorageViewState state);

		void CopyToClipboard();
		void CutToClipboard();
		void PasteFromClipboard();
	}
}
