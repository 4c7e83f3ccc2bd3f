/*
 * Shows the employee list as a data grid bound to the business object list of a PLProgramUser and
 * keeps the grid and that object in step. The constructor binds the grid and hands over the
 * default column set. The Loaded handler then sets up the column utility with the shared sort
 * order and with callbacks that validate and apply column choices. Data-affected events refresh
 * the list at once while the container is the current one; otherwise the base class handles them,
 * and later loads process the pending ones. Grid selection is written back to the presentation
 * object as a business-object index.
 */
using Bureau.BureauUtil;
using Bureau.UserControls;
using BureauServer.BusinessObjects;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Util;
using Util.DataTypeExtension;
using WPFUtil.DataGrid;
using WPFUtil.DataGridColumnUtil;
using static WPFUtil.DataGridColumnUtil.SelectListColumnsDialog;
using WPFUtil.Events;
using WPFUtil.Message;
using WPFUtil.MucSupport;
using static Util.Diagnostics.Debug;
using static WPFUtil.DataGrid.Columns;
using static WPFUtil.Message.Message;

namespace Bureau
{
	/// <summary>
	/// Anställd lista i Medarbetare
	/// </summary>
	public partial class ProgramUserListSuc : ListSucBase
	{
		#region Mvvm properties

		/// <summary>
		/// Assigned only at the end of the constructor, so it stays null if construction returns
		/// early.
		/// </summary>
		private PLProgramUser _plProgramUser;
		public PLProgramUser plProgramUser
		{
			get { return _plProgramUser; }
		}

		/// <summary>
		/// Used to prompt for saving before the inactive filter changes, and compared with
		/// App.CurrentMuc to decide whether data events refresh immediately.
		/// </summary>
		private ProgramUserMuc _containerMuc;

		/// <summary>
		/// Static, so every instance shares one sort order and it outlives any single list; it is
		/// passed to columnUtil.Init on each load.
		/// </summary>
		private static List<SortDescription> pudgSortDescriptions;
		protected override List<SortDescription> SortDescriptions
		{
			get { return pudgSortDescriptions; }
			set { pudgSortDescriptions = value; }
		}

		#endregion

		/// <summary>
		/// Default column layout; entries with Visible=false start hidden but stay selectable, and
		/// the same list becomes columnUtil.OriginalListFieldEntries.
		/// </summary>
		private List<ListFieldEntry> EmployeeFldList
			= new List<ListFieldEntry>
			{
				new ListFieldEntry { Hdr = "Signatur", Fld = "Signature", PixWidth=60 },
				new ListFieldEntry { Hdr = "Förnamn", Fld = "FirstName", PixWidth=200 },
				new ListFieldEntry { Hdr = "Efternamn", Fld = "LastName", PixWidth=200 },
				new ListFieldEntry { Hdr = "Anställningsnummer", Fld = "EmploymentNo", Visible=false},
				new ListFieldEntry { Hdr = "Personnummer", Fld = "DisplayPersonalNo", PixWidth=100, Visible=false},
				new ListFieldEntry { Hdr = "Behörighet", Fld = "DisplayAccessRights", Visible=false},
				new ListFieldEntry { Hdr = "Roll", Fld = "DisplayRevisionRole", Visible=false},
				new ListFieldEntry { Hdr = "Befattning", Fld = "DisplayPostName", PixWidth=100},
				new ListFieldEntry { Hdr = "Status", Fld = "DisplayProgramUserStatus", PixWidth=60},
				new ListFieldEntry { Hdr = "Telefon", Fld = "PhoneWork", PixWidth=100},
				new ListFieldEntry { Hdr = "Mobiltelefon", Fld = "PhoneMobileWork", PixWidth=100},
				new ListFieldEntry { Hdr = "Telefon hem", Fld = "PhoneHome", PixWidth=100, Visible=false},
				new ListFieldEntry { Hdr = "Mobiltelefon privat", Fld = "PhoneMobileHome", PixWidth=100, Visible=false},
				new ListFieldEntry { Hdr = "E-post", Fld = "EmailWork", PixWidth=200},
				new ListFieldEntry { Hdr = "Medlemskap", Fld = "DisplayInterbranchAssociation", PixWidth=60, Visible=false},
			};

		/// <summary>
		/// False until the first Loaded completes, so pending data events are handled only when the
		/// control is loaded again.
		/// </summary>
		bool isLoadedCalled;

		#region Constructors

		public ProgramUserListSuc(ProgramUserMuc containerMuc, PLProgramUser plProgramUser)
		{
			try
			{
				InitializeComponent();
				// Returning here leaves the grid unbound and _plProgramUser null.
				if (!App.IsRunning || BureauUtil.HelpUtil.IsDuringGenerateHelpIdFile) return; // stop constructing when running C1ODevHelp.IDGenerator.exe
			}
			catch (Exception ex)
			{
				Util.Diagnostics.Debug.ExceptionAlert(ex);
				throw ex;
			}
			try
			{
				_containerMuc = containerMuc;

				// XAML bindings under surroundingElement resolve against this control, for example
				// its plProgramUser property.
				surroundingElement.DataContext = this;

				columnUtil.InitHelper(new BureauUtil.DataGridColumnUtilHelper());

				programUserDataGrid.CanUserAddRows = false;
				programUserDataGrid.SelectionMode = DataGridSelectionMode.Single;

				Add(programUserDataGrid, EmployeeFldList);

				programUserDataGrid.ItemsSource = plProgramUser.BusinessObjectList;

				this.Unloaded += ProgramUserListSuc_Unloaded;

				_plProgramUser = plProgramUser;
			}
			catch (Exception ex)
			{
				Util.Diagnostics.Debug.ExceptionAlert(ex);
				throw ex;
			}
		}
		#endregion

		#region Event handlers

		private void ProgramUserListSuc_Loaded(object sender, System.Windows.RoutedEventArgs e)
		{
			try
			{
				if (!App.IsRunning) return;

				// A first load needs no catch-up because the list was just bound; a repeat load
				// may have missed data events while away.
				if (isLoadedCalled)
				{
					HandlePendingDataAffectedEvents();
				}
				if (programUserDataGrid.SelectedIndex == -1)
				{
					programUserDataGrid.SelectedIndex = 0;
				}

				// The presentation object asks the column utility which columns to display, so
				// column choices affect what it loads.
				plProgramUser.GetListOfColumnsToDisplayHandler
					= new PLBase.GetListOfColumnsToDisplayDelegate
						(columnUtil.GetListOfColumnsToDisplayHandler);

				columnUtil.OriginalListFieldEntries = EmployeeFldList;
				columnUtil.Init(programUserDataGrid, null, "PULS_PUDG", pudgSortDescriptions,
					ValidateSelectedColumnsHandler,
					DataGridColumnsChangedHandler);

				isLoadedCalled = true;
			}
			catch (Exception ex)
			{
				Util.Diagnostics.Debug.ExceptionAlert(ex);
				throw ex;
			}
		}

		/// <summary>
		/// Accepts the choice if any selected entry has field Signature or LastName; choosing only
		/// FirstName and EmailWork, or nothing, shows the error and returns false.
		/// </summary>
		internal bool ValidateSelectedColumnsHandler(IEnumerable<ListFieldEntry> selectedColumns)
		{
			bool SignOrLastNameIsIncluded = false;
			foreach (ListFieldEntry fldEntry in selectedColumns)
			{
				if (fldEntry.Fld.StrEq("Signature") || fldEntry.Fld.StrEq("LastName"))
				{
					SignOrLastNameIsIncluded = true;
				}
			}
			if (!SignOrLastNameIsIncluded)
			{
				Error("Någon av kolumnerna Signatur eller Efternamn måste finnas med i listan över valda kolumner.");
				return false;
			}
			return true;
		}

		/// <summary>
		/// Refreshes the whole list after the column set changes, because the list reads its
		/// columns through the handler set on load.
		/// </summary>
		internal void DataGridColumnsChangedHandler()
		{
			plProgramUser.RefreshAll();
		}
		#endregion

		#region base override functions

		/// <summary>
		/// Only the inactive checkbox prompts for saving; if the user cancels, false blocks the
		/// change, and otherwise the base class decides.
		/// </summary>
		public override bool PLQueryChange(object sender, RoutedEventArgs e)
		{
			// Check if other uncommitted changed DataGrid editing
			// otherwise ask for save or cancel Data editing changes
			if (sender == showInactiveCheckBox)
			{
				if (_plProgramUser != null && _plProgramUser.IsDataModified && _containerMuc != null)
				{
					if (_containerMuc.QuerySave().IsCanceled)
					{
						return false;
					}
				}
			}
			return base.PLQueryChange(sender, e);
		}

		/// <summary>
		/// While the container is current, only application-level events about ProgramUser trigger
		/// a refresh and all other events are ignored; exceptions are reported and not rethrown.
		/// </summary>
		protected override void Handle_DataAffectedEvent(object sender, DataAffectedEventArgs e)
		{
			try
			{
				if (_containerMuc == App.CurrentMuc)
				{
					if (e is AppDataAffectedEventArgs && e.AffectedDataType == typeof(ProgramUser))
					{
						plProgramUser.RefreshAll();
					}
				}
				else
				{
					base.Handle_DataAffectedEvent(sender, e);
				}
			}
			catch (Exception ex)
			{
				Util.Diagnostics.Debug.ExceptionAlert(ex);
			}
		}
		/// <summary>
		/// Refreshes at most once: always unless App.SkipRefresh is set, and then only if a pending
		/// event concerns ProgramUser. With SkipRefresh set and two ProgramUser events pending,
		/// RefreshAll runs once, and the pending list is then cleared.
		/// </summary>
		private void HandlePendingDataAffectedEvents()
		{
			bool Refreshed = false;

			if (!App.SkipRefresh)
			{
				_plProgramUser.RefreshAll();
				Refreshed = true;
			}

			if (pendingDataAffectedEvents != null)
			{
				foreach (DataAffectedEventArgs e in pendingDataAffectedEvents)
				{
					if (e.AffectedDataType == typeof(ProgramUser))
					{
						if (!Refreshed)
						{
							_plProgramUser.RefreshAll();
							Refreshed = true;
						}
					}
				}
				pendingDataAffectedEvents = null;
			}
		}

		public override void ActivateSucWithInfo(ActivateMucInfo activateInfo)
		{
		}

		public override ExtDataGrid ListDataGrid
		{
			get { return programUserDataGrid; }
		}
		#endregion
		#region MVVM, PropertyChanged handling
		/// <summary>
		/// Lets the base class update the list, then shows the row count in the label, for example
		/// "42".
		/// </summary>
		public void HandlePLProgramUser_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			UpdateListboxHandler(sender, e, plProgramUser);
			if (plProgramUser.BusinessObjectList != null) NoOfMedarbetareLabel.Content = plProgramUser.BusinessObjectList.Count.ToString();
		}
		#endregion

		#region GUI handling

		private void ProgramUserDataGrid_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			ListSucDataGrid_PreviewMouseLeftButtonDown(sender, e);
		}

		private void ProgramUserDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Selection changes caused while sort descriptions are being added are ignored, so the
			// stored index is not overwritten by a transient selection.
			if (ExtDataGrid.SkipSelectionChangedDuringSortDescriptionsAdd) return;

			// Stores the index of the selected item within the business object list, not its grid
			// row, which can differ after sorting.
			plProgramUser.EntityListSelectedIndex = plProgramUser.GetBOIndexFromBusinessObject(programUserDataGrid.SelectedItem);
		}
		#endregion

	}
}
