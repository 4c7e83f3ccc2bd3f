/*
 * Describes one column of a check list: its stored type, width, position and sort settings, plus
 * the activity or mission data that activity columns carry. The ColumnType code drives a family of
 * Is... predicates. Those predicates decide the column's display name, its default width and, in
 * GetTemplateName, which show or edit template a cell uses. Activity columns are further split by
 * ActivityType, and GetTemplateName also uses the owning list's type and its short mode. The
 * mapped properties at the end raise OnPropertyChanged, while the four name and mission fields
 * near the top do not.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Util.DataTypeExtension;

namespace BureauServer.BusinessObjects
{
	public class CheckListColumn : BusinessObject
	{
		/// <summary>
		/// Stored as a short in ColumnType, so each predicate compares against a cast member. Only
		/// Activity takes its name from ActivityName. ColumnName has no label for Activity or for
		/// types 300–320, so DisplayName shows "?" for those three.
		/// </summary>
		public enum ColumnTypeEnum : short {
			Activity = 110,
			CustomerNo = 120,
			CustomerName = 130,
			Signature = 140,
			FiscalYear = 150,
			FiscalYearEndDate = 160,
			IncomeTaxesSubmitPeriod = 165,
			OrgNo = 170,
			BureauRespite = 180,
			IndividualRespite = 190,
			NoRespite = 200,
			MissionResponsibleIncomeTaxes = 210,
			RespiteType = 220,
			IncomeTaxesFileMedia = 230,
			SkdType = 240,
			VATPeriod = 250,
			MissionResponsibleAnnualAccounting = 260,
			AnnualAccountingFileMedia = 270,
			PeriodicSummaryPeriod = 280,
			PeriodicSummaryType = 290,
			MissionResponsibleNameFromRolesId = 300,
			MissionResponsibleReversedCurrentProgramUserIdFlagsLastYearRoles = 310,
			MissionResponsibleReversedCurrentProgramUserIdFlagsCurrentYearRoles = 320,
		}

		/// <summary>
		/// Shared width for the narrow date-style columns: FiscalYearEndDate, and InfoDate and
		/// Deadline activities.
		/// </summary>
		public const int		DefaultWidthCheckBoxCol = 50;

		private string			_activityName;
		private string			_activityShortName;
		private string			_missionName;
		private MissionEnum		_missionCode;
		private Guid			_checkListColumnId;
		private Guid			_checkListId;
		private Guid?			_activityId;
		private short			_columnType;
		private Int32			_columnWidth;
		private Int32			_columnNo;
		private Int32			_sortIx;//-1 = no sort
		private bool			_sortAsceding;

		#region Public properties

		/// <summary>
		/// A new column has no mission, no sort (SortIx -1), ascending order for when sorting is
		/// later set, and width 0.
		/// </summary>
		public CheckListColumn() {
			MissionCode			= MissionEnum.NotUsed;
			SortIx				= -1;
			SortAsceding		= true;
			ColumnWidth			= 0;
		}

		/// <summary>
		/// ActivityName, ActivityShortName, MissionName and MissionCode are plain properties and
		/// raise no change notification, unlike the column-mapped properties further down.
		/// </summary>
		public string			ActivityName {
			get { return _activityName; }
			set { _activityName = value; }
		}

		public string			ActivityShortName {
			get { return _activityShortName; }
			set { _activityShortName = value; }
		}

		public string			MissionName {
			get { return _missionName; }
			set { _missionName = value; }
		}

		public MissionEnum		MissionCode {
			get { return _missionCode; }
			set { _missionCode = value; }
		}

		/// <summary>
		/// Activity columns show their ActivityName and other types show the ColumnName label. For
		/// example, type 120 gives "Kundnr" and type 300 gives "?".
		/// </summary>
		public string DisplayName {
			get {
				return ColumnType == (int)ColumnTypeEnum.Activity ? ActivityName : ColumnName((ColumnTypeEnum) ColumnType);
			}
		}

		/// <summary>
		/// For activity columns, falls back to ActivityName when IsEmpty reports the short name as
		/// empty. Non-activity columns have no short form and reuse the ColumnName label.
		/// </summary>
		public string DisplayShortName {
			get {
				if (ColumnType == (int)ColumnTypeEnum.Activity) {
					return !ActivityShortName.IsEmpty() ? ActivityShortName : ActivityName;
				}
				return ColumnName((ColumnTypeEnum)ColumnType);
			}
		}

		public bool IsHyperLink
		{
			get { return IsCustomerNo || IsCustomerName; }
		}

		/// <summary>
		/// True for every column type except Activity and the three MissionResponsible types
		/// numbered 300–320. It includes the three respite columns, which matters for the branch
		/// order in GetTemplateName.
		/// </summary>
		public bool IsCompanyColumn
		{
			get { return IsCustomerNo || IsCustomerName || IsSignature || IsFiscalYear || IsFiscalYearEndDate || IsIncomeTaxesSubmitPeriod || IsOrgNo || IsMissionResponsibleIncomeTaxes || IsMissionResponsibleAnnualAccounting || IsRespiteInfoColumn || IsRespiteType || IsIncomeTaxesFileMedia || IsAnnualAccountingFileMedia || IsSkdTypeX || IsVATPeriod || IsPeriodicSummaryPeriod || IsPeriodicSummaryType; }
		}
		
		public bool IsRespiteInfoColumn
		{
			get { return IsBureauRespite || IsIndividualRespite || IsNoRespite; }
		}

		public bool IsCustomerNo {
			get { return ColumnType == (int)ColumnTypeEnum.CustomerNo; }
		}

		public bool IsCustomerName {
			get { return ColumnType == (int)ColumnTypeEnum.CustomerName; }
		}

		public bool IsSignature {
			get { return ColumnType == (int)ColumnTypeEnum.Signature; }
		}

		public bool IsFiscalYear {
			get { return ColumnType == (int)ColumnTypeEnum.FiscalYear; }
		}

		public bool IsFiscalYearEndDate
		{
			get { return ColumnType == (int) ColumnTypeEnum.FiscalYearEndDate; }
		}

		public bool IsIncomeTaxesSubmitPeriod
		{
			get { return ColumnType == (int) ColumnTypeEnum.IncomeTaxesSubmitPeriod; }
		}

		public bool IsOrgNo {
			get { return ColumnType == (int)ColumnTypeEnum.OrgNo; }
		}

		public bool IsMissionResponsibleIncomeTaxes
		{
			get { return ColumnType == (int) ColumnTypeEnum.MissionResponsibleIncomeTaxes; }
		}

		public bool IsMissionResponsibleAnnualAccounting {
			get { return ColumnType == (int)ColumnTypeEnum.MissionResponsibleAnnualAccounting; }
		}

		public bool IsBureauRespite {
			get { return ColumnType == (int)ColumnTypeEnum.BureauRespite; }
		}

		public bool IsIndividualRespite {
			get { return ColumnType == (int)ColumnTypeEnum.IndividualRespite; }
		}

		public bool IsNoRespite {
			get { return ColumnType == (int)ColumnTypeEnum.NoRespite; }
		}

		/// <summary>
		/// Tests the column type SkdType (240). IsSkdType further down instead tests an activity
		/// column whose ActivityType is SkdType.
		/// </summary>
		public bool IsSkdTypeX {
			get { return ColumnType == (int)ColumnTypeEnum.SkdType; }
		}

		public bool IsVATPeriod {
			get { return ColumnType == (int)ColumnTypeEnum.VATPeriod; }
		}

		public bool IsPeriodicSummaryPeriod {
			get { return ColumnType == (int) ColumnTypeEnum.PeriodicSummaryPeriod; }
		}
		public bool IsPeriodicSummaryType {
			get { return ColumnType == (int) ColumnTypeEnum.PeriodicSummaryType; }
		}
		
		

		public bool IsRespiteType
		{
			get { return ColumnType == (int) ColumnTypeEnum.RespiteType; }
		}

		public bool IsIncomeTaxesFileMedia
		{
			get { return ColumnType == (int) ColumnTypeEnum.IncomeTaxesFileMedia; }
		}

		public bool IsAnnualAccountingFileMedia
		{
			get { return ColumnType == (int) ColumnTypeEnum.AnnualAccountingFileMedia; }
		}

		/// <summary>
		/// A mission column is exactly an activity column; no other type counts.
		/// </summary>
		public bool IsMissionColumn
		{
			get { return IsActivity; }
		}

		public bool IsActivity {
			get { return ColumnType == (int)ColumnTypeEnum.Activity; }
		}

		/// <summary>
		/// These activity-kind predicates all require IsActivity, so ActivityType is ignored for
		/// every other column type.
		/// </summary>
		public bool IsDeadline {
			get { return IsActivity && ActivityType == Activity.ActivityTypeEnum.Deadline; }
		}

		public bool IsSkdType {
			get { return IsActivity && ActivityType == Activity.ActivityTypeEnum.SkdType; }
		}

		public bool IsMissionResponsible
		{
			get { return IsActivity && ActivityType == Activity.ActivityTypeEnum.MissionResponsible; }
		}

		public bool IsUserDefinedActivity {
			get { return IsActivity && UserDefined; }
		}

		public bool IsStatusActivity
		{
			get { return IsActivity && ActivityType == Activity.ActivityTypeEnum.Status; }
		}

		public bool IsOnlineActivity
		{
			get { return IsActivity && ActivityType == Activity.ActivityTypeEnum.OnlineService; }
		}

		public bool IsInfoTextActivity {
			get { return IsActivity && ActivityType == Activity.ActivityTypeEnum.InfoText; }
		}

		public bool IsInfoDateActivity {
			get { return IsActivity && ActivityType == Activity.ActivityTypeEnum.InfoDate; }
		}

		public Activity.ActivityTypeEnum ActivityType { get; set; }

		public bool UserDefined { get; set;	}

		#endregion
		#region Public methods

		/// <summary>
		/// Labels the fixed column types. MissionResponsibleIncomeTaxes and
		/// MissionResponsibleAnnualAccounting share one label, and unlisted types, including
		/// Activity, get "?".
		/// </summary>
		static public string ColumnName(ColumnTypeEnum type) {
			switch (type) {
				case ColumnTypeEnum.CustomerNo:						return "Kundnr";
				case ColumnTypeEnum.CustomerName:					return "Namn";
				case ColumnTypeEnum.FiscalYear:						return "Räkenskapsår";
				case ColumnTypeEnum.FiscalYearEndDate:				return "Bokslutsdatum";
				case ColumnTypeEnum.IncomeTaxesSubmitPeriod:		return "Inl. period";
				case ColumnTypeEnum.Signature:						return "Kundansvarig";
				case ColumnTypeEnum.OrgNo:							return "Orgnr/Persnr";
				case ColumnTypeEnum.MissionResponsibleIncomeTaxes:
				case ColumnTypeEnum.MissionResponsibleAnnualAccounting: return "Uppdragsansvarig";
				case ColumnTypeEnum.BureauRespite:					return "Byråanstånd";
				case ColumnTypeEnum.IndividualRespite:				return "Individuellt anstånd";
				case ColumnTypeEnum.NoRespite:						return "Inget anstånd";
				case ColumnTypeEnum.RespiteType:					return "Typ av anstånd";
				case ColumnTypeEnum.IncomeTaxesFileMedia:			return "Inlämning via";
				case ColumnTypeEnum.AnnualAccountingFileMedia:		return "Inlämning";
				case ColumnTypeEnum.SkdType:						return "Skd inlämningssätt";
				case ColumnTypeEnum.VATPeriod:						return "Momsperiod";
				case ColumnTypeEnum.PeriodicSummaryPeriod:			return "Periodisk sammanställning period";
				case ColumnTypeEnum.PeriodicSummaryType:			return "Periodisk sammanställning inlämningssätt";
				default:											return "?";
			}
		}

		/// <summary>
		/// Example: FiscalYearEndDate gives 50 and VATPeriod gives 170. An Activity with no
		/// activityType argument uses None, which matches no inner case and ends at the final 110.
		/// </summary>
		static public int GetDefaultWidth(ColumnTypeEnum columnType, Activity.ActivityTypeEnum activityType = Activity.ActivityTypeEnum.None) {
			switch (columnType) {
				case ColumnTypeEnum.CustomerNo:						return 60;
				case ColumnTypeEnum.CustomerName:					return 150;
				case ColumnTypeEnum.FiscalYear:						return 100;
				case ColumnTypeEnum.FiscalYearEndDate:				return DefaultWidthCheckBoxCol;
				case ColumnTypeEnum.IncomeTaxesSubmitPeriod:		return 70;
				case ColumnTypeEnum.Signature:						return 100;
				case ColumnTypeEnum.RespiteType:					return 150;
				case ColumnTypeEnum.IncomeTaxesFileMedia:
				case ColumnTypeEnum.AnnualAccountingFileMedia:		return 100;
				case ColumnTypeEnum.SkdType:						return 130;
				case ColumnTypeEnum.VATPeriod:						return 170;
				case ColumnTypeEnum.PeriodicSummaryPeriod:			return 130;
				case ColumnTypeEnum.PeriodicSummaryType:			return 130;
				case ColumnTypeEnum.Activity:
					switch (activityType) {
						case Activity.ActivityTypeEnum.Status:
						case Activity.ActivityTypeEnum.OnlineService:	return 110;
						case Activity.ActivityTypeEnum.InfoText:		return 130;
						case Activity.ActivityTypeEnum.InfoDate:		return DefaultWidthCheckBoxCol;
						// Deadline is defined as the InfoDate width, so it resolves through one
						// recursive call to DefaultWidthCheckBoxCol, which is 50.
						case Activity.ActivityTypeEnum.Deadline:		return GetDefaultWidth(ColumnTypeEnum.Activity, Activity.ActivityTypeEnum.InfoDate);
						case Activity.ActivityTypeEnum.SkdType:			return 130;
					}
					// Unlisted activity kinds leave the switch here and get the fallback 110
					// below, as do column types 300–320.
					break;
				case ColumnTypeEnum.OrgNo:						return 110;
				case ColumnTypeEnum.BureauRespite:					return 110;
				case ColumnTypeEnum.IndividualRespite:				return 110;
				case ColumnTypeEnum.NoRespite:						return 110;
				case ColumnTypeEnum.MissionResponsibleIncomeTaxes:	return 110;
				case ColumnTypeEnum.MissionResponsibleAnnualAccounting: return 110;
			}

			return 110;
		}

		/// <summary>
		/// A column is identified by CheckListColumnId, and SetUniqueId writes that same property.
		/// </summary>
		public override Guid GetUniqueId() {
			return CheckListColumnId;
		}
		public override void SetUniqueId(Guid id) {
			CheckListColumnId = id;
		}


		/// <summary>
		/// Hämta namn för kolumnen i kollen
		/// ActivityName + MissionName/ActivityName
		/// </summary>
		/// <param name="checkPointCellIx"></param>
		/// <param name="checkListType">Peka på listtypen (null=listtypen är okänd)</param>
		/// <param name="bShortMode"></param>
		/// <returns></returns>
		public string GetTemplateName(int checkPointCellIx, short? checkListType, bool bShortMode) {
			var templateNameShow = string.Empty;
			var templateNameEdit = string.Empty;

			GetTemplateName(out templateNameShow, out templateNameEdit, checkPointCellIx, checkListType, bShortMode);

			// Every branch of the overload below sets exactly one of the two names, so this
			// returns whichever template was chosen.
			return templateNameShow != null ? templateNameShow : templateNameEdit != null ? templateNameEdit : "##";
		}

		/// <summary>
		/// Hämta namn för kolumnen i kollen
		/// ActivityName + MissionName/ActivityName
		/// </summary>
		/// <param name="checkPointCellIx"></param>
		/// <param name="templateNameShow">Ut: Namn på mall i visningen (vid edit av rad/post)</param>
		/// <param name="templateNameEdit">Ut: Namn på mall ivisningen (vid edit av rad)</param>
		/// <param name="checkListType">Peka på listtypen (null=listtypen är okänd)</param>
		public void GetTemplateName(out string templateNameShow, out string templateNameEdit, int checkPointCellIx, short? checkListType, bool bShortMode) {
			templateNameShow = null;
			templateNameEdit = null;

			// Notera att ordningen på dessa villkorssatser är viktig!
			if (IsRespiteInfoColumn) {
				// Respite columns also satisfy IsCompanyColumn, so this branch must stay ahead of
				// the company test, or they would get "showText" instead of "rbActivity".
				templateNameShow = null;
				templateNameEdit = "rbActivity";
			} else if (IsCompanyColumn) {
				// All remaining fixed column types are read-only text.
				templateNameShow = "showText";
				templateNameEdit = null;
			} else if (IsSkdType || IsMissionResponsible) {
				// Skd type and mission-responsible activities are also shown as text and are not
				// edited.
				templateNameShow = "showText";
				templateNameEdit = null;
			} else if (IsInfoTextActivity) {
				templateNameShow = null;
				templateNameEdit = "editText";
			} else if (checkListType == (int)CheckList.CheckListTypeEnum.Internal && ActivityId == Activity.IncomeTaxesIndividualRespiteGranted) {
				templateNameShow = null;
				templateNameEdit = "editDatePicker";
			} else if (IsInfoDateActivity || IsDeadline) {
				templateNameShow = null;
				templateNameEdit = "editDate";
			} else if (checkListType == (int)CheckList.CheckListTypeEnum.Internal && ActivityId == Activity.IncomeTaxesRespiteClaimed) {
				templateNameShow = "showActivity";
				templateNameEdit = null;
			} else if (IsOnlineActivity) {
				templateNameShow = "showOnlineMsg";
				templateNameEdit = null;
			} else {
				// Every other activity, such as Status or user-defined ones, ends here. bShortMode
				// picks the checkbox template and otherwise the full activity editor.
				if (!bShortMode) {
					templateNameShow = null;
					templateNameEdit = "editActivity";
				} else {
					templateNameShow = null;
					templateNameEdit = "chkActivity";
				}
			}
		}

		/// <summary>
		/// True if any column is a Deadline activity. An empty list yields FirstOrDefault's false.
		/// </summary>
		static public bool HasReadyLastestCol(List<CheckListColumn> chlColumns) {
			var res = chlColumns.Where(c => c.IsDeadline).Select(c => true).FirstOrDefault();
			return res;
		}

		#endregion

		#region Column mapping

		/// <summary>
		/// Kolumn: CheckListColumnId
		/// </summary>
		public Guid CheckListColumnId {
			get { return _checkListColumnId;	}
			set {
				_checkListColumnId = value;
				OnPropertyChanged("CheckListColumnId");
			}
		}

		/// <summary>
		/// Kolumn: CheckListId
		/// </summary>
		public Guid CheckListId {
			get { return _checkListId;	}
			set {
				_checkListId = value;
				OnPropertyChanged("CheckListId");
			}
		}

		/// <summary>
		/// Kolumn: ActivityId
		/// </summary>
		public Guid? ActivityId {
			// Compared in GetTemplateName with two activity ids from Activity to pick the
			// Internal-list templates.
			get { return _activityId;	}
			set {
				_activityId = value;
				OnPropertyChanged("ActivityId");
			}
		}

		/// <summary>
		/// Kolumn: ColumnType
		/// </summary>
		public Int16 ColumnType {
			// Holds a ColumnTypeEnum value; every Is... predicate above reads it.
			get { return _columnType;	}
			set {
				_columnType = value;
				OnPropertyChanged("ColumnType");
			}
		}

		/// <summary>
		/// Kolumn: ColumnWidth
		/// </summary>
		public Int32 ColumnWidth {
			get { return _columnWidth;	}
			set {
				_columnWidth = value;
				OnPropertyChanged("ColumnWidth");
			}
		}

		/// <summary>
		/// Kolumn: ColumnNo
		/// </summary>
		public Int32 ColumnNo {
			get { return _columnNo;	}
			set {
				_columnNo = value;
				OnPropertyChanged("ColumnNo");
			}
		}

		/// <summary>
		/// Kolumn: SortIx
		/// </summary>
		public Int32 SortIx {
			get { return _sortIx; }
			set {
				_sortIx = value;
				OnPropertyChanged("SortIx");
			}
		}

		/// <summary>
		/// Kolumn: SortAsceding
		/// </summary>
		public bool SortAsceding {
			get { return _sortAsceding; }
			set {
				_sortAsceding = value;
				OnPropertyChanged("SortAsceding");
			}
		}

		#endregion
	}
}
