/*
 * Builds WPF DataGrid columns from ListFieldEntry settings, and finds or removes them again. Every
 * Add overload ends in the four-argument Add. That Add gets a binding from CreateBinding, picks a
 * column class by the entry's ColumnControl, and layers styles for events, max length and
 * alignment. It then sets header, width and sorting before appending the column to the grid.
 * Delete by field name and GetBindingPathFromCurrentCell recognize columns by the path of their
 * Binding, so they see only bound columns. The CSType attached property tags a column with an
 * integer kind, and ComboBoxContent supplies the Code/Show pairs for combo box columns.
 */
namespace WPFUtil.DataGrid
{
  using System;
  using System.Collections.Generic;
  using System.Globalization;
  using System.Reflection;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Data;

  using Util.DataTypeExtension;
  using Util.Object;

  using DataGridControl = System.Windows.Controls.DataGrid;

  /// <summary>
  /// Static helpers only; the class holds no state beyond the attached property registration.
  /// </summary>
  public class Columns
  {
    #region Friendly names for type of column data

    /// <summary>
    /// Attached int property stored on each column; the default 0 means untagged, and Add writes it
    /// only for a nonzero CSType.
    /// </summary>
    public static readonly DependencyProperty CSTypeProperty =
      DependencyProperty.RegisterAttached("CSType", typeof(int), typeof(Columns), new PropertyMetadata(0));
    public static void SetCSType(DependencyObject element, int value)
    {
      element.SetValue(CSTypeProperty, value);
    }
    public static int GetCSType(DependencyObject element)
    {
      return (int)element.GetValue(CSTypeProperty);
    }

    #endregion Friendly names for type of column data

    #region Column collection manipulation

    /// <summary>
    /// Adds one column per entry, in sequence order, skipping entries whose Visible is false; each
    /// new column takes the next display index.
    /// </summary>
    public static void Add(DataGrid dg, IEnumerable<ListFieldEntry> listFieldList)
    {
      foreach (ListFieldEntry lfe in listFieldList)
        if (lfe.Visible)
          Add(dg, lfe);
    }
    public static void Add(DataGrid dg, ListFieldEntry lfe)
    {
      // Appends at the end: DisplayIndex equals the current column count, e.g. 3 for a grid that
      // already holds 3 columns.
      Add(dg, lfe, dg.Columns.Count, null);
    }
    public static void Add(DataGrid dg, ListFieldEntry lfe, IEnumerable<ComboBoxContent> itemsSource)
    {
      Add(dg, lfe, dg.Columns.Count, itemsSource);
    }
    /// <summary>
    /// Returns the type of the property named Fld on the grid's DataContext type, or null when
    /// there is no DataContext or no such public property.
    /// </summary>
    private static Type GetColumnBindingType(DataGrid dg, ListFieldEntry lfe)
    {
      Type tt;
      PropertyInfo pi;

      if (dg.DataContext != null)
      {
        tt = dg.DataContext.GetType();
        if (tt != null)
        {
          pi = tt.GetProperty(lfe.Fld);
          if (pi != null)
            return pi.PropertyType;
        }
      }
      return null;
    }
    /// <summary>
    /// True when the property named Fld on the grid's DataContext type has one of the listed types;
    /// false when the DataContext, the property or its type is missing. Add uses it to right-align
    /// columns that have no explicit alignment.
    /// </summary>
    private static bool IsNumericColumn(DataGrid dg, ListFieldEntry lfe)
    {
      Type tt;
      System.Reflection.PropertyInfo pi;

      if (dg.DataContext != null)
      {
        tt = dg.DataContext.GetType();
        if (tt != null)
        {
          pi = tt.GetProperty(lfe.Fld);
          if (pi != null)
          {
            tt = pi.PropertyType;
            if (tt != null)
            {
              if (   (tt == typeof(int))
                  || (tt == typeof(short))
                  || (tt == typeof(int))
                  || (tt == typeof(decimal))
                 )
                return true;
            }
          }
        }
      }
      return false;
    }
    /// <summary>
    /// Builds a read-only template column whose cell is a TextBlock showing the given binding.
    /// </summary>
    private static DataGridTemplateColumn CreateTextBlockDataGridTemplateColumn(string fld, string sortMemberPath, string foregroundBrush, RoutedEventHandler loadedEventHandler, System.Windows.Data.Binding binding)
    {
      FrameworkElementFactory f;
      DataTemplate dt;
      DataGridTemplateColumn dgc;

      f = new FrameworkElementFactory(typeof(TextBlock));
      f.SetBinding(TextBlock.TextProperty, binding);
      // The Loaded handler fires for each TextBlock the template creates, once per realized cell.
      if (loadedEventHandler != null)
        f.AddHandler(FrameworkElement.LoadedEvent, loadedEventHandler);
      // Foreground binds to a path on the row item, so each row can supply its own brush.
      if (!foregroundBrush.IsEmpty())
      {
        var b = new System.Windows.Data.Binding();
        b.Path = new PropertyPath(foregroundBrush);
        f.SetBinding(TextBlock.ForegroundProperty, b);
      }
      dt = new DataTemplate();
      dt.VisualTree = f;

      dgc = new DataGridTemplateColumn();
      dgc.CellTemplate = dt;
      // Falls back to the field name so the column still sorts; Add later overrides SortMemberPath
      // and IsReadOnly from the entry.
      if (sortMemberPath.IsEmpty())
        dgc.SortMemberPath = fld;
      else
        dgc.SortMemberPath = sortMemberPath;
      dgc.IsReadOnly = true;

      return dgc;
    }
    private static System.Windows.Data.Binding CreateBinding(DataGrid dg, ListFieldEntry lfe)
    {
      System.Windows.Data.Binding b = new System.Windows.Data.Binding(lfe.Fld);
      // If either the entry or the whole grid is read-only, the binding is one-way, so edits never
      // flow back to the source.
      if (lfe.ReadOnly || dg.IsReadOnly)
        b.Mode = System.Windows.Data.BindingMode.OneWay;
      // Pushes each change to the source at once instead of waiting for the cell edit to commit.
      if (lfe.UpdImmediately)
        b.UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged;
      if (lfe.ValueConverter != null)
        b.Converter = lfe.ValueConverter;

      // The empty-string fallback stands in for a missing value in text-like cells; check box and
      // radio button columns bind a checked state, so they keep the default fallback.
      if (lfe.ColumnControl != WPFUtil.DataGrid.ColumnControl.CheckBox && lfe.ColumnControl != WPFUtil.DataGrid.ColumnControl.RadioButton)
        b.FallbackValue = "";

      if (lfe.StringFormat != null)
      {
        b.StringFormat = lfe.StringFormat;

        // "d" and "dt" are shorthands expanded to the current culture's patterns; e.g. under en-US
        // "dt" becomes "M/d/yyyy h:mm:ss tt". Any other format string is used as given.
        if (lfe.StringFormat.Equals("d"))
        {
          b.StringFormat = CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern;
        }
        if (lfe.StringFormat.Equals("dt"))
        {
          b.StringFormat = CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern + " " +
            CultureInfo.CurrentCulture.DateTimeFormat.LongTimePattern;
        }
      }

      return b;
    }
    /// <summary>
    /// Builds one column from the entry and inserts it at displayIx; itemsSource is used only by
    /// combo box columns.
    /// </summary>
    public static void Add(DataGrid dg, ListFieldEntry lfe, int displayIx, IEnumerable<ComboBoxContent> itemsSource)
    {
      System.Windows.Data.Binding b = CreateBinding(dg, lfe);
      DataGridColumn dgc;

      // An entry with no ColumnControl becomes a text box column; an unlisted value returns
      // without adding anything.
      switch (lfe.ColumnControl ?? ColumnControl.TextBox)
      {
        case ColumnControl.TemplateTextBlock:
          dgc = CreateTextBlockDataGridTemplateColumn(lfe.Fld, lfe.SortMemberPath, lfe.ForegroundBrushPath, lfe.LoadedEventHandler, b);
          break;
        case ColumnControl.TextBox:
          System.Windows.Controls.DataGridTextColumn dgtc = new System.Windows.Controls.DataGridTextColumn();

          // A fresh style based on the column's element style is built, its setters are copied in,
          // and the click and loaded handlers are added as event setters on the display element.
          if (lfe.ClickHandler != null || lfe.LoadedEventHandler != null)
          {
            Type TargetType = dgtc.ElementStyle.TargetType;
            Style s = new Style(dgtc.ElementStyle.TargetType, dgtc.ElementStyle);
            foreach (Setter sr in dgtc.ElementStyle.Setters)
              s.Setters.Add(sr);
            if (lfe.ClickHandler != null)
              s.Setters.Add(new EventSetter(DataGridControl.MouseLeftButtonDownEvent, lfe.ClickHandler));
            if (lfe.LoadedEventHandler != null)
              s.Setters.Add(new EventSetter(DataGridControl.LoadedEvent, lfe.LoadedEventHandler));
            dgtc.ElementStyle = s;
          }

          // The editing style, for the TextBox shown while a cell is edited, gets MaxLength and
          // the loaded handler the same way, so the length limit applies only while typing.
          if (lfe.MaxLength.HasValue || lfe.LoadedEventHandler != null)
          {
            Style s = new Style(dgtc.EditingElementStyle.TargetType, dgtc.EditingElementStyle);
            foreach (Setter sr in dgtc.EditingElementStyle.Setters)
              s.Setters.Add(sr);
            if (lfe.MaxLength.HasValue)
              s.Setters.Add(new Setter { Property = TextBox.MaxLengthProperty, Value = lfe.MaxLength.Value });
            if (lfe.LoadedEventHandler != null)
              s.Setters.Add(new EventSetter(DataGridControl.LoadedEvent, lfe.LoadedEventHandler));
            dgtc.EditingElementStyle = s;
          }

          dgc = dgtc;
          break;
        case ColumnControl.Hyperlink:
          dgc = new System.Windows.Controls.DataGridHyperlinkColumn();
          break;
        case ColumnControl.CheckBox:
          System.Windows.Controls.DataGridCheckBoxColumn dgchkb = new System.Windows.Controls.DataGridCheckBoxColumn();

          if (lfe.ClickHandler != null || lfe.LoadedEventHandler != null)
          {
            Style s = new Style(dgchkb.ElementStyle.TargetType, dgchkb.ElementStyle);
            foreach (Setter sr in dgchkb.ElementStyle.Setters)
              s.Setters.Add(sr);
            if (lfe.ClickHandler != null)
              s.Setters.Add(new EventSetter(DataGridControl.MouseLeftButtonDownEvent, lfe.ClickHandler));
            if (lfe.LoadedEventHandler != null)
              s.Setters.Add(new EventSetter(DataGridControl.LoadedEvent, lfe.LoadedEventHandler));
            dgchkb.ElementStyle = s;
          }

          dgc = dgchkb;
          break;
        // RadioButton entries are rendered with a plain check box column.
        case ColumnControl.RadioButton:
          dgc = new System.Windows.Controls.DataGridCheckBoxColumn();
          break;
        // The bound field receives the Code of the chosen ComboBoxContent, while the list shows
        // each item's ToString, which is its Show text.
        case ColumnControl.ComboBox:
          dgc = new System.Windows.Controls.DataGridComboBoxColumn() {
            ItemsSource = itemsSource,
            SelectedValuePath = "Code"
          };
          break;
        // Code columns get an empty template column here; any cell template has to come from the
        // ColumnDefinitionHandler.
        case ColumnControl.Code:
          dgc = new DataGridTemplateColumn();
          break;
        default:
          return;
      }
      // The header alignment falls back to the cell alignment when it is unset.
      HorizontalAlignment? hAlign = lfe.HeaderHorizontalAlignment;
      if(hAlign == null)
        hAlign = lfe.HorizontalAlignment;

      // An explicit cell alignment goes only into a bound column's element style and leaves the
      // header alone; template columns skip it.
      if (lfe.HorizontalAlignment != null)
      {
        if (dgc is System.Windows.Controls.DataGridBoundColumn)
        {
          DataGridBoundColumn dgbc = dgc as System.Windows.Controls.DataGridBoundColumn;
          Style s = new Style(dgbc.ElementStyle.TargetType, dgbc.ElementStyle);
          s.Setters.Add(new Setter(DataGridControl.HorizontalAlignmentProperty, (HorizontalAlignment)lfe.HorizontalAlignment));
          dgbc.ElementStyle = s;
        }
      }
      else if (IsNumericColumn(dg, lfe))
      {
        // With no explicit alignment, numeric bound columns get right-aligned cells and a header
        // aligned by hAlign, or to the right if hAlign is still null.
        if (dgc is System.Windows.Controls.DataGridBoundColumn)
        {
          DataGridBoundColumn dgbc = dgc as System.Windows.Controls.DataGridBoundColumn;
          Style s = new Style(dgbc.ElementStyle.TargetType, dgbc.ElementStyle);
          s.Setters.Add(new Setter(DataGridControl.HorizontalAlignmentProperty, HorizontalAlignment.Right));
          dgbc.ElementStyle = s;
          if (hAlign == null)
            hAlign = HorizontalAlignment.Right;
          // The header style is created when missing, so that a style based on it can be built.
          if (dgbc.HeaderStyle == null)
            dgbc.HeaderStyle = new Style();
          s = new Style(dgbc.HeaderStyle.TargetType, dgbc.HeaderStyle);
          s.Setters.Add(new Setter(Control.HorizontalAlignmentProperty, (HorizontalAlignment)hAlign));
          dgbc.HeaderStyle = s;

        }
      }
      dgc.DisplayIndex = displayIx;
      // The header text gets a trailing space, e.g. "Amount" becomes "Amount ".
      dgc.Header = lfe.Hdr + " ";
      // This replaces the read-only flag that CreateTextBlockDataGridTemplateColumn set.
      dgc.IsReadOnly = lfe.ReadOnly;
      if (lfe.CSType != 0)
        Columns.SetCSType(dgc, lfe.CSType);
      // The binding is attached only when Fld is non-empty, so columns without a field stay
      // unbound. A combo box column binds the field to the selected item's Code.
      if ((dgc is DataGridBoundColumn) && (lfe.Fld != null && lfe.Fld.Length > 0))
        (dgc as DataGridBoundColumn).Binding = b;
      else if ((dgc is DataGridComboBoxColumn) && (lfe.Fld != null && lfe.Fld.Length > 0))
        (dgc as DataGridComboBoxColumn).SelectedValueBinding = b;

      // Width limits and width are applied only when set; otherwise the grid's defaults stay.
      if (lfe.MinWidth.HasValue)
        dgc.MinWidth = (double)lfe.MinWidth;
      if (lfe.MaxWidth.HasValue)
        dgc.MaxWidth = (double)lfe.MaxWidth;
      if (lfe.Width.HasValue)
        dgc.Width = (DataGridLength)lfe.Width;
      // A non-null SortMemberPath replaces the one set earlier, including the field-name fallback
      // of template text columns.
      if (lfe.SortMemberPath != null)
        dgc.SortMemberPath = lfe.SortMemberPath;

      // The handler receives the fully built column and may return a different one; whatever it
      // returns is what gets added.
      if (lfe.ColumnDefinitionHandler != null)
        dgc = lfe.ColumnDefinitionHandler(dgc);
      dg.Columns.Add(dgc);
    }
    /// <summary>
    /// Removes by position; an index outside the column range makes the collection throw.
    /// </summary>
    public static void Delete(DataGrid dg, int columnIx)
    {
      dg.Columns.RemoveAt(columnIx);
    }
    /// <summary>
    /// Removes the first bound column whose Binding path equals Fld; unbound and template columns
    /// are skipped.
    /// </summary>
    public static void Delete(DataGrid dg, string Fld)
    {
      foreach (DataGridColumn col in dg.Columns)
      {
        DataGridBoundColumn dgbc = col as DataGridBoundColumn;
        if (dgbc == null)
          continue;
        System.Windows.Data.Binding b = dgbc.Binding as System.Windows.Data.Binding;
        if (b != null && b.Path != null && Fld.Equals(b.Path.Path))
        {
          dg.Columns.Remove(dgbc);
          // Returning right after Remove ends the foreach before it can continue over the changed
          // collection, which would throw.
          return;
        }
      }
    }
    #endregion Column collection manipulation

    #region Reference a given field value from a selected cell

    /// <summary>
    /// Returns the binding path of the current cell's column. It returns null when the argument is
    /// not a data grid, when the column is not bound, or when the binding is not a plain Binding or
    /// has no path.
    /// </summary>
    public static string GetBindingPathFromCurrentCell(object dataGrid)
    {
      DataGridBoundColumn dgBc;
      System.Windows.Data.Binding b;
      string Result = null;

      if (dataGrid is DataGrid)
      {
        DataGrid dg = dataGrid as DataGrid;
        DataGridCellInfo c = dg.CurrentCell;
        if (dg.CurrentCell.Column is DataGridBoundColumn)
        {
          dgBc = dg.CurrentCell.Column as DataGridBoundColumn;
          if (dgBc.Binding is System.Windows.Data.Binding)
          {
            b = dgBc.Binding as System.Windows.Data.Binding;
            if (b.Path != null)
              Result = b.Path.Path;
          }
        }
      }
      return Result;
    }
    #endregion Reference a given field value from a selected cell

    #region Utility classes

    /// <summary>
    /// An item for combo box columns: Code is what the bound field stores, and Show is what the
    /// list displays.
    /// </summary>
    public class ComboBoxContent
    {
      public string Code { get; set; }
      public string Show { get; set; }

      public ComboBoxContent(string code, string show)
      {
        Code = code;
        Show = show;
      }
      public override string ToString()
      {
        return Show;
      }
    }
    #endregion Utility classes
  }
}
