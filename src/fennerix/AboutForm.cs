using System;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

using Lib;
using System.Drawing.Drawing2D;

namespace fennerix
{
	//バージョン情報ダイアログボックス
	partial class AboutForm : Form
	{
		ImageSetLabel m_imageSetLabel;		//アイコン・ラベル組

		private IContainer components = null;
		private Panel imagePanel;
		private Label nameLabel;
		private Label versionLabel;
		private Label copyrightLabel;
		private Panel panel1;

		public AboutForm()
		{
			InitializeComponent();

			//アイコンのアサインとラベルの配置
			m_imageSetLabel = new ImageSetLabel(imagePanel, ImageManager.Instance.Get(ImageID.FennerixLogo), () => CurrentDpiScale());

            ApplyLanguage();
			CenteringLabels();	//ラベルを中央へ寄せる
		}

        //言語情報を適用する
        public void ApplyLanguage()
        {
			StringManager sm = StringManager.Instance;
            this.Text = sm.Get(StringID.applicationName);
            nameLabel.Text = sm.Get(StringID.applicationName);
            // The version template's @VERSION and @BUILD placeholders are replaced with the values
            // from AssemblyVersion.
            versionLabel.Text = sm.Get(StringID.version, new Lib.StringMap { { "@VERSION", AssemblyVersion.Version }, { "@BUILD", AssemblyVersion.Build } });
            copyrightLabel.Text = CopyRight();
            CenteringLabels();
		}

		protected override void OnFontChanged(EventArgs e)
		{
			base.OnFontChanged(e);
			// The labels are AutoSize, so a new font changes their widths and they must be centred
			// again.
			CenteringLabels();
		}

		private void CenteringLabels()
		{
			// nameLabel is null until InitializeComponent has created it, so a call before then
			// does nothing.
			if (nameLabel != null)
			{
				int formWidth = this.ClientRectangle.Width;

				// Integer division centres each label: an 801-pixel client and a 104-pixel label
				// give x = 348.
				nameLabel.Location = new Point((formWidth - nameLabel.Width) / 2, nameLabel.Location.Y);
				versionLabel.Location = new Point((formWidth - versionLabel.Width) / 2, versionLabel.Location.Y);
				copyrightLabel.Location = new Point((formWidth - copyrightLabel.Width) / 2, copyrightLabel.Location.Y);
			}
		}

		private string CopyRight()
		{
			// メインモジュールのアセンブリ属性を取得する
			Assembly myAssembly = Assembly.GetEntryAssembly();
			string copyRight = "";
			object[] atts = myAssembly.GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false);
			if (atts != null && atts.Length > 0)
			{
				AssemblyCopyrightAttribute copyRightAtt = (AssemblyCopyrightAttribute)atts[0];
				copyRight = copyRightAtt.Copyright;
			}

			return copyRight;
		}

		//閉じずに非表示にして、再表示に使えるようにしておく
		private void AboutForm_FormClosing(object sender, FormClosingEventArgs e)
		{
			// The user's close is cancelled, so the form is not disposed by it and the same
			// instance can be shown again; an application exit or a shutdown closes it.
			if (e.CloseReason == CloseReason.UserClosing)
			{
				e.Cancel = true;
				this.Visible = false;
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows フォーム デザイナーで生成されたコード

		private void InitializeComponent()
		{
			this.imagePanel = new Panel();
			this.nameLabel = new Label();
			this.versionLabel = new Label();
			this.copyrightLabel = new Label();
			this.panel1 = new Panel();
			this.SuspendLayout();
			// 
			// imagePanel
			// 
			this.imagePanel.Location = new Point(304, 24);
			this.imagePanel.Margin = new Padding(6);
			this.imagePanel.Name = "imagePanel";
			this.imagePanel.Size = new Size(192, 192);
			this.imagePanel.TabIndex = 0;
			// 
			// nameLabel
			// 
			this.nameLabel.AutoSize = true;
			this.nameLabel.Location = new Point(0, 240);
			this.nameLabel.Margin = new Padding(6, 0, 6, 0);
			this.nameLabel.Name = "nameLabel";
			this.nameLabel.Size = new Size(104, 32);
			this.nameLabel.TabIndex = 1;
			this.nameLabel.Text = "fennerix";
			this.nameLabel.TextAlign = ContentAlignment.MiddleCenter;
			// 
			// versionLabel
			// 
			this.versionLabel.AutoSize = true;
			this.versionLabel.Location = new Point(0, 304);
			this.versionLabel.Margin = new Padding(6, 0, 6, 0);
			this.versionLabel.Name = "versionLabel";
			this.versionLabel.Size = new Size(132, 32);
			this.versionLabel.TabIndex = 2;
			this.versionLabel.Text = "Version 0.0";
			this.versionLabel.TextAlign = ContentAlignment.MiddleCenter;
			// 
			// copyrightLabel
			// 
			this.copyrightLabel.AutoSize = true;
			this.copyrightLabel.Location = new Point(0, 368);
			this.copyrightLabel.Margin = new Padding(6, 0, 6, 0);
			this.copyrightLabel.Name = "copyrightLabel";
			this.copyrightLabel.Size = new Size(525, 32);
			this.copyrightLabel.TabIndex = 3;
			this.copyrightLabel.Text = "Copyright©2017 Solneren.All rights reserved";
			this.copyrightLabel.TextAlign = ContentAlignment.MiddleCenter;
			// 
			// panel1
			// 
			this.panel1.Location = new Point(388, 408);
			this.panel1.Name = "panel1";
			this.panel1.Size = new Size(24, 32);
			this.panel1.TabIndex = 4;
			// 
			// AboutForm
			// 
			this.AutoScaleDimensions = new SizeF(192F, 192F);
			this.AutoScaleMode = AutoScaleMode.Dpi;
			this.ClientSize = new Size(801, 440);
			this.Controls.Add(this.panel1);
			this.Controls.Add(this.copyrightLabel);
			this.Controls.Add(this.versionLabel);
			this.Controls.Add(this.nameLabel);
			this.Controls.Add(this.imagePanel);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.Margin = new Padding(6);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "AboutForm";
			this.StartPosition = FormStartPosition.CenterScreen;
			this.Text = "fennerix";
			this.FormClosing += new FormClosingEventHandler(this.AboutForm_FormClosing);
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion
	}
}
