/*
 * Runs the tray application as a process-wide singleton that owns the account list, the history
 * store, the storage windows and the auxiliary windows, and writes accounts and history back when
 * it ends. The constructor loads settings and the logger, Initialize then ensures the initialize
 * info exists before InitializeApplication loads history, activates accounts and starts a
 * ten-second license timer. Each account carries two separate connections: one opened through Open
 * and Connect for storage windows, and one opened through OpenInternalRootStorage for internal
 * requests. Storage windows report back through Closed, which disconnects an account once its last
 * window is gone, and TerminateApplication saves config and history before exit.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using System.Net.Http;
using System.Net.NetworkInformation;
using IO = System.IO;

namespace fennerix {
    /// <summary>
    /// Singleton reachable through Instance once the constructor has run. It also serves as the
    /// accessor and listener passed to storage windows, the license window and the history store.
    /// </summary>
    class Application: StorageLogHelper, StorageFormAccessor, StorageFormListener, LicenseFormAccessor, HistoryStoreAccessor {
        const string LOG="application";
        private static Application m_instance = null;
        public static Application Instance { get { return m_instance; } }

        private ExceptionHandler m_exceptionHandler = new ExceptionHandler();
        private Logger m_logger;
        private Config m_config;
        private InitializeInfo m_initializeInfo;
        private License m_license;
        private LicenseRestrict m_liceneRestrict;
        private ApplicationForm m_applicationForm = null;
        private PreferencesForm m_preferencesForm = null;
        private LicenseForm m_licenseForm = null;
        private FeedbackForm m_feedbackForm = null;
        private AboutForm m_aboutForm = null;
        private RestrictResultForm m_restrictResultForm = null;
        private WinRT m_winRT = null;

        /// <summary>
        /// Kept in config order, and SaveAccountsConfig rebuilds the saved account list from it. A
        /// lookup by account ID uses FindIndex on this list.
        /// </summary>
        private List<AccountInfo> m_accountInfos = new List<AccountInfo>();
        private HistoryStore m_historyStore = new HistoryStore();
        /// <summary>
        /// Every open storage window, in creation order. One account can have several windows.
        /// </summary>
        private List<StorageForm> m_storageForms = new List<StorageForm>();
        private System.Windows.Forms.Timer m_timer = null;

        /// <summary>
        /// A path for a new storage window. IsInitialFolder is true when the path comes from the
        /// account's own initial-folder setting rather than from the caller.
        /// </summary>
        private class InitialPath {
            public readonly bool IsInitialFolder;
            public readonly string Path;
            public InitialPath(bool isInitialFolder, string path) {
                IsInitialFolder = isInitialFolder;
                Path = path;
            }
        }

        /// <summary>
        /// Per-account connection bookkeeping. State, InitialPaths, StorageItem and Completions
        /// track the connection used by storage windows, and the Internal* members track the
        /// separate connection that OpenInternalRootStorage opens.
        /// </summary>
        private class AccountInfo {
            public Account Account;
            public AccountState State;
            public List<InitialPath> InitialPaths = new List<InitialPath>();
            public StorageItem StorageItem;
            public StorageFormState FormState;
            /// <summary>
            /// Callbacks waiting for the window connection. Connect calls each one with true on
            /// success or false on error, then clears the list.
            /// </summary>
            public List<Action<bool>> Completions = new List<Action<bool>>();
            public StorageRequestQueue StorageRequestQueue = new StorageRequestQueue();

            public AccountState InternalStorageState;
            public List<Action<StorageItem, StorageError>> InternalStorageCompletions = new List<Action<StorageItem, StorageError>>();
            public StorageItem InternalStorageItem;
            /// <summary>
            /// Null until the internal connection has opened once, and CloseInternalStorage resets
            /// it to null.
            /// </summary>
            public DateTimeOffset? InternalStorageLastUseTime;

            public AccountInfo(Account account) {
                Account = account;
            }
            /// <summary>
            /// Queues a window path while the account is still connecting. When BuildInitialPath
            /// yields null, nothing is queued.
            /// </summary>
            public void Append(string initialPath) {
                var x = BuildInitialPath(Account, initialPath);
                if(x != null) {
                    InitialPaths.Add(x);
                }
            }
            /// <summary>
            /// An explicit path wins and is used as given. Otherwise a non-empty account setting
            /// gets a leading slash: "docs" becomes "/docs" with IsInitialFolder true, while
            /// "/docs" stays unchanged. A null path and a null or empty setting give null.
            /// </summary>
            public static InitialPath BuildInitialPath(Account account, string initialPath) {
                if(initialPath != null) {
                    return new InitialPath(false, initialPath);
                } else if(account.InitialPath != null && 0 < account.InitialPath.Length) {
                    string a = account.InitialPath;
                    if(a.First() != '/') {
                        a = "/" + a;
                    }
                    return new InitialPath(true, a);
                }
                return null;
            }
        }

        public Application() {
            // Config has to load before the logger, because the logger takes its level from
            // m_config.LogLevel. LoadConfig also fills m_accountInfos.
            LoadConfig();
            m_logger = new Logger(SystemInfos.LogFilePath(), m_config.LogLevel);
            m_initializeInfo = new InitializeInfo();
            m_license = new License();
            m_liceneRestrict = new LicenseRestrict();

            m_instance = this;
            m_winRT = new WinRT();
            if(m_winRT.Initialize()) {
                // Toast activation only registers when WinRT initialization succeeds. Clicking a
                // toast brings the main window forward without a history ID.
                ToastNotificationActivator.Register((String arg, Dictionary<String, String> param) => {
                    m_applicationForm?.Activate(null);
                });
            }
            // When the session ends, Quit runs so that accounts and history are saved before the
            // process goes away.
            Form.QueryEndSession += () => {
                m_logger?.D($"application:session ending");
                Quit();
            };
        }
        public Logger Logger { get { return m_logger; } }
        public Config Config { get { return m_config; } }

        /// <summary>
        /// Returns false when the user declines the initialize-info download, and the application
        /// has already quit by then. On true, the main window, history and timer are running.
        /// </summary>
        public bool Initialize(ApplicationForm form) {
            m_logger.N("application:start");

            // Applied before the main form is stored, so ApplyLanguage is skipped here and only
            // SystemInfos and config are updated.
            SetLanguage(m_config.Language);

            m_applicationForm = form;

            if(m_initializeInfo.Load()==false) {
                var m = new InitializeInfoDownloadForm(m_initializeInfo);
                if(m.ShowDialog() != DialogResult.OK) {
                    logger.N("application:download initialize info failed");
                    // The history was never loaded, so quitting must not save its empty list over it.
                    m_historyStore = null;
                    Quit();
                    return false;
                }
                logger.N("application:aggree initialize info");
                // Saved only after the dialog returns OK, so a cancelled download leaves nothing
                // on disk and the dialog appears again on the next start.
                m_initializeInfo.Save();
            }

            InitializeApplication();
            return true;
        }
        private void InitializeApplication() {
            m_applicationForm.ShowNotifyIcon();
            m_license.Check();
            // Accessor and Listener are wired before Load, so the loaded entries can reach the
            // main window's listener.
            m_historyStore.Accessor = this;
            m_historyStore.Listener = m_applicationForm.HistoryStoreListener;
            m_historyStore.Load();

            m_accountInfos.ForEach(item => { item.Account.Activate(); });

            // The restriction checker gets the license and the trial interval before the first
            // tick. The timer then calls onTimer every 10000 ms, which is 10 seconds.
            m_liceneRestrict.Initialize(m_license, m_initializeInfo.FreeTrialinterval);
            m_timer = new System.Windows.Forms.Timer();
            m_timer.Interval = 10000;
            m_timer.Tick += onTimer;
            m_timer.Start();
        }
        /// <summary>
        /// Each resource is released behind a null check and its field is then nulled, so a second
        /// call skips the config and history saves. The main form and the preferences window close
        /// first, and the accounts are then deactivated before their settings are written.
        /// </summary>
        private void TerminateApplication() {
            m_preferencesForm?.Close();
            m_preferencesForm = null;
            m_applicationForm?.Close();
            m_applicationForm = null;
            m_accountInfos.ForEach(item => { item.Account.Deactivate(); });

            if(m_config != null) {
                m_config.Accounts.Clear();
                // Rebuilt from the live account objects, so any edits made since loading go into
                // the saved file.
                m_accountInfos.ForEach(item => { m_config.Accounts.Add(item.Account.ToConfig()); });
                m_config.Save();
                m_config = null;
            }
            if(m_historyStore != null) {
                m_historyStore.Save();
                m_historyStore.Accessor = null;
                m_historyStore.Listener = null;
                m_historyStore = null;
            }

            m_logger?.N("application:exit");
            m_logger?.Close();
            m_logger = null;
            m_timer?.Stop();
            m_timer = null;

            ToastNotificationActivator.Unregister();
        }
        /// <summary>
        /// Returns a new array, so callers cannot change the internal list through it.
        /// </summary>
        public Account[] Accounts() {
            Account[] r = new Account[m_accountInfos.Count];
            for(int i = 0; i < m_accountInfos.Count; i++) {
                r[i] = m_accountInfos[i].Account;
            }
            return r;
        }
        /// <summary>
        /// An unknown account reports Disconnected rather than failing.
        /// </summary>
        public AccountState AccountState(Account account) {
            int index = m_accountInfos.FindIndex(item => { return item.Account.ID == account.ID; });
            if(index != -1) {
                return m_accountInfos[index].State;
            }
            return fennerix.AccountState.Disconnected;
        }
        /// <summary>
        /// Behaves according to the window-connection state. When Disconnected, it opens one window
        /// right away with the caller's path or the account's initial folder, then connects, asking
        /// for the pass code first unless skipPassCode is true or the code is empty. When
        /// Connecting, it queues the path for Connect and brings an existing window of the account
        /// forward. When Connected, it opens another window and calls completion(true)
        /// synchronously. An unknown account does nothing and never calls completion.
        /// </summary>
        public void Open(Account account, string initialPath, bool skipPassCode, Action<bool> completion) {
            int index = m_accountInfos.FindIndex(item => { return item.Account.ID == account.ID; });
            if(index != -1) {
                AccountInfo accountInfo = m_accountInfos[index];
                if(accountInfo.State == fennerix.AccountState.Disconnected) {
                    if(completion != null) {
                        accountInfo.Completions.Add(completion);
                    }
                    accountInfo.State = fennerix.AccountState.Connecting;
                    var form = CreateStorageForm(accountInfo, AccountInfo.BuildInitialPath(account, initialPath));
                    var passCode = account.PassCode;
                    // With the pass code set, skipPassCode false and a non-empty code, a dialog
                    // modal to the new window checks each entry through MatchesPassCode.
                    if(passCode != null && skipPassCode == false && !AccountPassCode.IsEmptyPassCode(passCode, account)) {
                        var d = new PassCodeInputForm((p) => {
                            return AccountPassCode.MatchesPassCode(p, passCode, account);
                        });
                        d.ShowDialog(form, (r) => {
                            if(r == DialogResult.OK) {
                                Connect(accountInfo);
                            } else {    // cancel
                                // On cancel the account returns to Disconnected, queued paths are
                                // dropped, every waiting completion gets false, and the
                                // already-created window is closed.
                                accountInfo.State = fennerix.AccountState.Disconnected;
                                accountInfo.InitialPaths.Clear();
                                accountInfo.Completions.ForEach(item => { item(false); });
                                accountInfo.Completions.Clear();
                                form.Close();
                            }
                        });
                    } else {
                        Connect(accountInfo);
                    }
                } else if(accountInfo.State == fennerix.AccountState.Connecting) {
                    accountInfo.Append(initialPath);
                    if(completion != null) {
                        accountInfo.Completions.Add(completion);
                    }
                    m_storageForms.Find(item => item.Account == accountInfo.Account)?.Activate();
                } else if(accountInfo.State == fennerix.AccountState.Connected) {
                    CreateStorageForm(accountInfo, AccountInfo.BuildInitialPath(accountInfo.Account, initialPath));
                    if(completion != null) {
                        completion(true);
                    }
                }
            }
        }
        /// <summary>
        /// The config is saved before the account is activated, and the open windows are then
        /// refreshed with the connected-account list.
        /// </summary>
        public void Add(Account newAccount) {
            logger.N($"{LOG}:create account {newAccount.ID}:{newAccount.Name}/{newAccount.Description}");

            AccountInfo accountInfo = new AccountInfo(newAccount);
            m_accountInfos.Add(accountInfo);

            SaveAccountsConfig();

            newAccount.Activate();

            UpdateStorageForm();
        }
        /// <summary>
        /// Copies the new values into the stored instance, which keeps its identity for other code
        /// that holds it. Every storage window then receives the account and connected list again.
        /// </summary>
        public void Update(Account account) {
            int index = m_accountInfos.FindIndex(item => { return item.Account.ID == account.ID; });
            if(index != -1) {
                logger.N($"{LOG}:{account.ID} update account {account.Name}/{account.Description}");
                m_accountInfos[index].Account.Copy(account);
                SaveAccountsConfig();
                account.Updated();
                m_storageForms.ForEach(item => { item.Update(item.Account, ConnectedAccounts()); });
            }
        }
        /// <summary>
        /// The order matters: windows showing the account close first, then pending
        /// internal-storage callbacks are cancelled, then history entries are dropped, and only
        /// then is the account deactivated, removed and the config saved.
        /// </summary>
        public void Remove(Account account) {
            int index = m_accountInfos.FindIndex(item => { return item.Account.ID == account.ID; });
            if(index != -1) {
                AccountInfo accountInfo = m_accountInfos[index];

                // Iterates a reversed copy, so the loop is unaffected when closing a window
                // changes m_storageForms.
                foreach(var f in m_storageForms.ToArray().Reverse()) {
                    if(f.Has(account)) {
                        f.Close();
                    }
                }

                CloseInternalStorage(accountInfo);
                m_historyStore.Remove(account);

                account.PrepareRemove();
                account.Deactivate();
                m_accountInfos.RemoveAt(index);
                SaveAccountsConfig();

                UpdateStorageForm();
                // The main window's list reads rows from the account array, so it is reloaded
                // before it paints a row that is gone (a removal from the account list window).
                m_applicationForm?.Reload();
                logger.N($"{LOG}:remove account {account.ID}:{account.Name}/{account.Description}");
            }
        }
        public StorageRequestQueue StorageRequestQueue(Account account) {
            return m_accountInfos.Find(item => item.Account == account).StorageRequestQueue;
        }
        /// <summary>
        /// Maps any item to its root and compares that root by reference with each account's
        /// window-connection root. Returns null when no connected account owns it.
        /// </summary>
        public Account Account(StorageItem storageItem) {
            storageItem = StorageItemUtil.Root(storageItem);
            foreach(var a in m_accountInfos) {
                if(a.StorageItem == storageItem) {
                    return a.Account;
                }
            }
            return null;
        }


        public List<History> Histories() {
            return m_historyStore.Histories;
        }
        /// <summary>
        /// Each entry that the history store returns from Append gets a toast. The title is the
        /// last segment of the remote path, or is built from an empty string when that path is
        /// null. Japanese or English text is chosen from the current language, and a click with a
        /// true result opens the main window at that history entry.
        /// </summary>
        public void Append(Account account, BriveliaNotify[] notifies) {
            foreach(var n in m_historyStore.Append(account, notifies)) {
                string name = Path.Last(n.RemotePath==null ? "": n.RemotePath, 1);
                string message = SystemInfos.Language() == Language.Ja ? n.Message.Ja : n.Message.En;
                new Toast(m_winRT).Notify(name, message, result => {
                    if(result == true) {
                        m_applicationForm.Activate(n.ID);
                    }
                });
            }
        }
        public void RemoveHistories(List<string> ids) {
            m_historyStore.Remove(ids);
        }
        /// <summary>
        /// An upload entry opens its account at the remote path, going through the normal pass-code
        /// check. A download entry with a local path opens Explorer with that file selected.
        /// Entries for unknown accounts do nothing.
        /// </summary>
        public void Activate(History history) {
            foreach(var ai in m_accountInfos) {
                var a = ai.Account;
                if(a.ID == history.AccountID) {
                    if(history.Action == fennerix.HistoryNS.Action.Upload) {
                        Open(a, history.RemotePath, false, null);
                    } else if(history.Action == fennerix.HistoryNS.Action.Download && history.LocalPath != null) {
                        System.Diagnostics.Process.Start("explorer.exe", $"/select,\"{history.LocalPath}\"");
                    }
                }
            }
        }


        /// <summary>
        /// Created once and positioned near the cursor on first use. Later calls only show the same
        /// instance again.
        /// </summary>
        public void Preferences() {
            if(m_preferencesForm==null) {
                m_preferencesForm = new PreferencesForm();
                m_preferencesForm.Bounds = Form.CalcFormRect(Cursor.Position, m_preferencesForm.Bounds);
            }
            m_preferencesForm.Show();
        }
        /// <summary>
        /// Reset to null by LicenseFormClose, so the next call builds a fresh window.
        /// </summary>
        public void LicenseInformation() {
            if(m_licenseForm == null) {
                m_licenseForm = new LicenseForm(this, m_license);
                m_licenseForm.Bounds = Form.CalcFormRect(Cursor.Position, m_licenseForm.Bounds);
            }
            m_licenseForm.Show();
        }
        public void About() {
            if(m_aboutForm == null) {
                m_aboutForm = new AboutForm();
            }
            m_aboutForm.Show();
        }
        public void Feedback() {
            if(m_feedbackForm == null) {
                m_feedbackForm = new FeedbackForm();
                m_feedbackForm.Bounds = Form.CalcFormRect(Cursor.Position, m_feedbackForm.Bounds);
            }
            m_feedbackForm.Show();
        }
        public void Logfile() {
            SystemInfos.Open(SystemInfos.LogFilePath());
        }
        public void OpenSourceInformation() {
            SystemInfos.Open(m_initializeInfo.OpensourceURL);
        }
        /// <summary>
        /// Each supported type opens its own sign-up URL, and any other type does nothing.
        /// </summary>
        public void CreateFreeZalralinAccount(ZalralinAccountType type) {
            if(type == ZalralinAccountType.Brivelia) {
                SystemInfos.Open(m_initializeInfo.BriveliaFreeAccountURL);
            } else if(type == ZalralinAccountType.Zalralin) {
                SystemInfos.Open(m_initializeInfo.ZalralinFreeAccountURL);
            }
        }
        public void Help() {
            SystemInfos.Open(m_initializeInfo.HelpURL);
        }
        /// <summary>
        /// Stored in config and pushed to SystemInfos first, then applied to every window that is
        /// currently open.
        /// </summary>
        public void SetLanguage(Language language) {
            m_config.Language = language;
            SystemInfos.SetLanguage(language);
            m_applicationForm?.ApplyLanguage();
            m_preferencesForm?.ApplyLanguage();
            m_licenseForm?.ApplyLanguage();
            m_feedbackForm?.ApplyLanguage();
            m_aboutForm?.ApplyLanguage();
            m_restrictResultForm?.ApplyLanguage();
            m_storageForms.ForEach(item => item.ApplyLanguage());
        }
        /// <summary>
        /// TerminateApplication saves state before the message loop is asked to exit.
        /// </summary>
        public void Quit() {
            TerminateApplication();
            System.Windows.Forms.Application.Exit();
        }
        /// <summary>
        /// The accounts are emptied before TerminateApplication, so the config it saves holds no
        /// accounts. The config, initialize info and license files are then removed.
        /// </summary>
        public void PrepareUninstall() {
            Startup.Unregister();
            while(m_accountInfos.Count!=0) {
                m_accountInfos.RemoveAt(0);
            }
            // The history is removed while the store still exists; its Save inside
            // TerminateApplication then writes nothing.
            m_historyStore.Remove();
            TerminateApplication();
            fennerix.Config.Remove();
            m_initializeInfo.Remove();
            m_license.Remove();
        }
        public InitializeInfo InitializeInfo() {
            return m_initializeInfo;
        }
        /// <summary>
        /// Null while the account's window connection is not open, because Closed clears
        /// StorageItem.
        /// </summary>
        public StorageItem RootStorageItem(Account account) {
            return m_accountInfos[m_accountInfos.FindIndex(item => item.Account.ID == account.ID)].StorageItem;
        }
        public StorageFormState WindowState(Account account) {
            return m_accountInfos[m_accountInfos.FindIndex(item => item.Account.ID == account.ID)].FormState;
        }
        public void FileInformation(StorageItem storageItem, Account account) {
            var form = new FileInformationForm(storageItem);
            form.Bounds = Form.CalcFormRect(Cursor.Position, form.Bounds);
            form.Show();
        }

        /// <summary>
        /// Removes the window, then checks every connected account. An account with no remaining
        /// window goes back to Disconnected: it is told its root closed, its root is cleared, and
        /// its request queue is cleaned up. Accounts still Connecting are not affected. The
        /// remaining windows are then refreshed with the new connected list.
        /// </summary>
        public void Closed(StorageForm sender) {
            int formIndex = m_storageForms.FindIndex(item => item == sender);
            m_storageForms.RemoveAt(formIndex);
            sender.Cleanup();
            foreach(var account in ConnectedAccounts()) {
                int count = 0;
                foreach(var mf in m_storageForms) {
                    if(mf.Account.ID == account.ID) {
                        count++;
                    }
                }
                if(count == 0) {
                    int index = m_accountInfos.FindIndex(item => item.Account.ID == account.ID);
                    var accountInfo = m_accountInfos[index];
                    accountInfo.State = fennerix.AccountState.Disconnected;
                    accountInfo.Account.Closed(accountInfo.StorageItem);
                    accountInfo.StorageItem = null;
                    accountInfo.StorageRequestQueue.Cleanup();
                }
            }
            UpdateStorageForm();
        }
        public void LicenseFormClose(LicenseForm sender) {
            m_licenseForm.Close();
            m_licenseForm = null;
        }
        public void OpenPurchaseURL() {
            SystemInfos.Open(m_initializeInfo.PurchaseURL);
        }
        public void AccountRootStorage(string accountID, Action<StorageItem, StorageError> completion) {
            OpenInternalRootStorage(accountID, completion);
        }


        /// <summary>
        /// Called every 10 seconds. Only the closeFreeTrialAccount result triggers any action.
        /// </summary>
        private void onTimer(object Sender, EventArgs e) {
            var r = m_liceneRestrict.Check();
            if(r!=null) {
                switch(r.Value) {
                    case LicenseRestrict.Restrict.closeFreeTrialAccount:
                    RestrictCloseFreeTrialAccount();
                    break;
                }
            }
        }
        /// <summary>
        /// Runs when the license check reports closeFreeTrialAccount; any paid account cancels all
        /// restriction.
        /// </summary>
        private void RestrictCloseFreeTrialAccount() {
            logger.D("application:restrict close free trial account");
            foreach(AccountInfo info in m_accountInfos) {
                if(info.Account.IsPayedAccount) {
                    // OK
                    return;
                }
            }
            // The application quits only when no account is left without restriction.
            bool quit = true;
            foreach(AccountInfo info in m_accountInfos) {
                if(info.Account.HasFreeTrialRestrict == FreeTrialRestrict.none) {
                    quit = false;
                }
            }

            // Close
            bool isRestricted = false;
            // Collected first and closed from the end, so the foreach over m_storageForms ends
            // before any window closes.
            List<StorageForm> forms = new List<StorageForm>();
            foreach(StorageForm form in m_storageForms) {
                if(form.Account.HasFreeTrialRestrict == FreeTrialRestrict.close) {
                    forms.Add(form);
                    isRestricted = true;
                }
            }
            while(0 < forms.Count) {
                StorageForm form = forms.Last();
                forms.Remove(form);
                form.Close();
            }

            // Show alert
            if(isRestricted || quit) {
                if(m_restrictResultForm==null) {
                    m_restrictResultForm = new RestrictResultForm();
                }
                SystemInfos.Open(Constants.CM_URL);
                m_restrictResultForm.Initialize(quit, () => {
                    m_restrictResultForm = null;
                    if(quit) {
                        Quit();
                    }
                });
                m_restrictResultForm.Show();
                // The alert is activated again after a second, so it comes to the front.
                var t = new System.Windows.Forms.Timer();
                t.Interval = 1000;
                t.Tick += (object o, EventArgs args) => {
                    t.Stop();
                    m_restrictResultForm?.Activate();
                };
                t.Start();
                // When quitting, the tray icon hides and the main timer stops, so the check cannot
                // fire again while the alert is open.
                if(quit) {
                    m_applicationForm.HideNotifyIcon();
                    m_timer.Stop();
                }
            }
        }

        /// <summary>
        /// A null path gives the third Setup argument false. An explicit caller path gives true,
        /// and the account's initial folder gives false. After the window is added, every window is
        /// refreshed.
        /// </summary>
        private StorageForm CreateStorageForm(AccountInfo accountInfo, InitialPath initialPath) {
            var f = new StorageForm();
            f.Setup(this, this, initialPath?.Path, !(initialPath?.IsInitialFolder ?? true));
            f.Update(accountInfo.Account, ConnectedAccounts());
            f.Show();
            f.Activate();
            m_storageForms.Add(f);

            UpdateStorageForm();

            return f;
        }
        private void UpdateStorageForm() {
            foreach(var f in m_storageForms) {
                f.Update(f.Account, ConnectedAccounts());
            }
        }

        /// <summary>
        /// Each saved entry goes to the first account type whose CanLoad accepts it. An entry no
        /// type accepts is skipped, so it is missing from the next SaveAccountsConfig.
        /// </summary>
        private void LoadConfig() {
            m_config = Config.Load();
            foreach(var c in m_config.Accounts) {
                Account account = null;
                if(BriveliaAccount.CanLoad(c)) {
                    account = new BriveliaAccount(c);
                } else if(ZalralinAccount.CanLoad(c)) {
                    account = new ZalralinAccount(c);
                } else if(AmazonS3Account.CanLoad(c)) {
                    account = new AmazonS3Account(c);
                } else if(AmazonS3CompatibleAccount.CanLoad(c)) {
                    account = new AmazonS3CompatibleAccount(c);
                }
                if(account != null) {
                    AccountInfo accountInfo = new AccountInfo(account);
                    m_accountInfos.Add(accountInfo);
                }
            }
        }
        /// <summary>
        /// Replaces the whole saved list with the current accounts in order, so additions, edits
        /// and removals all go through this one rebuild.
        /// </summary>
        private void SaveAccountsConfig() {
            m_config.Accounts.Clear();
            m_accountInfos.ForEach(info => { m_config.Accounts.Add(info.Account.ToConfig()); });
            m_config.Save();
        }

        /// <summary>
        /// Opens the window connection. On success the account becomes Connected, the existing
        /// windows learn about it, and one window opens for each path queued while connecting.
        /// </summary>
        private void Connect(AccountInfo accountInfo) {
            accountInfo.Account.Open(false, (storageItem, error) => {
                if(error != null) {
                    // On error the state stays Connecting until the user dismisses the message.
                    // The reset then allows a new Open, and the account's window closes first if
                    // one exists.
                    Action closed = () => {
                        accountInfo.State = fennerix.AccountState.Disconnected;
                        accountInfo.InitialPaths.Clear();
                    };
                    StorageForm form = m_storageForms.Find(item => item.Account == accountInfo.Account);
                    if(form != null) {
                        form.Show(error, () => {
                            form.Close();
                            closed();
                        });
                    } else {
                        m_exceptionHandler.Show(error, () => {
                            closed();
                        });
                    }
                } else {
                    accountInfo.State = fennerix.AccountState.Connected;
                    accountInfo.StorageItem = storageItem;
                    m_storageForms.ForEach(item => {
                        item.Update(item.Account, ConnectedAccounts());
                    });
                    accountInfo.InitialPaths.ForEach(item => { CreateStorageForm(accountInfo, item); });
                    accountInfo.InitialPaths.Clear();
                }
                // Runs in both branches right after the result arrives. On error, it runs before
                // the user has dismissed the message.
                accountInfo.Completions.ForEach(item => { item(error == null); });
                accountInfo.Completions.Clear();
            });
        }


        /// <summary>
        /// Merges concurrent requests for the internal connection. The first call opens it, callers
        /// during Connecting are queued, and all of them get the same result. A failed open returns
        /// the state to Disconnected, so the next call tries again. A connection idle for more than
        /// 10 seconds is closed and reopened. An unknown account ID gets a NetworkError.
        /// </summary>
        private void OpenInternalRootStorage(string accountID, Action<StorageItem, StorageError> completion) {
            foreach(var accountInfo in m_accountInfos) {
                if(accountInfo.Account.ID == accountID) {
                    switch(accountInfo.InternalStorageState) {
                        case fennerix.AccountState.Disconnected:
                            accountInfo.InternalStorageState = fennerix.AccountState.Connecting;
                            accountInfo.InternalStorageCompletions.Add(completion);
                            accountInfo.Account.Open(true, (storageItem, storageError) => {
                                accountInfo.InternalStorageState = storageError == null ? fennerix.AccountState.Connected : fennerix.AccountState.Disconnected;
                                accountInfo.InternalStorageItem = storageItem;
                                accountInfo.InternalStorageLastUseTime = DateTimeOffset.MinValue;
                                accountInfo.InternalStorageCompletions.ForEach(item => { item(storageItem, storageError); });
                                accountInfo.InternalStorageCompletions.Clear();
                            });
                            return;
                        case fennerix.AccountState.Connecting:
                            accountInfo.InternalStorageCompletions.Add(completion);
                            return;
                        case fennerix.AccountState.Connected:
                            if(10 < (DateTimeOffset.Now - accountInfo.InternalStorageLastUseTime.Value).TotalSeconds) {
                                CloseInternalStorage(accountInfo);
                                OpenInternalRootStorage(accountID, completion);
                            } else {
                                // Even with the item cached, the completion is posted to the main
                                // queue, so it never runs before this method returns.
                                DispatchQueue.Main.Async(() => { completion(accountInfo.InternalStorageItem, null); });
                            }
                            return;
                    }
                    return;
                }
            }
            DispatchQueue.Main.Async(() => { completion(null, new StorageError(StorageErrorNS.Code.NetworkError, "")); });
        }
        /// <summary>
        /// Callbacks still waiting get a Canceled error before the state is reset, so no caller is
        /// left waiting.
        /// </summary>
        private void CloseInternalStorage(AccountInfo accountInfo) {
            accountInfo.InternalStorageCompletions.ForEach(item => { item(null, new StorageError(StorageErrorNS.Code.Canceled, "")); });
            accountInfo.InternalStorageState = fennerix.AccountState.Disconnected;
            accountInfo.InternalStorageCompletions.Clear();
            accountInfo.InternalStorageItem = null;
            accountInfo.InternalStorageLastUseTime = null;
        }

        /// <summary>
        /// Only accounts in the Connected state count. Connecting accounts are left out until
        /// Connect succeeds.
        /// </summary>
        private Account[] ConnectedAccounts() {
            List<Account> a = new List<Account>();
            foreach(var b in m_accountInfos) {
                if(b.State == fennerix.AccountState.Connected) {
                    a.Add(b.Account);
                }
            }
            return a.ToArray();
        }
    }
}
