/*
 * Keeps an in-memory, newest-first list of histories built from notifications, persists it as
 * JSON, and fetches each entry's thumbnail one at a time. Append turns valid notifications into
 * histories, inserts them at the front and trims the list to the maximum count. It reports added
 * and dropped indexes through Appended and Removed, which also queue or drop thumbnail downloads
 * and delete thumbnail files. Load replaces the list from the history file and Save writes it
 * back; after the parameterless Remove, the store accepts no new entries and skips saving.
 * HistoryThumbnailDownloader reaches account storage through the store, which passes each request
 * on to its own Accessor.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace fennerix
{
    internal class HistoryStore : StorageLogHelper, HistoryThumbnailDownloaderAccessor
    {

        /// <summary>
        /// Pairs a history with an index that is sent to the listener; only the indexes reach the
        /// listener, never the pairing.
        /// </summary>
        private struct IndexedHistory
        {
            public readonly InternalHistory history;
            public readonly int index;
            public IndexedHistory(InternalHistory history, int index)
            {
                this.history = history;
                this.index = index;
            }
        }

        /// <summary>
        /// A History copy that carries a store-assigned ID: a new GUID string for appended entries,
        /// or the saved id for loaded ones. Save writes this ID, and Remove(List&lt;string&gt;)
        /// matches against it.
        /// </summary>
        private class InternalHistory : History
        {

            private readonly string m_id;

            public InternalHistory(History from, string id)
                : base(from.NotificationID, from.Action, from.AccountID, from.RemotePath, from.Date, from.ThumbnailPath, from.Message, from.LocalPath)
            {
                m_id = id;
            }

            public override string ID { get { return m_id; } }

        }

        private readonly string LOG = "history";

        private readonly string JSON_HISTORIES = "histories";
        private readonly string JSON_ID = "id";
        private readonly string JSON_NOTIFICATION_ID = "notificationid";
        private readonly string JSON_ACTION = "action";
        private readonly string JSON_ACCOUNT_ID = "accountid";
        private readonly string JSON_REMOTE_PATH = "remotepath";
        private readonly string JSON_LOCAL_PATH = "localpath";
        /// <summary>
        /// Alternate key for the remote path: Load reads it first and falls back to
        /// JSON_REMOTE_PATH, while Save writes only JSON_REMOTE_PATH, so the next save drops this
        /// key.
        /// </summary>
        private readonly string JSON_OLD_REMOTE_PATH = "path";
        private readonly string JSON_DATE = "date";
        private readonly string JSON_THUMBNAIL_PATH = "thumbnailpath";
        private readonly string JSON_MESSAGE_EN = "message_en";
        private readonly string JSON_MESSAGE_JA = "message_ja";
        private readonly string JSON_DATE_FORMAT = Constants.DEFAULT_DATE_FORMAT;

        private HistoryStoreAccessor m_accessor;
        private HistoryStoreListener m_listener;
        /// <summary>
        /// Newest first; Append inserts at index 0 and trims from the end.
        /// </summary>
        private List<InternalHistory> m_histories = new List<InternalHistory>();
        /// <summary>
        /// Downloaders waiting to run; the running one, if any, is always at slot 0 and is removed
        /// by its own completion.
        /// </summary>
        private List<HistoryThumbnailDownloader> m_thumbnailDownloadQueue = new List<HistoryThumbnailDownloader>();
        /// <summary>
        /// Set to 0 while the downloader at slot 0 runs and to null when idle; no other value is
        /// ever set.
        /// </summary>
        private int? m_thumbnailDownloadQueueIndex;
        /// <summary>
        /// Set by the parameterless Remove and never cleared; it blocks later appends and saves.
        /// </summary>
        private bool m_removed;

        public HistoryStore() { }

        public HistoryStoreAccessor Accessor
        {
            get { return m_accessor; }
            set { m_accessor = value; }
        }

        public HistoryStoreListener Listener
        {
            get { return m_listener; }
            set { m_listener = value; }
        }

        public List<History> Histories
        {
            // Returns a new list, so editing it does not change the store's list.
            get { return m_histories.Select(item => (History)item).ToList(); }
        }

        /// <summary>
        /// Converts each valid notify to a history and inserts it at the front, skipping one whose
        /// notification ID already exists for the same account; a null notification ID is never
        /// treated as a duplicate. Returns only the added histories in input order, while the
        /// stored list holds them in reverse order.
        /// </summary>
        public List<History> Append(Account account, BriveliaNotify[] notifies)
        {
            var appends = new List<IndexedHistory>();

            foreach (var e in notifies)
            {
                if (e.Valid)
                {
                    // This default stands when the notify action matches none of the cases below.
                    HistoryNS.Action action = HistoryNS.Action.Download;
                    switch (e.Action)
                    {
                        case BriveliaNotifyNS.Action.Download: action = HistoryNS.Action.Download; break;
                        case BriveliaNotifyNS.Action.Put: action = HistoryNS.Action.Upload; break;
                        case BriveliaNotifyNS.Action.Delete: action = HistoryNS.Action.Delete; break;
                        case BriveliaNotifyNS.Action.Message: action = HistoryNS.Action.Message; break;
                    }
                    var message = new HistoryNS.Message(e.Message.En, e.Message.Ja);
                    var history = new History(e.ID, action, account.ID, e.Path, e.Date, e.Meta?.ThumbnailPath, message, e.LocalPath);
                    // Once the store has been removed, nothing is added here.
                    if (m_histories.FindIndex(item => item.AccountID == history.AccountID && history.NotificationID != null && item.NotificationID == history.NotificationID) == -1 && !m_removed)
                    {
                        var v = new InternalHistory(history, Guid.NewGuid().ToString());
                        m_histories.Insert(0, v);
                        // Indexes 0..n-1 are recorded in input order; after n inserts at the front
                        // these are exactly the slots the new entries occupy, though the last
                        // input sits at slot 0.
                        appends.Add(new IndexedHistory(v, appends.Count));
                    }
                }
            }
            // Runs even when nothing was added, so the listener then gets an empty index array.
            Appended(appends);

            var maxCount = Constants.MAX_HISTORY_COUNT;
            // Trimming happens after Appended, so indexes refer to the list with the new entries
            // in it; with a maximum of 3 and 5 entries, slots 3 and 4 are reported and cut.
            if (maxCount < m_histories.Count)
            {
                var removed = new List<IndexedHistory>();
                for (int i = maxCount; i < m_histories.Count; i++)
                {
                    removed.Add(new IndexedHistory(m_histories[i], i));
                }
                m_histories.RemoveRange(maxCount, m_histories.Count - maxCount);
                Removed(removed);
            }

            return appends.Select(item => (History)item.history).ToList();
        }

        /// <summary>
        /// Replaces the list from the history file if that file exists. Entries with an unknown
        /// action or an account missing from the current accounts are skipped, and reading stops at
        /// the maximum count.
        /// </summary>
        public void Load()
        {
            var path = HistoryPath();
            if (!System.IO.File.Exists(path)) { return; }

            try
            {
                var accounts = Application.Instance.Accounts();
                var data = Lib.Data.Read(path);
                logger.D($"{LOG}:load from {path}");
                var histories = new List<InternalHistory>();
                // If a record fails to parse, this inner catch ends the loop, but the entries read
                // before it are still installed and the listener is still told.
                try
                {
                    var json = new JSON(data);
                    var jsonHistories = json[JSON_HISTORIES];
                    foreach (JSON jsonHistory in jsonHistories)
                    {
                        var jsonID = jsonHistory[JSON_ID];
                        var id = jsonID.String();
                        var notificationID = jsonHistory.AsValue(JSON_NOTIFICATION_ID)?.AsString();
                        var jsonAction = jsonHistory[JSON_ACTION];
                        var action = jsonAction.String();
                        var jsonAccountID = jsonHistory[JSON_ACCOUNT_ID];
                        var accountID = jsonAccountID.String();
                        var remotePath = jsonHistory.AsValue(JSON_OLD_REMOTE_PATH)?.AsString() ?? jsonHistory.AsValue(JSON_REMOTE_PATH)?.AsString();
                        var localPath = jsonHistory.AsValue(JSON_LOCAL_PATH)?.AsString();
                        var jsonDate = jsonHistory[JSON_DATE];
                        // Uses the same format Save writes with, in the invariant culture, so the
                        // round trip does not depend on the system locale.
                        var date = DateTimeOffset.ParseExact(jsonDate.String(), Constants.DEFAULT_DATE_FORMAT, CultureInfo.InvariantCulture);
                        var thumbnailPath = jsonHistory.AsValue(JSON_THUMBNAIL_PATH)?.AsString();
                        var jsonMessageEn = jsonHistory[JSON_MESSAGE_EN];
                        var messageEn = jsonMessageEn.String();
                        var jsonMessageJa = jsonHistory[JSON_MESSAGE_JA];
                        var messageJa = jsonMessageJa.String();

                        var a = History.From(action);
                        if (!a.HasValue) { continue; }
                        if (accounts.FirstOrDefault(item => item.ID == accountID) == null) { continue; }

                        var message = new HistoryNS.Message(messageEn, messageJa);
                        var v = new History(notificationID, a.Value, accountID, remotePath, date, thumbnailPath, message, localPath);
                        histories.Add(new InternalHistory(v, id));
                        if (histories.Count == Constants.MAX_HISTORY_COUNT)
                        {
                            break;
                        }
                    }
                }
                catch (Exception error)
                {
                    logger.E($"{LOG}:load failed {error}");
                }
                m_histories = histories;
                m_listener?.HistoryLoaded(this);
            }
            catch (Exception error)
            {
                // A failure outside the inner try, such as reading the file, leaves the current
                // list in place and sends no HistoryLoaded.
                logger.E($"{LOG}:history file load failed {error}");
            }
        }

        /// <summary>
        /// Writes every entry under the histories key, with the action turned back into its string
        /// form by History.From and the date in JSON_DATE_FORMAT. Skipped after the parameterless
        /// Remove, which deletes the file.
        /// </summary>
        public void Save()
        {
            if (m_removed) { return; }
            var to = HistoryPath();
            var histories = m_histories;
            var jsonHistories = new List<JSON>();
            foreach (var e in histories)
            {
                jsonHistories.Add(new JSON(new Lib.StringMap()
                {
                    { JSON_ID,              e.ID },
                    { JSON_NOTIFICATION_ID, e.NotificationID },
                    { JSON_ACTION,          History.From(e.Action) },
                    { JSON_ACCOUNT_ID,      e.AccountID },
                    { JSON_REMOTE_PATH,     e.RemotePath },
                    { JSON_LOCAL_PATH,      e.LocalPath },
                    { JSON_DATE,            e.Date.ToString(JSON_DATE_FORMAT, CultureInfo.InvariantCulture) },
                    { JSON_THUMBNAIL_PATH,  e.ThumbnailPath },
                    { JSON_MESSAGE_EN,      e.Message.En },
                    { JSON_MESSAGE_JA,      e.Message.Ja },
                }));
            }
            var json = new JSON(new Dictionary<string, JSON>() { { JSON_HISTORIES, new JSON(jsonHistories) } });

            logger.D($"{LOG}:save to {to} ({histories.Count})");
            JSONSerialization.Write(json, to);
        }

        /// <summary>
        /// Walks backwards so RemoveAt doesn't shift entries not yet visited; each recorded index
        /// is the entry's position before any removal, and the indexes reach the listener in
        /// descending order.
        /// </summary>
        public void Remove(Account account)
        {
            var remove = new List<IndexedHistory>();
            for (int s = m_histories.Count - 1; 0 <= s; s--)
            {
                if (m_histories[s].AccountID == account.ID)
                {
                    remove.Add(new IndexedHistory(m_histories[s], s));
                    m_histories.RemoveAt(s);
                }
            }
            Removed(remove);
        }

        /// <summary>
        /// Uses the same backward walk as Remove(Account) but matches by store ID; repeated ids in
        /// the input collapse into one dictionary key.
        /// </summary>
        public void Remove(List<string> ids)
        {
            var idsIndex = new Dictionary<string, bool>();
            ids.ForEach(item => { idsIndex[item] = true; });
            var remove = new List<IndexedHistory>();
            for (int s = m_histories.Count - 1; 0 <= s; s--)
            {
                var v = m_histories[s];
                if (idsIndex.ContainsKey(v.ID))
                {
                    remove.Add(new IndexedHistory(m_histories[s], s));
                    m_histories.RemoveAt(s);
                }

            }
            Removed(remove);
        }

        /// <summary>
        /// Tears the store down: it blocks further appends and saves, cancels every queued
        /// downloader, reports all entries as removed in ascending index order, then empties the
        /// list and deletes the history file.
        /// </summary>
        public void Remove()
        {
            m_removed = true;
            // The queue is emptied before Removed runs, so Removed finds no downloaders left to
            // drop, except a running one: it stays at slot 0, which its completion removes.
            foreach (var e in m_thumbnailDownloadQueue)
            {
                e.Cancel();
            }
            var running = m_thumbnailDownloadQueueIndex.HasValue ? 1 : 0;
            m_thumbnailDownloadQueue.RemoveRange(running, m_thumbnailDownloadQueue.Count - running);
            var remove = new List<IndexedHistory>();
            for (int i = 0; i < m_histories.Count; i++)
            {
                remove.Add(new IndexedHistory(m_histories[i], i));
            }
            Removed(remove);

            // The list is cleared only after Removed, which needs the entries to find their
            // downloaders and thumbnail files.
            m_histories.Clear();

            System.IO.File.Delete(HistoryPath());
        }

        /// <summary>
        /// Gives downloaders their route to storage; the request goes to this store's Accessor
        /// unchanged.
        /// </summary>
        public void AccountRootStorage(string accountID, Action<StorageItem, StorageError> completion)
        {
            m_accessor.AccountRootStorage(accountID, completion);
        }

        private string HistoryPath()
        {
            return SystemInfos.HistoryFileDirectory(null) + "/" + "history.dat";
        }

        private void Appended(List<IndexedHistory> histories)
        {
            foreach (var e in histories.Select(item => item.history))
            {
                // Only entries with a thumbnail path get a downloader. Calling
                // NextThumbnailDownload after each one starts the first download and has no effect
                // while a download is running.
                if (e.ThumbnailPath != null)
                {
                    m_thumbnailDownloadQueue.Add(new HistoryThumbnailDownloader(e, this));
                    NextThumbnailDownload();
                }
            }
            m_listener.HistoryAppended(this, histories.Select(item => item.index).ToArray());
        }

        private void Removed(List<IndexedHistory> histories)
        {
            foreach (var e in histories.Select(item => item.history))
            {
                if (e.ThumbnailPath != null)
                {
                    for (int s = m_thumbnailDownloadQueue.Count - 1; 0 <= s; s--)
                    {
                        var v = m_thumbnailDownloadQueue[s];
                        // Matches by reference, since each downloader holds the exact history
                        // object it was created for.
                        if ((object)v.Target == (object)e)
                        {
                            // The running downloader is cancelled but left at slot 0, because its
                            // completion does RemoveAt(0); removing it here would make that
                            // completion drop the next downloader instead.
                            if (m_thumbnailDownloadQueueIndex == s)
                            {
                                v.Cancel();
                            }
                            else
                            {
                                m_thumbnailDownloadQueue.RemoveAt(s);
                            }
                            break;
                        }
                    }
                    // File.Delete raises no error when the file does not exist, so this also runs
                    // for entries whose thumbnail was never downloaded.
                    System.IO.File.Delete(e.LocalThumbnailPath());
                }
            }
            m_listener.HistoryRemoved(this, histories.Select(item => item.index).ToArray());
        }

        /// <summary>
        /// Starts slot 0 only when nothing is running; the completion removes it, clears the
        /// running mark and calls back here, so queued downloads run one after another.
        /// </summary>
        private void NextThumbnailDownload()
        {
            // The listener is captured here, so the completion reports to the listener that was
            // set when the download started.
            var listener = m_listener;
            if (!m_thumbnailDownloadQueueIndex.HasValue && m_thumbnailDownloadQueue.Count != 0)
            {
                m_thumbnailDownloadQueueIndex = 0;
                var downloader = m_thumbnailDownloadQueue[0];
                downloader.execute(result =>
                {
                    if (result)
                    {
                        listener?.HistoryThumbnailUpdated(this, downloader.Target);
                    }
                    else
                    {
                        listener?.HistoryThumbnailUpdated(this, downloader.Target);
                    }
                    m_thumbnailDownloadQueue.RemoveAt(0);
                    m_thumbnailDownloadQueueIndex = null;
                    NextThumbnailDownload();
                });
            }
        }

    }

    /// <summary>
    /// Downloads one history's thumbnail to its local thumbnail path and reports success or failure
    /// through the completion passed to execute.
    /// </summary>
    internal class HistoryThumbnailDownloader : StorageLogHelper
    {

        private readonly string LOG = "history";

        private HistoryThumbnailDownloaderAccessor m_accessor;
        private History m_history;
        private Action<bool> m_completion;

        public HistoryThumbnailDownloader(History history, HistoryThumbnailDownloaderAccessor accessor)
        {
            m_accessor = accessor;
            m_history = history;
        }

        public History Target { get { return m_history; } }

        /// <summary>
        /// Writes to a ".tmp" file beside the target and moves it into place only after a
        /// successful download, so the target path never holds a partial file.
        /// </summary>
        public void execute(Action<bool> completion)
        {
            m_completion = completion;
            logger.I(LOG + ":download thumbnail image " + Path.Last(m_history.RemotePath ?? "", 1));
            logger.D(LOG + ":download thumbnail image " + m_history.RemotePath);
            var history = m_history;
            var path = history.LocalThumbnailPath();
            m_accessor.AccountRootStorage(m_history.AccountID, (storageItem, storageError) =>
            {
                if (storageError == null)
                {
                    var tmpPath = path + ".tmp";
                    var stream = new LocalFileStorageWriteStream(tmpPath, null);
                    storageItem.Download(history.ThumbnailPath, stream, Path.Last(path, 3), false).Execute(downloadStorageError =>
                    {
                        if (downloadStorageError == null)
                        {
                            stream.Close();
                            try
                            {
                                // Any exception from the move is reported as a failure, with a
                                // network error code and an empty message.
                                System.IO.File.Move(tmpPath, path);
                                completion(true);
                            }
                            catch (Exception)
                            {
                                failed(new StorageError(StorageErrorNS.Code.NetworkError, ""));
                            }

                        }
                        else
                        {
                            // Closes the handle and deletes the partial ".tmp" file.
                            stream.Cancel();
                            failed(downloadStorageError);
                        }
                    });
                }
                else
                {
                    // No stream has been opened on this path, so there is nothing to close.
                    failed(storageError);
                    return;
                }
            });
        }

        public void Cancel()
        {
        }

        /// <summary>
        /// Calls the completion stored by execute before logging, so execute must have run first.
        /// </summary>
        private void failed(StorageError storageError)
        {
            m_completion(false);
            logger.E($"{LOG}:download thumbnail image failed {m_history.RemotePath ?? ""} ({storageError})");
        }
    }
}
