/*
 * Asks the server for startup information for the running version and turns the JSON reply into an
 * Initialization tree: paired English and Japanese strings, two platform version strings and an
 * uptime in seconds. The request is a GET with no authorization header. RestRequest reports
 * transport, HTTP and parse failures. Any exception while reading the expected fields becomes a
 * network error carrying the invalid-response message. Every outcome reaches the caller through
 * the call helpers, which post to the main dispatch queue.
 */
using System;
using System.Diagnostics;

namespace fennerix {
  class BriveliaGetInitializationRequest : BriveliaRequest {
    //=========================================================
    // Execute
    //---------------------------------------------------------
    public void Request(Action<Initialization /* initialization */, StorageError> completion) {
      // request
      string path = "/initialization/get.json";
      Lib.StringMap parameters = new Lib.StringMap() {
        { "ver", AssemblyVersion.Version }
      };
      String url = BuildUrl(path, parameters);
      // The string returned by rlog is handed back to clog together with the outcome once the
      // response arrives.
      string log = rlog(LOG, string.Format("download fennerix initialize info {0}", parameters["ver"]));
      logger.D(LOG + ":request " + BuildUrl(path, parameters));
      RestRequest(url, null, delegate(JSON? rjson, StorageError storageError) {
        clog(LOG, log, storageError);
        if (storageError == null) {
          // success
          JSON json = rjson.Value;
          try {
            // Each "jp" value fills the second Language argument, which the class stores as ja,
            // and the reply's "opnsource" object feeds the opensource field.
            Initialization initialization = new Initialization(
              new Initialization.Entry(
                new Initialization.Language(
                  json["entry"]["brivelia"]["en"].String(), json["entry"]["brivelia"]["jp"].String()
                ), 
                new Initialization.Language(
                  json["entry"]["fws"]["en"].String(), json["entry"]["fws"]["jp"].String()
                )
              ),
              new Initialization.Fennerix_ver(
                new Initialization.Language(
                  json["fennerix_ver"]["mac"]["en"].String(), json["fennerix_ver"]["mac"]["jp"].String()
                ),
                new Initialization.Language(
                  json["fennerix_ver"]["win"]["en"].String(), json["fennerix_ver"]["win"]["jp"].String()
                ),
                json["fennerix_ver"]["mac"]["ver"].String(),
                json["fennerix_ver"]["win"]["ver"].String()
              ),
              new Initialization.Language(
                json["license"]["en"].String(), json["license"]["jp"].String()
              ),
              new Initialization.Language(
                json["help"]["en"].String(), json["help"]["jp"].String()
              ),
              new Initialization.Language(
                json["purchase"]["en"].String(), json["purchase"]["jp"].String()
              ),
              new Initialization.Language(
                json["opnsource"]["en"].String(), json["opnsource"]["jp"].String()
              ),
              json["up_time_sec"].Int()
            );
            logger.D(LOG + ":" + initialization);
            call(completion, initialization);
          } catch (Exception) {
            // The raw reply is written to the trace output before the invalid-response error is
            // reported.
            Trace.WriteLine(json);
            call(completion, new StorageError(
              StorageErrorNS.Code.NetworkError, 
              StringManager.Instance.Get(StringID.errorMessageNetworkErrorInvalidResponse)
            ));
          }
        } else {
          // error
          call(completion, storageError);
        }
      });
    }
  }
}
