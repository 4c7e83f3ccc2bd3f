/*
 * Edits the bureau's two respite dates on a separate Bureau instance bound as DataContext, so
 * changes made in the form stay off the caller's object until OK. OK_Click requires both dates and
 * checks that each is a four-digit number that passes IsValidDateTime. It also requires the first
 * not to exceed the second numerically, and only then writes the two dates to the object passed
 * in. Key filtering keeps the date boxes to integer input, and PLChange records in DataChanged
 * that something was edited.
 */
using Bureau.BureauUtil;
using BureauServer.BusinessObjects;
using System;
using System.Windows;
using System.Windows.Input;
using Util.DataTypeExtension;
using Util.Diagnostics;
using Util.Object;
using WPFUtil.DataGrid;
using WPFUtil.DBFieldSupport;
using WPFUtil.Dialog;
using WPFUtil.Enums;
using WPFUtil.Message;
using WPFUtil.PLRecalcableSupport;

namespace Bureau.Dialogs
{
    /// <summary>
    /// Interaction logic for RespiteDateDialog.xaml
    /// </summary>
    public partial class RespiteDateDialog : Dialog
    {
        public RespiteDateDialog(ref BureauServer.BusinessObjects.Bureau bureauWorkCopy)
        {
            try
            {
                InitializeComponent();
                if (!App.IsRunning || HelpUtil.IsDuringGenerateHelpIdFile)
                {
                    return;
                }

                // UpdatedBureau keeps the caller's instance so OK_Click can write back just the
                // two respite dates, while BureauWorkCopy is a new Bureau filled from it by
                // reflection and receives the form's edits.
                UpdatedBureau = bureauWorkCopy;
                IsPLRecalcableSubDialog = true;
                BureauWorkCopy = new BureauServer.BusinessObjects.Bureau();
                ObjectHelper.AssignViaReflection(BureauWorkCopy, bureauWorkCopy);
                this.DataContext = BureauWorkCopy;
            }
            catch (Exception ex)
            {
                Debug.ExceptionAlert(ex);
                throw ex;
            }
        }

        public BureauServer.BusinessObjects.Bureau BureauWorkCopy { get; set; }
        private BureauServer.BusinessObjects.Bureau UpdatedBureau { get; set; }

        public bool DataChanged { get; set; }
        private void RespiteDateDialog_Loaded(object sender, RoutedEventArgs e)
        {
            if (!App.IsRunning)
            {
                return;
            }
        }

        private bool CheckDatum(string datum)
        {
            // The trimmed text must parse as an int, be exactly four characters long and pass
            // IsValidDateTime: "12a4" fails the parse and "123" fails the length.
            datum = datum.Trim();
            int val;
            return int.TryParse(datum, out val) && datum.Length == 4 && datum.IsValidDateTime();
        }

        private bool CheckProcent(int? persent)
        {
            // True only for a value from 1 to 100; null and 0 are both rejected.
            return persent.HasValue && persent > 0 && persent <= 100;
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            var respiteDates = new[] { BureauWorkCopy.RespiteDate1, BureauWorkCopy.RespiteDate2 };
            var respiteDateFields = new[] { respiteDate1, respiteDate2 };

            // Both dates are required and are checked in field order, so focus lands on the first
            // empty one.
            if (BureauWorkCopy.RespiteDate1.IsEmptyTrimEnd())
            {
                Message.Error("Datum saknas.");
                Keyboard.Focus(respiteDateFields[0]);
                return;
            }

            if (BureauWorkCopy.RespiteDate2.IsEmptyTrimEnd())
            {
                Message.Error("Datum saknas.");
                Keyboard.Focus(respiteDateFields[1]);
                return;
            }

            for (int i = 0; i < respiteDates.Length; i++)
            {
                var respiteDate = respiteDates[i];
                if (respiteDate.IsEmptyTrimEnd())
                {
                    continue;
                }

                if (!CheckDatum(respiteDate))
                {
                    Message.Error("Felaktigt angivet datum.");
                    Keyboard.Focus(respiteDateFields[i]);
                    return;
                }

                // Dates are compared as integers, not as dates: with "1231" then "0101", 1231 is
                // greater than 101, so the order error is shown and focus goes to the second
                // field; equal values pass.
                if (i > 0)
                {
                    int value1, value2;
                    int.TryParse(respiteDates[i - 1], out value1);
                    int.TryParse(respiteDates[i], out value2);
                    if (value1 > value2)
                    {
                        Message.Error("Felaktig datumordning.");
                        Keyboard.Focus(respiteDateFields[i]);
                        return;
                    }
                }
            }

            UpdatedBureau.RespiteDate1 = BureauWorkCopy.RespiteDate1;
            UpdatedBureau.RespiteDate2 = BureauWorkCopy.RespiteDate2;

            CloseDialog(DialogResult.Ok);
        }

        public override void PLChange(object sender, RoutedEventArgs e)
        {
            // DataChanged is set before the base call, so every field change the dialog reports is
            // recorded.
            DataChanged = true;
            base.PLChange(sender, e);
        }

        private void date_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Rejected keys are marked handled so they never reach the text box.
            if (PLRecalcableHelper.IsValidKeyForIntTextBox(e) == false)
            {
                e.Handled = true;
            }
        }
    }
}
