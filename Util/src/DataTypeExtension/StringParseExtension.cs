using System;

namespace Util.DataTypeExtension
{
    /// <summary>
    /// The out forms of StringExtension's TryParse methods (C# allows no ref and out overloads of
    /// one name in one class). They parse as the ref forms do; on failure the value is the type's
    /// default (DateTime.MinValue or null) instead of being left unchanged.
    /// </summary>
    public static class StringParseExtension
    {
        public static bool TryParseDateTime(this string stringObject, out DateTime dateTime)
        {
            dateTime = default(DateTime);
            return StringExtension.TryParseDateTime(stringObject, ref dateTime);
        }

        public static bool TryParseDateTime(this string stringObject, out DateTime? dateTime)
        {
            dateTime = null;
            return StringExtension.TryParseDateTime(stringObject, ref dateTime);
        }

        public static bool TryParseDateTimeISO(this string stringObject, out DateTime dateTime)
        {
            dateTime = default(DateTime);
            return StringExtension.TryParseDateTimeISO(stringObject, ref dateTime);
        }

        public static bool TryParseDecimal(this string stringObject, out decimal? deci)
        {
            deci = null;
            return StringExtension.TryParseDecimal(stringObject, ref deci);
        }
    }
}
