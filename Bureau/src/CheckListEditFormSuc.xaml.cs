/*
 * Edits one check list. The list's Selected item is bound to the form, and a tree of missions and
 * their columns sits beside a grid. Ticking a tree column adds a column to the list and the grid,
 * and unticking removes it. Each list column's ColumnNo is kept equal to its grid display
 * position. Before any change, PLQueryChange decides whether editing may start, and the grid and
 * tree input handlers go through pLRecalcableHelper so that check runs first. ErrorHandling
 * refuses ticks that break the column limit or mix incompatible missions, and EnableTreeViewItems
 * updates which missions stay selectable. The two check point buttons open CheckPointDefDialog
 * under a separate lock, which GetDBLock then returns, and rebuild the mission tree when the
 * dialog is not cancelled.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Collections.Generic;
using System.Collections;
using System.ComponentModel;
using System.Linq;
using System.Windows.Media;
using System.Data.SqlClient;
using System.Windows.Data;
using WPFUtil.Message;
using WPFUtil.Cursor;
using WPFUtil.DBFieldSupport;
using WPFUtil.Enums;
using WPFUtil.DataGrid;
using BureauServer;
using BureauServer.BusinessObjects;
using Column = BureauServer.BusinessObjects.MissionColumnTreeData.Column;
using static BureauServer.ServerBLL;
using Bureau.UserControls;
using Bureau.KlientDLL;
using Bureau.Dialogs;
using Bureau.Mucs;
using Bureau.BureauUtil;
using Util;
using Alsavan.ManagedDBLock;

namespace Bureau
{
	/// <summary>
	/// Interaction logic for CheckListEditFormSuc.xaml
	/// </summary>
	public partial class CheckListEditFormSuc : FormSucBase
	{
		/// <summary>
		/// Presentation-layer list whose Selected check list this form edits; set in the
		/// constructor and read by every handler, most of which expect Selected to be non-null.
		/// </summary>
		private PLCheckList plCheckList;

        /// <summary>
        /// Limit on columns in one list. ErrorHandling refuses a tick at this count with a message,
        /// and the add path in Handle_TreeViewCheckBoxCheckedOrUnChecked silently skips adding at
        /// the same count.
        /// </summary>
        private const int MaxNumberOfColumns = 20;

        /// <summary>
        /// Set from dbSubDlgLockCheckPoint.IsLocked after a check point dialog closes; while true,
        /// GetDBLock hands out that lock instead of the base lock.
        /// </summary>
        private bool userSubDlgLock
        {
            get
            {
                return _userSubDlgLock;
            }
            set
            {
                _userSubDlgLock = value;
            }
        }

        private bool _userSubDlgLock;

        /// <summary>
        /// Lock given to CheckPointDefDialog when a new check point is created; its state after the
        /// dialog closes decides which lock GetDBLock returns.
        /// </summary>
        DBLock dbSubDlgLockCheckPoint = new DBLock(LockType.CheckPointDef);

        /// <summary>
        /// Returns true without calling the base when dbLock is already held, so a repeated call
        /// does not try to take the lock again.
        /// </summary>
        public override bool HandleLock(bool isnew)
        {
			if (dbLock.IsLocked) return true;

            return base.HandleLock(isnew);
        }

        /// <summary>
        /// Gives the base form this list, so modified-state checks and change handling in the base
        /// act on plCheckList.
        /// </summary>
        protected override PLBase GetPLBase()
        {
            return plCheckList;
        }

        public PLBase GetPLCheckList()
        {
            return plCheckList;
        }

        /// <summary>
        /// Owning container; used for the modal-dialog border, the save-before-dialog query and
        /// copying a standard list.
        /// </summary>
        private CheckListEditMuc _containerMuc;

        /// <summary>
        /// Tree items bound to ActivitiesTV; replaced by a fresh MissionColumnTree() after a check
        /// point dialog, so tick and enable states must be reapplied to the new items afterwards.
        /// </summary>
        protected List<MissionColumnTreeData.Mission> Missions;

        /// <summary>
        /// Combo source offering all four list types; used unless the selected list's type code is
        /// 20 or 30.
        /// </summary>
        protected List<ComboInfoListTypeEntry> CheckListTypesAll = new List<ComboInfoListTypeEntry>()
        {
            new ComboInfoListTypeEntry(CheckList.CheckListTypeEnum.Standard, CheckList.GetCheckListTypeName(CheckList.CheckListTypeEnum.Standard)),
            new ComboInfoListTypeEntry(CheckList.CheckListTypeEnum.NonPrivate, CheckList.GetCheckListTypeName(CheckList.CheckListTypeEnum.NonPrivate)),
            new ComboInfoListTypeEntry(CheckList.CheckListTypeEnum.Private, CheckList.GetCheckListTypeName(CheckList.CheckListTypeEnum.Private)),
            new ComboInfoListTypeEntry(CheckList.CheckListTypeEnum.Internal, CheckList.GetCheckListTypeName(CheckList.CheckListTypeEnum.Internal))
        };

        /// <summary>
        /// Combo source with only NonPrivate and Private. It is used for lists whose type code is
        /// 20 or 30, so such a list cannot be switched to Standard or Internal here.
        /// </summary>
        protected List<ComboInfoListTypeEntry> CheckListTypesChangable = new List<ComboInfoListTypeEntry>()
        {
            new ComboInfoListTypeEntry(CheckList.CheckListTypeEnum.NonPrivate, CheckList.GetCheckListTypeName(CheckList.CheckListTypeEnum.NonPrivate)),
            new ComboInfoListTypeEntry(CheckList.CheckListTypeEnum.Private, CheckList.GetCheckListTypeName(CheckList.CheckListTypeEnum.Private))
        };

		/// <summary>
		/// Two guarded blocks, each alerting and rethrowing on failure. The first builds the XAML
		/// and marks the list as being edited, but returns early when the app is not running or
		/// help ids are being generated, leaving the form unwired. The second wires the data
		/// context, tree, combo and grid handlers.
		/// </summary>
		public CheckListEditFormSuc(CheckListEditMuc containerMuc, PLCheckList plCheckList) : base(LockType.CheckPointDef)
		{
			#region Handle unexpected exceptions

			try
			{
				this.InitializeComponent();
				if (!App.IsRunning) return;
                if (HelpUtil.IsDuringGenerateHelpIdFile) return;
                plCheckList.IsCheckListEdit = true;
			}
			catch (Exception exc)
			{
				Util.Diagnostics.Debug.ExceptionAlert(exc);
				throw exc;
			}

			#endregion

			#region Try block

			try
			{
				this.plCheckList = plCheckList;
				this._containerMuc = containerMuc;

				// Before save validation runs, HandlePostPrepareForSaveBeforeValidate writes the
				// grid's sort order into the list's columns.
				plCheckList.PostPrepareForSaveBeforeValidateEvent += new PLBase.PrepareForSaveHandler(HandlePostPrepareForSaveBeforeValidate);

                SurroundingGrid.DataContext = plCheckList;
                this.DBFieldDataContextSubPath = "Selected.";

                this.DBFieldTableId = (short)BureauServer.Database.DatabaseDefinition.TableId.CheckLists;

                this.CheckListGrid.checkListEditFormSuc = this;

                // Combo items show Text and store Code, the list type enum converted to short, so
                // SelectedValue is compared with enum values elsewhere.
                Missions = MissionColumnTreeData.MissionColumnTree();
                this.ActivitiesTV.ItemsSource = Missions;
                this.CheckListType.ItemsSource = CheckListTypesAll;
                this.CheckListType.DisplayMemberPath = "Text";
                this.CheckListType.SelectedValuePath = "Code";

                // Stays disabled until ActivitiesTV_SelectedItemChanged sees a user-defined column
                // of a non-company mission.
                this.btnChangeDeleteCheckPoint.IsEnabled = false;

                // These brushes are set on the Mission type, so every mission in every tree shares
                // them.
                MissionColumnTreeData.Mission.SelectableColor = new SolidColorBrush(Colors.Black);
                MissionColumnTreeData.Mission.NotSelectableColor = new SolidColorBrush(Colors.Gray);

                // Shows the grid at 80% size in both directions.
                double factor = 0.8;
                this.CheckListGrid.LayoutTransform = new ScaleTransform(factor, factor);

                // Reordering headers triggers the grouping rule in
                // CheckListDataGrid_ColumnReordered; the preview mouse handlers gate grid clicks
                // through PLQueryChange.
                this.CheckListGrid.CheckListDataGrid.ColumnReordered += new EventHandler<DataGridColumnEventArgs>(CheckListDataGrid_ColumnReordered);

                this.CheckListGrid.CheckListDataGrid.PreviewMouseLeftButtonDown += CheckListDataGrid_PreviewMouseLeftButtonDown;
                this.CheckListGrid.CheckListDataGrid.PreviewMouseLeftButtonUp += CheckListDataGrid_PreviewMouseLeftButtonUp;

                this.ActivitiesTV.SelectedItemChanged += new RoutedPropertyChangedEventHandler<object>(ActivitiesTV_SelectedItemChanged);

                // Nothing is ticked yet, so this pass only refreshes tree items; later passes run
                // after ticks change.
                this.EnableTreeViewItems();
			}
			catch(Exception exc)
			{
				Util.Diagnostics.Debug.ExceptionAlert(exc);
				throw exc;
			}

			#endregion
		}

        /// <summary>
        /// Hides the border inside a modal dialog. Users without CanWorkNonPrivateList get a locked
        /// type combo, and a new list is first forced to NonPrivate. The name text is then fully
        /// selected so typing replaces it.
        /// </summary>
        private void CheckListEditFormSuc_Loaded(object sender, RoutedEventArgs e)
        {
			if (!App.IsRunning) return;

            if (_containerMuc.IsModalDialog)
                BorderThickness = new Thickness(0);

            if (!App.HasAuthority(AuthorityItemEnum.CanWorkNonPrivateList))
            {
                if (plCheckList.Selected.IsNew)
                    CheckListType.SelectedValue = (short)CheckList.CheckListTypeEnum.NonPrivate;
                CheckListType.IsEnabled = false;
            }


            CheckListName.SelectionStart = 0;
            CheckListName.SelectionLength = CheckListName.Text.Length;
        }

        /// <summary>
        /// Skips the sort update when an earlier handler already aborted the save.
        /// </summary>
        private void HandlePostPrepareForSaveBeforeValidate(ref bool aborted)
        {
            if (aborted) return;

            CheckListGrid.UpdateCheckListColumnsWithSortOrder();
        }

        /// <summary>
        /// Same condition btnChangeDeleteCheckPoint_Click checks again before it opens the dialog.
        /// </summary>
        private void ActivitiesTV_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            this.btnChangeDeleteCheckPoint.IsEnabled = false;
            if (ActivitiesTV.SelectedValue != null && ActivitiesTV.SelectedValue is MissionColumnTreeData.Column)
            {
                MissionColumnTreeData.Column column = ActivitiesTV.SelectedValue as MissionColumnTreeData.Column;
                if (column.Mission != null)
                {
                    if (column.IsUserDefined && !column.Mission.IsCompanyInfo)
                    {
                        this.btnChangeDeleteCheckPoint.IsEnabled = true;
                    }
                }

            }
        }

        /// <summary>
        /// Treats a mouse release outside any row as a header drag or resize. It acts only when
        /// data is already modified and the change query allows it. It then raises change and
        /// recalc and copies display positions into ColumnNo.
        /// </summary>
        private void CheckListDataGrid_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (GetPLBase().IsDataModified == false) return;
            if (sender is System.Windows.Controls.DataGrid && DataGridExtension.GetMouseRowItem(sender as System.Windows.Controls.DataGrid) != null)
                return;
            if (pLRecalcableHelper.PLQueryChange_Fix(sender, e) == false) return;

            pLRecalcableHelper.PLChange_Raise_Fix(sender, e);
            pLRecalcableHelper.PLRecalc_Raise_Fix(sender, e);

            CopyDisplayIndexToColumnNo();
        }

        /// <summary>
        /// Every press on a grid row is swallowed, so rows cannot be selected here. Presses
        /// elsewhere pass only if the change query allows them.
        /// </summary>
        private void CheckListDataGrid_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if ((sender is System.Windows.Controls.DataGrid && DataGridExtension.GetMouseRowItem(sender as System.Windows.Controls.DataGrid) != null) ||
                pLRecalcableHelper.PLQueryChange_Fix(sender, e) == false)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Runs three gates in order: the standard/internal type rule, the list's own
        /// ValidateBeforeEdit, and a one-time question for shared lists. Only when all pass does it
        /// defer to the base.
        /// </summary>
        public override bool PLQueryChange(object sender, RoutedEventArgs e)
        {
            // For Standard or Internal lists only the admin's Active checkbox passes. An admin
            // with data already modified gets an error. Every other case offers to copy the list
            // and returns false, whether or not the copy is made.
            if (CheckListType.SelectedValue != null && 
                ((CheckList.CheckListTypeEnum)CheckListType.SelectedValue == CheckList.CheckListTypeEnum.Standard || 
                    (CheckList.CheckListTypeEnum)CheckListType.SelectedValue == CheckList.CheckListTypeEnum.Internal))
            {
                if (App.CurrentSession.IsLoggedInAsAdmin)
                {
                    if ((sender is CheckBox) && (sender == this.Active))
                        return true;
                    else if (GetPLBase().IsDataModified)
                    {
                        Message.Error("I en standardlista kan du bara ändra Aktiv-rutan.");
                        return false;
                    }
                }

                if (Message.Query("Detta är en standardlista. Du måste först kopiera den för att kunna ändra.\r\n" +
                    "Vill du göra en kopia av bevakningslistan?", MessageBoxButton.OKCancel, MessageBoxResult.Cancel) == MessageBoxResult.OK)
                {
                    _containerMuc.CopySelectedCheckList();
                }

               return false;
            }

            string message;
            if (!plCheckList.Selected.ValidateBeforeEdit(out message))
            {
                Message.Error(message);
                return false;
            }

            // Asked once per list object: IsEditQuestionAsked stays set after Yes, so later edits
            // of the same list go through silently, and new lists are never asked.
            if (plCheckList.Selected.IsNew == false &&
                plCheckList.Selected.IsCheckListTypeNonPrivate &&
                plCheckList.Selected.IsEditQuestionAsked == false)
            {
                if (Message.Query(string.Format("Bevakningslistan är gemensam och ändringar påverkar alla medarbetare som använder den.\nVill du redigera bevakningslistan '{0}'?", plCheckList.Selected.CheckListName), MessageBoxButton.YesNo, MessageBoxResult.No) == MessageBoxResult.No)
                {
                    return false;
                }

                plCheckList.Selected.IsEditQuestionAsked = true;
            }

            return base.PLQueryChange(sender, e);
        }

        /// <summary>
        /// Keeps each mission's columns side by side after a header drag. First ColumnNo is synced,
        /// so cc is the moved column at its new position. The loop finds the lowest and highest
        /// ColumnNo among the other columns of cc's mission, and selectedRow is cc's list position,
        /// which matches its grid column index. Example: columns 0..4 with mission A at 2,3,4, and
        /// A's column at 4 dragged to 0. The others shift, so A's rest sit at 3,4, giving
        /// nextMinIndex 3. The column is set to 2, just before its group.
        /// </summary>
        private void CheckListDataGrid_ColumnReordered(object sender, DataGridColumnEventArgs e)
        {
            int nextMinIndex = int.MaxValue;
            int previousMaxIndex = -1;
            int currentMinIndex = int.MaxValue;
            int rowNo = 0;
            int selectedRow = 0;

            CopyDisplayIndexToColumnNo();

            CheckListColumn cc =  plCheckList.Selected.CheckListColumns.Find(f => f.ColumnNo == e.Column.DisplayIndex);

            foreach (CheckListColumn checkListColumn in plCheckList.Selected.CheckListColumns)
            {
                if (checkListColumn.ColumnNo != e.Column.DisplayIndex)
                {
                    if (checkListColumn.IsMissionColumn && checkListColumn.ColumnNo < currentMinIndex)
                        currentMinIndex = checkListColumn.ColumnNo;

                    if (cc.MissionCode == checkListColumn.MissionCode)
                    {
                        if (nextMinIndex > checkListColumn.ColumnNo)
                            nextMinIndex = checkListColumn.ColumnNo;

                        if (previousMaxIndex < checkListColumn.ColumnNo)
                            previousMaxIndex = checkListColumn.ColumnNo;
                    }

                }
                else
                {
                    selectedRow = rowNo;
                }
                rowNo++;
            }



            // No other column shares the mission: mission columns are sent to the last position
            // and any other column to the first.
            if (nextMinIndex == int.MaxValue && previousMaxIndex == -1)
            {
                if (cc.IsMissionColumn)
                    this.CheckListGrid.CheckListDataGrid.Columns[selectedRow].DisplayIndex = CheckListGrid.CheckListDataGrid.Columns.Count() - 1;
                else
                    this.CheckListGrid.CheckListDataGrid.Columns[selectedRow].DisplayIndex = 0;

                    
            }
            else
            {
                // A drop inside the group leaves the order as dropped; only drops before or after
                // the group are pulled back to its edge.
                if (cc.ColumnNo < nextMinIndex)
                {
                        this.CheckListGrid.CheckListDataGrid.Columns[selectedRow].DisplayIndex = nextMinIndex-1;
                }
                else if (cc.ColumnNo > previousMaxIndex)
                {
                        this.CheckListGrid.CheckListDataGrid.Columns[selectedRow].DisplayIndex = previousMaxIndex + 1;
                }
            }

            // Setting DisplayIndex shifts other columns, so ColumnNo is synced again from the
            // final layout.
            CopyDisplayIndexToColumnNo();
        }

        /// <summary>
        /// Reacts only to a change of Selected. It clears error marks and picks the type combo
        /// source. Then it reloads the grid, the display-mode radios and the tree ticks for the new
        /// list. Tree enabling is refreshed even when no list is selected.
        /// </summary>
        public void HandlePLCheckList_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Selected")
            {
                UnmarkErrorsAndWarnings(this);

                if (plCheckList.Selected != null)
                {
                    if (plCheckList.Selected.CheckListType == 20 ||
                        plCheckList.Selected.CheckListType == 30)
                    {
                        this.CheckListType.ItemsSource = this.CheckListTypesChangable;
                    }
                    else
                    {
                        this.CheckListType.ItemsSource = this.CheckListTypesAll;
                    }

                    CheckListGrid.LoadData(plCheckList.Selected, false, false, false, false, false, false, DateTime.Today, DateTime.Today);
                    rbStandardMode.IsChecked = plCheckList.Selected.DisplayMode == CheckList.DisplayModeEnum.Standard;
                    rbShortMode.IsChecked = !rbStandardMode.IsChecked;
                    CheckTreeViewItems();
                }
                EnableTreeViewItems();
                return;
            }
        }

        /// <summary>
        /// Only the display-mode radios cause a reload here; recalcs from any other sender are
        /// ignored and the base is not called.
        /// </summary>
        public override void PLRecalc(object sender, EventArgs e)
        {
            if (sender == rbStandardMode || sender == rbShortMode)
                CheckListGrid.LoadData(plCheckList.Selected, false, false, false, false, false, false, DateTime.Today, DateTime.Today);
            return;
        }



        /// <summary>
        /// Hands the new column and the list's column collection to the grid, then syncs ColumnNo;
        /// the sync does nothing while the grid and list counts differ.
        /// </summary>
        private void AddColumn(CheckListColumn clc)
        {
            this.CheckListGrid.AddColumn(clc, plCheckList.Selected.CheckListColumns);
            CopyDisplayIndexToColumnNo();
        }

        /// <summary>
        /// The bounds check also absorbs -1 from a FindIndex with no match. Grid and list entries
        /// are removed at the same index, which relies on both being in the same order. Sorting by
        /// ColumnNo and reloading then rebuilds the grid in display order.
        /// </summary>
        private void DeleteColumn(int clcIndex)
        {
            if (clcIndex >= 0 && clcIndex < plCheckList.Selected.CheckListColumns.Count<CheckListColumn>())
            {
                this.CheckListGrid.DeleteMissionColumn(clcIndex);
                plCheckList.Selected.CheckListColumns.RemoveAt(clcIndex);
                CopyDisplayIndexToColumnNo();
                plCheckList.Selected.CheckListColumns.Sort(new CheckListColumnComparer());
                CheckListGrid.LoadData(plCheckList.Selected, false, false, false, false, false, false, DateTime.Today, DateTime.Today);
            }
        }

        /// <summary>
        /// Combo entry whose Code is the list type enum converted to short.
        /// </summary>
        public class ComboInfoListTypeEntry : ComboInfoShortTextEntry
        {
            public ComboInfoListTypeEntry(CheckList.CheckListTypeEnum code, string text) : base((short)code, text)
            {
            }
        }

        /// <summary>
        /// Orders columns by ColumnNo ascending; equal numbers compare as 0 and List.Sort may leave
        /// them in any order.
        /// </summary>
        class CheckListColumnComparer : IComparer<CheckListColumn>
         {
             public int Compare(CheckListColumn x, CheckListColumn y)
             {
                 if (x.ColumnNo > y.ColumnNo)
                 {
                     return 1 ;
                 }else if (x.ColumnNo == y.ColumnNo)
                 {
                     return 0;
                 }
                 else
                     return -1;
             }
         }
        
        /// <summary>
        /// Pairs grid column n with list column n and stores the grid display position in ColumnNo.
        /// It does nothing with no selected list or while the two counts differ, such as between a
        /// grid change and the matching list change.
        /// </summary>
        void CopyDisplayIndexToColumnNo()
        {
            if (plCheckList.Selected == null)
                return;

            if (this.CheckListGrid.CheckListDataGrid.Columns.Count() != plCheckList.Selected.CheckListColumns.Count())
            {
                return;
            }


            int n = 0;
            foreach (DataGridColumn c in this.CheckListGrid.CheckListDataGrid.Columns)
            {
                CheckListColumn clc = plCheckList.Selected.CheckListColumns[n++];
                if(c.DisplayIndex != clc.ColumnNo)
                    clc.ColumnNo = c.DisplayIndex;
			}
        }
        private void ActivitiesTV_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            foreach (var comp in ActivitiesTV.Items)
            {
                
            }
                
        }

        /// <summary>
        /// Runs before the checkbox toggles. If the change query refuses, or ErrorHandling rejects
        /// the tick for the bound tree column, the press is marked handled so the box keeps its
        /// state.
        /// </summary>
        private void Handle_TreeViewCheckBoxPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (pLRecalcableHelper.PLQueryChange_Fix(sender, e) == false)
            {
                e.Handled = true;
                return;
            }

            if (sender is CheckBox)
            {
                CheckBox checkbox = sender as CheckBox;
                BindingExpression be = checkbox.GetBindingExpression(System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty);
                object o = be.DataItem;
                MissionColumnTreeData.Column column = o as MissionColumnTreeData.Column;
                e.Handled = ErrorHandling(column);
            }

        }

        /// <summary>
        /// Keyboard path for the tree: Space on the selected tree column runs the same checks as a
        /// mouse press, and a refused change query swallows any key.
        /// </summary>
        private void Handle_TreeViewCheckBoxPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (pLRecalcableHelper.PLQueryChange_Fix(sender, e) == false)
            {
                e.Handled = true;
                return;
            }

            MissionColumnTreeData.Column column = (sender as TreeView).SelectedItem as MissionColumnTreeData.Column;

            if(e.Key.Equals(Key.Space))
            {
                e.Handled = ErrorHandling(column);
            }

        }

        /// <summary>
        /// Returns true to reject a tick and false to allow it. Unticking, a null column or an
        /// already ticked column is always allowed.
        /// </summary>
        private bool ErrorHandling(MissionColumnTreeData.Column column)
        {
            using (new WaitCursor())
            {
                if (column != null && !column.IsChecked)
                {
                    // IsPeriodDisabled marks a mission as incompatible with the ones already
                    // ticked; the else branch picks the message by mission kind.
                    if (!column.Mission.IsPeriodDisabled)
                    {
                        if(plCheckList.Selected.CheckListColumns.Count >= MaxNumberOfColumns)
                        {
                            Message.Error($"Maximalt antal kolumner är redan invalda.\n\nEn bevakningslista kan maximalt innehålla {MaxNumberOfColumns} kolumner.");
                            column.IsChecked = false;
                            return true;
                        }

                        // Fiscal-year company columns cannot be ticked while any year-period
                        // mission has a ticked activity.
                        if (column.Mission.IsCompanyInfo)
                        {
                            if (column.ColumnType == CheckListColumn.ColumnTypeEnum.FiscalYear ||
                                column.ColumnType == CheckListColumn.ColumnTypeEnum.FiscalYear ||
                                column.ColumnType == CheckListColumn.ColumnTypeEnum.FiscalYearEndDate)
                            {
                                foreach (MissionColumnTreeData.Mission mission in this.Missions)
                                {
                                    if (Mission.IsYearPeriod2(mission.Code) && mission.IsAnyActivityChecked)
                                    {
                                        Message.Error("Det är inte möjligt att kombinera denna kolumn med övriga årsuppdrag.");
                                        column.IsChecked = false;
                                        return true;
                                    }
                                }
                            }

                        }

                        // The reverse rule: a year-period mission column is refused while a
                        // fiscal-year company column is ticked. Only the first company-info
                        // mission is checked, because of the break below.
                        if(Mission.IsYearPeriod2(column.Mission.Code))
                        {
                            foreach (MissionColumnTreeData.Mission mission in this.Missions)
                            {
                                if (mission.IsCompanyInfo)
                                {
                                    foreach (Column col in mission.Columns)
                                    {
                                        if (col.IsChecked)
                                        {
                                            if (col.ColumnType == CheckListColumn.ColumnTypeEnum.FiscalYear ||
                                                col.ColumnType == CheckListColumn.ColumnTypeEnum.FiscalYear ||
                                                col.ColumnType == CheckListColumn.ColumnTypeEnum.FiscalYearEndDate)
                                            {
                                                Message.Error("Det är inte möjligt att kombinera detta uppdrag med räkenskapår mm under företagsuppgifter.");
                                                column.IsChecked = false;
                                                return true;
                                            }
                                        }
                                    }
                                    break;
                                }
                            }
                        }
                    }
                    else
                    {
                        if (Mission.IsAccountingOrSalaries(column.Mission.Code))
                        {
                            Message.Error($"Det är inte möjligt att kombinera kolumner från redovisning eller lön med övriga uppdrag.");
                        }
                        else if (Mission.IsVATAndEmploymentTaxes(column.Mission.Code))
                        {
                            Message.Error($"Det är inte möjligt att kombinera kolumner från uppdrag skattedeklaration med övriga uppdrag.");
                        }
                        else
                            Message.Error("Det går inte att kombinera kolumner från detta uppdrag med tidigare valda uppdrag.");
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Mouse clicks on a tree checkbox go to the shared add/remove handler.
        /// </summary>
        private void Handle_TreeViewCheckBoxClick(object sender, RoutedEventArgs e)
        {
            Handle_TreeViewCheckBoxCheckedOrUnChecked(sender, e);
        }

        /// <summary>
        /// Acts after the checkbox state has changed. A tick creates a list column from the tree
        /// column's type, activity and mission, with default width and no sort. It is skipped if
        /// the mission is period-disabled or the limit is reached. An untick removes the first list
        /// column matching the activity id for activity columns or the column type for other
        /// columns.
        /// </summary>
        private void Handle_TreeViewCheckBoxCheckedOrUnChecked(object sender, RoutedEventArgs e)
        {
            using (new WaitCursor())
            {
                CheckBox checkbox = null;
                if (sender is CheckBox)
                {
                    checkbox = sender as CheckBox;
                    BindingExpression be = checkbox.GetBindingExpression(System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty);
                    object o = be.DataItem;
                    if (o is MissionColumnTreeData.Column)
                    {
                        // Starts editing before the list's columns are changed.
                        plCheckList.Handle_StartEditing(sender, e);


                        MissionColumnTreeData.Column column = o as MissionColumnTreeData.Column;

                        if (checkbox.IsChecked.Value)
                        {
                            if (!column.Mission.IsPeriodDisabled && plCheckList.Selected.CheckListColumns.Count < MaxNumberOfColumns)
                            {
                                CheckListColumn clc = new CheckListColumn();
                                clc.ColumnType = (short)column.ColumnType;
                                clc.ActivityId = column.ActivityId;

                                clc.ActivityName = column.Name;
                                clc.ActivityShortName = column.ShortName;
                                clc.ActivityType = column.ActivityType;


                                clc.MissionName = column.Mission.Name;
                                clc.MissionCode = column.Mission.Code;


                                clc.ColumnWidth = CheckListColumn.GetDefaultWidth(column.ColumnType, column.ActivityType);


                                clc.SortIx = 0;
                                clc.SortAsceding = false;

                                AddColumn(clc);

                                EnableTreeViewItems();
                            }
                        }
                        else
                        {
                            int ix = plCheckList.Selected.CheckListColumns.FindIndex(f =>
                            {
                                if (f.IsActivity && f.ActivityId == column.ActivityId)
                                    return true;
                                if (!f.IsActivity && f.ColumnType == (int)column.ColumnType)
                                    return true;
                                return false;
                            });
                            DeleteColumn(ix);

                            EnableTreeViewItems();
                        }
                    }
                }
		    }
        }

        /// <summary>
        /// Resets every tree tick, then for each list column finds its mission by code and ticks
        /// the matching tree column. Company columns match by column type and mission columns by
        /// activity id. A mission is expanded when a match is found.
        /// </summary>
        private void CheckTreeViewItems()
        {
            foreach (MissionColumnTreeData.Mission mission in this.Missions)
            {
                foreach (Column column in mission.Columns)
                {
                    column.IsChecked = false;
                }
            }

            if (plCheckList.Selected != null)
            {
                foreach (CheckListColumn clc in plCheckList.Selected.CheckListColumns)
                {
                    foreach (MissionColumnTreeData.Mission mission in this.Missions)
                    {
                        if (clc.MissionCode == mission.Code)
                        {

                            mission.IsExpanded = false;
                            foreach (Column column in mission.Columns)
                            {
                                if (clc.IsCompanyColumn && clc.ColumnType == (int)column.ColumnType)
                                    column.IsChecked = true;
                                else if (clc.IsMissionColumn && clc.ActivityId == column.ActivityId)
                                    column.IsChecked = true;
                                else
                                    continue;
                                mission.IsExpanded = true;
                                break;
                            }
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Each mission with a ticked activity calls SetEnableIfCompatible on every mission, so
        /// with several ticked missions the last one's call is applied last. The first loop
        /// refreshes missions before later ones may change their state, so the second loop
        /// refreshes all of them again once every call is done.
        /// </summary>
        private void EnableTreeViewItems()
        {
            MissionEnum selectedMission = MissionEnum.NotUsed;

            foreach (MissionColumnTreeData.Mission mission in this.Missions)
            {
                if (mission.IsAnyActivityChecked)
                {
                    selectedMission = mission.Code;
                    foreach (MissionColumnTreeData.Mission mis in this.Missions)
                    {
                        mis.SetEnableIfCompatible(selectedMission);
                    }
                }
                mission.Refresh();
                foreach (Column column in mission.Columns)
                {
                    column.Refresh();
                }
            }

            foreach (MissionColumnTreeData.Mission mission in this.Missions)
            {
                mission.Refresh();
                foreach (Column column in mission.Columns)
                {
                    column.Refresh();
                }
            }
           
        }

        #region Add/Edit Cellvalue

        /// <summary>
        /// Requires the create/update/delete column authority. The user may save or cancel pending
        /// changes, and the form must hold or obtain its lock. If the dialog is not cancelled, the
        /// tree is rebuilt, ticks and enabling are reapplied, and the new column is selected. The
        /// sub-dialog lock state is recorded whatever the result.
        /// </summary>
        private void btnCreateCheckPoint_Click(object sender, RoutedEventArgs e)
        {
            if (App.HasAuthority(AuthorityItemEnum.CreateUpdateDeleteNewCheckListColumn) == false)
            {
                Message.Error("Behörighet saknas för att skapa ny kolumn.");
                return;
            }

            if (_containerMuc.QuerySaveYesCancel().IsCanceled)
                return;

            if (!GetDBLock().IsLocked && !HandleLock(true))
            {
                return;
            }

            CheckPointDefDialog dialog = new CheckPointDefDialog(false, Guid.Empty, dbSubDlgLockCheckPoint);
            if (dialog.ShowDialog(this) != DialogResult.Cancel)
            {
                Missions = MissionColumnTreeData.MissionColumnTree();
                this.ActivitiesTV.ItemsSource = Missions;
                CheckTreeViewItems();
                EnableTreeViewItems();
                selectAddedValue(dialog.Mission, dialog.Column);
            }
            userSubDlgLock = dbSubDlgLockCheckPoint.IsLocked;
        }

        /// <summary>
        /// Returns the check point lock while a check point dialog left it held; otherwise the base
        /// lock.
        /// </summary>
        public override DBLock GetDBLock()
        {
            if (userSubDlgLock)
                return dbSubDlgLockCheckPoint;
            else
                return base.GetDBLock();
        }

        /// <summary>
        /// Matches the mission by MissionId as a string and user-defined columns by name. It
        /// expands that mission and selects every matching column.
        /// </summary>
        private void selectAddedValue(string missionId, string columnName)
        {
            foreach (MissionColumnTreeData.Mission mission in Missions)
            {
                if (mission.MissionId.ToString().Equals(missionId))
                {
                    mission.IsExpanded = true;
                    foreach (Column column in mission.Columns)
                    {
                        if (column.IsUserDefined && column.Name.Equals(columnName))
                        {
                            column.IsSelected = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Needs the same authority as creating. The dialog gets whichever lock GetDBLock currently
        /// returns, and it opens only for user-defined columns of non-company missions. The lock
        /// state is recorded only when the dialog was shown.
        /// </summary>
        private void btnChangeDeleteCheckPoint_Click(object sender, RoutedEventArgs e)
        {
            if (App.HasAuthority(AuthorityItemEnum.CreateUpdateDeleteNewCheckListColumn) == false)
            {
                Message.Error("Behörighet saknas för att ändra/ta bort kolumn.");
                return;
            }

            if (this.ActivitiesTV.SelectedValue != null && this.ActivitiesTV.SelectedValue is MissionColumnTreeData.Column)
            {
                MissionColumnTreeData.Column column = this.ActivitiesTV.SelectedValue as MissionColumnTreeData.Column;

                if (_containerMuc.QuerySaveYesCancel().IsCanceled)
                    return;

                Guid? activityId = column.ActivityId;

                CheckPointDefDialog dialog = new CheckPointDefDialog(true, activityId, this.GetDBLock());
                if (column.Mission != null && column.IsUserDefined && !column.Mission.IsCompanyInfo)
                {
                    dialog.ActivityId = column.ActivityId.Value;
                    dialog.MissionId = column.Mission.MissionId;
                    if (dialog.ShowDialog(this) != DialogResult.Cancel)
                    {
                        Missions = MissionColumnTreeData.MissionColumnTree();
                        this.ActivitiesTV.ItemsSource = Missions;
                        this.GetPLBase().RefreshSelected(); // used to reset treeview
                        selectAddedValue(dialog.Mission, dialog.Column);
                    }
                    userSubDlgLock = dbSubDlgLockCheckPoint.IsLocked;
                }
            }
        }
        /// <summary>
        /// Scrolls the tree item that raised Selected into view.
        /// </summary>
        private void ActivitiesTV_Selected(object sender, RoutedEventArgs e)
        {
            TreeViewItem item = sender as TreeViewItem;
            item.BringIntoView();
        }
        /// <summary>
        /// Releases the form's lock through the base HandleUnlock.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            HandleUnlock();
        }
        #endregion

        /// <summary>
        /// Forwards to the shared handler only while Space is held down, so these state-change
        /// events act for keyboard toggles only.
        /// </summary>
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.Space))
            {
                Handle_TreeViewCheckBoxCheckedOrUnChecked(sender, e);
            }
       
        }

        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {

            if (Keyboard.IsKeyDown(Key.Space))
            {
                Handle_TreeViewCheckBoxCheckedOrUnChecked(sender, e);
            }
       

        }

    }
}
