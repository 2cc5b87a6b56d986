/*
 * Uploads a local stream to a path in one S3 bucket, adapting the stream to the S3 library's
 * upload interface through a small proxy. Execute starts the upload, keeps the returned S3 request
 * so Progress, Cancel and Cleanup can reach it, and queues the execution callback. When the upload
 * finishes, any S3 error is converted to a StorageError. Both the constructor completion and
 * Execute's completion then run on the main queue, with the response passed only on success.
 */
using System;


namespace fennerix
{
	using Lib;
	using LibS3;

	internal class AmazonS3UploadRequest : StorageLogHelper, StorageRequest
	{
		private readonly string LOG = Constants.AMAZONS3_LOG_TITLE;
		private readonly StorageItem m_storageItem;
		private readonly S3Bucket m_s3Bucket;
		private readonly StorageReadStream m_stream;
		private readonly string m_streamName;
		private readonly string m_remotePath;
		private S3Request m_s3Request;

		private readonly Action<AmazonS3UploadRequest> m_execution;
		private readonly Action<AmazonS3UploadRequest, S3UploadFileResponse?, StorageError> m_completion;

		public AmazonS3UploadRequest (StorageItem storageItem, S3Bucket s3Bucket, StorageReadStream stream, string streamName, string remotePath, Action<AmazonS3UploadRequest> execution, Action<AmazonS3UploadRequest, S3UploadFileResponse?, StorageError> completion)
		{
			m_storageItem = storageItem;
			m_s3Bucket = s3Bucket;
			m_stream = stream;
			m_streamName = streamName;
			m_remotePath = remotePath;

			m_execution = execution ?? ((request) => {});
			m_completion = completion ?? ((request, response, error) => {});
		}

		public string DisplayName {
			get {
				return StringManager.Instance.Get(StringID.storageUploadRequest,
										new StringMap{{ "@SRC", m_streamName }, { "@DST", m_remotePath }});
			}
		}

		public double Progress {
			get {
				// Reads 0 before Execute, or while the S3 request reports no progress.
				return m_s3Request?.Progress()?.Percent ?? 0;
			}
		}

		/// <summary>
		/// Passes Size and Read straight through to the wrapped StorageReadStream.
		/// </summary>
		private class S3UploadStreamProxy : S3UploadStream
		{
			private readonly StorageReadStream m_stream;
			public S3UploadStreamProxy(StorageReadStream stream)
			{
				m_stream = stream;
			}
			public long Size {
				get {
					return m_stream.Size;
				}
			}

			public Data Read (int size)
			{
				return m_stream.Read (size);
			}
		}

		public void Execute (Action<StorageError> completion)
		{
			var log = rlog (LOG, "upload file " + m_streamName, m_storageItem);
			m_s3Request = m_s3Bucket.Upload (new S3UploadStreamProxy (m_stream), m_remotePath, (s3Request, s3Response, s3Error) => {
				clog (LOG, log, s3Error, m_storageItem);
				if(s3Error == null) {
					DispatchQueue.Main.Async(() => {
						m_completion(this, s3Response, null);
						completion(null);
					});
				} else {
					var storageError = AmazonS3StorageItem.ToStorageError (s3Error);
					DispatchQueue.Main.Async(() => {
						m_completion(this, null, storageError);
						completion(storageError);
					});
				}
			});
			// Queued after the upload has been started, so m_s3Request is already set when the
			// callback runs.
			DispatchQueue.Main.Async (() => m_execution(this));
		}

		public void Cancel ()
		{
			if (m_s3Request != null) {
				m_s3Request.Cancel ();
			}
		}

		public void Cleanup ()
		{
			m_s3Request?.Cleanup ();
		}
	}
}
