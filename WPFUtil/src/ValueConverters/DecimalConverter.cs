using System;
using System.Globalization;
using System.Windows.Data;

namespace WPFUtil.ValueConverters
{
	/// <summary>
	/// Shows a decimal? as text and reads it back. The parameter is the number of decimals to
	/// show (-1 or none: as many as the value has); an empty text is null; a text that is no
	/// number leaves the value unchanged. The culture is the binding's (the UI culture).
	/// </summary>
	public class DecimalConverter : IValueConverter
	{
		public static readonly DecimalConverter NullableDecimal = new DecimalConverter();

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (value == null)
			{
				return string.Empty;
			}
			decimal d = System.Convert.ToDecimal(value, culture);
			int decimals = GetDecimals(parameter);
			return decimals >= 0 ? d.ToString("N" + decimals, culture) : d.ToString("#,##0.############################", culture);
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			string text = value as string;
			if (string.IsNullOrWhiteSpace(text))
			{
				return null;
			}
			decimal d;
			// Spaces are taken away first, so "1 234,50" reads as a number in Swedish too.
			string cleaned = text.Replace(" ", string.Empty).Replace("\u00a0", string.Empty);
			if (decimal.TryParse(cleaned, NumberStyles.Number, culture, out d))
			{
				int decimals = GetDecimals(parameter);
				return decimals >= 0 ? Math.Round(d, decimals) : d;
			}
			return Binding.DoNothing;
		}

		private static int GetDecimals(object parameter)
		{
			if (parameter == null)
			{
				return -1;
			}
			int decimals;
			return int.TryParse(parameter.ToString(), NumberStyles.Integer, CultureInfo.InvariantCulture, out decimals) ? decimals : -1;
		}
	}
}
