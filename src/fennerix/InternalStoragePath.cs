/*
 * Builds "/Root/dir/name" paths from display names, ending in "/" for folders; for example, folder
 * "a" under "Drive" gives "/Drive/a/". RootNameFrom reads the component at index 1.
 */
namespace fennerix {
  class InternalStoragePath {
    public static string Build(StorageItem item) {
      // display name
      string path = "/" + item.DisplayName + (item.IsFolder ? "/" : "");
      
      // upper
      for (StorageItem dir = item.Parent; dir != null; dir = dir.Parent) {
        path = "/" + dir.DisplayName + path;
      }
      return path;
    }
    public static string RootNameFrom(string internalPath) {
      return Path.Components(internalPath)[1];
    }
  }
}
