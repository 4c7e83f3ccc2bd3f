using System;
using System.Globalization;
using System.Windows.Data;

namespace WPFUtil.ValueConverters
{
	/// <summary>
	/// Shows a bool as text in lists: YesNo gives "Ja"/"Nej", YesEmpty gives "Ja" or nothing. A
	/// null value shows nothing. Converting back reads "Ja" as true.
	/// </summary>
	public class BoolConverter : IValueConverter
	{
		public static readonly BoolConverter YesNo = new BoolConverter("Ja", "Nej");
		public static readonly BoolConverter YesEmpty = new BoolConverter("Ja", string.Empty);

		private readonly string _trueText;
		private readonly string _falseText;

		public BoolConverter(string trueText, string falseText)
		{
			_trueText = trueText;
			_falseText = falseText;
		}

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (value is bool)
			{
				return (bool)value ? _trueText : _falseText;
			}
			return string.Empty;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			string text = value as string;
			return text != null && text.Trim().Equals(_trueText, StringComparison.CurrentCultureIgnoreCase);
		}
	}
}
