using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace fennerix.Tests.App
{
	/// <summary>
	/// One start of the program as Main does it, on a UI thread of its own with a settings folder
	/// of its own: Application, ApplicationForm, the main dispatch queue, the initialize info from
	/// the API stand-in (downloaded beforehand so the start asks nothing) and Initialize; Quit
	/// afterwards. Await continuations return to the UI thread through the main dispatch queue, as
	/// in the program (Mono's own context for that serves only the first UI thread of a process).
	/// Also the S3 stand-in's plain requests to set up and check.
	/// </summary>
	internal static class ProgramRun
	{
		static readonly string EndPoint = "http://127.0.0.1:" + (Environment.GetEnvironmentVariable("FENNERIX_S3_PORT") ?? "80");

		class MainQueueContext : SynchronizationContext
		{
			public override void Post(SendOrPostCallback d, object state)
			{
				DispatchQueue.Main.Async(() => d(state));
			}
		}

		public static void Run(Action<global::fennerix.Application> body, string home = null)
		{
			home = home ?? System.IO.Path.Combine(System.IO.Path.GetTempPath(), "fennerix-run-" + Guid.NewGuid().ToString("N"));
			Exception error = null;
			var autoInstall = WindowsFormsSynchronizationContext.AutoInstall;
			var thread = new Thread(() => {
				try {
					// New windows would put Mono's context back in place of the main queue's.
					WindowsFormsSynchronizationContext.AutoInstall = false;
					Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", home);
					SystemInfos.Initialize();
					var application = new global::fennerix.Application();
					var applicationForm = new ApplicationForm();
					DispatchQueue.InitializeMainThread();
					SynchronizationContext.SetSynchronizationContext(new MainQueueContext());
					var info = new InitializeInfo();
					StorageError downloadError = null;
					var downloaded = false;
					info.Download(true, (storageError, first) => { downloadError = storageError; downloaded = true; });
					Assert.True(WaitFor(() => downloaded), "initialize info not downloaded");
					Assert.Null(downloadError);
					info.Save();
					Assert.True(application.Initialize(applicationForm));
					try {
						body(application);
					} finally {
						application.Quit();
					}
				} catch (Exception e) {
					error = e;
				}
			});
			thread.SetApartmentState(ApartmentState.STA);
			thread.IsBackground = true;
			thread.Start();
			var finished = thread.Join(TimeSpan.FromMinutes(4));
			WindowsFormsSynchronizationContext.AutoInstall = autoInstall;
			Assert.True(finished, "the UI thread is blocked");
			if (error != null) {
				ExceptionDispatchInfo.Capture(error is TargetInvocationException ? error.InnerException : error).Throw();
			}
		}

		/// <summary>
		/// A new account of the S3 stand-in, added and opened as the account list does; returns its
		/// storage window once it shows the root.
		/// </summary>
		public static StorageForm OpenForm(global::fennerix.Application application, string name, string endPoint = null)
		{
			var account = new AmazonS3CompatibleAccount(Guid.NewGuid().ToString());
			account.AccountName = name;
			account.EndPoint = endPoint ?? EndPoint;
			account.AccessKey = "testing";
			account.EncodedSecretAccessKey = EncodeDecodePassword.Encode("testing");
			application.Add(account);
			application.Open(account, null, true, null);
			StorageForm form = null;
			Assert.True(WaitFor(() => {
				form = System.Windows.Forms.Application.OpenForms.OfType<StorageForm>().FirstOrDefault(item => item.Account == account);
				return form != null && application.AccountState(account) == AccountState.Connected && Current(form) != null;
			}), "account not opened");
			return form;
		}

		public static StorageItem Current(StorageForm form)
		{
			return Field<StorageItem>(form, "m_currentStorageItem");
		}

		/// <summary>
		/// Opens a folder shown in the list, as a double-click does.
		/// </summary>
		public static void Activate(StorageForm form, string name)
		{
			var item = Rows(form).Single(row => row.Name == name);
			form.Activate(Field<StorageListView>(form, "listView"), item);
			Assert.True(WaitFor(() => Current(form) == item), "folder not opened: " + name);
		}

		public static StorageItem[] Rows(StorageForm form)
		{
			return Field<StorageItem[]>(Field<StorageListView>(form, "listView"), "m_sortedChildren") ?? new StorageItem[0];
		}

		/// <summary>
		/// Waits until no request of the window's queue is waiting or running, then checks that the
		/// last one ended in the given state.
		/// </summary>
		public static void WaitForQueue(StorageForm form, StorageRequestState state, int seconds = 30)
		{
			var queue = Field<StorageRequestQueue>(form, "m_storageRequestQueue");
			Assert.True(WaitFor(() => queue.All(item => queue.State(item) != StorageRequestState.Waiting && queue.State(item) != StorageRequestState.Processing), seconds), "requests not finished");
			Assert.Equal(state, queue.State(queue[queue.Count - 1]));
		}

		public static T WaitForForm<T>() where T : System.Windows.Forms.Form
		{
			T form = null;
			Assert.True(WaitFor(() => (form = System.Windows.Forms.Application.OpenForms.OfType<T>().FirstOrDefault(item => item.Visible)) != null), typeof(T).Name + " not shown");
			return form;
		}

		/// <summary>
		/// Runs the message loop until condition holds; false once the time is up.
		/// </summary>
		public static bool WaitFor(Func<bool> condition, int seconds = 30)
		{
			var end = DateTime.UtcNow.AddSeconds(seconds);
			while (!condition()) {
				if (end < DateTime.UtcNow) {
					return false;
				}
				System.Windows.Forms.Application.DoEvents();
				Thread.Sleep(10);
			}
			return true;
		}

		public static T Field<T>(object target, string name)
		{
			return (T)target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(target);
		}

		public static string UniqueName(string prefix)
		{
			return prefix + "-" + Guid.NewGuid().ToString("N").Substring(0, 12);
		}

		public static byte[] RandomBytes(int length)
		{
			var data = new byte[length];
			new Random(length).NextBytes(data);
			return data;
		}

		/// <summary>
		/// The bucket's keys, read straight from the stand-in.
		/// </summary>
		public static string[] ObjectKeys(string bucket)
		{
			var xml = System.Text.Encoding.UTF8.GetString(S3("GET", "/" + bucket));
			return System.Text.RegularExpressions.Regex.Matches(xml, "<Key>([^<]*)</Key>").Cast<System.Text.RegularExpressions.Match>().Select(match => match.Groups[1].Value).OrderBy(key => key, StringComparer.Ordinal).ToArray();
		}

		public static byte[] Get(string path)
		{
			return S3("GET", "/" + path);
		}

		public static byte[] S3(string method, string path, byte[] body = null)
		{
			var request = (HttpWebRequest)WebRequest.Create(EndPoint + path);
			request.Method = method;
			request.Timeout = 120000;
			// The stand-in checks no signature, but needs a key to let a private object be read.
			request.Headers["Authorization"] = "AWS testing:unsigned";
			if (method == "PUT") {
				body = body ?? new byte[0];
				request.ContentLength = body.Length;
				using (var stream = request.GetRequestStream()) {
					stream.Write(body, 0, body.Length);
				}
			}
			using (var response = request.GetResponse())
			using (var stream = new MemoryStream()) {
				response.GetResponseStream().CopyTo(stream);
				return stream.ToArray();
			}
		}
	}
}
