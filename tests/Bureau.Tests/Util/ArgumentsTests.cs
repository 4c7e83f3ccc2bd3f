/*
 * Checks how Arguments parses a command line into named values. A name can start with -, -- or /,
 * and its value follows after a colon, after = or as the next argument, with quotes stripped.
 * Names match in any case, repeated names collect their values, a bare switch reads as "true" and
 * an unknown name gives null.
 */
using Util.CommandLine;
using Xunit;

namespace Bureau.Tests.UtilTests
{
    public class ArgumentsTests
    {
        // How the login dialog reads the bureau database given on the command line.
        [Theory]
        [InlineData(new[] { "-DB:Byrå" }, "Byrå")]
        [InlineData(new[] { "--db", "Byrå" }, "Byrå")]
        [InlineData(new[] { "-DB", "\"Byrå AB\"" }, "Byrå AB")]
        [InlineData(new[] { "/DB=C:\\Data", "-X" }, "C:\\Data")]
        public void NamedValueIsFoundWhateverTheForm(string[] args, string expected)
        {
            Arguments arguments = new Arguments(args);

            Assert.Equal(new[] { expected }, arguments["DB"]);
        }

        [Fact]
        public void RepeatedNamesCollectAndBareSwitchesAreTrue()
        {
            Arguments arguments = new Arguments(new[] { "stray", "-DB", "A", "-X", "/DB=B" });

            Assert.Equal(new[] { "A", "B" }, arguments["db"]);
            Assert.Equal(new[] { "true" }, arguments["X"]);
            Assert.Null(arguments["Missing"]);
            // A leading word with no switch sign is not taken as a name.
            Assert.Null(arguments["stray"]);
        }
    }
}
