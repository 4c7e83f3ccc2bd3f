/*
 * Lists the timestamps of earlier sends for one send type (respite, income tax or annual report)
 * and lets the user remove chosen ones. The send type chosen at construction decides the data
 * source, the info texts, the title, the column header and the help path. Removing rows only
 * collects their dates in deleteDates. Nothing is deleted on the server until OK, which takes a
 * database lock, deletes the checkpoints for those dates, releases the lock and closes the dialog.
 */
using BureauServer.Database;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using Util.Diagnostics;
using WPFUtil.DataGrid;
using WPFUtil.Dialog;
using WPFUtil.Enums;
using WPFUtil.WindowSupport;
using System.ComponentModel;

namespace Bureau.Dialogs
{
    public partial class SendCancelDialog : Dialog
    {
        /// <summary>
        /// Built in the Loaded handler as one column whose header text depends on the send type.
        /// </summary>
        private List<ListFieldEntry> dateFldList;

        /// <summary>
        /// Grid source of wrapped dates; removing an entry here removes its row from the grid.
        /// </summary>
        private ObservableCollection<DateEntry> obsDateTimeList;

        private DateTime fromDate;
        private DateTime toDate;

        public bool IsRespiteSend = false;

        /// <summary>
        /// Also used by name as the help path suffix in GetHelpPath.
        /// </summary>
        public enum SendTypeEnum
        {
            Respite,
            IncomeTax,
            AnnualReport,
        }

        private SendTypeEnum sendType;

        private SendTypeEnum SendType { get { return sendType; } }


        /// <summary>
        /// For example, a help path of "P/" with IncomeTax gives "P/IncomeTax".
        /// </summary>
        public override string GetHelpPath(string helpPath)
        {
            return helpPath + sendType.ToString(); 
        }

        public SendCancelDialog(SendTypeEnum sendType, DateTime fromDate, DateTime toDate)
        {
            // Assigned before the early return below, so GetHelpPath works even while help ids are
            // generated.
            this.sendType = sendType;
            try
            {
                InitializeComponent();

                if (!App.IsRunning || BureauUtil.HelpUtil.IsDuringGenerateHelpIdFile)
                {
                    return;
                }
                this.fromDate = fromDate;
                this.toDate = toDate;
            }
            #region ExcCtx
            catch (Exception exc)
            {
                Debug.ExceptionAlert(exc);
                throw exc;
            }
            #endregion
        }

        /// <summary>
        /// Collects the dates the user removed; they are sent to the server for deletion only on
        /// OK.
        /// </summary>
        private List<DateTime> deleteDates = new List<DateTime>();

        #region InitData

       

        private void InitRespiteCancelData()
        {
            List<DateTime> listOfDates;

            // Respite lookups use only the year of fromDate. The other two types query
            // GetIncomeTaxExportedDates with the full date range.
            if (SendType == SendTypeEnum.Respite)
            {
                listOfDates = App.BureauServerAPI.CheckPoints.GetRespiteExportedDates(fromDate.Year);
            }
            else if (SendType == SendTypeEnum.IncomeTax)
            {
                listOfDates = App.BureauServerAPI.CheckPoints.GetIncomeTaxExportedDates(fromDate, toDate);
            }
            else //(SendTypeEnum.AnnualReport)
            {
                listOfDates = App.BureauServerAPI.CheckPoints.GetIncomeTaxExportedDates(fromDate, toDate);
            }

            obsDateTimeList = new ObservableCollection<DateEntry>();
            foreach (DateTime date in listOfDates)
            {
                obsDateTimeList.Add(new DateEntry(date));
            }
            DateDataGrid.AutoGenerateColumns = false;
            DateDataGrid.ItemsSource = obsDateTimeList;
        }
        #endregion
        #region Events

        private void RespiteCancelDialog_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!App.IsRunning)
                    return;

                InitRespiteCancelData();

                string header;

                // Each branch hides the two info texts that do not belong to this send type; only
                // the non-respite branches change the window title.
                if (SendType == SendTypeEnum.Respite)
                {
                    tblInfoTextIncomeTaxSend.Visibility = Visibility.Collapsed;
                    tblInfoTextAnnualReportSend.Visibility = Visibility.Collapsed;
                    header = "Byråanstånd";
                }
                else if (SendType == SendTypeEnum.IncomeTax)
                {
                    Title = "Ångra sändning";
                    tblInfoTextRespite.Visibility = Visibility.Collapsed;
                    tblInfoTextAnnualReportSend.Visibility = Visibility.Collapsed;
                    header = "Sändning av deklarationer (SRU)";
                }
                else
                {
                    Title = "Ångra sändning";
                    tblInfoTextIncomeTaxSend.Visibility = Visibility.Collapsed;
                    tblInfoTextRespite.Visibility = Visibility.Collapsed;
                    header = "Sändning av årsredovisning (XBRL)";
                }

                dateFldList = new List<ListFieldEntry>
                {
                    new ListFieldEntry {Hdr = header, Fld="DisplayDate",PixWidth=168,ReadOnly=true},
                 };

                WPFUtil.DataGrid.Columns.Add(DateDataGrid, dateFldList);
                // Sorts by the Date property, newest first, while each row shows the formatted
                // DisplayDate.
                WPFUtil.DataGrid.DataGridExtension.Sort(DateDataGrid, new SortDescription("Date", ListSortDirection.Descending));

                DateDataGrid.CanUserDeleteRows = false;
                // Preselects the first row so that the delete button has a target without a click.
                if (DateDataGrid.SelectedIndex == -1)
                {
                    DateDataGrid.SelectedIndex = 0;
                }
                FocusSupport.SetFocusToControl(DateDataGrid);
            }
            #region ExcCtx
            catch (Exception exc)
            {
                Debug.ExceptionAlert(exc);
                throw exc;
            }
            #endregion
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            bool isRespiteSend = SendType == SendTypeEnum.Respite ? true : false;

            // Takes a command lock under a fresh id. If AddWait returns false, the handler returns
            // without deleting anything and the dialog stays open.
            var dblock = new Bureau.KlientDLL.DBLock(Alsavan.ManagedDBLock.LockType.CommandExec);
            if (!dblock.AddWait(Guid.NewGuid(), "Registret"))
                return;
            // The collected dates go to the server together with the respite flag and the dialog's
            // original date range.
            if (isRespiteSend)
                App.BureauServerAPI.CheckPoints.DeleteListOfCheckPoints(deleteDates, isRespiteSend, fromDate, toDate);
            else
                App.BureauServerAPI.CheckPoints.DeleteListOfCheckPoints(deleteDates, isRespiteSend, fromDate, toDate);
            // The lock is released before closing, so it is held only while the deletion runs.
            dblock.Release();
            CloseDialog(WPFUtil.Enums.DialogResult.OK);
        }

        private class DateEntry
        {
            public DateEntry(DateTime dateTime)
            {
                Date = dateTime;
            }
            public DateTime Date { get; set; }
            public string DisplayDate
            {
                get
                {
                    // Joins the short date and the long time in the current culture, so two sends
                    // on the same day remain distinguishable.
                    return Date.ToShortDateString() + " " + Date.ToLongTimeString();
                }
            }
        }
        #endregion
        #region Button handling

        private void btnDeleteDate_Click(object sender, RoutedEventArgs e)
        {

            if (DateDataGrid.SelectedItems.Count > 0)
            {
                // OK becomes enabled once anything has been removed, and nothing here disables it
                // again.
                btnOK.IsEnabled = DateDataGrid.SelectedItems.Count > 0;
                //remove selected date
                for (var i = DateDataGrid.SelectedItems.Count; i > 0; i--)
                {
                    // Walks the selection from the last item back, because removing a row also
                    // removes it from SelectedItems and would shift forward indexes.
                    var entry = (DateEntry)DateDataGrid.SelectedItems[i - 1];
                    obsDateTimeList.Remove(entry);
                    deleteDates.Add(entry.Date);
                }
            }
            // Selects the first remaining row so that further deletes can continue.
            DateDataGrid.SelectedIndex = 0;
        }
        #endregion

    }
}
