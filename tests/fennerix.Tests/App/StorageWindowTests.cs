/*
 * Drives storage windows opened through ProgramRun.Run against the S3 server that ProgramRun.S3
 * reaches: each test first makes its bucket and folder keys with S3 calls, then, inside the Run
 * callback, opens a window per account with OpenForm, walks into folders with Activate, presses
 * toolbar buttons or calls non-public handlers by reflection, and polls with WaitFor wherever the
 * window lists or sends requests in the background. Afterwards the keys are read back from the
 * server with ObjectKeys or ListBuckets, so a test checks both what the window shows and what the
 * server holds. Bucket names come from UniqueName with a prefix per test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;
using static fennerix.Tests.App.ProgramRun;

namespace fennerix.Tests.App
{
	/// <summary>
	/// The storage window on an S3-compatible account of the S3 stand-in, opened through the
	/// program (ProgramRun) and worked the way its buttons, keys and dialogs do.
	/// </summary>
	[Collection("App")]
	public class StorageWindowTests
	{
		[Fact]
		public void OpenUpAndBackShowRows()
		{
			// A folder is a key ending in "/", so "docs/inner/" shows as the folder inner inside
			// the folder docs, and the bucket itself lists docs as its only row.
			var bucket = UniqueName("browse");
			S3("PUT", "/" + bucket);
			S3("PUT", "/" + bucket + "/docs/");
			S3("PUT", "/" + bucket + "/docs/inner/");
			Run(application => {
				var form = OpenForm(application, "browse");
				Assert.Contains(bucket, RowNames(form));

				Activate(form, bucket);
				Assert.Equal(new[] { "docs" }, RowNames(form));
				Activate(form, "docs");
				Assert.Equal(new[] { "inner" }, RowNames(form));

				// Up leaves docs for the bucket, whose only row is docs; Back then returns to the
				// folder left by Up, listing inner again.
				form.UpFolder();
				Assert.Equal(new[] { "docs" }, RowNames(form));

				Field<ToolStripButton>(form, "backToolStripButton").PerformClick();
				Assert.Equal(new[] { "inner" }, RowNames(form));

				// Refreshing the bucket list closes the buckets: Back into one lists it again.
				form.UpFolder();
				// From docs, the first Up reaches the bucket and the second the bucket list, where
				// the refresh is pressed; Back then goes into the bucket again.
				form.UpFolder();
				Field<ToolStripButton>(form, "refreshToolStripButton").PerformClick();
				// WaitFor polls the condition and returns false once its bound runs out, so the
				// message tells which step hung.
				Assert.True(WaitFor(() => RowNames(form).Contains(bucket)), "bucket list not refreshed");
				Field<ToolStripButton>(form, "backToolStripButton").PerformClick();
				Assert.True(WaitFor(() => RowNames(form).SequenceEqual(new[] { "docs" })), "bucket shown empty");

				// A second refresh while the first one still lists, at any point of it, shares its
				// listing.
				for (var gap = 0; gap < 8; gap++) {
					Field<ToolStripButton>(form, "refreshToolStripButton").PerformClick();
					var end = DateTime.UtcNow.AddMilliseconds(gap);
					while (DateTime.UtcNow < end) { System.Windows.Forms.Application.DoEvents(); }
					Field<ToolStripButton>(form, "refreshToolStripButton").PerformClick();
					Assert.True(WaitFor(() => RowNames(form).SequenceEqual(new[] { "docs" }), 10), "folder shown empty after a double refresh");
				}
			});
		}

		[Fact]
		public void AFailedRefreshAlerts()
		{
			// The bucket is made before the window opens so it can be entered, then deleted behind
			// the window's back.
			var bucket = UniqueName("refresh");
			S3("PUT", "/" + bucket);
			Run(application => {
				var form = OpenForm(application, "refresh");
				Activate(form, bucket);
				// With the bucket gone on the server, the refresh of the current folder fails;
				// WaitForForm waits for the alert and closing it ends the test.
				S3("DELETE", "/" + bucket);
				Field<ToolStripButton>(form, "refreshToolStripButton").PerformClick();
				WaitForForm<MessageBoxForm>().Close();
			});
		}

		/// <summary>
		/// F5 and Alt+Up, like the Refresh button that is disabled then, do nothing while the
		/// account still connects (to a server that never answers here).
		/// </summary>
		[Fact]
		public void RefreshAndUpKeysWaitForTheConnection()
		{
			// Port 0 takes a free loopback port; the listener never accepts or reads, so a request
			// to it gets no answer and the account stays connecting.
			var server = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
			server.Start();
			try {
				Run(application => {
					// The account is built here, not through OpenForm, because its endpoint must
					// be the silent listener's port.
					var account = new AmazonS3CompatibleAccount(Guid.NewGuid().ToString()) { AccountName = "silent", EndPoint = "http://127.0.0.1:" + ((System.Net.IPEndPoint)server.LocalEndpoint).Port, AccessKey = "testing", EncodedSecretAccessKey = EncodeDecodePassword.Encode("testing") };
					application.Add(account);
					application.Open(account, null, true, null);
					var form = WaitForForm<StorageForm>();
					foreach (var key in new[] { Keys.F5, Keys.Alt | Keys.Up }) {
						// ProcessCmdKey is non-public on the form, so it is invoked by reflection
						// with an empty Message and the key data, F5 first and then Alt plus Up as
						// one combined value.
						typeof(StorageForm).GetMethod("ProcessCmdKey", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(form, new object[] { new Message(), key });
					}
					// Current stays null: neither key loaded or moved to a folder while the
					// connection was pending.
					Assert.Null(Current(form));
				});
			}
			finally {
				// Stopping in finally frees the port even when Run fails.
				server.Stop();
			}
		}

		[Fact]
		public void AnEnumerationPendingOnAccountSwitchDoesNotMoveTheNewAccount()
		{
			var bucket = UniqueName("switch");
			S3("PUT", "/" + bucket);
			Run(application => {
				var form = OpenForm(application, "left");
				// The second window is opened only for its account, which gives the first window
				// another entry to switch to.
				var other = OpenForm(application, "switched to").Account;
				// Activating the bucket row starts its listing, which is still pending when the
				// account is switched.
				form.Activate(Field<StorageListView>(form, "listView"), Rows(form).Single(row => row.Name == bucket));
				var combo = Field<ToolStripComboBox>(form, "accountToolStripComboBox");
				// The combo index is looked up in m_accounts, so the test relies on the combo
				// holding the accounts in that list's order.
				combo.SelectedIndex = Field<List<Account>>(form, "m_accounts").FindIndex(item => item.ID == other.ID);
				// The condition never holds, so this only lets the whole bound pass, time for a
				// late end of the bucket's listing to arrive.
				WaitFor(() => false, 2);
				Assert.Same(other, form.Account);
				Assert.Same(application.RootStorageItem(other), Current(form));
				// No progress control is left from the abandoned listing.
				Assert.Null(Field<ProgressControl>(form, "m_progress"));
			});
		}

		[Fact]
		public void AnInitialPathPendingOnAccountSwitchDoesNotMoveTheNextAccount()
		{
			var bucket = UniqueName("initial");
			S3("PUT", "/" + bucket);
			Run(application => {
				var form = OpenForm(application, "back");
				var first = form.Account;
				var other = (AmazonS3CompatibleAccount)OpenForm(application, "initial path").Account;
				// The other account opens at the bucket, which starts a move there as soon as it
				// is chosen.
				other.InitialPath = bucket;
				var combo = Field<ToolStripComboBox>(form, "accountToolStripComboBox");
				var accounts = Field<List<Account>>(form, "m_accounts");
				combo.SelectedIndex = accounts.FindIndex(item => item.ID == other.ID);
				// Switching straight back to the first account leaves the other account's initial
				// path pending; after the wait the window must still show the first account's
				// root, not the bucket.
				combo.SelectedIndex = accounts.FindIndex(item => item.ID == first.ID);
				WaitFor(() => false, 2);
				Assert.Same(first, form.Account);
				Assert.Same(application.RootStorageItem(first), Current(form));
			});
		}

		[Fact]
		public void AClosedWindowNoLongerListensToItsFolder()
		{
			Run(application => {
				var form = OpenForm(application, "closed");
				var root = (AmazonS3StorageRootItem)Current(form);
				var listView = Field<StorageListView>(form, "listView");
				// While the window is open, its list view is registered with the root folder it
				// shows.
				Assert.Contains(listView, root.listeners);
				form.Close();
				// Close disposes the window asynchronously here, so the test waits for IsDisposed
				// before checking the listener list.
				Assert.True(WaitFor(() => form.IsDisposed), "window not closed");
				Assert.DoesNotContain(listView, root.listeners);
			});
		}

		[Fact]
		public void DraggingTheQueueButtonsResizesTheQueue()
		{
			Run(application => {
				var form = OpenForm(application, "drag");
				Field<ToolStripButton>(form, "queueToolStripButton").PerformClick();
				var panel = Field<QueueButtonPanel>(form, "queueButtonPanel");
				var height = form.GetQueueHeight(panel);
				// The drag starts at y 20 and ends at y -30, 50 pixels upward, so the queue grows
				// by 20 - (-30) = 50.
				Mouse(panel, "OnMouseDown", 20);
				Mouse(panel, "OnMouseMove", -30);
				Mouse(panel, "OnMouseUp", -30);
				Assert.Equal(height + 50, form.GetQueueHeight(panel));
			});
		}

		[Fact]
		public void FolderIsCreatedRenamedAndDeleted()
		{
			var bucket = UniqueName("folder");
			S3("PUT", "/" + bucket);
			S3("PUT", "/" + bucket + "/middle/");
			Run(application => {
				var form = OpenForm(application, "folder");
				Activate(form, bucket);

				// Inside a bucket the new-folder button makes a folder; at the bucket list the
				// same button makes a bucket.
				Field<ToolStripButton>(form, "newFolderToolStripButton").PerformClick();
				var createForm = WaitForForm<CreateFolderForm>();
				Field<TextBox>(createForm, "folderNameTextBox").Text = "made";
				Field<Button>(createForm, "okButton").PerformClick();
				Assert.True(WaitFor(() => createForm.IsDisposed && RowNames(form).Contains("made")), "folder not created");
				// The new folder is stored as the key "made/" beside the existing "middle/".
				Assert.Equal(new[] { "made/", "middle/" }, ObjectKeys(bucket));

				Select(form, "made");
				// Rename is non-public and takes no arguments; Call invokes it by reflection on
				// the selected row.
				Call(form, "Rename");
				var renameForm = WaitForForm<RenameForm>();
				Field<TextBox>(renameForm, "newNameTextBox").Text = "renamed";
				Field<Button>(renameForm, "okButton").PerformClick();
				// Renaming replaces "made/" with "renamed/", and the rows sort by name to middle,
				// renamed.
				Assert.True(WaitFor(() => renameForm.IsDisposed && RowNames(form).SequenceEqual(new[] { "middle", "renamed" })), "folder not renamed");
				Assert.Equal(new[] { "middle/", "renamed/" }, ObjectKeys(bucket));

				// The renamed folder sorts after "middle" and stays the selected one.
				form.Delete(Field<StorageListView>(form, "listView").TargetStorageItems());
				// Delete took the list view's target items, the renamed folder that stayed
				// selected, so only middle is left.
				Assert.True(WaitFor(() => RowNames(form).SequenceEqual(new[] { "middle" })), "folder not deleted");
				Assert.Equal(new[] { "middle/" }, ObjectKeys(bucket));
			});
		}

		[Fact]
		public void RenameToAnExistingNameAlertsAndKeepsBoth()
		{
			var bucket = UniqueName("dupe");
			S3("PUT", "/" + bucket);
			S3("PUT", "/" + bucket + "/first/");
			S3("PUT", "/" + bucket + "/second/");
			Run(application => {
				var form = OpenForm(application, "dupe");
				Activate(form, bucket);
				Select(form, "first");
				// The rename of first to the name of the existing folder second must be refused by
				// the request.
				Call(form, "Rename");
				var renameForm = WaitForForm<RenameForm>();
				Field<TextBox>(renameForm, "newNameTextBox").Text = "second";
				var okButton = Field<Button>(renameForm, "okButton");
				okButton.PerformClick();
				// The refused rename raises an alert; closing it lets the request end.
				WaitForForm<MessageBoxForm>().Close();
				// The form stays open for another name once the refused request has ended.
				Assert.True(WaitFor(() => okButton.Enabled), "rename still running");
				Assert.False(renameForm.IsDisposed);
				// Neither folder key changed on the server.
				Assert.Equal(new[] { "first/", "second/" }, ObjectKeys(bucket));
				// The rename form stays open after a refusal, so the test closes it itself.
				renameForm.Close();
			});
		}

		[Fact]
		public void BucketIsCreatedAndDeleted()
		{
			var bucket = UniqueName("bucket");
			Run(application => {
				var form = OpenForm(application, "bucket");
				// At the bucket list, the folder name typed becomes a new bucket.
				Field<ToolStripButton>(form, "newFolderToolStripButton").PerformClick();
				var createForm = WaitForForm<CreateFolderForm>();
				Field<TextBox>(createForm, "folderNameTextBox").Text = bucket;
				Field<Button>(createForm, "okButton").PerformClick();
				Assert.True(WaitFor(() => createForm.IsDisposed && RowNames(form).Contains(bucket)), "bucket not created");
				// GET "/" returns the bucket list as XML, where each bucket appears in a Name
				// element.
				Assert.Contains("<Name>" + bucket + "</Name>", ListBuckets());

				// Delete gets the bucket's row, picked by name from the bucket list.
				form.Delete(Rows(form).Where(item => item.Name == bucket).ToList());
				Assert.True(WaitFor(() => !RowNames(form).Contains(bucket)), "bucket not deleted");
				Assert.DoesNotContain("<Name>" + bucket + "</Name>", ListBuckets());
			});
		}

		[Fact]
		public void PermissionSetToPublicReadsBackAsPublic()
		{
			var bucket = UniqueName("acl");
			S3("PUT", "/" + bucket);
			S3("PUT", "/" + bucket + "/shared/");
			Run(application => {
				var form = OpenForm(application, "acl");
				Activate(form, bucket);
				Select(form, "shared");
				Field<ToolStripButton>(form, "fileInformationToolStripButton").PerformClick();
				var infoForm = WaitForForm<FileInformationForm>();
				var applyButton = Field<Button>(infoForm, "aclApplyButton");
				// The apply button is enabled only once the object's permission has been read,
				// which starts as private.
				Assert.True(WaitFor(() => applyButton.Enabled), "permission not read");
				Assert.True(Field<RadioButton>(infoForm, "aclPrivateRadioButton").Checked);

				Field<RadioButton>(infoForm, "aclPublicRadioButton").Checked = true;
				applyButton.PerformClick();
				Assert.True(WaitFor(() => applyButton.Enabled), "permission not set");
				infoForm.Close();
				// Reading the key's "?acl" returns its access control list; the AllUsers group URI
				// is the grantee S3 uses for public access.
				Assert.Contains("http://acs.amazonaws.com/groups/global/AllUsers", System.Text.Encoding.UTF8.GetString(S3("GET", "/" + bucket + "/shared/?acl")));

				// A new information window reads the permission back from the stand-in.
				Field<ToolStripButton>(form, "fileInformationToolStripButton").PerformClick();
				infoForm = WaitForForm<FileInformationForm>();
				applyButton = Field<Button>(infoForm, "aclApplyButton");
				// The new window reads the permission from the server, so the public radio button
				// reflects what was stored, not the previous window's state.
				Assert.True(WaitFor(() => applyButton.Enabled), "permission not read again");
				Assert.True(Field<RadioButton>(infoForm, "aclPublicRadioButton").Checked);

				// Applying public again to the public object keeps it public.
				applyButton.PerformClick();
				// Applying an unchanged public permission must also finish and leave AllUsers
				// granted.
				Assert.True(WaitFor(() => applyButton.Enabled), "permission not set again");
				infoForm.Close();
				Assert.Contains("http://acs.amazonaws.com/groups/global/AllUsers", System.Text.Encoding.UTF8.GetString(S3("GET", "/" + bucket + "/shared/?acl")));
			});
		}

		[Fact]
		public void CancelMarksTheWaitingRequestCanceledAndClearRemovesFinished()
		{
			var bucket = UniqueName("cancel");
			S3("PUT", "/" + bucket);
			foreach (var name in new[] { "one", "two", "three" }) {
				// Each folder key is a separate object, so each Delete below makes a separate
				// request.
				S3("PUT", "/" + bucket + "/" + name + "/");
			}
			Run(application => {
				var form = OpenForm(application, "cancel");
				Activate(form, bucket);
				var queue = Field<StorageRequestQueue>(form, "m_storageRequestQueue");
				var requestQueueListView = Field<RequestQueueListView>(form, "requestQueueListView");
				Field<ToolStripButton>(form, "queueToolStripButton").PerformClick();

				// Two requests run at a time, so the third waits.
				foreach (var name in new[] { "one", "two", "three" }) {
					// Each Delete appends one request to the window's queue, in the order of the
					// names.
					form.Delete(Rows(form).Where(item => item.Name == name).ToList());
				}
				// queue[2] is the third request, for three; with two requests running it must
				// still be waiting.
				var waiting = queue[2];
				Assert.Equal(StorageRequestState.Waiting, queue.State(waiting));
				Assert.Equal(3, requestQueueListView.VirtualListSize);

				Field<Button>(form, "queueCancelButton").PerformClick();
				// Cancel marks the waiting request canceled at once.
				Assert.Equal(StorageRequestState.Canceled, queue.State(waiting));
				// The running requests are left to end; the canceled one must not start
				// afterwards, so three/ is still on the server.
				Assert.True(WaitFor(() => queue.All(request => queue.State(request) != StorageRequestState.Processing)), "requests still running");
				Assert.Equal(StorageRequestState.Canceled, queue.State(waiting));
				Assert.Contains("three/", ObjectKeys(bucket));

				Field<Button>(form, "queueClearButton").PerformClick();
				Assert.Equal(0, queue.Count);
				// Clear removes the finished and canceled requests, and the queue list's virtual
				// size follows to 0.
				Assert.Equal(0, requestQueueListView.VirtualListSize);
			});
		}

		[Fact]
		public void SortingPutsFoldersFirstAndAColumnClickReverses()
		{
			var bucket = UniqueName("sort");
			S3("PUT", "/" + bucket);
			S3("PUT", "/" + bucket + "/m/");
			S3("PUT", "/" + bucket + "/b/");
			// z.txt holds 3 bytes and a.txt 10, so sorting by size orders them opposite to sorting
			// by name.
			S3("PUT", "/" + bucket + "/z.txt", new byte[3]);
			S3("PUT", "/" + bucket + "/a.txt", new byte[10]);
			Run(application => {
				var form = OpenForm(application, "sort");
				Activate(form, bucket);
				var listView = Field<StorageListView>(form, "listView");

				listView.SortOrder(StorageViewSortOrder.Name);
				// By name, folders come first (b, m) and then files (a.txt, z.txt).
				Assert.Equal(new[] { "b", "m", "a.txt", "z.txt" }, RowNames(form));
				// Clicking the active column reverses the order, folders included.
				ClickColumn(listView, 0);
				// Column 0 is the active column, so the click reverses every row: files by name
				// descending, then folders descending.
				Assert.Equal(new[] { "z.txt", "a.txt", "m", "b" }, RowNames(form));

				// Folders have no size and come first when ascending.
				listView.SortOrder(StorageViewSortOrder.Size);
				// Ascending by size, the two folders take the first places and the files follow as
				// 3 bytes (z.txt) then 10 bytes (a.txt).
				Assert.Equal(new[] { "z.txt", "a.txt" }, RowNames(form).Skip(2));
				// Column 2 is the size column here; clicking it reverses, so the 10-byte a.txt
				// comes first and the folders go last.
				ClickColumn(listView, 2);
				Assert.Equal(new[] { "a.txt", "z.txt" }, RowNames(form).Take(2));
			});
		}

		[Fact]
		public void TheSmallIconViewKeepsRowsNarrowerThanTheView()
		{
			var bucket = UniqueName("icons");
			S3("PUT", "/" + bucket);
			S3("PUT", "/" + bucket + "/a/");
			S3("PUT", "/" + bucket + "/b/");
			Run(application => {
				var form = OpenForm(application, "icons");
				Activate(form, bucket);
				var listView = Field<StorageListView>(form, "listView");
				// Switching to small icons relays the rows; the first row's width must stay below
				// the view's client width.
				listView.View = View.SmallIcon;
				// A row wider than the view would leave one row per line and the rest out of sight.
				Assert.True(listView.GetItemRect(0).Width < listView.ClientSize.Width);
			});
		}

		static string[] RowNames(StorageForm form)
		{
			// Names come in the order Rows gives, which the assertions take as the order shown in
			// the list.
			return Rows(form).Select(item => item.Name).ToArray();
		}

		/// <summary>
		/// Selects one row, as a click does.
		/// </summary>
		static void Select(StorageForm form, string name)
		{
			// The row's position in Rows is used as the list view index, so a name that is not
			// listed gives -1.
			Field<StorageListView>(form, "listView").SetSelection(new List<int> { Array.FindIndex(Rows(form), row => row.Name == name) });
		}

		static void ClickColumn(StorageListView listView, int column)
		{
			// OnColumnClick is non-public; invoking it with the column index acts as a click on
			// that header.
			typeof(StorageListView).GetMethod("OnColumnClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(listView, new object[] { new ColumnClickEventArgs(column) });
		}

		static void Mouse(Control control, string name, int y)
		{
			// The event is a single left-button press at x 10 and the given y, with no wheel
			// movement.
			control.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(control, new object[] { new MouseEventArgs(MouseButtons.Left, 1, 10, y, 0) });
		}

		static void Call(object target, string name)
		{
			// Type.EmptyTypes picks the parameterless overload, so an overload taking arguments
			// makes no ambiguity.
			target.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic, null, Type.EmptyTypes, null).Invoke(target, null);
		}

		static string ListBuckets()
		{
			// GET "/" lists the account's buckets as XML text.
			return System.Text.Encoding.UTF8.GetString(S3("GET", "/"));
		}
	}
}
