using System;
using System.Windows.Forms;

#pragma warning disable 1591

namespace fennerix
{
	/// <summary>
	/// Shown at start when no saved initialize info loads. It downloads the info as soon as it
	/// loads, then shows the licence terms link; accepting closes with OK. Declining, or a failed
	/// download once its alert is dismissed, closes with Cancel.
	/// </summary>
	internal class InitializeInfoDownloadForm : Form
	{
		private InitializeInfo m_initializeInfo;
		// 以下 VisualStudio が管理
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.Label messageLabel;
		private System.Windows.Forms.LinkLabel licenseLinkLabel;
		private System.Windows.Forms.Button acceptButton;
		private System.Windows.Forms.Button declineButton;
		private System.Windows.Forms.Panel bottomRightSpacerPanel;

		public InitializeInfoDownloadForm(InitializeInfo initializeInfo)
		{
			InitializeComponent();

			m_initializeInfo = initializeInfo;

			var stringManager = StringManager.Instance;
			Text = stringManager.Get(StringID.initializeDownloadTitle);
			messageLabel.Text = stringManager.Get(StringID.initializeDownloadMessage);
			acceptButton.Text = stringManager.Get(StringID.acceptButtonTitle);
			declineButton.Text = stringManager.Get(StringID.declineButtonTitle);
			// Nothing can be accepted before the terms are known.
			licenseLinkLabel.Visible = false;
			acceptButton.Enabled = false;
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);

			// The download starts once the form loads, so its callback updates controls that
			// already exist.
			Download();
		}

		protected override void OnFormClosed(FormClosedEventArgs e)
		{
			base.OnFormClosed(e);

			if (m_initializeInfo != null)
			{
				// Nulling the field makes the callback ignore a result that arrives after closing.
				m_initializeInfo.CancelDownload();
				m_initializeInfo = null;
			}
		}

		private void Download()
		{
			m_initializeInfo.Download(true, (StorageError storageError, bool isValid) =>
			{
				// The form has closed, so this late result is dropped without touching its
				// controls.
				if (m_initializeInfo == null) return;

				var stringManager = StringManager.Instance;
				if (storageError == null)
				{
					// LicenseURL is read only after a download without error, so the link never
					// shows before the terms are known.
					licenseLinkLabel.Text = m_initializeInfo.LicenseURL;
					licenseLinkLabel.Visible = true;
					messageLabel.Text = stringManager.Get(StringID.agreementMessage);
					acceptButton.Enabled = true;
					// The form sets no AcceptButton, so focus on accept is what makes Enter agree.
					ActiveControl = acceptButton;
				}
				else
				{
					var message = stringManager.Get(StringID.initializeDownloadErrorMessage) + "\n" + storageError.Message;
					// The form stays open behind the alert and closes with Cancel only once the
					// alert is dismissed.
					Alert(message, () => {
						CloseModal(DialogResult.Cancel);
					});
				}
			});
		}

		private void licenseLinkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			// Reachable only after a successful download, because the link stays hidden until
			// then.
			SystemInfos.Open(m_initializeInfo.LicenseURL);
		}

		private void acceptButton_Click(object sender, EventArgs e)
		{
			CloseModal(DialogResult.OK);
		}

		private void declineButton_Click(object sender, EventArgs e)
		{
			CloseModal(DialogResult.Cancel);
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
			this.licenseLinkLabel = new LinkLabel();
			this.acceptButton = new Button();
			this.declineButton = new Button();
			this.bottomRightSpacerPanel = new Panel();
			this.SuspendLayout();
			// 
			// licenseLinkLabel
			// 
			this.licenseLinkLabel.AutoSize = true;
			this.licenseLinkLabel.Location = new System.Drawing.Point(24, 24);
			this.licenseLinkLabel.Name = "licenseLinkLabel";
			this.licenseLinkLabel.Size = new System.Drawing.Size(400, 30);
			this.licenseLinkLabel.TabIndex = 0;
			this.licenseLinkLabel.TabStop = true;
			this.licenseLinkLabel.LinkClicked += new LinkLabelLinkClickedEventHandler(this.licenseLinkLabel_LinkClicked);
			// 
			// messageLabel
			// 
			this.messageLabel.AutoSize = true;
			this.messageLabel.Location = new System.Drawing.Point(24, 80);
			this.messageLabel.Name = "messageLabel";
			this.messageLabel.Size = new System.Drawing.Size(400, 30);
			this.messageLabel.TabIndex = 1;
			this.messageLabel.Text = "しばらくお待ちください。";
			// 
			// declineButton
			// 
			this.declineButton.Location = new System.Drawing.Point(352, 136);
			this.declineButton.Name = "declineButton";
			this.declineButton.Size = new System.Drawing.Size(200, 48);
			this.declineButton.TabIndex = 3;
			this.declineButton.Text = "同意しない";
			this.declineButton.UseVisualStyleBackColor = true;
			this.declineButton.Click += new System.EventHandler(this.declineButton_Click);
			// 
			// acceptButton
			// 
			this.acceptButton.Location = new System.Drawing.Point(568, 136);
			this.acceptButton.Name = "acceptButton";
			this.acceptButton.Size = new System.Drawing.Size(200, 48);
			this.acceptButton.TabIndex = 2;
			this.acceptButton.Text = "同意する";
			this.acceptButton.UseVisualStyleBackColor = true;
			this.acceptButton.Click += new System.EventHandler(this.acceptButton_Click);
			// 
			// bottomRightSpacerPanel
			// 
			this.bottomRightSpacerPanel.Location = new System.Drawing.Point(768, 184);
			this.bottomRightSpacerPanel.Name = "bottomRightSpacerPanel";
			this.bottomRightSpacerPanel.Size = new System.Drawing.Size(24, 24);
			this.bottomRightSpacerPanel.TabIndex = 10;
			// 
			// InitializeInfoDownloadForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(192F, 192F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.ClientSize = new System.Drawing.Size(792, 208);
			this.Controls.Add(this.bottomRightSpacerPanel);
			this.Controls.Add(this.acceptButton);
			this.Controls.Add(this.declineButton);
			this.Controls.Add(this.messageLabel);
			this.Controls.Add(this.licenseLinkLabel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "InitializeInfoDownloadForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "同意";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
