/*
 * Source stream passed to StorageItem.Upload: reads Data by length, reports total Size, LastError
 * and its associated item.
 */
using Lib;

namespace fennerix
{
	internal interface StorageReadStream
	{
		StorageError LastError { get; }
		StorageItem AssociatedStorageItem { get; }

		long Size { get; }

		Data Read(int length);
		void Close();
		void Cancel();
		void Cleanup();
	}
}
