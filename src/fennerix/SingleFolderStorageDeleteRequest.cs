/*
 * Deletes a folder and everything in it, depth first, one request at a time. CreateDeleteRequests
 * lists the folder's children and queues a nested SingleFolderStorageDeleteRequest for each
 * subfolder, a plain delete for each file, and the folder's own delete last, so the folder is
 * removed only after its contents. Every step, the listing included, goes through the private
 * Execute wrapper. It tracks the running request for Cancel and ends the whole run on the first
 * error or cancel.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using Lib;

namespace fennerix
{
    class SingleFolderStorageDeleteRequest : StorageLogHelper, StorageRequest
    {
        public SingleFolderStorageDeleteRequest(StorageItem folderItem, bool notifies)
        {
            this.m_folderItem = folderItem;
            this.m_notifies = notifies;
        }

        public string DisplayName
        {
            get
            {
                string dest = Path.RemoveFirstSlash(StorageItemUtil.FullPath(this.m_folderItem));
                var sm = StringManager.Instance;
                string waitMsg = sm.Get(StringID.storageSingleFolderDeleteRequest, new StringMap() { { "@DST", dest } });
                switch (this.m_state) {
                    case State.Waiting:
                        return waitMsg;
                    case State.Preparing:
                        return waitMsg + "(" + sm.Get(StringID.storageRequestPreparing) + ")";
                    case State.Deleting:
                        // While deleting, the running step's name is shown. When none is set, the
                        // plain message is shown.
                        return this.m_currentRequest?.DisplayName ?? waitMsg;
                    case State.Completed:
                        return waitMsg;
                    default:
                        throw new ArgumentException();
                }
            }
        }

        public double Progress
        {
            get
            {
                if (this.m_deleteRequests == null) {
                    return 0.0;
                }
                // Averages every queued step, the folder's own delete included. A nested folder
                // request reports its own average. Example: a file delete at 100, a subfolder at
                // 50 and the folder delete at 0 give 50.
                var doubleProgresses = from item in this.m_deleteRequests select item?.Progress ?? 100.0;
                var sumProgress = doubleProgresses.Aggregate(0.0, (sum, num) => sum + num);
                return this.m_deleteRequests.Count() != 0 ? sumProgress / this.m_deleteRequests.Count() : 0.0;
            }
        }

        public void Execute(Action<StorageError> completion)
        {
            this.m_completion = completion;
            this.CreateDeleteRequests(this.m_folderItem);
        }

        public void Cancel()
        {
            // The running request is canceled, and the flag keeps the later deletes from running
            // even if it does not report an error.
            this.m_canceled = true;
            this.m_currentRequest?.Cancel();
        }

        public void Cleanup()
        {
            this.m_currentRequest?.Cleanup();
            // Each queued step is cleaned up, including steps that never ran.
            this.m_deleteRequests?.ForEach(item => item.Cleanup());
        }

        private void CreateDeleteRequests(StorageItem folderItem)
        {
            this.m_state = State.Preparing;
            Execute(folderItem.EnumChildren(), () => {
                    var deleteRequests = new List<StorageRequest>();
                    foreach (StorageItem childItem in folderItem.Children) {
                        // Example: folder A holding file f and folder B, with B holding g, gives A
                        // the list [delete f, delete B's contents, delete A] when f is listed
                        // before B. The items are then removed in the order f, g, B, A.
                        deleteRequests.Add(childItem.IsFolder ? (StorageRequest)new SingleFolderStorageDeleteRequest(childItem, this.m_notifies) : childItem.Delete(this.m_notifies));
                    }
                    // The folder's own delete is queued last, after all of its children.
                    deleteRequests.Add(folderItem.Delete(this.m_notifies));
                    this.m_deleteRequests = deleteRequests;
                    this.m_deleteRequestsIndex = 0;
                    this.ExecuteDeleteRequests();
            });
        }

        private void ExecuteDeleteRequests()
        {
            this.m_state = State.Deleting;
            if (this.m_deleteRequestsIndex < this.m_deleteRequests.Count()) {
                Execute(this.m_deleteRequests[this.m_deleteRequestsIndex], () => {
                        this.m_deleteRequestsIndex++;
                        this.ExecuteDeleteRequests();
                });
            } else {
                this.Completion(null);
            }
        }

        /// <summary>
        /// Listing and deleting both go through here, so Cancel can reach whichever request is
        /// running. m_currentRequest is cleared when the request calls back, before the next step
        /// is chosen.
        /// </summary>
        private void Execute(StorageRequest request, Action completion)
        {
            this.m_currentRequest = request;
            this.m_currentRequest.Execute((storageError) => {
                    this.m_currentRequest = null;
                    if (storageError == null && !this.m_canceled) {
                        completion();
                    } else {
                        // The first failing child, or a cancel, ends the whole delete, and the
                        // items already deleted stay deleted.
                        this.Completion(storageError ?? new StorageError(StorageErrorNS.Code.Canceled));
                    }
            });
        }

        private void Completion(StorageError storageError)
        {
            // The state becomes Completed on the main queue just before the caller's callback
            // runs.
            DispatchQueue.Main.Async(() => {
                    this.m_state = State.Completed;
                    this.m_completion(storageError);
            });
        }

        private enum State
        {
            Waiting,
            Preparing,
            Deleting,
            Completed,
        }
        
        private State m_state = State.Waiting;
        private readonly StorageItem m_folderItem;
        private readonly bool m_notifies;
        private StorageRequest m_currentRequest;
        private bool m_canceled;
        private List<StorageRequest> m_deleteRequests;
        private int m_deleteRequestsIndex;
        private Action<StorageError> m_completion;
    }
}
