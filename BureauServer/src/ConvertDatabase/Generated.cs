namespace BureauServer.ConvertDatabase {
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class NewDataSet {
        
        private NewDataSetAccountingYear[] itemsFieldAccountingYear;
        
        private NewDataSetAccountingYearStatus[] itemsFieldAccountingYearStatus;
        
        private NewDataSetCustomer[] itemsFieldCustomer;
        
        private NewDataSetCustomerCategory[] itemsFieldCustomerCategory;
        
        private NewDataSetCustomerComment[] itemsFieldCustomerComment;
        
        private NewDataSetCustomerMission[] itemsFieldCustomerMission;
        
        private NewDataSetCustomerPerson[] itemsFieldCustomerPerson;
        
        private NewDataSetEmployee[] itemsFieldEmployee;
        
        private NewDataSetFiscalYear[] itemsFieldFiscalYear;
        
        private NewDataSetFiscalYearStatus[] itemsFieldFiscalYearStatus;
        
        private NewDataSetFiscalYearStatusRevision[] itemsFieldFiscalYearStatusRevision;
        
        private NewDataSetLineOfTrade[] itemsFieldLineOfTrade;
        
        private NewDataSetRegCountry[] itemsFieldRegCountry;
        
        private NewDataSetRole[] itemsFieldRole;
        
        private NewDataSetTaxYear[] itemsFieldTaxYear;
        
        private NewDataSetTaxYearStatus[] itemsFieldTaxYearStatus;
        
        private NewDataSetUserField[] itemsFieldUserField;
        
        [System.Xml.Serialization.XmlElementAttribute("AccountingYear", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public NewDataSetAccountingYear[] ItemsAccountingYear {
            get {
                return this.itemsFieldAccountingYear;
            }
            set {
                this.itemsFieldAccountingYear = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("AccountingYearStatus", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public NewDataSetAccountingYearStatus[] ItemsAccountingYearStatus {
            get {
                return this.itemsFieldAccountingYearStatus;
            }
            set {
                this.itemsFieldAccountingYearStatus = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Customer", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public NewDataSetCustomer[] ItemsCustomer {
            get {
                return this.itemsFieldCustomer;
            }
            set {
                this.itemsFieldCustomer = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("CustomerCategory", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public NewDataSetCustomerCategory[] ItemsCustomerCategory {
            get {
                return this.itemsFieldCustomerCategory;
            }
            set {
                this.itemsFieldCustomerCategory = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("CustomerComment", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public NewDataSetCustomerComment[] ItemsCustomerComment {
            get {
                return this.itemsFieldCustomerComment;
            }
            set {
                this.itemsFieldCustomerComment = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("CustomerMission", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public NewDataSetCustomerMission[] ItemsCustomerMission {
            get {
                return this.itemsFieldCustomerMission;
            }
            set {
                this.itemsFieldCustomerMission = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("CustomerPerson", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public NewDataSetCustomerPerson[] ItemsCustomerPerson {
            get {
                return this.itemsFieldCustomerPerson;
            }
            set {
                this.itemsFieldCustomerPerson = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Employee", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public NewDataSetEmployee[] ItemsEmployee {
            get {
                return this.itemsFieldEmployee;
            }
            set {
                this.itemsFieldEmployee = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("FiscalYear", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public NewDataSetFiscalYear[] ItemsFiscalYear {
            get {
                return this.itemsFieldFiscalYear;
            }
            set {
                this.itemsFieldFiscalYear = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("FiscalYearStatus", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public NewDataSetFiscalYearStatus[] ItemsFiscalYearStatus {
            get {
                return this.itemsFieldFiscalYearStatus;
            }
            set {
                this.itemsFieldFiscalYearStatus = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("FiscalYearStatusRevision", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public NewDataSetFiscalYearStatusRevision[] ItemsFiscalYearStatusRevision {
            get {
                return this.itemsFieldFiscalYearStatusRevision;
            }
            set {
                this.itemsFieldFiscalYearStatusRevision = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("LineOfTrade", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public NewDataSetLineOfTrade[] ItemsLineOfTrade {
            get {
                return this.itemsFieldLineOfTrade;
            }
            set {
                this.itemsFieldLineOfTrade = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("RegCountry", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public NewDataSetRegCountry[] ItemsRegCountry {
            get {
                return this.itemsFieldRegCountry;
            }
            set {
                this.itemsFieldRegCountry = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Role", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public NewDataSetRole[] ItemsRole {
            get {
                return this.itemsFieldRole;
            }
            set {
                this.itemsFieldRole = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("TaxYear", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public NewDataSetTaxYear[] ItemsTaxYear {
            get {
                return this.itemsFieldTaxYear;
            }
            set {
                this.itemsFieldTaxYear = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("TaxYearStatus", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public NewDataSetTaxYearStatus[] ItemsTaxYearStatus {
            get {
                return this.itemsFieldTaxYearStatus;
            }
            set {
                this.itemsFieldTaxYearStatus = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("UserField", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public NewDataSetUserField[] ItemsUserField {
            get {
                return this.itemsFieldUserField;
            }
            set {
                this.itemsFieldUserField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class NewDataSetAccountingYear {
        
        private string customerIdField;
        
        private string accountingYearIdField;
        
        private string yearField;
        
        private string guardedField;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string CustomerId {
            get {
                return this.customerIdField;
            }
            set {
                this.customerIdField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string AccountingYearId {
            get {
                return this.accountingYearIdField;
            }
            set {
                this.accountingYearIdField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string Year {
            get {
                return this.yearField;
            }
            set {
                this.yearField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string Guarded {
            get {
                return this.guardedField;
            }
            set {
                this.guardedField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class NewDataSetAccountingYearStatus {
        
        private string accountingYearStatusIdField;
        
        private string accountingYearIdField;
        
        private string periodField;
        
        private string dateField;
        
        private string employeeIdField;
        
        private string statusValueField;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string AccountingYearStatusId {
            get {
                return this.accountingYearStatusIdField;
            }
            set {
                this.accountingYearStatusIdField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string AccountingYearId {
            get {
                return this.accountingYearIdField;
            }
            set {
                this.accountingYearIdField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string Period {
            get {
                return this.periodField;
            }
            set {
                this.periodField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string Date {
            get {
                return this.dateField;
            }
            set {
                this.dateField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string EmployeeId {
            get {
                return this.employeeIdField;
            }
            set {
                this.employeeIdField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string StatusValue {
            get {
                return this.statusValueField;
            }
            set {
                this.statusValueField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class NewDataSetCustomer {
        
        private string customerIdField;
        
        private string customerNoField;
        
        private string orgNoField;
        
        private string firstNameField;
        
        private string lastNameField;
        
        private string companyNameField;
        
        private string addressField;
        
        private string zipCodeField;
        
        private string cityField;
        
        private string visitingAddressField;
        
        private string telephoneField;
        
        private string telefaxField;
        
        private string mobilePhoneField;
        
        private string emailAddressField;
        
        private string wWWAddressField;
        
        private string boardSiteField;
        
        private string customerTypeField;
        
        private string civilStatusField;
        
        private string motherOrgNoField;
        
        private string spousePNoField;
        
        private string deathYearField;
        
        private string stocksAField;
        
        private string stocksBField;
        
        private string nomValueAField;
        
        private string nomValueBField;
        
        private string votesAField;
        
        private string votesBField;
        
        private string maleEmplField;
        
        private string femaleEmplField;
        
        private string customerStatusField;
        
        private string importUpdatedField;
        
        private string bokfUserField;
        
        private string bokfPwdField;
        
        private string lineOfTradeIdField;
        
        private string regCountryIdField;
        
        private string customerCategoryIdField;
        
        private string telephone2Field;
        
        private string address2Field;
        
        private string eANField;
        
        private string vATField;
        
        private string creditLimitField;
        
        private string bgField;
        
        private string pgField;
        
        private string shortNameField;
        
        private string sortKeyField;
        
        private string districtCodeField;
        
        private string updateTidField;
        
        private string updateAdminField;
        
        private string aBOwnedHBField;
        
        private string companyGuidField;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string CustomerId {
            get {
                return this.customerIdField;
            }
            set {
                this.customerIdField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string CustomerNo {
            get {
                return this.customerNoField;
            }
            set {
                this.customerNoField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string OrgNo {
            get {
                return this.orgNoField;
            }
            set {
                this.orgNoField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string FirstName {
            get {
                return this.firstNameField;
            }
            set {
                this.firstNameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string LastName {
            get {
                return this.lastNameField;
            }
            set {
                this.lastNameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string CompanyName {
            get {
                return this.companyNameField;
            }
            set {
                this.companyNameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string Address {
            get {
                return this.addressField;
            }
            set {
                this.addressField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string ZipCode {
            get {
                return this.zipCodeField;
            }
            set {
                this.zipCodeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string City {
            get {
                return this.cityField;
            }
            set {
                this.cityField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string VisitingAddress {
            get {
                return this.visitingAddressField;
            }
            set {
                this.visitingAddressField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string Telephone {
            get {
                return this.telephoneField;
            }
            set {
                this.telephoneField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string Telefax {
            get {
                return this.telefaxField;
            }
            set {
                this.telefaxField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string MobilePhone {
            get {
                return this.mobilePhoneField;
            }
            set {
                this.mobilePhoneField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string EmailAddress {
            get {
                return this.emailAddressField;
            }
            set {
                this.emailAddressField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string WWWAddress {
            get {
                return this.wWWAddressField;
            }
            set {
                this.wWWAddressField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string BoardSite {
            get {
                return this.boardSiteField;
            }
            set {
                this.boardSiteField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string CustomerType {
            get {
                return this.customerTypeField;
            }
            set {
                this.customerTypeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string CivilStatus {
            get {
                return this.civilStatusField;
            }
            set {
                this.civilStatusField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string MotherOrgNo {
            get {
                return this.motherOrgNoField;
            }
            set {
                this.motherOrgNoField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string SpousePNo {
            get {
                return this.spousePNoField;
            }
            set {
                this.spousePNoField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string DeathYear {
            get {
                return this.deathYearField;
            }
            set {
                this.deathYearField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string StocksA {
            get {
                return this.stocksAField;
            }
            set {
                this.stocksAField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string StocksB {
            get {
                return this.stocksBField;
            }
            set {
                this.stocksBField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string NomValueA {
            get {
                return this.nomValueAField;
            }
            set {
                this.nomValueAField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string NomValueB {
            get {
                return this.nomValueBField;
            }
            set {
                this.nomValueBField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string VotesA {
            get {
                return this.votesAField;
            }
            set {
                this.votesAField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string VotesB {
            get {
                return this.votesBField;
            }
            set {
                this.votesBField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string MaleEmpl {
            get {
                return this.maleEmplField;
            }
            set {
                this.maleEmplField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string FemaleEmpl {
            get {
                return this.femaleEmplField;
            }
            set {
                this.femaleEmplField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string CustomerStatus {
            get {
                return this.customerStatusField;
            }
            set {
                this.customerStatusField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string ImportUpdated {
            get {
                return this.importUpdatedField;
            }
            set {
                this.importUpdatedField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string BokfUser {
            get {
                return this.bokfUserField;
            }
            set {
                this.bokfUserField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string BokfPwd {
            get {
                return this.bokfPwdField;
            }
            set {
                this.bokfPwdField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string LineOfTradeId {
            get {
                return this.lineOfTradeIdField;
            }
            set {
                this.lineOfTradeIdField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string RegCountryId {
            get {
                return this.regCountryIdField;
            }
            set {
                this.regCountryIdField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string CustomerCategoryId {
            get {
                return this.customerCategoryIdField;
            }
            set {
                this.customerCategoryIdField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string Telephone2 {
            get {
                return this.telephone2Field;
            }
            set {
                this.telephone2Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string Address2 {
            get {
                return this.address2Field;
            }
            set {
                this.address2Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string EAN {
            get {
                return this.eANField;
            }
            set {
                this.eANField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string VAT {
            get {
                return this.vATField;
            }
            set {
                this.vATField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string CreditLimit {
            get {
                return this.creditLimitField;
            }
            set {
                this.creditLimitField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string BG {
            get {
                return this.bgField;
            }
            set {
                this.bgField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string PG {
            get {
                return this.pgField;
            }
            set {
                this.pgField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string ShortName {
            get {
                return this.shortNameField;
            }
            set {
                this.shortNameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string SortKey {
            get {
                return this.sortKeyField;
            }
            set {
                this.sortKeyField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string DistrictCode {
            get {
                return this.districtCodeField;
            }
            set {
                this.districtCodeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string UpdateTid {
            get {
                return this.updateTidField;
            }
            set {
                this.updateTidField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string UpdateAdmin {
            get {
                return this.updateAdminField;
            }
            set {
                this.updateAdminField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string ABOwnedHB {
            get {
                return this.aBOwnedHBField;
            }
            set {
                this.aBOwnedHBField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string CompanyGuid {
            get {
                return this.companyGuidField;
            }
            set {
                this.companyGuidField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class NewDataSetCustomerCategory {
        
        private string customerCategoryField;
        
        private string customerCategoryIdField;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string CustomerCategory {
            get {
                return this.customerCategoryField;
            }
            set {
                this.customerCategoryField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string CustomerCategoryId {
            get {
                return this.customerCategoryIdField;
            }
            set {
                this.customerCategoryIdField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class NewDataSetCustomerComment {
        
        private string commentField;
        
        private string customerIdField;
        
        private string dateField;
        
        private string employeeIdField;
        
        private string missionIdField;
        
        private string readyField;
        
        private string readyDateField;
        
        private string readyEmployeeIdField;
        
        private string remindDateField;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string Comment {
            get {
                return this.commentField;
            }
            set {
                this.commentField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string CustomerId {
            get {
                return this.customerIdField;
            }
            set {
                this.customerIdField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string Date {
            get {
                return this.dateField;
            }
            set {
                this.dateField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string EmployeeId {
            get {
                return this.employeeIdField;
            }
            set {
                this.employeeIdField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string MissionId {
            get {
                return this.missionIdField;
            }
            set {
                this.missionIdField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string Ready {
            get {
                return this.readyField;
            }
            set {
                this.readyField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string ReadyDate {
            get {
                return this.readyDateField;
            }
            set {
                this.readyDateField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string ReadyEmployeeId {
            get {
                return this.readyEmployeeIdField;
            }
            set {
                this.readyEmployeeIdField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string RemindDate {
            get {
                return this.remindDateField;
            }
            set {
                this.remindDateField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class NewDataSetCustomerMission {
        
        private string cMIdField;
        
        private string customerIdField;
        
        private string missionIdField;
        
        private string programIndexField;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string CMId {
            get {
                return this.cMIdField;
            }
            set {
                this.cMIdField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string CustomerId {
            get {
                return this.customerIdField;
            }
            set {
                this.customerIdField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string MissionId {
            get {
                return this.missionIdField;
            }
            set {
                this.missionIdField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string ProgramIndex {
            get {
                return this.programIndexField;
            }
            set {
                this.programIndexField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class NewDataSetCustomerPerson {
        
        private string authorized2SignField;
        
        private string cEOField;
        
        private string contactField;
        
        private string customerIdField;
        
        private string customerPersonIdField;
        
        private string customerTaxIdField;
        
        private string emailAddressField;
        
        private string firstNameField;
        
        private string mobilePhoneField;
        
        private string nameField;
        
        private string persNoField;
        
        private string postField;
        
        private string stocksAField;
        
        private string stocksBField;
        
        private string telefaxField;
        
        private string telephoneField;
        
        private string votesField;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string Authorized2Sign {
            get {
                return this.authorized2SignField;
            }
            set {
                this.authorized2SignField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string CEO {
            get {
                return this.cEOField;
            }
            set {
                this.cEOField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string Contact {
            get {
                return this.contactField;
            }
            set {
                this.contactField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string CustomerId {
            get {
                return this.customerIdField;
            }
            set {
                this.customerIdField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string CustomerPersonId {
            get {
                return this.customerPersonIdField;
            }
            set {
                this.customerPersonIdField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string CustomerTaxId {
            get {
                return this.customerTaxIdField;
            }
            set {
                this.customerTaxIdField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string EmailAddress {
            get {
                return this.emailAddressField;
            }
            set {
                this.emailAddressField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string FirstName {
            get {
                return this.firstNameField;
            }
            set {
                this.firstNameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string MobilePhone {
            get {
                return this.mobilePhoneField;
            }
            set {
                this.mobilePhoneField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string PersNo {
            get {
                return this.persNoField;
            }
            set {
                this.persNoField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string Post {
            get {
                return this.postField;
            }
            set {
                this.postField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string StocksA {
            get {
                return this.stocksAField;
            }
            set {
                this.stocksAField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string StocksB {
            get {
                return this.stocksBField;
            }
            set {
                this.stocksBField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string Telefax {
            get {
                return this.telefaxField;
            }
            set {
                this.telefaxField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string Telephone {
            get {
                return this.telephoneField;
            }
            set {
                this.telephoneField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string Votes {
            get {
                return this.votesField;
            }
            set {
                this.votesField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class NewDataSetEmployee {
        
        private string accessRightsField;
        
        private string canLogInField;
        
        private string deletedField;
        
        private string emailAddressField;
        
        private string employeeIdField;
        
        private string firstNameField;
        
        private string mobilePhoneField;
        
        private string nameField;
        
        private string postField;
        
        private string revisionField;
        
        private string signatureField;
        
        private string telephoneField;
        
        private string userGuidField;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string AccessRights {
            get {
                return this.accessRightsField;
            }
            set {
                this.accessRightsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string CanLogIn {
            get {
                return this.canLogInField;
            }
            set {
                this.canLogInField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string Deleted {
            get {
                return this.deletedField;
            }
            set {
                this.deletedField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string EmailAddress {
            get {
                return this.emailAddressField;
            }
            set {
                this.emailAddressField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string EmployeeId {
            get {
                return this.employeeIdField;
            }
            set {
                this.employeeIdField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string FirstName {
            get {
                return this.firstNameField;
            }
            set {
                this.firstNameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string MobilePhone {
            get {
                return this.mobilePhoneField;
            }
            set {
                this.mobilePhoneField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string Post {
            get {
                return this.postField;
            }
            set {
                this.postField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string Revision {
            get {
                return this.revisionField;
            }
            set {
                this.revisionField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string Signature {
            get {
                return this.signatureField;
            }
            set {
                this.signatureField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string Telephone {
            get {
                return this.telephoneField;
            }
            set {
                this.telephoneField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string UserGuid {
            get {
                return this.userGuidField;
            }
            set {
                this.userGuidField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class NewDataSetFiscalYear {
        
        private string beginDateField;
        
        private string customerIdField;
        
        private string endDateField;
        
        private string fiscalYearIdField;
        
        private string guardedField;
        
        private string guardedRevisionField;
        
        private string readyDateField;
        
        private string readyDateRevisionField;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string BeginDate {
            get {
                return this.beginDateField;
            }
            set {
                this.beginDateField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string CustomerId {
            get {
                return this.customerIdField;
            }
            set {
                this.customerIdField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string EndDate {
            get {
                return this.endDateField;
            }
            set {
                this.endDateField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string FiscalYearId {
            get {
                return this.fiscalYearIdField;
            }
            set {
                this.fiscalYearIdField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string Guarded {
            get {
                return this.guardedField;
            }
            set {
                this.guardedField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string GuardedRevision {
            get {
                return this.guardedRevisionField;
            }
            set {
                this.guardedRevisionField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string ReadyDate {
            get {
                return this.readyDateField;
            }
            set {
                this.readyDateField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string ReadyDateRevision {
            get {
                return this.readyDateRevisionField;
            }
            set {
                this.readyDateRevisionField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class NewDataSetFiscalYearStatus {
        
        private string dateField;
        
        private string employeeIdField;
        
        private string fiscalYearIdField;
        
        private string fiscalYearStatusIdField;
        
        private string sysStatusIdField;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string Date {
            get {
                return this.dateField;
            }
            set {
                this.dateField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string EmployeeId {
            get {
                return this.employeeIdField;
            }
            set {
                this.employeeIdField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string FiscalYearId {
            get {
                return this.fiscalYearIdField;
            }
            set {
                this.fiscalYearIdField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string FiscalYearStatusId {
            get {
                return this.fiscalYearStatusIdField;
            }
            set {
                this.fiscalYearStatusIdField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string SysStatusId {
            get {
                return this.sysStatusIdField;
            }
            set {
                this.sysStatusIdField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class NewDataSetFiscalYearStatusRevision {
        
        private string dateField;
        
        private string employeeIdField;
        
        private string fiscalYearIdField;
        
        private string fiscalYearStatusRevisionIdField;
        
        private string sysStatusIdField;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string Date {
            get {
                return this.dateField;
            }
            set {
                this.dateField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string EmployeeId {
            get {
                return this.employeeIdField;
            }
            set {
                this.employeeIdField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string FiscalYearId {
            get {
                return this.fiscalYearIdField;
            }
            set {
                this.fiscalYearIdField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string FiscalYearStatusRevisionId {
            get {
                return this.fiscalYearStatusRevisionIdField;
            }
            set {
                this.fiscalYearStatusRevisionIdField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string SysStatusId {
            get {
                return this.sysStatusIdField;
            }
            set {
                this.sysStatusIdField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class NewDataSetLineOfTrade {
        
        private string lineOfTradeIdField;
        
        private string lineOfTradeNameField;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string LineOfTradeId {
            get {
                return this.lineOfTradeIdField;
            }
            set {
                this.lineOfTradeIdField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string LineOfTradeName {
            get {
                return this.lineOfTradeNameField;
            }
            set {
                this.lineOfTradeNameField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class NewDataSetRegCountry {
        
        private string countryCodeField;
        
        private string regCountryIdField;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string CountryCode {
            get {
                return this.countryCodeField;
            }
            set {
                this.countryCodeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string RegCountryId {
            get {
                return this.regCountryIdField;
            }
            set {
                this.regCountryIdField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class NewDataSetRole {
        
        private string cMIdField;
        
        private string employeeIdField;
        
        private string roleField;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string CMId {
            get {
                return this.cMIdField;
            }
            set {
                this.cMIdField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string EmployeeId {
            get {
                return this.employeeIdField;
            }
            set {
                this.employeeIdField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string Role {
            get {
                return this.roleField;
            }
            set {
                this.roleField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class NewDataSetTaxYear {
        
        private string customerIdField;
        
        private string employeeIdField;
        
        private string guardedField;
        
        private string rSVMediaField;
        
        private string readyDateField;
        
        private string respiteFiledField;
        
        private string respiteToField;
        
        private string respiteTypeField;
        
        private string taxYearField;
        
        private string taxYearIdField;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string CustomerId {
            get {
                return this.customerIdField;
            }
            set {
                this.customerIdField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string EmployeeId {
            get {
                return this.employeeIdField;
            }
            set {
                this.employeeIdField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string Guarded {
            get {
                return this.guardedField;
            }
            set {
                this.guardedField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string RSVMedia {
            get {
                return this.rSVMediaField;
            }
            set {
                this.rSVMediaField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string ReadyDate {
            get {
                return this.readyDateField;
            }
            set {
                this.readyDateField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string RespiteFiled {
            get {
                return this.respiteFiledField;
            }
            set {
                this.respiteFiledField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string RespiteTo {
            get {
                return this.respiteToField;
            }
            set {
                this.respiteToField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string RespiteType {
            get {
                return this.respiteTypeField;
            }
            set {
                this.respiteTypeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string TaxYear {
            get {
                return this.taxYearField;
            }
            set {
                this.taxYearField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string TaxYearId {
            get {
                return this.taxYearIdField;
            }
            set {
                this.taxYearIdField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class NewDataSetTaxYearStatus {
        
        private string dateField;
        
        private string employeeIdField;
        
        private string sysStatusIdField;
        
        private string taxYearIdField;
        
        private string taxYearStatusIdField;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string Date {
            get {
                return this.dateField;
            }
            set {
                this.dateField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string EmployeeId {
            get {
                return this.employeeIdField;
            }
            set {
                this.employeeIdField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string SysStatusId {
            get {
                return this.sysStatusIdField;
            }
            set {
                this.sysStatusIdField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string TaxYearId {
            get {
                return this.taxYearIdField;
            }
            set {
                this.taxYearIdField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string TaxYearStatusId {
            get {
                return this.taxYearStatusIdField;
            }
            set {
                this.taxYearStatusIdField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class NewDataSetUserField {
        
        private string alternativesField;
        
        private string fieldNoField;
        
        private string fieldSetField;
        
        private string nameField;
        
        private string typeField;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string Alternatives {
            get {
                return this.alternativesField;
            }
            set {
                this.alternativesField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string FieldNo {
            get {
                return this.fieldNoField;
            }
            set {
                this.fieldNoField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string FieldSet {
            get {
                return this.fieldSetField;
            }
            set {
                this.fieldSetField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string Type {
            get {
                return this.typeField;
            }
            set {
                this.typeField = value;
            }
        }
    }
}
