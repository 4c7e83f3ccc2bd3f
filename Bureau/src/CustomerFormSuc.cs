/*
 * Drives a customer editing form: it replays queued data-change notifications, opens lookup
 * dialogs, and keeps a file system watcher bound while the control is loaded. It derives which
 * applications a customer uses from mission check boxes and picks the standard accounting and
 * salaries application. It also rebuilds a folder tree of the customer's document directories. The
 * methods share form state: the queued events list, the watcher-bound flag, the loaded-once flag
 * and the re-entry guard of the document tab. Loaded and Unloaded pair up to attach and detach the
 * watcher handlers, and the document tab rebuild briefly detaches and reattaches them too.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Util.Diagnostics;
using WPFUtil.DBFieldSupport;
using WPFUtil.Events;
using Bureau.UserControls;
using BureauServer.BusinessObjects;
using WPFUtil.Cursor;
using System.Windows.Controls;
using WPFUtil.WindowSupport;
using Util.IO;
using System.IO;

namespace Bureau
{
	public partial class CustomerFormSuc : FormSucBase, INoteUserControlContainer, IDragDropSupport
	{


        /// <summary>
        /// Replays queued data-change events in queue order and picks the action by the affected
        /// type. Program users reload both responsible-person combos, categories and lines of trade
        /// refresh their combo sources, notes reload the notes tab, and customers refresh the
        /// selected customer. Loaded calls it only on the second and later loads.
        /// </summary>
        private void HandlePendingDataAffectedEvents()
        {
            // Caps the customer refresh at once per batch. For example, three queued Customer
            // events cause a single RefreshSelected call.
            bool isHandled = false;
              // A null list means nothing is queued, so the method does nothing.
              if (pendingDataAffectedEvents != null)
            {
                foreach (DataAffectedEventArgs e in pendingDataAffectedEvents)
                {
                    // The test uses exact type equality, so an event that names a derived type
                    // matches none of the branches.
                    if (e.AffectedDataType == typeof(BureauServer.BusinessObjects.ProgramUser))
                    {
                        ReadCustomerRespFromDatabase();
                    }
                    else
                    if (e.AffectedDataType == typeof(BureauServer.BusinessObjects.CustomerCategory))
                    {
                        CustomerCategory.RefreshItemsSource();
                    }
                    else
                    if (e.AffectedDataType == typeof(BureauServer.BusinessObjects.LineOfTrade))
                    {
                        LineOfTrade.RefreshItemsSource();
                    }
                    else
                    if (e.AffectedDataType == typeof(BureauServer.BusinessObjects.Note))
                    {
                        // A note change reloads the notes only while the notes tab is selected,
                        // and then reselects the affected note by its id.
                        if (CustNotesTabItemIsSelected)
                        {
                            InitNotesTab(e.AffectedDataId);
                        }
                    }
                    else
                        if (e.AffectedDataType == typeof(BureauServer.BusinessObjects.CustomerPerson))
                    {
                    }
                    else
                        if (e.AffectedDataType == typeof(BureauServer.BusinessObjects.Customer))
                    {
                        // Events of the AppDataAffectedEventArgs type never trigger the customer
                        // refresh. Only other Customer events do, and only the first one in the
                        // batch.
                        if (!(e is AppDataAffectedEventArgs) && !isHandled)
                        {
                            plCustomer.RefreshSelected();
                            isHandled = true;
                        }
                    }
                }
                // Clearing the queue after the loop stops the next load from replaying the same
                // events.
                pendingDataAffectedEvents = null;
            }

        }
        /// <summary>
        /// Resets the shared program-user cache first so that the next fetch reads fresh data. The
        /// same list instance then becomes the items source of both the form's responsible combo
        /// and the missions control's user combo.
        /// </summary>
        private void ReadCustomerRespFromDatabase()
        {
            // Without this reset, GetCachedListOfProgramUsers would return the earlier cached
            // list, and the combos would miss the changes.
            CustomerListSuc.ResetCachedListOfProgramUsers();

            ListOfProgramUsers list = Bureau.CustomerListSuc.GetCachedListOfProgramUsers();
            ((DBFieldComboBox)CustomerResp).SetItemsSource(list);
            ((DBFieldComboBox)customerMissionsUC.skdProgramUser).SetItemsSource(list);


        }
     
        /// <summary>
        /// Opens the line-of-trade lookup dialog, unless PLQueryChange_Fix returns false, in which
        /// case nothing happens. After the dialog closes, the combo source is refreshed at once.
        /// </summary>
        private void lineOfTrade_ComboDialogClick(object sender, RoutedEventArgs e)
        {
            if (!pLRecalcableHelper.PLQueryChange_Fix(sender, e))
            {
                return;
            }

            // The dialog's result is a Guid only when an item was chosen. Any other value leaves
            // the current selection as it is.
            object obj = ApplicationMainWindow.OpenLineOfTradeDialog();
            LineOfTrade.RefreshItemsSource();
            // The combo was refreshed just above, so the queued LineOfTrade event is dropped to
            // avoid a second refresh on the next load.
            RemoveDataAffectedEvent(typeof(BureauServer.BusinessObjects.LineOfTrade));
            if (obj is Guid)
            {
                LineOfTrade.SelectedValue = obj;
            }
        }

        /// <summary>
        /// Same flow as the line-of-trade handler, applied to customer categories: guard, dialog,
        /// refresh, drop the queued event, then select the returned Guid.
        /// </summary>
        private void customerCategory_ComboDialogClick(object sender, RoutedEventArgs e)
        {
            if (!pLRecalcableHelper.PLQueryChange_Fix(sender, e))
            {
                return;
            }

            object obj = ApplicationMainWindow.OpenCustomerCategoryDialog();
            CustomerCategory.RefreshItemsSource();
            RemoveDataAffectedEvent(typeof(BureauServer.BusinessObjects.CustomerCategory));
            if (obj is Guid)
            {
                CustomerCategory.SelectedValue = obj;
            }
        }

        /// <summary>
        /// Reacts to property changes on the bureau settings by the property's name. Names that are
        /// not handled fall through to the default case and are ignored.
        /// </summary>
        private void HandleBureau_PropertyChangedEvent(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // Re-raises the same property name on each application info and mission info of
                // the selected customer, so that their bindings re-evaluate. Without a selected
                // customer, nothing is done.
                case "NoParticipantCheck":
                    if (plCustomer.Selected == null) return;
                    foreach (BureauServer.BusinessObjects.CustomerApplicationSelections.CustomerApplicationInfo customerApplicationInfo in plCustomer.Selected.ApplicationSelections.Applications)
                    {
                        customerApplicationInfo.OnPropertyChanged(e.PropertyName);
                    }
                    foreach (BureauServer.BusinessObjects.CustomerMissionSelections.CustomerMissionInfo customerMissionInfo in plCustomer.Selected.MissionSelections.MissionInfoList)
                    {
                        customerMissionInfo.OnPropertyChanged(e.PropertyName);
                    }
                    break;
                // Either of these two settings can change whether the integration check boxes may
                // be enabled, so both are re-evaluated.
                case "DatabaseNameTime":
                case "CompanyPathAdmin":
                    HandleIntegrationCheckBoxes();
                    break;
                default:

                    break;
            }

        }

        /// <summary>
        /// Asks the session's bureau object, passing the session itself, whether admin integration
        /// is enabled.
        /// </summary>
        private bool IntegrationAdminIsEnabled()
        {
            return App.CurrentSession.Bureau.IntegrationAdminIsEnabled(App.CurrentSession);
        }
        /// <summary>
        /// Same query as the admin check, for time integration.
        /// </summary>
        private bool IntegrationTimeIsEnabled()
        {
            return App.CurrentSession.Bureau.IntegrationTimeIsEnabled(App.CurrentSession);
        }


        #region IDragDropSupport Members

        /// <summary>
        /// Gives the drag-drop machinery this form's field-support helper. Loaded shares this same
        /// helper with the missions control.
        /// </summary>
        public DBFieldSupportHelper GetDBFieldSupportHelper()
        {
            return dBFieldSupportHelper;
        }

		#endregion

		/// <summary>
		/// Runs on every load of the control. The _isLoadedCalled flag separates the first load
		/// from later ones. Any exception is shown through ExceptionAlert and then thrown again.
		/// </summary>
		private void CustomerFormSuc_Loaded(object sender, RoutedEventArgs e)
		{
            try
            {
                int i = Trace.PerformanceTestStart("CustomerFormSuc_Loaded()");

                // Returns before any setup when the application is not running.
                if (!App.IsRunning) return;
                // The missions control must use the form's helper before anything binds through
                // it.
                this.customerMissionsUC.dBFieldSupportHelper = this.dBFieldSupportHelper;

                HandleIntegrationCheckBoxes();
                HandleStandardApplicationRadioButtons();


                // Queued events are replayed only on later loads. On the first load,
                // _isLoadedCalled is still false.
                if (_isLoadedCalled)
                {

                    HandlePendingDataAffectedEvents();
                }

                // Caps both vote fields at six characters.
                VotesA.MaxLength = 6;
                VotesB.MaxLength = 6;

                // Raises the recalc routed event through the helper, using this form as the
                // sender.
                pLRecalcableHelper.PLRecalc_Raise_Fix(sender, new RoutedEventArgs());
                filesGrid.InitListBox();
                // The flag stops a second subscription when the control is loaded again. Unloaded
                // clears the flag when it detaches the handlers.
                if (!fileSystemWatcherBound)
                {

                    fileSystemWatcher.Created += new FileSystemEventHandler(HandleFileSystemWatcher_CreatedDeleted);
                    fileSystemWatcher.Deleted += new FileSystemEventHandler(HandleFileSystemWatcher_CreatedDeleted);
                    fileSystemWatcher.Renamed += new RenamedEventHandler(HandleFileSystemWatcher_Renamed);
                    fileSystemWatcherBound = true;
                }
                // Only on the first load: select the basic info tab and start the user-field data,
                // bound through the "Selected" path.
                if (!_isLoadedCalled)
                {
                    this.custBasicInfoTabItem.IsSelected = true;
                    this.userFieldsUserControl.InitUserFieldData(App.CurrentSession.CustomerUserFieldDefinitionHandler, "Selected");
                }

                // Sets up the column display of the three lookup combos, each with its own key
                // string.
                CustomerResp.ColumnUtil.Init(CustomerResp, "PUCD", null);
                GroupParentCustomer.ColumnUtil.Init(GroupParentCustomer, "CCD", null);
                MotherOrgNo.ColumnUtil.Init(MotherOrgNo, "MCCD", null);

                Trace.PerformanceTestStop(i);
                // The document tab can be used only while the customer data is valid.
                custDocumentTabItem.IsEnabled = plCustomer.IsValidData;

                // The flag is set last, so the checks above still see false during the first load.
                _isLoadedCalled = true;

            }
            catch (Exception ex)
            {
                Util.Diagnostics.Debug.ExceptionAlert(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Stops the watcher from raising events and detaches its three handlers. Removing a newly
        /// built delegate works because delegates compare equal when their target and method match.
        /// </summary>
        private void CustomerFormSuc_Unloaded(object sender, RoutedEventArgs e)
        {
            if (fileSystemWatcherBound)
            {
                fileSystemWatcher.EnableRaisingEvents = false;
                fileSystemWatcher.Created -= new FileSystemEventHandler(HandleFileSystemWatcher_CreatedDeleted);
                fileSystemWatcher.Deleted -= new FileSystemEventHandler(HandleFileSystemWatcher_CreatedDeleted);
                fileSystemWatcher.Renamed -= new RenamedEventHandler(HandleFileSystemWatcher_Renamed);
                fileSystemWatcherBound = false;
            }
        }


		private void HandleIntegrationCheckBoxes()
		{
			this.UpdateAdminCheckBox.IsEnabled = IntegrationAdminIsEnabled();
            this.UpdateTidCheckBox.IsEnabled = IntegrationTimeIsEnabled();
        }

		/// <summary>
		/// Maps a mission check box name to its MissionEnum value and then runs the mission
		/// overload. A name that matches no case leaves the value at zero, and the overload is
		/// still called with it.
		/// </summary>
		private void HandleApplicationCheckBoxes(string missionCheckBoxName)
		{
			if(plCustomer != null && plCustomer.Selected != null)
			{
				MissionEnum mission = 0;
				switch(missionCheckBoxName)
				{
				case "accountingHasMission":
					mission = MissionEnum.Accounting;
					break;
				case "salariesHasMission":
					mission = MissionEnum.Salaries;
					break;
				case "annualAccountingHasMission":
					mission = MissionEnum.AnnualAccounting;
					break;
				case "corpGroupAccountingHasMission":
					mission = MissionEnum.CorpGroupAccounting;
					break;
				case "auditingHasMission":
					mission = MissionEnum.Auditing;
					break;
				case "incomeTaxesHasMission":
					mission = MissionEnum.IncomeTaxes;
					break;
				}
				HandleApplicationCheckBoxes(mission);
			}
		}


		/// <summary>
		/// Called when a mission is turned on. It turns on the applications that serve that
		/// mission, but only inside groups where no application is in use yet. Admin, Compact,
		/// Bravarel and Firma form the accounting group, and Lon600 and LonSpecial form the
		/// salaries group. Bokslut, Koncern, Revision, Skatt, Anlaggning and Analys are OR-ed in,
		/// so this method never turns them off. Nothing happens without a selected customer.
		/// </summary>
		public void HandleApplicationCheckBoxes(MissionEnum mission)
		{
			if(plCustomer != null && plCustomer.Selected != null)
			{
                // The path settings answer whether each application is installed, and that gates
                // the first try in both groups.
                Bureau.Settings.PathSettings settings = new Bureau.Settings.PathSettings();
				// This group is left alone when any of its applications is already used, so the
				// user's earlier choices survive.
				if(plCustomer.Selected.ApplicationSelections.Applications[ApplEnum.Admin].UsesApplication
					== false && plCustomer.Selected.ApplicationSelections.Applications[ApplEnum.Compact].UsesApplication
					== false && plCustomer.Selected.ApplicationSelections.Applications[ApplEnum.Bravarel].UsesApplication
                    == false && plCustomer.Selected.ApplicationSelections.Applications[ApplEnum.Firma].UsesApplication
                    == false)
				{
                    // First try: an application counts as used only if it serves the mission and
                    // is installed. For example, with mission Accounting, if only Bravarel is
                    // installed and serves it, only Bravarel becomes used.
                    plCustomer.Selected.ApplicationSelections.Applications[ApplEnum.Admin].UsesApplication
                        = plCustomer.Selected.ApplicationSelections.Applications[ApplEnum.Admin].IsMissionApp(mission)
                        && settings.IsApplicationInstalled(ApplEnum.Admin);
                    plCustomer.Selected.ApplicationSelections.Applications[ApplEnum.Bravarel].UsesApplication
                        = plCustomer.Selected.ApplicationSelections.Applications[ApplEnum.Bravarel].IsMissionApp(mission)
                        && settings.IsApplicationInstalled(ApplEnum.Bravarel);
                    plCustomer.Selected.ApplicationSelections.Applications[ApplEnum.Compact].UsesApplication
						= plCustomer.Selected.ApplicationSelections.Applications[ApplEnum.Compact].IsMissionApp(mission)
                        && settings.IsApplicationInstalled(ApplEnum.Compact);
                    plCustomer.Selected.ApplicationSelections.Applications[ApplEnum.Firma].UsesApplication
                        = plCustomer.Selected.ApplicationSelections.Applications[ApplEnum.Firma].IsMissionApp(mission)
                        && settings.IsApplicationInstalled(ApplEnum.Firma);

                    // If no installed application qualified, Admin is still marked from the
                    // mission alone, without the installation check. Then, if Admin serves the
                    // mission, the group is not left empty.
                    if (plCustomer.Selected.ApplicationSelections.Applications[ApplEnum.Admin].UsesApplication == false
						&& plCustomer.Selected.ApplicationSelections.Applications[ApplEnum.Compact].UsesApplication == false
                        && plCustomer.Selected.ApplicationSelections.Applications[ApplEnum.Bravarel].UsesApplication == false
                        && plCustomer.Selected.ApplicationSelections.Applications[ApplEnum.Firma].UsesApplication == false)
					{
                        plCustomer.Selected.ApplicationSelections.Applications[ApplEnum.Admin].UsesApplication
                            = plCustomer.Selected.ApplicationSelections.Applications[ApplEnum.Admin].IsMissionApp(mission);
                    }
					// Priority for the standard application is Admin, then Bravarel, then CompactA,
					// then Ekonomisystem. If none is used, StandardAccountingApplication is left
					// unchanged.
					if (plCustomer.Selected.ApplicationSelections.Applications[ApplEnum.Admin].UsesApplication)
					{
                        plCustomer.Selected.StandardAccountingApplication = ApplEnum.Admin;
					}
                    else if (plCustomer.Selected.ApplicationSelections.Applications[ApplEnum.Bravarel].UsesApplication)
                    {
                        plCustomer.Selected.StandardAccountingApplication = ApplEnum.Bravarel;
                    }
					else if (plCustomer.Selected.ApplicationSelections.Applications[ApplEnum.Compact].UsesApplication)
					{
                        plCustomer.Selected.StandardAccountingApplication = ApplEnum.Compact;
                    }
                    else if (plCustomer.Selected.ApplicationSelections.Applications[ApplEnum.Firma].UsesApplication)
                    {
                        plCustomer.Selected.StandardAccountingApplication = ApplEnum.Firma;
                    }
				}
				// The salaries group follows the same pattern: it is left alone when either
				// salaries application is already used.
				if(plCustomer.Selected.ApplicationSelections.Applications[ApplEnum.Lon600].UsesApplication
					== false && plCustomer.Selected.ApplicationSelections.Applications[ApplEnum.LonSpecial].UsesApplication
					== false)
				{
					// Each salaries application is turned on only if it serves the mission and is
					// installed.
					plCustomer.Selected.ApplicationSelections.Applications[ApplEnum.Lon600].UsesApplication
						= plCustomer.Selected.ApplicationSelections.Applications[ApplEnum.Lon600].IsMissionApp(mission)
                        && settings.IsApplicationInstalled(ApplEnum.Lon600);

                    plCustomer.Selected.ApplicationSelections.Applications[ApplEnum.LonSpecial].UsesApplication
                        = plCustomer.Selected.ApplicationSelections.Applications[ApplEnum.LonSpecial].IsMissionApp(mission)
                        && settings.IsApplicationInstalled(ApplEnum.LonSpecial);

                    // If neither is installed, Lon600 is marked from the mission alone, just as
                    // Admin is for accounting.
                    if (plCustomer.Selected.ApplicationSelections.Applications[ApplEnum.Lon600].UsesApplication == false
						&& plCustomer.Selected.ApplicationSelections.Applications[ApplEnum.LonSpecial].UsesApplication == false)
					{
                        plCustomer.Selected.ApplicationSelections.Applications[ApplEnum.Lon600].UsesApplication
							= plCustomer.Selected.ApplicationSelections.Applications[ApplEnum.Lon600].IsMissionApp(mission);
                    }
                    // Lon600 takes priority over LonSpecial as the standard salaries application.
                    // If neither is used, the standard is left unchanged.
                    if (plCustomer.Selected.ApplicationSelections.Applications[ApplEnum.Lon600].UsesApplication)
					{
                        plCustomer.Selected.StandardSalariesApplication = ApplEnum.Lon600;
					}
                    else if (plCustomer.Selected.ApplicationSelections.Applications[ApplEnum.LonSpecial].UsesApplication)
                    {
                        plCustomer.Selected.StandardSalariesApplication = ApplEnum.LonSpecial;
                    }
                }
                // These applications are additive: one that is already used stays used, and a
                // mission can only turn them on.
                plCustomer.Selected.ApplicationSelections.Applications[ApplEnum.Bokslut].UsesApplication = plCustomer.Selected.ApplicationSelections.Applications[ApplEnum.Bokslut].UsesApplication || plCustomer.Selected.ApplicationSelections.Applications[ApplEnum.Bokslut].IsMissionApp(mission);

                plCustomer.Selected.ApplicationSelections.Applications[ApplEnum.Koncern].UsesApplication = plCustomer.Selected.ApplicationSelections.Applications[ApplEnum.Koncern].UsesApplication || plCustomer.Selected.ApplicationSelections.Applications[ApplEnum.Koncern].IsMissionApp(mission);

				plCustomer.Selected.ApplicationSelections.Applications[ApplEnum.Revision].UsesApplication = plCustomer.Selected.ApplicationSelections.Applications[ApplEnum.Revision].UsesApplication || plCustomer.Selected.ApplicationSelections.Applications[ApplEnum.Revision].IsMissionApp(mission);
				plCustomer.Selected.ApplicationSelections.Applications[ApplEnum.Skatt].UsesApplication = plCustomer.Selected.ApplicationSelections.Applications[ApplEnum.Skatt].UsesApplication || plCustomer.Selected.ApplicationSelections.Applications[ApplEnum.Skatt].IsMissionApp(mission);

				plCustomer.Selected.ApplicationSelections.Applications[ApplEnum.Anlaggning].UsesApplication = plCustomer.Selected.ApplicationSelections.Applications[ApplEnum.Anlaggning].UsesApplication || plCustomer.Selected.ApplicationSelections.Applications[ApplEnum.Anlaggning].IsMissionApp(mission);
                plCustomer.Selected.ApplicationSelections.Applications[ApplEnum.Analys].UsesApplication = plCustomer.Selected.ApplicationSelections.Applications[ApplEnum.Analys].UsesApplication || plCustomer.Selected.ApplicationSelections.Applications[ApplEnum.Analys].IsMissionApp(mission);

			}
		}
		/// <summary>
		/// Called with the check box's new state, and only the unchecked case does anything. It
		/// turns off every application tied to that mission and, for accounting and salaries,
		/// resets the standard application to Unknown. For example, unchecking salariesHasMission
		/// turns off Lon600 and LonSpecial and sets StandardSalariesApplication to Unknown.
		/// </summary>
		private void HandleApplicationCheckBoxes(string missionCheckBoxName, bool isChecked)
		{
			if(isChecked)
			{
				return;
			}

			if(plCustomer != null && plCustomer.Selected != null)
			{
				// The value minus one, cast to ApplEnum, marks an unused slot. A name that matches
				// no case leaves all five slots unused, so nothing changes.
				ApplEnum where = (ApplEnum)(-1),
					where1 = (ApplEnum)(-1),
					where2 = (ApplEnum)(-1),
                    where3 = (ApplEnum)(-1),
                    where4 = (ApplEnum)(-1);

				switch(missionCheckBoxName)
				{
				case "accountingHasMission":
					where = ApplEnum.Admin;
					where1 = ApplEnum.Compact;
                    where2 = ApplEnum.Bravarel;
                    where3 = ApplEnum.Firma;
                    where4 = (ApplEnum)(-1);
                    plCustomer.Selected.StandardAccountingApplication = ApplEnum.Unknown;
					break;
				case "salariesHasMission":
					where = ApplEnum.Lon600;
					where1 = ApplEnum.LonSpecial;
                    where2 = (ApplEnum)(-1);
                    where3 = (ApplEnum)(-1);
                    where4 = (ApplEnum)(-1);
                    plCustomer.Selected.StandardSalariesApplication = ApplEnum.Unknown;
					break;
				case "annualAccountingHasMission":
					where = ApplEnum.Bokslut;
                    where1 = (ApplEnum)(-1);
                    where2 = (ApplEnum)(-1);
                    where3 = (ApplEnum)(-1);
                    where4 = (ApplEnum)(-1);
                    break;
				case "corpGroupAccountingHasMission":
					where = ApplEnum.Koncern;
                    where1 = (ApplEnum)(-1);
                    where2 = (ApplEnum)(-1);
                    where3 = (ApplEnum)(-1);
                    where4 = (ApplEnum)(-1);
                    break;
				case "auditingHasMission":
					where = ApplEnum.Revision;
                    where1 = (ApplEnum)(-1);
                    where2 = (ApplEnum)(-1);
                    where3 = (ApplEnum)(-1);
                    where4 = (ApplEnum)(-1);
                    break;
				case "incomeTaxesHasMission":
					where = ApplEnum.Skatt;
					where1 = (ApplEnum)(-1);
                    where2 = (ApplEnum)(-1);
                    where3 = (ApplEnum)(-1);
                    where4 = (ApplEnum)(-1);
                    break;
				}
				// Each slot that holds a real application is turned off. Slots still holding minus
				// one are skipped, so no lookup is made with the marker value.
				if(where != (ApplEnum)(-1))
				{
					plCustomer.Selected.ApplicationSelections.Applications[where].UsesApplication = false;
				}
				if(where1 != (ApplEnum)(-1))
				{
					plCustomer.Selected.ApplicationSelections.Applications[where1].UsesApplication = false;
				}
                if (where2 != (ApplEnum)(-1))
                {
                    plCustomer.Selected.ApplicationSelections.Applications[where2].UsesApplication = false;
                }
                if (where3 != (ApplEnum)(-1))
                {
                    plCustomer.Selected.ApplicationSelections.Applications[where3].UsesApplication = false;
                }
                if (where4 != (ApplEnum)(-1))
                {
                    plCustomer.Selected.ApplicationSelections.Applications[where4].UsesApplication = false;
                }
            }
		}

		/// <summary>
		/// Lets the customer object settle its standard application first, and then enables each
		/// radio button only for an application the customer uses. Returns early when there is no
		/// customer or no application selections.
		/// </summary>
		private void HandleStandardApplicationRadioButtons()
		{
			if(plCustomer == null || plCustomer.Selected == null || plCustomer.Selected.ApplicationSelections == null)
			{
				return;
			}
			Customer customer = plCustomer.Selected;
			CustomerApplicationSelections apps = customer.ApplicationSelections;
			customer.SetStandardApplication();
            rbAdmin.IsEnabled = apps.Applications[ApplEnum.Admin].UsesApplication;
            rbBravarel.IsEnabled = apps.Applications[ApplEnum.Bravarel].UsesApplication;
            rbCompact.IsEnabled = apps.Applications[ApplEnum.Compact].UsesApplication;
            rbFirma.IsEnabled = apps.Applications[ApplEnum.Firma].UsesApplication;
            rbLon600.IsEnabled = apps.Applications[ApplEnum.Lon600].UsesApplication;
            rbLonSpecial.IsEnabled = apps.Applications[ApplEnum.LonSpecial].UsesApplication;
		}

		/// <summary>
		/// Keeps the id of the note selected in the grid, if any, so that the note can be selected
		/// again after the reload.
		/// </summary>
		private void InitNotesTab()
		{
			Guid? noteId=null;
			if ((this.noteUC != null) && (this.noteUC.NoteDataGrid != null)
				&& (this.noteUC.NoteDataGrid.SelectedItem is BureauServer.BusinessObjects.Note))
			{
				noteId = (this.noteUC.NoteDataGrid.SelectedItem as BureauServer.BusinessObjects.Note).NoteId;
			}
			InitNotesTab(noteId);
		}

		/// <summary>
		/// Reloads the note data, then scans the grid items in order for the given id and selects
		/// its index. If the id is not found or is null, the selection is whatever InitNotesData
		/// left. The save button is hidden afterwards.
		/// </summary>
		private void InitNotesTab(Guid? noteId)
		{
			this.noteUC.InitNotesData();
			if (noteId != null)
			{
				// locate note in datagrid
				int idx=0;
				// The foreach casts each grid item to Note.
				foreach (BureauServer.BusinessObjects.Note notyes in noteUC.NoteDataGrid.Items)
				{
					if (notyes.NoteId.Equals(noteId))
					{
						this.noteUC.NoteDataGrid.SelectedIndex = idx;
						break;
					}
					idx++;
				}
			}
			btnSave.Visibility = Visibility.Hidden;
		}


		/// <summary>
		/// Rebuilds the document tab's folder tree and files grid for the selected customer. The
		/// bStopRec flag blocks re-entry while a rebuild runs, and the finally block always clears
		/// it.
		/// </summary>
		private void InitDocumentTab()
		{
			if (bStopRec == true)
			{
				return;
			}
			bStopRec = true;
            // Cancels any file name edit still open in the grid before the rebuild.
            if (IsInEditFileNameMode)
            {
                filesGrid.CancelEdit();
            }
			try
			{
				using (new WaitCursor())
				{
					int perfStart = Trace.PerformanceTestStart("InitDocumentTab all");
					duringInitDocumentTab = true;
					// With no customer id, or an empty Guid, the method returns before touching
					// the tree. The finally block also clears both flags.
					if (!GetSelectedCustomerId().HasValue || GetSelectedCustomerId().Equals(Guid.Empty))
					{
						bStopRec = false;
						return;
					}
					// Detaches the watcher handlers so that file events raised during the rebuild
					// are not handled against a half-built tree.
					if (fileSystemWatcherBound)
					{
						fileSystemWatcher.Created -= new FileSystemEventHandler(HandleFileSystemWatcher_CreatedDeleted);
						fileSystemWatcher.Deleted -= new FileSystemEventHandler(HandleFileSystemWatcher_CreatedDeleted);
						fileSystemWatcher.Renamed -= new RenamedEventHandler(HandleFileSystemWatcher_Renamed);
						fileSystemWatcherBound = false;
					}

					// Records the selected folder's path before the tree is cleared, so that the
					// same folder can be selected again at the end.
					string selectedFolderFullPath = String.Empty;
					if (foldersTree.SelectedItem is System.Windows.Controls.TreeViewItem)
					{
						System.Windows.Controls.TreeViewItem oldSelectedItem = foldersTree.SelectedItem as System.Windows.Controls.TreeViewItem;
						if (oldSelectedItem.Tag is DirectoryTreeInfo)
						{
							selectedFolderFullPath = (oldSelectedItem.Tag as DirectoryTreeInfo).FullPath;
						}
					}


					int perfLabel_RkCp = Trace.PerformanceTestStart("GetRekoCheckPointList");
					// Loads the customer's checkpoint list through the server layer, keyed by
					// customer id.
					this.RekoCheckPoints = this.plCustomer.ServerBLL.CheckPoints.GetRekoCheckPointList(this.plCustomer.Selected.CustomerId);
					Trace.PerformanceTestStop(perfLabel_RkCp);

					string customerDirectoryFullPath = App.CurrentSession.DataDirectoryInfo.GetCustomerDirectory(this.plCustomer.Selected.CustomerNo);
					foldersTree.Items.Clear();
					this.CurrentFolder.Content = String.Empty;
					// The tree is filled only when the customer directory exists. Otherwise the
					// tree and the folder label stay empty.
					if (Directory.Exists(customerDirectoryFullPath))
					{
						#region reko
						string customerBureauDirectory = Path.Combine(App.CurrentSession.DataDirectoryInfo.BureauDataDirectory, this.plCustomer.Selected.CustomerNo);
						// The current-year folders are created only when the session uses a server
						// database.
						if (App.CurrentSession.ServerDatabase)
						{
							int perfLabel_Yeary = Trace.PerformanceTestStart("CreateRekoCurrentYearMapsIfNotExists");
							App.CurrentSession.DataDirectoryInfo.CreateRekoCurrentYearMapsIfNotExists(this.plCustomer.Selected, customerBureauDirectory);
							Trace.PerformanceTestStop(perfLabel_Yeary);
						}

						int perfLabel_yearMap_loop = Trace.PerformanceTestStart("UpdateRekoYearMap-loop");
						// Lists the subdirectories of the customer's folder under the bureau data
						// directory, not customerDirectoryFullPath.
						string[] allSubDirectories = Directory.GetDirectories(customerBureauDirectory);
						List<String> rekoYearDirectories = new List<string>();
						List<String> otherSortedDir = new List<string>();
						foreach (string dir in allSubDirectories)
						{
							FileInfo fi = new FileInfo(dir);
							bool needUpdateYearMap = false;

							// Only directories that IsCustomerRekoDirectory accepts are kept. Its
							// out flag asks for the year map to be updated.
							if (App.CurrentSession.DataDirectoryInfo.IsCustomerRekoDirectory(dir, this.plCustomer.Selected.CustomerNo, out needUpdateYearMap))
							{
								// The length test keeps Substring(0, 6) in range, since the name
								// needs at least six characters. A name that starts with "Årsakt"
								// joins the year list. A shorter name, or one with another prefix,
								// joins the other list. The comparison is ordinal and
								// case-sensitive.
								if (fi.Name != null && fi.Name.Length > 5 && fi.Name.Substring(0, 6).Equals("Årsakt"))
								{
									rekoYearDirectories.Add(dir);
								}
								else
								{
									otherSortedDir.Add(dir);
								}
								if (needUpdateYearMap)
								{
									App.CurrentSession.DataDirectoryInfo.UpdateRekoYearMap(this.plCustomer.Selected, dir, this.plCustomer.Selected.CustomerNo);
								}
							}
						}
						Trace.PerformanceTestStop(perfLabel_yearMap_loop);

						#endregion
						int perfLabel_folUC_loop = Trace.PerformanceTestStart("Dokument+kalk-mapp-loop");
						string docCustDir = App.CurrentSession.DataDirectoryInfo.GetCustomerDocumentDirectory(this.plCustomer.Selected.CustomerNo);
						if (Directory.Exists(docCustDir))
						{
							// The document folder goes at the front of the list.
							otherSortedDir.Insert(0, docCustDir);
						}
						string kalkCustDir = App.CurrentSession.DataDirectoryInfo.GetCustomerCalcDirectory(this.plCustomer.Selected.CustomerNo);
						if (Directory.Exists(kalkCustDir))
						{
							// Index 1 puts the calc folder right after the document folder when
							// both exist. If the document folder is missing, the calc folder still
							// lands at index 1 whenever the list already holds an item; with an
							// empty list, it is inserted at index 0.
							otherSortedDir.Insert(Math.Min(1, otherSortedDir.Count), kalkCustDir);
						}
						foreach (string dir in otherSortedDir)
						{
							AddDirectoryItem(foldersTree.Items, dir);
						}
					
						// Year folders come after all other folders, in the reverse of their
						// enumeration order.
						rekoYearDirectories.Reverse();
						foreach (string dir in rekoYearDirectories)
						{
							AddDirectoryItem(foldersTree.Items, dir);
						}

						// The label shows the part of the path returned for the customer
						// directory.
						this.CurrentFolder.Content = App.CurrentSession.DataDirectoryInfo.GetCustomerDocumentShowPart(this.plCustomer.Selected.CustomerNo, customerDirectoryFullPath);
						Trace.PerformanceTestStop(perfLabel_folUC_loop);
					}

					int perfLabel_docUC_loop = Trace.PerformanceTestStart("Dokument-grid");
					// Setting the source to null and then back to the cleared collection makes the
					// grid rebind. A failure here is shown but does not stop the rebuild.
					try
					{
						this.files.Clear();
						this.filesGrid.ItemsSource = null;
						this.filesGrid.ItemsSource = files;
					}
					catch (Exception ex)
					{
						Util.Diagnostics.Debug.ExceptionAlert(ex);
					}

					try
					{
						// Selects the folder recorded earlier. If it cannot be found, the first
						// top-level item is selected instead, when it is a TreeViewItem.
						if ((!SetSelectedItem(foldersTree.Items, selectedFolderFullPath)) && foldersTree.Items.Count > 0 && foldersTree.Items[0] is System.Windows.Controls.TreeViewItem)
						{
							(foldersTree.Items[0] as System.Windows.Controls.TreeViewItem).IsSelected = true;
						}
					}
					catch (Exception ex)
					{
						Util.Diagnostics.Debug.ExceptionAlert(ex);
					}
					filesGrid.UnselectAll();

					Trace.PerformanceTestStop(perfLabel_docUC_loop);

					this.btnSave.Visibility = Visibility.Hidden;

					Trace.PerformanceTestStop(perfStart);


					// The watcher handlers are attached again only once the tree and grid are
					// rebuilt.
					if (!fileSystemWatcherBound)
					{
						fileSystemWatcher.Created += new FileSystemEventHandler(HandleFileSystemWatcher_CreatedDeleted);
						fileSystemWatcher.Deleted += new FileSystemEventHandler(HandleFileSystemWatcher_CreatedDeleted);
						fileSystemWatcher.Renamed += new RenamedEventHandler(HandleFileSystemWatcher_Renamed);
						fileSystemWatcherBound = true;
					}

					// Each top-level item is cast to TreeViewItem, and the drag-drop handlers are
					// wired through its whole subtree.
					foreach (TreeViewItem dir in foldersTree.Items)
					{
						SetEventsForTreeViewItems(dir);
					}
				}
			}
            catch (Exception ex)
            {
                Util.Diagnostics.Debug.ExceptionAlert(ex);
            }
            finally
			{
				// Runs on normal completion, on early returns and on caught exceptions, so a later
				// call is never blocked.
				this.duringInitDocumentTab = false;
				bStopRec = false;
			}
		}

		/// <summary>
		/// Recursively wires the drag-over, drag-leave and drop handlers, and enables dropping, for
		/// an item and each child already in its Items. Handlers are added without a check, so
		/// calling this twice on the same item subscribes twice. InitDocumentTab calls it only on
		/// items it has just built.
		/// </summary>
		private void SetEventsForTreeViewItems(TreeViewItem tvi)
		{
			if (tvi == null)
			{
				return;
			}

			tvi.PreviewDragOver += new DragEventHandler(FolderItem_DragOver);
			tvi.PreviewDragLeave += new DragEventHandler(FolderItem_DragLeave);

			tvi.Drop += FilesDropInFolder;

			tvi.AllowDrop = true;
			foreach (TreeViewItem dir in tvi.Items)
			{
				SetEventsForTreeViewItems(dir);
			}
		}
	}
}
