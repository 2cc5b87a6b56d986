using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace fennerix.Tests.App
{
	/// <summary>
	/// History, preferences, licence, feedback, check for update and reset, each through the
	/// program's own windows and Application (see ProgramRun), against the API stand-in.
	/// </summary>
	[Collection("App")]
	public class HistoryPreferencesTests : IDisposable
	{
		/// <summary>
		/// A fresh folder for each test, since xUnit creates a new instance of the class per test.
		/// </summary>
		readonly string m_home = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "fennerix-home-" + Guid.NewGuid().ToString("N"));
		/// <summary>
		/// Kept so a test can point the program at another address and Dispose can restore it.
		/// </summary>
		readonly string m_apiURL = Environment.GetEnvironmentVariable("FENNERIX_API_URL");

		public void Dispose()
		{
			Environment.SetEnvironmentVariable("FENNERIX_API_URL", m_apiURL);
			CultureInfo.DefaultThreadCurrentCulture = null;
			// A folder that cannot be deleted does not fail the test.
			try { Directory.Delete(m_home, true); } catch (Exception) { }
		}

		/// <summary>
		/// Three starts sharing one home folder: the first records history, the second removes an
		/// entry, the third checks what remains.
		/// </summary>
		[Fact]
		public void HistoryIsKeptAcrossStarts_RemovedEntriesStayRemoved()
		{
			var localPath = System.IO.Path.Combine(m_home, "down.txt");
			// The dates are saved and read back alike under a locale whose date separator is not '/'.
			CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("de-DE");
			ProgramRun.Run(application => {
				var account = new AmazonS3CompatibleAccount(Guid.NewGuid().ToString()) { AccountName = "history", EndPoint = "http://127.0.0.1:1" };
				application.Add(account);
				var message = new BriveliaNotifyNS.Message("en", "ja");
				var upload = new BriveliaNotify(true, "n1", "", BriveliaNotifyNS.Action.Put, "/bucket/up.txt", DateTimeOffset.Now, message, null);
				var download = new BriveliaNotify(true, null, "", BriveliaNotifyNS.Action.Download, "/bucket/down.txt", DateTimeOffset.Now, message, null, localPath);
				application.Append(account, new[] { upload, download });
				// A notification already stored for the account is not stored twice.
				application.Append(account, new[] { upload });
				// Two entries: the repeated upload was not added again.
				Assert.Equal(2, application.Histories().Count);
			}, m_home);
			ProgramRun.Run(application => {
				var histories = application.Histories();
				// The download, appended after the upload, is listed first.
				Assert.Equal("Download,Upload", string.Join(",", histories.Select(item => item.Action)));
				// Removes the upload, so the third start sees only the download.
				application.RemoveHistories(new List<string> { histories[1].ID });
			}, m_home);
			ProgramRun.Run(application => {
				var history = application.Histories().Single();
				Assert.Equal(localPath, history.LocalPath);
				// A download in the history shows its file in Explorer (the opener stand-in records it).
				application.Activate(history);
				// WaitFor pumps messages until the opener log names the file.
				Assert.True(ProgramRun.WaitFor(() => Opened().Contains(localPath)), "file not shown");
			}, m_home);
		}

		[Fact]
		public void LanguageChosenInPreferencesChangesTheOpenWindows()
		{
			ProgramRun.Run(application => {
				application.Preferences();
				application.Feedback();
				var preferences = ProgramRun.WaitForForm<PreferencesForm>();
				var feedback = ProgramRun.WaitForForm<FeedbackForm>();
				Assert.Equal(StringManager.Instance.Get(Language.En, StringID.feedbackTitle), feedback.Text);
				// The history window belongs to the main window and is reached through their
				// private fields.
				var history = ProgramRun.Field<HistoryForm>(ProgramRun.Field<ApplicationForm>(application, "m_applicationForm"), "m_historyForm");
				Assert.Equal(StringManager.Instance.Get(Language.En, StringID.removeButtonTitle), ProgramRun.Field<Button>(history, "removeButton").Text);

				// The list is: system, Japanese, English.
				ProgramRun.Field<ComboBox>(preferences, "languageComboBox").SelectedIndex = 1;
				// Apply retitles the windows that are already open and stores the language in
				// Config at once.
				ProgramRun.Field<Button>(preferences, "applyButton").PerformClick();
				Assert.Equal(StringManager.Instance.Get(Language.Ja, StringID.preferencesTitle), preferences.Text);
				Assert.Equal(StringManager.Instance.Get(Language.Ja, StringID.feedbackTitle), feedback.Text);
				Assert.Equal(Language.Ja, application.Config.Language);
			}, m_home);
		}

		/// <summary>
		/// Closing each reused window hides it without disposing it, yet an application exit must
		/// not be cancelled by it.
		/// </summary>
		[Fact]
		public void ReusedWindowsHideOnTheUserCloseOnly()
		{
			ProgramRun.Run(application => {
				application.Preferences();
				var preferences = ProgramRun.WaitForForm<PreferencesForm>();
				var history = ProgramRun.Field<HistoryForm>(ProgramRun.Field<ApplicationForm>(application, "m_applicationForm"), "m_historyForm");
				history.Show();
				application.Feedback();
				application.LicenseInformation();
				foreach (var form in new System.Windows.Forms.Form[] { preferences, history, ProgramRun.WaitForForm<FeedbackForm>(), ProgramRun.WaitForForm<LicenseForm>() }) {
					form.Close();
					Assert.False(form.IsDisposed || form.Visible);
					// Application.Exit asks each open form so; a cancel would stop the exit.
					var exit = new FormClosingEventArgs(CloseReason.ApplicationExitCall, false);
					// OnFormClosing is protected, so it is invoked through reflection.
					typeof(System.Windows.Forms.Form).GetMethod("OnFormClosing", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(form, new object[] { exit });
					Assert.False(exit.Cancel);
				}
			}, m_home);
		}

		[Fact]
		public void LicenseKeyIsRefusedByTheLicenseServer()
		{
			ProgramRun.Run(application => {
				application.LicenseInformation();
				var form = ProgramRun.WaitForForm<LicenseForm>();
				var executeButton = ProgramRun.Field<Button>(form, "executeButton");
				// An empty key cannot be sent.
				Assert.False(executeButton.Enabled);
				// A key the licence server refuses, so an error box is expected and no licence is
				// granted.
				ProgramRun.Field<TextBox>(form, "licenseKeyTextBox").Text = "TEST-0000-0000-0000";
				executeButton.PerformClick();
				var alert = ProgramRun.WaitForForm<MessageBoxForm>();
				Assert.Contains(alert.Controls.OfType<Label>(), item => item.Text == StringManager.Instance.Get(StringID.errorMessageAuthLicenseCodeFailed));
				Assert.NotEqual(LicenseState.Licensed, ProgramRun.Field<License>(application, "m_license").State);
				alert.Close();
			}, m_home);
		}

		[Fact]
		public void FeedbackArrivesAtTheStandIn()
		{
			// The log path comes from the environment, falling back to a fixed default.
			var log = Environment.GetEnvironmentVariable("FENNERIX_FEEDBACK_LOG") ?? "/tmp/fennerix-feedback.log";
			var text = "feedback " + Guid.NewGuid().ToString("N");
			ProgramRun.Run(application => {
				application.Feedback();
				var form = ProgramRun.WaitForForm<FeedbackForm>();
				var sendButton = ProgramRun.Field<Button>(form, "sendButton");
				ProgramRun.Field<TextBox>(form, "nameTextBox").Text = "tester";
				// Without a message nothing can be sent.
				Assert.False(sendButton.Enabled);
				ProgramRun.Field<TextBox>(form, "messageTextBox").Text = text;
				sendButton.PerformClick();
				var message = ProgramRun.WaitForForm<MessageBoxForm>();
				Assert.Contains(message.Controls.OfType<Label>(), item => item.Text == StringManager.Instance.Get(StringID.notifySendedFeedback));
			}, m_home);
			// Read after Run returns. The log holds the name and the message joined by a literal
			// backslash-n.
			Assert.Contains("tester\\n" + text, File.ReadAllText(log));
		}

		[Fact]
		public void UpdateIsFoundWhenTheStandInNamesANewerVersion()
		{
			// Set by the callback on the UI thread and checked after Run returns.
			var result = DialogResult.None;
			ProgramRun.Run(application => {
				// The stand-in serves a document naming a newer version under /newer.
				Environment.SetEnvironmentVariable("FENNERIX_API_URL", m_apiURL.Replace("/v1", "/newer/v1"));
				var closed = false;
				// Shown without an owner; the callback records the result and ends the wait.
				new CheckUpdateForm().ShowDialog(null, value => { result = value; closed = true; });
				Assert.True(ProgramRun.WaitFor(() => closed), "check not finished");
			}, m_home);
			Assert.Equal(DialogResult.OK, result);
			// An OK result opened the download page, which the opener log records.
			Assert.Contains("download-win.html", Opened());
		}

		/// <summary>
		/// Writes an account's history, a licence and the settings to disk, then checks that
		/// PrepareUninstall removes the settings file and empties the licence and history folders.
		/// </summary>
		[Fact]
		public void PrepareUninstallRemovesSettingsLicenseInitializeInfoAndHistory()
		{
			ProgramRun.Run(application => {
				application.Add(new AmazonS3CompatibleAccount(Guid.NewGuid().ToString()) { AccountName = "reset", EndPoint = "http://127.0.0.1:1" });
				ProgramRun.Field<License>(application, "m_license").Store("TEST-0000-0000-0000");
				application.Append(application.Accounts()[0], new[] { new BriveliaNotify(true, null, "", BriveliaNotifyNS.Action.Put, "/b/f", DateTimeOffset.Now, new BriveliaNotifyNS.Message("en", "ja"), null) });
				application.Config.Save();
				ProgramRun.Field<HistoryStore>(application, "m_historyStore").Save();

				application.PrepareUninstall();

				// The licence folder holds the licence and the initialize info.
				Assert.False(File.Exists(System.IO.Path.Combine(SystemInfos.ApplicationDataDirectory(), "config.xml")));
				Assert.Empty(Directory.GetFiles(SystemInfos.LicenseFileDirectory()));
				Assert.Empty(Directory.GetFiles(SystemInfos.HistoryFileDirectory(null)));
			}, m_home);
		}

		/// <summary>
		/// Empty when the variable is unset or the log does not exist yet, so Contains checks fail
		/// instead of throwing.
		/// </summary>
		static string Opened()
		{
			var log = Environment.GetEnvironmentVariable("FENNERIX_OPENED_LOG");
			return log != null && File.Exists(log) ? File.ReadAllText(log) : "";
		}
	}
}
