using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices.ComTypes;
using System.Threading;

namespace fennerix
{
    /// <summary>
    /// Microsoft の実装にデバックメッセージを入れただけ．
    /// http://msdn.microsoft.com/ja-jp/library/system.windows.forms.dataobject%28v=vs.100%29.aspx
    /// 
    /// DataObject for FiRe Drive Finder -> Application (pull)
    ///                Application -> FiRe Drive Finder  (push).
    /// </summary>
    abstract class DataObject : IDataObject
    {
        /// <summary>
        /// 対応するフォーマット一覧.
        /// </summary>
        /// <returns></returns>
        protected abstract List<FORMATETC> Formats();

        /// <summary>
        /// データの取得を行う.
        /// </summary>
        /// <param name="format"></param>
        protected abstract STGMEDIUM Data(FORMATETC format);

        /// <summary>
        /// SetData を行った結果のデータ.
        /// </summary>
        private struct SetItem
        {
            public FORMATETC Format;
            public STGMEDIUM Medium;
        }

        /// <summary>
        /// SetData をおこなった結果のデータ.
        /// </summary>
        private List<SetItem> m_setItems = new List<SetItem>();

        ~DataObject() // デストラクタ
        {
            // The finalizer releases only media accepted by SetData; media returned from Data are
            // owned by the caller.
            foreach (var item in m_setItems)
            {
                StgMediumUtil.Release(item.Medium);
            }
        }

        /// <summary>
        /// SetData() の受け入れを行う.
        /// </summary>
        /// <param name="format"></param>
        /// <param name="medium"></param>
        protected virtual bool AcceptsSetData(FORMATETC format, STGMEDIUM medium)
        {
            return false;
        }

        /// <summary>
        /// 要求されたフォーマット/メディアに描画する.
        /// </summary>
        /// <param name="format"></param>
        /// <param name="medium"></param>
        public void GetData(ref FORMATETC format, out STGMEDIUM medium)
        {
            Trace(0, $"{Thread.CurrentThread.ManagedThreadId}:IDataObject.GetData({ClipboardUtil.FormatString(format.cfFormat)})");

            // The request is rejected with the HRESULT from Exists before the subclass is asked
            // for data.
            Win32.ThrowIfFailed(FormatEtcUtil.Exists(Formats(), format));

            medium = this.Data(format);
        }

        /// <summary>
        /// 要求されたフォーマット/メディアに描画する.
        /// 用意されたバッファに描画する.
        /// 三脚が使われるので GetData() でいい．参照ページを参照．
        /// http://msdn.microsoft.com/ja-jp/library/system.windows.forms.dataobject.getdatahere%28v=vs.100%29.aspx
        /// </summary>
        /// <param name="format"></param>
        /// <param name="medium"></param>
        public void GetDataHere(ref FORMATETC format, ref STGMEDIUM medium)
        {
            Trace(0, $"IDataObject.GetDataHere({ClipboardUtil.FormatString(format.cfFormat)})");

            Win32.ThrowIfFailed(FormatEtcUtil.Exists(Formats(), format));

            // A new medium replaces the caller's buffer rather than writing into it.
            medium = this.Data(format);
        }

        /// <summary>
        /// 特定のフォーマット・メディアが渡せるかどうか．
        /// </summary>
        /// <param name="format"></param>
        public int QueryGetData(ref FORMATETC format)
        {
            var val = FormatEtcUtil.Exists(Formats(), format);
            Trace(0, $"{Thread.CurrentThread.ManagedThreadId}:IDataObject.QueryGetData({ClipboardUtil.FormatString(format.cfFormat)}) => {val:X}");
            return val;
        }

        /// <summary>
        /// 標準フォーマットの提供（またはエラー）が必要な場合に呼ばれる．（今回実装無し）
        /// </summary>
        /// <param name="formatIn"></param>
        /// <param name="formatOut"></param>
        /// <returns></returns>
        public int GetCanonicalFormatEtc(ref FORMATETC formatIn, out FORMATETC formatOut)
        {
            Trace(0, $"IDataObject.GetCanonicalFormatEtc({ClipboardUtil.FormatString(formatIn.cfFormat)})");
            throw new NotSupportedException();
        }

        /// <summary>
        /// von Pull to Push. SetData はドラッグ・アンド・ドロップでは使わない．
        /// </summary>
        /// <param name="formatIn"></param>
        /// <param name="medium"></param>
        /// <param name="release"></param>
        public void SetData(ref FORMATETC formatIn, ref STGMEDIUM medium, bool release)
        {
            Trace(0, $"{Thread.CurrentThread.ManagedThreadId}:IDataObject.SetData({ClipboardUtil.FormatString(formatIn.cfFormat)})");

            // Only formats that do not depend on a target device can be stored.
            if (formatIn.ptd==IntPtr.Zero)
            {
                // ターゲットに依存しないフォーマットの場合
                if (FormatEtcUtil.Exists(m_setItems.Select(item => item.Format).ToList(), formatIn) == Win32.S_OK)
                {
                    // すでに登録されているサポートフォーマットの場合: the stored medium is released and
                    // the new one is taken below.
                    var format = formatIn;
                    var index = m_setItems.FindIndex(item => FormatEtcUtil.Exists(new List<FORMATETC> { item.Format }, format) == Win32.S_OK);
                    StgMediumUtil.Release(m_setItems[index].Medium);
                    m_setItems.RemoveAt(index);
                }
                if (AcceptsSetData(formatIn, medium))
                {
                    var item = new SetItem();
                    item.Format = formatIn;
                    // A copy is kept so that the caller's medium can be released independently.
                    item.Medium = StgMediumUtil.Copy(medium, formatIn.cfFormat); ;
                    m_setItems.Add(item);

                    // 呼び出した側がdescticしない場合
                    if (release)
                    {
                        // When release is true, ownership passes to this object, so the original
                        // is freed once it has been copied.
                        StgMediumUtil.Release(medium);
                    }
                    return;
                }
            }

            throw new NotSupportedException();
        }

        /// <summary>
        /// 提供可能なフォーマット一覧
        /// </summary>
        /// <param name="direction"></param>
        /// <returns></returns>
        public IEnumFORMATETC EnumFormatEtc(DATADIR direction)
        {
            Trace(1, $"IDataObject.EnumFormatEtc()");

            // Only the list for reading is offered; asking for formats that can be set throws.
            if (direction == DATADIR.DATADIR_GET)
            {
                return new EnumFORMATETC(Formats());
            }
            throw new NotSupportedException();
        }

        /// <summary>
        /// データの変化時に、ドロップ先などに通知するためのラッパー
        /// </summary>
        /// <param name="pFormatetc"></param>
        /// <param name="advf"></param>
        /// <param name="adviseSink"></param>
        /// <param name="connection"></param>
        /// <returns></returns>
        public int DAdvise(ref FORMATETC pFormatetc, ADVF advf, IAdviseSink adviseSink, out int connection)
        {
            Trace(0, $"IDataObject.DAdvise()");
            throw new NotSupportedException();
        }

        /// <summary>
        /// DAdvise() の終了
        /// </summary>
        /// <param name="connection"></param>
        public void DUnadvise(int connection)
        {
            Trace(0, $"IDataObject.DUnadvise()");
            throw new NotSupportedException();
        }

        /// <summary>
        /// DAdvise() の一覧を取得する
        /// </summary>
        public int EnumDAdvise(out IEnumSTATDATA enumAdvise)
        {
            Trace(0, $"IDataObject.EnumDAdvise()");
            throw new NotSupportedException();
        }

        /// <summary>
        /// SetData() されたフォーマット・メディアから一致するものを探す．
        /// </summary>
        /// <param name="format"></param>
        /// <returns></returns>
        protected STGMEDIUM? FindSetData(FORMATETC format)
        {
            var index = m_setItems.FindIndex(item => FormatEtcUtil.Equals(format, item.Format));
            if (index == -1)
            {
                return null;
            }
            return m_setItems[index].Medium;
        }

        private void Trace(int level, string trace)
        {
            // Levels 0 and 1 are used here, so this condition never holds and nothing is written.
            if (3 < level)
            {
                System.Diagnostics.Trace.WriteLine(0, trace);
            }
        }
    }
}
