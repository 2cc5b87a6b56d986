/*
 * Asks whether one named item should be overwritten and reports the answer once through the
 * callback given to the constructor, along with the state of the "do not confirm" checkbox. The
 * Overwrite and Abort buttons go through Confirmed, which records the result before closing. Any
 * other way of closing is reported from OnFormClosed as Abort.
 */
using System;
using System.Windows.Forms;
using Lib;

namespace fennerix
{
	internal class ConfirmOverwriteForm : Form
	{
		private readonly string m_itemName;
		private Action<OverwriteConfirmResult, bool> m_confirmed;
		private OverwriteConfirmResult? m_result = null;
		// 以下 VisualStudio が管理
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Label messageLabel;
		private System.Windows.Forms.CheckBox doNotConfirmCheckBox;
		private System.Windows.Forms.Button abortButton;
		private System.Windows.Forms.Button overwriteButton;
		private System.Windows.Forms.Panel bottomRightSpacerPanel;
		// 以上 VisualStudio が管理

		public ConfirmOverwriteForm(string itemName, Action<OverwriteConfirmResult, bool> confirmed)
		{
			InitializeComponent();

			m_itemName = itemName;
			m_confirmed = confirmed;

			ApplyLanguage();
		}

		public void ApplyLanguage()
		{
			var stringManager = StringManager.Instance;
			// In the localized message, @TARGET is replaced with the item name.
			var dictionary = new StringMap()
			{
				{"@TARGET", m_itemName}
			};

			messageLabel.Text = stringManager.Get(StringID.confirmOverwriteMessage, dictionary);
			doNotConfirmCheckBox.Text = stringManager.Get(StringID.confirmOverwriteDoNotConfirmButtonTitle);
			abortButton.Text = stringManager.Get(StringID.confirmOverwriteAbortButtonTitle);
			overwriteButton.Text = stringManager.Get(StringID.confirmOverwriteOverwriteButtonTitle);
		}

		protected override void OnFormClosed(FormClosedEventArgs e)
		{
			base.OnFormClosed(e);
			// Only Confirmed sets m_result, so this runs for closes without a button, such as the
			// title-bar close. The caller still gets the checkbox state with the Abort.
			if (!m_result.HasValue)
			{
				m_confirmed(OverwriteConfirmResult.Abort, DoNotConfirm);
			}
		}

		private void abortButton_Click(object sender, EventArgs e)
		{
			Confirmed(OverwriteConfirmResult.Abort);
		}

		private void overwriteButton_Click(object sender, EventArgs e)
		{
			Confirmed(OverwriteConfirmResult.Overwrite);
		}

		private void Confirmed(OverwriteConfirmResult result)
		{
			// Recorded before Close so that OnFormClosed does not invoke the callback a second
			// time.
			m_result = result;
			m_confirmed(result, DoNotConfirm);
			Close();
		}

		private bool DoNotConfirm
		{
			get	{ return doNotConfirmCheckBox.Checked; }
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
			this.messageLabel = new Label();
			this.doNotConfirmCheckBox = new CheckBox();
			this.abortButton = new Button();
			this.overwriteButton = new Button();
			this.bottomRightSpacerPanel = new Panel();
			this.SuspendLayout();
			// 
			// messageLabel
			// 
			this.messageLabel.Location = new System.Drawing.Point(24, 24);
			this.messageLabel.Name = "messageLabel";
			this.messageLabel.Size = new System.Drawing.Size(800, 80);
			this.messageLabel.TabIndex = 0;
			this.messageLabel.Text = "確認メッセージ";
			this.messageLabel.UseMnemonic = false;
			// 
			// doNotConfirmCheckBox
			// 
			this.doNotConfirmCheckBox.AutoSize = true;
			this.doNotConfirmCheckBox.Location = new System.Drawing.Point(24, 128);
			this.doNotConfirmCheckBox.Name = "doNotConfirmCheckBox";
			this.doNotConfirmCheckBox.Size = new System.Drawing.Size(215, 34);
			this.doNotConfirmCheckBox.TabIndex = 1;
			this.doNotConfirmCheckBox.Text = "以後、確認しない";
			this.doNotConfirmCheckBox.UseVisualStyleBackColor = true;
			// 
			// abortButton
			// 
			this.abortButton.Location = new System.Drawing.Point(624, 192);
			this.abortButton.Name = "abortButton";
			this.abortButton.Size = new System.Drawing.Size(200, 48);
			this.abortButton.TabIndex = 3;
			this.abortButton.Text = "中止";
			this.abortButton.UseVisualStyleBackColor = true;
			this.abortButton.Click += new System.EventHandler(this.abortButton_Click);
			// 
			// overwriteButton
			// 
			this.overwriteButton.Location = new System.Drawing.Point(408, 192);
			this.overwriteButton.Name = "overwriteButton";
			this.overwriteButton.Size = new System.Drawing.Size(200, 48);
			this.overwriteButton.TabIndex = 2;
			this.overwriteButton.Text = "置き換える";
			this.overwriteButton.UseVisualStyleBackColor = true;
			this.overwriteButton.Click += new System.EventHandler(this.overwriteButton_Click);
			// 
			// bottomRightSpacerPanel
			// 
			this.bottomRightSpacerPanel.Location = new System.Drawing.Point(824, 240);
			this.bottomRightSpacerPanel.Name = "bottomRightSpacerPanel";
			this.bottomRightSpacerPanel.Size = new System.Drawing.Size(24, 24);
			this.bottomRightSpacerPanel.TabIndex = 10;
			// 
			// ConfirmOverwriteForm
			// 
			this.AcceptButton = this.overwriteButton;
			this.AutoScaleDimensions = new System.Drawing.SizeF(192F, 192F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.ClientSize = new System.Drawing.Size(848, 264);
			this.Controls.Add(this.bottomRightSpacerPanel);
			this.Controls.Add(this.overwriteButton);
			this.Controls.Add(this.abortButton);
			this.Controls.Add(this.doNotConfirmCheckBox);
			this.Controls.Add(this.messageLabel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ConfirmOverwriteForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
