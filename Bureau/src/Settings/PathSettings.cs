namespace Bureau.Settings
{
    using System;
    using System.ComponentModel;
    using System.Configuration;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Text;
    using BureauServer.BusinessObjects;
    using Microsoft.Win32;
    using Util;
    using Util.DataTypeExtension;
    using Util.Diagnostics;
    using Util.SystemUtil;
    using WPFUtil.CommonDialogs;
    using WPFUtil.Message;

    /// <summary>
    /// Setting to store all path properties to executeable for all BS applications.
    /// </summary>
    public sealed class PathSettings : ApplicationSettingsBase, INotifyPropertyChanged
    {
        [DllImport("kernel32.dll", EntryPoint = "GetLongPathName", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern uint GetLongPathName(string lpszShortPath, [Out] StringBuilder lpszLongPath, uint cchBuffer);

        /// <summary>
        /// Tells weather SettingsDirty flag should be set.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG")]
        public static void SetDirty(bool dirty)
        {
            IsDirty = dirty;
        }

        /// <summary>
        /// Saves the path settings for all executable in the Bureaudesktop application.
        /// If the path is invalid it will use the executable from the registry.
        /// </summary>
        public override void Save()
        {
            // Invalid paths must be cleared and their user flags reset before the base save, or
            // the broken values would be persisted.
            this.ValidateProgramPaths();
            base.Save();
        }

        /// <summary>
        /// Indicates that sttings has beed changed
        /// </summary>
        public static bool IsDirty { get; private set; }

        /// <summary>
        /// Adds the log message error.
        /// </summary>
        /// 
        /// <param name="log">The log message dialog window</param>
        /// <param name="text">The text to append to the log</param>
        private void AddLogMessageError(LogMessageDialog log, string text)
        {
            // The header is set once, on the first error appended, so later entries share it.
            if (log.Header.IsEmpty())
            {
                log.Header = "Följande poster innehåller inte en korrekt sökväg.";
            }

            log.Append(text);
        }

        /// <summary>
        /// Validates the program paths of the applications, if any are invalid it will be reset to the registry extracted default paths.
        /// </summary>
        private void ValidateProgramPaths()
        {
            // Only a non-empty path whose file is missing counts as invalid; an empty path is left
            // alone as not installed.
            var anyInvalid = false;
            if (!this.ProgramPathAdmin.IsEmpty() && !File.Exists(this.ProgramPathAdmin))
            {
                // Clearing the user flag makes the getter fall back to the registry lookup, which
                // is the default the message refers to.
                this.ProgramPathAdmin = string.Empty;
                this.UserPathAdmin = false;
                anyInvalid = true;
            }

            if (!this.ProgramPathBravarel.IsEmpty() && !File.Exists(this.ProgramPathBravarel))
            {
                this.ProgramPathBravarel = string.Empty;
                this.UserPathBravarel = false;
                anyInvalid = true;
            }

            if (!this.ProgramPathCompact.IsEmpty() && !File.Exists(this.ProgramPathCompact))
            {
                this.ProgramPathCompact = string.Empty;
                this.UserPathCompact = false;
                anyInvalid = true;
            }

            if (!this.ProgramPathFirma.IsEmpty() && !File.Exists(this.ProgramPathFirma))
            {
                this.ProgramPathFirma = string.Empty;
                this.UserPathFirma = false;
                anyInvalid = true;
            }

            if (!this.ProgramPathLonSpecial.IsEmpty() && !File.Exists(this.ProgramPathLonSpecial))
            {
                this.ProgramPathLonSpecial = string.Empty;
                this.UserPathLonSpecial = false;
                anyInvalid = true;
            }

            if (!this.ProgramPathLon600.IsEmpty() && !File.Exists(this.ProgramPathLon600))
            {
                this.ProgramPathLon600 = string.Empty;
                this.UserPathLon600 = false;
                anyInvalid = true;
            }

            if (!this.ProgramPathAnlaggning.IsEmpty() && !File.Exists(this.ProgramPathAnlaggning))
            {
                this.ProgramPathAnlaggning = string.Empty;
                this.UserPathAnlaggning = false;
                anyInvalid = true;
            }

            if (!this.ProgramPathBokslut.IsEmpty() && !File.Exists(this.ProgramPathBokslut))
            {
                this.ProgramPathBokslut = string.Empty;
                this.UserPathBokslut = false;
                anyInvalid = true;
            }

            if (!this.ProgramPathKoncern.IsEmpty() && !File.Exists(this.ProgramPathKoncern))
            {
                this.ProgramPathKoncern = string.Empty;
                this.UserPathKoncern = false;
                anyInvalid = true;
            }

            if (!this.ProgramPathAnalys.IsEmpty() && !File.Exists(this.ProgramPathAnalys))
            {
                this.ProgramPathAnalys = string.Empty;
                this.UserPathAnalys = false;
                anyInvalid = true;
            }

            if (!this.ProgramPathRevision.IsEmpty() && !File.Exists(this.ProgramPathRevision))
            {
                this.ProgramPathRevision = string.Empty;
                this.UserPathRevision = false;
                anyInvalid = true;
            }

            if (!this.ProgramPathSkatt.IsEmpty() && !File.Exists(this.ProgramPathSkatt))
            {
                this.ProgramPathSkatt = string.Empty;
                this.UserPathSkatt = false;
                anyInvalid = true;
            }

            if (!this.ProgramPathSkattLastYear.IsEmpty() && !File.Exists(this.ProgramPathSkattLastYear))
            {
                this.ProgramPathSkattLastYear = string.Empty;
                this.UserPathSkattLastYear = false;
                anyInvalid = true;
            }

            if (!this.ProgramPathTid.IsEmpty() && !File.Exists(this.ProgramPathTid))
            {
                this.ProgramPathTid = string.Empty;
                this.UserPathTid = false;
                anyInvalid = true;
            }

            // One message covers all reset paths instead of one per program.
            if (anyInvalid)
            {
                Message.Info("En eller flera sökvägar är felaktiga. Dessa kommer att sättas tillbaka till sina standardvärden.");
            }
        }

        /// <summary>
        /// Invokes the PropertyChanged event.
        /// </summary>
        /// 
        /// <param name="propertyName">The name of the property</param>
        public void OnPropertyChanged(string propertyName)
        {
            this.OnPropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Gets a value indicting wheter the specified application is installed on the computer.
        /// </summary>
        /// <param name="appl">The application enum</param>
        /// 
        /// <returns>True if installed otherwise fales</returns>
        public bool IsApplicationInstalled(ApplEnum appl)
        {
            return !this.GetProgramPath(appl).IsEmpty();
        }

        /// <summary>
        /// Gets the path for the specified application.
        /// </summary>
        /// <param name="appl">The application enum</param>
        /// 
        /// <returns>The path to the application</returns>
        public string GetProgramPath(ApplEnum appl)
        {
            // Maps each application to its path property; unknown values give empty, which reads
            // as not installed.
            switch (appl)
            {
                case ApplEnum.Admin:
                    return this.ProgramPathAdmin;
                case ApplEnum.Bravarel:
                    return this.ProgramPathBravarel;
                case ApplEnum.Compact:
                    return this.ProgramPathCompact;
                case ApplEnum.Firma:
                    return this.ProgramPathFirma;
                case ApplEnum.LonSpecial:
                    return this.ProgramPathLonSpecial;
                case ApplEnum.Lon600:
                    return this.ProgramPathLon600;
                case ApplEnum.Anlaggning:
                    return this.ProgramPathAnlaggning;
                case ApplEnum.Bokslut:
                    return this.ProgramPathBokslut;
                case ApplEnum.Koncern:
                    return this.ProgramPathKoncern;
                case ApplEnum.Analys:
                    return this.ProgramPathAnalys;
                case ApplEnum.Revision:
                    return this.ProgramPathRevision;
                case ApplEnum.Skatt:
                    return this.ProgramPathSkatt;
                case ApplEnum.SkattLastYear:
                    return this.ProgramPathSkattLastYear;
                case ApplEnum.Tid:
                    return this.ProgramPathTid;
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Gets the application exe path from the BS-config registry settings.
        /// </summary>
        /// <param name="appl">The <see cref="ApplEnum"/> enum</param>
        /// 
        /// <returns>The exe path</returns>
        public static string GetExePathFromRegistry(ApplEnum appl)
        {
            // Registry lookup tries next year, this year and last year, newest first, and returns
            // the first installed exe. With today in 2025 it probes 2026, 2025, then 2024.
            var year = DateTime.Today.Year + 1;
            while (year >= DateTime.Today.Year - 1)
            {
                var exeName = GetExeName(appl, year);
                // From 2014 on, the Skatt exe carrying a given year's name is looked up one loop
                // step later, so year 2026 probes the name built from 2025.
                if ((appl == ApplEnum.Skatt) && (year > 2013))
                {
                    exeName = GetExeName(appl, year - 1);
                    if (year == 2014)
                    {
                        // The 2014 step loads the B build, which per the line comment handles both
                        // 2013 and 2014.
                        exeName += "B"; // ladda alltid Skatt2014B då B versionen stöder både 2013 och 2014
                    }
                }

                var appPath = GetExePathFromRegistryKey(exeName);
                if (!appPath.IsEmpty() && File.Exists(appPath))
                {
                    // SkattAr is only reported when the current-year Skatt key for this loop year
                    // resolves to an existing file; then the exe named for the year before is
                    // returned instead, or empty if that one is missing.
                    if (appl == ApplEnum.SkattLastYear)
                    {
                        appPath = GetExePathFromRegistryKey(GetExeName(appl, year - 1));
                        if (appPath.IsEmpty() || !File.Exists(appPath))
                        {
                            return string.Empty;
                        }
                    }

                    // A registry value whose file no longer exists is skipped, so the loop falls
                    // back to an older year rather than returning a dead path.
                    return appPath;
                }

                year--;
            }

            // Empty means no year in the window had an installed exe; IsApplicationInstalled reads
            // this as not installed.
            return string.Empty;
        }

        /// <summary>
        /// Gets the application exe path from the BS-config registry settings.
        /// </summary>
        /// <param name="exeName">Name of the exe.</param>
        public static string GetExePathFromRegistryKey(string exeName)
        {
            string exePath;
            // Reads the App Paths entry through the 32-bit view of HKLM\Software. The default
            // (unnamed) value holds the full exe path.
            RegistryKey semKey = SystemUtility.GetLocalMachineSoftwareKey32(false).OpenSubKey("Microsoft\\Windows\\CurrentVersion\\App Paths\\" + exeName + ".exe", false);
            if (semKey != null)
            {
                exePath = (string)semKey.GetValue(string.Empty);
                // Registry values may hold 8.3 short names; expanding them gives a path comparable
                // to what the user picks.
                exePath = GetLongExePathName(exePath);
            }
            else
            {
                exePath = string.Empty;
            }

            return exePath;
        }

        /// <summary>
        /// Gets the long exe path.
        /// </summary>
        /// 
        /// <param name="shortExePath">The short exe path</param>
        public static string GetLongExePathName(string shortExePath)
        {
            // Buffer is fixed at 256 characters. The return value of GetLongPathName is ignored,
            // so a failed or too-long conversion yields whatever the builder holds, often an empty
            // string.
            var builder = new StringBuilder(256);
            var bufferSize = (uint)builder.Capacity;
            GetLongPathName(shortExePath, builder, bufferSize);
            return builder.ToString();
        }

        /// <summary>
        /// Gets the name of the exe.
        /// </summary>
        /// <param name="appl">The <see cref="ApplEnum"/> enum</param>
        /// <param name="year">The year</param>
        /// <returns>The exe name</returns>
        public static string GetExeName(ApplEnum appl, int year)
        {
            switch (appl)
            {
                case ApplEnum.Admin:
                    return "BraneliaAdm";
                case ApplEnum.Bravarel:
                    return "BravarelClient";
                case ApplEnum.Compact:
                    return "Compact";
                case ApplEnum.Firma:
                    return "Firma";
                case ApplEnum.LonSpecial:
                    return "BraneliaLow";
                case ApplEnum.Lon600:
                    return "Lon";
                case ApplEnum.Anlaggning:
                    return "Anläggningsregister";
                case ApplEnum.Bokslut:
                    return "Bokslut" + year.ToString();
                case ApplEnum.Koncern:
                    return "Koncern" + year.ToString();
                case ApplEnum.Analys:
                    return "BRANELIAAnalys";
                case ApplEnum.Revision:
                    return "BRANELIARevisionPlus";
                case ApplEnum.Skatt:
                case ApplEnum.SkattLastYear:
                    return string.Format("Skatt{0}", year);
                case ApplEnum.Tid:
                    return "Tid";
                default:
                    // Placeholder name for unmapped applications; a registry lookup with it is
                    // expected to find no key.
                    return "xxx";
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether UserPathAdmin
        /// </summary>
        /// <remarks>
        /// Indicates whether the version has been edit by the user.
        /// </remarks>
        [UserScopedSetting]
        public bool UserPathAdmin
        {
            get { return this.ToBool("UserPathAdmin"); }
            set { this["UserPathAdmin"] = value; }
        }

        /// <summary>
        /// Gets or sets the ProgramPathAdmin
        /// </summary>
        [UserScopedSetting]
        public string ProgramPathAdmin
        {
            get
            {
                // When the user has not chosen a path, every read recomputes it from the registry,
                // so the value follows installs and upgrades.
                if (this.UserPathAdmin)
                {
                    return (string)this["ProgramPathAdmin"];
                }
                else
                {
                    return GetExePathFromRegistry(ApplEnum.Admin);
                }
            }

            set
            {
                this["ProgramPathAdmin"] = value;
                this.OnPropertyChanged("ProgramPathAdmin");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether UserPathBravarel
        /// </summary>
        /// <remarks>
        /// Indicates whether the version has been edit by the user.
        /// </remarks>
        [UserScopedSetting]
        public bool UserPathBravarel
        {
            // Always false, so the stored user flag is never read and Bravarel never uses a
            // user-chosen path.
            get { return false; }
            set { this["UserPathBravarel"] = value; }
        }

        /// <summary>
        /// Cached on first read; a null field marks it as not yet loaded.
        /// </summary>
        private string programPathBravarel; // med ett fält kan man ha kvar setaren, behövs bara om man vill spara path i inställningarna

        /// <summary>
        /// Gets or sets the program path bravarel.
        /// </summary>
        [UserScopedSetting]
        public string ProgramPathBravarel
        {
            get
            {
                // Bravarel is read from an integration key rather than App Paths, and only once per
                // instance.
                if (this.programPathBravarel == null)
                {
                    RegistryKey semKey = SystemUtility.GetLocalMachineSoftwareKey32(false).OpenSubKey("Scandinavian PC Systems\\Integration\\Bureau\\Connections\\", false);
                    if (semKey != null)
                    {
                        string sem = (string)semKey.GetValue("Bravarel");
                        // A registered path whose file is missing is logged and cached as empty,
                        // so later reads don't hit the registry again.
                        if (!sem.IsEmpty() && !File.Exists(sem))
                        {
                            Trace.Write("Existing path to Bravarel is not valid. " + sem);
                            sem = string.Empty;
                        }

                        this.programPathBravarel = sem;
                    }
                    else
                    {
                        this.programPathBravarel = string.Empty;
                    }
                }

                return this.programPathBravarel;
            }

            set
            {
                // The setter writes the stored setting but not the cached field, so the getter
                // keeps returning the registry value.
                this["ProgramPathBravarel"] = value;
                this.OnPropertyChanged("ProgramPathBravarel");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether UserPathCompact
        /// </summary>
        /// <remarks>
        /// Indicates whether the version has been edit by the user.
        /// </remarks>
        [UserScopedSetting]
        public bool UserPathCompact
        {
            get { return this.ToBool("UserPathCompact"); }
            set { this["UserPathCompact"] = value; }
        }

        /// <summary>
        /// Gets or sets the ProgramPathCompact
        /// </summary>
        [UserScopedSetting]
        public string ProgramPathCompact
        {
            get
            {
                if (this.UserPathCompact)
                {
                    return (string)this["ProgramPathCompact"];
                }
                else
                {
                    return GetExePathFromRegistry(ApplEnum.Compact);
                }
            }

            set
            {
                this["ProgramPathCompact"] = value;
                this.OnPropertyChanged("ProgramPathCompact");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether UserPathFirma
        /// </summary>
        /// <remarks>
        /// Indicates whether the version has been edit by the user.
        /// </remarks>
        [UserScopedSetting]
        public bool UserPathFirma
        {
            get { return this.ToBool("UserPathFirma"); }
            set { this["UserPathFirma"] = value; }
        }

        /// <summary>
        /// Gets or sets the ProgramPathFirma
        /// </summary>
        [UserScopedSetting]
        public string ProgramPathFirma
        {
            get
            {
                if (this.UserPathFirma)
                {
                    return (string)this["ProgramPathFirma"];
                }
                else
                {
                    return GetExePathFromRegistry(ApplEnum.Firma);
                }
            }

            set
            {
                this["ProgramPathFirma"] = value;
                this.OnPropertyChanged("ProgramPathFirma");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether UserPathLonSpecial
        /// </summary>
        /// <remarks>
        /// Indicates whether the version has been edit by the user.
        /// </remarks>
        [UserScopedSetting]
        public bool UserPathLonSpecial
        {
            get { return this.ToBool("UserPathLonSpecial"); }
            set { this["UserPathLonSpecial"] = value; }
        }

        /// <summary>
        /// Gets or sets the ProgramPathLonSpecial
        /// </summary>
        [UserScopedSetting]
        public string ProgramPathLonSpecial
        {
            get
            {
                if (this.UserPathLonSpecial)
                {
                    return (string)this["ProgramPathLonSpecial"];
                }
                else
                {
                    return GetExePathFromRegistry(ApplEnum.LonSpecial);
                }
            }

            set
            {
                this["ProgramPathLonSpecial"] = value;
                this.OnPropertyChanged("ProgramPathLonSpecial");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether UserPathLon600
        /// </summary>
        /// <remarks>
        /// Indicates whether the version has been edit by the user.
        /// </remarks>
        [UserScopedSetting]
        public bool UserPathLon600
        {
            get { return this.ToBool("UserPathLon600"); }
            set { this["UserPathLon600"] = value; }
        }

        /// <summary>
        /// Gets or sets the ProgramPathLon600
        /// </summary>
        [UserScopedSetting]
        public string ProgramPathLon600
        {
            get
            {
                if (this.UserPathLon600)
                {
                    return (string)this["ProgramPathLon600"];
                }
                else
                {
                    return GetExePathFromRegistry(ApplEnum.Lon600);
                }
            }

            set
            {
                this["ProgramPathLon600"] = value;
                this.OnPropertyChanged("ProgramPathLon600");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether UserPathAnlaggning
        /// </summary>
        /// <remarks>
        /// Indicates whether the version has been edit by the user.
        /// </remarks>
        [UserScopedSetting]
        public bool UserPathAnlaggning
        {
            get { return this.ToBool("UserPathAnlaggning"); }
            set { this["UserPathAnlaggning"] = value; }
        }

        /// <summary>
        /// Gets or sets the ProgramPathAnlaggning
        /// </summary>
        [UserScopedSetting]
        public string ProgramPathAnlaggning
        {
            get
            {
                if (this.UserPathAnlaggning)
                {
                    return (string)this["ProgramPathAnlaggning"];
                }
                else
                {
                    return GetExePathFromRegistry(ApplEnum.Anlaggning);
                }
            }

            set
            {
                this["ProgramPathAnlaggning"] = value;
                this.OnPropertyChanged("ProgramPathAnlaggning");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether UserPathBokslut
        /// </summary>
        /// <remarks>
        /// Indicates whether the version has been edit by the user.
        /// </remarks>
        [UserScopedSetting]
        public bool UserPathBokslut
        {
            get { return this.ToBool("UserPathBokslut"); }
            set { this["UserPathBokslut"] = value; }
        }

        /// <summary>
        /// Gets or sets the ProgramPathBokslut
        /// </summary>
        [UserScopedSetting]
        public string ProgramPathBokslut
        {
            get
            {
                if (this.UserPathBokslut)
                {
                    return (string)this["ProgramPathBokslut"];
                }
                else
                {
                    return GetExePathFromRegistry(ApplEnum.Bokslut);
                }
            }

            set
            {
                this["ProgramPathBokslut"] = value;
                this.OnPropertyChanged("ProgramPathBokslut");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether UserPathKoncern
        /// </summary>
        /// <remarks>
        /// Indicates whether the version has been edit by the user.
        /// </remarks>
        [UserScopedSetting]
        public bool UserPathKoncern
        {
            get { return this.ToBool("UserPathKoncern"); }
            set { this["UserPathKoncern"] = value; }
        }

        /// <summary>
        /// Gets or sets the ProgramPathKoncern
        /// </summary>
        [UserScopedSetting]
        public string ProgramPathKoncern
        {
            get
            {
                if (this.UserPathKoncern)
                {
                    return (string)this["ProgramPathKoncern"];
                }
                else
                {
                    return GetExePathFromRegistry(ApplEnum.Koncern);
                }
            }

            set
            {
                this["ProgramPathKoncern"] = value;
                this.OnPropertyChanged("ProgramPathKoncern");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether UserPathAnalys
        /// </summary>
        /// <remarks>
        /// Indicates whether the version has been edit by the user.
        /// </remarks>
        [UserScopedSetting]
        public bool UserPathAnalys
        {
            get { return this.ToBool("UserPathAnalys"); }
            set { this["UserPathAnalys"] = value; }
        }

        /// <summary>
        /// Gets or sets the ProgramPathAnalys
        /// </summary>
        [UserScopedSetting]
        public string ProgramPathAnalys
        {
            get
            {
                if (this.UserPathAnalys)
                {
                    return (string)this["ProgramPathAnalys"];
                }
                else
                {
                    return GetExePathFromRegistry(ApplEnum.Analys);
                }
            }

            set
            {
                this["ProgramPathAnalys"] = value;
                this.OnPropertyChanged("ProgramPathAnalys");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether UserPathRevision
        /// </summary>
        /// <remarks>
        /// Indicates whether the version has been edit by the user.
        /// </remarks>
        [UserScopedSetting]
        public bool UserPathRevision
        {
            get { return this.ToBool("UserPathRevision"); }
            set { this["UserPathRevision"] = value; }
        }

        /// <summary>
        /// Gets or sets the ProgramPathRevision
        /// </summary>
        [UserScopedSetting]
        public string ProgramPathRevision
        {
            get
            {
                if (this.UserPathRevision)
                {
                    return (string)this["ProgramPathRevision"];
                }
                else
                {
                    return GetExePathFromRegistry(ApplEnum.Revision);
                }
            }

            set
            {
                this["ProgramPathRevision"] = value;
                this.OnPropertyChanged("ProgramPathRevision");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether UserPathSkatt
        /// </summary>
        /// <remarks>
        /// Indicates whether the version has been edit by the user.
        /// </remarks>
        [UserScopedSetting]
        public bool UserPathSkatt
        {
            get { return this.ToBool("UserPathSkatt"); }
            set { this["UserPathSkatt"] = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether UserPathSkattLastYear
        /// </summary>
        /// <remarks>
        /// Indicates whether the version has been edit by the user.
        /// </remarks>
        [UserScopedSetting]
        public bool UserPathSkattLastYear
        {
            get { return this.ToBool("UserPathSkattLastYear"); }
            set { this["UserPathSkattLastYear"] = value; }
        }

        /// <summary>
        /// Gets or sets the ProgramPathSkatt
        /// </summary>
        [UserScopedSetting]
        public string ProgramPathSkatt
        {
            get
            {
                if (this.UserPathSkatt)
                {
                    return (string)this["ProgramPathSkatt"];
                }
                else
                {
                    return GetExePathFromRegistry(ApplEnum.Skatt);
                }
            }

            set
            {
                this["ProgramPathSkatt"] = value;
                this.OnPropertyChanged("ProgramPathSkatt");
            }
        }

        /// <summary>
        /// Gets or sets the ProgramPathSkattLastYear
        /// </summary>
        [UserScopedSetting]
        public string ProgramPathSkattLastYear
        {
            get
            {
                if (this.UserPathSkattLastYear)
                {
                    return (string)this["ProgramPathSkattLastYear"];
                }
                else
                {
                    return GetExePathFromRegistry(ApplEnum.SkattLastYear);
                }
            }

            set
            {
                this["ProgramPathSkattLastYear"] = value;
                this.OnPropertyChanged("ProgramPathSkattLastYear");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether UserPathTid
        /// </summary>
        /// <remarks>
        /// Indicates whether the version has been edit by the user.
        /// </remarks>
        [UserScopedSetting]
        public bool UserPathTid
        {
            get { return this.ToBool("UserPathTid"); }
            set { this["UserPathTid"] = value; }
        }

        /// <summary>
        /// Gets or sets the ProgramPathTid
        /// </summary>
        [UserScopedSetting]
        public string ProgramPathTid
        {
            get
            {
                if (this.UserPathTid)
                {
                    return (string)this["ProgramPathTid"];
                }
                else
                {
                    return GetExePathFromRegistry(ApplEnum.Tid);
                }
            }

            set
            {
                this["ProgramPathTid"] = value;
                this.OnPropertyChanged("ProgramPathTid");
            }
        }

        /// <summary>
        /// Gets a value indicating whether UserFileTransferPath
        /// </summary>
        /// <remarks>
        /// Indicates whether the version has been edit by the user.
        /// </remarks>
        public bool UserFileTransferPath 
        { 
            get 
            {
                // Case-insensitive compare against the default folder; equal means the user has
                // not changed it.
                return !this.FileTransferPath.StrEq(this._defaultFileTransferPath);
            }
        }

        /// <summary>
        /// Default transfer folder under the user's Documents, computed once per instance.
        /// </summary>
        private readonly string _defaultFileTransferPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\SPCS\Visma Klient\Filöverföring";
        /// <summary>
        /// Gets or sets the Path for file transfer folder
        /// </summary>
        [UserScopedSetting]
        // Sparas förvald sökväg om ej angiven i inställningarna. Eftersom parametern FileTransferPath används i olika appar. Risk vid ändring av sökväg varje gång programmet startas.
        public string FileTransferPath
        {
            get
            {
                var transPath = (string)this["FileTransferPath"];
                // An unset value reads as the default folder, so callers never receive an empty
                // transfer path.
                if(transPath.IsEmpty())
                {
                    return _defaultFileTransferPath;
                }
                return transPath;
            }
            set
            {
                this["FileTransferPath"] = value;
                this.OnPropertyChanged("FileTransferPath");
                // UserFileTransferPath is derived from this value, so bindings to it are told to
                // refresh too.
                this.OnPropertyChanged("UserFileTransferPath");
            }
        }

        /// <summary>
        /// Gets or sets the Path for alternate transfer media
        /// </summary>
        [UserScopedSetting]
        public string OtherMediaPath
        {
            get { return (string)this["OtherMediaPath"]; }
            set
            {
                this["OtherMediaPath"] = value;
                this.OnPropertyChanged("OtherMediaPath");
            }
        }

        /// <summary>
        /// Gets or sets the customer document get path
        /// </summary>
        [UserScopedSetting]
        public string CustomerDocumentGetFilePath
        {
            get
            {
                return (string)this["CustomerDocumentGetFilePath"];
            }

            set
            {
                this["CustomerDocumentGetFilePath"] = value;
                this.OnPropertyChanged("CustomerDocumentGetFilePath");
            }
        }

        /// <summary>
        /// Parses the specified string as boolean.
        /// </summary>
        private bool ToBool(string setting)
        {
            // An unset setting reads as false instead of failing the unboxing cast.
            return this[setting] != null && (bool)this[setting];
        }
    }
}
