/*
 * Creates a folder at a remote path inside an existing bucket through the bucket's CreateDirectory
 * call. Execute starts the call and stores the returned request for Progress, Cancel and Cleanup.
 * Only then does it post the execution callback to the main dispatch queue, so that callback sees
 * a request already in flight. The S3 result is logged and handed to the main queue. There the
 * constructor's completion runs before the caller's completion, which gets null on success or the
 * converted StorageError.
 */
using System;

namespace fennerix
{
    /// <summary>
    /// Creates one folder in a bucket; the execution callback reports the start and the completion
    /// callback reports true, or null on failure.
    /// </summary>
    class AmazonS3CreateFolderRequest : StorageLogHelper, StorageRequest
    {
        readonly StorageItem m_storageItem;
        readonly LibS3.S3Bucket m_s3Bucket;
        readonly string m_remotePath;

        LibS3.S3Request m_s3Request;

        Action<AmazonS3CreateFolderRequest> m_execution;
        Action<AmazonS3CreateFolderRequest, bool?> m_completion;

        readonly string LOG = Constants.AMAZONS3_LOG_TITLE;

        public AmazonS3CreateFolderRequest(StorageItem storageItem, LibS3.S3Bucket s3Bucket, string remotePath, Action<AmazonS3CreateFolderRequest> execution, Action<AmazonS3CreateFolderRequest, bool?> completion)
        {
            m_storageItem = storageItem;
            m_s3Bucket = s3Bucket;
            m_remotePath = remotePath;
            // Both callbacks default to no-ops when null, so Execute can invoke them
            // unconditionally.
            m_execution = execution ?? ((AmazonS3CreateFolderRequest request) => { });
            m_completion = completion ?? ((AmazonS3CreateFolderRequest request, bool? result) => { });
        }

        public string DisplayName
        {
            get
            {
                return StringManager.Instance.Get(
                        StringID.storageCreateFolderRequest,
                        new Lib.StringMap { { "@SRC", m_remotePath } }
                    );
            }
        }

        public double Progress
        {
            get
            {
                // Reads 0 until Execute has stored a request, and also while the request reports
                // no progress.
                return m_s3Request?.Progress()?.Percent ?? 0;
            }
        }

        public void Execute(Action<StorageError> completion)
        {
            var log = rlog(LOG, "create folder " + Path.Last(m_remotePath, 1) + ")", m_storageItem);
            m_s3Request = m_s3Bucket.CreateDirectory(m_remotePath, (LibS3.S3Request s3Request, LibS3.S3Error s3Error) => {
                clog(LOG, log, s3Error, m_storageItem);
                if (s3Error == null) {
                    DispatchQueue.Main.Async(() => {
                        m_completion(this, true);
                        completion(null);
                    });
                } else {
                    DispatchQueue.Main.Async(() => {
                        m_completion(this, null);
                        // The library error is converted inside the queued block, so the
                        // conversion runs on the main queue.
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
