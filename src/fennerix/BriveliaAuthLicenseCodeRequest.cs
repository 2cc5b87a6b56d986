/*
 * Sends a license code to the Brivelia REST service for authentication and turns the JSON reply
 * into an AuthLicenseCode.
 */
using System;

namespace fennerix
{
	using Lib;

	internal class BriveliaAuthLicenseCodeRequest : BriveliaRequest
	{
		public void Request(string code, Action<AuthLicenseCode, StorageError> completion)
		{
			var log = rlog (LOG, "auth license code *****");
			var gid = "/license/auth_license_code.json";
			var url = BuildUrl (gid, new StringMap{ {"code", code} });
			// The logged URL is built without parameters, so the code itself never appears in the
			// debug log.
			logger.D (LOG + ":request " + BuildUrl (gid, new StringMap{}));
			RestRequest (url, null, (rjson, storageError) => {
				if(storageError == null) {
					var json = rjson.Value;
					try {
						var authLicenseCode = json ["code"].Int ();
						// 'code' is required, while a missing 'auth_count' gives null instead of
						// failing.
						var authCount = json.AsValue ("auth_count")?.AsInt ();
						var result = new AuthLicenseCode(authLicenseCode, authCount);
						logger.D (LOG + ":response auth_license_code code=" + authLicenseCode);
						logger.D (LOG + ":" + result);
						clog(LOG, log, null);
						call(completion, result);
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
