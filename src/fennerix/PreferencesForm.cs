/*
 * Edits two settings, starting at login and the display language. Each has a dirty flag set by its
 * control's change handler. UpdateControls enables Apply only while a flag is set. ApplyConfig
 * writes only the flagged settings and clears their flags. Show loads the saved state through
 * SetData only when the form is hidden. The three language choices use the same index order in
 * ApplyLanguage, SetData and GetLanguage: 0 System, 1 Japanese, 2 English. Link labels open source
 * information, an update check dialog and help. The initialize button quits with a restart after
 * confirmation.
 */
using System;
using System.Windows.Forms;

#pragma warning disable 1591

namespace fennerix
{
	/// <summary>
	/// The user's close only hides this form, so one instance is reused. Unapplied edits are
	/// discarded because SetData reloads the saved state each time the hidden form is shown again.
	/// </summary>
	internal class PreferencesForm : Form
	{
		private bool m_modifiedOpenAtLogin = false;
		private bool m_modifiedLanguage = false;
		// 以下 VisualStudio が管理
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.CheckBox openAtLoginCheckBox;
		private System.Windows.Forms.Label languageLabel;
		private System.Windows.Forms.ComboBox languageComboBox;
		private System.Windows.Forms.LinkLabel openSourceLinkLabel;
		private System.Windows.Forms.LinkLabel updateLinkLabel;
		private System.Windows.Forms.Panel panel2;
		private System.Windows.Forms.Panel panel3;
		private System.Windows.Forms.Panel panel4;
		private System.Windows.Forms.LinkLabel helpLinkLabel;
		private System.Windows.Forms.Button initializeButton;
		private System.Windows.Forms.GroupBox systemGroupBox;
		private System.Windows.Forms.GroupBox languageGroupBox;
		private System.Windows.Forms.Button okButton;
		private System.Windows.Forms.Button cancelButton;
		private System.Windows.Forms.Button applyButton;
		private System.Windows.Forms.Panel bottomRightSpacerPanel;
		// 以上 VisualStudio が管理

		public PreferencesForm()
		{
			InitializeComponent();

			ApplyLanguage();
		}

		public void ApplyLanguage()
		{
			var stringManager = StringManager.Instance;

			Text = stringManager.Get(StringID.preferencesTitle);
			systemGroupBox.Text = stringManager.Get(StringID.preferencesSystemTitle);
			openAtLoginCheckBox.Text = stringManager.Get(StringID.preferencesOpenAtLoginTitle);
			languageLabel.Text = stringManager.Get(StringID.preferencesLanguageTitle) + ":";
			openSourceLinkLabel.Text = stringManager.Get(StringID.preferencesOpenSourceFrontTitle) + stringManager.Get(StringID.preferencesOpenSourceTitle) + stringManager.Get(StringID.preferencesOpenSourceBackTitle);
			updateLinkLabel.Text = stringManager.Get(StringID.preferencesUpdateFrontTitle) + stringManager.Get(StringID.preferencesUpdateTitle) + stringManager.Get(StringID.preferencesUpdateBackTitle);
			helpLinkLabel.Text = stringManager.Get(StringID.preferencesHelpTitle);
			initializeButton.Text = stringManager.Get(StringID.preferencesInitializeButtonTitle);
			languageGroupBox.Text = stringManager.Get(StringID.preferencesLanguageTitle);
			// Before the first fill SelectedIndex is -1, so Math.Max turns it into 0. Otherwise
			// the choice survives the rebuild, so index 2 stays 2 with the labels in the new
			// language.
			var selectedIndex = Math.Max(0, languageComboBox.SelectedIndex);
			{
				languageComboBox.Items.Clear();
				languageComboBox.Items.Add(stringManager.Get(StringID.preferencesLanguageSystemTitle));
				languageComboBox.Items.Add(stringManager.Get(StringID.preferencesLanguageJapaneseTitle));
				languageComboBox.Items.Add(stringManager.Get(StringID.preferencesLanguageEnglishTitle));
				// Setting the index after Clear raises SelectedIndexChanged, which sets
				// m_modifiedLanguage; SetData resets the flag on the next Show.
				languageComboBox.SelectedIndex = selectedIndex;
			}
			okButton.Text = stringManager.Get(StringID.okButtonTitle);
			cancelButton.Text = stringManager.Get(StringID.cancelButtonTitle);
			applyButton.Text = stringManager.Get(StringID.applyButtonTitle);
		}

		/// <summary>
		/// Declared with new, not override, so this runs only when called through a PreferencesForm
		/// reference; a call through Form skips SetData. Calling it while the form is already
		/// visible keeps the user's unapplied edits.
		/// </summary>
		public new void Show()
		{
			if (!Visible)
			{
				SetData();
				UpdateControls();
			}
			base.Show();
		}

		private void PreferencesForm_FormClosing(object sender, FormClosingEventArgs e)
		{
			// Cancelling the user's close keeps the instance alive for the next Show; an
			// application exit or a shutdown closes it.
			if (e.CloseReason == CloseReason.UserClosing)
			{
				Visible = false;
				e.Cancel = true;
			}
		}

		private void openAtLoginCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			// Any change marks the setting, even a change back to the saved value.
			m_modifiedOpenAtLogin = true;
			UpdateControls();
		}

		private void languageComboBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			m_modifiedLanguage = true;
			UpdateControls();
		}

		private void openSourceLinkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			Application.Instance.OpenSourceInformation();
		}

		private void updateLinkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			var form = new CheckUpdateForm();
			form.ShowDialog(this, null);
		}

		private void helpLinkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			Application.Instance.Help();
		}

		private void initializeButton_Click(object sender, EventArgs e)
		{
			var stringManager = StringManager.Instance;
			var text = stringManager.Get(StringID.confirmInitialize);
			// When the user confirms, PrepareUninstall runs first, then the restart is marked
			// before Quit. Declining does nothing.
			Confirm(text, result =>
			{
				if (result)
				{
					var application = Application.Instance;
                    application.PrepareUninstall();
					ApplicationEntry.SetRestart();
					application.Quit();
				}
			});
		}

		private void okButton_Click(object sender, EventArgs e)
		{
			ApplyConfig();

			Close();
		}

		private void cancelButton_Click(object sender, EventArgs e)
		{
			Close();
		}

		private void applyButton_Click(object sender, EventArgs e)
		{
			ApplyConfig();
		}

		private void SetData()
		{
			openAtLoginCheckBox.Checked = Startup.IsRegistered();

			switch (Application.Instance.Config.Language)
			{
				// The default branch covers Language.System and any other value, mapping them to
				// index 0.
				default:               languageComboBox.SelectedIndex = 0; break;
				case Language.Ja:     languageComboBox.SelectedIndex = 1; break;
				case Language.En:     languageComboBox.SelectedIndex = 2; break;
			}

			// Setting Checked and SelectedIndex above can raise the change handlers, which set
			// these flags. Resetting them afterwards leaves Apply disabled for freshly loaded
			// data.
			m_modifiedOpenAtLogin = false;
			m_modifiedLanguage = false;
		}

		private void ApplyConfig()
		{
			var app = Application.Instance;
			
			// Only settings changed since the last load or apply are written. For example, ticking
			// the box and pressing Apply calls Startup.Register once, clears the flag and disables
			// Apply, so a second Apply writes nothing.
			if (m_modifiedOpenAtLogin)
			{
				if (openAtLoginCheckBox.Checked)
				{
					Startup.Register();
				}
				else
				{
					Startup.Unregister();
				}
				
				m_modifiedOpenAtLogin = false;
			}

			if (m_modifiedLanguage)
			{
				app.SetLanguage(GetLanguage());
				m_modifiedLanguage = false;
			}

			UpdateControls();
		}

		private Language GetLanguage()
		{
			// This is the inverse of SetData's mapping. -1, meaning nothing is selected, falls
			// through to Language.System.
			switch (languageComboBox.SelectedIndex)
			{
				case 1:  return Language.Ja;
				case 2:  return Language.En;
				default: return Language.System;
			}
		}

		private void UpdateControls()
		{
			applyButton.Enabled = m_modifiedOpenAtLogin || m_modifiedLanguage;
		}

		// 以下 VisualStudio が管理
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
            this.openAtLoginCheckBox = new CheckBox();
            this.languageLabel = new Label();
            this.languageComboBox = new ComboBox();
            this.openSourceLinkLabel = new LinkLabel();
            this.updateLinkLabel = new LinkLabel();
            this.panel2 = new Panel();
            this.panel3 = new Panel();
            this.panel4 = new Panel();
            this.helpLinkLabel = new LinkLabel();
            this.initializeButton = new Button();
            this.systemGroupBox = new GroupBox();
            this.languageGroupBox = new GroupBox();
            this.okButton = new Button();
            this.cancelButton = new Button();
            this.applyButton = new Button();
            this.bottomRightSpacerPanel = new Panel();
            this.panel2.SuspendLayout();
            this.panel3.SuspendLayout();
            this.panel4.SuspendLayout();
            this.systemGroupBox.SuspendLayout();
            this.languageGroupBox.SuspendLayout();
            this.SuspendLayout();
            // 
            // openAtLoginCheckBox
            // 
            this.openAtLoginCheckBox.AutoSize = true;
            this.openAtLoginCheckBox.Location = new System.Drawing.Point(16, 40);
            this.openAtLoginCheckBox.Margin = new System.Windows.Forms.Padding(6, 8, 6, 8);
            this.openAtLoginCheckBox.Name = "openAtLoginCheckBox";
            this.openAtLoginCheckBox.Size = new System.Drawing.Size(210, 34);
            this.openAtLoginCheckBox.TabIndex = 0;
            this.openAtLoginCheckBox.Text = "Open at logon";
            this.openAtLoginCheckBox.UseVisualStyleBackColor = true;
            this.openAtLoginCheckBox.CheckedChanged += new System.EventHandler(this.openAtLoginCheckBox_CheckedChanged);
            // 
            // languageLabel
            // 
            this.languageLabel.AutoSize = true;
            this.languageLabel.Location = new System.Drawing.Point(16, 40);
            this.languageLabel.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.languageLabel.Name = "languageLabel";
            this.languageLabel.Size = new System.Drawing.Size(128, 30);
            this.languageLabel.TabIndex = 0;
            this.languageLabel.Text = "Language";
            // 
            // languageComboBox
            // 
            this.languageComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.languageComboBox.FormattingEnabled = true;
            this.languageComboBox.Location = new System.Drawing.Point(192, 40);
            this.languageComboBox.Margin = new System.Windows.Forms.Padding(6, 8, 6, 8);
            this.languageComboBox.Name = "languageComboBox";
            this.languageComboBox.Size = new System.Drawing.Size(512, 38);
            this.languageComboBox.TabIndex = 1;
            this.languageComboBox.SelectedIndexChanged += new System.EventHandler(this.languageComboBox_SelectedIndexChanged);
            // 
            // openSourceLinkLabel
            // 
            this.openSourceLinkLabel.AutoSize = true;
            this.openSourceLinkLabel.Location = new System.Drawing.Point(16, 8);
            this.openSourceLinkLabel.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.openSourceLinkLabel.Name = "openSourceLinkLabel";
            this.openSourceLinkLabel.Size = new System.Drawing.Size(152, 30);
            this.openSourceLinkLabel.TabIndex = 0;
            this.openSourceLinkLabel.TabStop = true;
            this.openSourceLinkLabel.Text = "Opensource";
            this.openSourceLinkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.openSourceLinkLabel_LinkClicked);
            // 
            // updateLinkLabel
            // 
            this.updateLinkLabel.AutoSize = true;
            this.updateLinkLabel.Location = new System.Drawing.Point(16, 8);
            this.updateLinkLabel.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.updateLinkLabel.Name = "updateLinkLabel";
            this.updateLinkLabel.Size = new System.Drawing.Size(95, 30);
            this.updateLinkLabel.TabIndex = 0;
            this.updateLinkLabel.TabStop = true;
            this.updateLinkLabel.Text = "update";
            this.updateLinkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.updateLinkLabel_LinkClicked);
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.openSourceLinkLabel);
            this.panel2.Location = new System.Drawing.Point(24, 248);
            this.panel2.Margin = new System.Windows.Forms.Padding(6, 8, 6, 8);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(432, 48);
            this.panel2.TabIndex = 2;
            // 
            // panel3
            // 
            this.panel3.Controls.Add(this.updateLinkLabel);
            this.panel3.Location = new System.Drawing.Point(24, 312);
            this.panel3.Margin = new System.Windows.Forms.Padding(6, 8, 6, 8);
            this.panel3.Name = "panel3";
            this.panel3.Size = new System.Drawing.Size(432, 48);
            this.panel3.TabIndex = 3;
            // 
            // panel4
            // 
            this.panel4.Controls.Add(this.helpLinkLabel);
            this.panel4.Location = new System.Drawing.Point(24, 480);
            this.panel4.Margin = new System.Windows.Forms.Padding(6, 8, 6, 8);
            this.panel4.Name = "panel4";
            this.panel4.Size = new System.Drawing.Size(200, 48);
            this.panel4.TabIndex = 5;
            // 
            // helpLinkLabel
            // 
            this.helpLinkLabel.AutoSize = true;
            this.helpLinkLabel.Location = new System.Drawing.Point(16, 8);
            this.helpLinkLabel.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.helpLinkLabel.Name = "helpLinkLabel";
            this.helpLinkLabel.Size = new System.Drawing.Size(63, 30);
            this.helpLinkLabel.TabIndex = 0;
            this.helpLinkLabel.TabStop = true;
            this.helpLinkLabel.Text = "help";
            this.helpLinkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.helpLinkLabel_LinkClicked);
            // 
            // initializeButton
            // 
            this.initializeButton.Location = new System.Drawing.Point(440, 400);
            this.initializeButton.Margin = new System.Windows.Forms.Padding(6, 8, 6, 8);
            this.initializeButton.Name = "initializeButton";
            this.initializeButton.Size = new System.Drawing.Size(320, 48);
            this.initializeButton.TabIndex = 4;
            this.initializeButton.Text = "Initialize";
            this.initializeButton.UseVisualStyleBackColor = true;
            this.initializeButton.Click += new System.EventHandler(this.initializeButton_Click);
            // 
            // systemGroupBox
            // 
            this.systemGroupBox.Controls.Add(this.openAtLoginCheckBox);
            this.systemGroupBox.Location = new System.Drawing.Point(24, 24);
            this.systemGroupBox.Margin = new System.Windows.Forms.Padding(6, 6, 6, 6);
            this.systemGroupBox.Name = "systemGroupBox";
            this.systemGroupBox.Padding = new System.Windows.Forms.Padding(6, 6, 6, 6);
            this.systemGroupBox.Size = new System.Drawing.Size(736, 88);
            this.systemGroupBox.TabIndex = 0;
            this.systemGroupBox.TabStop = false;
            this.systemGroupBox.Text = "システム";
            // 
            // languageGroupBox
            // 
            this.languageGroupBox.Controls.Add(this.languageLabel);
            this.languageGroupBox.Controls.Add(this.languageComboBox);
            this.languageGroupBox.Location = new System.Drawing.Point(24, 128);
            this.languageGroupBox.Margin = new System.Windows.Forms.Padding(6, 6, 6, 6);
            this.languageGroupBox.Name = "languageGroupBox";
            this.languageGroupBox.Padding = new System.Windows.Forms.Padding(6, 6, 6, 6);
            this.languageGroupBox.Size = new System.Drawing.Size(736, 104);
            this.languageGroupBox.TabIndex = 1;
            this.languageGroupBox.TabStop = false;
            this.languageGroupBox.Text = "言語";
            // 
            // okButton
            // 
            this.okButton.Location = new System.Drawing.Point(248, 480);
            this.okButton.Margin = new System.Windows.Forms.Padding(6, 6, 6, 6);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(160, 48);
            this.okButton.TabIndex = 6;
            this.okButton.Text = "OK";
            this.okButton.UseVisualStyleBackColor = true;
            this.okButton.Click += new System.EventHandler(this.okButton_Click);
            // 
            // cancelButton
            // 
            this.cancelButton.Location = new System.Drawing.Point(424, 480);
            this.cancelButton.Margin = new System.Windows.Forms.Padding(6, 6, 6, 6);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(160, 48);
            this.cancelButton.TabIndex = 7;
            this.cancelButton.Text = "キャンセル";
            this.cancelButton.UseVisualStyleBackColor = true;
            this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
            // 
            // applyButton
            // 
            this.applyButton.Location = new System.Drawing.Point(600, 480);
            this.applyButton.Margin = new System.Windows.Forms.Padding(6, 6, 6, 6);
            this.applyButton.Name = "applyButton";
            this.applyButton.Size = new System.Drawing.Size(160, 48);
            this.applyButton.TabIndex = 8;
            this.applyButton.Text = "適用";
            this.applyButton.UseVisualStyleBackColor = true;
            this.applyButton.Click += new System.EventHandler(this.applyButton_Click);
            // 
            // bottomRightSpacerPanel
            // 
            this.bottomRightSpacerPanel.Location = new System.Drawing.Point(760, 528);
            this.bottomRightSpacerPanel.Name = "bottomRightSpacerPanel";
            this.bottomRightSpacerPanel.Size = new System.Drawing.Size(24, 24);
            this.bottomRightSpacerPanel.TabIndex = 9;
            // 
            // PreferencesForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(192F, 192F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(784, 552);
            this.Controls.Add(this.bottomRightSpacerPanel);
            this.Controls.Add(this.applyButton);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.languageGroupBox);
            this.Controls.Add(this.systemGroupBox);
            this.Controls.Add(this.initializeButton);
            this.Controls.Add(this.panel4);
            this.Controls.Add(this.panel3);
            this.Controls.Add(this.panel2);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Margin = new System.Windows.Forms.Padding(6, 8, 6, 8);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "PreferencesForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "PreferencesForm";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.PreferencesForm_FormClosing);
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this.panel3.ResumeLayout(false);
            this.panel3.PerformLayout();
            this.panel4.ResumeLayout(false);
            this.panel4.PerformLayout();
            this.systemGroupBox.ResumeLayout(false);
            this.systemGroupBox.PerformLayout();
            this.languageGroupBox.ResumeLayout(false);
            this.languageGroupBox.PerformLayout();
            this.ResumeLayout(false);
		}
	}
}
