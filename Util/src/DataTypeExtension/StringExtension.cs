/*
 * String helpers for null and blank tests, case-insensitive comparison, clamped substrings,
 * joining messages with separators, SQL literals and validation, with the organization and
 * personal number checks all delegated to OrgNo. Date parsing first expands compact digit input,
 * such as a bare month and day or a time without separators, into text that contains the culture's
 * separators, then hands it to DateTime.TryParse. The ISO variants reuse that path with a lazily
 * built shared DateTimeFormatInfo. The nullable TryParse overloads treat blank input as a
 * successful null result.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using Util.DataTypes;
using Util.Diagnostics;

namespace Util.DataTypeExtension
{
    public static class StringExtension
    {
        public static bool HasValue(this string stringObject)
        {
            // Only null counts as missing; an empty string has a value here.
            return stringObject != null;
        }

        public static bool IsEmpty(this string stringObject)
        {
            return !HasValue(stringObject) || stringObject.Equals(string.Empty);
        }

        public static int StrCmp(this string stringObject, string stringOther)
        {
            try
            {
                // Both sides are lowered with the current culture before the culture-aware
                // comparison, so the order ignores case; a null argument throws, and the exception
                // is traced and rethrown.
                string s = stringObject.ToLower();
                string o = stringOther.ToLower();
                return string.Compare(s, o);
            }
            catch (Exception e)
            {
                Trace.ExceptionWrite("Felaktig parameter till StrCmp.", e);
                throw e;
            }
        }

        public static bool StrEq(this string stringObject, string stringOther)
        {
            try
            {
                // Lowering here and again in StrCmp gives the same result, so this is a
                // case-insensitive equality test.
                string s = stringObject.ToLower();
                string o = stringOther.ToLower();
                return StrCmp(s, o) == 0;
            }
            catch (Exception e)
            {
                Trace.ExceptionWrite("Felaktig parameter till StrEq.", e);
                throw e;
            }
        }

        public static string SubstringSafe(this string stringObject, int startIndex, int length)
        {
            var src = stringObject;
            // A negative start shortens the length by the part before index 0; e.g. "abcdef" with
            // start -2 and length 4 gives start 0 and length 2, so "ab".
            if (startIndex < 0)
            {
                length -= -startIndex;
                startIndex = 0;
            }
            if (length <= 0 || startIndex >= src.Length)
                return string.Empty;
            // A range past the end is cut at the end; e.g. "abcdef" with start 4 and length 10
            // gives "ef".
            if (startIndex + length > src.Length)
            {
                length = src.Length - startIndex;
            }
            return src.Substring(startIndex, length);
        }

        /// <summary>
        /// Appends the text on a new line, e.g. for collecting error messages.
        /// </summary>
        public static string AppendToResult(this string stringObject, string appendText)
        {
            return AppendToResult(stringObject, appendText, Environment.NewLine);
        }

        //allowEmpty = false for backward compatibility
        public static string AppendToResult(this string stringObject, string appendText, string separator)
        {
            return AppendToResult(stringObject, appendText, separator, false);
        }

        public static string AppendToResult(this string stringObject, string appendText, string separator, bool allowEmpty)
        {
            // A null or empty result gets no separator, and because null plus text is just the
            // text, null.AppendToResult("x") gives "x".
            string result = stringObject;

            if (!IsEmpty(result) && !IsEmpty(separator))
            {
                // Without allowEmpty a trailing separator is not doubled: "a, " plus "b" with ", "
                // gives "a, b"; with allowEmpty it gives "a, , b".
                if (allowEmpty || !result.EndsWith(separator))
                    result += separator;
            }
            result += appendText;

            return result;
        }

        public static string Truncate(this string stringObject, int length)
        {
            var result = stringObject;
            // The result is length + 3 characters because "..." is added after the kept part; null
            // and empty input come back unchanged.
            if (!IsEmpty(result) && result.Length > length)
            {
                result = result.Substring(0, length) + "...";
            }
            return result;
        }

        /// <summary>
        /// Returnerar true om stringen är empty, stringObject.Equals(string.Empty),
        /// eller bestå av enbart blanktecken eller newlinetecken(ar).
        /// </summary>
        public static bool IsEmptyTrimEnd(this string stringObject)
        {
            return !HasValue(stringObject) || stringObject.TrimEnd().Equals(string.Empty);
        }

        public static bool IsOrgNo(this string stringObject)
        {
            // True for organization, personal and samordnings numbers alike, since
            // OrgNo.IsValidOrgNo accepts all three; the one-argument overloads allow empty input.
            return OrgNo.IsValidOrgNo(stringObject);
        }

        public static bool IsOrgNo(this string stringObject, bool allowEmpty)
        {
            return OrgNo.IsValidOrgNo(stringObject, allowEmpty);
        }

        public static string GetOrgNoForDisplay(this string stringObject)
        {
            return OrgNo.GetOrgNoForDisplay(stringObject);
        }

        public static bool IsPersonalNo(this string stringObject)
        {
            // Samordnings numbers also pass, because OrgNo sets the personal number flag for them
            // as well.
            return OrgNo.IsValidPersonalNo(stringObject);
        }

        public static bool IsPersonalNo(this string stringObject, bool allowEmpty)
        {
            return OrgNo.IsValidPersonalNo(stringObject, allowEmpty);
        }

        public static bool IsSamordningsNo(this string stringObject)
        {
            return OrgNo.IsValidSamordningsNo(stringObject);
        }

        public static bool IsSamordningsNo(this string stringObject, bool allowEmpty)
        {
            return OrgNo.IsValidSamordningsNo(stringObject, allowEmpty);
        }

        /// <summary>
        /// Checks that there is a @ character in the email address, there is a . character after that,
        /// that there is only one @ character and that there is at least one character between
        /// the @ character and the last . character.
        /// </summary>
        public static bool IsValidEmail(this string stringObject)
        {
            int atPos, lastDotPos;
            atPos = stringObject.IndexOf('@');
            lastDotPos = stringObject.LastIndexOf('.');
            if (!stringObject.IsEmptyTrimEnd() && !stringObject.Contains(" ") && atPos > 0
                && atPos == stringObject.LastIndexOf('@') && lastDotPos > atPos + 1 && lastDotPos < stringObject.Length - 1)
                return true;
            return false;
        }

        public static bool IsValidString(this string stringObject, string strRegex)
        {
            if (!stringObject.IsEmptyTrimEnd())
            {
                // A new Regex is built on every call; IsMatch succeeds on a match anywhere in the
                // text unless the pattern is anchored.
                Regex validStringRegex = new Regex(strRegex);
                if (validStringRegex.IsMatch(stringObject))
                    return true;
                else
                    return false;
            }
            return false;
        }

        public static bool TryParseDateTime(this string stringObject, ref DateTime dateTime)
        {
            DateTimeFormatInfo fi = DateTimeFormatInfo.CurrentInfo;
            return TryParseDateTime(stringObject, fi, ref dateTime);
        }

        public static bool TryParseDateTime(this string stringObject, DateTimeFormatInfo fi, ref DateTime dateTime)
        {
            DateTime result;

            // Splitting on both space and 'T' lets ISO-style "dateTtime" input take the same path
            // as "date time".
            string[] ss = stringObject.Split(new char[] { ' ', 'T' });
            if (ss.Length < 1)
            {
                return false;
            }
            string collectedObject;
            // Only input with one or two parts is rewritten; anything else goes to
            // DateTime.TryParse unchanged.
            if (ss.Length==1||ss.Length==2)
            {
                // Only a date part made of compact digits, with neither separator, is expanded;
                // otherwise both parts are rejoined with a single space.
                if (!IsEmpty(ss[0])&&ss[0].IndexOf(fi.DateSeparator) < 0 && ss[0].IndexOf(fi.TimeSeparator) < 0)
                {
                    // Three or four digits get the current year in front, zero-padded first, so
                    // "315" becomes the year followed by "0315", eight digits in all.
                    if ((ss[0].Length == 3) || (ss[0].Length == 4))
                    {
                        if (ss[0].Length == 3)
                            ss[0] = '0' + ss[0];

                        ss[0] = DateTime.Today.Year + ss[0];
                    }

                    if (ss[0].Length == 6)
                    {
                        // Inserting at 4 before 2 keeps the second index valid: "123456" becomes
                        // "12-34-56" with "-" as separator.
                        ss[0] = ss[0].Insert(4, fi.DateSeparator);
                        ss[0] = ss[0].Insert(2, fi.DateSeparator);
                    }
                    else
                        if (ss[0].Length == 8 && fi.ShortDatePattern.Length == 10)
                        {
                            // Separators go where the 10-character short pattern has them; with
                            // yyyy-MM-dd, "12345678" gets "-" at 4 and then at 7, giving
                            // "1234-56-78".
                            int j = fi.ShortDatePattern.IndexOf(fi.DateSeparator);
                            if (j >= 0)
                            {
                                ss[0] = ss[0].Insert(j, fi.DateSeparator);
                                j = fi.ShortDatePattern.IndexOf(fi.DateSeparator, j+1);
                                if (j >= 0)
                                {
                                    ss[0] = ss[0].Insert(j, fi.DateSeparator);
                                }
                            }
                        }


                    collectedObject = ss[0];

                    if (ss.Length == 2)
                    {
                        // A time without separators is padded to six digits: "9" becomes "09",
                        // then "0900", then "090000"; "930" becomes "93000" and then "093000".
                        if (ss[1].IndexOf(fi.TimeSeparator) < 0)
                        {
                            if (ss[1].Length == 1)
                                ss[1] = "0" + ss[1];

                            if (ss[1].Length == 2)
                                ss[1] = ss[1] + "00";

                            if (ss[1].Length == 4)
                                ss[1] = ss[1] + "00";

                            if(ss[1].Length == 3)
                                ss[1] = ss[1] + "00";

                            if (ss[1].Length == 5)
                                ss[1] = "0" + ss[1];

                            // As with the date, separators are placed by the 8-character long time
                            // pattern, e.g. HH:mm:ss turns "093000" into "09:30:00".
                            if (ss[1].Length == 6 && fi.LongTimePattern.Length == 8)
                            {
                                int j = fi.LongTimePattern.IndexOf(fi.TimeSeparator);
                                if (j >= 0)
                                {
                                    ss[1] = ss[1].Insert(j, fi.TimeSeparator);
                                    j = fi.LongTimePattern.IndexOf(fi.TimeSeparator, j+1);
                                    if (j >= 0)
                                    {
                                        ss[1] = ss[1].Insert(j, fi.TimeSeparator);
                                    }
                                }
                            }

                        }

                        // Times with or without separators are added to collectedObject.
                        if (!collectedObject.IsEmpty())
                            collectedObject += " ";
                        collectedObject += ss[1];
                    }
                }
                else
                    collectedObject = ss.Length == 2 ? ss[0] + " " + ss[1] : ss[0];
            }
            else
                collectedObject = stringObject;

            // On failure the ref argument is left as the caller passed it; it is assigned only
            // after a successful parse.
            if (!DateTime.TryParse(collectedObject, fi, DateTimeStyles.None, out result))
            {
                return false;
            }


            dateTime = result;

            return true;
        }

        public static bool TryParseDateTime(this string stringObject, ref DateTime? dateTime)
        {
            DateTime t = default(DateTime);

            // Blank or whitespace-only text counts as a valid empty date and sets null, while
            // other unparsable text returns false and leaves dateTime untouched.
            if (stringObject.IsEmptyTrimEnd())
            {
                dateTime = null;
                return true;
            }

            if (TryParseDateTime(stringObject, ref t))
            {
                dateTime = t;
                return true;
            }
            return false;
        }

        private static DateTimeFormatInfo dateTimeFormatInfoISO;
        public static DateTimeFormatInfo DateTimeFormatInfoISO
        {
            get
            {
                // Created once and then shared by all callers; starting from a plain
                // DateTimeFormatInfo keeps its ":" time separator and HH:mm:ss long time pattern,
                // so compact times still get separators.
                if (dateTimeFormatInfoISO == null)
                {
                    dateTimeFormatInfoISO = new DateTimeFormatInfo();
                    dateTimeFormatInfoISO.ShortDatePattern = "yyyy-MM-dd";
                    dateTimeFormatInfoISO.DateSeparator = "-";
                }
                return dateTimeFormatInfoISO;
            }
        }

        public static bool TryParseDateTimeISO(this string stringObject, ref DateTime dateTime)
        {
            DateTime result = DateTime.MinValue;

            // Uses the ISO info, so eight compact digits are read year first, e.g. "12345678"
            // becomes "1234-56-78".
            if (!TryParseDateTime(stringObject, DateTimeFormatInfoISO, ref result))
                return false;

            dateTime = result;
            return true;
        }

        public static bool TryParseDateTimeISO(this string stringObject, ref DateTime? dateTime)
        {
            DateTime t = default(DateTime);

            if (stringObject.IsEmptyTrimEnd())
            {
                dateTime = null;
                return true;
            }

            if (TryParseDateTimeISO(stringObject, ref t))
            {
                dateTime = t;
                return true;
            }
            return false;
        }

        public static bool IsValidDateTime(this string stringObject)
        {
            // The parsed value is thrown away; blank input returns false here because the
            // non-nullable overload is called.
            DateTime result = DateTime.Today;
            return TryParseDateTime(stringObject, ref result);
        }

        public static bool TryParseDecimal(this string stringObject, ref decimal? deci)
        {
            if (stringObject.IsEmptyTrimEnd())
            {
                deci = null;
                return true;
            }

            decimal d;
            // Parses with the current culture's number format, so the same text can fail or give a
            // different value under another culture.
            if (Decimal.TryParse(stringObject, out d))
            {
                deci = d;
                return true;
            }
            return false;
        }

        public static bool IsValidDecimal(this string stringObject)
        {
            decimal? deci = null;
            // Unlike IsValidDateTime, blank input counts as valid because the nullable parse
            // accepts it.
            return TryParseDecimal(stringObject, ref deci);
        }

        public static string ToStringSQL(this string stringObject)
        {
            // Null becomes '' because ProcessSingleQuote returns an empty string for it; e.g.
            // "O'Neil\t" becomes 'O''Neil'.
            return string.Format("'{0}'", stringObject.ProcessSingleQuote());
        }

        public static string ProcessSingleQuote(this string stringObject)
        {
            return stringObject.ProcessSingleQuote(true);
        }

        /// <summary>
        /// TrimRight should be avoided!
        /// </summary>
        public static string ProcessSingleQuote(this string stringObject, bool TrimRight)
        {
            if (stringObject == null)
                return string.Empty;

            // Tabs become spaces before trimming, so trailing tabs are removed too when TrimRight
            // is set.
            string tempStr = stringObject.Replace('\t', ' ');
            if (TrimRight)
                tempStr = tempStr.TrimEnd(' ');

            // Doubling each single quote lets the text sit inside a SQL string literal without
            // ending it early.
            tempStr = tempStr.Replace("'", "''");

            return tempStr;
        }

        /// <summary>
        /// string.Format with the string as the format, e.g. "Id = {0}".Args(id).
        /// </summary>
        public static string Args(this string format, params object[] args)
        {
            return string.Format(format, args);
        }

        public static string UppercaseFirst(this string stringObject)
        {
            if (string.IsNullOrEmpty(stringObject))
            {
                return string.Empty;
            }
            // Uses the current culture for the upper-casing; null and empty both give an empty
            // string.
            return char.ToUpper(stringObject[0]) + stringObject.Substring(1);
        }
    }
}
