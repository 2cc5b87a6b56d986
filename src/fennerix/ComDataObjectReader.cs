using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace fennerix
{
    /// <summary>
    /// Reads a COM data object through the Windows Forms interface, as Windows Forms' own
    /// DataObject(object) does on Windows: a format name is registered as a clipboard format and
    /// its TYMED_HGLOBAL medium is read into a MemoryStream. Mono's DataObject(object) only keeps
    /// the object under its type name, so pasting and dragging use this reader where Windows is
    /// absent. Only the members the paste and drag paths call are implemented.
    /// </summary>
    class ComDataObjectReader : System.Windows.Forms.IDataObject
    {
        private readonly IDataObject m_data;

        public ComDataObjectReader(IDataObject data)
        {
            m_data = data;
        }

        public IDataObject ComDataObject
        {
            get { return m_data; }
        }

        public bool GetDataPresent(string format)
        {
            var formatEtc = Format(format);
            return m_data.QueryGetData(ref formatEtc) == Win32.S_OK;
        }

        public object GetData(string format)
        {
            return GetData(format, true);
        }

        /// <summary>
        /// Returns null when the format is not offered. The medium is released once its bytes are
        /// copied, so every call hands back a new stream.
        /// </summary>
        public object GetData(string format, bool autoConvert)
        {
            var formatEtc = Format(format);
            if (m_data.QueryGetData(ref formatEtc) != Win32.S_OK)
            {
                return null;
            }
            STGMEDIUM medium;
            m_data.GetData(ref formatEtc, out medium);
            try
            {
                var bytes = new byte[(int)Win32.GlobalSize(medium.unionmember)];
                Marshal.Copy(Win32.GlobalLock(medium.unionmember), bytes, 0, bytes.Length);
                Win32.GlobalUnlock(medium.unionmember);
                return new MemoryStream(bytes);
            }
            finally
            {
                StgMediumUtil.Release(medium);
            }
        }

        private static FORMATETC Format(string format)
        {
            return FormatEtcUtil.Build(ClipboardUtil.Register(format), TYMED.TYMED_HGLOBAL);
        }

        public object GetData(Type format)
        {
            throw new NotSupportedException();
        }

        public bool GetDataPresent(Type format)
        {
            throw new NotSupportedException();
        }

        public bool GetDataPresent(string format, bool autoConvert)
        {
            throw new NotSupportedException();
        }

        public string[] GetFormats()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Mono's DoDragDrop asks for the formats to name them to other programs; none is named.
        /// </summary>
        public string[] GetFormats(bool autoConvert)
        {
            return new string[0];
        }

        public void SetData(object data)
        {
            throw new NotSupportedException();
        }

        public void SetData(string format, object data)
        {
            throw new NotSupportedException();
        }

        public void SetData(Type format, object data)
        {
            throw new NotSupportedException();
        }

        public void SetData(string format, bool autoConvert, object data)
        {
            throw new NotSupportedException();
        }
    }
}
