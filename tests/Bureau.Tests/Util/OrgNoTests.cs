/*
 * Checks the validation and formatting of Swedish organisation numbers and personal numbers,
 * including the samordning form. All of them are ten digits ending in a Luhn (mod 10) check digit.
 * GetOrgNoInfo classifies one input and gives a twelve-digit form for saving and a form with a
 * separator for display. The narrower helpers, Equals and IsMan are then checked against the same
 * numbers. Invalid input passes through the save and display helpers unchanged. Mod10 is tested on
 * its own with the standard Luhn example number.
 */
using Util.DataTypeExtension;
using Util.DataTypes;
using Xunit;

namespace Bureau.Tests.UtilTests
{
    public class OrgNoTests
    {
        // How the customer register checks an entered number and gets the forms it saves and shows.
        [Theory]
        [InlineData("5560360793", true, false, false, "165560360793", "556036-0793")]
        [InlineData("556036-0793", true, false, false, "165560360793", "556036-0793")]
        [InlineData("165560360793", true, false, false, "165560360793", "556036-0793")]
        [InlineData("121212-1212", false, true, false, "201212121212", "121212-1212")]
        [InlineData("121212+1212", false, true, false, "191212121212", "121212+1212")]
        [InlineData("191212121212", false, true, false, "191212121212", "121212+1212")]
        [InlineData("811278-9873", false, true, true, "198112789873", "811278-9873")]
        public void ValidNumberIsClassifiedAndGetsItsSaveAndDisplayForm(string input, bool org, bool personal, bool samordning, string save, string display)
        {
            bool validOrgNo, validPersonalNo, validSamordningsNo, validDodsbo;
            string valueForSave, valueForDisplay;

            OrgNo.GetOrgNoInfo(input, false, out validOrgNo, out validPersonalNo, out validSamordningsNo, out validDodsbo, out valueForSave, out valueForDisplay);

            Assert.Equal(org, validOrgNo);
            Assert.Equal(personal, validPersonalNo);
            Assert.Equal(samordning, validSamordningsNo);
            Assert.Equal(save, valueForSave);
            Assert.Equal(display, valueForDisplay);
            // The string extension accepts every valid form in the table, personal numbers
            // included.
            Assert.True(input.IsOrgNo());
        }

        [Theory]
        [InlineData("556036-0794")]   // wrong check digit
        [InlineData("556036/0793")]   // wrong separator
        [InlineData("55603607")]      // wrong length
        [InlineData("121312-1211")]   // month 13
        [InlineData("000000-0000")]   // no date
        [InlineData("5560A60793")]    // not a digit
        public void InvalidNumberIsRejectedAndKeptAsTyped(string input)
        {
            Assert.False(OrgNo.IsValidOrgNo(input));
            Assert.False(OrgNo.IsValidPersonalNo(input));
            // Rejected input is returned exactly as typed, separators and all.
            Assert.Equal(input, OrgNo.GetOrgNoForSave(input));
            Assert.Equal(input, OrgNo.GetOrgNoForDisplay(input));
        }

        [Fact]
        public void EmptyIsValidOnlyWhenAllowed()
        {
            // The second argument decides whether an empty string is valid; null is rejected when
            // only the number is passed.
            Assert.True(OrgNo.IsValidOrgNo(string.Empty, true));
            Assert.False(OrgNo.IsValidOrgNo(string.Empty, false));
            Assert.False(OrgNo.IsValidOrgNo(null));
        }

        [Fact]
        public void PersonalNoHelpersKeepAnOrganisationNumberAsTyped()
        {
            // A valid organisation number is not a personal number, so both personal helpers leave
            // it as typed, while a real personal number still gets its twelve-digit save form.
            Assert.Equal("5560360793", OrgNo.GetPersonalNoForSave("5560360793"));
            Assert.Equal("5560360793", OrgNo.GetPersonalNoForDisplay("5560360793"));
            Assert.Equal("201212121212", OrgNo.GetPersonalNoForSave("121212-1212"));
        }

        [Theory]
        [InlineData("121212-1212", true)]   // second last digit 1 is odd: a man
        [InlineData("121212-1220", false)]  // second last digit 2 is even: a woman
        [InlineData("5560360793", false)]   // an organisation is neither
        public void IsManReadsTheSecondLastDigit(string number, bool expected)
        {
            Assert.Equal(expected, OrgNo.IsMan(number));
        }

        [Fact]
        public void EqualsComparesTheSavedForms()
        {
            // Both sides are reduced to their save forms: 5560360793 and 556036-0793 both become
            // 165560360793. "+" makes 191212121212, which differs from 201212121212.
            Assert.True(OrgNo.Equals("5560360793", "556036-0793"));
            Assert.True(OrgNo.Equals("121212-1212", "201212121212"));
            Assert.False(OrgNo.Equals("121212-1212", "121212+1212"));
        }

        [Theory]
        [InlineData("79927398713", true)]
        [InlineData("79927398710", false)]
        [InlineData("7992-7398 713", true)]  // non-digits are skipped
        [InlineData("0", false)]             // fewer than 10 digits
        [InlineData(null, false)]
        public void Mod10ChecksTheLuhnSum(string number, bool expected)
        {
            // Doubling every second digit from the right of 79927398713 and summing the digits of
            // the products gives 70, a multiple of 10. With a last digit of 0 the sum is 67, which
            // fails.
            Assert.Equal(expected, Mod10.CheckCheckSum(number));
        }

        [Fact]
        public void Mod10GivesTheCheckDigitForANumberWithoutIt()
        {
            // Without its last digit, the example number sums to 67 once its rightmost digit is
            // doubled, so 3 is the digit that brings it to 70.
            Assert.Equal('3', Mod10.GetCheckDigit("7992739871"));
        }
    }
}
