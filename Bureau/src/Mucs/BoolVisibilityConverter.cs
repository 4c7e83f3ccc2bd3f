/*
 * Shared one-way converter that maps a bool to Visible (true) or Collapsed (false); any non-bool
 * value, including null, yields Visible.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Bureau.Mucs
{
    public class BoolVisibilityConverter : IValueConverter
    {
        /// <summary>
        /// Created once, and the private constructor leaves Instance as the only way to reach it.
        /// </summary>
        private static BoolVisibilityConverter instance = new BoolVisibilityConverter();

        private BoolVisibilityConverter()
        {
        }

        public static BoolVisibilityConverter Instance
        {
            get
            {
                return instance;
            }
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo cultureDontUse)
        {
            if (value is bool)
            {
                return (bool)value ? Visibility.Visible : Visibility.Collapsed;
            }

            return Visibility.Visible;
        }

        /// <summary>
        /// Returns null for every input, so only one-way bindings get a usable value.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
