/*
 * Describes one user-defined field: the field set it belongs to, its data type, sort order, name,
 * alternatives, description and default value. Validate checks the name, the type and, for
 * alternative fields, the alternatives. For an existing definition, Validate also compares Type
 * with the snapshot that PrepareForUpdate stores in OriginalBusinessObject. XmlType carries Type
 * as its numeric value in an XML attribute named Type.
 */
using System;
using Util.DataTypeExtension;
using Util.Object;
using System.Xml.Serialization;

namespace BureauServer.BusinessObjects
{
    [Serializable()]
    public class UserFieldDefinition : BusinessObject, ICloneable
    {
        public enum FieldSetEnum : short {
            Customer = 1,
            Person = 2,
        }
        /// <summary>
        /// These numbers are what XmlType writes, e.g. Alternative as "257", so changing them
        /// changes serialized data.
        /// </summary>
        public enum DataTypeEnum : short {
            NotSelected = -1,
            Text = 1,
            Date = 6,
            Amount = 10,
            Number = 14,
            Alternative = 257,
        }
        /// <summary>
        /// Backs IsEmptyNewItem, whose setter, unlike the other properties, raises no change
        /// notification.
        /// </summary>
        private bool _isEmptyNewItem;

        Guid bureauId;
        Guid _userFieldDefinitionId;
        FieldSetEnum _fieldSet;
        DataTypeEnum _type;
        int _sort;
        bool _forcedValue;
        string _name;
        string _alternatives;
        string _description;
        string _defaultValue;

        /// <summary>
        /// A read-only alias of Type; it raises no notification of its own when Type changes.
        /// </summary>
        public DataTypeEnum DataType { get { return Type; } }

        /// <summary>
        /// Only the first call clones. Later calls return that same snapshot, so it keeps the state
        /// from the first call, and Validate compares Type against it.
        /// </summary>
        public BusinessObject PrepareForUpdate() {
            if (this.OriginalBusinessObject != null)
                return this.OriginalBusinessObject;
            this.OriginalBusinessObject = (UserFieldDefinition)this.Clone();
            return this.OriginalBusinessObject;
        }

        public object Clone() {
            UserFieldDefinition target = new UserFieldDefinition();
            ObjectHelper.AssignViaReflection(target, this);
            return target;
        }

        /// <summary>
        /// Validerar UserFieldDefinition, returnerar true om den är ok.
        /// </summary>
        /// <returns>True om UserFieldDefinition är ok.</returns>
        public override bool Validate(ServerBLL serverBLL) {
            base.Validate(serverBLL);

            if (this.Name.IsEmptyTrimEnd())
                AddErrorDescription("Name", "Fältnamn måste anges.");
            if (Type == DataTypeEnum.NotSelected)
                AddErrorDescription("Type", "Fälttyp måste anges.");
            if (Type == DataTypeEnum.Alternative && Alternatives.IsEmpty())
                AddErrorDescription("Alternatives", "För alternativfält måste minst ett alternativ anges.");
            
            // For an object that is not new, OriginalBusinessObject must hold a
            // UserFieldDefinition, as PrepareForUpdate sets it; otherwise the as-cast gives null
            // and reading Type throws NullReferenceException. Under this rule Date to Amount is
            // refused, while Date to Text, Amount to Alternative or an unchanged type pass.
            if (!IsNew)
                if (!((OriginalBusinessObject as UserFieldDefinition).Type == Type ||
                    (Type == DataTypeEnum.Text || Type == DataTypeEnum.Alternative)))
                    AddErrorDescription("Type", "Otillåtet byte av fälttyp.");

            return !HasWarning;
        }

        public override Guid GetUniqueId() { return UserFieldDefinitionId; }
        public override void SetUniqueId(Guid id) { UserFieldDefinitionId = id; }

        /// <summary>
        /// Hjälpmetod som returnerar om denna instans är det nya tomma objekt
        /// som används när man i gridden lägger till ett nytt objekt. Detta objekt
        /// måste filtreras bort innan uppdatering mot databasen sker, annars kommer
        /// den alltid att finnas med.
        /// </summary>
        public bool IsEmptyNewItem {
            get { return _isEmptyNewItem; }
            set { _isEmptyNewItem = value; }
        }

        public Guid BureauId {
            get {
                return bureauId;
            }
            set {
                bureauId = value;
                OnPropertyChanged("BureauId");
            }
        }

        public Guid UserFieldDefinitionId {
            get {
                return _userFieldDefinitionId;
            }
            set {
                _userFieldDefinitionId = value;
                OnPropertyChanged("UserFieldDefinitionId");
            }
        }
        public FieldSetEnum FieldSet {
            get {
                return _fieldSet;
            }
            set {
                _fieldSet = value;
                OnPropertyChanged("FieldSet");
            }
        }
        public DataTypeEnum Type {
            get {
                return _type;
            }
            set {
                _type = value;
                // IsAlternativeField is computed from Type, so its notification is raised here as
                // well.
                OnPropertyChanged("Type");
                OnPropertyChanged("IsAlternativeField");
            }
        }
        public bool IsAlternativeField {
            get {
                return Type == DataTypeEnum.Alternative;
            }
        }
        public int Sort {
            get {
                return _sort;
            }
            set {
                _sort = value;
                OnPropertyChanged("Sort");
            }
        }
        public bool ForcedValue {
            get {
                return _forcedValue;
            }
            set {
                _forcedValue = value;
                OnPropertyChanged("ForcedValue");
            }
        }
        public string Name {
            get {
                return _name;
            }
            set {
                _name = value;
                OnPropertyChanged("Name");
            }
        }
        public string Alternatives {
            get {
                return _alternatives;
            }
            set {
                _alternatives = value;
                OnPropertyChanged("Alternatives");
            }
        }
        public string Description {
            get {
                return _description;
            }
            set {
                _description = value;
                OnPropertyChanged("Description");
            }
        }
        public string DefaultValue {
            get {
                return _defaultValue;
            }
            set {
                _defaultValue = value;
                OnPropertyChanged("DefaultValue");
            }
        }

        [XmlAttribute("Type")]
        public string XmlType
        {
            // Writes the short value, not the name, e.g. Number as "14".
            get { return ((short)this.Type).ToString(); }
            // Enum.Parse accepts a name such as "Text" or a number such as "257". A number outside
            // the enum still parses, while an unknown name throws ArgumentException.
            set { this.Type = (DataTypeEnum) Enum.Parse(typeof(DataTypeEnum), value); }
        }
    }
}
