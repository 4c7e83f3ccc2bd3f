namespace Bureau.Settings {
    
    
    public sealed class SendReceiveSettings : global::System.Configuration.ApplicationSettingsBase {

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
        public string ReceiveAdminPath {
            get {

                string retVal = null;
                try
                {
                    retVal = ((string)(this["ReceiveAdminPath"]));
                }
                catch { }
                return retVal;
            }
            set {
                this["ReceiveAdminPath"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        public string ReceiveBravarelPath {
            get {

                string retVal = null;
                try
                {
                    retVal = ((string)(this["ReceiveBravarelPath"]));
                }
                catch { }
                return retVal;
            }
            set {
                this["ReceiveBravarelPath"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        public string ReceiveFirmaPath {
            get {

                string retVal = null;
                try
                {
                    retVal = ((string)(this["ReceiveFirmaPath"]));
                }
                catch { }
                return retVal;
            }
            set {
                this["ReceiveFirmaPath"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        public string ReceiveEABPath {
            get {

                string retVal = null;
                try
                {
                    retVal = ((string)(this["ReceiveEABPath"]));
                }
                catch { }
                return retVal;
            }
            set {
                this["ReceiveEABPath"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        public string ReceiveLonSpecialPath {
            get {

                string retVal = null;
                try
                {
                    retVal = ((string)(this["ReceiveLonSpecialPath"]));
                }
                catch { }
                return retVal;
            }
            set {
                this["ReceiveLonSpecialPath"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        public string ReceiveLon600Path {
            get {

                string retVal = null;
                try
                {
                    retVal = ((string)(this["ReceiveLon600Path"]));
                }
                catch { }
                return retVal;
            }
            set {
                this["ReceiveLon600Path"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        public string ReceiveAnlaggningPath {
            get {

                string retVal = null;
                try
                {
                    retVal = ((string)(this["ReceiveAnlaggningPath"]));
                }
                catch { }
                return retVal;
            }
            set {
                this["ReceiveAnlaggningPath"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        public string ReceiveBokslutPath {
            get {

                string retVal = null;
                try
                {
                    retVal = ((string)(this["ReceiveBokslutPath"]));
                }
                catch { }
                return retVal;
            }
            set {
                this["ReceiveBokslutPath"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        public string ReceiveRevisionPath {
            get {

                string retVal = null;
                try
                {
                    retVal = ((string)(this["ReceiveRevisionPath"]));
                }
                catch { }
                return retVal;
            }
            set {
                this["ReceiveRevisionPath"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        public string SendRevisionPath {
            get {

                string retVal = null;
                try
                {
                    retVal = ((string)(this["SendRevisionPath"]));
                }
                catch { }
                return retVal;
            }
            set {
                this["SendRevisionPath"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        public string LastInvoiceDir {
            get {

                string retVal = null;
                try
                {
                    retVal = ((string)(this["LastInvoiceDir"]));
                }
                catch { }
                return retVal;
            }
            set {
                this["LastInvoiceDir"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        public int LastInvoiceType {
            get
            {
                int retVal = -1;
                try
                {
                    object value = this["LastInvoiceType"];
                    if (value != null)
                        retVal = global::System.Convert.ToInt32(value, global::System.Globalization.CultureInfo.InvariantCulture);
                }
                catch { }
                return retVal;
            }
            set {
                this["LastInvoiceType"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        public string SkattTransferPath {
            get {

                string retVal = null;
                try
                {
                    retVal = ((string)(this["SkattTransferPath"]));
                }
                catch { }
                return retVal;
            }
            set {
                this["SkattTransferPath"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        public string ReceiveSRUPath {
            get {

                string retVal = null;
                try
                {
                    retVal = ((string)(this["ReceiveSRUPath"]));
                }
                catch { }
                return retVal;
            }
            set {
                this["ReceiveSRUPath"] = value;
            }
        }
    }
}
