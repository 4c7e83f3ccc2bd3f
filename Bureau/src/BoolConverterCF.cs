using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Bureau {
	//This WPF component requires you to add the following XAML namespace declaration to your XAML file's root element:
	//xmlns:Bureau="clr-namespace:Bureau"

	/// <summary>
	/// This BoolConverterCF class is used to display values of different types, in this case the visibility of a grid row.
	/// </summary>
	public class BoolConverterCF {
		public BoolConverterCF() {}
		public static BoolToGridRowHeight26Converter BoolToGridRowHeight26 = new BoolToGridRowHeight26Converter();

		/// <summary>
		/// Shows a grid row at a fixed 26 pixel height when the bound value is true and collapses
		/// it to 0 when false.
		/// </summary>
		[ValueConversion(typeof(bool), typeof(GridLength))]
		public class BoolToGridRowHeight26Converter : IValueConverter {
			public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
				// The value must be a non-null bool; a null or another type makes the cast throw.
				return (bool)value ? new GridLength(26) : new GridLength(0);
			}

			public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
				// Returns null so a two-way binding writes nothing back.
				return null; /* do not implement for oneway bindings */
			}
		}
	}
}
