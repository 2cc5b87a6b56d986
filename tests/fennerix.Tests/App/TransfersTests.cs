/*
 * Checks uploads, downloads, copies and moves made by storage windows: each test makes its buckets
 * and objects on the server with ProgramRun.S3 and its local files with Local, runs the windows
 * inside ProgramRun.Run, queues requests the way the window's commands, paste or drag do, and
 * waits with WaitForQueue for the queue's end state. Once Run returns, the keys and bytes on the
 * server or on disk are compared with what was sent. The temporary folder is made per test
 * instance and removed in Dispose. One test routes a window's account through a local TCP relay
 * (Pipe) that holds every POST for a while.
 */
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
		/// <summary>
		/// xUnit makes a new instance for every test, so each test gets its own folder, created as
		/// the instance is.
		/// </summary>
		readonly string m_folder = Directory.CreateDirectory(System.IO.Path.Combine(System.IO.Path.GetTempPath(), "fennerix-transfers-" + Guid.NewGuid().ToString("N"))).FullName;

		public void Dispose()
		{
			// Errors while deleting are ignored so cleanup never fails a test that passed.
			try { Directory.Delete(m_folder, true); } catch (Exception) { }
		}

		[Fact]
		public void LocalFilesAndFoldersAreUploaded_AMovedFolderLeavesTheDisk()
		{
			var bucket = ProgramRun.UniqueName("up");
			ProgramRun.S3("PUT", "/" + bucket);
			// 300000 random bytes are more than one small read or write, so the uploaded content
			// is compared byte for byte.
			var data = ProgramRun.RandomBytes(300000);
			var file = Local("a.bin", data);
			var empty = Local("empty.txt", new byte[0]);
			// The directory of sub/b.txt, not the file, is handed on below, so the folder and its
			// file are uploaded.
			var folder = Local("sub/b.txt", new byte[] { 1, 2, 3 });
			var moved = Local("gone/c.txt", new byte[] { 4 });
			ProgramRun.Run(application => {
				var form = ProgramRun.OpenForm(application, "uploads");
				ProgramRun.Activate(form, bucket);
				// As Upload hands on the files chosen in its dialog, and a drop the files and folders.
				form.Copy(LocalFileStorageItem.ToStoragePath(new[] { file, empty, System.IO.Path.GetDirectoryName(folder) }), ProgramRun.Current(form));
				// The queue must reach Completed before the next request is made, so the move
				// below runs on its own.
				ProgramRun.WaitForQueue(form, StorageRequestState.Completed);
				// Moving the folder gone uploads it and then deletes it from disk.
				form.Move(LocalFileStorageItem.ToStoragePath(new[] { System.IO.Path.GetDirectoryName(moved) }), ProgramRun.Current(form));
				ProgramRun.WaitForQueue(form, StorageRequestState.Completed);
			});
			// Uploaded folders appear as keys ending in "/" next to their files, and the keys are
			// compared in sorted order.
			Assert.Equal(new[] { "a.bin", "empty.txt", "gone/", "gone/c.txt", "sub/", "sub/b.txt" }, ProgramRun.ObjectKeys(bucket));
			Assert.Equal(data, ProgramRun.Get(bucket + "/a.bin"));
			// The zero-length file becomes an empty object.
			Assert.Empty(ProgramRun.Get(bucket + "/empty.txt"));
			Assert.Equal(new byte[] { 1, 2, 3 }, ProgramRun.Get(bucket + "/sub/b.txt"));
			// Only the moved folder leaves the disk; the copied files stay.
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
				// Every row of the bucket, d.bin and the folder with e.txt, is downloaded into the
				// test folder.
				ProgramRun.WaitForQueue(form, StorageRequestState.Completed);
				// As Download does once its save dialog names the file.
				var file = ProgramRun.Rows(form).Single(item => item.Name == "d.bin");
				// The request writes d.bin under the name "saved.bin" inside the test folder, the
				// name a save dialog would return.
				var request = new SingleFileStorageCopyRequest(file, LocalFileStorageItem.ToStoragePath(m_folder), form, "saved.bin", form, true, false, true);
				// Appending to the window's queue runs the request as the window's own commands
				// do.
				ProgramRun.Field<StorageRequestQueue>(form, "m_storageRequestQueue").Append(request);
				ProgramRun.WaitForQueue(form, StorageRequestState.Completed);
				// The histories are read while the application still runs, after both downloads
				// finished.
				histories = application.Histories();
			});
			Assert.Equal(data, File.ReadAllBytes(System.IO.Path.Combine(m_folder, "d.bin")));
			Assert.Equal(data, File.ReadAllBytes(System.IO.Path.Combine(m_folder, "saved.bin")));
			Assert.Equal(new byte[] { 7, 8 }, File.ReadAllBytes(System.IO.Path.Combine(m_folder, "folder", "e.txt")));
			// Only download entries count; their local paths are sorted so the three files compare
			// in a fixed order: d.bin, folder/e.txt, saved.bin.
			var downloaded = histories.Where(item => item.Action == HistoryNS.Action.Download).Select(item => item.LocalPath).OrderBy(item => item);
			Assert.Equal(new[] { "d.bin", "folder/e.txt", "saved.bin" }.Select(item => System.IO.Path.Combine(m_folder, item)), downloaded);
		}

		[Fact]
		public void SeveralItemsAreDownloadedIntoTheFolderThePickerAnswers()
		{
			var bucket = ProgramRun.UniqueName("pick");
			var data = ProgramRun.RandomBytes(100000);
			ProgramRun.S3("PUT", "/" + bucket);
			ProgramRun.S3("PUT", "/" + bucket + "/f.bin", data);
			ProgramRun.S3("PUT", "/" + bucket + "/folder/");
			ProgramRun.S3("PUT", "/" + bucket + "/folder/g.txt", new byte[] { 5, 6 });
			// The folder the shell folder picker's stand-in answers, chosen in the list of its parent,
			// the folder the dialog browses.
			var picked = Directory.CreateDirectory(System.IO.Path.Combine(m_folder, "picked")).FullName;
			// The variable names the folder the picker returns; it is cleared in finally so no
			// later test sees it.
			Environment.SetEnvironmentVariable("FENNERIX_PICK_FOLDER", picked);
			try {
				ProgramRun.Run(application => {
					var form = ProgramRun.OpenForm(application, "picked");
					ProgramRun.Activate(form, bucket);
					ProgramRun.Field<StorageListView>(form, "listView").SelectAll();
					// The parameterless non-public Download is the one that asks the folder picker
					// before queueing the selected rows.
					typeof(StorageForm).GetMethod("Download", BindingFlags.Instance | BindingFlags.NonPublic, null, Type.EmptyTypes, null).Invoke(form, null);
					ProgramRun.WaitForQueue(form, StorageRequestState.Completed);
				});
			} finally {
				Environment.SetEnvironmentVariable("FENNERIX_PICK_FOLDER", null);
			}
			Assert.Equal(data, File.ReadAllBytes(System.IO.Path.Combine(picked, "f.bin")));
			// The picked folder receives the folder row as a subfolder, with its file inside.
			Assert.Equal(new byte[] { 5, 6 }, File.ReadAllBytes(System.IO.Path.Combine(picked, "folder", "g.txt")));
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
				// The path built from the source row is what a paste hands on; false asks for a
				// copy, so the source keeps the object.
				toForm.CopyOrMove(new[] { InternalStoragePath.Build(copied) }, ProgramRun.Current(toForm), false);
				ProgramRun.WaitForQueue(toForm, StorageRequestState.Completed);
				// The rows stay selected in the source window, as after a cut, while the moved one goes.
				ProgramRun.Field<StorageListView>(fromForm, "listView").SelectAll();
				// true asks for a move, so the source object is deleted once it is stored in the
				// target bucket.
				toForm.CopyOrMove(new[] { InternalStoragePath.Build(moved) }, ProgramRun.Current(toForm), true);
				ProgramRun.WaitForQueue(toForm, StorageRequestState.Completed);
			});
			// The source bucket keeps only the copied object; the moved one is now in the target
			// with its byte.
			Assert.Equal(new[] { "copied.txt" }, ProgramRun.ObjectKeys(from));
			Assert.Equal(new[] { "copied.txt", "moved.txt" }, ProgramRun.ObjectKeys(to));
			Assert.Equal(new byte[] { 2 }, ProgramRun.Get(to + "/moved.txt"));
		}

		/// <summary>
		/// A file dragged from one storage window onto a folder row of another is copied into that
		/// folder, through the toolkit's own drag loop: inside it the pointer moves onto the row,
		/// and the source lets go once, when the target has answered.
		/// </summary>
		[Fact]
		public void FileDraggedOntoAFolderRowOfAnotherAccountIsCopiedIntoIt()
		{
			var from = ProgramRun.UniqueName("dragfrom");
			var to = ProgramRun.UniqueName("dragto");
			ProgramRun.S3("PUT", "/" + from);
			ProgramRun.S3("PUT", "/" + to);
			ProgramRun.S3("PUT", "/" + from + "/dragged.txt", new byte[] { 3 });
			ProgramRun.S3("PUT", "/" + to + "/inner/");
			ProgramRun.Run(application => {
				var fromForm = ProgramRun.OpenForm(application, "drag-from");
				var toForm = ProgramRun.OpenForm(application, "drag-to");
				ProgramRun.Activate(fromForm, from);
				ProgramRun.Activate(toForm, to);
				var source = ProgramRun.Field<StorageListView>(fromForm, "listView");
				var target = ProgramRun.Field<StorageListView>(toForm, "listView");
				// Row 0 is dragged.txt, the only object in the source bucket.
				source.SetSelection(new List<int> { 0 });
				// The point lies 20 pixels right and 5 down inside the first target row, the
				// folder inner, in screen coordinates.
				var row = target.PointToScreen(target.GetItemRect(0).Location + new System.Drawing.Size(20, 5));
				// BeginInvoke queues the cursor move, so it runs only when the drag's message loop
				// next handles messages.
				source.BeginInvoke(new Action(() => Cursor.Position = row));
				var letGo = DragAction.Drop;
				// The first query gets Drop and every later one Continue, so the source asks to
				// drop exactly once.
				source.QueryContinueDrag += (sender, e) => { e.Action = letGo; letGo = DragAction.Continue; };
				// OnItemDrag is non-public; invoking it acts as a left-button drag started on the
				// selected row.
				typeof(StorageListView).GetMethod("OnItemDrag", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(source, new object[] { new ItemDragEventArgs(MouseButtons.Left) });
				ProgramRun.WaitForQueue(toForm, StorageRequestState.Completed);
			});
			Assert.Equal(new[] { "dragged.txt" }, ProgramRun.ObjectKeys(from));
			// The file lands inside inner, and the source keeps its object because a drag between
			// accounts copies.
			Assert.Equal(new[] { "inner/", "inner/dragged.txt" }, ProgramRun.ObjectKeys(to));
			Assert.Equal(new byte[] { 3 }, ProgramRun.Get(to + "/inner/dragged.txt"));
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
				// Abort on the question for f1 ends the request as canceled and leaves the
				// server's f1.txt alone.
				ProgramRun.Field<Button>(ProgramRun.WaitForForm<ConfirmOverwriteForm>(), "abortButton").PerformClick();
				ProgramRun.WaitForQueue(form, StorageRequestState.Canceled);

				// Both local files collide with existing keys, so the question comes up for the
				// first one.
				form.Copy(LocalFileStorageItem.ToStoragePath(new[] { f1, f2 }), ProgramRun.Current(form));
				var confirm = ProgramRun.WaitForForm<ConfirmOverwriteForm>();
				// With the do-not-confirm box checked, overwrite is applied to f2 as well, without
				// asking again.
				ProgramRun.Field<CheckBox>(confirm, "doNotConfirmCheckBox").Checked = true;
				ProgramRun.Field<Button>(confirm, "overwriteButton").PerformClick();
				var queue = ProgramRun.Field<StorageRequestQueue>(form, "m_storageRequestQueue");
				// The assertion inside the predicate fails if a second question opens at any poll;
				// the request is queue[1], after the canceled one at queue[0].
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
				// The queue button shows the queue panel, where the cancel button sits.
				ProgramRun.Field<ToolStripButton>(form, "queueToolStripButton").PerformClick();
				ProgramRun.Field<Button>(form, "queueCancelButton").PerformClick();
				ProgramRun.WaitForQueue(form, StorageRequestState.Canceled);
				// Canceling the request must also close its open question.
				Assert.True(confirm.IsDisposed);
			});
			// The server still holds the original byte, since the question was never answered.
			Assert.Equal(new byte[] { 1 }, ProgramRun.Get(bucket + "/f.txt"));
		}

		[Fact]
		public void CopyOfAFileLargerThanTheProxyBufferFinishes()
		{
			var from = ProgramRun.UniqueName("big");
			var to = ProgramRun.UniqueName("bigto");
			// 40 MiB and 5 bytes, so the size is not a whole number of MiB and the last piece is a
			// short one.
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
				// A copy of this size gets a bound of 180 for the queue to complete.
				ProgramRun.WaitForQueue(toForm, StorageRequestState.Completed, 180);
			});
			Assert.Equal(data, ProgramRun.Get(to + "/big.bin"));
		}

		/// <summary>
		/// The download writes into the copy's stream on a thread of its own: a target slow to
		/// start its multipart upload (behind a proxy that holds each POST) while the source fills
		/// the stream's buffer still gets the file, and the window is not frozen.
		/// </summary>
		[Fact]
		public void CopyToATargetSlowToStartItsUploadFinishes()
		{
			var from = ProgramRun.UniqueName("fast");
			var to = ProgramRun.UniqueName("slow");
			// 40 MiB means the source can fill the copy's buffer long before the target's upload
			// starts.
			var data = ProgramRun.RandomBytes(40 * 1024 * 1024);
			ProgramRun.S3("PUT", "/" + from);
			ProgramRun.S3("PUT", "/" + to);
			ProgramRun.S3("PUT", "/" + from + "/big.bin", data);
			// The relay listens on a free loopback port and forwards each connection to the S3
			// server.
			var proxy = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
			proxy.Start();
			new Thread(() => {
				try {
					// The loop ends when proxy.Stop makes AcceptTcpClient throw, which the catch
					// takes.
					while (true) {
						var client = proxy.AcceptTcpClient().GetStream();
						// The server port comes from FENNERIX_S3_PORT, or 80 when it is not set.
						var server = new System.Net.Sockets.TcpClient("127.0.0.1", int.Parse(Environment.GetEnvironmentVariable("FENNERIX_S3_PORT") ?? "80")).GetStream();
						// Only the direction toward the server holds POSTs, 3000 each; answers
						// flow back at once.
						Pipe(client, server, 3000);
						Pipe(server, client, 0);
					}
				} catch (Exception) { }
			}) { IsBackground = true }.Start();
			try {
				ProgramRun.Run(application => {
					var fromForm = ProgramRun.OpenForm(application, "fast");
					// Only the target account goes through the relay; the source reaches the
					// server directly.
					var toForm = ProgramRun.OpenForm(application, "slow", "http://127.0.0.1:" + ((IPEndPoint)proxy.LocalEndpoint).Port);
					ProgramRun.Activate(fromForm, from);
					ProgramRun.Activate(toForm, to);
					toForm.CopyOrMove(new[] { InternalStoragePath.Build(ProgramRun.Rows(fromForm).Single()) }, ProgramRun.Current(toForm), false);
					// The copy must complete within 120 despite every held POST.
					ProgramRun.WaitForQueue(toForm, StorageRequestState.Completed, 120);
				});
			} finally {
				proxy.Stop();
			}
			Assert.Equal(data, ProgramRun.Get(to + "/big.bin"));
		}

		/// <summary>
		/// Passes bytes on until either side closes, holding each piece that starts a POST for
		/// holdMilliseconds.
		/// </summary>
		static void Pipe(Stream from, Stream to, int holdMilliseconds)
		{
			new Thread(() => {
				// Each read takes at most 64 KiB.
				var buffer = new byte[64 * 1024];
				try {
					// A read of 0 means the sender closed its side, which ends the loop.
					for (int n; (n = from.Read(buffer, 0, buffer.Length)) > 0; ) {
						// Only a read whose first five bytes are "POST " is held; Math.Min keeps a
						// read shorter than five bytes in range.
						if (holdMilliseconds != 0 && System.Text.Encoding.ASCII.GetString(buffer, 0, Math.Min(n, 5)) == "POST ") {
							Thread.Sleep(holdMilliseconds);
						}
						to.Write(buffer, 0, n);
					}
				} catch (Exception) { }
				// Closing the target after the source ends or fails passes the end of stream on to
				// the other side.
				to.Close();
			}) { IsBackground = true }.Start();
		}

		/// <summary>
		/// A copy whose source is gone since it was listed fails, not ends as cancelled, and stores
		/// nothing at the target.
		/// </summary>
		[Fact]
		public void CopyOfAVanishedSourceFailsAndStoresNothing()
		{
			var from = ProgramRun.UniqueName("gone");
			var to = ProgramRun.UniqueName("goneto");
			ProgramRun.S3("PUT", "/" + from);
			ProgramRun.S3("PUT", "/" + to);
			ProgramRun.S3("PUT", "/" + from + "/gone.bin", ProgramRun.RandomBytes(5000));
			ProgramRun.Run(application => {
				var fromForm = ProgramRun.OpenForm(application, "gonefrom");
				var toForm = ProgramRun.OpenForm(application, "goneto");
				ProgramRun.Activate(fromForm, from);
				ProgramRun.Activate(toForm, to);
				// The row is taken while the object still exists, and the object is deleted
				// afterwards, so the request starts from a listing that is out of date.
				var gone = ProgramRun.Rows(fromForm).Single();
				ProgramRun.S3("DELETE", "/" + from + "/gone.bin");
				toForm.CopyOrMove(new[] { InternalStoragePath.Build(gone) }, ProgramRun.Current(toForm), false);
				// The request must end as Failed, not as Canceled or Completed.
				ProgramRun.WaitForQueue(toForm, StorageRequestState.Failed);
			});
			// The target bucket holds no key, not even a partial object.
			Assert.Empty(ProgramRun.ObjectKeys(to));
		}

		/// <summary>
		/// Writes a file under this test's folder; "dir/name" makes the folder too.
		/// </summary>
		string Local(string name, byte[] data)
		{
			var path = System.IO.Path.Combine(m_folder, name);
			// Creating the parent directory first lets a name like "sub/b.txt" make its folder.
			Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path));
			File.WriteAllBytes(path, data);
			// The full path is returned so tests can hand it, or its directory, to Copy and Move.
			return path;
		}
	}
}
