/*
 * Provides the accounting page of the settings wizard. It binds each accounting app's settings
 * panel to its own section of the shared handler, fills the fiscal-year choices from the
 * customer's years, and shows only the panel for the app chosen in appCombo. Init must run before
 * the page is used: it sets every data context, calls the base Init with appCombo and the
 * handler's app list, and then fills the fiscal years. FillFiscalYear reads the customer through
 * base.mainDialog and the stored year through SysDocDef, both members of the base page.
 */
using Bureau.Base;
using BureauServer.BusinessObjects;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Util.DataTypeExtension;

namespace Bureau.Dialogs
{
    public partial class SysDocDefAccountingUserControl : SysDocDefPageBase
    {
        /// <summary>
        /// Wraps one fiscal-year display string so fiscalYearCombo can bind to DisplayFiscalYear;
        /// it holds nothing else.
        /// </summary>
        private class FiscalYear
        {
            string fiscalYear = string.Empty;

            public FiscalYear(string fiscalYear)
            {
                this.DisplayFiscalYear = fiscalYear;
            }
            public string DisplayFiscalYear
            {
                get { return fiscalYear; }
                set { fiscalYear = value; }
            }
        }
        /// <summary>
        /// Items source for fiscalYearCombo, filled by FillFiscalYear; it is not cleared before
        /// filling.
        /// </summary>
        List<FiscalYear> FiscalYears = new List<FiscalYear>();

        public SysDocDefAccountingUserControl()
        {
            // Construction failures are reported through ExceptionAlert and then rethrown, so the
            // creator still sees the exception.
            try
            {
                InitializeComponent();
                appCombo.SelectionChanged += appCombo_SelectionChanged;
                this.PreviewKeyDown += SysDocDefAccountingUserControl_PreviewKeyDown;
                this.UsesAccountdistributionUsedAsInstruction.PreviewKeyDown += UsesAccountdistributionUsedAsInstruction_PreviewKeyDown;
            }
            catch (System.Exception ex)
            {
                Util.Diagnostics.Debug.ExceptionAlert(ex);
                throw ex;
            }
        }

        private void UsesAccountdistributionUsedAsInstruction_PreviewKeyDown(object sender, KeyEventArgs e)
        {

        }

        private void SysDocDefAccountingUserControl_PreviewKeyDown(object sender, KeyEventArgs e)
        {
        }

        internal void Init(SysDocDefHandler sysDocDefHandler, SysDocDefDialog mainDialog)
        {
            // The page binds to the accounting section, while the fiscal-year combo binds to Info,
            // where the chosen year is stored.
            this.DataContext = sysDocDefHandler.Accounting;
            fiscalYearCombo.DataContext = sysDocDefHandler.Info;

            // Each app panel edits its own settings object, so switching apps in appCombo changes
            // only which panel is visible, not which data a panel edits.
            adminSettings.DataContext = sysDocDefHandler.Accounting.Admin;
            compactSettings.DataContext = sysDocDefHandler.Accounting.Compact;
            BravarelEconomiSettings.DataContext = sysDocDefHandler.Accounting.BravarelEconomi;
            BravarelEEconomiSettings.DataContext = sysDocDefHandler.Accounting.BravarelEEconomi;
            OtherAccountingSettings.DataContext = sysDocDefHandler.Accounting.OtherAccounting;


            Init(sysDocDefHandler, appCombo, sysDocDefHandler.Accounting.Apps, mainDialog);

            FillFiscalYear();
        }

        private void FillFiscalYear()
        {

            // Records whether the stored year matched one of the customer's years.
            bool autoSelectFiscalYear = false;
            foreach (BureauServer.BusinessObjects.FiscalYear fiscalYear in base.mainDialog.Customer.FiscalYears)
            {
                FiscalYear newFiscalYear = new FiscalYear(fiscalYear.DisplayFiscalYear);
                FiscalYears.Add(newFiscalYear);
                // Matching is exact string equality on the display text; if several years match,
                // the last match stays selected.
                if (fiscalYear.DisplayFiscalYear.Equals(SysDocDef.Info.FiscalYear))
                {
                    autoSelectFiscalYear = true;
                    fiscalYearCombo.SelectedItem = newFiscalYear;
                }


            }

            // Example: customer years "2022" and "2023" with a stored year "2021" give the list
            // 2022, 2023, 2021, so a saved year outside the customer's list stays selectable. An
            // empty stored year adds nothing.
            if (!autoSelectFiscalYear && !SysDocDef.Info.FiscalYear.IsEmpty())
            {
                FiscalYears.Add(new FiscalYear(SysDocDef.Info.FiscalYear));
            }

            // Both paths point at the string, so SelectedValue is the year text itself.
            fiscalYearCombo.ItemsSource = FiscalYears;
            fiscalYearCombo.DisplayMemberPath = "DisplayFiscalYear";
            fiscalYearCombo.SelectedValuePath = "DisplayFiscalYear";

        }
        protected void appCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Every panel is collapsed first, so at most one panel shows; a null selection leaves
            // them all hidden.
            adminSettings.Visibility = Visibility.Collapsed;
            compactSettings.Visibility = Visibility.Collapsed;
            BravarelEconomiSettings.Visibility = Visibility.Collapsed;
            BravarelEEconomiSettings.Visibility = Visibility.Collapsed;
            OtherAccountingSettings.Visibility = Visibility.Collapsed;

            if (appCombo.SelectedValue == null)
                return;

            // NotUsed and any unlisted value show no panel.
            switch ((SysDocDefHandler.AppIdEnum)appCombo.SelectedValue)
            {
                case SysDocDefHandler.AppIdEnum.VismaAdministration:
                    adminSettings.Visibility = Visibility.Visible;
                    break;
                case SysDocDefHandler.AppIdEnum.VismaCompact:
                    compactSettings.Visibility = Visibility.Visible;
                    break;
                case SysDocDefHandler.AppIdEnum.VismaBravarelEkonomi:
                    BravarelEconomiSettings.Visibility = Visibility.Visible;
                    break;
                case SysDocDefHandler.AppIdEnum.VismaAvendoeEkonomi:
                    BravarelEEconomiSettings.Visibility = Visibility.Visible;
                    break;
                case SysDocDefHandler.AppIdEnum.Other:
                    OtherAccountingSettings.Visibility = Visibility.Visible;
                    break;
                case SysDocDefHandler.AppIdEnum.NotUsed:
                    break;
                default:
                    break;
            }
            // The enable state comes from the handler's IsAccountingAppNotUsed, not from the combo
            // value read above.
            this.EnableAllSettingsForAccountingApp(!SysDocDef.IsAccountingAppNotUsed);
        }
        internal void EnableAllSettingsForAccountingApp(bool enableRestOfDialog)
        {
            handledByCustomerLabel.IsEnabled = enableRestOfDialog;
            handledByBureauRB.IsEnabled = enableRestOfDialog;
            handledByCustomerRB.IsEnabled = enableRestOfDialog;
        }

        internal override void Validate()
        {
            // Info is validated before Accounting; both report through
            // mainDialog.AddErrorDescription, so their messages collect in the dialog's single
            // list in that order.
            SysDocDef.Info.Validate(mainDialog.AddErrorDescription);
            SysDocDef.Accounting.Validate(mainDialog.AddErrorDescription);
        }
    }
}
