/*
 * Shows a storage item's current name and an editable new name, and renames the item through a
 * storage request when OK is clicked. UpdateControls is rerun after every state change: the name
 * box and OK depend on whether a request is pending, and OK also needs a non-empty name. The
 * request's callback closes the dialog with OK on success, or shows the error and leaves the
 * dialog open for another try.
 */
using System;
using System.Linq;
using System.Windows.Forms;

namespace fennerix
{
    internal partial class RenameForm: Form
    {
        private StorageItem m_storageItem;
        /// <summary>
        /// Set only while the rename request is in flight; a non-null value disables input and
        /// turns Cancel into "cancel the request".
        /// </summary>
        private StorageRequest m_request;

        public RenameForm(StorageItem storageItem)
        {
            InitializeComponent();
            m_storageItem = storageItem;
            currentNameTextBox.Text = storageItem.DisplayName;
            // The new name starts as the current one, so OK is enabled at open unless that name is
            // empty.
            newNameTextBox.Text = storageItem.DisplayName;
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            ApplyLanguage();

            // Selecting the whole name lets typing replace it at once.
            newNameTextBox.SelectAll();
            UpdateControls();
        }

        public void ApplyLanguage()
        {
            var stringManager = StringManager.Instance;

            Text = stringManager.Get(StringID.renameTitle);
            currentNameLabel.Text = stringManager.Get(StringID.renameCurrentNameTitle) + ":";
            newNameLabel.Text = stringManager.Get(StringID.renameNewNameTitle) + ":";
            okButton.Text = stringManager.Get(StringID.renameButtonTitle);
            cancelButton.Text = stringManager.Get(StringID.cancelButtonTitle);
        }

        private void newNameTextBox_TextChanged(object sender, EventArgs e)
        {
            UpdateControls();
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            m_request = m_storageItem.Rename(newNameTextBox.Text);
            m_request.Execute(error =>
            {
                // Cleared before closing or updating, so UpdateControls re-enables the name box
                // and OK after a failure such as a duplicate name.
                m_request = null;

                if (error == null)
                {
                    CloseModal(DialogResult.OK);
                }
                else
                {
                    m_exceptionHandler.Show(error);
                    UpdateControls();
                }
            });

            // Disables input while the request runs.
            UpdateControls();
        }

        private void cancelButton_Click(object sender, EventArgs e)
        {
            if (m_request != null)
            {
                // The dialog stays open here; m_request is cleared only by the request's callback.
                m_request.Cancel();
            }
            else
            {
                CloseModal(DialogResult.Cancel);
            }
        }

        private void UpdateControls()
        {
            newNameTextBox.Enabled = m_request == null;
            // Count() counts characters, so a name of just " " counts as 1 and still enables OK.
            okButton.Enabled = newNameTextBox.Text.Count() != 0 && m_request == null;
        }
    }
}
