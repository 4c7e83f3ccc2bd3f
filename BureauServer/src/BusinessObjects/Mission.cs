/*
 * Describes one mission of a bureau with its code, names, flags and activities. Static helpers
 * translate an ApplEnum value to a MissionEnum and sort MissionEnum values into groups:
 * accounting, salaries and VAT; a first year-period group; Reko; and a second year-period group
 * that holds every other member except NotUsed. Display names come from the shared
 * ServerBLL.MissionFromEnumDictionary rather than from any instance, and ResetMissions hands
 * straight over to ServerBLL.ResetMissions.
 */
using System;
using System.Collections.Generic;

namespace BureauServer.BusinessObjects
{
    /// <summary>
    /// 
    /// A customer can have several missions.
    /// It's possible to add new missions for an customer.
    /// </summary>
    public class Mission : BusinessObject
    {
        private Guid _bureauId;
        private Guid _missionId;   // Primary key
        private Int16 _missionCode;
        private String _name;
        private String _shortName;
        private Boolean _userDefined;
        private Boolean _appStart;      // This Mission.MissionId is used when running application at start-up

        /// <summary>
        /// Backs Activities, whose setter raises no property change, unlike the other properties.
        /// </summary>
        private List<Activity> _activities;

        // Navigation properties
        public List<CheckOut> CheckOuts;
        /// <summary>
        /// Plain public fields, so assigning them raises no change notification.
        /// </summary>
        public List<CustomerMission> CustomerMissions;

        public Mission()
        {
        }

        // Well known missions and their guids
        public static Guid AccountingId = new Guid("972816CE-FF37-4997-8A63-0C6AE1296B37");
        public static Guid SalariesId = new Guid("DCED8F9D-F743-45D9-BC9B-E69689A024E3");
        public static Guid VATAndEmploymentTaxesId = new Guid("C26E9F5F-6774-4F9F-A155-9AB8C594FEED");
        public static Guid InventoriesId = new Guid("1bbbc2b3-ce23-43c8-a70c-0708a6ee359c");
        public static Guid AnnualAccountingId = new Guid("B0667E9F-5541-4984-9B93-389F7E72F621");
        public static Guid CorpGroupAccountingId = new Guid("4BB76F54-8379-446D-BBA0-A4EF3612CDCC");
        public static Guid AnalysisId = new Guid("160cbbb2-5c7a-48d3-a82d-6e31e7103ae2");
        public static Guid AuditingId = new Guid("784F491E-ABEA-4E0E-BB4C-F2C63D0D55D8");
        public static Guid IncomeTaxesId = new Guid("755710A2-E0F2-4E32-B81E-BE141F663C14");
        public static Guid StatementOfIncomeId = new Guid("2EBF5D9E-12D6-4E1B-8312-B25534F0C788");
        public static Guid ContractInsuranceId = new Guid("A1466358-6755-40DF-A7D3-AA82A15FD7B7");
        public static Guid StatementOfRevenueId = new Guid("AC02DF3C-5385-4BE9-8F8F-4C042A2469E5");
        public static Guid StatementOfInterestId = new Guid("1ACD320B-D3D9-41E9-807A-9018C72C4AB9");
        public static Guid DividendLimitSmallCompanyId = new Guid("97321401-CC5B-4CF1-97B1-829625FA0613");
        public static Guid RekoId = new Guid("E849AE4E-0B87-4B46-9343-464B0557F3C5");


        /// <summary>
        /// This property returns true if this mission is hidden. Activated when you have a "empty" FiscalYear in the grid.
        /// Missions can't be changend
        /// </summary>
        public Boolean IsHiddenMission
        {
            get
            {
                // Depends only on MissionCode; no other field is checked.
                return MissionCode == 2500;
            }
        }

        /// <summary>
        /// Several applications share one mission. Admin, Bravarel, Compact and Firma all give
        /// Accounting, and both Skatt and SkattLastYear give IncomeTaxes. With onlyRealMissions
        /// true, Anlaggning and Analys map to NotUsed instead of Inventories and Analysis. Unknown,
        /// Tid and any unlisted value always give NotUsed.
        /// </summary>
        public static MissionEnum ApplEnumToMissionEnum(ApplEnum applEnum, Boolean onlyRealMissions)
        {
            switch (applEnum)
            {
                case ApplEnum.Unknown:
                    return MissionEnum.NotUsed;
                case ApplEnum.Admin:
                    return MissionEnum.Accounting;
                case ApplEnum.Bravarel:
                    return MissionEnum.Accounting;
                case ApplEnum.Compact:
                    return MissionEnum.Accounting;
                case ApplEnum.Firma:
                    return MissionEnum.Accounting;
                case ApplEnum.LonSpecial:
                    return MissionEnum.Salaries;
                case ApplEnum.Lon600:
                    return MissionEnum.Salaries;
                case ApplEnum.Anlaggning:
                    return (onlyRealMissions ? MissionEnum.NotUsed : MissionEnum.Inventories);
                case ApplEnum.Bokslut:
                    return MissionEnum.AnnualAccounting;
                case ApplEnum.Koncern:
                    return MissionEnum.CorpGroupAccounting;
                case ApplEnum.Analys:
                    return (onlyRealMissions ? MissionEnum.NotUsed : MissionEnum.Analysis);
                case ApplEnum.Revision:
                    return MissionEnum.Auditing;
                case ApplEnum.Skatt:
                case ApplEnum.SkattLastYear:
                    return MissionEnum.IncomeTaxes;
                case ApplEnum.Tid:
                    return MissionEnum.NotUsed;
                default:
                    return MissionEnum.NotUsed;
            }
        }

        public static string GetDisplayName(MissionEnum type)
        {
            Mission mission;

            // TryGetValue is used, so a type with no entry gives an empty string rather than an
            // exception; GetDisplayShortName works the same way with ShortName.
            if (ServerBLL.MissionFromEnumDictionary.TryGetValue(type, out mission))
                return mission.Name;

            return String.Empty;
        }

        public static void ResetMissions()
        {
            ServerBLL.ResetMissions();
        }

        public static string GetDisplayShortName(MissionEnum type)
        {
            Mission mission;

            if (ServerBLL.MissionFromEnumDictionary.TryGetValue(type, out mission))
                return mission.ShortName;

            return String.Empty;
        }

        public static Boolean IsAccountingOrSalaries(MissionEnum missonCode)
        {
            return ((missonCode == MissionEnum.Accounting) ||
                    (missonCode == MissionEnum.Salaries));
        }

        public static Boolean IsVATAndEmploymentTaxes(MissionEnum missonCode)
        {
            return ((missonCode == MissionEnum.VATAndEmploymentTaxes));
        }

        public static Boolean IsYearPeriod1(MissionEnum missonCode)
        {
            return ((missonCode == MissionEnum.AnnualAccounting) ||
                    (missonCode == MissionEnum.CorpGroupAccounting) ||
                    (missonCode == MissionEnum.Auditing) ||
                    (missonCode == MissionEnum.IncomeTaxes));
        }

        /// <summary>
        /// Defined by exclusion, so any MissionEnum member outside the other groups, other than
        /// NotUsed, lands here. For example, Inventories and Analysis give true, while Accounting,
        /// Auditing, Reko and NotUsed give false.
        /// </summary>
        public static Boolean IsYearPeriod2(MissionEnum missonCode)
        {
            // A new MissionEnum member falls into this group unless one of these excluding checks
            // is extended to cover it.
            return ((IsAccountingSalariesOrVATAndET(missonCode) == false) &&
                    (IsYearPeriod1(missonCode) == false) &&
                    (IsReko(missonCode) == false) &&
                    (missonCode != MissionEnum.NotUsed));
        }

        public static Boolean IsReko(MissionEnum missonCode)
        {
            return (missonCode == MissionEnum.Reko);
        }

        /// <summary>
        /// Broader than IsAccountingOrSalaries, which leaves out VATAndEmploymentTaxes.
        /// </summary>
        public static Boolean IsAccountingSalariesOrVATAndET(MissionEnum missonCode)
        {
            return ((missonCode == MissionEnum.Accounting) ||
                    (missonCode == MissionEnum.Salaries) ||
                    (missonCode == MissionEnum.VATAndEmploymentTaxes));
        }

        /// <summary>
        /// False only for Accounting, Salaries, VATAndEmploymentTaxes, Reko and NotUsed, because
        /// the two groups together cover every other member.
        /// </summary>
        public static Boolean IsYearPeriod1OrYearPeriod2(MissionEnum missonCode)
        {
            return (IsYearPeriod1(missonCode) || IsYearPeriod2(missonCode));
        }

        public Guid BureauId
        {
            get { return _bureauId; }
            set { _bureauId = value; OnPropertyChanged("BureauId"); }
        }

        public Guid MissionId
        {
            get { return _missionId; }
            set { _missionId = value; OnPropertyChanged("MissionId"); }
        }

        /// <summary>
        /// IsHiddenMission compares this value against 2500, so changing it can hide or unhide the
        /// mission.
        /// </summary>
        public Int16 MissionCode
        {
            get { return _missionCode; }
            set { _missionCode = value; OnPropertyChanged("MissionCode"); }
        }

        public String Name
        {
            get { return _name; }
            set { _name = value; OnPropertyChanged("Name"); }
        }

        public String ShortName
        {
            get { return _shortName; }
            set { _shortName = value; OnPropertyChanged("ShortName"); }
        }

        /// <summary>
        /// 
        /// This Mission object is not created by Bureau Admin AND cannot be removed.
        /// </summary>
        public Boolean UserDefined
        {
            get { return _userDefined; }
            set { _userDefined = value; OnPropertyChanged("UserDefined"); }
        }

        /// <summary>
        /// 
        /// This Mission.MissionId is used when running application at start-up.  One could say that the Mission.MissionId is the start-guid.
        /// </summary>
        public Boolean AppStart
        {
            get { return _appStart; }
            set { _appStart = value; OnPropertyChanged("AppStart"); }
        }

        /// <summary>
        /// Null until something assigns it, since neither the constructor nor the field creates a
        /// list.
        /// </summary>
        public List<Activity> Activities
        {
            get { return _activities; }
            set { _activities = value; }
        }


    }
}
