namespace Bureau.Settings {
    
    
    public sealed class PrintSettings : global::System.Configuration.ApplicationSettingsBase {
        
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
        public string Print2ExcelPath {
            get {
                string retVal = null;
                try
                {
                    retVal = ((string)(this["Print2ExcelPath"]));
                }
                catch { }
                return retVal;
            }
            set {
                this["Print2ExcelPath"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        public string Print2PdfPath {
            get {
                string retVal = null;
                try
                {
                    retVal = ((string)(this["Print2PdfPath"]));
                }
                catch { }
                return retVal;
            }
            set {
                this["Print2PdfPath"] = value;
            }
        }
    }
}
