namespace Util.IO
{
  /// <summary>
  /// What a node in a directory tree stands for.
  /// </summary>
  public enum DirectoryTreeItem
  {
    Folder,
    File,
    LogFile
  }
}
