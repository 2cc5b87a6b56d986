namespace fennerix {
    static class StringExtensions {
        /// <summary>
        /// Path.Append as an extension: "a".Append("b") gives "a/b".
        /// </summary>
        public static string Append(this string path, string append) {
            return Path.Append(path, append);
        }
    }
}
