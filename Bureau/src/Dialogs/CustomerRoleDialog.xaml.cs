/*
 * Lets the user pick, for one mission of a customer, the responsible program user and the
 * participants, and choose which other missions get the same staffing. The constructor turns the
 * button name into a mission code, makes a MissionEntry for each visible mission that has a
 * checkbox, and builds the grid columns. FillDialogData clones the customer into workCopy and
 * makes one RoleEntry row per program user, sorted by signature. Responsibility lives only in the
 * dialog's ResponsibleProgramUserId, and each row asks for it through a delegate. OK_Click
 * rebuilds the selected mission in workCopy, copies its common info to the other checked missions,
 * then copies every mission's info back onto Customer and raises change notifications.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

using BureauServer.BusinessObjects;
using WPFUtil.DataGrid;
using Bureau.BureauUtil;
using WPFUtil.Message;
using WPFUtil.Enums;
using WPFUtil.DBFieldSupport;
using Bureau.UserControls;

namespace Bureau.Dialogs
{
	/// <summary>
	/// Interaction logic for CustomerRoleDialog.xaml
	/// </summary>
	public partial class CustomerRoleDialog : WPFUtil.Dialog.Dialog
	{
        //-------------------------------------------------------------
		public class RoleEntry : INotifyPropertyChanged
		{
            /// <summary>
            /// Lets a row ask its owner whether a given program user is the responsible one, so a
            /// single id held by the dialog decides which row is responsible.
            /// </summary>
            public delegate bool IsResponsibleDelegate(Guid programUserId);

            /// <summary>
            /// Every value goes through its property setter, so IsResponsible and IsParticipant
            /// raise PropertyChanged here, though no handler can be attached yet.
            /// </summary>
            public RoleEntry(Guid programUserId, string signature, string firstName, string lastName, System.Guid? onlineUserGuid, Guid? roleId,
                              bool isResponsible, bool isParticipant, IsResponsibleDelegate isResponsibleDelegate)
            {
                ProgramUserId = programUserId;
                Signature = signature;
                FirstName = firstName;
                LastName = lastName;
                RoleId = roleId;
                // This runs before the delegate is stored at the end of the constructor; that
                // works because only the IsResponsible getter calls the delegate.
                IsResponsible = isResponsible;
                IsParticipant = isParticipant;
                OnlineUserGuid = onlineUserGuid;
                this.isResponsibleDelegate = isResponsibleDelegate;
            }

            /// <summary>
            /// Compares field by field and needs a non-null other. IsResponsible on both sides
            /// comes from the delegates, so rows with the same owner agree for the same
            /// ProgramUserId. OnlineUserGuid counts as equal when both are null or both hold the
            /// same value; for example null against a set Guid gives false.
            /// </summary>
            public bool IsEqualData(RoleEntry other)
            {
                if (this.ProgramUserId == other.ProgramUserId &&
                    this.Signature == other.Signature &&
                    this.FirstName == other.FirstName &&
                    this.LastName == other.LastName &&
                    this.RoleId == other.RoleId &&
                    this.IsResponsible == other.IsResponsible &&
                    this.IsParticipant == other.IsParticipant &&
                    ((this.OnlineUserGuid == null) == (other.OnlineUserGuid == null) &&
                     (this.OnlineUserGuid == null || other.OnlineUserGuid == null ||
                      this.OnlineUserGuid.Value == other.OnlineUserGuid.Value)))
                    return true;
                else
                    return false;
            }
            //---
            public event PropertyChangedEventHandler PropertyChanged;

            /// <summary>
            /// Public so the dialog can tell a row to re-read IsResponsible when the responsible
            /// user changes, as the ResponsibleProgramUserId setter does.
            /// </summary>
            public void OnPropertyChanged(string propertyName) 
            {
                if (PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
                }
            }
            //---
            public Guid? OnlineUserGuid { get; set; }

            private Guid _programUserId;
            public Guid ProgramUserId 
            { 
                get { return _programUserId; }
                set { _programUserId = value; } 
            }

            private string _signature;
            public string Signature 
            {
                get { return _signature; }
                set { _signature = value; }            
            }

            private string _firstName;
            public string FirstName
            {
                get { return _firstName; }
                set { _firstName = value; }    
            }

            private string _lastName;
            public string LastName
            {
                get { return _lastName; }
                set { _lastName = value; }    
            }

            private Guid? _roleId;
            public Guid? RoleId
            {
                get { return _roleId; }
                set { _roleId = value; }
            }

            private bool _isResponsible;
            public bool IsResponsible
            {
                // The result comes from the owner through the delegate, not from _isResponsible: a
                // row reads true exactly when its ProgramUserId equals the dialog's
                // ResponsibleProgramUserId.
                get { return this.isResponsibleDelegate(ProgramUserId); }
                set
                {
                    // Stores the value and notifies; the value that bindings read back still comes
                    // from the getter's delegate.
                    _isResponsible = value;
                    this.OnPropertyChanged("IsResponsible");
                }
            }

            /// <summary>
            /// Must be non-null before IsResponsible is read; the constructor always sets it, and
            /// FillDialogData passes the dialog's IsResponsible method.
            /// </summary>
            private IsResponsibleDelegate isResponsibleDelegate { get; set; }

            private bool _isParticipant;
            public bool IsParticipant
            {
                get { return _isParticipant; }
                set
                {
                    _isParticipant = value;
                    this.OnPropertyChanged("IsParticipant");
                }
            }
		}
		//--------------------------------------------
		public class MissionEntry
		{
			/// <summary>
			/// Selected reads and writes the checkbox's IsChecked directly, so the mission
			/// selection is held only once, in the UI control.
			/// </summary>
			public MissionEntry(CheckBox checkBox, MissionEnum missionCode, bool selected)
			{
				this.MissionCode = missionCode;
				this.missionCheckBox = checkBox;
				this.Selected = selected;
			}

			public MissionEnum MissionCode { get; set; }

			private CheckBox missionCheckBox { get; set; }
			public bool Selected
			{
				get
				{
					// An indeterminate checkbox (IsChecked null) counts as not selected.
					if (missionCheckBox.IsChecked != null)
						return (bool)missionCheckBox.IsChecked;
					else
						return false;
				}
				set
				{
					missionCheckBox.IsChecked = value;
				}
			}
		}
        //-------------------------------------------------------------
		#region Properties
		public Customer Customer { get; set; }
		/// <summary>
		/// Clone of Customer made on every FillDialogData call; edits go here until OK_Click copies
		/// mission info back onto Customer.
		/// </summary>
		private Customer workCopy { get; set; }

		private string _missionBtnName; //acounting, salary etc
		/// <summary>
		/// Set from the button name; it is 0 when the name is not known, and FillDialogData then
		/// builds no rows.
		/// </summary>
		private BureauServer.BusinessObjects.MissionEnum _selectedMissionCode;

        /// <summary>
        /// Height difference of sameBorder between expanded and collapsed, measured in the Loaded
        /// handler; the expander handlers add or subtract it from the dialog height.
        /// </summary>
        private double _oriExpandingAreaSize;

        /// <summary>
        /// Guid.Empty means no responsible user; OK_Click refuses to save in that state.
        /// </summary>
        private Guid responsibleProgramUserId = Guid.Empty;
        public Guid ResponsibleProgramUserId
        {
            get
            {
                return this.responsibleProgramUserId;
            }
            // Finds the row of the old responsible user before the change and the row of the new
            // one after it, then notifies the dialog property and IsResponsible on both rows, so
            // their bound cells re-read through the delegate. For example, moving from user A to
            // user B makes A's getter return false and B's return true, and both rows are told.
            // Before the first fill roleList is null, and only the dialog property is notified.
            set
            {
            	RoleEntry oriResponsibleRoleEntry = null;
            	if(this.roleList != null)
            	{
            	    // The lambda reads the field at call time, so this lookup must come before the
            	    // field is assigned.
            	    oriResponsibleRoleEntry = roleList.Find(r => r.ProgramUserId.Equals(this.responsibleProgramUserId));  
            	}
            	this.responsibleProgramUserId = value;
            	RoleEntry newResponsibleRoleEntry = null;
            	if(this.roleList != null)
            	{
            	    newResponsibleRoleEntry = roleList.Find(r => r.ProgramUserId.Equals(this.responsibleProgramUserId));
            	}
            	this.OnPropertyChanged("ResponsibleProgramUserId");
            
            	if(oriResponsibleRoleEntry != null)
            	{
                    oriResponsibleRoleEntry.OnPropertyChanged("IsResponsible");
            	}
            	if(newResponsibleRoleEntry != null)
            	{
                    newResponsibleRoleEntry.OnPropertyChanged("IsResponsible");
            	}
            }
        }

		/// <summary>
		/// Rows shown in dataGrid; FillDialogData replaces this list and the ItemsSource together,
		/// and only when the data differs.
		/// </summary>
		public List<RoleEntry> roleList;
		public List<MissionEntry> missionList = new List<MissionEntry>(); 
		#endregion
		//-----
		public CustomerRoleDialog(Customer customer, string missionBtnName)
        {
            // InitializeComponent must run first, because the header texts, checkboxes and grid
            // used below are created by it.
            try
            {
                InitializeComponent();
                // When the app is not running or help ids are being generated, only the XAML is
                // built; Customer, missionList and the grid stay empty.
                if (!App.IsRunning || Bureau.BureauUtil.HelpUtil.IsDuringGenerateHelpIdFile)
                {
                    return;
                }
                //------------------------
                this.Customer = customer;
                _missionBtnName = missionBtnName;
                // An unknown button name gives mission code 0; no case in
                // GetMissionInfoFromMissionCode matches that value.
                this._selectedMissionCode = GetMissionCodeFromBtnName(missionBtnName);
                this.IsPLRecalcableSubDialog = true;

                string selectedMissionDisplayName = Mission.GetDisplayName(this._selectedMissionCode);
                // The header texts are format templates: argument {0} is the mission display name,
                // {1} the customer name and {2} a line break. With an empty display name the
                // templates are left unformatted.
                if (selectedMissionDisplayName.Length > 0)
                {
                    this.headerParticipants.Text = string.Format(this.headerParticipants.Text.ToString(),
                        selectedMissionDisplayName, this.Customer.DisplayName, "\r\n");

                    this.headerNoParticipantsCheck.Text = string.Format(this.headerNoParticipantsCheck.Text.ToString(),
                        selectedMissionDisplayName, this.Customer.DisplayName, "\r\n");
                }
                //------------

                foreach (Mission mission in BureauServer.ServerBLL.MissionList)
                {
                    // Hidden missions get no entry, and neither do missions for which
                    // GetMissionCheckBox returns null. A code with no case there throws
                    // NotImplementedException, which the first catch below handles, so the setup
                    // after that point does not run.
                    if (!mission.IsHiddenMission)
                    {
                        CheckBox missionCheckBox = this.GetMissionCheckBox((MissionEnum)mission.MissionCode);  
                        if (missionCheckBox != null)
                        {
                            bool checkBoxSelected =
                                (mission.MissionCode == (int)_selectedMissionCode);
                            this.missionList.Add(new MissionEntry(missionCheckBox,
                                                  (MissionEnum)mission.MissionCode,
                                                  checkBoxSelected));
                            // The mission being edited starts checked and cannot be unchecked;
                            // OK_Click skips it in both loops over missionList anyway.
                            if (checkBoxSelected)
                            {
                                missionCheckBox.IsEnabled = false;
                            }
                        }
                    }
                }
                //---
                List<ListFieldEntry> fldEntyList = new List<ListFieldEntry>()
                { 
                    new ListFieldEntry { Hdr = "Signatur", Fld = "Signature", Width=new DataGridLength(60.0), ReadOnly=true },
                    new ListFieldEntry { Hdr = "Förnamn", Fld = "FirstName", Width=new DataGridLength(70.0), ReadOnly=true },
                    new ListFieldEntry { Hdr = "Efternamn", Fld = "LastName", Width=new DataGridLength(150.0), ReadOnly=true }
                };

                // Participant selection is offered only when the bureau's NoParticipantCheck is
                // off. Then a checkbox column bound to IsParticipant is added and built through
                // AddParticipantColumn. Otherwise the grid and its label are hidden, and only the
                // other header text is shown.
                if (!App.CurrentSession.Bureau.NoParticipantCheck)
                {
                    fldEntyList.Add(new ListFieldEntry { Hdr = "Deltar", Fld = "IsParticipant", Width = new DataGridLength(60.0),
                                                        ColumnControl = ColumnControl.CheckBox,
                                                        ColumnDefinitionHandler = AddParticipantColumn
                    });
                    // Grid columns are built only in this branch, because the grid is collapsed in
                    // the other one.
                    Columns.Add(this.dataGrid, fldEntyList);

                    this.headerParticipants.Visibility = Visibility.Visible;
                    this.headerNoParticipantsCheck.Visibility = Visibility.Collapsed;
                }
                else
                {
                    this.headerParticipants.Visibility = Visibility.Collapsed;
                    this.headerNoParticipantsCheck.Visibility = Visibility.Visible;

                    this.ParticipantsLabel.Visibility = Visibility.Collapsed;
                    this.dataGrid.Visibility = Visibility.Collapsed;
                }
                // Runs after the columns exist, so the first ItemsSource assignment fills a fully
                // set-up grid.
                this.FillDialogData();
            }
            catch (System.NotImplementedException ex)
            {
            }
            catch (Exception ex)
            {
                Util.Diagnostics.Debug.ExceptionAlert(ex);
                throw ex;
            }
        }


        /// <summary>
        /// Expects a DataGridTemplateColumn; its cell template is replaced by the
        /// ParticipantTemplate resource found from surroundingGrid. With any other column type the
        /// as cast yields null and the assignment throws.
        /// </summary>
        private DataGridColumn AddParticipantColumn(DataGridColumn dGC)
        {
            (dGC as DataGridTemplateColumn).CellTemplate = 
                    this.surroundingGrid.FindResource("ParticipantTemplate") as DataTemplate;
            return (dGC as DataGridTemplateColumn);
        }

        /// <summary>
        /// Passed to every RoleEntry as its delegate, so all rows compare against this dialog's
        /// current ResponsibleProgramUserId.
        /// </summary>
        private bool IsResponsible(Guid programUserId)
        {
            return programUserId.Equals(this.ResponsibleProgramUserId);
        }

        /// <summary>
        /// Rebuilds the rows from a fresh clone and returns true only when the new rows match the
        /// grid's current rows in order and count and the responsible user is unchanged. The grid
        /// is left alone in that case. On the first call oriList is null, so the result is false
        /// and the grid gets the new list. After a reload that adds one user, index ends one past
        /// oriList.Count, which also gives false.
        /// </summary>
        private bool FillDialogData()
        {
            // A new clone on each call, so edits made to an earlier workCopy are dropped after a
            // reload.
            this.workCopy = (Customer) this.Customer.Clone();
            var oriList = (dataGrid.ItemsSource as List<RoleEntry>);
            bool equalData = true; // check if new data = orignal data
            List<RoleEntry> newRoleList = new List<RoleEntry>();
            int index = 0;

            // With mission code 0 no rows are built, and the ResponsibleProgramUserId setter is
            // not called.
            if (this._selectedMissionCode != 0)
            {
                // The combo's DataContext is the dialog itself, and the combo is filled from the
                // cached program user list with three display columns.
                this.MissionResp.DataContext = this;
                this.MissionResp.InitCombo(CustomerListSuc.GetCachedListOfProgramUsers(), (string)null, "ProgramUserId", 
                                      new List<ListFieldEntry>() 
                                      {
                                          new ListFieldEntry { Hdr = "Signatur", Fld = "Signature"   },
                                          new ListFieldEntry { Hdr = "Förnamn",  Fld = "FirstName"   },
                                          new ListFieldEntry { Hdr = "Efternamn",Fld = "LastName"   }
                                      }
                                     );
                this.MissionResp.ColumnUtil.InitHelper(new DataGridColumnUtilHelper());
                //----
                SortedList<string, ProgramUser> sortedProgramUserList =
                    App.BureauServerAPI.ProgramUsers.GetSortedList(false, (ProgramUser p) => { return p.Signature; });

                var customerMissionInfo = GetMissionInfoFromMissionCode(this.workCopy, this._selectedMissionCode);
                Guid newResponsibleProgramUserId = Guid.Empty;
                //--
                foreach (KeyValuePair<string, ProgramUser> programUser in sortedProgramUserList)
                {
                    ProgramUser p = programUser.Value;
                    Guid? roleId = null;
                    bool isResponsible = false;
                    bool isParticipant = false;
                    // Reads this user's role id and responsible and participant flags for the
                    // selected mission from workCopy.
                    customerMissionInfo.GetRoleInfo(p.ProgramUserId, out roleId,
                                                    out isResponsible, out isParticipant);
                    // If several users are reported responsible, the last one in signature order
                    // is kept.
                    if (isResponsible)
                    {
                        newResponsibleProgramUserId = p.ProgramUserId;
                    }

                    // The row is made with isResponsible false; its real value is read later
                    // through the IsResponsible delegate.
                    RoleEntry roleEntry = new RoleEntry(p.ProgramUserId, p.Signature, p.FirstName,
                        p.LastName, p.OnlineUserGuid, roleId, false, isParticipant, IsResponsible);

                    // Each new row is compared with the old row at the same index. Both rows read
                    // IsResponsible from the same delegate with the same current id, so the
                    // comparison is consistent.
                    equalData &= (oriList != null && (index < oriList.Count) && (oriList[index].IsEqualData(roleEntry)));
                    newRoleList.Add(roleEntry);
                    index++;
                }
                // A changed responsible user alone makes the data count as changed.
                equalData &= newResponsibleProgramUserId.Equals(this.ResponsibleProgramUserId);
                // When this runs, roleList still holds the old rows, so the setter notifies those
                // rows; new rows read the value when the grid binds to them.
                this.ResponsibleProgramUserId = newResponsibleProgramUserId;
                //----
            }
            // in case new ProgramUser is added
            equalData = equalData && (oriList != null && index == oriList.Count);
            // roleList and ItemsSource are replaced together, so later lookups in roleList find
            // the rows the grid shows.
            if (!equalData)
            {
                this.roleList = newRoleList;
                this.dataGrid.ItemsSource = this.roleList;
            }
            return equalData;
        }

        /// <summary>
        /// Clears the responsible user; OK_Click then shows an error instead of saving.
        /// </summary>
        private void MissionResponsibleNotSelected()
        {
            this.ResponsibleProgramUserId = Guid.Empty;
        }

        /// <summary>
        /// After a reload, anything other than a Customer sets the shared FormSucBase flag and
        /// force-closes the dialog. A Customer replaces this.Customer and refills the rows; the
        /// flag is set only when the refilled data differs from what was shown.
        /// </summary>
        public void DataReloadedEventHandler(BusinessObject businessObject)
        {
            if (!(businessObject is Customer))
            {
                FormSucBase.DoReturnFalseInReloadSelectedFirstInPLQueryChange = true;
                this.ForceClose();
                return;
            }
            this.Customer = businessObject as Customer;

            if (!this.FillDialogData())
            {
                FormSucBase.DoReturnFalseInReloadSelectedFirstInPLQueryChange = true;
            }        
        }

        /// <summary>
        /// Wires the grid's edit events, measures the expander area and initialises the MissionResp
        /// column helper once layout has run.
        /// </summary>
        private void CustomerRoleDialog_Loaded(object sender, RoutedEventArgs e)
        {
            if (!App.IsRunning)
                return;

            this.dataGrid.BeginningEdit += Handle_BeginningEdit;
            this.dataGrid.CellEditEnding += Handle_CellEditEnding; 



            // Expands, lays out and measures, then collapses, lays out and measures again; the
            // difference becomes _oriExpandingAreaSize. If the expander handlers fire during this,
            // they add and subtract 0, since the field is assigned only afterwards.
            this.sameExpander.IsExpanded = true;
            
            //Calculate the border height of the area (used for expanding as well as shrinking) varying the dialog size
            UpdateLayout();
            double openedHeight = this.sameBorder.ActualHeight;
            this.sameExpander.IsExpanded = false;
            UpdateLayout();
            _oriExpandingAreaSize = (openedHeight - this.sameBorder.ActualHeight);
            
            MissionResp.ColumnUtil.Init(MissionResp, "PUCD");
        }

        private void Handle_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
        }

        private void Handle_BeginningEdit(object sender, DataGridBeginningEditEventArgs e)
        {
            var columnInfo = Columns.GetBindingPathFromCurrentCell(sender);
        }

        /// <summary>
        /// Maps a role button's name to its mission; any other name returns 0 cast to MissionEnum.
        /// </summary>
        private MissionEnum GetMissionCodeFromBtnName(string missionBtnName)
        {
            switch (missionBtnName)
            {
                case ("accountingRoleBtn"):
                    return MissionEnum.Accounting;

                case ("salariesRoleBtn"):
                    return MissionEnum.Salaries;

                case ("vATAndEmploymentTaxesRoleBtn"):
                    return MissionEnum.VATAndEmploymentTaxes;

                case ("annualAccountingRoleBtn"):
                    return MissionEnum.AnnualAccounting;

                case ("corpGroupAccountingRoleBtn"):
                    return MissionEnum.CorpGroupAccounting;

                case ("auditingRoleBtn"):
                    return MissionEnum.Auditing;

                case ("incomeTaxesRoleBtn"):
                    return MissionEnum.IncomeTaxes;

                case ("statementOfIncomeRoleBtn"):
                    return MissionEnum.StatementOfIncome;

                case ("contractInsuranceRoleBtn"):
                    return MissionEnum.ContractInsurance;

                case ("statementOfRevenueRoleBtn"):
                    return MissionEnum.StatementOfRevenue;

                case ("statementOfInterestRoleBtn"):
                    return MissionEnum.StatementOfInterest;

                case ("dividendLimitSmallCompanyRoleBtn"):
                    return MissionEnum.DividendLimitSmallCompany;

                default:
                    return 0;
            }
        }

        /// <summary>
        /// Returns the per-mission info object of the given customer, so calls with workCopy and
        /// with Customer touch different objects. Mission codes without a case, including 0, throw
        /// NotImplementedException, which the constructor and OK_Click catch.
        /// </summary>
        private CustomerMissionSelections.CustomerMissionInfo GetMissionInfoFromMissionCode(Customer customer, MissionEnum missionCode)
        {
            switch (missionCode)
            {
                case MissionEnum.Accounting:
                    return customer.MissionSelections.Accounting;

                case MissionEnum.Salaries:
                    return customer.MissionSelections.Salaries;

                case MissionEnum.VATAndEmploymentTaxes:
                    return customer.MissionSelections.VATAndEmploymentTaxes;

                case MissionEnum.AnnualAccounting:
                    return customer.MissionSelections.AnnualAccounting;

                case  MissionEnum.CorpGroupAccounting:
                    return customer.MissionSelections.CorpGroupAccounting;

                case MissionEnum.Auditing:
                    return customer.MissionSelections.Auditing;

                case MissionEnum.IncomeTaxes:
                    return customer.MissionSelections.IncomeTaxes;

                case MissionEnum.StatementOfIncome:
                    return customer.MissionSelections.StatementOfIncome;

                case MissionEnum.ContractInsurance:
                    return customer.MissionSelections.ContractInsurance;

                case MissionEnum.StatementOfRevenue:
                    return customer.MissionSelections.StatementOfRevenue;

                case MissionEnum.StatementOfInterest:
                    return customer.MissionSelections.StatementOfInterest;

                case MissionEnum.DividendLimitSmallCompany:
                    return customer.MissionSelections.DividendLimitSmallCompany;

                default:
                    throw new System.NotImplementedException(
                           string.Format("MissionEnum.{0} ej hanterad i GetMissionInfoFromMissionCode", missionCode.ToString()));
            }
        }

        /// <summary>
        /// Returns null for Inventories and Analysis, which have no checkbox, so the constructor
        /// makes no MissionEntry for them; codes with no case throw NotImplementedException.
        /// </summary>
        private CheckBox GetMissionCheckBox(MissionEnum missionCode)
        {
            switch (missionCode)
            {
                case MissionEnum.Accounting:
                    return this.accounting_CheckBox;

                case MissionEnum.Salaries:
                    return this.salaries_CheckBox;

                case MissionEnum.VATAndEmploymentTaxes:
                    return this.vATAndEmploymentTaxes_CheckBox;

                case MissionEnum.Inventories:
                    return null; // No checkbox for ReadyMadeSlaries

                case MissionEnum.AnnualAccounting:
                    return this.annualAccounting_CheckBox;

                case MissionEnum.CorpGroupAccounting:
                    return this.corpGroupAccounting_CheckBox;

                case MissionEnum.Analysis:
                    return null; // No checkbox for ReadyMadeAccounting

                case MissionEnum.Auditing:
                    return this.auditing_CheckBox;

                case MissionEnum.IncomeTaxes:
                    return this.incomeTaxes_CheckBox;

                case MissionEnum.StatementOfIncome:
                    return this.statementOfIncome_CheckBox;

                case MissionEnum.ContractInsurance:
                    return this.contractInsurance_CheckBox;

                case MissionEnum.StatementOfRevenue:
                    return this.statementOfRevenue_CheckBox;

                case MissionEnum.StatementOfInterest:
                    return this.statementOfInterest_CheckBox;

                case MissionEnum.DividendLimitSmallCompany:
                    return this.dividendLimitSmallCompany_CheckBox;

                default:
                    throw new System.NotImplementedException(
                            string.Format("MissionEnum.{0} ej hanterad i GetMissionCheckBox", missionCode.ToString()));
            }
        }
        private void dataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }
		/// <summary>
		/// Validates the responsible user, writes the staffing into workCopy, spreads it to the
		/// other checked missions, copies all mission info back to Customer and raises
		/// notifications before closing with OK.
		/// </summary>
		private void OK_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				// Without a server database the dialog closes with OK and nothing is written.
				if(!App.CurrentSession.ServerDatabase)
				{
					this.CloseDialog(DialogResult.OK);
					return;
				}

                // A responsible user is required; the error names the mission and the dialog stays
                // open.
                if (this.ResponsibleProgramUserId.Equals(Guid.Empty))
                {
                    Message.Error(string.Format("Ansvarig saknas för uppdraget {0}.",
                                       BureauServer.BusinessObjects.Mission.GetDisplayName(this._selectedMissionCode)));
                    return;
                }                
				// A CustomerFormSuc parent is put into edit mode before the customer's data is
				// changed.
				WPFUtil.PLRecalcableSupport.IPLRecalcable pLRecalcableParent = this.GetIPLRecalcableParent(this);
				if(pLRecalcableParent != null && pLRecalcableParent is CustomerFormSuc)
				{
					(pLRecalcableParent as CustomerFormSuc).GetPLBaseFix().Handle_StartEditing(this, new RoutedEventArgs());
				}
				//------
				var customermissionInfo = GetMissionInfoFromMissionCode(this.workCopy, this._selectedMissionCode);
				// The selected mission's responsible user and participants are rebuilt from
				// scratch from the rows. For example, rows A (responsible), B (participant) and C
				// (neither) give Responsible A and Participants [B]. The responsible row is never
				// also added as a participant, even if its IsParticipant is set.
				customermissionInfo.Responsible = null;
				customermissionInfo.Participants.Clear();

				//--find repsonsible, participant
				foreach (var role in this.roleList)
				{
				     
					if (role.ProgramUserId.Equals(this.ResponsibleProgramUserId))
					{   // Responsible
						customermissionInfo.Responsible = new CustomerMissionSelections.RoleInfo(role.RoleId, 
							role.ProgramUserId, role.Signature, role.OnlineUserGuid, ProgramUser.RoleTypeEnum.Responsible);
					}
					else
					{	// Participant
						if(role.IsParticipant)
						{
							customermissionInfo.Participants.Add(new CustomerMissionSelections.RoleInfo(role.RoleId,
							    role.ProgramUserId, role.Signature, role.OnlineUserGuid, ProgramUser.RoleTypeEnum.Participant));
						}
					}
				}
                //-
                foreach (var missionEntry in this.missionList)
                {
                    // Only checked missions other than the edited one receive the copied staffing.
                    if (missionEntry.Selected && missionEntry.MissionCode != this._selectedMissionCode)
                    {
                        var customerMissionInfo = GetMissionInfoFromMissionCode(this.workCopy, missionEntry.MissionCode);
                        // Read before the copy, so the IncomeTaxes defaults below are applied only
                        // when that mission is newly switched on.
                        bool hadMission = customerMissionInfo.HasMission;
                        // Passes the selected mission's info (customermissionInfo, lower-case m)
                        // first and the checked mission's info (customerMissionInfo) second.
                        CustomerMissionSelections.CopyCommonMissionInfo(customermissionInfo, customerMissionInfo);
                        // A mission that was not yet active is switched on, and a CustomerFormSuc
                        // parent may then adjust its application checkboxes for it.
                        if (!customerMissionInfo.HasMission) //Fll not yet selected ones
                        {
                            customerMissionInfo.HasMission = true;
                            //auto select default customer type if apply 
                            if (pLRecalcableParent != null && pLRecalcableParent is CustomerFormSuc)
                            {
                                (pLRecalcableParent as CustomerFormSuc).HandleApplicationCheckBoxes(missionEntry.MissionCode);
                            }
                        }
                        // When IncomeTaxes is newly added, the respite type and RSV media are set
                        // from the bureau defaults. They are written straight onto Customer, not
                        // workCopy, so the mission-info copy below does not touch them.
                        if (missionEntry.MissionCode.Equals(MissionEnum.IncomeTaxes) && !hadMission && this.workCopy.MissionSelections.IncomeTaxes.HasMission)
                        {
                            if (App.CurrentSession.Bureau.DefaultCollectiveRespite)
                            {
                                this.Customer.RespiteType = Customer.RespiteTypeEnum.BureauRespite;
                            }
                            else
                            {
                                this.Customer.RespiteType = Customer.RespiteTypeEnum.IndividualRespite;
                            }

                            if (App.CurrentSession.Bureau.DefaultTaxOnADB)
                            {
                                this.Customer.RSVMedia = Customer.RSVMediaEnum.SRU;
                            }
                            else
                            {
                                this.Customer.RSVMedia = Customer.RSVMediaEnum.PaperForm;
                            }
                        }
                    }
                }
                //Copy all properties from this.workCopy to this.Customer.
				CustomerMissionSelections.CustomerMissionInfo.Copy(Customer.MissionSelections.Accounting, this.workCopy.MissionSelections.Accounting);
				// Copy gets Customer's object first and workCopy's second, one call for each of
				// the twelve missions that GetMissionInfoFromMissionCode handles.
				CustomerMissionSelections.CustomerMissionInfo.Copy(Customer.MissionSelections.Salaries, this.workCopy.MissionSelections.Salaries);
				CustomerMissionSelections.CustomerMissionInfo.Copy(Customer.MissionSelections.VATAndEmploymentTaxes, this.workCopy.MissionSelections.VATAndEmploymentTaxes);
				CustomerMissionSelections.CustomerMissionInfo.Copy(Customer.MissionSelections.AnnualAccounting, this.workCopy.MissionSelections.AnnualAccounting);
				CustomerMissionSelections.CustomerMissionInfo.Copy(Customer.MissionSelections.CorpGroupAccounting, this.workCopy.MissionSelections.CorpGroupAccounting);
				CustomerMissionSelections.CustomerMissionInfo.Copy(Customer.MissionSelections.Auditing, this.workCopy.MissionSelections.Auditing);
				CustomerMissionSelections.CustomerMissionInfo.Copy(Customer.MissionSelections.IncomeTaxes, this.workCopy.MissionSelections.IncomeTaxes);
				CustomerMissionSelections.CustomerMissionInfo.Copy(Customer.MissionSelections.StatementOfIncome, this.workCopy.MissionSelections.StatementOfIncome);
				CustomerMissionSelections.CustomerMissionInfo.Copy(Customer.MissionSelections.ContractInsurance, this.workCopy.MissionSelections.ContractInsurance);
				CustomerMissionSelections.CustomerMissionInfo.Copy(Customer.MissionSelections.StatementOfRevenue, this.workCopy.MissionSelections.StatementOfRevenue);
				CustomerMissionSelections.CustomerMissionInfo.Copy(Customer.MissionSelections.StatementOfInterest, this.workCopy.MissionSelections.StatementOfInterest);
				CustomerMissionSelections.CustomerMissionInfo.Copy(Customer.MissionSelections.DividendLimitSmallCompany, this.workCopy.MissionSelections.DividendLimitSmallCompany);
				//-- notification of changes
				GetMissionInfoFromMissionCode(Customer, this._selectedMissionCode).OnPropertyChanged("Responsible");
				GetMissionInfoFromMissionCode(Customer, this._selectedMissionCode).OnPropertyChanged("Participants");
                
                // Raises the same two notifications for every other checked mission, using the
                // same filter as the copy loop above.
                foreach (var missionEntry in this.missionList)
                {
                    if (missionEntry.Selected && missionEntry.MissionCode != this._selectedMissionCode)
                    {
                        GetMissionInfoFromMissionCode(Customer, missionEntry.MissionCode).OnPropertyChanged("Responsible");
                        GetMissionInfoFromMissionCode(Customer, missionEntry.MissionCode).OnPropertyChanged("Participants");
                    }
                }
                //--
                foreach (BureauServer.BusinessObjects.CustomerApplicationSelections.CustomerApplicationInfo customerApplicationInfo 
                                                                                  in this.Customer.ApplicationSelections.Applications)
                {
                    // Tells each application entry to refresh DisplayProgramUsers, which can
                    // change when mission staffing changes.
                    customerApplicationInfo.OnPropertyChanged("DisplayProgramUsers");
                }
			}
            catch (System.NotImplementedException ex)
            {
                // Mission ej impl i GetMissionInfoFromMissionCode(Bureau.dll) eller/och BureauServer .
            }
            catch (Exception ex)
            {
                Util.Diagnostics.Debug.ExceptionAlert(ex);
                throw ex; 
            }
            // Also reached after a NotImplementedException has been caught, so the dialog still
            // closes with OK in that case.
            this.CloseDialog(DialogResult.OK);
		}

        private void dataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {

        }

        private void dataGrid_KeyDown(object sender, KeyEventArgs e)
        {

        }

        /// <summary>
        /// When the selected row reports responsible, every other row that also reports responsible
        /// gets its setter called with false, which raises IsResponsible change for that row.
        /// </summary>
        private void dataGrid_CurrentCellChanged(object sender, EventArgs e)
        {
            if (this.dataGrid.SelectedItem is RoleEntry)
            {
                RoleEntry roleEntry = (RoleEntry)this.dataGrid.SelectedItem;
                if (roleEntry.IsResponsible)
                {
                    foreach (RoleEntry rE in this.roleList)
                    { 
                        if (rE != roleEntry && rE.IsResponsible)
                        {
                            rE.IsResponsible = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Grows the dialog by the measured area height and shows the border; the Collapsed handler
        /// reverses both.
        /// </summary>
        private void sameExpander_Expanded(object sender, RoutedEventArgs e)
        {
            this.sameBorder.BorderThickness = new System.Windows.Thickness(1);
            this.Height += _oriExpandingAreaSize;
        }

        private void sameExpander_Collapsed(object sender, RoutedEventArgs e)
        {
            this.Height -= _oriExpandingAreaSize;
            this.sameBorder.BorderThickness = new System.Windows.Thickness(0);
        }

        /// <summary>
        /// The base result decides whether the change is refused. When it does not refuse and the
        /// customer has a BureauId, a user with plain User access and without
        /// UpdateCustomerMissionStart authority for this customer only gets an information message.
        /// </summary>
        public override bool PLQueryChange(object sender, RoutedEventArgs e)
        {
            bool doReturnFalse = base.PLQueryChange(sender, e);
            if (!doReturnFalse && this.Customer != null && this.Customer.BureauId != Guid.Empty)
            {
                //check that user has fair access right
                if (App.CurrentSession.ProgramUser.AccessRights.Equals((short)ProgramUser.AccessRightsEnum.User)
                    && !App.HasAuthority(BureauServer.ServerBLL.AuthorityItemEnum.UpdateCustomerMissionStart, this.Customer))
                {
                    Message.Info("Du har inte tillräcklig behörighet för att ändra medarbetare på uppdrag.");
                }
            }
            return doReturnFalse;
        }

        public override void PLChange(object sender, RoutedEventArgs e)
        {
            base.PLChange(sender, e);
        }

        public override void PLRecalc(object sender, EventArgs e)
        {
        }
        //--
        public override bool PLDataModified()
        {
            return base.PLDataModified();
        }
        public override bool PLDataExist()
        {
            return base.PLDataExist();
        }
        public override void PLStartEditing(object sender, RoutedEventArgs e)
        {
            base.PLStartEditing(sender, e);
        }

		/// <summary>
		/// Forwards the cell's mouse-down to the base dialog's handler.
		/// </summary>
		private void DataGridCell_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
            base.Handle_DataGridCell_PreviewMouseLeftButtonDown_SCE(sender, e);
		}
    }
}
