/*
 * Stores a set of slash-separated paths as a tree of components, so that any path lying under
 * another stored path is absorbed by it. Path.Unique feeds it sorted, deduplicated paths. A node
 * whose Children is null marks the end of a stored path. Paths walks the tree depth first in key
 * order to rebuild the outermost paths.
 */
using System.Collections.Generic;
using System.Linq;

namespace fennerix
{
    /// <summary>
    /// パスの集合のためのデータ構造．
    /// </summary>
    class PathTree
    {
        // 子のパスを格納するリスト．
        SortedDictionary<string, PathTree> Children;

        // メソッド
        public void Append(string path)
        {
            var fragments = Path.Components(path);
            var tree = this;
            foreach (var fragment in fragments)
            {
                if (tree.Children == null)
                {
                    // Child dictionaries are created lazily, so a node stays a leaf until
                    // something is appended below it.
                    tree.Children = new SortedDictionary<string, PathTree>();
                }
                if (!tree.Children.ContainsKey(fragment))
                {
                    // A new node starts with null Children and remains a leaf unless later
                    // fragments of this path extend it.
                    tree.Children[fragment] = new PathTree();
                    tree = tree.Children[fragment];
                }
                else
                {
                    tree = tree.Children[fragment];
                    // Reaching an existing leaf means a shorter stored path already covers this
                    // one, so the remaining fragments are discarded. A shorter path appended after
                    // a longer one is never marked as a leaf, so prefixes must come first, as the
                    // sorting in Path.Unique ensures.
                    if (tree.Children == null)
                    {
                        // 追加予定の子がすでに親として登録されている。
                        break;
                    }
                }
            }
        }

        // ツリーに記録されているベルのパスを返す．
        public string[] Paths()
        {
            var results = new List<string>();
            if (Children != null)
            {
                // A top-level key is the path's first component: "" for an absolute path, so a
                // leaf there is the root "/".
                foreach (var key in Children.Keys)
                {
                    if (Children[key].Children == null)
                    {
                        results.Add(key == "" ? "/" : key);
                    }
                    Children[key].Paths(key, results);
                }

            }
            return results.ToArray();
        }
        //ツリーに記録されているベルのパスを解釈して、指定された配列に格納する．
        private void Paths(string parent, List<string> results)
        {
            if (Children != null)
            {
                foreach (var key in Children.Keys)
                {
                    var child = Children[key];
                    // Joining parent "" with "a" gives "/a", which restores the leading slash of
                    // an absolute path. A relative "x/y" comes back as "x/y".
                    var path = parent + "/" + key;

                    if (child.Children == null)
                    {
                        results.Add(path);
                    }
                    child.Paths(path, results);
                }
            }
        }

    }
}
