/*
 * Deletes one object at a remote path in a bucket. Execute logs the start, calls the bucket's
 * Delete and keeps the returned request for Progress, Cancel and Cleanup. It then posts the
 * execution callback to the main dispatch queue. When the bucket reports back, the outcome is
 * logged and both completions run on the main queue, the constructor's one first.
 */
using System;

namespace fennerix
{
    class AmazonS3DeleteRequest : StorageLogHelper, StorageRequest
    {
        readonly StorageItem m_storageItem;
        readonly LibS3.S3Bucket m_s3Bucket;
        readonly string m_remotePath;

        LibS3.S3Request m_s3Request;

        readonly Action<AmazonS3DeleteRequest> m_execution;
        readonly Action<AmazonS3DeleteRequest, StorageError> m_completion;

        readonly string LOG = Constants.AMAZONS3_LOG_TITLE;

        public AmazonS3DeleteRequest(StorageItem storageItem, LibS3.S3Bucket s3Bucket, string remotePath, Action<AmazonS3DeleteRequest> execution, Action<AmazonS3DeleteRequest, StorageError> completion)
        {
            m_storageItem = storageItem;
            m_s3Bucket = s3Bucket;
            m_remotePath = remotePath;
            m_execution = execution ?? ((AmazonS3DeleteRequest request) => { });
            m_completion = completion ?? ((AmazonS3DeleteRequest request, StorageError error) => { });
        }

        public string DisplayName
        {
            get
            {
                // The shown name comes from the storage item's full path with its leading slash
                // removed, not from m_remotePath.
                var path = Path.RemoveFirstSlash(StorageItemUtil.FullPath(m_storageItem));
                return StringManager.Instance.Get(
                    StringID.storageDeleteRequest,
                    new Lib.StringMap { { "@TARGET", path } }
                );
            }
        }

        public double Progress
        {
            get
            {
                return m_s3Request?.Progress()?.Percent ?? 0;
            }
        }

        public void Execute(Action<StorageError> completion)
        {
            var log = rlog(LOG, "delete file", m_storageItem);

            m_s3Request = m_s3Bucket.Delete(m_remotePath, (LibS3.S3Request s3Request, LibS3.S3Error s3Error) => {
                clog(LOG, log, s3Error, m_storageItem);
                if (s3Error == null)
                {
                    DispatchQueue.Main.Async(() => {
                        // A null error tells both callbacks that the delete succeeded.
                        m_completion(this, null);
                        completion(null);
                    });
                }
                else
                {
                    // The error is converted once, so both callbacks receive the same StorageError
                    // instance.
                    var error = AmazonS3StorageItem.ToStorageError(s3Error);
                    DispatchQueue.Main.Async(() => {
                        m_completion(this, error);
                        completion(error);
                    });
                }
            });
            DispatchQueue.Main.Async(() => {
                m_execution(this);
            });
        }

        public void Cancel()
        {
            if (m_s3Request != null) { m_s3Request.Cancel(); }
        }

        public void Cleanup()
        {
            m_s3Request?.Cleanup();
        }
    }
}
