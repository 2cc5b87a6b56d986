/*
 * Lists one folder level. The path's first character is dropped to form the key prefix, and raw
 * listing pages are read until the server stops reporting truncation. Each key becomes a name
 * relative to the prefix, duplicate names are dropped, and the rest are sorted without regard to
 * case. Progress moves from 0 to 100 only on success.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;

using Lib;

namespace LibS3 {
  public class S3ListBucketRequest : S3Request {
    public S3ListBucketRequest(S3Info s3Info) : base(s3Info) { }

    public override bool IsRequested { get { return m_rawRequest != null; } }

    public async Task<S3File[]> Request(string bucketName, string regionName, string path) {
      var prefix = path.Remove(0, 1);
      // Starting at the prefix itself skips the folder's own marker key, since a listing returns
      // keys after the marker; "/docs/" gives prefix and marker "docs/".
      var marker = prefix;
      var files = new List<S3File>();

      do {
        m_rawRequest = new S3RawListBucketRequest(S3Info);
        var rawFiles = await m_rawRequest.Request(bucketName, regionName, prefix, marker, true);
        files.AddRange(rawFiles.Select(rawFile => Convert(rawFile, prefix)));

        if (m_rawRequest.IsTruncated) {
          marker = rawFiles.Last().Key;
        }
      } while (m_rawRequest.IsTruncated);

      var map = new Dictionary<string, int>();
      var removes = new List<int>();
      // Keeps the first entry of each name: for names a, b, a the index 2 is removed. Indices are
      // removed from the end so the earlier ones stay valid.
      foreach(var arg in files.Select((item, index) => new {item, index})) {
        if (map.ContainsKey(arg.item.Name)) {
          removes.Add(arg.index);
        }
        map[arg.item.Name] = 1;
      }
      removes.Reverse();
      foreach(var index in removes) {
        files.RemoveAt(index);
      }

      files.Sort((a, b) => a.Name.ToLower().CompareTo(b.Name.ToLower()));

      m_completed = true;
      return files.ToArray();
    }
    public override void Cancel() {
      m_rawRequest?.Cancel();
    }
    public override S3Progress? Progress() {
      var value = m_completed ? 100.0 : 0.0;
      return new S3Progress(value);
    }

    S3File Convert(S3RawListBucketRequest.S3RawFile rawFile, string prefix) {
      var name = rawFile.Key;
      // With prefix "docs/", "docs/note.txt" becomes the file "note.txt" and "docs/sub/" becomes
      // the folder "sub".
      if (name.IndexOf(prefix) != -1) {
        name = name.Substring(prefix.Length);
      }

      S3File file;
      if (name.Last() == '/') {
        name = name.Substring(0, name.Length - 1);
        file = new S3File(true, name);
      } else {
        file = new S3File(false, name, rawFile.Size, rawFile.Modified);
      }

      return file;
    }

    S3RawListBucketRequest m_rawRequest;
    bool m_completed;
  }
}
