namespace fennerix
{
	partial class AmazonS3AccountEditControl
	{
		/// <summary> 
		/// 必要なデザイナ変数です。
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary> 
		/// 使用中のリソースをすべてクリーンアップします。
		/// </summary>
		/// <param name="disposing">マネージ リソースを破棄する場合は true、破棄しない場合は false です。</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region コンポーネント デザイナで生成されたコード

		/// <summary> 
		/// デザイナ サポートに必要なメソッドです。このメソッドの内容を 
		/// コード エディタで変更しないでください。
		/// </summary>
		private void InitializeComponent()
		{
			this.saveButton = new System.Windows.Forms.Button();
			this.passcodeButton = new System.Windows.Forms.Button();
			this.initialFolderTextBox = new System.Windows.Forms.TextBox();
			this.nameTextBox = new System.Windows.Forms.TextBox();
			this.passwordTextBox = new System.Windows.Forms.TextBox();
			this.titleLabel = new System.Windows.Forms.Label();
			this.idTextBox = new System.Windows.Forms.TextBox();
			this.imagePanel = new System.Windows.Forms.Panel();
			this.endPointComboBox = new System.Windows.Forms.ComboBox();
			this.schemeGroupBox = new System.Windows.Forms.GroupBox();
			this.httpRadioButton = new System.Windows.Forms.RadioButton();
			this.httpsRadioButton = new System.Windows.Forms.RadioButton();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.endPointLabel = new System.Windows.Forms.Label();
			this.initialFolderLabel = new System.Windows.Forms.Label();
			this.nameLabel = new System.Windows.Forms.Label();
			this.passwordLabel = new System.Windows.Forms.Label();
			this.idLabel = new System.Windows.Forms.Label();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.cancelButton = new System.Windows.Forms.Button();
			this.bottomRightSpacerPanel = new System.Windows.Forms.Panel();
			this.schemeGroupBox.SuspendLayout();
			this.SuspendLayout();
			// 
			// saveButton
			// 
			this.saveButton.Location = new System.Drawing.Point(736, 648);
			this.saveButton.Margin = new System.Windows.Forms.Padding(7, 6, 7, 6);
			this.saveButton.Name = "saveButton";
			this.saveButton.Size = new System.Drawing.Size(160, 48);
			this.saveButton.TabIndex = 16;
			this.saveButton.Text = "OK";
			this.saveButton.UseVisualStyleBackColor = true;
			this.saveButton.Click += new System.EventHandler(this.saveButton_Click);
			// 
			// passcodeButton
			// 
			this.passcodeButton.Location = new System.Drawing.Point(24, 552);
			this.passcodeButton.Margin = new System.Windows.Forms.Padding(7, 6, 7, 6);
			this.passcodeButton.Name = "passcodeButton";
			this.passcodeButton.Size = new System.Drawing.Size(200, 48);
			this.passcodeButton.TabIndex = 14;
			this.passcodeButton.Text = "パスコード設定";
			this.passcodeButton.UseVisualStyleBackColor = true;
			this.passcodeButton.Click += new System.EventHandler(this.passcodeButton_Click);
			// 
			// initialFolderTextBox
			// 
			this.initialFolderTextBox.Location = new System.Drawing.Point(280, 488);
			this.initialFolderTextBox.Margin = new System.Windows.Forms.Padding(7, 6, 7, 6);
			this.initialFolderTextBox.Name = "initialFolderTextBox";
			this.initialFolderTextBox.Size = new System.Drawing.Size(792, 31);
			this.initialFolderTextBox.TabIndex = 13;
			this.initialFolderTextBox.Text = "Initial folder";
			this.initialFolderTextBox.TextChanged += new System.EventHandler(this.initialFolderTextBox_TextChanged);
			// 
			// nameTextBox
			// 
			this.nameTextBox.Location = new System.Drawing.Point(280, 144);
			this.nameTextBox.Margin = new System.Windows.Forms.Padding(7, 6, 7, 6);
			this.nameTextBox.Name = "nameTextBox";
			this.nameTextBox.Size = new System.Drawing.Size(792, 31);
			this.nameTextBox.TabIndex = 4;
			this.nameTextBox.Text = "Title";
			this.nameTextBox.TextChanged += new System.EventHandler(this.nameTextBox_TextChanged);
			// 
			// passwordTextBox
			// 
			this.passwordTextBox.Location = new System.Drawing.Point(280, 424);
			this.passwordTextBox.Margin = new System.Windows.Forms.Padding(7, 6, 7, 6);
			this.passwordTextBox.Name = "passwordTextBox";
			this.passwordTextBox.PasswordChar = '*';
			this.passwordTextBox.Size = new System.Drawing.Size(792, 31);
			this.passwordTextBox.TabIndex = 11;
			this.passwordTextBox.Text = "Password";
			this.passwordTextBox.TextChanged += new System.EventHandler(this.passwordTextBox_TextChanged);
			// 
			// titleLabel
			// 
			this.titleLabel.Location = new System.Drawing.Point(120, 24);
			this.titleLabel.Margin = new System.Windows.Forms.Padding(7, 0, 7, 0);
			this.titleLabel.Name = "titleLabel";
			this.titleLabel.Size = new System.Drawing.Size(952, 80);
			this.titleLabel.TabIndex = 1;
			this.titleLabel.Text = "Amazon S3";
			this.titleLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// idTextBox
			// 
			this.idTextBox.Location = new System.Drawing.Point(280, 360);
			this.idTextBox.Margin = new System.Windows.Forms.Padding(7, 6, 7, 6);
			this.idTextBox.Name = "idTextBox";
			this.idTextBox.Size = new System.Drawing.Size(792, 31);
			this.idTextBox.TabIndex = 9;
			this.idTextBox.Text = "ID";
			this.idTextBox.TextChanged += new System.EventHandler(this.idTextBox_TextChanged);
			// 
			// imagePanel
			// 
			this.imagePanel.Location = new System.Drawing.Point(24, 24);
			this.imagePanel.Margin = new System.Windows.Forms.Padding(7, 6, 7, 6);
			this.imagePanel.Name = "imagePanel";
			this.imagePanel.Size = new System.Drawing.Size(80, 80);
			this.imagePanel.TabIndex = 0;
			// 
			// endPointComboBox
			// 
			this.endPointComboBox.DropDownHeight = 300;
			this.endPointComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.endPointComboBox.FormattingEnabled = true;
			this.endPointComboBox.IntegralHeight = false;
			this.endPointComboBox.Location = new System.Drawing.Point(280, 208);
			this.endPointComboBox.Margin = new System.Windows.Forms.Padding(7, 6, 7, 6);
			this.endPointComboBox.Name = "endPointComboBox";
			this.endPointComboBox.Size = new System.Drawing.Size(792, 32);
			this.endPointComboBox.TabIndex = 6;
			// 
			// schemeGroupBox
			// 
			this.schemeGroupBox.Controls.Add(this.httpRadioButton);
			this.schemeGroupBox.Controls.Add(this.httpsRadioButton);
			this.schemeGroupBox.Location = new System.Drawing.Point(792, 264);
			this.schemeGroupBox.Margin = new System.Windows.Forms.Padding(7, 6, 7, 6);
			this.schemeGroupBox.Name = "schemeGroupBox";
			this.schemeGroupBox.Padding = new System.Windows.Forms.Padding(7, 6, 7, 6);
			this.schemeGroupBox.Size = new System.Drawing.Size(280, 72);
			this.schemeGroupBox.TabIndex = 7;
			this.schemeGroupBox.TabStop = false;
			// 
			// httpRadioButton
			// 
			this.httpRadioButton.AutoSize = true;
			this.httpRadioButton.Location = new System.Drawing.Point(144, 24);
			this.httpRadioButton.Margin = new System.Windows.Forms.Padding(7, 6, 7, 6);
			this.httpRadioButton.Name = "httpRadioButton";
			this.httpRadioButton.Size = new System.Drawing.Size(81, 28);
			this.httpRadioButton.TabIndex = 1;
			this.httpRadioButton.TabStop = true;
			this.httpRadioButton.Text = "http";
			this.httpRadioButton.UseVisualStyleBackColor = true;
			// 
			// httpsRadioButton
			// 
			this.httpsRadioButton.AutoSize = true;
			this.httpsRadioButton.Location = new System.Drawing.Point(16, 24);
			this.httpsRadioButton.Margin = new System.Windows.Forms.Padding(7, 6, 7, 6);
			this.httpsRadioButton.Name = "httpsRadioButton";
			this.httpsRadioButton.Size = new System.Drawing.Size(92, 28);
			this.httpsRadioButton.TabIndex = 0;
			this.httpsRadioButton.TabStop = true;
			this.httpsRadioButton.Text = "https";
			this.httpsRadioButton.UseVisualStyleBackColor = true;
			// 
			// groupBox1
			// 
			this.groupBox1.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.groupBox1.Location = new System.Drawing.Point(24, 112);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(1048, 13);
			this.groupBox1.TabIndex = 2;
			this.groupBox1.TabStop = false;
			// 
			// endPointLabel
			// 
			this.endPointLabel.Location = new System.Drawing.Point(24, 208);
			this.endPointLabel.Name = "endPointLabel";
			this.endPointLabel.Size = new System.Drawing.Size(240, 40);
			this.endPointLabel.TabIndex = 5;
			this.endPointLabel.Text = "エンドポイント:";
			this.endPointLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// initialFolderLabel
			// 
			this.initialFolderLabel.Location = new System.Drawing.Point(0, 488);
			this.initialFolderLabel.Name = "initialFolderLabel";
			this.initialFolderLabel.Size = new System.Drawing.Size(264, 40);
			this.initialFolderLabel.TabIndex = 12;
			this.initialFolderLabel.Text = "初期フォルダ:";
			this.initialFolderLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// nameLabel
			// 
			this.nameLabel.Location = new System.Drawing.Point(24, 144);
			this.nameLabel.Name = "nameLabel";
			this.nameLabel.Size = new System.Drawing.Size(240, 40);
			this.nameLabel.TabIndex = 3;
			this.nameLabel.Text = "名前表示:";
			this.nameLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// passwordLabel
			// 
			this.passwordLabel.Location = new System.Drawing.Point(24, 424);
			this.passwordLabel.Name = "passwordLabel";
			this.passwordLabel.Size = new System.Drawing.Size(240, 40);
			this.passwordLabel.TabIndex = 10;
			this.passwordLabel.Text = "シークレットアクセスキー:";
			this.passwordLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// idLabel
			// 
			this.idLabel.Location = new System.Drawing.Point(24, 360);
			this.idLabel.Name = "idLabel";
			this.idLabel.Size = new System.Drawing.Size(240, 40);
			this.idLabel.TabIndex = 8;
			this.idLabel.Text = "アクセスキー:";
			this.idLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// groupBox2
			// 
			this.groupBox2.Location = new System.Drawing.Point(24, 616);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new System.Drawing.Size(1048, 13);
			this.groupBox2.TabIndex = 15;
			this.groupBox2.TabStop = false;
			// 
			// cancelButton
			// 
			this.cancelButton.Location = new System.Drawing.Point(912, 648);
			this.cancelButton.Margin = new System.Windows.Forms.Padding(7, 6, 7, 6);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new System.Drawing.Size(160, 48);
			this.cancelButton.TabIndex = 17;
			this.cancelButton.Text = "キャンセル";
			this.cancelButton.UseVisualStyleBackColor = true;
			this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
			// 
			// bottomRightSpacerPanel
			// 
			this.bottomRightSpacerPanel.Location = new System.Drawing.Point(1072, 696);
			this.bottomRightSpacerPanel.Name = "bottomRightSpacerPanel";
			this.bottomRightSpacerPanel.Size = new System.Drawing.Size(24, 24);
			this.bottomRightSpacerPanel.TabIndex = 18;
			// 
			// AmazonS3AccountEditControl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(192F, 192F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.Controls.Add(this.bottomRightSpacerPanel);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.groupBox2);
			this.Controls.Add(this.initialFolderLabel);
			this.Controls.Add(this.nameLabel);
			this.Controls.Add(this.passwordLabel);
			this.Controls.Add(this.idLabel);
			this.Controls.Add(this.endPointLabel);
			this.Controls.Add(this.groupBox1);
			this.Controls.Add(this.schemeGroupBox);
			this.Controls.Add(this.endPointComboBox);
			this.Controls.Add(this.saveButton);
			this.Controls.Add(this.passcodeButton);
			this.Controls.Add(this.initialFolderTextBox);
			this.Controls.Add(this.nameTextBox);
			this.Controls.Add(this.passwordTextBox);
			this.Controls.Add(this.titleLabel);
			this.Controls.Add(this.idTextBox);
			this.Controls.Add(this.imagePanel);
			this.Margin = new System.Windows.Forms.Padding(7, 6, 7, 6);
			this.Name = "AmazonS3AccountEditControl";
			this.Size = new System.Drawing.Size(1096, 720);
			this.schemeGroupBox.ResumeLayout(false);
			this.schemeGroupBox.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion
		private System.Windows.Forms.Button saveButton;
		private System.Windows.Forms.Button passcodeButton;
		private System.Windows.Forms.TextBox initialFolderTextBox;
		private System.Windows.Forms.TextBox nameTextBox;
		private System.Windows.Forms.TextBox passwordTextBox;
		private System.Windows.Forms.Label titleLabel;
		private System.Windows.Forms.TextBox idTextBox;
		private System.Windows.Forms.Panel imagePanel;
		private System.Windows.Forms.ComboBox endPointComboBox;
		private System.Windows.Forms.GroupBox schemeGroupBox;
		private System.Windows.Forms.RadioButton httpRadioButton;
		private System.Windows.Forms.RadioButton httpsRadioButton;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.Label endPointLabel;
		private System.Windows.Forms.Label initialFolderLabel;
		private System.Windows.Forms.Label nameLabel;
		private System.Windows.Forms.Label passwordLabel;
		private System.Windows.Forms.Label idLabel;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.Button cancelButton;
		private System.Windows.Forms.Panel bottomRightSpacerPanel;
	}
}
