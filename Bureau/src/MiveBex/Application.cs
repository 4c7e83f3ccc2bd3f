/*
 * Exposes a COM-visible class whose every IBureauCOMServer method returns the same failure
 * HRESULT, 0x80004004; the set high bit marks failure under COM conventions. Out parameters are
 * still assigned, so callers get defined values: -1 for status, empty strings for text, and zero
 * for flags and the start parameter. No state is kept and no argument is read, so the methods can
 * be called in any order.
 */
using System.Runtime.InteropServices;
using System.ServiceModel;
using MiriVia;

namespace MiveBex
{
  #region Arv
  /// <summary>
  /// Innehåller gränssnittet mot BureauSystem UppdragsHanterare.
  /// </summary>
  [GuidAttribute("B6E6DC50-570E-11d4-93E6-00A0C9295ECE")]
  [ComVisible(true)]
  [ClassInterface(ClassInterfaceType.None)]
  public class Application : IBureauCOMServer
  {
    public uint GetStatus(string bureauDataPath, string customerNo, string fiscalYear, string mission, out int status)
    {
      // C# requires every out parameter to be assigned before returning, even when the call
      // reports failure.
      status = -1;
      return 0x80004004;
    }

    public uint SetStatus(string bureauDataPath, string customerNo, string fiscalYear, string mission, int status, string signature)
    {
      return 0x80004004;
    }

    public uint ShowStatusDlg(string bureauDataPath, string customerNo, string fiscalYear, string mission, string signature)
    {
      return 0x80004004;
    }

    public uint GetStatus2(string bureauDataPath, string customerNo, string fiscalYear, string mission, string part, out int status)
    {
      status = -1;
      return 0x80004004;
    }

    public uint SetStatus2(string bureauDataPath, string customerNo, string fiscalYear, string mission, string part, int status, string signature)
    {
      return 0x80004004;
    }

    public uint GetAktivitetsLista(string bureauDataPath, string customerNo, string fiscalYear, string mission, out string activities)
    {
      // An empty string rather than null gives callers a non-null value even on failure.
      activities = string.Empty;
      return 0x80004004;
    }

    public uint GetStatusEx(string bureauDataPath, string customerNo, string fiscalYear, string mission, out string statusInfo)
    {
      statusInfo = string.Empty;
      return 0x80004004;
    }

    public uint CreateParamFile(string bureauDataPath, string customerNo, string mission, string destPath, string signature, out int startParam)
    {
      startParam = 0;
      return 0x80004004;
    }

    public uint IsCustomerMissionAvailable(string bureauDataPath, string customerNo, string mission, string applicationName, string signature, out int isAvailable, out int isReadOnly)
    {
      // Both flags report zero alongside the failure code.
      isAvailable = 0;
      isReadOnly = 0;
      return 0x80004004;
    }
  }
}
#endregion
