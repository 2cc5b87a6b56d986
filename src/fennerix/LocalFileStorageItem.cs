/*
 * Represents one entry of the local file system (a drive, folder or file) as a StorageItem in a
 * tree whose root has no parent. Each item holds its parent only through a weak reference and its
 * children through a plain list filled by LocalFileEnumChildrenRequest, so the tree stays
 * reachable from the top down. Operations build request objects from the item's storage path,
 * which FullPath assembles by walking up the parents. Renaming, permissions and public links are
 * not offered; they return invalid requests or empty values.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace fennerix
{
    class LocalFileStorageItem : StorageLogHelper, StorageItem
    {
        /// <summary>
        /// On Windows a local path such as C:\Users\a.txt becomes /C:/Users/a.txt: a slash is
        /// prefixed and every backslash is turned into a slash.
        /// </summary>
        public static string ToStoragePath(string localPath)
        {
            //Windowsのpathを、StorageのPathに変換
            // Where '/' separates folders (not Windows), a local path already is the storage path.
            if (System.IO.Path.DirectorySeparatorChar == '/') return localPath;
            localPath = "/" + localPath;

            return localPath.Replace('\\', '/');
        }

        /// <summary>
        /// Applies the single-path conversion to each element, keeping order and length.
        /// </summary>
        public static string[] ToStoragePath(string[] localPaths)
        {
            return new List<string>(localPaths).Select(item =>
            {
                return LocalFileStorageItem.ToStoragePath(item);
            }).ToArray();
        }

        /// <summary>
        /// On Windows the path first goes through Path.RemoveFirstSlash, then each slash becomes a
        /// backslash. LocalFileStorageWriteStream repeats this conversion inline.
        /// </summary>
        public static string ToLocalPath(string path)
        {
            // Where '/' separates folders (not Windows), the storage path already is the local path.
            if (System.IO.Path.DirectorySeparatorChar == '/') return path;
            path = Path.RemoveFirstSlash(path);
            path = path.Replace('/', '\\');

            return path;
        }

        private System.WeakReference<LocalFileStorageItem> m_weakParent;
        private bool m_isFolder = true;

        private string m_name = "";
        private long? m_size = null;
        private DateTimeOffset? m_date = null;

        private List<LocalFileStorageItem> m_children = null;

        /// <summary>
        /// Resolves the weak parent reference. It yields null for the root and also once the parent
        /// object has been collected.
        /// </summary>
        private LocalFileStorageItem m_parent
        {
            get
            {
                LocalFileStorageItem item = null;
                if (m_weakParent.TryGetTarget(out item))
                {
                    return item;
                }
                return null;
            }
        }

        public LocalFileStorageItem(LocalFileStorageItem parent,
            bool isFolder, string name, long? size, DateTimeOffset? date)
        {
            m_weakParent = new System.WeakReference<LocalFileStorageItem>(parent);
            m_isFolder = isFolder;
            m_name = name;
            m_size = size;
            m_date = date;
        }

        /// <summary>
        /// Used by LocalFileStorageRootItem: a folder with an empty name whose weak reference
        /// points at nothing, so m_parent is null and FullPath returns "/".
        /// </summary>
        protected LocalFileStorageItem()
        {
            m_weakParent = new System.WeakReference<LocalFileStorageItem>(null);
            m_isFolder = true;
            m_name = "";
            m_size = null;
            m_date = null;
        }

        #region StorageItem

        public bool IsFolder
        {
            get
            {
                return m_isFolder;
            }
        }

        public string Name
        {
            get
            {
                return m_name;
            }
        }

        public string DisplayName
        {
            get
            {
                return Name;
            }
        }

        public long? Size
        {
            get
            {
                return m_size;
            }
        }

        public DateTimeOffset? Date
        {
            get
            {
                return m_date;
            }
        }

        public StorageItem Parent
        {
            get
            {
                return m_parent;
            }
        }

        /// <summary>
        /// Returns a copy of the list stored by SetChildren, so callers cannot alter the stored
        /// children. The list exists only after a listing has stored it and until Close clears it.
        /// </summary>
        public StorageItem[] Children
        {
            get
            {
                return m_children.ToArray();
            }
        }

        public StorageItemState State
        {
            get
            {
                return StorageItemState.Normal;
            }
        }

        public double? StateProgress
        {
            get
            {
                return null;
            }
        }

        public StoragePermission? Permission
        {
            get
            {
                return null;
            }
        }

        public StorageCapability Capabilities
        {
            get
            {
                return StorageCapability.Empty;
            }
        }

        /// <summary>
        /// Only folders accept uploads and new subfolders; any item may be deleted, and none may be
        /// renamed.
        /// </summary>
        public bool CanUpload
        {
            get
            {
                return IsFolder;
            }
        }

        public bool CanCreateFolder
        {
            get
            {
                return IsFolder;
            }
        }

        public bool CanDelete
        {
            get
            {
                return true;
            }
        }

        public bool CanRename
        {
            get
            {
                return false;
            }
        }

        public FolderOption? FolderOption
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Listener registration is ignored, so local items send no change notifications.
        /// </summary>
        public void Add(StorageItemListener listener)
        {
        }

        public void Remove(StorageItemListener listener)
        {
        }

        /// <summary>
        /// The request receives both the storage path and this item, and hands its result to
        /// SetChildren on this item.
        /// </summary>
        public StorageRequest EnumChildren()
        {
            return new LocalFileEnumChildrenRequest(FullPath(), this);
        }

        public void Close()
        {
            m_children = null;
        }

        /// <summary>
        /// A folder yields an invalid request unless relativePath names something inside it.
        /// Otherwise any relative path is appended to FullPath, and the copy reads from the
        /// resulting path.
        /// </summary>
        public StorageRequest Download(
            string relativePath, StorageWriteStream stream, string streamName, bool notifies)
        {
            if (IsFolder && relativePath == null)
            {
                return new InvalidStorageRequest(null);
            }

            var fullPath = FullPath();

            if (relativePath != null)
            {
                fullPath = Path.Append(fullPath, relativePath);
            }

            return new LocalFileDownloadRequest(fullPath, stream, streamName);
        }

        /// <summary>
        /// The target is this folder's storage path plus name. The notice is recorded only when the
        /// upload finishes without error, notifies is set and the source stream names a storage
        /// item. It is a download notice with English and Japanese texts, the storage path and the
        /// local path, appended for the account owning that item. Without such an account nothing
        /// is recorded.
        /// </summary>
        public StorageRequest Upload(StorageReadStream stream, string streamName,
            string name, bool notifies)
        {
            var localPath = Path.Append(FullPath(), name);
            return new LocalFileUploadRequest(
                stream, streamName, localPath, null,
                (LocalFileUploadRequest request, StorageError error) =>
                {
                    if (error == null && notifies && stream.AssociatedStorageItem != null)
                    {
                        var stringManager = StringManager.Instance;
                        var stringID = StringID.downloadNotificationMessage;
                        var ja = stringManager.Get(Language.Ja, stringID, null);
                        var en = stringManager.Get(Language.En, stringID, null);

                        var briveliaNotify = new BriveliaNotify(
                            true, null, "", BriveliaNotifyNS.Action.Download,
                            localPath, DateTimeOffset.Now,
                            new BriveliaNotifyNS.Message(en, ja), null,
                            ToLocalPath(localPath)
                            );

                        var application = Application.Instance;
                        var associatedItem = stream.AssociatedStorageItem;
                        var acc = application.Account(associatedItem);

                        if (acc != null)
                        {
                            application.Append(acc, new BriveliaNotify[] { briveliaNotify });
                        }
                    }
                });
        }

        public StorageRequest CreateFolder(string name, FolderOption.Value[] options)
        {
            return new LocalFileCreateFolderRequest(Path.Append(FullPath(), name));
        }

        /// <summary>
        /// The request deletes whatever FullPath names, a folder together with its contents.
        /// </summary>
        public StorageRequest Delete(bool notifies)
        {
            return new LocalFileDeleteRequest(FullPath());
        }

        public virtual StorageRequest Rename(string newName)
        {
            return new InvalidStorageRequest(null);
        }

        public StorageRequest GetPermission()
        {
            return new InvalidStorageRequest(null);
        }

        public StorageRequest SetPermission(StoragePermission permission)
        {
            return new InvalidStorageRequest(null);
        }

        public string PublicURLString(bool isSecure)
        {
            return "";
        }

        #endregion

        #region LocalFileStorageItem

        /// <summary>
        /// Replaces the list outright; the enumeration request calls this on the main queue.
        /// </summary>
        public void SetChildren(List<LocalFileStorageItem> children)
        {
            m_children = children;
        }

        /// <summary>
        /// Path.GetTempFileName creates an empty file, which is reopened for writing and handed
        /// over with its path. The completion runs on the pool thread, not the main queue, and on
        /// failure receives a null stream and a null path.
        /// </summary>
        public static void CreateTemporaryFile(Action<FileStream, string, StorageError> completion)
        {
            Task.Run(() =>
            {
                var path = System.IO.Path.GetTempFileName();
                try
                {
                    var stream = new FileStream(path, FileMode.Create, FileAccess.Write);
                    completion(stream, path, null);
                }
                catch (Exception e)
                {
                    var error = new StorageError(StorageErrorNS.Code.FileCreationError, e.Message);
                    completion(null, null, error);
                }
            });
        }

        #endregion

        #region Internal

        /// <summary>
        /// Walks up from the parent, prefixing each ancestor's name until it reaches the one whose
        /// own parent is missing, so the root's name never appears. For root, then C:, then Users,
        /// then a.txt, the item a.txt starts as /a.txt, becomes /Users/a.txt, then /C:/Users/a.txt,
        /// and the walk stops at the root.
        /// </summary>
        private string FullPath()
        {
            if (m_parent == null)
            {
                return "/";
            }

            string path = "/" + m_name;

            var storageItem = m_parent;
            while (storageItem != null && storageItem.Parent != null)
            {
                path = "/" + storageItem.Name + path;
                storageItem = storageItem.m_parent;
            }

            return path;
        }

        #endregion
    }
}
