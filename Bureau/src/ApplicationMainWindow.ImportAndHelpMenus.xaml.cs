/*
 * Command handlers for the main window's import, migration, edit and help menus, in a partial
 * class whose other parts hold the fields these handlers read. The edit commands act on the
 * TextBox that had focus before a menu opened, remembered in FocusedElementBeforeMenu and
 * FocusedElementBeforeMenu_saved. The import and getting-started handlers wrap their work in
 * KlientDLLInstance.ExclusiveLock and ExclusiveUnlock. Once an import finishes, they raise
 * AppDataAffectedEvent notifications so other views reload. The migration handler writes all
 * customers to an XML file in the bureau data directory and starts an external program found
 * through the registry, passing it that file.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.ComponentModel;
using System.Windows.Media.Animation;
using System.IO;

using WPFUtil;
using WPFUtil.Events;
using WPFUtil.Command;

using BureauServer;
using BureauServer.BusinessObjects;
using BureauServer.Selections;
using Util;
using Util.DataTypes;
using BureauInterop;
using System.Runtime.InteropServices;
using System.Xml.Linq;
using WPFUtil.Toolbar;
using WPFUtil.Message;
using System.Security.AccessControl;
using System.Security.Principal;
using Util.DataTypeExtension;
using Bureau.KlientDLL;
using Bureau.Settings;
using Bureau.Dialogs;
using System.Diagnostics;
using WPFUtil.WindowSupport;

namespace Bureau
{
    /// <summary>
    /// Interaction logic for ApplicationMainWindow.xaml
    /// </summary>
    public partial class ApplicationMainWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Both routed events bubble up the element tree, with ApplicationMainWindow registered as
        /// their owner type.
        /// </summary>
        public static readonly RoutedEvent AmwExecuteAmwActionEvent = EventManager.RegisterRoutedEvent("AmwExecuteAmwActionEvent", RoutingStrategy.Bubble, typeof(ExecuteAmwActionRoutedEventHandler), typeof(ApplicationMainWindow));
        public static readonly RoutedEvent AmwExecuteMucActionEvent = EventManager.RegisterRoutedEvent("AmwExecuteMucActionEvent", RoutingStrategy.Bubble, typeof(ExecuteMucActionRoutedEventHandler), typeof(ApplicationMainWindow));
        private static bool bNoRec = false;

        void ExecuteExportCustomersAndPersons(object sender, ExecutedRoutedEventArgs e)
        {
            ExportCustomersAndPersons();
        }


        #region MigrateLegacyData
        /// <summary>
        /// Checks for the external program first, so nothing is read from the server or written to
        /// disk when it is missing.
        /// </summary>
        void ExecuteMigrateAdmin(object sender, ExecutedRoutedEventArgs e)
        {
            var flyttHjalpPath = PathSettings.GetExePathFromRegistryKey("MigClient");
            if (flyttHjalpPath.IsEmpty())
            {
                Message.Error("Ralverel Flytthjälp är inte installerat.");
                return;
            }

            var api = App.BureauServerAPI;
            CustomerListSelection customerListSelection = new CustomerListSelection();
            // An empty CustomerListSelection is passed, so the list fetched here is the one the
            // server returns without filters.
            ListOfCustomers customerList = api.Customers.GetBOList(customerListSelection, null, null);

            // LINQ to XML ignores null content, so each optional element below is written only
            // when its guid is non-empty or its text is non-blank.
            var migrationData = new XDocument(
                new XDeclaration("1.0", "utf-8", "yes"),
                new XElement("Root",
                    new XAttribute("Source", "Bureau"),
                    new XElement("User",
                        App.CurrentSession.ProgramUser.OnlineUserGuid != null && App.CurrentSession.ProgramUser.OnlineUserGuid != Guid.Empty? new XElement("OnlineUserId", App.CurrentSession.ProgramUser.OnlineUserGuid) : null,
                        App.CurrentSession.ProgramUser.EmailWork.IsEmptyTrimEnd() ? null : new XElement("Email", App.CurrentSession.ProgramUser.EmailWork),
                        new XElement("Name", App.CurrentSession.ProgramUser.DisplayName),
                        new XElement("FistName", App.CurrentSession.ProgramUser.FirstName),
                        new XElement("LastName", App.CurrentSession.ProgramUser.LastName)
                    ),
                    new XElement("Bureau",
                        new XElement("Id", App.CurrentSession.Bureau.BureauId),
                        App.CurrentSession.Bureau.OnlineBureauGuid != null && App.CurrentSession.Bureau.OnlineBureauGuid != Guid.Empty ? new XElement("OnlineCompanyId", App.CurrentSession.Bureau.OnlineBureauGuid) : null,
                        App.CurrentSession.Bureau.OrgNo.IsEmptyTrimEnd() ? null : new XElement("OrgNo", App.CurrentSession.Bureau.OrgNo),
                        new XElement("Name", App.CurrentSession.Bureau.Name),
                        new XElement("DBName", App.CurrentSession.DatabaseName)
                    ),

                    new XElement("SQLServer", App.CurrentSession.DatabaseServerInstance),
                    new XElement("Customers",
                        customerList.Select(customer => {
                            // One element per customer. For a customer id of
                            // 0f8fad5b-d9cb-469f-a165-70867728950e and database name Byra,
                            // SalaryDBName becomes
                            // KHLON_0f8fad5b_d9cb_469f_a165_70867728950e_Byra, since the hyphens
                            // are replaced with underscores.
                            return new XElement("Customer",
                                new XElement("Id", customer.CustomerId),
                                customer.OnlineCompanyGuid != null && customer.OnlineCompanyGuid != Guid.Empty ? new XElement("OnlineCompanyId", customer.OnlineCompanyGuid) : null,
                                new XElement("No", customer.CustomerNo),
                                new XElement("OrgNo", OrgNo.GetOrgNoForDisplay(customer.OrgNo)),
                                new XElement("Name", customer.DisplayName),
                                new XElement("Active", customer.CustomerStatus == Customer.CustomerStatusEnum.Active),
                                new XElement("DataPath", App.CurrentSession.DataDirectoryInfo.GetCustomerDirectory(customer.CustomerNo)),
                                new XElement("SalaryDBName", string.Format("KHLON_{0}_{1}", customer.CustomerId.ToString().Replace('-', '_'), App.CurrentSession.DatabaseName))
                            );
                        })
                    )
                )
            );

            // The file name is fixed, so each run overwrites the previous MigrationData.xml in the
            // bureau data directory.
            string fileName = System.IO.Path.Combine(App.CurrentSession.DataDirectoryInfo.BureauDataDirectory, "MigrationData.xml");
            migrationData.Save(fileName);

            // The path is quoted so a directory containing spaces reaches the program as a single
            // argument. The process is not waited for, so the handler returns while the program is
            // still running.
            Process.Start(new ProcessStartInfo
            {
                FileName = flyttHjalpPath,
                Arguments = $"-X \"{fileName}\"",
            });
        }
        #endregion MigrateLegacyData

        #region --  Scriptmeny  --

        void ExecutePrinterSettings(object sender, ExecutedRoutedEventArgs e)
        {
            Print.PrinterSettings();
        }

        /// <summary>
        /// Printer settings are always available, whether or not anyone is logged in.
        /// </summary>
        void CanExecutePrinterSettings(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }
        #endregion

        #region --  Hjälpmeny  --

        void ExecuteVersionNews(object sender, ExecutedRoutedEventArgs e)
        {
            HelpSupport.HandleVersionNews();
        }

        void CanExecuteVersionNews(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        /// <summary>
        /// Uses the element focused before the menu opened. If that is null, it falls back to the
        /// saved element, but only while sw reports fewer than 300 elapsed milliseconds. Any
        /// element other than a TextBox leaves the command disabled.
        /// </summary>
        void CanExecuteEditUndo(object sender, CanExecuteRoutedEventArgs e)
        {
            bool canExecute = false;
            IInputElement element = FocusedElementBeforeMenu;
            if (element == null && FocusedElementBeforeMenu_saved != null && sw.ElapsedMilliseconds < 300)
                element = FocusedElementBeforeMenu_saved;

            if (element is TextBox)
                canExecute = (element as TextBox).CanUndo;

            e.CanExecute = canExecute;
        }

        /// <summary>
        /// Acts on the saved element rather than FocusedElementBeforeMenu, so the undo reaches the
        /// TextBox even though the menu now holds focus.
        /// </summary>
        void ExecuteEditUndo(object sender, ExecutedRoutedEventArgs e)
        {
            var element = FocusedElementBeforeMenu_saved;
            if (element is TextBox)
                (element as TextBox).Undo();
        }

        void CanExecuteEditCut(object sender, CanExecuteRoutedEventArgs e)
        {
            bool canExecute = false;
            IInputElement element = FocusedElementBeforeMenu;
            if (element == null && FocusedElementBeforeMenu_saved != null && sw.ElapsedMilliseconds < 300)
                element = FocusedElementBeforeMenu_saved;

            if (element is TextBox)
            {
                TextBox tb = element as TextBox;
                // Cut needs both a writable box and a non-empty selection. Copy, below, needs only
                // the selection.
                canExecute = !tb.IsReadOnly && tb.SelectionLength > 0;
            }

            e.CanExecute = canExecute;
        }

        void ExecuteEditCut(object sender, ExecutedRoutedEventArgs e)
        {
            var element = FocusedElementBeforeMenu_saved;
            if (element is TextBox)
            {
                TextBox tb = element as TextBox;
                // The text is copied before the selection is cleared; clearing it first would put
                // empty text on the clipboard.
                Clipboard.SetText(tb.SelectedText);
                tb.SelectedText = string.Empty;
            }
        }

        void CanExecuteEditCopy(object sender, CanExecuteRoutedEventArgs e)
        {
            bool canExecute = false;
            IInputElement element = FocusedElementBeforeMenu;
            if (element == null && FocusedElementBeforeMenu_saved != null && sw.ElapsedMilliseconds < 300)
                element = FocusedElementBeforeMenu_saved;

            if (element is TextBox)
                canExecute = (element as TextBox).SelectionLength > 0;

            e.CanExecute = canExecute;
        }

        void ExecuteEditCopy(object sender, ExecutedRoutedEventArgs e)
        {
            var element = FocusedElementBeforeMenu_saved;
            if (element is TextBox)
                Clipboard.SetText((element as TextBox).SelectedText);
        }

        void CanExecuteEditPaste(object sender, CanExecuteRoutedEventArgs e)
        {
            bool canExecute = false;
            IInputElement element = FocusedElementBeforeMenu_saved;
            if (element == null && FocusedElementBeforeMenu_saved != null && sw.ElapsedMilliseconds < 300)
                element = FocusedElementBeforeMenu_saved;

            if (element is TextBox)
            {
                TextBox tb = element as TextBox;
                // A MaxLength of 0 or less means the TextBox has no limit. Otherwise the text left
                // after removing the selection must be shorter than MaxLength. For example, 10
                // characters with 2 selected and MaxLength 10 gives 8 < 10, which is enabled,
                // while 10 characters with nothing selected is disabled.
                canExecute = Clipboard.ContainsText() && (tb.MaxLength <= 0 || tb.Text.Length - tb.SelectionLength < tb.MaxLength);
            }

            e.CanExecute = canExecute;
        }

        void ExecuteEditPaste(object sender, ExecutedRoutedEventArgs e)
        {
            var element = FocusedElementBeforeMenu_saved;
            if (element is TextBox)
                (element as TextBox).SelectedText = Clipboard.GetText();
        }
        #endregion

        #region Checkout/in
        /// <summary>
        /// Sets the text shown on the check-out and check-in items when they are disabled. The text
        /// is cleared when nobody is logged in and differs depending on whether the session uses
        /// the server database or a local one.
        /// </summary>
        public void UpdateTooltips()
        {
            if (!App.IsLoggedIn)
            {
                menuItemCheckOut.DisabledToolTip = null;
                menuItemCheckIn.DisabledToolTip = null;
            }
            else if (App.CurrentSession.ServerDatabase)
            {
                menuItemCheckOut.DisabledToolTip = "För att kunna checka ut måste du markera en kund samt vid installation ha angett att du ska arbeta med utcheckning.";
                menuItemCheckIn.DisabledToolTip = "Incheckning kan endast väljas när man är inloggad mot utcheckad byrå.";
            }
            else
            {
                menuItemCheckIn.DisabledToolTip = "För att kunna checka in måste du markera en kund samt vid installation ha angett att du ska arbeta med utcheckning.";
                menuItemCheckOut.DisabledToolTip = "Utcheckning kan endast väljas när man är inloggad på servern.";
            }
        }
        #endregion

        #region --  Ladda Importmeny  --

        private bool GiveImportWarning()
        {
            // Returns true unless the user picks Cancel, which is also the default button, so
            // accepting the default stops the import.
            return Message.Query("Om du redan har kunder upplagda i byrån är det viktigt att du säkerhetskopierar innan du importerar nya kunder och/eller nya värden till befintliga kunder. Importen kan inte ångras på annat sätt än att återställa en säkerhetskopia. Välj Avbryt för att först ta en säkerhetskopia.", MessageBoxButton.OKCancel, MessageBoxResult.Cancel) != MessageBoxResult.Cancel;
        }

        /// <summary>
        /// The admin and bureau variants check for unsaved changes and the subscription limit
        /// before ImportFromFile, which then runs its own save query as well.
        /// </summary>
        void ExecuteImportCustomersFromAdmin(object sender, ExecutedRoutedEventArgs e)
        {
            if(App.QuerySave().IsCanceled)
                return;

            if (App.CheckIsLimitedSubscriptionApplicationWithErrorMessage())
                return;

            ImportFromFile(ImportSource.eImportCustomersFromAdmin);
        }

        void ExecuteImportCustomersFromBureau(object sender, ExecutedRoutedEventArgs e)
        {
            if (App.QuerySave().IsCanceled)
                return;

            if (App.CheckIsLimitedSubscriptionApplicationWithErrorMessage())
                return;

            ImportFromFile(ImportSource.eImportCustomersFromBureau);
        }

        void ExecuteImportCustomersFromFile(object sender, ExecutedRoutedEventArgs e)
        {
            if (App.CheckIsLimitedSubscriptionApplicationWithErrorMessage())
                return;

            ImportFromFile(ImportSource.eImportCustomersFromFile);
        }

        /// <summary>
        /// Each member's value is the numeric code of its character, for example 'A' is 65, and the
        /// member is handed to Import.DoImport.
        /// </summary>
        public enum ImportSource
        {
            eImportCustomersFromAdmin = 'A',
            eImportCustomersFromBureau = 'B',
            eImportCustomersFromFile = 'T',
        }

        /// <summary>
        /// Steps run in this order: save query, backup warning, exclusive lock, import, change
        /// notifications, settings save. Leaving at any of the first three stops the import. The
        /// using block disposes the Import on every path.
        /// </summary>
        void ImportFromFile(ImportSource importSource)
        {
            if (App.QuerySave().IsCanceled)
                return;

            if (!GiveImportWarning())
                return;

            using (Import import = new Import(App.CurrentSession.Bureau.BureauId))
            {
                try
                {
                    // The finally block below calls ExclusiveUnlock on every exit from the try,
                    // including this early return after the lock is refused.
                    if (!KlientDLLInstance.ExclusiveLock())
                    {
                        Message.Error("Operationen kan inte utföras eftersom det finns andra medarbetare inloggade i byrån.");
                        return;
                    }
                    String templatePath = App.CurrentSession.DataDirectoryInfo.BureauImportTemplateDirectory;

                    import.DoImport(importSource);

                    // One notification per affected type (customers, categories, lines of trade,
                    // persons and customer persons), so each listener can react to the types it
                    // shows.
                    PLBase.RaiseAppDataAffectedEvent(this, new AppDataAffectedEventArgs(AppDataAffectedEventArgs.DataAffectedByEnum.Import, typeof(Customer)));
                    PLBase.RaiseAppDataAffectedEvent(this, new AppDataAffectedEventArgs(AppDataAffectedEventArgs.DataAffectedByEnum.Import, typeof(CustomerCategory)));
                    PLBase.RaiseAppDataAffectedEvent(this, new AppDataAffectedEventArgs(AppDataAffectedEventArgs.DataAffectedByEnum.Import, typeof(LineOfTrade)));
                    PLBase.RaiseAppDataAffectedEvent(this, new AppDataAffectedEventArgs(AppDataAffectedEventArgs.DataAffectedByEnum.Import, typeof(Person)));
                    PLBase.RaiseAppDataAffectedEvent(this, new AppDataAffectedEventArgs(AppDataAffectedEventArgs.DataAffectedByEnum.Import, typeof(CustomerPerson)));

                    ((App)Application.Current).LocalSettings.ImportSettings.Save();

                }
                catch (Exception ex)
                {
                    // The exception is reported and not rethrown, so the menu command returns
                    // normally after a failed import.
                    Util.Diagnostics.Debug.ExceptionAlert(ex);
                }
                finally
                {
                    KlientDLLInstance.ExclusiveUnlock();
                }
            }
        }
     
        #endregion -- Ladda Importmeny--
        #region -- Kom igång--    

        private void ExecuteGetStartedWizard(object sender, ExecutedRoutedEventArgs e)
        {
            if (App.QuerySave().IsCanceled)
                return;

            // The lock is taken before the try, so a refused lock returns without calling
            // ExclusiveUnlock. Open mucs are closed only once the lock is held.
            if (!KlientDLLInstance.ExclusiveLock())
            {
                Message.Error("Operationen kan inte utföras eftersom det finns andra medarbetare inloggade i byrån.");
                return;
            }
            mucContentControl.CloseAllMucs();

            try
            {
                GetStartedWizardDialog guideWizardDialog = new Bureau.Dialogs.GetStartedWizardDialog();

                guideWizardDialog.ShowDialog(this);
            }
            finally
            {
                // Always runs after the dialog closes: it releases the lock, then runs
                // DisplayCustomers with displayQueryAndGuide set to false, and sets the flag back
                // to true once that call returns.
                KlientDLLInstance.ExclusiveUnlock();
                displayQueryAndGuide = false;
                CustomCommands.DisplayCustomers.Execute(null, this);
                displayQueryAndGuide = true;
            }
        }

        /// <summary>
        /// Opens the wizard log without a save query or a lock.
        /// </summary>
        private void ExecuteGetStartedLog(object sender, ExecutedRoutedEventArgs e)
        {
            WizardLogDialog wizardLogDialog = new WizardLogDialog();
            wizardLogDialog.ShowDialog(this);
            
        }

        #endregion

        #region CanExecute

        /// <summary>
        /// Requires a logged-in session against the server database and the GetStartedWizard
        /// authority, so the wizard is disabled in a local database.
        /// </summary>
        bool IsExecuteGetStartedWizardAllowed { get { return App.IsLoggedIn && App.CurrentSession.ServerDatabase && App.HasAuthority(ServerBLL.AuthorityItemEnum.GetStartedWizard); } }

        void CanExecuteGetStartedWizard(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = IsExecuteGetStartedWizardAllowed;
        }
        #endregion
    }
}
