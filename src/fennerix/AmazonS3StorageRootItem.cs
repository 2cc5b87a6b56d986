/*
 * Represents the top of an S3 account, whose children are the buckets loaded by Initialize and
 * held in m_bucketItems. Creating a folder here creates a bucket, and DeleteBucket removes one;
 * both update the list and notify the registered listeners. It owns the S3 client and the
 * capability set handed to folders and files, and it resolves download paths whose first component
 * names a bucket. It also keeps a table of renames in progress, keyed by the new item's full path,
 * linking the request, the old item and the new item.
 */
using System;
using System.Collections.Generic;
using System.Linq;


namespace fennerix
{
	using Lib;
	using LibS3;

	internal class AmazonS3StorageRootItem : AmazonS3StorageItem
	{
		private readonly string m_rootName;
		private readonly S3 m_s3;
		private readonly StorageCapability m_folderCapabilities;
		private readonly StorageCapability m_fileCapabilities;
		private List<AmazonS3StorageBucketItem> m_bucketItems = new List<AmazonS3StorageBucketItem>();
		private List<StorageItemListener> m_listeners = new List<StorageItemListener>();

		public AmazonS3StorageRootItem (string accountID, bool isCompatible, StorageCapability removeCapabilities, string accessKeyID, string secretAccessKey, string endPoint, bool useSecure, SignVersion signVersion)
			: base (null)
		{
			m_rootName = accountID;
			// Compatible end points use a fixed default region; for Amazon's own end points the
			// region is taken from the end point.
			string regionName = "us-east-1";
			if (! isCompatible) {
				regionName = S3.ExtractRegionNameFrom (endPoint);
			}
			m_s3 = new S3 (isCompatible, accessKeyID, secretAccessKey, useSecure, endPoint, regionName, signVersion);

			var folderOrFileCapabilities = new StorageCapability (StorageCapability.Permission);
			folderOrFileCapabilities.Insert (StorageCapability.PublicSecureURL);
			folderOrFileCapabilities.Insert (StorageCapability.PublicInsecureURL);
			if (m_s3.IsSecure) {
				folderOrFileCapabilities.Insert (StorageCapability.DefaultsPublicSecureURL);
			}
			// The caller's capabilities are removed last, so they override any inserted above,
			// including DefaultsPublicSecureURL.
			folderOrFileCapabilities.Remove (removeCapabilities);
			m_folderCapabilities = folderOrFileCapabilities;
			m_fileCapabilities = folderOrFileCapabilities;

			// Points the base class's weak root reference at this item.
			m_weakRoot.SetTarget (this);
		}

		public override bool CanUpload {
			get {
				return false;
			}
		}

		public override bool CanCreateFolder {
			get {
				return true;
			}
		}

		/// <summary>
		/// Built once per type: one table for Amazon end points, with a region list, and one for
		/// compatible end points, without parameters.
		/// </summary>
		private static readonly Dictionary<Language,FolderOption> m_folderOptions = BuildFolderOptions (false);
		private static readonly Dictionary<Language,FolderOption> m_compatibleFolderOptions = BuildFolderOptions (true);

		private static Dictionary<Language,FolderOption> BuildFolderOptions (bool isCompatible)
		{
			var strMgr = StringManager.Instance;
			var options = new Dictionary<Language,FolderOption> ();
			foreach (Language lang in LanguageExtensions.All) {
				switch (lang) {
				case Language.System:	// skip
					break;
				default:
					var listitems = new List<string> ();
					var defIndex = 0;
					// List items follow the order of S3EndPoint.All, so CreateFolder can use the
					// chosen index directly in S3EndPoint.All. The default is the last end point
					// whose LanguageDefault matches the language, or 0 when none matches; if only
					// entry 3 matches, defIndex is 3.
					for (int i = 0; i < S3EndPoint.All.Count (); ++ i) {
						var endPoint = S3EndPoint.All [i];
						listitems.Add (lang == Language.Ja ? endPoint.JPName : endPoint.Name);
						if (endPoint.LanguageDefault == lang.StringValue()) {
							defIndex = i;
						}
					}
					options [lang] = new FolderOption (
							strMgr.Get (lang, StringID.amazonS3BucketDisplayName), strMgr.Get (lang, StringID.amazonS3CreateFolderMenuTitle),
							false,
							strMgr.Get (lang, StringID.amazonS3CreateFolderTitle), strMgr.Get (lang, StringID.amazonS3CreateFolderNameTitle),
							isCompatible ? new FolderOption.Parameter[] {} : new FolderOption.Parameter[] {
								new FolderOption.Parameter (fennerix.FolderOption.Type.List, strMgr.Get (lang, StringID.amazonS3CreateFolderRegionTitle),
									new FolderOption.Parameter.ListT (listitems.ToArray (), defIndex))
							});
					break;
				}
			}
			return options;
		}

		public override FolderOption? FolderOption
		{
			// '??' binds tighter than '?:', so a missing root falls back to the non-compatible
			// table.
			get {
				// Indexing throws if the current language has no entry. Language.System never
				// has one.
				return m_root?.m_s3.IsCompatible ?? false ? m_compatibleFolderOptions [SystemInfos.Language ()] : m_folderOptions [SystemInfos.Language ()];
			}
		}

		internal List<StorageItemListener> listeners {
			get {
				return m_listeners;
			}
		}

		public void Initialize (Action<StorageError> completion)
		{
			var log = rlog (logTitle, "bucket list", this);
			logger.D (logTitle + ":request bucket list...");
			// On success the bucket list is replaced as a whole; on failure it is left as it was
			// and the S3 error is converted for the caller.
			m_s3.Buckets((s3Buckets, s3Error) =>
			{
				clog (logTitle, log, s3Error, this);
				if (s3Error == null) {
					var bucketNames =	from bucket in s3Buckets
						select bucket.Name () + ":" + bucket.RegionName ();
					logger.D (logTitle + ":response bucket list " + string.Join (" ", bucketNames) + ".");
					m_bucketItems = BuildBucketItems(s3Buckets);
					completion (null);
					return;
				}
				logger.D (logTitle + ":request bucket list failed(" + s3Error.Message + ").");
				completion (ToStorageError (s3Error));
			});
		}

		protected List<AmazonS3StorageBucketItem> BuildBucketItems (S3Bucket[] s3Buckets)
		{
			var bucketItems = new List<AmazonS3StorageBucketItem> ();
			foreach (var s3Bucket in s3Buckets) {
				bucketItems.Add(new AmazonS3StorageBucketItem (m_root, s3Bucket));
			}
			return bucketItems;
		}

		public override bool IsFolder {
			get {
				return true;
			}
		}

		public override string Name {
			get {
				return m_rootName;
			}
		}

		public override long? Size {
			get {
				return null;
			}
		}

		public override DateTimeOffset? Date {
			get {
				return null;
			}
		}

		public override StorageItem Parent {
			get {
				return null;
			}
		}

		public override StorageItem[] Children {
			get {
				// Returns a copy, so callers cannot change the bucket list through it.
				return m_bucketItems.ToArray ();
			}
		}

		public override bool CanDelete {
			get {
				return false;
			}
		}

		public override bool CanRename {
			get {
				return false;
			}
		}

		public override void Add (StorageItemListener listener)
		{
			m_listeners.Add (listener);
		}

		public override void Remove (StorageItemListener listener)
		{
			m_listeners.Remove (listener);
		}

		public override StorageRequest EnumChildren()
		{
			return new AmazonS3EnumChildrenRequest (this);
		}

		public override void Close()
		{
			m_bucketItems.ForEach (item => item.Close ());
			// Listeners are told which children were closed only after every bucket has been
			// closed.
			m_root?.listeners.ForEach (item => item.StorageItemChildClosed (this, m_bucketItems.ToArray ()));
		}

		public override StorageRequest Download (string relativePath, StorageWriteStream stream, string streamName, bool notifies)
		{
			if (relativePath != null) {
				// The path is given a leading '/' and split. Component 1 is taken as the bucket
				// name, and the remaining components, rejoined with '/', are handed to that
				// bucket. A path with no bucket component, or an unknown bucket, gives
				// InvalidPath; a null path gives an InvalidStorageRequest with no error.
				var paths = Path.Components (Path.Append ("/", relativePath));
				if(2 <= paths.Count()) {
					var bucketName = paths[1];
					var index = m_bucketItems.FindIndex (item => item.Name == bucketName);
					if (index != -1) {
						return m_bucketItems[index].Download (string.Join("/", paths.Skip(2)), stream, streamName, notifies);
					}
				}
				return new InvalidStorageRequest(new StorageError (StorageErrorNS.Code.InvalidPath, ""));
			}
			return new InvalidStorageRequest (null);
		}

		public override StorageRequest Upload (StorageReadStream stream, string streamName, string name, bool notifies)
		{
			return new InvalidStorageRequest (null);
		}

		public override StorageRequest CreateFolder (string name, FolderOption.Value[] options)
		{
			// Compatible end points send no region. Otherwise options[0] must be the region list
			// built in BuildFolderOptions, whose selected index maps straight into S3EndPoint.All.
			string regionName = null;
			if (! m_s3.IsCompatible && options != null) {
				regionName = S3EndPoint.All[options[0].List.Value].RegionName;
			}
			return new AmazonS3CreateBucketRequest (this, m_s3, name, regionName, (request, s3Bucket) => {
				// A null bucket means creation failed, and the list is left unchanged. On success
				// the new bucket is appended and listeners are told of it.
				if(s3Bucket != null) {
					var newStorageItem = new AmazonS3StorageBucketItem(this, s3Bucket);
					m_bucketItems.Add (newStorageItem);
					m_root?.listeners.ForEach (item => {
						item.StorageItemChildAppended (this, newStorageItem);
					});
				}
			});
		}

		public override StorageRequest Delete (bool notifies)
		{
			return new InvalidStorageRequest (null);
		}

		public override StorageRequest Rename (string newName)
		{
			return new InvalidStorageRequest (null);
		}

		/// <summary>
		/// Completion is deferred to the main queue rather than called inline, and null is returned
		/// because no S3 request is made.
		/// </summary>
		public override S3Request EnumChildren (AmazonS3EnumChildrenRequest request, Action<StorageError> completion)
		{
			// already items are enumerated
			DispatchQueue.Main.Async (() => completion (null));
			return null;
		}

		internal AmazonS3DeleteBucketRequest DeleteBucket (AmazonS3StorageBucketItem bucketItem, bool notifies)
		{
			// The bucket is looked up in the list, and the stored instance is used from here on.
			int index = m_bucketItems.FindIndex (item => item == bucketItem);
			bucketItem = m_bucketItems [index];
			return new AmazonS3DeleteBucketRequest (this, m_s3, bucketItem.m_s3Bucket,
				(request) =>
				{
					// Runs when the delete starts: the bucket is marked Deleting and listeners are
					// told its status changed.
					bucketItem.Set (StorageItemState.Deleting);
					m_listeners.ForEach (item => item.StorageItemStatusChanged (bucketItem));
				},
				(request, result) =>
				{
					if (result) {
						// The index is looked up again at completion, because the list may have
						// changed while the delete was running; a refreshed list no longer holds it.
						int currentIndex = m_bucketItems.FindIndex (item => item == bucketItem);
						if (currentIndex != -1) {
							m_bucketItems.RemoveAt(currentIndex);
							m_listeners.ForEach (item => item.StorageItemChildRemoved (this, bucketItem, currentIndex));
						}
					} else {
						// A failed delete restores the Normal state and notifies listeners again.
						bucketItem.Set (StorageItemState.Normal);
						m_listeners.ForEach (item => item.StorageItemStatusChanged (bucketItem));
					}
				});
		}


		/// <summary>
		/// One rename in progress: the request, the item being renamed, and the item that appears
		/// under the new name once it is known.
		/// </summary>
		private class RenamingItem
		{
			public readonly AmazonS3RenameRequest Request;
			public readonly AmazonS3StorageChildItem OldItem;
			public AmazonS3StorageChildItem NewItem;

			public RenamingItem (AmazonS3RenameRequest request, AmazonS3StorageChildItem oldItem)
			{
				Request = request;
				OldItem = oldItem;
			}
		}

		/// <summary>
		/// Keys are the new name's full path including the bucket, with any trailing slash removed,
		/// so a folder path with or without '/' maps to one entry.
		/// </summary>
		private Dictionary<string, RenamingItem> m_renamings = new Dictionary<string, RenamingItem>();

		internal bool IsRenamingOldItem (AmazonS3StorageChildItem item)
		{
			// Linear scan over all renames, comparing each old item with ==.
			foreach (var key in m_renamings.Keys) {
				if (m_renamings [key].OldItem == item) {
					return true;
				}
			}
			return false;
		}

		internal bool IsRenamingNewItem (AmazonS3StorageChildItem newItem)
		{
			var fullPath = Path.RemoveLastSlash (newItem.FullPathWithBucket ());
			return m_renamings.Keys.Contains (fullPath);
		}

		/// <summary>
		/// The Dictionary indexer throws KeyNotFoundException when newItem is not a registered
		/// rename target, so call this only after IsRenamingNewItem returns true.
		/// </summary>
		internal AmazonS3RenameRequest RenamingRequest (AmazonS3StorageChildItem newItem)
		{
			var fullPath = Path.RemoveLastSlash (newItem.FullPathWithBucket ());
			return m_renamings[fullPath].Request;
		}

		internal void AddRenamingItem (AmazonS3RenameRequest request, AmazonS3StorageItem parent, AmazonS3StorageChildItem item, string newName)
		{
			var fullPath = Path.RemoveLastSlash (Path.Append (parent.FullPathWithBucket (), newName));
			// A second rename to the same target path replaces the earlier entry.
			m_renamings [fullPath] = new RenamingItem (request, item);
		}

		/// <summary>
		/// Entries are filled by AddRenamingItem and, optionally, UpdateRenamingItem, so NewItem is
		/// null here if no update was made. An absent key throws KeyNotFoundException.
		/// </summary>
		internal AmazonS3StorageChildItem RemoveRenamingItem (AmazonS3StorageItem parent, AmazonS3StorageChildItem item, string newName)
		{
			var fullPath = Path.RemoveLastSlash (Path.Append (parent.FullPathWithBucket (), newName));
			var renaming = m_renamings [fullPath];
			m_renamings.Remove (fullPath);
			return renaming.NewItem;
		}

		internal void UpdateRenamingItem (AmazonS3StorageChildItem newItem)
		{
			var fullPath = Path.RemoveLastSlash (newItem.FullPathWithBucket ());
			// Throws KeyNotFoundException unless AddRenamingItem registered this path first.
			m_renamings [fullPath].NewItem = newItem;
		}

		internal StorageCapability FolderCapabilities {
			get {
				return m_folderCapabilities;
			}
		}

		internal StorageCapability FileCapabilities {
			get {
				return m_fileCapabilities;
			}
		}

		internal string PublicURLEndPoint (S3Bucket s3Bucket)
		{
			if (m_s3.IsCompatible) {
				// A full URL end point may carry a port, which the public URL needs too.
				return m_s3.EndPoint + (m_s3.Port != null ? ":" + m_s3.Port : "");
			} else {
				var regionName = s3Bucket.RegionName ();
				// Amazon end points are found by matching the bucket's region against the
				// S3EndPoint table.
				return S3EndPoint.All [Array.FindIndex (S3EndPoint.All, item => item.RegionName == regionName)].EndPoint;
			}
		}
	}
}
