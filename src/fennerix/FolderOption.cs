/*
 * Holds read-only settings for a folder option: display text, menu and dialog titles, an
 * expandable-list flag and a parameter array. Each parameter is of type List and may carry its
 * item strings and a default index, while a Value pairs that type with a chosen index that can be
 * changed later. The constructors only assign their arguments and check nothing.
 */
namespace fennerix
{
  struct FolderOption
  {
		public readonly string DisplayName;
    public readonly string MenuTitle;
    public readonly bool ListExpandable;
    public readonly string Title;
    public readonly string FolderNameTitle;
    public readonly FolderOption.Parameter[] Parameters;
    /// <summary>
    /// List is the only member, so a parameter or value always describes a choice from a list of
    /// strings.
    /// </summary>
    public enum Type
    {
      List,
    }
    public struct Parameter
    {
      public readonly FolderOption.Type Type;
      public readonly string Name;
      public readonly Parameter.ListT? List;
      public struct ListT
      {
        public readonly string[] Items;
        /// <summary>
        /// Nothing checks this index against Items, so it may fall outside the array.
        /// </summary>
        public readonly int DefaultIndex;
        public ListT(string[] items, int defaultIndex) {
          Items = items;
          DefaultIndex = defaultIndex;
        }
      }
      public Parameter(FolderOption.Type type, string name, Parameter.ListT? list) {
        Type = type;
        Name = name;
        List = list;
      }
    }
    public struct Value
    {
      public readonly FolderOption.Type Type;
      /// <summary>
      /// Unlike the other fields this one is writable, so a chosen index can be changed after
      /// construction; null means nothing is chosen.
      /// </summary>
      public int? List;
      public Value(FolderOption.Type type, int? list) {
        Type = type;
        List = list;
      }
    }
    public FolderOption(
			string displayName,
      string menuTitle,
      bool listExpandable,
      string title,
      string folderNameTitle,
      FolderOption.Parameter[] parameters
    ) {
			DisplayName = displayName;
      MenuTitle = menuTitle;
      ListExpandable = listExpandable;
      Title = title;
      FolderNameTitle = folderNameTitle;
      Parameters = parameters;
    }
  }
}
