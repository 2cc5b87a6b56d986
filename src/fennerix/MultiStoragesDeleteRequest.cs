/*
 * Deletes a set of storage entries one after another and reports a single result. Built from
 * paths, the entries are first resolved into storage items one at a time through
 * InternalPathToStorageItem, and each item's delete request is queued on the main thread. Built
 * from items, the delete requests are created at once and resolution is skipped.
 * ExecuteDeleteRequests then runs the queued requests in order, each one starting only when the
 * previous one reports success. The first error, or the end of the list, goes to Completion, which
 * calls the caller's callback on the main thread.
 */
using System.Linq;
using System.Collections.Generic;
using System;
using System.Diagnostics;
using Lib;

namespace fennerix
{
    class MultiStoragesDeleteRequest : StorageLogHelper, StorageRequest
    {
        /// <summary>
        /// Path form: nothing is resolved here. The delete requests are built later, in Prepare,
        /// which runs only when Execute finds m_deleteRequests empty.
        /// </summary>
        public MultiStoragesDeleteRequest(String[] paths, InternalPathToStorageItemAccessor accessor, bool notifies)
        {
            this.m_paths = paths;
            this.m_accessor = accessor;
            this.m_notifies = notifies;
        }
        /// <summary>
        /// Item form: m_paths is kept only for DisplayName, and each delete request is created now
        /// with a null Root. For an empty array, Execute still goes through Prepare with no paths
        /// and completes with a null error.
        /// </summary>
        public MultiStoragesDeleteRequest(StorageItem[] items, bool notifies)
        {
            this.m_paths = items.Select(item => InternalStoragePath.Build(item)).ToArray();
            this.m_notifies = notifies;
            foreach (var item in items)
            {
                this.m_deleteRequests.Add(new DeleteRequest(item.Delete(this.m_notifies), null));
            }
        }

        public string DisplayName
        {
            get
            {
                string dest = this.DisplayNameDestination();
                var sm = StringManager.Instance;
                string waitMsg = sm.Get(StringID.storageMultiFileFolderDeleteRequest, new StringMap() { { "@DST", dest } });
                // Waiting and Completed both show the plain message. While deleting, the running
                // request's own name replaces it.
                switch (this.m_state) {
                    case State.Waiting:
                        return waitMsg;
                    case State.Preparing:
                        return waitMsg + "(" + sm.Get(StringID.storageRequestPreparing) + ")";
                    case State.Deleting:
                        return this.m_currentRequest.DisplayName;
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
                // An entry whose Request is null counts as finished (100). For example, four
                // requests at 100, 100, 50 and 0 give 250 / 4 = 62.5. An empty list gives 0 rather
                // than dividing by zero.
                var doubleProgresses = from item in this.m_deleteRequests select item.Request?.Progress ?? 100.0;
                var sumProgress = doubleProgresses.Aggregate(0.0, (sum, num) => sum + num);
                return this.m_deleteRequests.Count() != 0 ? sumProgress / this.m_deleteRequests.Count() : 0.0;
            }
        }

        public void Execute(Action<StorageError> completion)
        {
            this.m_completion = completion;
            // An empty list means the requests still have to be built from m_paths. Otherwise they
            // already exist, and deleting starts on the next main-queue turn.
            if (this.m_deleteRequests.Count == 0) {
                this.Prepare();
            } else {
                DispatchQueue.Main.Async(() => this.ExecuteDeleteRequests());
            }
        }

        /// <summary>
        /// Only the running delete and the current path resolver are cancelled. A cancelled delete
        /// that reports an error stops the chain in ExecuteDeleteRequests.
        /// </summary>
        public void Cancel()
        {
            this.m_currentRequest?.Cancel();
            this.m_internalPathToStorageItem?.Cancel();
        }

        public void Cleanup()
        {
            this.m_currentRequest?.Cleanup();
        }

        private void Prepare()
        {
            this.m_state = State.Preparing;

            // m_paths is replaced by the result of Path.Unique before any resolving, so
            // DisplayNameDestination and CreateDeleteRequests both work on the reduced list. The
            // trace lists the paths before and after.
            var paths = Path.Unique(this.m_paths);
            Trace.WriteLine("from");
            foreach (var path in this.m_paths) {
                Trace.WriteLine(" " + path);
            }
            Trace.WriteLine("to");
            foreach (var path in paths) {
                Trace.WriteLine(" " + path);
            }
            this.m_paths = paths;
            this.CreateDeleteRequests();
        }

        /// <summary>
        /// Resolves m_paths[m_pathIndex] and calls itself again for the next path, so only one
        /// resolver runs at a time.
        /// </summary>
        private void CreateDeleteRequests() // Note: main thread only
        {
            this.m_state = State.Preparing;
            if (this.m_pathIndex < this.m_paths.Count()) {
                this.PathToStorageItem(this.m_paths[this.m_pathIndex], false, (storageItem, storageRootItem, storageError) => {
                        // Note: background thread
                        if (storageItem != null) {
                            Trace.WriteLine("delete " + storageItem.DisplayName);
                            // The list is filled on the main thread, where Progress reads it.
                            DispatchQueue.Main.Async(() => {
                                this.m_deleteRequests.Add(new DeleteRequest(storageItem.Delete(this.m_notifies), storageRootItem));
                                // The index moves on only after the request for this path is
                                // stored. The list order therefore matches the path order.
                                this.m_pathIndex++;
                                this.CreateDeleteRequests();
                            });
                        } else {
                            // A path that does not resolve to an item ends the whole request with
                            // its error. Requests already queued for earlier paths are never
                            // executed.
                            this.Completion(storageError);
                        }});
            } else {
                DispatchQueue.Main.Async(() => this.ExecuteDeleteRequests());
            }
        }

        /// <summary>
        /// Runs m_deleteRequests[m_deleteRequestsIndex] and moves to the next one only on success.
        /// The first error ends the chain, and entries deleted before it stay deleted.
        /// </summary>
        private void ExecuteDeleteRequests()
        {
            this.m_state = State.Deleting;
            if (this.m_deleteRequestsIndex < this.m_deleteRequests.Count()) {
                this.m_currentRequest = this.m_deleteRequests[this.m_deleteRequestsIndex].Request;
                this.m_currentRequest.Execute((storageError) => {
                        if (storageError == null) {
                            this.m_deleteRequestsIndex++;
                            this.ExecuteDeleteRequests();
                        } else {
                            this.Completion(storageError);
                        }});
            } else {
                this.Completion(null);
            }
        }

        /// <summary>
        /// The state is set to Completed on the main queue just before the callback, so a
        /// DisplayName read from inside the callback shows the plain message.
        /// </summary>
        private void Completion(StorageError storageError)
        {
            DispatchQueue.Main.Async(() => {
                    this.m_state = State.Completed;
                    this.m_completion(storageError);
            });
        }

        /// <summary>
        /// Up to three paths are listed, and "..." is added whenever there are more than three.
        /// </summary>
        private String DisplayNameDestination()
        {
            int maxDisplayNumber = 3;
            string dest = "";
            // With paths p1 to p5, the loop stops after the third one and the result is
            // "p1,p2,p3...". Names are joined with a comma and no space.
            for (int i = 0; i < this.m_paths.Count(); i++) {
                string fromPath = this.m_paths[i];
                // NOTE: DisplayName of RootTopItem == "/"
                dest += (i != 0 ? "," : "") + Path.RemoveFirstSlash(Path.RemoveFirst(fromPath, 1));
                if (i + 1 == maxDisplayNumber) {
                    break;
                }
            }
            if (maxDisplayNumber < this.m_paths.Count()) {
                dest += "...";
            }
            return dest;
        }

        /// <summary>
        /// Each call replaces m_internalPathToStorageItem, so Cancel reaches only the resolver for
        /// the current path.
        /// </summary>
        private void PathToStorageItem(String path, Boolean fromLocalFiles, Action<StorageItem,StorageItem,StorageError> completion)
        {
            this.m_internalPathToStorageItem = new InternalPathToStorageItem(path, fromLocalFiles, this.m_accessor);
            this.m_internalPathToStorageItem.Execute(completion);
        }

        /// <summary>
        /// Pairs a delete request with the root item returned alongside the resolved item. Root is
        /// null for requests built from items.
        /// </summary>
        private struct DeleteRequest
        {
            public DeleteRequest(StorageRequest request, StorageItem root)
            {
                this.Request = request;
                this.Root = root;
            }

            public StorageRequest Request;
            public StorageItem Root;
        }

        /// <summary>
        /// Moves from Waiting to Preparing (resolving paths) to Deleting, then to Completed inside
        /// Completion. Only DisplayName reads it.
        /// </summary>
        private enum State
        {
            Waiting,
            Preparing,
            Deleting,
            Completed,
        }

        private State m_state = State.Waiting;
        private String[] m_paths;
        private InternalPathToStorageItemAccessor m_accessor;
        private bool m_notifies;
        private Action<StorageError> m_completion;
        /// <summary>
        /// Index into m_paths of the next path to resolve. It is advanced only on the main queue.
        /// </summary>
        private int m_pathIndex;
        private List<DeleteRequest> m_deleteRequests = new List<DeleteRequest>();
        private StorageRequest m_currentRequest;
        /// <summary>
        /// Index into m_deleteRequests of the running request.
        /// </summary>
        private int m_deleteRequestsIndex;
        private InternalPathToStorageItem m_internalPathToStorageItem;
    }
}
