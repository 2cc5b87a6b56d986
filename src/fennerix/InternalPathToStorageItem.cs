/*
 * Resolves an internal path into a StorageItem plus the root it belongs to. For local files, the
 * whole path is used under a local root. Otherwise the component at index 1 names an account's
 * root, matched by display name, and the remaining components form the path under it. A
 * StorageItemMover then resolves that path. Its item or error is posted to the main dispatch
 * queue, as is FileOrFolderRemoved when no root matches. Cancel stops the mover once Execute has
 * created it.
 */
using System;
using System.Linq;

namespace fennerix {
  class InternalPathToStorageItem {
    readonly string m_path;
    readonly bool m_fromLocalFiles;
    readonly InternalPathToStorageItemAccessor m_accessor;
    StorageItemMover m_mover;

    public InternalPathToStorageItem(string path, bool fromLocalFiles, InternalPathToStorageItemAccessor accessor) {
      this.m_path = path;
      this.m_fromLocalFiles = fromLocalFiles;
      m_accessor = accessor;
    }
    public void Execute(Action<StorageItem /* item */, StorageItem /* rootItem */, StorageError /* error */ > completion)
    {
      // root 
      StorageItem targetRootItem = null;
      string pathUnderRoot = null;
      if (m_fromLocalFiles) {
        targetRootItem = new LocalFileStorageRootItem();
        pathUnderRoot = m_path;
      } else {
        string rootName = InternalStoragePath.RootNameFrom(m_path);
        // The first account whose root display name matches wins, and later ones are ignored.
        foreach(Account account in m_accessor.Accounts()) {
          if (m_accessor.RootStorageItem(account).DisplayName == rootName) {
            string[] items = Path.Components(m_path);
            string pathValue = "";
            // Skips indexes 0 and 1, the latter being the root name, so a root followed by "a" and
            // "b.txt" gives "/a/b.txt", and a path naming only the root leaves an empty string.
            for (int i = 2; i < items.Count(); ++i) {
              pathValue += "/" + items[i];
            }
            targetRootItem = m_accessor.RootStorageItem(account);
            pathUnderRoot = pathValue;
            break;
          }
        }
      }
      if (targetRootItem != null) {
        // copy item
        m_mover = new StorageItemMover(targetRootItem, pathUnderRoot, true, false);
        m_mover.Execute(delegate(StorageItem storageItem, StorageError storageError) {
          DispatchQueue.Main.Async(delegate()
          {
            if (storageError == null) {
              completion(storageItem, targetRootItem, null);
            } else {
              // error
              completion(null, null, storageError);
            }
          });
        });
      } else {
        DispatchQueue.Main.Async(delegate() {
          // No matching root is reported with an empty message.
          completion(null, null, new StorageError(StorageErrorNS.Code.FileOrFolderRemoved, ""));
        });
      }
    }
    public void Cancel() {
      // Does nothing if Execute has not created a mover yet.
      m_mover?.Cancel();
    }
  }
}
