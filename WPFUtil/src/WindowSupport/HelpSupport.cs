/*
 * Shows online help and the support page by opening URLs built by delegates that Init stores, so
 * Init must run before ShowHelp or SerchHelp, which otherwise only report an error.
 * Context-sensitive help turns a control into a help ID. The control's logical-tree path is
 * adjusted by the enclosing dialog or main user control, hashed with CRC-32 into a non-negative
 * number, and may then be replaced by that same container. The URL opens through Process.Start
 * when the connection check passes; if it does not, or opening fails, an information message is
 * shown instead.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace WPFUtil.WindowSupport
{
  /// <summary>
  /// Ansvarar för All onlinehjälp
  /// </summary>
  public class HelpSupport
  {
    #region Init

    /// <summary>
    /// Stores the URL builders and the connection check in static properties shared by every help
    /// call. The offline help path is the entry assembly's path with its last four characters
    /// replaced, so Prog.exe becomes Prog.chm.
    /// </summary>
    public static void Init(Func<int, string> buildHelpUrlMethod, 
                            Func<string, string> buildHelpSearchUrl, 
                            Func<string> buildHelpSupportUrl, 
                            Func<bool> isConnected)
    {
      BuildHelpUrlMethod   = buildHelpUrlMethod;
      BuildHelpSearchUrl   = buildHelpSearchUrl;
      BuildHelpSupportUrl  = buildHelpSupportUrl;

      OfflineHelpFile      = Assembly.GetEntryAssembly().Location;
      OfflineHelpFile      = OfflineHelpFile.Remove(OfflineHelpFile.Length - 4) + ".chm";
      IsConnected          = isConnected;
    }

    private static Func<int, string> BuildHelpUrlMethod { get; set; }
    private static Func<string, string> BuildHelpSearchUrl { get; set; }
    private static Func<string> BuildHelpSupportUrl { get; set; }
    private static string OfflineHelpFile { get; set; }
    private static Func<bool> IsConnected { get; set; }
    #endregion

    #region HandleVersionNews

    public static void HandleVersionNews()
    {
      ShowHelp(106311, false);
    }

    #endregion

    #region ViewSupportPage

    /// <summary>
    /// An empty search text makes SerchHelp open the support page URL rather than a search URL.
    /// </summary>
    public static void ViewSupportPage()
    {
      SerchHelp(String.Empty);
    }

    #endregion

    #region SerchHelp
    /// <summary>
    /// Make a search in Support chat on specified string
    /// </summary>
    /// <param name="searchString">String to search for</param>
    public static void SerchHelp(string searchString)
    {
      // Stays false when offline, when the chosen builder returns null or empty, or when opening
      // the URL fails, and the information message is then shown. Text of only white space also
      // leads to the support page.
      var supportShown = false;
      if (BuildHelpSupportUrl == null || BuildHelpSearchUrl == null)
      {
        Message.Message.Error("Hjälpsystemet är inte initierat.");
        return;
      }
      if (IsConnected())
      {
        string url;

        if (String.IsNullOrWhiteSpace(searchString))
        {
          url = BuildHelpSupportUrl();
        }
        else
        {
          url = BuildHelpSearchUrl(searchString);
        }

        if (!String.IsNullOrEmpty(url))
        {
          supportShown = GotoUrl(url);
        }
      }

      if (!supportShown)
      {
        Message.Message.Info("Ralverel Support kan inte visas. Det kan bero på att du inte har någon internetuppkoppling.");
      }
    }

    #endregion

    #region Help show methods

    public delegate void ShowHelpDelegate(object sender);

    public static ShowHelpDelegate ShowHelpMethodDelegate { get; set; }

    public static ShowHelpDelegate ShowHelpDialogMethodDelegate { get; set; }

    /// <summary>
    /// The main window, or any window that is not a Dialog, uses ShowHelpMethodDelegate, and other
    /// dialogs use ShowHelpDialogMethodDelegate; an unset delegate makes the call do nothing.
    /// </summary>
    public static void ShowHelpForActiveWindowOrMuc(object sender)
    {
      Window activeWindow = WindowSupport.GetActiveWindow();

      if (activeWindow.Equals(Application.Current.MainWindow) || !(activeWindow is Dialog.Dialog))
      {
        if (ShowHelpMethodDelegate != null)
          ShowHelpMethodDelegate(sender);
      }
      else
      {
        if (ShowHelpDialogMethodDelegate != null)
          ShowHelpDialogMethodDelegate(sender);
      }
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// A sender that is not a Control yields help ID 0.
    /// </summary>
    public static void HandleContextSensitiveHelp(object aSender, bool bForceLocalHelp)
    {
      int helpId;
      GetHelpIdFromControl(aSender as Control, out helpId);
      ShowHelp(helpId, bForceLocalHelp);
    }

    /// <summary>
    /// Goto Url
    /// </summary>
    /// <param name="url"></param>
    private static bool GotoUrl(string url)
    {
      // Process.Start hands the URL to the shell, and the method returns true only when that
      // raises no exception. A Win32Exception shows its message only for one specific error code
      // and otherwise fails silently; any other exception shows its message.
      try
      {
        Process.Start(url);
      }
      catch (Win32Exception winEx)
      {
        if (winEx.ErrorCode == -2147467259)
        {
          Message.Message.Error(winEx.Message);
        }
        return false;
      }
      catch (Exception ex)
      {
        Message.Message.Error(ex.Message);
        return false;
      }

      return true;
    }

    /// <summary>
    /// Show help
    /// </summary>
    public static void ShowHelp(int helpId, bool bForceLocalHelp)
    {
      if (BuildHelpUrlMethod == null)
      {
        Message.Message.Error("Hjälpsystemet är inte initierat.");
        return;
      }
      // try to use internet based help first
      bool streamingFileFound = false;
      // With bForceLocalHelp set, or when not connected, no URL is tried and the information
      // message is shown.
      if (!bForceLocalHelp && IsConnected())
      {
        string helpFileUrl = BuildHelpUrlMethod(helpId);

        if (!string.IsNullOrEmpty(helpFileUrl))
        {
          streamingFileFound = GotoUrl(helpFileUrl);
        }
      }

      if (!streamingFileFound)
      {
        Message.Message.Info("Hjälpen kan inte visas. Det kan bero på att du inte har någon internetuppkoppling."); 
      }
    }
    #endregion

    #region Private Methods

    /// <summary>
    /// Adds the help ID as a URL fragment unless it is empty, so ("help.htm", "42") gives
    /// "help.htm#42".
    /// </summary>
    public static String GetHelpFileUrl(String location, String helpId)
    {
      string url = location;
      if (!helpId.Equals(string.Empty))
      {
        url += "#" + helpId;
      }
      return url;
    }

    /// <summary>
    /// A null control gives ID 0. Holding the Scroll Lock key down while help is requested shows
    /// the computed ID and path in a message.
    /// </summary>
    public static void GetHelpIdFromControl(Control control, out int helpId)
    {
      helpId = 0;
      if (control == null)
      {
        return;
      }
      string helpPath;
      GetHelpIdFromControl(control, out helpPath, out helpId);

      if (Keyboard.IsKeyDown(Key.Scroll))
      {
        Message.Message.Info("Help id: " + helpId.ToString() + "\nhelpPath: " + helpPath); 
        
      }
    }

    /// <summary>
    /// Removes every "IDH_" occurrence, maps six fixed paths to fixed IDs, and otherwise folds the
    /// CRC-32 value into 0 to 2,000,000,000. The loop repeats because negating int.MinValue
    /// overflows back to itself: -2147483648 stays negative, the modulo gives -147483648, and the
    /// next pass negates it to 147483648. A value such as 2100000000 becomes 100000000.
    /// </summary>
    public static int MakeHash(string value)
    {
      value = value.Replace("IDH_", "");
      switch (value)
      {
        case "CustomerMuc_CustomerFormSuc_Address":
          return 123641286;
        case "CustomerMuc_CustomerFormSuc_Address2":
          return 118624511;
        case "CustomerMuc_CustomerFormSuc_VisitingAddress":
          return 120331407;
        case "CustomerMuc_CustomerFormSuc_ZipCode":
          return 118944570;
        case "CustomerMuc_CustomerFormSuc_City":
          return 119705312;
        case "CustomerMuc_CustomerFormSuc_Country":
          return 119963185;
      }

      int val = CalcHash(value, 2000000000);
      while (val < 0 || val > 2000000000)
      {
        if (val < 0)
          val = -val;     
        val %= 2000000000;
      }

      return val;
    }

    public static void GetHelpIdFromControl(FrameworkElement control, out string helpPath, out int helpId)
    {
      GetHelpIdFromControl(null, control, out helpPath, out helpId);
    }

    /// <summary>
    /// The path comes from the control's logical tree, relative to container when one is given. A
    /// Dialog, whether the control itself or a visual ancestor, takes precedence over a main user
    /// control, both for rewriting the path and for adjusting the hashed ID. A null control gives
    /// an empty path and -1.
    /// </summary>
    public static void GetHelpIdFromControl(ContentControl container, FrameworkElement control, out string helpPath, out int helpId)
    {
      helpPath = string.Empty;
      helpId = -1;

      if (control == null)
      {
        return;
      }

      if (container == null)
      {
        helpPath = control.GetLogicalTreePath();
      }
      else
      {
        helpPath = container.GetLogicalTreePath(control);
      }

      Dialog.Dialog dialog = null;
      if (control is Dialog.Dialog)
      {
        dialog = control as Dialog.Dialog;
      }
      else
      {
        dialog = control.FindVisualParent<Dialog.Dialog>();
      }

      MucSupport.MainUserControlBase muc = null;
      if (control is MucSupport.MainUserControlBase)
      {
        muc = control as MucSupport.MainUserControlBase;
      }
      else
      {
        muc = control.FindVisualParent<MucSupport.MainUserControlBase>();
      }

      if (dialog != null)
      {
        helpPath = dialog.GetHelpPath(helpPath);
      }
      else if (muc != null)
      {
        helpPath = muc.GetHelpPath(helpPath);
      }

      helpId = MakeHash(helpPath);
      if (dialog != null)
      {
        helpId = dialog.GetHelpId(helpId);
      }
      else if (muc != null)
      {
        helpId = muc.GetHelpId(helpId);
      }
    }

    /// <summary>
    /// Casting the checksum to int can give a negative number, which MakeHash folds back into
    /// range.
    /// </summary>
    private static int CalcHash(string subPath, int mod)
    {
      ElnoVio.Security.Crc32 x = new ElnoVio.Security.Crc32();
      return (int) x.ComputeChecksum(subPath);
    }

    /// <summary>
    /// Returns the Name and sets nameShouldHaveValue for the listed input and container types and
    /// for RadioButton; any other element gives null and false.
    /// </summary>
    public static string GetHelpControlName(FrameworkElement fwe, out bool nameShouldHaveValue)
    {
      string name = null;
      nameShouldHaveValue = false;
      if (fwe is TextBox || 
          fwe is CheckBox || 
          fwe is Button || 
          fwe is Expander ||
          fwe is ListBox || 
          fwe is ComboBox || 
          fwe is PasswordBox || 
          fwe is TabItem || 
          fwe is GroupBox ||
          fwe is System.Windows.Controls.DataGrid ||
          fwe is DatePicker )
      {
        nameShouldHaveValue = true;
        name = fwe.Name;
      }
      else if (fwe is RadioButton)
      {
        nameShouldHaveValue = true;
        name = (fwe as RadioButton).Name;
      }
      return name;
    }

    public static void AddFieldHelpToControls(ContentControl mainControl)
    {
    }

    public static void HelpSupport_TabItemIsSelected(ContentControl container, TabItem tabItem)
    {
    }

    public static void GenerateHelpIdHashTable()
    {
    }
    #endregion
  }
}
