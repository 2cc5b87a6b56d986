/*
 * Runnable operation with a display name and progress; Execute passes a StorageError to its
 * completion.
 */
using System;

namespace fennerix
{
	internal interface StorageRequest
	{
		string DisplayName { get; }
		double Progress { get; }

		void Execute(Action<StorageError> completion);
		void Cancel();
		void Cleanup();
	}
}
