/*
 * Offers a list of storage items to the Windows shell as a COM data object for drag-and-drop or
 * clipboard paste, in one of two modes fixed at construction. In copy-hook mode it advertises an
 * empty, uniquely named temp folder as CF_HDROP and shares that folder's path with a copy-hook
 * handler through a named memory mapping, mutex and event; later it reads back where the shell
 * tried to put the folder, and the accessor downloads the items there. Otherwise it offers virtual
 * files: top-level CF_FILEDESCRIPTORW entries first, then, once an async operation has started, a
 * recursively enumerated flat list whose positions serve as the lindex of per-file CF_FILECONTENTS
 * streams. The same object acts as a StorageRequest and as the listener of those streams.
 * m_waitingStart gates enumeration until Execute, StartOperation, Cancel or EndOperation sets it,
 * and m_mutex guards the fields shared between shell threads and the main dispatch queue.
 */
using fennerix.DragAndDrop;
using System;
using System.Collections.Generic;
using System.IO.MemoryMappedFiles;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace fennerix
{
  partial class StorageItemsDataObject : DataObject, IDisposable, IDataObjectAsyncCapability, StorageRequest, StreamListener
  {
    /// <summary>
    /// Top-level items as given by the caller; read under m_mutex when building paths and display
    /// names.
    /// </summary>
    private List<StorageItem> m_storageItems;

    /// <summary>
    /// Chosen once in the constructor; it decides which formats Formats and Data serve for the
    /// object's whole life.
    /// </summary>
    private readonly bool m_usesCopyHook;
    private readonly bool m_isClipboard;
    private readonly object m_mutex = new object();

    /// <summary>
    /// コピーフック経由でダウンロードを行うためのアクセサ
    /// </summary>
    private StorageItemsDataObjectCopyHookAccessor m_copyHookAccessor;
    /// <summary>
    /// SHELL側からの要求待ち受けを開始するためのイベント
    /// </summary>
    private ManualResetEvent m_waitingStart = new ManualResetEvent(false);

    /// <summary>
    /// Always listed first by Formats, so every target can see the internal path list.
    /// </summary>
    private FORMATETC m_internalFormat;
    /// <summary>
    /// CF_HDROP in copy-hook mode, CF_FILEDESCRIPTORW otherwise.
    /// </summary>
    private FORMATETC m_firstFormat;
    /// <summary>
    /// Top-level descriptors served while no async operation is running; they describe items only,
    /// not folder contents.
    /// </summary>
    private List<FILEDESCRIPTOR> m_firstFileDescriptors;

    /// <summary>
    /// One node of the flattened recursive enumeration; Path is relative with "/" separators, and
    /// Stream is non-null only while its CF_FILECONTENTS stream exists.
    /// </summary>
    private class SecondEntry
    {
      public readonly StorageItem StorageItem;
      public readonly bool IsFolder;
      public readonly String Path;
      public readonly long Size;
      public readonly System.Runtime.InteropServices.ComTypes.FILETIME? FileTime;
      public Stream Stream;
      public StreamState StreamState;
      public SecondEntry(StorageItem storageItem, String directory)
      {
        StorageItem = storageItem;
        IsFolder = storageItem.IsFolder;
        Path = directory + storageItem.DisplayName;
        // Folders always report size 0, and only files set FD_FILESIZE in their descriptor.
        Size = storageItem.IsFolder ? 0 : storageItem.Size.Value;
        FileTime = StorageItemsDataObject.ToFileTime(storageItem.Date);
        Stream = null;
        StreamState = StreamState.None;
      }
    }
    /// <summary>
    /// Null until SecondFileDescriptors finishes enumerating; EndOperation cancels its streams and
    /// empties it.
    /// </summary>
    private List<SecondEntry> m_secondFileDescriptors;
    private bool m_moves;
    private bool m_isRecycleBin;
    /// <summary>
    /// Set by StartOperation and cleared by EndOperation; Data uses it to pick the short or the
    /// full descriptor list.
    /// </summary>
    private volatile bool m_inOperation;
    private volatile bool m_canceled;
    /// <summary>
    /// Never reset, so a second StartOperation on the same object fails with E_FAIL.
    /// </summary>
    private volatile bool m_operationStarted;
    private enum State { Waiting, Preparing, Copying, Completed }
    private enum StreamState { None, Downloading, Completed }
    /// <summary>
    /// Drives only the text DisplayName returns.
    /// </summary>
    private State m_state;
    private Action<StorageError> m_storageRequestCompletion;
    private StorageError m_storageRequestError;
    private StorageRequest m_storageRequest;

    /// <summary>
    /// Names of the kernel objects shared with the copy-hook handler in another process; both sides
    /// must use the same strings.
    /// </summary>
    private const String MUTEX_NAME = "fennerix.dnd.copy.hook.mutex.{1E05E09B-0EB5-409F-996E-2689B3E88633}";
    private const String EVENT_NAME = "fennerix.dnd.copy.hook.event.{1E05E09B-0EB5-409F-996E-2689B3E88633}";
    private const String MAPPING_NAME = "fennerix.dnd.copy.hook.mapping.{1E05E09B-0EB5-409F-996E-2689B3E88633}";

    /// <summary>
    /// Starts with a backslash, as in "\fennerix.dnd.&lt;id&gt;"; RetrieveCopyHook strips that
    /// first character before searching dstDir.
    /// </summary>
    private String m_copyHookSrcDir; // SHELLに渡すフォルダ名
    private String m_copyHookSrcPath; // srcDir+環境のテンポラリディレクトリ名

    // コピーフックから受け取ったドロップ先のパス
    private String m_copyHookDstPath;

    /// <summary>
    /// All three are created in InitializeCopyHook and disposed and nulled together by
    /// CleanupCopyHook.
    /// </summary>
    private MemoryMappedFile m_copyHookMappedFile;
    private Mutex m_copyHookMutex;
    private EventWaitHandle m_copyHookEvent;

    /// <summary>
    /// Created only in IsCopyHookAvailable, which treats any failure to create or query it as "not
    /// available".
    /// </summary>
    [ComImport, Guid("573802a2-6117-4ad8-be25-0d97e244528e"), InterfaceType(ComInterfaceType.InterfaceIsDual), CoClass(typeof(CopyHookHandler))]
    public interface ICopyHookHandler
    {
      bool IsAvaliable();

    }

    /// <summary>
    /// Registered by name, so every process that registers the same string gets the same format id;
    /// narrowed to short to fit FORMATETC.cfFormat.
    /// </summary>
    public static readonly short CF_DND_INTERNAL_STORAGE_PATH =
      (short)Win32.RegisterClipboardFormat(Constants.CF_DND_INTERNAL_STORAGE_PATH_STR);

    /// <summary>
    /// Byte layout of the shared mapping: two fixed 512-character UTF-16 fields, 2048 bytes in all,
    /// written by InitializeCopyHook and read back in RetrieveCopyHook.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode, Pack = 4)]
    public class COPYINFO
    {
      [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]
      public String srcDir;

      [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]
      public String dstDir;
    };

    /// <summary>
    /// In copy-hook mode the temp folder and shared objects exist as soon as construction finishes,
    /// so Dispose must follow.
    /// </summary>
    public StorageItemsDataObject(List<StorageItem> storageItems, bool isClipboard,
                                  bool moves, StorageItemsDataObjectCopyHookAccessor copyHookAccessor)
    {
      m_storageItems = storageItems;
      m_usesCopyHook = IsCopyHookAvailable();
      m_isClipboard = isClipboard;

      m_copyHookAccessor = copyHookAccessor;

      m_moves = moves;

      m_internalFormat = FormatEtcUtil.Build(CF_DND_INTERNAL_STORAGE_PATH, TYMED.TYMED_HGLOBAL);

      if (m_usesCopyHook)
      {
        InitializeCopyHook();
      }
      else
      {
        m_firstFormat = FormatEtcUtil.Build(ClipboardUtil.CF_FILEDESCRIPTORW, TYMED.TYMED_HGLOBAL);
        m_firstFileDescriptors = storageItems.Select(item =>
            {
              return ToFileDescriptor(item);
            }).ToList();
      }
    }

    /// <summary>
    /// Only traces; copy-hook resources are released by Dispose, not here.
    /// </summary>
    ~StorageItemsDataObject()
    {
      Trace(0, String.Format("{0}:IDataObjectAsyncCapability.Destructor", System.Threading.Thread.CurrentThread.ManagedThreadId));
    }

    /// <summary>
    /// CleanupCopyHook nulls every field it releases, so a second call finds nothing to release.
    /// </summary>
    public void Dispose()
    {
      CleanupCopyHook();
    }

    public bool UsesCopyHook
    {
      get
      {
        return m_usesCopyHook;
      }
    }

    /// <summary>
    /// True when the base class holds no data set for the internal path format; AcceptsSetData
    /// stores that format only when it comes with a non-null HGLOBAL.
    /// </summary>
    public bool IsExternal
    {
      get
      {
        return FindSetData(FormatEtcUtil.Build(CF_DND_INTERNAL_STORAGE_PATH, TYMED.TYMED_HGLOBAL)) == null;
      }
    }

    public String DropPath
    {
      get
      {
        lock (m_mutex)
        {
          return m_copyHookDstPath;
        }
      }
    }

    public bool IsRecycleBin
    {
      get
      {
        lock (m_mutex)
        {
          return m_isRecycleBin;
        }
      }
    }

    public bool Moves
    {
      get
      {
        lock (m_mutex)
        {
          return m_moves;
        }
      }
      set
      {
        lock (m_mutex)
        {
          m_moves = value;
        }
      }
    }

    /// <summary>
    /// Without the copy hook this returns true at once; otherwise it blocks for up to five seconds
    /// and reports whether a drop path was read, having released the shared objects in either case.
    /// </summary>
    public bool Wait()
    {
      return (m_usesCopyHook == false) || RetrieveCopyHook();
    }

    /// <summary>
    /// CF_FILECONTENTS entries appear only after enumeration, one for each flattened entry with
    /// lindex equal to its index, so three entries give lindex 0, 1 and 2.
    /// </summary>
    protected override List<FORMATETC> Formats()
    {
      lock (m_mutex)
      {
        List<FORMATETC> result = new List<FORMATETC>();
        result.Add(m_internalFormat);
        result.Add(m_firstFormat);
        if (m_secondFileDescriptors != null)
        {
          for (int ii = 0; ii < m_secondFileDescriptors.Count(); ++ii)
          {
            result.Add(FormatEtcUtil.Build(ClipboardUtil.CF_FILECONTENTS, TYMED.TYMED_ISTREAM, ii));
          }
        }
        if (m_moves)
        {
          result.Add(FormatEtcUtil.Build(ClipboardUtil.CF_PREFERREDDROPEFFECT, TYMED.TYMED_HGLOBAL));
        }

        return result;
      }
    }

    protected override STGMEDIUM Data(FORMATETC format)
    {
      // UTF-8 list of internal paths built from the top-level items.
      if (format.cfFormat == CF_DND_INTERNAL_STORAGE_PATH)
      {
        return new STGMEDIUM
        {
          tymed = TYMED.TYMED_HGLOBAL,
          unionmember = BuildInternalPathsHGLOBAL(),
          pUnkForRelease = null
        };
      }
      else if (m_usesCopyHook && format.cfFormat == ClipboardUtil.CF_HDROP)
      {
        return new STGMEDIUM
        {
          tymed = TYMED.TYMED_HGLOBAL,
          unionmember = ToDropFiles(m_copyHookSrcPath),
          pUnkForRelease = null
        };
      }
      else if (m_usesCopyHook == false && format.cfFormat == ClipboardUtil.CF_FILEDESCRIPTORW)
      {
        // Outside an operation the shell gets the top-level list at once; during one,
        // SecondFileDescriptors blocks until the recursive enumeration has finished.
        List<FILEDESCRIPTOR> fileDescriptors = null;
        lock (m_mutex)
        {
          if (m_inOperation == false)
          {
            fileDescriptors = m_firstFileDescriptors;
          }
        }
        if (fileDescriptors == null)
        {
          fileDescriptors = SecondFileDescriptors();
        }
        return new STGMEDIUM
        {
          tymed = TYMED.TYMED_HGLOBAL,
          unionmember = ToFileGroupDescriptor(fileDescriptors),
          pUnkForRelease = null
        };
      }
      else if (m_usesCopyHook == false && format.cfFormat == ClipboardUtil.CF_FILECONTENTS)
      {
        Stream stream;
        lock (m_mutex)
        {
          // A stream request that arrives before enumeration is rejected as an unsupported format.
          if (m_secondFileDescriptors == null)
          {
            throw new COMException("", Win32.DV_E_CLIPFORMAT);
          }
          // lindex indexes the flattened list; an entry whose stream still exists fails with
          // E_FAIL, and only Cleanup(Stream) clears that slot.
          SecondEntry entry = m_secondFileDescriptors[format.lindex];
          if (entry.Stream != null)
          {
            Win32.Throw(Win32.E_FAIL);
          }

          // Passing this as the listener routes Completed and Cleanup for the stream back to this
          // object.
          stream = new Stream(entry.StorageItem, this);
          STGMEDIUM medium = new STGMEDIUM
          {
            tymed = TYMED.TYMED_ISTREAM,
            unionmember = Marshal.GetIUnknownForObject(stream),
            pUnkForRelease = null
          };
          entry.Stream = stream;
          entry.StreamState = StreamState.Downloading;

          return medium;
        }
      }
      else if (format.cfFormat == ClipboardUtil.CF_PREFERREDDROPEFFECT)
      {
        // The DWORD DROPEFFECT_MOVE (2) or DROPEFFECT_COPY (1), stored as four bytes.
        List<byte> effect = new List<byte>(BitConverter.GetBytes(m_moves ? 2 : 1));
        IntPtr preferredDropEffectHGLOBAL = Marshal.AllocHGlobal(effect.Count);
        Marshal.Copy(effect.ToArray(), 0, preferredDropEffectHGLOBAL, effect.Count);
        return new STGMEDIUM
        {
          tymed = TYMED.TYMED_HGLOBAL,
          unionmember = preferredDropEffectHGLOBAL,
          pUnkForRelease = null
        };
      }
      else
      {
        throw new COMException("", Win32.DV_E_CLIPFORMAT);
      }
    }

    /// <summary>
    /// Only a 16-byte recycle-bin CLSID and the internal path format are accepted; every other
    /// format returns false.
    /// </summary>
    protected override bool AcceptsSetData(FORMATETC format, STGMEDIUM medium)
    {
      if (format.cfFormat == ClipboardUtil.CF_TARGETCLSID)
      {
        // A target CLSID counts only if it arrives as an HGLOBAL of exactly 16 bytes.
        if (((medium.tymed & TYMED.TYMED_HGLOBAL) != 0) &&
            (medium.unionmember != IntPtr.Zero) &&
            ((int)Win32.GlobalSize(medium.unionmember)) == 16)
        {
          byte[] guid = new byte[16];
          Marshal.Copy(Win32.GlobalLock(medium.unionmember), guid, 0, guid.Length);
          Win32.GlobalUnlock(medium.unionmember);

          Guid clsid = new Guid(guid);
          if (clsid.Equals(Win32.CLSID_RecycleBin))
          {
            lock (m_mutex)
            {
              m_isRecycleBin = true;
            }
            // A drop on the recycle bin releases the temp folder and shared objects at once.
            if (m_usesCopyHook)
            {
              CleanupCopyHook();
            }

            return true;
          }
        }
      }
      else if (format.cfFormat == CF_DND_INTERNAL_STORAGE_PATH)
      {
        // Any non-null HGLOBAL is enough; its presence is what IsExternal checks.
        if (((medium.tymed & TYMED.TYMED_HGLOBAL) != 0) &&
            (medium.unionmember != IntPtr.Zero))
        {
          return true;
        }
      }
      return false;
    }

    public void SetAsyncMode(bool fDoOpAsync)
    {
      Trace(0, String.Format("{0}:IDataObjectAsyncCapability.SetAsyncMode({1})", System.Threading.Thread.CurrentThread.ManagedThreadId, fDoOpAsync));
      // Always fails, while GetAsyncMode always reports true.
      Win32.Throw(Win32.E_NOTIMPL);
    }

    public bool GetAsyncMode()
    {
      Trace(0, String.Format("{0}:IDataObjectAsyncCapability.GetAsyncMode", System.Threading.Thread.CurrentThread.ManagedThreadId));
      return true;
    }

    /// <summary>
    /// The flags are set under the lock so that two concurrent calls cannot both start.
    /// </summary>
    public void StartOperation(IBindCtx pbcReserved)
    {
      Trace(0, String.Format("{0}:IDataObjectAsyncCapability.StartOperation", System.Threading.Thread.CurrentThread.ManagedThreadId));
      lock (m_mutex)
      {
        if (m_operationStarted)
        {
          Marshal.ThrowExceptionForHR(Win32.E_FAIL);
        }
        m_inOperation = true;
        m_operationStarted = true;
      }

      // Clipboard with virtual files: the clipboard is cleared first, failing with E_FAIL if that
      // fails, then the gate is opened and the full list is enumerated on this thread before the
      // shell asks for it.
      if ((m_isClipboard == true) && (m_usesCopyHook == false))
      {
        if (ClearClipboard() == false)
        {
          Marshal.ThrowExceptionForHR(Win32.E_FAIL);
        }
        m_waitingStart.Set();
        SecondFileDescriptors();
      }
      else if ((m_isClipboard == true) && (m_usesCopyHook == true))
      {
        // Clipboard with the copy hook: a worker waits for the handler's report, downloads into
        // the drop path only if one was found, and clears the clipboard whatever the outcome.
        Task.Run(() =>
          {
            if (Wait() && (DropPath != null))
            {
              m_copyHookAccessor.Download(m_storageItems, DropPath, m_moves);
            }
            //貼られた後に残っていると、混乱する可能性があるため消しておく
            ClearClipboard();
          });
      }
    }

    public bool InOperation()
    {
      Trace(0, String.Format("{0}:IDataObjectAsyncCapability.InOperation", System.Threading.Thread.CurrentThread.ManagedThreadId));
      lock (m_mutex)
      {
        return m_inOperation;
      }
    }

    /// <summary>
    /// Setting m_canceled and the gate makes any enumeration still waiting exit with
    /// DRAGDROP_S_CANCEL.
    /// </summary>
    public void EndOperation(int hResult, IBindCtx pbcReserved, uint dwEffects)
    {
      Trace(0, String.Format("{0}:IDataObjectAsyncCapability.EndOperation({1:X}, {2})", System.Threading.Thread.CurrentThread.ManagedThreadId, hResult, dwEffects));
      m_inOperation = false;

      lock (m_mutex)
      {
        m_canceled = true;
        m_waitingStart.Set();

        if (m_secondFileDescriptors != null)
        {
          m_secondFileDescriptors.ForEach(item =>
            {
              if (item.Stream != null)
              {
                item.Stream.Cancel();
                item.Stream.Cleanup();
                item.Stream = null;
              }
            });
          m_secondFileDescriptors.Clear();
        }
        m_state = State.Completed;

        // A failure HRESULT (negative) becomes a Canceled error unless an error is already
        // recorded.
        if ((hResult < 0) && (m_storageRequestError == null))
        {
          m_storageRequestError = new StorageError(StorageErrorNS.Code.Canceled, "");
        }
        else if ((hResult == Win32.S_OK) && m_moves)
        {
          DispatchQueue.Main.Async(() =>
            {
              (new MultiStoragesDeleteRequest(m_storageItems.ToArray(), true)).Execute((StorageError error) =>
                {
                });
            });
        }

        // Error and completion are copied to locals under the lock, so the main-queue callback
        // sees the values current at this point.
        if (m_storageRequestCompletion != null)
        {
          StorageError error = m_storageRequestError;
          Action<StorageError> completion = m_storageRequestCompletion;
          DispatchQueue.Main.Async(() =>
          {
            completion(error);
          });
        }
      }
    }

    /// <summary>
    /// The target label is a fixed string; during Copying the text is the display name of the last
    /// entry that still holds a stream, or empty if none does.
    /// </summary>
    public String DisplayName
    {
      get
      {
        String displayNameSource = DisplayNameSource();
        String displayNameTarget = "Windowsフォルダ";
        StringManager sm = StringManager.Instance;
        String baseDisplay =
          sm.Get(StringID.storageMultiFileFolderCopyRequest, new Lib.StringMap()
          {
            {"@SRC", displayNameSource},
            {"@DST", displayNameTarget}
          });
        switch (m_state)
        {
          case State.Waiting:
            return baseDisplay;
          case State.Preparing:
            return baseDisplay + "(" + sm.Get(StringID.storageRequestPreparing, null) + ")";
          case State.Copying:
            {
              Stream stream = null;
              lock (m_mutex)
              {
                if (m_secondFileDescriptors != null)
                {
                  stream = m_secondFileDescriptors.FindLast(item => item.Stream != null)?.Stream;
                }
              }
              return stream?.DisplayName ?? "";
            }
          case State.Completed:
            return baseDisplay;
          default:
            throw new System.ArgumentException();
        }
      }
    }

    public double Progress
    {
      // Always 0; no byte progress is computed.
      get { return 0; }
    }

    /// <summary>
    /// Opening the gate lets a blocked SecondFileDescriptors proceed; EndOperation later calls the
    /// stored completion.
    /// </summary>
    public void Execute(Action<StorageError> completion)
    {
      m_waitingStart.Set();
      lock (m_mutex)
      {
        m_storageRequestCompletion = completion;
      }
    }

    /// <summary>
    /// Streams are cancelled but left in place, and the gate is opened with m_canceled set, so a
    /// pending enumeration throws instead of waiting.
    /// </summary>
    public void Cancel()
    {
      lock (m_mutex)
      {
        if (m_secondFileDescriptors != null)
        {
          m_secondFileDescriptors.ForEach(item =>
          {
            if (item.Stream != null)
            {
              item.Stream.Cancel();
            }
          });
        }
      }
      m_canceled = true;
      m_waitingStart.Set();
    }

    public void Cleanup()
    {
    }

    #region StreamListener

    /// <summary>
    /// Matches the entry by stream reference; an unknown sender is ignored, and so is the error.
    /// </summary>
    public void Completed(Stream sender, StorageError error)
    {
      lock (m_mutex)
      {
        SecondEntry entry = m_secondFileDescriptors.Find(item => item.Stream == sender);
        if (entry != null)
        {
          entry.StreamState = StreamState.Completed;
        }
      }
    }

    /// <summary>
    /// Clearing Stream lets Data hand out a new stream for that lindex.
    /// </summary>
    public void Cleanup(Stream sender)
    {
      lock (m_mutex)
      {
        SecondEntry entry = m_secondFileDescriptors.Find(item => item.Stream == sender);
        if (entry != null)
        {
          entry.Stream = null;
        }
      }
    }

    #endregion

    #region util

    /// <summary>
    /// Paths are written back to back, each ending in a zero byte; for example paths of 3 and 4
    /// UTF-8 bytes give a 9-byte block.
    /// </summary>
    private IntPtr BuildInternalPathsHGLOBAL()
    {
      List<String> paths = new List<String>();
      lock (m_mutex)
      {
        foreach (StorageItem item in m_storageItems)
        {
          paths.Add(InternalStoragePath.Build(item));
        }
      }
      List<byte> bytes = new List<byte>();
      foreach (String path in paths)
      {
        byte[] str = Encoding.UTF8.GetBytes(path);

        bytes.AddRange(str);
        bytes.Add(0);
      }
      // GMEM_FIXED (0): the handle is the pointer, and GlobalSize reports the size written.
      IntPtr mem = Win32.GlobalAlloc(0, (UIntPtr)bytes.Count);
      Marshal.Copy(bytes.ToArray(), 0, mem, bytes.Count);

      return mem;
    }

    /// <summary>
    /// Builds a FILEGROUPDESCRIPTOR: a uint count followed by the descriptor array, so three
    /// descriptors need 4 + 3 × fgdSize bytes.
    /// </summary>
    private IntPtr ToFileGroupDescriptor(List<FILEDESCRIPTOR> fileDescriptors)
    {
      FILEGROUPDESCRIPTOR fgd = new FILEGROUPDESCRIPTOR
      {
        cItems = (uint)fileDescriptors.Count(),
        fgd = new FILEDESCRIPTOR()
      };

      int countSize = Marshal.SizeOf(fgd.cItems);
      int fgdSize = Marshal.SizeOf(fgd.fgd);

      IntPtr mem = Marshal.AllocHGlobal(countSize + fgdSize * fileDescriptors.Count());

      // Writes the count at offset 0; the descriptors below overwrite the placeholder descriptor
      // that follows it.
      Marshal.StructureToPtr(fgd, mem, false);

      for (int ii = 0; ii < fileDescriptors.Count(); ++ii)
      {
        Marshal.StructureToPtr(fileDescriptors[ii], mem + countSize + fgdSize * ii, false);
      }

      return mem;
    }

    /// <summary>
    /// Builds DROPFILES for one wide path: the path plus four zero bytes, one UTF-16 terminator for
    /// the name and one for the list, placed right after the header at offset pFiles.
    /// </summary>
    private IntPtr ToDropFiles(String path)
    {
      List<byte> bytes = new List<byte>(Encoding.Unicode.GetBytes(path));
      for (int ii = 0; ii < 4; ++ii)
      {
        bytes.Add(0);
      }
      int headerSize = Marshal.SizeOf(typeof(DROPFILES));
      int memSize = headerSize + bytes.Count;
      DROPFILES files = new DROPFILES
      {
        pFiles = headerSize,
        fWide = 1
      };
      IntPtr mem = Marshal.AllocHGlobal(memSize);
      Marshal.StructureToPtr(files, mem, false);
      Marshal.Copy(bytes.ToArray(), 0, mem + headerSize, bytes.Count);

      return mem;
    }

    /// <summary>
    /// Top-level descriptor: the name only, with no folder prefix. Size is split into 32-bit
    /// halves, so 5,000,000,000 gives high 1 and low 705,032,704.
    /// </summary>
    private FILEDESCRIPTOR ToFileDescriptor(StorageItem storageItem)
    {
      bool isFile = !storageItem.IsFolder;
      FILEDESCRIPTOR fileDescriptor = new FILEDESCRIPTOR
      {
        dwFlags = Win32.FD_PROGRESSUI | Win32.FD_UNICODE | Win32.FD_ATTRIBUTES | (isFile ? Win32.FD_FILESIZE : 0),
        dwFileAttributes =
          isFile ?
          Win32.FILE_ATTRIBUTE_NORMAL :
          Win32.FILE_ATTRIBUTE_DIRECTORY,
        nFileSizeHigh = (UInt32)((storageItem.Size ?? 0) >> 32),
        nFileSizeLow = (UInt32)(storageItem.Size ?? 0),
        cFileName = storageItem.DisplayName
      };
      //date取得できないかもしれないので。
      if (storageItem.Date != null)
      {
        System.Runtime.InteropServices.ComTypes.FILETIME time = ToFileTime(storageItem.Date).Value;
        fileDescriptor.ftCreationTime = time;
        fileDescriptor.ftLastAccessTime = time;
        fileDescriptor.ftLastWriteTime = time;
        fileDescriptor.dwFlags |= Win32.FD_CREATETIME | Win32.FD_WRITESTIME | Win32.FD_ACCESSTIME;
      }
      return fileDescriptor;
    }

    /// <summary>
    /// Same as the top-level version except that cFileName carries the relative path, for example
    /// "A/B/file.txt".
    /// </summary>
    private FILEDESCRIPTOR ToFileDescriptor(SecondEntry entry)
    {
      bool isFile = !entry.IsFolder;
      FILEDESCRIPTOR fileDescriptor = new FILEDESCRIPTOR
      {
        dwFlags = Win32.FD_PROGRESSUI | Win32.FD_UNICODE | Win32.FD_ATTRIBUTES | (isFile ? Win32.FD_FILESIZE : 0),
        dwFileAttributes =
          isFile ?
          Win32.FILE_ATTRIBUTE_NORMAL :
          Win32.FILE_ATTRIBUTE_DIRECTORY,
        nFileSizeHigh = (UInt32)(entry.Size >> 32),
        nFileSizeLow = (UInt32)(entry.Size),
        cFileName = entry.Path
      };
      //date取得できないかもしれないので。
      if (entry.FileTime != null)
      {
        var time = entry.FileTime.Value;
        fileDescriptor.ftCreationTime = time;
        fileDescriptor.ftLastAccessTime = time;
        fileDescriptor.ftLastWriteTime = time;
        fileDescriptor.dwFlags |= Win32.FD_CREATETIME | Win32.FD_WRITESTIME | Win32.FD_ACCESSTIME;
      }
      return fileDescriptor;
    }

    /// <summary>
    /// Runs the enumeration only on the first call: it waits for the gate, throws DRAGDROP_S_CANCEL
    /// if cancelled, enumerates on the main queue while this thread blocks, then rethrows any
    /// enumeration error here.
    /// </summary>
    private List<FILEDESCRIPTOR> SecondFileDescriptors()
    {
      if (m_secondFileDescriptors == null)
      {
        m_waitingStart.WaitOne();
        if (m_canceled)
        {
          Win32.Throw(Win32.DRAGDROP_S_CANCEL);
        }
        lock (m_mutex)
        {
          m_state = State.Preparing;
        }
        ManualResetEvent resetEvent = new ManualResetEvent(false);
        Exception enumException = null;
        // The lambda's own try/finally sets resetEvent on every path, so the WaitOne below cannot
        // hang on an exception.
        DispatchQueue.Main.Async(async () => //目的地でGetDataされた場合、MainThreadで動作する
        {
          try
          {
            List<SecondEntry> entries = new List<SecondEntry>();
            await EnumChildren(m_storageItems, entries);
            m_secondFileDescriptors = entries;
          }
          catch (System.Exception ex)
          {
            enumException = ex;
          }
          finally
          {
            resetEvent.Set();
          }
        });

        resetEvent.WaitOne();
        if (enumException != null)
        {
          throw enumException;
        }
        lock (m_mutex)
        {
          m_state = State.Copying;
        }
      }
      // Each call converts the cached entries into a fresh descriptor list.
      return m_secondFileDescriptors.Select(item =>
      {
        return ToFileDescriptor(item);
      }).ToList();
    }

    /// <summary>
    /// Depth-first pre-order, with a folder listed before its contents; a folder "A" holding "x"
    /// gives entries "A" and "A/x".
    /// </summary>
    private async Task EnumChildren(List<StorageItem> storageItems, List<SecondEntry> entries)
    {
      foreach (StorageItem item in storageItems)
      {
        entries.Add(new SecondEntry(item, ""));
        if (item.IsFolder)
        {
          await EnumChildren(item, item.DisplayName + "/", entries);
        }
      }
    }

    /// <summary>
    /// Children are listed only when not already loaded; the callback-based request is awaited by
    /// blocking a pool thread on a ManualResetEvent.
    /// </summary>
    private async Task EnumChildren(StorageItem storageItem, String directory, List<SecondEntry> entries)
    {
      if (storageItem.Children == null)
      {
        StorageRequest request = storageItem.EnumChildren();
        ManualResetEvent waitHandle = new ManualResetEvent(false);
        StorageError storageError = null;
        lock (m_mutex)
        {
          // Kept in m_storageRequest while the listing runs and cleared in its completion
          // callback.
          m_storageRequest = request;
        }
        request.Execute((StorageError error) =>
        {
          lock (m_mutex)
          {
            m_storageRequest = null;
          }
          storageError = error;
          waitHandle.Set();
        });
        await Task.Run(() =>
        {
          waitHandle.WaitOne();
        });
        if (storageError != null)
        {
          throw storageError;
        }
        // Cancellation is checked only after a listing finishes, not while it runs.
        if (m_canceled)
        {
          StorageError.ThrowCancelError();
        }
      }

      foreach (StorageItem child in storageItem.Children)
      {
        entries.Add(new SecondEntry(child, directory));
        if (child.IsFolder)
        {
          await EnumChildren(child, directory + child.DisplayName + "/", entries);
        }
      }
    }

    /// <summary>
    /// Splits the 64-bit file time into halves; the cast through UInt32 keeps the raw bits when a
    /// half has its top bit set.
    /// </summary>
    private static System.Runtime.InteropServices.ComTypes.FILETIME? ToFileTime(DateTimeOffset? date)
    {
      if(date == null)
      {
        return null;
      }
      Int64 time = date.Value.ToFileTime();
      return new System.Runtime.InteropServices.ComTypes.FILETIME
      {
        dwHighDateTime = (Int32)(UInt32)(time >> 32),
        dwLowDateTime = (Int32)(UInt32)time
      };
    }

    private String DisplayNameSource()
    {
      List<String> displayNameItems;
      lock (m_mutex)
      {
        displayNameItems = m_storageItems.Select(item => item.DisplayName).ToList();
      }
      // Up to three names are listed, and "..." follows when there are more. For example, five
      // items give "a,b,c...".
      int maxCount = 3;
      String displayName = "";
      for (int ii = 0; ii < displayNameItems.Count(); ++ii)
      {
        String item = displayNameItems[ii];
        // Names after the first are separated by commas, with no space.
        displayName += (ii == 0 ? "" : ",") + Path.RemoveFirstSlash(item);
        if (ii + 1 == maxCount)
        {
          break;
        }
      }
      if (maxCount < displayNameItems.Count())
      {
        displayName += "...";
      }
      return displayName;
    }

    private bool IsCopyHookAvailable()
    {
      bool available = false;
      try
      {
        // A marker file next to the executing assembly turns the copy hook off without trying the
        // COM object.
        if (System.IO.File.Exists(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + "\\" + Constants.DISABLE_COPY_HOOK_FILE_NAME))
        {
          return false;
        }
        ICopyHookHandler copyHookHandler = new CopyHookHandler();
        available = copyHookHandler.IsAvaliable();
      }
      catch
      {
      }
      return available;
    }

    /// <summary>
    /// Creates an empty, uniquely named folder in the temp directory as the CF_HDROP source, then
    /// publishes its full path in the shared mapping.
    /// </summary>
    private void InitializeCopyHook()
    {
      m_firstFormat = FormatEtcUtil.Build(ClipboardUtil.CF_HDROP, TYMED.TYMED_HGLOBAL);

      //COPYHOOKHANDLERへ通知する
      //一時ディレクトリ直下のドロップターゲットに対応した名称
      String id = Guid.NewGuid().ToString();
      String newName = @"\fennerix.dnd." + id;

      String srcPath = Path.Append(SystemInfos.TemporaryDirectory(), newName);
      //SHELLで名前を変えるために"/"まで入っているのを取る必要がある
      srcPath = srcPath.Replace("/", "");
      System.IO.Directory.CreateDirectory(srcPath);

      m_copyHookSrcDir = newName;
      m_copyHookSrcPath = srcPath;

      // CreateNew throws if a mapping with this name already exists, so only one such object can
      // hold it at a time.
      m_copyHookMappedFile = MemoryMappedFile.CreateNew(MAPPING_NAME, (UInt32)Marshal.SizeOf(typeof(COPYINFO)));
      // Requests initial ownership so the mutex is held while srcDir is written, and releases it
      // below.
      m_copyHookMutex = new Mutex(true, MUTEX_NAME);
      // Created unsignaled; RetrieveCopyHook waits on it for the handler's answer.
      m_copyHookEvent = new EventWaitHandle(false, EventResetMode.ManualReset, EVENT_NAME);
      using (MemoryMappedViewStream view = m_copyHookMappedFile.CreateViewStream())
      {
        COPYINFO copyInfo = new COPYINFO();
        copyInfo.srcDir = srcPath;

        //共有メモリにコピー元のディレクトリ名を書き込む
        int size = Marshal.SizeOf(typeof(COPYINFO));
        byte[] copyInfoBytes = new byte[size];
        IntPtr ptr = Marshal.AllocCoTaskMem(size);
        Marshal.StructureToPtr(copyInfo, ptr, false);
        Marshal.Copy(ptr, copyInfoBytes, 0, size);
        Marshal.FreeCoTaskMem(ptr);
        view.Write(copyInfoBytes, 0, size);
      }
      //用が終わったので解放しておく
      m_copyHookMutex.ReleaseMutex();
    }

    /// <summary>
    /// Directory.Delete without recursion removes the temp folder only if it is empty; any failure
    /// is swallowed.
    /// </summary>
    private void CleanupCopyHook()
    {
      if (m_copyHookSrcPath != null)
      {
        try
        {
          //出力先であるsrcPathを削除しないとだめ
          System.IO.Directory.Delete(m_copyHookSrcPath);
        }
        catch
        {
        }
      }

      if (m_copyHookMappedFile != null)
      {
        m_copyHookMappedFile.Dispose();
      }
      if (m_copyHookMutex != null)
      {
        m_copyHookMutex.Dispose();
      }
      if (m_copyHookEvent != null)
      {
        m_copyHookEvent.Dispose();
      }
      m_copyHookSrcPath = null;
      m_copyHookMappedFile = null;
      m_copyHookMutex = null;
      m_copyHookEvent = null;
    }

    /// <summary>
    /// Reads the shared COPYINFO even when the five-second wait times out, and uses it only if
    /// srcDir still matches this object's folder.
    /// </summary>
    private bool RetrieveCopyHook()
    {
      //入力先から情報が戻ってくるまで待つ
      m_copyHookEvent.WaitOne(5000);
      MemoryMappedViewAccessor accessor = m_copyHookMappedFile.CreateViewAccessor();
      int size = Marshal.SizeOf(typeof(COPYINFO));
      byte[] bytes = new byte[size];
      accessor.ReadArray(0, bytes, 0, size);
      accessor.Dispose();

      IntPtr ptr = System.Runtime.InteropServices.Marshal.AllocCoTaskMem(size);
      COPYINFO copyInfo = new COPYINFO();

      Marshal.Copy(bytes, 0, ptr, size);
      Marshal.PtrToStructure(ptr, copyInfo);
      Marshal.FreeCoTaskMem(ptr);

      if (copyInfo.srcDir != null &&
          copyInfo.dstDir != null &&
          copyInfo.srcDir == m_copyHookSrcPath)
      {
        // dstDir is the path the shell would create for the dragged folder. Everything before that
        // folder name is the drop folder. For example, "D:\Work\fennerix.dnd.<id>" becomes
        // "D:\Work" once the trailing backslash is removed, and "D:\fennerix.dnd.<id>" becomes the
        // drive's root "D:\", which keeps its backslash.
        int pos = copyInfo.dstDir.IndexOf(m_copyHookSrcDir.Substring(1));
        if (pos != -1)
        {
          lock (m_mutex)
          {
            m_copyHookDstPath = copyInfo.dstDir.Substring(0, pos);
            int len = m_copyHookDstPath.Length;
            if ((3 < len) && m_copyHookDstPath[len - 1] == '\\')
            {
              m_copyHookDstPath = m_copyHookDstPath.Remove(len - 1, 1);
            }
          }
        }
      }
      // The shared objects are released whether or not a destination was found.
      CleanupCopyHook();

      lock (m_mutex)
      {
        return m_copyHookDstPath != null;
      }
    }

    /// <summary>
    /// Runs synchronously on the main queue; any exception from Clipboard.Clear yields false.
    /// </summary>
    private bool ClearClipboard()
    {
      bool result = false;

      DispatchQueue.Main.Sync(() =>
        {
          try
          {
            System.Windows.Forms.Clipboard.Clear();
            result = true;
          }
          catch
          {
          }

        });
      return result;
    }

    /// <summary>
    /// Every call in this class passes level 0, so all traces are written.
    /// </summary>
    private void Trace(int level, String trace)
    {
      if (-1 < level)
      {
        System.Diagnostics.Trace.WriteLine(trace);
      }
    }
    #endregion
  }
}
