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
	/// Transfers between the local disk (a temporary folder) and S3-compatible accounts of the S3
	/// stand-in, and between two accounts, through the storage window's request queue.
	/// </summary>
	[Collection("App")]
	public class TransfersTests : IDisposable
	{
		readonly string m_folder = Directory.CreateDirectory(System.IO.Path.Combine(System.IO.Path.GetTempPath(), "fennerix-transfers-" + Guid.NewGuid().ToString("N"))).FullName;

		public void Dispose()
		{
			try { Directory.Delete(m_folder, true); } catch (Exception) { }
		}

		[Fact]
		public void LocalFilesAndFoldersAreUploaded_AMovedFolderLeavesTheDisk()
		{
			var bucket = ProgramRun.UniqueName("up");
			ProgramRun.S3("PUT", "/" + bucket);
			var data = ProgramRun.RandomBytes(300000);
			var file = Local("a.bin", data);
			var empty = Local("empty.txt", new byte[0]);
			var folder = Local("sub/b.txt", new byte[] { 1, 2, 3 });
			var moved = Local("gone/c.txt", new byte[] { 4 });
			ProgramRun.Run(application => {
				var form = ProgramRun.OpenForm(application, "uploads");
				ProgramRun.Activate(form, bucket);
				// As Upload hands on the files chosen in its dialog, and a drop the files and folders.
				form.Copy(LocalFileStorageItem.ToStoragePath(new[] { file, empty, System.IO.Path.GetDirectoryName(folder) }), ProgramRun.Current(form));
				ProgramRun.WaitForQueue(form, StorageRequestState.Completed);
				form.Move(LocalFileStorageItem.ToStoragePath(new[] { System.IO.Path.GetDirectoryName(moved) }), ProgramRun.Current(form));
				ProgramRun.WaitForQueue(form, StorageRequestState.Completed);
			});
			Assert.Equal(new[] { "a.bin", "empty.txt", "gone/", "gone/c.txt", "sub/", "sub/b.txt" }, ProgramRun.ObjectKeys(bucket));
			Assert.Equal(data, ProgramRun.Get(bucket + "/a.bin"));
			Assert.Empty(ProgramRun.Get(bucket + "/empty.txt"));
			Assert.Equal(new byte[] { 1, 2, 3 }, ProgramRun.Get(bucket + "/sub/b.txt"));
			Assert.False(Directory.Exists(System.IO.Path.GetDirectoryName(moved)));
		}

		[Fact]
		public void FilesAndFoldersAreDownloaded_AndRecordedInTheHistory()
		{
			var bucket = ProgramRun.UniqueName("down");
			var data = ProgramRun.RandomBytes(200000);
			ProgramRun.S3("PUT", "/" + bucket);
			ProgramRun.S3("PUT", "/" + bucket + "/d.bin", data);
			ProgramRun.S3("PUT", "/" + bucket + "/folder/");
			ProgramRun.S3("PUT", "/" + bucket + "/folder/e.txt", new byte[] { 7, 8 });
			List<History> histories = null;
			ProgramRun.Run(application => {
				var form = ProgramRun.OpenForm(application, "downloads");
				ProgramRun.Activate(form, bucket);
				// As "download to desktop" does, with this test's folder for the desktop.
				form.Download(ProgramRun.Rows(form).ToList(), LocalFileStorageItem.ToStoragePath(m_folder), false);
				ProgramRun.WaitForQueue(form, StorageRequestState.Completed);
				// As Download does once its save dialog names the file.
				var file = ProgramRun.Rows(form).Single(item => item.Name == "d.bin");
				var request = new SingleFileStorageCopyRequest(file, LocalFileStorageItem.ToStoragePath(m_folder), form, "saved.bin", form, true, false, true);
				ProgramRun.Field<StorageRequestQueue>(form, "m_storageRequestQueue").Append(request);
				ProgramRun.WaitForQueue(form, StorageRequestState.Completed);
				histories = application.Histories();
			});
			Assert.Equal(data, File.ReadAllBytes(System.IO.Path.Combine(m_folder, "d.bin")));
			Assert.Equal(data, File.ReadAllBytes(System.IO.Path.Combine(m_folder, "saved.bin")));
			Assert.Equal(new byte[] { 7, 8 }, File.ReadAllBytes(System.IO.Path.Combine(m_folder, "folder", "e.txt")));
			var downloaded = histories.Where(item => item.Action == HistoryNS.Action.Download).Select(item => item.LocalPath).OrderBy(item => item);
			Assert.Equal(new[] { "d.bin", "folder/e.txt", "saved.bin" }.Select(item => System.IO.Path.Combine(m_folder, item)), downloaded);
		}

		[Fact]
		public void ItemsAreCopiedAndMovedBetweenTwoAccounts()
		{
			var from = ProgramRun.UniqueName("from");
			var to = ProgramRun.UniqueName("to");
			ProgramRun.S3("PUT", "/" + from);
			ProgramRun.S3("PUT", "/" + to);
			ProgramRun.S3("PUT", "/" + from + "/copied.txt", new byte[] { 1 });
			ProgramRun.S3("PUT", "/" + from + "/moved.txt", new byte[] { 2 });
			ProgramRun.Run(application => {
				var fromForm = ProgramRun.OpenForm(application, "first");
				var toForm = ProgramRun.OpenForm(application, "second");
				ProgramRun.Activate(fromForm, from);
				ProgramRun.Activate(toForm, to);
				// What a paste in the other window hands on for items copied or cut in this one.
				var copied = ProgramRun.Rows(fromForm).Single(item => item.Name == "copied.txt");
				var moved = ProgramRun.Rows(fromForm).Single(item => item.Name == "moved.txt");
				toForm.CopyOrMove(new[] { InternalStoragePath.Build(copied) }, ProgramRun.Current(toForm), false);
				ProgramRun.WaitForQueue(toForm, StorageRequestState.Completed);
				// The rows stay selected in the source window, as after a cut, while the moved one goes.
				ProgramRun.Field<StorageListView>(fromForm, "listView").SelectAll();
				toForm.CopyOrMove(new[] { InternalStoragePath.Build(moved) }, ProgramRun.Current(toForm), true);
				ProgramRun.WaitForQueue(toForm, StorageRequestState.Completed);
			});
			Assert.Equal(new[] { "copied.txt" }, ProgramRun.ObjectKeys(from));
			Assert.Equal(new[] { "copied.txt", "moved.txt" }, ProgramRun.ObjectKeys(to));
			Assert.Equal(new byte[] { 2 }, ProgramRun.Get(to + "/moved.txt"));
		}

		[Fact]
		public void CopyOverAnExistingNameAsks_SkipKeepsIt_OverwriteForAllReplacesBoth()
		{
			var bucket = ProgramRun.UniqueName("ask");
			ProgramRun.S3("PUT", "/" + bucket);
			ProgramRun.S3("PUT", "/" + bucket + "/f1.txt", new byte[] { 1 });
			ProgramRun.S3("PUT", "/" + bucket + "/f2.txt", new byte[] { 2 });
			var f1 = Local("f1.txt", new byte[] { 11 });
			var f2 = Local("f2.txt", new byte[] { 22 });
			ProgramRun.Run(application => {
				var form = ProgramRun.OpenForm(application, "overwrite");
				ProgramRun.Activate(form, bucket);

				form.Copy(LocalFileStorageItem.ToStoragePath(new[] { f1 }), ProgramRun.Current(form));
				ProgramRun.Field<Button>(ProgramRun.WaitForForm<ConfirmOverwriteForm>(), "abortButton").PerformClick();
				ProgramRun.WaitForQueue(form, StorageRequestState.Canceled);

				form.Copy(LocalFileStorageItem.ToStoragePath(new[] { f1, f2 }), ProgramRun.Current(form));
				var confirm = ProgramRun.WaitForForm<ConfirmOverwriteForm>();
				ProgramRun.Field<CheckBox>(confirm, "doNotConfirmCheckBox").Checked = true;
				ProgramRun.Field<Button>(confirm, "overwriteButton").PerformClick();
				var queue = ProgramRun.Field<StorageRequestQueue>(form, "m_storageRequestQueue");
				Assert.True(ProgramRun.WaitFor(() => {
					Assert.Empty(System.Windows.Forms.Application.OpenForms.OfType<ConfirmOverwriteForm>());
					return queue.State(queue[1]) == StorageRequestState.Completed;
				}), "copy not finished");
			});
			Assert.Equal(new byte[] { 11 }, ProgramRun.Get(bucket + "/f1.txt"));
			Assert.Equal(new byte[] { 22 }, ProgramRun.Get(bucket + "/f2.txt"));
		}

		[Fact]
		public void CancelWhileTheOverwriteQuestionIsOpenEndsTheRequest()
		{
			var bucket = ProgramRun.UniqueName("cancel");
			ProgramRun.S3("PUT", "/" + bucket);
			ProgramRun.S3("PUT", "/" + bucket + "/f.txt", new byte[] { 1 });
			var file = Local("f.txt", new byte[] { 2 });
			ProgramRun.Run(application => {
				var form = ProgramRun.OpenForm(application, "cancel");
				ProgramRun.Activate(form, bucket);
				form.Copy(LocalFileStorageItem.ToStoragePath(new[] { file }), ProgramRun.Current(form));
				var confirm = ProgramRun.WaitForForm<ConfirmOverwriteForm>();
				ProgramRun.Field<ToolStripButton>(form, "queueToolStripButton").PerformClick();
				ProgramRun.Field<Button>(form, "queueCancelButton").PerformClick();
				ProgramRun.WaitForQueue(form, StorageRequestState.Canceled);
				Assert.True(confirm.IsDisposed);
			});
			Assert.Equal(new byte[] { 1 }, ProgramRun.Get(bucket + "/f.txt"));
		}

		[Fact]
		public void CopyOfAFileLargerThanTheProxyBufferFinishes()
		{
			var from = ProgramRun.UniqueName("big");
			var to = ProgramRun.UniqueName("bigto");
			var data = ProgramRun.RandomBytes(40 * 1024 * 1024 + 5);
			ProgramRun.S3("PUT", "/" + from);
			ProgramRun.S3("PUT", "/" + to);
			ProgramRun.S3("PUT", "/" + from + "/big.bin", data);
			ProgramRun.Run(application => {
				var fromForm = ProgramRun.OpenForm(application, "bigfrom");
				var toForm = ProgramRun.OpenForm(application, "bigto");
				ProgramRun.Activate(fromForm, from);
				ProgramRun.Activate(toForm, to);
				var big = ProgramRun.Rows(fromForm).Single();
				toForm.CopyOrMove(new[] { InternalStoragePath.Build(big) }, ProgramRun.Current(toForm), false);
				ProgramRun.WaitForQueue(toForm, StorageRequestState.Completed, 180);
			});
			Assert.Equal(data, ProgramRun.Get(to + "/big.bin"));
		}

		/// <summary>
		/// Writes a file under this test's folder; "dir/name" makes the folder too.
		/// </summary>
		string Local(string name, byte[] data)
		{
			var path = System.IO.Path.Combine(m_folder, name);
			Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path));
			File.WriteAllBytes(path, data);
			return path;
		}
	}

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
		public static StorageForm OpenForm(global::fennerix.Application application, string name)
		{
			var account = new AmazonS3CompatibleAccount(Guid.NewGuid().ToString());
			account.AccountName = name;
			account.EndPoint = EndPoint;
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
