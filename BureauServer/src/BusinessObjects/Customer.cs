/*
 * Holds one client of a bureau: its register data, mission and application selections, fiscal
 * years and contact persons. Its setters raise property-change notifications so bound views stay
 * current. Before a save, AdjustBeforeSave normalises numbers and clears fields that do not apply
 * to the customer type, then Validate records errors and warnings, several of them by querying
 * other customers and program users through ServerBLL. CustomerAsXML serialises the customer for
 * the KlientInterop integration calls, and IsXMLRetValueOk turns the XML reply into TimeError
 * entries. PrepareForUpdate and Clone keep an unchanged snapshot that Validate compares against,
 * and static helpers map enum values to display labels.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Util.Diagnostics;
using Util.DataTypeExtension;
using Util.Object;
using BureauInterop.Klient;
using Util.DataClasses;
using Util.DataTypes;
using System.Xml;
using System.IO;
using Util.Assembly;
using BureauServer.Database;

namespace BureauServer.BusinessObjects
{
    /// <summary>
    /// Implements ICloneable through Clone, which PrepareForUpdate uses to keep an unchanged copy
    /// in OriginalBusinessObject. The public list fields are filled from outside and may be null;
    /// several members check them for null before use, while others iterate them directly.
    /// </summary>
    public class Customer : BusinessObject, ICloneable
    {
        #region Fields (31)

        /// <summary>
        /// Read by DisplayCheckedOut and CheckedOutToolTip; only entries whose CheckedOut flag is
        /// set count.
        /// </summary>
        public List<CheckOut> CheckOuts;
        public List<CheckPoint> CheckPoints;
        /// <summary>
        /// The first entry supplies every DisplayFirstCustomerPerson* value; Clone copies the list
        /// and each person's UserFields.
        /// </summary>
        public List<CustomerPerson> CustomerPersons;
        /// <summary>
        /// GetFiscalYearString and CreateFirstFiscalYears use this list without a null check, so it
        /// must exist before they are called; Validate rejects two entries with the same end date.
        /// </summary>
        public List<FiscalYear> FiscalYears;
        public List<Note> Notes;
        /// <summary>
        /// Validate rejects any customer number containing one of these characters; the escaped
        /// sequences in the literal stand for a double quote and a backslash.
        /// </summary>
        public const string CustomerNoUnallowedChars = "<>:\"/\\|*?";
        private bool integrateWithOtherApps;
        // user fields
        private string customerPersonsContactFirstName;
        /// <summary>
        /// These contact values are separate from CustomerPersons and feed the contact display name
        /// and the Reference element in CustomerAsXML.
        /// </summary>
        private string customerPersonsContactLastName;
        private string customerPersonsContactPhone1;
        private string customerPersonsContactPhone2;
        private string customerPersonsContactPhoneMobile;
        private string customerPersonsContactEmail;

        /// <summary>
        /// Checked in Validate through UserField.ValidateListOfUserFields and then field by field;
        /// Clone replaces it with a CloneList copy.
        /// </summary>
        private List<UserField> userFields;
        /// <summary>
        /// Raw values for ten user columns. The UserField0 to UserField9 getters pass them through
        /// UserFieldDataManager.GetUserFieldDisplayString, so reading a property can return
        /// different text from what was assigned.
        /// </summary>
        private string userField0;
        private string userField1;
        private string userField2;
        private string userField3;
        private string userField4;
        private string userField5;
        private string userField6;
        private string userField7;
        private string userField8;
        private string userField9;
        /// <summary>
        /// Plain flags without change notification; Validate checks the MissionSelections object,
        /// not these booleans.
        /// </summary>
        private bool hasMissionAccounting;
        private bool hasMissionSalaries;
        private bool hasMissionVATAndEmploymentTaxes;
        private bool hasMissionAnnualAccounting;
        private bool hasMissionCorpGroupAccounting;
        private bool hasMissionAuditing;
        private bool hasMissionIncomeTaxes;
        private bool hasMissionStatementOfIncome;
        private bool hasMissionContractInsurance;
        private bool hasMissionStatementOfRevenue;
        private bool hasMissionStatementOfInterest;
        private bool hasMissionDividendLimitSmallCompany;
        /// <summary>
        /// Display texts set from outside and only stored here.
        /// </summary>
        private string displayResponsibleProgramUser;
        private string displayCustomerCategory;
        private string displayLineOfTrade;

        /// <summary>
        /// Both selection objects may be null. Validate and SetStandardApplication skip their
        /// checks in that case, while the authorisation methods and
        /// ProgramUserIsAnyKindOfResponsible dereference them directly.
        /// </summary>
        private CustomerMissionSelections _missionSelections;
        private CustomerApplicationSelections _applicationSelections;

        /// <summary>
        /// Both start as Unknown; SetStandardApplication derives a value from
        /// ApplicationSelections, and Validate accepts only the members it lists for each.
        /// </summary>
        private ApplEnum standardAccountingApplication = ApplEnum.Unknown;
        private ApplEnum standardSalariesApplication = ApplEnum.Unknown;

        private int? _latestRekoYear;

        /// <summary>
        /// Backing flags for notifying properties; AdjustBeforeSave clears _EUTrade when
        /// _VATReturns is false.
        /// </summary>
        private bool _VATReturns;
        private bool _EUTrade;
        private bool _employerDeclaration;
        /// <summary>
        /// The six task-notice flags together feed HasTaskNotice.
        /// </summary>
        private bool _taskNoticeVATReturns;
        private bool _taskNoticePeriodicSummary;
        private bool _taskNoticeEmployerContributions;
        private bool _taskNoticeStatementOfIncome;
        private bool _taskNoticeIncomeTax;
        private bool _taskNoticeExciseTax;

        /// <summary>
        /// Starts as ExpandedFrozen, so a group parent shows the frozen image until the state is
        /// changed.
        /// </summary>
        private GroupParentExpanded isGroupParentExpanded = GroupParentExpanded.ExpandedFrozen;

        private bool _isLastGrouped;
        
        /// <summary>
        /// Created on first read of AffectedCustomerPersonCustomers.
        /// </summary>
        private List<Guid> _affectedCustomerPersonCustomers;
        /// <summary>
        /// Cache for DisplayOrgNo; the OrgNo setter resets it to null so the next read recomputes
        /// it from the new value.
        /// </summary>
        private string displayOrgNo;
        /// <summary>
        /// Set from outside; they drive DisplayCurrentFiscalYear and both income-tax period
        /// properties.
        /// </summary>
        private DateTime? _currentFiscalYearStartDate;
        private DateTime? _currentFiscalYearEndDate;
        private Guid _bureauId;
        private Guid? _customerCategoryId;
        /// <summary>
        /// Cached related objects: each is cleared when its id property is set and filled again by
        /// its Set method or, for the two countries, by a dictionary lookup on first read.
        /// </summary>
        private CustomerCategory _customerCategory;
        private Guid? _lineOfTradeId;
        private LineOfTrade _lineOfTrade;
        private Guid? _countryId;
        private Country _country;
        private Guid? _boardCountryId;
        private Country _boardCountry;
        private Guid? _responsibleProgramUserId;
        private ProgramUser _responsibleProgramUser;
        /// <summary>
        /// The identity returned by GetUniqueId and changed by SetUniqueId.
        /// </summary>
        private Guid _customerId;
        private string _customerNo;
        private string _orgNo;
        private string _firstName;
        private string _lastName;
        private string _companyName;
        private string _address;
        private string _zipCode;
        private string _city;
        private string _visitingAddress;
        private string _phone;
        private string _fax;
        private string _phoneMobile;
        private string _email;
        private string _homePage;
        private string _boardSite;
        private CustomerTypeEnum _customerType;
        private CivilStatusEnum _civilStatus;
        private string _motherOrgNo;
        private string _spousePNo;
        private int? _deathYear;
        private Guid? _groupParentCustomerId;
        private decimal? _stocksA;
        private decimal? _stocksB;
        private decimal? _nomValueA;
        private decimal? _nomValueB;
        private int? _votesA;
        private int? _votesB;
        private decimal? _maleEmpl;
        private decimal? _femaleEmpl;
        private CustomerStatusEnum _customerStatus;
        private DateTime? _importUpdated;
        private string _bokfUser;
        private string _bokfPwd;
        private string _phone2;
        private string _address2;
        private string _eAN;
        private string _vAT;
        private decimal? _creditLimit;
        private string _bG;
        private string _pG;
        private string _shortName;
        private string _sortKey;
        private string _districtCode;
        /// <summary>
        /// These become the UpdateTid and UpdateAdmin elements in CustomerAsXML, each also
        /// requiring the matching integration to be enabled for the bureau.
        /// </summary>
        private bool _updateTid;
        private bool _updateAdmin;
        private bool _aBOwnedHB;
        private Guid? _onlineCompanyGuid;
        private bool _onlineSMS;
        private RespiteTypeEnum _respiteType;
        private AnnualReportTypeEnum _annualReportType;
        private RSVMediaEnum _rSVMedia;
        private SkdTypeEnum _skdType;
        private Guid? _skdProgramUserId;
        private VATPeriodEnum _vATPeriod;
        private PeriodicSummaryPeriodEnum _periodicSummaryPeriod;
        private PeriodicSummaryTypeEnum _periodicSummaryType;
        /// <summary>
        /// Written only by SetDisplayGroupParent.
        /// </summary>
        private string _displayGroupParent = string.Empty;

        #endregion Fields

        #region Constructors (1)

        /// <summary>
        /// Leaves every field at its default; SetDefaultValues supplies the values a new customer
        /// should start with, including a RespiteType that the zero default does not match.
        /// </summary>
        public Customer()
        {
        }

        #endregion Constructors

        #region Classes (1)

        /// <summary>
        /// One error entry parsed from the integration reply by IsXMLRetValueOk; CustomerNo stays
        /// null for an entry that the parser treats as not tied to a customer, and such an entry is
        /// reused or dropped.
        /// </summary>
        public class TimeError
        {
            #region Properties (4)

            /// <summary>
            /// Set from an IsError element whose integer content equals 1; any other integer gives
            /// false.
            /// </summary>
            public bool IsError { get; set; }

            public string CustomerNo { get; set; }

            public int ErrorId { get; set; }   

            public string ErrorText { get; set; }

            #endregion Properties
        }

        #endregion Classes

        #region Properties (150)

        public bool IntegrateWithOtherApps
        {
            get { return this.integrateWithOtherApps; }
            set { this.integrateWithOtherApps = value; }
        }

        /// <summary>
        /// Setting either name part also notifies CustomerPersonsContactDisplayName, which is built
        /// from both parts.
        /// </summary>
        public string CustomerPersonsContactFirstName
        {
            get { return customerPersonsContactFirstName; }
            set
            {
                customerPersonsContactFirstName = value;
                OnPropertyChanged("CustomerPersonsContactFirstName");
                OnPropertyChanged("CustomerPersonsContactDisplayName");
            }
        }

        public string CustomerPersonsContactLastName
        {
            get { return customerPersonsContactLastName; }
            set
            {
                customerPersonsContactLastName = value;
                OnPropertyChanged("CustomerPersonsContactLastName");
                OnPropertyChanged("CustomerPersonsContactDisplayName");
            }
        }

        /// <summary>
        /// The getter falls back to the second phone when the first is empty. The setter stores
        /// nothing; it only raises change notifications for the three phone properties.
        /// </summary>
        public string CustomerPersonsContactPhone
        {
            get
            {
                if (customerPersonsContactPhone1.IsEmpty())
                    return CustomerPersonsContactPhone2;
                else
                    return CustomerPersonsContactPhone1;
            }

            set
            {
                OnPropertyChanged("CustomerPersonsContactPhone1");
                OnPropertyChanged("CustomerPersonsContactPhone2");
                OnPropertyChanged("CustomerPersonsContactPhone");
            }
        }

        /// <summary>
        /// Also notifies the combined CustomerPersonsContactPhone, whose value depends on this one.
        /// </summary>
        public string CustomerPersonsContactPhone1
        {
            get { return customerPersonsContactPhone1; }
            set
            {
                customerPersonsContactPhone1 = value;
                OnPropertyChanged("CustomerPersonsContactPhone1");
                OnPropertyChanged("CustomerPersonsContactPhone");
            }
        }

        public string CustomerPersonsContactPhone2
        {
            get { return customerPersonsContactPhone2; }
            set
            {
                customerPersonsContactPhone2 = value;
                OnPropertyChanged("CustomerPersonsContactPhone2");
                OnPropertyChanged("CustomerPersonsContactPhone");
            }
        }

        public string CustomerPersonsContactPhoneMobile
        {
            get { return customerPersonsContactPhoneMobile; }
            set
            {
                customerPersonsContactPhoneMobile = value;
                OnPropertyChanged("CustomerPersonsContactPhoneMobile");
            }
        }

        public string CustomerPersonsContactEmail
        {
            get { return customerPersonsContactEmail; }
            set
            {
                customerPersonsContactEmail = value;
                OnPropertyChanged("CustomerPersonsContactEmail");
            }
        }

        public List<UserField> UserFields
        {
            get { return userFields; }
            set { userFields = value; }
        }

        /// <summary>
        /// The getter returns the display text that UserFieldDataManager gives for the stored raw
        /// value, and the setter stores the raw value unchanged; UserField1 to UserField9 follow
        /// the same pattern.
        /// </summary>
        public string UserField0
        {
            get { return ServerBLL.UserFieldDataManager.GetUserFieldDisplayString(userField0); }
            set { userField0 = value; }
        }

        public string UserField1
        {
            get { return ServerBLL.UserFieldDataManager.GetUserFieldDisplayString(userField1); }
            set { userField1 = value; }
        }

        public string UserField2
        {
            get { return ServerBLL.UserFieldDataManager.GetUserFieldDisplayString(userField2); }
            set { userField2 = value; }
        }

        public string UserField3
        {
            get { return ServerBLL.UserFieldDataManager.GetUserFieldDisplayString(userField3); }
            set { userField3 = value; }
        }

        public string UserField4
        {
            get { return ServerBLL.UserFieldDataManager.GetUserFieldDisplayString(userField4); }
            set { userField4 = value; }
        }

        public string UserField5
        {
            get { return ServerBLL.UserFieldDataManager.GetUserFieldDisplayString(userField5); }
            set { userField5 = value; }
        }

        public string UserField6
        {
            get { return ServerBLL.UserFieldDataManager.GetUserFieldDisplayString(userField6); }
            set { userField6 = value; }
        }

        public string UserField7
        {
            get { return ServerBLL.UserFieldDataManager.GetUserFieldDisplayString(userField7); }
            set { userField7 = value; }
        }

        public string UserField8
        {
            get { return ServerBLL.UserFieldDataManager.GetUserFieldDisplayString(userField8); }
            set { userField8 = value; }
        }

        public string UserField9
        {
            get { return ServerBLL.UserFieldDataManager.GetUserFieldDisplayString(userField9); }
            set { userField9 = value; }
        }

        /// <summary>
        /// The HasMission* properties are plain flags with no change notification.
        /// </summary>
        public bool HasMissionAccounting
        {
            get { return hasMissionAccounting; }
            set { hasMissionAccounting = value; }
        }

        public bool HasMissionSalaries
        {
            get { return hasMissionSalaries; }
            set { hasMissionSalaries = value; }
        }

        public bool HasMissionVATAndEmploymentTaxes
        {
            get { return hasMissionVATAndEmploymentTaxes; }
            set { hasMissionVATAndEmploymentTaxes = value; }
        }

        public bool HasMissionAnnualAccounting
        {
            get { return hasMissionAnnualAccounting; }
            set { hasMissionAnnualAccounting = value; }
        }

        public bool HasMissionCorpGroupAccounting
        {
            get { return hasMissionCorpGroupAccounting; }
            set { hasMissionCorpGroupAccounting = value; }
        }

        public bool HasMissionAuditing
        {
            get { return hasMissionAuditing; }
            set { hasMissionAuditing = value; }
        }

        public bool HasMissionIncomeTaxes
        {
            get { return hasMissionIncomeTaxes; }
            set { hasMissionIncomeTaxes = value; }
        }

        public bool HasMissionStatementOfIncome
        {
            get { return hasMissionStatementOfIncome; }
            set { hasMissionStatementOfIncome = value; }
        }

        public bool HasMissionContractInsurance
        {
            get { return hasMissionContractInsurance; }
            set { hasMissionContractInsurance = value; }
        }

        public bool HasMissionStatementOfRevenue
        {
            get { return hasMissionStatementOfRevenue; }
            set { hasMissionStatementOfRevenue = value; }
        }

        public bool HasMissionStatementOfInterest
        {
            get { return hasMissionStatementOfInterest; }
            set { hasMissionStatementOfInterest = value; }
        }

        public bool HasMissionDividendLimitSmallCompany
        {
            get { return hasMissionDividendLimitSmallCompany; }
            set { hasMissionDividendLimitSmallCompany = value; }
        }

        public string DisplayResponsibleProgramUser
        {
            get { return displayResponsibleProgramUser; }
            set { displayResponsibleProgramUser = value; }
        }

        public string DisplayCustomerCategory
        {
            get { return displayCustomerCategory; }
            set { displayCustomerCategory = value; }
        }

        public string DisplayLineOfTrade
        {
            get { return displayLineOfTrade; }
            set { displayLineOfTrade = value; }
        }

        /// <summary>
        /// Assigned from outside; Clone gives the copy its own clone of this object.
        /// </summary>
        public CustomerMissionSelections MissionSelections
        {
            get { return _missionSelections; }
            set { _missionSelections = value; }
        }

        public CustomerApplicationSelections ApplicationSelections
        {
            get { return _applicationSelections; }
            set { _applicationSelections = value; }
        }

        /// <summary>
        /// True only for Privatperson and EnskildFirma; the CustomerType setter raises
        /// notifications for this and the two showMode properties.
        /// </summary>
        public bool isNaturalPerson => ((CustomerType == CustomerTypeEnum.Privatperson) || (CustomerType == CustomerTypeEnum.EnskildFirma));

        /// <summary>
        /// Returns "Visible" for a natural person and "Collapsed" otherwise; showModeRespiteCompany
        /// is always the opposite string.
        /// </summary>
        public string showModeRespiteNaturalPerson => isNaturalPerson ? "Visible" : "Collapsed";

        public string showModeRespiteCompany => isNaturalPerson ? "Collapsed" : "Visible";

        public int? LatestRekoYear
        {
            get { return _latestRekoYear; }
            set { _latestRekoYear = value; }
        }

        /// <summary>
        /// Raises a notification on every set, even when the value does not change.
        /// </summary>
        public ApplEnum StandardAccountingApplication
        {
            get { return standardAccountingApplication; }
            set { standardAccountingApplication = value; OnPropertyChanged("StandardAccountingApplication"); }
        }

        public ApplEnum StandardSalariesApplication
        {
            get { return standardSalariesApplication; }
            set { standardSalariesApplication = value; OnPropertyChanged("StandardSalariesApplication"); }
        }

        /// <summary>
        /// VATReturns and EUTrade are linked: AdjustBeforeSave clears EUTrade whenever VATReturns
        /// is false.
        /// </summary>
        public bool VATReturns
        {
            get { return _VATReturns; }
            set { _VATReturns = value; OnPropertyChanged("VATReturns"); }
        }

        public bool EUTrade
        {
            get { return _EUTrade; }
            set { _EUTrade = value; OnPropertyChanged("EUTrade"); }
        }

        public bool EmployerDeclaration
        {
            get { return _employerDeclaration; }
            set { _employerDeclaration = value; OnPropertyChanged("EmployerDeclaration"); }
        }

        /// <summary>
        /// True when any of the six task-notice flags is set, false only when all are clear.
        /// </summary>
        public bool HasTaskNotice => TaskNoticeEmployerContributions || TaskNoticeExciseTax || TaskNoticePeriodicSummary || TaskNoticeIncomeTax || TaskNoticeStatementOfIncome || TaskNoticeVATReturns;

        public bool TaskNoticeVATReturns
        {
            get { return _taskNoticeVATReturns; }
            set { _taskNoticeVATReturns = value; OnPropertyChanged("TaskNoticeVATReturns"); }
        }

        public bool TaskNoticePeriodicSummary
        {
            get { return _taskNoticePeriodicSummary; }
            set { _taskNoticePeriodicSummary = value; OnPropertyChanged("TaskNoticePeriodicSummary"); }
        }

        public bool TaskNoticeEmployerContributions
        {
            get { return _taskNoticeEmployerContributions; }
            set { _taskNoticeEmployerContributions = value; OnPropertyChanged("TaskNoticeEmployerContributions"); }
        }

        public bool TaskNoticeStatementOfIncome
        {
            get { return _taskNoticeStatementOfIncome; }
            set { _taskNoticeStatementOfIncome = value; OnPropertyChanged("TaskNoticeStatementOfIncome"); }
        }

        public bool TaskNoticeIncomeTax
        {
            get { return _taskNoticeIncomeTax; }
            set { _taskNoticeIncomeTax = value; OnPropertyChanged("TaskNoticeIncomeTax"); }
        }

        public bool TaskNoticeExciseTax
        {
            get { return _taskNoticeExciseTax; }
            set { _taskNoticeExciseTax = value; OnPropertyChanged("TaskNoticeExciseTax"); }
        }

        #region xml methods
        /// <summary>
        /// Writes one element with value as its text; CustomerAsXML uses it for every field, so
        /// each becomes a child of the Customer element.
        /// </summary>
        protected void WriteElement(ref XmlTextWriter w, String element, String value)
        {
            w.WriteStartElement(element);
            w.WriteValue(value);
            w.WriteEndElement();
        }
        #endregion

        /// <summary>
        /// True only for CustomerStatusEnum.Active.
        /// </summary>
        private bool IsActive()
        {
            return CustomerStatus == CustomerStatusEnum.Active;
        }

        /// <summary>
        /// Builds one string with every fiscal year as start and end separated by a tab, entries
        /// separated by semicolons: two years give "start1&lt;tab&gt;end1;start2&lt;tab&gt;end2",
        /// an empty list gives an empty string.
        /// </summary>
        private string GetFiscalYearString()
        {
            StringBuilder sb = new StringBuilder();

            // first suppresses the semicolon before the first entry, so no separator leads or
            // trails.
            bool first = true;
            foreach (FiscalYear fy in FiscalYears)
            {
                if (!first)
                { sb.Append(";"); }
                // Both dates are formatted with ToStringISODate.
                sb.Append(fy.StartDate.ToStringISODate());
                sb.Append("\t");
                sb.Append(fy.EndDate.ToStringISODate());

                first = false;
            }
            return sb.ToString();
        }

        /// <summary>
        /// Maps the type to the single letter written as CustomerType in CustomerAsXML; All and
        /// NaturalPerson have no case and give an empty string.
        /// </summary>
        public string GetCustomerType()
        {
            switch (CustomerType)
            {
                case CustomerTypeEnum.AB:
                    return "A";
                case CustomerTypeEnum.HB:
                    return "H";
                case CustomerTypeEnum.Stiftelse:
                    return "S";
                case CustomerTypeEnum.EnskildFirma:
                    return "E";
                case CustomerTypeEnum.Privatperson:
                    return "P";
                case CustomerTypeEnum.Foretag:
                    return "F";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Joins the contact name parts with AppendToResult: last name, ", " and first name when
        /// lastNameFirst is true, otherwise first name, a space and last name. Exceptions are
        /// reported with Debug.ExceptionAlert and rethrown.
        /// </summary>
        public string GetCustomerContactNameForXML(bool lastNameFirst)
        {
            try
            {
                if (lastNameFirst)
                    return CustomerPersonsContactLastName.AppendToResult(CustomerPersonsContactFirstName, ", ");
                else
                    return CustomerPersonsContactFirstName.AppendToResult(CustomerPersonsContactLastName, " ");
            }
            catch (Exception e)
            {
                Debug.ExceptionAlert(e);
                throw e;
            }

        }

        /// <summary>
        /// Maps the status to the letter written as Active in CustomerAsXML; All has no case and
        /// gives an empty string.
        /// </summary>
        private string GetCustomeStatusValue(CustomerStatusEnum customerStatus)
        {
            switch (customerStatus)
            {
                case CustomerStatusEnum.NotActive:
                    return "E";
                case CustomerStatusEnum.Prospect:
                    return "P";
                case CustomerStatusEnum.Active:
                    return "A";
                case CustomerStatusEnum.Stakeholder:
                    return "I";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Looks up the customer's category in ccList and returns its Category and Description.
        /// Both outputs start empty and stay empty when no category id is set or when Single throws
        /// for zero or several matches; that exception is only reported, not rethrown.
        /// </summary>
        private void GetCategoryCodeName(
            ObservableCollectionOfCustomerCategories ccList,
            out string categoryCode, out string categoryName)
        {
            categoryCode = string.Empty;
            categoryName = string.Empty;

            if (!CustomerCategoryId.HasValue)
                return;

            try
            {
                // Single demands exactly one entry with the id; both outputs are assigned only
                // after it succeeds.
                CustomerCategory cc = ccList.Where(lt => (lt.CustomerCategoryId == CustomerCategoryId)).Single();
                categoryCode = cc.Category;
                categoryName = cc.Description;
            }
            catch (Exception e)
            {
                Debug.ExceptionAlert(e);
            }
        }

        /// <summary>
        /// Returns an empty string for a missing or empty id; otherwise fetches the list from
        /// ServerBLL.ServerObject and returns the name of the single matching entry. Unlike
        /// GetCategoryCodeName, zero or several matches are reported and then rethrown, which
        /// aborts CustomerAsXML.
        /// </summary>
        public string GetLineOfTradeName()
        {
            if (!LineOfTradeId.HasValue || LineOfTradeId.Equals(Guid.Empty))
                return string.Empty;

            var ltList = ServerBLL.ServerObject.LinesOfTrade.GetList(true);
            try
            {
                LineOfTrade lineOfTrade = ltList.Where(lt => (lt.LineOfTradeId == LineOfTradeId)).Single();
                return lineOfTrade.LineOfTradeName;

            }
            catch (Exception e)
            {
                Debug.ExceptionAlert(e);
                throw e;
            }
        }

        /// <summary>
        /// Serialises the customer into an indented XML document with a Customer root and one child
        /// element per field. Session data of serverBLL supplies the bureau paths, integration
        /// switches and database server, while categories and lines of trade come from
        /// ServerBLL.ServerObject. Exceptions are rethrown.
        /// </summary>
        public string CustomerAsXML(ServerBLL serverBLL)
        {
            try
            {
                // The category list is fetched before writing starts and passed to
                // GetCategoryCodeName further down.
                var ccList = ServerBLL.ServerObject.CustomerCategories.GetList(true);

                StringWriter sw = new StringWriter();
                // The writer targets the in-memory StringWriter whose text is returned at the end.
                XmlTextWriter w = new XmlTextWriter(sw);
                w.Formatting = Formatting.Indented;
                w.WriteStartDocument();
                w.WriteStartElement("Customer");

                this.WriteElement(ref w, "CallingProgramName", AssemblyInfo.EntryAssemblyProduct);
                // Null bureau paths are written as empty strings, so these elements are always
                // present.
                this.WriteElement(ref w, "AdmPathCompany", (serverBLL.SessionData.Bureau.CompanyPathAdmin == null) ? "" : serverBLL.SessionData.Bureau.CompanyPathAdmin);
                this.WriteElement(ref w, "AdmCommonFiles", (serverBLL.SessionData.Bureau.CommonFilesPathAdmin == null) ? "" : serverBLL.SessionData.Bureau.CommonFilesPathAdmin);
                this.WriteElement(ref w, "TimePathCompany", (serverBLL.SessionData.Bureau.DatabaseNameTime == null) ? "" : serverBLL.SessionData.Bureau.DatabaseNameTime);
                string server = serverBLL.SessionData.DatabaseServerInstance;
                // "(local)" in the instance name is replaced with this machine's name; with a
                // machine called HOST, "(local)\INST" becomes "HOST\INST".
                server = server.Replace("(local)", Environment.MachineName);
                this.WriteElement(ref w, "TimeServer", server);
                // Each update flag is "1" only when both the customer's flag and the bureau's
                // integration setting are on, otherwise "0".
                this.WriteElement(ref w, "UpdateAdmin", (this.UpdateAdmin && serverBLL.SessionData.Bureau.IntegrationAdminIsEnabled(serverBLL.SessionData)) ? "1" : "0"); 
                this.WriteElement(ref w, "UpdateTid", (this.UpdateTid && serverBLL.SessionData.Bureau.IntegrationTimeIsEnabled(serverBLL.SessionData)) ? "1" : "0");
                this.WriteElement(ref w, "CustomerNo", CustomerNo);
                // The organisation number is written in its display form, not the saved form.
                this.WriteElement(ref w, "CompanyNo", Util.DataTypes.OrgNo.GetOrgNoForDisplay(OrgNo));
                this.WriteElement(ref w, "CustomerType", this.GetCustomerType());
                this.WriteElement(ref w, "Active", this.GetCustomeStatusValue(CustomerStatus));
                this.WriteElement(ref w, "FirstName", FirstName);
                this.WriteElement(ref w, "LastName", LastName);
                this.WriteElement(ref w, "CompanyName", CompanyName);
                this.WriteElement(ref w, "MobilePhone", PhoneMobile);
                this.WriteElement(ref w, "Email", Email);
                this.WriteElement(ref w, "Internet", HomePage);
                // Reference carries the contact person's name, first name first.
                this.WriteElement(ref w, "Reference", this.GetCustomerContactNameForXML(false));

                // With a responsible user the signature from serverBLL.ProgramUsers is written;
                // without one the element is still written, empty.
                if (ResponsibleProgramUserId.HasValue)
                {
                    ProgramUser pu = serverBLL.ProgramUsers.Get((Guid)ResponsibleProgramUserId);
                    this.WriteElement(ref w, "CustomerRespSign", pu.Signature);
                }
                else
                {
                    this.WriteElement(ref w, "CustomerRespSign", string.Empty);
                }
                this.WriteElement(ref w, "Address1", Address);
                this.WriteElement(ref w, "Address2", Address2);
                this.WriteElement(ref w, "PostCode", ZipCode);
                this.WriteElement(ref w, "City", City);
                // Country resolves lazily from CountryId; no country gives an empty code.
                this.WriteElement(ref w, "CountryCode", (Country != null) ? Country.CountryCode : string.Empty);
                this.WriteElement(ref w, "VisitingAddress", VisitingAddress);
                this.WriteElement(ref w, "EAN", EAN);
                this.WriteElement(ref w, "Telephone1", Phone);
                this.WriteElement(ref w, "Telephone2", Phone2);
                this.WriteElement(ref w, "Telefax", Fax);
                this.WriteElement(ref w, "VAT", VAT); 
                // A null CreditLimit gives an empty string, since ToString on a Nullable without a
                // value returns "".
                this.WriteElement(ref w, "CreditLimit", CreditLimit.ToString());
                this.WriteElement(ref w, "BG", BG);
                this.WriteElement(ref w, "PG", PG);
                this.WriteElement(ref w, "ShortName", ShortName);
                this.WriteElement(ref w, "SortKey", SortKey);
                string categoryCode;
                string categoryName;
                // Code and name come back empty when the category lookup fails, and both elements
                // are still written.
                this.GetCategoryCodeName(ccList, out categoryCode, out categoryName);
                this.WriteElement(ref w, "CategoryCode", categoryCode);
                this.WriteElement(ref w, "CategoryName", categoryName);
                this.WriteElement(ref w, "DistrictCode", DistrictCode);
                // GetLineOfTradeName can throw here when the id matches zero or several entries.
                this.WriteElement(ref w, "LineOfTrade", GetLineOfTradeName());
                // GetFiscalYearString iterates FiscalYears directly, so the list must be set by
                // now.
                this.WriteElement(ref w, "FiscalYears", this.GetFiscalYearString());

                w.WriteEndElement();
                w.WriteEndDocument();
                // Closing the writer flushes everything into sw before its text is read.
                w.Close();

                return sw.ToString();
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        // Contains controls for return value of xml string, and updates a member list of errors.
        // returns true if value was ok
        private bool IsXMLRetValueOk(List<TimeError> ErrorList, string str)
        {
            // The entry currently being filled; field elements met before any Error element are
            // ignored because this is still null.
            TimeError timeError = null;

            try
            {
                // Scans the reply node by node. A Command element whose ReturnValue attribute is
                // "1" ends the scan with true at once; any exception, a missing attribute
                // included, is traced and gives false.
                XmlReader xmlReader = XmlReader.Create(new StringReader(str));
                while (xmlReader.Read())
                {
                    if (!xmlReader.Name.IsEmpty())
                    {
                        if (xmlReader.Name.Equals("Command"))
                        {
                            if (xmlReader.GetAttribute("ReturnValue").Equals("1"))
                                return true;
                        }
                        else if (xmlReader.Name.Equals("Error"))
                        {
                            // create a new object if first in the list or if previous is a boss error
                            if (timeError == null || timeError.CustomerNo != null)
                            {
                                // A new entry is added when none exists yet or the current one
                                // already has a customer number; otherwise the current entry is
                                // reused, so Error without a customer number followed by Error
                                // with customer C1 yields a single entry for C1.
                                timeError = new TimeError();
                                ErrorList.Add(timeError);
                            }
                        }
                        else if (xmlReader.Name.Equals("IsError"))
                        {
                            if (timeError != null)
                            {
                                // The element's text is read as an integer and only 1 counts as an
                                // error.
                                timeError.IsError = (xmlReader.ReadElementContentAsInt() == 1) ? true : false;
                            }
                        }
                        else if (xmlReader.Name.Equals("CustomerNo"))
                        {
                            if (timeError != null)
                            {
                                timeError.CustomerNo = xmlReader.ReadElementContentAsString();
                            }
                        }
                        else if (xmlReader.Name.Equals("ErrorId"))
                        {
                            if (timeError != null)
                            {
                                timeError.ErrorId = xmlReader.ReadElementContentAsInt();
                            }
                        }
                        else if (xmlReader.Name.Equals("ErrorText"))
                        {
                            if (timeError != null)
                            {
                                timeError.ErrorText = xmlReader.ReadElementContentAsString();
                            }
                        }
                    }
                }

                // if last was boss error, remove it, since we've recalculated boss error
                if (timeError != null && timeError.CustomerNo == null && ErrorList.Count() > 0)
                    ErrorList.RemoveAt(ErrorList.Count() - 1);

                // Reaching the end without a successful Command means failure; entries already
                // added to ErrorList stay there for the caller.
                return false;
            }
            catch (Exception e)
            {
                Trace.ExceptionWrite("Exception in IsXMLRetValueOk", e);
                return false;
            }
        }

        /// <summary>
        /// Sends the XML from CustomerAsXML to KlientInterop for a check, traces the raw reply and
        /// lets IsXMLRetValueOk decide the result and append parsed errors to ErrorList. Any
        /// exception is reported and traced and gives false.
        /// </summary>
        public bool IntegrationCheckSaveCustomer(List<TimeError> ErrorList, string CustomerAsXML)
        {
            try
            {
                Trace.Write("IntegrationCheckSaveCustomer start");

                string xmlRetVal = KlientInterop.IntegrationCheckSaveCustomer(CustomerAsXML);

                Trace.Write("IntegrationSaveCustomer done. Return" + xmlRetVal);

                return IsXMLRetValueOk(ErrorList, xmlRetVal);
            }
            catch (Exception e)
            {
                Debug.ExceptionAlert(e);
                Trace.Write("IntegrationCheckSaveCustomer exception:" + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Passes the XML to KlientInterop.IntegrationSaveCustomer and returns its result; unlike
        /// the check call no reply is parsed, and an exception gives false.
        /// </summary>
        public bool IntegrationSaveCustomer(string CustomerAsXML)
        {
            try
            {
                Trace.Write("IntegrationSaveCustomer start");
                bool b = KlientInterop.IntegrationSaveCustomer(CustomerAsXML);
                Trace.Write("IntegrationSaveCustomer done. Returns "  + ((b) ? "OK" : "Error"));
                return b;
            }
            catch (Exception e)
            {
                Debug.ExceptionAlert(e);
                Trace.Write("IntegrationSaveCustomer exception:" + e.Message);
                return false;
            }
        }

        #region BusinessObject overrides

        /// <summary>
        /// Defaults for a new customer after the base defaults: active, no respite, no submission
        /// medium, both integration updates on, not HB-owned, paper annual report and no standard
        /// applications. RespiteType needs this because its enum has no member for zero.
        /// </summary>
        public override void SetDefaultValues()
        {
            base.SetDefaultValues();
            this.CustomerStatus = CustomerStatusEnum.Active;
            this.RespiteType = RespiteTypeEnum.NoRespite;
            this.RSVMedia = RSVMediaEnum.NotUsed;
            this.UpdateTid = true;
            this.UpdateAdmin = true;
            this.ABOwnedHB = false;
            this.AnnualReportType = AnnualReportTypeEnum.Paper;
            this.StandardAccountingApplication = ApplEnum.Unknown;
            this.StandardSalariesApplication = ApplEnum.Unknown;
        }

        /// <summary>
        /// The customer id is the key the base class uses to identify this object.
        /// </summary>
        public override Guid GetUniqueId()
        {
            return CustomerId;
        }

        public override void SetUniqueId(Guid id)
        {
            CustomerId = id;
        }

        /// <summary>
        /// Swedish display label for a respite type; a value with no case, such as the zero
        /// default, gives "#NYI#".
        /// </summary>
        public static string GetRespiteTypeName(RespiteTypeEnum type)
        {
            switch (type)
            {
                case RespiteTypeEnum.NoRespite:
                    return "Inget anstånd";
                case RespiteTypeEnum.IndividualRespite:
                    return "Individuellt anstånd";
                case RespiteTypeEnum.BureauRespite:
                    return "Byråanstånd";
                case RespiteTypeEnum.ManualSignature:
                    return "Manuell underskrift";
                case RespiteTypeEnum.ElectronicSignature:
                    return "E-signatur";
            }
            return "#NYI#";
        }

        /// <summary>
        /// Label for a submission medium; NotUsed gives "#", values without a case give "#NYI#".
        /// </summary>
        public static string GetRSVMediaName(RSVMediaEnum type)
        {
            switch (type)
            {
                case RSVMediaEnum.NotUsed:
                    return "#";
                case RSVMediaEnum.PaperForm:
                    return "Blankett";
                case RSVMediaEnum.SRU:
                    return "SRU";
                case RSVMediaEnum.ELDA:
                    return "ELDA";
            }
            return "#NYI#";
        }

        /// <summary>
        /// Labels for the declaration type; values without a case fall through to "?".
        /// </summary>
        public static string GetSkdTypeName(SkdTypeEnum type)
        {
            switch (type)
            {
                case SkdTypeEnum.NotUsed:
                    return "Ej vald";
                case SkdTypeEnum.PaperCustomer:
                    return "Skd via papper (kunden)";
                case SkdTypeEnum.eSKDCustomer:
                    return "eSKD (kunden)";
                case SkdTypeEnum.eSKDBureau:
                    return "eSKD (byrån)";
                case SkdTypeEnum.PaperBureau:
                    return "Skd via papper (byrån)";
                default:
                    break;
            }
            return "?";
        }

        /// <summary>
        /// NotUsed gives an empty label here, while DisplayVATPeriod shows a text for the same
        /// value.
        /// </summary>
        public static string GetVATPeriodName(VATPeriodEnum type)
        {
            switch (type)
            {
                case VATPeriodEnum.NotUsed:
                    return "";
                case VATPeriodEnum.OneMonth:
                    return "1 månad efter redovisad period";
                case VATPeriodEnum.TwoMonths:
                    return "2 månader efter redovisad period";
                case VATPeriodEnum.Quarter:
                    return "Kvartalsmoms";
                case VATPeriodEnum.Year:
                    return "Årsmoms";
                default:
                    break;
            }
            return "?";
        }

        /// <summary>
        /// DisplayPeriodicSummaryPeriod calls this for every value except NotUsed.
        /// </summary>
        public static string GetPeriodicSummaryPeriodName(PeriodicSummaryPeriodEnum type)
        {
            switch (type)
            {
                case PeriodicSummaryPeriodEnum.NotUsed:
                    return "";
                case PeriodicSummaryPeriodEnum.Month:
                    return "Kalendermånad";
                case PeriodicSummaryPeriodEnum.Quarter:
                    return "Kalenderkvartal";
                default:
                    break;
            }
            return "?";
        }

        /// <summary>
        /// Long labels; GetPeriodicSummaryTypeNameShort has the same cases with shorter texts and
        /// backs DisplayPeriodicSummaryType.
        /// </summary>
        public static string GetPeriodicSummaryTypeName(PeriodicSummaryTypeEnum type)
        {
            switch (type)
            {
                case PeriodicSummaryTypeEnum.NotUsed:
                    return "Ej vald (periodisk sammanställning)";
                case PeriodicSummaryTypeEnum.eBureau:
                    return "Elektronisk, byrån (periodisk sammanställning)";
                case PeriodicSummaryTypeEnum.PaperBureau:
                    return "Via papper, byrån (periodisk sammanställning)";
                case PeriodicSummaryTypeEnum.eCustomer:
                    return "Elektronisk, kunden (periodisk sammanställning)";
                case PeriodicSummaryTypeEnum.PaperCustomer:
                    return "Via papper, kunden (periodisk sammanställning)";
                default:
                    break;
            }
            return "?";
        }

        public static string GetPeriodicSummaryTypeNameShort(PeriodicSummaryTypeEnum type)
        {
            switch (type)
            {
                case PeriodicSummaryTypeEnum.NotUsed:
                    return "Ej vald";
                case PeriodicSummaryTypeEnum.eBureau:
                    return "Elektronisk (byrån)";
                case PeriodicSummaryTypeEnum.PaperBureau:
                    return "Via papper (byrån)";
                case PeriodicSummaryTypeEnum.eCustomer:
                    return "Elektronisk (kunden)";
                case PeriodicSummaryTypeEnum.PaperCustomer:
                    return "Via papper (kunden)";
                default:
                    break;
            }
            return "?";
        }

        /// <summary>
        /// Keeps StandardAccountingApplication and StandardSalariesApplication in line with
        /// ApplicationSelections and does nothing when there are no selections. AdjustBeforeSave
        /// calls it as its last step.
        /// </summary>
        public void SetStandardApplication()
        {
            CustomerApplicationSelections appSels = ApplicationSelections;
            if (appSels == null)
                return;

            // A standard accounting application that is still selected is left as it is. Only when
            // the current one is not among Compact, Admin, Bravarel or Firma, or is no longer used,
            // is a new one picked.
            if (!appSels.Applications[ApplEnum.Compact].UsesApplication || StandardAccountingApplication != ApplEnum.Compact)
            {
                // Example: with Compact as standard but only Bravarel and Firma in use, every
                // keep-check fails and the fallback picks Bravarel.
                if (!appSels.Applications[ApplEnum.Admin].UsesApplication || StandardAccountingApplication != ApplEnum.Admin)
                {
                    if (!appSels.Applications[ApplEnum.Bravarel].UsesApplication || StandardAccountingApplication != ApplEnum.Bravarel)
                    {
                        if (!appSels.Applications[ApplEnum.Firma].UsesApplication || StandardAccountingApplication != ApplEnum.Firma)
                        {
                            // The fallback order is Admin, then Bravarel, then Compact, then Firma.
                            // It becomes Unknown when none of them is used.
                            if (appSels.Applications[ApplEnum.Admin].UsesApplication)
                                StandardAccountingApplication = ApplEnum.Admin;
                            else if (appSels.Applications[ApplEnum.Bravarel].UsesApplication)
                                StandardAccountingApplication = ApplEnum.Bravarel;
                            else if (appSels.Applications[ApplEnum.Compact].UsesApplication)
                                StandardAccountingApplication = ApplEnum.Compact;
                            else if (appSels.Applications[ApplEnum.Firma].UsesApplication)
                                StandardAccountingApplication = ApplEnum.Firma;
                            else
                                StandardAccountingApplication = ApplEnum.Unknown;
                        }
                    }
                }
            }

            // Salaries change only when exactly one or neither of Lon600 and LonSpecial is used:
            // Lon600 alone gives Lon600, LonSpecial alone gives LonSpecial, neither gives Unknown.
            // When both are used no branch matches and the current choice is kept.
            if (appSels.Applications[ApplEnum.Lon600].UsesApplication && !appSels.Applications[ApplEnum.LonSpecial].UsesApplication)
                StandardSalariesApplication = ApplEnum.Lon600;
            else if (!appSels.Applications[ApplEnum.Lon600].UsesApplication && appSels.Applications[ApplEnum.LonSpecial].UsesApplication)
                StandardSalariesApplication = ApplEnum.LonSpecial;
            else if (!appSels.Applications[ApplEnum.Lon600].UsesApplication && !appSels.Applications[ApplEnum.LonSpecial].UsesApplication)
                StandardSalariesApplication = ApplEnum.Unknown;

        }

        public string ToComboDialogTextBoxString(List<ColDef> dataGridFieldList,
            string comboDialogSeparator,
            string textBoxFormatString)
        {
            // if clicked at orgno in a combodialog, then return orgno for display else return customerno and displayname
            if (textBoxFormatString != null && textBoxFormatString.Equals("DisplayOrgNo"))
                return DisplayOrgNo;

            // With separator " - ", customer number 1001 and display name X this gives "1001 - X".
            return CustomerNo + comboDialogSeparator + DisplayName;
        }

        /// <summary>
        /// Takes a clone as OriginalBusinessObject on the first call and returns that same snapshot
        /// on later calls, so edits made in between do not overwrite it. Validate compares the
        /// customer number and reads checkouts against this snapshot.
        /// </summary>
        public BusinessObject PrepareForUpdate()
        {
            if (OriginalBusinessObject != null)
                return OriginalBusinessObject;

            OriginalBusinessObject = (Customer)this.Clone();
            return OriginalBusinessObject;
        }

        /// <summary>
        /// Prepares the customer for saving: dashed numbers become the saved form, fields that do
        /// not apply to the customer type are cleared, EU trade is dropped without VAT returns,
        /// Email is trimmed and the standard applications are recomputed.
        /// </summary>
        public override void AdjustBeforeSave(ServerBLL serverBLL)
        {
            // Make orgNo with dash into orgNo without dash (but don't change if something is wrong)
            if (!OrgNo.IsEmpty() && OrgNo.Equals(Util.DataTypes.OrgNo.GetOrgNoForDisplay(OrgNo)))
            {
                // A value is converted only when it already equals its display form; any other
                // value is left exactly as entered.
                OrgNo = Util.DataTypes.OrgNo.GetOrgNoForSave(OrgNo);
            }

            // Make orgNo with dash into orgNo without dash (but don't change if something is wrong)
            if (!MotherOrgNo.IsEmpty() && MotherOrgNo.Equals(Util.DataTypes.OrgNo.GetOrgNoForDisplay(MotherOrgNo)))
            {
                MotherOrgNo = Util.DataTypes.OrgNo.GetOrgNoForSave(MotherOrgNo);
            }

            // Make orgNo with dash into orgNo without dash (but don't change if something is wrong)
            if (!SpousePNo.IsEmpty() && SpousePNo.Equals(Util.DataTypes.OrgNo.GetOrgNoForDisplay(SpousePNo)))
            {
                SpousePNo = Util.DataTypes.OrgNo.GetOrgNoForSave(SpousePNo);
            }

            // A private person loses the company name and all tax-declaration settings; a sole
            // trader keeps its names and those settings; every other type loses first name, last
            // name and civil status.
            if (this.IsEnskildFirmaOrPrivatperson)
            {
                if (this.IsPrivatperson)
                {
                    this.CompanyName = string.Empty;

                    this.SkdType = SkdTypeEnum.NotUsed;
                    this.VATPeriod = VATPeriodEnum.NotUsed;
                    this.PeriodicSummaryPeriod = PeriodicSummaryPeriodEnum.NotUsed;
                    this.PeriodicSummaryType = PeriodicSummaryTypeEnum.NotUsed;
                }

            }
            else
            {
                this.FirstName = string.Empty;
                this.LastName = string.Empty;
                this.CivilStatus = CivilStatusEnum.NotUsed;
            }

            // EUTrade cannot stay set without VATReturns.
            if (this.VATReturns == false && this.EUTrade == true)
            {
                this.EUTrade = false;
            }
            
            // A null Email is left as null, otherwise it is trimmed.
            this.Email = this.Email?.Trim();

            // Recomputes the standard applications after all field cleanup.
            SetStandardApplication();
        }

        /// <summary>
        /// Certain checks are done for some kind of SKT files and have to be done for the person with the lower
        /// organization no.
        /// </summary>
        /// <param name="strOrgNr0">organization no/personal no at customer</param>
        /// <param name="strOrgNr1">organization no/personal no at the other customer (SpousePNo)</param>
        /// <returns>0: strOrg0 is the customer with smallest organization no
        ///          1: strOrg1 is the customer with smallest organization no
        /// </returns>
        public static int GetStoragePerson(string strOrgNr0, string strOrgNr1)
        {
            // Special cases shall the person with organization no first in order.
            bool man = Util.DataTypes.OrgNo.IsMan(strOrgNr0);
            // When the IsMan results differ, the number for which IsMan is true is chosen, so
            // false for the first and true for the second returns 1. When they agree, the saved
            // forms are compared with StrCmp and the smaller wins: a first number that sorts after
            // the second returns 1, equal strings return 0.
            bool man1 = Util.DataTypes.OrgNo.IsMan(strOrgNr1);
            if (man != man1)
            {
                if (!man)
                    return 1;
                else
                    return 0;
            }
            else
            {
                return (Util.DataTypes.OrgNo.GetOrgNoForSave(strOrgNr0).StrCmp(Util.DataTypes.OrgNo.GetOrgNoForSave(strOrgNr1)) > 0) ? 1 : 0;
            }

        }

        /// <summary>
        /// Applies only to customers with the income-tax mission: finds the spouse's number, from
        /// SpousePNo or else from another customer naming this one as spouse with the same mission,
        /// then that customer's number, and runs KlientInterop.DoSktCheck with the pair ordered by
        /// GetStoragePerson. Returns true when there is no such mission, no spouse customer, or the
        /// check passes.
        /// </summary>
        private bool IsSpouseSktOk(ServerBLL serverBLL)
        {
            bool bRetVal = true;
            // This customer's number in saved form, used for both lookups and for the ordering.
            string orgNo = Util.DataTypes.OrgNo.GetOrgNoForSave(this.OrgNo);
            string SpouseOrgNo = string.Empty;
            string SpouseCustomerNo = string.Empty;

            if (this.MissionSelections != null && this.MissionSelections.IncomeTaxes.HasMission)
            {
                // Get other customers orgno
                SpouseOrgNo = Util.DataTypes.OrgNo.GetOrgNoForSave(this.SpousePNo);
                // The reverse lookup runs only when SpousePNo is empty and this customer has a
                // number; a null result becomes an empty string so the later IsEmpty checks see no
                // spouse.
                if (SpouseOrgNo.IsEmpty() && !orgNo.IsEmpty())
                {
                    // Asks for a customer whose SpousePNo is this number and who has the
                    // income-tax mission, returning its OrgNo.
                    SpouseOrgNo = serverBLL.Customers.GetCustomerValueFromPersonalNo("OrgNo",
                        string.Format(
                        "AND SpousePNo = {0} \n" +
                        "AND CM.MissionId = {1} \n",
                        orgNo.ToStringSQL(),
                        Mission.IncomeTaxesId.ToStringSQL()),
                        orgNo);
                    if (SpouseOrgNo == null)
                        SpouseOrgNo = "";
                }

                // Get other customers customerno
                if (!SpouseOrgNo.IsEmpty())
                {
                    // Without a customer number for the spouse no check is made and the method
                    // keeps true.
                    SpouseCustomerNo = serverBLL.Customers.GetCustomerValueFromPersonalNo("CustomerNo",
                        string.Format(
                        "AND OrgNo = {0} \n" +
                        "AND CM.MissionId = {1} \n",
                        SpouseOrgNo.ToStringSQL(),
                        Mission.IncomeTaxesId.ToStringSQL()),
                        SpouseOrgNo);
                    if (SpouseCustomerNo == null)
                        SpouseCustomerNo = "";

                    // Do a skt check if customerno or customerno of spouse isn't empty
                    if (!SpouseCustomerNo.IsEmpty())
                    {
                        // A result of 0 passes the spouse's pair first to DoSktCheck and this
                        // customer's pair second; 1 reverses the order. Either failing check makes
                        // the result false.
                        int nStoragePerson = GetStoragePerson(orgNo, SpouseOrgNo);
                        if ((nStoragePerson == 0 && !KlientInterop.DoSktCheck(ServerBLL.ServerObject.SessionData.DataDirectoryInfo.BureauDataDirectory, SpouseOrgNo, SpouseCustomerNo, this.OrgNo, CustomerNo)) ||
                             nStoragePerson == 1 && !KlientInterop.DoSktCheck(ServerBLL.ServerObject.SessionData.DataDirectoryInfo.BureauDataDirectory, this.OrgNo, CustomerNo, SpouseOrgNo, SpouseCustomerNo))
                        {
                            bRetVal = false;
                        }
                    }
                }
            }
            return bRetVal;
        }

        /// <summary>
        /// Runs every rule for a save and records each problem with AddErrorDescription or
        /// AddWarningDescription under a field key; checks do not stop at the first problem, so one
        /// call can report many. Several rules query serverBLL for other customers, checkouts and
        /// program users. Returns the negation of HasWarning from BusinessObject.
        /// </summary>
        public override bool Validate(ServerBLL serverBLL)
        {
            // no10M is one million, an exclusive upper bound that gives the 999 999,99 limit for
            // employee counts; no999B is the inclusive upper bound for CreditLimit.
            const int no10M = 1000000;
            const long no999B = 999999999999L;
            // Validation state is reset before any rule adds to it.
            ResetValidation();

            // 'CustomerNo':
            // no '<', '>', ':', '"', '', '/', '\', '|', '?', '*'
            // no '.' as first or last char
            if (CustomerNo != null && CustomerNo.IndexOfAny(CustomerNoUnallowedChars.ToCharArray()) != -1)
                AddErrorDescription("CustomerNo", "Kundnumret innehåller något av de otillåtna tecknen <>:\"/\\|?*");

            if (!CustomerNo.IsEmpty())
            {
                // Both the first and the last character are tested in one condition, so the
                // single-character number "." adds the message once.
                if (CustomerNo[0].Equals('.') || CustomerNo[CustomerNo.Length-1].Equals('.'))
                    AddErrorDescription("CustomerNo", "Kundnumret får inte inledas eller avslutas med en punkt.");
            }

            if (CustomerNo.IsEmpty())
                AddErrorDescription("CustomerNo", "Kundnummer saknas.");

            // Duplicates are found through serverBLL.Customers.CustomerNoExists, which receives
            // this customer's id together with the number.
            if (!CustomerNo.IsEmpty() && serverBLL.Customers.CustomerNoExists(CustomerId, CustomerNo))
                AddErrorDescription("CustomerNo", $"Kundnummer {CustomerNo} används redan.");

            // Check if customer has checkouts, only if changing the customerno
            if (OriginalBusinessObject != null && AppInfo.IsCheckInOutPossible && AppInfo.LocalSQLServerExist)
            {
                // Checkouts are read for the snapshot's customer id; the error is added only when
                // at least one exists and the current number differs from the snapshot's, compared
                // with StrEq.
                var coutItms = serverBLL.Customers.ServerBLLObject.CheckOuts.GetCheckOuts(((Customer)OriginalBusinessObject).CustomerId);

                if (coutItms.Count > 0 && OriginalBusinessObject != null && !this.CustomerNo.StrEq(((Customer)OriginalBusinessObject).CustomerNo))
                {
                    AddErrorDescription(
                        "CustomerNo",
                        $"Kundnummer {CustomerNo} får ej ändras när det finns utcheckade uppgifter på kunden.");
                }
            }

            // An e-mail address that fails IsValidEmail is recorded as a warning, not an error; an
            // empty address is not checked.
            if (!Email.IsEmpty() && !Email.IsValidEmail())
                AddWarningDescription("Email", $"E-postadressen {Email} är ofullständig eller inte giltig.");

            // Any status outside the four real values, All included, is an error.
            switch (CustomerStatus)
            {
                case CustomerStatusEnum.NotActive:
                case CustomerStatusEnum.Prospect:
                case CustomerStatusEnum.Active:
                case CustomerStatusEnum.Stakeholder:
                    break;
                default:
                    AddErrorDescription("CustomerStatus", "Status måste anges.");
                    break;
            }

            // A group parent cannot be set to NotActive.
            if (CustomerStatus == CustomerStatusEnum.NotActive && this.IsGroupParent)
                AddErrorDescription("CustomerStatus", "Det går inte att sätta statusen \"Inaktiv\" eftersom den här kunden är huvudkund.");

            // Only AB, HB, Stiftelse, EnskildFirma and Privatperson pass; All, Foretag and
            // NaturalPerson give an error.
            if (!this.IsABOrHBOrStiftelse && !this.IsEnskildFirmaOrPrivatperson)
                AddErrorDescription("CustomerType", "Kundtyp måste anges.");

            // Sole traders need a company name as well as the last name required below.
            if (this.IsABOrHBOrStiftelse || this.IsEnskildFirma)
            {
                if (CompanyName.IsEmpty())
                    AddErrorDescription("CompanyName", "Företagsnamnet måste anges.");
            }

            if (this.IsEnskildFirmaOrPrivatperson && LastName.IsEmpty())
                AddErrorDescription("LastName", "Efternamn måste anges.");

            // Number problems give only warnings: missing or not Swedish for companies; for
            // natural persons a number that is not a personal number is still accepted when the
            // customer is a decedent estate and the number is an organisation number.
            if (this.IsABOrHBOrStiftelse)
            {
                if (OrgNo.IsEmpty())
                    AddWarningDescription("OrgNo", "Varning: Organisationsnummer saknas.");
                else if (!OrgNo.IsOrgNo())
                    AddWarningDescription("OrgNo", "Varning: Ej svenskt organisationsnummer.");
            }
            else if (this.IsEnskildFirmaOrPrivatperson)
            {
                if (OrgNo.IsEmpty())
                    AddWarningDescription("OrgNo", "Varning: Personnummer saknas.");
                else if (!OrgNo.IsPersonalNo() && !(this.CivilStatus == CivilStatusEnum.DecedentEstate && OrgNo.IsOrgNo()))
                    AddWarningDescription("OrgNo", "Varning: Ej svenskt person- eller samordningsnummer.");
            }

            // A natural person must have a civil status other than NotUsed.
            if (this.IsEnskildFirmaOrPrivatperson && this.CivilStatus == CivilStatusEnum.NotUsed)
                AddErrorDescription("CivilStatus", "Civilstånd måste anges under fliken Verksamhetsuppgifter.");

            // Check SpousePNo
            if (this.IsEnskildFirmaOrPrivatperson)
            {
                // The spouse rules apply only to natural persons and, apart from the single-status
                // check, only when the civil status is married, partnership or cohabitation.
                if (this.IsGiftOrPartnerOrSambo && !this.SpousePNo.IsEmpty() && !SpousePNo.IsPersonalNo())
                    AddWarningDescription("OrgNo", "Varning: Makes/makas/sambos/partners personnummer är inte ett svenskt person- eller samordningsnummer.");

                if (this.IsGiftOrPartnerOrSambo && !this.IsSpouseSktOk(serverBLL))
                    AddErrorDescription("SpousePNo", "Fel vid kontroll av makes/makas/sambos/partners skattefiler.");

                // A customer who is not in a couple but has a number gets a warning when another
                // customer names that number as spouse.
                if (!IsGiftOrPartnerOrSambo && !this.OrgNo.IsEmpty())
                {
                    Guid? cusId = serverBLL.Customers.GetSpouseCustomerIdFromPersonalNo(OrgNo);
                    if (cusId.HasValue)
                        AddWarningDescription("CivilStatus", "Varning: Kunden står som ensamstående men det finns en annan kund som uppges vara gift med den här kunden.");
                }

                if (IsGiftOrPartnerOrSambo && !this.SpousePNo.IsEmpty())
                {
                    // Allow only one customer with current customerno and check
                    List<Customer> partners = serverBLL.Customers.GetCustomerFromPersonalNoOrCustomerNo(SpousePNo, string.Empty, false);
                    // Keeps the spouse's customers whose SpousePNo equals this customer's OrgNo;
                    // more than one such customer is a warning listing their numbers.
                    List<Customer> customers = GetBackReferencingCustomers(partners);
                    if (customers.Count > 1)
                    {
                        AddWarningDescription(
                            "SpousePNo", 
                            $"Varning: Kunderna {GetCustomerNumbers(customers)} har angett kundens personnummer som make/maka/partners personnummer. " +
                            $"Endast en av dessa kunder får ange detta personnummer om Galbemex Skatt ska kunna startas.");
                    }
                }
                // Behöver ej kolla alla annars
                if (IsGiftOrPartnerOrSambo && !this.SpousePNo.IsEmpty())
                {
                    // Other customers that give the same spouse number, looked up with this
                    // customer's id, also produce a warning listing their numbers.
                    var customers = serverBLL.Customers.GetCustomersWithSpouseReference(SpousePNo, CustomerId, false);
                    if (customers.Count > 0)
                    {
                        AddWarningDescription(
                            "SpousePNo", 
                            $"Varning: Personnummer {Util.DataTypes.OrgNo.GetPersonalNoForDisplay(SpousePNo)} har angetts som make/maka/partners personnummer även av kundnummer {GetCustomerNumbers(customers)}. " +
                            $"Endast en kund får ange detta personnummer om Galbemex Skatt ska kunna startas.");
                    }
                }
            }

            // GroupParent != this
            if (this.GroupParentCustomerId != null && this.GroupParentCustomerId == this.CustomerId)
                AddErrorDescription("GroupParent", "Kunden kan inte vara huvudkund till sig själv.");

            // MissionSelections
            if (this.MissionSelections != null)
            {
                // Income-tax customers must have a submission medium other than NotUsed.
                if (this.MissionSelections.IncomeTaxes.HasMission && this.RSVMedia == RSVMediaEnum.NotUsed)
                    AddErrorDescription("RSVMedia", "Typ av inlämning till Skatteverket måste anges under fliken Uppdragsval.");

                // Each selected mission needs a responsible user; the field key is the mission
                // name plus ".HasMission" and the message names the mission.
                string stmplateRspMisMissingResponsible = "Ansvarig saknas för uppdraget {0} under fliken Uppdragsval.";
                if (this.MissionSelections.Accounting.HasMission && this.MissionSelections.Accounting.Responsible == null)
                    AddErrorDescription("Accounting.HasMission", string.Format(stmplateRspMisMissingResponsible, Mission.GetDisplayName(MissionEnum.Accounting)));
                if (this.MissionSelections.Salaries.HasMission && this.MissionSelections.Salaries.Responsible == null)
                    AddErrorDescription("Salaries.HasMission", string.Format(stmplateRspMisMissingResponsible, Mission.GetDisplayName(MissionEnum.Salaries)));
                if (this.MissionSelections.VATAndEmploymentTaxes.HasMission && this.MissionSelections.VATAndEmploymentTaxes.Responsible == null)
                    AddErrorDescription("VATAndEmploymentTaxes.HasMission", string.Format(stmplateRspMisMissingResponsible, Mission.GetDisplayName(MissionEnum.VATAndEmploymentTaxes)));
                if (this.MissionSelections.AnnualAccounting.HasMission && this.MissionSelections.AnnualAccounting.Responsible == null)
                    AddErrorDescription("AnnualAccounting.HasMission", string.Format(stmplateRspMisMissingResponsible, Mission.GetDisplayName(MissionEnum.AnnualAccounting)));
                if (this.MissionSelections.CorpGroupAccounting.HasMission && this.MissionSelections.CorpGroupAccounting.Responsible == null)
                    AddErrorDescription("CorpGroupAccounting.HasMission", string.Format(stmplateRspMisMissingResponsible, Mission.GetDisplayName(MissionEnum.CorpGroupAccounting)));
                if (this.MissionSelections.Auditing.HasMission && this.MissionSelections.Auditing.Responsible == null)
                    AddErrorDescription("Auditing.HasMission", string.Format(stmplateRspMisMissingResponsible, Mission.GetDisplayName(MissionEnum.Auditing)));
                if (this.MissionSelections.IncomeTaxes.HasMission && this.MissionSelections.IncomeTaxes.Responsible == null)
                    AddErrorDescription("IncomeTaxes.HasMission", string.Format(stmplateRspMisMissingResponsible, Mission.GetDisplayName(MissionEnum.IncomeTaxes)));
                if (this.MissionSelections.StatementOfIncome.HasMission && this.MissionSelections.StatementOfIncome.Responsible == null)
                    AddErrorDescription("StatementOfIncome.HasMission", string.Format(stmplateRspMisMissingResponsible, Mission.GetDisplayName(MissionEnum.StatementOfIncome)));
                if (this.MissionSelections.ContractInsurance.HasMission && this.MissionSelections.ContractInsurance.Responsible == null)
                    AddErrorDescription("ContractInsurance.HasMission", string.Format(stmplateRspMisMissingResponsible, Mission.GetDisplayName(MissionEnum.ContractInsurance)));
                if (this.MissionSelections.StatementOfRevenue.HasMission && this.MissionSelections.StatementOfRevenue.Responsible == null)
                    AddErrorDescription("StatementOfRevenue.HasMission", string.Format(stmplateRspMisMissingResponsible, Mission.GetDisplayName(MissionEnum.StatementOfRevenue)));
                if (this.MissionSelections.StatementOfInterest.HasMission && this.MissionSelections.StatementOfInterest.Responsible == null)
                    AddErrorDescription("StatementOfInterest.HasMission", string.Format(stmplateRspMisMissingResponsible, Mission.GetDisplayName(MissionEnum.StatementOfInterest)));
                if (this.MissionSelections.DividendLimitSmallCompany.HasMission && this.MissionSelections.DividendLimitSmallCompany.Responsible == null)
                    AddErrorDescription("DividendLimitSmallCompany.HasMission", string.Format(stmplateRspMisMissingResponsible, Mission.GetDisplayName(MissionEnum.DividendLimitSmallCompany)));

                List<CustomerMission> customerMissions;
                List<Role> roles;
                List<Guid> programUserIds;

                // The roles collected from the mission selections are checked before the program
                // users of the application selections.
                MissionSelections.GetBusinessObjectLists(out customerMissions, out roles);

                // Records users already checked, so each user is looked up once across roles,
                // application users and the customer responsible.
                programUserIds = new List<Guid>();
                foreach (Role r in roles)
                {
                    if (!programUserIds.Contains(r.ProgramUserId))
                    {
                        if (!ServerBLL.ServerObject.ProgramUsers.IsProgramUserActive(r.ProgramUserId))
                        {
                            AddErrorDescription("ProgramUser.IsProgramUserActive",
                                $"{ServerBLL.ServerObject.ProgramUsers.Get(r.ProgramUserId).Signature} är inte längre en aktiv medarbetare och kan därför inte ha en roll i ett uppdrag.");
                            // The first inactive user stops the roles loop, so at most one such
                            // error comes from roles, and that user is not added to
                            // programUserIds.
                            break;
                        }

                        programUserIds.Add(r.ProgramUserId);
                    }
                }
                foreach (CustomerApplicationSelections.CustomerApplicationInfo cai in ApplicationSelections.Applications)
                {
                    foreach (CustomerApplicationSelections.CustomerApplicationProgramUserInfo cmpui in cai.ProgramUsers)
                    {
                        if (!programUserIds.Contains(cmpui.ProgramUserId))
                        {
                            if (!ServerBLL.ServerObject.ProgramUsers.IsProgramUserActive(cmpui.ProgramUserId))
                            {
                                AddErrorDescription("ProgramUser.IsProgramUserActive",
                                    $"{ServerBLL.ServerObject.ProgramUsers.Get(cmpui.ProgramUserId).Signature} är inte längre en aktiv medarbetare och kan därför inte vara medarbetare i ett programval.");
                                // This break leaves only the inner loop, so each application can
                                // add one error for an inactive user.
                                break;
                            }

                            programUserIds.Add(cmpui.ProgramUserId);
                        }
                    }
                }

                // The customer responsible is checked only inside this MissionSelections block and
                // only when not already seen above; the id is then recorded either way.
                if (ResponsibleProgramUserId.HasValue && !programUserIds.Contains((Guid)ResponsibleProgramUserId))
                {
                    if (!ServerBLL.ServerObject.ProgramUsers.IsProgramUserActive((Guid)ResponsibleProgramUserId))
                        AddErrorDescription("ProgramUser.IsProgramUserActive",
                            $"{ServerBLL.ServerObject.ProgramUsers.Get((Guid)ResponsibleProgramUserId).Signature} är inte längre en aktiv medarbetare och kan därför inte vara kundansvarig.");
                    programUserIds.Add((Guid)ResponsibleProgramUserId);
                }

                // The maximum description length comes from AppDatabase.GetTextBoxMaxInputLength,
                // and Value requires it to return a number.
                int? max_descInputLen = AppDatabase.GetTextBoxMaxInputLength(9, "Description");
                int max = max_descInputLen.Value;

                // In this interpolated string the doubled braces become literal {0} and {1}, which
                // the string.Format calls below fill with the mission name and the limit.
                string stmplateRspMisDescMissing = $"Beskrivningen för uppdraget {{0}} under fliken Uppdragsval är längre än maxlängden {{1}} tecken.";
                // A description longer than max, for example 101 characters against a limit of
                // 100, is an error for that mission; exactly max is allowed.
                if (this.MissionSelections.Accounting.HasMission && this.MissionSelections.Accounting.Description.Length > max)
                    AddErrorDescription("Accounting.HasMission", string.Format(stmplateRspMisDescMissing, Mission.GetDisplayName(MissionEnum.Accounting), max));
                if (this.MissionSelections.Salaries.HasMission && this.MissionSelections.Salaries.Description.Length > max)
                    AddErrorDescription("Salaries.HasMission", string.Format(stmplateRspMisDescMissing, Mission.GetDisplayName(MissionEnum.Salaries), max));
                if (this.MissionSelections.VATAndEmploymentTaxes.HasMission && this.MissionSelections.VATAndEmploymentTaxes.Description.Length > max)
                    AddErrorDescription("VATAndEmploymentTaxes.HasMission", string.Format(stmplateRspMisDescMissing, Mission.GetDisplayName(MissionEnum.VATAndEmploymentTaxes), max));
                if (this.MissionSelections.AnnualAccounting.HasMission && this.MissionSelections.AnnualAccounting.Description.Length > max)
                    AddErrorDescription("AnnualAccounting.HasMission", string.Format(stmplateRspMisDescMissing, Mission.GetDisplayName(MissionEnum.AnnualAccounting), max));
                if (this.MissionSelections.CorpGroupAccounting.HasMission && this.MissionSelections.CorpGroupAccounting.Description.Length > max)
                    AddErrorDescription("CorpGroupAccounting.HasMission", string.Format(stmplateRspMisDescMissing, Mission.GetDisplayName(MissionEnum.CorpGroupAccounting), max));
                if (this.MissionSelections.Auditing.HasMission && this.MissionSelections.Auditing.Description.Length > max)
                    AddErrorDescription("Auditing.HasMission", string.Format(stmplateRspMisDescMissing, Mission.GetDisplayName(MissionEnum.Auditing), max));
                if (this.MissionSelections.IncomeTaxes.HasMission && this.MissionSelections.IncomeTaxes.Description.Length > max)
                    AddErrorDescription("IncomeTaxes.HasMission", string.Format(stmplateRspMisDescMissing, Mission.GetDisplayName(MissionEnum.IncomeTaxes), max));
                if (this.MissionSelections.StatementOfIncome.HasMission && this.MissionSelections.StatementOfIncome.Description.Length > max)
                    AddErrorDescription("StatementOfIncome.HasMission", string.Format(stmplateRspMisDescMissing, Mission.GetDisplayName(MissionEnum.StatementOfIncome), max));
                if (this.MissionSelections.ContractInsurance.HasMission && this.MissionSelections.ContractInsurance.Description.Length > max)
                    AddErrorDescription("ContractInsurance.HasMission", string.Format(stmplateRspMisDescMissing, Mission.GetDisplayName(MissionEnum.ContractInsurance), max));
                if (this.MissionSelections.StatementOfRevenue.HasMission && this.MissionSelections.StatementOfRevenue.Description.Length > max)
                    AddErrorDescription("StatementOfRevenue.HasMission", string.Format(stmplateRspMisDescMissing, Mission.GetDisplayName(MissionEnum.StatementOfRevenue), max));
                if (this.MissionSelections.StatementOfInterest.HasMission && this.MissionSelections.StatementOfInterest.Description.Length > max)
                    AddErrorDescription("StatementOfInterest.HasMission", string.Format(stmplateRspMisDescMissing, Mission.GetDisplayName(MissionEnum.StatementOfInterest), max));
                if (this.MissionSelections.DividendLimitSmallCompany.HasMission && this.MissionSelections.DividendLimitSmallCompany.Description.Length > max)
                    AddErrorDescription("DividendLimitSmallCompany.HasMission", string.Format(stmplateRspMisDescMissing, Mission.GetDisplayName(MissionEnum.DividendLimitSmallCompany), max));
            }

            if (this.ApplicationSelections != null)
            {
                // An Unknown standard is an error only while at least one of the four accounting
                // applications is used.
                if (this.StandardAccountingApplication == ApplEnum.Unknown)
                {
                    if ((this.ApplicationSelections.Applications[ApplEnum.Admin].UsesApplication ||
                         this.ApplicationSelections.Applications[ApplEnum.Bravarel].UsesApplication || 
                         this.ApplicationSelections.Applications[ApplEnum.Compact].UsesApplication ||
                         this.ApplicationSelections.Applications[ApplEnum.Firma].UsesApplication))
                        AddErrorDescription("StandardAccountingApplication", "Standardprogram för redovisning har inte angetts.");
                }

                // The same rule for salaries, with Lon600 and LonSpecial.
                if (this.StandardSalariesApplication == ApplEnum.Unknown)
                {
                    if ((this.ApplicationSelections.Applications[ApplEnum.Lon600].UsesApplication ||
                         this.ApplicationSelections.Applications[ApplEnum.LonSpecial].UsesApplication)) 
                        AddErrorDescription("StandardSalariesApplication", "Standardprogram för lönehantering har inte angetts.");

                }

                // Every used application must list at least one program user, which is tested by
                // DisplayProgramUsers being empty; the message names the application.
                string stmplateAppSelsMissingPu = "Medarbetare saknas för {0} under fliken \"Program och tjänster\".";
                if (this.ApplicationSelections.Applications[ApplEnum.Admin].UsesApplication && 
                    this.ApplicationSelections.Applications[ApplEnum.Admin].DisplayProgramUsers.IsEmpty())
                    AddErrorDescription("Admin.UsesApplication", string.Format(stmplateAppSelsMissingPu, "Galbemex Administration"));

                if (this.ApplicationSelections.Applications[ApplEnum.Bravarel].UsesApplication &&
                    this.ApplicationSelections.Applications[ApplEnum.Bravarel].DisplayProgramUsers.IsEmpty())
                    AddErrorDescription("Bravarel.UsesApplication", string.Format(stmplateAppSelsMissingPu, "Galbemex Bravarel Ekonomi"));

                if (this.ApplicationSelections.Applications[ApplEnum.Compact].UsesApplication &&
                    this.ApplicationSelections.Applications[ApplEnum.Compact].DisplayProgramUsers.IsEmpty())
                    AddErrorDescription("Compact.UsesApplication", string.Format(stmplateAppSelsMissingPu, "Galbemex Compact"));

                if (this.ApplicationSelections.Applications[ApplEnum.Firma].UsesApplication &&
                    this.ApplicationSelections.Applications[ApplEnum.Firma].DisplayProgramUsers.IsEmpty())
                    AddErrorDescription("Firma.UsesApplication", string.Format(stmplateAppSelsMissingPu, "Galbemex Enskild Firma"));

                if (this.ApplicationSelections.Applications[ApplEnum.LonSpecial].UsesApplication &&
                    this.ApplicationSelections.Applications[ApplEnum.LonSpecial].DisplayProgramUsers.IsEmpty())
                    AddErrorDescription("LonSpecial.UsesApplication", string.Format(stmplateAppSelsMissingPu, "Galbemex Lön Special"));

                if (this.ApplicationSelections.Applications[ApplEnum.Lon600].UsesApplication &&
                    this.ApplicationSelections.Applications[ApplEnum.Lon600].DisplayProgramUsers.IsEmpty())
                    AddErrorDescription("Lon600.UsesApplication", string.Format(stmplateAppSelsMissingPu, "Galbemex Lön 600"));

                if (this.ApplicationSelections.Applications[ApplEnum.Anlaggning].UsesApplication &&
                    this.ApplicationSelections.Applications[ApplEnum.Anlaggning].DisplayProgramUsers.IsEmpty())
                    AddErrorDescription("Anlaggning.UsesApplication", string.Format(stmplateAppSelsMissingPu, "Galbemex Anläggning"));

                if (this.ApplicationSelections.Applications[ApplEnum.Bokslut].UsesApplication &&
                    this.ApplicationSelections.Applications[ApplEnum.Bokslut].DisplayProgramUsers.IsEmpty())
                    AddErrorDescription("Bokslut.UsesApplication", string.Format(stmplateAppSelsMissingPu, "Galbemex Bokslut"));

                if (this.ApplicationSelections.Applications[ApplEnum.Koncern].UsesApplication &&
                    this.ApplicationSelections.Applications[ApplEnum.Koncern].DisplayProgramUsers.IsEmpty())
                    AddErrorDescription("Koncern.UsesApplication", string.Format(stmplateAppSelsMissingPu, "Galbemex Koncern"));

                if (this.ApplicationSelections.Applications[ApplEnum.Analys].UsesApplication &&
                    this.ApplicationSelections.Applications[ApplEnum.Analys].DisplayProgramUsers.IsEmpty())
                    AddErrorDescription("Analys.UsesApplication", string.Format(stmplateAppSelsMissingPu, "Galbemex Analys"));

                if (this.ApplicationSelections.Applications[ApplEnum.Revision].UsesApplication &&
                    this.ApplicationSelections.Applications[ApplEnum.Revision].DisplayProgramUsers.IsEmpty())
                    AddErrorDescription("Revision.UsesApplication", string.Format(stmplateAppSelsMissingPu, "Galbemex Revision"));

                if (this.ApplicationSelections.Applications[ApplEnum.Skatt].UsesApplication &&
                    this.ApplicationSelections.Applications[ApplEnum.Skatt].DisplayProgramUsers.IsEmpty())
                    AddErrorDescription("Skatt.UsesApplication", string.Format(stmplateAppSelsMissingPu, "Galbemex Skatt Proffs"));
            }

            // Independent of the selections, each standard must be one of its allowed members or
            // Unknown.
            if (StandardAccountingApplication != ApplEnum.Admin &&
                StandardAccountingApplication != ApplEnum.Bravarel &&
                StandardAccountingApplication != ApplEnum.Compact &&
                StandardAccountingApplication != ApplEnum.Firma &&
                StandardAccountingApplication != ApplEnum.Unknown)
                AddErrorDescription("Admin.UsesApplication", "Otillåtet standardprogram för redovisning.");

            if (StandardSalariesApplication != ApplEnum.Lon600 &&
                StandardSalariesApplication != ApplEnum.LonSpecial &&
                StandardSalariesApplication != ApplEnum.Unknown)
                AddErrorDescription("Lon600.UsesApplication", "Otillåtet standardprogram för lönehantering.");

            // A customer responsible is required except while the database is being converted.
            if (!ResponsibleProgramUserId.HasValue && !serverBLL.Customers.ServerBLLObject.SessionData.IsDuringConvertDatabase)
                AddErrorDescription("ResponsibleProgramUserId", "Kundansvarig måste anges.");

            // MotherOrgNo may be at most OrgNo.MaxLen characters long.
            if (this.MotherOrgNo.Length > Util.DataTypes.OrgNo.MaxLen)
                AddErrorDescription("MotherOrgNo", $"Längden på moderbolagets organisationsnummer är längre än {Util.DataTypes.OrgNo.MaxLen} tecken.");

            // Employee counts must satisfy 0 <= value < no10M, so 999999.99 passes and 1000000
            // fails.
            if (this.FemaleEmpl != null && (this.FemaleEmpl < 0 || this.FemaleEmpl >= no10M))
                AddErrorDescription("FemaleEmpl", "Antal anställda kvinnor: Ange värde mellan 0 - 999 999,99.");

            if (this.MaleEmpl != null && (this.MaleEmpl < 0 || this.MaleEmpl >= no10M))
                AddErrorDescription("MaleEmpl", "Antal anställda män: Ange värde mellan 0 - 999 999,99.");

            // Share and vote counts only need to be non-negative; nominal values are capped at
            // 99999999.99 inclusive and CreditLimit at no999B inclusive.
            if (this.StocksA != null && this.StocksA < 0)
                AddErrorDescription("StocksA", "Antal A-aktier: Ange ett positivt värde.");
            if (this.StocksB != null && this.StocksB < 0)
                AddErrorDescription("StocksB", "Antal B-aktier: Ange ett positivt värde.");
            if (this.VotesA != null && this.VotesA < 0)
                AddErrorDescription("VotesA", "Röster/A-aktie: Ange ett positivt värde.");
            if (this.VotesB != null && this.VotesB < 0)
                AddErrorDescription("VotesB", "Röster/B-aktie: Ange ett positivt värde.");
            if (this.NomValueA != null && (this.NomValueA < 0 || this.NomValueA > 99999999.99M))
                AddErrorDescription("NomValueA", "Kvotvärde: Ange ett värde mellan 0 - 99 999 999,99.");
            if (this.NomValueB != null && (this.NomValueB < 0 || this.NomValueB > 99999999.99M))
                AddErrorDescription("NomValueB", "Kvotvärde: Ange ett värde mellan 0 - 99 999 999,99.");
            if (this.CreditLimit != null && (this.CreditLimit < 0 || this.CreditLimit > no999B))
                AddErrorDescription("CreditLimit", "Kreditgräns: Ange värde mellan 0 - 999 999 999 999.");

            // Giro numbers are checked by KlientInterop.IsValidPGBG and only give warnings.
            if (!BureauInterop.Klient.KlientInterop.IsValidPGBG(BG))
                AddWarningDescription("BG", "Felaktigt bankgironummer.");
            if (!BureauInterop.Klient.KlientInterop.IsValidPGBG(PG))
                AddWarningDescription("PG", "Felaktigt plusgironummer.");

            // Checks on FiscalYears
            if (FiscalYears != null)
            {
                // Compares every pair of distinct entries, so three years of which two share an
                // end date set retval and give a single error.
                bool retval = false;
                foreach (FiscalYear element1 in FiscalYears)
                {
                    foreach (FiscalYear element2 in FiscalYears)
                    {
                        if (element2 != element1)
                        {
                            if (element2.EndDate.Equals(element1.EndDate))
                            {
                                retval = true;
                            }
                        }
                    }
                }
                if (retval)
                {
                    AddErrorDescription("FiscalYears", "Det finns flera räkenskapsår som har samma slutdatum");
                }
            }

            if (UserFields != null)
            {

                // The list is first validated against the customer user-field definitions from the
                // session, then each field is checked for having a value.
                UserField.ValidateListOfUserFields(UserFields, ServerBLL.ServerObject.SessionData.CustomerUserFieldDefinitionHandler, this);
                foreach (UserField uf in userFields)
                {
                    // A field with no amount, no date, no number and a null text is an error; an
                    // empty but non-null text counts as a value.
                    if (!uf.ValueAmount.HasValue)
                    {
                        if (!uf.ValueDate.HasValue)
                        {
                            if (!uf.ValueNumeric.HasValue && uf.ValueText == null)
                            {
                                AddErrorDescription("userFields", "Det går inte att spara egna fält eftersom det valda värdet inte hör till de giltiga värdena.");
                            }

                        }
                    }
                }
            }
            return !HasWarning;
        }

        #endregion

        /// <summary>
        /// Joins the customer numbers with AppendToResult for the spouse warnings in Validate;
        /// every number but the last is passed with ", " and the last with " och ". An empty list
        /// gives an empty string.
        /// </summary>
        public static string GetCustomerNumbers(List<Customer> customers)
        {
            string numbers = string.Empty;
            for (int i = 0; i < customers.Count; i++)
                numbers = numbers.AppendToResult(customers[i].CustomerNo, i < customers.Count - 1 ? ", " : " och ");
            return numbers;
        }

        public bool IsAB => (this.CustomerType == CustomerTypeEnum.AB);

        public bool IsHB => (this.CustomerType == CustomerTypeEnum.HB);

        public bool IsStiftelse => (this.CustomerType == CustomerTypeEnum.Stiftelse);

        public bool IsEnskildFirma => (this.CustomerType == CustomerTypeEnum.EnskildFirma);

        public bool IsPrivatperson => (this.CustomerType == CustomerTypeEnum.Privatperson);

        /// <summary>
        /// These helpers cover the five active types; Foretag, NaturalPerson and All satisfy none
        /// of them.
        /// </summary>
        public bool IsABOrHBOrStiftelse => (IsAB || IsHB || IsStiftelse);

        public bool IsEnskildFirmaOrPrivatperson => (IsEnskildFirma || IsPrivatperson);

        /// <summary>
        /// Only natural persons can be a decedent estate here; a company with that civil status
        /// gives false.
        /// </summary>
        public bool IsDodsbo => IsEnskildFirmaOrPrivatperson && (this.CivilStatus == CivilStatusEnum.DecedentEstate);

        /// <summary>
        /// Cohabitation with or without children, marriage and partnership count; Unmarried and
        /// DecedentEstate do not, and companies never do.
        /// </summary>
        public bool IsGiftOrPartnerOrSambo => IsEnskildFirmaOrPrivatperson &&
                    ((this.CivilStatus == CivilStatusEnum.Cohabitation) ||
                     (this.CivilStatus == CivilStatusEnum.CohabitationWithChild) ||
                     (this.CivilStatus == CivilStatusEnum.Married) ||
                     (this.CivilStatus == CivilStatusEnum.Partnership));

        #region Show Corp Grp icon

        // Used to show check box in grid "Corp group customers"
        public Customer GroupParent { get; set; }

        /// <summary>
        /// IsGroupParent, IsGroupMember and IsLastGrouped are set from outside and select the image
        /// in GroupImage; Validate also forbids NotActive for a group parent.
        /// </summary>
        public bool IsGroupParent { get; set; }

        /// <summary>
        /// Setting the expansion state notifies GroupImage, which depends on it.
        /// </summary>
        public GroupParentExpanded IsGroupParentExpanded
        {
            get
            {
                return isGroupParentExpanded;
            }
            set
            {
                isGroupParentExpanded = value;
                OnPropertyChanged("GroupImage");
            }
        }

        /// <summary>
        /// True only when a parent id is set and the parent object has also been assigned.
        /// </summary>
        public bool IsGroupParentRead => GroupParentCustomerId.HasValue && GroupParent != null;

        public bool IsGroupMember { get; set; }

        /// <summary>
        /// The image properties are static and shared by every customer; SetGroupImages and
        /// ClearGroupImages fill them with resource paths.
        /// </summary>
        public static object ImageGroupParentCollapsed { get; set; }

        public static object ImageGroupParentExpanded { get; set; }

        public static object ImageGroupParentFrozen { get; set; }

        public static object ImageGroupMember { get; set; }

        public static object ImageLastGroupMember { get; set; }

        public static object ImageNotGrouped { get; set; }

        /// <summary>
        /// A group parent shows the frozen image when expanded, dynamically or frozen, and the
        /// collapsed image otherwise; a member shows the last-member image when IsLastGrouped is
        /// set; every other customer shows ImageNotGrouped. Parent status is tested before
        /// membership.
        /// </summary>
        public object GroupImage
        {
            get
            {
                if (this.IsGroupParent)
                {
                    switch (IsGroupParentExpanded)
                    {
                        case GroupParentExpanded.ExpandedDynamic:
                            return ImageGroupParentFrozen;
                        case GroupParentExpanded.ExpandedFrozen:
                            return ImageGroupParentFrozen;
                        default:
                            return ImageGroupParentCollapsed;
                    }
                }
                else
                    if (this.IsGroupMember)
                {
                    if (this.IsLastGrouped)
                        return Customer.ImageLastGroupMember;
                    else
                        return Customer.ImageGroupMember;
                }

                return Customer.ImageNotGrouped;
            }
        }

        public bool IsLastGrouped
        {
            get { return _isLastGrouped; }
            set { _isLastGrouped = value; }
        }
        #endregion


        /// <summary>
        /// Points every image at the not-grouped picture, so all rows look ungrouped.
        /// </summary>
        public static void ClearGroupImages()
        {
            ImageGroupParentCollapsed = "/Resources/Images/NotGrouped.PNG";
            ImageGroupParentExpanded = "/Resources/Images/NotGrouped.PNG";
            ImageGroupParentFrozen = "/Resources/Images/NotGrouped.PNG";
            ImageGroupMember = "/Resources/Images/NotGrouped.PNG";
            ImageLastGroupMember = "/Resources/Images/NotGrouped.PNG";
            ImageNotGrouped = "/Resources/Images/NotGrouped.PNG";
        }

        /// <summary>
        /// Gives each group state its own picture.
        /// </summary>
        public static void SetGroupImages()
        {
            ImageGroupParentCollapsed = "/Resources/Images/GroupParentCollapsed.PNG";
            ImageGroupParentExpanded = "/Resources/Images/GroupParentExpanded.PNG";
            ImageGroupParentFrozen = "/Resources/Images/GroupParentFrozen.PNG";
            ImageGroupMember = "/Resources/Images/GroupMember.PNG";
            ImageLastGroupMember = "/Resources/Images/GroupMemberLast.PNG";
            ImageNotGrouped = "/Resources/Images/NotGrouped.PNG";
        }
        
        /// <summary>
        /// Adds two nullable decimals and treats a missing one as absent, not as zero: 3 and null
        /// give 3, 3 and 4 give 7, and only two nulls give null.
        /// </summary>
        public static decimal? AddNullable(decimal? t1, decimal? t2)
        {
            if (t1.HasValue)
                if (t2.HasValue)
                    return t1.Value + t2.Value;
                else
                    return t1.Value;
            else
                if (t2.HasValue)
                return t2.Value;
            else
                return null;
        }

        /// <summary>
        /// Total of male and female employees through AddNullable; both setters notify it.
        /// </summary>
        public decimal? SumOfEmployees => AddNullable(MaleEmpl, FemaleEmpl);

        /// <summary>
        /// "#" when either name part is null; otherwise first and last name joined with a space.
        /// </summary>
        public string CustomerPersonsContactDisplayName => (CustomerPersonsContactFirstName == null || CustomerPersonsContactLastName == null) ? "#" : CustomerPersonsContactFirstName.AppendToResult(CustomerPersonsContactLastName, " ");

        /// <summary>
        /// The DisplayFirst* properties read only CustomerPersons[0]; with no persons the name and
        /// contact give an empty string and the others "?".
        /// </summary>
        public string DisplayFirstCustomerPersonDisplayName => (CustomerPersons != null && CustomerPersons.Count > 0) ? CustomerPersons[0].DisplayName : string.Empty;

        public string DisplayFirstCustomerPersonContact => (CustomerPersons != null && CustomerPersons.Count > 0) ? CustomerPersons[0].DisplayContact : string.Empty;

        public string DisplayFirstCustomerPersonFunction => (CustomerPersons != null && CustomerPersons.Count > 0) ? CustomerPersons[0].DisplayFunction : "?";

        public string DisplayFirstCustomerPersonCEO => (CustomerPersons != null && CustomerPersons.Count > 0) ? CustomerPersons[0].DisplayCEO : "?";

        public string DisplayFirstCustomerPersonAuthorized2Sign => (CustomerPersons != null && CustomerPersons.Count > 0) ? CustomerPersons[0].DisplayAuthorized2Sign : "?";

        public string DisplayFirstCustomerCompanyOwner => (CustomerPersons != null && CustomerPersons.Count > 0) ? CustomerPersons[0].DisplayCompanyOwner : "?";

        public string DisplayFirstCustomerPersonStocksA => (CustomerPersons != null && CustomerPersons.Count > 0) ? CustomerPersons[0].DisplayStocksA : "?";

        public string DisplayFirstCustomerPersonStocksB => (CustomerPersons != null && CustomerPersons.Count > 0) ? CustomerPersons[0].DisplayStocksB : "?";

        public string DisplayFirstCustomerPersonVotes => (CustomerPersons != null && CustomerPersons.Count > 0) ? CustomerPersons[0].DisplayVotes : "?";

        public string DisplayCurrentFiscalYearStart => CurrentFiscalYearStartDate.HasValue ? CurrentFiscalYearStartDate.Value.ToShortDateString() : string.Empty;

        /// <summary>
        /// Start and end as short dates joined with " - "; a start without an end shows "#", no
        /// start shows nothing.
        /// </summary>
        public string DisplayCurrentFiscalYear
        {
            get
            {
                if (CurrentFiscalYearStartDate.HasValue)
                {
                    if (!CurrentFiscalYearEndDate.HasValue)
                        return "#"; // Should not happen!
                    else
                        return CurrentFiscalYearStartDate.Value.ToShortDateString() + " - " + CurrentFiscalYearEndDate.Value.ToShortDateString();
                }
                else
                    return string.Empty;
            }
        }

        /// <summary>
        /// Period code built from the year of the current fiscal year end: natural persons always
        /// get P4; for others a year-end month of 1-4 gives P1, 5-6 P2, 7-8 P3 and 9-12 P4, so a
        /// year ending in month 6 of year N gives "NP2". Empty without an end date.
        /// </summary>
        public string CurrentIncomeTaxSubmitPeriodInSRUFile
        {
            get
            {
                if (CurrentFiscalYearEndDate.HasValue)
                {
                    DateTime dt = CurrentFiscalYearEndDate.Value;
                    string period = string.Empty;
                    if (this.CustomerType == CustomerTypeEnum.Privatperson || this.CustomerType == CustomerTypeEnum.EnskildFirma)
                        period = "P4";
                    else
                    {
                        if (dt.Month < 5)
                            period = "P1";
                        else if (dt.Month < 7)
                            period = "P2";
                        else if (dt.Month < 9)
                            period = "P3";
                        else
                            period = "P4";
                    }
                    return dt.Year.ToString() + period;
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Same rules as the SRU variant, with a space before the code and " P4 INK1" for natural
        /// persons; a company year ending in month 8 of year N gives "N P3".
        /// </summary>
        public string CurrentIncomeTaxSubmitPeriod
        {
            get
            {
                if (CurrentFiscalYearEndDate.HasValue)
                {
                    DateTime dt = CurrentFiscalYearEndDate.Value;
                    string period = string.Empty;
                    if (this.CustomerType == CustomerTypeEnum.Privatperson || this.CustomerType == CustomerTypeEnum.EnskildFirma)
                        period = " P4 INK1";
                    else
                    {
                        if (dt.Month < 5)
                            period = " P1";
                        else if (dt.Month < 7)
                            period = " P2";
                        else if (dt.Month < 9)
                            period = " P3";
                        else
                            period = " P4";
                    }
                    return dt.Year.ToString() + period;
                }
                else
                {
                    return string.Empty;
                }
            }
        }


        /// <summary>
        /// Date of the first checked-out entry; empty when nothing is checked out or the list is
        /// null.
        /// </summary>
        public string DisplayCheckedOut
        {
            get
            {
                if (CheckOuts != null)
                {
                    foreach (CheckOut ch in CheckOuts)
                        if (ch.CheckedOut)
                            return ch.DateTime.ToStringISODate();
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Builds a tooltip from checked-out entries that have a mission, grouping consecutive
        /// entries of the same day and user into one line "date: missions - signature". Returns
        /// null when nothing qualifies, otherwise a heading line followed by those lines.
        /// </summary>
        public string CheckedOutToolTip
        {
            get
            {
                string toolTip = string.Empty;
                if (CheckOuts != null)
                {
                    DateTime? lastDateTime = null;
                    Guid? lastProgramUserId = null;
                    string missionDetails = string.Empty;

                    foreach (CheckOut ch in CheckOuts)
                        if (ch.CheckedOut)
                        {
                            if (ch.MissionId != null)
                            {
                                // A change of day or user flushes the collected mission names as a
                                // line before a new group starts; two missions by one user on one
                                // day and one the next day give two lines.
                                if (!missionDetails.IsEmpty() && (!ch.DateTime.Value.Date.Equals(lastDateTime) || !ch.ProgramUserId.Equals(lastProgramUserId)))
                                {
                                    toolTip = toolTip.AppendToResult(string.Format("{0}: {1} - {2}", lastDateTime.ToStringISODate(), missionDetails, ProgramUser.GetSignatureFromId((Guid)lastProgramUserId)), "\r\n");
                                    missionDetails = string.Empty;
                                }


                                // Only the date part is kept, so entries at different times on the
                                // same day share a line.
                                lastDateTime = ch.DateTime.Value.Date;
                                lastProgramUserId = ch.ProgramUserId;

                                Mission mission;
                                // Missions missing from MissionFromMissionIdDictionary add nothing
                                // to the line.
                                if (ServerBLL.MissionFromMissionIdDictionary.TryGetValue((Guid)ch.MissionId, out mission))
                                    missionDetails = missionDetails.AppendToResult(Mission.GetDisplayName((MissionEnum)mission.MissionCode), ",");
                            }
                        }

                    // Mest kvar?
                    if (!missionDetails.IsEmpty())
                        toolTip = toolTip.AppendToResult(string.Format("{0}: {1} - {2}", lastDateTime.ToStringISODate(), missionDetails, ProgramUser.GetSignatureFromId((Guid)lastProgramUserId)), "\r\n");
                }

                // The last open group is flushed just above; an empty result gives null rather
                // than an empty tooltip.
                return toolTip.IsEmpty() ? null : "Följande är utcheckat:\r\n" + toolTip;
            }
        }

        /// <summary>
        /// Private persons show "Last, First"; every other type, sole traders included, shows the
        /// company name.
        /// </summary>
        public string DisplayName => GetDisplayName(IsPrivatperson, CompanyName, FirstName, LastName);

        public static string GetDisplayName(bool isPrivatPerson, string companyName, string firstName, string lastName)
        {
            return isPrivatPerson ? (lastName + ", " + firstName) : companyName;
        }

        /// <summary>
        /// Created on first read, so callers get null only if null is assigned through the setter.
        /// </summary>
        public List<Guid> AffectedCustomerPersonCustomers
        {
            get {
                if (_affectedCustomerPersonCustomers == null)
                {
                    _affectedCustomerPersonCustomers = new List<Guid>();
                }
                return _affectedCustomerPersonCustomers; 
            }
            set { _affectedCustomerPersonCustomers = value; }
        }

        /// <summary>
        /// Like DisplayName, but the private-person form is joined with AppendToResult.
        /// </summary>
        public string NameForXML
        {
            get
            {
                return IsPrivatperson ? LastName.AppendToResult(FirstName, ", ") : CompanyName;
            }
        }

        /// <summary>
        /// The customer number alone when DisplayName is empty, otherwise "number - name".
        /// </summary>
        public string DisplayCustomerNoAndName => DisplayName.IsEmpty() ? CustomerNo : $"{CustomerNo} - {DisplayName}";

        /// <summary>
        /// Computed once from OrgNo and cached until OrgNo is set again.
        /// </summary>
        public string DisplayOrgNo
        {
            get
            {
                if (displayOrgNo == null)
                    displayOrgNo = Util.DataTypes.OrgNo.GetOrgNoForDisplay(OrgNo);
                return displayOrgNo;
            }
        }

        public string DisplayMotherOrgNo => Util.DataTypes.OrgNo.GetOrgNoForDisplay(MotherOrgNo);

        /// <summary>
        /// Statuses without a label, All included, show "?".
        /// </summary>
        public string DisplayCustomerStatus
        {
            get
            {
                switch (CustomerStatus)
                {
                    case CustomerStatusEnum.Active:
                        return "Aktiv";
                    case CustomerStatusEnum.NotActive:
                        return "Inaktiv";
                    case CustomerStatusEnum.Prospect:
                        return "Presumtiv";
                    case CustomerStatusEnum.Stakeholder:
                        return "Intressent";
                    default:
                        return "?";
                }
            }
        }

        /// <summary>
        /// Foretag, NaturalPerson and All have no label and show an empty string.
        /// </summary>
        public string DisplayCustomerType
        {
            get
            {
                switch (CustomerType)
                {
                    case CustomerTypeEnum.AB:
                        return "Aktiebolag/ek.för";
                    case CustomerTypeEnum.Stiftelse:
                        return "Ideell förening/Stiftelse";
                    case CustomerTypeEnum.HB:
                        return "Handels-/Kommanditbolag";
                    case CustomerTypeEnum.EnskildFirma:
                        return "Enskild firma";
                    case CustomerTypeEnum.Privatperson:
                        return "Privatperson";
                    default:
                        return string.Empty;
                }
            }
        }

        public string DisplayVATPeriod
        {
            get
            {
                switch (VATPeriod)
                {
                    case VATPeriodEnum.NotUsed:
                        return "Ej aktuellt";
                    case VATPeriodEnum.OneMonth:
                        return "1 månad efter redovisad period";
                    case VATPeriodEnum.TwoMonths:
                        return "2 månader efter redovisad period";
                    case VATPeriodEnum.Quarter:
                        return "Kvartalsmoms";
                    case VATPeriodEnum.Year:
                        return "Årsmoms";
                    default:
                        return string.Empty;
                }
            }
        }

        /// <summary>
        /// NotUsed is shown as a text here even though GetPeriodicSummaryPeriodName returns an
        /// empty string for it.
        /// </summary>
        public string DisplayPeriodicSummaryPeriod
        {
            get
            {
                if (_periodicSummaryPeriod == PeriodicSummaryPeriodEnum.NotUsed)
                    return "Ej aktuellt";
                else
                    return GetPeriodicSummaryPeriodName(_periodicSummaryPeriod);
            }
        }

        public string DisplayPeriodicSummaryType => GetPeriodicSummaryTypeNameShort(_periodicSummaryType);

        /// <summary>
        /// Label for the spouse number field, chosen by civil status; statuses without a spouse
        /// give an empty string.
        /// </summary>
        public string DisplaySpousePNoText
        {
            get
            {
                switch (CivilStatus)
                {
                    case CivilStatusEnum.Cohabitation:
                    case CivilStatusEnum.CohabitationWithChild:
                        return "Sambos personnr:";
                    case CivilStatusEnum.Married:
                        return "Make/makas personnr:";
                    case CivilStatusEnum.Partnership:
                        return "Partners personnr:";
                    case CivilStatusEnum.NotUsed:
                        return string.Empty;
                    default:
                        return string.Empty;
                }
            }
        }

        public string DisplaySpousePNo => Util.DataTypes.OrgNo.GetOrgNoForDisplay(this.SpousePNo);

        public string DisplayCivilStatus
        {
            get
            {
                switch (CivilStatus)
                {
                    case CivilStatusEnum.Unmarried:
                        return "Ensamstående";
                    case CivilStatusEnum.Married:
                        return "Gift";
                    case CivilStatusEnum.Cohabitation:
                        return "Sambo";
                    case CivilStatusEnum.CohabitationWithChild:
                        return "Sambo med gemensamma barn";
                    case CivilStatusEnum.Partnership:
                        return "Registrerat partnerskap";
                    case CivilStatusEnum.DecedentEstate:
                        return "Dödsbo";
                    case CivilStatusEnum.NotUsed:
                        return string.Empty;
                    default:
                        return string.Empty;
                }
            }
        }

        /// <summary>
        /// Start of the first fiscal year containing the current time: "?" for a null list, empty
        /// for an empty list or when no year matches.
        /// </summary>
        public string DisplayFiscalYearStart
        {
            get
            {
                if (FiscalYears == null)
                    return "?";
                else if (FiscalYears.Count == 0)
                    return string.Empty;

                // The clock is read once, so every year is compared with the same moment.
                DateTime now = DateTime.Now;
                if (FiscalYears != null)
                {
                    foreach (FiscalYear element in FiscalYears)
                    {
                        // With a year from day S to day E, any time on day E still matches because
                        // the test is now < E plus one day.
                        if (element.StartDate <= now && now < element.EndDate.AddDays(1))
                            return element.StartDate.ToShortDateString();
                    }
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Same search as DisplayFiscalYearStart, returning the end date of the first matching
        /// year.
        /// </summary>
        public string DisplayFiscalYearEnd
        {
            get
            {
                if (FiscalYears == null)
                    return "?";
                else if (FiscalYears.Count == 0)
                    return string.Empty;

                DateTime now = DateTime.Now;
                if (FiscalYears != null)
                {
                    foreach (FiscalYear element in FiscalYears)
                    {
                        if (element.StartDate <= now && now < element.EndDate.AddDays(1))
                            return element.EndDate.ToShortDateString();
                    }
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Uses Country, which already looks up CountryId; when that found nothing the lookup is
        /// repeated and a missing key gives "?". No CountryId at all gives an empty string.
        /// </summary>
        public string DisplayCountryName
        {
            get
            {
                Country country = null;
                if (Country != null)
                {
                    country = Country;
                }
                else
                    if (CountryId.HasValue)
                {
                    if (!ServerBLL.CountryFromCountryIdDictionary.TryGetValue((Guid)CountryId, out country))
                    {
                        return "?";
                    }
                }
                if (country != null)
                    return country.CountryNative;
                else
                    return string.Empty;
            }
        }

        /// <summary>
        /// Surrounds fy with the year before and the year after and adds all three to FiscalYears
        /// in date order. The previous year runs from one year before fy's start to the day before
        /// it; the next from the day after fy's end to one year after that end. FiscalYears must
        /// already exist.
        /// </summary>
        public void CreateFirstFiscalYears(FiscalYear fy)
        {
            // GetNew creates each fiscal year for this customer's id.
            FiscalYear fyNew = ServerBLL.ServerObject.FiscalYears.GetNew(CustomerId);
            fyNew.StartDate = fy.StartDate.AddYears(-1);
            fyNew.EndDate = fy.StartDate.AddDays(-1);

            // For fy covering months 1-12 of year N, the new years cover months 1-12 of N-1 and
            // N+1.
            FiscalYear fyNew2 = ServerBLL.ServerObject.FiscalYears.GetNew(CustomerId);
            fyNew2.StartDate = fy.EndDate.AddDays(1);
            fyNew2.EndDate = fy.EndDate.AddYears(1);

            this.FiscalYears.Add(fyNew);
            this.FiscalYears.Add(fy);
            this.FiscalYears.Add(fyNew2);
        }

        public string DisplayGroupParent => "###?";

        /// <summary>
        /// Stores the value and notifies DisplayGroupParent.
        /// </summary>
        public void SetDisplayGroupParent(string displayGroupParent)
        {
            _displayGroupParent = displayGroupParent;
            this.OnPropertyChanged("DisplayGroupParent");
        }

        /// <summary>
        /// True for a non-null, non-empty value; the matching setters notify these properties.
        /// </summary>
        public bool HasPhone => Phone != null && (Phone.Length > 0);

        public bool HasPhoneMobile => PhoneMobile != null && (PhoneMobile.Length > 0);

        public bool HasEmail => Email != null && (Email.Length > 0);

        public bool HasHomePage => HomePage != null && (HomePage.Length > 0);

        /// <summary>
        /// Shorthand for the overload below without participants.
        /// </summary>
        public bool UserIsAuthorizedToWorkWithCustomer(Guid programUserId)
        {
            return this.UserIsAuthorizedToWorkWithCustomer(programUserId, false);
        }
        /// <summary>
        /// Grants access when the user has primary or temporary access in the given mission's
        /// roles; a mission without info gives false. MissionSelections must be set.
        /// </summary>
        public bool UserIsAuthorizedToWorkWithCustomerForCertainMission(Guid programUserId, MissionEnum mission)
        {
            CustomerMissionSelections.CustomerMissionInfo missionInfo = MissionSelections.GetMissionInfo(mission);
            if (missionInfo == null)
                return false;
            bool hasTempAccess;
            bool hasPrimaryAccess;
            Guid? roleId;
            missionInfo.GetRoleInfo(programUserId, out roleId, out hasPrimaryAccess, out hasTempAccess);
            return (hasPrimaryAccess | hasTempAccess);
        }
        /// <summary>
        /// True when any selection entry for the given application grants the user a program start,
        /// participants included; ApplicationSelections must be set.
        /// </summary>
        public bool HasProgramStart(Guid programUserId, ApplEnum application)
        {
            foreach (CustomerApplicationSelections.CustomerApplicationInfo cai in ApplicationSelections.Applications.Where(cai => cai.Application == application))
            {
                bool hasProgramStart;
                Guid? roleId;
                cai.GetRoleInfo(programUserId, out roleId, out hasProgramStart, true);
                if (hasProgramStart)
                    return true;
            }

            return false;
        }
        /// <summary>
        /// The customer responsible is always authorised; otherwise any application in
        /// ApplicationSelections that grants a program start authorises. IncludeParticipants is
        /// passed on to GetRoleInfo, and ApplicationSelections must be set.
        /// </summary>
        public bool UserIsAuthorizedToWorkWithCustomer(Guid programUserId, bool IncludeParticipants)
        {
            // Equals receives the boxed nullable, so a null ResponsibleProgramUserId never
            // matches.
            if (programUserId.Equals(ResponsibleProgramUserId))
                return true;

            foreach (CustomerApplicationSelections.CustomerApplicationInfo cai in ApplicationSelections.Applications)
            { 
                bool hasProgramStart;
                Guid? roleId;
                cai.GetRoleInfo(programUserId, out roleId, out hasProgramStart, IncludeParticipants);
                if (hasProgramStart)
                    return true;
            }

            return false;
        }
        public List<Guid> PersonsToDelete { get; set; }

        /// <summary>
        /// Creates the list on first use and ignores an id that is already listed.
        /// </summary>
        public void AddPersonToDelete(Guid PersonId)
        {
            if (PersonsToDelete == null)
            {
                this.PersonsToDelete = new List<Guid>();
            }

            if (!PersonsToDelete.Contains(PersonId))
                PersonsToDelete.Add(PersonId);

        }
        #endregion Properties

        #region methods

        /// <summary>
        /// "number-name" with a hyphen and no spaces.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0}-{1}", this.CustomerNo, this.DisplayName);
        }

        /// <summary>
        /// Copies the members onto a new Customer with ObjectHelper.AssignViaReflection, then
        /// replaces fiscal years, persons with their user fields, user fields and both selection
        /// objects with CloneList or Clone results. PrepareForUpdate keeps the result as the
        /// original snapshot.
        /// </summary>
        public object Clone()
        {
            Customer newCustomer = null;

            newCustomer = new Customer();
            ObjectHelper.AssignViaReflection(newCustomer, this);

            if (this.FiscalYears != null)
                newCustomer.FiscalYears = Customer.CloneList(this.FiscalYears);
            if (this.CustomerPersons != null)
            {
                newCustomer.CustomerPersons = Customer.CloneList(this.CustomerPersons);
                // Persons are matched by index, so the cloned list must keep the order and count
                // of the source.
                for (int i = 0; i < CustomerPersons.Count; i++)
                {
                    if (this.CustomerPersons[i].UserFields != null)
                        newCustomer.CustomerPersons[i].UserFields = Customer.CloneList(this.CustomerPersons[i].UserFields);
                }
            }

            if (this.MissionSelections != null)
            {
                newCustomer.MissionSelections = (CustomerMissionSelections)this.MissionSelections.Clone();
            }
            if (this.ApplicationSelections != null)
            {
                newCustomer.ApplicationSelections = (CustomerApplicationSelections)this.ApplicationSelections.Clone();
            }

            if (this.UserFields != null)
                newCustomer.UserFields = Customer.CloneList(this.UserFields);

            return newCustomer;
        }

        /// <summary>
        /// Keeps the partners whose SpousePNo equals this customer's OrgNo and orders them by
        /// customer number; each partner's SpousePNo must be non-null for Equals.
        /// </summary>
        public List<Customer> GetBackReferencingCustomers(List<Customer> partners)
        {
            List<Customer> customers = new List<Customer>();

            // Get all partners which is referencing the current customer
            foreach (Customer p in partners)
            {
                if (p.SpousePNo.Equals(OrgNo))
                    customers.Add(p);
            }

            // An empty result is returned as is; otherwise a new list sorted by customer number.
            return customers.Count == 0 ? customers : customers.OrderBy(c => c.CustomerNo).ToList();
        }

        /// <summary>
        /// True when the user is the customer responsible or, according to MissionSelections,
        /// responsible for a mission; MissionSelections must be set.
        /// </summary>
        public bool ProgramUserIsAnyKindOfResponsible(Guid programUserId)
        {
            if (programUserId == this.ResponsibleProgramUserId || MissionSelections.ProgramUserIsMissionResponsible(programUserId))
                return true;
            return false;
        }

        #endregion methods

        #region Database fields

        /// <summary>
        /// Notifying setters; the display and income-tax period properties read these values.
        /// </summary>
        public DateTime? CurrentFiscalYearStartDate
        {
            get { return _currentFiscalYearStartDate; }
            set
            {
                _currentFiscalYearStartDate = value;
                OnPropertyChanged("CurrentFiscalYearStartDate");
            }
        }

        public DateTime? CurrentFiscalYearEndDate
        {
            get { return _currentFiscalYearEndDate; }
            set
            {
                _currentFiscalYearEndDate = value;
                OnPropertyChanged("CurrentFiscalYearEndDate");
            }
        }

        public Guid BureauId
        {
            get { return _bureauId; }
            set
            {
                _bureauId = value;
                OnPropertyChanged("BureauId");
            }
        }

        /// <summary>
        /// Setting the id drops the cached category, so no stale name remains until
        /// SetCustomerCategory supplies a new one.
        /// </summary>
        public Guid? CustomerCategoryId
        {
            get { return _customerCategoryId; }
            set
            {
                _customerCategoryId = value;
                _customerCategory = null; // Make sure no old name is left
                OnPropertyChanged("CustomerCategoryId");
            }
        }

        /// <summary>
        /// Null until SetCustomerCategory is called after the id was last set.
        /// </summary>
        public CustomerCategory CustomerCategory => _customerCategory;

        /// <summary>
        /// A null argument is ignored and keeps the current cache.
        /// </summary>
        internal void SetCustomerCategory(CustomerCategory customerCategory)
        {
            if (customerCategory != null)
                _customerCategory = customerCategory;
        }

        public Guid? LineOfTradeId
        {
            get { return _lineOfTradeId; }
            set
            {
                _lineOfTradeId = value;
                _lineOfTrade = null; // Make sure no old name is left
                OnPropertyChanged("LineOfTradeId");
            }
        }

        public LineOfTrade LineOfTrade => _lineOfTrade;

        internal void SetLineOfTrade(LineOfTrade lineOfTrade)
        {
            if (lineOfTrade != null)
                _lineOfTrade = lineOfTrade;
        }

        public Guid? CountryId
        {
            get { return _countryId; }
            set
            {
                _countryId = value;
                _country = null; // Make sure no old name is left
                OnPropertyChanged("CountryId");
            }
        }

        /// <summary>
        /// Resolved from CountryFromCountryIdDictionary on first read after CountryId changes; a
        /// missing key leaves it null and the lookup repeats on the next read. Exceptions are
        /// reported and rethrown.
        /// </summary>
        public Country Country
        {
            get
            {
                try
                {
                    if (_country == null)
                    {
                        if (CountryId.HasValue)
                            ServerBLL.CountryFromCountryIdDictionary.TryGetValue((Guid)CountryId, out _country);
                    }
                }
                catch (Exception e)
                {
                    Debug.ExceptionAlert(e);
                    throw e;
                }
                return _country;
            }
        }

        public Guid? BoardCountryId
        {
            get { return _boardCountryId; }
            set
            {
                _boardCountryId = value;
                _boardCountry = null; // Make sure no old name is left
                OnPropertyChanged("BoardCountryId");
            }
        }

        /// <summary>
        /// Same lazy lookup for BoardCountryId, without the exception reporting.
        /// </summary>
        public Country BoardCountry
        {
            get
            {
                if (_boardCountry == null)
                {
                    if (BoardCountryId.HasValue)
                        ServerBLL.CountryFromCountryIdDictionary.TryGetValue((Guid)BoardCountryId, out _boardCountry);
                }
                return _boardCountry;
            }
        }

        public Guid? ResponsibleProgramUserId
        {
            get { return _responsibleProgramUserId; }
            set
            {
                _responsibleProgramUserId = value;
                _responsibleProgramUser = null; // Make sure no old name is left
                OnPropertyChanged("ResponsibleProgramUserId");
            }
        }

        public ProgramUser ResponsibleProgramUser => _responsibleProgramUser;

        internal void SetResponsibleProgramUser(ProgramUser programUser)
        {
            if (programUser != null)
                _responsibleProgramUser = programUser;
        }

        /// <summary>
        /// GetUniqueId and SetUniqueId go through this property, and Validate passes it to the
        /// duplicate and spouse lookups.
        /// </summary>
        public Guid CustomerId
        {
            get { return _customerId; }
            set
            {
                _customerId = value;
                OnPropertyChanged("CustomerId");
            }
        }

        /// <summary>
        /// Validate checks it for forbidden characters, leading or trailing dots, emptiness,
        /// duplicates and changes while checked out.
        /// </summary>
        public string CustomerNo
        {
            get { return _customerNo; }
            set
            {
                _customerNo = value;
                OnPropertyChanged("CustomerNo");
            }
        }

        public string OrgNo
        {
            get { return _orgNo; }
            set
            {
                _orgNo = value;
                displayOrgNo = null;  // Make sure no old name is left
                OnPropertyChanged("OrgNo");
            }
        }

        public string FirstName
        {
            get { return _firstName; }
            set
            {
                _firstName = value;
                OnPropertyChanged("FirstName");
            }
        }

        public string LastName
        {
            get { return _lastName; }
            set
            {
                _lastName = value;
                OnPropertyChanged("LastName");
            }
        }

        public string CompanyName
        {
            get { return _companyName; }
            set
            {
                _companyName = value;
                OnPropertyChanged("CompanyName");
            }
        }

        public string Address
        {
            get { return _address; }
            set
            {
                _address = value;
                OnPropertyChanged("Address");
            }
        }

        public string ZipCode
        {
            get { return _zipCode; }
            set
            {
                _zipCode = value;
                OnPropertyChanged("ZipCode");
            }
        }

        public string City
        {
            get { return _city; }
            set
            {
                _city = value;
                OnPropertyChanged("City");
            }
        }

        public string VisitingAddress
        {
            get { return _visitingAddress; }
            set
            {
                _visitingAddress = value;
                OnPropertyChanged("VisitingAddress");
            }
        }

        /// <summary>
        /// Phone, PhoneMobile, Email and HomePage also notify their matching Has* property.
        /// </summary>
        public string Phone
        {
            get { return _phone; }
            set
            {
                _phone = value;
                OnPropertyChanged("Phone");
                OnPropertyChanged("HasPhone");
            }
        }

        public string Fax
        {
            get { return _fax; }
            set
            {
                _fax = value;
                OnPropertyChanged("Fax");
            }
        }

        public string PhoneMobile
        {
            get { return _phoneMobile; }
            set
            {
                _phoneMobile = value;
                OnPropertyChanged("PhoneMobile");
                OnPropertyChanged("HasPhoneMobile");
            }
        }

        public string Email
        {
            get { return _email; }
            set
            {
                _email = value;
                OnPropertyChanged("Email");
                OnPropertyChanged("HasEmail");
            }
        }

        public string HomePage
        {
            get { return _homePage; }
            set
            {
                _homePage = value;
                OnPropertyChanged("HomePage");
                OnPropertyChanged("HasHomePage");
            }
        }

        public string BoardSite
        {
            get { return _boardSite; }
            set
            {
                _boardSite = value;
                OnPropertyChanged("BoardSite");
            }
        }

        public CustomerTypeEnum CustomerType
        {
            get { return _customerType; }
            set
            {
                _customerType = value;
                OnPropertyChanged("CustomerType");
                OnPropertyChanged("isNaturalPerson");
                OnPropertyChanged("showModeRespiteNaturalPerson");
                OnPropertyChanged("showModeRespiteCompany");
            }
        }

        /// <summary>
        /// Decides IsDodsbo, IsGiftOrPartnerOrSambo and DisplaySpousePNoText.
        /// </summary>
        public CivilStatusEnum CivilStatus
        {
            get { return _civilStatus; }
            set
            {
                _civilStatus = value;
                OnPropertyChanged("CivilStatus");
            }
        }

        public string MotherOrgNo
        {
            get { return _motherOrgNo; }
            set
            {
                _motherOrgNo = value;
                OnPropertyChanged("MotherOrgNo");
            }
        }

        /// <summary>
        /// AdjustBeforeSave converts a value in display form to the saved form; Validate runs the
        /// spouse rules on it.
        /// </summary>
        public string SpousePNo
        {
            get { return _spousePNo; }
            set
            {
                _spousePNo = value;
                OnPropertyChanged("SpousePNo");
            }
        }

        public int? DeathYear
        {
            get { return _deathYear; }
            set
            {
                _deathYear = value;
                OnPropertyChanged("DeathYear");
            }
        }

        /// <summary>
        /// Validate rejects a value equal to this customer's own id.
        /// </summary>
        public Guid? GroupParentCustomerId
        {
            get { return _groupParentCustomerId; }
            set
            {
                _groupParentCustomerId = value;
                OnPropertyChanged("GroupParentCustomerId");
            }
        }

        /// <summary>
        /// Validate requires StocksA, StocksB, VotesA and VotesB to be non-negative when set.
        /// </summary>
        public decimal? StocksA
        {
            get { return _stocksA; }
            set
            {
                _stocksA = value;
                OnPropertyChanged("StocksA");
            }
        }

        public decimal? StocksB
        {
            get { return _stocksB; }
            set
            {
                _stocksB = value;
                OnPropertyChanged("StocksB");
            }
        }

        public decimal? NomValueA
        {
            get { return _nomValueA; }
            set
            {
                _nomValueA = value;
                OnPropertyChanged("NomValueA");
            }
        }

        public decimal? NomValueB
        {
            get { return _nomValueB; }
            set
            {
                _nomValueB = value;
                OnPropertyChanged("NomValueB");
            }
        }

        public int? VotesA
        {
            get { return _votesA; }
            set
            {
                _votesA = value;
                OnPropertyChanged("VotesA");
            }
        }

        public int? VotesB
        {
            get { return _votesB; }
            set
            {
                _votesB = value;
                OnPropertyChanged("VotesB");
            }
        }

        public decimal? MaleEmpl
        {
            get { return _maleEmpl; }
            set
            {
                _maleEmpl = value;
                OnPropertyChanged("MaleEmpl");
                OnPropertyChanged("SumOfEmployees");
            }
        }

        public decimal? FemaleEmpl
        {
            get { return _femaleEmpl; }
            set
            {
                _femaleEmpl = value;
                OnPropertyChanged("FemaleEmpl");
                OnPropertyChanged("SumOfEmployees");
            }
        }

        public CustomerStatusEnum CustomerStatus
        {
            get { return _customerStatus; }
            set
            {
                _customerStatus = value;
                OnPropertyChanged("CustomerStatus");
            }
        }

        public DateTime? ImportUpdated
        {
            get { return _importUpdated; }
            set
            {
                _importUpdated = value;
                OnPropertyChanged("ImportUpdated");
            }
        }

        // Klartext
        public string BokfUser
        {
            get { return _bokfUser; }
            set
            {
                _bokfUser = value;
                OnPropertyChanged("BokfUser");
            }
        }

        // Klartext
        public string BokfPwd
        {
            get { return _bokfPwd; }
            set
            {
                _bokfPwd = value;
                OnPropertyChanged("BokfPwd");
            }
        }

        public string Phone2
        {
            get { return _phone2; }
            set
            {
                _phone2 = value;
                OnPropertyChanged("Phone2");
            }
        }

        public string Address2
        {
            get { return _address2; }
            set
            {
                _address2 = value;
                OnPropertyChanged("Address2");
            }
        }

        public string EAN
        {
            get { return _eAN; }
            set
            {
                _eAN = value;
                OnPropertyChanged("EAN");
            }
        }

        public string VAT
        {
            get { return _vAT; }
            set
            {
                _vAT = value;
                OnPropertyChanged("VAT");
            }
        }

        /// <summary>
        /// Validate allows 0 to no999B; CustomerAsXML writes it with ToString.
        /// </summary>
        public decimal? CreditLimit
        {
            get { return _creditLimit; }
            set
            {
                _creditLimit = value;
                OnPropertyChanged("CreditLimit");
            }
        }

        /// <summary>
        /// BG and PG are checked with IsValidPGBG in Validate and give only warnings.
        /// </summary>
        public string BG
        {
            get { return _bG; }
            set
            {
                _bG = value;
                OnPropertyChanged("BG");
            }
        }

        public string PG
        {
            get { return _pG; }
            set
            {
                _pG = value;
                OnPropertyChanged("PG");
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

        public string SortKey
        {
            get { return _sortKey; }
            set
            {
                _sortKey = value;
                OnPropertyChanged("SortKey");
            }
        }

        public string DistrictCode
        {
            get { return _districtCode; }
            set
            {
                _districtCode = value;
                OnPropertyChanged("DistrictCode");
            }
        }

        /// <summary>
        /// Set to true by SetDefaultValues; CustomerAsXML writes "1" only when the bureau's time
        /// integration is also enabled.
        /// </summary>
        public bool UpdateTid
        {
            get { return _updateTid; }
            set
            {
                _updateTid = value;
                OnPropertyChanged("UpdateTid");
            }
        }

        public bool UpdateAdmin
        {
            get { return _updateAdmin; }
            set
            {
                _updateAdmin = value;
                OnPropertyChanged("UpdateAdmin");
            }
        }

        public bool ABOwnedHB
        {
            get { return _aBOwnedHB; }
            set
            {
                _aBOwnedHB = value;
                OnPropertyChanged("ABOwnedHB");
            }
        }

        public Guid? OnlineCompanyGuid
        {
            get { return _onlineCompanyGuid; }
            set
            {
                _onlineCompanyGuid = value;
                OnPropertyChanged("OnlineCompanyGuid");
            }
        }

        public bool OnlineSMS
        {
            get { return _onlineSMS; }
            set
            {
                _onlineSMS = value;
                OnPropertyChanged("OnlineSMS");
            }
        }

        public RespiteTypeEnum RespiteType
        {
            get { return _respiteType; }
            set
            {
                _respiteType = value;
                OnPropertyChanged("RespiteType");
            }
        }

        public AnnualReportTypeEnum AnnualReportType
        {
            get { return _annualReportType; }
            set
            {
                _annualReportType = value;
                OnPropertyChanged("AnnualReportType");
            }
        }

        public RSVMediaEnum RSVMedia
        {
            get { return _rSVMedia; }
            set
            {
                _rSVMedia = value;
                OnPropertyChanged("RSVMedia");
            }
        }

        public SkdTypeEnum SkdType
        {
            get { return _skdType; }
            set { _skdType = value; OnPropertyChanged("SkdType"); }
        }

        public Guid? SkdProgramUserId
        {
            get { return _skdProgramUserId; }
            set { _skdProgramUserId = value; OnPropertyChanged("SkdProgramUserId"); }
        }

        /// <summary>
        /// AdjustBeforeSave resets VATPeriod and the two periodic-summary settings to NotUsed for
        /// private persons.
        /// </summary>
        public VATPeriodEnum VATPeriod
        {
            get { return _vATPeriod; }
            set { _vATPeriod = value; OnPropertyChanged("VATPeriod"); }
        }

        public PeriodicSummaryPeriodEnum PeriodicSummaryPeriod
        {
            get { return _periodicSummaryPeriod; }
            set { _periodicSummaryPeriod = value; OnPropertyChanged("PeriodicSummaryPeriod"); }
        }

        public PeriodicSummaryTypeEnum PeriodicSummaryType
        {
            get { return _periodicSummaryType; }
            set { _periodicSummaryType = value; OnPropertyChanged("PeriodicSummaryType"); }
        }

        #endregion Database fields

        #region Database field constants (types)

        /// <summary>
        /// Only AB, HB, Stiftelse, EnskildFirma and Privatperson pass Validate's type check;
        /// Foretag still maps to "F" in GetCustomerType but has no label in DisplayCustomerType.
        /// </summary>
        public enum CustomerTypeEnum : short
        {
            All = 0,
            AB = 110,
            HB = 120,
            Stiftelse = 130,
            EnskildFirma = 140,
            Privatperson = 190,
            // no longer in use
            Foretag = 200,
            NaturalPerson = 210
        }

        /// <summary>
        /// NotUsed fails Validate for natural persons and is the value AdjustBeforeSave sets for
        /// companies.
        /// </summary>
        public enum CivilStatusEnum : short
        {
            NotUsed = 0,

            DecedentEstate = 300,
            //Ensamstående
            Unmarried = 310,

            //Gift med annan svensk medborgare
            Married = 320,

            Cohabitation = 330,
            Partnership = 340,
            CohabitationWithChild = 350
        }

        /// <summary>
        /// All has no case in GetCustomeStatusValue or DisplayCustomerStatus and fails Validate.
        /// </summary>
        public enum CustomerStatusEnum : short
        {
            All = 0,
            NotActive = 200,
            Prospect = 210,
            Active = 220,
            Stakeholder = 290
        }

        /// <summary>
        /// No member equals zero, so a fresh customer's RespiteType matches no case until
        /// SetDefaultValues assigns NoRespite.
        /// </summary>
        public enum RespiteTypeEnum : short
        {
            //Inget anstånd
            NoRespite = 400,

            //Individuellt anstånd
            IndividualRespite = 410,

            //Byråanstånd
            BureauRespite = 420,

            //E-signatur
            ElectronicSignature = 430,

            //Manuell underskrift
            ManualSignature = 440
        }

        public enum AnnualReportTypeEnum : short
        {
            All = 0,
            Paper = 1,
            XBRL = 2
        }

        /// <summary>
        /// NotUsed is the default from SetDefaultValues and is rejected by Validate for income-tax
        /// customers.
        /// </summary>
        public enum RSVMediaEnum : short
        {
            NotUsed = 0,
            // Blankett
            PaperForm = 610,

            // SRU
            SRU = 620,

            // ELDA
            ELDA = 630
        }

        // Skatteverkets dokument
        public enum SkdTypeEnum : short
        {
            NotUsed = 0,
            PaperCustomer = 700,
            eSKDCustomer = 710,
            eSKDBureau = 720,
            PaperBureau = 730
        }

        public enum VATPeriodEnum : short
        {
            NotUsed = 0,
            OneMonth = 800,
            TwoMonths = 810,
            Quarter = 820,
            Year = 830
        }

        public enum TaskNoticeEnum : short
        {
            VATReturns = 100,
            EmployerContributions = 200,
            IncomeTax = 300,
            StatementOfIncome = 400,
            ExciseTax = 500,
            PeriodicSummary = 600
        }

        /// <summary>
        /// Collapsed and the two expanded states select images in GroupImage, where both expanded
        /// states give the same picture.
        /// </summary>
        public enum GroupParentExpanded
        {
            Collapsed = 0,
            ExpandedDynamic = 1,
            ExpandedFrozen = 2
        }

        public enum PeriodicSummaryPeriodEnum : short
        {
            NotUsed = 0,
            Month = 900,
            Quarter = 910
        }

        /// <summary>
        /// Each member has a long label and a short label through the two name methods.
        /// </summary>
        public enum PeriodicSummaryTypeEnum : short
        {
            NotUsed = 0,
            eBureau = 950,
            PaperBureau = 960,
            eCustomer = 970,
            PaperCustomer = 980
        }

        #endregion Database field constants (types)
    }
}
