/*
 * Renames an S3 item by copying it under the new name into the same parent; for folders, a
 * separate delete of the original follows. Execute first enumerates the parent if its children are
 * not loaded yet, rejects a name already used by a sibling, runs the copy and, on success, the
 * delete. The enum, copy and delete requests are kept in fields so Progress, Cancel and Cleanup
 * reach whichever ones exist. The constructor callbacks and Execute's completion are invoked on
 * the main queue.
 */
using System;
using System.Collections.Generic;

using Lib;
using LibS3;

namespace fennerix
{
	internal class AmazonS3RenameRequest : StorageLogHelper, StorageRequest, StorageCopyRequestListener
	{
		private readonly string LOG = Constants.AMAZONS3_LOG_TITLE;
		private readonly StorageItem m_storageItem;
		private readonly string m_newName;
		private StorageRequest m_enumRequest;
		private StorageRequest m_copyRequest;
		private StorageRequest m_deleteRequest;
		private SingleFolderStorageCopyRequest m_folderCopyRequest;

		private readonly Action<AmazonS3RenameRequest> m_execution;
		private readonly Action<AmazonS3RenameRequest, StorageError> m_completion;

		public AmazonS3RenameRequest (StorageItem storageItem, string newName, Action<AmazonS3RenameRequest> execution, Action<AmazonS3RenameRequest, StorageError> completion)
		{
			m_storageItem = storageItem;
			m_newName = newName;
			// Null callbacks are replaced with no-ops so later calls need no null checks.
			m_execution = execution ?? ((request) => {});
			m_completion = completion ?? ((request, error) => {});
		}

		public string NewName {
			get {
				return m_newName;
			}
		}

		public string DisplayName {
			get {
				var target = Path.RemoveFirstSlash (StorageItemUtil.FullPath (m_storageItem));
				return StringManager.Instance.Get(StringID.storageRenameRequest, new StringMap{{ "@TARGET", target }});
			}
		}

		public double Progress {
			get {
				// Each sub-request's Progress is treated as a 0–100 value, so the sum is divided
				// by 200 when a delete exists and by 100 otherwise. For example, a folder copy at
				// 100 and a delete at 50 gives 150 / 200 = 0.75. Before Execute both are null and
				// the result is 0.
				return ((m_copyRequest?.Progress ?? 0) + (m_deleteRequest?.Progress ?? 0)) / (m_deleteRequest == null ? 100 : 200);
			}
		}

		public void Execute (Action<StorageError> completion)
		{
			var log = rlog (LOG, "rename file", m_storageItem);
			// A null Children list is taken to mean the parent has not been enumerated yet, and
			// the duplicate-name check below needs that list.
			if (m_storageItem.Parent.Children == null) {
				m_enumRequest = m_storageItem.Parent.EnumChildren ();
			}
			if (m_storageItem.IsFolder) {
				m_folderCopyRequest = new SingleFolderStorageCopyRequest (m_storageItem, m_storageItem.Parent, m_newName, this, true, false, false);
				m_copyRequest = m_folderCopyRequest;
				m_deleteRequest = new SingleFolderStorageDeleteRequest (m_storageItem, false);
			} else {
				m_copyRequest = new SingleFileStorageCopyRequest (m_storageItem, m_storageItem.Parent, m_newName, this, true, true, false);
			}
			// Shared finish path: logs the result, then calls the constructor completion and
			// Execute's completion on the main queue. A successful file rename also ends here,
			// with storageError null.
			Action<StorageError> error = (storageError) => {
				clog (LOG, log, storageError, m_storageItem);
				DispatchQueue.Main.Async (() => {
					m_completion(this, storageError);
					completion (storageError);
				});
			};
			Action nextExecution = () => {
				// A sibling whose DisplayName equals the new name fails the rename with
				// DuplicateNewName before anything is copied.
				if (new List<StorageItem> (m_storageItem.Parent.Children).FindIndex (item => item.DisplayName == m_newName) != -1) {
					error (new StorageError (StorageErrorNS.Code.DuplicateNewName, ""));
					return;
				}
				m_copyRequest.Execute (storageError => {
					if (storageError == null) {
						if(m_deleteRequest != null) {
							// The delete result is passed on, so a rename whose original could
							// not be removed reports that failure.
							m_deleteRequest.Execute (deleteStorageError => {
								DispatchQueue.Main.Async (() => {
									m_completion(this, deleteStorageError);
									completion (deleteStorageError);
								});
								clog (LOG, log, deleteStorageError, m_storageItem);
							});
						} else {
							error(storageError);
						}
					} else {
						error (storageError);
					}
				});
			};
			// The execution callback is queued before the first sub-request is started.
			DispatchQueue.Main.Async (() => m_execution(this));
			if (m_enumRequest != null) {
				m_enumRequest.Execute (storageError => {
					if (storageError == null) {
						nextExecution ();
					} else {
						error(storageError);
					}
				});
			} else {
				nextExecution ();
			}
		}

		public void Cancel ()
		{
			m_enumRequest?.Cancel ();
			m_copyRequest?.Cancel ();
			m_deleteRequest?.Cancel ();
		}

		public void Cleanup ()
		{
			m_enumRequest?.Cleanup ();
			m_copyRequest?.Cleanup ();
			m_deleteRequest?.Cleanup ();
		}

		/// <summary>
		/// Forwarded only for folder renames; for files m_folderCopyRequest is null and the item is
		/// ignored.
		/// </summary>
		public void SetNewFolderItem(StorageItem newItem)
		{
			if (m_folderCopyRequest != null) {
				m_folderCopyRequest.SetFirstNewFolderItem (newItem);
			}
		}

		/// <summary>
		/// Any overwrite prompt raised by the copy is answered with Abort, asynchronously on the
		/// main queue.
		/// </summary>
		public void ConfirmOverwrite (StorageCopyRequestBase sender, string itemName, Action<OverwriteConfirmResult, bool> confirmed)
		{
			DispatchQueue.Main.Async (() => confirmed (OverwriteConfirmResult.Abort, true));
		}

		public void CancelConfirmOverwrite (StorageCopyRequestBase sender)
		{
		}
	}
}
