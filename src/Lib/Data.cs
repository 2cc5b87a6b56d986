/*
 * Holds bytes in an array that may be longer than the data: m_length counts the bytes in use,
 * Append grows the array ahead of need, and Bytes trims it before handing it out.
 */
using System;
using System.IO;
using System.Text;

namespace Lib
{
    /// <summary>
    /// A growable byte buffer. Bytes is always exactly Length bytes long.
    /// </summary>
    public class Data
    {
        /// <summary>
        /// Capacity; only the first m_length bytes are data.
        /// </summary>
        byte[] m_bytes;
        int m_length;

        public Data()
        {
            m_bytes = new byte[0];
        }

        /// <summary>
        /// The text as UTF-8 without a byte order mark.
        /// </summary>
        public Data(string text) : this(Encoding.UTF8.GetBytes(text))
        {
        }

        /// <summary>
        /// A null array gives empty data.
        /// </summary>
        public Data(byte[] bytes)
        {
            // The given array is kept, not copied, so later changes to it show in this Data.
            m_bytes = bytes ?? new byte[0];
            m_length = m_bytes.Length;
        }

        public Data(byte[] bytes, int offset, int length)
        {
            m_bytes = new byte[length];
            Buffer.BlockCopy(bytes, offset, m_bytes, 0, length);
            m_length = length;
        }

        public int Length { get { return m_length; } }

        public byte[] Bytes
        {
            get
            {
                if (m_bytes.Length != m_length) {
                    // After an Append has left spare room, this trims the array so callers see
                    // exactly the data.
                    Array.Resize(ref m_bytes, m_length);
                }
                return m_bytes;
            }
        }

        public void Append(Data data)
        {
            Append(data.m_bytes, 0, data.m_length);
        }

        public void Append(byte[] bytes, int offset, int length)
        {
            if (m_bytes.Length < m_length + length) {
                // Growth at least doubles the array: with 10 of 10 bytes used, appending 3 grows
                // it to max(13, 20) = 20.
                Array.Resize(ref m_bytes, Math.Max(m_length + length, m_bytes.Length * 2));
            }
            Buffer.BlockCopy(bytes, offset, m_bytes, m_length, length);
            m_length += length;
        }

        public Data SubData(int offset, int length)
        {
            return new Data(m_bytes, offset, length);
        }

        public void Write(string path)
        {
            using (var stream = new FileStream(path, FileMode.Create, FileAccess.Write)) {
                // Only the bytes in use are written; FileMode.Create replaces an existing file.
                stream.Write(m_bytes, 0, m_length);
            }
        }

        public static Data Read(string path)
        {
            return new Data(File.ReadAllBytes(path));
        }
    }
}
