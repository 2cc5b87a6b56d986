/*
 * Base for the service's HTTP requests. BuildUrl assembles a GET URL from a base address, a path
 * and percent-encoded query parameters. RestRequest sends it and turns the response into either
 * parsed JSON or a StorageError, and Cancel aborts the request in flight. Subclasses call
 * RestRequest, read fields from the JSON and report through call/Call, which post to the main
 * dispatch queue. m_rest, guarded by m_mutex, is the state shared by the sending thread, the
 * response callback and Cancel. Nested classes hold parsed replies.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Linq;

namespace fennerix {
  class BriveliaRequest : StorageLogHelper {
    /// <summary>
    /// Server error codes that the response handler maps to session and login failures; any other
    /// code becomes a generic network error.
    /// </summary>
    const string ERROR_CODE_FAILED_INVALID_ACCOUNT = "4003";
    const string ERROR_CODE_FAILED_INVALID_PASSWORD = "4005";
    const string ERROR_CODE_FAILED_AUTHENTICATION = "4007";
    /// <summary>
    /// Holds only the most recent request, so a second RestRequest on the same instance replaces it
    /// and Cancel reaches only the latest.
    /// </summary>
    Rest m_rest;
    protected readonly string LOG = Constants.BRIVELIA_API_LOG_TITLE;
    object m_mutex = new object();

    //=========================================================
    // URL
    //---------------------------------------------------------
    public string BuildUrl(string path, Lib.StringMap parameters) {
      // The FENNERIX_API_URL environment variable, when set, replaces the built-in base address;
      // path is then appended unchanged.
      string url = Environment.GetEnvironmentVariable("FENNERIX_API_URL") ?? "https://api.storage-service.example/v1";
      url += path;
      // The first parameter is preceded by "?" and the rest by "&", and an empty map adds no
      // query. For example, "/feedback/send.json" with body "a b" ends in
      // "/feedback/send.json?body=a%20b"; parameters itself must not be null.
      for (int i = 0; i < parameters.Keys.Count; ++i) {
        // Keys are copied to an array on every pass, and parameters appear in the order Keys
        // enumerates them.
        string key = parameters.Keys.ToArray()[i];
        url += i == 0 ? "?" : "&";
        // Every value is percent-encoded; the keys "id" and "pw" go in as they are.
        if (key == "id" || key == "pw") {
          url = url + key + "=" + UriEncode(parameters[key]);
        } else {
          url = url + UriEncode(key) + "=" + UriEncode(parameters[key]);
        }
      }
      return url;
    }
    public string UriEncode(string text) {
      // Uri.EscapeDataString encodes reserved characters, a space as %20, and throws
      // ArgumentNullException on null, so every parameter value must be non-null.
      return Uri.EscapeDataString(text);
    }

    //=========================================================
    // Request
    //---------------------------------------------------------
    public void RestRequest(string path, Lib.StringMap parameters, string authorization, Action<JSON?, StorageError> completion) {
      // Builds the URL first, then sends it through the overload below.
      RestRequest(BuildUrl(path, parameters), authorization, completion);
    }
    public void RestRequest(string url, string authorization, Action<JSON?, StorageError> completion) {
      Lib.StringMap headers = new Lib.StringMap();
      // No Authorization header is sent when authorization is null, as the initialization and
      // feedback requests do.
      if (authorization != null) {
        headers["Authorization"] = authorization;
      }
      Rest rest = new Rest();
      // Set under the lock before the request starts, so Cancel reaches it and a fast response
      // clears it afterwards.
      lock (m_mutex) {
        m_rest = rest;
      }
      // Always a GET with no request body.
      rest.Request("GET", url, headers, null, delegate(RestResponse response) {
        // Cleared first, so a Cancel arriving after the response has nothing to abort.
        lock (m_mutex) {
          m_rest = null;
        }
        StorageError storageError = null;
        // Checked in order: transport error, non-2xx status, missing body, non-JSON content type,
        // then JSON parsing; the first match decides the error.
        if (response.error != null) {
          storageError = new StorageError(StorageErrorNS.Code.NetworkError, response.error.Message);
        } else if (response.httpStatus.HasValue && (response.httpStatus.Value < 200 || response.httpStatus.Value >= 300)) {
          // http error
          if (IsJsonResponse(response) && response.body != null) {
            // An unreadable error body still yields one entry with code "0000" from
            // BuildErrorResponse, so errors is empty only when the server sends an empty list.
            ErrorResponse errorResponse = BuildErrorResponse(response.body);
            // Built from the first error as "code: msg_jp", so status 500 with code "9999" gives a
            // NetworkError whose message starts "9999: ".
            string message = errorResponse.errors.Count == 0 ? "" : string.Format("{0}: {1}", errorResponse.errors[0].code, errorResponse.errors[0].msg_jp);
            if (errorResponse.errors.Count != 0) {
              ErrorResponse.Error error = errorResponse.errors.First();
              // Only the first error decides: 4007 becomes InvalidSession, 4003 or 4005 becomes
              // LoginFailed; for example, status 401 with code "4007" gives InvalidSession with
              // "api code = 4007".
              if (error.code == ERROR_CODE_FAILED_AUTHENTICATION) {
                storageError = new StorageError(StorageErrorNS.Code.InvalidSession, "api code = " + error.code);
              } else if (error.code == ERROR_CODE_FAILED_INVALID_ACCOUNT || error.code == ERROR_CODE_FAILED_INVALID_PASSWORD) {
                storageError = new StorageError(StorageErrorNS.Code.LoginFailed, "api code = " + error.code);
              }
            }
            if (storageError == null) {
              storageError = new StorageError(StorageErrorNS.Code.NetworkError, message);
            }
          } else {
            // A failed status without a JSON body reports only the number, e.g. "HTTP error
            // (status=503).".
            storageError = new StorageError(StorageErrorNS.Code.NetworkError, string.Format("HTTP error (status={0}).", response.httpStatus.Value));
          }
        } else if (response.body == null) {
          // Also reached when no status is present at all, because a missing status skips the
          // status check.
          storageError = new StorageError(StorageErrorNS.Code.NetworkError, "HTTP error (no response body).");
        } else if (!IsJsonResponse(response)) {
          string contentType = response.contentType ?? "NULL";
          // The content type is placed directly after "type" with no separator.
          storageError = new StorageError(StorageErrorNS.Code.NetworkError, string.Format("HTTP error (invalid content type{0}).", contentType));
        } else {
          // success
          try {
            JSON json = new JSON(response.body);
            // completion runs directly on the Rest callback's thread rather than the main queue;
            // subclasses post onward through call/Call.
            completion(json, null);
            // Returning here skips the error completion at the end.
            return;
          } catch {
            storageError = new StorageError(StorageErrorNS.Code.NetworkError, StringManager.Instance.Get(StringID.errorMessageNetworkErrorInvalidResponse));
          }
        }
        // Every failure branch ends here with a null JSON.
        completion(null, storageError);
      });
    }
    public void Cancel() {
      lock (m_mutex) {
        if (m_rest != null) {
          // Abort runs while holding the lock, so it cannot interleave with the callback clearing
          // m_rest.
          m_rest.Abort();
        }
      }
    }

    //=========================================================
    // Completion
    //---------------------------------------------------------
    protected void Call(Action<StorageError> completion) {
      // Posts a success, meaning a null error.
      DispatchQueue.Main.Async(delegate() {
        completion(null);
      });
    }
    protected void Call(Action<StorageError> completion, StorageError storageError) {
      DispatchQueue.Main.Async(delegate() {
        completion(storageError);
      });
    }
    /// <summary>
    /// Posts the result together with a null error.
    /// </summary>
    protected void call<T>(Action<T, StorageError> completion, T result) {
      DispatchQueue.Main.Async(delegate() {
        completion(result, null);
      });
    }
    /// <summary>
    /// The class constraint makes default(T) null, so the caller gets a null result alongside the
    /// error, which is logged before posting.
    /// </summary>
    protected void call<T>(Action<T, StorageError> completion, StorageError storageError) where T : class {
      logger.D(LOG + string.Format(":error response ({0}).", storageError));
      DispatchQueue.Main.Async(delegate() {
        completion(default(T), storageError);
      });
    }

    //=========================================================
    // Response
    //---------------------------------------------------------
    ErrorResponse BuildErrorResponse(Lib.Data data) {
      try {
        JSON json = new JSON(data);
        var errors = new List<ErrorResponse.Error>();
        // Expects an "errors" array of objects with code, msg_en and msg_jp, plus top-level
        // debug_code and debug_func_name; anything missing or malformed lands in the catch.
        foreach(var item in json["errors"]) {
          errors.Add(new ErrorResponse.Error(item["code"].String(), item["msg_en"].String(), item["msg_jp"].String()));
        }
        return new ErrorResponse(errors, json["debug_code"].String(), json["debug_func_name"].String());
      } catch (Exception ex) {
        string message = ex.Message;
        // The fallback puts the exception message into both language texts under code "0000",
        // debug code "0" and function "internal".
        return new ErrorResponse(new List<ErrorResponse.Error>() {
          new ErrorResponse.Error("0000", string.Format("invalid error response({0}).", message), string.Format("無効なエラー応答({0})", message))
        }, "0", "internal");
      }
    }
    bool IsJsonResponse(RestResponse response) {
      string contentType = response.contentType;
      // Accepts types that begin with "application/json", such as "application/json;
      // charset=utf-8"; the match is case-sensitive, so "Application/JSON" is rejected.
      return contentType != null && contentType.IndexOf("application/json") == 0;
    }

    /// <summary>
    /// Parsed startup information, in which each Language pairs an English text (en) with a
    /// Japanese one (ja).
    /// </summary>
    public class Initialization {
      public readonly Entry              entry;
      public readonly Fennerix_ver      fennerix_ver;
      public readonly Language           license;
      public readonly Language           help;
      public readonly Language           purchase;
      public readonly Language           opensource;
      public readonly int                uptimeSeconds;

      public Initialization(Entry entry, Fennerix_ver fennerix_ver, Language license, Language help, Language purchase, Language opensource, int uptimeSeconds) {
        this.entry         = entry;
        this.fennerix_ver = fennerix_ver;
        this.license       = license;
        this.help          = help;
        this.purchase      = purchase;
        this.opensource    = opensource;
        this.uptimeSeconds = uptimeSeconds;
      }
      public class Language {
        public readonly string en;
        public readonly string ja;
        public Language(string en, string ja) {
          this.en = en;
          this.ja = ja;
        }
      }
      public class Entry {
        public readonly Language brivelia;
        public readonly Language fws;
        public Entry(Language brivelia, Language fws) {
          this.brivelia = brivelia;
          this.fws = fws;
        }
      }
      /// <summary>
      /// Per-platform texts plus a version string each for mac and win.
      /// </summary>
      public class Fennerix_ver {
        public readonly Language mac;
        public readonly Language win;
        public readonly string mac_ver;
        public readonly string win_ver;
        public Fennerix_ver(Language mac, Language win, string mac_ver, string win_ver) {
          this.mac = mac;
          this.win = win;
          this.mac_ver = mac_ver;
          this.win_ver = win_ver;
        }
      }
    }
    public class LicenseURL {
      public readonly string ja;
      public readonly string en;
      public LicenseURL(string ja, string en) {
        this.ja = ja;
        this.en = en;
      }
    }
    public class AuthLicenseCode {
      public readonly int code;
      /// <summary>
      /// Nullable because the count may be absent.
      /// </summary>
      public readonly int?  auth_count;
      public AuthLicenseCode(int code, int? auth_count) {
        this.code = code;
        this.auth_count = auth_count;
      }
    }
    public class User {
      // user
      public readonly           string    authorization_token;
      public readonly           string    aws_access_key_id;
      public readonly           string    aws_endpoint;
      public readonly           string    aws_secret_access_key;
      public readonly           List<Bucket> bucket;
      public class Bucket {
      public readonly           string    mount_point;
      public readonly           string    name;
      public readonly           int       notification_id;
      public readonly           string    socketio_room;
      public readonly           string    type;
      public readonly           bool      visible;
      /// <summary>
      /// True only when type is exactly "storage".
      /// </summary>
      public bool isStorage { get { return this.type == "storage"; }}
        public Bucket(string mount_point, string name, int notification_id, string socketio_room, string type, bool visible) {
          this.mount_point = mount_point;
          this.name = name;
          this.notification_id = notification_id;
          this.socketio_room = socketio_room;
          this.type = type;
          this.visible = visible;
        }
      }
      public readonly           int       id;
      public readonly           int       login_session_remain;
      public readonly           string    mail;
      public readonly           bool      notification;
      public readonly           string    payed; // payed
      /// <summary>
      /// Only the payed values "1", "2" and "3" count as paid; any other string, including null,
      /// does not.
      /// </summary>
      public bool isPayed { get { return this.payed == "1" || this.payed == "2" || this.payed == "3"; }}
      public readonly           string    socketio_url;
      public readonly           int       user_max_size_kb;
      public User(JSON json) {
        // Everything is read from the nested "user" object, so json must be the whole reply;
        // buckets are read before the other fields.
        json = json["user"];
        var buckets = new List<Bucket>();
        foreach(var item in json["bucket"]) {
          buckets.Add (
            new Bucket(item["mount_point"].String(), item["name"].String(), item["notification_id"].Int(), item["socketio_room"].String(), item["type"].String(), item["visible"].Bool())
          );
        }
        this.authorization_token = json["authorization_token"].String();
        this.aws_access_key_id = json["aws_access_key_id"].String();
        this.aws_endpoint = json["aws_endpoint"].String();
        this.aws_secret_access_key = json["aws_secret_access_key"].String();
        this.bucket = buckets;
        this.id = json["id"].Int();
        this.login_session_remain = json["login_session_remain"].Int();
        // mail is read with AsString, while the other string fields use String.
        this.mail = json["mail"].AsString();
        this.notification = json["notification"].Bool();
        this.payed = json["payed"].String();
        this.socketio_url = json["socketio_url"].String();
        this.user_max_size_kb = json["user_max_size_kb"].Int();
      }
    }
    public class PutSession {
      public readonly           int       current_time;
      public readonly           int       login_session_time;
      /// <summary>
      /// The difference of the two times: login_session_time 3600 and current_time 3000 give 600.
      /// </summary>
      public int nextinterval { get { return this.login_session_time - this.current_time; }}
      public PutSession(int current_time, int login_session_time) {
        this.current_time = current_time;
        this.login_session_time = login_session_time;
      }
    }
    public class Notification {
      public readonly           int              last_id;
      public readonly           List<BriveliaNotify>  notifies;
      public Notification(int last_id, List<BriveliaNotify>  notifies) {
        this.last_id = last_id;
        this.notifies = notifies;
      }
    }
    /// <summary>
    /// Mirrors the server's error body as produced by BuildErrorResponse.
    /// </summary>
    public class ErrorResponse {
      public class Error {
        public readonly string code;
        public readonly string msg_en;
        public readonly string msg_jp;
        public Error(string code, string msg_en, string msg_jp) {
          this.code = code;
          this.msg_en = msg_en;
          this.msg_jp = msg_jp;
        }
      }
      public readonly List<Error> errors;
      public readonly string debug_code;
      public readonly string debug_func_name;
      public ErrorResponse(List<Error> errors, string debug_code, string debug_func_name) {
        this.errors = errors;
        this.debug_code = debug_code;
        this.debug_func_name = debug_func_name;
      }
    }
  }
}
