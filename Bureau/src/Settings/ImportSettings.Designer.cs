namespace Bureau.Settings {
    
    
    public sealed class ImportSettings : global::System.Configuration.ApplicationSettingsBase {

        public static bool IsDirty { get; private set; }

        [global::System.Diagnostics.Conditional("DEBUG")]
        public static void SetDirty(bool dirty)
        {
            IsDirty = dirty;
        }

        public override void Save()
        {
            base.Save();
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        public string LastCustomerImportFile {
            get {
                string retVal = null;
                try
                {
                    retVal = ((string)(this["LastCustomerImportFile"]));
                }
                catch { }
                return retVal;
            }
            set {
                this["LastCustomerImportFile"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        public string LastTextCustomerImportTemplate {
            get {

                string retVal = null;
                try
                {
                    retVal = ((string)(this["LastTextCustomerImportTemplate"]));
                }
                catch { }
                return retVal;
            }
            set {
                this["LastTextCustomerImportTemplate"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        public string LastXMLCustomerImportTemplate {
            get {

                string retVal = null;
                try
                {
                    retVal = ((string)(this["LastXMLCustomerImportTemplate"]));
                }
                catch { }
                return retVal;
            }
            set {
                this["LastXMLCustomerImportTemplate"] = value;
            }
        }
    }
}
