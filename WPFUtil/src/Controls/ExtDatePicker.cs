/*
 * When keyboard focus leaves the picker, its typed text is parsed again. If the parse succeeds,
 * the text is rewritten in the short date format, or cleared when no date results. Text that fails
 * to parse is left as typed.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Util; using Util.DataTypeExtension ;

namespace WPFUtil.Controls
{
    // Handles the problem that you must press <Tab> two times to
    // leave the datepicker and continue.
    internal class ExtDatePicker : DatePicker
    {
        public ExtDatePicker()
        {
            PreviewLostKeyboardFocus += Handle_PreviewLostKeyboardFocus;
            SelectedDateChanged += Handle_SelectedDateChanged;
        }

        private void Handle_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        private void Handle_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            var lTBox = sender as DatePicker;
            if (lTBox != null)
            {
                System.DateTime? lValue = default(System.DateTime?);
                // TryParseDateTime fills lValue by reference. A successful parse can still leave
                // it null, and that case empties the text.
                if (lTBox.Text.TryParseDateTime(ref lValue))
                {
                    if (lValue.HasValue)
                        lTBox.Text = lValue.Value.ToShortDateString();
                    else
                        lTBox.Text = string.Empty;
                }
            }
        }
    }
}
