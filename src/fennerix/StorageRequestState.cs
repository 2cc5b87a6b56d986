/*
 * Request states as an enum: Waiting, Processing, Completed, Failed or Canceled.
 */
using Lib;

namespace fennerix
{
	internal enum StorageRequestState
	{
		Waiting,
		Processing,
		Completed,
		Failed,
		Canceled
	}
}
