/*
 * Lists the contents of one local folder and stores them as LocalFileStorageItem children of the
 * item that asked. The constructor takes the item's storage path and the item itself. Execute does
 * the file system work on a pool thread and builds a fresh list. Only on the main queue does it
 * hand that list to SetChildren, set Progress to 100 and call the completion. On Windows the
 * storage root "/" is answered with the logical drives instead of a directory listing. Cancel and
 * Cleanup do nothing, so a started listing runs to its end.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace fennerix
{
    class LocalFileEnumChildrenRequest : StorageLogHelper, StorageRequest
    {
        private readonly string m_path;
        private readonly LocalFileStorageItem m_storageItem;
        private bool m_completed = false;

        public LocalFileEnumChildrenRequest(string path,
            LocalFileStorageItem storageItem)
        {
            m_path = path;
            m_storageItem = storageItem;
        }

        #region StorageRequest

        public string DisplayName
        {
            get
            {
                var stringManager = StringManager.Instance;
                var stringMap = new Lib.StringMap
                {
                    { "@TARGET", m_storageItem.DisplayName }
                };

                var displayName =
                    stringManager.Get(StringID.storageEnumChildrenRequest, stringMap);
                return displayName;
            }
        }

        public double Progress
        {
            get
            {
                if (!m_completed)
                {
                    return 0;
                }

                return 100;
            }
        }

        public void Execute(Action<StorageError> completion)
        {
            var logString = LOG + ":list " + m_path;
            logger.D(logString);

            var parent = m_storageItem;
            var path = m_path;
            Task.Run(() =>
            {
                var children = new List<LocalFileStorageItem>();
                try
                {
                    // The root "/" lists the logical drives as folder items, with no size or date;
                    // where '/' separates folders (not Windows), the root is listed as a folder.
                    if (path == "/" && System.IO.Path.DirectorySeparatorChar == '\\')
                    {
                        // A drive string such as C:\ from GetLogicalDrives is stored under the
                        // name C:. The separator is added back in the other branch when that
                        // drive's own contents are listed.
                        foreach (string drive in Directory.GetLogicalDrives())
                        {
                            var driveName = drive;
                            if (driveName.Last() == '\\')
                            {
                                // \なしが標準とする
                                driveName = driveName.Substring(0, driveName.Count() - 1);
                            }
                            var item =
                                new LocalFileStorageItem(
                                    parent, true, driveName, null, null);

                            children.Add(item);
                        }
                    }
                    else
                    {
                        path = LocalFileStorageItem.ToLocalPath(path);
                        // Appending a backslash makes a bare drive name like "C:" mean the drive
                        // root rather than the current directory on that drive.
                        // Elsewhere the root "/" keeps its single separator ("//" would read as UNC).
                        path = path.TrimEnd(System.IO.Path.DirectorySeparatorChar) + System.IO.Path.DirectorySeparatorChar;//フォルダだと明示
                        // Folders come first and files after them, each group in the order the
                        // file system returns them. No sorting is done here.
                        var paths = new List<string>(Directory.GetDirectories(path));

                        paths.AddRange(Directory.GetFiles(path));
                        foreach (var childPath in paths)
                        {
                            // The name is taken from the full child path after backslashes become
                            // slashes, so Path.Last sees storage-style separators. Entries named
                            // "." or ".." are skipped should they appear.
                            var name = Path.Last(childPath.Replace('\\', '/'), 1);
                            if (name == "." || name == "..")
                            {
                                continue;
                            }
                            try
                            {
                                // FileInfo reads the attributes and timestamp. Folders keep a null
                                // size, and the local LastWriteTime becomes a DateTimeOffset with
                                // the machine's current offset.
                                var fileInfo = new System.IO.FileInfo(childPath);
                                var isFolder = fileInfo.Attributes.HasFlag(FileAttributes.Directory);

                                long? size = null;
                                var date = new DateTimeOffset(fileInfo.LastWriteTime);

                                if (!isFolder)
                                {
                                    size = fileInfo.Length;
                                }

                                var item = new LocalFileStorageItem(
                                    parent, isFolder, name, size, date);
                                children.Add(item);
                            }
                            catch (Exception)
                            {
                                // 中断する必要のないエラースキップしてPostできない場合、ファイルリストが中途半端な状態でストップする
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // A failure of the whole listing, such as a missing or unreadable folder, is
                    // only written to the trace. The completion below still reports no error and
                    // stores whatever children were gathered, possibly none.
                    System.Diagnostics.Trace.WriteLine(e);
                }

                // Because the children are replaced on the main queue, readers of Children on that
                // queue never see a half-built list.
                DispatchQueue.Main.Async(() =>
                {
                    m_storageItem.SetChildren(children);
                    m_completed = true;
                    completion(null);
                });
            });
        }

        public void Cancel()
        {
        }

        public void Cleanup()
        {
        }

        #endregion

        #region StorageLogHelper

        private readonly string LOG = Constants.LOCALFILE_LOG_TITLE;

        #endregion
    }
}
