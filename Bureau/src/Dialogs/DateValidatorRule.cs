/*
 * Accepts every value: Validate returns a valid result with no error content for any input.
 */
using System.Globalization;
using System.Windows.Controls;

namespace Bureau.Dialogs
{
    public class DateValidatorRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            return new ValidationResult(true, null);
        }
    }
}
