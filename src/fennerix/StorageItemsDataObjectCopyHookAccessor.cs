/*
 * Single callback taking storage items, a destination folder path and a moves flag for download.
 */
using System.Collections.Generic;

namespace fennerix
{
	internal interface StorageItemsDataObjectCopyHookAccessor
	{
		void Download(List<StorageItem> storageItems, string folderPath, bool moves);
	}
}
