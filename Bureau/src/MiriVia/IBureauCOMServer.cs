/*
 * A COM-visible contract, under a fixed interface GUID, for reading and setting customer mission
 * status in a bureau data store. Each method returns its result code as an HRESULT marshaled with
 * UnmanagedType.Error. Data comes back through out parameters, and every call names the data path
 * and customer number first.
 */
using System.Runtime.InteropServices;

namespace MiriVia
{
    /// <summary>
    /// Den stödda gränssnittsversionen.
    /// Innehåller basala funktioner för synkronisering av status.
    /// Gränssnittsversionen är 'frusen', dvs ingen kod på servern är tillåten att ändra
    /// på gränssnittet, enda nya element tillåts (och metoder är enbart element).
    /// </summary>
    [ComVisible(true),
    GuidAttribute("588A7A2A-70B4-41e8-9F00-1E388A32E875")]

    public interface IBureauCOMServer
    {
        #region Befintliga metoder i gränssnittet

        /// <summary>
        /// Late-bound callers dispatch by these DispId values, so existing numbers must not change
        /// or be reused. DispId 1 is not assigned in this interface.
        /// </summary>
        [DispId(2)]
        [return: MarshalAs(UnmanagedType.Error)]
        uint GetStatus(string bureauDataPath, string customerNo, string fiscalYear, string mission, out int status);

        [DispId(3)]
        [return: MarshalAs(UnmanagedType.Error)]
        uint SetStatus(string bureauDataPath, string customerNo, string fiscalYear, string mission, int status, string signature);

        [DispId(4)]
        [return: MarshalAs(UnmanagedType.Error)]
        uint ShowStatusDlg(string bureauDataPath, string customerNo, string fiscalYear, string mission, string signature);

        /// <summary>
        /// Obsolete members keep their slots and DispIds, so the interface layout stays the same
        /// for clients compiled against it.
        /// </summary>
        [System.Obsolete("GetStatus2 stöds inte längre.")]
        [DispId(5)]
        [return: MarshalAs(UnmanagedType.Error)]
        uint GetStatus2(string bureauDataPath, string customerNo, string fiscalYear, string mission, string part, out int status);

        [System.Obsolete("SetStatus2 stöds inte längre.")]
        [DispId(6)]
        [return: MarshalAs(UnmanagedType.Error)]
        uint SetStatus2(string bureauDataPath, string customerNo, string fiscalYear, string mission, string part, int status, string signature);

        [System.Obsolete("GetAktivitetsLista stöds inte längre.")]
        [DispId(7)]
        [return: MarshalAs(UnmanagedType.Error)]
        uint GetAktivitetsLista(string bureauDataPath, string customerNo, string fiscalYear, string mission, out string activities);

        /// <summary>
        /// Returns status as a string in statusInfo, where GetStatus uses an int.
        /// </summary>
        [DispId(8)]
        [return: MarshalAs(UnmanagedType.Error)]
        uint GetStatusEx(string bureauDataPath, string customerNo, string fiscalYear, string mission, out string statusInfo);

        #endregion

        #region Nya metoder i gränssnittet
        [DispId(9)]
        [return: MarshalAs(UnmanagedType.Error)]
        uint CreateParamFile(string bureauDataPath, string customerNo, string mission, string destPath, string signature, out int startParam); 

        /// <summary>
        /// Two int out parameters report availability and read-only state for the named
        /// application.
        /// </summary>
        [DispId(10)]
        [return: MarshalAs(UnmanagedType.Error)]
        uint IsCustomerMissionAvailable(string bureauDataPath, string customerNo, string mission, string applicationName, string signature, out int isAvailable, out int isReadOnly);
        #endregion

    }
}
