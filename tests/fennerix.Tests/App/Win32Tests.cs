using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Runtime.InteropServices.ComTypes;
using Xunit;
using Keys = System.Windows.Forms.Keys;

namespace fennerix.Tests.App
{
	/// <summary>
	/// The Windows binding as the program uses it; here it runs against the native stand-in
	/// (stubs/win32) that fennerix.exe.config maps the Windows libraries to.
	/// </summary>
	[Collection("App")]
	public class Win32Tests
	{
		/// <summary>
		/// Copy puts a StorageItemsDataObject on the OLE clipboard (StorageListView); paste gets the
		/// same object back and finds the internal storage-path format on it.
		/// </summary>
		[Fact]
		public void CopiedDataObjectComesBackFromTheClipboard()
		{
			var dataObject = new StorageItemsDataObject(new List<StorageItem>(), true, false, null);
			try {
				Assert.Equal(Win32.S_OK, Win32.OleSetClipboard(dataObject));
				Assert.Equal(Win32.S_OK, Win32.OleGetClipboard(out IDataObject pasted));
				Assert.Same(dataObject, pasted);
				var format = FormatEtcUtil.Build(StorageItemsDataObject.CF_DND_INTERNAL_STORAGE_PATH, TYMED.TYMED_HGLOBAL);
				Assert.Equal(Win32.S_OK, pasted.QueryGetData(ref format));
			} finally {
				Win32.OleSetClipboard(null);
			}
		}

		/// <summary>
		/// Ctrl+C (and Ctrl+X) in one storage window and Ctrl+V in another queue the copy (and the
		/// move) through the clipboard stand-in; the objects arrive and a cut one leaves its bucket.
		/// </summary>
		[Fact]
		public void CopyAndCutInOneStorageWindowArePastedInAnother()
		{
			var from = ProgramRun.UniqueName("clipfrom");
			var to = ProgramRun.UniqueName("clipto");
			ProgramRun.S3("PUT", "/" + from);
			ProgramRun.S3("PUT", "/" + to);
			ProgramRun.S3("PUT", "/" + from + "/copied.txt", new byte[] { 1 });
			ProgramRun.S3("PUT", "/" + from + "/moved.txt", new byte[] { 2 });
			try {
				ProgramRun.Run(application => {
					var fromForm = ProgramRun.OpenForm(application, "clipboard-from");
					var toForm = ProgramRun.OpenForm(application, "clipboard-to");
					ProgramRun.Activate(fromForm, from);
					ProgramRun.Activate(toForm, to);
					Select(fromForm, "copied.txt");
					Key(fromForm, Keys.Control | Keys.C);
					Key(toForm, Keys.Control | Keys.V);
					ProgramRun.WaitForQueue(toForm, StorageRequestState.Completed);
					Select(fromForm, "moved.txt");
					Key(fromForm, Keys.Control | Keys.X);
					Key(toForm, Keys.Control | Keys.V);
					ProgramRun.WaitForQueue(toForm, StorageRequestState.Completed);
				});
			} finally {
				Win32.OleSetClipboard(null);
			}
			Assert.Equal(new[] { "copied.txt" }, ProgramRun.ObjectKeys(from));
			Assert.Equal(new[] { "copied.txt", "moved.txt" }, ProgramRun.ObjectKeys(to));
			Assert.Equal(new byte[] { 2 }, ProgramRun.Get(to + "/moved.txt"));
		}

		static void Select(StorageForm form, string name)
		{
			ProgramRun.Field<StorageListView>(form, "listView").SetSelection(new List<int> { Array.FindIndex(ProgramRun.Rows(form), row => row.Name == name) });
		}

		static void Key(StorageForm form, Keys keys)
		{
			typeof(StorageForm).GetMethod("ProcessCmdKey", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(form, new object[] { new System.Windows.Forms.Message(), keys });
		}

		/// <summary>
		/// A registered format prints under its registered name; the shell's formats under their
		/// constant names.
		/// </summary>
		[Fact]
		public void RegisteredClipboardFormatNamesRoundTrip()
		{
			var name = "fennerix-test-format-" + Guid.NewGuid();
			var id = ClipboardUtil.Register(name);
			Assert.NotEqual(0, id);
			Assert.Equal(name, ClipboardUtil.FormatString(id));
			Assert.Equal("CF_FILECONTENTS", ClipboardUtil.FormatString(ClipboardUtil.CF_FILECONTENTS));
		}

		/// <summary>
		/// A storage window's rows get their icons from the shell; where it has none, a default
		/// icon of the asked size is drawn.
		/// </summary>
		[Fact]
		public void FileAndFolderIconsAreDrawn()
		{
			var scale = new SizeF(1, 1);
			Assert.Equal(new Size(16, 16), global::fennerix.FileInfo.IconImage("notes.txt", IconSize.Small).Current(scale).Size);
			Assert.Equal(new Size(48, 48), global::fennerix.FileInfo.FolderIconImage(IconSize.Large).Current(scale).Size);
			// A file without an extension gets its own icon, not the folder's.
			Assert.NotSame(global::fennerix.FileInfo.FolderIconImage(IconSize.Small), global::fennerix.FileInfo.IconImage("README", IconSize.Small));
		}

		[Fact]
		public void OpenAtLoginIsRegisteredAndRemoved()
		{
			var was = Startup.IsRegistered();
			try {
				Startup.Register();
				Assert.True(Startup.IsRegistered());
				Startup.Unregister();
				Assert.False(Startup.IsRegistered());
			} finally {
				if (was) {
					Startup.Register();
				}
			}
		}

		/// <summary>
		/// Without the Windows toast service the program runs on: no toast, no callback.
		/// </summary>
		[Fact]
		public void ToastIsSkippedWithoutTheToastService()
		{
			var winRT = new WinRT();
			Assert.False(winRT.Initialize());
			var called = false;
			new Toast(winRT).Notify("file.txt", "uploaded", result => called = true);
			Assert.False(called);
		}
	}
}
