/*
 * Gives a TextBox the settings and state that other code reads and writes: the field name, data
 * type, source property name and a default-binding switch, plus flags for errors, valid content,
 * images and scope. The class has no behaviour of its own; every member only stores a value.
 * HasError, HasValidContent, Scope and the four image flags are dependency properties, so styles,
 * triggers and bindings can react to them. HasWarning, ErrorText, the stored tooltip and the image
 * click handler are plain fields and raise no change notification. IErrorSupport and IScopeSupport
 * are met by these same members, and SetScope/GetScope go through the Scope dependency property.
 */
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Util.DataTypeExtension;
using WPFUtil.Validation;
using WPFUtil.WindowSupport;


namespace WPFUtil.DBFieldSupport
{
  public class DBFieldTextBox: TextBox, IErrorSupport, IScopeSupport
  {
    public DBFieldTextBox()
    {
    }

    /// <summary>
    /// Starts as true, so a new box follows DefaultBinding unless a caller clears it.
    /// </summary>
    private bool _defaultBinding = true;
    /// <summary>
    /// 表示するかどうかのデフォルト値がパーシスの DefaultBinding 情報から決められる場合にデフォルトになるようにします。
    /// </summary>
    public bool DefaultBinding
    {
      get { return _defaultBinding; }
      set { _defaultBinding = value; }
    }


    /// <summary>
    /// Null until assigned, and stored exactly as given with no check against anything.
    /// </summary>
    private string _dbFieldName;
    public string DBFieldName
    {
      get { return _dbFieldName; }
      set { _dbFieldName = value; }
    }


    /// <summary>
    /// While unset it holds the enum's zero value, and GetDBFieldTextBoxDataType returns that same
    /// value.
    /// </summary>
    private DataTypeEnum _dataType;
    /// <summary>
    /// この indexbox のデータのタイプ。
    /// </summary>
    public DataTypeEnum DataType
    {
      get { return _dataType; }
      set { _dataType = value; }
    }

    private string _sourcePropertyName;
    /// <summary>
    /// この index box を SetBinding した時に指定した側のプロパティ名。
    /// </summary>
    public string SourcePropertyName
    {
      get { return _sourcePropertyName; }
      set { _sourcePropertyName = value; }
    }

    #region IErrorSupport Members

    /// <summary>
    /// Registered with no default value and no change callback, so it starts false and setting it
    /// only stores the value. Because it is a dependency property, style triggers and bindings
    /// still see each change.
    /// </summary>
    public static readonly DependencyProperty HasErrorProperty =
          DependencyProperty.RegisterAttached("HasError",
          typeof(bool), typeof(DBFieldTextBox),
          new FrameworkPropertyMetadata((PropertyChangedCallback)null));

    public bool HasError
    {
      get { return (bool)GetValue(HasErrorProperty); }
      set { SetValue(HasErrorProperty, value); }
    }

    /// <summary>
    /// Unlike HasError, this is a plain field, so changing it raises no property-change
    /// notification and bindings or triggers will not pick it up.
    /// </summary>
    private bool _hasWarning;

    public bool HasWarning
    {
      get { return _hasWarning; }
      set { _hasWarning = value; }
    }


    private string _errorText;

    public string ErrorText
    {
      get { return _errorText; }
      set { _errorText = value; }
    }

    /// <summary>
    /// Typed as object so it can hold whatever a ToolTip holds; this class only keeps it and never
    /// applies it.
    /// </summary>
    private object _toolTipNormalStoredDuringError;

    public object ToolTipNormalStoredDuringError
    {
      get { return _toolTipNormalStoredDuringError; }
      set { _toolTipNormalStoredDuringError = value; }
    }

    /// <summary>
    /// The four image flags use the same pattern as HasError. Each defaults to false, has no
    /// callback and is only stored here.
    /// </summary>
    public static readonly DependencyProperty HasMobilePhoneImageProperty =
      DependencyProperty.RegisterAttached("HasMobilePhoneImage",
      typeof(bool), typeof(DBFieldTextBox),
      new FrameworkPropertyMetadata((PropertyChangedCallback)null));

    public bool HasMobilePhoneImage
    {
      get { return (bool)GetValue(HasMobilePhoneImageProperty); }
      set { SetValue(HasMobilePhoneImageProperty, value); }
    }

    public static readonly DependencyProperty HasEmailImageProperty =
      DependencyProperty.RegisterAttached("HasEmailImage",
      typeof(bool), typeof(DBFieldTextBox),
      new FrameworkPropertyMetadata((PropertyChangedCallback)null));

    public bool HasEmailImage
    {
      get { return (bool)GetValue(HasEmailImageProperty); }
      set { SetValue(HasEmailImageProperty, value); }
    }

    public static readonly DependencyProperty HasWebImageProperty =
      DependencyProperty.RegisterAttached("HasWebImage",
      typeof(bool), typeof(DBFieldTextBox),
      new FrameworkPropertyMetadata((PropertyChangedCallback)null));

    public bool HasWebImage
    {
      get { return (bool)GetValue(HasWebImageProperty); }
      set { SetValue(HasWebImageProperty, value); }
    }

    public static readonly DependencyProperty HasSubDlgImageProperty =
      DependencyProperty.RegisterAttached("HasSubDlgImage",
      typeof(bool), typeof(DBFieldTextBox),
      new FrameworkPropertyMetadata((PropertyChangedCallback)null));

    public bool HasSubDlgImage
    {
      get { return (bool)GetValue(HasSubDlgImageProperty); }
      set { SetValue(HasSubDlgImageProperty, value); }
    }

    public static readonly DependencyProperty HasValidContentProperty =
          DependencyProperty.RegisterAttached("HasValidContent",
          typeof(bool), typeof(DBFieldTextBox),
          new FrameworkPropertyMetadata((PropertyChangedCallback)null));
    public bool HasValidContent
    {
      get { return (bool)GetValue(HasValidContentProperty); }
      set { SetValue(HasValidContentProperty, value); }
    }

    /// <summary>
    /// A string that defaults to null. SetScope and GetScope below go through this property, so a
    /// binding on Scope and the interface methods always see the same value.
    /// </summary>
    public static readonly DependencyProperty ScopeProperty =
      DependencyProperty.RegisterAttached("Scope",
      typeof(string), typeof(DBFieldTextBox),
      new FrameworkPropertyMetadata((PropertyChangedCallback)null));

    public string Scope
    {
      get { return (string)GetValue(ScopeProperty); }
      set { SetValue(ScopeProperty, value); }
    }

    #endregion

    #region IScopeSupport メンバ

    public void SetScope(string scope)
    {
      this.Scope = scope;
    }

    public string GetScope()
    {
      return this.Scope;
    }

    #endregion

    /// <summary>
    /// Only stored; nothing in this class attaches it to an event.
    /// </summary>
    private MouseButtonEventHandler _imageClickHandler;

    public MouseButtonEventHandler ImageClickHandler
    {
      get { return _imageClickHandler; }
      set { _imageClickHandler = value; }
    }

    /// <summary>
    /// The data type that decides which keys the field accepts.
    /// </summary>
    public DataTypeEnum GetDBFieldTextBoxDataType()
    {
      return DataType;
    }

    /// <summary>
    /// A public field that is false until a caller sets it; this class never reads it.
    /// </summary>
    public bool fixImageClickHandlerIsSetUpOnce;
  }
}
