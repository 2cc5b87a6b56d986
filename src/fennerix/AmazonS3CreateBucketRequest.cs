/*
 * Wraps one S3 bucket creation as a storage request that can report progress, be cancelled and be
 * cleaned up. Execute logs the start, calls CreateBucket on the client and keeps the returned
 * request, so Progress, Cancel and Cleanup act on it. Before Execute these do nothing and Progress
 * reads 0. When the client reports back, the outcome is logged and both callbacks run on the main
 * dispatch queue. The constructor's callback runs first, with the new bucket or null on error. The
 * caller's callback follows, with null or the converted StorageError.
 */
using System;

namespace fennerix
{
    class AmazonS3CreateBucketRequest : StorageLogHelper, StorageRequest
    {
        readonly AmazonS3StorageItem m_storageItem;
        readonly LibS3.S3 m_s3;
        readonly string m_bucketName;
        readonly string m_bucketRegionName;
        readonly Action<AmazonS3CreateBucketRequest, LibS3.S3Bucket> m_completion;

        LibS3.S3Request m_s3Request;

        readonly string LOG = Constants.AMAZONS3_LOG_TITLE;

        public AmazonS3CreateBucketRequest(AmazonS3StorageItem storageItem, LibS3.S3 s3, string bucketName, string bucketRegionName, Action<AmazonS3CreateBucketRequest, LibS3.S3Bucket> completion)
        {
            m_storageItem = storageItem;
            m_s3 = s3;
            m_bucketName = bucketName;
            m_bucketRegionName = bucketRegionName;
            // A null completion becomes a no-op, so the callbacks in Execute can be invoked
            // without null checks.
            m_completion = completion ?? ((AmazonS3CreateBucketRequest request, LibS3.S3Bucket bucket) => { });
        }

        public string DisplayName
        {
            get
            {
                return StringManager.Instance.Get(
                        StringID.storageCreateFolderRequest,
                        new Lib.StringMap { { "@SRC", m_bucketName } }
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
            // The fallback name only feeds the log text; CreateBucket below receives the field
            // itself, unchanged.
            var bucketRegionName = m_bucketRegionName ?? "default-region";

            var log = rlog(LOG, "create bucket " + m_bucketName + "(" + bucketRegionName + ")", m_storageItem);

            m_s3Request = m_s3.CreateBucket(m_bucketName, m_bucketRegionName, (LibS3.S3Bucket s3Bucket, LibS3.S3Error s3Error) => {
                clog(LOG, log, s3Error, m_storageItem);
                if (s3Error == null)
                {
                    DispatchQueue.Main.Async(() => {
                        m_completion(this, s3Bucket);
                        completion(null);
                    });
                }
                else
                {
                    var error = AmazonS3StorageItem.ToStorageError(s3Error);
                    DispatchQueue.Main.Async(() => {
                        m_completion(this, null);
                        completion(error);
                    });
                }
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
