/*
 * Client entry point for an S3 service that folds the connection settings into one S3Info and
 * hands it to every request and bucket it creates. Buckets, CreateBucket and DeleteBucket each
 * build a request, queue its asynchronous run through Execute, and report either a result or an
 * S3Error to the caller's completion callback. CreateBucket and DeleteBucket return their request
 * object before it has run. ExtractRegionNameFrom is a standalone helper that parses an AWS region
 * out of an endpoint host name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.ComponentModel;
using System.Net.Http;

namespace LibS3
{
	public class S3
	{
		/// <summary>
		/// Set once in the constructor and passed to every request and S3Bucket made here, so they
		/// all share the same credentials and endpoint.
		/// </summary>
		readonly S3Info m_s3Info;

		public S3(bool isCompatible, string accessKeyID, string secretAccessKey, bool? useSecure, string endPoint, string regionName, SignVersion signVersion)
		{
			if (!useSecure.HasValue) useSecure = true;
			var port = (int?)null;
			if (S3URL.IsValid(endPoint)) {
				var url = new S3URL(endPoint);
				endPoint = url.Host ?? "";
				port = url.Port;
				useSecure = url.Scheme != "http";
			}

			m_s3Info = new S3Info(isCompatible, accessKeyID, secretAccessKey, useSecure.Value, endPoint, port, regionName, signVersion);
		}

		public bool IsSecure { get { return m_s3Info.UseSecure; } }
		public bool IsCompatible { get { return m_s3Info.IsCompatible; } }
		public string EndPoint { get { return m_s3Info.EndPoint; } }
		/// <summary>
		/// The port of a full URL end point, null when none was given.
		/// </summary>
		public int? Port { get { return m_s3Info.Port; } }

		/// <summary>
		/// On AWS (not compatible), this sends one location request per bucket, one after another.
		/// A null location, or any compatible server, falls back to the configured region. An
		/// exception at any step sends only the error, not a partial list.
		/// </summary>
		public void Buckets(Action<S3Bucket[], S3Error> completion)
		{
			var useAmazonS3 = !m_s3Info.IsCompatible;
			var request = new S3ListBucketsRequest(m_s3Info);
			Execute(async () => {
				try {
					var bucketInfos = await request.Request();
					var buckets = new List<S3Bucket>();
					foreach (var bucketInfo in bucketInfos) {
						string bucketLocationName = null;
						if (useAmazonS3) {
							var bucketLocationRequest = new S3GetBucketLocationRequest(m_s3Info);
							bucketLocationName = await bucketLocationRequest.Request(bucketInfo.Name);
						}
						buckets.Add(new S3Bucket(m_s3Info, bucketInfo.Name, bucketLocationName ?? m_s3Info.RegionName));
					}
					completion(buckets.ToArray(), null);
				} catch (Exception e) {
					completion(null, new S3Error(e));
				}								
			});
		}

		/// <summary>
		/// The completion gets either the bucket or an error, never both.
		/// </summary>
		public S3Request CreateBucket(string bucketName, string bucketRegionName, Action<S3Bucket, S3Error> completion)
		{
			var request = new S3PutBucketRequest(m_s3Info);
			Execute(async () => {
				try {
					var bucket = await request.Request(bucketName, bucketRegionName);
					completion(bucket, null);
				} catch (Exception e) {
					completion(null, new S3Error(e));
				}								
			});
			return request;
		}

		public S3Request DeleteBucket(string bucketName, string bucketRegionName, Action<S3Error> completion)
		{
			var request = new S3DeleteBucketRequest(m_s3Info);
			Execute(async () => {
				try {
					await request.Request(bucketName, bucketRegionName);
					completion(null);
				} catch (Exception e) {
					completion(new S3Error(e));
				}								
			});
			return request;
		}

		public static string ExtractRegionNameFrom(string endPoint)
		{
			// get region name for url to S3 server.
			// ref. http://docs.aws.amazon.com/general/latest/gr/rande.html#s3_region
			// AWS S3 Endpoints table

			var regionName = "us-east-1";
			var httpTokenIndex = endPoint.IndexOf("https://");
			if (httpTokenIndex == 0) {
				endPoint = endPoint.Substring("https://".Length);
			} else {
				httpTokenIndex = endPoint.IndexOf("http://");
				if (httpTokenIndex == 0) {
					endPoint = endPoint.Substring("http://".Length);
				}
			}
			if (endPoint.Last() == '/') {
				endPoint = endPoint.Substring(0, endPoint.Length - 1);
			}

			// Prefixes checked in order: "s3-" and "s3." (but not "s3.dualstack") must start the
			// host, "s3.dualstack" may appear anywhere, so for "s3.dualstack.ap-south-1.amazonaws.com"
			// skip 13 then moves past "s3.dualstack" and its dot.
			var skip = 3;
			var regionStartIndex = endPoint.IndexOf("s3-");
			if (regionStartIndex != 0) {
				skip = 3;
				regionStartIndex = endPoint.IndexOf("s3.");
				if (regionStartIndex != 0 || endPoint.StartsWith("s3.dualstack")) {
					skip = 13;
					regionStartIndex = endPoint.IndexOf("s3.dualstack");
				}
			}
			if (regionStartIndex != -1) {
				var regionEndIndex = endPoint.IndexOf(".amazonaws.com");
				// This also rejects an empty region. For "s3.amazonaws.com" the start is 0 with
				// skip 3, the end is 2, and 3 < 2 fails, so the result stays "us-east-1".
				if (regionEndIndex != -1 && regionStartIndex + skip < regionEndIndex) {
					regionName = endPoint.Substring(regionStartIndex + skip, regionEndIndex - (regionStartIndex + skip));
				}
			}

			return regionName;
		}

		/// <summary>
		/// Returns before the action runs. The async lambdas passed here become async void, so the
		/// callers' own try/catch blocks are the only route that turns a failure into a completion
		/// call.
		/// </summary>
		void Execute(Action action)
		{
			// WARNING:
			// ここでは AsyncOperationManager を セットアップし
			// 具体的には AsyncOperationManager.SynchronizationContext を作成する.
			// 具体的には AsyncOperationManager.CreateOperation で SynchronizationContext を作成する
			// これが無いと Buckets, CreateBucket, DeleteBucket 内で await 実行したあとに
			// コンテキストに戻れなくなり、それ以降の処理が実行されなくなる.
			AsyncOperationManager.CreateOperation(null).Post((state) => { 
				action(); 
			}, null);
		}
	}
}
