/*
 * Converts between JSON text and nested .NET objects. JsonObject decodes the UTF-8 bytes of a
 * Lib.Data with a recursive-descent Decoder, whose top level must be an object. Objects become
 * Dictionary<string, object>, arrays become List<object>, and scalars become string, bool, null,
 * int or double. Write writes a JSON value's text to a path through Lib.Data. The Decoder keeps
 * one cursor, m_i, over the characters, plus a line and column count that MoveNext updates and
 * Throw reports.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Net.Http.Headers;
using System.Text;
using static Win32;

namespace fennerix
{
    /// <summary>
    /// JSON↔Net Objects変換
    /// </summary>
    internal class JSONSerialization
    {
        /// <summary>
        /// JSON → Net Objects read
        /// </summary>
        /// <returns>オブジェクト</returns>
        public static object JsonObject(Lib.Data data)
        {
            try {
                return new Decoder(data).Execute();
            } catch (InvalidJSONException e) {
                Trace.WriteLine(e);
                // Rethrown after tracing, so callers still receive the parse error together with
                // its position.
                throw;
            }
        }

        /// <summary>
        /// Net Objects → JSON write
        /// </summary>
        public static void Write(JSON json, string path)
        {
            var data = new Lib.Data(json.ToString());
            data.Write(path);
        }

        /// <summary>
        /// JSON Decoder
        /// </summary>
        private class Decoder
        {
            private const char SPACE = ' ';
            private const char TAB = '\t';
            private const char CR = '\r';
            private const char LF = '\n';
            private const char SQ = '\'';
            private const char DQ = '"';
            private const char BACK_SLASH = '\\';
            /// <summary>
            /// Zero-based line and column of the cursor, used only in error messages. m_i indexes
            /// m_buffer and equals its length once the input is used up.
            /// </summary>
            private int m_line;
            private int m_column;
            private int m_i;
            private List<char> m_buffer;
            public Decoder(Lib.Data data)
            {
                var text = Encoding.UTF8.GetString(data.Bytes);
                m_buffer = new List<char>(text.ToCharArray());
                m_i = 0;
            }
            public Dictionary<string, object> Execute()
            {
                // IsLast is tested first so that empty input throws here instead of indexing an
                // empty buffer in SkipSpaces. Whitespace-only input fails because SkipSpaces
                // returns false.
                if (IsLast() || !SkipSpaces() || Current() != '{') {
                    Throw("{で始まらない");
                }
                return GetObject();
            }
            private Dictionary<string, object> GetObject()
            {
                ThrowIf(!MoveNext() || !SkipSpaces(), "オブジェクトが途中で中断");
                Dictionary<string, object> obj = new Dictionary<string, object>();
                while (true) {
                    ThrowIf(IsLast() || !SkipSpaces(), "オブジェクトが途中で中断");
                    if (Matches("}")) {
                        return obj;
                    } else if (Matches(",")) {
                        // A comma is accepted only after at least one member, so a leading comma
                        // throws. A trailing comma also throws, because the next token must then
                        // be a quoted name.
                        ThrowIf(obj.Count() == 0, "オブジェクトに空の要素");
                        ThrowIf(IsLast() || !SkipSpaces(), "オブジェクトが途中で中断");
                    }
                    ThrowIf(Current() != DQ, "オブジェクトの名前なし");
                    string name = GetString();
                    ThrowIf(IsLast() || !SkipSpaces(), "オブジェクトの名前の後で中断");
                    ThrowIf(!Matches(":"), "オブジェクトの名前のコロン無し");
                    ThrowIf(IsLast() || !SkipSpaces(), "オブジェクトの名前のコロンの後で中断");
                    // A repeated name overwrites the earlier value, so the last one wins.
                    obj[name] = GetValue(true);
                }
            }
            private List<object> GetArray()
            {
                List<object> lst = new List<object>();
                ThrowIf(!MoveNext() || !SkipSpaces(), "配列が途中で中断");
                while (true) {
                    ThrowIf(IsLast() || !SkipSpaces(), "配列が途中で中断");
                    if (Matches("]")) {
                        return lst;
                    } else if (Matches(",")) {
                        ThrowIf(lst.Count() == 0, "配列に空の要素");
                        ThrowIf(IsLast() || !SkipSpaces(), "配列が途中で中断");
                    }
                    // Same comma rules as in GetObject: [,1] throws on the count check, and [1,]
                    // fails inside GetValue because ']' is not a value.
                    lst.Add(GetValue(false));
                }
            }
            private object GetValue(bool isObject)
            {
                var ch = Current();
                if (ch == DQ) {
                    return GetString();
                } else if (ch == '{') {
                    return GetObject();
                } else if (ch == '[') {
                    return GetArray();
                } else if (Matches("true")) {
                    return true;
                } else if (Matches("false")) {
                    return false;
                } else if (Matches("null")) {
                    return null;
                } else {
                    var s = GetNumberString();
                    if (s != null) {
                        int i;
                        // Numbers that fit in an int come back as int and anything else as double:
                        // "12" gives 12, while "3000000000" and "1.5" give doubles.
                        if (int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out i)) {
                            return i;
                        }
                        double d;
                        if (double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out d)) {
                            return d;
                        }
                    }
                }
                // Reached when no value form matched. The return after it only satisfies the
                // compiler, since Throw always throws.
                Throw(isObject ? "オブジェクトの不正な値" : "配列の不正な要素");
                return null;
            }
            private string GetString()
            {
                // Called with the cursor on the opening quote. Each pass steps forward first, so
                // that quote is skipped, and input that ends before the closing quote throws.
                var s = "";
                bool escape = false;
                while (true) {
                    ThrowIf(IsLast() || !MoveNext(), "文字列が途中で中断");
                    var ch = Current();
                    if (escape) {
                        switch (ch) {
                            case DQ:
                                s += ch;
                                break;
                            case BACK_SLASH:
                                s += ch;
                                break;
                            case '/':
                                s += ch;
                                break;
                            case 'b':
                                s += '\b';
                                break;
                            case 'f':
                                s += '\f';
                                break;
                            case 'n':
                                s += LF;
                                break;
                            case 'r':
                                s += CR;
                                break;
                            case 't':
                                s += TAB;
                                break;
                            case 'u':
                                s += GetHexaDecimalDigit();
                                break;
                            default:
                                Throw(string.Format("文字列の異常なエスケープ文字({0})", ch));
                                break;
                        }
                        escape = false;
                    } else {
                        if (ch == DQ) {
                            // Leaves the cursor just after the closing quote for the caller.
                            MoveNext();
                            return s;
                        } else if (ch == BACK_SLASH) {
                            escape = true;
                        } else {
                            s += ch;
                        }
                    }
                }
            }
            private char GetHexaDecimalDigit()
            {
                int n = 0;
                for (int i = 0; i < 4; i++) {
                    ThrowIf(!MoveNext(), "文字列\\uの桁数不足");
                    var ch = Current();
                    if ('0' <= ch && ch <= '9') {
                        n = n * 16 + (ch - '0');
                    } else if (('A' <= ch && ch <= 'F') || ('a' <= ch && ch <= 'f')) {
                        // OR with 32 lowercases A to F, so 'C' and 'c' both give 12. The digits
                        // "0041" accumulate to 0x41, which is 'A'.
                        n = n * 16 + (10 + (ch | 32) - 'a');
                    } else {
                        Throw("文字列\\uの異常な値");
                    }
                }
                return (char)n;
            }
            /// <summary>
            /// Leaves the cursor on the first non-blank character and returns true, or returns
            /// false when the input runs out. The caller must keep the cursor in range, because
            /// Current is read before any move.
            /// </summary>
            private bool SkipSpaces()
            {
                do {
                    switch (Current()) {
                        case TAB:
                        case LF:
                        case CR:
                        case SPACE:
                            break;
                        default:
                            return true;
                    }
                } while (MoveNext());
                return false;
            }
            private bool Matches(string pattern)
            {
                var len = pattern.Length;
                // Checks the whole pattern by lookahead before moving, so a partial match consumes
                // nothing. On success it calls MoveNext once per character to keep the column
                // count right.
                if (len <= m_buffer.Count() - m_i) {
                    for (int i = 0; i < len; i++) {
                        if (pattern[i] != Next(i)) {
                            return false;
                        }
                    }
                    for (int i = 0; i < len; i++) {
                        MoveNext();
                    }
                    return true;
                } else {
                    return false;
                }
            }
            /// <summary>
            /// Scans a JSON number by lookahead offset i without moving the cursor. The accepted
            /// form is an optional minus, then a single 0 or a run starting with a nonzero digit,
            /// then an optional fraction that needs digits, then an optional signed exponent that
            /// needs digits. For "-12.5e+3," i reaches 8 and the result is "-12.5e+3" with the
            /// cursor on the comma. "1." returns null.
            /// </summary>
            private string GetNumberString()
            {
                int i = 0;
                var StringError = new Func<string>(() => null);
                var StringBuild = new Func<string>(() => {
                    // Commits the scan by moving m_i and m_column directly; a number contains no
                    // newline, so the line count needs no update.
                    m_i += i;
                    m_column += i;
                    return new string(m_buffer.Skip(m_i - i).Take(i).ToArray());
                });
                var Digits = new Func<bool>(() => {
                    int c = 0;
                    // Next returns null past the end, and the lifted comparisons are then false,
                    // which ends the digit run.
                    for (char? i1 = Next(i); i1 >= '0' && i1 <= '9'; i1 = Next(i))
                    {
                        c++;
                        ++i;
                    }
                    return c != 0;
                });
                if (Next(i) == '-') {
                    ++i;
                }
                if (Next(i) == '0') {
                    ++i;
                } else if (Next(i) >= '1' && Next(i) <= '9') {
                    Digits();
                } else {
                    return StringError();
                }
                if (Next(i) == '.') {
                    ++i;
                    if (!Digits()) {
                        return StringError();
                    }
                }
                if (Next(i) == 'e' || Next(i) == 'E') {
                    ++i;
                    if (Next(i) == '+' || Next(i) == '-') {
                        ++i;
                    }
                    if (!Digits()) {
                        return StringError();
                    }
                }
                return StringBuild();
            }
            private void ThrowIf(bool exp, string message)
            {
                if (exp) {
                    Throw(message);
                }
            }
            private void Throw(string message)
            {
                throw new InvalidJSONException(message, m_line, m_column);
            }
            private char Current()
            {
                return m_buffer[m_i];
            }
            private char? Next(int offset = 0)
            {
                var i = m_i + offset;
                if (i >= m_buffer.Count()) {
                    return null;
                }
                return m_buffer[i];
            }
            private bool MoveNext()
            {
                // Line and column advance for the character being left, so the character after a
                // newline is column 0 of the next line.
                if (Current() == LF) {
                    m_line++;
                    m_column = 0;
                } else {
                    m_column++;
                }
                // Returns false when the cursor has just reached the end. m_i then equals the
                // buffer length, and Current must not be called.
                return ++m_i < m_buffer.Count();
            }
            private bool IsLast()
            {
                return (m_i == m_buffer.Count());
            }
        }
    }
}
