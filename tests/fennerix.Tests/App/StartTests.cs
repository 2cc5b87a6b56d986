using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace fennerix.Tests.App
{
	/// <summary>
	/// Starts the program as Main does (Application, ApplicationForm, Initialize) on a UI thread of
	/// its own, against the API stand-in (FENNERIX_API_URL), each test with an empty settings folder.
	/// </summary>
	[Collection("App")]
	public class StartTests : IDisposable
	{
		readonly string m_home = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "fennerix-start-" + Guid.NewGuid().ToString("N"));
		readonly string m_apiURL = Environment.GetEnvironmentVariable("FENNERIX_API_URL");

		public StartTests()
		{
			// SystemInfos keeps every file under the user's application data folder.
			Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", m_home);
		}

		public void Dispose()
		{
			Environment.SetEnvironmentVariable("FENNERIX_API_URL", m_apiURL);
			try { Directory.Delete(m_home, true); } catch (Exception) { }
		}

		class Start
		{
			public bool Initialized;
			public bool DialogShown;
			public int ListedAccounts;
			public bool AlertClicked;
		}

		[Fact]
		public void FirstStartDownloadsAndSavesTheInitializeInfo_NextStartLoadsIt()
		{
			var first = Run(accept: true);
			Assert.True(first.DialogShown);
			Assert.True(first.Initialized);

			var second = Run(accept: true);
			Assert.False(second.DialogShown);
			Assert.True(second.Initialized);
		}

		/// <summary>
		/// Check for update reads the saved latest version: one of a lower major version is older,
		/// whatever its minor version; a higher minor version of the same major is newer.
		/// </summary>
		[Fact]
		public void SavedLatestVersionIsComparedFieldByField()
		{
			var version = AssemblyVersion.Version.Split('.').Select(int.Parse).ToArray();
			var exists = new List<bool>();
			ProgramRun.Run(application => {
				foreach (var latest in new[] { $"{version[0] - 1}.{version[1] + 1}.0.0", $"{version[0]}.{version[1] + 1}.0.0" })
				{
					var info = new InitializeInfo();
					Assert.True(info.Load());
					var file = ProgramRun.Field<object>(info, "m_initializeInfoFile");
					file.GetType().GetField("lastVersion").SetValue(file, latest);
					exists.Add(info.ExistsNewVersion());
				}
			}, m_home);
			Assert.Equal(new[] { false, true }, exists);
		}

		[Fact]
		public void DeclinedOrFailedDownloadQuits()
		{
			// A history kept from before is left as it is.
			SystemInfos.Initialize();
			var historyPath = System.IO.Path.Combine(SystemInfos.HistoryFileDirectory(null), "history.dat");
			File.WriteAllText(historyPath, "kept");
			var declined = Run(accept: false);
			Assert.True(declined.DialogShown);
			Assert.False(declined.Initialized);
			Assert.Equal("kept", File.ReadAllText(historyPath));

			// The stand-in answers an unknown path with a JSON error.
			Environment.SetEnvironmentVariable("FENNERIX_API_URL", m_apiURL.Replace("/v1", "/missing/v1"));
			// Its alert is clicked for real under a window manager, which makes the modal dialog the
			// active form as a user's desktop does.
			var windowManager = Process.Start("icewm");
			Thread.Sleep(2000);
			Start failed;
			try
			{
				failed = Run(accept: true);
			}
			finally
			{
				windowManager.Kill();
			}
			Assert.True(failed.DialogShown);
			Assert.False(failed.Initialized);

			// Nothing was saved, so the next start asks again.
			Environment.SetEnvironmentVariable("FENNERIX_API_URL", m_apiURL);
			Assert.True(Run(accept: true).DialogShown);
		}

		[Fact]
		public void MainWindowListsTheAccountsOfTheSavedConfig()
		{
			OnUIThread(() => {
				var config = Config.Load();
				foreach (var name in new[] { "first", "second" })
				{
					var account = new AmazonS3CompatibleAccount(Guid.NewGuid().ToString()) { AccountName = name, EndPoint = "http://127.0.0.1:1" };
					config.Accounts.Add(account.ToConfig());
				}
				config.Save();
				return true;
			});

			Assert.Equal(2, Run(accept: true).ListedAccounts);
		}

		[Fact]
		public void StoredLicenseKeyRefusedByTheLicenseServerFallsBackToTheFreeTrial()
		{
			var state = OnUIThread(() => {
				var application = new global::fennerix.Application();
				DispatchQueue.InitializeMainThread();
				var license = new License();
				license.Store("TEST-0000-0000-0000");
				license.Check();
				var deadline = DateTime.Now.AddSeconds(30);
				while (license.State == LicenseState.Licensed && DateTime.Now < deadline)
				{
					System.Windows.Forms.Application.DoEvents();
					Thread.Sleep(20);
				}
				application.Quit();
				return license.State;
			});
			Assert.Equal(LicenseState.Free, state);
		}

		/// <summary>
		/// One start as Main does it. The initialize-info dialog, once it shows the terms, is
		/// accepted or declined; a message box (the failed download's alert) is dismissed with a
		/// click. A start that succeeds is quit again through the application.
		/// </summary>
		Start Run(bool accept)
		{
			return OnUIThread(() => {
				SystemInfos.Initialize();
				var start = new Start();
				var application = new global::fennerix.Application();
				var form = new ApplicationForm();
				DispatchQueue.InitializeMainThread();

				var timer = new System.Windows.Forms.Timer { Interval = 50 };
				timer.Tick += (o, e) => {
					foreach (var f in System.Windows.Forms.Application.OpenForms.Cast<System.Windows.Forms.Form>().ToList())
					{
						if (f is MessageBoxForm && f.Visible && !start.AlertClicked)
						{
							start.AlertClicked = true;
							var button = (Control)f.AcceptButton;
							var point = button.PointToScreen(new System.Drawing.Point(button.Width / 2, button.Height / 2));
							Process.Start("xdotool", $"mousemove {point.X} {point.Y} click 1");
						}
						else if (f is InitializeInfoDownloadForm && f.Visible)
						{
							start.DialogShown = true;
							if (f.Controls.Find("acceptButton", true).First().Enabled)
							{
								((Button)f.Controls.Find(accept ? "acceptButton" : "declineButton", true).First()).PerformClick();
							}
						}
					}
				};
				timer.Start();
				start.Initialized = application.Initialize(form);
				timer.Stop();

				if (start.Initialized)
				{
					start.ListedAccounts = Find<AccountListView>(form).Items.Count;
					application.Quit();
				}
				return start;
			});
		}

		static T Find<T>(Control parent) where T : Control
		{
			foreach (Control child in parent.Controls)
			{
				var found = child as T ?? Find<T>(child);
				if (found != null)
				{
					return found;
				}
			}
			return null;
		}

		static T OnUIThread<T>(Func<T> body)
		{
			T result = default(T);
			Exception error = null;
			var thread = new Thread(() => {
				try
				{
					result = body();
				}
				catch (Exception e)
				{
					error = e;
				}
			});
			thread.IsBackground = true;
			thread.SetApartmentState(ApartmentState.STA);
			thread.Start();
			Assert.True(thread.Join(TimeSpan.FromSeconds(60)), "the start did not finish");
			if (error != null)
			{
				throw new Exception("the start failed", error);
			}
			return result;
		}
	}
}
