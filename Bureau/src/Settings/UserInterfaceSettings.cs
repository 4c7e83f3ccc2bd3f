/*
 * Keeps per-view layout preferences (the list/form split ratio and the last list/form mode for
 * customers, check lists, persons and program users) plus search and browser-emulation options.
 * The ratio and mode properties share private helpers that read and write the
 * ApplicationSettingsBase indexer by a key string matching the property name. Most reads fall back
 * to defaults instead of throwing: 1 for ratios, ListUpFormDown for modes, 100 for the search
 * limit and 0 for FEATURE_BROWSER_EMULATION. LocalSettings clears UseSeachOptimization after
 * copying an older user.config.
 */
using System;
using System.Configuration;
using Util.DataTypeExtension;
using Util.Diagnostics;

namespace Bureau.Settings
{
    public sealed class UserInterfaceSettings : System.Configuration.ApplicationSettingsBase
    {
        // A holder for whether any setting has changed; to allow the Save() method to only actually save when needed.
        public static bool IsDirty { get; private set; }

		[System.Diagnostics.Conditional("DEBUG")]
		public static void SetDirty(bool dirty)
		{
			IsDirty = dirty;
		}

        /// <summary>
        /// Delegates to ApplicationSettingsBase.Save; the LocalSettings constructor calls this
        /// after clearing UseSeachOptimization.
        /// </summary>
        public override void Save()
        {
	        base.Save();
        }

        #region ListFormRatio
        /// <summary>
        /// Write failures are reported through Debug.ExceptionAlert instead of propagating to the
        /// caller of the property setter.
        /// </summary>
        private void SetValue(string key, double value)
        {
            try
            {
                this[key] = value;
            }

            catch (Exception ex)
            {
                Debug.ExceptionAlert(ex);
            }
        }

        /// <summary>
        /// Returns 1 when the value is null or the lookup throws. A non-null value that fails
        /// double.TryParse gives 0, because TryParse sets its out value to 0 on failure. For
        /// example, a stored 0.4 gives 0.4 and no value gives 1.
        /// </summary>
        private double GetValue(string key)
        {
            double val = 1;
            try
            {
                if (this[key] != null)
                {
                    double.TryParse(this[key].ToString(), out val);
                }
            }
            catch
            {  
                val = 1;
            }

            return val ;
        }

        /// <summary>
        /// Each ratio property passes its own name as the key; if a key string stopped matching a
        /// declared setting, the indexer would throw and reads would return 1.
        /// </summary>
        [System.Configuration.UserScopedSetting()]
        public double ListFormRatioCustomerList
        {
            get { return GetValue("ListFormRatioCustomerList"); }
            set { SetValue("ListFormRatioCustomerList", value); }
        }


        [System.Configuration.UserScopedSetting()]
        public double ListFormRatioCustomerForm
        {
            get { return GetValue("ListFormRatioCustomerForm"); }
            set { SetValue("ListFormRatioCustomerForm", value); }
        }

        [System.Configuration.UserScopedSetting()]
        public double ListFormRatioCheckListList
        {
            get { return GetValue("ListFormRatioCheckListList"); }
            set { SetValue("ListFormRatioCheckListList", value); }
        }

        [System.Configuration.UserScopedSetting()]
        public double ListFormRatioCheckListForm
        {
            get { return GetValue("ListFormRatioCheckListForm"); }
            set { SetValue("ListFormRatioCheckListForm", value); }
        }

        [System.Configuration.UserScopedSetting()]
        public double ListFormRatioPersonList
        {
            get { return GetValue("ListFormRatioPersonList"); }
            set { SetValue("ListFormRatioPersonList", value); }
        }

        [System.Configuration.UserScopedSetting()]
        public double ListFormRatioPersonForm
        {
            get { return GetValue("ListFormRatioPersonForm"); }
            set { SetValue("ListFormRatioPersonForm", value); }
        }

        [System.Configuration.UserScopedSetting()]
        public double ListFormRatioProgramUserList
        {
            get { return GetValue("ListFormRatioProgramUserList"); }
            set { SetValue("ListFormRatioProgramUserList", value); }
        }

        [UserScopedSetting()]
        public double ListFormRatioProgramUserForm
        {
            get { return GetValue("ListFormRatioProgramUserForm"); }
            set { SetValue("ListFormRatioProgramUserForm", value); }
        }
        #endregion

        #region LastListFormMode
        /// <summary>
        /// Unlike SetValue, this helper drops failures silently.
        /// </summary>
        private void SetValueStartMode(string p, ChangeContent value)
        {
            try
            {
                this[p] = value;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Parses the stored value by name back into ChangeContent; a null value or a name that
        /// Enum.Parse rejects keeps ListUpFormDown.
        /// </summary>
        private ChangeContent GetValueStartMode(string p)
        {
            ChangeContent strMode = ChangeContent.ListUpFormDown;
            try
            {
                if (this[p] != null)
                {
                    strMode = (ChangeContent)Enum.Parse(typeof(ChangeContent), this[p].ToString());
                }
            }
            catch
            {
            }

            return strMode;
        }

        /// <summary>
        /// Remembers the layout last used for the program user view, and reads ListUpFormDown until
        /// something is stored.
        /// </summary>
        [UserScopedSetting()]
        public ChangeContent LastListFormModeProgramUser
        {
            get { return GetValueStartMode("LastListFormModeProgramUser"); }
            set { SetValueStartMode("LastListFormModeProgramUser", value); }
        }

        [UserScopedSetting()]
        public ChangeContent LastListFormModePerson
        {
            get { return GetValueStartMode("LastListFormModePerson"); }
            set { SetValueStartMode("LastListFormModePerson", value); }
        }


        [UserScopedSetting()]
        public ChangeContent LastListFormModeCustomer
        {
            get { return GetValueStartMode("LastListFormModeCustomer"); }
            set { SetValueStartMode("LastListFormModeCustomer", value); }
        }


        [UserScopedSetting()]
        public ChangeContent LastListFormModeCheckList
        {
            get { return GetValueStartMode("LastListFormModeCheckList"); }
            set { SetValueStartMode("LastListFormModeCheckList", value); }
        }
        #endregion

        [UserScopedSetting()]
        public int MaxNoInSeachResult
        {
            get
            {
                // A missing value gives 100, but an unparsable one gives 0 because int.TryParse
                // zeroes its out value on failure.
                int val = 100;
                try
                {
                    if (this["MaxNoInSeachResult"] != null)
                    {
                        int.TryParse(this["MaxNoInSeachResult"].ToString(), out val);
                    }
                }

                catch
                {
                }

                return val;
            }
            set
            {
                this["MaxNoInSeachResult"] = value;
            }
        }

        /// <summary>
        /// A null stored value means false. Unlike the other readers there is no try block, so a
        /// stored value that isn't a bool throws InvalidCastException to the caller.
        /// </summary>
        private bool ToBool(string setting)
        {
            return (this[setting] != null ? ((bool)this[setting]) : false);
        }

        /// <summary>
        /// The LocalSettings constructor sets this back to false and saves it when a new
        /// user.config was created from one found under the old company folder.
        /// </summary>
        [UserScopedSetting()]
        public bool UseSeachOptimization
        {
            get { return ToBool("UseSeachOptimization"); }
            set
            {
                this["UseSeachOptimization"] = value;
            }
        }

        [UserScopedSetting()]
        public bool SKIP_FEATURE_BROWSER_EMULATION
        {
            // Reads go through ToBool, so an unset value means false.
            get { return ToBool("SKIP_FEATURE_BROWSER_EMULATION"); }
            set
            {
                this["SKIP_FEATURE_BROWSER_EMULATION"] = value;
            }
        }

        #region FEATURE_BROWSER_EMULATION
        [UserScopedSetting()]
        public int FEATURE_BROWSER_EMULATION
        {
            get
            {
                int val = 0;
                try
                {
                    // Null, unparsable or failed lookups all give 0.
                    if (this["FEATURE_BROWSER_EMULATION"] != null)
                    {
                        int.TryParse(this["FEATURE_BROWSER_EMULATION"].ToString(), out val);
                    }
                }

                catch
                {
                }

                return val;
            }
            set
            {
                this["FEATURE_BROWSER_EMULATION"] = value;
            }
        }
        #endregion

    }
}
