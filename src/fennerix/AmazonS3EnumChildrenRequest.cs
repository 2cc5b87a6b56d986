/*
 * Lists the children of an S3 storage item by delegating to the item's own EnumChildren, passing
 * this request along, and keeps the returned request for Cancel and Cleanup. Progress is all or
 * nothing: 0 until the result arrives, then 100. The caller's completion is called directly from
 * the enumeration callback, with no post to the main dispatch queue.
 */
using System;

namespace fennerix
{
    class AmazonS3EnumChildrenRequest : StorageLogHelper, StorageRequest
    {
        readonly AmazonS3StorageItem m_storageItem;

        LibS3.S3Request m_request;
        bool m_completed;

        readonly string LOG = Constants.AMAZONS3_LOG_TITLE;

        public AmazonS3EnumChildrenRequest(AmazonS3StorageItem storageItem)
        {
            m_storageItem = storageItem;
        }

        public string DisplayName
        {
            get
            {
                return StringManager.Instance.Get(
                    StringID.storageEnumChildrenRequest,
                    new Lib.StringMap { { "@TARGET", m_storageItem.DisplayName } }
                    );
            }
        }

        public double Progress
        {
            get
            {
                return m_completed ? 100.0 : 0.0;
            }
        }

        public void Execute(Action<StorageError> completion)
        {
            var log = rlog(LOG, "enum children", m_storageItem);

            m_request = m_storageItem.EnumChildren(this, (storageError) => {
                clog(LOG, log, storageError, m_storageItem);
                // Set before the completion runs, so Progress already reads 100 inside it.
                m_completed = true;
                completion(storageError);
            });
        }

        public void Cancel()
        {
            m_request?.Cancel();
        }

        public void Cleanup()
        {
            m_request?.Cleanup();
        }
    }
}
