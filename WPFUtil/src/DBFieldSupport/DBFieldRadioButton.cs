using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using WPFUtil.Validation;

namespace WPFUtil.DBFieldSupport
{
	/// <summary>
	/// Radio button bound to a database field: it is checked while the field holds RBValue, and
	/// checking it writes RBValue to the field. The buttons of one field share a GroupName.
	/// </summary>
	public class DBFieldRadioButton : RadioButton, IErrorSupport
	{
		public DBFieldRadioButton()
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
		/// The field value this button stands for.
		/// </summary>
		public object RBValue { get; set; }

		/// <summary>
		/// Converts between the field value and the button's IsChecked: checked when the value
		/// equals RBValue (compared by value, enums by their number too); an unchecked button
		/// leaves the field alone.
		/// </summary>
		public class RBValueConverter : IValueConverter
		{
			private readonly DBFieldRadioButton _radioButton;

			public RBValueConverter(DBFieldRadioButton radioButton)
			{
				_radioButton = radioButton;
			}

			public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
			{
				return IsEqualValue(value, _radioButton.RBValue);
			}

			public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
			{
				if (value is bool && (bool)value)
				{
					object rbValue = _radioButton.RBValue;
					if (rbValue != null && targetType != null)
					{
						Type type = Nullable.GetUnderlyingType(targetType) ?? targetType;
						if (type.IsEnum && !(rbValue.GetType() == type))
						{
							return Enum.ToObject(type, System.Convert.ToInt64(rbValue, CultureInfo.InvariantCulture));
						}
						if (!type.IsInstanceOfType(rbValue) && rbValue is IConvertible && typeof(IConvertible).IsAssignableFrom(type))
						{
							return System.Convert.ChangeType(rbValue, type, CultureInfo.InvariantCulture);
						}
					}
					return rbValue;
				}
				return Binding.DoNothing;
			}

			private static bool IsEqualValue(object value, object rbValue)
			{
				if (value == null || rbValue == null)
				{
					return value == null && rbValue == null;
				}
				if (value.Equals(rbValue))
				{
					return true;
				}
				try
				{
					if ((value.GetType().IsEnum || value is IConvertible) && (rbValue.GetType().IsEnum || rbValue is IConvertible))
					{
						return System.Convert.ToDecimal(value, CultureInfo.InvariantCulture) == System.Convert.ToDecimal(rbValue, CultureInfo.InvariantCulture);
					}
				}
				catch (FormatException)
				{
				}
				catch (InvalidCastException)
				{
				}
				return string.Equals(value.ToString(), rbValue.ToString(), StringComparison.Ordinal);
			}
		}

		#region IErrorSupport Members

		public static readonly DependencyProperty HasErrorProperty =
			DependencyProperty.RegisterAttached("HasError",
			typeof(bool), typeof(DBFieldRadioButton),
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
