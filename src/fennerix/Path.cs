using System;
using System.Collections.Generic;
using System.Linq;

namespace fennerix
{
    /// <summary>
    /// FiRe Drive で扱うパスの計算を行う.
    /// </summary>
    class Path
    {
        /// <summary>
        /// パスの最後に path部分を追加する.
        /// パスが '/' で終わっていなければパスの最後に'/'を追加する.
        /// path が '/'で始まっている場合は、最初の'/'を削除してから連結する.
        /// </summary>
        /// <param name="path"></param>
        /// <param name="append"></param>
        /// <returns></returns>
        public static string Append(string path, string append)
        {
            // A root of "/" is left as is so the result does not become "//". Last() throws on an
            // empty path.
            if ((path != "/") && (path.Last() != '/'))
            {
                path = path + '/';
            }

            // First() throws when append is empty.
            if (append.First() == '/')
            {
                append = append.Substring(1);
            }
            return path + append;
        }

        /// <summary>
        /// 親ディレクトリのパスを取得する.
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static string Parent(string path)
        {
            var components = Components(path);
            // "a/b/c" gives "a/b"; a single component or an empty path gives "".
            var count = Math.Max(components.Length - 1, 0);
            if (count != 0)
            {
                return string.Join("/", components.Take(count));
            }
            return "";
        }

        /// <summary>
        /// パスの先頭スラッシュ'/'があれば削除する.
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static string RemoveFirstSlash(string path)
        {
            if (path.Count() > 0 && path.First() == '/')
            {
                return path.Substring(1);
            }
            return path;
        }

        /// <summary>
        /// パスの末尾スラッシュ'/'があれば削除する.
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static string RemoveLastSlash(string path)
        {
            if (path.Count() > 0 && path.Last() == '/')
            {
                return path.Remove(path.Count() - 1);
            }
            return path;
        }

        /// <summary>
        /// パスの先頭から指定数分だけ削除する.
        /// パスが '/' で終わっていたらカウントしない.
        /// </summary>
        /// <param name="path">パス</param>
        /// <param name="count">削除数</param>
        /// <returns></returns>
        public static string RemoveFirst(string path, int count = 1)
        {
            var components = Components(path);
            // One extra component is skipped because the leading '/' yields an empty first
            // component. Example: "/a/b/c" with count 1 gives "b/c".
            count = Math.Min(components.Length, count + 1);
            // When nothing would remain, the path comes back unchanged, not empty.
            if (components.Length > count)
            {
                return string.Join("/", components.Skip(count));
            }
            return path;
        }

        /// <summary>
        /// パスの末尾から指定数だけ残す.
        /// パスが '/' で終わっていたらカウントしない.
        /// </summary>
        /// <param name="path"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        public static string Last(string path, int count = 1)
        {
            var components = Components(path);
            count = Math.Min(components.Length, count);
            if (count != 0)
            {
                return string.Join("/", components.Skip(components.Length - count));
            }
            return "";
        }

        /// <summary>
        /// パスのコンポーネントに分解する.
        /// パスが '/' で終わっていたらカウントしない.
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static string[] Components(string path)
        {
            var result = path.Split('/');
            // A trailing '/' leaves an empty last element, which is dropped. A leading '/' still
            // gives an empty first element, and "" gives [""].
            if (2 <= result.Length && result.Last() == "")
            {
                result = result.Take(result.Length - 1).ToArray();
            }
            return result;
        }

        /// <summary>
        /// Components()の逆．文字列のArrayを'/'を間に挿入して文字列に結合する.
        /// </summary>
        /// <param name="components"></param>
        /// <returns></returns>
        public static string Joined(string[] components)
        {
            return string.Join("/", components);
        }

        // パスの配列に部分文字列が含まれている場合、整理した結果を返す。
        public static string[] Unique(string[] paths)
        {

            // The sorted dictionary removes duplicate paths and puts them in ordinal-sorted order
            // before they go into the tree.
            var hash = new SortedDictionary<string, int>();
            foreach (var path in paths)
            {
                hash[path] = 0;
            }

            paths = hash.Keys.ToArray();

            var tree = new PathTree();
            foreach (var path in paths)
            {
                tree.Append(path);
            }

            // Any path that lies inside another path in the set is dropped, leaving only the
            // outermost ones. Each result starts as its path does, with '/' where that is absolute.
            return tree.Paths();

        }

        public static bool Equals(string path1, string path2)
        {
            // GetFullPath resolves the paths against the local file system, and the comparison
            // ignores case.
            return System.IO.Path.GetFullPath(path1).ToLower() == System.IO.Path.GetFullPath(path2).ToLower();
        }

    }
}
