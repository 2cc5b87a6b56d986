using System;
using System.Globalization;
using System.Text;

namespace LibS3 {
  public static class S3Util {
    /// <summary>
    /// Parses a UTC date in the given format, e.g. "yyyy-MM-dd'T'HH:mm:ss.fff'Z'". Text that does
    /// not match gives null.
    /// </summary>
    public static DateTimeOffset? ToDate(string value, string format) {
      DateTimeOffset date;
      if (DateTimeOffset.TryParseExact(value, format, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out date)) {
        return date;
      }
      return null;
    }

    /// <summary>
    /// Parses an HTTP date (RFC 1123, as in "Sun, 06 Nov 1994 08:49:37 GMT"); null if it is not one.
    /// </summary>
    public static DateTimeOffset? ToDate(string httpDate) {
      return ToDate(httpDate, "r");
    }

    /// <summary>
    /// AWS URI encoding: A-Z, a-z, 0-9, '-', '.', '_' and '~' stay, every other UTF-8 byte becomes
    /// %XX in upper case. '/' stays unless encodedSlash is true.
    /// </summary>
    public static string UriEncode(string text, bool encodedSlash = false) {
      var result = new StringBuilder();
      foreach (byte b in Encoding.UTF8.GetBytes(text)) {
        char ch = (char)b;
        if (('A' <= ch && ch <= 'Z') || ('a' <= ch && ch <= 'z') || ('0' <= ch && ch <= '9') ||
            ch == '-' || ch == '.' || ch == '_' || ch == '~' || (ch == '/' && !encodedSlash)) {
          result.Append(ch);
        }
        else {
          result.AppendFormat("%{0:X2}", b);
        }
      }
      return result.ToString();
    }
  }
}
