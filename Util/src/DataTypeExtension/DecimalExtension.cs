/*
 * Formats decimals for display with the current culture's grouping and decimal separators, and for
 * SQL with the invariant culture. ToStringEconomic builds a custom numeric format string from its
 * options and can afterwards strip a fraction that is all zeros. The nullable overloads return an
 * empty string when no value is present, except ToStringSQLAssign, which returns an unquoted null.
 */
using System;
using System.Globalization;

namespace Util.DataTypeExtension
{
    public static class DecimalExtension
    {
        public static string ToStringEconomic(this decimal dec, int noOfDecimals, bool fixedNoOfDecimals, bool removeDecimalPartIfZero)
        {
            string format;
            string decimalPlaces = null;
            // With zero decimals the value is rounded to a whole number with group separators, and
            // the other two flags have no effect.
            if (noOfDecimals == 0)
            {
                format = "#,#0";
            }
            else
            {
                if (fixedNoOfDecimals)
                {
                    // Fixed mode pads with zeros, e.g. 2 gives #,#0.00; the zero string is kept
                    // for the trailing-zero test below.
                    decimalPlaces = new String('0', noOfDecimals);
                    format = "#,#0." + decimalPlaces;
                }
                else
                {
                    // Optional digits drop trailing zeros, e.g. #,#0.## shows 1.50 as 1.5 and 2.00
                    // as 2.
                    format = "#,#0." + new String('#', noOfDecimals);
                }
            }
            string result = dec.ToString(format, CultureInfo.CurrentCulture);
            // Stripping applies only in fixed mode; in optional-digit mode zeros are already gone.
            if (noOfDecimals > 0 && fixedNoOfDecimals && removeDecimalPartIfZero)
            {
                string decimalSeparator = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
                int pos = result.IndexOf(decimalSeparator);
                // The fraction has exactly noOfDecimals digits here, so ending in that many zeros
                // means it is all zeros; e.g. 1234.00 with 2 decimals in en-US gives 1,234.00 and
                // then 1,234.
                if (pos >= 0 && result.EndsWith(decimalPlaces))
                {
                    result = result.Remove(pos);
                }
            }
            return result;
        }

        public static string ToStringEconomic(this decimal? dec, int noOfDecimals, bool fixedNoOfDecimals, bool removeDecimalPartIfZero)
        {
            if (dec.HasValue)
            {
                return ToStringEconomic(dec.Value, noOfDecimals, fixedNoOfDecimals, removeDecimalPartIfZero);
            }
            return string.Empty;
        }

        public static string ToStringEconomicShort(this decimal? dec)
        {
            if (!dec.HasValue)
                return string.Empty;

            if (dec.HasValue)
            {
                string format = "N";
                // Uses the number decimal separator to find the ",00" to strip from the "N"
                // output, which has two decimals.
                return dec.Value.ToString(format, CultureInfo.CurrentCulture)
                    .Replace(CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator + "00", "");
            }

            return string.Empty;
        }

        public static string ToStringSQL(this decimal dec)
        {
            return dec.ToStringISO();
        }

        public static string ToStringSQLAssign(this decimal? dec)
        {
            if (dec.HasValue)
                return dec.Value.ToStringSQL();
            return "null";
        }

        /// <summary>
        /// The invariant culture gives a period separator and no grouping whatever the current
        /// culture, e.g. 1234.5m gives 1234.5, which makes the text usable as a SQL number.
        /// </summary>
        public static string ToStringISO(this decimal dec)
        {
            return dec.ToString(CultureInfo.InvariantCulture);
        }

        public static string ToStringISO(this decimal? dec)
        {
            if (dec.HasValue)
                return dec.Value.ToStringISO();
            else
                return string.Empty;
        }
    }
}
