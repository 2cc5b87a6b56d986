/*
 * Maps a permission to the strings "private" or "public"; any other value throws
 * ArgumentException.
 */
using System;

namespace fennerix
{
  static class StoragePermissionExtensions
  {
    public static string StringValue(this StoragePermission permission) {
      switch (permission) {
        case StoragePermission.Private: return "private";
        case StoragePermission.Public: return "public";
        default: throw new ArgumentException();
      }
    }
  }
}
