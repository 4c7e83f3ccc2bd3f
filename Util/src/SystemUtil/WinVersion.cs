/*
 * Detects the running Windows version, edition and processor architecture through native calls and
 * keeps the results as flags, numbers and strings. The constructor fills every property once. It
 * asks RtlGetVersion for the version record and sorts it by major and minor version, product type
 * and build number into one version flag. It then asks GetProductInfo for the edition and adds
 * bitness text, and reads the display version and update revision from the registry.
 * GetVersionInfo turns those stored properties into one readable string, so it shows only what the
 * constructor found. The static GetPlatform works without an instance and reports only the CPU
 * architecture.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using Util.DataTypeExtension;

namespace Util.SystemUtil
{
    /// <summary>Determines the version, edition and architecture of the running Windows operating system.</summary>
    public class WinVersion
    {
        #region API Declarations

        /// <summary>
        /// Compared with dwPlatformId from RtlGetVersion; only records on this NT platform get a
        /// version flag, edition text, terminal-server check or service pack string.
        /// </summary>
        internal const ushort VER_PLATFORM_WIN32_NT = 2;
        /// <summary>
        /// Values of wProductType; the code tests only for VER_NT_WORKSTATION, so a domain
        /// controller and a server both take the non-workstation (server) branches.
        /// </summary>
        internal const ulong VER_NT_WORKSTATION = 0x0000001;
        internal const ulong VER_NT_DOMAIN_CONTROLLER = 0x0000002;
        internal const ulong VER_NT_SERVER = 0x0000003;
        internal const ulong VER_SUITE_ENTERPRISE = 0x0000002;
        internal const ulong VER_SUITE_DATACENTER = 0x0000080;
        internal const ulong VER_SUITE_PERSONAL = 0x0000200;
        internal const ulong VER_SUITE_BLADE = 0x0000400;
        /// <summary>
        /// Edition codes that GetProductInfo reports, matched by the constructor's switch;
        /// PRODUCT_UNDEFINED is also used when that call fails, which leaves the edition text
        /// empty.
        /// </summary>
        internal const ulong PRODUCT_UNDEFINED = 0x00000000;
        internal const ulong PRODUCT_ULTIMATE = 0x00000001;
        internal const ulong PRODUCT_HOME_BASIC = 0x00000002;
        internal const ulong PRODUCT_HOME_PREMIUM = 0x00000003;
        internal const ulong PRODUCT_ENTERPRISE = 0x00000004;
        internal const ulong PRODUCT_HOME_BASIC_N = 0x00000005;
        internal const ulong PRODUCT_BUSINESS = 0x00000006;
        internal const ulong PRODUCT_STANDARD_SERVER = 0x00000007;
        internal const ulong PRODUCT_DATACENTER_SERVER = 0x00000008;
        internal const ulong PRODUCT_SMALLBUSINESS_SERVER = 0x00000009;
        internal const ulong PRODUCT_ENTERPRISE_SERVER = 0x0000000A;
        internal const ulong PRODUCT_STARTER = 0x0000000B;
        internal const ulong PRODUCT_DATACENTER_SERVER_CORE = 0x0000000C;
        internal const ulong PRODUCT_STANDARD_SERVER_CORE = 0x0000000D;
        internal const ulong PRODUCT_ENTERPRISE_SERVER_CORE = 0x0000000E;
        internal const ulong PRODUCT_ENTERPRISE_SERVER_IA64 = 0x0000000F;
        internal const ulong PRODUCT_BUSINESS_N = 0x00000010;
        internal const ulong PRODUCT_WEB_SERVER = 0x00000011;
        internal const ulong PRODUCT_CLUSTER_SERVER = 0x00000012;
        internal const ulong PRODUCT_HOME_SERVER = 0x00000013;
        internal const ulong PRODUCT_STORAGE_EXPRESS_SERVER = 0x00000014;
        internal const ulong PRODUCT_STORAGE_STANDARD_SERVER = 0x00000015;
        internal const ulong PRODUCT_STORAGE_WORKGROUP_SERVER = 0x00000016;
        internal const ulong PRODUCT_STORAGE_ENTERPRISE_SERVER = 0x00000017;
        internal const ulong PRODUCT_SERVER_FOR_SMALLBUSINESS = 0x00000018;
        internal const ulong PRODUCT_SMALLBUSINESS_SERVER_PREMIUM = 0x00000019;
        internal const ulong PRODUCT_HOME_PREMIUM_N = 0x0000001A;
        internal const ulong PRODUCT_ENTERPRISE_N = 0x0000001B;
        internal const ulong PRODUCT_ULTIMATE_N = 0x0000001C;
        internal const ulong PRODUCT_WEB_SERVER_CORE = 0x0000001D;
        internal const ulong PRODUCT_PROFESSIONAL = 0x00000030;
        internal const ulong PRODUCT_PROFESSIONAL_N = 0x00000031;
        internal const ulong PRODUCT_ENTERPRISE_EVALUATION = 0x00000048;
        internal const ulong PRODUCT_STANDARD_EVALUATION_SERVER = 0x0000004F;
        internal const ulong PRODUCT_DATACENTER_EVALUATION_SERVER = 0x00000050;
        internal const ulong PRODUCT_CORE_N = 0x00000062;
        internal const ulong PRODUCT_CORE_COUNTRYSPECIFIC = 0x00000063;
        internal const ulong PRODUCT_CORE_SINGLELANGUAGE = 0x00000064;
        internal const ulong PRODUCT_CORE = 0x00000065;
        internal const ulong PRODUCT_EDUCATION = 0x00000079;
        internal const ulong PRODUCT_EDUCATION_N = 0x0000007A;
        internal const ulong PRODUCT_ENTERPRISE_S = 0x0000007D;
        internal const ulong PRODUCT_ENTERPRISE_S_N = 0x0000007E;
        internal const ulong PRODUCT_ENTERPRISE_S_EVALUATION = 0x00000081;
        internal const ulong PRODUCT_ENTERPRISE_S_N_EVALUATION = 0x00000082;
        internal const ulong PRODUCT_PRO_WORKSTATION = 0x000000A1;
        internal const ulong PRODUCT_PRO_WORKSTATION_N = 0x000000A2;
        internal const ulong PRODUCT_PRO_FOR_EDUCATION = 0x000000A4;
        internal const ulong PRODUCT_PRO_FOR_EDUCATION_N = 0x000000A5;
        internal const ulong PRODUCT_SERVERRDSH = 0x000000AF;
        internal const ulong PRODUCT_CLOUD = 0x000000B2;
        internal const ulong PRODUCT_CLOUDN = 0x000000B3;
        internal const ulong PRODUCT_IOTENTERPRISE = 0x000000BC;
        internal const ulong PRODUCT_IOTENTERPRISES = 0x000000BF;
        internal const ulong PRODUCT_AZURESTACKHCI_SERVER_CORE = 0x00000196;
        internal const ulong PRODUCT_DATACENTER_SERVER_AZURE_EDITION = 0x00000197;
        internal const ulong PRODUCT_DATACENTER_SERVER_CORE_AZURE_EDITION = 0x00000198;
        internal const ulong PRODUCT_UNLICENSED = 0xABCDABCD;
        /// <summary>
        /// Values of SYSTEM_INFO.wProcessorArchitecture, read both by GetPlatform and by the
        /// constructor's bitness check.
        /// </summary>
        internal const ushort PROCESSOR_ARCHITECTURE_INTEL = 0;
        internal const ushort PROCESSOR_ARCHITECTURE_IA64 = 6;
        internal const ushort PROCESSOR_ARCHITECTURE_AMD64 = 9;
        internal const ushort PROCESSOR_ARCHITECTURE_ARM64 = 12;
        internal const ushort PROCESSOR_ARCHITECTURE_UNKNOWN = 0xFFFF;

        /// <summary>
        /// Sequential layout with the Unicode char set makes CSDVersion a 128-wide-character inline
        /// buffer, so the field order and sizes here must not change or the native call fills the
        /// wrong members.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct OSVERSIONINFOEX
        {
            public uint dwOSVersionInfoSize;
            public uint dwMajorVersion;
            public uint dwMinorVersion;
            public uint dwBuildNumber;
            public uint dwPlatformId;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string CSDVersion;

            public ushort wServicePackMajor;
            public ushort wServicePackMinor;
            public ushort wSuiteMask;
            public byte wProductType;
            public byte wReserved;
        }
        
        /// <summary>
        /// Returns an NTSTATUS code directly, where zero means success; the constructor checks that
        /// value rather than the last-error code.
        /// </summary>
        [DllImport("ntdll", SetLastError=true)]
        private static extern int RtlGetVersion(ref OSVERSIONINFOEX osvi);
        [DllImport("kernel32.dll")]
        static extern void GetNativeSystemInfo(ref SYSTEM_INFO systemInfo);
        /// <summary>
        /// No StructLayout attribute is given, so C# lays the struct out sequentially; the IntPtr
        /// and UIntPtr fields make its size differ between 32-bit and 64-bit processes, which the
        /// native calls expect.
        /// </summary>
        internal struct SYSTEM_INFO
        {
            public ushort wProcessorArchitecture;
            public ushort wReserved;
            public uint dwPageSize;
            public IntPtr lpMinimumApplicationAddress;
            public IntPtr lpMaximumApplicationAddress;
            public UIntPtr dwActiveProcessorMask;
            public uint dwNumberOfProcessors;
            public uint dwProcessorType;
            public uint dwAllocationGranularity;
            public ushort wProcessorLevel;
            public ushort wProcessorRevision;
        };
        [DllImport("kernel32.dll")]
        static extern void GetSystemInfo(ref SYSTEM_INFO systemInfo);
        /// <summary>
        /// Writes the edition code to the out parameter and returns false on failure, in which case
        /// the constructor falls back to PRODUCT_UNDEFINED.
        /// </summary>
        [DllImport("kernel32.dll")]
        static extern bool GetProductInfo(int dwOSMajorVersion, int dwOSMinorVersion, int dwSpMajorVersion, int dwSpMinorVersion, out ulong pdwReturnedProductType);

        /// <summary>
        /// The "platform" the currently running OS was compiled for - ie, what type of hardware it's capable of running
        /// </summary>
        public enum Platform
        {
            /// <summary>
            /// 32-bit x86
            /// </summary>
            X86,

            /// <summary>
            /// x86-64 / EM-64T / "x64" / "AMD64"
            /// </summary>
            X64,

            /// <summary>
            /// The ARM64 CPU architecture
            /// </summary>
            Arm64,
            
            /// <summary>
            /// Some other CPU architecture
            /// </summary>
            Unknown
        }

        /// <summary>
        /// The "platform" the currently running OS was compiled for - ie, what type of hardware it's capable of running
        /// </summary>
        /// <returns>The platform enum item corresponding to the current platform.</returns>
        public static Platform GetPlatform()
        {
            // Zero-initialised, so if neither native call fills it the architecture reads as 0,
            // which the switch below maps to X86.
            SYSTEM_INFO systemInfo = new SYSTEM_INFO();

            // GetNativeSystemInfo exists from version 5.1 on, so older systems fall back to
            // GetSystemInfo; the native call reports the OS architecture even when a 32-bit
            // process runs on a 64-bit system.
            if (Environment.OSVersion.Version.Major > 5 ||
                Environment.OSVersion.Version.Major == 5 && Environment.OSVersion.Version.Minor >= 1)
            {
                WinVersion.GetNativeSystemInfo(ref systemInfo);
            }
            else
            {
                WinVersion.GetSystemInfo(ref systemInfo);
            }

            switch (systemInfo.wProcessorArchitecture)
            {
                // Both 64-bit architecture codes map to X64, so callers cannot tell Itanium from
                // AMD64 through this method.
                case PROCESSOR_ARCHITECTURE_AMD64:
                case PROCESSOR_ARCHITECTURE_IA64:
                    return Platform.X64;
                case PROCESSOR_ARCHITECTURE_INTEL:
                    return Platform.X86;
                case PROCESSOR_ARCHITECTURE_ARM64:
                    return Platform.Arm64;
                default:
                    return Platform.Unknown;
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Default constructor. Should only ever be called once, at application start.
        /// </summary>
        public WinVersion()
        {
            // The size field must hold the struct's marshalled size before RtlGetVersion is
            // called, because the native side uses it to decide which version record layout to
            // fill.
            OSVERSIONINFOEX osVersionInfo = new OSVERSIONINFOEX();

            osVersionInfo.dwOSVersionInfoSize = (uint)Marshal.SizeOf(typeof(OSVERSIONINFOEX));

            // Filled by GetNativeSystemInfo only after RtlGetVersion succeeds; its architecture
            // later sets Is64bit and the bitness text.
            SYSTEM_INFO si = new SYSTEM_INFO();

            // Every property is reset first so that the early return below, taken when
            // RtlGetVersion fails, leaves known defaults; GetVersionInfo then yields "Windows 0.0
            // (Build: 0)".
            IsWinXP = false;
            IsWin2003 = false;
            IsWinVista = false;
            IsWin2008 = false;
            IsWin7 = false;
            IsWin2008R2 = false;
            IsWin8 = false;
            IsWin2012 = false;
            IsWin8p1 = false;
            IsWin2012R2 = false;
            IsWin10 = false;
            IsWin11 = false;
            IsWin2025 = false;
            IsWin2022 = false;
            IsWin2019 = false;
            IsWin2016 = false;
            IsServer = false;
            IsTerminalServer = false;
            Is64bit = false;
            MajorVer = 0;
            MinorVer = 0;
            BuildNo = 0;
            ServicePack = string.Empty;
            DisplayVersion = string.Empty;
            UBR = 0;

            SpecificVersion = string.Empty;
            
            // Any nonzero status aborts detection, leaving all flags false and all numbers zero.
            if (RtlGetVersion(ref osVersionInfo) != 0)
            {
                return;
            }
            
            WinVersion.GetNativeSystemInfo(ref si);
            
            
            if (osVersionInfo.dwPlatformId == VER_PLATFORM_WIN32_NT)
            {
                // Major 10 and major 6 pick a version flag; any other major of 6 or above, or
                // major 10 with a nonzero minor, sets no flag but still gets edition and bitness
                // text.
                if ((osVersionInfo.dwMajorVersion >= 6))
                {
                    if (osVersionInfo.dwMajorVersion == 10)
                    {
                        if(osVersionInfo.dwMinorVersion == 0)
                        {
                            // IsServer is not set by the version branches; only the edition cases
                            // in the switch below set it, so a server build can have a server
                            // version flag while IsServer stays false.
                            if(osVersionInfo.wProductType == VER_NT_WORKSTATION)
                            {
                                // Windows 10 and 11 both use the same NT version, but Windows 11 went to 22000+ build numbers, so use that to disambiguate
                                if (osVersionInfo.dwBuildNumber >= 22000u)
                                {
                                    IsWin11 = true;
                                }
                                else
                                {
                                    IsWin10 = true;
                                }
                            }
                            else
                            {
                                // Thresholds are tested from highest to lowest, so each build
                                // lands in the first range it reaches: build 20348 fails the first
                                // test and sets IsWin2022, 17763 sets IsWin2019, and any lower
                                // build such as 14393 sets IsWin2016.
                                if (osVersionInfo.dwBuildNumber >= 26100u)
                                {
                                    IsWin2025 = true;
                                }
                                else if (osVersionInfo.dwBuildNumber >= 20348u)
                                {
                                    IsWin2022 = true;
                                }
                                else if (osVersionInfo.dwBuildNumber >= 17763u)
                                {
                                    IsWin2019 = true;
                                }
                                else
                                {
                                    IsWin2016 = true;
                                }
                            }
                        }
                    }
                    else if (osVersionInfo.dwMajorVersion == 6)
                    {
                        // Minor versions 0 to 3 each split into a workstation flag and a server
                        // flag by wProductType; other minor versions under major 6 set no flag.
                        if (osVersionInfo.dwMinorVersion == 0)
                        {
                            if (osVersionInfo.wProductType == VER_NT_WORKSTATION)
                            {
                                IsWinVista = true;
                            }
                            else
                            {
                                IsWin2008 = true;
                            }
                        }
                        else if (osVersionInfo.dwMinorVersion == 1)
                        {
                            if (osVersionInfo.wProductType == VER_NT_WORKSTATION)
                            {
                                IsWin7 = true;
                            }
                            else
                            {
                                IsWin2008R2 = true;
                            }
                        }
                        else if (osVersionInfo.dwMinorVersion == 2)
                        {
                            if (osVersionInfo.wProductType == VER_NT_WORKSTATION)
                            {
                                IsWin8 = true;
                            }
                            else
                            {
                                IsWin2012 = true;
                            }
                        }
                        else if (osVersionInfo.dwMinorVersion == 3)
                        {
                            if (osVersionInfo.wProductType == VER_NT_WORKSTATION)
                            {
                                IsWin8p1 = true;
                            }
                            else
                            {
                                IsWin2012R2 = true;
                            }
                        }
                    }

                    ulong productType;

                    // The query always passes version 6.0 with service pack 0, whatever version
                    // was detected above.
                    if (!GetProductInfo(6, 0, 0, 0, out productType))
                    {
                        productType = PRODUCT_UNDEFINED;
                    }

                    // Each known code sets the edition text, and the server editions also set
                    // IsServer; PRODUCT_UNDEFINED leaves the text empty, and an unknown code is
                    // shown in hex, for example 0x20 gives "Edition 0x20".
                    switch(productType)
                    {
                        case PRODUCT_UNDEFINED:
                            break;

                        case PRODUCT_ULTIMATE:
                        case PRODUCT_ULTIMATE_N:
                            SpecificVersion = "Ultimate Edition";
                            break;

                        case PRODUCT_HOME_PREMIUM:
                        case PRODUCT_HOME_PREMIUM_N:
                            SpecificVersion = "Home Premium Edition";
                            break;

                        case PRODUCT_HOME_BASIC:
                        case PRODUCT_HOME_BASIC_N:
                            SpecificVersion = "Home Basic Edition";
                            break;

                        case PRODUCT_ENTERPRISE:
                        case PRODUCT_ENTERPRISE_N:
                            SpecificVersion = "Enterprise Edition";
                            break;

                        case PRODUCT_BUSINESS:
                        case PRODUCT_BUSINESS_N:
                            SpecificVersion = "Business Edition";
                            break;

                        case PRODUCT_STARTER:
                            SpecificVersion = "Starter Edition";
                            break;

                        case PRODUCT_CLUSTER_SERVER:
                            SpecificVersion = "Cluster Server Edition";
                            IsServer = true;
                            break;

                        case PRODUCT_DATACENTER_SERVER:
                            SpecificVersion = "Datacenter Edition";
                            IsServer = true;
                            break;

                        case PRODUCT_DATACENTER_SERVER_CORE:
                            SpecificVersion = "Datacenter Edition (core installation)";
                            IsServer = true;
                            break;

                        case PRODUCT_ENTERPRISE_SERVER:
                            SpecificVersion = "Enterprise Edition";
                            IsServer = true;
                            break;

                        case PRODUCT_ENTERPRISE_SERVER_CORE:
                            SpecificVersion = "Enterprise Edition (core installation)";
                            IsServer = true;
                            break;

                        // This is the only case that sets Is64bit from the edition; the
                        // architecture switch below has no Itanium case and so would not set it.
                        case PRODUCT_ENTERPRISE_SERVER_IA64:
                            SpecificVersion = "Enterprise Edition for Itanium-based Systems";
                            IsServer = true;
                            Is64bit = true;
                            break;

                        case PRODUCT_SMALLBUSINESS_SERVER:
                            SpecificVersion = "Small Business Server";
                            IsServer = true;
                            break;

                        case PRODUCT_SMALLBUSINESS_SERVER_PREMIUM:
                            SpecificVersion = "Small Business Server Premium Edition";
                            IsServer = true;
                            break;

                        case PRODUCT_STANDARD_SERVER:
                            SpecificVersion = "Standard Edition";
                            IsServer = true;
                            break;

                        case PRODUCT_STANDARD_SERVER_CORE:
                            SpecificVersion = "Standard Edition (core installation)";
                            IsServer = true;
                            break;

                        case PRODUCT_WEB_SERVER:
                            SpecificVersion = "Web Server Edition";
                            IsServer = true;
                            break;

                        case PRODUCT_WEB_SERVER_CORE:
                            SpecificVersion = "Web Server Edition (core installation)";
                            IsServer = true;
                            break;

                        case PRODUCT_HOME_SERVER:
                            SpecificVersion = "Home Server";
                            IsServer = true;
                            break;

                        case PRODUCT_PROFESSIONAL:
                        case PRODUCT_PROFESSIONAL_N:
                            SpecificVersion = "Professional Edition";
                            break;

                        case PRODUCT_CORE:
                        case PRODUCT_CORE_N:
                            SpecificVersion = "Home Edition";
                            break;

                        case PRODUCT_CORE_SINGLELANGUAGE:
                            SpecificVersion = "Home Single Language Edition";
                            break;

                        case PRODUCT_CORE_COUNTRYSPECIFIC:
                            SpecificVersion = "Home China Edition";
                            break;

                        case PRODUCT_EDUCATION:
                        case PRODUCT_EDUCATION_N:
                            SpecificVersion = "Education Edition";
                            break;

                        case PRODUCT_PRO_FOR_EDUCATION:
                        case PRODUCT_PRO_FOR_EDUCATION_N:
                            SpecificVersion = "Pro Education Edition";
                            break;

                        case PRODUCT_PRO_WORKSTATION:
                        case PRODUCT_PRO_WORKSTATION_N:
                            SpecificVersion = "Pro for Workstations Edition";
                            break;

                        case PRODUCT_ENTERPRISE_S:
                        case PRODUCT_ENTERPRISE_S_N:
                            SpecificVersion = "Enterprise LTSC Edition";
                            break;

                        case PRODUCT_ENTERPRISE_S_EVALUATION:
                        case PRODUCT_ENTERPRISE_S_N_EVALUATION:
                            SpecificVersion = "Enterprise LTSC Edition (evaluation)";
                            break;

                        case PRODUCT_ENTERPRISE_EVALUATION:
                            SpecificVersion = "Enterprise Edition (evaluation installation)";
                            break;

                        case PRODUCT_IOTENTERPRISE:
                            SpecificVersion = "IoT Enterprise Edition";
                            break;

                        case PRODUCT_IOTENTERPRISES:
                            SpecificVersion = "IoT Enterprise LTSC Edition";
                            break;

                        case PRODUCT_CLOUD:
                        case PRODUCT_CLOUDN:
                            SpecificVersion = "SE Edition";
                            break;

                        case PRODUCT_SERVERRDSH:
                            SpecificVersion = "Enterprise multi-session Edition";
                            IsServer = true;
                            break;

                        case PRODUCT_STANDARD_EVALUATION_SERVER:
                            SpecificVersion = "Standard Edition (evaluation installation)";
                            IsServer = true;
                            break;

                        case PRODUCT_DATACENTER_EVALUATION_SERVER:
                            SpecificVersion = "Datacenter Edition (evaluation installation)";
                            IsServer = true;
                            break;

                        case PRODUCT_DATACENTER_SERVER_AZURE_EDITION:
                            SpecificVersion = "Datacenter: Azure Edition";
                            IsServer = true;
                            break;

                        case PRODUCT_DATACENTER_SERVER_CORE_AZURE_EDITION:
                            SpecificVersion = "Datacenter: Azure Edition (core)";
                            IsServer = true;
                            break;

                        case PRODUCT_AZURESTACKHCI_SERVER_CORE:
                            SpecificVersion = "Azure Stack HCI (core installation)";
                            IsServer = true;
                            break;

                        case PRODUCT_UNLICENSED:
                            SpecificVersion = "Unlicensed";
                            break;

                        default:
                            SpecificVersion = $"Edition 0x{productType:X}";
                            break;
                    }
                    string arch = string.Empty;
                    // AMD64 and ARM64 set Is64bit and add "64-bit ", Intel adds "32-bit ", and any
                    // other architecture adds nothing and leaves Is64bit unchanged.
                    switch (si.wProcessorArchitecture)
                    {
                        case PROCESSOR_ARCHITECTURE_AMD64:
                        case PROCESSOR_ARCHITECTURE_ARM64:
                            arch = "64-bit ";
                            Is64bit = true;
                            break;
                        case PROCESSOR_ARCHITECTURE_INTEL:
                            arch = "32-bit ";
                            break;
                        default:
                            break;
                    }
                    // The separator is added only when edition text exists: "Professional Edition"
                    // becomes "Professional Edition, 64-bit ", while an empty edition becomes just
                    // "64-bit ".
                    if (!arch.IsEmpty())
                    {
                        if (!SpecificVersion.IsEmpty())
                        {
                            SpecificVersion += ", ";
                        }
                        SpecificVersion += arch;
                    }
                }
                else if(osVersionInfo.dwMajorVersion == 5)
                {
                    // Version 5.2 covers both server and 64-bit workstation systems; it is treated
                    // as XP only when the SM_SERVERR2 metric is zero, the product type is
                    // workstation and the architecture is AMD64, and as 2003 otherwise.
                    if(osVersionInfo.dwMinorVersion == 2)
                    {
                        if (SystemMetrics.GetSystemMetrics(SystemMetrics.SystemMetric.SM_SERVERR2) == 0 &&
                            osVersionInfo.wProductType == VER_NT_WORKSTATION &&
                            si.wProcessorArchitecture == PROCESSOR_ARCHITECTURE_AMD64)
                        {
                            IsWinXP = true;
                            Is64bit = true;
                        }
                        else
                        {
                            IsWin2003 = true;
                        }
                    }
                    else if(osVersionInfo.dwMinorVersion == 1)
                    {
                        IsWinXP = true;
                    }
                }

                // Set for every NT-platform record, older versions included, whenever the
                // SM_REMOTESESSION metric is positive.
                IsTerminalServer = SystemMetrics.GetSystemMetrics(SystemMetrics.SystemMetric.SM_REMOTESESSION) > 0;

                // Copies the CSD version string only if nothing has set ServicePack yet, so an
                // earlier value would not be overwritten.
                if(ServicePack.IsEmpty())
                {
                    ServicePack = osVersionInfo.CSDVersion;
                }
            }

            // The version numbers are stored whatever the platform ID, so a non-NT record still
            // reports its numbers with no version flag.
            MajorVer = osVersionInfo.dwMajorVersion;
            MinorVer = osVersionInfo.dwMinorVersion;
            // Only the low 16 bits of the build are kept; a build such as 22631 is below 65536 and
            // passes through unchanged.
            BuildNo = osVersionInfo.dwBuildNumber & 0xFFFF;

            try
            {
                // The 64-bit registry view is opened explicitly so a 32-bit process reads the same
                // CurrentVersion key as a 64-bit one instead of a redirected copy.
                using (RegistryKey regKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                using (RegistryKey subKey = regKey.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion"))
                {
                    if(subKey != null)
                    {
                        // A missing or non-string DisplayVersion falls back to ReleaseId, and to
                        // an empty string if both are missing.
                        DisplayVersion = subKey.GetValue("DisplayVersion") as string ?? string.Empty;
                        if(DisplayVersion.IsEmpty())
                        {
                            DisplayVersion = subKey.GetValue("ReleaseId") as string ?? string.Empty;
                        }
                        object value = subKey.GetValue("UBR");
                        // UBR is copied only when the registry returns it as an int, which is how
                        // a DWORD value comes back; any other type leaves UBR at zero.
                        if(value is int)
                        {
                            UBR = (ulong)(int)value;
                        }
                    }
                }
            }
            catch(Exception)
            {
                // And prevent this failure from masking earlier results!
            }
        }
        #endregion

        #region External fields

        /// <summary>Returns TRUE if the current OS is Windows XP</summary>
        public bool IsWinXP { get; internal set; }

        /// <summary>Returns TRUE if the current OS is Windows 2003</summary>
        public bool IsWin2003 { get; internal set; }

        /// <summary>Returns TRUE if the current OS is Windows Vista</summary>
        public bool IsWinVista { get; internal set; }

        /// <summary>Returns TRUE if the current OS is Windows 2008</summary>
        public bool IsWin2008 { get; internal set; }

        /// <summary>Returns TRUE if the current OS is Windows 7</summary>
        public bool IsWin7 { get; internal set; }

        /// <summary>Returns TRUE if the current OS is Windows 2008R2</summary>
        public bool IsWin2008R2 { get; internal set; }

        /// <summary>Returns TRUE if the current OS is Windows 8</summary>
        public bool IsWin8 { get; internal set; }

        /// <summary>Returns TRUE if the current OS is Windows Server 2012</summary>
        public bool IsWin2012 { get; internal set; }

        /// <summary>Returns TRUE if the current OS is Windows 8.1</summary>
        public bool IsWin8p1 { get; internal set; }

        /// <summary>Returns TRUE if the current OS is Windows 2012R2</summary>
        public bool IsWin2012R2 { get; internal set; }

        /// <summary>Returns TRUE if the current OS is Windows 10</summary>
        /// <remarks>Will return False for Windows 11</remarks>
        public bool IsWin10 { get; internal set; }
        
        /// <summary>Returns TRUE if the current OS is Windows 11</summary>
        public bool IsWin11 { get; internal set; }

        /// <summary>Returns TRUE if the current OS is Windows Server 2025</summary>
        public bool IsWin2025 { get; internal set; }
        
        /// <summary>Returns TRUE if the current OS is Windows Server 2022</summary>
        public bool IsWin2022 { get; internal set; }
        
        /// <summary>Returns TRUE if the current OS is Windows Server 2019</summary>
        public bool IsWin2019 { get; internal set; }

        /// <summary>Returns TRUE if the current OS is Windows Server 2016</summary>
        public bool IsWin2016 { get; internal set; }
        
        /// <summary>For all cases in which we declare the current OS to be a server edition, this
        /// flag is true.</summary>
        public bool IsServer { get; internal set; }

        /// <summary>Returns TRUE if the current session is a remote (Terminal Server) session.</summary>
        public bool IsTerminalServer { get; internal set; }

        /// <summary>Returns true if the current OS is 64-bit.</summary>
        public bool Is64bit { get; internal set; }

        /// <summary>Returns the major version for the current OS.</summary>
        public ulong MajorVer { get; internal set; }

        /// <summary>Returns the minor version for the current OS.</summary>
        public ulong MinorVer { get; internal set; }

        /// <summary>Returns the build no for the current OS.</summary>
        public ulong BuildNo { get; internal set; }

        /// <summary>Returns the UBR value (additional version info like build 26100.4061)</summary>
        public ulong UBR { get; internal set; }

        /// <summary>Returns the display version for the current OS.</summary>
        public string DisplayVersion { get; internal set; }
        
        /// <summary>Returns the service pack and unique version info for the current OS.</summary>
        public string ServicePack { get; internal set; }

        
        /// <summary>
        /// Whether the current version is from Windows XP or Server 2003.  Essentially this is a test to see whether
        /// we should then query for things which are only supported on Vista and later
        /// </summary>
        /// <returns><c>true</c> if the current instance represents Windows Vista or newer</returns>
        public bool IsWinVistaOrLater()
        {
            // True also when detection failed or found no known version, because then neither the
            // XP flag nor the 2003 flag is set.
            return (IsWinXP == false && IsWin2003 == false);
        }

        /// <summary>
        /// Built only by the constructor on the version-6-and-later path, as edition text with
        /// optional bitness and a trailing space, and read only by GetVersionInfo.
        /// </summary>
        private string SpecificVersion { get; set; }
        #endregion

        #region External functions

        /// <summary>Returns a pretty display version of the OS version based on the available info.</summary>
        /// <returns>A string containing the OS version.</returns>
        public string GetVersionInfo()
        {
            string result;
            // The first true flag wins; the constructor sets at most one version flag, so the
            // order matters only if other code in the assembly sets flags through the internal
            // setters.
            if (IsWinXP)
            {
                result = "Windows XP ";
            }
            else if (IsWin2003)
            {
                result = "Windows Server 2003 ";
            }
            else if (IsWinVista)
            {
                result = "Windows Vista ";
            }
            else if (IsWin2008)
            {
                result = "Windows Server 2008 ";
            }
            else if(IsWin7)
            {
                result = "Windows 7 ";
            }
            else if (IsWin2008R2)
            {
                result = "Windows Server 2008 R2 ";
            }
            else if (IsWin8)
            {
                result = "Windows 8 ";
            }
            else if(IsWin2012)
            {
                result = "Windows Server 2012 ";
            }
            else if(IsWin8p1)
            {
                result = "Windows 8.1 ";
            }
            else if(IsWin2012R2)
            {
                result = "Windows Server 2012 R2 ";
            }
            else if(IsWin10)
            {
                result = "Windows 10 ";
            }
            else if(IsWin2016)
            {
                result = "Windows Server 2016 ";
            }
            else if(IsWin11)
            {
                result = "Windows 11 ";
            }
            else if (IsWin2019)
            {
                result = "Windows Server 2019 ";
            }
            else if (IsWin2022)
            {
                result = "Windows Server 2022 ";
            }
            else if (IsWin2025)
            {
                result = "Windows Server 2025 ";
            }
            else
            {
                // Used when no flag is set, for example major 10 with a nonzero minor, or 0.0
                // after a failed RtlGetVersion.
                result = $"Windows {MajorVer}.{MinorVer} ";
            }
            // Each base name ends in a space and SpecificVersion ends in one when bitness was
            // added, so the parts join without extra separators.
            result += SpecificVersion;
            result += "(Build: ";
            result += BuildNo;
            // A zero UBR is left out, so the build reads "26100" alone or "26100.4061" when the
            // registry supplied a revision.
            if(UBR != 0)
            {
                result += "." + UBR;
            }
            if (!DisplayVersion.IsEmpty())
            {
                result += ", " + DisplayVersion;
            }
            // ServicePack is appended after the display version, inside the same parentheses, each
            // part preceded by a comma.
            if(!ServicePack.IsEmpty())
            {
                result += ", ";
                result += ServicePack;
            }
            
            result += ")";

            return result;
        }
        #endregion
    }
}
