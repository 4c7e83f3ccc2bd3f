/*
 * A modal WPF dialog that shows one customer's checklist status and lets the user edit it, for an
 * income tax, annual accounts or group accounts checklist. The constructor only stores the values
 * passed in. The Loaded handler fills the header, turns the Status bit set into checkboxes, and
 * picks the title, year label and visible columns from the checklist id. OK_Click rebuilds DueDate
 * and Status from the controls, so callers call ShowDialogMFCParent first and read those two
 * properties after it returns OK. PLQueryChange blocks edits when ReadOnly is set, and PLChange
 * enables the OK button.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using Util.Diagnostics;
using Util.DataTypeExtension;

using WPFUtil.Dialog;
using WPFUtil.Enums;
using WPFUtil.DBFieldSupport;
using WPFUtil.WindowSupport;
using WPFUtil.Message;

using BureauServer;
using BureauServer.BusinessObjects;
using BureauServer.Selections;

using BureauInterop.Klient;

namespace Bureau.Dialogs
{
    /// <summary>
    /// Interaction logic for COMServerCheckListDialog.xaml
    /// </summary>
    public partial class COMServerCheckListDialog : Dialog
    {
        private ServerBLL ServerBLL { get; set; }
        private Customer Customer { get; set; }
        private Guid CheckListId { get; set; }
        private DateTime StartDate { get; set; }
        private DateTime EndDate { get; set; }
        /// <summary>
        /// DueDate and Status hold the caller's values until OK_Click overwrites them with what the
        /// user entered; the private setters let only the dialog change them.
        /// </summary>
        public DateTime? DueDate { get; private set; }
        /// <summary>
        /// Checked by PLQueryChange to refuse every edit with an error message.
        /// </summary>
        public bool ReadOnly { get; private set; }
        /// <summary>
        /// Nullable; the Loaded handler treats null the same as false.
        /// </summary>
        private bool? BureauRespite { get; set; }
        public int Status { get; private set; }

        public COMServerCheckListDialog(ServerBLL serverBLL, Customer customer, Guid checkListId,
            DateTime startDate, DateTime endDate, DateTime? dueDate, bool? bureauRespite, int status, bool readOnly)
        {
            try
            {
                // Builds the XAML controls that the Loaded handler fills and OK_Click reads back.
                InitializeComponent();

                this.ServerBLL = serverBLL;
                this.Customer = customer;
                this.CheckListId = checkListId;
                this.StartDate = startDate;
                this.EndDate = endDate;
                this.DueDate = dueDate;
                this.BureauRespite = bureauRespite;
                this.Status = status;
                this.ReadOnly = readOnly;

                IsPLRecalcableSubDialog = false;
                this.ShowInTaskbar = false;
                // Registers this dialog as the active COM window in WindowSupport.
                WindowSupport.ActiveCOMWindow = this;
                // Sets the default caption for later message boxes, such as the error shown by
                // PLQueryChange.
                WPFUtil.Message.Default.Title = "Galbemex Byråstöd";
            }
            catch (Exception e)
            {
                // Reports the failure, then rethrows it so the caller still sees that construction
                // failed.
                Debug.ExceptionAlert(e);
                throw e;
            }
        }

        private void COMServerCheckListDialog_Loaded(object sender, RoutedEventArgs e)
        {            
            ServerBLL.CheckLists.Get(CheckListId);
            CheckListSelection cls = new CheckListSelection();
            cls.UseSelection = true;
            cls.CustomerId = Customer.CustomerId;

            this.customerNo.Text = Customer.CustomerNo;
            this.customerName.Text = Customer.DisplayName;

            // The due date is shown as text; OK_Click parses the same text box back into DueDate.
            this.dueDate.Text = DueDate.ToStringXShortNoSep();
            // Status is a bit set: each checkbox maps to one COMServer.KlientStatusEnum flag, so several
            // steps can be ticked at once. If Status held only Started and Signed, just those two
            // boxes start checked.
            this.started.IsChecked = (Status & (int)MiriVia.COMServer.KlientStatusEnum.StatusStarted) != 0;
            this.finished.IsChecked = (Status & (int)MiriVia.COMServer.KlientStatusEnum.StatusFinished) != 0;
            this.toCustomer.IsChecked = (Status & (int)MiriVia.COMServer.KlientStatusEnum.StatusToCustomer) != 0;
            this.signed.IsChecked = (Status & (int)MiriVia.COMServer.KlientStatusEnum.StatusSigned) != 0;
            this.readyToExport.IsChecked = (Status & (int)MiriVia.COMServer.KlientStatusEnum.StatusReadyToExport) != 0;
            this.exported.IsChecked = (Status & (int)MiriVia.COMServer.KlientStatusEnum.StatusExported) != 0;
            this.submitted.IsChecked = (Status & (int)MiriVia.COMServer.KlientStatusEnum.StatusSubmitted) != 0;
            this.confirmed.IsChecked = (Status & (int)MiriVia.COMServer.KlientStatusEnum.StatusConfirmed) != 0;

            // The checklist id picks the layout. The standard income tax id shows a single tax
            // year and the export columns. Every other id shows the fiscal year range and hides
            // the respite, export and due date columns.
            if (CheckListId.Equals(CheckList.StandardIncomeTaxesCheckListId))
            {
                this.Title = "Deklarations" + this.Title; 
                this.yearHdr.Text = "Beskattningsår: ";
                this.fiscalYear.Text = this.EndDate.Year.ToString();
                // A null respite shows as unchecked. The box is disabled, so it can never be
                // changed here.
                this.bureauRespite.IsChecked = (BureauRespite != null && (bool)BureauRespite) ? true : false;
                this.bureauRespite.IsEnabled = false;
                this.hdrSubmitted.Visibility = Visibility.Hidden;
                this.hdrConfirmed.Visibility = Visibility.Hidden;
                this.hdrDueDate.Visibility = Visibility.Hidden;
                this.dueDate.Visibility = Visibility.Hidden;
                this.hdrBureauRespite.Visibility = Visibility.Hidden;
                this.bureauRespite.Visibility = Visibility.Hidden;
            }
            else 
            { 
                // Any id other than the two standard ids gets the group accounts title.
                if (CheckListId.Equals(CheckList.StandardAnnualAccountingCheckListId)) 
                    this.Title = "Boksluts" + this.Title; 
                else this.Title = "Koncernboksluts" + this.Title;
                this.yearHdr.Text = "Räkenskapsår: ";
                // Fiscal year is shown as the start and end dates in ISO form, joined by " - ".
                this.fiscalYear.Text = string.Format("{0} - {1}", 
                    StartDate.ToStringISODate (), EndDate.ToStringISODate());
                this.hdrBureauRespite.Visibility = Visibility.Hidden;
                this.hdrReadyToExport.Visibility = Visibility.Hidden;
                this.hdrExported.Visibility = Visibility.Hidden;
                this.bureauRespite.Visibility = Visibility.Hidden;
                this.readyToExport.Visibility = Visibility.Hidden;
                this.exported.Visibility = Visibility.Hidden;
                this.hdrSubmittedSKV.Visibility = Visibility.Hidden; 
                this.hdrConfirmedSKV.Visibility = Visibility.Hidden;
                this.hdrDueDate.Visibility = Visibility.Hidden;
                this.dueDate.Visibility = Visibility.Hidden;              
            }

            Background = Brushes.LightGray;
            // Done after layout is chosen so the dialog is shown without minimize or maximize
            // buttons.
            WindowSupport.DisableMinimizeAndMaximizeButton(this);
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            // Empty or blank text gives a null DueDate. Otherwise DueDate is whatever
            // TryParseDateTime leaves in dt.
            DateTime? dt = null;
            if (!this.dueDate.Text.IsEmptyTrimEnd())
            {
                this.dueDate.Text.TryParseDateTime(out dt);
            }
            DueDate = dt;
            
            // The status starts at zero, so unchecked boxes clear their bits. Hidden boxes keep
            // the state loaded from Status, so their bits pass through unchanged. Example: an
            // annual checklist loaded with Started and Exported, where the user ticks Finished,
            // gives Started | Finished | Exported.
            int status = 0;
            // An indeterminate (null) checkbox adds no bit, the same as unchecked.
            if (this.started.IsChecked != null) if (this.started.IsChecked == true) status |= (int)MiriVia.COMServer.KlientStatusEnum.StatusStarted;
            if (this.finished.IsChecked != null) if (this.finished.IsChecked == true) status |= (int)MiriVia.COMServer.KlientStatusEnum.StatusFinished;
            if (this.toCustomer.IsChecked != null) if (this.toCustomer.IsChecked == true) status |= (int)MiriVia.COMServer.KlientStatusEnum.StatusToCustomer;
            if (this.signed.IsChecked != null) if (this.signed.IsChecked == true) status |= (int)MiriVia.COMServer.KlientStatusEnum.StatusSigned;
            if (this.readyToExport.IsChecked != null) if (this.readyToExport.IsChecked == true) status |= (int)MiriVia.COMServer.KlientStatusEnum.StatusReadyToExport;
            if (this.exported.IsChecked != null) if (this.exported.IsChecked == true) status |= (int)MiriVia.COMServer.KlientStatusEnum.StatusExported;
            if (this.submitted.IsChecked != null) if (this.submitted.IsChecked == true) status |= (int)MiriVia.COMServer.KlientStatusEnum.StatusSubmitted;
            if (this.confirmed.IsChecked != null) if (this.confirmed.IsChecked == true) status |= (int)MiriVia.COMServer.KlientStatusEnum.StatusConfirmed;
            Status = status;

            // Closing with OK is what makes ShowDialogMFCParent return OK, after DueDate and
            // Status are updated.
            CloseDialog(WPFUtil.Enums.DialogResult.OK);
        }

        /// <summary>
        /// Maps the mission code to the caption of the host window that will own the dialog. An
        /// unknown code returns Cancel without showing anything.
        /// </summary>
        public DialogResult ShowDialogMFCParent (string mission)
        {
            string frmCaption = string.Empty;
            switch (mission)
            {
                case "BS": frmCaption = "Galbemex Bokslut"; break;
                case "K_": frmCaption = "Galbemex Koncern"; break;
                case "SK": frmCaption = "Galbemex Skatt"; break;
            }

            if (frmCaption.IsEmpty())
            {
                return WPFUtil.Enums.DialogResult.Cancel;
            }

            // Looks up the host window's handle by its caption and shows this dialog modally over
            // it.
            base.ShowDialog (KlientInterop.GetWindowHWND (frmCaption));

            // A dialog closed from the window frame reports Closed; it is turned into Cancel so
            // callers treat it like Cancel.
            if (this._customDialogResult == WPFUtil.Enums.DialogResult.Closed)
            {
                this._customDialogResult = WPFUtil.Enums.DialogResult.Cancel;
            }

            return _customDialogResult;
        }

        /// <summary>
        /// Runs before each change: the base class may veto it first, then ReadOnly refuses it and
        /// shows why.
        /// </summary>
        public override bool PLQueryChange(object sender, RoutedEventArgs e)
        {
            if(!base.PLQueryChange(sender, e))
                return false;

            if (ReadOnly)
            {
                Message.Error("Status kan inte ändras eftersom kunden saknar uppdraget.");
                return false;
            }

            return true;
        }

        public override void PLChange(object sender, RoutedEventArgs e)
        {
            base.PLChange(sender, e);
            // The OK button is enabled once an edit is accepted.
            this.buttonOK.IsEnabled = true;
        }

        /// <summary>
        /// Empty override: nothing here needs recalculating after a change.
        /// </summary>
        public override void PLRecalc(object sender, EventArgs e)
        {
        }
    }

    /// <summary>
    /// A centred "*" label, 20 units wide, used to mark a field as mandatory.
    /// </summary>
    public class MandatoryLabel : Label
    {
        public MandatoryLabel()
        {
            this.HorizontalAlignment = HorizontalAlignment.Center;
            this.HorizontalContentAlignment = HorizontalAlignment.Center;
            this.Content = "*";
            this.Width = 20;
        }
    }
}
