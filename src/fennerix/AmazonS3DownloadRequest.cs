/*
 * Downloads one object from a bucket into a StorageWriteStream. A private proxy adapts that stream
 * to the library's download-stream interface and forwards each received chunk to it. Execute
 * starts the bucket's Download, keeps the request for Progress, Cancel and Cleanup, and posts the
 * execution callback to the main dispatch queue. When the download ends, the library callback
 * closes the stream on success or cancels it on failure. It then clears the field, and both
 * completions run on the main queue.
 */
using System;

namespace fennerix
{
    class AmazonS3DownloadRequest : StorageLogHelper, StorageRequest
    {
        readonly StorageItem m_storageItem;
        readonly LibS3.S3Bucket m_s3Bucket;
        readonly string m_remotePath;
        /// <summary>
        /// Not readonly, because it is set to null once the download has finished, marking the
        /// stream as already closed or cancelled.
        /// </summary>
        StorageWriteStream m_stream;
        readonly string m_streamName;

        LibS3.S3Request m_s3Request;

        Action<AmazonS3DownloadRequest> m_execution;
        Action<AmazonS3DownloadRequest, StorageError> m_completion;

        readonly string LOG = Constants.AMAZONS3_LOG_TITLE;

        public AmazonS3DownloadRequest(StorageItem storageItem, LibS3.S3Bucket s3Bucket, string remotePath, StorageWriteStream stream, string streamName, Action<AmazonS3DownloadRequest> execution, Action<AmazonS3DownloadRequest, StorageError> completion)
        {
            m_storageItem = storageItem;
            m_s3Bucket = s3Bucket;
            m_remotePath = remotePath;
            m_stream = stream;
            m_streamName = streamName;
            m_execution = execution ?? ((AmazonS3DownloadRequest request) => { });
            m_completion = completion ?? ((AmazonS3DownloadRequest request, StorageError error) => { });
        }

        public string DisplayName
        {
            get
            {
                return StringManager.Instance.Get(
                    StringID.storageDownloadRequest,
                    new Lib.StringMap { { "@SRC", m_remotePath }, { "@DST", m_streamName } }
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
            var log = rlog(LOG, "download file", m_storageItem);

            m_s3Request = m_s3Bucket.Download(m_remotePath, new S3DownloadStreamProxy(m_stream), (LibS3.S3Request s3Request, LibS3.S3Error s3Error) => {
                clog(LOG, log, s3Error, m_storageItem);
                if (s3Error == null)
                {
                    // Closed in the library callback before the completions are queued; clearing
                    // the field keeps Cleanup from reaching this stream again.
                    m_stream.Close();
                    m_stream = null;
                    DispatchQueue.Main.Async(() => {
                        m_completion(this, null);
                        completion(null);
                    });
                }
                else
                {
                    // On failure the stream is cancelled instead of closed, then cleared in the
                    // same way.
                    m_stream.Cancel();
                    m_stream = null;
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
            if (m_s3Request != null)
            {
                m_s3Request.Cancel();
            }
        }

        public void Cleanup()
        {
            m_s3Request?.Cleanup();
            // The stream is cleaned up here only if no download result ever arrived, since both
            // result paths set the field to null.
            m_stream?.Cleanup();
        }

        private class S3DownloadStreamProxy : LibS3.S3DownloadStream
        {
            readonly StorageWriteStream m_stream;

            public S3DownloadStreamProxy(StorageWriteStream stream)
            {
                m_stream = stream;
            }

            /// <summary>
            /// Each chunk the library delivers is passed straight to the wrapped stream.
            /// </summary>
            public void Write(Lib.Data data)
            {
                m_stream.Write(data);
            }
        }
    }
}
