// Stand-in for Office's side of a COM add-in (Microsoft.Office.Core.COMAddIn): see README, stubs/Office.
// Office reaches an add-in's IDTExtensibility2 methods late bound (by DispId); here they are found by name.
using System;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Core
{
    public class COMAddIn
    {
        private readonly object application;
        private readonly Type addInType;
        private Array custom = new object[0];

        /// <summary>An add-in of the given class, registered with the host application.</summary>
        public COMAddIn(object application, Type addInType)
        {
            this.application = application;
            this.addInType = addInType;
            var progId = (ProgIdAttribute)Attribute.GetCustomAttribute(addInType, typeof(ProgIdAttribute));
            ProgId = progId != null ? progId.Value : addInType.FullName;
        }

        public string ProgId { get; private set; }

        /// <summary>The add-in object while it is connected, else null.</summary>
        public object Object { get; private set; }

        /// <summary>
        /// Setting true loads the add-in after the host's start (ext_cm_AfterStartup); setting false
        /// unloads it as a user does (ext_dm_UserClosed).
        /// </summary>
        public bool Connect
        {
            get { return Object != null; }
            set
            {
                if (value && Object == null)
                {
                    Object = Activator.CreateInstance(addInType);
                    Call("OnConnection", application, Mode("OnConnection", 1, "ext_cm_AfterStartup"), Object, null);
                }
                else if (!value && Object != null)
                {
                    Call("OnDisconnection", Mode("OnDisconnection", 0, "ext_dm_UserClosed"), null);
                    Object = null;
                }
            }
        }

        /// <summary>What the host does at its start: OnConnection (ext_cm_Startup), then OnStartupComplete.</summary>
        public void Startup()
        {
            Object = Activator.CreateInstance(addInType);
            Call("OnConnection", application, Mode("OnConnection", 1, "ext_cm_Startup"), Object, null);
            Call("OnStartupComplete", (object)null);
        }

        /// <summary>What the host does when it closes: OnBeginShutdown, then OnDisconnection (ext_dm_HostShutdown).</summary>
        public void Shutdown()
        {
            Call("OnBeginShutdown", (object)null);
            Call("OnDisconnection", Mode("OnDisconnection", 0, "ext_dm_HostShutdown"), null);
            Object = null;
        }

        private object Mode(string method, int parameter, string name)
        {
            Type type = addInType.GetMethod(method).GetParameters()[parameter].ParameterType;
            return Enum.Parse(type, name);
        }

        /// <summary>Calls a method whose last parameter is "ref Array custom".</summary>
        private void Call(string method, params object[] args)
        {
            args[args.Length - 1] = custom;
            try
            {
                addInType.GetMethod(method).Invoke(Object, args);
            }
            catch (TargetInvocationException ex)
            {
                throw ex.InnerException;
            }
            custom = (Array)args[args.Length - 1];
        }
    }
}
