using System;
using System.IO;
using System.Reflection;
using Util.DataTypeExtension;

namespace Util.Assembly
{
    /// <summary>
    /// Product, version and file facts of the program that was started (the entry assembly), read
    /// from its assembly attributes.
    /// </summary>
    public static class AssemblyInfo
    {
        private static System.Reflection.Assembly EntryAssembly
        {
            get { return System.Reflection.Assembly.GetEntryAssembly() ?? System.Reflection.Assembly.GetExecutingAssembly(); }
        }

        private static T GetAttribute<T>() where T : Attribute
        {
            return (T)Attribute.GetCustomAttribute(EntryAssembly, typeof(T));
        }

        /// <summary>
        /// The product name (AssemblyProduct), or the assembly name when none is given.
        /// </summary>
        public static string EntryAssemblyProduct
        {
            get
            {
                AssemblyProductAttribute product = GetAttribute<AssemblyProductAttribute>();
                return product != null && !product.Product.IsEmpty() ? product.Product : EntryAssembly.GetName().Name;
            }
        }

        /// <summary>
        /// The full assembly version, e.g. "5.1.0.123".
        /// </summary>
        public static string EntryAssemblyVersion
        {
            get { return EntryAssembly.GetName().Version.ToString(); }
        }

        /// <summary>
        /// The version shown to the user: the informational version when the assembly has one
        /// (which may carry a marker after a space, e.g. "5.1.0 ß" for a beta), else
        /// major.minor.build.
        /// </summary>
        public static string DisplayEntryAssemblyVersion
        {
            get
            {
                AssemblyInformationalVersionAttribute info = GetAttribute<AssemblyInformationalVersionAttribute>();
                if (info != null && !info.InformationalVersion.IsEmpty())
                    return info.InformationalVersion;
                return EntryAssembly.GetName().Version.ToString(3);
            }
        }

        public static void EntryAssemblyVersionMajorMinor(ref int major, ref int minor)
        {
            Version version = EntryAssembly.GetName().Version;
            major = version.Major;
            minor = version.Minor;
        }

        public static string EntryAssemblyLocation
        {
            get { return EntryAssembly.Location; }
        }

        /// <summary>
        /// The date the program file was written, as an ISO date.
        /// </summary>
        public static string EntryAssemblyDateCreated
        {
            get { return File.GetLastWriteTime(EntryAssemblyLocation).ToStringISODate(); }
        }

        public static string AssemblyCopyright
        {
            get
            {
                AssemblyCopyrightAttribute copyright = GetAttribute<AssemblyCopyrightAttribute>();
                return copyright != null ? copyright.Copyright : string.Empty;
            }
        }
    }
}
