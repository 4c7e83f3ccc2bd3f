/*
 * Supports column sorting: GetSortMemberPath derives the property path a column sorts by, and
 * FindSortDescription finds that path's position in a SortDescriptionCollection.
 */
namespace WPFUtil.DataGrid
{
  using System.ComponentModel;

  using System.Windows.Controls;
  using System.Windows.Data;

  using Util.DataTypeExtension;

  public static class SortingHelpers
  {
    /// <summary>
    /// Uses SortMemberPath when set; otherwise takes the XPath of a bound column's Binding, or else
    /// its Path. A template column without SortMemberPath returns that value unchanged, null or
    /// empty.
    /// </summary>
    public static string GetSortMemberPath(DataGridColumn column)
    {
      string path = column.SortMemberPath;
      if (string.IsNullOrEmpty(path))
      {
        var boundColumn = column as DataGridBoundColumn;
        if (boundColumn != null)
        {
          var binding = boundColumn.Binding as Binding;
          if (binding != null)
          {
            if (!string.IsNullOrEmpty(binding.XPath))
            {
              path = binding.XPath;
            }
            else if (binding.Path != null)
            {
              path = binding.Path.Path;
            }
          }
        }
      }
      return path;
    }
    /// <summary>
    /// Returns the index of the first description whose PropertyName matches by StrEq, or -1; e.g.
    /// for descriptions [Name, Age], "Age" gives 1.
    /// </summary>
    public static int FindSortDescription(SortDescriptionCollection sortDescriptions, string sortPropertyName)
    {
      int foundIndex = -1;
      int index = 0;

      foreach (SortDescription sr in sortDescriptions)
      {
        if (sr.PropertyName.StrEq(sortPropertyName))
        {
          foundIndex = index;
          break;
        }
        index++;
      }
      return foundIndex;
    }
  }
}
