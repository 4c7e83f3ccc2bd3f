// Stand-in for the generated WMI wrapper of root\CIMV2:Win32_Share (ROOT.CIMV2.Win32.Share), over System.Management; see README, stubs/InstallerHost.
using System;
using System.Collections.Generic;
using System.Management;

namespace ROOT.CIMV2
{
    /// <summary>The wrappers of the Win32_ classes, named as the callers write them: Win32.Share.</summary>
    public static class Win32
    {
        public class Share
        {
            private const string CreatedWmiNamespace = "root\\CIMV2";
            private const string CreatedClassName = "Win32_Share";

            private readonly ManagementBaseObject curObj;

            public Share(ManagementBaseObject theObject)
            {
                curObj = theObject;
            }

            /// <summary>The WMI property Path (renamed as generated wrappers do: Path is the wrapper's own object path).</summary>
            public string Path0
            {
                get { return (string)curObj["Path"]; }
            }

            public static List<Share> GetInstances(string condition)
            {
                var result = new List<Share>();
                var query = new SelectQuery(CreatedClassName, condition);
                using (var searcher = new ManagementObjectSearcher(new ManagementScope(CreatedWmiNamespace), query))
                {
                    foreach (ManagementBaseObject obj in searcher.Get())
                    {
                        result.Add(new Share(obj));
                    }
                }
                return result;
            }

            /// <summary>Creates a disk share (type 0). Returns the WMI return value, 0 on success.</summary>
            public static uint Create(string path, string name, string description)
            {
                using (var shareClass = new ManagementClass(new ManagementScope(CreatedWmiNamespace), new ManagementPath(CreatedClassName), null))
                {
                    ManagementBaseObject inParams = shareClass.GetMethodParameters("Create");
                    inParams["Path"] = path;
                    inParams["Name"] = name;
                    inParams["Type"] = 0u;
                    inParams["Description"] = description;
                    ManagementBaseObject outParams = shareClass.InvokeMethod("Create", inParams, null);
                    return Convert.ToUInt32(outParams["ReturnValue"]);
                }
            }

            public uint Delete()
            {
                ManagementBaseObject outParams = ((ManagementObject)curObj).InvokeMethod("Delete", null, null);
                return Convert.ToUInt32(outParams["ReturnValue"]);
            }
        }
    }
}
