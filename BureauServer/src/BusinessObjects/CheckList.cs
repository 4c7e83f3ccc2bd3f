/*
 * Models a check list as a named, typed set of columns with a display mode and an active flag, and
 * holds the rules for validating it and for deciding who may edit or delete it. SetDefaultValues
 * prepares a new list as Private, active, in Short mode and with an empty column list. Validate
 * then checks the name and the mix of columns, collecting every failing rule instead of stopping
 * at the first one. ValidateBeforeEdit and ValidateBeforeDelete both reject Standard and Internal
 * lists before they consult the shared permission property, which reads the session's current
 * program user. Each mapped property setter raises OnPropertyChanged with its own property name.
 */
using System;
using System.Collections.Generic;
using BureauServer.Database;
using Util.DataTypeExtension;

namespace BureauServer.BusinessObjects
{
	public class CheckList : BusinessObject
	{
		/// <summary>
		/// Kept in DisplayMode. SetDefaultValues starts new lists in Short, and the
		/// IsDisplayModeStandard/IsDisplayModeShort pair switches between the two values.
		/// </summary>
		public enum DisplayModeEnum : short {
			Standard	= 0,	//On screen and printed, the default display mode
			Short		= 1,	//A "short" mode
		}

		/// <summary>
		/// Kept as a nullable short in CheckListType, so every comparison casts the member.
		/// Standard and Internal lists are locked against edit and delete, NonPrivate lists need an
		/// extra authority, and Private is what new lists get.
		/// </summary>
		public enum CheckListTypeEnum : short {
			Internal = 0,
			Standard = 10,
			Private = 20,
			NonPrivate = 30,
		}

		/// <summary>
		/// Fixed ids of predefined lists. RespiteCheckListId, IncomeTaxSendListId and
		/// AnnualReportSendListId are matched against CheckListId by the Is...CheckList properties
		/// below.
		/// </summary>
		static public Guid	StandardAccountingCheckListId			= new Guid("DBCED621-6BBB-4669-8F71-7483D79C8026");
		static public Guid	StandardSalariesCheckListId				= new Guid("70772DE5-2910-48F0-8A8F-7E41CDDDB0D4");
		static public Guid	StandardVATAndIncomeTaxesCheckListId	= new Guid("1EB02E3B-990F-4101-9ADD-D2C6057257D9");
		static public Guid	StandardTaskNoticeVATReturnsCheckListId = new Guid("884EA8BD-D199-41BF-9642-B4FBCA576848");
		static public Guid	StandardEmployerDeclarationCheckListId	= new Guid("7DB7C7D4-BFA0-4193-8164-0582731B1EB9");
		static public Guid	StandardAnnualAccountingCheckListId		= new Guid("CD7B1454-F23A-4822-B00D-17907B2E3EF8");
		static public Guid	StandardCorpGroupAccountingCheckListId	= new Guid("310A3ADC-D6D2-441A-9383-077D332EE996");
		static public Guid	StandardAuditingCheckListId				= new Guid("5BE6EDCB-5E6E-4C8F-A745-FAFBD5049066");
		static public Guid	StandardIncomeTaxesCheckListId			= new Guid("C1997212-AD93-4A39-BEA7-FDA80004810F");
		static public Guid	MiscYearMissionsCheckListId				= new Guid("6F1D2E2A-E257-46AB-B51C-C8A328C18471");

		static public Guid	RespiteCheckListId						= new Guid("F5E07193-1B5B-4BE1-85E0-FDCF4D255F5E");
		static public Guid	IncomeTaxSendListId						= new Guid("F5E07193-1B5B-4BE1-85E0-FDCF4D255F5B");
		static public Guid	AnnualReportSendListId					= new Guid("51DE737A-6C93-4494-884A-12B1F66CDF85");
		
		public bool IsRespiteOrIncomeTaxSendCheckList
		{
			get { return (CheckListId.Equals(RespiteCheckListId) || CheckListId.Equals(IncomeTaxSendListId)); }
		}

		public bool IsAnnualReportSendCheckList
		{
			get { return CheckListId.Equals(AnnualReportSendListId); }
		}

		/// <summary>
		/// True for any of the three fixed send or respite lists, combining the two narrower checks
		/// above.
		/// </summary>
		public bool IsRespiteOrIncomeTaxSendOrAnnualReportSendCheckList
		{
			get { return (IsRespiteOrIncomeTaxSendCheckList || IsAnnualReportSendCheckList); }
		}

		private  Guid						_bureauId;
		private Guid?						_programUserId;
		private bool						_isSelected;
		private bool						_isFocused;
		private Guid						_checkListId;
		private string						_checkListName;
		private string						_checkListDescr;
		private short?						_checkListType;
		private DisplayModeEnum				_displayMode;
		private bool						_active;
		/// <summary>
		/// Created empty by SetDefaultValues. Validate calls Exists on it without a null check, so
		/// it must be set before validation.
		/// </summary>
		public 	List<CheckListColumn>		CheckListColumns;

		#region Public methods

		/// <summary>
		/// Base defaults run first, and then the list-specific values are applied. The fresh empty
		/// column list lets Validate and ContainsOnlineColumn run on a new list.
		/// </summary>
		public override void SetDefaultValues() {
			base.SetDefaultValues();

			CheckListType				= (short)CheckListTypeEnum.Private;
			Active						= true;
			DisplayMode					= DisplayModeEnum.Short;

			CheckListColumns			= new List<CheckListColumn>();
		}

		/// <summary>
		/// A check list is identified by its CheckListId.
		/// </summary>
		public override Guid GetUniqueId() {
			return CheckListId;
		}

		/// <summary>
		/// Maps a list type to its display label. Any value outside the four members, for example a
		/// stored 15 cast to the enum, falls through to "#NYI#".
		/// </summary>
		static public string GetCheckListTypeName(CheckListTypeEnum type) {
			switch (type) {
				case CheckListTypeEnum.Standard:	return "Standard";
				case CheckListTypeEnum.NonPrivate:	return "Gemensam";
				case CheckListTypeEnum.Private:		return "Egen";
				case CheckListTypeEnum.Internal:	return "Intern";
				default:							return "#NYI#";
			}
		}
		#endregion

		#region Static methods

		static DatabaseDefinition.DbTableDefinition _dbTableDefinition = null;

		/// <summary>
		/// Looked up once on first read and then cached in the static field, so later reads return
		/// the same definition object.
		/// </summary>
		static public DatabaseDefinition.DbTableDefinition DbTableDefinition {
			get {
				if (_dbTableDefinition == null) {
					_dbTableDefinition =  DatabaseDefinition.GetDbTableDefinition(DatabaseDefinition.TableId.CheckLists);
				}
				return _dbTableDefinition;
			}
		}

		#endregion

		/// <summary>
		/// Clears earlier results, then runs every rule in turn. Name errors are keyed to
		/// "CheckListName" and column errors to "CheckListGrid", so one call can report several
		/// problems.
		/// </summary>
		public override bool Validate(ServerBLL serverBLL) {
			ResetValidation();

			if (CheckListName.IsEmpty()) {
				AddErrorDescription("CheckListName", "Namn måste anges.");
			}

			// Passes the list's own id along with the name to the check-list lookup on serverBLL.
			if (serverBLL.CheckLists.IsCheckListNameUsed(CheckListName, CheckListId)) {
				AddErrorDescription("CheckListName", "Namnet måste vara unikt.");
			}
			// Kolumnvalideringar nedan
			if (!CheckListColumns.Exists(f => f.ColumnType == (int)CheckListColumn.ColumnTypeEnum.CustomerName)) {
				// The nesting means an error only when neither a customer name column nor a
				// customer number column exists; either one alone satisfies the rule.
				if (!CheckListColumns.Exists(f => f.ColumnType == (int)CheckListColumn.ColumnTypeEnum.CustomerNo)) {
					AddErrorDescription("CheckListGrid", "Namn eller kundnummer måste vara valt som kolumn. Det gör du under Företagsuppgifter.");
				}
			}
			// Each column carries a MissionCode, NotUsed by default, so the rule needs at least
			// one column that names a mission.
			if (!CheckListColumns.Exists(f => f.MissionCode != MissionEnum.NotUsed)) {
				AddErrorDescription("CheckListGrid", "Minst ett uppdrag måste vara valt.");
			}
			
			// Example: a list with a FiscalYear column plus a column whose mission is accounting,
			// salaries or VAT/employment tax gets error "1 - Fel".
			if (CheckListColumns.Exists(f => (f.IsFiscalYear || f.IsFiscalYearEndDate || f.IsIncomeTaxesSubmitPeriod)))
			{
				if (CheckListColumns.Exists(f => (Mission.IsAccountingSalariesOrVATAndET(f.MissionCode))))
				{
					AddErrorDescription("CheckListGrid", "1 - Fel: Du kan inte välja bokslutsdatum, Inl. Period och/eller räkenskapsår tillsammans med uppdrag för redovisning, lönehantering eller skattedeklaration.");
				}
			}

			// Accounting or salary missions may not share a list with VAT and employment tax
			// missions.
			if (CheckListColumns.Exists(f => (Mission.IsAccountingOrSalaries(f.MissionCode)))) {
				if (CheckListColumns.Exists(f => (Mission.IsVATAndEmploymentTaxes(f.MissionCode)))) {
					AddErrorDescription("CheckListGrid", "Otillåten kombination av kolumner.");
				}
			}

			// None of the accounting, salary or VAT missions may be combined with year period 1 or
			// year period 2 missions.
			if (CheckListColumns.Exists(f => (Mission.IsAccountingSalariesOrVATAndET(f.MissionCode)))) {
				if (CheckListColumns.Exists(f => (Mission.IsYearPeriod1OrYearPeriod2(f.MissionCode)))) {
					AddErrorDescription("CheckListGrid", "Otillåten kombination av kolumner.");
				}
			}

			// Year period 1 and year period 2 missions exclude each other.
			if (CheckListColumns.Exists(f => (Mission.IsYearPeriod1(f.MissionCode)))) {
				if (CheckListColumns.Exists(f => (Mission.IsYearPeriod2(f.MissionCode)))) {
					AddErrorDescription("CheckListGrid", "Årsuppdrag kan inte kombineras med övriga uppdragsval.");
				}
			}

			// A Reko mission column rejects both the accounting/salary/VAT group and the year
			// period group. If both groups are present together, only one error is added here.
			if (CheckListColumns.Exists(f => (Mission.IsReko(f.MissionCode)))) {
				if (CheckListColumns.Exists(f => (Mission.IsAccountingSalariesOrVATAndET(f.MissionCode))) 
					|| CheckListColumns.Exists(f => (Mission.IsYearPeriod1OrYearPeriod2(f.MissionCode))))
				{
					AddErrorDescription("CheckListGrid", "Reko/Rex-kolumner kan inte kombineras med övriga uppdragsval.");
				}
			}


			return !HasWarning;
		}

		/// <summary>
		/// A null CheckListType makes both lifted comparisons false, so such a list counts as
		/// neither Standard nor Internal.
		/// </summary>
		public bool IsCheckListTypeStandardOrInternal
		{
			get { return (CheckListType == (int)CheckListTypeEnum.Standard || CheckListType == (int)CheckListTypeEnum.Internal); }
		}
		public bool IsCheckListTypeNonPrivate
		{
			get { return (CheckListType == (int)CheckListTypeEnum.NonPrivate); }
		}
		/// <summary>
		/// A NonPrivate list first requires the CanWorkNonPrivateList authority for the session
		/// user's access rights. Past that gate, the list's owner, an admin or a customer admin may
		/// change it. A Private list skips the gate and goes straight to the owner/admin test.
		/// </summary>
		public bool IsCurrentProgramUserAuthorizedToChangeOrDeleteThisCheckList
		{
			get {
				if (IsCheckListTypeNonPrivate && ServerBLL.AuthorityManager.HasAuthority((ProgramUser.AccessRightsEnum) ServerBLL.ServerObject.SessionData.ProgramUser.AccessRights, ServerBLL.AuthorityItemEnum.CanWorkNonPrivateList) == false) {
					return false;
				}
				return (ProgramUserId == ServerBLL.ServerObject.SessionData.ProgramUser.ProgramUserId || ServerBLL.ServerObject.SessionData.IsLoggedInAsAdmin || ServerBLL.ServerObject.SessionData.IsLoggedInAsCustomerAdmin);
			}
		}

		public bool IsEditQuestionAsked { get; set; }

		/// <summary>
		/// The Standard/Internal test comes first, so those lists get the explanatory message even
		/// when the user is also unauthorized. The rule order must stay as it is for the messages
		/// to stay correct.
		/// </summary>
		public override bool ValidateBeforeDelete(ServerBLL	serverBLL, out string errorMessage)
		{
			errorMessage	= string.Empty;

			if (IsCheckListTypeStandardOrInternal) {
				errorMessage = "Bevakningslistan går inte att ta bort eftersom det är en standardlista som följer med programmet. Ett alternativ är att ändra listan och markera den som inaktiv. För att göra detta måste du vara inloggad som byråadministratör.";
				return false;
			}
			if (!IsCurrentProgramUserAuthorizedToChangeOrDeleteThisCheckList) {
				errorMessage = "Du saknar behörighet för att ta bort bevakningslistan.";
				return false;
			}
			return true;
		}
		/// <summary>
		/// Same two rules and order as ValidateBeforeDelete, with edit-specific messages and no
		/// ServerBLL parameter.
		/// </summary>
		public bool ValidateBeforeEdit(out string errorMessage)
		{
			errorMessage = string.Empty;

			if (IsCheckListTypeStandardOrInternal) {
				errorMessage = "Bevakningslistan går inte att ändra eftersom det är en standardlista som följer med programmet.";
				return false;
			}
			if (!IsCurrentProgramUserAuthorizedToChangeOrDeleteThisCheckList) {
				errorMessage = "Du saknar behörighet för att ändra bevakningslistan.";
				return false;
			}
			return true;
		}

		/// <summary>
		/// Reads CheckListType.Value, so a null type throws InvalidOperationException. Set the
		/// type, as SetDefaultValues does, before showing it.
		/// </summary>
		public string DisplayType
		{
			get
			{
				return CheckList.GetCheckListTypeName((CheckListTypeEnum)CheckListType.Value);
			}
		}

		#region Column mapping

		public Guid BureauId {
			get { return _bureauId;	}
			set {
				_bureauId = value;
				OnPropertyChanged("BureauId");
			}
		}

		public Guid? ProgramUserId {
			get { return _programUserId;}
			set {
				_programUserId = value;
				OnPropertyChanged("ProgramUserId");
			}
		}

		public bool IsSelected {
			get {return _isSelected;}
			set {
				_isSelected = value;
				OnPropertyChanged("IsSelected");
			}
		}
		public bool IsFocused {
			get { return _isFocused; }
			set {
				_isFocused = value;
				OnPropertyChanged("IsFocused");
			}
		}
		/// <summary>
		/// Kolumn: CheckListId
		/// </summary>
		public Guid CheckListId {
			get { return _checkListId; }
			set {
				_checkListId = value;
				OnPropertyChanged("CheckListId");
			}
		}

		/// <summary>
		/// Kolumn: CheckListName
		/// </summary>
		public string CheckListName {
			get { return _checkListName; }
			set {
				_checkListName = value;
				OnPropertyChanged("CheckListName");
			}
		}

		/// <summary>
		/// Kolumn: CheckListDescr
		/// </summary>
		public string CheckListDescr {
			get { return _checkListDescr; }
			set {
				_checkListDescr = value;
				OnPropertyChanged("CheckListDescr");
			}
		}

		/// <summary>
		/// Kolumn: CheckListType
		/// </summary>
		public Int16? CheckListType {
			get { return _checkListType; }
			set {
				_checkListType = value;
				OnPropertyChanged("CheckListType");
			}
		}

		/// <summary>
		/// Kolumn: DisplayMode
		/// </summary>
		public DisplayModeEnum DisplayMode {
			get { return _displayMode; }
			set {
				_displayMode = value;
				OnPropertyChanged("DisplayMode");
			}
		}
		/// <summary>
		/// Setting either flag to false selects the other mode, so exactly one of
		/// IsDisplayModeStandard and IsDisplayModeShort is true at any time.
		/// </summary>
		public bool IsDisplayModeStandard {
			get { return (DisplayMode == DisplayModeEnum.Standard);}
			set { DisplayMode = value ? DisplayModeEnum.Standard : DisplayModeEnum.Short;}
		}
		public bool IsDisplayModeShort {
			get { return (DisplayMode == DisplayModeEnum.Short);}
			set { DisplayMode = value ? DisplayModeEnum.Short : DisplayModeEnum.Standard;}
		}
		/// <summary>
		/// Kolumn: Active
		/// </summary>
		public bool Active {
			get { return _active; }
			set {
				_active = value;
				OnPropertyChanged("Active");
			}
		}

		/// <summary>
		/// Returns false when no column list exists, rather than throwing.
		/// </summary>
		public bool ContainsOnlineColumn
		{
			get {
				return CheckListColumns != null ? CheckListColumns.Exists(c => c.IsOnlineActivity) : false;
			}
		}
		#endregion
	}
}
