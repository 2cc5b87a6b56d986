/*
 * Collects a name and a message and sends them as one feedback request, with input disabled while
 * the request is in flight. The pending request in m_request is the state UpdateControls reads. It
 * is set before sending and cleared in the completion callback. That callback then shows a message
 * and closes the form, or shows an alert and enables the controls again.
 */
using System;
using System.Windows.Forms;

namespace fennerix
{
	/// <summary>
	/// Sends the name and the message entered as feedback. Closing only hides this form, so one
	/// instance is reused and keeps the name entered.
	/// </summary>
	internal class FeedbackForm : Form
	{
		/// <summary>
		/// Non-null exactly while a feedback request is in flight.
		/// </summary>
		private BriveliaSendFeedbackRequest m_request = null;
		private System.Windows.Forms.Label descriptionLabel;
		private System.Windows.Forms.Label nameLabel;
		private System.Windows.Forms.TextBox nameTextBox;
		private System.Windows.Forms.Label messageLabel;
		private System.Windows.Forms.TextBox messageTextBox;
		private System.Windows.Forms.Button sendButton;

		public FeedbackForm()
		{
			InitializeComponent();

			ApplyLanguage();

			UpdateControls();
		}

		public void ApplyLanguage()
		{
			var stringManager = StringManager.Instance;

			Text = stringManager.Get(StringID.feedbackTitle);
			descriptionLabel.Text = stringManager.Get(StringID.feedbackDescription);
			nameLabel.Text = stringManager.Get(StringID.feedbackNameTitle) + ":";
			messageLabel.Text = stringManager.Get(StringID.feedbackMessageTitle) + ":";
			sendButton.Text = stringManager.Get(StringID.feedbackSendButtonTitle);
		}

		private void FeedbackForm_FormClosing(object sender, FormClosingEventArgs e)
		{
			// Only the user's close hides the form for the next Show; an application exit or a
			// shutdown closes it.
			if (e.CloseReason == CloseReason.UserClosing)
			{
				e.Cancel = true;
				Visible = false;
			}
		}

		private void textBox_TextChanged(object sender, EventArgs e)
		{
			UpdateControls();
		}

		private void sendButton_Click(object sender, EventArgs e)
		{
			// The name goes on the first line of the body, the message after it.
			m_request = new BriveliaSendFeedbackRequest(nameTextBox.Text + "\n" + messageTextBox.Text);
			// Runs after m_request is set, so the fields and the button are disabled before the
			// request starts.
			UpdateControls();
			m_request.Request(storageError => {
				// Cleared first, so the UpdateControls call after the alert enables the controls
				// again.
				m_request = null;
				var stringManager = StringManager.Instance;
				if (storageError == null) {
					// Only the message is cleared, so the name stays for the next feedback.
					messageTextBox.Text = "";
					Message(stringManager.Get(StringID.notifySendedFeedback), () => Close());
				} else {
					Alert(stringManager.Get(storageError.Code), () => UpdateControls());
				}
			});
		}

		/// <summary>
		/// Sending needs a message and no request in flight.
		/// </summary>
		private void UpdateControls()
		{
			bool isSending = m_request != null;
			nameTextBox.Enabled = !isSending;
			messageTextBox.Enabled = !isSending;
			// A message of only spaces or line breaks does not enable sending; for example, "  \n"
			// trims to empty.
			sendButton.Enabled = !isSending && messageTextBox.Text.Trim() != "";
		}

		/// <summary>
		/// Sizes are laid out for 192 DPI, twice the default, and AutoScaleMode.Dpi scales them to
		/// the screen's DPI.
		/// </summary>
		private void InitializeComponent()
		{
			this.descriptionLabel = new Label();
			this.nameLabel = new Label();
			this.nameTextBox = new TextBox();
			this.messageLabel = new Label();
			this.messageTextBox = new TextBox();
			this.sendButton = new Button();
			this.SuspendLayout();
			this.descriptionLabel.Location = new System.Drawing.Point(24, 24);
			this.descriptionLabel.Size = new System.Drawing.Size(800, 48);
			this.descriptionLabel.TabIndex = 0;
			this.nameLabel.Location = new System.Drawing.Point(24, 96);
			this.nameLabel.Size = new System.Drawing.Size(800, 40);
			this.nameLabel.TabIndex = 1;
			this.nameTextBox.Location = new System.Drawing.Point(24, 136);
			this.nameTextBox.Size = new System.Drawing.Size(800, 39);
			this.nameTextBox.TabIndex = 2;
			this.nameTextBox.TextChanged += new System.EventHandler(this.textBox_TextChanged);
			this.messageLabel.Location = new System.Drawing.Point(24, 200);
			this.messageLabel.Size = new System.Drawing.Size(800, 40);
			this.messageLabel.TabIndex = 3;
			this.messageTextBox.Location = new System.Drawing.Point(24, 240);
			this.messageTextBox.Multiline = true;
			this.messageTextBox.ScrollBars = ScrollBars.Vertical;
			this.messageTextBox.Size = new System.Drawing.Size(800, 320);
			this.messageTextBox.TabIndex = 4;
			this.messageTextBox.TextChanged += new System.EventHandler(this.textBox_TextChanged);
			this.sendButton.Location = new System.Drawing.Point(624, 584);
			this.sendButton.Size = new System.Drawing.Size(200, 48);
			this.sendButton.TabIndex = 5;
			this.sendButton.UseVisualStyleBackColor = true;
			this.sendButton.Click += new System.EventHandler(this.sendButton_Click);
			this.AutoScaleDimensions = new System.Drawing.SizeF(192F, 192F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.ClientSize = new System.Drawing.Size(848, 656);
			this.Controls.Add(this.descriptionLabel);
			this.Controls.Add(this.nameLabel);
			this.Controls.Add(this.nameTextBox);
			this.Controls.Add(this.messageLabel);
			this.Controls.Add(this.messageTextBox);
			this.Controls.Add(this.sendButton);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FeedbackForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FeedbackForm_FormClosing);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
