/*
 * Holds a DirectoryTreeItem with its full path and an opened flag; the two-argument constructor
 * chains to the three-argument one with IsOpened false, and all three properties stay settable.
 */
namespace Util.IO
{
  public class DirectoryTreeInfo
  {
    public DirectoryTreeInfo( DirectoryTreeItem directoryTreeItem, string fullPath ) : this( directoryTreeItem, fullPath, false )
    {
    }

    public DirectoryTreeInfo( DirectoryTreeItem directoryTreeItem, string fullPath, bool isOpened )
    {
      DirectoryTreeItem = directoryTreeItem;
      FullPath = fullPath;
      IsOpened = isOpened;
    }

    public DirectoryTreeItem DirectoryTreeItem
    {
      get;
      set;
    }

    public string FullPath
    {
      get;
      set;
    }

    public bool IsOpened
    {
      get;
      set;
    }
  }
}
