/*
 * Copies or moves a set of paths into one destination, possibly across storages, by building and
 * running one single-item copy request per path. If the destination was given as a local folder
 * path, Execute first resolves it with InternalPathToStorageItem. It then resolves the sources one
 * after another, each through a new resolver, and adds a SingleFolderStorageCopyRequest or
 * SingleFileStorageCopyRequest for each. The built requests then run strictly one at a time. Each
 * step continues from the previous callback, most via the main queue, and the first error from any
 * step ends the whole request through completion.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace fennerix
{
    class MultiStoragesCopyOrMoveRequest : StorageCopyRequestBase
    {
        /// <summary>
        /// Pairs a built sub-request with the root item the resolver returned for its source. Done
        /// is set once the sub-request has reported, successfully or not.
        /// </summary>
        private class CopyRequest
        {
            public readonly StorageCopyRequestBase Request;
            public readonly StorageItem Root;
            public bool Done;

            public CopyRequest(StorageCopyRequestBase request, StorageItem root)
            {
                this.Request = request;
                this.Root = root;
            }

            public void Cleanup()
            {
                Request.Cleanup();
            }
        }

        private string[] m_paths;
        private readonly bool m_fromLocalFiles;
        private readonly string m_toLocalFolderPath;

        private StorageItem m_toStorageRootItem;
        private StorageItem m_toStorageItem;
        private readonly InternalPathToStorageItemAccessor m_accessor;
        private readonly bool m_moves;
        private readonly bool m_notifies;

        /// <summary>
        /// m_pathIndex counts the sources resolved so far, and m_copyRequestsIndex is the
        /// sub-request being run. m_internalPathToStorageItem is the most recent resolver, kept so
        /// Cancel can stop it.
        /// </summary>
        private int m_pathIndex = 0;
        private InternalPathToStorageItem m_internalPathToStorageItem = null;

        private List<CopyRequest> m_copyRequests = new List<CopyRequest>();
        private int m_copyRequestsIndex = 0;

        /// <summary>
        /// The destination is already a storage item here, so preparing goes straight to resolving
        /// the sources.
        /// </summary>
        public MultiStoragesCopyOrMoveRequest(string[] paths, bool fromLocalFiles,
            StorageItem storageItem,
            InternalPathToStorageItemAccessor accessor,
            StorageCopyRequestListener listener, bool moves, bool notifies)
            : base(listener, false)
        {
            m_paths = paths;
            m_fromLocalFiles = fromLocalFiles;

            m_toLocalFolderPath = null;
            m_toStorageItem = storageItem;

            m_accessor = accessor;
            m_moves = moves;
            m_notifies = notifies;
        }

        /// <summary>
        /// Here the destination is a local folder path, which is resolved as a local path while
        /// preparing.
        /// </summary>
        public MultiStoragesCopyOrMoveRequest(string[] paths, bool fromLocalFiles,
            string toLocalFolderPath,
            InternalPathToStorageItemAccessor accessor,
            StorageCopyRequestListener listener, bool moves, bool notifies)
            : base(listener, false)
        {
            m_paths = paths;
            m_fromLocalFiles = fromLocalFiles;

            m_toLocalFolderPath = toLocalFolderPath;
            m_toStorageItem = null;
            m_accessor = accessor;
            m_moves = moves;
            m_notifies = notifies;
        }

        #region StorageRequest

        /// <summary>
        /// While copying, the current sub-request's own name is shown. In the three preparing
        /// states the summary gets a preparing suffix.
        /// </summary>
        public override string DisplayName
        {
            get
            {
                var displayNameSource = displayNameSource_();
                var displayNameDestination = displayNameDestination_();

                var stringManager = StringManager.Instance;
                var stringMap = new Lib.StringMap
                {
                    { "@SRC", displayNameSource },
                    { "@DST", displayNameDestination }
                };

                var displayName = stringManager.Get(
                    StringID.storageMultiFileFolderCopyRequest, stringMap);

                switch (m_state)
                {
                    case State.Waiting:
                        return displayName;

                    case State.PrepareConfirming:
                    case State.Confirming:
                    case State.Preparing:
                        return displayName + "(" + stringManager.Get(StringID.storageRequestPreparing, null) + ")";

                    case State.Copying:
                        return m_currentRequest.DisplayName;

                    case State.Completed:
                        return displayName;
                }

                //ここにはこない
                throw new System.ArgumentException();
            }
        }

        /// <summary>
        /// Averages over the sub-requests built so far, counting finished ones as 100. With three
        /// requests (one done, one at 50 and one not started) the sum is 150 and the result is 50;
        /// with none it is 0.
        /// </summary>
        public override double Progress
        {
            get
            {
                var copyRequestsSum =
                    m_copyRequests.Select(item =>
                    {
                        if (item.Done)
                            return 100;
                        else
                            return item.Request?.Progress ?? 0;
                    }).Aggregate(0.0, (sum, num) => sum + num);

                if (m_copyRequests.Count() != 0)
                    return copyRequestsSum / m_copyRequests.Count();
                else
                    return 0;
            }
        }

        public override void Execute(Action<StorageError> completion)
        {
            m_completion = completion;
            prepare();
        }

        /// <summary>
        /// Besides the base state, this stops a resolver that may be running and every sub-request
        /// not yet marked done, including built ones that have not started.
        /// </summary>
        public override void Cancel()
        {
            base.Cancel();

            if (m_internalPathToStorageItem != null)
            {
                m_internalPathToStorageItem.Cancel();
            }

            foreach (var item in m_copyRequests)
            {
                if (item.Done)
                {
                    continue;
                }

                if (item.Request != null)
                {
                    item.Request.Cancel();
                }
            }
        }

        /// <summary>
        /// Cleans up every built sub-request, finished or not.
        /// </summary>
        public override void Cleanup()
        {
            foreach (var cpReq in m_copyRequests)
            {
                cpReq.Cleanup();
            }
        }

        #endregion

        #region Internal

        /// <summary>
        /// The source list is replaced by Path.Unique's result before resolving, and display names
        /// and counts use that list. A resolver error for the destination ends the request at once.
        /// </summary>
        private void prepare()
        {
            m_state = State.Preparing;

            m_paths = Path.Unique(m_paths);

            if (m_toStorageItem == null)
            {
                pathToStorageItem(m_toLocalFolderPath, true,
                    (StorageItem storageItem, StorageItem storageRootItem, StorageError storageError) =>
                    {
                        if (storageError != null)
                        {
                            completion(storageError);
                            return;
                        }

                        m_toStorageItem = storageItem;
                        m_toStorageRootItem = storageRootItem;

                        createCopyRequests();
                    });
            }
            else
            {
                createCopyRequests();
            }
        }

        /// <summary>
        /// Resolves m_paths[m_pathIndex]; once it is known, the next index is handled in a block
        /// posted to the main queue. A missing item ends everything with the resolver's error.
        /// After the last path, execution starts on the main queue.
        /// </summary>
        private void createCopyRequests()
        {
            m_state = State.Preparing;

            if (m_pathIndex < m_paths.Count())
            {
                pathToStorageItem(m_paths[m_pathIndex], m_fromLocalFiles,
                    (storageItem, storageRootItem, storageError) =>
                    {
                        if (storageItem == null)
                        {
                            completion(storageError);
                            return;
                        }

                        // Folders and files get different sub-requests, all sharing this request's
                        // listener, the current DoNotConfirm value, and the move and notify flags.
                        if (storageItem.IsFolder)
                        {
                            m_copyRequests.Add(new CopyRequest(
                                new SingleFolderStorageCopyRequest(storageItem, m_toStorageItem, null,
                                m_listener, DoNotConfirm, m_moves, m_notifies),
                                storageRootItem));
                        }
                        else
                        {
                            m_copyRequests.Add(new CopyRequest(
                                new SingleFileStorageCopyRequest(storageItem, m_toStorageItem, null,
                                m_listener, DoNotConfirm, m_moves, m_notifies),
                                storageRootItem));
                        }

                        DispatchQueue.Main.Async(() =>
                        {
                            m_pathIndex += 1;
                            createCopyRequests();
                        });
                    });
            }
            else
            {
                DispatchQueue.Main.Async(() =>
                {
                    executeCopyRequests();
                });
            }
        }

        /// <summary>
        /// Runs sub-request number m_copyRequestsIndex. When it reports, this either ends with its
        /// error or continues with the next one. After the last one, completion is called without
        /// an error.
        /// </summary>
        private void executeCopyRequests()
        {
            m_state = State.Copying;

            if (m_copyRequestsIndex < m_copyRequests.Count())
            {
                var copyRequest = m_copyRequests[m_copyRequestsIndex].Request;

                m_currentRequest = copyRequest;

                m_currentRequest.Execute((StorageError storageError) =>
                {
                    m_copyRequests[m_copyRequestsIndex].Done = true;

                    if (storageError != null)
                    {
                        completion(storageError);
                        return;
                    }

                    // If a sub-request comes back with DoNotConfirm set, the flag is copied to
                    // this request and to every sub-request, so the later ones use it as well.
                    if (copyRequest.DoNotConfirm)
                    {
                        DoNotConfirm = true;
                        m_copyRequests.ForEach((item) =>
                        {
                            item.Request.DoNotConfirm = true;
                        });
                    }

                    m_copyRequestsIndex += 1;
                    executeCopyRequests();
                });
            }
            else
            {
                completion();
            }
        }

        /// <summary>
        /// Every ending goes through here: the state becomes Completed and the stored callback runs
        /// on the main queue.
        /// </summary>
        private void completion(StorageError storageError = null)
        {
            DispatchQueue.Main.Async(() =>
            {
                m_state = State.Completed;
                m_completion(storageError);
            });
        }

        /// <summary>
        /// Lists at most three names, comma-separated, each passed through Path.RemoveFirstSlash;
        /// storage paths first go through Path.RemoveFirst(path, 1). With five sources the text
        /// reads like a,b,c...
        /// </summary>
        private string displayNameSource_()
        {
            var LIMIT_COUNT = 3;

            var displayText = "";
            for (var i = 0; i < m_paths.Count(); i += 1)
            {
                var path = m_paths[i];
                path = m_fromLocalFiles ? path : Path.RemoveFirst(path, 1);

                displayText += (i == 0 ? "" : ",") + Path.RemoveFirstSlash(path);
                if (i == LIMIT_COUNT - 1)
                {
                    break;
                }
            }

            if (LIMIT_COUNT < m_paths.Count())
            {
                displayText += "...";
            }

            return displayText;
        }

        /// <summary>
        /// Before a local destination is resolved, its path is shown; afterwards the resolved
        /// item's full path is shown.
        /// </summary>
        private string displayNameDestination_()
        {
            if (m_toStorageItem != null) // toがstoragefile？
            {
                return Path.RemoveFirstSlash(StorageItemUtil.FullPath(m_toStorageItem));
            }
            else
            {
                return Path.RemoveFirstSlash(m_toLocalFolderPath);
            }
        }

        /// <summary>
        /// Each call replaces m_internalPathToStorageItem with a new resolver before starting it.
        /// </summary>
        private void pathToStorageItem(string path, bool fromLocalFiles,
            Action<StorageItem, StorageItem, StorageError> completion)
        {
            m_internalPathToStorageItem =
                new InternalPathToStorageItem(path, fromLocalFiles, m_accessor);
            m_internalPathToStorageItem.Execute(completion);
        }

        #endregion
    }
}
