/*
 * Activity is an editable business object for a mission activity. It holds a sort key, name, short
 * name, type and flags, and publishes fixed activity ids grouped by law. Every property except
 * MissionId raises OnPropertyChanged through the BusinessObject base. PrepareForEdit keeps a clone
 * of an existing instance as OriginalBusinessObject. Validate records every failing rule and asks
 * serverBLL.Activities whether the name is unique. ValidateBeforeDelete leaves the delete decision
 * to serverBLL.Activities.IsOkToDelete.
 */
using System;
using System.Collections.Generic;
using Util.Object;
using Util.DataTypeExtension;

namespace BureauServer.BusinessObjects
{
    public class Activity : BusinessObject, ICloneable
    {
        /// <summary>
        /// Nullable, so an activity can exist without a mission. Validate reports an error while
        /// this has no value.
        /// </summary>
        private Guid? _missionId = null;

        private Guid _activityId;
        private int _sortKey;
        private string _name;
        private string _shortName;
        private ActivityTypeEnum _activityType;
        /// <summary>
        /// Only user-defined activities pass Validate. A false value blocks both creating and
        /// changing the activity.
        /// </summary>
        private bool _userDefined;
        private bool _active;

        /// <summary>
        /// These are public fields with no initialiser, so they stay null until a caller assigns
        /// lists.
        /// </summary>
        public List<CheckListColumn> CheckListColumns;
        public List<CheckPoint> CheckPoints;

        public Activity()
        {
            // This only restates the field's default. A new Activity therefore fails Validate
            // until MissionId is given.
            MissionId = null;
        }

        /// <summary>
        /// The enum is backed by short, and its explicit values are spaced by ten. Casting any
        /// other short, such as 45, gives an unnamed value rather than an error.
        /// </summary>
        public enum ActivityTypeEnum : short
        {
            None = 0,
            Status = 10,
            InfoText = 20,
            InfoDate = 30,
            Deadline = 40,
            SkdType = 50,
            OnlineService = 60,
            MissionResponsible = 70,
        }

        /// <summary>
        /// These fixed activity ids are parsed once, during type initialisation, and are grouped
        /// below under the law named in each comment. Guid.Parse ignores letter case, so ids
        /// written in lowercase compare equal to the same ids written in uppercase.
        /// </summary>
        public static Guid AccountingMissionResponsible = Guid.Parse("1B8BBB3E-5131-4D0C-91A3-F8F5BCEC8AD8");
        public static Guid AccountingMaterialArrived = Guid.Parse("8FE17159-575F-4899-861E-72DC8487724E");
        public static Guid AccountingMaterialReturned = Guid.Parse("202AFCF3-CA70-44c0-A491-BE8FBE877C60");
        
        // Law salaries
        public static Guid SalariesMissionResponsible = Guid.Parse("8065D079-27A3-4CA3-9A13-E2AB1A54F9F6");

        // "Law VAT"
        public static Guid VATMissionResponsible = Guid.Parse("C4AB6CD2-F683-4FC6-9ACC-65635F85B0E0");
        public static Guid VATYear = Guid.Parse("82c31e9e-0d7b-4f0f-b1ae-ac47acb6ba44");
        public static Guid VATAccounting = Guid.Parse("c1d64eb5-e58e-4a30-bda2-6e54e4deb03c");
        public static Guid VATPeriodocSummarySubmitted = Guid.Parse("C11045CE-FD53-4134-996C-420721EA97BE");
        
        //Law VAT and employment taxes
        public static Guid VATAndEmploymentTaxesVATSubmitted = Guid.Parse("ddb78505-9254-45e5-ad01-c9a91095dafa");
        public static Guid VATAndEmploymentTaxesSubmitted = Guid.Parse("36b3c0b5-029d-4964-b825-84825ce7070f");
        public static Guid VATAndEmploymentTaxesCollectionSubmitted = Guid.Parse("f9c3f411-5f25-4277-890e-acbc79b63984");
        
        // Law VAT
        public static Guid VATReturnsSubmitted = Guid.Parse("93F0229C-9EAB-4E80-8C7A-DF6F0BFEA43F");
        public static Guid VATReturnsSubmittedToCustomer = Guid.Parse("147C8FB3-0369-4EFC-B892-9E5FEA2376D8");
        public static Guid VATEmployerDeclaration = Guid.Parse("CF91A3DB-AB97-4B62-B638-2180B2689C10");
        public static Guid VATEmployerDeclarationToCustomer = Guid.Parse("985912D9-9005-488D-A12D-6FB0E2FB05D2");

        // Law annual accounting
        public static Guid AnnualAccountingMissionResponsible = Guid.Parse("1855EBD6-5819-4DCE-83B9-AD5C99B2FEDF");
        public static Guid AnnualAccountingStarted = Guid.Parse("BABB4086-BE59-4BFA-831B-48D6EBA7989B");
        public static Guid AnnualAccountingFinished = Guid.Parse("208BFE14-F87F-4783-BCE7-B976507C7687");
        public static Guid AnnualAccountingToCustomer = Guid.Parse("5D03B910-07BA-4327-9D27-F3A75707F5F2");
        public static Guid AnnualAccountingSigned = Guid.Parse("110E48ED-CC17-4A3D-BF80-F5304E274DC6");
        public static Guid AnnualAccountingReadyToExport = Guid.Parse("BAF51EE3-E295-4DEA-86CF-948F01F2FA8C");
        public static Guid AnnualAccountingExported = Guid.Parse("92633A39-D9D0-45E4-B6B1-ABC9517467F1");
        public static Guid AnnualAccountingSubmitted = Guid.Parse("B96E882D-134B-4A12-8AFA-DF7F50F0929F");
        public static Guid AnnualAccountingConfirmed = Guid.Parse("D17E35AC-244D-4294-BE52-4991E0802353");
        public static Guid AnnualAccountingDueDate = Guid.Parse("21BAA967-3BAB-4A96-9ADF-E09F931A655C");

        // Law Corp group accounting.
        public static Guid CorpGroupAccountingMissionResponsible = Guid.Parse("18980D16-A1CB-4F72-96F4-7A2E88027533");
        public static Guid CorpGroupAccountingStarted = Guid.Parse("091ABE1A-AEEC-4052-8DB5-8C52807D84D6");
        public static Guid CorpGroupAccountingFinished = Guid.Parse("ACBAF6AC-F84B-4A2C-8DED-D68261351BAD");
        public static Guid CorpGroupAccountingToCustomer = Guid.Parse("D45CE1BF-045C-437D-97E3-316251E02FC4");
        public static Guid CorpGroupAccountingSigned = Guid.Parse("6DA04CFA-8D86-4AA0-8B6A-B9C4C7E3F071");
        public static Guid CorpGroupAccountingSubmitted = Guid.Parse("85DD190B-27A6-47F9-B841-0AB4CC8F5DC2");
        public static Guid CorpGroupAccountingConfirmed = Guid.Parse("79C66885-EE30-4700-A5BB-BF8897C29392");
        public static Guid CorpGroupAccountingDueDate = Guid.Parse("1820325D-FD22-4626-B0AF-66B3D3C9F40A");

        // Law Auditing
        public static Guid AuditingMissionResponsible = Guid.Parse("1156F388-1E3E-45CA-8648-9AD7821E4B86");
        public static Guid AuditingPlanning = Guid.Parse("A48CF7F0-1D34-4F61-A817-399E1CFFA232");
        public static Guid AuditingWorking = Guid.Parse("B17BB051-2770-44B0-970D-7AD6D1BAF416");
        public static Guid AuditingReporting = Guid.Parse("6C164C54-25DB-4700-992B-F3C3F5E15ABB");
        public static Guid AuditingSigned = Guid.Parse("16E2D5B3-8B19-4A2C-88AE-6D88B6978BF5");
        public static Guid AuditingSubmitted = Guid.Parse("BDFB8175-302A-4C74-A1C0-72F5DD461EA8");
        public static Guid AuditingConfirmed = Guid.Parse("33E95DF8-916A-4B04-B8B6-7CBAB85F53FA");
        public static Guid AuditingDueDate = Guid.Parse("0228BA19-BEBE-451D-B51B-B81F6BFE87E4");
        
        // Law tax return
        public static Guid IncomeTaxesMissionResponsible = Guid.Parse("3FDAE1A7-14CB-4B0E-B60D-6F32A8A7E6DC");
		public static Guid IncomeTaxesRespiteClaimed = Guid.Parse("4c8114e8-38e7-4ecb-8e56-d1e2312fb348");
		public static Guid IncomeTaxesIndividualRespiteGranted = Guid.Parse("b18dd6fe-67bb-47f2-88fb-f050ec6ca16e");
		public static Guid IncomeTaxesStarted = Guid.Parse("32E40629-D487-444D-8D0E-EE05F3B7A5A0");
        public static Guid IncomeTaxesFinished = Guid.Parse("AB0900AC-958A-44F2-A3D2-00ED0BFF431F");
        public static Guid IncomeTaxesToCustomer = Guid.Parse("FB015C6C-0966-437D-B0D4-13F875ACCDA7");
        public static Guid IncomeTaxesSigned = Guid.Parse("E1F8A833-5E68-479E-AAC4-54CE93A23762");
        public static Guid IncomeTaxesReadyToExport = Guid.Parse("0AD5693E-0034-4BCD-B1E4-EECBD1667E05");
        public static Guid IncomeTaxesExported = Guid.Parse("B27DB6AE-99B4-4BC3-893D-4EAADCD60D76");
        public static Guid IncomeTaxesSubmitted = Guid.Parse("984F1DDD-3988-4C54-B4D9-216AB42185C6");
        public static Guid IncomeTaxesConfirmed = Guid.Parse("EC507A52-51D5-4078-B4C6-0EBFBE77866D");
        public static Guid IncomeTaxesDueDate = Guid.Parse("08099C59-FA91-458F-AD1F-78771CB7F9D9");

		// Law specific entries
		public static Guid StatementOfIncomeMissionResponsible = Guid.Parse("37E64346-2E00-4FE5-BC9D-23FE2C025D03");

		public static Guid ContractInsuranceMissionResponsible = Guid.Parse("F8407A49-217D-4FE1-93BB-806633827003");
        public static Guid StatementOfRevenueResponsible = Guid.Parse("F7B85AB0-532C-463C-938A-88E52AFD6821");

		public static Guid StatementOfInterestMissionResponsible = Guid.Parse("92AA02C1-C92E-49D2-BE28-EEC3EB02C870");

		public static Guid DividendLimitSmallCompanyMissionResponsible = Guid.Parse("F56F9846-3E86-4963-A43B-BA3E54181923");

		// "Law Reko"
		public static Guid RekoRisk = Guid.Parse("165F25BC-7B26-4CAF-A02C-CFCA8D48D4AD");
        public static Guid RekoKnowledge = Guid.Parse("05879AC8-C79F-4B3A-8909-1D531F1B846A");
        public static Guid RekoPlan = Guid.Parse("267EFF4A-1120-4C2A-82D9-F5825E57355F");
        public static Guid RekoMissionLetter = Guid.Parse("C7B3A6C7-0BE2-47FE-A253-2C6652D69CAA");
        public static Guid RekoSystemDoc = Guid.Parse("F32BB116-C5CD-4A95-BE9C-5A6EE75D99E1");
        public static Guid RekoHistory = Guid.Parse("E8C70BBB-AF24-4640-B53D-7E52D0559309");
        
        #region Constructor & ICloneable members

        /// <summary>
        /// Creates an empty Activity and lets ObjectHelper.AssignViaReflection fill it from this
        /// instance. The constructor runs first, so anything the helper does not assign keeps the
        /// constructor's defaults.
        /// </summary>
        public object Clone()
        {
            Activity clone = new Activity();
            ObjectHelper.AssignViaReflection(clone, this);

            return clone;
        }

        /// <summary>
        /// Call this before changing an existing activity, because the snapshot must be taken while
        /// the fields still hold their stored values. For objects where IsNew is true, no snapshot
        /// is taken and OriginalBusinessObject is left as it was.
        /// </summary>
        public void PrepareForEdit()
        {
            if (!IsNew)
                OriginalBusinessObject = Clone() as Activity;
        }
        #endregion

        #region Validation

        /// <summary>
        /// Clears earlier results first, then runs every check without stopping, so one call can
        /// record several errors. For example, a new unnamed activity with no mission and
        /// UserDefined false gets three entries, plus a fourth if the uniqueness check also fails.
        /// </summary>
        public override bool Validate(ServerBLL serverBLL)
        {
            ResetValidation();

            #region Validate MissionId

            // Only HasValue is checked, so any Guid passes, including Guid.Empty.
            if (!MissionId.HasValue)
                AddErrorDescription("MissionId", "Uppdrag måste anges.");

            #endregion

            #region Validate UserDefined

            if (!UserDefined)
                AddErrorDescription("UserDefined", "Kan inte ändra/skapa standardaktiviteter.");

            #endregion

            #region Validate Name

            // Both name checks report under the key "Name". An empty name that is also judged not
            // unique therefore calls AddErrorDescription twice with the same key.
            if (Name.IsEmpty())
                AddErrorDescription("Name", "Namn måste anges.");

            // This runs even when the name is empty. The uniqueness rule itself lives in
            // serverBLL.Activities.IsNameUnique, which receives the whole object.
            if (!serverBLL.Activities.IsNameUnique(this))
                AddErrorDescription("Name", "Namnet måste vara unikt.");

            #endregion

            // The result comes from the inherited HasWarning state, read only after all checks
            // have run.
            return !HasWarning;
        }

        /// <summary>
        /// Adds no checks of its own. A false from IsOkToDelete is passed straight back along with
        /// the message it produced; true means the delete may go ahead.
        /// </summary>
        public override bool ValidateBeforeDelete(ServerBLL serverBLL, out string errorMessage)
        {
            // An out parameter must be assigned on every path. This empty default is replaced by
            // IsOkToDelete on the next line.
            errorMessage = string.Empty;

            if (!serverBLL.Activities.IsOkToDelete(ActivityId, out errorMessage))
                return false;

            return true;
        }
        #endregion

        #region Properties

        /// <summary>
        /// Unlike the other setters in this class, this one raises no OnPropertyChanged, so
        /// listeners are not told when the mission changes.
        /// </summary>
        public Guid? MissionId
        {
            get { return _missionId; }
            set
            {
                _missionId = value;
            }
        }
        /// <summary>
        /// Supplies the base class's identity: an activity is identified by its ActivityId.
        /// </summary>
        public override Guid GetUniqueId()
        {
            return ActivityId;
        }

        /// <summary>
        /// Each setter from here on stores the value first and then raises OnPropertyChanged with
        /// its own property name, so handlers already see the new value.
        /// </summary>
        public Guid ActivityId
        {
            get { return _activityId; }
            set
            {
                _activityId = value;
                OnPropertyChanged("ActivityId");
            }
        }

        public int SortKey
        {
            get { return _sortKey; }
            set
            {
                _sortKey = value;
                OnPropertyChanged("SortKey");
            }
        }

        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                OnPropertyChanged("Name");
            }
        }

        public string ShortName
        {
            get { return _shortName; }
            set
            {
                _shortName = value;
                OnPropertyChanged("ShortName");
            }
        }

        public ActivityTypeEnum ActivityType
        {
            get { return _activityType; }
            set
            {
                _activityType = value;
                OnPropertyChanged("ActivityType");
            }
        }

        public bool UserDefined
        {
            get { return _userDefined; }
            set
            {
                _userDefined = value;
                OnPropertyChanged("UserDefined");
            }
        }

        public bool Active
        {
            get { return _active; }
            set
            {
                _active = value;
                OnPropertyChanged("Active");
            }
        }
        #endregion
    }
}
