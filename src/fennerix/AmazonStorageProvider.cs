/*
 * Models an S3 storage tree as items that carry the state shown to listeners and start requests
 * against buckets. The root is itself an AmazonS3StorageItem, bucket items hang directly under it,
 * and folders and files sit below buckets; path helpers walk the Parent chain to tell these levels
 * apart. Items hold only weak references to the root and the parent, and the root supplies
 * capabilities, the shared listener list and rename bookkeeping. Each mutating operation returns a
 * request built with an execution callback and a completion callback. The execution callback puts
 * a placeholder into the parent's cached children, and the completion callback confirms it or
 * rolls it back; m_processings remembers what each placeholder displaced.
 */
using System;
using System.Collections.Generic;
using LibS3;
using System.Net.Http;

namespace fennerix
{
    /// <summary>
    /// Base item whose defaults describe an unnamed folder with no parent and no children; every
    /// operation here returns an InvalidStorageRequest, and the subclasses below override what they
    /// support.
    /// </summary>
    class AmazonS3StorageItem : StorageLogHelper, StorageItem
    {
        /// <summary>
        /// Raw state of this item only; the State getter can report Deleting even when this field
        /// says otherwise.
        /// </summary>
        internal StorageItemState m_state;

        /// <summary>
        /// Weak, so items do not keep the root alive; once it is collected, m_root yields null and
        /// every m_root?. call quietly does nothing.
        /// </summary>
        internal System.WeakReference<AmazonS3StorageRootItem> m_weakRoot = new System.WeakReference<AmazonS3StorageRootItem>(null);

        public AmazonS3StorageItem(AmazonS3StorageRootItem root)
        {
            m_weakRoot.SetTarget(root);
        }

        public virtual bool IsFolder
        {
            get
            {
                return true;
            }
        }

        public virtual string Name
        {
            get
            {
                return "";
            }
        }

        public virtual string DisplayName
        {
            get
            {
                return Name;
            }
        }

        public virtual long? Size
        {
            get
            {
                return null;
            }
        }

        public virtual DateTimeOffset? Date
        {
            get
            {
                return null;
            }
        }

        public virtual StorageItem Parent
        {
            get
            {
                return null;
            }
        }

        public virtual StorageItem[] Children
        {
            get
            {
                return null;
            }
        }

        public virtual StorageItemState State
        {
            get
            {
                // Any ancestor in Deleting makes this item report Deleting too, so deleting a
                // folder marks its whole loaded subtree without touching each child's m_state.
                for (var parent = Parent; parent != null; parent = parent.Parent)
                {
                    if (parent.State == StorageItemState.Deleting)
                    {
                        return StorageItemState.Deleting;
                    }
                }
                return m_state;
            }
        }

        public virtual double? StateProgress
        {
            get
            {
                return null;
            }
        }

        public virtual StoragePermission? Permission
        {
            get
            {
                return null;
            }
        }

        public virtual StorageCapability Capabilities
        {
            get
            {
                // Folder or file capabilities come from the root; if the root has been collected,
                // capabilities is null and Empty is returned.
                var capabilities = IsFolder ? m_root?.FolderCapabilities : m_root?.FileCapabilities;
                return capabilities == null ? StorageCapability.Empty : capabilities.GetValueOrDefault();
            }
        }

        public virtual bool CanUpload
        {
            get
            {
                return false;
            }
        }

        public virtual bool CanCreateFolder
        {
            get
            {
                return false;
            }
        }

        public virtual bool CanDelete
        {
            get
            {
                return true;
            }
        }

        public virtual bool CanRename
        {
            get
            {
                return true;
            }
        }

        public virtual FolderOption? FolderOption
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Listeners live on the root, so registering through any item subscribes to events from
        /// the whole tree.
        /// </summary>
        public virtual void Add(StorageItemListener listener)
        {
            m_root?.Add(listener);
        }

        public virtual void Remove(StorageItemListener listener)
        {
            m_root?.Remove(listener);
        }

        public virtual StorageRequest EnumChildren()
        {
            return new InvalidStorageRequest();
        }

        public virtual void Close()
        {
            // nop
        }

        public virtual StorageRequest Download(
            string relativePath,
            StorageWriteStream stream, string streamName,
            bool notifies)
        {
            return new InvalidStorageRequest();
        }

        public virtual StorageRequest Upload(StorageReadStream stream, string streamName, string name, bool notifies)
        {
            return new InvalidStorageRequest();
        }

        public virtual StorageRequest CreateFolder(string name, FolderOption.Value[] options)
        {
            return new InvalidStorageRequest();
        }

        public virtual StorageRequest Delete(bool notifies)
        {
            return new InvalidStorageRequest();
        }

        public virtual StorageRequest Rename(string newName)
        {
            return new InvalidStorageRequest();
        }

        public virtual StorageRequest GetPermission()
        {
            return new InvalidStorageRequest();
        }

        public virtual StorageRequest SetPermission(StoragePermission permission)
        {
            return new InvalidStorageRequest();
        }

        public virtual string PublicURLString(bool isSecure)
        {
            return "";
        }

        /// <summary>
        /// Factory used by listing, Upload and CreateFolder to wrap an S3File as a child of parent.
        /// </summary>
        public virtual AmazonS3StorageChildItem CreateChild(AmazonS3StorageRootItem root, S3File s3File, AmazonS3StorageItem parent, S3Bucket s3Bucket)
        {
            return new AmazonS3StorageChildItem(root, s3File, parent, s3Bucket: s3Bucket);
        }

        /// <summary>
        /// Base items have no listing; null means no S3 request was started.
        /// </summary>
        public virtual S3Request EnumChildren(AmazonS3EnumChildrenRequest request, Action<StorageError> completion)
        {
            return null;
        }

        internal void Set(StorageItemState state)
        {
            m_state = state;
        }


        /// <summary>
        /// Lists item's path in s3Bucket and wraps each returned S3File as a child whose parent is
        /// item. The completion receives either the children and a null error, or a null array and
        /// the converted error, never both.
        /// </summary>
        internal S3Request EnumChildren(AmazonS3StorageItem item, S3Bucket s3Bucket, Action<AmazonS3StorageChildItem[], StorageError> completion)
        {
            string path = item.FullPath();
            logger.D(logTitle + ":request list " + path);
            return s3Bucket.List(path, (S3Request request, S3File[] s3Files, S3Error s3Error) =>
            {
                if(s3Error == null)
                {
                    var children = new List<AmazonS3StorageChildItem>();
                    foreach (var s3File in s3Files)
                    {
                        children.Add(CreateChild(m_root, s3File, item, s3Bucket: s3Bucket));
                    }
                    logger.D(logTitle + ":response " + s3Files.Length + " files/folders");

                    completion(children.ToArray(), null);
                }
                else {
                    var error = ToStorageError(s3Error);
                    logger.D(logTitle + ":response " + error);

                    completion(null, error);
                }
            });
        }

        /// <summary>
        /// Finds the ancestor whose parent is the root. For root &gt; bucket b &gt; folder f &gt;
        /// file x, called on x, it skips f (f's grandparent is the root, not null) and returns "b"
        /// at b, whose grandparent is null. It returns "" when there are no ancestors.
        /// </summary>
        protected string BucketName()
        {
            for (var parent = Parent; parent != null; parent = parent.Parent)
            {
                if (parent.Parent?.Parent == null)
                {
                    return parent.Name;
                }
            }
            return "";
        }

        internal string FullPath()
        {
            return FullPath(false);
        }

        internal string FullPathWithBucket()
        {
            return FullPath(true);
        }

        /// <summary>
        /// Builds the key path from the ancestors' names, then appends this item's own name, with a
        /// trailing slash for folders. For root &gt; b &gt; f &gt; x, withBucket false: f gives
        /// "/f/", b is the bucket level and stops the loop, and "/x" is appended via Path.Append.
        /// With withBucket true, b is included as well, giving "/b/f/" before "/x" is appended.
        /// </summary>
        string FullPath(bool withBucket)
        {
            var path = "/";
            // Declared outside the loop so that, after the break, parent still marks the level
            // where the walk stopped.
            var parent = Parent;
            for (; parent != null; parent = parent.Parent)
            {
                bool isRoot = parent.Parent == null;
                bool isBucket = parent.Parent?.Parent == null;
                if (isRoot || (!withBucket && isBucket))
                {
                    break;
                }
                path = "/" + parent.Name + path;
            }
            // True when the walk stopped at the root, i.e. this item is a bucket; without the
            // bucket in the path a bucket's own path stays "/", so listing a bucket lists its top
            // level.
            bool folderOfSelf = parent?.Parent == null;
            if (withBucket || !folderOfSelf)
            {
                path = Path.Append(path, "/" + Name + (IsFolder ? "/" : ""));
            }
            return path;
        }

        /// <summary>
        /// Defaults to NetworkError and refines only on the recognized S3 codes; codes are checked
        /// before IsCanceled. The message keeps the raw S3 code and message on two lines.
        /// </summary>
        public static StorageError ToStorageError(S3Error s3Error)
        {
            StorageErrorNS.Code code = StorageErrorNS.Code.NetworkError;
            if (s3Error.Code == S3Error.S3Code.InvalidAccessKeyId.StringValue())
            {
                code = StorageErrorNS.Code.LoginFailed;
            }
            else if (s3Error.Code == S3Error.S3Code.SignatureDoesNotMatch.StringValue())
            {
                code = StorageErrorNS.Code.LoginFailed;
            }
            else if (s3Error.Code == S3Error.S3Code.QuotaExceeded.StringValue())
            {
                code = StorageErrorNS.Code.QuotaExceeded;
            }
            else if (s3Error.IsCanceled)
            {
                code = StorageErrorNS.Code.Canceled;
            }
            return new StorageError(code, s3Error.Code + "\n" + s3Error.S3Message);
        }

        AmazonS3StorageRootItem Root
        {
            get { return m_root; }
        }

        protected string logTitle
        {
            get { return Constants.AMAZONS3_LOG_TITLE; }
        }

        /// <summary>
        /// Resolves the weak reference on every access, so callers must expect null at any time.
        /// </summary>
        protected AmazonS3StorageRootItem m_root
        {
            get
            {
                AmazonS3StorageRootItem root = null;
                if (m_weakRoot.TryGetTarget(out root))
                {
                    return root;
                }
                else {
                    return null;
                }
            }
        }
    }

    /// <summary>
    /// Item backed by one S3File entry in a bucket. It caches its listed children, tracks
    /// placeholders from in-flight uploads and folder creation, and coalesces concurrent listings.
    /// </summary>
    class AmazonS3StorageChildItem : AmazonS3StorageItem
    {

        System.WeakReference<AmazonS3StorageItem> m_weakParent = new System.WeakReference<AmazonS3StorageItem>(null);

        /// <summary>
        /// Supplies name, folder flag, size and date; Size and Modified are filled in after an
        /// upload succeeds.
        /// </summary>
        S3File m_s3File;

        internal S3Bucket m_s3Bucket;

        /// <summary>
        /// Non-null while a listing is in flight; further callers queue in
        /// m_enumChildrenCompletions instead of starting another request.
        /// </summary>
        S3Request m_s3EnumChildrenRequest;

        StoragePermission m_permission;

        /// <summary>
        /// Null until a listing succeeds and again after Close; Children then returns null,
        /// otherwise a fresh array copy.
        /// </summary>
        List<AmazonS3StorageChildItem> m_children;

        /// <summary>
        /// Per pending upload or folder creation, keyed by its request: the placeholder item and
        /// the child it displaced by name, so a failure can put that child back.
        /// </summary>
        Dictionary<StorageRequest, Processing> m_processings = new Dictionary<StorageRequest, Processing>();

        List<Action<StorageError>> m_enumChildrenCompletions;

        /// <summary>
        /// Set only on an upload placeholder so StateProgress can read the live progress; cleared
        /// when the upload completes.
        /// </summary>
        AmazonS3UploadRequest m_uploadRequest;

        public AmazonS3StorageChildItem(AmazonS3StorageRootItem root, S3File s3File, AmazonS3StorageItem parent, S3Bucket s3Bucket) : base(root)
        {
            m_s3File = s3File;
            m_weakParent.SetTarget(parent);
            m_s3Bucket = s3Bucket;
        }

        public override bool IsFolder
        {
            get
            {
                return m_s3File.IsDirectory;
            }
        }

        public override string Name
        {
            get
            {
                return m_s3File.Name;
            }
        }

        public override long? Size
        {
            get
            {
                return m_s3File.Size;
            }
        }

        public override DateTimeOffset? Date
        {
            get
            {
                return m_s3File.Modified;
            }
        }

        public override StorageItem Parent
        {
            get
            {
                return m_parent;
            }
        }

        public override StorageItem[] Children
        {
            get
            {
                return m_children?.ToArray();
            }
        }

        public override double? StateProgress
        {
            get
            {
                // Progress is reported only while the item is in Uploading state and its upload
                // request is still attached.
                return State == StorageItemState.Uploading ? m_uploadRequest?.Progress : null;
            }
        }

        public override StoragePermission? Permission
        {
            get
            {
                return m_permission;
            }
        }

        public override bool CanUpload
        {
            get
            {
                return IsFolder;
            }
        }

        public override bool CanCreateFolder
        {
            get
            {
                return IsFolder;
            }
        }

        public override StorageRequest EnumChildren()
        {
            return new AmazonS3EnumChildrenRequest(this);
        }

        /// <summary>
        /// Drops the cache first and tells listeners which children were closed, using the local
        /// copy because the field is already null. The next EnumChildren lists from S3 again.
        /// </summary>
        public override void Close()
        {
            List<AmazonS3StorageChildItem> children = m_children;
            if (children != null)
            {
                m_children = null;
                m_root?.listeners.ForEach(item => item.StorageItemChildClosed(this, children.ToArray()));
            }
        }

        public override StorageRequest Download(string relativePath, StorageWriteStream stream, string streamName, bool notifies)
        {
                // A folder download needs a relative path below it; for a file, a null
                // relativePath means the file itself.
                if ( IsFolder && relativePath == null )
                {
                    return new InvalidStorageRequest();
                }
                // The path excludes the bucket name because the request gets m_s3Bucket
                // separately.
                var path = FullPath();
                if ( relativePath != null )
                {
                    path = Path.Append(path, relativePath);
                }
            return new AmazonS3DownloadRequest(this, m_s3Bucket, path, stream, streamName, request => ProcessExecutionDownload(request, this), (request, error) => ProcessCompletionDownload(request, this, error, notifies));
        }

        /// <summary>
        /// The placeholder starts in Uploading state but is not inserted yet; insertion happens in
        /// ProcessExecutionUpload, which runs on this folder because the callbacks capture this.
        /// </summary>
        public override StorageRequest Upload(StorageReadStream stream, string streamName, string name, bool notifies)
        {
            var s3File = new S3File(isDirectory: false, name: name, size: null, modified: null);
            s3File.Size = null;
            s3File.Modified = null;
            var newItem = CreateChild(m_root, s3File, this, m_s3Bucket);
            newItem.Set(StorageItemState.Uploading);
                
            // The object key is this folder's path joined with the new name; the request is
            // attached to the placeholder so progress is readable from it.
            var request = new AmazonS3UploadRequest(this, m_s3Bucket, stream, streamName, Path.Append(FullPath(), name), request => ProcessExecutionUpload(request, newItem), (request, response, error) => ProcessCompletionUpload(request, newItem, response, error, notifies));
            newItem.m_uploadRequest = request;
            return request;
        }

        public override StorageRequest CreateFolder(string name, FolderOption.Value[] options)
        {
            // Same placeholder pattern as Upload, with the execution and completion logic written
            // inline.
            var folder = new S3File(isDirectory: true, name: name, size: null, modified: null);
            folder.Size = null;
            folder.Modified = null;
            var newItem = CreateChild(m_root, folder, this, m_s3Bucket);
            newItem.Set(StorageItemState.Creating);
            
            return new AmazonS3CreateFolderRequest(this, m_s3Bucket, Path.Append(FullPath(), name), (request) => {

                    AmazonS3StorageChildItem replaceItem = null;
                    // A folder the root tracks as the new side of a rename goes to that rename
                    // request instead of this folder's listing.
                    if (m_root?.IsRenamingNewItem(newItem) == true)
                    {
                        m_root?.RenamingRequest(newItem).SetNewFolderItem(newItem);
                    }
                    else
                    {
                        // With no cached children, nothing is shown now; a later listing merges
                        // the placeholder back in from m_processings.
                        if (m_children != null)
                        {
                            var index = m_children.FindIndex(child => child.Name == newItem.Name);
                            if (index != -1)
                            {
                                replaceItem = m_children[index];
                                m_children[index] = newItem;
                                m_root?.listeners.ForEach(item => item.StorageItemChildReplaced(this, replaceItem, newItem));
                            }
                            else
                            {
                                m_children.Add(newItem);
                                m_root?.listeners.ForEach(item => item.StorageItemChildAppended(this, newItem));
                            }
                        }
                    }
                    // Recorded even when nothing was displaced (replaceItem null), so a failed
                    // completion knows to remove the placeholder rather than restore another item.
                    m_processings[key(request)] = new Processing(newItem, replaceItem);

            }, (request, response) => {

                    // A response with a value means success; listeners hear of the status change
                    // only when the children are loaded and therefore visible.
                    if (response.HasValue)
                    {
                        newItem.Set(StorageItemState.Normal);
                        if (m_root?.IsRenamingNewItem(newItem) == true)
                        {
                            m_root?.UpdateRenamingItem(newItem);
                        }
                        else
                        {
                            if (m_children != null)
                            {
                                m_root?.listeners.ForEach(item => item.StorageItemStatusChanged(newItem));
                            }
                        }
                    }
                    else
                    {
                        // Failure: the placeholder is found by reference and either swapped back
                        // for the child it displaced or removed, and listeners are told which.
                        if (m_root?.IsRenamingNewItem(newItem) != true)
                        {
                            if (m_children != null)
                            {
                                var index = m_children.FindIndex(child => child == newItem);
                                if (index != -1)
                                {
                                    var processing = m_processings[key(request)];
                                    if (processing.ReplaceItem != null)
                                    {
                                        var oldItem = m_children[index];
                                        m_children[index] = processing.ReplaceItem;
                                        m_root?.listeners.ForEach(item => item.StorageItemChildReplaced(this, oldItem, processing.ReplaceItem));
                                    }
                                    else
                                    {
                                        m_children.RemoveAt(index);
                                        m_root?.listeners.ForEach(item => item.StorageItemChildRemoved(this, newItem, index));
                                    }
                                }
                            }
                        }
                    }

                    // The processing entry is dropped whatever the outcome.
                    m_processings.Remove(key(request));
            });
        }

        public override StorageRequest Delete(bool notifies)
        {
            var path = FullPath();
            return new AmazonS3DeleteRequest(this, m_s3Bucket, path, request => ProcessExecutionDelete(request), (request, error) => ProcessCompletionDelete(request, error, notifies));
        }

        public override StorageRequest Rename(string newName)
        {
            // Only the new name is passed; the request works from this item rather than a
            // precomputed path.
            return new AmazonS3RenameRequest(this, newName: newName, request => ProcessExecutionRename(request), (request, error) => ProcessCompletionRename(request, error));
        }

        public override StorageRequest GetPermission()
        {
            var path = FullPath();
            // The permission is cached only when one comes back; a failed fetch leaves the
            // previous value.
            return new AmazonS3GetPermissionRequest(this, m_s3Bucket, path, (request, permission) => {
                if (permission.HasValue)
                {
                    this.m_permission = permission.Value;
                }
            });
        }

        public override StorageRequest SetPermission(StoragePermission permission)
        {
            var path = FullPath();
            return new AmazonS3SetPermissionRequest(this, m_s3Bucket, path, permission);
        }

        public override string PublicURLString(bool isSecure)
        {
            var endpoint = m_root?.PublicURLEndPoint(m_s3Bucket);
            var bucketName = m_s3Bucket.Name();
            var path = FullPath();
            path = S3Util.UriEncode(path);
            return (isSecure ? "https" : "http") + "://" + endpoint + "/" + bucketName + path;
        }

        /// <summary>
        /// With a cached list, success is reported asynchronously on the main queue and null
        /// returned. Otherwise the first caller starts the listing and later callers only queue
        /// their completion and receive the same in-flight request.
        /// </summary>
        public override S3Request EnumChildren(AmazonS3EnumChildrenRequest request, Action<StorageError> completion)
        {
            if (m_children != null)
            {
                DispatchQueue.Main.Async(() =>
                {
                    completion(null);
                });
                return null;
            }
            if (m_s3EnumChildrenRequest == null)
            {
                m_s3EnumChildrenRequest = EnumChildren(this, m_s3Bucket, (AmazonS3StorageChildItem[] listedChildren, StorageError storageError) =>
                {
                    // Cleared first, so a completion that calls EnumChildren again sees either the
                    // new cache or no request in flight.
                    m_s3EnumChildrenRequest = null;
                    if (storageError == null)
                    {
                        // On success the fresh listing replaces the cache, and pending
                        // placeholders are re-applied so in-progress uploads and folders stay
                        // visible. A listed child with the same name becomes the ReplaceItem that
                        // a failure would restore. On error the cache stays null. Listeners are
                        // not notified here; callers learn through their completions.
                        this.m_children = new List<AmazonS3StorageChildItem>(listedChildren);
                        foreach (var key in m_processings.Keys)
                        {
                            var processing = m_processings[key];
                            var newItem = processing.NewItem;
                            int index = this.m_children.FindIndex((child) => child.Name == newItem.Name);
                            if (index != -1)
                            {
                                processing.ReplaceItem = this.m_children[index];
                                this.m_children[index] = processing.NewItem;
                            }
                            else {
                                this.m_children.Add(newItem);
                            }
                        }
                    }

                    // The starting caller is completed first, then the queued callers in arrival
                    // order, all with the same error or null.
                    var completions = new List<Action<StorageError>>() { completion };
                    if (m_enumChildrenCompletions != null)
                    {
                        completions.AddRange(m_enumChildrenCompletions);
                    }
                    foreach (var waitingCompletion in completions)
                    {
                        if (storageError == null)
                        {
                            waitingCompletion(null);
                        }
                        else {
                            waitingCompletion(storageError);
                        }
                    }
                    m_enumChildrenCompletions = null;
                });
            }
            else {
                if (m_enumChildrenCompletions == null)
                {
                    m_enumChildrenCompletions = new List<Action<StorageError>>();
                }
                m_enumChildrenCompletions.Add(completion);
            }
            return m_s3EnumChildrenRequest;
        }

        /// <summary>
        /// Called by the parent after a successful upload to copy the size reported by S3.
        /// </summary>
        void Set(long size)
        {
            m_s3File.Size = size;
        }

        void Set(DateTimeOffset modified)
        {
            m_s3File.Modified = modified;
        }
        
        /// <summary>
        /// Removes by reference and reports the index the child had before removal; a no-op when
        /// nothing is cached or the child is not listed.
        /// </summary>
        void Remove(AmazonS3StorageChildItem child)
        {
            if (m_children == null)
            {
                return;
            }
            int index = m_children.FindIndex(item => item == child);
            if (index != -1)
            {
                m_children.RemoveAt(index);

                m_root?.listeners.ForEach(item => item.StorageItemChildRemoved(this, child, index));
            }
        }

        /// <summary>
        /// These wrappers pick the message id and action for each operation; Notify posts only when
        /// the error is null.
        /// </summary>
        void NotifyDownloaded(AmazonS3DownloadRequest request, AmazonS3StorageChildItem item, StorageError error)
        {
            Notify(item, error, StringID.downloadNotificationMessage, BriveliaNotifyNS.Action.Download);
        }

        void NotifyUploaded(AmazonS3UploadRequest request, AmazonS3StorageChildItem item, StorageError error)
        {
            Notify(item, error, StringID.uploadNotificationMessage, BriveliaNotifyNS.Action.Put);
        }

        void NotifyDeleted(AmazonS3DeleteRequest request, AmazonS3StorageChildItem item, StorageError error)
        {
            Notify(item, error, StringID.deleteNotificationMessage, BriveliaNotifyNS.Action.Put);
        }

        internal void ProcessExecutionDownload(AmazonS3DownloadRequest request, AmazonS3StorageChildItem item)
        {
        }

        internal void ProcessCompletionDownload(
            AmazonS3DownloadRequest request,
            AmazonS3StorageChildItem item, StorageError error , 
            bool notifies
        )
        {
            // Downloads of an item the root tracks as the old side of a rename are not reported.
            var isRenamingOldItem = m_root?.IsRenamingOldItem(item) == true;
            if ( notifies && ! isRenamingOldItem )
            {
                NotifyDownloaded ( request , item , error );
            }
        }

        /// <summary>
        /// Runs on the parent folder when the upload starts. The placeholder replaces a same-named
        /// cached child or is appended, and the processing is recorded even if nothing is cached.
        /// </summary>
        internal void ProcessExecutionUpload(
            AmazonS3UploadRequest request, 
            AmazonS3StorageChildItem newItem)
        {
            AmazonS3StorageChildItem replaceItem = null;
            if (m_root?.IsRenamingNewItem(newItem) != true)
            {
                if (m_children != null)
                {
                    var index = m_children.FindIndex(child => child.Name == newItem.Name);
                    if (index != -1)
                    {
                        replaceItem = m_children[index];
                        m_children[index] = newItem;
                        m_root?.listeners.ForEach(item => item.StorageItemChildReplaced(this, replaceItem, newItem));
                    }
                    else
                    {
                        m_children.Add(newItem);
                        m_root?.listeners.ForEach(item => item.StorageItemChildAppended(this, newItem));
                    }
                }
            }
            m_processings[key(request)] = new Processing(newItem, replaceItem);
        }

        internal void ProcessCompletionUpload(
            AmazonS3UploadRequest request, 
            AmazonS3StorageChildItem newItem, S3UploadFileResponse? response, StorageError error, 
            bool notifies)
        {
            // Detached first so the placeholder stops reporting progress.
            newItem.m_uploadRequest = null;
            var requestKey = key(request);
                
            // Captured before UpdateRenamingItem may run, so the final notification check uses the
            // same value as the branch below.
            var isRenamingNewItem = m_root?.IsRenamingNewItem(newItem) == true;
            // A non-null response means success; the placeholder takes the size and date S3
            // reports and returns to Normal.
            if (response != null)
            {
                var uploadResponse = response.GetValueOrDefault();
                newItem.Set(uploadResponse.Size);
                newItem.Set(uploadResponse.Modified);
                newItem.Set(StorageItemState.Normal);
                if (isRenamingNewItem == true)
                {
                    m_root?.UpdateRenamingItem(newItem);
                }
                else
                {
                    if (m_children != null)
                    {
                        m_root?.listeners.ForEach(item => item.StorageItemStatusChanged(newItem));
                    }
                }
            }
            else
            {
                // Failure rolls back exactly as in CreateFolder: restore the displaced child or
                // remove the placeholder.
                if (isRenamingNewItem != true)
                {
                    if (m_children != null)
                    {
                        int index = m_children.FindIndex(child => child == newItem);
                        if (index != -1)
                        {
                            var processing = m_processings[requestKey];
                            if (processing.ReplaceItem != null)
                            {
                                var oldItem = m_children[index];
                                m_children[index] = processing.ReplaceItem;
                                m_root?.listeners.ForEach(item => item.StorageItemChildReplaced(this, oldItem, processing.ReplaceItem));
                            }
                            else
                            {
                                m_children.RemoveAt(index);
                                m_root?.listeners.ForEach(item => item.StorageItemChildRemoved(this, newItem, index));
                            }
                        }
                    }
                }
            }

            m_processings.Remove(requestKey);

            if ( notifies && ! isRenamingNewItem )
            {
                NotifyUploaded( request , newItem , error );
            }
        }

        /// <summary>
        /// Marks the item Deleting unless the delete is part of a rename; through the State getter
        /// its loaded descendants report Deleting as well.
        /// </summary>
        internal void ProcessExecutionDelete(AmazonS3DeleteRequest request)
        {
            if (m_root?.IsRenamingOldItem(this) != true)
            {
                this.Set(StorageItemState.Deleting);
                m_root?.listeners.ForEach(item => item.StorageItemStatusChanged(this));
            }
        }

        /// <summary>
        /// On success the item leaves its parent's cache; on failure it returns to Normal.
        /// Rename-driven deletes change nothing and are not reported.
        /// </summary>
        internal void ProcessCompletionDelete(AmazonS3DeleteRequest request, StorageError error, bool notifies)
        {
            AmazonS3StorageChildItem parent = m_parent as AmazonS3StorageChildItem;
            
            var isRenamingOldItem = m_root?.IsRenamingOldItem(this) == true;
            if ( isRenamingOldItem != true )
            {
                if (error == null)
                {
                    parent.Remove(this);
                } else
                {
                    Set(StorageItemState.Normal);
                    m_root?.listeners.ForEach(item => item.StorageItemStatusChanged(this));
                }
                if (notifies)
                {
                    NotifyDeleted ( request , this , error );
                }
            }
        }

        /// <summary>
        /// Registers the rename with the root before marking the item Renaming, so its upload and
        /// delete steps can recognize this item.
        /// </summary>
        internal void ProcessExecutionRename(AmazonS3RenameRequest request)
        {
            m_root?.AddRenamingItem(request, m_parent, this, newName: request.NewName);
            Set(StorageItemState.Renaming);
            m_root?.listeners.ForEach(item => item.StorageItemStatusChanged(this));
        }

        /// <summary>
        /// The rename entry is removed from the root in both outcomes. On success the new item
        /// takes this item's slot in the parent's cache; on failure this item returns to Normal.
        /// </summary>
        internal void ProcessCompletionRename(AmazonS3RenameRequest request, StorageError error)
        {
            var newItem = m_root?.RemoveRenamingItem(m_parent, this, newName: request.NewName);
            if (error == null)
            {
                var parent = m_parent as AmazonS3StorageChildItem;
                if (parent.m_children != null)
                {
                    int index = parent.m_children.IndexOf(this);
                    if (index != -1)
                    {
                        parent.m_children[index] = newItem;
                        m_root?.listeners.ForEach(item => item.StorageItemChildReplaced(parent, this, newItem));
                    }
                }
            }
            else
            {
                Set(StorageItemState.Normal);
                m_root?.listeners.ForEach(item => item.StorageItemStatusChanged(this));
            }
        }

        /// <summary>
        /// Posts a notification only for successful file operations, with messages in both
        /// languages. The path is "/" plus the bucket name plus the key path, e.g. bucket b and
        /// path "/f/x" give "/b/f/x". It is dropped when Application finds no account for this
        /// item.
        /// </summary>
        void Notify(AmazonS3StorageChildItem item, StorageError error, StringID messageID, BriveliaNotifyNS.Action action)
        {
            if (error == null && ! item.IsFolder)
            {
                var bucketName = item.BucketName();
                var path = "/" + bucketName + item.FullPath();
                var sm = StringManager.Instance;
                var messageJa = sm.Get(Language.Ja, messageID);
                var messageEn = sm.Get(Language.En, messageID);
                var notify = new BriveliaNotify(
                    valid: true,
                    id: null,
                    room: "",
                    action: action,
                    path: path,
                    date: DateTimeOffset.Now,
                    message: new BriveliaNotifyNS.Message(en: messageEn, ja: messageJa),
                    meta: null);
                var application = Application.Instance;
                var account = application.Account(this);
                if (account != null)
                {
                    application.Append(account, new BriveliaNotify[] { notify });
                }
            }
        }

        /// <summary>
        /// Requests are looked up by the request object itself.
        /// </summary>
        StorageRequest key(StorageRequest storageRequest)
        {
            return storageRequest;
        }

        AmazonS3StorageItem m_parent
        {
            get
            {
                AmazonS3StorageItem parent = null;
                if (m_weakParent.TryGetTarget(out parent))
                {
                    return parent;
                }
                else {
                    return null;
                }
            }
        }

        /// <summary>
        /// NewItem is fixed, but ReplaceItem changes when a relisting finds a same-named child to
        /// displace.
        /// </summary>
        class Processing
        {
            public readonly AmazonS3StorageChildItem NewItem;
            public AmazonS3StorageChildItem ReplaceItem;

            public Processing(AmazonS3StorageChildItem newItem, AmazonS3StorageChildItem replaceItem)
            {
                this.NewItem = newItem;
                this.ReplaceItem = replaceItem;
            }
        }
    }

    /// <summary>
    /// Bucket item: a folder named after the bucket whose parent is the root itself, which is the
    /// level FullPath and BucketName treat as the bucket.
    /// </summary>
    class AmazonS3StorageBucketItem : AmazonS3StorageChildItem
    {
        public AmazonS3StorageBucketItem(AmazonS3StorageRootItem root, S3Bucket s3Bucket) : base(root, new S3File(isDirectory: true, name: s3Bucket.Name(), size: null, modified: null), root, s3Bucket: s3Bucket)
        {
        }

        public override bool CanRename
        {
            get
            {
                return false;
            }
        }
        
        public override StorageRequest Delete(bool notifies)
        {
            // Deletion is handed to the root; null comes back when the root has been collected.
            return m_root?.DeleteBucket(this, notifies);
        }

        public override StorageRequest Rename(string newName)
        {
            return new InvalidStorageRequest();
        }
    }
}
