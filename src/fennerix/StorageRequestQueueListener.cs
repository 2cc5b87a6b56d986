/*
 * Notified when a StorageRequestQueue it listens to is modified.
 */
namespace fennerix
{
	internal interface StorageRequestQueueListener
	{
		void StorageRequestQueueModified(StorageRequestQueue sender);
	}
}
