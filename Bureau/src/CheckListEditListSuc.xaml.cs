/*
 * Shows check lists in an editable data grid whose rows come from a PLCheckList handed in by the
 * owning muc, and keeps the grid selection and that object's selected index in step. The
 * constructor builds the columns from CheckListFldList and binds the grid, and the Loaded handler
 * binds it again. The muc subscribes HandlePLCheckList_PropertyChanged to the shared PLCheckList,
 * so a change of ShowInactive reloads the list and any other change goes to the base list update.
 * Selecting a row also stores its id as the last used check list, which CheckListEditMuc reads
 * back when it loads.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using WPFUtil.MucSupport;
using WPFUtil.DataGrid;
using System.Windows.Controls;
using System.Windows.Input;
using WPFUtil;
using WPFUtil.Events;
using BureauServer;
using BureauServer.BusinessObjects;
using System.Printing;
using System.Windows.Documents;
using System.Windows.Xps;
using System.Windows.Markup;
using Util.Diagnostics;
using System.Windows.Threading;
using WPFUtil.Command;
using Util.DataTypeExtension;
using System.Transactions;
using Util;
using Galbemex.Online.Comm;
using Bureau.UserControls;

namespace Bureau
{
    public partial class CheckListEditListSuc : ListSucBase
    {
        private PLCheckList _plCheckList;
        public PLCheckList plCheckList
        {
            get { return this._plCheckList; }
            set { this._plCheckList = value; }
        }

        //Definition of columns for grid
        public List<ListFieldEntry> CheckListFldList = new List<ListFieldEntry>()
        {
            new ListFieldEntry() { Hdr = "Namn", Fld = "CheckListName", PixWidth=150 },
            new ListFieldEntry() { Hdr = "Beskrivning", Fld = "CheckListDescr", PixWidth=250 },
            new ListFieldEntry() { Hdr = "Typ", Fld = "DisplayType", PixWidth=100, ReadOnly=true },
            new ListFieldEntry() { Hdr = "Aktiv", Fld = "Active", ReadOnly=true, ValueConverter=WPFUtil.ValueConverters.BoolConverter.YesNo },
        };

        public CheckListEditListSuc(PLCheckList plCheckList)
            : base(false)  // bool: don't delete 'Inaktiv' and 'Var konservativ' from ContextualMenu 
        {
            try
            {
                InitializeComponent();
                // In the designer or while the help id file is being generated, the constructor
                // stops after InitializeComponent, so plCheckList stays unset and no columns are
                // added.
                if (App.IsRunning == false)
                {
                    return; // Avsluta konstruktorn (gäller för IDE)
                }
                if (BureauUtil.HelpUtil.IsDuringGenerateHelpIdFile)
                {
                    return; // Avsluta konstruktorn - for generate HelpId file
                }
            }
            catch (Exception ex)
            {
                Util.Diagnostics.Debug.ExceptionAlert(ex);
                throw ex;
            }

            try
            {
                this.plCheckList = plCheckList;
                // Inactive check lists are loaded too, and the read-only Active column tells them
                // apart from active ones.
                this.plCheckList.ShowInactive = true;

                // Columns come from CheckListFldList, where each entry maps a header to a bound
                // property and a pixel width; Type and Active are read-only, and Active goes
                // through the YesNo converter.
                this.CheckListDataGrid.IsEnabled = false;
                WPFUtil.DataGrid.Columns.Add(this.CheckListDataGrid, this.CheckListFldList);                
                this.CheckListDataGrid.IsEnabled = true;
                this.CheckListDataGrid.ItemsSource = this.plCheckList.BusinessObjectList; 
            }
            catch (Exception ex)
            {
                Util.Diagnostics.Debug.ExceptionAlert(ex);
                throw ex;
            }
        }
        ///////////////////////////////////////////////////////////////
        // Init result grid

        private void CheckListEditListSuc_Loaded(object sender, RoutedEventArgs e)
        {
            if (App.IsRunning == false)
            {
                return; // Avsluta konstruktorn (gäller för IDE)
            }
            this.CheckListDataGrid.ItemsSource = this.plCheckList.BusinessObjectList; 
        }

        public override WPFUtil.DataGrid.ExtDataGrid ListDataGrid
        {
            get { return this.CheckListDataGrid; }
        }


        public void HandlePLCheckList_PropertyChanged(Object sender, PropertyChangedEventArgs e)
        {
            // ShowInactive changes which records belong in the list, so the whole list is
            // reloaded; any other property is passed to the base list update together with this
            // PLCheckList.
            if (e.PropertyName.Equals("ShowInactive"))
            {
                this.plCheckList.RefreshAll();
            }
            else
            {
                this.UpdateListboxHandler(sender, e, this.plCheckList);
            }

        }

        #region Standard List event handlers

        private void CheckListDataGrid_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.ListSucDataGrid_PreviewMouseLeftButtonDown(sender, e);  

        }
         

        private void CheckListDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Selection changes raised while the grid adds sort descriptions are ignored, so
            // EntityListSelectedIndex keeps its value.
            if (ExtDataGrid.SkipSelectionChangedDuringSortDescriptionsAdd == true)
            {
                return;
            }
            // The id string stored below is parsed back into a Guid by CheckListEditMuc's Loaded
            // handler, which reselects that list when no other one is requested.
            this.plCheckList.EntityListSelectedIndex = this.plCheckList.GetBOIndexFromBusinessObject(this.CheckListDataGrid.SelectedItem);
            if (this.CheckListDataGrid.SelectedValue != null && this.CheckListDataGrid.SelectedValue is CheckList)
            {
                CheckList currentChecklist = this.CheckListDataGrid.SelectedValue as CheckList;

                App.ProgramUserAppSettings.LastUsedCheckList = currentChecklist.CheckListId.ToString();
            }

        }

        public override void ActivateSucWithInfo(ActivateMucInfo activateInfo)
        {
            // Activation requests are acted on only while CheckListEditMuc is the current muc; a
            // null info or a null Id leaves the selection as it is.
            if (App.CurrentMuc == null || App.CurrentMuc.GetType() != typeof(CheckListEditMuc))
            {
                return;
            }

            if (activateInfo != null)
                {
                if (activateInfo.Id != null)
                {
                    this.plCheckList.EntityListSelectedIndex = this.plCheckList.GetBOIndexFromUniqueId(activateInfo.Id);
                }
            }
        }
        #endregion // Standard List event handlers

    }
}
