/*
 * Runs one update check in a modal dialog: when the form loads it sets localized texts and starts
 * a download through the InitializeInfo obtained in the constructor. The download callback either
 * moves on to CheckUpdate or offers Retry/Cancel, where Retry calls Download again. CheckUpdate
 * saves the info. If a newer version exists, it opens the download address and closes with OK;
 * otherwise it shows the no-update text and leaves the dialog open. Closing the form cancels the
 * download and clears m_initializeInfo, which the callback checks before doing anything.
 */
using System;
using System.Windows.Forms;
using Lib;

#pragma warning disable 1591

namespace fennerix
{
	internal class CheckUpdateForm : Form
	{
		private InitializeInfo m_initializeInfo;
		// 以下 VisualStudio が管理
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Label messageLabel;
		private System.Windows.Forms.Button cancelButton;
		private System.Windows.Forms.Panel bottomRightSpacerPanel;

        private readonly string LOG = "preferences";
        /// <summary>
        /// Built once when the form is created, so every log line of this check carries the same
        /// version and build text after the "preferences:" prefix.
        /// </summary>
        private readonly string log = $"check new version {AssemblyVersion.Version} {AssemblyVersion.Build}";		
		
		public CheckUpdateForm()
		{
			InitializeComponent();

			m_initializeInfo = Application.Instance.InitializeInfo();
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);

			var stringManager = StringManager.Instance;
			Text = stringManager.Get(StringID.applicationName);
			messageLabel.Text = stringManager.Get(StringID.checkingUpdateMessage);
			cancelButton.Text = stringManager.Get(StringID.cancelButtonTitle);

			Download();
		}

		protected override void OnFormClosed(FormClosedEventArgs e)
		{
			base.OnFormClosed(e);

			if (m_initializeInfo != null)
			{
				// Cancels a download that may still be running, then clears the field; the
				// Download callback tests this field, so a reply that arrives after closing is
				// ignored.
				m_initializeInfo.CancelDownload();
				m_initializeInfo = null;
			}
		}

		private void cancelButton_Click(object sender, EventArgs e)
		{
			CloseModal(DialogResult.Cancel);
		}

		private void Download()
		{
            logger.I($"{LOG}:{log}");
			m_initializeInfo.Download(true, (StorageError storageError, bool isValid) =>
			{
				if (m_initializeInfo == null) return;

				if (storageError == null)
				{
					CheckUpdate();
				}
				else
				{
                    var stringManager = StringManager.Instance;
					var message = String.Format(stringManager.Get(StringID.updateCheckErrorMessage), storageError.Message);

					// Retry starts a fresh Download and the loop repeats until a download succeeds
					// or the user picks Cancel, which closes the dialog.
					Confirm(message, result => {
						if (result)
						{
							Download();
						}
						else
						{
							CloseModal(DialogResult.Cancel);
						}
					}, MessageBoxButtons.RetryCancel);
				}
			});
		}

		private void CheckUpdate()
		{
			m_initializeInfo.Save();

			if (m_initializeInfo.ExistsNewVersion())
			{
				logger.I($"{LOG}:{log} -> {m_initializeInfo.LastVersion}");
				
				var url = m_initializeInfo.DownloadURL;
				Uri uri;
				// Only absolute http or https addresses are opened. A relative path such as
				// "x/y.html" fails TryCreate, and a file: address fails the scheme test; both are
				// only logged.
				if (Uri.TryCreate(url, UriKind.Absolute, out uri) &&
					(uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
				{
					SystemInfos.Open(uri.AbsoluteUri);
					logger.D($"{LOG}:open url {url}");
				}
				else
				{
					logger.D($"{LOG}:invalid url {url}");
				}
				
				// The dialog closes with OK whenever a newer version exists, whether or not the
				// address could be opened.
				CloseModal(DialogResult.OK);
			}
			else
			{
				// With no newer version the dialog stays open, and the relabelled cancel button is
				// the way to close it.
				var stringManager = StringManager.Instance;

				messageLabel.Text = stringManager.Get(StringID.noUpdateMessage);
				cancelButton.Text = stringManager.Get(StringID.closeButtonTitle);
			}
		}

        private Logger logger => Application.Instance.Logger;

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
			this.cancelButton = new Button();
			this.bottomRightSpacerPanel = new Panel();
			this.SuspendLayout();
			// 
			// messageLabel
			// 
			this.messageLabel.AutoSize = true;
			this.messageLabel.Location = new System.Drawing.Point(24, 24);
			this.messageLabel.Name = "messageLabel";
			this.messageLabel.Size = new System.Drawing.Size(109, 30);
			this.messageLabel.TabIndex = 0;
			this.messageLabel.Text = "確認中...";
			// 
			// cancelButton
			// 
			this.cancelButton.Location = new System.Drawing.Point(128, 80);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new System.Drawing.Size(200, 48);
			this.cancelButton.TabIndex = 1;
			this.cancelButton.Text = "キャンセル";
			this.cancelButton.UseVisualStyleBackColor = true;
			this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
			// 
			// bottomRightSpacerPanel
			// 
			this.bottomRightSpacerPanel.Location = new System.Drawing.Point(328, 128);
			this.bottomRightSpacerPanel.Name = "bottomRightSpacerPanel";
			this.bottomRightSpacerPanel.Size = new System.Drawing.Size(128, 24);
			this.bottomRightSpacerPanel.TabIndex = 10;
			// 
			// CheckUpdateForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(192F, 192F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.ClientSize = new System.Drawing.Size(456, 152);
			this.Controls.Add(this.bottomRightSpacerPanel);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.messageLabel);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "CheckUpdateForm";
			this.ShowInTaskbar = false;
			this.Text = "CheckUpdateForm";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
