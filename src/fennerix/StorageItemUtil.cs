namespace fennerix
{
  /// <summary>
  /// Follows Parent links from an item. Root returns the topmost item, and FullPath joins the
  /// display names below the root, so for root R &gt; A &gt; B it gives "/A/B", and for the root
  /// itself it gives "".
  /// </summary>
  class StorageItemUtil
  {
    public static StorageItem Root(StorageItem storageItem) {
      var root = storageItem;
      while (root.Parent != null) {
        root = root.Parent;
      }
      return root;
    }
    public static string FullPath(StorageItem storageItem) {
      var path = "";
      var item = storageItem;
      while (item != null && item.Parent != null) {
        path = "/"+item.DisplayName+path;
        item = item.Parent;
      }
      return path;
    }
  }
}
