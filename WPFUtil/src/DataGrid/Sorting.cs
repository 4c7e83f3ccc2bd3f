/*
 * Compares two row objects field by field for a data grid sort, reading each field by reflection.
 * The comparer walks its SortDescriptionCollection in order and returns the first nonzero
 * comparison, so later descriptions only break ties. Rows with a true IsEmptyNewItem property are
 * placed after other rows, and nulls sort before values in ascending order. Any exception is
 * reported through Debug.ExceptionAlertOnce, and the two rows then compare as equal.
 */
namespace WPFUtil.DataGrid
{
  using System;
  using System.ComponentModel;
  using System.Windows.Controls;
  using System.Reflection;

  using Util.DataTypeExtension;
  using Util.Object;
  using Util.Diagnostics;

  /// <summary>
  /// Used by DataGrid as a default sorter.
  /// </summary>
  public class Sorting : System.Collections.IComparer
  {
    /// <summary>
    /// Single-key sorter, e.g. ("Name", Ascending).
    /// </summary>
    public Sorting(string sortPropertyName, ListSortDirection direction)
    {
      SortDescriptionCollection = new SortDescriptionCollection();
      SortDescriptionCollection.Add(new SortDescription(sortPropertyName, direction));
    }
    /// <summary>
    /// Keeps the given collection itself, so later changes to it affect this comparer.
    /// </summary>
    public Sorting(SortDescriptionCollection sortDescriptionCollection)
    {
      SortDescriptionCollection = sortDescriptionCollection;
    }

    public System.ComponentModel.SortDescriptionCollection SortDescriptionCollection {get; private set;}

    int System.Collections.IComparer.Compare(object X, object Y)
    {
      int result = 0;

      try
      {
      Type xT;
      Type yT;
      PropertyInfo xPi;
      PropertyInfo yPi;

      xT = X.GetType();
      yT = Y.GetType();

      // The placeholder check runs only when X has the property: if X is the placeholder it goes
      // after Y; otherwise Y is read the same way and put after X if it is the placeholder.
      xPi = xT.GetProperty("IsEmptyNewItem");
      if (xPi != null)
      {
        if ((bool)xPi.GetValue(X, null))
          return 1;
        yPi = yT.GetProperty("IsEmptyNewItem");
        if ((bool)yPi.GetValue(Y, null))
          return -1;
      }

      foreach (SortDescription srtFld in this.SortDescriptionCollection)
      {
        object xValue = null;
        object yValue = null;

        // Simple names are read directly from each object's type; dotted paths go through
        // ObjectHelper.GetValueViaReflection.
        if (srtFld.PropertyName.IndexOf('.') == -1)
        {
          xPi = xT.GetProperty(srtFld.PropertyName);
          yPi = yT.GetProperty(srtFld.PropertyName);

          // If either object lacks the property, the two count as equal and the later descriptions
          // are not checked.
          if (xPi == null || yPi == null)
            return 0;

          xValue = xPi.GetValue(X, null);
          yValue = yPi.GetValue(Y, null);
       }
       else
       {
         ObjectHelper.GetValueViaReflection(X, srtFld.PropertyName, out xValue);
         ObjectHelper.GetValueViaReflection(Y, srtFld.PropertyName, out yValue);
       }

        int? compareResult = null;

        #region Special handling for nulls
        // Null against null is a tie; a lone null sorts first when ascending and last when
        // descending.
        if (xValue == null || yValue == null)
        {
          if (xValue == null)
          {
            if (yValue == null)
              compareResult = 0;
            else
              compareResult = -1; // Extra on the front of an ascending sequence
          }
          else
            if (yValue == null)
            compareResult = 1; // Extra on the front of an ascending sequence
        }
        #endregion //Special handling for nulls

        // A value that is not IComparable leaves compareResult null, so this description counts as
        // a tie and the next one is tried.
        if (!compareResult.HasValue && xValue is IComparable)
        {
          IComparable xComparable = (IComparable)xValue;
          IComparable yComparable = (IComparable)yValue;
          compareResult = xComparable.CompareTo(yValue);
        }

        // Example: with Name ascending then Age descending, X (Ann, 30) and Y (Ann, 40) tie on
        // Name; Age gives -1, reversed to 1, so X follows Y.
        if (compareResult.HasValue)
        {
          // Descending direction, reverses compared result
          if (srtFld.Direction == ListSortDirection.Descending)
            compareResult = -compareResult;

          result = compareResult.Value;
        }

        if (result != 0)
          return result;
      }
      }
      catch (Exception e)
      {
        // Nonzero results return inside the loop, so result is 0 whenever an exception lands here.
        Debug.ExceptionAlertOnce(e);
      }

      return result;
    }
  }
}
