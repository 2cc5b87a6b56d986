/*
 * Sends user feedback text as the "body" query parameter of a GET to /feedback/send.json and
 * reports success or failure on the main dispatch queue. A reply counts as successful only if it
 * contains a "body" string. Its optional "length" is only logged.
 */
using System;
using System.Diagnostics;

namespace fennerix {
  class BriveliaSendFeedbackRequest : BriveliaRequest {
    readonly string m_message;

    public BriveliaSendFeedbackRequest(string message) {
      this.m_message = message;
    }
    //=========================================================
    // Execute
    //---------------------------------------------------------
    public void Request(Action<StorageError> completion) {
      // request
      string log = rlog(LOG, string.Format("feedback length={0}", m_message.Length));
      string path = "/feedback/send.json";
      Lib.StringMap parameters = new Lib.StringMap() {
        { "body", m_message }
      };
      // BuildUrl percent-encodes the message into the query string, so the whole text travels in
      // the URL.
      String url = BuildUrl(path, parameters);
      logger.D(LOG + ":request " + BuildUrl(path, parameters));
      RestRequest(url, null, delegate(JSON? rjson, StorageError storageError) {
        clog(LOG, log, storageError);
        if (storageError == null) {
          // success
          JSON json = rjson.Value;
          try {
            string body = json["body"].String();
            // A missing "length" falls back to 0 instead of failing.
            int length = (json.AsValue("length")?.AsInt()) ?? 0;
            logger.D(string.Format("{0}:response feedback/send", LOG));
            logger.D(string.Format("{0}:{1}/{2}", LOG, body, length));
            Call(completion);

          } catch (Exception) {
            // The raw reply is traced before an invalid response is reported.
            Trace.WriteLine(json);
            Call(completion, new StorageError(
              StorageErrorNS.Code.NetworkError, 
              StringManager.Instance.Get(StringID.errorMessageNetworkErrorInvalidResponse)
            ));
          }
        } else {
          // error
          Call(completion, storageError);
        }
      });
    }
  }
}
