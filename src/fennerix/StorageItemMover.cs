/*
 * Resolves a path by walking down from a root item one level at a time. Each level enumerates the
 * current item's children, takes the first child whose DisplayName or Name matches the next path
 * component, and calls Move again from inside the enumeration callback. Every outcome reaches the
 * completion on the main queue: the final item, the enumeration error, or FileOrFolderRemoved when
 * no child matches.
 */
using System;
using System.Linq;

namespace fennerix
{
  /// <summary>
  /// storageItemで指定されたパスのストレージアイテムを取得します
  /// </summary>
  class StorageItemMover
  {
    private readonly StorageItem m_root;
    private readonly string[] m_pathParts;
    private readonly bool m_useDisplayName;
    private readonly bool m_enumLastChildren;
    private int m_pathIndex;
    StorageItem m_storageItem;
    StorageRequest? m_currentRequest;
    Action<StorageItem?, StorageError?> m_completion;
    /// <summary>
    /// storageItemで指定されたパスのストレージアイテムを取得
    /// </summary>
    /// <param name="enumLastChildren">最後のStorageItemのChildrenを取得する</param>
    public StorageItemMover(StorageItem root, string path, bool useDisplayName = true, bool enumLastChildren = false) {
      m_root = root;
      m_pathParts = Path.Components(path);
      m_useDisplayName = useDisplayName;
      m_enumLastChildren = enumLastChildren;
      // Starting at 1 means the component at index 0 is never matched against children; the search
      // begins at the root itself.
      m_pathIndex = 1;
    }
    public void Execute(Action<StorageItem?, StorageError?> completion) {
      // Resetting the walk here lets the same instance be executed again.
      m_storageItem = m_root;
      m_pathIndex = 1;
      m_completion = completion;
      Move();
    }
    public void Cancel() {
      m_currentRequest?.Cancel();
    }
    void Move() {
      if (m_pathIndex < m_pathParts.Count()) {
        m_currentRequest = m_storageItem.EnumChildren();
        m_currentRequest.Execute((storageError) => {
          if (storageError == null) {
            bool complete = false;
            // If several children share a name, the first one found wins.
            foreach (var storageItem in m_storageItem.Children) {
              if ((m_useDisplayName ? storageItem.DisplayName : storageItem.Name) == m_pathParts[m_pathIndex]) {
                m_storageItem = storageItem;
                ++m_pathIndex;
                Move();
                complete = true;
                break;
              }
            }
            if (!complete) {
              DispatchQueue.Main.Async(() => m_completion?.Invoke(null, new StorageError(StorageErrorNS.Code.FileOrFolderRemoved))); // 1個も返さなかった
            }
          } else {
            DispatchQueue.Main.Async(() => m_completion?.Invoke(null, storageError));
          }
        });
      } else if (m_storageItem.IsFolder && m_enumLastChildren) {
        m_currentRequest = m_storageItem.EnumChildren();
        m_currentRequest.Execute((storageError) => {
          DispatchQueue.Main.Async(() => m_completion?.Invoke(storageError == null ? m_storageItem : null, storageError));
        });
      } else {
        DispatchQueue.Main.Async(() => m_completion?.Invoke(m_storageItem, null));
      }
    }
  }
}
