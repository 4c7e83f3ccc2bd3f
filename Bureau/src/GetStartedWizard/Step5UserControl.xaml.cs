/*
 * Lets the user pick companies found in one installed desktop program and import their data into
 * the shared customer list held by GetStartedData. The three-argument Init fixes the program
 * (ApplEnum), its display name and the grid columns. PrepareStep waits until that program is
 * closed, runs the matching Find* scan, merges each hit into GetStartedData.Customers through
 * AddCustomerToListAndMergeWithDuplicates, and binds the filtered, sorted list. The first DoStep
 * with a selection starts a worker thread that runs GetStartedData.DoStep(this); the control
 * serves as IProgressContext and marshals progress, status and the final log to the UI thread
 * through the Dispatcher. The *RootPath properties cache discovered folders between scans until
 * SearchAgain_Click clears them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Linq;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using BureauServer.BusinessObjects;
using WPFUtil.DataGrid;
using Bureau.KlientDLL;
using Alsavan.KlientDLL;
using BureauInterop.Klient;
using WPFUtil.Message;
using Util.CommonDialogSupport;
using WPFUtil.Cursor;
using Util.IO;
using System.Windows.Documents;
using System.Windows.Threading;
using Util.DataTypeExtension;
using System.ComponentModel;
using WPFUtil.PLRecalcableSupport;
using System.Windows.Markup;
using Util.Diagnostics;
using Util.DataTypes;
using Util.SystemUtil;
using Bureau.Settings;

namespace Bureau.GetStartedWizard
{
    /// <summary>
    /// Interaction logic for Step5UserControl.xaml
    /// </summary>
    public partial class Step5UserControl : StepBaseUserControl, IProgressContext
    {
        /// <summary>
        /// Outcome of AddCustomerToListAndMergeWithDuplicates: NotAdded when the name is filtered
        /// out, Updated when the candidate was merged into an existing entry, Added when it was
        /// appended as a new customer.
        /// </summary>
        private enum AddResult
        {
            NotAdded,
            Added,
            Updated
        }

        /// <summary>
        /// Set to true and back to false around GetStartedData.DoStep on the worker thread;
        /// Validate returns false while it is true, so the wizard cannot leave the step mid-import.
        /// </summary>
        public bool BusyImporting = false;

        /// <summary>
        /// Selects which program is scanned and imported; set by Init and read by almost every
        /// method here, including the per-program flags on CreateCustomerWizardArg
        /// (IsDataImported/SetIsDataImported).
        /// </summary>
        public ApplEnum ApplEnum
        { get; set; }

        /// <summary>
        /// Filled by Init from ApplEnum and reused in the label, the grid header, the progress log
        /// and the "program is running" error.
        /// </summary>
        public string ApplicationDisplayName
        { get; set; }

        /// <summary>
        /// Any exception from InitializeComponent is reported through Debug.ExceptionAlert and then
        /// thrown on to the caller, so a broken XAML load still stops construction.
        /// </summary>
        public Step5UserControl()
        {
            try
            {
                InitializeComponent();
            }
            catch (Exception exc)
            {
                Debug.ExceptionAlert(exc);
                throw exc;
            }
        }

        /// <summary>
        /// ColumnDefinitionHandler for the org number column in Init; it gives that column the
        /// editable cell template keyed "orgNoDataTemplate".
        /// </summary>
        private DataGridColumn AddOrgNoColumn(DataGridColumn dGC)
        {
            return PrepareDataGridTemplateColumn((dGC as DataGridTemplateColumn), "orgNoDataTemplate");
        }

        /// <summary>
        /// ColumnDefinitionHandler for the check box column in Init, using the template keyed
        /// "chooseDataTemplate".
        /// </summary>
        private DataGridColumn AddChooseColumn(DataGridColumn dGC)
        {
            return PrepareDataGridTemplateColumn((dGC as DataGridTemplateColumn), "chooseDataTemplate");
        }

        /// <summary>
        /// Precondition: dGC must be a DataGridTemplateColumn, because the as-cast gives null for
        /// any other column type and the assignment then throws a NullReferenceException. The
        /// template is looked up by key from surroundingGrid upward through the resource tree.
        /// </summary>
        private DataGridColumn PrepareDataGridTemplateColumn(DataGridColumn dGC, string templateName)
        {
            (dGC as DataGridTemplateColumn).CellTemplate = surroundingGrid.FindResource(templateName) as DataTemplate;
            return dGC as DataGridTemplateColumn;
        }


        ///-----------------------------------------------------------------------------------------

        /// <summary>
        /// Initializes the step.
        /// </summary>
        /// <param name="mainDialog">The main dialog.</param>
        /// <param name="getStartedData">The get started data.</param>
        internal void Init(Bureau.Dialogs.GetStartedWizardDialog mainDialog, GetStartedData getStartedData, ApplEnum applEnum)
        {
            // The program is stored before the remaining setup because the display name, the
            // header texts and the later scans all read ApplEnum.
            this.ApplEnum = applEnum;
            this.Init(mainDialog, getStartedData);
            // Import cannot be skipped from the button here; the button stays collapsed and
            // DoStepWithProgressBar also disables it.
            this.SkipButtonVisibility = System.Windows.Visibility.Collapsed;
            this.progressBar.Visibility = System.Windows.Visibility.Visible;
            // Maps the program to its display name; any value outside these eight cases throws
            // ArgumentOutOfRangeException, so Init only accepts these programs.
            switch (ApplEnum)
            {
                case ApplEnum.Admin:
                    ApplicationDisplayName = "Visma Administration";
                    break;
                case ApplEnum.LonSpecial:
                    ApplicationDisplayName = "Visma Lön Special";
                    break;
                case ApplEnum.Lon600:
                    ApplicationDisplayName = "Visma Lön 600";
                    break;
                case ApplEnum.Anlaggning:
                    ApplicationDisplayName = "Visma Anläggningsregister";
                    break;
                case ApplEnum.Bokslut:
                    ApplicationDisplayName = "Visma Bokslut";
                    break;
                case ApplEnum.Koncern:
                    ApplicationDisplayName = "Visma Koncern";
                    break;
                case ApplEnum.Analys:
                    ApplicationDisplayName = "Visma Analys";
                    break;
                case ApplEnum.Skatt:
                    ApplicationDisplayName = "Visma Skatt";
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
            AppLabel.Content = String.Format("Importera programdata från {0}", ApplicationDisplayName);
            // The step starts in the selection view; SwitchContent later hides PrepareGrid and
            // shows DoStepGrid with the progress and log.
            this.PrepareGrid.Visibility = System.Windows.Visibility.Visible;
            this.DoStepGrid.Visibility = System.Windows.Visibility.Collapsed;

            // Fld names bind to CreateCustomerWizardArg properties. Only the check box (IsChecked)
            // and the org number (DisplayOrgNo) are editable, through the templates supplied by
            // AddChooseColumn and AddOrgNoColumn; the other columns are read-only.
            List<ListFieldEntry> listFields = new List<ListFieldEntry>
            {
                new ListFieldEntry {Hdr = "Välj", Fld="IsChecked",  Width = new DataGridLength(30), ColumnControl = ColumnControl.DBFieldEdiText, ColumnDefinitionHandler = AddChooseColumn},
                new ListFieldEntry {Hdr = String.Format("Företag i {0}", ApplicationDisplayName), Fld="DisplayName", Width = new DataGridLength(190), ReadOnly=true},
                new ListFieldEntry {Hdr = "Orgnr/Persnr", Fld="DisplayOrgNo", Width = new DataGridLength(80), ColumnControl = ColumnControl.DBFieldEdiText, ColumnDefinitionHandler = AddOrgNoColumn},
                new ListFieldEntry {Hdr = "Senast ändrad", Fld="DisplayLastEdited",  Width = new DataGridLength(100), ReadOnly=true},
                new ListFieldEntry {Hdr = "Information", Fld="Information",  MinWidth = 210, ReadOnly=true}
            };

            // Builds customerDataGrid's columns from the definitions above; the rows are bound
            // later by UpdateDataSource.
            Columns.Add(customerDataGrid, listFields);

        }

        /// <summary>
        /// Reports the step as skippable to the wizard, even though the skip button is collapsed by
        /// Init.
        /// </summary>
        internal override bool IsSkipable
        {
            get { return true; }
        }

        /// <summary>
        /// Intentionally empty; all setup happens in the three-argument Init, which also calls the
        /// base overload.
        /// </summary>
        internal override void Init()
        {
        }

        ///-----------------------------------------------------------------------------------------

        /// <summary>
        /// Prepares the step.
        /// </summary>
        internal override void PrepareStep()
        {
            // The wait cursor stays until the using block ends, covering the process check, the
            // disk and database scans and the grid rebind.
            using (new WaitCursor())
            {
                // Clears the selection and collected paths of every customer in the shared list,
                // not only this program's, so a rescan from SearchAgain_Click does not append
                // duplicate paths or keep stale check marks.
                foreach (CreateCustomerWizardArg cc in GetStartedData.Customers)
                {
                    cc.IsChecked = false;
                    cc.Paths.Clear();
                }

                // Each case first blocks until the program is closed, then scans, then colours the
                // step buttons: the current program black on light blue and earlier ones greyed.
                // An unknown program returns without rebinding the grid.
                switch (ApplEnum)
                {
                    case ApplEnum.Admin:
                        ProgramRunning("spcsadm");
                        FindAdminCustomers();
                        AdminButton.Foreground = Brushes.Black;
                        AdminButton.Background = Brushes.LightBlue;
                        break;
                    case ApplEnum.LonSpecial:
                        ProgramRunning("SpcsLow");
                        FindLonSpecialCustomers();
                        AdminButton.Foreground = Brushes.Gray;
                        AdminButton.Background = Brushes.LightGray;
                        LonButton.Foreground = Brushes.Black;
                        LonButton.Background = Brushes.LightBlue;
                        break;
                    case ApplEnum.Lon600:
                        ProgramRunning("lon");
                        FindLon600Customers();
                        AdminButton.Foreground = Brushes.Gray;
                        LonButton.Foreground = Brushes.Gray;
                        AdminButton.Background = Brushes.LightGray;
                        LonButton.Background = Brushes.LightGray;
                        Lon600Button.Foreground = Brushes.Black;
                        Lon600Button.Background = Brushes.LightBlue;
                        break;
                    case ApplEnum.Anlaggning:
                        ProgramRunning("anläggningsregister");
                        FindAnlaggningCustomers();
                        AdminButton.Foreground = Brushes.Gray;
                        LonButton.Foreground = Brushes.Gray;
                        Lon600Button.Foreground = Brushes.Gray;
                        AdminButton.Background = Brushes.LightGray;
                        LonButton.Background = Brushes.LightGray;
                        Lon600Button.Background = Brushes.LightGray;
                        AnlaggningButton.Foreground = Brushes.Black;
                        AnlaggningButton.Background = Brushes.LightBlue;
                        break;
                    case ApplEnum.Bokslut:
                        ProgramRunning("bokslut");
                        FindBokslutCustomers();
                        AdminButton.Foreground = Brushes.Gray;
                        LonButton.Foreground = Brushes.Gray;
                        Lon600Button.Foreground = Brushes.Gray;
                        AnlaggningButton.Foreground = Brushes.Gray;
                        AdminButton.Background = Brushes.LightGray;
                        LonButton.Background = Brushes.LightGray;
                        Lon600Button.Background = Brushes.LightGray;
                        AnlaggningButton.Background = Brushes.LightGray;
                        BokslutButton.Foreground = Brushes.Black;
                        BokslutButton.Background = Brushes.LightBlue;
                        break;
                    case ApplEnum.Koncern:
                        ProgramRunning("koncern");
                        FindKoncernCustomers();
                        AdminButton.Background = Brushes.LightGray;
                        LonButton.Background = Brushes.LightGray;
                        Lon600Button.Background = Brushes.LightGray;
                        AnlaggningButton.Background = Brushes.LightGray;
                        BokslutButton.Background = Brushes.LightGray;
                        KoncernButton.Foreground = Brushes.Black;
                        KoncernButton.Background = Brushes.LightBlue;
                        break;
                    case ApplEnum.Analys:
                        ProgramRunning("spcsanalys");
                        FindAnalysCustomers();
                        AdminButton.Foreground = Brushes.Gray;
                        LonButton.Foreground = Brushes.Gray;
                        Lon600Button.Foreground = Brushes.Gray;
                        AnlaggningButton.Foreground = Brushes.Gray;
                        BokslutButton.Foreground = Brushes.Gray;
                        KoncernButton.Foreground = Brushes.Gray;
                        AdminButton.Background = Brushes.LightGray;
                        LonButton.Background = Brushes.LightGray;
                        Lon600Button.Background = Brushes.LightGray;
                        AnlaggningButton.Background = Brushes.LightGray;
                        BokslutButton.Background = Brushes.LightGray;
                        KoncernButton.Background = Brushes.LightGray;
                        AnalysButton.Foreground = Brushes.Black;
                        AnalysButton.Background = Brushes.LightBlue;
                        break;
                    case ApplEnum.Skatt:
                        ProgramRunning("skatt");
                        FindSkattCustomers();
                        AdminButton.Foreground = Brushes.Gray;
                        LonButton.Foreground = Brushes.Gray;
                        Lon600Button.Foreground = Brushes.Gray;
                        AnlaggningButton.Foreground = Brushes.Gray;
                        BokslutButton.Foreground = Brushes.Gray;
                        KoncernButton.Foreground = Brushes.Gray;
                        AnalysButton.Foreground = Brushes.Gray;
                        AdminButton.Background = Brushes.LightGray;
                        LonButton.Background = Brushes.LightGray;
                        Lon600Button.Background = Brushes.LightGray;
                        AnlaggningButton.Background = Brushes.LightGray;
                        BokslutButton.Background = Brushes.LightGray;
                        KoncernButton.Background = Brushes.LightGray;
                        AnalysButton.Background = Brushes.LightGray;
                        SkattButton.Foreground = Brushes.Black;
                        SkattButton.Background = Brushes.LightBlue;
                        break;
                    default:
                        return;
                }
                // Rebinds only after the scan, because the scan may add, merge or re-check entries
                // in GetStartedData.Customers.
                UpdateDataSource();
            }
        }

        /// <summary>
        /// Blocks until no process of the given program is running. If the plain name matches
        /// nothing, it tries the name with a year suffix, starting at the current year and stepping
        /// down; the check stops at current year minus 3, so with current year Y the names tried
        /// are name, nameY, nameY-1 and nameY-2. The last name tried is kept in
        /// beingCheckedProcessname.
        /// </summary>
        private void ProgramRunning(string processname)
        {
            int year = DateTime.Now.Year;
            string beingCheckedProcessname = processname;
            System.Diagnostics.Process[] processes = System.Diagnostics.Process.GetProcessesByName(processname);
            while (processes.Length == 0)
            {
                if (year <= DateTime.Now.Year - 3)
                {
                    break;
                }
                processes = System.Diagnostics.Process.GetProcessesByName(processname + year.ToString());
                beingCheckedProcessname = processname + year.ToString();
                year--;
            }
            // As long as a matching process exists, the error is shown again after each re-query
            // of the same name, so PrepareStep continues only once the user has closed the
            // program.
            while (processes.Length > 0)
            {
                Message.Error(String.Format("{0} är startat, programmet måste stängas innan importen av data kan börja", ApplicationDisplayName));
                processes = System.Diagnostics.Process.GetProcessesByName(beingCheckedProcessname);

            }
        }

        ///-----------------------------------------------------------------------------------------

        /// <summary>
        /// Skips the step.
        /// </summary>
        internal override void SkipStep()
        {
            // Customers flagged as imported for this program are collected first and removed
            // afterwards, because removing from a List while enumerating it throws
            // InvalidOperationException.
            List<CreateCustomerWizardArg> removedList = new List<CreateCustomerWizardArg>();

            foreach (var item in GetStartedData.Customers)
            {
                if (item.IsDataImported(ApplEnum))
                {
                    removedList.Add(item);
                }
            }

            foreach (CreateCustomerWizardArg removed in removedList)
            {
                GetStartedData.Customers.Remove(removed);
            }
        }

        /// <summary>
        /// The grid gets a new List holding only this program's customers, sorted with the same
        /// comparer the merge uses; EditableItem_GotFocus relies on ItemsSource being this List
        /// type.
        /// </summary>
        private void UpdateDataSource()
        {
            if (GetStartedData.Customers != null)
            {
                List<CreateCustomerWizardArg> customerList = GetStartedData.Customers.Where(p => p.IsDataImported(ApplEnum)).ToList();
                customerList.Sort(CreateCustomerWizardArg.CompareOrgNoThenLastEdited);
                customerDataGrid.ItemsSource = customerList;
            }
        }

        /// <summary>
        /// Set after the import has been started; from then on DoStep just advances and CancelStep
        /// sets Canceled.
        /// </summary>
        bool HasStepped
        { get; set; }

        ///-----------------------------------------------------------------------------------------

        /// <summary>
        /// Performs the step.
        /// </summary>
        /// <returns></returns>
        internal override StepBaseUserControl.StepType DoStep()
        {
            // The second Continue press, enabled again by Finish once the import is over, lands
            // here and moves the wizard on.
            if (HasStepped)
            {
                return StepType.Step;
            }

            // Counts checked entries across the whole shared list; with nothing checked the step
            // is passed without importing.
            if (GetStartedData.Customers.Count(c => c.IsChecked) == 0)
            {
                // Inget valt --> gå till nästa användar-steg.
                return StepType.Step;
            }
            // Starts the import on a worker thread and returns NoStep so the wizard stays on this
            // page while progress is shown.
            SwitchContent();
            DoStepWithProgressBar();
            smallLog.Inlines.Add(new Run { Text = "Importerar data från " + ApplicationDisplayName + "...\n" });
            HasStepped = true;
            return StepType.NoStep;
        }

        /// <summary>
        /// Swaps the selection view for the progress view; row 0 is sized to its content and row 1
        /// takes the remaining height. UpdateLayout forces the new layout at once, before the
        /// worker thread starts posting progress.
        /// </summary>
        private void SwitchContent()
        {
            PrepareGrid.Visibility = System.Windows.Visibility.Collapsed;
            DoStepGrid.Visibility = System.Windows.Visibility.Visible;
            AppLabel.Content = String.Format("Import av programdata från {0}", ApplicationDisplayName);
            innerSurroundingGrid.RowDefinitions[0].Height = new GridLength(1, GridUnitType.Auto);
            innerSurroundingGrid.RowDefinitions[1].Height = new GridLength(1, GridUnitType.Star);
            UpdateLayout();
        }

        ///-----------------------------------------------------------------------------------------

        private void DoStepWithProgressBar()
        {
            // Disable buttons:
            mainDialog.buttonContinue.IsEnabled = false;
            // Both buttons are disabled so the user cannot leave during the import; Finish
            // re-enables only Continue.
            mainDialog.buttonSkip.IsEnabled = false;
            // Prepare progressbar:
            progressBar.Minimum = 0.0;
            // The range 0..1 means the import reports progress as a fraction, for example 0.25 for
            // a quarter done.
            progressBar.Maximum = 1.0;
            UpdateProgress(0.0);
            UpdateStatus(String.Empty);

            // Create thread:
            ThreadStart step = DoStepInBackground;
            // The thread is started without waiting, so the UI thread stays free to process the
            // Dispatcher posts from UpdateProgress and UpdateStatus. A new Thread is a foreground
            // thread by default, so the process keeps running until the import returns.
            new Thread(step).Start();
            // Return to caller.
        }

        /// <summary>
        /// Runs on the worker thread; GetStartedData.DoStep receives this control as its
        /// IProgressContext and reports through UpdateProgress, UpdateStatus, Finish and Canceled.
        /// </summary>
        private void DoStepInBackground()
        {
            BusyImporting = true;
            GetStartedData.DoStep(this);
            BusyImporting = false;
        }

        internal override void CancelStep()
        {
            // Before the import has started there is nothing to cancel; afterwards the request is
            // only recorded in Canceled, which the import reads through IProgressContext.
            if (!HasStepped)
            {
                return;
            }

            Canceled = true;
        }

        /// <summary>
        /// Shows either the "no result" placeholder or the grid, never both; called at the end of
        /// each scan with whether anything was found.
        /// </summary>
        private void ToggleResultAreas(bool searchResultFound)
        {
            NoSearchResult.Visibility = searchResultFound ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
            customerDataGrid.Visibility = searchResultFound ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// Cached root folders, one per program. An empty value makes the next scan rediscover the
        /// folder from the program's settings; SearchAgain_Click clears some of them to force that.
        /// </summary>
        private string AdminRootPath
        { get; set; }

        private string LonSpecialRootPath
        { get; set; }

        private string Lon600RootPath
        { get; set; }

        private string AnlaggningRootPath
        { get; set; }

        private string BokslutRootPath
        { get; set; }

        private string KoncernRootPath
        { get; set; }

        private string AnalysRootPath
        { get; set; }

        private string SkattRootPath
        { get; set; }


        /// <summary>
        /// Skips any candidate whose name contains the fixed text below. For Bokslut, Koncern and
        /// Skatt only, every existing entry already flagged for this program with an equal,
        /// non-empty org number absorbs the candidate: its paths are appended and it is checked.
        /// The existing entry also takes the candidate's LastEdited and display name when its
        /// HasOrgNo compares at least as high and it is older. In all other cases the candidate is
        /// flagged for this program and appended.
        /// </summary>
        private AddResult AddCustomerToListAndMergeWithDuplicates(ApplEnum appEnum, CreateCustomerWizardArg customer)
        {

            if (customer.Name.Contains("Övningsbolaget"))
            {
                return AddResult.NotAdded;
            }

            customer.IsChecked = true;
            bool itemNew = true;
            foreach (CreateCustomerWizardArg cc in GetStartedData.Customers)
            {

                if (appEnum == ApplEnum.Bokslut || appEnum == ApplEnum.Koncern || appEnum == ApplEnum.Skatt)
                {
                    if (OrgNo.Equals(customer.OrgNo, cc.OrgNo) && cc.IsDataImported(appEnum))
                    {
                        if (!customer.OrgNo.IsEmpty())
                        {
                            if (cc.HasOrgNo.CompareTo(customer.HasOrgNo) >= 0 && cc.LastEdited < customer.LastEdited)
                            {
                                cc.LastEdited = customer.LastEdited;
                                cc.ProgramCustomerName = customer.DisplayName;
                            }

                            foreach (string itm in customer.Paths)
                            {
                                cc.Paths.Add(itm);
                            }

                            cc.IsChecked = true;
                            itemNew = false;
                        }


                    }
                }
            }

            if (itemNew)
            {
                customer.SetIsDataImported(appEnum, true);
                GetStartedData.Customers.Add(customer);
            }

            // After sorting, the check marks of this program's entries are recomputed: entries
            // that still need an org number entered are unchecked, and in each run of equal org
            // numbers only the first one in comparer order stays checked. Example: sorted entries
            // A and B with the same number, then C with another number, end up as A checked, B
            // unchecked, C checked.
            GetStartedData.Customers.Sort(CreateCustomerWizardArg.CompareOrgNoThenLastEdited);

            string orgNoComparison = null;
            foreach (var item in GetStartedData.Customers)
            {
                if (item.IsDataImported(this.ApplEnum))
                {
                    if (item.ShowEditOrgNo)
                    {
                        item.IsChecked = false;
                        // An entry needing org number editing also becomes the reference, so a
                        // following entry with the same number counts as a duplicate and stays
                        // unchecked.
                        orgNoComparison = item.OrgNo;
                    }
                    else
                    {
                        if (orgNoComparison == null || !OrgNo.Equals(orgNoComparison, item.OrgNo))
                        {
                            item.IsChecked = true;
                            orgNoComparison = item.OrgNo;
                        }
                        else
                        {
                            item.IsChecked = false;
                        }
                    }
                }
            }

            if (!itemNew)
            {
                return AddResult.Updated;
            }

            return AddResult.Added;
        }


        /// <summary>
        /// Treats every immediate subfolder of rootPath that contains Prm.DBF as one company;
        /// SendReceive.ReadAdmDescr fills the details from that folder, which is passed with a
        /// trailing backslash. LastEdited is the write time of Prm.DBF, and entries with an empty
        /// name are dropped. The found flag is set even when the merge filters the name out.
        /// </summary>
        private void FindEliconCustomers(string rootPath)
        {
            bool numCustomerAdded = false;
            if (!rootPath.IsEmpty() && Directory.Exists(rootPath))
            {
                foreach (string path in Directory.GetDirectories(rootPath))
                {
                    string infoFile = Path.Combine(path, "Prm.DBF");
                    if (File.Exists(infoFile))
                    {
                        SendReceive sr = new SendReceive();
                        CreateCustomerWizardArg nyaArg = new CreateCustomerWizardArg(GetStartedData.Customers);
                        sr.ReadAdmDescr(path + "\\", nyaArg);

                        nyaArg.Paths.Add(path);
                        nyaArg.LastEdited = System.IO.File.GetLastWriteTime(infoFile);

                        if (!nyaArg.Name.IsEmpty())
                        {
                            nyaArg.ProgramCustomerName = nyaArg.Name;
                            // The same scan serves Admin and LonSpecial; only Mission and
                            // AlternativeProgram differ between the two.
                            nyaArg.Mission = this.ApplEnum == ApplEnum.Admin ? "BF" : "BL";
                            nyaArg.AlternativeProgram = ApplEnum == ApplEnum.Admin ? 0 : 1;
                            AddCustomerToListAndMergeWithDuplicates(ApplEnum, nyaArg);
                            numCustomerAdded = true;
                        }
                    }
                }
            }

            // The log entry and the placeholder toggle run even when rootPath is empty or missing,
            // so a program without data gives a "no customers" result instead of an error.
            GetStartedData.LogHandler.AddNoCustomersFound(this.ApplEnum, numCustomerAdded);

            GetStartedData.Customers.Sort(CreateCustomerWizardArg.CompareOrgNoThenLastEdited);

            ToggleResultAreas(numCustomerAdded);
        }

        /// <summary>
        /// Without a cached path, the company path from the settings file under
        /// CommonApplicationData is read and its parent directory becomes the root, so every
        /// sibling company folder is scanned. If the file is missing, the root stays empty and the
        /// scan finds nothing.
        /// </summary>
        private void FindAdminCustomers()
        {
            if (AdminRootPath.IsEmpty())
            {
                string iniPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "SPCS\\SPCS Administration\\SPCSAdm.ini");

                if (File.Exists(iniPath))
                {
                    INIFileReader ifr = new INIFileReader(iniPath);
                    AdminRootPath = ifr.GetProfileString("Company", "Path");
                    if (!AdminRootPath.IsEmpty() && Directory.Exists(AdminRootPath))
                    {
                        DirectoryInfo info = Directory.GetParent(AdminRootPath);
                        if (info != null)
                        {
                            AdminRootPath = info.FullName;
                        }
                    }
                }
            }
            FindEliconCustomers(AdminRootPath);
        }

        /// <summary>
        /// Same discovery as FindAdminCustomers, reading the settings file of the LonSpecial
        /// program instead.
        /// </summary>
        private void FindLonSpecialCustomers()
        {
            if (LonSpecialRootPath.IsEmpty())
            {
                string iniPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "SPCS\\SPCS Lon\\SPCSLow.ini");

                if (File.Exists(iniPath))
                {
                    INIFileReader ifr = new INIFileReader(iniPath);
                    LonSpecialRootPath = ifr.GetProfileString("Company", "Path");
                    if (!LonSpecialRootPath.IsEmpty() && Directory.Exists(LonSpecialRootPath))
                    {
                        DirectoryInfo info = Directory.GetParent(LonSpecialRootPath);
                        if (info != null)
                        {
                            LonSpecialRootPath = info.FullName;
                        }
                    }
                }
            }
            FindEliconCustomers(LonSpecialRootPath);
        }


        /// <summary>
        /// Conditional("DEBUG") removes every call to this method from builds without the DEBUG
        /// symbol, so only debug builds replace the registry path with the fixed path below.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG")]
        private void GetLon600PathInDebug(ref string exePath)
        {
            exePath = @"D:\Lön\Debug\Lon.exe";
        }

        private bool IsSQLServerOnLocalComputer(string sqlServerName)
        {
            string[] parts = sqlServerName.Split('\\');
            string serverName = parts[0];
            serverName.Trim();
            return
                serverName.StrEq("(local)") ||
                serverName.StrEq("localhost") ||
                serverName.StrEq("127.0.0.1") ||
                serverName.StrEq(System.Environment.MachineName);
        }

        /// <summary>
        /// Builds the UNC share path \\host\share\ for the data folder. For a local server the
        /// machine name replaces the alias, so "(local)\X" on machine PC1 gives "\\PC1\" followed
        /// by the share name; an empty machine name yields an empty string.
        /// </summary>
        private string GetDefaultUNCBaseDataDir(string sqlServerName)
        {
            string serverName;
            string cmpName = Environment.MachineName;

            if (IsSQLServerOnLocalComputer(sqlServerName))
            {
                if (cmpName.IsEmpty())
                {
                    return string.Empty;
                }
                serverName = cmpName;
            }
            else
            {
                string[] parts = sqlServerName.Split('\\');
                serverName = parts[0];
                serverName.Trim();
            }

            return "\\\\" + serverName + "\\" + "SPCS Lön" + "\\";
        }

        /// <summary>
        /// Returns the data folder under CommonApplicationData, trying to create it through
        /// DirectoryUtil.CreateDirectoryIfNotExists when missing; the returned string decides
        /// whether the path is kept or cleared. If CommonApplicationData itself does not exist,
        /// that folder path is returned unchanged.
        /// </summary>
        private string GetDefaultLocalBaseDataDir()
        {
            string baseDir = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData);
            if (Directory.Exists(baseDir))
            {
                baseDir = Path.Combine(baseDir, "SPCS\\SPCS Lön");
                if (!Directory.Exists(baseDir))
                {
                    string errstr = DirectoryUtil.CreateDirectoryIfNotExists(baseDir);
                    if (errstr.IsEmpty())
                    {
                        baseDir = string.Empty;
                    }
                }
            }

            return baseDir;
        }

        /// <summary>
        /// Order of precedence: the DefaultBaseDataDir key in the config file; otherwise, for a
        /// local server, the UNC share when CheckUnc is set and the share exists, else the local
        /// folder; for a remote server, the UNC share. Whatever is chosen must exist, or it is
        /// traced and replaced with an empty string.
        /// </summary>
        private string GetDefaultBaseDataDir(string sqlServerName, INIFileReader ifr)
        {
            string baseDir = ifr.GetProfileString("SPCS Lön", "DefaultBaseDataDir");
            if (baseDir.IsEmpty())
            {
                if (IsSQLServerOnLocalComputer(sqlServerName))
                {
                    // only on the local server we check the 'CheckUnc' key
                    int? checkUnc = ifr.GetProfileInt("SPCS Lön", "CheckUnc", 0);
                    // GetProfileInt returns int?; a null result compares unequal to 0, so it is
                    // treated like a set flag and the UNC share is tried.
                    if (!(checkUnc == 0))
                    {
                        baseDir = GetDefaultUNCBaseDataDir(sqlServerName);
                        if (Directory.Exists(baseDir))
                            return baseDir;
                    }

                    baseDir = GetDefaultLocalBaseDataDir();
                }
                else
                {
                    baseDir = GetDefaultUNCBaseDataDir(sqlServerName);
                }
            }

            if (!Directory.Exists(baseDir))
            {
                Trace.Write(String.Format("GetDefaultBaseDataDir: Invalid path: {0}", baseDir));
                baseDir = string.Empty;
            }

            return baseDir;
        }


        /// <summary>
        /// Finds the program's folder from its registered exe path and reads StartUp.cfg beside it
        /// for the SQL Server name and the base data folder, storing both in GetStartedData for the
        /// later import. KlientInterop.GetLon600DatabaseInfo then returns one company per line as
        /// tab-separated fields.
        /// </summary>
        private void FindLon600Customers()
        {
            string exePath = string.Empty;
            bool numCustomerAdded = false;

            if (Lon600RootPath.IsEmpty())
            {
                exePath = PathSettings.GetExePathFromRegistry(ApplEnum.Lon600);
                if (!exePath.IsEmpty())
                {

                    GetLon600PathInDebug(ref exePath);

                    exePath = new FileInfo(exePath).DirectoryName;
                    string iniPath = Path.Combine(exePath, "StartUp.cfg");
                    if (File.Exists(iniPath))
                    {
                        INIFileReader ifr = new INIFileReader(iniPath);
                        GetStartedData.Lon600SQLServer = ifr.GetProfileString("SPCS Lön", "SQLServer");
                        // With no server configured, the default is MachineName\instance, where
                        // the instance name depends on whether the OS is Vista or later.
                        if (GetStartedData.Lon600SQLServer.IsEmpty())
                        {
                            // if empty then takes SPCS as default.
                            string hostName = "SPCS";
                            WinVersion winVersion = new WinVersion();
                            if (winVersion.IsWinVistaOrLater())
                            {
                                hostName = "VISMA";
                            }
                            GetStartedData.Lon600SQLServer = String.Format(@"{0}\{1}", Environment.MachineName, hostName);
                        }

                        GetStartedData.Lon600DefaultBaseDataDir = GetDefaultBaseDataDir(GetStartedData.Lon600SQLServer, ifr);
                        // Without a usable base data folder the method returns at once, skipping
                        // the log entry and the result toggling done at the end.
                        if (GetStartedData.Lon600DefaultBaseDataDir.IsEmpty())
                        {
                            return;
                        }

                        string dbInfo = KlientInterop.GetLon600DatabaseInfo(GetStartedData.Lon600SQLServer);
                        string[] rows = dbInfo.Split('\n');
                        foreach (string row in rows)

                        {
                            string[] cols = row.Split('\t');

                            int numCols = cols.Count();
                            // Rows with fewer than 15 fields, such as an empty trailing line from
                            // the final newline, are skipped. Field 0 is the database name, 1 the
                            // name, 2 the org number, 3 to 12 address and contact details, 13 an
                            // ISO last-edited time and 14 an optional data folder.
                            if (numCols >= 15)
                            {
                                CreateCustomerWizardArg nyaArg = new CreateCustomerWizardArg(GetStartedData.Customers);

                                nyaArg.Mission = "BL";
                                string dbName = cols[0];
                                // Paths holds the database name first and the data folder second.
                                nyaArg.Paths.Add(dbName);
                                nyaArg.Name = cols[1];
                                nyaArg.OrgNo = cols[2];
                                nyaArg.Address = cols[3];
                                nyaArg.Address2 = cols[4];
                                nyaArg.VisitingAddress = cols[5];
                                nyaArg.Postaladdress = cols[6];
                                nyaArg.Phone = cols[7];
                                nyaArg.Phone2 = cols[8];
                                nyaArg.Fax = cols[9];
                                nyaArg.Email = cols[10];
                                nyaArg.Web = cols[11];
                                nyaArg.Contact = cols[12];
                                nyaArg.ProgramCustomerName = cols[1];
                                DateTime result = System.DateTime.MinValue;
                                // If the time does not parse, LastEdited keeps whatever value the
                                // new argument object starts with.
                                if (cols[13].TryParseDateTimeISO(ref result))
                                {
                                    nyaArg.LastEdited = result;
                                }
                                string dataDir = string.Empty;
                                // An empty field 14 falls back to the base folder plus the
                                // database name: base "\\PC1\share\" and database "DB1" give
                                // "\\PC1\share\DB1".
                                if (!cols[14].IsEmpty())
                                {
                                    dataDir = cols[14];
                                }
                                else
                                {
                                    dataDir = Path.Combine(GetStartedData.Lon600DefaultBaseDataDir, dbName);
                                }
                                nyaArg.Paths.Add(dataDir);

                                AddCustomerToListAndMergeWithDuplicates(ApplEnum, nyaArg);
                                numCustomerAdded = true;
                            }
                        }
                    }
                }
            }

            GetStartedData.LogHandler.AddNoCustomersFound(ApplEnum, numCustomerAdded);

            ToggleResultAreas(numCustomerAdded);
        }


        /// <summary>
        /// Returns the value only when the table has exactly one row and the value is a string, so
        /// DBNull, numbers or several rows all give an empty string. A missing table makes dt null
        /// and a missing column makes the row indexer throw, which is why callers wrap reads in try
        /// blocks.
        /// </summary>
        private string GetColumnValue(DataSet ds, string tableName, string columnName)
        {
            string retVal = string.Empty;
            DataTable dt = ds.Tables[tableName];
            if (dt.Rows.Count == 1)
            {
                object obj = dt.Rows[0][columnName];
                if (obj is string)
                {
                    retVal = obj as string;
                }
            }
            return retVal;
        }

        /// <summary>
        /// Two stages. First, if the root is not cached, the most recently written settings
        /// database among the subfolders of the per-user settings folder supplies the company
        /// folder through its settings table. Then each *.anl file in that folder is opened as one
        /// company database and its single-row company table becomes one customer.
        /// </summary>
        private void FindAnlaggningCustomers()
        {
            bool numCustomerAdded = false;
            if (AnlaggningRootPath.IsEmpty())
            {
                String defaultDataDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "SPCS\\SPCS Anläggningsregister");
                if (Directory.Exists(defaultDataDir))
                {
                    string pathTmp = String.Empty;
                    DateTime modified = DateTime.MinValue;
                    foreach (string path in Directory.GetDirectories(defaultDataDir))
                    {
                        string infoFile = Path.Combine(path, "Anläggningsregister.anl");
                        FileInfo aboutFileinfo = new FileInfo(infoFile);
                        if (aboutFileinfo.Exists)
                        {
                            // The first file found is always taken, since modified starts at
                            // MinValue; after that only a newer write time replaces it.
                            if (modified.Equals(DateTime.MinValue) || aboutFileinfo.LastWriteTime > modified)
                            {
                                pathTmp = infoFile;
                                modified = aboutFileinfo.LastWriteTime;
                            }
                        }
                    }

                    if (!pathTmp.IsEmpty())
                    {
                        string tableName = "tblInställningar";
                        string columnPath = "SökvägFöretag";

                        try
                        {
                            // Opens the Access-format file through the OLE DB provider named in
                            // the connection string; DataAdapter.Fill opens and closes the
                            // connection itself.
                            OleDbConnection cnn = new OleDbConnection(String.Format("Provider=Microsoft.Jet.OLEDB.4.0;Data Source={0}", pathTmp));
                            OleDbDataAdapter dadapter = new OleDbDataAdapter(String.Format("SELECT {0} FROM {1}", columnPath, tableName), cnn);
                            DataSet ds = new DataSet();
                            dadapter.Fill(ds, tableName);

                            AnlaggningRootPath = GetColumnValue(ds, tableName, columnPath);
                        }
                        catch (Exception ex)
                        {
                            // A failure here is logged as "no customers found" and traced, and the
                            // method continues; AnlaggningRootPath stays empty, so the second
                            // stage scans nothing.
                            GetStartedData.LogHandler.AddNoCustomersFound(ApplEnum, numCustomerAdded);
                            Trace.ExceptionWrite(String.Format("Error reading access database {0}.", pathTmp), ex);

                        }
                    }
                }
            }


            if (!AnlaggningRootPath.IsEmpty() && Directory.Exists(AnlaggningRootPath))
            {
                string tableName = "tblFöretag";
                foreach (string dbPath in Directory.GetFiles(AnlaggningRootPath, "*.anl"))
                {
                    {
                        // Each database is read in its own try block, so one unreadable file is
                        // logged as a general error and the remaining files are still scanned.
                        try
                        {
                            FileInfo fi = new FileInfo(dbPath);
                            OleDbConnection cnn = new OleDbConnection(String.Format("Provider=Microsoft.Jet.OLEDB.4.0;Data Source={0}", dbPath));
                            OleDbDataAdapter dadapter = new OleDbDataAdapter(String.Format("SELECT * FROM {0}", tableName), cnn);
                            DataSet ds = new DataSet();
                            dadapter.Fill(ds, tableName);

                            CreateCustomerWizardArg nyaArg = new CreateCustomerWizardArg(GetStartedData.Customers);
                            nyaArg.Mission = "BR";
                            nyaArg.Name = GetColumnValue(ds, tableName, "FöretagNamn"); ;
                            nyaArg.OrgNo = GetColumnValue(ds, tableName, "Organisationnummer");
                            nyaArg.Address = GetColumnValue(ds, tableName, "Postadress1");
                            nyaArg.Address2 = GetColumnValue(ds, tableName, "Postadress2");
                            nyaArg.VisitingAddress = GetColumnValue(ds, tableName, "Besöksadress");
                            // Postal code and town are joined with a space by AppendToResult.
                            nyaArg.Postaladdress = GetColumnValue(ds, tableName, "Postnummer").AppendToResult(GetColumnValue(ds, tableName, "Ort"), " ");
                            nyaArg.Phone = GetColumnValue(ds, tableName, "Telefon1");
                            nyaArg.Phone2 = GetColumnValue(ds, tableName, "Telefon2");
                            nyaArg.Fax = GetColumnValue(ds, tableName, "Faxnummer");
                            nyaArg.Email = GetColumnValue(ds, tableName, "Epost");
                            nyaArg.Web = GetColumnValue(ds, tableName, "Web");
                            nyaArg.ProgramCustomerName = nyaArg.Name;
                            nyaArg.Paths.Add(dbPath);

                            // The extra database is stored relative to the root folder; it is
                            // added as a second path only when the combined file exists and the
                            // stored value is not blank.
                            string sokvagExtraDatabas = GetColumnValue(ds, tableName, "SökvägExtraDatabas");
                            if (!sokvagExtraDatabas.IsEmptyTrimEnd())
                            {
                                sokvagExtraDatabas = Path.Combine(AnlaggningRootPath, sokvagExtraDatabas);
                                if (File.Exists(sokvagExtraDatabas))
                                {
                                    nyaArg.Paths.Add(sokvagExtraDatabas);
                                }
                            }

                            nyaArg.LastEdited = fi.LastWriteTime;
                            AddCustomerToListAndMergeWithDuplicates(ApplEnum, nyaArg);
                            numCustomerAdded = true;
                        }
                        catch (Exception ex)
                        {
                            GetStartedData.LogHandler.AddGeneralError(ApplEnum, String.Format("Fel vid läsning av databasen: {0}.", dbPath));
                            Trace.ExceptionWrite(String.Format("Error reading access database {0}.", dbPath), ex);
                        }
                    }
                }
            }
            GetStartedData.LogHandler.AddNoCustomersFound(ApplEnum, numCustomerAdded);

            ToggleResultAreas(numCustomerAdded);
        }

        /// <summary>
        /// Reads lines starting with '#' and splits them at the first space into an id (compared
        /// case-insensitively) and data; lines without a space after the id are ignored. File
        /// reading uses Encoding.Default, the system's ANSI code page on .NET Framework.
        /// </summary>
        private void ReadBolagBin(string binFile, ref string customerName, ref string customerType)
        {
            if (File.Exists(binFile))
            {
                using (StreamReader file = new StreamReader(binFile, Encoding.Default))
                {
                    string line;
                    while ((line = file.ReadLine()) != null)
                    {
                        if (line.StartsWith("#"))
                        {
                            string id = string.Empty;

                            string data = string.Empty;
                            int i = line.IndexOf(' ');
                            if (i > 0)
                            {
                                id = line.SubstringSafe(1, i - 1);
                                data = line.SubstringSafe(i + 1, line.Length - i - 1);


                                switch (id.ToUpper())
                                {
                                    // Appends the company name with simple unescaping: a backslash
                                    // makes the next character literal and unescaped double quotes
                                    // are dropped, so "AB \"X\"" in quotes becomes AB "X". A
                                    // backslash itself is never appended, even when doubled, and
                                    // several such lines are concatenated.
                                    case "BOLAG":
                                        {
                                            bool inEscape = false;
                                            foreach (char item in data)
                                            {
                                                if (item == '\\')
                                                {
                                                    inEscape = true;
                                                } 
                                                else if (item != '"' || inEscape)
                                                {
                                                    customerName += item;
                                                    inEscape = false;
                                                }
                                            }
                                        }
                                        break;
                                    case "COMPANYTYPE":
                                        {
                                            // Maps the numeric company type 1 to 4 onto a
                                            // single-letter code; any other value falls back to
                                            // "A".
                                            switch (data)
                                            {
                                                case "1":
                                                    {
                                                        customerType = "A";
                                                    }
                                                    break;
                                                case "2":
                                                    {
                                                        customerType = "S";
                                                    }
                                                    break;
                                                case "3":
                                                    {
                                                        customerType = "H";
                                                    }
                                                    break;
                                                case "4":
                                                    {
                                                        customerType = "E";
                                                    }
                                                    break;
                                                default:
                                                    {
                                                        customerType = "A";
                                                    }
                                                    break;
                                            }
                                        }
                                        break;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A subfolder counts as a company only when its name passes IsOrgNo and it holds
        /// Bolag.bin; the folder name becomes the org number. LastEdited is the newest write time
        /// of the company folder's own subfolders, or MinValue when it has none. Other folders,
        /// apart from three fixed shared-file names and those whose extension contains the marker
        /// text, are logged as invalid org numbers.
        /// </summary>
        private void FindBokslutOrKoncernCustomers(string rootPath)
        {
            bool numCustomerAdded = false;
            if (!rootPath.IsEmpty() && Directory.Exists(rootPath))
            {
                foreach (string path in Directory.GetDirectories(rootPath))
                {
                    DirectoryInfo diT = new DirectoryInfo(path);
                    if (diT.Name.IsOrgNo())
                    {
                        string infoFile = Path.Combine(path, "Bolag.bin");
                        if (File.Exists(infoFile))
                        {
                            string name = string.Empty;
                            string customerType = string.Empty;
                            ReadBolagBin(infoFile, ref name, ref customerType);
                            if (name.IsEmpty())
                            {
                                // Missing name or type in Bolag.bin fall back to a placeholder
                                // name and type "A", so the company is still listed.
                                name = "<Saknas>";
                            }
                            if (customerType.IsEmpty())
                            {
                                customerType = "A";
                            }
                            CreateCustomerWizardArg nyaArg = new CreateCustomerWizardArg(GetStartedData.Customers);
                            nyaArg.Mission = this.ApplEnum == ApplEnum.Bokslut ? "BS" : "K_";
                            nyaArg.Name = name;
                            nyaArg.OrgNo = diT.Name;
                            nyaArg.CustomerType = customerType;
                            nyaArg.Paths.Add(path);
                            nyaArg.ProgramCustomerName = nyaArg.Name;

                            nyaArg.LastEdited = DateTime.MinValue;
                            foreach (string versionFolder in Directory.GetDirectories(path))
                            {
                                DateTime itmLastmod = Directory.GetLastWriteTime(versionFolder);
                                if (itmLastmod > nyaArg.LastEdited)
                                {
                                    nyaArg.LastEdited = itmLastmod;
                                }
                            }

                            AddCustomerToListAndMergeWithDuplicates(ApplEnum, nyaArg);
                            numCustomerAdded = true;
                        }
                    }
                    else if (!diT.Name.StrEq("Gemensamma filer") && !diT.Name.StrEq("Kopplingstabell") && !diT.Name.StrEq("SIE-Lager") && !diT.Extension.ToLower().Contains(".imported "))
                    {
                        GetStartedData.LogHandler.AddInvalidOrgNoWarning(this.ApplEnum, diT.Name);
                    }

                }
            }

            GetStartedData.LogHandler.AddNoCustomersFound(ApplEnum, numCustomerAdded);

            ToggleResultAreas(numCustomerAdded);

        }

        /// <summary>
        /// The data folder comes from the per-user settings file; an empty key falls back to a
        /// folder under CommonApplicationData. If the settings file is missing, the root stays
        /// empty and nothing is found.
        /// </summary>
        private void FindBokslutCustomers()
        {
            if (BokslutRootPath.IsEmpty())
            {
                string boksluttIniPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "SPCS\\SPCS Bokslut\\Bokslut.ini");
                if (File.Exists(boksluttIniPath))
                {
                    INIFileReader ifr = new INIFileReader(boksluttIniPath);
                    BokslutRootPath = ifr.GetProfileString("SPCS Bokslut", "Datafiler");
                    if (BokslutRootPath.IsEmpty())
                    {
                        BokslutRootPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "SPCSData\\Bokslut");
                    }

                }

            }
            FindBokslutOrKoncernCustomers(BokslutRootPath);

        }

        /// <summary>
        /// Same discovery as FindBokslutCustomers, using this program's settings file, section and
        /// default folder.
        /// </summary>
        private void FindKoncernCustomers()
        {
            if (KoncernRootPath.IsEmpty())
            {
                string boksluttIniPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "SPCS\\SPCS Koncern\\Koncern.ini");
                if (File.Exists(boksluttIniPath))
                {
                    INIFileReader ifr = new INIFileReader(boksluttIniPath);
                    KoncernRootPath = ifr.GetProfileString("SPCS Koncern", "Datafiler");
                    if (KoncernRootPath.IsEmpty())
                    {
                        KoncernRootPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "SPCSData\\Koncern");
                    }

                }

            }
            FindBokslutOrKoncernCustomers(KoncernRootPath);

        }

        /// <summary>
        /// As in FindAnlaggningCustomers, the most recently written settings file among the
        /// per-user subfolders supplies the data folder. Each client subfolder whose extension does
        /// not contain the marker text and that holds ANABOLAG.BIN becomes one customer; that file
        /// is read as an INI file and the folder's write time becomes LastEdited.
        /// </summary>
        private void FindAnalysCustomers()
        {
            bool numCustomerAdded = false;
            if (AnalysRootPath.IsEmpty())
            {
                string defaultDataDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "SPCS\\SPCSAnalys");
                if (Directory.Exists(defaultDataDir))
                {
                    string pathTmp = String.Empty;
                    DateTime modified = DateTime.MinValue;
                    foreach (string path in Directory.GetDirectories(defaultDataDir))
                    {
                        string infoFile = Path.Combine(path, "SPCSAnalys.ini");
                        FileInfo aboutFileinfo = new FileInfo(infoFile);
                        if (aboutFileinfo.Exists)
                        {
                            if (modified.Equals(DateTime.MinValue) || aboutFileinfo.LastWriteTime > modified)
                            {
                                pathTmp = infoFile;
                                modified = aboutFileinfo.LastWriteTime;
                            }
                        }
                    }

                    if (!pathTmp.IsEmpty())
                    {
                        INIFileReader ifr = new INIFileReader(pathTmp);
                        AnalysRootPath = ifr.GetProfileString("Fristående", "Datakatalog");
                    }

                }
            }


            if (!AnalysRootPath.IsEmpty() && Directory.Exists(AnalysRootPath))
            {
                string groupName = "Klient";
                foreach (string klientDataDir in Directory.GetDirectories(AnalysRootPath))
                {
                    if (!Path.GetExtension(klientDataDir).ToLower().Contains(".imported "))
                    {
                        string customerInfoFile = Path.Combine(klientDataDir, "ANABOLAG.BIN");
                        if (File.Exists(customerInfoFile))
                        {
                            INIFileReader ifr = new INIFileReader(customerInfoFile);

                            CreateCustomerWizardArg nyaArg = new CreateCustomerWizardArg(GetStartedData.Customers);
                            nyaArg.Mission = "KA";
                            nyaArg.Name = ifr.GetProfileString(groupName, "Namn");
                            nyaArg.OrgNo = ifr.GetProfileString(groupName, "OrgNr");
                            nyaArg.Address = ifr.GetProfileString(groupName, "Adress");
                            nyaArg.Postaladdress = ifr.GetProfileString(groupName, "PostAdress");
                            nyaArg.VisitingAddress = ifr.GetProfileString(groupName, "Besoksadress");
                            nyaArg.Phone = ifr.GetProfileString(groupName, "Telefon");
                            nyaArg.Fax = ifr.GetProfileString(groupName, "Fax");
                            nyaArg.Email = ifr.GetProfileString(groupName, "Epost");
                            nyaArg.Web = ifr.GetProfileString(groupName, "Web");
                            nyaArg.Contact = ifr.GetProfileString(groupName, "Kontakt");
                            nyaArg.ProgramCustomerName = nyaArg.Name;
                            nyaArg.Paths.Add(klientDataDir);

                            nyaArg.LastEdited = Directory.GetLastWriteTime(klientDataDir);

                            AddCustomerToListAndMergeWithDuplicates(ApplEnum, nyaArg);
                            numCustomerAdded = true;
                        }
                    }
                }
            }
            GetStartedData.LogHandler.AddNoCustomersFound(ApplEnum, numCustomerAdded);
            ToggleResultAreas(numCustomerAdded);
        }

        /// <summary>
        /// Reads one data folder key per year from the settings file, from next year down to the
        /// fixed lower bound, and scans each distinct existing folder once for *.skt files. Each
        /// file, unless its path contains the fixed text, gives one customer, plus a second one for
        /// the spouse when both spouse fields are filled.
        /// </summary>
        private void FindSkattCustomers()
        {
            bool numCustomerAdded = false;
            HashSet<string> paths = new HashSet<string>();
            if (SkattRootPath.IsEmpty())
            {
                string skattIniPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "SPCS\\Visma Skatt\\Skattwin.ini");
                if (File.Exists(skattIniPath))
                {
                    INIFileReader ifr = new INIFileReader(skattIniPath);
                    string sectionName = "SPCS Skatteprogram";
                    const string keyTemplate = "DataPath{0}{1}";
                    for (int year = DateTime.Today.Year + 1; year >= 1994; --year)
                    {
                        // The key joins the two-digit previous year and year: a year ending in 01
                        // gives "DataPath0001" and one ending in 10 gives "DataPath0910".
                        string key = string.Format(keyTemplate, ((year - 1) % 100).ToString("00"), (year % 100).ToString("00"));
                        // The property is overwritten on every iteration, so after the loop it
                        // holds the value read for the last year tried.
                        SkattRootPath = ifr.GetProfileString(sectionName, key);

                        // The CSIDL_PERSONAL token in a stored path is replaced with the user's
                        // Documents folder.
                        SkattRootPath = SkattRootPath.Replace("CSIDL_PERSONAL", Environment.GetFolderPath(Environment.SpecialFolder.Personal));
                        if (!SkattRootPath.IsEmpty() && Directory.Exists(SkattRootPath))
                        {
                            // Several year keys can point to the same folder; the set makes sure
                            // its files are read only once.
                            if (!paths.Contains(SkattRootPath))
                            {
                                paths.Add(SkattRootPath);
                                foreach (string path in Directory.GetFiles(SkattRootPath, "*.skt"))
                                {
                                    if (!path.Contains("Övningsfil"))
                                    {
                                        SendReceive sr = new SendReceive();
                                        CreateCustomerWizardArg nyaArg = new CreateCustomerWizardArg(GetStartedData.Customers);
                                        int skattYear = 0;
                                        string isAssociation = string.Empty;
                                        sr.ReadSkattDescr(path, ref skattYear, ref isAssociation, nyaArg);

                                        // When the file has no main org number but does have a
                                        // spouse number, the two people swap roles so the spouse
                                        // becomes the main row.
                                        if (nyaArg.OrgNo.IsEmpty() && !nyaArg.SpousePNo.IsEmpty())
                                        {
                                            // lite omskrivningar för att få med sambons filer som huvudrad om huvuddeklaranten inte kunderuppgifter i huvudfilen
                                            string spousePersNumberTmp = nyaArg.SpousePNo;
                                            string spouseNameTmp = nyaArg.SpouseName;
                                            nyaArg.SpousePNo = nyaArg.OrgNo;
                                            nyaArg.SpouseName = nyaArg.Name;
                                            nyaArg.OrgNo = spousePersNumberTmp;
                                            nyaArg.Name = spouseNameTmp;
                                        }

                                        // A name made of just a tab counts as empty; an entry is
                                        // kept when it has a real name or an org number.
                                        if ((!nyaArg.Name.IsEmpty() && !nyaArg.Name.StrEq("\t"))|| !nyaArg.OrgNo.IsEmpty())
                                        {
                                            nyaArg.Mission = "SK";
                                            nyaArg.Paths.Add(path);
                                            nyaArg.ProgramCustomerName = nyaArg.Name;

                                            // The name may hold tab-separated parts: if the first
                                            // part is empty the tabs are removed, otherwise each
                                            // tab becomes ", ", so "A\tB" gives "A, B" and "\tB"
                                            // gives "B".
                                            if (nyaArg.ProgramCustomerName.Split('\t')[0].IsEmpty())
                                            {
                                                nyaArg.ProgramCustomerName = nyaArg.ProgramCustomerName.Replace("\t", string.Empty);
                                            }
                                            else
                                            {
                                                nyaArg.ProgramCustomerName = nyaArg.ProgramCustomerName.Replace("\t", ", ");
                                            }

                                            nyaArg.LastEdited = File.GetLastWriteTime(path);
                                            AddCustomerToListAndMergeWithDuplicates(ApplEnum, nyaArg);

                                            if (!nyaArg.SpousePNo.IsEmpty() && !nyaArg.SpouseName.IsEmpty())
                                            {
                                                // Add Spouse as a Customer too:
                                                CreateCustomerWizardArg spouseArg = new CreateCustomerWizardArg(GetStartedData.Customers);
                                                // The spouse entry copies the main entry and swaps
                                                // the two people back, so both customers point to
                                                // the same tax file path.
                                                spouseArg.CopyValues(nyaArg);
                                                spouseArg.Paths.Add(path);
                                                spouseArg.LastEdited = nyaArg.LastEdited;
                                                string persNumberTmp = spouseArg.OrgNo;
                                                string nameTmp = spouseArg.Name;
                                                spouseArg.OrgNo = spouseArg.SpousePNo;
                                                spouseArg.Name = spouseArg.SpouseName;
                                                spouseArg.SpousePNo = persNumberTmp;
                                                spouseArg.SpouseName = nameTmp;
                                                spouseArg.ProgramCustomerName = spouseArg.Name;

                                                if (spouseArg.ProgramCustomerName.Split('\t')[0].IsEmpty())
                                                {
                                                    spouseArg.ProgramCustomerName = spouseArg.ProgramCustomerName.Replace("\t", string.Empty);
                                                }
                                                else
                                                {
                                                    spouseArg.ProgramCustomerName = spouseArg.ProgramCustomerName.Replace("\t", ", ");
                                                }

                                                AddCustomerToListAndMergeWithDuplicates(ApplEnum, spouseArg);


                                            }
                                            numCustomerAdded = true;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            GetStartedData.LogHandler.AddNoCustomersFound(ApplEnum, numCustomerAdded);
            ToggleResultAreas(numCustomerAdded);
        }


        /// <summary>
        /// Fails while the import thread runs. Otherwise each checked customer with an org number
        /// is compared with every checked customer in the shared list, itself included: the first
        /// match is the customer itself, and a second match shows an error naming both and fails
        /// validation.
        /// </summary>
        internal override bool Validate()
        {
            if (BusyImporting)
            {
                return false;
            }

            bool foundDuplicate = false;
            foreach (CreateCustomerWizardArg c in GetStartedData.Customers)
            {

                if (c.OrgNo != null && c.IsChecked)
                {
                    foundDuplicate = false;
                    foreach (CreateCustomerWizardArg subC in GetStartedData.Customers)
                    {
                        if (subC.OrgNo != null && subC.IsChecked && OrgNo.Equals(subC.OrgNo, c.OrgNo))
                        {
                            if (foundDuplicate)
                            {
                                Message.Error(String.Format("Kunden {0} och kunden {1} har samma organisationsnummer. Bara en av dessa kan importeras.", c.DisplayName, subC.DisplayName));
                                return false;
                            }
                            foundDuplicate = true;
                        }
                    }
                }
            }
            return true;
        }

        ///-----------------------------------------------------------------------------------------

        public override void HandleFocus()
        {
            // Only delegates to the base implementation.
            base.HandleFocus();
        }

        public override void PLChangeStep(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Clears the cached root folder and scans again; Anlaggning and Analys keep their cached
        /// roots, so only the company list below those roots is reread.
        /// </summary>
        private void SearchAgain_Click(object sender, RoutedEventArgs e)
        {
            switch (ApplEnum)
            {
                case ApplEnum.Admin:
                    AdminRootPath = string.Empty;
                    PrepareStep();
                    break;
                case ApplEnum.LonSpecial:
                    LonSpecialRootPath = string.Empty;
                    PrepareStep();
                    break;
                case ApplEnum.Lon600:
                    Lon600RootPath = string.Empty;
                    PrepareStep();
                    break;
                case ApplEnum.Anlaggning:
                    PrepareStep();
                    break;
                case ApplEnum.Bokslut:
                    BokslutRootPath = string.Empty;
                    PrepareStep();
                    break;
                case ApplEnum.Koncern:
                    KoncernRootPath = string.Empty;
                    PrepareStep();
                    break;
                case ApplEnum.Analys:
                    PrepareStep();
                    break;
                case ApplEnum.Skatt:
                    SkattRootPath = string.Empty;
                    PrepareStep();
                    break;
            }
        }

        /// <summary>
        /// Typing an org number checks its row and clearing it unchecks the row; the text is then
        /// written to DisplayOrgNo. Changes on text boxes that are not visible or not bound to a
        /// customer are ignored.
        /// </summary>
        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (sender is TextBox && (sender as TextBox).IsVisible && (sender as TextBox).DataContext is CreateCustomerWizardArg)
            {
                if (!String.IsNullOrEmpty((sender as TextBox).Text))
                {
                    ((sender as TextBox).DataContext as CreateCustomerWizardArg).IsChecked = true;

                }
                else
                    if (String.IsNullOrEmpty((sender as TextBox).Text))
                {
                    ((sender as TextBox).DataContext as CreateCustomerWizardArg).IsChecked = false;
                }

                ((sender as TextBox).DataContext as CreateCustomerWizardArg).DisplayOrgNo = (sender as TextBox).Text;

            }
        }

        #region ProgressContext Members

        /// <summary>
        /// Set only by CancelStep once the import has started.
        /// </summary>
        public bool Canceled
        { get; private set; }

        /// <summary>
        /// Called from the worker thread; BeginInvoke queues the update at Background priority and
        /// returns at once, and the value is set on the UI thread that owns progressBar.
        /// </summary>
        public void UpdateProgress(double progress)
        {
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new System.Threading.SendOrPostCallback(
                delegate
                {
                    this.progressBar.SetValue(
                        System.Windows.Controls.Primitives.RangeBase.ValueProperty, progress);
                }), null);
        }

        /// <summary>
        /// Same marshalling as UpdateProgress, for the status label.
        /// </summary>
        public void UpdateStatus(string status)
        {
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new System.Threading.SendOrPostCallback(
                delegate
                {
                    this.StatusText.SetValue(
                        System.Windows.Controls.ContentControl.ContentProperty, status);
                }), null);
        }

        /// <summary>
        /// Resets the bar and status, then queues the log display and the re-enabling of Continue.
        /// Both are posted at the same priority and run in posting order, so the log is filled
        /// before Continue can be pressed.
        /// </summary>
        public void Finish()
        {
            UpdateProgress(0.0);
            UpdateStatus(String.Empty);
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new System.Threading.SendOrPostCallback(
               delegate
               {
                   SetLogDetails(ApplEnum);
               }), null);
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new System.Threading.SendOrPostCallback(
               delegate
               {
                   mainDialog.buttonContinue.SetValue(
                   UIElement.IsEnabledProperty, true);
               }), null);
        }

        /// <summary>
        /// Runs on the UI thread through Finish. The short summary is always printed; the full log
        /// is shown only when the result code is not "OK", and otherwise a fixed success text. For
        /// Anlaggning, any created or updated entry replaces the log text with a newline followed
        /// by an extra message.
        /// </summary>
        public void SetLogDetails(ApplEnum applEnum)
        {
            smallLog.Text = String.Empty;
            log.Text = String.Empty;
            GetStartedData.LogHandler.PrintShortStatusLog(applEnum, smallLog);
            if (!GetStartedData.LogHandler.GetResultCodeForLog(applEnum).Equals("OK"))
            {
                GetStartedData.LogHandler.PrintLog(applEnum, log);
            }
            else
            {
                log.Text = "Importen av programdata gick bra.";
            }
            if (applEnum == ApplEnum.Anlaggning)
            {
                if (GetStartedData.LogHandler.GetCount(applEnum, WizardLogMessageHandler.WizardLogMessage.StatusEnum.CreateOK) > 0 || (GetStartedData.LogHandler.GetCount(applEnum, WizardLogMessageHandler.WizardLogMessage.StatusEnum.UpdateOK) > 0))
                {
                    log.Text = "\n";
                    GetStartedData.LogHandler.PrintAnlaggningMessage(log);
                }
            }
            progressBar.Visibility = System.Windows.Visibility.Hidden;
        }
        #endregion

        #region DBFields and Recalc

        /// <summary>
        /// Passes the key to PLRecalcableHelper.AddAutoCharacters.
        /// </summary>
        private void DBFieldTextBox_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            PLRecalcableHelper.AddAutoCharacters(sender, e);
        }

        public void MessageError(string errorMessage)
        {
        }

        /// <summary>
        /// Passes the key to PLRecalcableHelper.AddAutoCharacters as well, at the preview stage.
        /// </summary>
        private void DBFieldTextBox_PreviewKeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            PLRecalcableHelper.AddAutoCharacters(sender, e);
        }

        private void DBFieldTextBox_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Tab is let through unchanged so focus can move between editors.
            if (e.Key.Equals(Key.Tab))
            {
                return;
            }

            if (sender is WPFUtil.DBFieldSupport.DBFieldTextBox)
            {
                PLRecalcableHelper plRecalcableHelper = new PLRecalcableHelper();
                // Marking the event handled stops keys the helper rejects from reaching the text
                // box.
                if (!plRecalcableHelper.IsKeyValidInput(sender, e))
                {
                    e.Handled = true;
                }
            }
        }

        #endregion

        #region Fixes

        /// <summary>
        /// Cells do not take focus, so Tab moves between the editors inside the cell templates
        /// instead of stopping on every cell.
        /// </summary>
        private void customerDataGrid_DataGridCell_Loaded(object sender, RoutedEventArgs e)
        {
            // Remove Tab-stop in Grid(customerDataGrid):
            var cell = sender as DataGridCell;
            if (cell == null) return;
            cell.IsTabStop = false;
            cell.Focusable = false;
        }

        /// <summary>
        /// ContainerFromItem returns null for rows that are not generated, and the pattern match
        /// then skips the focus move; otherwise focus moves from the selected row into its next
        /// focusable element.
        /// </summary>
        private void customerDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (customerDataGrid.ItemContainerGenerator != null)
            {
                if (customerDataGrid.ItemContainerGenerator.ContainerFromItem(customerDataGrid.SelectedItem)
                    is DataGridRow row)
                {
                    row.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                }
            }
        }

        /// <summary>
        /// Selects the row whose check box or org number editor received focus, so the highlighted
        /// row follows keyboard focus. IndexOf returns -1 for an item not in the list, which leaves
        /// no row selected.
        /// </summary>
        private void EditableItem_GotFocus(object sender, RoutedEventArgs e)
        {
            if (sender is WPFUtil.DBFieldSupport.DBFieldTextBox &&
                (sender as WPFUtil.DBFieldSupport.DBFieldTextBox).DataContext != null &&
                (sender as WPFUtil.DBFieldSupport.DBFieldTextBox).DataContext is CreateCustomerWizardArg)
            {
                CreateCustomerWizardArg line = (sender as WPFUtil.DBFieldSupport.DBFieldTextBox).DataContext as CreateCustomerWizardArg;

                int index = (customerDataGrid.ItemsSource as List<CreateCustomerWizardArg>).IndexOf(line);
                customerDataGrid.SelectedIndex = index;
            }
            else if (sender is CheckBox &&
                (sender as CheckBox).DataContext != null &&
                (sender as CheckBox).DataContext is CreateCustomerWizardArg)
            {
                CreateCustomerWizardArg line = (sender as CheckBox).DataContext as CreateCustomerWizardArg;

                int index = (customerDataGrid.ItemsSource as List<CreateCustomerWizardArg>).IndexOf(line);
                customerDataGrid.SelectedIndex = index;
            }
        }

        #endregion


    }
}
