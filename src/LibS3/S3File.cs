/*
 * One listing entry: a folder flag and a name, plus size and modified time, which the listing
 * leaves null for folders.
 */
using System;

namespace LibS3 {
  public struct S3File {
    public bool IsDirectory;
    public string Name;
    public long? Size;
    public DateTimeOffset? Modified;
    public S3File(bool isDirectory, string name, long? size = null, DateTimeOffset? modified = null) {
      IsDirectory = isDirectory;
      Name = name;
      Size = size;
      Modified = modified;
    }
  }
}
