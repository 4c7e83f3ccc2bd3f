/*
 * Asks the user for a start and end date, prefilled from the optional initial values, and closes
 * with OK. The OK button is enabled only while both date texts parse and the start is not after
 * the end. Date changes reach that check through the PL change and recalc overrides, and
 * SelectedDateChanged routes into the same path through pLRecalcableHelper. Leaving a date field
 * reformats its text as a short date.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Bureau.BureauUtil;
using Util.Diagnostics;
using Util.DataTypeExtension;

using WPFUtil.Dialog;
using WPFUtil.Enums;

namespace Bureau.Dialogs
{
    /// <summary>
    /// Interaction logic for SelectPeriodDialog.xaml
    /// </summary>
    public partial class SelectPeriodDialog : Dialog
    {
        public SelectPeriodDialog(DateTime? initStartDate, DateTime? initEndDate)
        {
            try
            {
                InitializeComponent();

                if (!App.IsRunning)
                    return;

                if (HelpUtil.IsDuringGenerateHelpIdFile)
                    return;

                // Lägg in början av perioden i fältet
                if (initStartDate != null)
                    this.datePickerStartDate.SelectedDate = initStartDate;

                // Lägg in slutet av perioden i fältet
                if (initEndDate != null)
                    this.datePickerEndDate.SelectedDate = initEndDate;

                // The handlers are attached after the initial dates are set, so prefilling does
                // not run the change chain; EnbleOkButton is called directly below instead.
                this.datePickerStartDate.SelectedDateChanged += datePicker_SelectedDateChanged;
                this.datePickerEndDate.SelectedDateChanged += datePicker_SelectedDateChanged;

                this.EnbleOkButton();
            }
            catch (Exception exc)
            {
                Debug.ExceptionAlert(exc);
                throw exc;
            }
        }

        public string BureauName { get; set; }
        public string DatabaseName { get; set; }
        public bool OldDatabase { get; set; }
        public bool Active { get; set; }

        /// <summary>
        /// Null on either side gives false. Equal dates give true, so a one-day period is allowed.
        /// </summary>
        public bool FromToDatesAreCorrect(DateTime? Start, DateTime? End)
        {
            if (Start == null || End == null)
                return false;

            DateTime s = Start.Value;
            DateTime e = End.Value;

            return s <= e;
        }


        /*****************************************************************************************************
         * Laddas då dialogen visas
         *****************************************************************************************************/
        private void SelectPeriod_Loaded(object sender, RoutedEventArgs e)
        {
            _ = App.IsRunning;
        }


        /*****************************************************************************************************
         * OK klickad
         *****************************************************************************************************/
        private void OK_Click(object sender, RoutedEventArgs e)
        {
            base.CloseDialog(DialogResult.OK);
        }


        public override bool PLQueryChange(object sender, RoutedEventArgs e)
        {
            if (!base.PLQueryChange(sender, e))
                return false;

            return true;
        }

        public override void PLChange(object sender, RoutedEventArgs e)
        {
            base.PLChange(sender, e);
            EnbleOkButton();
        }

        public override void PLRecalc(object sender, EventArgs e)
        {
            // Only date picker recalcs affect the OK button.
            if (!(sender is DatePicker))
                return;

            this.EnbleOkButton();
        }

        /// <summary>
        /// Works from the pickers' text, not SelectedDate, so text still being typed is checked
        /// too. Any text that does not parse disables OK.
        /// </summary>
        private void EnbleOkButton()
        {
            DateTime start = new DateTime();
            DateTime end = new DateTime();

            if (this.datePickerStartDate.Text.TryParseDateTime(out start) && this.datePickerEndDate.Text.TryParseDateTime(out end))
            {
                this.buttonOK.IsEnabled = this.FromToDatesAreCorrect(start, end);
            }
            else
                this.buttonOK.IsEnabled = false;
        }

        private void datePicker_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            DatePicker myDatePicker = sender as DatePicker;
            DateTime? value = null;
            // A text that parses is rewritten as a short date in the current culture. A successful
            // parse with no value clears the text. Text that fails to parse is left as typed.
            if (myDatePicker != null && myDatePicker.Text.TryParseDateTime(out value))
            {
                if (value != null)
                    myDatePicker.Text = value.Value.ToShortDateString();
                else
                    myDatePicker.Text = string.Empty;
            }
        }


        private void datePicker_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            DatePicker myDatePicker = sender as DatePicker;

            if (myDatePicker != null && (!e.Handled))
            {
                // Press "enter" or "space" key, DatePicker base on this will select the date from DayTitleTextBlock and close the PopUp box.
                // If user input DayButton content not from DayTitleTextBlock, user need click the date button to select date, otherwise text box return last selected date.
                // So I add the following code to detect Return and Space key when popup. Close popup can let DatePicker get the seletedDate from user input.
                if (e.Key == Key.Return || e.Key == Key.Space || e.Key == Key.Escape)
                {
                    myDatePicker.IsDropDownOpen = false;
                }
            }
        }

        /// <summary>
        /// Passes the picker change to pLRecalcableHelper in query, change, recalc order, matching
        /// the PLQueryChange, PLChange and PLRecalc overrides above.
        /// </summary>
        private void datePicker_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            this.pLRecalcableHelper.PLQueryChange_Fix(sender, e);
            this.pLRecalcableHelper.PLChange_Raise_Fix(sender, e);
            this.pLRecalcableHelper.PLRecalc_Raise_Fix(sender, e);
        }
    }
}
