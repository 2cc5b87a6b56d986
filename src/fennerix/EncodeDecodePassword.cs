using System;
using System.Text;

namespace fennerix {
    /// <summary>
    /// The settings file's own reversible encoding of passwords and pass codes. It keeps a secret
    /// from being read at a glance; it is no encryption. The result is one line of Base64 (safe in
    /// XML): the two seed bytes, the UTF-8 text masked by a stream built from the seed, and a
    /// two-byte check sum of the text.
    /// </summary>
    internal static class EncodeDecodePassword {
        /// <summary>
        /// The same text always gives the same result.
        /// </summary>
        public static string Encode(string text) {
            return Encode(text, 0);
        }

        /// <summary>
        /// Decode reads the seed back from the result, so it need not be kept.
        /// </summary>
        public static string Encode(string text, UInt16 seed) {
            if (text == null) {
                return null;
            }
            var bytes = Encoding.UTF8.GetBytes(text);
            var sum = CheckSum(bytes, seed);
            Mask(bytes, seed);
            var result = new byte[bytes.Length + 4];
            result[0] = (byte)(seed >> 8);
            result[1] = (byte)seed;
            Array.Copy(bytes, 0, result, 2, bytes.Length);
            result[result.Length - 2] = (byte)(sum >> 8);
            result[result.Length - 1] = (byte)sum;
            return Convert.ToBase64String(result);
        }

        /// <summary>
        /// Null when the text is null, not Base64, too short, fails its check sum or is not UTF-8.
        /// </summary>
        public static string Decode(string encoded) {
            if (encoded == null) {
                return null;
            }
            try {
                var data = Convert.FromBase64String(encoded);
                if (data.Length < 4) {
                    return null;
                }
                var seed = (UInt16)((data[0] << 8) | data[1]);
                var bytes = new byte[data.Length - 4];
                Array.Copy(data, 2, bytes, 0, bytes.Length);
                Mask(bytes, seed);
                var sum = CheckSum(bytes, seed);
                if (data[data.Length - 2] != (byte)(sum >> 8) || data[data.Length - 1] != (byte)sum) {
                    return null;
                }
                return new UTF8Encoding(false, true).GetString(bytes);
            } catch (FormatException) {
                return null;
            } catch (ArgumentException) {
                return null;
            }
        }

        /// <summary>
        /// XORs the bytes in place with a stream from a linear congruential generator started at
        /// the seed, so applying it twice gives the bytes back.
        /// </summary>
        private static void Mask(byte[] bytes, UInt16 seed) {
            uint state = 0x5A17u ^ seed;
            for (var i = 0; i < bytes.Length; i++) {
                state = state * 1103515245u + 12345u;
                bytes[i] ^= (byte)(state >> 16);
            }
        }

        private static UInt16 CheckSum(byte[] bytes, UInt16 seed) {
            uint sum = seed;
            foreach (var b in bytes) {
                sum = (sum * 31 + b) & 0xFFFF;
            }
            return (UInt16)sum;
        }
    }
}
