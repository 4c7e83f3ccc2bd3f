/*
 * Holds one bureau's settings as a business object that raises change notifications, and decides
 * whether integrations are switched on. Each data setter stores its value and then raises
 * OnPropertyChanged with the property's name. Both integration checks first require a server
 * database session. They then combine per-instance switches with stored values: the admin check
 * uses the admin company path and the lazily read common-files path, and the time check uses the
 * time database name and an interop probe. Validate checks the name against the length defined for
 * the Bureaus table and adds warnings for a missing or non-Swedish organisation number, a missing
 * city and a missing zip code. PrepareForUpdate takes a reflection-based snapshot once, and
 * CompanyNameExists compares against that snapshot, so the snapshot must exist first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BureauServer.Database;
using Util.DataTypeExtension;
using BureauServer.Helpers;
using Util.Object;
using Util.Diagnostics;
using BureauInterop.Klient;
using System.Diagnostics;
using Debug = Util.Diagnostics.Debug;


namespace BureauServer.BusinessObjects
{
    /// <summary>
    /// Byråinformation
    /// </summary>
    public class Bureau : BusinessObject, ICloneable
    {
        /// <summary>
        /// Both integration switches start as true. Until a caller turns one off, the checks depend
        /// only on the session, the paths and installation.
        /// </summary>
        private bool checkIntegrationAdmin = true;
        private bool checkIntegrationTime = true;

        /// <summary>
        /// Shared by all instances and filled on the first read of DbTableDefinition.
        /// </summary>
        private static DatabaseDefinition.DbTableDefinition _dbTableDefinition;

        private Guid _bureauId;
        private Guid _databaseStaticId;
        private Guid _databaseId;
        private string _name;
        private string _orgNo;
        private bool _active;
        private string _address;
        private string _zipCode;
        private string _city;
        private string _visitingAddress;
        private string _phone;
        private string _fax;
        private string _email;
        private string _homePage;
        private string _taxContact;
        private string _taxOfficeCode;
        private string _taxOfficeName;
        private string _taxOfficeAddress;
        private string _taxOfficeZipCode;
        private string _taxOfficeCity;
        private bool _defaultTaxOnADB;
        private bool _defaultCollectiveRespite;
        private bool _noParticipantCheck;
        private string _startCustomerNo;
        private string _respiteDate1;
        private string _respiteDate2;
        private string _databaseNameTime;
        private string _companyPathAdmin;
        private string _companyPathBravarel;
        private string _commonFilesPathAdmin;
        private string _commonFilesPathBravarel;
        /// <summary>
        /// Null means the bureau is not set up for online use. UsesOnlineWithoutLicenseCheck tests
        /// only whether this has a value.
        /// </summary>
        private Guid? _onlineBureauGuid;

        #region Unchanged member variables
        /// <summary>
        /// Related records exposed as public lists; no member of this class reads or fills them.
        /// </summary>
        public List<CheckList> CheckLists;
        public List<CheckOut> CheckOuts;
        public List<CustomerCategory> CustomerCategories;
        public List<Customer> Customers;
        public List<LineOfTrade> LinesOfTrade;
        public List<Mission> Missions;
        public List<ProgramUser> ProgramUsers;
        public List<Post> Posts;
        public List<Person> Persons;
        #endregion Unchanged member variables

        /// <summary>
        /// Runs the base defaults first, then turns on both default flags, so each raises a change
        /// notification for its property.
        /// </summary>
        public override void SetDefaultValues()
        {
            base.SetDefaultValues();
            DefaultCollectiveRespite = true;
            DefaultTaxOnADB = true;
        }

        /// <summary>
        /// Kontrollerar om företag i Admin är valt eller ej. 
        /// </summary>
        public static bool IsCompanySelected(string companyPath)
        {
            // An empty path counts as no company selected, before any splitting.
            if (companyPath.IsEmpty())
                return false;

            // Splitting on backslash gives an empty last element when the path ends in a
            // separator. For example, C:\Data\Firm has last element Firm and returns true, while
            // C:\Data\ has an empty last element and returns false.
            string[] companyPathArray = companyPath.Split('\\');

            // om sista komponenten är tom, är inget företagsnamn valt.
            return (companyPathArray[companyPathArray.Count() - 1] != string.Empty);
        }

        /// <summary>
        /// Visar att integration är inkopplad mellan KLIENT ADMIN och Periodisk rapportering.
        /// </summary>
        public bool IntegrationAdminIsEnabled(Session session)
        {
            // Without a server database session the integration is never reported as enabled,
            // whatever the other settings are.
            if (!session.ServerDatabase)
                return false;

            // Reading CommonFilesPathAdmin may load it from the registry helper on first use.
            bool companyIsSelected = IsCompanySelected(this.CompanyPathAdmin);
            bool admincommonFilesIsSelected = (CommonFilesPathAdmin != string.Empty);

            // The non-short-circuit & evaluates all three values, and all must be true.
            return (CheckIntegrationAdmin & companyIsSelected & admincommonFilesIsSelected);
        }

        public bool TimeIsInstalled()
        {
            // Any exception from the interop probe is reported through Debug.ExceptionAlert and
            // treated as not installed, so callers get false instead of an exception.
            try
            {
                return KlientInterop.TimeIsInstalled();
            }
            catch (Exception ex)
            {
                Debug.ExceptionAlert(ex);
                return false;
            }
        }

        /// <summary>
        /// Visar att integration är inkopplad mellan klientnet administration och klientnet tid.
        /// </summary>
        public bool IntegrationTimeIsEnabled(Session session)
        {
            // Uses the same session gate as the admin integration.
            if (!session.ServerDatabase)
                return false;

            // && short-circuits, so the installation probe runs only when the switch is on and a
            // time database name is set.
            return (CheckIntegrationTime && DatabaseNameTime != string.Empty && TimeIsInstalled());
        }

        /// <summary>
        /// Hämtar värde för unik identifierare.
        /// </summary>
        /// <returns>Guid som är unik identifierare för objektet.</returns>
        public override Guid GetUniqueId()
        {
            // The bureau's identity is its BureauId.
            return BureauId;
        }

        #region Public properties
        /// <summary>
        /// A plain switch with no change notification, unlike the data properties below.
        /// </summary>
        public bool CheckIntegrationAdmin
        {
            get
            {
                return checkIntegrationAdmin;
            }
            set
            {
                checkIntegrationAdmin = value;
            }
        }

        public bool CheckIntegrationTime
        {
            get
            {
                return checkIntegrationTime;
            }
            set
            {
                checkIntegrationTime = value;
            }
        }

        /// <summary>
        /// True only when online use is configured and the licence allows it. A version-limit
        /// licence is enough, while a date-limit licence counts only if it is not a limited
        /// subscription application. For example, a date-limit licence on a limited subscription
        /// application gives false even with OnlineBureauGuid set.
        /// </summary>
        public bool UsesOnline
        {
            // Is the bureau using Bravarel Online, and is the licence OK for that
            get { return UsesOnlineWithoutLicenseCheck && (AppInfo.LicenseInfo.IsVersionLimitLicense || (AppInfo.LicenseInfo.IsDateLimitLicense && !AppInfo.LicenseInfo.IsLimitedSubscriptionApplication)); }
        }

        public bool UsesOnlineWithoutLicenseCheck
        {
            // Is the bureau using Bravarel Online
            get { return this.OnlineBureauGuid.HasValue; }
        }

        /// <summary>
        /// Every data setter below follows this pattern: store the value, then raise
        /// OnPropertyChanged with the property's own name, without comparing against the old value.
        /// </summary>
        public Guid BureauId
        {
            get { return _bureauId; }
            set
            {
                _bureauId = value;
                OnPropertyChanged("BureauId");
            }
        }

        public Guid DatabaseStaticId
        {
            get { return _databaseStaticId; }
            set
            {
                _databaseStaticId = value;
                OnPropertyChanged("DatabaseStaticId");
            }
        }

        public Guid DatabaseId
        {
            get { return _databaseId; }
            set
            {
                _databaseId = value;
                OnPropertyChanged("DatabaseId");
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

        public string OrgNo
        {
            get { return _orgNo; }
            set
            {
                _orgNo = value;
                OnPropertyChanged("OrgNo");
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

        public string Phone
        {
            get { return _phone; }
            set
            {
                _phone = value;
                OnPropertyChanged("Phone");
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

        public string Email
        {
            get { return _email; }
            set
            {
                _email = value;
                OnPropertyChanged("Email");
            }
        }

        public string HomePage
        {
            get { return _homePage; }
            set
            {
                _homePage = value;
                OnPropertyChanged("HomePage");
            }
        }

        public string TaxContact
        {
            get { return _taxContact; }
            set
            {
                _taxContact = value;
                OnPropertyChanged("TaxContact");
            }
        }

        public string TaxOfficeCode
        {
            get { return _taxOfficeCode; }
            set
            {
                _taxOfficeCode = value;
                OnPropertyChanged("TaxOfficeCode");
            }
        }

        public string TaxOfficeName
        {
            get { return _taxOfficeName; }
            set
            {
                _taxOfficeName = value;
                OnPropertyChanged("TaxOfficeName");
            }
        }

        public string TaxOfficeAddress
        {
            get { return _taxOfficeAddress; }
            set
            {
                _taxOfficeAddress = value;
                OnPropertyChanged("TaxOfficeAddress");
            }
        }

        public string TaxOfficeZipCode
        {
            get { return _taxOfficeZipCode; }
            set
            {
                _taxOfficeZipCode = value;
                OnPropertyChanged("TaxOfficeZipCode");
            }
        }

        public string TaxOfficeCity
        {
            get { return _taxOfficeCity; }
            set
            {
                _taxOfficeCity = value;
                OnPropertyChanged("TaxOfficeCity");
            }
        }

        public bool DefaultTaxOnADB
        {
            get { return _defaultTaxOnADB; }
            set
            {
                _defaultTaxOnADB = value;
                OnPropertyChanged("DefaultTaxOnADB");
            }
        }

        public bool DefaultCollectiveRespite
        {
            get { return _defaultCollectiveRespite; }
            set
            {
                _defaultCollectiveRespite = value;
                OnPropertyChanged("DefaultCollectiveRespite");
            }
        }

        public bool NoParticipantCheck
        {
            get { return _noParticipantCheck; }
            set
            {
                _noParticipantCheck = value;
                OnPropertyChanged("NoParticipantCheck");
            }
        }

        public string StartCustomerNo
        {
            get { return _startCustomerNo; }
            set
            {
                _startCustomerNo = value;
                OnPropertyChanged("StartCustomerNo");
            }
        }

        public string RespiteDate1
        {
            get { return _respiteDate1; }
            set
            {
                _respiteDate1 = value;
                OnPropertyChanged("RespiteDate1");
            }
        }

        public string RespiteDate2
        {
            get { return _respiteDate2; }
            set
            {
                _respiteDate2 = value;
                OnPropertyChanged("RespiteDate2");
            }
        }

        public string DatabaseNameTime
        {
            get { return _databaseNameTime; }
            set
            {
                _databaseNameTime = value;
                OnPropertyChanged("DatabaseNameTime");
            }
        }

        public string CompanyPathAdmin
        {
            get { return _companyPathAdmin; }
            set
            {
                _companyPathAdmin = value;
                OnPropertyChanged("CompanyPathAdmin");
            }
        }

        public string CompanyPathBravarel
        {
            get { return _companyPathBravarel; }
            set
            {
                _companyPathBravarel = value;
                OnPropertyChanged("CompanyPathBravarel");
            }
        }

        /// <summary>
        /// Read-only and filled from the registry helper on first read. If the helper returns null,
        /// the next read asks again. No change notification is raised.
        /// </summary>
        public string CommonFilesPathAdmin
        {
            get
            {
                if (_commonFilesPathAdmin == null)
                    _commonFilesPathAdmin = AppInfo.AppDirUtil.GetRegistryPathAdminCommonFiles();
                return _commonFilesPathAdmin;
            }
        }

        public string CommonFilesPathBravarel
        {
            get { return _commonFilesPathBravarel; }
            set
            {
                _commonFilesPathBravarel = value;
                OnPropertyChanged("CommonFilesPathBravarel");
            }
        }

        public Guid? OnlineBureauGuid
        {
            get { return _onlineBureauGuid; }
            set
            {
                _onlineBureauGuid = value;
                OnPropertyChanged("OnlineBureauGuid");
            }
        }
        #endregion Public properties

        #region Table definitions
        /// <summary>
        /// Looks up the Bureaus table definition once and caches it in the static field for all
        /// instances.
        /// </summary>
        public static DatabaseDefinition.DbTableDefinition DbTableDefinition
        {
            get
            {
                if (_dbTableDefinition == null)
                    _dbTableDefinition = DatabaseDefinition.GetDbTableDefinition(DatabaseDefinition.TableId.Bureaus);
                return _dbTableDefinition;
            }
        }
        #endregion Table definitions

        /// <summary>
        /// Collects an error for the name and warnings for organisation number, city and zip code.
        /// The result is the negation of HasWarning after these checks.
        /// </summary>
        public override bool Validate(ServerBLL serverBLL)
        {
            // Clears earlier validation results first, so messages from a previous run do not
            // carry over.
            ResetValidation();

            // The maximum name length comes from the Name column of the Bureaus table definition.
            // For example, with a maximum of 50, a 51-character name gets an error, and so does an
            // empty one.
            int companyNameMaxLength = DbTableDefinition.GetTextBoxMaxInputLength("Name").Value;

            // byråns namn
            if (Name.IsEmpty() || Name.Length > companyNameMaxLength)
            {
                AddErrorDescription("Name", string.Format("Byrånamnet måste anges och ska vara mellan 1 och {0} tecken långt.", companyNameMaxLength));
            }

            // corporate number
            if (OrgNo.IsEmpty())
            {
                AddWarningDescription("OrgNo", "Organisationsnummer saknas. " +
                "Organisationsnummer måste anges för att du ska kunna söka byråanstånd, lämna in deklarationsfiler " +
                "eller upprätta en koppling till Vismas internettjänster.");
            }
            else if (!OrgNo.IsOrgNo())
            {
                // Reached only for a non-empty number that fails IsOrgNo, so at most one OrgNo
                // warning is added per run.
                AddWarningDescription("OrgNo", "Ej svenskt organisationsnummer.");
            }

            // Ort
            if (City.IsEmpty())
            {
                // City and zip code are checked only for presence, not for format.
                AddWarningDescription("City", "Ort saknas. Ort måste anges för att du ska kunna söka byråanstånd eller lämna " +
                    "in deklarationsfiler.");
            }

            // postnummer
            if (ZipCode.IsEmpty())
            {
                AddWarningDescription("ZipCode", "Postnummer saknas. Postnummer måste anges för att du ska kunna söka byråanstånd eller lämna " +
                "in deklarationsfiler.");
            }

            return !HasWarning;
        }

        /// <summary>
        /// Returns true only when the name differs from the one in the snapshot taken by
        /// PrepareForUpdate and DatabaseInfoHelper finds that name in use. An unchanged name is
        /// never reported as existing, so a bureau does not clash with itself.
        /// </summary>
        public bool CompanyNameExists(ServerBLL serverBLL)
        {
            if (Name.Equals((this.OriginalBusinessObject as Bureau).Name) == false)
            {
                if (DatabaseInfoHelper.CompanyNameExists(Name,serverBLL))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Takes the snapshot only on the first call. Later calls return the same object, so the
        /// original values survive several rounds of edits.
        /// </summary>
        public BusinessObject PrepareForUpdate()
        {
            if (OriginalBusinessObject == null)
            {
                OriginalBusinessObject = (Bureau)Clone();
            }
            return OriginalBusinessObject;
        }

        #region Clone skapar en kopia av själva objektet via refelektion

        /// <summary>
        /// Creates a new Bureau and copies this instance onto it with
        /// ObjectHelper.AssignViaReflection; that helper decides which members are copied.
        /// </summary>
        public object Clone()
        {
            Bureau clone = new Bureau();
            Util.Object.ObjectHelper.AssignViaReflection(clone, this);
            return clone;
        }
        #endregion
    }
}
