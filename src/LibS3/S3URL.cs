using System;
using System.Collections.Generic;
using System.Linq;

namespace LibS3 {
  /// <summary>
  /// An http(s) URL whose path and query items are kept decoded; EncodedAbsoluteString gives the
  /// URL with path and query URI-encoded for sending.
  /// </summary>
  public class S3URL {
    public struct QueryItem {
      public string Key;
      public string Value;
      /// <summary>
      /// true when the item was written without "=", as in "?acl".
      /// </summary>
      public bool NoEqual;

      public QueryItem(string key, string value, bool noEqual) {
        Key = key;
        Value = value;
        NoEqual = noEqual;
      }
    }

    /// <summary>
    /// Splits "scheme://host[:port][/path][?query]". The query starts at the first '?'.
    /// </summary>
    public S3URL(string url) {
      int schemeEnd = url.IndexOf("://");
      Scheme = url.Substring(0, schemeEnd).ToLower();
      string rest = url.Substring(schemeEnd + 3);

      int queryStart = rest.IndexOf('?');
      string query = null;
      if (queryStart != -1) {
        query = rest.Substring(queryStart + 1);
        rest = rest.Substring(0, queryStart);
      }
      int pathStart = rest.IndexOf('/');
      string authority = pathStart == -1 ? rest : rest.Substring(0, pathStart);
      Path = pathStart == -1 ? "" : Uri.UnescapeDataString(rest.Substring(pathStart));

      int portStart = authority.LastIndexOf(':');
      if (portStart != -1) {
        Port = int.Parse(authority.Substring(portStart + 1));
        authority = authority.Substring(0, portStart);
      }
      Host = authority;

      var items = new List<QueryItem>();
      if (query != null) {
        foreach (string item in query.Split('&')) {
          int eq = item.IndexOf('=');
          items.Add(eq == -1 ? new QueryItem(Uri.UnescapeDataString(item), null, true) : new QueryItem(Uri.UnescapeDataString(item.Substring(0, eq)), Uri.UnescapeDataString(item.Substring(eq + 1)), false));
        }
      }
      QueryItems = items.ToArray();
    }

    /// <summary>
    /// true for an absolute http or https URL with a host.
    /// </summary>
    public static bool IsValid(string url) {
      Uri uri;
      return url != null && Uri.TryCreate(url, UriKind.Absolute, out uri) && (uri.Scheme == "http" || uri.Scheme == "https") && uri.Host.Length != 0;
    }

    public string Scheme { get; }
    public string Host { get; }
    /// <summary>
    /// The port written in the URL, null when none is.
    /// </summary>
    public int? Port { get; }
    public string Path { get; }
    public QueryItem[] QueryItems { get; }

    public string EncodedAbsoluteString {
      get {
        string query = string.Join("&", QueryItems.Select(item => S3Util.UriEncode(item.Key, true) + (item.NoEqual ? "" : "=" + S3Util.UriEncode(item.Value, true))));
        return Scheme + "://" + Host + (Port != null ? ":" + Port : "") + S3Util.UriEncode(Path) + (query.Length != 0 ? "?" + query : "");
      }
    }
  }
}
