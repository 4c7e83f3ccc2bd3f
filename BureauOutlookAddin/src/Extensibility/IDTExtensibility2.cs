/*
 * Declares the IDTExtensibility2 COM interface and its connect and disconnect mode enums locally.
 * Their GUIDs and TypeIdentifier attributes let the runtime treat them as the same COM types the
 * host uses. Connect implements this interface, and the host calls its methods by DispId.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Extensibility
{
    [ComVisible(true), TypeIdentifier("ac0714f2-3d04-11d1-ae7d-00a0c90f26f4", "Extensibility.ext_DisconnectMode"), Guid("289E9AF2-4973-11D1-AE81-00A0C90F26F4")]
    public enum ext_DisconnectMode
    {
        ext_dm_HostShutdown,
        ext_dm_UserClosed,
        ext_dm_UISetupComplete,
        ext_dm_SolutionClosed,
    }

    
    [ComVisible(true), Guid("B65AD801-ABAF-11D0-BB8B-00A0C90F2744"), TypeIdentifier, ComImport]
    public interface IDTExtensibility2
    {
        /// <summary>
        /// The DispId values fix how the host reaches each method, so they must stay as declared.
        /// </summary>
        [DispId(1)]
        void OnConnection(
            [In, MarshalAs(UnmanagedType.IDispatch)] object Application,
            [In] ext_ConnectMode ConnectMode,
            [In, MarshalAs(UnmanagedType.IDispatch)] object AddInInst,
            [In] ref Array custom);

        [DispId(2)]
        void OnDisconnection(
            [In] ext_DisconnectMode RemoveMode,
            [In] ref Array custom);

        [DispId(3)]
        void OnAddInsUpdate(
            [In] ref Array custom);

        [DispId(4)]
        void OnStartupComplete(
            [In] ref Array custom);

        [DispId(5)]
        void OnBeginShutdown(
            [In] ref Array custom);
    }

    /// <summary>
    /// The values come from member order, starting at 0 (ext_cm_AfterStartup = 0, ext_cm_Startup =
    /// 1). Reordering the members would change what Connect.OnConnection compares against.
    /// </summary>
    [ComVisible(true), TypeIdentifier("ac0714f2-3d04-11d1-ae7d-00a0c90f26f4", "Extensibility.ext_ConnectMode"), Guid("289E9AF1-4973-11D1-AE81-00A0C90F26F4")]
    public enum ext_ConnectMode
    {
        ext_cm_AfterStartup,
        ext_cm_Startup,
        ext_cm_External,
        ext_cm_CommandLine,
        ext_cm_Solution,
        ext_cm_UISetup,
    }
}
