/*
 * Defines the ProgramUser business object: an employee record holding identity, contact and access
 * data, its display and lookup helpers, and its rules for saving. The framework is expected to
 * snapshot the loaded state with PrepareForUpdate, adjust it with AdjustBeforeSave and check it
 * with Validate. Validate and AdjustBeforeSave compare the current values against that snapshot
 * (OriginalBusinessObject) to detect status and access-right changes. They also query serverBLL
 * and the static ServerBLL.ServerObject session for signature uniqueness, the logged-in user and
 * customer responsibilities. The nested ProgramUserCustomerRoles class is a per-customer row of
 * role assignments whose x-prefixed properties turn each role into a short display code.
 */
using System;
using System.Collections.Generic;

using Util.Object;
using Util.DataTypes;
using Util.DataClasses;
using Util.DataTypeExtension;
using BureauServer.Helpers;
using BureauServer.Database;

namespace BureauServer.BusinessObjects
{
    /// <summary>
    /// Stored fields are kept in private members whose setters raise OnPropertyChanged. The
    /// user-facing Display* properties turn the short-coded enum values into Swedish texts. Clone
    /// and PrepareForUpdate produce the snapshot that validation compares against.
    /// </summary>
    public class ProgramUser : BusinessObject, ICloneable, IDBFieldComboDialogItem
    {
        /// <summary>
        /// Access level codes stored in the short AccessRights property. Validate accepts only
        /// User, CustomerAdm and BureauAdm, so ExternalUser (110) is rejected there and shows as
        /// "?" in GetAccessRightsText.
        /// </summary>
        public enum AccessRightsEnum : short

        {
            ExternalUser = 110,
            User = 120,
            CustomerAdm = 130,
            BureauAdm = 140,
        }

        /// <summary>
        /// Role codes per customer task in ProgramUserCustomerRoles. The direct roles reuse
        /// RoleTypeEnum's values (300 and 310). The inherited ones are offset from Responsible:
        /// 300+10000=10300, 300+10001=10301 and 300+10010=10310, which all still fit in a short.
        /// </summary>
        public enum ExtRoleTypeEnum : short

        {

            /// <summary>
            /// Not used.
            /// </summary>
            NotUsed = 0,
            // Kundansvarig
            Responsible = (short)RoleTypeEnum.Responsible,
            // Uppdragsansvarig
            Participant = (short)RoleTypeEnum.Participant,
            // Kundansvarig - hämtad genom överföringsdelegation
            InheritedResponsible = (short)RoleTypeEnum.Responsible + 10000,
            // Flyttad från gammal uppdragsansvarig som överfört kundansvar - hämtad genom överföringsdelegation
            InheritedResponsiblePrevParticipant = (short)RoleTypeEnum.Responsible + 10001,
            // Uppdragsansvarig - hämtad genom överföringsdelegation
            InheritedParticipant = (short)RoleTypeEnum.Responsible + 10010
        }

        /// <summary>
        /// Branch organisation codes stored in the short InterbranchAssociation property. Any value
        /// other than No makes a valid PersonalNo mandatory in Validate and enables the
        /// briefing-flag check in AdjustBeforeSave.
        /// </summary>
        public enum InterbranchAssociationEnum : short

        {
            No = 0,
            FAR = 1,
            SRF = 2
        }

        /// <summary>
        /// Lifecycle status of the employee. Validate raises an error for any value outside these
        /// three, and AdjustBeforeSave reacts only to an Active to InActive transition.
        /// </summary>
        public enum ProgramUserStatusEnum : short
        {
            Active = 10,
            InActive = 20,
            Deleted = 30
        }

        /// <summary>
        /// Base role codes; ExtRoleTypeEnum's direct members take their values from here, so
        /// changing a value here shifts those members too.
        /// </summary>
        public enum RoleTypeEnum : short

        {
            // Kundansvarig
            Responsible = 300,
            // Uppdragsansvarig
            Participant = 310
        }

        /// <summary>
        /// Professional role codes stored in the short Revision property; Validate uses
        /// Enum.IsDefined to reject values not listed here.
        /// </summary>
        public enum RevisionEnum : short
        {
            No = 200,
            Approved = 210,
            Authorized = 220,
            Accounting = 230
        }

        public const int DebugTestMaxSignatureLength = 10;

        /// <summary>
        /// Upper bound checked in Validate against NewPassword only; the stored Password is not
        /// length-checked here.
        /// </summary>
        public const int MaxPasswordLength = 20;

        /// <summary>
        /// Validate rejects a signature containing any of these characters, using IndexOfAny over
        /// this string's characters; the error text shows the string itself.
        /// </summary>
        public const string SignatureUnallowedChars = "<>:\"/\\|*?";

        /// <summary>
        /// Per-customer role rows for this user; Clone rebuilds it element by element through
        /// CloneProgramUserRoles.
        /// </summary>
        public List<ProgramUserCustomerRoles> ProgramUserRoles;

        #region Member variables
        string _postName; //Finns ev inte i detta bolaget...
        string _newPassword;
        string _oldPassword;

        /// <summary>
        /// Shared by all instances; filled lazily on the first read of the DbTableDefinition
        /// property.
        /// </summary>
        static DatabaseDefinition.DbTableDefinition _dbTableDefinition;

        Guid _bureauId;

        Guid? _countryId;
        /// <summary>
        /// Cache for the Country property; the CountryId setter resets it to null so the next read
        /// looks the country up again.
        /// </summary>
        Country _country;

        string _signature;

        Guid _programUserId;

        int? _oldUserId;

        string _personalNo;

        string _firstName;

        string _lastName;

        string _employmentNo;

        Guid? _postId;

        string _address;

        string _zipCode;

        string _city;

        short _accessRights;

        short _revision;

        short _interbranchAssociation;

        string _password;

        string _phoneWork;

        string _phoneHome;

        string _phoneMobileWork;

        string _phoneMobileHome;

        string _emailWork;

        string _emailHome;

        ProgramUserStatusEnum programUserStatus;

        /// <summary>
        /// Set by AdjustBeforeSave when an active user with an OnlineUserGuid is made inactive.
        /// </summary>
        bool _onlineInactiveSyncPending;

        bool _sMSUser;

        string _comment;

        string _windowsUserName;
        Guid? _onlineUserGuid;

        /// <summary>
        /// Related collections that Clone copies through CloneList when they are non-null.
        /// </summary>
        List<CheckList> CheckLists;
        List<CheckOut> CheckOuts;
        List<CheckPoint> CheckPoints;
        List<Customer> RespiteCustomers;
        List<Customer> ResponsibleCustomers;
        List<Note> Notes;
        List<Role> Roles;
        #endregion

        #region Interface ICloneable
        /// <summary>
        /// Builds the copy used as OriginalBusinessObject. Fields are first copied by reflection.
        /// Each non-null list is then assigned the result of CloneList or CloneProgramUserRoles, so
        /// the snapshot holds those results rather than whatever list references the reflection
        /// pass left. A null list in this instance is not touched in the copy.
        /// </summary>
        public object Clone()
        {
            ProgramUser c = null;

            c = new ProgramUser();



            // Copies the member values from this instance onto c before the lists are handled
            // below.
            ObjectHelper.AssignViaReflection(c, this);


            if (ProgramUserRoles != null)
            {
                c.ProgramUserRoles = CloneProgramUserRoles(ProgramUserRoles);
            }

            if (CheckLists != null)
            {
                c.CheckLists = CloneList<CheckList>(CheckLists);
            }

            if (CheckOuts != null)
            {
                c.CheckOuts = CloneList<CheckOut>(CheckOuts);
            }

            if (CheckPoints != null)
            {
                c.CheckPoints = CloneList<CheckPoint>(CheckPoints);
            }

            if (RespiteCustomers != null)
            {
                c.RespiteCustomers = CloneList<Customer>(RespiteCustomers);
            }

            if (ResponsibleCustomers != null)
            {
                c.ResponsibleCustomers = CloneList<Customer>(ResponsibleCustomers);
            }

            if (Notes != null)
            {
                c.Notes = CloneList<Note>(Notes);
            }

            if (Roles != null)
            {
                c.Roles = CloneList<Role>(Roles);
            }

            return c;
        }
        #endregion

        /// <summary>
        /// Defaults for a new employee: ordinary user access, no professional role, no branch
        /// organisation, active status. The base defaults are applied first so these assignments
        /// win.
        /// </summary>
        public override void SetDefaultValues()
        {
            base.SetDefaultValues();

            AccessRights = (short)AccessRightsEnum.User;
            Revision = (short)RevisionEnum.No;
            InterbranchAssociation = (short)InterbranchAssociationEnum.No;

            ProgramUserStatus = ProgramUserStatusEnum.Active;

            // Cleared directly rather than through DisplayPostName_AssignOnRead, so no change
            // notification is raised.
            _postName = null;
        }

        // Help class...
        public class ProgramUserCustomerRoles
        {
            /// <summary>
            /// Identifies the customer row. CompareByCustomerName sorts on CustomerDisplayName and
            /// then CustomerNo, so both must be non-null whenever both rows are non-null.
            /// </summary>
            public Guid CustomerId { get; set; }
            public string CustomerNo { get; set; }
            public string CustomerDisplayName { get; set; }

            public bool IsResponsible { get; set; }

            /// <summary>
            /// One role per task area; null means no role and displays as "-". RoleList and the
            /// x-properties list these twelve in the same order.
            /// </summary>
            public ExtRoleTypeEnum? Accounting { get; set; }
            public ExtRoleTypeEnum? Salaries { get; set; }
            public ExtRoleTypeEnum? VATAndEmploymentTaxes { get; set; }
            public ExtRoleTypeEnum? AnnualAccounting { get; set; }
            public ExtRoleTypeEnum? CorpGroupAccounting { get; set; }
            public ExtRoleTypeEnum? Auditing { get; set; }
            public ExtRoleTypeEnum? IncomeTaxes { get; set; }
            public ExtRoleTypeEnum? StatementOfIncome { get; set; }
            public ExtRoleTypeEnum? ContractInsurance { get; set; }
            public ExtRoleTypeEnum? StatementOfRevenue { get; set; }
            public ExtRoleTypeEnum? StatementOfInterest { get; set; }
            public ExtRoleTypeEnum? DividendLimitSmallCompany { get; set; }

            /// <summary>
            /// Selection flag for the row; nothing in this class reads it.
            /// </summary>
            public bool CheckMark { get; set; }

            // Display functions
            public string xIsResponsible
            {
                get
                {
                    // Display text for a grid column: "Ja" when responsible, otherwise empty.
                    return IsResponsible ? "Ja" : string.Empty;
                }
            }

            /// <summary>
            /// Backing cache for RoleList; it is public, so outside code can also replace it.
            /// </summary>
            public List<ExtRoleTypeEnum?> _roleList;

            /// <summary>
            /// Maps a role to its grid code. For example, InheritedResponsiblePrevParticipant gives
            /// "D-&gt;A" and InheritedParticipant gives "+D". Both null and NotUsed (0) give "-":
            /// null returns at the first check, and NotUsed matches no case and falls through to
            /// the final return.
            /// </summary>
            public static string GetRoleShortName(ExtRoleTypeEnum? rte)
            {
                if (!rte.HasValue)
                {
                    return "-";
                }

                if (rte.HasValue)
                {
                    switch (rte)
                    {
                        case ExtRoleTypeEnum.Responsible:
                            return "A";

                        case ExtRoleTypeEnum.Participant:
                            return "D";

                        case ExtRoleTypeEnum.InheritedResponsible:
                            return "+A";

                        case ExtRoleTypeEnum.InheritedResponsiblePrevParticipant:
                            return "D->A";

                        case ExtRoleTypeEnum.InheritedParticipant:
                            return "+D";
                    }
                }

                return "-";
            }

            /// <summary>
            /// Each x-property renders one role through GetRoleShortName for display in a column.
            /// </summary>
            public string xAccounting { get { return GetRoleShortName(Accounting); } }
            public string xSalaries { get { return GetRoleShortName(Salaries); } }
            public string xVATAndEmploymentTaxes { get { return GetRoleShortName(VATAndEmploymentTaxes); } }
            public string xAnnualAccounting { get { return GetRoleShortName(AnnualAccounting); } }
            public string xCorpGroupAccounting { get { return GetRoleShortName(CorpGroupAccounting); } }
            public string xAuditing { get { return GetRoleShortName(Auditing); } }
            public string xIncomeTaxes { get { return GetRoleShortName(IncomeTaxes); } }
            public string xStatementOfIncome { get { return GetRoleShortName(StatementOfIncome); } }
            public string xContractInsurance { get { return GetRoleShortName(ContractInsurance); } }
            public string xStatementOfRevenue { get { return GetRoleShortName(StatementOfRevenue); } }
            public string xStatementOfInterest { get { return GetRoleShortName(StatementOfInterest); } }
            public string xDividendLimitSmallCompany { get { return GetRoleShortName(DividendLimitSmallCompany); } }

            /// <summary>
            /// Comparison delegate for List.Sort. When IsAnyObjectNullComparer reports a null among
            /// o1 and o2, cmp comes from that helper. Otherwise the rows are ordered by display
            /// name, and ties are broken by customer number using string.CompareTo. Example: two
            /// rows named "Acme" with numbers "100" and "20" order "100" first, because the
            /// comparison is textual, not numeric.
            /// </summary>
            public static int CompareByCustomerName(ProgramUserCustomerRoles o1, ProgramUserCustomerRoles o2)
            {
                int cmp;

                // The helper returns false when neither object is null, and only then are the
                // properties dereferenced.
                if (!ObjectHelper.IsAnyObjectNullComparer(o1, o2, out cmp))
                {
                    cmp = o1.CustomerDisplayName.CompareTo(o2.CustomerDisplayName);

                    if (cmp == 0)
                    {
                        cmp = o1.CustomerNo.CompareTo(o2.CustomerNo);
                    }
                }

                return cmp;
            }

            /// <summary>
            /// Returns the twelve roles in a fixed order. The list is built on the first read and
            /// then cached, so later changes to the role properties are not reflected in it until
            /// _roleList is reset.
            /// </summary>
            public List<ExtRoleTypeEnum?> RoleList
            {
                get
                {
                    if (_roleList == null)
                    {
                        _roleList = new List<ExtRoleTypeEnum?>();

                        _roleList.Add(Accounting);
                        _roleList.Add(Salaries);
                        _roleList.Add(VATAndEmploymentTaxes);
                        _roleList.Add(AnnualAccounting);
                        _roleList.Add(CorpGroupAccounting);
                        _roleList.Add(Auditing);
                        _roleList.Add(IncomeTaxes);
                        _roleList.Add(StatementOfIncome);
                        _roleList.Add(ContractInsurance);
                        _roleList.Add(StatementOfRevenue);
                        _roleList.Add(StatementOfInterest);
                        _roleList.Add(DividendLimitSmallCompany);
                    }

                    return _roleList;
                }
            }
        }

        /// <summary>
        /// Makes a new list with a new ProgramUserCustomerRoles for each element, copied by
        /// reflection. This way the clone's list and rows are separate objects from this
        /// instance's, and changes to one do not appear in the other.
        /// </summary>
        List<ProgramUserCustomerRoles> CloneProgramUserRoles(List<ProgramUserCustomerRoles> list)
        {
            List<ProgramUserCustomerRoles> s = new List<ProgramUserCustomerRoles>();

            foreach (ProgramUserCustomerRoles pucr in list)
            {
                ProgramUserCustomerRoles c = new ProgramUserCustomerRoles();

                ObjectHelper.AssignViaReflection(c, pucr);

                s.Add(c);
            }

            return s;
        }

        /// <summary>
        /// The Has* flags are true only for a non-null, non-empty value; the matching setters raise
        /// change notifications for them.
        /// </summary>
        public bool HasPhoneWork
        {
            get
            {
                return PhoneWork != null && PhoneWork.Length > 0;
            }
        }

        public bool HasPhoneMobileWork
        {
            get
            {
                return PhoneMobileWork != null && PhoneMobileWork.Length > 0;
            }
        }

        public bool HasPhoneMobileHome
        {
            get
            {
                return PhoneMobileHome != null && PhoneMobileHome.Length > 0;
            }
        }

        public bool HasEmailWork
        {
            get
            {
                return EmailWork != null && EmailWork.Length > 0;
            }
        }

        public bool HasWindowsUserName
        {
            get
            {
                return WindowsUserName != null && WindowsUserName.Length > 0;
            }
        }

        /// <summary>
        /// Read-only view of the post name; it is set only through DisplayPostName_AssignOnRead and
        /// cleared by SetDefaultValues.
        /// </summary>
        public string DisplayPostName
        {
            get
            {
                return _postName;
            }
        }

        /// <summary>
        /// Writable alias of the same _postName field; its setter raises no change notification.
        /// </summary>
        public string DisplayPostName_AssignOnRead
        {
            get
            {
                return _postName;
            }

            set
            {
                _postName = value;
            }
        }

        /// <summary>
        /// Entered new password. Validate checks its length and, for an existing user, checks
        /// OldPassword before accepting it.
        /// </summary>
        public string NewPassword
        {
            get
            {
                return _newPassword;
            }
            set
            {
                _newPassword = value;
            }
        }

        public string OldPassword
        {
            get
            {
                return _oldPassword;
            }
            set
            {
                _oldPassword = value;
            }
        }

        /// <summary>
        /// Gives "First Last" when FirstName is non-empty. Otherwise it gives LastName alone, e.g.
        /// FirstName null with LastName "Berg" gives "Berg". LastName is not checked, so a null
        /// last name yields "Anna " when FirstName is "Anna".
        /// </summary>
        public string DisplayName
        {
            get
            {
                if (FirstName != null && FirstName != string.Empty)
                {
                    return FirstName + " " + LastName;
                }
                return LastName;
            }
        }

        public string DisplayActive
        {
            get
            {
                if (ProgramUserStatus == ProgramUserStatusEnum.Active)
                {
                    return "Ja";
                }
                return "Nej";
            }
        }

        /// <summary>
        /// Only an exact empty string short-circuits; any other value, including null, is passed to
        /// OrgNo.GetOrgNoForDisplay for formatting.
        /// </summary>
        public string DisplayPersonalNo
        {
            get
            {
                if (PersonalNo == string.Empty)
                {
                    return string.Empty;
                }
                return OrgNo.GetOrgNoForDisplay(PersonalNo);
            }
        }

        /// <summary>
        /// Swedish label for an access-rights code. ExternalUser and any undefined code fall
        /// through to "?".
        /// </summary>
        static string GetAccessRightsText(short accessRights)
        {
            switch (accessRights)
            {
                case (short)AccessRightsEnum.BureauAdm:
                    return "Byråadministratör";

                case (short)AccessRightsEnum.CustomerAdm:
                    return "Kundadministratör";

                case (short)AccessRightsEnum.User:
                    return "Användare";
           
            }

            return "?";
        }

        /// <summary>
        /// Enum overload that casts to short and delegates to the short version, so both overloads
        /// always return the same text.
        /// </summary>
        public static string GetAccessRightsText(AccessRightsEnum accessRights)
        {
            return GetAccessRightsText((short)accessRights);
		}

        public string DisplayAccessRights
        {
            get
            {
                return GetAccessRightsText(AccessRights);
            }
        }

        /// <summary>
        /// Swedish label for the professional role; any code outside RevisionEnum gives "?".
        /// </summary>
        static string GetRevisionText(short revision)
        {
            switch (revision)
            {
                case (short)RevisionEnum.No:
                    return "Annan roll";

                case (short)RevisionEnum.Approved:
                    return "Godkänd revisor";

                case (short)RevisionEnum.Authorized:
                    return "Auktoriserad revisor";

                case (short)RevisionEnum.Accounting:
                    return "Redovisningskonsult";
            }

            return "?";
        }

        public static string GetRevisionText(RevisionEnum revision)
        {
            return GetRevisionText((short)revision);
        }

        public string DisplayRevisionRole
        {
            get
            {
                return GetRevisionText(Revision);
            }
        }

        /// <summary>
        /// Label for the branch organisation. No maps to an empty string, which is different from
        /// the "?" returned for an unknown code.
        /// </summary>
        static string GetInterbranchAssociationText(short interbranchAssociation)
        {
            switch (interbranchAssociation)
            {
                case (short)InterbranchAssociationEnum.No:
                    return "";

                case (short)InterbranchAssociationEnum.FAR:
                    return "FAR";

                case (short)InterbranchAssociationEnum.SRF:
                    return "SRF";
            }

            return "?";
        }

        public static string GetInterbranchAssociationText(InterbranchAssociationEnum interbranchAssociation)
        {
            return GetInterbranchAssociationText((short)interbranchAssociation);
		}

		public string DisplayInterbranchAssociation
        {
            get
            {
                return GetInterbranchAssociationText(InterbranchAssociation);
            }
        }


        /// <summary>
        /// Swedish status label; a value cast from an undefined number yields "?".
        /// </summary>
        public static string GetStatusText(ProgramUserStatusEnum programUserStatusEnum)
        {
            switch (programUserStatusEnum)
            {
                case ProgramUserStatusEnum.Active:
                    return "Aktiv";

                case ProgramUserStatusEnum.InActive:
                    return "Inaktiv";

                case ProgramUserStatusEnum.Deleted:
                    return "Borttagen";
            }

            return "?";
        }

        public string DisplayProgramUserStatus
        {
            get
            {
                return GetStatusText(ProgramUserStatus);
            }
        }

        /// <summary>
        /// Delegates to the program-user manager on the static server object, so it needs
        /// ServerBLL.ServerObject to be set up.
        /// </summary>
        public static string GetSignatureFromId(Guid programUserId)
        {
            return ServerBLL.ServerObject.ProgramUsers.GetSignatureFromId(programUserId);
        }

        #region Interface IComboDialogItem
        /// <summary>
        /// Combo text is the signature, the separator and the display name, e.g. "ABC", " - " and
        /// "Anna Berg" give "ABC - Anna Berg"; the column list and format string are not used.
        /// </summary>
        public string ToComboDialogTextBoxString(List<ColDef> dataGridFieldList, string comboDialogSeparator, string textBoxFormatString)
        {
            return Signature + comboDialogSeparator + DisplayName;
        }
        #endregion

        #region BusinessObject
        /// <summary>
        /// The table definition is fetched once and then shared by all ProgramUser instances;
        /// Validate reads the signature's maximum length from it.
        /// </summary>
        public static DatabaseDefinition.DbTableDefinition DbTableDefinition
        {
            get
            {
                if (_dbTableDefinition == null)
                {
                    _dbTableDefinition = DatabaseDefinition.GetDbTableDefinition(DatabaseDefinition.TableId.ProgramUsers);
                }
                return _dbTableDefinition;
            }
        }


        /// <summary>
        /// Runs before saving. The block acts only when the snapshot exists and was Active while
        /// the current status is InActive, so creating a user as inactive or re-saving an already
        /// inactive one does nothing here. In that case the user's missions are deleted and the
        /// online sync flag is set. The e-mail trimming runs on every save.
        /// </summary>
        public override void AdjustBeforeSave(ServerBLL serverBLL)
        {
            // En existerande medarbetare blir inaktiv => ta bort uppdrag
            if (OriginalBusinessObject != null && programUserStatus == ProgramUserStatusEnum.InActive && (OriginalBusinessObject as ProgramUser).ProgramUserStatus == ProgramUserStatusEnum.Active)
            {
                // Uppdateringsbriefingaktiv?
                if (InterbranchAssociation != (short)InterbranchAssociationEnum.No && serverBLL.Customers.IsProgramUserResponsibleOrParticipant(ProgramUserId,
                    ServerBLL.ServerObject.SessionData.Bureau.NoParticipantCheck))
                {
                    // Ändring av flagga för uppdateringsbriefingar
                    serverBLL.Galbemex_BureauAppSettings.SetTaskNoticeDirty();
                }

                // Removes the user's missions and application selections on the server as part of
                // the deactivation, before the status is written back.
                serverBLL.ProgramUsers.DeleteMissionsAndApplicationSelections(ProgramUserId);

                // Assigns the status through the property so a change notification is raised even
                // though the value is already InActive.
                ProgramUserStatus = ProgramUserStatusEnum.InActive;

                // förbered för deklarationsutskick...
                OnlineInactiveSyncPending = OnlineUserGuid != null;
            }

            // Ta bort mellanslag, som kan smugit in i dessa via "Kopiera medarbetare".
            EmailWork = EmailWork?.Trim();
            // The null-conditional keeps null addresses null instead of throwing.
            EmailHome = EmailHome?.Trim();
        }

        /// <summary>
        /// Clears earlier results and then collects field errors and warnings keyed by field name,
        /// so one call reports every failing rule rather than stopping at the first. Several checks
        /// cast OriginalBusinessObject to ProgramUser, which the guard at the top relies on for
        /// existing users. Checks such as signature and Windows-name uniqueness query the server,
        /// passing ProgramUserId so the user's own record is excluded.
        /// </summary>
        public override bool Validate(ServerBLL serverBLL)
        {
            ResetValidation();

            // Every later check of an existing user reads the snapshot as a ProgramUser, so
            // without one validation stops here with a generic error.
            if (!IsNew && (!(OriginalBusinessObject is ProgramUser)))
            {
                // Borde inte kunna förekomma...
                AddErrorDescription(string.Empty, "Oväntat fel. Kan ej spara medarbetaren.");
                return false;
            }

            // Allowed values for interbranch associaticn
            if (!System.Enum.IsDefined(typeof(InterbranchAssociationEnum), InterbranchAssociation))
            {
                // Enum.IsDefined accepts the short value directly because the enum's underlying
                // type is short.
                AddErrorDescription("InterbranchAssociation", "Otillåten branschorganisation.");
            }

            // A branch organisation requires a valid Swedish personal number; without one this is
            // an error, whereas the check further down only warns.
            if (InterbranchAssociation != (short)InterbranchAssociationEnum.No)
            {
                if (PersonalNo.IsEmpty() || (!PersonalNo.IsPersonalNo()))
                {
                    AddErrorDescription("PersonalNo", "När branschorganisation är angivet så måste personummer vara ett giltigt svenskt person- eller samordningsnummer.");
                }
            }

            // Allowed values for revision
            if (!System.Enum.IsDefined(typeof(RevisionEnum), Revision))
            {
                AddErrorDescription("Revision", "Otillåten roll för medarbetaren.");
            }

            // Validera att man inte ändrar på standardsignaturen i övningsbolaget,
            // eller gör den inaktiv
            if (DatabaseInfoHelper.IsTrainingDatabase(serverBLL.ProgramUsers.ServerBLLObject.SessionData.DatabaseName) && !IsNew)
            {
                // On the training database an existing user whose original signature equals the
                // training signature is locked.
                string trainingSignature = DatabaseInfoHelper.GetTrainingSignature();
                // The lock is found with a case-insensitive match, but the check below compares
                // the new signature case-sensitively. For example, changing "Demo" to "DEMO" on
                // that user is still reported as a change.
                if ((OriginalBusinessObject as ProgramUser).Signature.Equals(trainingSignature, StringComparison.OrdinalIgnoreCase))
                {
                    if (!(OriginalBusinessObject as ProgramUser).Signature.Equals(Signature))
                    {
                        AddErrorDescription("Signature", string.Format("Signaturen '{0}' kan ej ändras (gäller övningsbolaget).", trainingSignature));
                    }
                    if (ProgramUserStatus != ProgramUserStatusEnum.Active)
                    {
                        AddErrorDescription("ProgramUserStatus", string.Format("Signaturen '{0}' kan ej vara inaktiv (gäller övningsbolaget).", trainingSignature));
                    }
                }
            }

            // An empty signature is reported, and the later checks still run on it.
            if (Signature.IsEmpty())
            {
                AddErrorDescription("Signature", "Signatur saknas.");
            }

            // The limit comes from the table definition rather than a constant, so it follows the
            // database column size.
            int maxSignatureLength = DbTableDefinition.GetTextBoxMaxInputLength("Signature").Value;
            if (Signature.Length > maxSignatureLength)
            {
                AddErrorDescription("Signature", string.Format("Signatur får vara max {0} tecken.", maxSignatureLength));
            }
            // IndexOfAny returns -1 only when none of the listed characters appears.
            if (Signature.IndexOfAny(SignatureUnallowedChars.ToCharArray()) != -1)
            {
                AddErrorDescription("Signature", string.Format("Signatur får inte innehålla något av följande tecken: {0}", SignatureUnallowedChars));
            }

            // The emptiness guard keeps the index accesses in range. ".AB" and "AB." are rejected,
            // but "A.B" is allowed.
            if (!Signature.IsEmpty())
            {
                if (Signature[0] == '.' ||
                Signature[Signature.Length - 1] == '.')
                {
                    AddErrorDescription("Signature", "Signatur får inte inledas eller avslutas med en punkt.");
                }
            }

            // Uniqueness is checked on the server with this user's id passed along, so keeping
            // one's own signature does not count as a clash; the message notes that inactive users
            // also hold signatures.
            if (serverBLL.ProgramUsers.IsSignatureUsed(Signature, ProgramUserId))
            {
                AddErrorDescription("Signature", string.Format("Signaturen {0} används redan (eventuellt av en inaktiv medarbetare).", Signature));
            }

            if (FirstName.IsEmpty())
            {
                AddErrorDescription("FirstName", "Förnamn saknas.");
            }

            if (LastName.IsEmpty())
            {
                AddErrorDescription("LastName", "Efternamn saknas.");
            }

            // Outside the branch-organisation case an invalid personal number only adds a warning,
            // and an empty one is accepted.
            if (!PersonalNo.IsEmpty())
            {
                if (!PersonalNo.IsPersonalNo())
                {
                    AddWarningDescription("PersonalNo", "Varning: Ej svenskt person- eller samordningsnummer.");
                }
            }

            // Only these three levels are accepted, so ExternalUser (110) fails validation here.
            if (AccessRights != (short)AccessRightsEnum.BureauAdm &&
                AccessRights != (short)AccessRightsEnum.CustomerAdm &&
                AccessRights != (short)AccessRightsEnum.User)
            {
                AddErrorDescription("AccessRights", "Behörighet saknas.");
            }

            if (ProgramUserStatus != ProgramUserStatusEnum.Active &&
                ProgramUserStatus != ProgramUserStatusEnum.InActive &&
                ProgramUserStatus != ProgramUserStatusEnum.Deleted)
            {
                AddErrorDescription("ProgramUserStatus", "Status saknas.");
            }

            // A Windows login name may be empty, but a non-empty one must not belong to another
            // user.
            if (!WindowsUserName.IsEmpty())
            {
                if (serverBLL.ProgramUsers.IsWindowsUserNameUsed(WindowsUserName, ProgramUserId))
                {
                    AddErrorDescription("WindowsUserName", string.Format("Inloggningsnamnet {0} används redan för en annan medarbetare.", WindowsUserName));
                }
            }

            // Validera att byråadministratören inte ändrar sin behörighet
            if (!IsNew)
            {
                // Applies only when the snapshot says the user was a bureau admin and the edited
                // user is the logged-in user; any change of that user's own access level is then
                // refused.
                if ((OriginalBusinessObject as ProgramUser).AccessRights.Equals((short)AccessRightsEnum.BureauAdm) == true)
                {
                    if (ProgramUserId.Equals(serverBLL.ProgramUsers.ServerBLLObject.SessionData.ProgramUser.ProgramUserId) == true)
                    {
                        if ((OriginalBusinessObject as ProgramUser).AccessRights.Equals(AccessRights) == false)
                        {
                            AddErrorDescription("accessRightsCombo", "Det är inte tillåtet för en byråadministratör att ändra på sin egen behörighet. Detta för att garantera att det alltid ska finnas minst en byråadministratör.");
                        }
                    }
                }
            }

            // Validera att byråadministratören inte blir inaktiv
            if (!IsNew)
            {
                // Same self-edit rule for status: a logged-in bureau admin may not give their own
                // record any status other than Active.
                if ((OriginalBusinessObject as ProgramUser).AccessRights.Equals((short)AccessRightsEnum.BureauAdm) == true)
                {
                    if (ProgramUserId.Equals(serverBLL.ProgramUsers.ServerBLLObject.SessionData.ProgramUser.ProgramUserId) == true && ProgramUserStatus != ProgramUserStatusEnum.Active)
                    {
                        AddErrorDescription("ProgramUserStatus", "Det är inte tillåtet för en byråadministratör att inaktivera sig själv. Detta för att garantera att det alltid ska finnas minst en byråadministratör.");
                    }
                }
            }

            // NewPassword may be null when no new password was entered.
            if (NewPassword != null && NewPassword.Length > MaxPasswordLength)
            {
                // Rejects a new password longer than MaxPasswordLength (20).
                AddErrorDescription("newPassword", string.Format("Lösenordet får vara max {0} tecken.", MaxPasswordLength));
            }

            // Validera gammalt lösenord vid byte av lösenord
            if (!IsNew && !NewPassword.IsEmpty())
            {
                // The old-password check is skipped only when someone other than the user themself
                // is edited and the session user has ChangePasswordOther authority; changing one's
                // own password always needs the current one.
                bool validPassword = false;
                if (ProgramUserId != serverBLL.ProgramUsers.ServerBLLObject.SessionData.ProgramUser.ProgramUserId &&
                    ServerBLL.AuthorityManager.HasAuthority((ProgramUser.AccessRightsEnum)serverBLL.ProgramUsers.ServerBLLObject.SessionData.ProgramUser.AccessRights, ServerBLL.AuthorityItemEnum.ChangePasswordOther))
                {
                    validPassword = true;
                }

                if (!validPassword)
                {
                    // Verifies OldPassword against the stored password through PasswordHelper with
                    // the session's bureau.
                    if (!PasswordHelper.IsEqual(serverBLL.ProgramUsers.ServerBLLObject.SessionData.Bureau, this, OldPassword))
                    {
                        AddErrorDescription("newPassword", "Nuvarande lösenord är felaktigt.");
                    }
                }
            }

            // Har man ett uppdrag som man behöver släppa...?
            if (!IsNew)
            {
                // Leaving Active for InActive or Deleted is refused while the user is still
                // responsible for customers; the check is skipped if the snapshot was not Active.
                if (ProgramUserStatus != ProgramUserStatusEnum.Active &&
                    (OriginalBusinessObject as ProgramUser).ProgramUserStatus == ProgramUserStatusEnum.Active &&
                    serverBLL.Customers.IsProgramUserResponsible(ProgramUserId))
                {
                    AddErrorDescription("ProgramUserStatus", string.Format("Det går inte att ta bort eller sätta statusen \"Inaktiv\" på {0} eftersom den här medarbetaren är uppdrags- och/eller kundansvarig.\n\nTips! Om du vill se vilka kunder den här medarbetaren är uppdrags- och/eller kundansvarig för, gå till medarbetaren och välj fliken \"Arbetsuppgifter\".", DisplayName));
                }
            }

			return !HasWarning;
		}

        /// <summary>
        /// Checks run in order and the first failure returns false with errorMessage set; on
        /// success errorMessage stays empty. Unlike Validate, the admin test here uses the current
        /// AccessRights rather than the snapshot.
        /// </summary>
        public override bool ValidateBeforeDelete(ServerBLL serverBLL, out string errorMessage)
        {
            errorMessage = string.Empty;

            // Validera att byråadministratören inte tar bort sig själv
            if (AccessRights.Equals((short)AccessRightsEnum.BureauAdm) == true)
            {
                // Compares with the logged-in user's id, so an admin can delete another admin but
                // not themself.
                if (ProgramUserId.Equals(serverBLL.ProgramUsers.ServerBLLObject.SessionData.ProgramUser.ProgramUserId) == true)
                {
                    errorMessage = "Det är inte tillåtet för en byråadministratör att ta bort sig själv. Detta för att garantera att det alltid ska finnas minst en byråadministratör.";
                    return false;
                }
            }

            // Har man ett uppdrag som man behöver släppa...?
            if (serverBLL.Customers.IsProgramUserResponsible(ProgramUserId))
            {
                // Same text as the deactivation error in Validate, so both paths tell the user the
                // same thing.
                errorMessage = string.Format("Det går inte att ta bort eller sätta statusen \"Inaktiv\" på {0} eftersom den här medarbetaren är uppdrags- och/eller kundansvarig.\n\nTips! Om du vill se vilka kunder den här medarbetaren är uppdrags- och/eller kundansvarig för, gå till medarbetaren och välj fliken \"Arbetsuppgifter\".", DisplayName);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Takes the snapshot only once. Repeated calls return the first snapshot, so validation
        /// compares against the state at that first call rather than against later edits.
        /// </summary>
        public BusinessObject PrepareForUpdate()
        {
            if (OriginalBusinessObject == null)
            {
                OriginalBusinessObject = (ProgramUser)Clone();
            }
            return OriginalBusinessObject;
        }

        /// <summary>
        /// The generic id used by the business-object framework is ProgramUserId, both when reading
        /// and when writing.
        /// </summary>
        public override Guid GetUniqueId()
        {
            return ProgramUserId;
        }

        public override void SetUniqueId(Guid id)
        {
            ProgramUserId = id;
        }
        
        #endregion Callbacks

        #region Member Property functions
        public Guid BureauId
        {
            get
            {
                return _bureauId;
            }
            set
            {
                _bureauId = value;
                OnPropertyChanged("BureauId");
            }
        }

        public Guid? CountryId
        {
            get
            {
                return _countryId;
            }
            set
            {
                // Changing the id drops the cached Country so the next read resolves the new id.
                _countryId = value;
                _country = null;
                OnPropertyChanged("CountryId");
            }
        }

        /// <summary>
        /// Looks up the country lazily from the shared CountryFromCountryIdDictionary. A null
        /// CountryId gives null. An id missing from the dictionary also leaves null, so the lookup
        /// is repeated on each read.
        /// </summary>
        public Country Country
        {
            get
            {
                if (_country == null)
                {
                    // nytt land sökes upp
                    if (CountryId.HasValue)
                    {
                        Country country = null;
                        ServerBLL.CountryFromCountryIdDictionary.TryGetValue(CountryId.Value, out country);
                        _country = country;
                    }
                }
                return _country;
            }
        }

        public string Signature
        {
            get
            {
                return _signature;
            }
            set
            {
                _signature = value;
                OnPropertyChanged("Signature");
            }
        }

        public Guid ProgramUserId
        {
            get
            {
                return _programUserId;
            }
            set
            {
                _programUserId = value;
                OnPropertyChanged("ProgramUserId");
            }
        }

        public int? OldUserId
        {
            get
            {
                return _oldUserId;
            }
            set
            {
                _oldUserId = value;
                OnPropertyChanged("OldUserId");
            }
        }

        public string PersonalNo
        {
            get
            {
                return _personalNo;
            }
            set
            {
                _personalNo = value;
                OnPropertyChanged("PersonalNo");
            }
        }

        public string FirstName
        {
            get
            {
                return _firstName;
            }
            set
            {
                _firstName = value;
                OnPropertyChanged("FirstName");
            }
        }

        public string LastName
        {
            get
            {
                return _lastName;
            }
            set
            {
                _lastName = value;
                OnPropertyChanged("LastName");
            }
        }

        public string EmploymentNo
        {
            get
            {
                return _employmentNo;
            }
            set
            {
                _employmentNo = value;
                OnPropertyChanged("EmploymentNo");
            }
        }

        public Guid? PostId
        {
            get
            {
                return _postId;
            }
            set
            {
                _postId = value;
                OnPropertyChanged("PostId");
            }
        }

        public string Address
        {
            get
            {
                return _address;
            }
            set
            {
                _address = value;
                OnPropertyChanged("Address");
            }
        }

        public string ZipCode
        {
            get
            {
                return _zipCode;
            }
            set
            {
                _zipCode = value;
                OnPropertyChanged("ZipCode");
            }
        }

        public string City
        {
            get
            {
                return _city;
            }
            set
            {
                _city = value;
                OnPropertyChanged("City");
            }
        }

        /// <summary>
        /// Holds an AccessRightsEnum value as a short; any short can be stored, and Validate is
        /// what limits it to User, CustomerAdm and BureauAdm.
        /// </summary>
        public short AccessRights
        {
            get
            {
                return _accessRights;
            }
            set
            {
                _accessRights = value;
                OnPropertyChanged("AccessRights");
            }
        }


        public short Revision
        {
            get
            {
                return _revision;
            }
            set
            {
                _revision = value;
                OnPropertyChanged("Revision");
            }
        }

        public short InterbranchAssociation
        {
            get
            {
                return _interbranchAssociation;
            }
            set
            {
                _interbranchAssociation = value;
                OnPropertyChanged("InterbranchAssociation");
            }
        }

        public string Password
        {
            get
            {
                return _password;
            }
            set
            {
                _password = value;
                OnPropertyChanged("Password");
            }
        }

        public string PhoneWork
        {
            get
            {
                return _phoneWork;
            }
            set
            {
                _phoneWork = value;
                OnPropertyChanged("PhoneWork");
                // HasPhoneWork depends on PhoneWork, so its notification is raised here too to
                // refresh bound views.
                OnPropertyChanged("HasPhoneWork");
            }
        }

        /// <summary>
        /// PhoneHome and EmailHome have no Has* flag, so their setters raise only their own
        /// notification.
        /// </summary>
        public string PhoneHome
        {
            get
            {
                return _phoneHome;
            }
            set
            {
                _phoneHome = value;
                OnPropertyChanged("PhoneHome");
            }
        }

        public string PhoneMobileWork
        {
            get
            {
                return _phoneMobileWork;
            }
            set
            {
                _phoneMobileWork = value;
                OnPropertyChanged("PhoneMobileWork");
                OnPropertyChanged("HasPhoneMobileWork");
            }
        }

        public string PhoneMobileHome
        {
            get
            {
                return _phoneMobileHome;
            }
            set
            {
                _phoneMobileHome = value;
                OnPropertyChanged("PhoneMobileHome");
                OnPropertyChanged("HasPhoneMobileHome");
            }
        }

        public string EmailWork
        {
            get
            {
                return _emailWork;
            }
            set
            {
                _emailWork = value;
                OnPropertyChanged("EmailWork");
                OnPropertyChanged("HasEmailWork");
            }
        }

        public string EmailHome
        {
            get
            {
                return _emailHome;
            }
            set
            {
                _emailHome = value;
                OnPropertyChanged("EmailHome");
            }
        }

        /// <summary>
        /// Validate and AdjustBeforeSave compare this value with the snapshot's to detect
        /// activation changes.
        /// </summary>
        public ProgramUserStatusEnum ProgramUserStatus
        {
            get
            {
                return programUserStatus;
            }
            set
            {
                programUserStatus = value;
                OnPropertyChanged("ProgramUserStatus");
            }
        }

        /// <summary>
        /// Set only when AdjustBeforeSave sees an active user become inactive; true when the user
        /// has an OnlineUserGuid.
        /// </summary>
        public bool OnlineInactiveSyncPending
        {
            get
            {
                return _onlineInactiveSyncPending;
            }
            set
            {
                _onlineInactiveSyncPending = value;
                OnPropertyChanged("OnlineInactiveSyncPending");
            }
        }

        public bool SMSUser
        {
            get
            {
                return _sMSUser;
            }
            set
            {
                _sMSUser = value;
                OnPropertyChanged("SMSUser");
            }
        }

        public string Comment
        {
            get
            {
                return _comment;
            }
            set
            {
                _comment = value;
                OnPropertyChanged("Comment");
            }
        }

        public string WindowsUserName
        {
            get
            {
                return _windowsUserName;
            }
            set
            {
                _windowsUserName = value;
                OnPropertyChanged("WindowsUserName");
            }
        }

        /// <summary>
        /// Whether this is set decides whether deactivation raises OnlineInactiveSyncPending in
        /// AdjustBeforeSave.
        /// </summary>
        public Guid? OnlineUserGuid
        {
            get
            {
                return _onlineUserGuid;
            }
            set
            {
                _onlineUserGuid = value;
                OnPropertyChanged("OnlineUserGuid");
            }
        }
        #endregion
    }
}
