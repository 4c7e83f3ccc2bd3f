/*
 * Holds the filter choices for a customer list and turns them into a readable summary and a stored
 * setting. The filters are a user field, customer type and status, an employee and their role, a
 * mission code and an accounting date. Each setter stores its value and raises a change
 * notification. The user-field id setter also finds the matching definition among the session's
 * customer user-field definitions and clears that field's value choices. Each private text method
 * returns an empty string when its filter is unused, and SelectionText hands every result to
 * AddSelection in a fixed order. ResetSelection and the id setter change several properties while
 * LockSelectionUpdate is true, then put back its earlier value.
 */
using System;
using System.Linq.Expressions;
using System.Text;
using BureauServer.BusinessObjects;
using static BureauServer.ServerBLL;
using Util;
using Util.DataClasses;
using Util.DataTypeExtension;
using Util.Diagnostics;

namespace BureauServer.Selections
{
    public class CustomerListSelection : SelectionBase
    {
        #region Properties

        /// <summary>
        /// Definition found for UserFieldDefinitionId. It is null when the id is empty or matches
        /// no definition. Because the setter is public, assigning this directly leaves the id
        /// unchanged.
        /// </summary>
        public BusinessObjects.UserFieldDefinition UserFieldDefinition { get; set; }

        private Guid userFieldDefinitionId = Guid.Empty;

        /// <summary>
        /// Id på det egna fältet som ska användas i sökningen.
        /// </summary>
        public Guid UserFieldDefinitionId
        {
            // There is no equality check, so assigning the same id again still reloads the
            // definition and clears the value choices.
            set
            {
                userFieldDefinitionId = value;
                // The earlier lock value is kept and put back in finally rather than set to false.
                // A call from ResetSelection, which already holds the lock, therefore leaves it
                // held after this setter returns.
                var lockUpdate = LockSelectionUpdate;
                LockSelectionUpdate = true; //Stop ResetSelection() in Resolve().

                try
                {
                    // This runs after the id is stored, because GetUserFieldDefinition reads
                    // UserFieldDefinitionId; an empty id gives null.
                    UserFieldDefinition = GetUserFieldDefinition();
                    // A newly chosen field starts with no value: "<Alla>" for text fields, which
                    // UserFieldText treats as no filter, and empty range bounds.
                    UserFieldTextValue = "<Alla>";
                    UserFieldValueFrom = string.Empty;
                    UserFieldValueTo = string.Empty;
                }
                finally
                {
                    LockSelectionUpdate = lockUpdate;
                }

                // Raised only once the lock is back to its earlier state and the dependent
                // properties have raised their own notifications.
                OnPropertyChanged("UserFieldDefinitionId");
            }
            get { return userFieldDefinitionId; }
        }

        /// <summary>
        /// Builds the user-field part of the summary, or returns an empty string when no field is
        /// chosen or its value leaves the field unfiltered. For a text field named Region with
        /// value Nor the result is Egna uppgifter: Region 'Nor*'. Non-breaking spaces sit between
        /// the parts so they stay together when the text wraps.
        /// </summary>
        private string UserFieldText()
        {
            if ((UserFieldDefinitionId.Equals(Guid.Empty)) || (UserFieldDefinition == null))
                return string.Empty;

            var result = "Egna uppgifter:\u00A0";
            result += UserFieldDefinition.Name + "\u00A0";

            switch (UserFieldDefinition.Type)
            {
                case BusinessObjects.UserFieldDefinition.DataTypeEnum.Text:
                    // "<Alla>" means every value, so the field adds nothing to the summary. An
                    // empty value still produces a part ending in two quotes, with no asterisk.
                    if (UserFieldTextValue.StrEq("<Alla>"))
                        return string.Empty;

                    result += "'" + UserFieldTextValue;

                    if (!UserFieldTextValue.IsEmpty())
                        result += "*";

                    result += "'";
                    break;
                case BusinessObjects.UserFieldDefinition.DataTypeEnum.Alternative:
                    result += "'" + UserFieldTextValue + "'";
                    break;
                case BusinessObjects.UserFieldDefinition.DataTypeEnum.Date:
                case BusinessObjects.UserFieldDefinition.DataTypeEnum.Amount:
                case BusinessObjects.UserFieldDefinition.DataTypeEnum.Number:
                    // The range shows both bounds even when one is empty: From 10 with an empty To
                    // gives '10 - '. When both bounds are empty the field is left out.
                    if (!UserFieldValueFrom.IsEmpty() || !UserFieldValueTo.IsEmpty())
                        result += "'" + UserFieldValueFrom + "\u00A0-\u00A0" + UserFieldValueTo + "'";
                    else
                        return string.Empty;
                    break;
            }
            // A type without a case here, such as NotSelected, reaches this point with only the
            // prefix and the field name.
            return result;
        }

        /// <summary>
        /// Searches the session's customer user-field definitions in order and returns the first
        /// one whose id matches. Returns null for an empty id or when nothing matches.
        /// </summary>
        private BusinessObjects.UserFieldDefinition GetUserFieldDefinition()
        {
            if (UserFieldDefinitionId.Equals(Guid.Empty)) return null;

            foreach (var ufd in ServerObject.SessionData.CustomerUserFieldDefinitionHandler.UserFieldDefinitions)
            {
                if (ufd.UserFieldDefinitionId.Equals(UserFieldDefinitionId))
                    return ufd;
            }
            return null;
        }

        /// <summary>
        /// Picks the value control that fits the current field: the one whose type equals the
        /// definition's type. When no definition is found, only the NotSelected control qualifies.
        /// </summary>
        public bool IsUserFieldValueControlVisible(BusinessObjects.UserFieldDefinition.DataTypeEnum type)
        {
            if (UserFieldDefinition != null)
                return UserFieldDefinition.Type == type;

            return type == BusinessObjects.UserFieldDefinition.DataTypeEnum.NotSelected;
        }

        private string userFieldTextValue;
        /// <summary>
        /// Värdet i egna fältet som ska användas i sökningen.
        /// </summary>
        public string UserFieldTextValue
        {
            set
            {
                userFieldTextValue = value;
                OnPropertyChanged("UserFieldTextValue");
            }
            get { return userFieldTextValue; }
        }

        private string userFieldValueFrom;
        /// <summary>
        /// Detta värde används när intervallet funkar som en söksträng
        /// Värde i egna fältet som ska användas i sökningen, ska fungera som start på intervallet.
        /// </summary>
        public string UserFieldValueFrom
        {
            set
            {
                userFieldValueFrom = value;
                OnPropertyChanged("UserFieldValueFrom");
            }
            get { return userFieldValueFrom; }
        }

        private string userFieldValueTo;
        /// <summary>
        /// Detta värde används när intervallet funkar som en söksträng
        /// Värde i egna fältet som ska användas i sökningen, ska fungera som slut på intervallet.
        /// </summary>
        public string UserFieldValueTo
        {
            set
            {
                userFieldValueTo = value;
                OnPropertyChanged("UserFieldValueTo");
            }
            get { return userFieldValueTo; }
        }

        /// <summary>
        /// Kept as a short and cast to CustomerTypeEnum only when the text is built. It starts at
        /// All, which means no type filter.
        /// </summary>
        private short _customerType = (short)Customer.CustomerTypeEnum.All;
        /// <summary>
        /// Kundtyp
        /// </summary>
        public short CustomerType
        {
            set
            {
                _customerType = value;
                OnPropertyChanged("CustomerType");
            }
            get { return _customerType; }
        }

        /// <summary>
        /// Returns the label for the chosen type after "Typ:". All, and any value without a case,
        /// give an empty string, so they add nothing to SelectionText.
        /// </summary>
        private string CustomerTypeText()
        {
            if (CustomerType == (short)Customer.CustomerTypeEnum.All)
                return string.Empty;

            var type = (Customer.CustomerTypeEnum)CustomerType;
            var result = "Typ:\u00A0";

            switch (type)
            {
                case Customer.CustomerTypeEnum.AB:
                    return result + "Aktiebolag/Ek.\u00A0för.";
                case Customer.CustomerTypeEnum.Stiftelse:
                    return result + "Ideella\u00A0föreningar/Stiftelser";
                case Customer.CustomerTypeEnum.HB:
                    return result + "Handels-/Kommanditbolag";
                case Customer.CustomerTypeEnum.EnskildFirma:
                    return result + "Enskilda\u00A0firmor";
                case Customer.CustomerTypeEnum.Privatperson:
                    return result + "Privatpersoner";
                case Customer.CustomerTypeEnum.Foretag:
                    return result + "Företag";
                default:
                    return string.Empty;
            }
        }

        private short _customerStatus = (short)Customer.CustomerStatusEnum.All;
        /// <summary>
        /// Kundstatus.
        /// </summary>
        public short CustomerStatus
        {
            set
            {
                _customerStatus = value;
                OnPropertyChanged("CustomerStatus");
            }
            get { return _customerStatus; }
        }

        /// <summary>
        /// Follows the same pattern as CustomerTypeText: All or a status without a case gives an
        /// empty string.
        /// </summary>
        private string CustomerStatusText()
        {
            if (CustomerStatus == (short)Customer.CustomerStatusEnum.All)
                return string.Empty;

            var status = (Customer.CustomerStatusEnum)CustomerStatus;
            var result = "Status:\u00A0";

            switch (status)
            {
                case Customer.CustomerStatusEnum.Active:
                    return result + "Aktiva";
                case Customer.CustomerStatusEnum.NotActive:
                    return result + "Inaktiva";
                case Customer.CustomerStatusEnum.Prospect:
                    return result + "Presumtiva";
                case Customer.CustomerStatusEnum.Stakeholder:
                    return result + "Intressenter";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Name under which Store saves these values. It differs from the labels of the other
        /// selections in this document.
        /// </summary>
        public override string GetStorageLabel()
        {
            return "SelectionCustomer";
        }

        /// <summary>
        /// Calls ResetStorage, records each property named below, then passes them to SaveSelection
        /// together with the given settings.
        /// </summary>
        public void Store(ProgramUserAppSettings pus)
        {
            ResetStorage();

            StoreValue("UseSelection");
            StoreValue("ProgramUser");
            StoreValue("ProgramUserRole");
            StoreValue("UserFieldDefinitionId");
            StoreValue("UserFieldTextValue");
            StoreValue("UserFieldValueFrom");
            StoreValue("UserFieldValueTo");
            StoreValue("AccountingDate");
            StoreValue("MissionCode");
            StoreValue("CustomerStatus");
            StoreValue("CustomerType");

            SaveSelection(pus);
        }

        private Guid? _programUser;
        /// <summary>
        /// Medarbetare som ska in relevansurvalet.
        /// </summary>
        public Guid? ProgramUser
        {
            set
            {
                _programUser = value;
                OnPropertyChanged("ProgramUser");
            }
            get { return _programUser; }
        }

        public bool ProgramUserIsSelected()
        {
            return ProgramUser != null;
        }

        /// <summary>
        /// Looks up the chosen employee among the server's program users, timed by the performance
        /// trace calls. Returns an empty string when no employee is chosen or the id matches no
        /// user.
        /// </summary>
        private string ProgramUserText()
        {
            if (ProgramUser == null)
                return string.Empty;

            var pustart = Trace.PerformanceTestStart("CustomerListSelection ProgramUserText");
            var pu = ServerObject.ProgramUsers.Get((Guid)ProgramUser);
            Trace.PerformanceTestStop(pustart);

            if (pu == null)
                return string.Empty;
            else
                return " Medarbetare:\u00A0" + pu.DisplayName;
        }

        private short _programUserRole = (short)BusinessObjects.ProgramUserRelation.RoleEnum.NotUsed;
        /// <summary>
        /// Medarbetarens roll i sammanhanget (kundansvarig/uppdragsansvarig)
        /// Används inte när ProgramUserSelected är false
        /// </summary>
        public short ProgramUserRole
        {
            set
            {
                _programUserRole = value;
                OnPropertyChanged("ProgramUserRole");
            }
            get { return _programUserRole; }
        }

        /// <summary>
        /// The role is shown only together with a chosen employee. With no ProgramUser, with role
        /// NotUsed, or with a role code that has no case, the text is empty.
        /// </summary>
        private string ProgramUserRoleText()
        {
            if ((ProgramUser == null) || (ProgramUserRole == (short)BusinessObjects.ProgramUserRelation.RoleEnum.NotUsed))
                return string.Empty;

            var role = ProgramUserRole;
            var result = "Roll:\u00A0";

            switch (role)
            {
                case (short)BusinessObjects.ProgramUserRelation.RoleEnum.AssignmentResponsible:
                    return result + "Uppdragsansvarig";
                case (short)BusinessObjects.ProgramUserRelation.RoleEnum.CustomerResponsible:
                    return result + "Kundansvarig";
                case (short)BusinessObjects.ProgramUserRelation.RoleEnum.Participate:
                    return result + "Deltar";
                default:
                    return string.Empty;
            }
        }

        public DateTime? _accountingDate = null;
        /// <summary>
        /// Räkenskapsåret innehåller detta datum
        /// </summary>
        public DateTime? AccountingDate
        {
            set
            {
                _accountingDate = value;
                OnPropertyChanged("AccountingDate");
            }
            get { return _accountingDate; }
        }

        /// <summary>
        /// Empty when no date is chosen; otherwise the label followed by the date formatted by
        /// ToStringXShortNoSep.
        /// </summary>
        private string AccountingDateText()
        {
            if (AccountingDate == null)
                return string.Empty;

            return "Bokslutsdatum:\u00A0" + AccountingDate.ToStringXShortNoSep();
        }

        private short _missionCode = (short)BusinessObjects.MissionEnum.NotUsed;
        /// <summary>
        /// Uppdragskoden som ska in i sökningen/utskriften.
        /// </summary>
        public short MissionCode
        {
            set
            {
                _missionCode = value;
                OnPropertyChanged("MissionCode");
            }
            get { return _missionCode; }
        }

        /// <summary>
        /// Maps the mission code to its Swedish label after "Uppdrag:". NotUsed, and codes without
        /// a case, add nothing to the summary.
        /// </summary>
        private string MissionText()
        {
            if (MissionCode == (short)BusinessObjects.MissionEnum.NotUsed)
                return string.Empty;
            var mission = (BusinessObjects.MissionEnum)MissionCode;
            var result = "Uppdrag:\u00A0";

            switch (mission)
            {
                case BusinessObjects.MissionEnum.Accounting:
                    return result + "Redovisning";
                case BusinessObjects.MissionEnum.Salaries:
                    return result + "Lönehantering";
                case BusinessObjects.MissionEnum.VATAndEmploymentTaxes:
                    return result + "Skattedeklaration";
                case BusinessObjects.MissionEnum.AnnualAccounting:
                    return result + "Bokslut";
                case BusinessObjects.MissionEnum.CorpGroupAccounting:
                    return result + "Koncern";
                case BusinessObjects.MissionEnum.Auditing:
                    return result + "Revision";
                case BusinessObjects.MissionEnum.IncomeTaxes:
                    return result + "Deklaration";
                case BusinessObjects.MissionEnum.StatementOfIncome:
                    return result + "Kontrolluppgift\u00A0löner";
                case BusinessObjects.MissionEnum.ContractInsurance:
                    return result + "Avtalsförsäkringar";
                case BusinessObjects.MissionEnum.StatementOfRevenue:
                    return result + "Kontrolluppgift\u00A0utdelning";
                case BusinessObjects.MissionEnum.StatementOfInterest:
                    return result + "Kontrolluppgift\u00A0ränta";
                case BusinessObjects.MissionEnum.DividendLimitSmallCompany:
                    return result + "Utdelningsutrymme\u00A0fåmansbolag";
                case BusinessObjects.MissionEnum.Reko:
                    return result + "Reko/Rex";
                default:
                    return string.Empty;
            }
        }

        #endregion

        #region Methods

        public CustomerListSelection()
        {
        }

        /// <summary>
        /// Returns every filter to its starting value while the lock is held. Setting
        /// UserFieldDefinitionId to Guid.Empty also nulls the definition and clears the text and
        /// range values through that setter, so those values need no separate reset here.
        /// </summary>
        public override void ResetSelection()
        {
            // The earlier lock value is restored in finally, so a reset that starts while the lock
            // is already held leaves it held.
            var lockUpdate = LockSelectionUpdate;
            try
            {
                LockSelectionUpdate = true; //Stop ResetSelection() in Resolve().

                UseSelection = false;
                ProgramUserRole = (short)BusinessObjects.ProgramUserRelation.RoleEnum.NotUsed;
                ProgramUser = null;
                UserFieldDefinitionId = Guid.Empty;
                CustomerStatus = (short)Customer.CustomerStatusEnum.All;
                CustomerType = (short)Customer.CustomerTypeEnum.All;
                MissionCode = (short)BusinessObjects.MissionEnum.NotUsed;
                AccountingDate = null;
            }
            finally
            {
                LockSelectionUpdate = lockUpdate;
            }
        }

        #endregion

        #region TextGeneration

        /// <summary>
        /// Parts appear in a fixed order: employee, role, user field, type, status, mission,
        /// accounting date. Each part is empty when its filter is unused.
        /// </summary>
        public string SelectionText
        {
            get
            {
                var result = new StringBuilder();

                AddSelection(result, ProgramUserText());
                AddSelection(result, ProgramUserRoleText());
                AddSelection(result, UserFieldText());
                AddSelection(result, CustomerTypeText());
                AddSelection(result, CustomerStatusText());
                AddSelection(result, MissionText());
                AddSelection(result, AccountingDateText());

                return result.ToString();
            }
        }

        #endregion
    }
}
