/*
 * Copies one file into a folder, or moves it when m_moves is set, by running a download and an
 * upload at the same time, joined through an in-memory ProxyStream. Execute first resolves a
 * source path and a target folder path into items when they were given as strings, then calls
 * ConfirmOverwrite, and only its callback starts Copy. The download writes into the stream on a
 * worker task while the upload reads from it. Each side's end goes through CopyCompletion. Once
 * both sides have ended, Completion deletes the source for a move, and NotifyCompletion picks one
 * error for the caller's callback on the main thread.
 */
using System;
using Lib;

namespace fennerix
{
    class SingleFileStorageCopyRequest : StorageCopyRequestBase
    {
        /// <summary>
        /// Both ends are given as items, so no path is resolved.
        /// </summary>
        public SingleFileStorageCopyRequest(StorageItem fromFileItem, StorageItem toFolderItem, String fileName, StorageCopyRequestListener listener, bool doNotConfirm, bool moves, bool notifies) : base(listener, doNotConfirm)
        {
            this.m_fromFileItem = fromFileItem;
            this.m_toFolderItem = toFolderItem;
            this.m_fileName = fileName;
            this.m_moves = moves;
            this.m_notifies = notifies;
        }
        /// <summary>
        /// The source is given as a path. ResolveSourceItem turns it into m_fromFileItem before
        /// anything else runs.
        /// </summary>
        public SingleFileStorageCopyRequest(String fromFilePath, InternalPathToStorageItemAccessor accessor, StorageItem toFolderItem, String fileName, StorageCopyRequestListener listener, bool doNotConfirm, bool moves, bool notifies) : base(listener, doNotConfirm)
        {
            this.m_fromFilePath = fromFilePath;
            this.m_accessor = accessor;
            this.m_fromFileItem = null;
            this.m_toFolderItem = toFolderItem;
            this.m_fileName = fileName;
            this.m_moves = moves;
            this.m_notifies = notifies;
        }
        /// <summary>
        /// The target folder is given as a path. ResolveTargetFolder turns it into m_toFolderItem
        /// after the source is known.
        /// </summary>
        public SingleFileStorageCopyRequest(StorageItem fromFileItem, String toFolderPath, InternalPathToStorageItemAccessor accessor, String fileName, StorageCopyRequestListener listener, bool doNotConfirm, bool moves, bool notifies) : base(listener, doNotConfirm)
        {
            this.m_toFolderPath = toFolderPath;
            this.m_accessor = accessor;
            this.m_fromFileItem = fromFileItem;
            this.m_toFolderItem = null;
            this.m_fileName = fileName;
            this.m_moves = moves;
            this.m_notifies = notifies;
        }

        public override String DisplayName
        {
            get
            {
                // A path given to a constructor is shown as it was passed, even after it has been
                // resolved into an item.
                string from = this.m_fromFilePath ?? StorageItemUtil.FullPath(this.m_fromFileItem);
                string dest = this.m_toFolderPath ?? StorageItemUtil.FullPath(this.m_toFolderItem);
                return StringManager.Instance.Get(StringID.storageSingleFileCopyRequest, new StringMap() { { "@SRC", Path.RemoveFirstSlash(from) }, { "@DST", Path.RemoveFirstSlash(dest) } });
            }
        }

        public override double Progress
        {
            get
            {
                // Progress follows only the upload. Before Copy starts it is 0. Once
                // CopyCompletion has run for the upload and m_uploadRequest is null,
                // m_completedUpload keeps it at 100.
                return this.m_completedUpload ? 100.0 : this.m_uploadRequest?.Progress ?? 0.0;
            }
        }

        public override void Execute(Action<StorageError> completion)
        {
            this.m_completion = completion;
            this.ResolveSourceItem();
        }

        /// <summary>
        /// Each part is cancelled through ?. because it may not exist yet, or may already have been
        /// cleared after finishing.
        /// </summary>
        public override void Cancel()
        {
            base.Cancel();
            this.m_internalPathToStorageItem?.Cancel();
            this.m_proxyStream?.Cancel();
            this.m_downloadRequest?.Cancel();
            this.m_uploadRequest?.Cancel();
            this.m_deleteStorageRequest?.Cancel();
        }

        public override void Cleanup()
        {
            this.m_proxyStream?.Cleanup();
            this.m_downloadRequest?.Cleanup();
            this.m_uploadRequest?.Cleanup();
            this.m_deleteStorageRequest?.Cleanup();
        }

        /// <summary>
        /// Resolves the source path if needed, then the target path in ResolveTargetFolder, then
        /// confirms and copies. Each resolution callback runs on a background thread and continues
        /// the chain there.
        /// </summary>
        private void ResolveSourceItem()
        {
            if (this.m_fromFileItem == null) {
                this.m_internalPathToStorageItem = new InternalPathToStorageItem(this.m_fromFilePath, true, this.m_accessor);
                // true is passed as the resolver's second argument. On success the resolver
                // reference is dropped before continuing, so a later Cancel does not reach a
                // finished resolver.
                this.m_internalPathToStorageItem.Execute((storageItem, targetRootItem, storageError) => {
                        // Note: background thread
                        if (storageError == null) {
                            this.m_internalPathToStorageItem = null;
                            this.m_fromFileItem = storageItem;
                            this.ResolveTargetFolder();
                        } else {
                            // A resolution error ends the request before ConfirmOverwrite, and the
                            // error is delivered on the main queue like every other result.
                            DispatchQueue.Main.Async(() => this.m_completion(storageError));
                        }});
            } else {
                this.ResolveTargetFolder();
            }
        }

        /// <summary>
        /// Also stores the target's root item. On failure the caller gets the error and no copy
        /// starts.
        /// </summary>
        private void ResolveTargetFolder()
        {
            if (this.m_toFolderItem == null) {
                this.m_internalPathToStorageItem = new InternalPathToStorageItem(this.m_toFolderPath, true, this.m_accessor);
                this.m_internalPathToStorageItem.Execute((storageItem, targetRootItem, storageError) => {
                        // Note: background thread
                        if (storageError == null) {
                            this.m_internalPathToStorageItem = null;
                            this.m_toFolderItem = storageItem;
                            this.m_toFolderRootItem = targetRootItem;
                            this.ConfirmOverwriteAndCopy();
                        } else {
                            DispatchQueue.Main.Async(() => this.m_completion(storageError));
                        }});
            } else {
                this.ConfirmOverwriteAndCopy();
            }
        }

        /// <summary>
        /// Copy runs only from ConfirmOverwrite's callback. Nothing is copied unless that callback
        /// is invoked.
        /// </summary>
        private void ConfirmOverwriteAndCopy()
        {
            this.ConfirmOverwrite(this.m_fromFileItem, this.m_toFolderItem, this.m_fileName, () => {
                    this.Copy();
            });
        }

        private void Copy()
        {
            this.m_state = State.Copying;
            this.m_proxyStream = new ProxyStream(this.m_fromFileItem, this.m_toFolderItem);
            // A null m_fileName keeps the source name, and the same name is passed to both
            // download and upload.
            String uploadFileName = this.m_fileName ?? this.m_fromFileItem.DisplayName;
            this.m_downloadRequest = this.m_fromFileItem.Download(null, this.m_proxyStream, uploadFileName, false);
            this.m_uploadRequest   = this.m_toFolderItem.Upload(   this.m_proxyStream, uploadFileName, uploadFileName, this.m_notifies);
            // The download starts on a worker thread, the stream's writer thread, so a full buffer
            // blocks that thread and not the main one, which the upload may still need to start.
            var downloadRequest = this.m_downloadRequest;
            System.Threading.Tasks.Task.Run(() => downloadRequest.Execute((storageError) => this.CopyCompletion(true, storageError)));
            // The upload is executed on the calling thread and reads from the stream that the
            // download fills.
            this.m_uploadRequest  .Execute((storageError) => this.CopyCompletion(false, storageError));
        }

        /// <summary>
        /// Both requests report here, one call each. Whichever finishes first only records its
        /// result; the second call triggers Completion.
        /// </summary>
        private void CopyCompletion(bool isDownload, StorageError storageError) // Note: main thread
        {
            if (storageError != null) {
                // An error on either side cancels the stream so that the other side, possibly
                // blocked in Read or Write, wakes and ends too, usually with a cancel error.
                this.m_proxyStream.Cancel();
            }
            if (isDownload) {
                this.m_completedDownload = true;
                // The finished request is cleaned up and cleared here, so a later Cleanup or
                // Cancel skips it.
                this.m_downloadRequest.Cleanup();
                this.m_downloadRequest = null;
                this.m_downloadStorageError = storageError;
            } else {
                this.m_completedUpload = true;
                this.m_uploadRequest.Cleanup();
                this.m_uploadRequest = null;
                this.m_uploadStorageError = storageError;
            }
            if (this.m_completedDownload && this.m_completedUpload) {
                this.Completion();
            }
        }

        /// <summary>
        /// For a move, the source is deleted only when both download and upload succeeded. A failed
        /// copy never removes the source.
        /// </summary>
        private void Completion() // Note: main thread
        {
            if (this.m_uploadStorageError != null || this.m_downloadStorageError != null) {
                this.NotifyCompletion();
            } else {
                if (this.m_moves) {
                    this.m_deleteStorageRequest = this.m_fromFileItem.Delete(this.m_notifies);
                    this.m_deleteStorageRequest.Execute((storageError) => {
                            this.m_deleteStorageError = storageError;
                            this.NotifyCompletion();
                    });
                } else {
                    this.NotifyCompletion();
                }
            }
        }

        private void NotifyCompletion()
        {
            // When several errors exist, the upload error wins, then the download error, then the
            // delete error; but a cancel that only follows the other side's failure, as the stream
            // is cancelled then, gives way to that failure.
            StorageError error = this.m_uploadStorageError ?? this.m_downloadStorageError ?? this.m_deleteStorageError;
            // Example: the download fails with a network error, CopyCompletion cancels the stream,
            // and the upload then ends as canceled. The upload error is picked first but is a
            // cancel, while the download error is not, so the download error is reported instead.
            if (error?.IsCanceled == true && this.m_downloadStorageError?.IsCanceled == false) {
                error = this.m_downloadStorageError;
            }
            DispatchQueue.Main.Async(() => this.m_completion(error));
        }

        /// <summary>
        /// Single-producer, single-consumer buffer. Write appends to m_receivedData and Read takes
        /// exact-sized blocks from its front. Both sides synchronize on m_mutex and two Conditions:
        /// readers wait on m_readCondition, and the writer waits on m_writeCondition.
        /// </summary>
        private class ProxyStream : StorageReadStream, StorageWriteStream
        {
            public ProxyStream(StorageItem fromFileItem, StorageItem toFolderItem)
            {
                this.FromFileItem = fromFileItem;
                this.ToFolderItem = toFolderItem;
                // The buffer starts empty and grows only through Append in Write.
                this.m_receivedData = new Data((byte[])null);
                this.m_readCondition = new Condition(this.m_mutex);
                this.m_writeCondition = new Condition(this.m_mutex);
            }

            public StorageError LastError // Note: main thread
            {
                get
                {
                    lock (this.m_mutex) {
                        return this.m_lastError;
                    }
                }
            }

            //
            // StorageReadStream
            //
            
            public StorageItem AssociatedStorageItem
            {
                get
                {
                    return this.FromFileItem;
                }
            }

            public long Size
            {
                get
                {
                    return this.FromFileItem.Size.Value;
                }
            }

            /// <summary>
            /// m_readSize holds the bytes the reader is still waiting for. Example: with 10 bytes
            /// buffered, Read(16) raises m_readSize to 16 and waits. A Write of 8 bytes makes 18
            /// available and wakes it. Read then returns the first 16 bytes, leaves 2 buffered and
            /// resets m_readSize to 0.
            /// </summary>
            public Data Read(int length)
            {
                bool needsWaking = false;
                lock (this.m_mutex) {
                    this.m_readSize += length;
                    needsWaking = this.m_receivedData.Length < this.m_readSize;
                    this.debugTrace(0, string.Format("r:needs size {0} / {1}", this.m_readSize, this.m_receivedData.Length));
                }
                if (needsWaking) {
                    this.debugTrace(0, "r:waiting...");
                    // Close and Cancel also end the wait. In those cases the buffer may still be
                    // short, and the code below handles that.
                    this.m_readCondition.Wait(() => this.m_readSize <= this.m_receivedData.Length || this.m_canceled || this.m_closed);
                    this.debugTrace(0, "r:waiting...done");
                }
                Data data = null;
                lock (this.m_mutex) {
                    int receiveSize = this.m_receivedData.Length;
                    if (length <= receiveSize) {
                        data = this.m_receivedData.SubData(0, length);
                        this.m_receivedData = this.m_receivedData.SubData(length, this.m_receivedData.Length - length);
                        this.m_readSize -= length;
                        // Taking data out may bring the buffer below the write limit, so a writer
                        // blocked in Write is woken here.
                        this.m_writeCondition.Pulse();
                    } else {
                        data = null;
                    }
                    if (this.m_canceled) {
                        data = null;
                    }
                }
                this.debugTrace(0, string.Format("r:return {0}", data != null ? string.Format("{0}", data.Length) : "null"));
                if (data == null) {
                    // A short buffer after Close, or any read after Cancel, ends up here. The
                    // upload sees the same cancel error in both cases, even when the download
                    // simply ended early.
                    throw LibS3.S3Error.Canceled;
                }
                return data;
            }

            //
            // StorageWriteStream
            //
            
            public void Write(Data data)
            {
                // Put data
                int appendedReceivedDataLength = 0;
                lock (this.m_mutex) {
                    this.m_receivedData.Append(data);
                    appendedReceivedDataLength = this.m_receivedData.Length;
                    this.debugTrace(0, string.Format("w:append {0} -> {1}/{2}", data.Length, appendedReceivedDataLength, this.m_readSize));
                    // New data arrived, wake Read()
                    if (this.m_readSize != 0 && this.m_readSize <= this.m_receivedData.Length) {
                        this.debugTrace(0, "w:wake");
                        this.m_readCondition.Pulse();
                    }
                }
                // Once 32 MiB (0x1000000 * 2) are buffered, the writer waits until Reads have
                // brought the buffer below that. The check runs after appending, so the buffer can
                // go past the limit by one block.
                if (this.m_writeLimitSize <= appendedReceivedDataLength) {
                    this.debugTrace(0, string.Format("w:waiting...({0})", this.m_writeLimitSize));
                    this.m_writeCondition.Wait(() => this.m_receivedData.Length < this.m_writeLimitSize || this.m_canceled);
                    this.debugTrace(0, "w:waitint...done");
                }
                bool canceled = false;
                lock (this.m_mutex) {
                    canceled = this.m_canceled;
                }
                // A cancel that happened while the writer was blocked, or earlier, surfaces as an
                // exception thrown into the download.
                if (canceled) {
                    StorageError.ThrowCancelError();
                }
            }

            /// <summary>
            /// Wakes a reader that may be waiting for bytes that will never arrive. Its wait then
            /// ends on m_closed.
            /// </summary>
            public void Close()
            {
                this.m_closed = true;
                this.m_readCondition.Pulse();
            }

            //
            // both
            //

            public void Cancel()
            {
                lock (this.m_mutex) {
                    // Make read() terminate
                    this.m_canceled = true;
                    this.m_lastError = new StorageError(StorageErrorNS.Code.Canceled, "");
                }
                this.m_readCondition.Pulse();
                this.m_writeCondition.Pulse();
            }

            public void Cleanup()
            {
            }

            /// <summary>
            /// Writes only for a level above 0. Every call in this class passes 0, so nothing is
            /// written.
            /// </summary>
            private void debugTrace(int level, String text)
            {
                if (0 < level) {
                    System.Diagnostics.Trace.WriteLine(text);
                }
            }

            public readonly StorageItem FromFileItem;
            public readonly StorageItem ToFolderItem;
            private volatile Data m_receivedData;
            private volatile int m_readSize;
            private volatile bool m_canceled;
            private volatile bool m_closed;
            private volatile StorageError m_lastError;

            /// <summary>
            /// 0x1000000 * 2 = 33,554,432 bytes, which is 32 MiB.
            /// </summary>
            private readonly long m_writeLimitSize = 0x1000000 * 2;

            private readonly object m_mutex = new Object();
            private readonly Condition m_readCondition;
            private readonly Condition m_writeCondition;
        }

        private readonly String m_fromFilePath;
        private readonly String m_toFolderPath;
        private StorageItem m_toFolderRootItem;
        private readonly InternalPathToStorageItemAccessor m_accessor;
        private StorageItem m_fromFileItem;
        private StorageItem m_toFolderItem;
        /// <summary>
        /// Passed on as the upload name. A null value falls back to the source item's DisplayName
        /// in Copy.
        /// </summary>
        private String m_fileName; // null for unchanged
        private readonly bool m_moves;
        private readonly bool m_notifies;
        private InternalPathToStorageItem m_internalPathToStorageItem;
        private ProxyStream m_proxyStream;
        private StorageRequest m_downloadRequest;
        private StorageRequest m_uploadRequest;
        private StorageRequest m_deleteStorageRequest;
        /// <summary>
        /// Both flags must be set before Completion runs. Each one is set exactly once, in
        /// CopyCompletion.
        /// </summary>
        private bool m_completedDownload;
        private bool m_completedUpload;
        private StorageError m_downloadStorageError;
        private StorageError m_uploadStorageError;
        private StorageError m_deleteStorageError;
    }
}
