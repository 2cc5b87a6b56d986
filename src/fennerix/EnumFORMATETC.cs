using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices.ComTypes;

namespace fennerix
{
    /// <summary>
    /// FORMATETCの列挙・管理
    /// 取得中に更新されると問題があるので、あくまでローカル変数で扱う。
    /// </summary>
    class EnumFORMATETC : IEnumFORMATETC
    {
        int m_position;
        List<FORMATETC> m_formats;

        public EnumFORMATETC(List<FORMATETC> formats)
        {
            m_formats = formats;
        }

        protected EnumFORMATETC()
        {
        }

        /// <summary>
        /// コレクションの指定された数の項目を取得する(IEnumFORMATETC)．
        /// http://msdn.microsoft.com/ja-jp/library/cc839659.aspx
        /// </summary>
        /// <param name="celt"></param>
        /// <param name="rgelt"></param>
        /// <param name="pceltFetched"></param>
        /// <returns></returns>
        public int Next(int celt, FORMATETC[] rgelt, int[] pceltFetched)
        {
            int returnValue = Win32.S_OK;

            int numObjectsFetched = 0;

            // Return S_FALSE if no elements remain.
            if (this.m_position < m_formats.Count())
            {
                // Fetch celt objects.
                for (int i = 0; i < celt; i++)
                {
                    // rgelt must hold at least celt entries.
                    if (m_position < m_formats.Count())
                    {
                        rgelt[i] = m_formats[m_position];
                        m_position++;
                        numObjectsFetched++;
                    }
                }
                // S_FALSE when fewer than celt were left.
                returnValue = numObjectsFetched == celt ? Win32.S_OK : Win32.S_FALSE;

            }
            else
            {
                returnValue = Win32.S_FALSE;
            }

            // If the caller provided a pointer, return the number of elements fetched.
            if (pceltFetched != null && pceltFetched.Count() != 0)
            {
                pceltFetched[0] = numObjectsFetched;
            }
            return returnValue;
        }

        /// <summary>
        /// 未反復項目の指定された数分を読み飛ばす(IEnumFORMATETC)．
        /// http://msdn.microsoft.com/ja-jp/library/cc839673.aspx
        /// </summary>
        /// <param name="celt"></param>
        /// <returns></returns>
        public int Skip(int celt)
        {
            // Skipping past the end clamps to the end and returns S_FALSE.
            var result = m_position + celt <= m_formats.Count() ? Win32.S_OK : Win32.S_FALSE;
            m_position = Math.Min(m_position + celt, m_formats.Count());
            return result;
        }

        /// <summary>
        /// インデックスを初期化する(IEnumFORMATETC)．
        /// http://msdn.microsoft.com/ja-jp/library/cc839644.aspx
        /// </summary>
        /// <returns></returns>
        public int Reset()
        {
            this.m_position = 0;
            return Win32.S_OK;
        }

        /// <summary>
        /// 複製を生成する(IEnumFORMATETC)．
        /// http://msdn.microsoft.com/ja-jp/library/cc818823.aspx
        /// </summary>
        /// <param name="newEnum"></param>
        /// <returns></returns>
        public void Clone(out IEnumFORMATETC newEnum)
        {
            newEnum = Clone();
        }

        public EnumFORMATETC Clone()
        {
            // 現在のインデックスごと複製して返す．
            return new EnumFORMATETC()
            {
                m_position = m_position,
                m_formats = m_formats.Select(item => item).ToList()
            };
        }
    }
}
