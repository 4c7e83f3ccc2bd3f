/*
 * Extension methods that turn DateTime values into SQL literals, culture-based short date strings,
 * ISO text and an integer day number. Each nullable overload passes a present value to the
 * non-nullable one and otherwise returns a fixed fallback: unquoted null for the SQL assign forms,
 * an empty string for the text forms and -1 for ToJulianDate. ToJulianDate adds up results from
 * two private helpers, Ytoj for whole years and DayOfYear for the position within the year.
 */
using System;
using System.Globalization;

namespace Util.DataTypeExtension
{
    public static class DateTimeExtension
    {
        /// <summary>
        /// Quotes the date-only ISO form, so the time of day is dropped.
        /// </summary>
        public static string ToStringSQL(this DateTime dateTime)
        {
            return string.Format("'{0}'", dateTime.ToStringISODate());
        }

        public static string ToStringSQLAssign(this DateTime? dateTime)
        {
            if (dateTime.HasValue)
                return dateTime.Value.ToStringSQL();
            return "null";
        }

        /// <summary>
        /// The standard "s" format gives yyyy-MM-ddTHH:mm:ss, keeping seconds but no fractions and
        /// no time zone.
        /// </summary>
        public static string ToStringSQLWithTime(this DateTime dateTime)
        {
            return string.Format("'{0}'", dateTime.ToStringISODateTime());
        }

        public static string ToStringSQLWithTimeAssign(this DateTime? dateTime)
        {
            if (dateTime.HasValue)
                return dateTime.Value.ToStringSQLWithTime();
            return "null";
        }

        public static string ToStringXShortNoSep(this DateTime dateTimeObject)
        {
            // Built from the current culture's short date pattern, so the output differs by
            // culture; e.g. yyyy-MM-dd with separator "-" becomes yyMMdd.
            DateTimeFormatInfo fi = DateTimeFormatInfo.CurrentInfo;
            string fmt = fi.ShortDatePattern;
            fmt = fmt.Replace(fi.DateSeparator, string.Empty);
            fmt = fmt.Replace("yyyy", "yy");

            return dateTimeObject.ToString(fmt);
        }

        public static string ToStringXShortNoSep(this DateTime? dateTimeObject)
        {
            if (dateTimeObject.HasValue)
                return dateTimeObject.Value.ToStringXShortNoSep();
            return string.Empty;
        }

        public static string ToStringXShort(this DateTime dateTimeObject)
        {
            DateTimeFormatInfo fi = DateTimeFormatInfo.CurrentInfo;
            string fmt = fi.ShortDatePattern;
            // Same as ToStringXShortNoSep but separators are kept, e.g. yyyy-MM-dd becomes
            // yy-MM-dd.
            fmt = fmt.Replace("yyyy", "yy");

            return dateTimeObject.ToString(fmt);
        }

        public static string ToStringXShort(this DateTime? dateTimeObject)
        {
            if (dateTimeObject.HasValue)
                return dateTimeObject.Value.ToStringXShort();
            return string.Empty;
        }

        public static string ToStringISODate(this DateTime dateTimeObject)
        {
            return dateTimeObject.ToString("yyyy'-'MM'-'dd");
        }

        public static string ToStringISODate(this DateTime? dateTimeObject)
        {
            if (dateTimeObject.HasValue)
                return dateTimeObject.Value.ToStringISODate();
            return string.Empty;
        }

        public static string ToStringISODateTime(this DateTime dateTimeObject)
        {
            return dateTimeObject.ToString("s");
        }

        public static string ToStringISODateTime(this DateTime? dateTimeObject)
        {
            if (dateTimeObject.HasValue)
                return dateTimeObject.Value.ToStringISODateTime();
            return string.Empty;
        }

        #region ToJulianDate
        public static int ToJulianDate(this DateTime dateTimeObject)
        {
            // Sums the days in all earlier years, the day number within this year and the constant
            // 1721425.
            return Ytoj(dateTimeObject.Year) + DayOfYear(dateTimeObject.Year, dateTimeObject.Month, dateTimeObject.Day) + 1721425;
        }

        public static int ToJulianDate(this DateTime? dateTimeObject)
        {
            if (dateTimeObject.HasValue)
            {
                return dateTimeObject.Value.ToJulianDate();
            }
            return -1;
        }

        private static int Ytoj(int y)
        {
            // Counts the days in years 1 through y-1 under the Gregorian leap rules; e.g. y = 2001
            // gives z = 2000 and 730000 + 500 - 20 + 5 = 730485.
            int z = y - 1;
            return z * 365 + z / 4 - z / 100 + z / 400;
        }

        static readonly int[] MonthTot = { 0, 0, 31, 59, 90, 120, 151, 181, 212, 243, 273, 304, 334, 365 };

        private static int DayOfYear(
            int year,
            int month,
            int day
        )
        {
            // 1 for a leap year: divisible by 4 and not a century year, unless it is divisible by
            // 400.
            int leapYear = (((year % 4) != 0) || (((year % 100) == 0) && ((year % 400) != 0))) ? 0 : 1;
            // Adjacent table entries differ by the month's length; e.g. month 2 gives 59 - 31 = 28
            // before the leap day is added.
            int DaysInMonth = MonthTot[month + 1] - MonthTot[month];

            if (month == 2)
                DaysInMonth += leapYear;

            // Returns -1 for impossible parts; a real DateTime passed in by ToJulianDate cannot
            // reach this.
            if (year < 0 || month < 1 || month > 12 || day < 1 || day > DaysInMonth)
                return -1;

            // The leap day only shifts dates after February, so January and February get no extra
            // day.
            if (month <= 2)
                leapYear = 0;

            // E.g. month 3, day 1 in a leap year: 59 + 1 + 1 = 61.
            return MonthTot[month] + day + leapYear;
        }

        #endregion ToJulianDate
    }
}
