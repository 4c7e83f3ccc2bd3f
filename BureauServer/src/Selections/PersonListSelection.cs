/*
 * Holds person-list filter criteria (a user-defined field with a text value or a from/to range, a
 * role, an income-tax flag, a zip code and a city) and turns them into one summary text. Each
 * criterion setter raises a change notification. The user-field id setter looks up its definition
 * and resets the field values while LockSelectionUpdate is held. Store saves the criteria under
 * "SelectionPerson". ResetSelection returns each criterion to its neutral value under the same
 * lock.
 */
using System;
using System.Text;
using Util;
using Util.DataTypeExtension;
using BureauServer.BusinessObjects;

namespace BureauServer.Selections
{
    //Personselection
    public class PersonListSelection : SelectionBase
    {
        public PersonListSelection()
        { }

        /// <summary>
        /// Holds the definition for UserFieldDefinitionId. The id setter refreshes it, and it is
        /// null when the id is Guid.Empty or matches no definition.
        /// </summary>
        public UserFieldDefinition UserFieldDefinition { get; set; }
        private Guid userFieldDefinitionId = Guid.Empty;
        public Guid UserFieldDefinitionId
        {
            get { return userFieldDefinitionId; }
            set
            {
                userFieldDefinitionId = value;

                // The current lock state is kept and restored in finally. A caller that already
                // holds the lock, such as ResetSelection, still holds it after this setter
                // returns.
                bool lockChange = LockSelectionUpdate;
                LockSelectionUpdate = true;

                try
                {
                    UserFieldDefinition = GetUserFieldDefinition();

                    // Choosing a new field clears the old value. The text goes back to "<Alla>"
                    // and both range ends to empty, which UserFieldText treats as no filter for
                    // text and range types.
                    UserFieldTextValue = "<Alla>";
                    UserFieldValueFrom = string.Empty;
                    UserFieldValueTo = string.Empty;

                }
                finally
                {
                    LockSelectionUpdate = lockChange;
                }

                // This is raised after the lock state is restored, so the id change is announced
                // outside the locked section.
                OnPropertyChanged("UserFieldDefinitionId");

            }
        }

        private string UserFieldText()
        {
            if (UserFieldDefinitionId.Equals(Guid.Empty)
                || UserFieldDefinition == null)
                return string.Empty;

            string customFieldName = "Egna uppgifter:\u00A0";

            customFieldName += UserFieldDefinition.Name + "\u00A0";

            switch (UserFieldDefinition.Type)
            {
                case UserFieldDefinition.DataTypeEnum.Text:

                    // "<Alla>" means no text filter. Any other value, including empty, is quoted,
                    // and the * is added only when the value is non-empty, so empty gives "Region
                    // ''".
                    if (UserFieldTextValue.StrEq("<Alla>"))
                        return string.Empty;

                    customFieldName += "'" + UserFieldTextValue;
                    if (!UserFieldTextValue.IsEmpty())
                        customFieldName += "*";

                    customFieldName += "'";

                    break;
                case UserFieldDefinition.DataTypeEnum.Alternative:
                    // Alternative values are quoted as they stand, with no check for "<Alla>".
                    customFieldName += "'" + UserFieldTextValue + "'";
                    break;
                case UserFieldDefinition.DataTypeEnum.Date:
                case UserFieldDefinition.DataTypeEnum.Amount:
                case UserFieldDefinition.DataTypeEnum.Number:
                    // Range types need at least one end: with From 10 and To empty, the text ends
                    // in "'10 - '". Types without a case here leave just the prefix and the field
                    // name.
                    if (!UserFieldValueFrom.IsEmpty() || !UserFieldValueTo.IsEmpty())
                        customFieldName += "'" + UserFieldValueFrom + "\u00A0-\u00A0" + UserFieldValueTo + "'";
                    else
                        return string.Empty;
                    break;
            }

            return customFieldName;
        }

        /// <summary>
        /// Scans the session's person user-field definitions and returns the first whose id
        /// matches. It returns null for Guid.Empty or when nothing matches.
        /// </summary>
        private UserFieldDefinition GetUserFieldDefinition()
        {
            if (UserFieldDefinitionId.Equals(Guid.Empty))
                return null;

            foreach (var ufd in ServerBLL.ServerObject.SessionData.PersonUserFieldDefinitionHandler.UserFieldDefinitions)
            {
                if (ufd.UserFieldDefinitionId.Equals(this.UserFieldDefinitionId))
                    return ufd;
            }

            return null;
        }

        /// <summary>
        /// With a definition loaded, only its own type returns true. Without one, only NotSelected
        /// does, so Text returns false while no field is chosen.
        /// </summary>
        public bool IsUserFieldValueControlVisible(UserFieldDefinition.DataTypeEnum type)
        {
            if (UserFieldDefinition != null)
                return UserFieldDefinition.Type == type;

            return type == UserFieldDefinition.DataTypeEnum.NotSelected;
        }

        private string userFieldTextValue;
        public string UserFieldTextValue
        {
            get { return userFieldTextValue; }
            set
            {
                userFieldTextValue = value;
                OnPropertyChanged("UserFieldTextValue");
            }
        }

        private string userFieldValueFrom;
        public string UserFieldValueFrom
        {
            get { return userFieldValueFrom; }
            set
            {
                userFieldValueFrom = value;
                OnPropertyChanged("UserFieldValueFrom");
            }
        }

        private string userFieldValueTo;
        public string UserFieldValueTo
        {
            get { return userFieldValueTo; }
            set
            {
                userFieldValueTo = value;
                OnPropertyChanged("UserFieldValueTo");
            }
        }

        /// <summary>
        /// The values are not contiguous. Numbers in the gaps, such as 6 to 9, are not members and,
        /// like All, give no role text.
        /// </summary>
        public enum RoleEnum : short
        {
            All = 0,
            MainContact = 1,
            CEO = 2,
            ViceCEO = 3,
            FinanceManager = 4,
            Authorized2Sign = 5,
            ChairMan = 10,
            BoardMember = 20,
            DeputyBoardMember = 30,
            EmployeeRepresentative = 40,
            AuthorizedAuditor = 50,
            ApprovedAuditor = 60,
            DeputyAuditor = 70,
            AccountAuditor = 80,
            Board = 81,
            Auditors = 82,
            CompanyOwner = 83
        }

        private RoleEnum role;
        public RoleEnum Role
        {
            get { return role; }
            set
            {
                role = value;
                OnPropertyChanged("Role");
            }
        }

        /// <summary>
        /// Maps Role to "Roll: " plus a Swedish label. All and any value outside the enum return
        /// empty, so no role appears in the summary.
        /// </summary>
        private string RoleText()
        {
            string roleName = "Roll:\u00A0";

            switch (Role)
            {
                case RoleEnum.All: return string.Empty;
                case RoleEnum.MainContact: return roleName + "Huvudkontakt";
                case RoleEnum.CEO: return roleName + "VD";
                case RoleEnum.ViceCEO: return roleName + "Vice VD";
                case RoleEnum.FinanceManager: return roleName + "Ekonomiansvarig";
                case RoleEnum.Authorized2Sign: return roleName + "Firmatecknare";
                case RoleEnum.CompanyOwner: return roleName + "Ägare/delägare";
                case RoleEnum.ChairMan: return roleName + "Styrelseordförande";
                case RoleEnum.BoardMember: return roleName + "Styrelseledamot";
                case RoleEnum.DeputyBoardMember: return roleName + "Styrelsesuppleant";
                case RoleEnum.EmployeeRepresentative: return roleName + "Arbetstagarrepresentant";
                case RoleEnum.AuthorizedAuditor: return roleName + "Auktoriserad revisor";
                case RoleEnum.ApprovedAuditor: return roleName + "Godkänd revisor";
                case RoleEnum.DeputyAuditor: return roleName + "Revisorssuppleant";
                case RoleEnum.AccountAuditor: return roleName + "Redovisningskonsult";
                case RoleEnum.Board: return roleName + "Styrelse";
                case RoleEnum.Auditors: return roleName + "Revisorer";
            }
            return string.Empty;
        }

        public enum IncomeTaxEnum : short
        {
            All = 0,
            Checked = 1,
            NotChecked = 2
        }

        private IncomeTaxEnum incomeTax;
        public IncomeTaxEnum IncomeTax
        {
            get { return incomeTax; }
            set
            {
                incomeTax = value;
                OnPropertyChanged("IncomeTax");
            }
        }

        /// <summary>
        /// Only Checked and NotChecked produce text (Ja or Nej). All means no filter.
        /// </summary>
        private string IncomeTaxText()
        {
            string incomeTaxName = "Privatdeklaration:\u00A0";

            switch (IncomeTax)
            {
                case IncomeTaxEnum.All: return string.Empty;
                case IncomeTaxEnum.Checked: return incomeTaxName + "Ja";
                case IncomeTaxEnum.NotChecked: return incomeTaxName + "Nej";
            }
            return string.Empty;
        }

        string zipCode = string.Empty;
        public string ZipCode
        {
            get { return zipCode; }
            set
            {
                zipCode = value;
                OnPropertyChanged("ZipCode");
            }
        }

        /// <summary>
        /// An empty zip code means no filter. Otherwise the value gets a trailing *, so 123 gives
        /// "Postnummer: 123*".
        /// </summary>
        private string ZipCodeText()
        {
            if (ZipCode.IsEmpty())
                return string.Empty;

            return "Postnummer:\u00A0" + ZipCode + "*";
        }

        string city = string.Empty;
        public string City
        {
            get { return city; }
            set
            {
                city = value;
                OnPropertyChanged("City");
            }
        }

        /// <summary>
        /// Null and "&lt;Alla&gt;" mean no filter, and an empty string is shown as "&lt;Ej
        /// angiven&gt;". The field starts empty, so a new instance shows "Ort: &lt;Ej angiven&gt;"
        /// until City is set, for example by ResetSelection.
        /// </summary>
        private string CityText()
        {
            if (City == null || City.Equals("<Alla>"))
                return string.Empty;

            string city = "<Ej angiven>";
            if (!this.City.IsEmpty())
                city = this.City;

            return "Ort:\u00A0" + city;
        }

        public override string GetStorageLabel()
        {
            return "SelectionPerson";
        }

        /// <summary>
        /// Only the id of the user field is stored, not the UserFieldDefinition object itself.
        /// </summary>
        public void Store(ProgramUserAppSettings pus)
        {
            ResetStorage();

            StoreValue("UseSelection");
            StoreValue("UserFieldDefinitionId");
            StoreValue("UserFieldTextValue");
            StoreValue("UserFieldValueFrom");
            StoreValue("UserFieldValueTo");
            StoreValue("Role");
            StoreValue("IncomeTax");
            StoreValue("ZipCode");
            StoreValue("City");

            base.SaveSelection(pus);
        }

        public override void ResetSelection()
        {
            bool lockUpdate = base.LockSelectionUpdate;
            try
            {
                base.LockSelectionUpdate = true;
                base.UseSelection = false;

                // Going through the id setter also clears the definition, the text value and the
                // range.
                UserFieldDefinitionId = Guid.Empty;
                Role = RoleEnum.All;
                IncomeTax = IncomeTaxEnum.All;
                ZipCode = string.Empty;
                // This uses "<Alla>" rather than empty, because CityText shows an empty city as
                // "<Ej angiven>".
                City = "<Alla>";
            }
            finally
            {
                base.LockSelectionUpdate = lockUpdate;
            }
        }

        public string SelectionText
        {
            get
            {
                StringBuilder sb = new StringBuilder();

                AddSelection(sb, UserFieldText());
                AddSelection(sb, RoleText());
                AddSelection(sb, IncomeTaxText());
                AddSelection(sb, ZipCodeText());
                AddSelection(sb, CityText());

                return sb.ToString();
            }
        }
    }
}
