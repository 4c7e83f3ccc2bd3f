/*
 * Runs five settings pages as a step-by-step wizard over one shared SysDocDefHandler for one
 * customer. The constructor builds the page list in step order, initialises every page with the
 * handler and this dialog, and shows page 0. Prev and next find the single visible page and show
 * its neighbour. Validation clears the dialog's error list, lets the current page push
 * descriptions into it through AddErrorDescription, and stops navigation or commit if anything was
 * recorded. Commit closes with Ok; when accounting is switched to not used, the handler is first
 * replaced after the user confirms. PLRecalc keeps the bookkeeping-journal flag in step with four
 * journal check boxes.
 */
using Bureau.Base;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Text;
using BureauServer.BusinessObjects;
using WPFUtil.Message;
using WPFUtil.DBFieldSupport;

namespace Bureau.Dialogs
{
    public partial class SysDocDefDialog : WPFUtil.Dialog.Dialog
    {
        /// <summary>
        /// Supplies the display name for the title and, through the accounting page, the
        /// fiscal-year list.
        /// </summary>
        internal BureauServer.BusinessObjects.Customer Customer { get; set; }
        /// <summary>
        /// Shared by all pages through Init; commitButton_Click may assign a new handler here.
        /// </summary>
        public SysDocDefHandler SysDocDef { get; set; }
        List<SysDocDefPageBase> pages = new List<SysDocDefPageBase>();
        /// <summary>
        /// Filled by page validation through AddErrorDescription or AddWarningDescription and
        /// cleared by ResetValidation before each check.
        /// </summary>
        List<Util.DataClasses.ErrorDescription> errorDescriptions = new List<Util.DataClasses.ErrorDescription>();
        /// <summary>
        /// Set when the accounting app combo changes after the window has loaded; commit uses it to
        /// decide whether to ask before clearing data.
        /// </summary>
        bool hasChangedAccountingApp;
        /// <summary>
        /// True when no accounting app was chosen yet; then each shown page focuses its first
        /// control, otherwise Next takes focus at start.
        /// </summary>
        bool isFirstRun;

        /// <summary>
        /// Title from XAML, kept as a format string; SetVisiblePage fills it with the customer
        /// name, the 1-based page number and the page count.
        /// </summary>
        string oriTitle;

        public SysDocDefDialog(SysDocDefHandler sysDocDefHandler, Customer customer)
        {
            try
            {
                this.Customer = customer;
                this.SysDocDef = sysDocDefHandler;

                InitializeComponent();
                oriTitle = this.Title;
                // The list order is the step order: accounting is index 0 and annual accounting is
                // index 4.
                pages = new List<SysDocDefPageBase>() { sysDocDefAccountingUserControl, sysDocDefInventoriesUserControl, sysDocDefSalaryUserControl, sysDocDefTimeUserControl, sysDocDefAnnualAccountingUserControl };
                sysDocDefAccountingUserControl.Init(this.SysDocDef, this);
                sysDocDefInventoriesUserControl.Init(this.SysDocDef, this);
                sysDocDefSalaryUserControl.Init(this.SysDocDef, this);
                sysDocDefTimeUserControl.Init(this.SysDocDef, this);
                sysDocDefAnnualAccountingUserControl.Init(this.SysDocDef, this);

                // Evaluated after the pages' Init calls.
                isFirstRun = !this.SysDocDef.Accounting.AppIsSelected;

                // Added after the page's own subscription, so the page updates its panels before
                // this handler updates the buttons.
                sysDocDefAccountingUserControl.appCombo.SelectionChanged += AccountingAppCombo_SelectionChanged;
                this.PreviewKeyDown += SysDocDefDialog_PreviewKeyDown;

                if (!isFirstRun)
                {
                    nextButton.Focus();
                }
                SetVisiblePage(0);
            }
            catch (Exception ex)
            {
                Util.Diagnostics.Debug.ExceptionAlert(ex);
                throw ex;
            }
        }

        private void SysDocDefDialog_Loaded(object sender, RoutedEventArgs e)
        {
            // Clears the flag on load, so combo selection changes raised before the window loads
            // do not trigger the commit confirmation.
            hasChangedAccountingApp = false;
        }

        private void AccountingAppCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            hasChangedAccountingApp = true;
            // With accounting not used, the remaining pages are skipped: Commit replaces Next.
            if (SysDocDef.IsAccountingAppNotUsed)
            {
                commitButton.Visibility = Visibility.Visible;
                nextButton.Visibility = Visibility.Collapsed;
            }
            else
            {
                commitButton.Visibility = Visibility.Collapsed;
                nextButton.Visibility = Visibility.Visible;
            }

        }

        private void SysDocDefDialog_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Enter without Shift, from an element whose next focus right or down would be
            // prevButton, jumps to Next, or to Commit when Next is hidden, so Enter moves forward
            // past Previous.
            if (e.Key == Key.Return && !(Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift)) && e.OriginalSource is UIElement)
            {
                DependencyObject predictRight = (e.OriginalSource as UIElement).PredictFocus(FocusNavigationDirection.Right);
                DependencyObject predictDown = (e.OriginalSource as UIElement).PredictFocus(FocusNavigationDirection.Down);
                if (predictRight == prevButton || predictDown == prevButton)
                {
                    if (nextButton.IsVisible)
                    {
                        nextButton.Focus();
                        e.Handled = true;
                    }
                    else if (commitButton.IsVisible)
                    {
                        commitButton.Focus();
                        e.Handled = true;
                    }
                }
            }
        }

        private void prevButton_Click(object sender, RoutedEventArgs e)
        {
            // On page 0 the result -1 is rejected by SetVisiblePage, so nothing changes.
            SetVisiblePage(GetVisiblePageIx() - 1);
        }

        private void nextButton_Click(object sender, RoutedEventArgs e)
        {
            // Advances only when the current page passes validation.
            if (!ValidateCurrentPage())
            {
                return;
            }
            SetVisiblePage(GetVisiblePageIx() + 1);
        }

        private bool ValidateCurrentPage()
        {
            // Cleared first so only this page's messages are counted.
            this.ResetValidation();

            int currentVisiblePage = GetVisiblePageIx();
            if (currentVisiblePage < 0 && currentVisiblePage >= pages.Count)
            {
                return true;
            }

            pages[currentVisiblePage].Validate();

            // HasWarning is true whenever the list is non-empty, so any recorded description
            // blocks the step.
            if (this.HasError || this.HasWarning)
            {
                ShowErrorDlg("Vid kontroll upptäcktes följande");

                return false;
            }

            return true;
        }

        private void commitButton_Click(object sender, RoutedEventArgs e)
        {
            // Applies only when accounting is set to not used and the combo changed after load. On
            // OK the handler is replaced by a new one with App set to NotUsed; any other answer
            // returns without closing.
            if (SysDocDef.IsAccountingAppNotUsed && hasChangedAccountingApp)
            {
                if (WPFUtil.Message.Message.Query("Samtliga uppgifter i tidigare skapad samlingsplan kommer att raderas.", MessageBoxButton.OKCancel, MessageBoxResult.Cancel) != MessageBoxResult.OK)
                {
                    return;
                }

                SysDocDef = new SysDocDefHandler();
                SysDocDef.Accounting.App = SysDocDefHandler.AppIdEnum.NotUsed;
            }

            // Validation still runs on the visible page before the dialog closes with Ok.
            if (!ValidateCurrentPage())
                return;

            CloseDialog(WPFUtil.Enums.DialogResult.Ok);
        }

        private void SetVisiblePage(int newVisiblePageIx)
        {
            if (newVisiblePageIx < 0 || newVisiblePageIx > pages.Count)
            {
                return;
            }

            // Exactly one page is made visible, which GetVisiblePageIx relies on.
            for (int pageIx = 0; pageIx < pages.Count; pageIx++)
            {
                pages[pageIx].Visibility = pageIx == newVisiblePageIx ? Visibility.Visible : Visibility.Collapsed;
            }


            // Example: index 2 of five pages passes 3 and 5 as the page arguments.
            this.Title = string.Format(oriTitle, Customer.DisplayName, newVisiblePageIx + 1, pages.Count);

            if (newVisiblePageIx > 0)
            {
                prevButton.Visibility = Visibility.Visible;
            }
            else
            {
                prevButton.Visibility = Visibility.Collapsed;
            }

            if (newVisiblePageIx < pages.Count - 1)
            {
                nextButton.Visibility = Visibility.Visible;
                commitButton.Visibility = Visibility.Collapsed;
            }
            else
            {
                // Focus moves from Next to Commit before Next collapses, so keyboard focus stays
                // on a visible button.
                commitButton.Visibility = Visibility.Visible;
                if (nextButton.IsFocused)
                {
                    commitButton.Focus();
                }
                nextButton.Visibility = Visibility.Collapsed;
            }

            if (isFirstRun)
            {
                pages[newVisiblePageIx].SetFocusToFirstControl();
            }
        }

        /// <summary>
        /// Maps a 1-based page number to a program-type name; any other number gives an empty
        /// string.
        /// </summary>
        private string GetPageName(int page)
        {
            switch (page)
            {
                case 1:
                    return "bokföringsprogram";
                case 2:
                    return "anläggningsregister";
                case 3:
                    return "löneprogram";
                case 4:
                    return "tidsredovisningprogram";
                case 5:
                    return "bokslutsprogram";
            }
            return string.Empty;
        }

        private int GetVisiblePageIx()
        {
            // Returns the first visible page index, or -1 when no page is visible.
            int visiblePageIx = -1;
            for (int pageIx = 0; pageIx < pages.Count; pageIx++)
            {
                if (pages[pageIx].IsVisible)
                {
                    visiblePageIx = pageIx;
                    break;
                }
            }
            return visiblePageIx;
        }

        /// <summary>
        /// True only when sender is this box and it is checked; a null IsChecked counts as not
        /// checked.
        /// </summary>
        private bool IsCtrlAndIsChecked(object sender, DBFieldCheckBox checkBox)
        {
            if (sender == checkBox && checkBox.IsChecked != null)
            {
                return (bool)checkBox.IsChecked;
            }
            return false;
        }

        private bool IsCtrlAndIsNotChecked(object sender, DBFieldCheckBox checkBox)
        {
            if (sender == checkBox && IsNotChecked(checkBox))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// A null IsChecked gives false, so an indeterminate box counts as neither checked nor
        /// unchecked.
        /// </summary>
        private bool IsNotChecked(DBFieldCheckBox checkBox)
        {
            if (checkBox.IsChecked != null)
            {
                return !(bool)checkBox.IsChecked;
            }
            return false;
        }

        /// <summary>
        /// Checking any of the four journal boxes turns UsesBookKeepingJournal on. Unchecking one
        /// turns it off only when all four are unchecked. Example: with the flag on and both
        /// invoice and payment-in checked, unchecking invoice leaves the flag on because payment-in
        /// is still checked.
        /// </summary>
        public override void PLRecalc(object sender, EventArgs e)
        {
            if (SysDocDef.Accounting.Admin.UsesBookKeepingJournal == false)
            {
                if (IsCtrlAndIsChecked(sender, sysDocDefAccountingUserControl.UsesInvoiceJournalCheckBox) ||
                    IsCtrlAndIsChecked(sender, sysDocDefAccountingUserControl.UsesPaymentInJournalCheckBox) ||
                    IsCtrlAndIsChecked(sender, sysDocDefAccountingUserControl.UsesSupplierInvoiceJournalCheckBox) ||
                    IsCtrlAndIsChecked(sender, sysDocDefAccountingUserControl.UsesPaymentOutJournalCheckBox))
                {
                    SysDocDef.Accounting.Admin.UsesBookKeepingJournal = true;
                }
            }
            else
            {

                if (IsCtrlAndIsNotChecked(sender, sysDocDefAccountingUserControl.UsesInvoiceJournalCheckBox) ||
                    IsCtrlAndIsNotChecked(sender, sysDocDefAccountingUserControl.UsesPaymentInJournalCheckBox) ||
                    IsCtrlAndIsNotChecked(sender, sysDocDefAccountingUserControl.UsesSupplierInvoiceJournalCheckBox) ||
                    IsCtrlAndIsNotChecked(sender, sysDocDefAccountingUserControl.UsesPaymentOutJournalCheckBox))
                {
                    if (IsNotChecked(sysDocDefAccountingUserControl.UsesInvoiceJournalCheckBox) &&
                        IsNotChecked(sysDocDefAccountingUserControl.UsesPaymentInJournalCheckBox) &&
                        IsNotChecked(sysDocDefAccountingUserControl.UsesSupplierInvoiceJournalCheckBox) &&
                        IsNotChecked(sysDocDefAccountingUserControl.UsesPaymentOutJournalCheckBox))
                    {
                        SysDocDef.Accounting.Admin.UsesBookKeepingJournal = false;
                    }
                }
            }
        }

        public List<Util.DataClasses.ErrorDescription> ErrorDescriptions
        {
            get
            {
                return errorDescriptions;
            }
        }

        public void ResetValidation()
        {
            ErrorDescriptions.Clear();
        }

        /// <summary>
        /// Counts only descriptions with Error severity.
        /// </summary>
        public bool HasError
        {
            get
            {
                foreach (Util.DataClasses.ErrorDescription desc in ErrorDescriptions)
                {
                    if (desc.Severity == Util.DataClasses.ErrorDescription.ErrorSeverity.Error)
                        return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Counts every description, errors included.
        /// </summary>
        public bool HasWarning
        {
            get
            {
                return ErrorDescriptions.Count != 0;
            }
        }

        public void AddErrorDescription(string sourcePropertyName, string text)
        {
            ErrorDescriptions.Add(new Util.DataClasses.ErrorDescription(sourcePropertyName, Util.DataClasses.ErrorDescription.ErrorSeverity.Error, text));
        }

        public void AddWarningDescription(string sourcePropertyName, string text)
        {
            ErrorDescriptions.Add(new Util.DataClasses.ErrorDescription(sourcePropertyName, Util.DataClasses.ErrorDescription.ErrorSeverity.Warning, text));
        }

        public string GetErrorTexts()
        {
            return GetErrorTexts(false);
        }

        /// <summary>
        /// Example with texts A and B and numbering on: "1 - A", a blank line, then "2 - B", each
        /// followed by a newline. Without numbering, each text goes on its own line.
        /// </summary>
        public override string GetErrorTexts(bool addLineNumbers)
        {
            int lineNr = 0;
            StringBuilder sb = new StringBuilder();
            foreach (var item in ErrorDescriptions)
            {
                if (addLineNumbers)
                {
                    lineNr++;
                    if (lineNr > 1)
                    {
                        sb.AppendLine();
                    }
                    sb.AppendLine(lineNr + " - " + item.Text);
                }
                else
                {
                    sb.AppendLine(item.Text);
                }
            }

            return sb.ToString();
        }
    }
}
