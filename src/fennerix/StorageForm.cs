/*
 * Shows one account's storage as a browsable folder list, with a toolbar, a context menu, keyboard
 * shortcuts and a collapsible panel listing queued storage requests. Setup must come before
 * Update, because Update takes the root item and request queue from the accessor that Setup
 * stores. Update then either waits while the account connects, resolves an initial path, or shows
 * the root. Navigation goes through MoveCurrent, SetCurrent and BackOrForward, which keep the
 * history and saved list-view states in step. Downloads, uploads, copies, moves and deletes are
 * not run here; each is wrapped in a request and appended to the account's request queue.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace fennerix {

  /// <summary>
  /// The form serves as the list view's accessor and listener, as the copy requests' confirmation
  /// listener, and as the queue button panel's height provider, so most public members are
  /// callbacks from those objects.
  /// </summary>
  class StorageForm: Form, StorageViewAccessor, StorageViewListener, StorageCopyRequestListener, InternalPathToStorageItemAccessor, QueueButtonPanelListener {

    /// <summary>
    /// The account shown; null until the first Update. Later Updates compare against its ID to
    /// decide whether to reload.
    /// </summary>
    private Account                                 m_account;
    /// <summary>
    /// Accounts in combo box order, so a combo index maps directly into this list.
    /// </summary>
    private List<Account>                           m_accounts;
    private StorageFormAccessor                     m_accessor;
    private StorageFormListener                     m_listener;
    /// <summary>
    /// Path to open after the account is ready. MoveToInitialPath consumes it and clears it, so
    /// later reloads start at the root.
    /// </summary>
    private String                                  m_initialPath;
    /// <summary>
    /// When true, a path that cannot be resolved closes the form after an alert. When false, the
    /// form falls back to the root.
    /// </summary>
    private Boolean                                 m_closeIfInvalidInitialPath;

    /// <summary>
    /// Every Can* property and the refresh button require connected, so nearly all actions are
    /// disabled while connecting or while the initial path is being resolved.
    /// </summary>
    private State                                   m_state = State.connected;
              
    /// <summary>
    /// The mover for the pending initial path. Its callback acts only while it is still this field,
    /// so clearing the field discards a late result.
    /// </summary>
    private StorageItemMover                        m_initialPathMover;
    private StorageItem                             m_rootStorageItem;
    private StorageItem                             m_currentStorageItem;
    /// <summary>
    /// Holds the back/forward entries. Each entry pairs a folder with the list view state saved
    /// when that folder was left.
    /// </summary>
    private StorageItemHistory                      m_storageItemHistory;
    private StorageRequestQueue                     m_storageRequestQueue;
    /// <summary>
    /// One record per modeless overwrite dialog that is open, kept so a request can close its own
    /// dialog.
    /// </summary>
    private List<ConfirmOverwriteFormInfo>          m_confirmOverwriteFormInfos = new List<ConfirmOverwriteFormInfo>();
    /// <summary>
    /// The folder whose children are being enumerated. Enumeration callbacks compare against it, so
    /// a stale or superseded request is ignored.
    /// </summary>
    private StorageItem                             m_enumRequestItem;
    private StorageRequest                          m_enumRequest;
    /// <summary>
    /// The overlay shown during connecting, initial path resolution and enumeration; null when no
    /// overlay is shown.
    /// </summary>
    private ProgressControl                         m_progress;
    
    private SizeF                                   m_dpiScale = new SizeF(1.0f, 1.0f);
    /// <summary>
    /// Height of the queue panel in pixels while visible. Load rescales it, and SetQueueHeight
    /// clamps it.
    /// </summary>
    private Int32                                   m_queueHeight = 120;

    private IContainer                              components;
    private StorageTreeView                         treeView;
    private StorageListView                         listView;
    private Panel                                   contentPanel;
    private Panel                                   queuePanel;
    private ToolStrip                               accountToolStrip;
    private ToolStripButton                         backToolStripButton;
    private ToolStripButton                         forwardToolStripButton;
    private ToolStripComboBox                       accountToolStripComboBox;
    private RequestQueueListView                    requestQueueListView;
    private ToolStripDropDownButton                 viewTypeToolStripDropDownButton;
    private ToolStrip                               functionToolStrip;
    private ToolStripButton                         refreshToolStripButton;
    private ToolStripButton                         newFolderToolStripButton;
    private ToolStripButton                         fileInformationToolStripButton;
    private ToolStripButton                         queueToolStripButton;
    private ToolStripButton                         removeToolStripButton;
    private ToolStripSeparator                      toolStripSeparator1;
    private QueueButtonPanel                        queueButtonPanel;
    private Button                                  queueCancelButton;
    private Button                                  queueClearButton;
    private ToolStripMenuItem                       viewTypeLargeIconToolStripMenuItem;
    private ToolStripMenuItem                       viewTypeMiddleIconToolStripMenuItem;
    private ToolStripMenuItem                       viewTypeSmallIconToolStripMenuItem;
    private ToolStripMenuItem                       viewTypeListToolStripMenuItem;
    private ToolStripMenuItem                       viewTypeDetailsToolStripMenuItem;

    public StorageForm() {
      InitializeComponent();

      ImageManager imageManager = ImageManager.Instance;
      // Icon images below are chosen for this scale. ProcessUpdateDpi recomputes it when the DPI
      // changes.
      m_dpiScale = ControlExtensions.GetCurrentScale(this);
      var stringManager = StringManager.Instance;
      Text = stringManager.Get(StringID.applicationName, null);

      queuePanel.Visible = false;
      // The queue button panel asks this form for the queue height and reports changes back
      // through SetQueueHeight.
      queueButtonPanel.Set(this);

      viewTypeLargeIconToolStripMenuItem.SetParent(this);
      viewTypeMiddleIconToolStripMenuItem.SetParent(this);
      viewTypeSmallIconToolStripMenuItem.SetParent(this);
      viewTypeListToolStripMenuItem.SetParent(this);
      viewTypeDetailsToolStripMenuItem.SetParent(this);
                                 
      backToolStripButton.Image         = imageManager.Get(ImageID.BackButton).Current(m_dpiScale);
      forwardToolStripButton.Image      = imageManager.Get(ImageID.ForwardButton).Current(m_dpiScale);
      refreshToolStripButton.Image      = imageManager.Get(ImageID.RefreshButton).Current(m_dpiScale);
      newFolderToolStripButton.Image    = imageManager.Get(ImageID.CreateFolderButton).Current(m_dpiScale);
      fileInformationToolStripButton.Image = imageManager.Get(ImageID.FileInformationButton).Current(m_dpiScale);
      queueToolStripButton.Image        = imageManager.Get(ImageID.QueueButton).Current(m_dpiScale);
      viewTypeToolStripDropDownButton.Image = imageManager.Get(ImageID.IconTypeButton).Current(m_dpiScale);
      removeToolStripButton.Image       = imageManager.Get(ImageID.RemoveButton).Current(m_dpiScale);

      UpdateToolStripSize();

      // The tree view stays hidden, so UpdateSize gives the list view the full content width.
      treeView.Visible = false;
      listView.Set(this, this);

      // The combo box is owner-drawn so each entry can show the account's image next to its
      // description.
      accountToolStripComboBox.ComboBox.DrawMode  = DrawMode.OwnerDrawFixed;
      accountToolStripComboBox.ComboBox.DrawItem += (object o, DrawItemEventArgs ea) => {
        // The index is range-checked before use: the combo box can ask to draw with index -1, and
        // m_accounts may hold fewer entries than the combo box.
        if (0 <= ea.Index && ea.Index < m_accounts.Count) {
          MenuItem.DrawItem(ea, accountToolStripComboBox.ComboBox.Font, m_accounts[ea.Index].Description, m_accounts[ea.Index].Image, m_dpiScale);
        }
      };

      ApplyLanguage();
    }

    /// <summary>
    /// Finalizer used only for tracing; it releases nothing.
    /// </summary>
    ~StorageForm() {
      Trace.WriteLine("StorageForm:destructor");
    }

    public Account Account {
      get {
        return m_account;
      }
    }

    /// <summary>
    /// Must be called before Update, which uses the accessor. Cleanup clears both references.
    /// </summary>
    public void Setup(StorageFormAccessor accessor, StorageFormListener listener, String initialPath, Boolean closeIfInvalidInitialPath) {
      m_accessor                  = accessor;
      m_listener                  = listener;

      m_initialPath               = initialPath;
      m_closeIfInvalidInitialPath = closeIfInvalidInitialPath;
    }

    /// <summary>
    /// Rebuilds the account list, then reloads only when the account differs, or when it is the
    /// same account that was connecting and is now connected. Any other call with the same account
    /// returns after refreshing the combo box.
    /// </summary>
    public void Update(Account account, Account[] accounts) {
      // The handler is detached while the items are replaced and the selection is set from code,
      // so that change does not trigger a switch of account. If the account is not in the list,
      // FindIndex returns -1 and nothing is selected.
      accountToolStripComboBox.SelectedIndexChanged -= accountToolStripComboBox_SelectedIndexChanged;
      accountToolStripComboBox.Items.Clear();
      m_accounts = accounts.ToList();
      m_accounts.ForEach(item => {
        accountToolStripComboBox.Items.Add(item.Description);
      });
      accountToolStripComboBox.SelectedIndex = m_accounts.FindIndex(item => item.ID == account.ID);
      accountToolStripComboBox.SelectedIndexChanged += accountToolStripComboBox_SelectedIndexChanged;

      // A repeat Update for the current account usually does nothing. The exception is when it was
      // waiting in connectting and the account has since connected: the state moves to connected
      // and execution falls through to load the root.
      if (m_account != null && m_account.ID == account.ID) {
        if (m_state == State.connectting) {
          if (Application.Instance.AccountState(account) == AccountState.Connected) {
            UpdateState(State.connected);
          }
          else {
            return;
          }
        }
        else {
          return;
        }
      }

      // Pending enumeration and initial path work belongs to the previous load, so it is cancelled
      // before the new account's items are taken.
      InternalCleanup();

      m_account = account;

      // While the account is still connecting, the form shows only the progress overlay. A later
      // Update with the same account finishes the load.
      if (Application.Instance.AccountState(account) == AccountState.Connecting) {
        UpdateState(State.connectting);
        UpdateControls();
      }
      else {
        // A switch away from an account that was still connecting leaves that state behind.
        UpdateState(State.connected);
        m_rootStorageItem = m_accessor.RootStorageItem(account);
        m_storageRequestQueue = m_accessor.StorageRequestQueue(account);

        m_currentStorageItem = m_rootStorageItem;
        // History starts with the root alone. MoveToInitialPath may rebuild it.
        m_storageItemHistory = new StorageItemHistory(new StorageItemHistory.Item(m_rootStorageItem, null));

        requestQueueListView.Setup(m_storageRequestQueue);

        // Without an initial path the root is shown at once. Otherwise the state stays
        // movingInitialPath until the mover's callback runs.
        if (m_initialPath == null) {
          SetCurrent(m_currentStorageItem);
          UpdateControls();
        }
        else {
          MoveToInitialPath();
        }
      }
    }

    /// <summary>
    /// Unhooks the form from its collaborators. After this call, any action that reaches m_accessor
    /// or m_listener would see null.
    /// </summary>
    public void Cleanup() {
      InternalCleanup();

      listView.Cleanup();
      queueButtonPanel.Set(null);
      m_accessor = null;
      m_listener = null;
    }

    /// <summary>
    /// Matches by account ID, not by reference.
    /// </summary>
    public Boolean Has(Account account) {
      return m_account.ID == account.ID;
    }

    /// <summary>
    /// A null name, used for the root, shows the application name instead.
    /// </summary>
    private void SetTitle(String folderName) {
      var stringManager = StringManager.Instance;
      Text = folderName ?? stringManager.Get(StringID.applicationName, null);
    }

    /// <summary>
    /// Reapplies every visible string in the current language, and also does so for the list view
    /// and request queue view.
    /// </summary>
    public void ApplyLanguage() {
      var stringManager = StringManager.Instance;

      backToolStripButton.Text            = stringManager.Get(StringID.storageViewBackTitle, null);
      backToolStripButton.ToolTipText     = stringManager.Get(StringID.storageViewBackTitle, null);
      forwardToolStripButton.Text         = stringManager.Get(StringID.storageViewForwardTitle, null);
      forwardToolStripButton.ToolTipText  = stringManager.Get(StringID.storageViewForwardTitle, null);
      refreshToolStripButton.Text         = stringManager.Get(StringID.storageViewRefreshTitle, null);
      newFolderToolStripButton.Text       = stringManager.Get(StringID.storageViewNewFolderTitle, null);
      fileInformationToolStripButton.Text = stringManager.Get(StringID.storageViewFileInformationTitle, null);
      queueToolStripButton.Text           = stringManager.Get(StringID.storageViewQueueTitle, null);
      viewTypeToolStripDropDownButton.Text= stringManager.Get(StringID.storageViewViewTypeTitle, null);
      viewTypeLargeIconToolStripMenuItem.Text   = stringManager.Get(StringID.storageViewViewLargeIconTitle   , null);
      viewTypeMiddleIconToolStripMenuItem.Text  = stringManager.Get(StringID.storageViewViewMiddleIconTitle  , null);
      viewTypeSmallIconToolStripMenuItem.Text   = stringManager.Get(StringID.storageViewViewSmallIconTitle   , null);
      viewTypeListToolStripMenuItem.Text        = stringManager.Get(StringID.storageViewViewListTitle        , null);
      viewTypeDetailsToolStripMenuItem.Text     = stringManager.Get(StringID.storageViewViewDetailsTitle     , null);
      removeToolStripButton.Text          = stringManager.Get(StringID.storageViewDeleteTitle, null);

      // These buttons show their text, so their tooltips are turned off after the text is set.
      // Back and forward show only images and keep their tooltips.
      DisableToolTips(refreshToolStripButton);
      DisableToolTips(newFolderToolStripButton);
      DisableToolTips(fileInformationToolStripButton);
      DisableToolTips(queueToolStripButton);
      DisableToolTips(viewTypeToolStripDropDownButton);
      DisableToolTips(removeToolStripButton);

      queueClearButton.Text               = stringManager.Get(StringID.storageRequestQueueClearButtonTitle, null);
      queueCancelButton.Text              = stringManager.Get(StringID.storageRequestQueueCancelButtonTitle, null);

      listView.ApplyLanguage();
      requestQueueListView.ApplyLanguage();
    }

    public void Show(StorageError storageError, Action closedHandler) {
      m_exceptionHandler.Show(storageError, closedHandler);
    }

    /// <summary>
    /// Each item becomes an internal storage path string, and all items go to the folder path in
    /// one queued request. With moves set, the originals are moved rather than copied.
    /// </summary>
    public void Download(List<StorageItem> storageItems, String folderPath, Boolean moves) {
      var items = new List<String>();
      foreach (var item in storageItems) {
        items.Add(InternalStoragePath.Build(item));
      }
      var request = new MultiStoragesCopyOrMoveRequest(items.ToArray(), false, folderPath, this, this, moves, true);
      m_storageRequestQueue.Append(request);
    }

    /// <summary>
    /// Uploads the given local paths into a storage folder. A target that is not a folder is
    /// ignored without any message.
    /// </summary>
    public void Copy(String[] localPaths, StorageItem storageItem) {
      if (storageItem.IsFolder == false) {
        return;
      }
      var request = new MultiStoragesCopyOrMoveRequest(localPaths, true, storageItem, this, this, false, true);
      m_storageRequestQueue.Append(request);
    }

    /// <summary>
    /// Same as Copy, except that the request is flagged to move.
    /// </summary>
    public void Move(String[] localPaths, StorageItem storageItem) {
      if (storageItem.IsFolder == false) {
        return;
      }
      var request = new MultiStoragesCopyOrMoveRequest(localPaths, true, storageItem, this, this, true, true);
      m_storageRequestQueue.Append(request);
    }

    /// <summary>
    /// Copies or moves between storages. The second argument is false here, as in Download, whereas
    /// Copy and Move pass true for local sources.
    /// </summary>
    public void CopyOrMove(String[] froms, StorageItem to, Boolean moves) {
      var request = new MultiStoragesCopyOrMoveRequest(froms, false, to, this, this, moves, true);
      m_storageRequestQueue.Append(request);
    }

    /// <summary>
    /// Asks once for the whole selection with a message that the removal cannot be undone. The
    /// completion receives the user's answer.
    /// </summary>
    public void ConfirmRemove(List<StorageItem> storageItems, Action<Boolean> completion) {
      var message = StringManager.Instance.Get(StringID.confirmRemoveFilesFoldersNoRestore, null);
      Confirm(message, (Boolean result) => {
        completion(result);
      });
    }

    /// <summary>
    /// Deletes are queued, not run, so the list updates only when the queue executes the request.
    /// </summary>
    public void Delete(List<StorageItem> storageItems) {
      var items = new List<String>();
      foreach (var item in storageItems) {
        items.Add(InternalStoragePath.Build(item));
      }
      var request = new MultiStoragesDeleteRequest(items.ToArray(), this, true);
      m_storageRequestQueue.Append(request);
    }

    /// <summary>
    /// Does nothing at the root, whose Parent is null, or while not connected.
    /// </summary>
    public void UpFolder() {
      if (m_state == State.connected && m_currentStorageItem.Parent != null) {
        MoveCurrent(m_currentStorageItem.Parent);
      }
    }

    /// <summary>
    /// Builds a new menu on each call. Every item's enabled flag is read now, from the current
    /// selection and state. Paste is always enabled, so any checks are left to the storage view's
    /// paste.
    /// </summary>
    public ContextMenu ContextMenu(StorageView sender) {
      StorageView().TargetStorageItems();
      var stringManager = StringManager.Instance;
      var cm = new ContextMenu();
      // The current folder may supply its own title for the create-folder item; otherwise the
      // generic new folder text is used.
      var menuTitleCreateFolder = m_currentStorageItem.FolderOption?.MenuTitle ?? stringManager.Get(StringID.newFolder, null);
      cm.MenuItems.Add(BuildMenuItem(StringID.downloadToDesktop , CanDownload           , () => DownloadToDesktop()));
      cm.MenuItems.Add(BuildMenuItem(StringID.download          , CanDownload           , () => Download()));
      cm.MenuItems.Add(BuildMenuItem(StringID.upload            , CanUpload             , () => Upload()));
      cm.MenuItems.Add(BuildMenuItemSeparator());
      cm.MenuItems.Add(BuildMenuItem(StringID.information       , CanInformation        , () => Information()));
      cm.MenuItems.Add(BuildMenuItemSeparator());
      cm.MenuItems.Add(BuildMenuItem(menuTitleCreateFolder      , CanCreateFolder       , () => CreateFolder()));
      cm.MenuItems.Add(BuildMenuItem(StringID.rename            , CanRename             , () => Rename()));
      cm.MenuItems.Add(BuildMenuItem(StringID.menuItemCut       , CanCut                , () => CutToClipboard()));
      cm.MenuItems.Add(BuildMenuItem(StringID.menuItemCopy      , CanCopy               , () => CopyToClipboard()));
      cm.MenuItems.Add(BuildMenuItem(StringID.menuItemPaste     , true                  , () => PasteFromClipboard()));
      cm.MenuItems.Add(BuildMenuItem(StringID.remove            , CanRemove             , () => Remove()));

      return cm;
    }

    public void AddRequestQueue(StorageRequest request) {
      m_storageRequestQueue.Append(request);
    }

    public void UpdateControls(StorageView sender) {
      UpdateControls();
    }

    /// <summary>
    /// Opens a folder or downloads a file. A folder whose children are not loaded is enumerated
    /// first and opened only after enumeration succeeds.
    /// </summary>
    public void Activate(StorageView sender, StorageItem item) {
      if (item.IsFolder) {
        if (item.Children == null) {
          // Activating the same folder again while its enumeration is pending is ignored.
          // Activating a different folder cancels the earlier enumeration and takes its place.
          if (m_enumRequestItem != item) {
            m_enumRequest?.Cancel();

            m_enumRequestItem = item;
            m_enumRequest = item.EnumChildren();

            StartProgress();
            m_enumRequest.Execute(error => {
              // A result is used only if this folder is still the pending one. A callback from a
              // cancelled or replaced request falls through untouched.
              if (m_enumRequestItem == item) {
                m_enumRequest = null;
                m_enumRequestItem = null;
                CloseProgress();

                if (error == null) {
                  MoveCurrent(item);
                }
                else {
                  m_exceptionHandler.Show(error, null);
                }
              }
            });
          }
        }
        else {
          MoveCurrent(item);
        }
      }
      else {
        // Activating a file downloads it, which opens a save dialog when it is the only target.
        Download();
      }
    }

    public void SelectionChanged(StorageView sender) {
      UpdateControls();
    }

    public void Alert(StorageError storageError, Action closedHandler) {
      Alert(StringManager.Instance.Get(storageError.Code), closedHandler);
    }

    /// <summary>
    /// Shows a modeless overwrite dialog centered on this form. Example: with the form at X=100,
    /// width 800, and a dialog width of 400, the dialog's X is 100 + (800 - 400) / 2 = 300. The
    /// record is removed when the dialog answers.
    /// </summary>
    public void ConfirmOverwrite(StorageCopyRequestBase sender, String itemName, Action<OverwriteConfirmResult, Boolean> confirmed) {
      var confirmForm = new ConfirmOverwriteForm(itemName, (OverwriteConfirmResult result, Boolean doNotConfirm) => {
        confirmed(result, doNotConfirm);
        var index = m_confirmOverwriteFormInfos.FindIndex(item => item.Request == sender);
        if (index != -1) {
          m_confirmOverwriteFormInfos.RemoveAt(index);
        }
      });
      // The form is brought forward first, so the dialog appears over it even when another window
      // is active.
      this.Activate();
      confirmForm.Bounds = new Rectangle(Bounds.X + (Bounds.Width - confirmForm.Bounds.Width) / 2, Bounds.Y + (Bounds.Height - confirmForm.Bounds.Height) / 2, confirmForm.Bounds.Width, confirmForm.Bounds.Height);
      confirmForm.Show(this);
      m_confirmOverwriteFormInfos.Add(new ConfirmOverwriteFormInfo(confirmForm, sender));
    }

    /// <summary>
    /// Used when a request no longer needs an answer. If no dialog is recorded for that request,
    /// nothing happens.
    /// </summary>
    public void CancelConfirmOverwrite(StorageCopyRequestBase sender) {
      var index = m_confirmOverwriteFormInfos.FindIndex(item => item.Request == sender);
      if (index != -1) {
        // Closing answers Abort, and that answer callback already removes the record.
        m_confirmOverwriteFormInfos[index].Form?.Close();
      }
    }

    public Account[] Accounts() {
      return m_accounts.ToArray();
    }

    public StorageItem RootStorageItem(Account account) {
      return Application.Instance.RootStorageItem(account);
    }

    public Int32 GetQueueHeight(QueueButtonPanel sender) {
      return m_queueHeight;
    }

    /// <summary>
    /// Clamps the height between the button panel's height and the space under the two tool strips.
    /// Example: with a 54 pixel button panel, a 760 pixel client area and tool strips of 40 and 39,
    /// a request of 20 becomes 54, and a request of 900 becomes 681.
    /// </summary>
    public void SetQueueHeight(QueueButtonPanel sender, Int32 height) {
      var minHeight = queueButtonPanel.Height;
      var maxHeight = ClientRectangle.Height - accountToolStrip.Height - functionToolStrip.Height;
      m_queueHeight = Math.Max(minHeight, Math.Min(height, maxHeight));
      UpdateSize();
    }

    protected override Boolean IsEnabledEscapeKeyClose() {
      return false;
    }

    /// <summary>
    /// The scale is the new DPI over the default DPI per axis. At twice the default, the tool
    /// strips become 64 pixels high and their images 32 by 32. Fonts are copied before resizing so
    /// the tool strips measure with the new font.
    /// </summary>
    protected override void ProcessUpdateDpi(SizeF oldDpi, SizeF newDpi) {
      base.ProcessUpdateDpi(oldDpi, newDpi);
      m_dpiScale.Width = newDpi.Width / Constants.DEFAULT_DPI;
      m_dpiScale.Height = newDpi.Height / Constants.DEFAULT_DPI;
      accountToolStrip.Font = Font;
      functionToolStrip.Font = Font;
      accountToolStripComboBox.Font = Font;
      UpdateToolStripSize();
      listView.ProcessUpdateDpi(oldDpi, newDpi);
      requestQueueListView.ProcessUpdateDpi(oldDpi, newDpi);

      UpdateSize();
    }

    /// <summary>
    /// Scales the default queue height to the form's current scale. For example, at a scale of 1.5
    /// the height becomes 180.
    /// </summary>
    private void StorageForm_Load(Object sender, EventArgs e) {
      var scale = ControlExtensions.GetCurrentScale(this);
      m_queueHeight = (Int32)(120 * scale.Height);
      UpdateSize();
    }

    protected override void OnSizeChanged(EventArgs e) {
      base.OnSizeChanged(e);
      UpdateSize();
    }

    /// <summary>
    /// A pending initial path is cancelled and forgotten, so its result cannot act on a closing
    /// form.
    /// </summary>
    private void StorageForm_FormClosing(Object sender, FormClosingEventArgs e) {
      m_initialPathMover?.Cancel();
      m_initialPathMover = null;
    }

    /// <summary>
    /// Tells the listener after the base close handling has run.
    /// </summary>
    protected override void OnClosed(EventArgs e) {
      base.OnClosed(e);
      m_listener.Closed(this);
    }

    /// <summary>
    /// Splits the key into its code and its modifiers and matches exact modifier sets, so
    /// Ctrl+Alt+C, for example, falls through. Keys handled here return true without reaching the
    /// base; all others go to the base.
    /// </summary>
    protected override bool ProcessCmdKey(ref Message msg, Keys keyData) {
      var key = keyData & Keys.KeyCode;
      var modifiers = keyData & Keys.Modifiers;
      var handled = true;
      switch (modifiers) {
      case Keys.None:
        switch (key) {
        case Keys.Return:
          ActivateSingleStorageItem();
          break;
        // Backspace goes back in history, as Alt+Left does. It is not the same as Up, which goes
        // to the parent.
        case Keys.Back:
          BackOrForward(true);
          break;
        case Keys.Delete:
          Remove();
          break;
        case Keys.F5:
          RefreshStorage();
          break;
        default:
          handled = false;
          break;
        }
        break;
      case Keys.Control:
        switch (key) {
        case Keys.A:
          StorageView().SelectAll();
          break;
        case Keys.C:
          CopyToClipboard();
          break;
        case Keys.X:
          CutToClipboard();
          break;
        case Keys.V:
          PasteFromClipboard();
          break;
        case Keys.W:
          Close();
          break;
        default:
          handled = false;
          break;
        }
        break;
      // Ctrl+Shift+1 to 5 select the view types in the same order as the view menu, from Tile to
      // Details.
      case Keys.Control | Keys.Shift:
        switch (key) {
        case Keys.D1:
          ChangeViewType(View.Tile);
          break;
        case Keys.D2:
          ChangeViewType(View.LargeIcon);
          break;
        case Keys.D3:
          ChangeViewType(View.SmallIcon);
          break;
        case Keys.D4:
          ChangeViewType(View.List);
          break;
        case Keys.D5:
          ChangeViewType(View.Details);
          break;
        case Keys.N:
          CreateFolder();
          break;
        default:
          handled = false;
          break;
        }
        break;
      case Keys.Alt:
        switch (key) {
        case Keys.Return:
          Information();
          break;
        case Keys.Up:
          UpFolder();
          break;
        case Keys.Left:
          BackOrForward(true);
          break;
        case Keys.Right:
          BackOrForward(false);
          break;
        default:
          handled = false;
          break;
        }
        break;
      default:
        handled = false;
        break;
      }

      return handled || base.ProcessCmdKey(ref msg, keyData);
    }

    private void backToolStripButton_Click(Object sender, EventArgs e) {
      BackOrForward(true);
    }

    private void forwardToolStripButton_Click(Object sender, EventArgs e) {
      BackOrForward(false);
    }

    private void refreshToolStripButton_Click(Object sender, EventArgs e) {
      RefreshStorage();
    }

    private void newFolderToolStripButton_Click(Object sender, EventArgs e) {
      CreateFolder();
    }
    
    private void fileInformationToolStripButton_Click(Object sender, EventArgs e) {
      Information();
    }

    /// <summary>
    /// Toggling the panel changes the space left for the list, so layout is redone at once.
    /// </summary>
    private void queueToolStripButton_Click(Object sender, EventArgs e) {
      queuePanel.Visible = !queuePanel.Visible;
      UpdateSize();
    }

    private void removeToolStripButton_Click(Object sender, EventArgs e) {
      Remove();
    }
    
    /// <summary>
    /// The menu's large icon choice maps to Tile, middle to LargeIcon, and small to SmallIcon.
    /// </summary>
    private void viewTypeLargeIconToolStripMenuItem_Click(Object sender, EventArgs e) {
      ChangeViewType(System.Windows.Forms.View.Tile);
    }
    
    private void viewTypeMiddleIconToolStripMenuItem_Click(Object sender, EventArgs e) {
      ChangeViewType(System.Windows.Forms.View.LargeIcon);
    }

    private void viewTypeSmallIconToolStripMenuItem_Click(Object sender, EventArgs e) {
      ChangeViewType(System.Windows.Forms.View.SmallIcon);
    }

    private void viewTypeListToolStripMenuItem_Click(Object sender, EventArgs e) {
      ChangeViewType(System.Windows.Forms.View.List);
    }

    private void viewTypeDetailsToolStripMenuItem_Click(Object sender, EventArgs e) {
      ChangeViewType(System.Windows.Forms.View.Details);
    }

    /// <summary>
    /// Acts only when a different account is picked. That account's configured initial path is
    /// opened, prefixed with "/", or the root is opened if no path is configured. An invalid path
    /// there falls back to the root instead of closing the form.
    /// </summary>
    private void accountToolStripComboBox_SelectedIndexChanged(Object sender, EventArgs e) {
      var index = accountToolStripComboBox.SelectedIndex;
      if (index != -1 && m_account != null && m_account.ID != m_accounts[index].ID) {
        var account = m_accounts[index];
        m_initialPath = account.InitialPath.Length == 0 ? null : Path.Append("/", account.InitialPath);
        m_closeIfInvalidInitialPath = false;
        Update(account, m_accounts.ToArray());
      }
    }

    /// <summary>
    /// Removes finished requests (completed, failed or canceled) and keeps pending and running
    /// ones. The loop walks backwards so each RemoveAt leaves the indices still to be visited
    /// unchanged.
    /// </summary>
    private void queueClearButton_Click(Object sender, EventArgs e) {
      for (var index = m_storageRequestQueue.Count() - 1; 0 <= index; index--) {
        switch (m_storageRequestQueue.State(m_storageRequestQueue[index])) {
        case StorageRequestState.Completed:
        case StorageRequestState.Failed:
        case StorageRequestState.Canceled:
          m_storageRequestQueue.RemoveAt(index);
          break;
        }
      }
    }

    private void queueCancelButton_Click(Object sender, EventArgs e) {
      // Cancelled through the queue, so requests still waiting are marked canceled and never
      // start, while running ones are told to cancel.
      foreach (var request in m_storageRequestQueue) {
        m_storageRequestQueue.Cancel(request);
      }
    }

    /// <summary>
    /// Every view operation goes through this accessor, which returns the list view.
    /// </summary>
    private StorageView StorageView() {
      return listView;
    }

    /// <summary>
    /// Moving from connected to another state starts the overlay. Leaving a non-connected state
    /// while an overlay exists closes it. A change to the same state does nothing.
    /// </summary>
    private void UpdateState(State newState) {
      if (m_state != newState) {
        if (m_state != State.connected && m_progress != null) {
          CloseProgress();
        }
        else if (newState != State.connected) {
          StartProgress();
        }
        m_state = newState;
      }
    }

    /// <summary>
    /// Only one overlay exists at a time; a second start while one is shown does nothing.
    /// </summary>
    private void StartProgress() {
      if (m_progress == null) {
        m_progress = new ProgressControl(listView, StringManager.Instance.Get(StringID.accountStateConnecting, null));
      }
    }

    /// <summary>
    /// The overlay is removed from the form's controls and disposed, and the field is cleared so
    /// StartProgress can create a new one.
    /// </summary>
    private void CloseProgress() {
      if (m_progress != null) {
        Controls.Remove(m_progress);
        m_progress.Dispose();
        m_progress = null;
      }
    }

    /// <summary>
    /// Recomputes every button's enabled state and the check mark on the active view type. Each
    /// action that changes the selection, folder or state calls it.
    /// </summary>
    private void UpdateControls() {
      StorageView().TargetStorageItems();
      backToolStripButton.Enabled             = CanBack;
      forwardToolStripButton.Enabled          = CanForward;
      refreshToolStripButton.Enabled          = (m_state == State.connected);
      newFolderToolStripButton.Enabled        = CanCreateFolder;
      fileInformationToolStripButton.Enabled  = CanInformation;
      removeToolStripButton.Enabled           = CanRemove;

      viewTypeLargeIconToolStripMenuItem.Checked  = listView.View == View.Tile;
      viewTypeMiddleIconToolStripMenuItem.Checked = listView.View == View.LargeIcon;
      viewTypeSmallIconToolStripMenuItem.Checked  = listView.View == View.SmallIcon;
      viewTypeListToolStripMenuItem.Checked       = listView.View == View.List;
      viewTypeDetailsToolStripMenuItem.Checked    = listView.View == View.Details;
    }

    /// <summary>
    /// Tool strips are 32 pixels high and images 16 by 16 at scale 1. For example, at a scale of
    /// 1.5 these become 48 and 24 by 24.
    /// </summary>
    private void UpdateToolStripSize() {
      accountToolStrip.Size   = new Size(accountToolStrip.Size.Width, (Int32)(32 * m_dpiScale.Height));
      functionToolStrip.Size  = new Size(functionToolStrip.Size.Width, (Int32)(32 * m_dpiScale.Height));
      var size = new Size((Int32)(16 * m_dpiScale.Width), (Int32)(16 * m_dpiScale.Height));
      accountToolStrip.ImageScalingSize = size;
      functionToolStrip.ImageScalingSize = size;

      var scale = m_dpiScale;
      backToolStripButton.ProcessUpdateDpi(scale);
      forwardToolStripButton.ProcessUpdateDpi(scale);

      accountToolStripComboBox.ProcessUpdateDpi(scale);
      viewTypeToolStripDropDownButton.ProcessUpdateDpi(scale);

      refreshToolStripButton.ProcessUpdateDpi(scale);
      newFolderToolStripButton.ProcessUpdateDpi(scale);
      fileInformationToolStripButton.ProcessUpdateDpi(scale);
      queueToolStripButton.ProcessUpdateDpi(scale);
      removeToolStripButton.ProcessUpdateDpi(scale);
      // Once the combo box is resized for the scale, its drop-down is made the same width.
      accountToolStripComboBox.DropDownWidth = accountToolStripComboBox.Width;
    }

    private Boolean CanBack {
      get {
        return m_state == State.connected && m_storageItemHistory.CanBack();
      }
    }

    private Boolean CanForward {
      get {
        return m_state == State.connected && m_storageItemHistory.CanForward();
      }
    }

    private Boolean CanDownload {
      get {
        return m_state == State.connected && DownloadTargetStorageItems() != null;
      }
    }

    /// <summary>
    /// Upload needs a folder below the root, because the root's Parent is null.
    /// </summary>
    private Boolean CanUpload {
      get {
        return m_state == State.connected && m_currentStorageItem.Parent != null;
      }
    }

    private Boolean CanInformation {
      get {
        return m_state == State.connected && FileInformationTargetStorageItem() != null;
      }
    }

    /// <summary>
    /// The current folder decides whether a folder can be created in it; with no current folder the
    /// answer is false.
    /// </summary>
    private Boolean CanCreateFolder {
      get {
        if (m_state == State.connected) {
          return m_currentStorageItem?.CanCreateFolder ?? false;
        }
        return false;
      }
    }

    private Boolean CanRename {
      get {
        return m_state == State.connected && RenameTargetStorageItem() != null;
      }
    }

    /// <summary>
    /// Remove, Cut and Copy all need at least one target item and the connected state.
    /// </summary>
    private Boolean CanRemove {
      get {
        return m_state == State.connected && StorageView().TargetStorageItems().Count() != 0;
      }
    }

    private Boolean CanCut {
      get {
        return m_state == State.connected && StorageView().TargetStorageItems().Count() != 0;
      }
    }

    private Boolean CanCopy {
      get {
        return m_state == State.connected && StorageView().TargetStorageItems().Count() != 0;
      }
    }

    /// <summary>
    /// Saves the view state on the entry being left before switching, then appends the new folder
    /// as a new entry. Back can then restore the old scroll position and selection.
    /// </summary>
    private void MoveCurrent(StorageItem storageItem) {
      m_storageItemHistory.Current().StorageListViewState = listView.SaveState();
      SetCurrent(storageItem);
      m_storageItemHistory.Append(new StorageItemHistory.Item(storageItem, listView.SaveState()));
      UpdateControls();
    }

    /// <summary>
    /// Shows a folder without touching the history. MoveCurrent, BackOrForward and
    /// MoveToInitialPath each manage history around this call.
    /// </summary>
    private void SetCurrent(StorageItem storageItem) {
      m_currentStorageItem = storageItem;
      StorageView().Set(m_currentStorageItem);
      // A folder closed since it was last shown (a refresh of its parent closes it), reached by
      // Back, Forward or Up, is listed again.
      if (m_currentStorageItem.Children == null) {
        StorageView().Refresh();
      }
      // The root gives a null name, so the title shows the application name.
      var folderName = m_currentStorageItem == m_rootStorageItem ? null : m_currentStorageItem.DisplayName;
      SetTitle(folderName);
      UpdateControls();
    }

    /// <summary>
    /// The state of the folder being left is saved first. The state of the target is restored only
    /// after SetCurrent has shown the target's listing, so it applies to that listing.
    /// </summary>
    private void BackOrForward(Boolean back) {
      if ((back && !CanBack) || (!back && !CanForward)) {
        return;
      }
      m_storageItemHistory.Current().StorageListViewState = listView.SaveState();
      var item = back ? m_storageItemHistory.Back() : m_storageItemHistory.Forward();
      SetCurrent(item.StorageItem);
      listView.RestoreState(item.StorageListViewState);
      UpdateControls();
    }

    /// <summary>
    /// Resolves the stored initial path from the root. The form stays in movingInitialPath, with
    /// progress shown, until the callback returns it to connected.
    /// </summary>
    private void MoveToInitialPath() {
      var mover = new StorageItemMover(m_rootStorageItem, m_initialPath, !m_closeIfInvalidInitialPath, true);
      mover.Execute((storageItem, storageError) => {
        // A mover that was cancelled or replaced finds the field changed, and its result is
        // dropped.
        if (m_initialPathMover != mover) {
          return;
        }

        StorageItem selectItem = null;
        if (storageError == null) {
          selectItem = storageItem;
        }
        else {
          // In close mode no folder is selected; the alert closes the form when dismissed.
          if (m_closeIfInvalidInitialPath) {
            Alert(storageError, () => {
              Close();
            });
          }
          else {
            selectItem = m_rootStorageItem;
            Alert(StringManager.Instance.Get(StringID.errorMessageInvalidInitialFolder, null), null);
          }
        }
        if (selectItem != null) {
          // A path naming a file opens its parent folder with that file selected.
          if (selectItem.IsFolder) {
            SetCurrent(selectItem);
          }
          else {
            SetCurrent(selectItem.Parent);
            StorageView().Select(selectItem);
          }
          // History is rebuilt from the shown folder up to the root, each ancestor inserted at the
          // front. For example, for /a/b the entries are listed root, a, b.
          m_storageItemHistory = new StorageItemHistory(new StorageItemHistory.Item(m_currentStorageItem, null));
          for (var ancestor = m_currentStorageItem.Parent; ancestor != null; ancestor = ancestor.Parent) {
            m_storageItemHistory.Insert(0, new StorageItemHistory.Item(ancestor, null));
            if (ancestor == m_rootStorageItem) {
              break;
            }
          }
        }

        // Clearing the initial path means later Updates for this account open the root.
        m_initialPathMover = null;
        m_initialPath = null;
        UpdateState(State.connected);
        UpdateControls();
      });
      m_initialPathMover = mover;
      UpdateState(State.movingInitialPath);
      UpdateControls();
    }

    /// <summary>
    /// Only items in the Normal state below the root qualify. Null rather than an empty list
    /// means nothing can be downloaded.
    /// </summary>
    private List<StorageItem> DownloadTargetStorageItems() {
      var ret = new List<StorageItem>();
      foreach (var item in StorageView().TargetStorageItems()) {
        if (item.State == StorageItemState.Normal && item.Parent != null) {
          ret.Add(item);
        }
      }
      return ret.Count == 0 ? null : ret;
    }

    /// <summary>
    /// Downloads straight to the desktop without a dialog, as a copy.
    /// </summary>
    private void DownloadToDesktop() {
      var storageItems = DownloadTargetStorageItems();
      if (storageItems != null) {
        var desktopDirectory = SystemInfos.DesktopDirectory();
        Download(storageItems, LocalFileStorageItem.ToStoragePath(desktopDirectory), false);
      }
    }

    private void Download() {
      var storageItems = DownloadTargetStorageItems();
      if (storageItems != null) {
        // A single file gets a save dialog that allows a new name. Several items, or any folder,
        // get a folder picker instead.
        if (storageItems.Count() == 1 && storageItems[0].IsFolder == false) {
          var dialog = new SaveFileDialog();
          dialog.CheckPathExists = true;
          dialog.CheckFileExists = false;
          dialog.Filter = String.Format("{0}(*.*)|*.*", StringManager.Instance.Get(StringID.downloadFileNameFilterAll, null));
          dialog.FileName = storageItems[0].DisplayName;
          if (dialog.ShowDialog() == DialogResult.OK) {
            // The chosen local file path is converted to a storage path and split into its parent
            // folder and final name. The request can then write under a name that differs from the
            // source.
            var storagePath = LocalFileStorageItem.ToStoragePath(dialog.FileName);
            var parentStoragePath = Path.Parent(storagePath);
            var fileName = Path.Last(storagePath, 1);
            var request = new SingleFileStorageCopyRequest(storageItems[0], parentStoragePath, this, fileName, this, true, false, true);
            m_storageRequestQueue.Append(request);
          }
        }
        else {
          // A folder picker through the shell's IFileOpenDialog with FOS_PICKFOLDERS set. The
          // result is read back as a file system path.
          var dialog = new CoClass.FileOpenDialog() as IFileOpenDialog;
          FILEOPENDIALOGOPTIONS opts;
          dialog.GetOptions(out opts);
          opts |= FILEOPENDIALOGOPTIONS.FOS_PICKFOLDERS;
          dialog.SetOptions(opts);
          if (dialog.Show(this.Handle) == Win32.S_OK) {
            IShellItem result;
            dialog.GetResult(out result);
            String folderPath;
            result.GetDisplayName(SIGDN.SIGDN_FILESYSPATH, out folderPath);

            Download(storageItems, LocalFileStorageItem.ToStoragePath(folderPath), false);
          }
        }
      }
    }

    /// <summary>
    /// Selected local files are uploaded into the current folder. Copy ignores the request if that
    /// item is not a folder.
    /// </summary>
    private void Upload() {
      if (CanUpload) {
        var dialog = new OpenFileDialog();
        dialog.CheckPathExists = true;
        dialog.CheckFileExists = true;
        dialog.Multiselect = true;
        dialog.Filter = String.Format("{0}(*.*)|*.*", StringManager.Instance.Get(StringID.downloadFileNameFilterAll, null));
        if (dialog.ShowDialog() == DialogResult.OK) {
          var localPaths = LocalFileStorageItem.ToStoragePath(dialog.FileNames);
          Copy(localPaths, m_currentStorageItem);
        }
      }
    }

    /// <summary>
    /// Shows information modally. The target is either the current folder or a single selected
    /// item.
    /// </summary>
    private void Information() {
      if (CanInformation) {
        var storageItem = FileInformationTargetStorageItem();
        if (storageItem != null) {
          new FileInformationForm(storageItem).ShowDialog(this, null);
        }
      }
    }

    private void CreateFolder() {
      if (CanCreateFolder) {
        new CreateFolderForm(m_currentStorageItem).ShowDialog(this, null);
      }
    }

    private void Rename() {
      if (CanRename) {
        var storageItem = RenameTargetStorageItem();
        if (storageItem != null) {
          new RenameForm(storageItem).ShowDialog(this, null);
        }
      }
    }

    /// <summary>
    /// The target list is captured before the confirmation, so the delete uses exactly the items
    /// that were confirmed.
    /// </summary>
    private void Remove() {
      if (CanRemove) {
        var items = StorageView().TargetStorageItems();
        if (items.Count() == 0) {
          return;
        }
        ConfirmRemove(items, confirmResult => { 
          if (confirmResult) {
            Delete(items);
          }
        });
      }
    }

    private void CopyToClipboard() {
      StorageView().CopyToClipboard();
    }

    private void CutToClipboard() {
      StorageView().CutToClipboard();
    }

    private void PasteFromClipboard() {
      StorageView().PasteFromClipboard();
    }

    /// <summary>
    /// UpdateControls follows so the check mark moves to the new view type.
    /// </summary>
    private void ChangeViewType(View view) {
      listView.View = view;
      UpdateControls();
    }

    /// <summary>
    /// Enter acts only when exactly one item is targeted.
    /// </summary>
    private void ActivateSingleStorageItem() {
      var storageItems = StorageView().TargetStorageItems();
      if (storageItems.Count == 1) {
        Activate(StorageView(), storageItems.First());
      }
    }

    private void RefreshStorage() {
      // As for the Refresh button, only once connected; F5 comes here too.
      if (m_state == State.connected) {
        StorageView().Refresh();
      }
    }

    /// <summary>
    /// With nothing selected, the target is the current folder, except at the root. With one item
    /// selected, it is that item. With two or more, it is null.
    /// </summary>
    private StorageItem FileInformationTargetStorageItem() {
      var storageItems = StorageView().TargetStorageItems();
      if (storageItems.Count() == 0) {
        if (m_currentStorageItem.Parent != null) {
          return m_currentStorageItem;
        }
      }
      else if (storageItems.Count() == 1) {
        return storageItems.First();
      }
      return null;
    }

    /// <summary>
    /// Exactly one item, allowed to be renamed, and not the folder currently shown.
    /// </summary>
    private StorageItem RenameTargetStorageItem() {
      var items = StorageView().TargetStorageItems();
      var storageItem = items.Count == 1 ? items.First() : null;
      if (storageItem == null || storageItem.CanRename == false) {
        return null;
      }
      if (storageItem == m_currentStorageItem) {
        return null;
      }
      return storageItem;
    }

    /// <summary>
    /// Lays out the form from the bottom up: the queue panel at the bottom when visible, the
    /// content panel between the tool strips and the queue, and the list view beside the tree's
    /// width. Example: with a client area of 1569 by 760, tool strips of 40 and 39, and a visible
    /// queue of 120, the queue spans y 640 to 760 and the content spans y 79 with a height of 561.
    /// </summary>
    private void UpdateSize() {
      var parentRect = ClientRectangle;
      var queueVisibleHeight = queuePanel.Visible ? m_queueHeight : 0;
      queuePanel.SetBounds(0, parentRect.Bottom - queueVisibleHeight, parentRect.Width, queueVisibleHeight);

      var toolStripPanelHeight = accountToolStrip.Height + functionToolStrip.Height;
      contentPanel.SetBounds(0, toolStripPanelHeight, parentRect.Width, parentRect.Height - toolStripPanelHeight - queueVisibleHeight);

      var treeViewWidth = treeView.Visible ? treeView.Width : 0; 
      treeView.SetBounds(0, 0, treeViewWidth, contentPanel.ClientRectangle.Height);
      listView.SetBounds(treeViewWidth, 0, contentPanel.ClientRectangle.Width - treeViewWidth, contentPanel.ClientRectangle.Height);

      // The request list fills the queue panel below its button panel.
      requestQueueListView.SetBounds(0, queueButtonPanel.Height, queuePanel.Width, queuePanel.Height - queueButtonPanel.Height);
    }

    /// <summary>
    /// An enumeration still pending belongs to the account being left: it is forgotten before it
    /// is cancelled, so its callback no longer matches m_enumRequestItem and cannot move the view
    /// of the next account, and its progress is closed here. So is a pending initial path's mover,
    /// whose callback then no longer matches m_initialPathMover.
    /// </summary>
    private void InternalCleanup() {
      var enumRequest = m_enumRequest;
      m_enumRequest = null;
      m_enumRequestItem = null;
      if (enumRequest != null) {
        enumRequest.Cancel();
        CloseProgress();
      }
      m_initialPathMover?.Cancel();
      m_initialPathMover = null;
      // The request queue view is detached too, because Update will set it up with the next
      // account's queue.
      requestQueueListView.Cleanup();
    }

    /// <summary>
    /// Each click calls the handler that the menu captured. Enablement is fixed when the item is
    /// built.
    /// </summary>
    private MenuItem BuildMenuItem(String title, Boolean enabled, Action handler) {
      var menuItem = new MenuItem(title, CurrentDpiScale) { Enabled = enabled };
      menuItem.Click += (object o, EventArgs e) => {
        handler();
      };
      return menuItem;
    }

    private MenuItem BuildMenuItem(StringID stringID, Boolean enabled, Action handler) {
      return BuildMenuItem(StringManager.Instance.Get(stringID, null), enabled, handler);
    }

    private MenuItem BuildMenuItemSeparator() {
      return new MenuItem("-", CurrentDpiScale);
    }

    /// <summary>
    /// Clears both the automatic and the explicit tooltip, so hovering shows nothing.
    /// </summary>
    private void DisableToolTips(ToolStripItem item) {
      item.AutoToolTip = false;
      item.ToolTipText = "";
    }

    /// <summary>
    /// Disposes the designer components container along with the form.
    /// </summary>
    protected override void Dispose(Boolean disposing) {
      if (disposing && components != null) {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// Builds the controls with layout suspended. The positions and sizes set here are overridden
    /// by UpdateSize, and sizes are scaled from a 192 DPI design base because AutoScaleMode is Dpi.
    /// </summary>
    private void InitializeComponent() {
      components                          = new Container();
      treeView                            = new StorageTreeView();
      listView                            = new StorageListView();
      contentPanel                        = new Panel();
      queuePanel                          = new Panel();
      queueButtonPanel                    = new QueueButtonPanel();
      queueCancelButton                   = new Button();
      queueClearButton                    = new Button();
      requestQueueListView                = new RequestQueueListView();
      accountToolStrip                    = new ToolStrip();
      backToolStripButton                 = new ToolStripButton();
      forwardToolStripButton              = new ToolStripButton();
      accountToolStripComboBox            = new ToolStripComboBox();
      viewTypeToolStripDropDownButton     = new ToolStripDropDownButton();
      viewTypeLargeIconToolStripMenuItem  = new ToolStripMenuItem();
      viewTypeMiddleIconToolStripMenuItem = new ToolStripMenuItem();
      viewTypeSmallIconToolStripMenuItem  = new ToolStripMenuItem();
      viewTypeListToolStripMenuItem       = new ToolStripMenuItem();
      viewTypeDetailsToolStripMenuItem    = new ToolStripMenuItem();
      functionToolStrip                   = new ToolStrip();
      refreshToolStripButton              = new ToolStripButton();
      newFolderToolStripButton            = new ToolStripButton();
      fileInformationToolStripButton      = new ToolStripButton();
      queueToolStripButton                = new ToolStripButton();
      removeToolStripButton               = new ToolStripButton();
      toolStripSeparator1                 = new ToolStripSeparator();
      contentPanel.SuspendLayout();
      queuePanel.SuspendLayout();
      queueButtonPanel.SuspendLayout();
      accountToolStrip.SuspendLayout();
      functionToolStrip.SuspendLayout();
      SuspendLayout();

      treeView.BorderStyle  = BorderStyle.None;
      treeView.Location     = new Point(6, 8);
      treeView.Margin       = new Padding(6, 8, 6, 8);
      treeView.Name         = "treeView";
      treeView.Size         = new Size(298, 274);
      treeView.TabIndex     = 0;

      listView.AllowDrop                        = true;
      listView.BorderStyle                      = BorderStyle.None;
      listView.FullRowSelect                    = true;
      listView.HideSelection                    = false;
      listView.Location                         = new Point(317, 8);
      listView.Margin                           = new Padding(6, 8, 6, 8);
      listView.Name                             = "listView";
      listView.OwnerDraw                        = true;
      listView.Size                             = new Size(722, 274);
      listView.TabIndex                         = 1;
      listView.UseCompatibleStateImageBehavior  = false;
      listView.View                             = View.Details;
      listView.VirtualMode                      = true;

      contentPanel.Controls.Add(treeView);
      contentPanel.Controls.Add(listView);
      contentPanel.Location = new Point(30, 130);
      contentPanel.Margin   = new Padding(6, 8, 6, 8);
      contentPanel.Name     = "contentPanel";
      contentPanel.Size     = new Size(1080, 316);
      contentPanel.TabIndex = 2;

      queuePanel.Controls.Add(queueButtonPanel);
      queuePanel.Controls.Add(requestQueueListView);
      queuePanel.Location   = new Point(24, 454);
      queuePanel.Margin     = new Padding(6, 8, 6, 8);
      queuePanel.Name       = "queuePanel";
      queuePanel.Size       = new Size(1084, 280);
      queuePanel.TabIndex   = 3;

      queueButtonPanel.Controls.Add(queueCancelButton);
      queueButtonPanel.Controls.Add(queueClearButton);
      queueButtonPanel.Dock     = DockStyle.Top;
      queueButtonPanel.Location = new Point(0, 0);
      queueButtonPanel.Margin   = new Padding(6);
      queueButtonPanel.Name     = "queueButtonPanel";
      queueButtonPanel.Size     = new Size(1084, 54);
      queueButtonPanel.TabIndex = 0;

      queueCancelButton.Location                = new Point(218, 8);
      queueCancelButton.Margin                  = new Padding(6);
      queueCancelButton.Name                    = "queueCancelButton";
      queueCancelButton.Size                    = new Size(200, 46);
      queueCancelButton.TabIndex                = 1;
      queueCancelButton.Text                    = "キャンセル";
      queueCancelButton.UseVisualStyleBackColor = true;
      queueCancelButton.Click                  += queueCancelButton_Click;

      queueClearButton.Location                 = new Point(6, 8);
      queueClearButton.Margin                   = new Padding(6);
      queueClearButton.Name                     = "queueClearButton";
      queueClearButton.Size                     = new Size(200, 46);
      queueClearButton.TabIndex                 = 0;
      queueClearButton.Text                     = "結果消去";
      queueClearButton.UseVisualStyleBackColor  = true;
      queueClearButton.Click                   += queueClearButton_Click;

      requestQueueListView.BorderStyle                      = BorderStyle.None;
      requestQueueListView.FullRowSelect                    = true;
      requestQueueListView.Location                         = new Point(13, 74);
      requestQueueListView.Margin                           = new Padding(6, 8, 6, 8);
      requestQueueListView.Name                             = "requestQueueListView";
      requestQueueListView.OwnerDraw                        = true;
      requestQueueListView.Size                             = new Size(1033, 198);
      requestQueueListView.TabIndex                         = 1;
      requestQueueListView.UseCompatibleStateImageBehavior  = false;
      requestQueueListView.View                             = View.Details;
      requestQueueListView.VirtualMode                      = true;

      accountToolStrip.AutoSize         = false;
      accountToolStrip.GripStyle        = ToolStripGripStyle.Hidden;
      accountToolStrip.ImageScalingSize = new Size(32, 32);
      accountToolStrip.Items.AddRange(new ToolStripItem[] { backToolStripButton, forwardToolStripButton, accountToolStripComboBox });
      accountToolStrip.Location         = new Point(0, 0);
      accountToolStrip.Name             = "accountToolStrip";
      accountToolStrip.Padding          = new Padding(0, 0, 2, 0);
      accountToolStrip.Size             = new Size(1569, 40);
      accountToolStrip.TabIndex         = 0;
      accountToolStrip.Text             = "accountToolStrip";

      backToolStripButton.DisplayStyle          = ToolStripItemDisplayStyle.Image;
      backToolStripButton.ImageScaling          = ToolStripItemImageScaling.None;
      backToolStripButton.ImageTransparentColor = Color.Magenta;
      backToolStripButton.Name                  = "backToolStripButton";
      backToolStripButton.Padding               = new Padding(8);
      backToolStripButton.Size                  = new Size(23, 37);
      backToolStripButton.Text                  = "back";
      backToolStripButton.ToolTipText           = "back";
      backToolStripButton.Click                += backToolStripButton_Click;

      forwardToolStripButton.DisplayStyle           = ToolStripItemDisplayStyle.Image;
      forwardToolStripButton.ImageScaling           = ToolStripItemImageScaling.None;
      forwardToolStripButton.ImageTransparentColor  = Color.Magenta;
      forwardToolStripButton.Name                   = "forwardToolStripButton";
      forwardToolStripButton.Padding                = new Padding(8);
      forwardToolStripButton.Size                   = new Size(23, 37);
      forwardToolStripButton.Text                   = "forward";
      forwardToolStripButton.ToolTipText            = "forward";
      forwardToolStripButton.Click                 += forwardToolStripButton_Click;

      accountToolStripComboBox.DropDownHeight       = 256;
      accountToolStripComboBox.DropDownStyle        = ComboBoxStyle.DropDownList;
      accountToolStripComboBox.DropDownWidth        = 600;
      accountToolStripComboBox.FlatStyle            = FlatStyle.System;
      accountToolStripComboBox.Image                = null;
      accountToolStripComboBox.IntegralHeight       = false;
      accountToolStripComboBox.MaxDropDownItems     = 16;
      accountToolStripComboBox.Name                 = "accountToolStripComboBox";
      accountToolStripComboBox.Size                 = new Size(600, 40);
      accountToolStripComboBox.SelectedIndexChanged += accountToolStripComboBox_SelectedIndexChanged;

      viewTypeToolStripDropDownButton.DropDownItems.AddRange(new ToolStripItem[] { viewTypeLargeIconToolStripMenuItem, viewTypeMiddleIconToolStripMenuItem, viewTypeSmallIconToolStripMenuItem, viewTypeListToolStripMenuItem, viewTypeDetailsToolStripMenuItem });
      viewTypeToolStripDropDownButton.ImageScaling          = ToolStripItemImageScaling.None;
      viewTypeToolStripDropDownButton.ImageTransparentColor = Color.Magenta;
      viewTypeToolStripDropDownButton.Name                  = "viewTypeToolStripDropDownButton";
      viewTypeToolStripDropDownButton.Padding               = new Padding(8);
      viewTypeToolStripDropDownButton.Size                  = new Size(101, 36);
      viewTypeToolStripDropDownButton.Text                  = "表示";
      viewTypeToolStripDropDownButton.ToolTipText           = "view type";

      viewTypeLargeIconToolStripMenuItem.Name     = "viewTypeLargeIconToolStripMenuItem";
      viewTypeLargeIconToolStripMenuItem.Size     = new Size(209, 38);
      viewTypeLargeIconToolStripMenuItem.Text     = "大アイコン";
      viewTypeLargeIconToolStripMenuItem.Click   += viewTypeLargeIconToolStripMenuItem_Click;

      viewTypeMiddleIconToolStripMenuItem.Name    = "viewTypeMiddleIconToolStripMenuItem";
      viewTypeMiddleIconToolStripMenuItem.Size    = new Size(209, 38);
      viewTypeMiddleIconToolStripMenuItem.Text    = "中アイコン";
      viewTypeMiddleIconToolStripMenuItem.Click  += viewTypeMiddleIconToolStripMenuItem_Click;

      viewTypeSmallIconToolStripMenuItem.Name     = "viewTypeSmallIconToolStripMenuItem";
      viewTypeSmallIconToolStripMenuItem.Size     = new Size(209, 38);
      viewTypeSmallIconToolStripMenuItem.Text     = "小アイコン";
      viewTypeSmallIconToolStripMenuItem.Click   += viewTypeSmallIconToolStripMenuItem_Click;

      viewTypeListToolStripMenuItem.Name          = "viewTypeListToolStripMenuItem";
      viewTypeListToolStripMenuItem.Size          = new Size(209, 38);
      viewTypeListToolStripMenuItem.Text          = "一覧";
      viewTypeListToolStripMenuItem.Click        += viewTypeListToolStripMenuItem_Click;

      viewTypeDetailsToolStripMenuItem.Name       = "viewTypeDetailsToolStripMenuItem";
      viewTypeDetailsToolStripMenuItem.Size       = new Size(209, 38);
      viewTypeDetailsToolStripMenuItem.Text       = "詳細";
      viewTypeDetailsToolStripMenuItem.Click     += viewTypeDetailsToolStripMenuItem_Click;

      functionToolStrip.AutoSize          = false;
      functionToolStrip.GripStyle         = ToolStripGripStyle.Hidden;
      functionToolStrip.ImageScalingSize  = new Size(32, 32);
      functionToolStrip.Items.AddRange(new ToolStripItem[] { refreshToolStripButton, newFolderToolStripButton, fileInformationToolStripButton, queueToolStripButton, viewTypeToolStripDropDownButton, removeToolStripButton, toolStripSeparator1 });
      functionToolStrip.Location          = new Point(0, 40);
      functionToolStrip.Name              = "functionToolStrip";
      functionToolStrip.Padding           = new Padding(0, 0, 2, 0);
      functionToolStrip.Size              = new Size(1569, 39);
      functionToolStrip.TabIndex          = 1;
      functionToolStrip.Text              = "functionToolStrip";

      refreshToolStripButton.ImageScaling           = ToolStripItemImageScaling.None;
      refreshToolStripButton.ImageTransparentColor  = Color.Magenta;
      refreshToolStripButton.Name                   = "refreshToolStripButton";
      refreshToolStripButton.Padding                = new Padding(8);
      refreshToolStripButton.Size                   = new Size(83, 36);
      refreshToolStripButton.Text                   = "更新";
      refreshToolStripButton.ToolTipText            = "refresh";
      refreshToolStripButton.Click                 += refreshToolStripButton_Click;

      newFolderToolStripButton.ImageScaling           = ToolStripItemImageScaling.None;
      newFolderToolStripButton.ImageTransparentColor  = Color.Magenta;
      newFolderToolStripButton.Name                   = "newFolderToolStripButton";
      newFolderToolStripButton.Padding                = new Padding(8);
      newFolderToolStripButton.Size                   = new Size(83, 36);
      newFolderToolStripButton.Text                   = "新規";
      newFolderToolStripButton.ToolTipText            = "新規フォルダ";
      newFolderToolStripButton.Click                 += newFolderToolStripButton_Click;

      fileInformationToolStripButton.ImageScaling           = ToolStripItemImageScaling.None;
      fileInformationToolStripButton.ImageTransparentColor  = Color.Magenta;
      fileInformationToolStripButton.Name                   = "fileInformationToolStripButton";
      fileInformationToolStripButton.Padding                = new Padding(8);
      fileInformationToolStripButton.Size                   = new Size(151, 36);
      fileInformationToolStripButton.Text                   = "ファイル情報";
      fileInformationToolStripButton.Click                 += fileInformationToolStripButton_Click;

      queueToolStripButton.ImageScaling           = ToolStripItemImageScaling.None;
      queueToolStripButton.ImageTransparentColor  = Color.Magenta;
      queueToolStripButton.Name                   = "queueToolStripButton";
      queueToolStripButton.Padding                = new Padding(8);
      queueToolStripButton.Size                   = new Size(132, 36);
      queueToolStripButton.Text                   = "キュー表示";
      queueToolStripButton.Click                 += queueToolStripButton_Click;

      removeToolStripButton.ImageScaling          = ToolStripItemImageScaling.None;
      removeToolStripButton.ImageTransparentColor = Color.Magenta;
      removeToolStripButton.Name                  = "removeToolStripButton";
      removeToolStripButton.Padding               = new Padding(8);
      removeToolStripButton.Size                  = new Size(83, 36);
      removeToolStripButton.Text                  = "削除";
      removeToolStripButton.Click                += removeToolStripButton_Click;

      toolStripSeparator1.Name  = "toolStripSeparator1";
      toolStripSeparator1.Size  = new Size(6, 39);

      AutoScaleDimensions = new SizeF(192f, 192f);
      AutoScaleMode       = AutoScaleMode.Dpi;
      ClientSize          = new Size(1569, 760);
      Controls.Add(functionToolStrip);
      Controls.Add(accountToolStrip);
      Controls.Add(queuePanel);
      Controls.Add(contentPanel);
      Margin              = new Padding(6, 8, 6, 8);
      Name                = "StorageForm";
      Text                = "StorageForm";
      FormClosing        += StorageForm_FormClosing;
      Load               += StorageForm_Load;

      contentPanel.ResumeLayout(false);
      queuePanel.ResumeLayout(false);
      queueButtonPanel.ResumeLayout(false);
      accountToolStrip.ResumeLayout(false);
      accountToolStrip.PerformLayout();
      functionToolStrip.ResumeLayout(false);
      functionToolStrip.PerformLayout();
      ResumeLayout(false);
    }

    /// <summary>
    /// The form's states: connectting while the account connects, movingInitialPath while the
    /// initial path is being resolved, and connected otherwise.
    /// </summary>
    private enum State {
      connectting,
      movingInitialPath,
      connected,
    }

    /// <summary>
    /// Pairs an open overwrite dialog with the request that opened it. CancelConfirmOverwrite finds
    /// the dialog by request.
    /// </summary>
    private struct ConfirmOverwriteFormInfo {

      public readonly ConfirmOverwriteForm          Form;
      public readonly StorageCopyRequestBase        Request;

      public ConfirmOverwriteFormInfo(ConfirmOverwriteForm form, StorageCopyRequestBase request) {
        Form = form;
        Request = request;
      }

    }
  }

}
