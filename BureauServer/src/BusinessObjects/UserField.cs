/*
 * Holds the value of one user-defined field, tagged with a ReferenceId, in four typed slots: text,
 * date, number and amount. The DataType of the attached UserFieldDefinition picks which slot
 * DisplayValue formats on read and parses into on write, using the static display helpers.
 * ValidateListOfUserFields checks a whole list against a UserFieldDefinitionHandler by position
 * and records range errors on the given business object. Clone copies the instance by reflection.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Util.DataTypeExtension;
using Util.Object;

namespace BureauServer.BusinessObjects
{
    public class UserField : BusinessObject, ICloneable
    {
        Guid referenceId;
        /// <summary>
        /// Set through Definition, whose setter raises no change notification.
        /// </summary>
        UserFieldDefinition definition;

        /// <summary>
        /// Validerar en UserField, returnerar true om den är ok.
        /// </summary>
        /// <returns>True om UserField är ok.</returns>
        public override bool Validate(ServerBLL serverBLL) {
            // The class adds no checks of its own, so the result is simply !HasWarning after
            // base.Validate.
            base.Validate(serverBLL);

            return !HasWarning;
        }

        /// <summary>
        /// Returnerar en kopia av sig själv.
        /// </summary>
        public object Clone() {
            UserField target = new UserField();
            ObjectHelper.AssignViaReflection(target, this);

            return target;
        }

        public override Guid GetUniqueId() { return UserFieldId; }
        public override void SetUniqueId(Guid id) { UserFieldId = id; }



        /// <summary>
        /// Hämtar en korrekt string för visning från ett eventuellt belopp.
        /// </summary>
        /// <param name="amount">Belopp att omvandla till visning.</param>
        /// <returns>En sträng med belopp formatterat för visning.</returns>
        public static string GetAmountDisplayValue(decimal? amount) {
            // Amounts and numbers share ToStringEconomic and differ only in its arguments: 2,
            // true, false here, against 6, false, true for numbers.
            return amount.ToStringEconomic(2, true, false);
        }
        /// <summary>
        /// Hämtar en korrekt string för visning från ett eventuellt nummer.
        /// </summary>
        /// <param name="number">Nummer att omvandla till visning.</param>
        /// <returns>En sträng med nummer formatterat för visning.</returns>
        public static string GetNumberDisplayValue(decimal? number) {
            return number.ToStringEconomic(6, false, true);
        }

        /// <summary>
        /// Hämtar en korrekt string för visning från ett eventuellt datum.
        /// </summary>
        /// <param name="date">Datum att omvandla till visning.</param>
        /// <returns>En sträng med datum formatterat för visning.</returns>
        public static string GetDateDisplayValue(DateTime? date) {
            // Null gives an empty string; otherwise the date is formatted with the current
            // culture's short date pattern.
            if (date == null) return string.Empty;
            return ((DateTime)date).ToShortDateString();
        }

        public string DisplayValue {
            get {
                // Without a definition, or with DataType NotSelected, no case matches and the
                // result is empty; Text and Alternative both read ValueText.
                if (Definition != null) {
                    switch (Definition.DataType) {
                        case UserFieldDefinition.DataTypeEnum.Amount:
                            return GetAmountDisplayValue(this.ValueAmount);
                        case UserFieldDefinition.DataTypeEnum.Number:
                            return GetNumberDisplayValue(this.ValueNumeric);
                        case UserFieldDefinition.DataTypeEnum.Date:
                            return GetDateDisplayValue(this.ValueDate);
                        case UserFieldDefinition.DataTypeEnum.Text:
                        case UserFieldDefinition.DataTypeEnum.Alternative:
                            return this.ValueText;
                    }
                }
                return string.Empty;
            }
            set {
                // With no definition the input is dropped. Input that does not parse for the
                // definition's type leaves the previous value in place rather than clearing it;
                // e.g. "abc" for an Amount field keeps the old ValueAmount.
                if (Definition == null) return;

                decimal? d = null;
                DateTime? date = null;

                switch (Definition.DataType) {
                    case UserFieldDefinition.DataTypeEnum.Amount:
                        if (value.TryParseDecimal(out d)) {
                            ValueAmount = d;
                        }
                        break;
                    case UserFieldDefinition.DataTypeEnum.Number:
                        if (value.TryParseDecimal(out d)) {
                            ValueNumeric = d;
                        }
                        break;
                    case UserFieldDefinition.DataTypeEnum.Date:
                        if (value.TryParseDateTime(out date)) {
                            ValueDate = date;
                        }
                        break;
                    case UserFieldDefinition.DataTypeEnum.Text:
                    case UserFieldDefinition.DataTypeEnum.Alternative:
                        ValueText = value;
                        break;
                }
            }
        }

        private Guid _userFieldId;
        public Guid UserFieldId {
            get {
                return _userFieldId;
            }
            set {
                _userFieldId = value;
                OnPropertyChanged("UserFieldId");
            }
        }

        public Guid ReferenceId {
            get {
                return referenceId;
            }
            set {
                this.referenceId = value;
                OnPropertyChanged("ReferenceId");
            }
        }

        public UserFieldDefinition Definition {
            get {
                return definition;
            }
            set {
                // When the new definition is an Alternative field with alternatives and no text is
                // set yet, ValueText first gets the definition's DefaultValue, which raises the
                // ValueText notification. Assigning null simply detaches the definition.
                if (
                     value != null &&
                     value.DataType == UserFieldDefinition.DataTypeEnum.Alternative &&
                     !value.Alternatives.IsEmpty() &&
                     ValueText.IsEmpty()
                ) {
                    this.ValueText = value.DefaultValue;
                }
                this.definition = value;
            }
        }

        private string _valueText;
        public string ValueText {
            get {
                return _valueText;
            }
            set {
                _valueText = value;
                OnPropertyChanged("ValueText");
            }
        }

        private DateTime? _valueDate;
        public DateTime? ValueDate {
            get {
                return _valueDate;
            }
            set {
                _valueDate = value;
                OnPropertyChanged("ValueDate");
            }
        }

        private decimal? _valueNumeric;
        public decimal? ValueNumeric {
            get {
                return _valueNumeric;
            }
            set {
                _valueNumeric = value;
                OnPropertyChanged("ValueNumeric");
            }
        }

        private decimal? _valueAmount;
        public decimal? ValueAmount {
            get {
                return _valueAmount;
            }
            set {
                _valueAmount = value;
                OnPropertyChanged("ValueAmount");
            }
        }

        /// <summary>
        /// Pairs the handler's definitions with userFields by index. userFields must therefore hold
        /// at least as many items, in the same order, or the list indexer throws
        /// ArgumentOutOfRangeException. Only Amount and Number values are range-checked; null
        /// values and other types pass.
        /// </summary>
        internal static void ValidateListOfUserFields(List<UserField> userFields,
            UserFieldDefinitionHandler userFieldDefinitionHandler, BusinessObject businessObject) {
            int index = 0;
            foreach (UserFieldDefinition definition in userFieldDefinitionHandler.UserFieldDefinitions) {
                switch (definition.Type) {
                    case UserFieldDefinition.DataTypeEnum.Text:
                        break;
                    case UserFieldDefinition.DataTypeEnum.Date:
                        break;
                    case UserFieldDefinition.DataTypeEnum.Amount:
                        // Amounts must lie within ±9999999999999.99, so 10000000000000.00 fails.
                        // The error key is "UF" plus the index plus "_1", e.g. "UF2_1" for the
                        // third definition.
                        if (userFields[index].ValueAmount != null && ((decimal)userFields[index].ValueAmount < -9999999999999.99M ||
                            (decimal)userFields[index].ValueAmount > 9999999999999.99M))
                            businessObject.AddErrorDescription(String.Format("UF{0}_{1}", index, 1), String.Format("Felaktigt tal, fält: '{0}'.", definition.Name));
                        break;
                    case UserFieldDefinition.DataTypeEnum.Number:
                        // Numbers use the whole-number limit ±9999999999999 and the same key form
                        // as amounts.
                        if (userFields[index].ValueNumeric != null && ((decimal)userFields[index].ValueNumeric < -9999999999999.0M ||
                            (decimal)userFields[index].ValueNumeric > 9999999999999.0M))
                            businessObject.AddErrorDescription(String.Format("UF{0}_{1}", index, 1), String.Format("Felaktigt tal, fält: '{0}'.", definition.Name));
                        break;
                    case UserFieldDefinition.DataTypeEnum.Alternative:
                        break;
                }
                index++;
            }
        }
    }
}
