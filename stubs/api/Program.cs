// Stand-in for the maker's API (not part of the program): a small HTTP server on
// 127.0.0.1:$FENNERIX_API_PORT (default 8089) that answers the GET calls BriveliaRequest makes
// under $FENNERIX_API_URL (http://127.0.0.1:PORT/v1):
//   /v1/initialization/get.json     the initialization document from initialization.json beside it
//                                   (under /newer/v1/... from initialization-newer.json, which names
//                                   a newer version, for check-for-update)
//   /v1/license/auth_license_code.json  a licence server that refuses every code
//   /v1/feedback/send.json          appends the feedback body to $FENNERIX_FEEDBACK_LOG
//                                   (default /tmp/fennerix-feedback.log) and echoes it
//   /v1/user/login.json             Brivelia log-in against the user table users.json; answers S3
//                                   credentials of the S3 stand-in (http://127.0.0.1:$FENNERIX_S3_PORT)
// Errors use the API's error form: {"errors":[{"code","msg_en","msg_jp"}],"debug_code","debug_func_name"}.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web.Script.Serialization;

static class Program {
  static readonly JavaScriptSerializer Json = new JavaScriptSerializer();
  static readonly string DataDirectory = AppDomain.CurrentDomain.BaseDirectory;

  static string Setting(string name, string defaultValue) {
    return Environment.GetEnvironmentVariable(name) ?? defaultValue;
  }

  static void Main() {
    var listener = new HttpListener();
    listener.Prefixes.Add($"http://127.0.0.1:{Setting("FENNERIX_API_PORT", "8089")}/");
    listener.Start();
    Console.WriteLine("api stand-in listening on " + listener.Prefixes.First());
    while (true) {
      var context = listener.GetContext();
      try {
        Handle(context);
      } catch (Exception e) {
        Console.WriteLine(e);
        try {
          Reply(context, 500, Error("5000", "internal error: " + e.Message, "内部エラー"));
        } catch (Exception) {
        }
      }
    }
  }

  static void Handle(HttpListenerContext context) {
    var path = context.Request.Url.AbsolutePath;
    var query = context.Request.QueryString;
    Console.WriteLine($"{context.Request.HttpMethod} {path}");
    var initialization = "initialization.json";
    if (path.StartsWith("/newer/")) {
      initialization = "initialization-newer.json";
      path = path.Substring("/newer".Length);
    }
    if (context.Request.HttpMethod != "GET") {
      Reply(context, 405, Error("4050", "method not allowed", "許可されていないメソッドです"));
    } else if (path == "/v1/initialization/get.json") {
      Reply(context, 200, File.ReadAllText(Path.Combine(DataDirectory, initialization)));
    } else if (path == "/v1/license/auth_license_code.json") {
      Reply(context, 400, Error("4011", "invalid license code", "無効なライセンスコードです"));
    } else if (path == "/v1/feedback/send.json") {
      var body = query["body"];
      if (body == null) {
        Reply(context, 400, Error("4001", "body is required", "本文がありません"));
        return;
      }
      var log = Setting("FENNERIX_FEEDBACK_LOG", "/tmp/fennerix-feedback.log");
      File.AppendAllText(log, $"{DateTime.UtcNow:o} {Json.Serialize(body)}\n");
      Reply(context, 200, Json.Serialize(new Dictionary<string, object> { { "body", body }, { "length", body.Length } }));
    } else if (path == "/v1/user/login.json") {
      Login(context, query["user_id"], query["password"]);
    } else {
      Reply(context, 404, Error("4040", "not found: " + path, "見つかりません"));
    }
  }

  static void Login(HttpListenerContext context, string userID, string password) {
    var users = Json.Deserialize<List<Dictionary<string, object>>>(File.ReadAllText(Path.Combine(DataDirectory, "users.json")));
    var user = users.FirstOrDefault(item => (string)item["user_id"] == userID);
    if (user == null) {
      Reply(context, 401, Error("4003", "invalid account", "アカウントが違います"));
      return;
    }
    if ((string)user["password"] != password) {
      Reply(context, 401, Error("4005", "invalid password", "パスワードが違います"));
      return;
    }
    var reply = new Dictionary<string, object> {
      { "authorization_token", Guid.NewGuid().ToString("N") },
      { "aws_access_key_id", user["aws_access_key_id"] },
      { "aws_endpoint", "http://127.0.0.1:" + Setting("FENNERIX_S3_PORT", "80") },
      { "aws_secret_access_key", user["aws_secret_access_key"] },
      { "bucket", new object[0] },
      { "id", user["id"] },
      { "login_session_remain", 3600 },
      { "mail", user["mail"] },
      { "notification", false },
      { "payed", user["payed"] },
      { "socketio_url", "" },
      { "user_max_size_kb", user["user_max_size_kb"] },
    };
    Reply(context, 200, Json.Serialize(new Dictionary<string, object> { { "user", reply } }));
  }

  static string Error(string code, string en, string jp) {
    return Json.Serialize(new Dictionary<string, object> {
      { "errors", new[] { new Dictionary<string, object> { { "code", code }, { "msg_en", en }, { "msg_jp", jp } } } },
      { "debug_code", "" },
      { "debug_func_name", "" },
    });
  }

  static void Reply(HttpListenerContext context, int status, string json) {
    var bytes = Encoding.UTF8.GetBytes(json);
    var response = context.Response;
    response.StatusCode = status;
    response.ContentType = "application/json; charset=utf-8";
    response.ContentLength64 = bytes.Length;
    response.OutputStream.Write(bytes, 0, bytes.Length);
    response.Close();
  }
}
