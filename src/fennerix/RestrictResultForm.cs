/*
 * Shows a fixed-size, topmost dialog whose message depends on the quit flag given to Initialize.
 * After the form closes, by the OK button or any other way, it runs the closed callback.
 */
using System;
using System.Windows.Forms;

#pragma warning disable 1591

namespace fennerix
{
	/// <summary>
	/// Tells the user the free trial period has ended, and that the application quits when quit is
	/// set. The closed handler given to Initialize runs once the form closes.
	/// </summary>
	internal class RestrictResultForm : Form
	{
		private bool m_quit = false;
		private Action m_closed = null;
		// 以下 VisualStudio が管理
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.Label messageLabel;
		private System.Windows.Forms.Button okButton;
		private System.Windows.Forms.Panel bottomRightSpacerPanel;

		public RestrictResultForm()
		{
			InitializeComponent();
		}

		public void Initialize(bool quit, Action closed)
		{
			// Initialize should run before the form is shown, because until then the designer
			// texts stay and no callback is set.
			m_quit = quit;
			m_closed = closed;

			ApplyLanguage();
		}

		public void ApplyLanguage()
		{
			var stringManager = StringManager.Instance;

			Text = stringManager.Get(StringID.applicationName);
			// The flag only selects the message; this form does not quit the application itself.
			messageLabel.Text = stringManager.Get(m_quit ? StringID.notifyEndFreeTrialAndQuit : StringID.notifyEndFreeTrial);
			okButton.Text = stringManager.Get(StringID.okButtonTitle);
		}

		protected override void OnFormClosed(FormClosedEventArgs e)
		{
			base.OnFormClosed(e);

			// Runs after the base handlers have run; skipped when no callback was given.
			m_closed?.Invoke();
		}

		private void okButton_Click(object sender, EventArgs e)
		{
			Close();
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
			this.okButton = new Button();
			this.bottomRightSpacerPanel = new Panel();
			this.SuspendLayout();
			// 
			// messageLabel
			// 
			this.messageLabel.AutoSize = true;
			this.messageLabel.Location = new System.Drawing.Point(24, 24);
			this.messageLabel.Name = "messageLabel";
			this.messageLabel.Size = new System.Drawing.Size(400, 60);
			this.messageLabel.TabIndex = 0;
			this.messageLabel.Text = "無料試用期間が終了しました。";
			// 
			// okButton
			// 
			this.okButton.Location = new System.Drawing.Point(400, 112);
			this.okButton.Name = "okButton";
			this.okButton.Size = new System.Drawing.Size(160, 48);
			this.okButton.TabIndex = 1;
			this.okButton.Text = "OK";
			this.okButton.UseVisualStyleBackColor = true;
			this.okButton.Click += new System.EventHandler(this.okButton_Click);
			// 
			// bottomRightSpacerPanel
			// 
			this.bottomRightSpacerPanel.Location = new System.Drawing.Point(560, 160);
			this.bottomRightSpacerPanel.Name = "bottomRightSpacerPanel";
			this.bottomRightSpacerPanel.Size = new System.Drawing.Size(24, 24);
			this.bottomRightSpacerPanel.TabIndex = 10;
			// 
			// RestrictResultForm
			// 
			this.AcceptButton = this.okButton;
			this.AutoScaleDimensions = new System.Drawing.SizeF(192F, 192F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.ClientSize = new System.Drawing.Size(584, 184);
			this.Controls.Add(this.bottomRightSpacerPanel);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.messageLabel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "RestrictResultForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "fennerix";
			this.TopMost = true;
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
