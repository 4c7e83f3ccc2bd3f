using System;
using System.Globalization;
using System.Windows.Data;
using Util.DataTypes;

namespace WPFUtil.ValueConverters
{
	/// <summary>
	/// Shows a stored personal number in display form and turns typed text back into the stored
	/// form. NullablePersNo is for personal numbers that may be missing: null shows nothing and an
	/// empty text is stored as null.
	/// </summary>
	public class OrgNoConverter : IValueConverter
	{
		public static readonly OrgNoConverter NullablePersNo = new OrgNoConverter();

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			string text = value as string;
			if (string.IsNullOrEmpty(text))
			{
				return string.Empty;
			}
			return OrgNo.GetPersonalNoForDisplay(text);
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			string text = value as string;
			if (string.IsNullOrWhiteSpace(text))
			{
				return null;
			}
			return OrgNo.GetPersonalNoForSave(text);
		}
	}
}
