/*
 * A node in a storage tree: a file or folder with parent and children links, a current
 * StorageItemState with optional progress, and permission and capability flags. Observers are
 * added with Add and taken off with Remove. Listing children, download, upload, folder creation,
 * deletion, renaming and permission reads and writes each return a StorageRequest, which has its
 * own Execute, Cancel and Cleanup.
 */
using System;

namespace fennerix
{
	internal interface StorageItem
	{
		bool IsFolder { get; }
		string Name { get; }
		string DisplayName { get; }
		/// <summary>
		/// Size and Date are nullable, so callers must handle items that report neither.
		/// </summary>
		long? Size { get; }
		DateTimeOffset? Date { get; }

		StorageItem Parent { get; }
		StorageItem[] Children { get; }

		StorageItemState State { get; }
		double? StateProgress { get; }

		StoragePermission? Permission { get; }

		StorageCapability Capabilities { get; }
		bool CanUpload { get; }
		bool CanCreateFolder { get; }
		bool CanDelete { get; }
		bool CanRename { get; }

		FolderOption? FolderOption { get; }

		void Add(StorageItemListener listener);
		void Remove(StorageItemListener listener);

		StorageRequest EnumChildren();
		void Close();
		StorageRequest Download(string relativePath, StorageWriteStream stream, string streamName, bool notifies);
		StorageRequest Upload(StorageReadStream stream, string streamName, string name, bool notifies);
		StorageRequest CreateFolder(string name, FolderOption.Value[] options);
		StorageRequest Delete(bool notifies);
		StorageRequest Rename(string newName);

		StorageRequest GetPermission();
		StorageRequest SetPermission(StoragePermission permission);

		string PublicURLString(bool isSecure);
	}
}
