/*
 * Copies a folder tree, or moves it, by creating a folder in the target and then copying the
 * source's children into it one at a time. After ConfirmOverwrite accepts, CreateCopyRequests
 * creates the folder, finds it among the target's children, lists the source's children and builds
 * one request per child: a nested SingleFolderStorageCopyRequest for each subfolder and a
 * SingleFileStorageCopyRequest for each file. ExecuteFolderCopyRequests runs these in order and
 * spreads a DoNotConfirm answer to every sibling. For a move, it deletes the source folder at the
 * end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lib;

namespace fennerix
{
    class SingleFolderStorageCopyRequest : StorageCopyRequestBase
    {
        public SingleFolderStorageCopyRequest(StorageItem fromFolderItem, StorageItem toFolderItem, String folderName, StorageCopyRequestListener listener, bool doNotConfirm, bool moves, bool notifies) : base(listener, doNotConfirm)
        {
            this.m_fromFolderItem = fromFolderItem;
            this.m_toFolderItem = toFolderItem;
            // Without an explicit name, the new folder takes the source folder's DisplayName.
            // Nested folder requests are always built this way.
            this.m_folderName = folderName ?? fromFolderItem.DisplayName;
            this.m_moves = moves;
            this.m_notifies = notifies;
        }

        public override String DisplayName
        {
            get
            {
                string from = Path.RemoveFirstSlash(StorageItemUtil.FullPath(this.m_fromFolderItem));
                string dest = Path.RemoveFirstSlash(StorageItemUtil.FullPath(this.m_toFolderItem));
                var sm = StringManager.Instance;
                string waitMsg = sm.Get(StringID.storageMultiFileFolderCopyRequest, new StringMap() { { "@SRC", from }, { "@DST", dest } });
                switch (this.m_state) {
                    case State.Waiting:
                        return waitMsg;
                    case State.PrepareConfirming:
                    case State.Confirming:
                    case State.Preparing:
                        return waitMsg + "(" + sm.Get(StringID.storageRequestPreparing) + ")";
                    case State.Copying:
                        // While copying, the running child's name is shown. Between children, when
                        // none is set, the plain message is shown.
                        return this.m_currentRequest?.DisplayName ?? waitMsg;
                    case State.Completed:
                        return waitMsg;
                    default:
                        throw new ArgumentException();
                }
            }
        }

        public override double Progress
        {
            get
            {
                if (this.m_copyRequests == null) {
                    return 0.0;
                }
                // Each child counts equally, whether it is a file or a whole subfolder. For
                // example, three children at 100, 40 and 10 give 50. Before the list exists, or
                // when it is empty, the value is 0.
                IEnumerable<double> doubleProgresses = from item in this.m_copyRequests select item?.Progress ?? 100.0;
                double sumProgress = doubleProgresses.Aggregate(0.0, (sum, num) => sum + num);
                return this.m_copyRequests.Count() != 0 ? sumProgress / this.m_copyRequests.Count() : 0.0;
            }
        }

        public override void Execute(Action<StorageError> completion)
        {
            this.m_completion = completion;
            this.ConfirmOverwrite(this.m_fromFolderItem, this.m_toFolderItem, this.m_folderName, () => {
                    this.CreateCopyRequests();
            });
        }

        public override void Cancel()
        {
            base.Cancel();
            // Children that have not started yet are also cancelled.
            this.m_copyRequests?.ForEach(item => item?.Cancel());
            this.m_deleteFolderRequest?.Cancel();
        }

        public override void Cleanup()
        {
            if (this.m_copyRequests != null) {
                foreach (StorageCopyRequestBase item in this.m_copyRequests) {
                    item.Cleanup();
                }
            }
        }

        /// <summary>
        /// Lets the caller hand over the new folder's item directly. CreateCopyRequests then skips
        /// searching the target's children by name.
        /// </summary>
        public void SetFirstNewFolderItem(StorageItem folderItem)
        {
            this.m_firstNewFolderItem = folderItem;
        }

        private void CreateCopyRequests()
        {
            StorageItem fromItem = this.m_fromFolderItem;
            StorageItem toItem = this.m_toFolderItem;
            this.m_state = State.Preparing;
            // Each step starts from the previous step's callback: create the folder, list the
            // target, then list the source.
            Execute(toItem.CreateFolder(this.m_folderName, null), () => {
                    // Get an item of the new folder
                    Execute(toItem.EnumChildren(), () => {
                            StorageItem newToItem = null;
                            if (this.m_firstNewFolderItem != null) {
                                newToItem = this.m_firstNewFolderItem;
                            } else {
                                // Example: copying source "photos" with no new name creates
                                // "photos" and then takes the first child of the target whose
                                // DisplayName is "photos".
                                foreach (StorageItem childItem in toItem.Children) {
                                    // The match is made on the name the folder was created
                                    // with. SetFirstNewFolderItem bypasses this search.
                                    if (childItem.DisplayName == this.m_folderName) {
                                        newToItem = childItem;
                                        break;
                                    }
                                }
                            }
                            if (newToItem == null) {
                                // If no child of the target matches the name, the copy ends with
                                // FileOrFolderRemoved and no children are copied.
                                this.Completion(new StorageError(StorageErrorNS.Code.FileOrFolderRemoved, ""));
                            } else {
                                // Execute children
                                Execute(fromItem.EnumChildren(), () => {
                                        var copyRequests = new List<StorageCopyRequestBase>();
                                        foreach (StorageItem childItem in fromItem.Children) {
                                            if (childItem.IsFolder) {
                                                // A null name keeps each child's own name. Listener,
                                                // confirmation choice, move and notify settings are
                                                // passed down unchanged.
                                                copyRequests.Add(new SingleFolderStorageCopyRequest(childItem, newToItem, null, this.m_listener, this.DoNotConfirm, this.m_moves, this.m_notifies));
                                            } else {
                                                copyRequests.Add(new SingleFileStorageCopyRequest(childItem, newToItem, null, this.m_listener, this.DoNotConfirm, this.m_moves, this.m_notifies));
                                            }
                                        }
                                        this.m_copyRequests = copyRequests;
                                        this.m_copyRequestsIndex = 0;
                                        this.ExecuteFolderCopyRequests();
                                });
                            }
                    });
            });
        }

        /// <summary>
        /// Runs m_copyRequests[m_copyRequestsIndex] and moves on from its callback, so only one
        /// child copies at a time.
        /// </summary>
        private void ExecuteFolderCopyRequests()
        {
            this.m_state = State.Copying;
            if (this.m_copyRequestsIndex < this.m_copyRequests.Count) {
                StorageCopyRequestBase copyRequest = this.m_copyRequests[this.m_copyRequestsIndex];
                Execute(copyRequest, () => {
                        // When a child ends with DoNotConfirm set, this request and every child,
                        // including those already finished, are marked too. Later siblings then
                        // skip the overwrite prompt.
                        if (copyRequest.DoNotConfirm) {
                            this.DoNotConfirm = true;
                            this.m_copyRequests.ForEach(item => item.DoNotConfirm = true);
                        }
                        this.m_copyRequestsIndex++;
                        this.ExecuteFolderCopyRequests();
                });
            } else {
                // For a move, the source folder is removed only after the last child request has
                // called back.
                if (this.m_moves) {
                    this.RemoveFolder();
                } else {
                    this.Completion(null);
                }
            }
        }

        private void RemoveFolder()
        {
            // A source folder that cannot be deleted is left in place, and the move still
            // completes with no error.
            if (this.m_fromFolderItem.CanDelete) {
                this.m_deleteFolderRequest = this.m_fromFolderItem.Delete(this.m_notifies);
                this.m_deleteFolderRequest.Execute((storageError) => {
                        this.Completion(storageError);
                });
            } else {
                this.Completion(null);
            }
        }

        private readonly StorageItem m_fromFolderItem;
        private readonly StorageItem m_toFolderItem;
        private readonly String m_folderName;
        private readonly bool m_moves;
        private readonly bool m_notifies;
        private StorageItem m_firstNewFolderItem;
        private List<StorageCopyRequestBase> m_copyRequests;
        private int m_copyRequestsIndex;
        private StorageRequest m_deleteFolderRequest;
    }
}
