using System;

namespace fennerix
{
	using Lib;

	/// <summary>
	/// Logs in to the storage service with a user ID and password. The reply carries the S3
	/// credentials and end point of the user's storage; a malformed reply is reported as a network
	/// error, a wrong ID or password as LoginFailed.
	/// </summary>
	internal class BriveliaLoginRequest : BriveliaRequest
	{
		public void Request(string userID, string password, Action<User, StorageError> completion)
		{
			// The password is masked in the log, and the request is logged without its parameters.
			var log = rlog (LOG, "login " + userID + " *****");
			var path = "/user/login.json";
			var url = BuildUrl (path, new StringMap{ {"user_id", userID}, {"password", password} });
			logger.D (LOG + ":request " + BuildUrl (path, new StringMap{}));
			RestRequest (url, null, (rjson, storageError) => {
				if(storageError == null) {
					var json = rjson.Value;
					try {
						var user = new User(json);
						clog(LOG, log, null);
						call(completion, user);
					} catch {
						System.Diagnostics.Trace.WriteLine (json);
						storageError = new StorageError(StorageErrorNS.Code.NetworkError, StringManager.Instance.Get (StringID.errorMessageNetworkErrorInvalidResponse));
						clog(LOG, log, storageError);
						call(completion, storageError);
					}
				} else {
					clog(LOG, log, storageError);
					call(completion, storageError);
				}
			});
		}
	}
}
