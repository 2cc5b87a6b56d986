/*
 * A dialog for entering a licence key. It shows the logo and localized labels, sends the entered
 * key off for authentication, and once a licence is stored it shows the key masked and read-only.
 * The constructor lays out the controls, fills in the masked key if the licence is already active,
 * applies the language strings and then sets which controls are enabled. UpdateControls runs again
 * on every text change and after each authentication result. A user close only hides the dialog;
 * the free-trial button hands the form back to the accessor.
 */
using System;
using System.Windows.Forms;
using Lib;

namespace fennerix
{
	partial class LicenseForm : Form
	{
		/// <summary>
		/// The pending authentication request. UpdateControls treats any non-null value as busy and
		/// disables the text box and both buttons.
		/// </summary>
		BriveliaAuthLicenseCodeRequest m_authRequest = null;
		LicenseFormAccessor               m_accessor;
		ImageSetLabel                     m_imageSetLabel;
		License                           m_license;

		public LicenseForm( LicenseFormAccessor accessor, License license )
		{
			InitializeComponent();

			m_accessor      = accessor;
			m_imageSetLabel = new ImageSetLabel( imagePanel, ImageManager.Instance.Get( ImageID.FennerixLogo ), CurrentDpiScale );
			m_license       = license;

			// An already active licence replaces the empty input with the masked key, so the
			// dialog opens in its finished state.
			if( license.State == LicenseState.Licensed ) {
				InitLicensedCode();
			}
			ActiveControl = licenseKeyTextBox;

			ApplyLanguage();

			// This must follow InitLicensedCode and ApplyLanguage so the Licensed state is already
			// reflected when the execute and trial buttons are enabled or disabled.
			UpdateControls();
		}

		public void ApplyLanguage()
		{
			StringManager strMgr = StringManager.Instance;

			Text = strMgr.Get( StringID.licenseInformationTitle, null );

			titleLabel.Text          = strMgr.Get( StringID.licseseInformationInputTitle, null );
			licenseKeyTitleLabel.Text = strMgr.Get( StringID.licenseViewLicenseKeyPlaceholder, null ) + ":";
			executeButton.Text       = strMgr.Get( StringID.licenseViewGetStartedButtonTitle, null );
			buyLinkLabel.Text        = strMgr.Get( StringID.licenseViewBuyLicenseButtonTitle, null );
			freeTrialButton.Text     = strMgr.Get( StringID.licenseViewFreeTrialButtonTitle, null );
		}

		Logger logger {
			get { return Application.Instance.Logger; }
		}

		private void LicenseForm_FormClosing( object sender, FormClosingEventArgs e )
		{
			// The user's close is cancelled and the form only hidden, so this same instance, with
			// its licence state and entered text, can be shown again; an application exit or a
			// shutdown closes it.
			if ( e.CloseReason == CloseReason.UserClosing )
			{
				e.Cancel = true;
				Visible  = false;
			}
		}

		private void licenseKeyTextBox_TextChanged( object sender, EventArgs e )
		{
			UpdateControls();
		}

		private void executeButton_Click( object sender, EventArgs e )
		{
			AuthLicenseKey( licenseKeyTextBox.Text );
		}

		private void buyLinkLabel_LinkClicked( object sender, LinkLabelLinkClickedEventArgs e )
		{
			m_accessor.OpenPurchaseURL();
		}

		private void freeTrialButton_Click( object sender, EventArgs e )
		{
			m_accessor.LicenseFormClose( this );
		}

		void AuthLicenseKey( string newLicenseKey )
		{
			// The request is kept in the field, which UpdateControls reads as the busy flag.
			m_authRequest = new BriveliaAuthLicenseCodeRequest();
			m_authRequest.Request(
				newLicenseKey,
				( result, storageError ) => {
					StringManager strMgr = StringManager.Instance;

					// Success requires both no storage error and a code of exactly 200. Any other
					// code, for example 403, takes the failure path below and appears in the
					// message with "@CODE" replaced by "403".
					if( storageError == null && result.code == 200 ) {
						m_license.Store( newLicenseKey );
						InitLicensedCode();
						UpdateControls();

						Message( strMgr.Get( StringID.messageAuthLicenseCodeSucceeded, null ), () => {} );
						return;
					}

					string message = "";
					// When there is a storage error, result is never read, and the generic message
					// is shown without a log entry.
					if( storageError != null ) {
						message = strMgr.Get( StringID.errorMessageAuthLicenseCodeFailed, null );
					}
					else {
						message = strMgr.Get( StringID.errorMessageAuthLicenseCodeFailedWithCode, new StringMap() {{ "@CODE", result.code.ToString() }} );
						// Only the localized failure message is logged; the key itself is written
						// as asterisks.
						logger.E( Constants.BRIVELIA_API_LOG_TITLE + ":auth license code ***** -> failed:" + message );
					}
					// Cleared before the alert, so the UpdateControls call in the alert's callback
					// re-enables the input and the execute button.
					m_authRequest = null;

					Alert( message, ()=> {
						UpdateControls();
						ActiveControl = licenseKeyTextBox;
					} );
				}
			);
		}

		void InitLicensedCode()
		{
			// Only the masked form of the key is displayed, and Select(0, 0) leaves no text
			// highlighted.
			licenseKeyTextBox.Text     = m_license.MaskedLicenseKey;
			licenseKeyTextBox.ReadOnly = true;
			licenseKeyTextBox.Select( 0, 0 );
		}

		void UpdateControls()
		{
			bool isAuthLicense = m_authRequest != null;
			bool isLicensed    = m_license.State == LicenseState.Licensed;

			licenseKeyTextBox.Enabled =
				!isAuthLicense;
			// All three conditions must hold. A key of only spaces still counts as non-empty and
			// enables the button.
			executeButton.Enabled =
				! isAuthLicense
				&& !isLicensed
				&& licenseKeyTextBox.Text != "";
			freeTrialButton.Enabled =
				! isAuthLicense
				&& !isLicensed;
		}
	}


	partial class LicenseForm
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose( bool disposing )
		{
			if( disposing && (components != null) ) {
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code

		private void InitializeComponent()
		{
			this.imagePanel = new System.Windows.Forms.Panel();
			this.titleLabel = new System.Windows.Forms.Label();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.licenseKeyTitleLabel = new System.Windows.Forms.Label();
			this.licenseKeyTextBox = new System.Windows.Forms.TextBox();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.executeButton = new System.Windows.Forms.Button();
			this.buyLinkLabel = new System.Windows.Forms.LinkLabel();
			this.freeTrialButton = new System.Windows.Forms.Button();
			this.bottomRightSpacerPanel = new System.Windows.Forms.Panel();
			this.SuspendLayout();
			// 
			// imagePanel
			// 
			this.imagePanel.Location = new System.Drawing.Point(24, 24);
			this.imagePanel.Margin = new System.Windows.Forms.Padding(6);
			this.imagePanel.Name = "imagePanel";
			this.imagePanel.Size = new System.Drawing.Size(96, 96);
			this.imagePanel.TabIndex = 0;
			// 
			// titleLabel
			// 
			this.titleLabel.AutoSize = true;
			this.titleLabel.Location = new System.Drawing.Point(140, 56);
			this.titleLabel.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
			this.titleLabel.Name = "titleLabel";
			this.titleLabel.Size = new System.Drawing.Size(399, 32);
			this.titleLabel.TabIndex = 1;
			this.titleLabel.Text = "fennerixのライセンスキーをご入力ください";
			// 
			// groupBox1
			// 
			this.groupBox1.Location = new System.Drawing.Point(24, 128);
			this.groupBox1.Margin = new System.Windows.Forms.Padding(6);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Padding = new System.Windows.Forms.Padding(6);
			this.groupBox1.Size = new System.Drawing.Size(784, 18);
			this.groupBox1.TabIndex = 2;
			this.groupBox1.TabStop = false;
			// 
			// licenseKeyTitleLabel
			// 
			this.licenseKeyTitleLabel.AutoSize = true;
			this.licenseKeyTitleLabel.Location = new System.Drawing.Point(24, 160);
			this.licenseKeyTitleLabel.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
			this.licenseKeyTitleLabel.Name = "licenseKeyTitleLabel";
			this.licenseKeyTitleLabel.Size = new System.Drawing.Size(143, 32);
			this.licenseKeyTitleLabel.TabIndex = 3;
			this.licenseKeyTitleLabel.Text = "ライセンスキー:";
			// 
			// licenseKeyTextBox
			// 
			this.licenseKeyTextBox.Location = new System.Drawing.Point(208, 160);
			this.licenseKeyTextBox.Margin = new System.Windows.Forms.Padding(6);
			this.licenseKeyTextBox.Name = "licenseKeyTextBox";
			this.licenseKeyTextBox.Size = new System.Drawing.Size(600, 39);
			this.licenseKeyTextBox.TabIndex = 4;
			this.licenseKeyTextBox.TextChanged += new System.EventHandler(this.licenseKeyTextBox_TextChanged);
			// 
			// groupBox2
			// 
			this.groupBox2.Location = new System.Drawing.Point(24, 352);
			this.groupBox2.Margin = new System.Windows.Forms.Padding(6);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Padding = new System.Windows.Forms.Padding(6);
			this.groupBox2.Size = new System.Drawing.Size(784, 18);
			this.groupBox2.TabIndex = 7;
			this.groupBox2.TabStop = false;
			// 
			// executeButton
			// 
			this.executeButton.Location = new System.Drawing.Point(528, 224);
			this.executeButton.Margin = new System.Windows.Forms.Padding(6);
			this.executeButton.Name = "executeButton";
			this.executeButton.Size = new System.Drawing.Size(280, 48);
			this.executeButton.TabIndex = 5;
			this.executeButton.Text = "実行";
			this.executeButton.UseVisualStyleBackColor = true;
			this.executeButton.Click += new System.EventHandler(this.executeButton_Click);
			// 
			// buyLinkLabel
			// 
			this.buyLinkLabel.AutoSize = true;
			this.buyLinkLabel.Location = new System.Drawing.Point(592, 312);
			this.buyLinkLabel.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
			this.buyLinkLabel.Name = "buyLinkLabel";
			this.buyLinkLabel.Size = new System.Drawing.Size(153, 32);
			this.buyLinkLabel.TabIndex = 6;
			this.buyLinkLabel.TabStop = true;
			this.buyLinkLabel.Text = "ライセンス購入";
			this.buyLinkLabel.TextAlign = System.Drawing.ContentAlignment.TopRight;
			this.buyLinkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.buyLinkLabel_LinkClicked);
			// 
			// freeTrialButton
			// 
			this.freeTrialButton.Location = new System.Drawing.Point(528, 392);
			this.freeTrialButton.Margin = new System.Windows.Forms.Padding(6);
			this.freeTrialButton.Name = "freeTrialButton";
			this.freeTrialButton.Size = new System.Drawing.Size(280, 46);
			this.freeTrialButton.TabIndex = 8;
			this.freeTrialButton.Text = "無料試用版";
			this.freeTrialButton.UseVisualStyleBackColor = true;
			this.freeTrialButton.Click += new System.EventHandler(this.freeTrialButton_Click);
			// 
			// bottomRightSpacerPanel
			// 
			this.bottomRightSpacerPanel.Location = new System.Drawing.Point(808, 440);
			this.bottomRightSpacerPanel.Name = "bottomRightSpacerPanel";
			this.bottomRightSpacerPanel.Size = new System.Drawing.Size(24, 24);
			this.bottomRightSpacerPanel.TabIndex = 20;
			// 
			// LicenseForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(192F, 192F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.ClientSize = new System.Drawing.Size(832, 464);
			this.Controls.Add(this.bottomRightSpacerPanel);
			this.Controls.Add(this.freeTrialButton);
			this.Controls.Add(this.buyLinkLabel);
			this.Controls.Add(this.executeButton);
			this.Controls.Add(this.groupBox2);
			this.Controls.Add(this.licenseKeyTextBox);
			this.Controls.Add(this.licenseKeyTitleLabel);
			this.Controls.Add(this.groupBox1);
			this.Controls.Add(this.titleLabel);
			this.Controls.Add(this.imagePanel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Margin = new System.Windows.Forms.Padding(6);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "LicenseForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = "fennerixのライセンス登録";
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.LicenseForm_FormClosing);
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		private System.Windows.Forms.Panel imagePanel;
		private System.Windows.Forms.Label titleLabel;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.Label licenseKeyTitleLabel;
		private System.Windows.Forms.TextBox licenseKeyTextBox;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.Button executeButton;
		private System.Windows.Forms.LinkLabel buyLinkLabel;
		private System.Windows.Forms.Button freeTrialButton;
		private System.Windows.Forms.Panel bottomRightSpacerPanel;
	}
}
