/*
 * Deletes a whole bucket through the S3 client rather than through the bucket object, identifying
 * it by the bucket's name and region. Execute logs the start and keeps the returned request for
 * Progress, Cancel and Cleanup. It posts the execution callback to the main dispatch queue after
 * the call has been started. When the client replies, the outcome is logged. On the main queue the
 * constructor's completion then gets true or false, before the caller's completion gets null or
 * the converted StorageError.
 */
using System;

namespace fennerix
{
    class AmazonS3DeleteBucketRequest : StorageLogHelper, StorageRequest
    {
        readonly StorageItem m_storageItem;
        readonly LibS3.S3 m_s3;
        readonly LibS3.S3Bucket m_s3Bucket;

        LibS3.S3Request m_s3Request;

        Action<AmazonS3DeleteBucketRequest> m_execution;
        /// <summary>
        /// The result flag is a plain bool, so failure is reported as false, never null.
        /// </summary>
        Action<AmazonS3DeleteBucketRequest, bool> m_completion;

        readonly string LOG = Constants.AMAZONS3_LOG_TITLE;

        public AmazonS3DeleteBucketRequest(StorageItem storageItem, LibS3.S3 s3, LibS3.S3Bucket s3Bucket, Action<AmazonS3DeleteBucketRequest> execution, Action<AmazonS3DeleteBucketRequest, bool> completion)
        {
            m_storageItem = storageItem;
            m_s3 = s3;
            m_s3Bucket = s3Bucket;
            m_execution = execution ?? ((AmazonS3DeleteBucketRequest request) => { });
            m_completion = completion ?? ((AmazonS3DeleteBucketRequest request, bool result) => { });
        }

        public string DisplayName
        {
            get
            {
                // The bucket name is read from the bucket object each time this text is built.
                return StringManager.Instance.Get(
                    StringID.storageDeleteRequest,
                   new Lib.StringMap { { "@TARGET", m_s3Bucket.Name() } }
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
            var log = rlog(LOG, "delete bucket " + m_s3Bucket.Name() + "(" + m_s3Bucket.RegionName() + ")", m_storageItem);

            // The start message also goes to the debug logger, in addition to the rlog call.
            logger.D(log);

            m_s3Request = m_s3.DeleteBucket(m_s3Bucket.Name(), m_s3Bucket.RegionName(), (LibS3.S3Error s3Error) => {
                clog(LOG, log, s3Error, m_storageItem);
                if (s3Error == null)
                {
                    DispatchQueue.Main.Async(() => {
                        m_completion(this, true);
                        completion(null);
                    });
                }
                else
                {
                    DispatchQueue.Main.Async(() => {
                        m_completion(this, false);
                        completion(AmazonS3StorageItem.ToStorageError(s3Error));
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
