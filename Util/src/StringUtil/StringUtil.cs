using System;
using System.Diagnostics;
using Util.DataTypeExtension;
using Util.SystemUtil;

namespace Util.StringUtil
{
    /// <summary>
    /// Class with helper methods for System.String.
    /// </summary>
    public abstract class StringUtil
    {
        /// <summary>
        /// This reads digits and spaces from the start of the text, stopping at the first other
        /// character or when a sixth digit would be added. It appends the digits to zipCode with a
        /// space after the third, for example "11122 Stockholm" gives "111 22". If exactly five
        /// digits were not read, zipCode is cleared. It returns the text after the consumed
        /// characters.
        /// </summary>
        private static string ExtractZipDigits(string zipCodeAndCity, ref string zipCode)
        {
            int index = 0;
            int start = 0;

            foreach (char c in zipCodeAndCity)
            {
                if((c < '0' || c > '9') && c != ' ')
                {
                    break;
                }

                if (c != ' ')
                {
                    // index counts only digits, and start also counts spaces. When the loop breaks
                    // on a sixth digit, start stays on that digit, so the returned remainder
                    // begins there.
                    if(index > 5)
                    {
                        break;
                    }

                    zipCode += c;
                    index++;

                    if(index == 3)
                    {
                        zipCode += " ";
                    }
                }

                start++;
            }

            if(index != 5)
            {
                zipCode = string.Empty;
            }

            // start never exceeds the length, so the remainder may be empty.
            return zipCodeAndCity.SubstringSafe(start, zipCodeAndCity.Length - start);
        }

        /// <summary>Splits a zip code / city string into its individual parts.</summary>
        /// <remarks>This Method will split the string correctly, whether or not there's a space between the two elements.</remarks>
        /// <param name="zipCodeAndCity">The string containing the zip code associated with a city.</param>
        /// <param name="zipCode">The zip code, if one was found, otherwise an empty string return.</param>
        /// <param name="city">The city.</param>
        public static void SplitZipCodeAndCity(string zipCodeAndCity, ref string zipCode,
                                               ref string city)
        {
            if (zipCodeAndCity == null)
            {
                zipCode = string.Empty;
                city = string.Empty;
                return;
            }
            
            string originalZipCodeAndCity = zipCodeAndCity;

            zipCode = string.Empty;
            city = string.Empty;

            // Everything before the first digit is collected as a candidate prefix. Text with no
            // digits at all is collected in full.
            foreach (char sourceChar in zipCodeAndCity)
            {
                if (sourceChar >= '0' && sourceChar <= '9')
                {
                    break;
                }

                zipCode += sourceChar;
            }

            // Only "S", "S-", "SE" or "SE-" is accepted as a prefix and stripped. Any other
            // non-empty prefix cancels the zip parse, while an empty prefix is allowed.
            if (!zipCode.IsEmpty() && !zipCode.Equals("S") && !zipCode.Equals("S-") && !zipCode.Equals("SE") && !zipCode.Equals("SE-"))
            {
                zipCode = string.Empty;
            }
            else
            {
                zipCodeAndCity = zipCodeAndCity.SubstringSafe(zipCode.Length, zipCodeAndCity.Length - zipCode.Length);
                zipCode = string.Empty;
            }

            city = ExtractZipDigits(zipCodeAndCity, ref zipCode);

            // When no valid five-digit code is found, the city becomes the whole original input,
            // including any prefix.
            if(zipCode.IsEmpty())
            {
                city = originalZipCodeAndCity;
            }
            zipCode = zipCode.Trim();
            city = city.Trim();
        }
        
        #region Check functions used by development tests suite.

        /// <summary>
        /// Debug-only hook; performs no action.
        /// </summary>
        [Conditional("DEBUG")]
        public static void CheckSortCompare() {
        }

        #endregion //Check functions.
    }
}
