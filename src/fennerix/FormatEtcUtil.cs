/*
 * Builds and compares OLE FORMATETC descriptors for the drag-and-drop data object. Exists narrows
 * a list of supported formats one field at a time. It returns the HRESULT that names the first
 * field with no match, or S_OK. DataObject returns that value from QueryGetData and turns a
 * failure into an exception in GetData and GetDataHere.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices.ComTypes;

namespace fennerix
{
    /// <summary>
    /// DnD の FORMATETC に関する処理
    /// </summary>
    class FormatEtcUtil
    {
        /// <summary>
        /// フォーマットの定義を生成する.
        /// </summary>
        /// <param name="cfFormat"></param>
        /// <param name="tymed"></param>
        /// <returns></returns>
        public static FORMATETC Build(int cfFormat, TYMED tymed, int lindex = -1, DVASPECT dwAspect = DVASPECT.DVASPECT_CONTENT)
        {
            var format = new FORMATETC();
            format.cfFormat = (short)cfFormat;
            // Built formats are always independent of any target device, because Exists rejects
            // every request that carries a device target.
            format.ptd = IntPtr.Zero;
            format.dwAspect = dwAspect;
            format.lindex = lindex;
            format.tymed = tymed;
            return format;
        }

        /// <summary>
        /// フォーマットの定義が一致するかどうか．
        /// </summary>
        /// <param name="formata"></param>
        /// <param name="formatb"></param>
        /// <returns></returns>
        public static bool Equals(FORMATETC formata, FORMATETC formatb)
        {
            // Every field must be equal here, tymed included. In Exists, by contrast, sharing any
            // one medium bit is enough.
            return formata.cfFormat == formatb.cfFormat &&
                formata.ptd == formatb.ptd &&
                formata.dwAspect == formatb.dwAspect &&
                formata.lindex == formatb.lindex &&
                formata.tymed == formatb.tymed;
        }

        /// <summary>
        /// フォーマットの定義一覧に、要求されたフォーマットが含まれるかどうか．
        /// </summary>
        /// <param name="formats"></param>
        /// <param name="format"></param>
        /// <returns></returns>
        public static int Exists(List<FORMATETC> formats, FORMATETC format)
        {
            // The order of checks decides which error the caller sees: device target first, then
            // clipboard format, aspect, lindex and medium.
            if (format.ptd != IntPtr.Zero)
            {
                return Win32.DV_E_DVTARGETDEVICE;
            }
            formats = formats.FindAll(item => item.cfFormat == format.cfFormat);
            if (formats.Count() == 0)
            {
                return Win32.DV_E_FORMATETC;
            }
            formats = formats.FindAll(item => item.dwAspect == format.dwAspect);
            if (formats.Count() == 0)
            {
                return Win32.DV_E_DVASPECT;
            }
            formats = formats.FindAll(item => item.lindex == format.lindex);
            if (formats.Count() == 0)
            {
                return Win32.DV_E_LINDEX;
            }
            // tymed is a bit mask, so a request for TYMED_HGLOBAL or TYMED_ISTREAM matches an
            // entry that offers only TYMED_HGLOBAL.
            formats = formats.FindAll(item => (item.tymed & format.tymed) != 0);
            if (formats.Count() == 0)
            {
                return Win32.DV_E_TYMED;
            }
            return Win32.S_OK;
        }
    }
}
