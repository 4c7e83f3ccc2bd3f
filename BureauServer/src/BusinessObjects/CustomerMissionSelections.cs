/*
 * Keeps one customer's twelve mission slots. Each slot is a CustomerMissionInfo that records
 * whether the customer has that mission, who is responsible, who takes part, whether it is
 * included in checklists and a description. GetMissionInfo maps a MissionEnum to its slot, and
 * most other members test or fill every slot: finding missing responsibles, filling them from the
 * session user, and turning on a mission from a backup module code. A CustomerMissionInfo raises
 * change events from its own setters and listens to them itself, so derived display values and the
 * checklist flag follow HasMission. GetBusinessObjectLists flattens the slots that have a mission
 * into CustomerMission and Role records, creating new ids where none are stored yet.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using static BureauServer.ServerBLL;
using Util.DataTypeExtension;
using Util.Object;

namespace BureauServer.BusinessObjects
{
    public class CustomerMissionSelections : ICloneable, INotifyPropertyChanged
    {
        /// <summary>
        /// Only Clone uses this constructor, and Clone fills every slot itself; used alone, it
        /// would leave all slots null.
        /// </summary>
        private CustomerMissionSelections()
        { }

        /// <summary>
        /// Customer must be assigned before SetDefaultValues runs, because each new slot captures
        /// the Customer reference when it is created.
        /// </summary>
        public CustomerMissionSelections(Customer customer)
        {
            Customer = customer;
            SetDefaultValues();
        }

        /// <summary>
        /// Most members here dereference every slot without a null check, so each of the twelve
        /// slots is expected to hold a CustomerMissionInfo at all times.
        /// </summary>
        public CustomerMissionInfo Accounting { get; set; }
        public CustomerMissionInfo Salaries { get; set; }
        public CustomerMissionInfo VATAndEmploymentTaxes { get; set; }
        public CustomerMissionInfo AnnualAccounting { get; set; }
        public CustomerMissionInfo CorpGroupAccounting { get; set; }
        public CustomerMissionInfo Auditing { get; set; }
        public CustomerMissionInfo IncomeTaxes { get; set; }
        public CustomerMissionInfo StatementOfIncome { get; set; }
        public CustomerMissionInfo ContractInsurance { get; set; }
        public CustomerMissionInfo StatementOfRevenue { get; set; }
        public CustomerMissionInfo StatementOfInterest { get; set; }
        public CustomerMissionInfo DividendLimitSmallCompany { get; set; }

        /// <summary>
        /// Copies information about the responsible (except RoleId, which is Foreign Key) and
        /// participants from one CustomerMissionInfo-object to another.
        /// </summary>
        /// <param name="srcMissionInfo"></param>
        /// <param name="destMissionInfo"></param>
        public static void CopyCommonMissionInfo(CustomerMissionInfo srcMissionInfo, CustomerMissionInfo destMissionInfo)
        {
            // Copy one responsible.
            if (srcMissionInfo.Responsible != null)
            {
                // Cloning leaves the source's RoleInfo untouched, and clearing RoleId makes
                // AddToBusinessObjectList later give the copy a fresh Guid instead of the source's
                // id. Assigning through the Responsible setter also removes that user from dest's
                // current participants, before those participants are cleared below.
                destMissionInfo.Responsible = (RoleInfo)srcMissionInfo.Responsible.Clone();
                destMissionInfo.Responsible.RoleId = null;
            }
            else
                destMissionInfo.Responsible = null;
            // Copy one or more participants.
            destMissionInfo.Participants.Clear();
            // Participants are rebuilt by adding to the existing list directly, which raises no
            // change event on its own.
            foreach (RoleInfo roleInfo in srcMissionInfo.Participants)
            {
                RoleInfo participantRoleInfo = (RoleInfo)roleInfo.Clone();
                participantRoleInfo.RoleId = null;
                destMissionInfo.Participants.Add(participantRoleInfo);
            }
            // One explicit notification is raised after the whole rebuild, and dest's own handler
            // answers it by raising DisplayParticipants.
            destMissionInfo.OnPropertyChanged("Participants");
        }


        /// <summary>
        /// Every slot starts with HasMission and IncludeInCheckLists false, no responsible, an
        /// empty participant list, an empty description and no CustomerMissionId. Each slot's
        /// MissionId is looked up from its MissionEnum.
        /// </summary>
        private void SetDefaultValues()
        {
            Accounting = new CustomerMissionInfo(Customer, MissionEnum.Accounting);
            Salaries = new CustomerMissionInfo(Customer, MissionEnum.Salaries);
            VATAndEmploymentTaxes = new CustomerMissionInfo(Customer, MissionEnum.VATAndEmploymentTaxes);
            AnnualAccounting = new CustomerMissionInfo(Customer, MissionEnum.AnnualAccounting);
            CorpGroupAccounting = new CustomerMissionInfo(Customer, MissionEnum.CorpGroupAccounting);
            Auditing = new CustomerMissionInfo(Customer, MissionEnum.Auditing);
            IncomeTaxes = new CustomerMissionInfo(Customer, MissionEnum.IncomeTaxes);
            StatementOfIncome = new CustomerMissionInfo(Customer, MissionEnum.StatementOfIncome);
            ContractInsurance = new CustomerMissionInfo(Customer, MissionEnum.ContractInsurance);
            StatementOfRevenue = new CustomerMissionInfo(Customer, MissionEnum.StatementOfRevenue);
            StatementOfInterest = new CustomerMissionInfo(Customer, MissionEnum.StatementOfInterest);
            DividendLimitSmallCompany = new CustomerMissionInfo(Customer, MissionEnum.DividendLimitSmallCompany);
        }

        #region INotifyPropertyChanged Members
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The event is raised only when at least one handler is attached.
        /// </summary>
        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        private void HandlePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "HasMission":
                    break;
                case "DisplayResponsible":
                    break;
                case "DisplayParticipants":
                    break;
                case "Description":
                    break;
            }
        }  
        #endregion
        
        #region ICloneable Members
        /// <summary>
        /// The Customer reference is shared, while every slot is deep-cloned, including its
        /// RoleInfo objects and their RoleIds. missionInfoList is not copied, so the clone builds
        /// its own list over its own slots the first time MissionInfoList is read.
        /// </summary>
        public object Clone()
        {
            CustomerMissionSelections cms = new CustomerMissionSelections()
            {
                Customer = this.Customer,
                Accounting = (CustomerMissionInfo)this.Accounting.Clone(),
                Salaries = (CustomerMissionInfo)this.Salaries.Clone(),
                VATAndEmploymentTaxes = (CustomerMissionInfo)this.VATAndEmploymentTaxes.Clone(),
                AnnualAccounting = (CustomerMissionInfo)this.AnnualAccounting.Clone(),
                CorpGroupAccounting = (CustomerMissionInfo)this.CorpGroupAccounting.Clone(),
                Auditing = (CustomerMissionInfo)this.Auditing.Clone(),
                IncomeTaxes = (CustomerMissionInfo)this.IncomeTaxes.Clone(),
                StatementOfIncome = (CustomerMissionInfo)this.StatementOfIncome.Clone(),
                ContractInsurance = (CustomerMissionInfo)this.ContractInsurance.Clone(),
                StatementOfRevenue = (CustomerMissionInfo)this.StatementOfRevenue.Clone(),
                StatementOfInterest = (CustomerMissionInfo)this.StatementOfInterest.Clone(),
                DividendLimitSmallCompany = (CustomerMissionInfo)this.DividendLimitSmallCompany.Clone()
            };

            return cms;
        }
        #endregion

        /// <summary>
        /// This class is used here to easily handle the list in some ways.
        /// </summary>
        public class ListOfCustomerMissionInfo : List<CustomerMissionInfo>
        {
            /// <summary>
            /// The list stores the twelve slot objects in this fixed order, and
            /// GetBusinessObjectLists emits records in the same order. It holds the object
            /// references themselves, so a slot later replaced through its property setter is not
            /// reflected in a list that already exists.
            /// </summary>
            public ListOfCustomerMissionInfo(CustomerMissionSelections cms)
            {
                this.Add(cms.GetMissionInfo(MissionEnum.Accounting));
                this.Add(cms.GetMissionInfo(MissionEnum.Salaries));
                this.Add(cms.GetMissionInfo(MissionEnum.VATAndEmploymentTaxes));
                this.Add(cms.GetMissionInfo(MissionEnum.AnnualAccounting));
                this.Add(cms.GetMissionInfo(MissionEnum.CorpGroupAccounting));
                this.Add(cms.GetMissionInfo(MissionEnum.Auditing));
                this.Add(cms.GetMissionInfo(MissionEnum.IncomeTaxes));
                this.Add(cms.GetMissionInfo(MissionEnum.StatementOfIncome));
                this.Add(cms.GetMissionInfo(MissionEnum.ContractInsurance));
                this.Add(cms.GetMissionInfo(MissionEnum.StatementOfRevenue));
                this.Add(cms.GetMissionInfo(MissionEnum.StatementOfInterest));
                this.Add(cms.GetMissionInfo(MissionEnum.DividendLimitSmallCompany));
            }
        }

        private ListOfCustomerMissionInfo missionInfoList;
        /// <summary>
        /// The list is built on the first read and then cached for the life of this object.
        /// </summary>
        public ListOfCustomerMissionInfo MissionInfoList
        {
            get
            {
                if (missionInfoList == null)
                    missionInfoList = new ListOfCustomerMissionInfo(this);
                return missionInfoList;
            }
        }

        private Customer Customer { get; set; }

        public bool IsAnyResponsibleMissing
        {
            get
            {
                // True as soon as any one slot has HasMission set but no responsible; a slot
                // without a mission never counts as missing.
                return (Accounting.IsResponsibleMissing || Salaries.IsResponsibleMissing
                     || VATAndEmploymentTaxes.IsResponsibleMissing
                     || AnnualAccounting.IsResponsibleMissing || CorpGroupAccounting.IsResponsibleMissing
                     || Auditing.IsResponsibleMissing || IncomeTaxes.IsResponsibleMissing
                     || StatementOfIncome.IsResponsibleMissing
                     || ContractInsurance.IsResponsibleMissing || StatementOfRevenue.IsResponsibleMissing
                     || StatementOfInterest.IsResponsibleMissing || DividendLimitSmallCompany.IsResponsibleMissing);
            }
        }

        public void SetMissingResponsible()
        {
            // One RoleInfo for the current session user is built with a null RoleId, and that
            // single instance is shared by every slot that gets it. A later change to its fields
            // through one slot therefore shows in all of them. Each assignment also removes that
            // user from the slot's participants.
            RoleInfo roleInfo = new RoleInfo(null, ServerObject.SessionData.ProgramUser.ProgramUserId, ServerObject.SessionData.ProgramUser.Signature, ServerObject.SessionData.ProgramUser.OnlineUserGuid, ProgramUser.RoleTypeEnum.Responsible);

            if (Accounting.IsResponsibleMissing)
                Accounting.Responsible = roleInfo;
            if (Salaries.IsResponsibleMissing)
                Salaries.Responsible = roleInfo;
            if (VATAndEmploymentTaxes.IsResponsibleMissing)
                VATAndEmploymentTaxes.Responsible = roleInfo;
            if (AnnualAccounting.IsResponsibleMissing)
                AnnualAccounting.Responsible = roleInfo;
            if (CorpGroupAccounting.IsResponsibleMissing)
                CorpGroupAccounting.Responsible = roleInfo;
            if (Auditing.IsResponsibleMissing)
                Auditing.Responsible = roleInfo;
            if (IncomeTaxes.IsResponsibleMissing)
                IncomeTaxes.Responsible = roleInfo;
            if (StatementOfIncome.IsResponsibleMissing)
                StatementOfIncome.Responsible = roleInfo;
            if (ContractInsurance.IsResponsibleMissing)
                ContractInsurance.Responsible = roleInfo;
            if (StatementOfRevenue.IsResponsibleMissing)
                StatementOfRevenue.Responsible = roleInfo;
            if (StatementOfInterest.IsResponsibleMissing)
                StatementOfInterest.Responsible = roleInfo;
            if (DividendLimitSmallCompany.IsResponsibleMissing)
                DividendLimitSmallCompany.Responsible = roleInfo;
        }

        /// <summary>
        /// Returns the current CustomerMissionInfo given the Mission.
        /// </summary>
        /// <param name="missionEnum"></param>
        /// <returns></returns>
        public CustomerMissionInfo GetMissionInfo(MissionEnum missionEnum)
        {
            // NotUsed and any value not listed return null. HasMission handles that null, but
            // callers that dereference the result directly must not pass those values.
            switch (missionEnum)
            {
                case MissionEnum.NotUsed:
                    return null;
                case MissionEnum.Accounting:
                    return Accounting;
                case MissionEnum.Salaries:
                    return Salaries;
                case MissionEnum.VATAndEmploymentTaxes:
                    return VATAndEmploymentTaxes;
                case MissionEnum.AnnualAccounting:
                    return AnnualAccounting;
                case MissionEnum.CorpGroupAccounting:
                    return CorpGroupAccounting;
                case MissionEnum.Auditing:
                    return Auditing;
                case MissionEnum.IncomeTaxes:
                    return IncomeTaxes;
                case MissionEnum.StatementOfIncome:
                    return StatementOfIncome;
                case MissionEnum.ContractInsurance:
                    return ContractInsurance;
                case MissionEnum.StatementOfRevenue:
                    return StatementOfRevenue;
                case MissionEnum.StatementOfInterest:
                    return StatementOfInterest;
                case MissionEnum.DividendLimitSmallCompany:
                    return DividendLimitSmallCompany;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Returns the Has Mission bool given the Mission.
        /// </summary>
        /// <param name="missionEnum"></param>
        /// <returns></returns>
        public bool HasMission(MissionEnum missionEnum)
        {
            CustomerMissionInfo cmi = GetMissionInfo(missionEnum);
            // Example: HasMission(MissionEnum.NotUsed) gets null from GetMissionInfo and returns
            // false, without throwing.
            return cmi != null && cmi.HasMission;
        }

        /// <summary>
        /// Returns the IncludeInChecklists boolean given the Mission.
        /// </summary>
        /// <param name="missionEnum"></param>
        /// <returns></returns>
        public bool IncludeInChecklists(MissionEnum missionEnum)
        {
            // This check runs first so that a slot without a mission reports false whatever its
            // stored IncludeInCheckLists flag says. It also keeps the second GetMissionInfo call
            // from returning null.
            if (!HasMission(missionEnum))
                return false;
            return GetMissionInfo(missionEnum).IncludeInCheckLists;
        }

        /// <summary>
        /// Used when backupmodules are run.
        /// It makes sure the customers has a certain mission for backup and that the customer has a responsible person for it.
        /// </summary>
        /// <param name="module"></param>
        /// <param name="responsibleUser"></param>
        public bool SetMissionFromBackupModule(string module, ProgramUser responsibleUser)
        {
            // NotUsed stays as the result for any module code not listed below, including null,
            // and that leads to the early return false with nothing changed.
            MissionEnum missionEnum = MissionEnum.NotUsed;

            // Example: "BL" selects Salaries. If Salaries has no mission, HasMission is turned on,
            // and the slot's own handler then sets IncludeInCheckLists to true. If no responsible
            // is set, responsibleUser becomes the responsible, and the method returns true.
            switch (module)
            {
                case "BF":
                    missionEnum = MissionEnum.Accounting;
                    break;
                case "BL":
                    missionEnum = MissionEnum.Salaries;
                    break;
                case "XSKD":
                    missionEnum = MissionEnum.VATAndEmploymentTaxes;
                    break;
                case "BS":
                    missionEnum = MissionEnum.AnnualAccounting;
                    break;
                case "K_":
                    missionEnum = MissionEnum.CorpGroupAccounting;
                    break;
                case "RE":
                    missionEnum = MissionEnum.Auditing;
                    break;
                case "SK":                   // (Swedish: Skatte redovisning)
                    missionEnum = MissionEnum.IncomeTaxes;
                    break;
                case "XKU":
                    missionEnum = MissionEnum.StatementOfIncome;
                    break;
                case "XAVT":
                    missionEnum = MissionEnum.ContractInsurance;
                    break;
                case "XUTD":
                    missionEnum = MissionEnum.StatementOfRevenue;
                    break;
                case "XINT":
                    missionEnum = MissionEnum.StatementOfInterest;
                    break;
                case "XFAM":
                    missionEnum = MissionEnum.DividendLimitSmallCompany;
                    break;
            }

            if (missionEnum == MissionEnum.NotUsed) // Nothing needs to be done.
                return false;

            CustomerMissionInfo cmi = GetMissionInfo(missionEnum);
            // The guard is needed because setting HasMission, even to the same value, runs the
            // handler that resets IncludeInCheckLists. Without it, a mission that is already on
            // would lose a checklist flag that had been switched off.
            if (!cmi.HasMission)
                cmi.HasMission = true;

            if (cmi.Responsible == null)    // We always want someone responsible for the mission.
                cmi.Responsible = new RoleInfo(null, responsibleUser.ProgramUserId, responsibleUser.Signature, responsibleUser.OnlineUserGuid, ProgramUser.RoleTypeEnum.Responsible);

            return true;
        }

        /// <summary>
        /// Iterates all CustomerMissions objects and adds to the parameter lists.
        /// </summary>
        /// <param name="customerMissions"></param>
        /// <param name="roles"></param>
        public void GetBusinessObjectLists(out List<CustomerMission> customerMissions, out List<Role> roles)
        {
            // Fresh lists are created on every call, so the out lists hold only what this call
            // adds.
            customerMissions = new List<CustomerMission>();
            roles = new List<Role>();

            foreach (CustomerMissionInfo cmi in this.MissionInfoList)
                cmi.AddToBusinessObjectList(ref customerMissions, ref roles);
        }

        /// <summary>
        /// Describes one program user's role on a mission. A null RoleId marks a role that has no
        /// stored key yet; AddToBusinessObjectList gives such a role a new Guid.
        /// </summary>
        public class RoleInfo : ICloneable
        {
            public RoleInfo(Guid? roleId, Guid programUserId, string signature, Guid? onlineUserGuid, ProgramUser.RoleTypeEnum roleType)
            {
                RoleId = roleId;
                ProgramUserId = programUserId;
                Signature = signature;
                RoleType = roleType;
                OnlineUserGuid = onlineUserGuid;
            }

            public Guid? RoleId { get; set; }
            public Guid ProgramUserId { get; set; }
            public string Signature { get; set; }
            public ProgramUser.RoleTypeEnum RoleType { get; set; }
            public Guid? OnlineUserGuid { get; set; }

            #region ICloneable Members
            public object Clone()
            {
                // The copy keeps the same RoleId. Callers that need a new key clear it afterwards,
                // as CopyCommonMissionInfo does.
                return new RoleInfo(RoleId, ProgramUserId, Signature, OnlineUserGuid, RoleType);
            }
            #endregion
        }

        public class CustomerMissionInfo : ICloneable, INotifyPropertyChanged
        {
            /// <summary>
            /// HasMission and IncludeInCheckLists both start false because that is the default for
            /// bool fields.
            /// </summary>
            private bool _hasMission; // = false;
            private bool _includeInCheckLists; // = false;
            private RoleInfo _responsible;
            private List<RoleInfo> _participants;
            private string _description = string.Empty;

            public CustomerMissionInfo(Customer customer, MissionEnum missionEnum)
            {
                this.Customer = customer;
                this.MissionEnum = missionEnum;
                Guid missionId = Guid.Empty;
                // When the mission is missing from the dictionary, TryGetValue sets missionId to
                // default, so MissionId ends up Guid.Empty.
                MissionIdFromEnumDictionary.TryGetValue(missionEnum, out missionId);
                this.MissionId = missionId;
                
                // A null CustomerMissionId marks a slot with no stored mission record;
                // AddToBusinessObjectList then uses a new Guid.
                CustomerMissionId = null;
                Participants = new List<RoleInfo>();
                Description = string.Empty;
                // The subscription comes last, so the Participants and Description assignments
                // above raise events with no handler attached. Every later setter call then passes
                // through HandlePropertyChanged.
                PropertyChanged += HandlePropertyChanged;
            }

            private Customer Customer { get; set; }
            public MissionEnum MissionEnum { get; set; }
            public Guid MissionId { get; set; }
            
            public Guid? CustomerMissionId { get; set; }
            public bool HasMission
            {
                get
                {
                    return _hasMission;
                }
                set
                {
                    // The event is raised even when the value does not change, and the handler
                    // then sets IncludeInCheckLists to match HasMission.
                    _hasMission = value;
                    OnPropertyChanged("HasMission");
                }
            }
            public bool IncludeInCheckLists
            {
                get
                {
                    return _includeInCheckLists;
                }
                set
                {
                    _includeInCheckLists = value;
                    OnPropertyChanged("IncludeInCheckLists");
                }
            }
            public RoleInfo Responsible
            {
                get
                {
                    return _responsible;
                }
                set
                {
                    // A non-null responsible is removed from the participants, so the same user is
                    // not both responsible and participant. Setting null clears the responsible
                    // and leaves the participants as they are.
                    _responsible = value;
                    if (value != null)
                        RemoveParticipant(_responsible.ProgramUserId);
                    OnPropertyChanged("Responsible");
                }
            }
            public List<RoleInfo> Participants
            {
                get
                {
                    return _participants;
                }
                set
                {
                    // Only replacing the whole list raises an event; adding to or removing from
                    // the list does not.
                    _participants = value;
                    OnPropertyChanged("Participants");
                }
            }

            public string Description
            {
                get
                {
                    return _description;
                }
                set
                {
                    _description = value;
                    OnPropertyChanged("Description");
                }
            }
            /// <summary>
            /// The responsible is checked first. If programUserId matches neither the responsible
            /// nor any participant, roleId stays null and both flags stay false. The returned
            /// roleId can also be null for a role that has no stored key yet.
            /// </summary>
            public void GetRoleInfo(Guid programUserId, out Guid? roleId, out bool responsible, out bool participant)
            {
                roleId = null;
                responsible = false;
                participant = false;

                if (IsResponsible(programUserId))
                {
                    roleId = this.Responsible.RoleId;
                    responsible = true;
                }
                else if (IsParticipant(programUserId, ref roleId))
                {
                    participant = true;
                }
            }

            internal bool IsResponsible(Guid programUserId)
            {
                if (Responsible != null)
                    return (Responsible.ProgramUserId == programUserId);

                return false;
            }

            private bool IsParticipant(Guid programUserId, ref Guid? roleId)
            {
                // The loop stops at the first participant whose ProgramUserId matches and returns
                // that participant's RoleId.
                foreach (RoleInfo role in Participants)
                {
                    if (role.ProgramUserId == programUserId)
                    {
                        roleId = role.RoleId;
                        return true;
                    }
                }
                return false;
            }

            private void RemoveParticipant(Guid programUserId)
            {
                RoleInfo info = null;
                // Don't use Participants.Remove(role) because we can't 
                // specifie what value for RoleId we search for.
                foreach (RoleInfo role in Participants)
                {
                    // Only the first matching participant is removed; any later entries for the
                    // same user stay in the list.
                    if (role.ProgramUserId == programUserId)
                    {
                        info = role;
                        break;
                    }
                }
                if (info != null)
                    Participants.Remove(info);
            }

            /// <summary>
            /// Returns the given string.
            /// </summary>
            public string DisplayResponsible
            {
                get
                {
                    // Returns an empty string when there is no mission, even if a responsible is
                    // still set.
                    if (this.HasMission && this.Responsible != null)
                        return this.Responsible.Signature;
                    else
                        return string.Empty;
                }
            }
            /// <summary>
            /// Returns the given string or depending on the situation a string that says everyone.
            /// </summary>
            public string DisplayParticipants
            {
                get
                {
                    string displayResult = string.Empty;
                    // When the bureau-wide NoParticipantCheck is on, "<Alla>" is shown whatever
                    // HasMission and the participant list hold. Otherwise, with a mission, the
                    // signatures are joined through AppendToResult with ", " as the separator;
                    // with no mission the result is an empty string.
                    if (ServerObject.SessionData.Bureau.NoParticipantCheck)
                    {
                        displayResult = "<Alla>";   // Means everyone or all participants
                    }
                    else if (HasMission)
                    {
                        foreach (RoleInfo role in Participants)
                        {
                           displayResult = displayResult.AppendToResult(role.Signature, ", ");
                        }
                    }
                    return displayResult;
                }
            }

            #region INotifyPropertyChanged Members
            public event PropertyChangedEventHandler PropertyChanged;
            public void OnPropertyChanged(string propertyName)
            {
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
            private void HandlePropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                // Derived display values are re-raised here so that listeners bound to them
                // refresh when the values they depend on change.
                switch (e.PropertyName)
                {
                    case "NoParticipantCheck":
                        this.OnPropertyChanged("DisplayParticipants");
                        break;
                    case "HasMission":
                        // Turning a mission on or off always overwrites IncludeInCheckLists with
                        // the same value. For that reason, code that copies both values must set
                        // HasMission first and IncludeInCheckLists after it.
                        this.IncludeInCheckLists = this.HasMission;    // Include or not Include.
                        this.OnPropertyChanged("DisplayResponsible");
                        this.OnPropertyChanged("DisplayParticipants");
                        break;
                    case "Responsible":
                        this.OnPropertyChanged("DisplayResponsible");
                        break;
                    case "Participants":
                        this.OnPropertyChanged("DisplayParticipants");
                        break;
                }
            }
            #endregion

            public bool IsResponsibleMissing
            {
                get
                {
                    // True only when the slot has a mission and no responsible, so a slot without
                    // a mission never reports a missing responsible.
                    return this.HasMission && this.Responsible == null;
                }
            }

            #region ICloneable Members
            public object Clone()
            {
                // The order matters: HasMission is set before IncludeInCheckLists because setting
                // HasMission resets it. The Responsible setter removes any matching participant,
                // but the clone's list is still empty when it runs. The clone keeps the RoleIds
                // and the CustomerMissionId.
                CustomerMissionInfo cmi = new CustomerMissionInfo(this.Customer, this.MissionEnum);
                cmi.CustomerMissionId = this.CustomerMissionId;
                cmi.HasMission = this.HasMission;
                cmi.IncludeInCheckLists = this.IncludeInCheckLists;

                if (this.Responsible != null)
                    cmi.Responsible = (RoleInfo)this.Responsible.Clone();

                foreach (RoleInfo ri in this.Participants)
                    cmi.Participants.Add((RoleInfo)ri.Clone());

                cmi.Description = this.Description;
                return cmi;
            }
            #endregion

            public static void Copy(CustomerMissionInfo dest, CustomerMissionInfo src)
            {
                // HasMission is assigned only when it differs, so no extra event is raised.
                // IncludeInCheckLists is assigned right after, so its final value comes from src
                // either way.
                dest.CustomerMissionId = src.CustomerMissionId;
                if (dest.HasMission != src.HasMission)
                    dest.HasMission = src.HasMission;
                dest.IncludeInCheckLists = src.IncludeInCheckLists;

                // When both objects have a responsible, dest keeps its own RoleInfo instance and
                // ObjectHelper.AssignViaReflection is called with it and src's. Otherwise dest
                // takes src's instance, or null.
                if (src.Responsible != null && dest.Responsible != null)
                    ObjectHelper.AssignViaReflection(dest.Responsible, src.Responsible);
                else
                    dest.Responsible = src.Responsible;

                // dest ends up holding the same participant RoleInfo objects as src, not clones,
                // and no Participants event is raised.
                dest.Participants.Clear();
                foreach (RoleInfo ri in src.Participants)
                    dest.Participants.Add(ri);
                dest.Description = src.Description;
            }

            /// <summary>
            /// Modifies the given lists.
            /// </summary>
            /// <param name="customerMissions">This info will be added to the customer mission or preexisting objects will be modified.</param>
            /// <param name="roles">This info will be added to the role objects or preexisting objects will be modified.</param>
            internal void AddToBusinessObjectList(ref List<CustomerMission> customerMissions, ref List<Role> roles)
            {
                // Slots without a mission add nothing, so neither list gets a record for them.
                if (this.HasMission)
                {
                    CustomerMission cm = new CustomerMission();
                    cm.CustomerId = this.Customer.CustomerId;
                    // The new Guid is not written back to CustomerMissionId, so calling this more
                    // than once on a slot that has never been stored gives a different id each
                    // time. Each Role below links to this cm.CustomerMissionId.
                    cm.CustomerMissionId = CustomerMissionId.HasValue ? CustomerMissionId.Value : Guid.NewGuid();
                    cm.Description = this.Description;
                    cm.IncludeInCheckLists = this.IncludeInCheckLists;
                    cm.MissionId = this.MissionId;
                    customerMissions.Add(cm);

                    if (this.Responsible != null)
                    {
                        Role role = new Role();
                        role.CustomerMissionId = cm.CustomerMissionId;
                        role.ProgramUserId = this.Responsible.ProgramUserId;
                        // Works the same way as the mission id: a null RoleId gets a fresh Guid
                        // that is used only in this Role record.
                        role.RoleId = this.Responsible.RoleId.HasValue ? Responsible.RoleId.Value : Guid.NewGuid();
                        role.RoleType = ProgramUser.RoleTypeEnum.Responsible;
                        roles.Add(role);
                    }
                    foreach (RoleInfo ri in this.Participants)
                    {
                        Role role = new Role();
                        role.CustomerMissionId = cm.CustomerMissionId;
                        role.ProgramUserId = ri.ProgramUserId;
                        role.RoleId = ri.RoleId.HasValue ? ri.RoleId.Value : Guid.NewGuid();
                        role.RoleType = ProgramUser.RoleTypeEnum.Participant;
                        roles.Add(role);
                    }
                }
            }
        }

        /// <summary>
        /// Checks if programUserId matches any responsible users in any mission.
        /// </summary>
        /// <param name="programUserId"></param>
        /// <returns></returns>
        internal bool ProgramUserIsMissionResponsible(Guid programUserId)
        {
            // Only responsibles are compared, and HasMission is not checked, so a responsible left
            // on a slot without a mission still counts.
            return Accounting.IsResponsible(programUserId) || Salaries.IsResponsible(programUserId)
                || VATAndEmploymentTaxes.IsResponsible(programUserId)
                || AnnualAccounting.IsResponsible(programUserId) || CorpGroupAccounting.IsResponsible(programUserId)
                || Auditing.IsResponsible(programUserId) || IncomeTaxes.IsResponsible(programUserId) || StatementOfIncome.IsResponsible(programUserId)
                || ContractInsurance.IsResponsible(programUserId) || StatementOfRevenue.IsResponsible(programUserId)
                || StatementOfInterest.IsResponsible(programUserId) || DividendLimitSmallCompany.IsResponsible(programUserId);
        }
    }
}
