/*
 * Runs a dialog that creates a folder under a storage item from a typed name plus, when the item
 * defines a folder option, one drop-down per list parameter. On load the form sets its texts and
 * rebuilds the options panel, growing the window to fit it. OK starts an asynchronous create
 * request held in m_request. While that request is pending, the name box and OK stay disabled and
 * Cancel cancels the request instead of closing. On success the dialog closes with OK; on error it
 * shows the error and re-enables the inputs.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace fennerix
{
    internal partial class CreateFolderForm: Form
    {
        /// <summary>
        /// Item the folder is created in; its FolderOption decides the title, the label and which
        /// option controls exist.
        /// </summary>
        private StorageItem m_storageItem;
        /// <summary>
        /// Create request in flight, or null when idle; UpdateControls and the Cancel button both
        /// read it to decide what is allowed.
        /// </summary>
        private StorageRequest m_request;

        public CreateFolderForm(StorageItem storageItem)
        {
            InitializeComponent();
            m_storageItem = storageItem;
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            ApplyLanguage();

            UpdateControls();
        }

        public void ApplyLanguage()
        {
            var stringManager = StringManager.Instance;

            var folderOption = m_storageItem.FolderOption;

            // Uses the folder option's own title when there is one, otherwise the localized
            // default.
            Text = folderOption?.Title ?? stringManager.Get(StringID.createFolderTitle);

            folderNameLabel.Text = (folderOption?.FolderNameTitle ?? stringManager.Get(StringID.createFolderNameTitle)) + ":";

            okButton.Text = stringManager.Get(StringID.createFolderCreateButtonTitle);
            cancelButton.Text = stringManager.Get(StringID.cancelButtonTitle);

            // The old panel is always torn down first so that calling this again does not stack
            // option rows or grow the window twice.
            RemoveOptionsPanel();
            if (folderOption != null)
            {
                BuildOptionsPanel();
            }
        }

        private void folderNameTextBox_TextChanged(object sender, EventArgs e)
        {
            UpdateControls();
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            var folderName = folderNameTextBox.Text;

            // GetOptions reads the current combo selections, so the panel must already be built.
            m_request = m_storageItem.CreateFolder(folderName, GetOptions());
            m_request.Execute(error =>
            {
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

            // Runs after Execute so the box and OK are disabled while the request is pending.
            UpdateControls();
        }

        private void cancelButton_Click(object sender, EventArgs e)
        {
            if (m_request != null)
            {
                m_request.Cancel();
            }
            else
            {
                CloseModal(DialogResult.Cancel);
            }
        }

        private void UpdateControls()
        {
            folderNameTextBox.Enabled = m_request == null;
            // OK needs a non-empty name and no pending request.
            okButton.Enabled = folderNameTextBox.Text.Count() != 0 && m_request == null;
        }

        private void RemoveOptionsPanel()
        {
            // The panel starts hidden from the designer, so the first call from ApplyLanguage does
            // nothing.
            if (optionsPanel.Visible)
            {
                while (optionsPanel.Controls.Count != 0)
                {
                    // Disposing a control removes it from its parent's collection, so the count
                    // falls to zero and the loop ends.
                    optionsPanel.Controls[0].Dispose();
                }

                optionsPanel.Visible = false;

                // The height comes from the panel BuildOptionsPanel sized, which undoes exactly
                // the shift it applied to the buttons and the window.
                var height = optionsPanel.Height;

                Move(okButton, 0, -height);
                Move(cancelButton, 0, -height);

                var bounds = Bounds;
                bounds.Height -= height;
                Bounds = bounds;
            }
        }

        private void BuildOptionsPanel()
        {
            var folderOption = m_storageItem.FolderOption.Value;

            var itemCount = 0;
            // Each option row is 32 pixels times the current DPI scale; at scale 2.0 a row is 64
            // pixels high.
            var itemHeight = (int)(32f * CurrentDpiScale().Height);
            foreach (var parameter in folderOption.Parameters)
            {
                // Rows stack from the top of the panel: the first list row is at y 0 and the
                // second at y itemHeight.
                var y = itemCount * itemHeight;
                if (parameter.Type == FolderOption.Type.List)
                {
                    var list = parameter.List.Value;

                    var label = new Label();
                    label.AutoSize = true;
                    label.Text = parameter.Name + ":";
                    label.Location = new Point(0, y);

                    var combo = new ComboBox();
                    combo.DropDownStyle = ComboBoxStyle.DropDownList;
                    // Panel coordinates are relative to the panel, so subtracting its X lines the
                    // combo up with the name box: 208 − 24 gives 184 in designer units.
                    combo.Bounds = new Rectangle(folderNameTextBox.Bounds.X - optionsPanel.Location.X, y, folderNameTextBox.Bounds.Width, itemHeight);
                    for (var i = 0; i < list.Items.Length; ++ i)
                    {
                        combo.Items.Add(list.Items[i]);
                    }
                    combo.SelectedIndex = list.DefaultIndex;

                    optionsPanel.Controls.Add(label);
                    optionsPanel.Controls.Add(combo);

                    ++ itemCount;
                }
            }

            // With two list parameters at scale 1.0 this is 64, so the buttons move down 64 and
            // the window grows by 64.
            var optionsHeight = itemCount * itemHeight;

            optionsPanel.Size = new Size(optionsPanel.Size.Width, optionsHeight);
            optionsPanel.Visible = true;

            Move(okButton, 0, optionsHeight);
            Move(cancelButton, 0, optionsHeight);

            Bounds = new Rectangle(Bounds.X, Bounds.Y, Bounds.Width, Bounds.Height + optionsHeight);
        }

        private FolderOption.Value[] GetOptions()
        {
            if (!m_storageItem.FolderOption.HasValue)
            {
                return null;
            }

            var options = new System.Collections.Generic.List<FolderOption.Value>();

            var folderOption = m_storageItem.FolderOption.Value;
            for (var i = 0; i < folderOption.Parameters.Length; ++ i)
            {
                var parameter = folderOption.Parameters[i];
                if (parameter.Type == FolderOption.Type.List)
                {
                    // Each list row adds a label and then a combo, so slot i*2+1 is where the i-th
                    // pair's combo sits. If anything other than a ComboBox is there, the method
                    // returns null for the whole set.
                    var combo = optionsPanel.Controls[i * 2 + 1] as ComboBox;
                    if (combo == null)
                    {
                        return null;
                    }

                    // Only the selected index is sent; the item's strings are not.
                    options.Add(new FolderOption.Value(parameter.Type, combo.SelectedIndex));
                }
            }

            return options.ToArray();
        }

        private void Move(Control control, int x, int y)
        {
            // Bounds is a struct copy, so it is offset and then assigned back.
            var bounds = control.Bounds;
            bounds.Offset(x, y);
            control.Bounds = bounds;
        }
    }
}
