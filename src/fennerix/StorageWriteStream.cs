/*
 * Target stream passed to StorageItem.Download: accepts Data writes and reports LastError.
 */
using Lib;

namespace fennerix
{
	internal interface StorageWriteStream
	{
		StorageError LastError { get; }

		void Write(Data data);
		void Close();
		void Cancel();
		void Cleanup();
	}
}
