namespace Bureau.Settings {
    public sealed class BackupSettings : global::System.Configuration.ApplicationSettingsBase {
        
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

        public enum BackupToEnum
        {
            BackupToCD = 1,
            BackupToDir = 2,
            BackupToEmail = 3
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        public string BackupPath {
            get {

                string retVal = null;
                try
                {
                    retVal = ((string)(this["BackupPath"]));
                }
                catch { }
                return retVal;
            }
            set {
                this["BackupPath"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        public BackupToEnum BackupTo {
            get
            {
                BackupToEnum retVal = BackupToEnum.BackupToDir;
                try
                {
                    if (this["BackupTo"] != null)
                        retVal = (BackupToEnum)global::System.Enum.Parse(typeof(BackupToEnum), this["BackupTo"].ToString());
                }
                catch { }
                return retVal;
            }
            set {
                this["BackupTo"] = value;
            }
        }
    }
}
