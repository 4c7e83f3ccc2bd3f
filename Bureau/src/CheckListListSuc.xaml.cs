/*
 * Shows check lists in a WPF data grid bound to the business object list of a PLCheckList, with
 * the Active column shown or hidden by its ShowInactive flag. The constructor builds the columns
 * from CheckListFldList, binds the grid and stores the PLCheckList, which the Loaded handler,
 * event handlers and activation then use. On each Loaded the grid is rebound, the first row is
 * selected when nothing is, and column settings are set up with a sort list shared by all
 * instances. Property changes and selection changes keep the grid, a count label, the list's
 * selected index and the last used check list setting in step.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.ComponentModel;
using WPFUtil;
using WPFUtil.DataGrid;
using WPFUtil.DataGridColumnUtil;
using WPFUtil.ValueConverters;

using BureauServer.BusinessObjects;


using System.Windows.Controls;
using Util.Diagnostics;
using WPFUtil.MucSupport;

namespace Bureau
{
    /// <summary>
    /// Interaction logic for CheckListListSuc.xaml
    /// </summary>
    public partial class CheckListListSuc : UserControls.ListSucBase
    {
        private PLCheckList _plCheckList;
        /// <summary>
        /// Static, so every instance reads and writes one sort list through the SortDescriptions
        /// override and columnUtil.Init, and the sort order carries over when a new control is
        /// built.
        /// </summary>
        private static List<SortDescription> cldgSortDescriptions;
        /// <summary>
        /// False until the first Loaded finishes, so the list is refreshed only on later Loaded
        /// events and not right after the constructor has bound it.
        /// </summary>
        private bool isLoadedCalled;
  
        public PLCheckList plCheckList
        {
            get { return _plCheckList; }
            set { _plCheckList = value; }
        }

        protected override List<SortDescription> SortDescriptions
        {
            get { return cldgSortDescriptions; }
            set { cldgSortDescriptions = value; }
        }

        /// <summary>
        /// Each entry gives a header, the bound property and a pixel width; ViewHideColumnActive
        /// finds the Active column by the "Aktiv" header text, so renaming that header breaks the
        /// show and hide.
        /// </summary>
        public List<ListFieldEntry> CheckListFldList = new List<ListFieldEntry>
        {
            new ListFieldEntry { Hdr = "Namn", Fld = "CheckListName", PixWidth = 200 },
            new ListFieldEntry { Hdr = "Beskrivning", Fld = "CheckListDescr", PixWidth = 220 },
            new ListFieldEntry { Hdr = "Typ", Fld = "DisplayType", PixWidth = 100, ReadOnly = true },
            new ListFieldEntry { Hdr = "Aktiv", Fld = "Active", PixWidth = 60, ValueConverter = BoolConverter.YesNo },
        };

        public CheckListListSuc(PLCheckList plCheckList)
        {
            int perfCount = Trace.PerformanceTestStart("CheckListListSuc()");

            int perfCountPart = Trace.PerformanceTestStart("CheckListListSuc() InitializeComponent");

            try
            {
                //reset cache to gör to Admin only checkboxes whenever list muc opens
                CustomerListSuc.ResetCachedListOfProgramUsers();

                InitializeComponent();
                // When the app is not running or help ids are being generated, the rest of the
                // setup is skipped, so the grid stays unbound and the plCheckList property stays
                // unset.
                if (App.IsRunning == false || BureauUtil.HelpUtil.IsDuringGenerateHelpIdFile)
                {
                    return;
                }

            }
            catch (Exception ex)
            {
                Debug.ExceptionAlert(ex);
                throw ex;
            }

            try
            {
                Trace.PerformanceTestStop(perfCountPart);

                surroundingElement.DataContext = this;

                columnUtil.InitHelper(new BureauUtil.DataGridColumnUtilHelper());

                CheckListDataGrid.CanUserAddRows = false;
                CheckListDataGrid.SelectionMode = DataGridSelectionMode.Single;
                // The grid is disabled while its columns are added and the Active column
                // visibility is set, then enabled again.
                CheckListDataGrid.IsEnabled = false;
                Columns.Add(CheckListDataGrid, CheckListFldList);
                // Must follow Columns.Add, because it searches the grid's existing columns by
                // header.
                ViewHideColumnActive(plCheckList.ShowInactive);
                CheckListDataGrid.IsEnabled = true;

                CheckListDataGrid.ItemsSource = plCheckList.BusinessObjectList;

                this.plCheckList = plCheckList;

                Trace.PerformanceTestStop(perfCount);

                this.Unloaded += CheckListListSuc_Unloaded;
            }
            catch (Exception ex)
            {
                Debug.ExceptionAlert(ex);
                throw ex;
            }
        }

        #region Must be defined
        private void CheckListListSuc_Unloaded(object sender, RoutedEventArgs e)
        {
        }

        private void CheckListListSuc_Loaded(object sender, RoutedEventArgs e)
        {
            int perfCount = Trace.PerformanceTestStart("CheckListListSuc_Loaded()");
            if (App.IsRunning == false)
            {
                return;
            }

            // On a repeat Loaded, the list is refreshed first unless App.SkipRefresh is set.
            if (isLoadedCalled)
            {
                HandlePendingDataAffectedEvents();
            }

            int perfCountPart = Trace.PerformanceTestStart("CheckListListSuc_Loaded() ItemsSource");
            CheckListDataGrid.ItemsSource = plCheckList.BusinessObjectList;
            Trace.PerformanceTestStop(perfCountPart);

            // -1 means no row is selected, so the first row is chosen by default.
            if (CheckListDataGrid.SelectedIndex == -1)
            {
                perfCountPart = Trace.PerformanceTestStart("CheckListListSuc_Loaded() SelectedIndex");
                CheckListDataGrid.SelectedIndex = 0;
                Trace.PerformanceTestStop(perfCountPart);
            }

            Trace.PerformanceTestStop(perfCount);
           // Sets up column handling under the key "CLLS_CLDG" with the shared sort list, then
           // registers a callback that applies the Active column visibility again.
           columnUtil.Init(CheckListDataGrid, null, "CLLS_CLDG", cldgSortDescriptions);
          columnUtil.HandleColumnVisibility = HandleColumnVisibility;
            
            isLoadedCalled = true;
        }
        private void HandleColumnVisibility()
        {
           ViewHideColumnActive(plCheckList.ShowInactive);
        }
        public override ExtDataGrid ListDataGrid
        {
            get { return CheckListDataGrid; }
        }

        private void HandlePendingDataAffectedEvents()
        {
            if (App.SkipRefresh == false)
            {
                plCheckList.RefreshAll();
            }
        }

        #endregion

        #region Event handlers

        public void HandlePLCheckList_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A ShowInactive change toggles the Active column and reloads the list, then returns
            // without updating the count label.
            if (e.PropertyName.Equals("ShowInactive"))
            {
                ViewHideColumnActive(plCheckList.ShowInactive);
                plCheckList.RefreshAll();
                return;
            }
            UpdateListboxHandler(sender, e, plCheckList);
            if (plCheckList.BusinessObjectList != null)
            {
                // Shows the number of items, for example "12" for a list of twelve check lists.
                NoOfCheckListsLabel.Content = plCheckList.BusinessObjectList.Count.ToString();
            }
        }

        private void CheckListDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Ignored while sort descriptions are being added, so that step does not overwrite the
            // list's selected index.
            if (ExtDataGrid.SkipSelectionChangedDuringSortDescriptionsAdd)
                return;

            // Maps the grid's selected item to its index in the PLCheckList.
            plCheckList.EntityListSelectedIndex = plCheckList.GetBOIndexFromBusinessObject(CheckListDataGrid.SelectedItem);
            if (CheckListDataGrid.SelectedValue != null && CheckListDataGrid.SelectedValue is CheckList)
            {
                CheckList cl = CheckListDataGrid.SelectedValue as CheckList;
                // The id is saved as text, and only when the selection is a CheckList.
                App.ProgramUserAppSettings.LastUsedCheckList = cl.CheckListId.ToString();
            }
        }

       #endregion

        private void DataGridAddColumn(object sender, RoutedEventArgs e)
        {
            return;
        }

        public override void ActivateSucWithInfo(ActivateMucInfo activateInfo)
        {
            if(activateInfo != null)
            {
                // Only an int Id selects an item; any other Id, or a null activateInfo, changes
                // nothing.
                if (activateInfo.Id is int)
                    plCheckList.EntityListSelectedIndex = plCheckList.GetBOIndexFromUniqueId(activateInfo.Id);
            }
        }

        /// <summary>
        /// Makes the colum visible/hide
        /// </summary>
        /// <param name="view"> if view == true then show column else hide column</param>
        public void ViewHideColumnActive(bool? view)
        {
            // A null value leaves the column as it is; every column whose header contains "Aktiv"
            // is shown for true and hidden for false.
            if(view.HasValue)
            { 
                foreach(DataGridColumn c in CheckListDataGrid.Columns)
                {
                    if (c.Header.ToString().Contains("Aktiv"))
                    {
                        if (view.Value == true)
                        {
                            c.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            c.Visibility = Visibility.Hidden;
                        }
                    }
                }
            }
        }


    }
}
