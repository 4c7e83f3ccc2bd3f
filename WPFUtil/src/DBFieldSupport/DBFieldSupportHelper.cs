using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;

namespace WPFUtil.DBFieldSupport
{
	/// <summary>
	/// Does the work of IDBFieldSupport for a form or dialog: walks its logical tree and joins
	/// each DB field control to its database field. A control bound in XAML gets DBFieldName and
	/// SourcePropertyName from its binding path; any other gets a two-way binding of its
	/// DBFieldName, or else its name, to the container's DBFieldDataContext (+
	/// DBFieldDataContextSubPath), unless its DefaultBinding is off. Text boxes get
	/// their maximum length and data type from the application (IDBFieldApplication) when the
	/// container names its table (DBFieldTableId).
	/// </summary>
	public class DBFieldSupportHelper
	{
		private IDBFieldSupport _container;

		public DBFieldSupportHelper()
		{
		}

		/// <summary>
		/// Sets up every DB field control under container; each element is handed to the
		/// container's DBFieldSetupBindingsCallback (the container may add its own bindings and
		/// call back here).
		/// </summary>
		public void SetupDBFieldSupport(FrameworkElement container)
		{
			_container = container as IDBFieldSupport;
			SetupDBFieldSupportSub(container, container);
		}

		private void SetupDBFieldSupportSub(FrameworkElement container, FrameworkElement fwe)
		{
			if (fwe == null)
			{
				return;
			}
			if (fwe != container)
			{
				if (_container != null)
				{
					_container.DBFieldSetupBindingsCallback(fwe);
				}
				else
				{
					DBFieldSetupBindingsCallback(fwe);
				}
			}
			foreach (object child in LogicalTreeHelper.GetChildren(fwe))
			{
				SetupDBFieldSupportSub(container, child as FrameworkElement);
			}
		}

		/// <summary>
		/// Joins one element to its database field; elements that are not DB field controls are
		/// left as they are. A combo dialog writes its field itself (through its DataContext), so
		/// it only gets the field's name and sub path.
		/// </summary>
		public void DBFieldSetupBindingsCallback(FrameworkElement fwe)
		{
			if (fwe is DBFieldTextBox)
			{
				DBFieldTextBox textBox = fwe as DBFieldTextBox;
				textBox.DBFieldName = SetupBinding(textBox, TextBox.TextProperty, textBox.DBFieldName ?? textBox.Name, null, textBox.DefaultBinding);
				textBox.SourcePropertyName = textBox.DBFieldName;
				SetupTextBoxFromApplication(textBox);
			}
			else if (fwe is DBFieldCheckBox)
			{
				DBFieldCheckBox checkBox = fwe as DBFieldCheckBox;
				checkBox.DBFieldName = SetupBinding(checkBox, ToggleButton.IsCheckedProperty, checkBox.DBFieldName ?? checkBox.Name, null, true);
				checkBox.SourcePropertyName = checkBox.DBFieldName;
			}
			else if (fwe is DBFieldRadioButton)
			{
				DBFieldRadioButton radioButton = fwe as DBFieldRadioButton;
				radioButton.DBFieldName = SetupBinding(radioButton, ToggleButton.IsCheckedProperty, radioButton.DBFieldName, new DBFieldRadioButton.RBValueConverter(radioButton), true);
				radioButton.SourcePropertyName = radioButton.DBFieldName;
			}
			else if (fwe is DBFieldComboDialog)
			{
				DBFieldComboDialog comboDialog = fwe as DBFieldComboDialog;
				if (string.IsNullOrEmpty(comboDialog.DBFieldName) && comboDialog.DefaultBinding)
				{
					Binding binding = BindingOperations.GetBinding(comboDialog, Selector.SelectedValueProperty);
					if (binding != null && binding.Path != null && !string.IsNullOrEmpty(binding.Path.Path))
					{
						comboDialog.DBFieldName = binding.Path.Path;
					}
					else
					{
						comboDialog.DBFieldName = comboDialog.Name;
						if (comboDialog.DBFieldDataContextSubPath == null && _container != null)
						{
							comboDialog.DBFieldDataContextSubPath = _container.DBFieldDataContextSubPath;
						}
					}
				}
				comboDialog.SourcePropertyName = comboDialog.DBFieldName;
			}
			else if (fwe is DBFieldComboBox)
			{
				DBFieldComboBox comboBox = fwe as DBFieldComboBox;
				comboBox.DBFieldName = SetupBinding(comboBox, Selector.SelectedValueProperty, comboBox.DBFieldName ?? comboBox.Name, null, comboBox.DefaultBinding);
				comboBox.SourcePropertyName = comboBox.DBFieldName;
			}
		}

		/// <summary>
		/// Returns the field name of the control: the path of its binding when it has one, else
		/// dbFieldName, for which a binding is made here unless defaultBinding is off.
		/// </summary>
		private string SetupBinding(FrameworkElement fwe, DependencyProperty property, string dbFieldName, IValueConverter converter, bool defaultBinding)
		{
			Binding binding = BindingOperations.GetBinding(fwe, property);
			if (binding != null)
			{
				return binding.Path != null && !string.IsNullOrEmpty(binding.Path.Path) ? binding.Path.Path : dbFieldName;
			}
			if (string.IsNullOrEmpty(dbFieldName) || !defaultBinding)
			{
				return dbFieldName;
			}
			string subPath = _container != null ? _container.DBFieldDataContextSubPath : null;
			Binding newBinding = new Binding((subPath ?? string.Empty) + dbFieldName);
			newBinding.Mode = BindingMode.TwoWay;
			if (converter != null)
			{
				newBinding.Converter = converter;
			}
			if (_container != null && _container.DBFieldDataContext != null)
			{
				newBinding.Source = _container.DBFieldDataContext;
			}
			fwe.SetBinding(property, newBinding);
			return dbFieldName;
		}

		/// <summary>
		/// The last part of a binding path: the property of the business object.
		/// </summary>
		private static string GetFieldName(string dbFieldName)
		{
			int ix = dbFieldName.LastIndexOf('.');
			return ix >= 0 ? dbFieldName.Substring(ix + 1) : dbFieldName;
		}

		private void SetupTextBoxFromApplication(DBFieldTextBox textBox)
		{
			IDBFieldApplication app = Application.Current as IDBFieldApplication;
			if (app == null || _container == null || !_container.DBFieldTableId.HasValue || string.IsNullOrEmpty(textBox.DBFieldName))
			{
				return;
			}
			short tableId = _container.DBFieldTableId.Value;
			string fieldName = GetFieldName(textBox.DBFieldName);
			int? maxLength = app.DBFieldGetTextBoxMaxInputLength(tableId, fieldName);
			if (maxLength.HasValue && textBox.MaxLength == 0)
			{
				textBox.MaxLength = maxLength.Value;
			}
			if (textBox.DataType == DataTypeEnum.Default)
			{
				textBox.DataType = app.DBFieldGetDataTypeEnum(tableId, fieldName);
			}
		}

		/// <summary>
		/// Hooks each DB field text box under container that has an ImageClickHandler to clicks on
		/// the image of its template; once per text box.
		/// </summary>
		public void DBFieldSetupTextBoxBtnEventHandlers(FrameworkElement container)
		{
			if (container == null)
			{
				return;
			}
			if (container is DBFieldTextBox)
			{
				DBFieldTextBox textBox = container as DBFieldTextBox;
				if (textBox.ImageClickHandler != null && !textBox.fixImageClickHandlerIsSetUpOnce)
				{
					textBox.fixImageClickHandlerIsSetUpOnce = true;
					textBox.PreviewMouseLeftButtonUp += TextBoxImage_PreviewMouseLeftButtonUp;
				}
			}
			foreach (object child in LogicalTreeHelper.GetChildren(container))
			{
				DBFieldSetupTextBoxBtnEventHandlers(child as FrameworkElement);
			}
		}

		private static void TextBoxImage_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			DBFieldTextBox textBox = sender as DBFieldTextBox;
			if (textBox != null && e.OriginalSource is Image && textBox.ImageClickHandler != null)
			{
				textBox.ImageClickHandler(textBox, e);
			}
		}
	}
}
