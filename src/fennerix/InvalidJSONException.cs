using System;

namespace fennerix
{
    /// <summary>
    /// JSON text that cannot be read, or a value of the wrong type. Line and Column count from 0
    /// and are -1 when the fault has no place in the text.
    /// </summary>
    internal class InvalidJSONException : Exception
    {
        public readonly int Line;
        public readonly int Column;

        public InvalidJSONException(string message) : base(message)
        {
            Line = -1;
            Column = -1;
        }

        public InvalidJSONException(string message, int line, int column) : base(string.Format("{0} (line {1}, column {2})", message, line, column))
        {
            Line = line;
            Column = column;
        }
    }
}
