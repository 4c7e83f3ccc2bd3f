/*
 * Checks string and number extensions used to write SQL text, read typed dates and decimals, split
 * a postal address and format amounts. The constructor sets the thread culture to sv-SE, and
 * Dispose puts back the culture that was in use when the instance was made. This way every test
 * starts in Swedish, and a test that switches to en-US does not affect later ones. Expected values
 * are formatted with InvariantCulture, so each assertion compares a fixed string whatever culture
 * the code under test used.
 */
using System;
using System.Globalization;
using System.Threading;
using Util.DataTypeExtension;
using Xunit;

namespace Bureau.Tests.UtilTests
{
    public class StringExtensionTests : IDisposable
    {
        /// <summary>
        /// Field initialisers run before the constructor body, so this captures the culture before
        /// it is switched to sv-SE.
        /// </summary>
        private readonly CultureInfo savedCulture = Thread.CurrentThread.CurrentCulture;

        public StringExtensionTests()
        {
            // The program runs with Swedish settings: dates yyyy-MM-dd, decimal comma.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("sv-SE");
        }

        public void Dispose()
        {
            Thread.CurrentThread.CurrentCulture = savedCulture;
        }

        // How the DAL writes values into its SQL text.
        [Theory]
        [InlineData("O'Brien", "'O''Brien'")]
        [InlineData("tab\tend  ", "'tab end'")]  // tabs become spaces, trailing spaces go
        [InlineData(null, "''")]
        public void StringToStringSQLQuotesAndEscapes(string value, string expected)
        {
            // A single quote is doubled, a tab becomes a space, trailing spaces are trimmed, and
            // null becomes an empty quoted string.
            Assert.Equal(expected, value.ToStringSQL());
        }

        [Fact]
        public void ValuesToStringSQLAreCultureFree()
        {
            // SQL values do not follow sv-SE: a date becomes a quoted yyyy-MM-dd, the time is
            // added after a T, the decimal uses a point, and a Guid is wrapped in a CONVERT. The
            // Assign variants write an unquoted null for a missing value.
            Assert.Equal("'2024-03-15'", new DateTime(2024, 3, 15, 10, 20, 30).ToStringSQL());
            Assert.Equal("'2024-03-15T10:20:30'", new DateTime(2024, 3, 15, 10, 20, 30).ToStringSQLWithTime());
            Assert.Equal("null", ((DateTime?)null).ToStringSQLAssign());
            Assert.Equal("1234.5", 1234.5m.ToStringSQL());
            Assert.Equal("null", ((decimal?)null).ToStringSQLAssign());
            Assert.Equal("CONVERT(uniqueidentifier,'3f2504e0-4f89-11d3-9a0c-0305e82c3301')",
                new Guid("3f2504e0-4f89-11d3-9a0c-0305e82c3301").ToStringSQL());
        }

        // What a user types in a date field.
        [Theory]
        [InlineData("2024-03-15", "2024-03-15 00:00:00")]
        [InlineData("20240315", "2024-03-15 00:00:00")]
        [InlineData("240315", "2024-03-15 00:00:00")]
        [InlineData("20240315 930", "2024-03-15 09:30:00")]
        [InlineData("20240315 1745", "2024-03-15 17:45:00")]
        [InlineData("20240315 17:45", "2024-03-15 17:45:00")]
        [InlineData("2024-03-15 17:45", "2024-03-15 17:45:00")]
        public void TryParseDateTimeReadsTypedDates(string text, string expected)
        {
            DateTime value;
            // Dashes are optional and a two-digit year 24 means 2024. A time can follow a space as
            // Hmm, HHmm or HH:mm, so "930" is read as 09:30.
            Assert.True(text.TryParseDateTime(out value));
            Assert.Equal(expected, value.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture));
        }

        [Fact]
        public void SplitZipCodeAndCityStripsTheCountryPrefix()
        {
            string zipCode = null, city = null;
            // The "S-" prefix is dropped, and the five-digit postal code is split three plus two
            // with a space.
            Util.StringUtil.StringUtil.SplitZipCodeAndCity("S-11122 Stockholm", ref zipCode, ref city);
            Assert.Equal("111 22", zipCode);
            Assert.Equal("Stockholm", city);
        }

        [Fact]
        public void TryParseDateTimeWithoutYearTakesThisYear()
        {
            DateTime value = DateTime.MinValue;
            // Four digits are read as MMdd and three as Mdd, with the current year filled in; both
            // give 15 March.
            Assert.True("0315".TryParseDateTime(ref value));
            Assert.Equal(new DateTime(DateTime.Today.Year, 3, 15), value);
            Assert.True("315".TryParseDateTime(ref value));
            Assert.Equal(new DateTime(DateTime.Today.Year, 3, 15), value);
        }

        [Fact]
        public void FailedParseLeavesTheValue()
        {
            DateTime kept = new DateTime(2020, 1, 1);
            // Month 13 does not parse; the call answers false and leaves the ref value at
            // 2020-01-01.
            Assert.False("2024-13-45".TryParseDateTime(ref kept));
            Assert.Equal(new DateTime(2020, 1, 1), kept);
        }

        [Theory]
        [InlineData("   ", true, null)]
        [InlineData("2024-02-29", true, "2024-02-29")]
        [InlineData("2023-02-29", false, null)]
        public void NullableDateAcceptsBlankAsNoDate(string text, bool ok, string expected)
        {
            DateTime? value;
            // Blank input is a success that means no date, while 29 February fails in 2023 because
            // it is not a leap year.
            Assert.Equal(ok, text.TryParseDateTime(out value));
            Assert.Equal(expected, value.HasValue ? value.Value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) : null);
        }

        [Fact]
        public void TryParseDateTimeISOIgnoresTheCulture()
        {
            // The culture is changed only for this test; Dispose restores it afterwards.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
            DateTime value;
            Assert.True("2024-03-15".TryParseDateTimeISO(out value));
            Assert.Equal(new DateTime(2024, 3, 15), value);
            DateTime? nullable = new DateTime(2000, 1, 1);
            // Blank input sets the nullable date to null and still answers true.
            Assert.True(" ".TryParseDateTimeISO(ref nullable));
            Assert.Null(nullable);
        }

        [Theory]
        [InlineData("1234,5", true, "1234.5")]
        [InlineData("", true, null)]
        [InlineData("12a", false, null)]
        public void TryParseDecimalUsesTheCurrentCulture(string text, bool ok, string expected)
        {
            decimal? value;
            // In sv-SE the comma is the decimal separator, so "1234,5" reads as 1234.5; empty
            // input gives true with no value.
            Assert.Equal(ok, text.TryParseDecimal(out value));
            Assert.Equal(expected, value.HasValue ? value.Value.ToString(CultureInfo.InvariantCulture) : null);
        }

        [Theory]
        [InlineData(1234.5, 2, true, false, "1\u00a0234,50")]
        [InlineData(1234, 2, true, true, "1\u00a0234")]
        [InlineData(1234.5, 2, false, false, "1\u00a0234,5")]
        [InlineData(1234.567, 0, false, false, "1\u00a0235")]
        public void ToStringEconomicGroupsAndRounds(double value, int decimals, bool fixedDecimals, bool removeZeroDecimals, string expected)
        {
            // The attributes cannot hold decimals, so the value arrives as a double and is cast.
            // sv-SE groups thousands with a no-break space. fixedDecimals pads 1234.5 to two
            // decimals, removeZeroDecimals drops ",00" from 1234, and 0 decimals rounds 1234.567
            // to 1235.
            Assert.Equal(expected, ((decimal)value).ToStringEconomic(decimals, fixedDecimals, removeZeroDecimals));
        }
    }
}
