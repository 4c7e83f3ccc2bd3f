/*
 * Holds the settings for one grid column, which Columns.Add reads to build and style that column.
 * Each property is a plain stored value with no checks, and an unset nullable value tells Add to
 * keep the column's default. Visible defaults to true, and the list overload of Add skips entries
 * whose Visible is false. The static Star, Auto and size-to members return fresh DataGridLength
 * values for assigning to Width.
 */
namespace WPFUtil.DataGrid
{
  using System;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Data;
  using WPFUtil.DataGrid;

  using Util.DataTypeExtension;

  public class ListFieldEntry
  {
    private string _hdr;
    private string _fld;
    private double? _minWidth;
    private double? _maxWidth;
    private DataGridLength? _width;
    private bool _visible = true;
    private bool _readOnly;
    private ColumnControl? _columnControl;
    private string _stringFormat;
    private int? _maxLength;
    private bool _updImmediately;
    private IValueConverter _valueConverter;
    private string _sortMemberPath;
    private Delegate _clickHandler;
    private RoutedEventHandler _loadedEventHandler;
    private HorizontalAlignment? _headerHorizontalAlignment;
    private HorizontalAlignment? _horizontalAlignment;
    private string _foregroundBrushPath;
    private ColumnDefinitionHandlerDelegate _columnDefinitionHandler;
    private string userFieldName;

    public ListFieldEntry()
    {
    }
    public bool IsFixed { get; set; }
    public string Hdr
    {
      get { return _hdr; }
      set { _hdr = value; }
    }
    /// <summary>
    /// Names the property path the column binds to; when it is null or empty, bound columns are
    /// left without a binding.
    /// </summary>
    public string Fld
    {
      get { return _fld; }
      set { _fld = value; }
    }
    public double? MinWidth
    {
      get { return _minWidth; }
      set { _minWidth = value; }
    }
    public double? MaxWidth
    {
      get { return _maxWidth; }
      set { _maxWidth = value; }
    }
    public DataGridLength? Width
    {
      get { return _width; }
      set { _width = value; }
    }
    /// <summary>
    /// Write-only shorthand that stores a pixel width in Width, e.g. PixWidth = 120 gives a
    /// 120-pixel column.
    /// </summary>
    public int PixWidth
    {
      set { _width = new DataGridLength((double)value); }
    }
    /// <summary>
    /// Star columns share leftover space by weight, so a Star2 column gets twice the width of a
    /// Star column.
    /// </summary>
    public static DataGridLength Star { get { return new DataGridLength(1, DataGridLengthUnitType.Star); } }
    public static DataGridLength Star2 { get { return new DataGridLength(2, DataGridLengthUnitType.Star); } }
    public static DataGridLength Star3 { get { return new DataGridLength(3, DataGridLengthUnitType.Star); } }
    public static DataGridLength Auto { get { return new DataGridLength(1, DataGridLengthUnitType.Auto); } }
    public static DataGridLength SizeToCells { get { return new DataGridLength(1, DataGridLengthUnitType.SizeToCells); } }
    public static DataGridLength SizeToHeader { get { return new DataGridLength(1, DataGridLengthUnitType.SizeToHeader); } }
    public bool Visible
    {
      get { return _visible; }
      set { _visible = value; }
    }

    /// <summary>
    /// Makes both the binding one-way and the column itself read-only.
    /// </summary>
    public bool ReadOnly
    {
      get { return _readOnly; }
      set { _readOnly = value; }
    }
    /// <summary>
    /// Add treats null as TextBox.
    /// </summary>
    public ColumnControl? ColumnControl
    {
      get { return _columnControl; }
      set { _columnControl = value; }
    }
    /// <summary>
    /// CreateBinding expands "d" and "dt" to culture date patterns and passes any other value
    /// through as the binding's string format.
    /// </summary>
    public string StringFormat
    {
      get { return _stringFormat; }
      set { _stringFormat = value; }
    }
    /// <summary>
    /// Applied only to the editing TextBox of text box columns.
    /// </summary>
    public int? MaxLength
    {
      get { return _maxLength; }
      set { _maxLength = value; }
    }
    /// <summary>
    /// When true, the binding updates its source on every property change rather than on commit.
    /// </summary>
    public bool UpdImmediately
    {
      get { return _updImmediately; }
      set { _updImmediately = value; }
    }
    public IValueConverter ValueConverter
    {
      get { return _valueConverter; }
      set { _valueConverter = value; }
    }
    public string SortMemberPath
    {
      get { return _sortMemberPath; }
      set { _sortMemberPath = value; }
    }
    /// <summary>
    /// Attached to MouseLeftButtonDown on text box and check box cells, so its type has to match
    /// that event's handler type.
    /// </summary>
    public Delegate ClickHandler
    {
      get { return _clickHandler; }
      set { _clickHandler = value; }
    }
    /// <summary>
    /// Attached to Loaded of the cell elements in text box, check box and template text columns;
    /// text box columns hook it on both the display and the editing element.
    /// </summary>
    public RoutedEventHandler LoadedEventHandler
    {
      get { return _loadedEventHandler; }
      set { _loadedEventHandler = value; }
    }
    /// <summary>
    /// Aligns the header only for numeric columns that have no HorizontalAlignment.
    /// </summary>
    public HorizontalAlignment? HeaderHorizontalAlignment
    {
      get { return _headerHorizontalAlignment; }
      set { _headerHorizontalAlignment = value; }
    }
    public HorizontalAlignment? HorizontalAlignment
    {
      get { return _horizontalAlignment; }
      set { _horizontalAlignment = value; }
    }
    /// <summary>
    /// A property path on the row item that supplies the text brush; only TemplateTextBlock columns
    /// use it.
    /// </summary>
    public string ForegroundBrushPath
    {
      get { return _foregroundBrushPath; }
      set { _foregroundBrushPath = value; }
    }
    /// <summary>
    /// Receives the built column and returns the one that Add inserts, letting callers adjust or
    /// replace it.
    /// </summary>
    public delegate DataGridColumn ColumnDefinitionHandlerDelegate(DataGridColumn dGC);
    public ColumnDefinitionHandlerDelegate ColumnDefinitionHandler
    {
      get { return _columnDefinitionHandler; }
      set { _columnDefinitionHandler = value; }
    }
    /// <summary>
    /// Copied to the Columns.CSType attached property when nonzero.
    /// </summary>
    public int CSType { get; set; }
    public bool IsUserField
    {
      // True when UserFieldName.HasValue() holds.
      get { return UserFieldName.HasValue(); }
    }
    public string UserFieldName
    {
      get { return userFieldName; }
      set { userFieldName = value; }
    }
    /// <summary>
    /// Shows the header text wherever the entry is displayed as a string.
    /// </summary>
    public override string ToString()
    {
      return Hdr;
    }
  }
}
