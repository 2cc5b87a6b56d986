/*
 * Shows details of one storage item: icon, name, type, size, account, an access-control setting
 * and a public web URL. The constructor starts an asynchronous permission fetch held in
 * m_aclGetRequest. The Apply button starts a set request held in m_aclSetRequest. UpdateControls
 * is rerun after each request starts or finishes and whenever the URL scheme changes. The ACL
 * controls are enabled only when no request is pending and the permission is known. Closing the
 * form cancels any request still pending.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace fennerix
{
    internal partial class FileInformationForm: Form
    {
        private readonly StorageItem m_storageItem;

        private ImageSetLabel m_imageSetLabel;

        /// <summary>
        /// Null until the fetch callback runs; while null the ACL controls stay disabled.
        /// </summary>
        private StoragePermission? m_permission;

        private StorageRequest m_aclGetRequest;
        private StorageRequest m_aclSetRequest;

        public FileInformationForm(StorageItem storageItem)
        {
            InitializeComponent();

            m_storageItem = storageItem;

            // Folders get the folder icon; files get an icon chosen from the display name.
            m_imageSetLabel = new ImageSetLabel(iconPanel, m_storageItem.IsFolder ? FileInfo.FolderIconImage(IconSize.Middle) : FileInfo.IconImage(m_storageItem.DisplayName, IconSize.Middle), CurrentDpiScale);

            // Setting Checked fires CheckedChanged and so UpdateControls, which reads
            // m_storageItem; that is why the field is assigned first. Https is preselected only
            // when the item defaults to a secure public URL.
            webURLHttpsRadioButton.Checked = storageItem.Capabilities.Contains(StorageCapability.DefaultsPublicSecureURL);
            webURLHttpRadioButton.Checked = !webURLHttpsRadioButton.Checked;

            ApplyLanguage();

            m_aclGetRequest = storageItem.GetPermission();
            m_aclGetRequest.Execute(error =>
            {
                m_aclGetRequest = null;

                // The callback reads the item's Permission property rather than the error. When
                // the value matches neither case, both radios stay unchecked.
                m_permission = m_storageItem.Permission;

                aclPrivateRadioButton.Checked = m_permission == StoragePermission.Private;
                aclPublicRadioButton.Checked = m_permission == StoragePermission.Public;

                UpdateControls();
            });

            // Runs while the fetch is pending, so the ACL controls start disabled.
            UpdateControls();
        }

        public void ApplyLanguage()
        {
            var stringManager = StringManager.Instance;

            var name = m_storageItem.DisplayName;
            // Falls back to an empty string when no account is found; it fills both the window
            // title and the place label.
            var accountName = Application.Instance.Account(m_storageItem)?.Name ?? "";

            Text = stringManager.Get(StringID.fileInformationTitle, new Lib.StringMap
                {
                    { "@ACCOUNT", accountName},
                    { "@TARGET", name },
                });

            fileNameLabel.Text = m_storageItem.DisplayName;
            typeTitleLabel.Text = stringManager.Get(StringID.fileInformationInfoTypeTitle);
            sizeTitleLabel.Text = stringManager.Get(StringID.fileInformationInfoSizeTitle);
            placeTitleLabel.Text = stringManager.Get(StringID.fileInformationInfoPlaceTitle);

            typeLabel.Text = m_storageItem.IsFolder ? FileInfo.FolderTypeText(m_storageItem) : FileInfo.TypeText(name);
            // Shows nothing when the item has no size value.
            sizeLabel.Text = m_storageItem?.Size != null ? FileInfo.Text(m_storageItem.Size.Value): "";
            placeLabel.Text = accountName;

            aclTitleLabel.Text = stringManager.Get(StringID.fileInformationACLTitle);
            aclPrivateRadioButton.Text = stringManager.Get(StringID.fileInformationACLPrivateTitle);
            aclPublicRadioButton.Text = stringManager.Get(StringID.fileInformationACLPublilcTitle);
            aclApplyButton.Text = stringManager.Get(StringID.fileInformationACLApplyButtonTitle);

            webURLLabel.Text = stringManager.Get(StringID.fileInformationURLTitle);
            copyWebURLButton.Text = stringManager.Get(StringID.fileInformationURLCopyButtonTitle);
        }

        private void aclApplyButton_Click(object sender, EventArgs e)
        {
            // Any state other than Public being checked is sent as Private.
            var permission = aclPublicRadioButton.Checked ? StoragePermission.Public : StoragePermission.Private;

            m_aclSetRequest = m_storageItem.SetPermission(permission);
            m_aclSetRequest.Execute(error =>
            {
                m_aclSetRequest = null;

                if (error != null)
                {
                    m_exceptionHandler.Show(error);
                }

                UpdateControls();
            });

            UpdateControls();
        }

        private void webURLHttpsRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            UpdateControls();
        }

        private void webURLHttpRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            UpdateControls();
        }

        private void copyWebURLButton_Click(object sender, EventArgs e)
        {
            Clipboard.SetText(webURLTextBox.Text);
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            base.OnFormClosing(e);

            // Pending requests are cancelled so their callbacks are not left to update a form that
            // is closing.
            m_aclGetRequest?.Cancel();
            m_aclSetRequest?.Cancel();
        }

        private void UpdateControls()
        {
            var capability = m_storageItem.Capabilities;

            webURLTextBox.WordWrap = true;
            // The URL is rebuilt on every call, so switching the http/https radio updates the text
            // at once.
            webURLTextBox.Text = m_storageItem.PublicURLString(webURLHttpsRadioButton.Checked);

            aclApplyButton.Enabled = capability.Contains(StorageCapability.Permission) && m_aclGetRequest == null && m_aclSetRequest == null && m_permission != null;
            aclPrivateRadioButton.Enabled = aclApplyButton.Enabled;
            aclPublicRadioButton.Enabled = aclApplyButton.Enabled;

            // Each scheme radio follows its own capability. Copy works when at least one scheme is
            // available.
            webURLHttpsRadioButton.Enabled = capability.Contains(StorageCapability.PublicSecureURL);
            webURLHttpRadioButton.Enabled = capability.Contains(StorageCapability.PublicInsecureURL);
            copyWebURLButton.Enabled = webURLHttpsRadioButton.Enabled || webURLHttpRadioButton.Enabled;
        }
    }
}
