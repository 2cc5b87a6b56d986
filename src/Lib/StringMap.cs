using System;
using System.Collections.Generic;

namespace Lib
{
    /// <summary>
    /// String to string map in ordinal key order; reading a missing key gives null.
    /// </summary>
    public class StringMap : SortedDictionary<string, string>
    {
        public StringMap() : base(StringComparer.Ordinal)
        {
        }

        public StringMap(IDictionary<string, string> map) : base(map, StringComparer.Ordinal)
        {
        }

        public new string this[string key]
        {
            get
            {
                string value;
                return TryGetValue(key, out value) ? value : null;
            }
            set { base[key] = value; }
        }

        public StringMap Clone()
        {
            return new StringMap(this);
        }
    }
}
