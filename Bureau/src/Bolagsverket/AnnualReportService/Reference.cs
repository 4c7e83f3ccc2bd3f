namespace Bureau.Bolagsverket.AnnualReportService {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.SerializableAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="AnnualReportServiceCallerInfo", Namespace="http://schemas.datacontract.org/2004/07/Galbemex.Online.Services.Bolagsverket")]
    public class AnnualReportServiceCallerInfo : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string CultureField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string IPAddressField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string UserAgentField;
        
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Culture {
            get {
                return this.CultureField;
            }
            set {
                if ((object.ReferenceEquals(this.CultureField, value) != true)) {
                    this.CultureField = value;
                    this.RaisePropertyChanged("Culture");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string IPAddress {
            get {
                return this.IPAddressField;
            }
            set {
                if ((object.ReferenceEquals(this.IPAddressField, value) != true)) {
                    this.IPAddressField = value;
                    this.RaisePropertyChanged("IPAddress");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string UserAgent {
            get {
                return this.UserAgentField;
            }
            set {
                if ((object.ReferenceEquals(this.UserAgentField, value) != true)) {
                    this.UserAgentField = value;
                    this.RaisePropertyChanged("UserAgent");
                }
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.SerializableAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="AnnualReportServiceResponse", Namespace="http://schemas.datacontract.org/2004/07/Galbemex.Online.Services.Bolagsverket")]
    public class AnnualReportServiceResponse : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private byte[] AnnualReportPDFField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private byte[] AuditReportPDFField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private Bureau.Bolagsverket.AnnualReportService.Message[] MessagesField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private Bureau.Bolagsverket.AnnualReportService.AnnualReportServiceResponse.ResponseStatusEnum StatusField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private byte[] SubmissionInformationPDFField;
        
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public byte[] AnnualReportPDF {
            get {
                return this.AnnualReportPDFField;
            }
            set {
                if ((object.ReferenceEquals(this.AnnualReportPDFField, value) != true)) {
                    this.AnnualReportPDFField = value;
                    this.RaisePropertyChanged("AnnualReportPDF");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public byte[] AuditReportPDF {
            get {
                return this.AuditReportPDFField;
            }
            set {
                if ((object.ReferenceEquals(this.AuditReportPDFField, value) != true)) {
                    this.AuditReportPDFField = value;
                    this.RaisePropertyChanged("AuditReportPDF");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public Bureau.Bolagsverket.AnnualReportService.Message[] Messages {
            get {
                return this.MessagesField;
            }
            set {
                if ((object.ReferenceEquals(this.MessagesField, value) != true)) {
                    this.MessagesField = value;
                    this.RaisePropertyChanged("Messages");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public Bureau.Bolagsverket.AnnualReportService.AnnualReportServiceResponse.ResponseStatusEnum Status {
            get {
                return this.StatusField;
            }
            set {
                if ((this.StatusField.Equals(value) != true)) {
                    this.StatusField = value;
                    this.RaisePropertyChanged("Status");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public byte[] SubmissionInformationPDF {
            get {
                return this.SubmissionInformationPDFField;
            }
            set {
                if ((object.ReferenceEquals(this.SubmissionInformationPDFField, value) != true)) {
                    this.SubmissionInformationPDFField = value;
                    this.RaisePropertyChanged("SubmissionInformationPDF");
                }
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
        [System.Runtime.Serialization.DataContractAttribute(Name="AnnualReportServiceResponse.ResponseStatusEnum", Namespace="http://schemas.datacontract.org/2004/07/Galbemex.Online.Services.Bolagsverket")]
        public enum ResponseStatusEnum : int {
            
            [System.Runtime.Serialization.EnumMemberAttribute()]
            Ok = 0,
            
            [System.Runtime.Serialization.EnumMemberAttribute()]
            WarningsExist = 1,
            
            [System.Runtime.Serialization.EnumMemberAttribute()]
            ErrorsExist = 2,
            
            [System.Runtime.Serialization.EnumMemberAttribute()]
            Blocked = 3,
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.SerializableAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="Message", Namespace="http://schemas.datacontract.org/2004/07/Galbemex.Online.Services.Bolagsverket")]
    public class Message : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string ErrorCodeField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string InstanceDocumentTypeField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string TextField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private Bureau.Bolagsverket.AnnualReportService.Classification TypeField;
        
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string ErrorCode {
            get {
                return this.ErrorCodeField;
            }
            set {
                if ((object.ReferenceEquals(this.ErrorCodeField, value) != true)) {
                    this.ErrorCodeField = value;
                    this.RaisePropertyChanged("ErrorCode");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string InstanceDocumentType {
            get {
                return this.InstanceDocumentTypeField;
            }
            set {
                if ((object.ReferenceEquals(this.InstanceDocumentTypeField, value) != true)) {
                    this.InstanceDocumentTypeField = value;
                    this.RaisePropertyChanged("InstanceDocumentType");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Text {
            get {
                return this.TextField;
            }
            set {
                if ((object.ReferenceEquals(this.TextField, value) != true)) {
                    this.TextField = value;
                    this.RaisePropertyChanged("Text");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public Bureau.Bolagsverket.AnnualReportService.Classification Type {
            get {
                return this.TypeField;
            }
            set {
                if ((this.TypeField.Equals(value) != true)) {
                    this.TypeField = value;
                    this.RaisePropertyChanged("Type");
                }
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
