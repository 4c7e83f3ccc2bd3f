using System.Collections;
using System.Windows;
using System.Windows.Controls;
using WPFUtil.Validation;

namespace WPFUtil.DBFieldSupport
{
	/// <summary>
	/// Combo box bound to a database field (DBFieldName, also written DBField in XAML). It carries
	/// the same error and scope state as DBFieldTextBox; SetItemsSource is the one way callers
	/// fill it, so derived combos can hold back large sources.
	/// </summary>
	public class DBFieldComboBox : ComboBox, IErrorSupport
	{
		public DBFieldComboBox()
		{
		}

		private string _dbFieldName;
		public string DBFieldName
		{
			get { return _dbFieldName; }
			set { _dbFieldName = value; }
		}

		/// <summary>
		/// The XAML name of DBFieldName.
		/// </summary>
		public string DBField
		{
			get { return DBFieldName; }
			set { DBFieldName = value; }
		}

		/// <summary>
		/// When true, a new items source selects its first item.
		/// </summary>
		public bool SetSelectionAsFirstItem { get; set; }

		private bool _defaultBinding = true;
		/// <summary>
		/// When false, DBFieldSupportHelper makes no binding for the field: the caller binds it.
		/// </summary>
		public bool DefaultBinding
		{
			get { return _defaultBinding; }
			set { _defaultBinding = value; }
		}

		private bool _allowEmpty = true;
		/// <summary>
		/// When false, the user cannot clear the selection (Delete or Backspace on the closed
		/// combo); a value must stay chosen.
		/// </summary>
		public bool AllowEmpty
		{
			get { return _allowEmpty; }
			set { _allowEmpty = value; }
		}

		/// <summary>
		/// Delete and Backspace clear the selection when AllowEmpty is set.
		/// </summary>
		protected override void OnPreviewKeyDown(System.Windows.Input.KeyEventArgs e)
		{
			base.OnPreviewKeyDown(e);
			if (!e.Handled && !IsEditable && !IsDropDownOpen && AllowEmpty &&
				(e.Key == System.Windows.Input.Key.Delete || e.Key == System.Windows.Input.Key.Back))
			{
				SelectedIndex = -1;
				e.Handled = true;
			}
		}

		/// <summary>
		/// Fills the combo and names the item properties it shows and gives as value.
		/// </summary>
		public virtual bool InitCombo(IEnumerable itemsSource, string displayMemberPath, string selectedValuePath)
		{
			DisplayMemberPath = displayMemberPath;
			SelectedValuePath = selectedValuePath;
			SetItemsSource(itemsSource);
			return true;
		}

		/// <summary>
		/// Fills the combo; selects the first item when SetSelectionAsFirstItem is set.
		/// </summary>
		public virtual void SetItemsSource(IEnumerable newItemsSource)
		{
			ItemsSource = newItemsSource;
			if (SetSelectionAsFirstItem && newItemsSource != null && Items.Count > 0)
			{
				SelectedIndex = 0;
			}
		}

		#region IErrorSupport Members

		public static readonly DependencyProperty HasErrorProperty =
			DependencyProperty.RegisterAttached("HasError",
			typeof(bool), typeof(DBFieldComboBox),
			new FrameworkPropertyMetadata((PropertyChangedCallback)null));

		public bool HasError
		{
			get { return (bool)GetValue(HasErrorProperty); }
			set { SetValue(HasErrorProperty, value); }
		}

		public bool HasWarning { get; set; }

		public string ErrorText { get; set; }

		public string SourcePropertyName { get; set; }

		public object ToolTipNormalStoredDuringError { get; set; }

		#endregion
	}
}
