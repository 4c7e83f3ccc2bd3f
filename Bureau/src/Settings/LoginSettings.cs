/*
 * Persists the user's last login choices (database, SQL Server instance, login type, signature)
 * and the tracing and diagnostic switches as user-scoped settings. Every getter reads through the
 * ApplicationSettingsBase indexer inside a try block, so a missing or mistyped stored value yields
 * a default (null, false or Server) rather than an exception. LocalSettings holds an instance,
 * upgrades and saves it when no user.config exists yet, and then copies TraceAll and Trace into
 * Util.Diagnostics.Trace.
 */
using System;
using System.Configuration;
using Util.Diagnostics;

namespace Bureau.Settings
{
    public sealed class LoginSettings : System.Configuration.ApplicationSettingsBase
    {
        // A holder for whether any setting has changed; to allow the Save() method to only actually save when needed.
        public static bool IsDirty { get; private set; }
        /// <summary>
        /// Saved by member name, and LastLoginType parses that name back, so renaming a member
        /// makes previously saved values fall back to Server.
        /// </summary>
        public enum LoginTypeEnum        { 
            Server, 
            CheckedOut     
        }

		/// <summary>
		/// With the Conditional attribute, calls to this method are kept only in builds that define
		/// DEBUG; the setter is private and the class sealed, so elsewhere IsDirty stays false, and
		/// LocalSettings.IsDirty reads it.
		/// </summary>
		[System.Diagnostics.Conditional("DEBUG")]
		public static void SetDirty(bool dirty)
		{
			IsDirty = dirty;
		}

        /// <summary>
        /// Delegates straight to ApplicationSettingsBase.Save, which writes the user-scoped values
        /// to user.config.
        /// </summary>
        public override void Save()
        {
	        base.Save();
        }

        #region LastUsedDatabaseName
        [System.Configuration.UserScopedSetting()]
        public string LastUsedDatabaseName
        {
            get
            {
                string DatabaseName=null;
                // Any failure from the indexer or the string cast is swallowed and reported as
                // null, meaning no remembered database.
                try
                {
                    DatabaseName = (string)this["LastUsedDatabaseName"];
                }
                catch
                {
                    DatabaseName = null;
                }

                return DatabaseName;
            }
            set
            {
                 this["LastUsedDatabaseName"] = value;              
            }
        }
        #endregion


        #region LastUsedSQLServerInstance
        [System.Configuration.UserScopedSetting()]
        public string LastUsedSQLServerInstance
        {
            get
            {
                string InstanceName = null;
                try
                {
                    InstanceName = (string)this["LastUsedSQLServerInstance"];
                }
                catch
                {
                    InstanceName = null;
                }

                return InstanceName;
            }
            set
            {
                this["LastUsedSQLServerInstance"] = value;              
            }
        }
        #endregion

        #region LastLoginType
        [System.Configuration.UserScopedSetting()]
        public LoginTypeEnum LastLoginType
        {
            get
            {
                LoginTypeEnum logintype = LoginTypeEnum.Server;
                try
                {
                    // A null stored value keeps the Server default. Enum.Parse accepts the member
                    // name or its number, so "CheckedOut" or "1" gives CheckedOut, while unknown
                    // text such as "Remote" throws and the catch leaves Server.
                    if (this["LastLoginType"] != null)
                    {
                        logintype = (LoginTypeEnum)Enum.Parse(typeof(LoginTypeEnum), this["LastLoginType"].ToString());
                    }
                }
                catch
                {
                }

                return logintype;
            }
            set
            {
                this["LastLoginType"] = value;
            }
        }
        #endregion

        #region LastUsedSignature
        [System.Configuration.UserScopedSetting()]
        public string LastUsedSignature
        {
            get
            {
                string signature = null;
                try
                {
                    signature = (string)this["LastUsedSignature"];
                }
                catch
                {
                    signature = null;
                }

                return signature;
            }
            set
            {
                this["LastUsedSignature"] = value;
            }
        }
        #endregion


        #region TraceAll
        [System.Configuration.UserScopedSetting()]
        public bool TraceAll
        {
            get
            {
                try
                {
                    Object setting = this["TraceAll"];

                    // An absent value counts as false; a stored non-bool makes the cast throw, and
                    // the catch also turns that into false.
                    return setting != null && ((bool)setting);
                }
                catch
                {
                    return false;
                }
            }
            set
            {
                this["TraceAll"] = value;
            }
        }
        #endregion

        #region Trace
        [System.Configuration.UserScopedSetting()]
        public string Trace
        {
            get
            {
                string TraceFlags = null;
                try
                {
                    // Raw trace flag text, handed unchanged to
                    // Util.Diagnostics.Trace.TraceCondition by the LocalSettings constructor; null
                    // when unset or unreadable.
                    TraceFlags = (string)this["Trace"];
                }
                catch
                {
                    TraceFlags = null;
                }

                return TraceFlags;
            }
            set
            {
                this["Trace"] = value;
            }
        }
        #endregion

        #region SkipRefresh
        [System.Configuration.UserScopedSetting()]
        public bool SkipRefresh
        {
            get
            {
                try
                {
                    Object setting = this["SkipRefresh"];

                    return setting != null && ((bool)setting);
                }
                catch 
                {
                    return false;
                }
            }
            set
            {
                this["SkipRefresh"] = value;
            }
        }
        #endregion

        #region WritePerformanceInfo
        [UserScopedSetting()]
        public bool WritePerformanceInfo
        {
            get
            {
                try
                {
                    // Follows the same pattern as TraceAll: null or any read failure means false.
                    Object setting = this["WritePerformanceInfo"];

                    return setting != null && ((bool)setting);
                }
                catch 
                {
                    return false;
                }
            }
            set
            {
                this["WritePerformanceInfo"] = value;
            }
        }
        #endregion
    }
}
