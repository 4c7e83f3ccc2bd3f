/*
 * Runs the main window's startup once it has loaded. It validates the start options and the server
 * and local data directories, and may offer to install a newer build from the workplace install
 * path. It then binds every menu command to its execute and can-execute handlers and prepares the
 * database definition, session data, help and modules. Finally it logs the user in and checks that
 * the data directory matches the database. The startup window's text is updated step by step
 * throughout. Any failure closes the window after setting App.IsDuringForcedShutdown, so the close
 * path can tell a forced shutdown from a normal exit.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.ComponentModel;
using System.Diagnostics;
using Util.SystemUtil;
using WPFUtil.Command;
using WPFUtil.CommonDialogs;
using WPFUtil.Events;
using WPFUtil.Message;
using WPFUtil.WindowSupport;
using System.IO;
using Util.Assembly;
using BureauServer;
using BureauServer.Database;
using Util.DataTypeExtension;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Controls.Primitives;
using System.Windows.Input.StylusPlugIns;
using Bureau.UserControls;
using System.Configuration;
using System.Security.Principal;
using Bureau.GetStartedWizard;
using Util;


namespace Bureau
{
  /// <summary>
  /// Interaction logic for ApplicationMainWindow.xaml
  /// </summary>
  public partial class ApplicationMainWindow : Window, INotifyPropertyChanged
  {
    #region Event handlers and overrides

    /// <summary>
    /// Eventhandler for loading the MainWindow
    /// </summary>
    private void ApplicationMainWindow_Loaded(object sender, RoutedEventArgs e)
    {
      // Skips all initialization when the application is not marked as running, so neither the
      // startup window nor the command bindings are touched.
      if (!App.IsRunning)
        return;

      // Every validation failure below is raised as an ArgumentException, whose text the outer
      // catch shows to the user verbatim before closing. Any other exception gets a generic
      // message instead.
      try
      {
        // The returned id is stopped only on the successful path near the end; the early-return
        // and error paths leave the measurement open.
        int traceId = Util.Diagnostics.Trace.PerformanceTestStart("ApplicationMainWindow_Loaded()");

        HideContextMenu(toolBar_1.ContextMenu);

        try
        {
          // WPF stores the rendering tier in the high word of RenderCapability.Tier, so shifting
          // right by 16 gives 0, 1 or 2 (for example 0x00020000 >> 16 = 2). A failure here is only
          // traced and does not stop startup.
          int tier = RenderCapability.Tier >> 16;
          Util.Diagnostics.Trace.Write( String.Format("Rendering tier {0}.", tier));
        }
        catch
        {
          Util.Diagnostics.Trace.Write("Error determin rendering tier.");
        }

        // The two "start without" flags are mutually exclusive, and starting without the server
        // requires a workplace installed for check-in/out.
        if (AppInfo.StartWithoutLocal && AppInfo.StartWithoutServer)
          throw new ArgumentException("Det går inte att samtidigt ange -L och -S på kommandoraden.");
        if (AppInfo.StartWithoutServer && !AppInfo.IsCheckInOutPossible)
          throw new ArgumentException("Det går inte att ange -L om arbetsplatsen inte är installerad för utcheckning.");

        // A database server name is mandatory in every start mode, including a start without the
        // server.
        if (StringExtension.IsEmpty(AppInfo.ServerDatabaseServer))
          throw new ArgumentException("Felaktig installation. Ingen databasserver angiven.");

        // Directory checks only apply when connecting to the server. If the server directories
        // cannot be resolved, this block either throws or downgrades to a start without the
        // server.
        if (!AppInfo.StartWithoutServer)
        {
          if (StringExtension.IsEmpty(AppInfo.AppDirUtil.ServerBaseDataDirectory) ||
              StringExtension.IsEmpty(AppInfo.AppDirUtil.ServerAppDataDirectory))
          {
            // If the base data directory was found but the application data directory was not, the
            // configuration itself is inconsistent, so startup fails with a settings message
            // rather than a connectivity one.
            if (!StringExtension.IsEmpty(AppInfo.AppDirUtil.ServerBaseDataDirectory) &&
                StringExtension.IsEmpty(AppInfo.AppDirUtil.ServerAppDataDirectory))
            {
              throw new ArgumentException("Katalogen för programmets applikationsdata saknas samtidigt som Standardkatalogen för programmets data hittas. Detta beror sannolikt på felaktig inställning i config-filen.");
            }
            else if (!AppInfo.IsCheckInOutPossible ||
                      AppInfo.StartWithoutLocal)
            {
              // Reached when the base directory is missing and there is no local fallback, either
              // because check-in/out is impossible or because local use was excluded. The message
              // names the last path that failed to resolve.
              if (StringExtension.IsEmpty(AppInfo.AppDirUtil.ServerBaseDataDirectory))
              {
                throw new ArgumentException(          String.Format("Standardkatalogen ({0}) för programmets data saknas. Detta kan det finnas många orsaker till:\n\n- Felaktig installation\n- Felinställd brandvägg\n- Servern är inte igång\n- Ingen kontakt med nätverket\n- Servern har bytt namn\n- Standardkatalogen har flyttats\n\nOm du har flyttat standardkatalogen från '{0}' måste du avinstallera Visma Byråstöd på servern och sedan installera om det. Under installationen pekar du ut rätt sökväg.", AppInfo.AppDirUtil.LastInvalidServerBaseDataDirectory));
              }
              else
              {
                throw new ArgumentException(String.Format("Katalogen för programmets applikationsdata saknas ({0}). Detta kan det finnas många orsaker till:\n\n- Felaktig installation\n- Felinställd brandvägg\n- Servern är inte igång\n- Ingen kontakt med nätverket\n- Servern har bytt namn", AppInfo.AppDirUtil.LastInvalidServerAppDataDirectory));
              }
            }
            else
            {
              // When check-in/out is possible and local use was not excluded, a missing server
              // directory switches the session to a start without the server instead of failing.
              // Later code therefore sees StartWithoutServer as true.
              AppInfo.StartWithoutServer = true;
            }
          }
        }

        if (AppInfo.StartWithoutServer)
          Util.Diagnostics.Trace.Write("Startar utan server.");

        // These trace lines run after the fallback above, so the log records the directories
        // actually in effect, which may be empty when starting without the server.
        Util.Diagnostics.Trace.Write("SQL-Server: "              + AppInfo.ServerDatabaseServer);
        Util.Diagnostics.Trace.Write("ServerBaseDataDirectory: " + AppInfo.AppDirUtil.ServerBaseDataDirectory);
        Util.Diagnostics.Trace.Write("ServerCommonDataDirectory: " + AppInfo.AppDirUtil.ServerCommonDataDirectory);

        // The check-out details are logged only when check-in/out is possible. A local SQL Server
        // on a terminal server gets its own note explaining why check-out is unavailable.
        if (AppInfo.IsCheckInOutPossible)
        {
          Util.Diagnostics.Trace.Write(string.Format( "Utcheckning möjlig. SQL-Server: {0}",           AppInfo.LocalDatabaseServer));
          Util.Diagnostics.Trace.Write(string.Format( "CheckOutBaseDataDirectory: {0}", AppInfo.AppDirUtil.CheckOutBaseDataDirectory));
        }
        else if (AppInfo.LocalSQLServerExist && new WinVersion().IsTerminalServer) 
        {
          Util.Diagnostics.Trace.Write("Utcheckning ej möjlig då fjärrstyrning (Terminal Server) används.");
        }

        // The update check is on by default. An app setting equal to "1" or "True" (compared with
        // StrEq) turns it off; an absent setting leaves it on.
        bool doStartForPatch = true;

        string settingKey = "MiriVia.VismaUpdateSkipStartCheck";

        if (System.Configuration.ConfigurationManager.AppSettings[settingKey] != null)
        {
          if (System.Configuration.ConfigurationManager.AppSettings[settingKey].StrEq("1") ||
              System.Configuration.ConfigurationManager.AppSettings[settingKey].StrEq("True"))
          {
            doStartForPatch = false;
          }
        }

        if (doStartForPatch)
        {
          // An empty workplace install path means there is no server copy to compare against, so
          // the version check is skipped.
          string srcInstallPath = AppInfo.AppDirUtil.WorkplaceInstallPath;

          if (!StringExtension.IsEmpty(srcInstallPath))
          {
            int srcMajorVersion = -1;
            int srcMinorVersion = -1;
            int curMajorVersion = -1;
            int curMinorVersion = -1;

            // All four version parts start at -1. If nothing overwrites them, the comparison below
            // can never find a newer server version.
            AssemblyInfo.EntryAssemblyVersionMajorMinor(ref curMajorVersion, ref curMinorVersion);

            string setupFilePath = System.IO.Path.Combine(srcInstallPath, "Setup.exe");
            string versionText;

            // Both Setup.exe and a Version value in Version.ini must exist; otherwise the server
            // version stays at -1 and no update is offered.
            if (File.Exists(setupFilePath) && BureauUtil.FileUtil.GetIniFileValue(System.IO.Path.Combine(srcInstallPath, "Version.ini"), "Version", out versionText))
            {
              string[] versionParts = versionText.Split('.');

              // Only the first two dot-separated parts count. For example, "5.3.1" gives major 5
              // and minor 3, while "5" or "x.3" resets both parts to -1.
              if (versionParts.Length < 2 ||
                  !Int32.TryParse(versionParts[0], out srcMajorVersion) ||
                  !Int32.TryParse(versionParts[1], out srcMinorVersion))
              {
                srcMajorVersion = -1;
                srcMinorVersion = -1;
              }
            }

            // Major is compared first, then minor only on an equal major. A server 5.3 against a
            // running 5.2 offers the update; 5.3 against 6.0 does not.
            if ((srcMajorVersion > curMajorVersion) ||
                ((srcMajorVersion == curMajorVersion) && (srcMinorVersion > curMinorVersion)))
            {
              // The query defaults to Yes, and declining simply continues the normal startup.
              if (Message.Query("Det finns en nyare version av Visma Byråstöd att installera från servern.\n\nVill du installera den nu?", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxResult.Yes) == System.Windows.MessageBoxResult.Yes)
              {
                try
                {
                  // The installer is started before the application shuts down. If Process.Start
                  // throws, the shutdown is skipped and startup carries on after an error message.
                  Process.Start(setupFilePath);

                  // The forced-shutdown flag is set before Shutdown so the closing logic treats
                  // this as a programmatic exit, and the return stops the rest of Loaded from
                  // running.
                  App.IsDuringForcedShutdown = true;
                  System.Windows.Application.Current.Shutdown();
                  return;
                }
                catch (Exception ex)
                {
                  Util.Diagnostics.Trace.ExceptionWrite("Error starting install from server.", ex);
                  Message.Error(String.Format("Installationprogrammet ({0}) kunde inte startas.", setupFilePath));
                }
              }
            }
          }
        }

        // The startup window is hidden and shown again after its owner is set, so it reappears
        // centred over this window and stays tied to it.
        if (startUpWindow != null)
        {
          startUpWindow.Hide();
          startUpWindow.Owner = this;
          startUpWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
          startUpWindow.Show();
          // StartUpText is set to a blank value and then immediately to the first real step, so
          // each later assignment reports progress on the startup window.
          this.StartUpText = " ";
        }

        this.StartUpText = "Kopplar in menyalternativ...";

        // Add event handlers
        AmwExecuteAmwAction += new ExecuteAmwActionRoutedEventHandler(ActionHandler);

        // Add command events
        // Help
        CommandBindings.Add(new System.Windows.Input.CommandBinding(System.Windows.Input.ApplicationCommands.Help, HelpExecuted, HelpCanExecute));
        // Bureau
        CommandBindings.Add(new System.Windows.Input.CommandBinding(CustomCommands.OpenBureau,             ExecuteOpenBureau,       CanExecuteAlways));
        // Each binding pairs a command with its execute handler and a can-execute handler. Several
        // share CanExecuteLoggedInServer or CanExecuteAlways, so a command's availability in menus
        // and toolbars depends entirely on the handler named here.
        CommandBindings.Add(new System.Windows.Input.CommandBinding(CustomCommands.BureauSettings,         ExecuteBureauSettings,   CanExecuteLoggedInServer));
        CommandBindings.Add(new System.Windows.Input.CommandBinding(CustomCommands.BureauInformation,       ExecuteBureauInformation, CanExecuteLoggedInServer));
        CommandBindings.Add(new System.Windows.Input.CommandBinding(CustomCommands.DocumentTemplate,       ExecuteDocumentTemplate,   CanExecuteDocumentTemplate));
        CommandBindings.Add(new System.Windows.Input.CommandBinding(CustomCommands.UserFieldDefinition,   ExecuteUserFieldDefinition,   CanExecuteUserFieldDefinition));
        CommandBindings.Add(new System.Windows.Input.CommandBinding(CustomCommands.CreateBureau,          ExecuteCreateBureau,     CanExecuteCreateBureau));
        CommandBindings.Add(new System.Windows.Input.CommandBinding(CustomCommands.DeleteBureau,          ExecuteDeleteBureau,     CanExecuteDeleteBureau));
        CommandBindings.Add(new System.Windows.Input.CommandBinding(CustomCommands.PersonalSettings,      ExecutePersonalSettings, CanExecuteLoggedInServer));
        CommandBindings.Add(new System.Windows.Input.CommandBinding(CustomCommands.ProgramPaths,          ExecuteProgramPaths,     CanExecuteAlways));

        // The three import commands share CanExecuteImport, so they are always enabled or disabled
        // together.
        CommandBindings.Add(new System.Windows.Input.CommandBinding(CustomCommands.ImportCustomersFromAdmin,           ExecuteImportCustomersFromAdmin,               CanExecuteImport));
        CommandBindings.Add(new System.Windows.Input.CommandBinding(CustomCommands.ImportCustomersFromBureau, ExecuteImportCustomersFromBureau, CanExecuteImport));
        CommandBindings.Add(new System.Windows.Input.CommandBinding(CustomCommands.ImportCustomersFromFile,             ExecuteImportCustomersFromFile,                CanExecuteImport));
        CommandBindings.Add(new System.Windows.Input.CommandBinding(CustomCommands.GetStartedWizard, ExecuteGetStartedWizard, CanExecuteGetStartedWizard));
        CommandBindings.Add(new System.Windows.Input.CommandBinding(CustomCommands.GetStartedLog, ExecuteGetStartedLog, CanExecuteGetStartedWizard));
        CommandBindings.Add(new System.Windows.Input.CommandBinding(CustomCommands.ExportCustomers,      ExecuteExportCustomers,  CanExecuteExport));
        CommandBindings.Add(new System.Windows.Input.CommandBinding(CustomCommands.ExportCustomersAndPersons, ExecuteExportCustomersAndPersons, CanExecuteExportCustomersAndPersons));

        CommandBindings.Add(new System.Windows.Input.CommandBinding(CustomCommands.MigrateAdmin,          ExecuteMigrateAdmin,     CanExecuteLoggedInServer));

        CommandBindings.Add(new System.Windows.Input.CommandBinding(CustomCommands.PrinterSettings,             ExecutePrinterSettings,              CanExecutePrinterSettings));
        CommandBindings.Add(new System.Windows.Input.CommandBinding(CustomCommands.Backup,                      ExecuteBackup,                       CanExecuteLoggedInServer));
        CommandBindings.Add(new System.Windows.Input.CommandBinding(CustomCommands.Restore,                     ExecuteRestore,                      CanExecuteRestore));
        CommandBindings.Add(new System.Windows.Input.CommandBinding(CustomCommands.Exit,                        ExecuteExit,                         CanExecuteAlways));

        // Navigation, register and communication commands each have their own can-execute handler,
        // except NewNote, which reuses CanExecuteDisplayNotes and so is available exactly when
        // notes can be displayed.
        CommandBindings.Add(new System.Windows.Input.CommandBinding(CustomCommands.GotoCustomer,                ExecuteGotoCustomer,                 CanExecuteGotoCustomer));
        CommandBindings.Add(new System.Windows.Input.CommandBinding(CustomCommands.GotoCustomerCustomer,        ExecuteGotoCustomerCustomer,         CanExecuteGotoCustomerCustomer));
        
        CommandBindings.Add(new System.Windows.Input.CommandBinding(CustomCommands.DisplayStartPage,            ExecuteDisplayStartPage,             CanExecuteDisplayStartPage));
        CommandBindings.Add(new System.Windows.Input.CommandBinding(CustomCommands.DisplayCustomers,            ExecuteDisplayCustomers,             CanExecuteDisplayCustomers));
        CommandBindings.Add(new System.Windows.Input.CommandBinding(CustomCommands.DisplayCheckLists,           ExecuteDisplayCheckLists,            CanExecuteDisplayCheckLists));
        CommandBindings.Add(new System.Windows.Input.CommandBinding(CustomCommands.EditCheckLists,              ExecuteEditCheckLists,               CanExecuteEditCheckLists));
        CommandBindings.Add(new System.Windows.Input.CommandBinding(CustomCommands.RespiteClaiming,             ExecuteRespiteClaiming,              CanExecuteRespiteClaiming));
        CommandBindings.Add(new System.Windows.Input.CommandBinding(CustomCommands.TaskNotice,                  ExecuteTaskNotice,                   CanExecuteTaskNotice));
        CommandBindings.Add(new System.Windows.Input.CommandBinding(CustomCommands.IncomeTaxSend,               ExecuteIncomeTaxSend,                CanExecuteIncomeTaxSend));
        CommandBindings.Add(new System.Windows.Input.CommandBinding(CustomCommands.AnnualReportSend,            ExecuteAnnualReportSend,             CanExecuteAnnualReportSend));
        CommandBindings.Add(new System.Windows.Input.CommandBinding(CustomCommands.DisplayProgramUsers,         ExecuteDisplayProgramUsers,          CanExecuteDisplayProgramUsers));
        CommandBindings.Add(new System.Windows.Input.CommandBinding(CustomCommands.DisplayPersons,              ExecuteDisplayPersons,               CanExecuteDisplayPersons));
        CommandBindings.Add(new System.Windows.Input.CommandBinding(CustomCommands.PrintBinderLabel,            ExecutePrintBinderLabel,             CanExecutePrintBinderLabel));
        CommandBindings.Add(new System.Windows.Input.CommandBinding(CustomCommands.NewNote,                     ExecuteNewNote,                      CanExecuteDisplayNotes));
        CommandBindings.Add(new System.Windows.Input.CommandBinding(CustomCommands.DisplayNotes,                ExecuteDisplayNotes,                 CanExecuteDisplayNotes));
        CommandBindings.Add(new System.Windows.Input.CommandBinding(CustomCommands.DisplayLinesOfTrade,         ExecuteDisplayLinesOfTrade,          CanExecuteDisplayLinesOfTrade));
        CommandBindings.Add(new System.Windows.Input.CommandBinding(CustomCommands.DisplayCustomerCategory,     ExecuteDisplayCustomerCategory,      CanExecuteDisplayCustomerCategory));
        CommandBindings.Add(new System.Windows.Input.CommandBinding(CustomCommands.DisplayPosts,                ExecuteDisplayPosts,                 CanExecuteDisplayPosts));
        CommandBindings.Add(new System.Windows.Input.CommandBinding(CustomCommands.SyncGalbemexOnline,            ExecuteSyncVismaOnline,              CanExecuteSyncVismaOnline));
        CommandBindings.Add(new System.Windows.Input.CommandBinding(CustomCommands.ResetGalbemexOnlineGuid,        ExecuteResetVismaOnlineGuid,         CanExecuteResetVismaOnlineGuid));
        CommandBindings.Add(new System.Windows.Input.CommandBinding(CustomCommands.SendSMSGalbemexOnline,          ExecuteSendSMSVismaOnline,           CanExecuteSendSMSVismaOnline));
        CommandBindings.Add(new System.Windows.Input.CommandBinding(CustomCommands.SendEmail,                   ExecuteSendEmail,                    CanExecuteSendEmail));

        CommandBindings.Add(new System.Windows.Input.CommandBinding(CustomCommands.StartGalbemexTime,              ExecuteStartVismaTime,               CanExecuteStartVismaTime));

        CommandBindings.Add(new System.Windows.Input.CommandBinding(CustomCommands.OpenHelp,               ExecuteOpenHelp,     OpenHelpCanExecute));
        CommandBindings.Add(new System.Windows.Input.CommandBinding(CustomCommands.VersionNews,            ExecuteVersionNews,  CanExecuteVersionNews));
        // CustomCommands.Help uses the same handlers as ApplicationCommands.Help above, so both
        // routes to help behave identically.
        CommandBindings.Add(new System.Windows.Input.CommandBinding(CustomCommands.Help,                   HelpExecuted,        HelpCanExecute));
        CommandBindings.Add(new System.Windows.Input.CommandBinding(CustomCommands.About,                  ExecuteAbout,        CanExecuteAlways));

        CommandBindings.Add(new System.Windows.Input.CommandBinding(CustomCommands.BraneliaSupport,            ViewSupportPage,     CanExecuteAlways));
        
        // Add Edit command events
        CommandBindings.Add(new System.Windows.Input.CommandBinding(System.Windows.Input.ApplicationCommands.Undo,       ExecuteEditUndo,       CanExecuteEditUndo));
        // Undo, cut, copy and paste are handled at window level through these bindings.
        CommandBindings.Add(new System.Windows.Input.CommandBinding(System.Windows.Input.ApplicationCommands.Cut,        ExecuteEditCut,        CanExecuteEditCut));
        CommandBindings.Add(new System.Windows.Input.CommandBinding(System.Windows.Input.ApplicationCommands.Copy,       ExecuteEditCopy,       CanExecuteEditCopy));
        CommandBindings.Add(new System.Windows.Input.CommandBinding(System.Windows.Input.ApplicationCommands.Paste,      ExecuteEditPaste,      CanExecuteEditPaste));

        // Help not working if command target is not this if not set
        SetInputElementCommandTarget(null, this, true);


        // Migrate.exe
        string showMigrate = System.Configuration.ConfigurationManager.AppSettings["MiriVia.ShowMigrateCommand"];
        // The migrate menu item and its separator become visible when the show-migrate app setting
        // is "1" or "true", or when a MigClient executable path is found in the registry. Either
        // condition alone is enough.
        string migClientPath = Settings.PathSettings.GetExePathFromRegistryKey("MigClient");

        if ((!showMigrate.IsEmpty() && (showMigrate.Equals("1") || showMigrate.StrEq("true"))) || (!migClientPath.IsEmpty()))
        {
          migrateCommand.Visibility = System.Windows.Visibility.Visible;
          migrateSeparator.Visibility = System.Windows.Visibility.Visible;
        }

        this.StartUpText = "Läser in databasdefinition...";
       
        // These preparation steps run in a fixed sequence before login: database definition,
        // session reset, help ids, then modules. Each step is announced on the startup window
        // first.
        BureauServer.Database.DatabaseDefinition.Read();

        this.StartUpText = "Förbereder databasen...";

        App.BureauServerAPI.ResetSessionData();

        this.StartUpText = "Läser in fälthjälp...";

        HelpSupport.GenerateHelpIdHashTable();
        HelpDialog.IfHelpIsActiveThisShouldBeOwner = this;

        this.StartUpText = "Laddar programmoduler...";

        // The modules are initialized with the argument false.
        App.InitKlientDLLWithLicense(false);

        this.StartUpText = "Inloggning...";

        try
        {
          this.StartUpText = "Inloggning Windowsanvändare...";

          // A Windows-account login is tried first, and the interactive Login is used only when it
          // returns false. Both run inside this try, so any failure ends the application.
          if (!LoginWindowsUser())
          {  
            this.StartUpText = "Inloggning...";
            Login();
          }
        }
        catch (System.Data.SqlClient.SqlException ex)
        {
          // A SqlException means the database server could not be reached. The message and trace
          // name the session's server instance, and the return after Close stops the rest of
          // Loaded.
          Message.Error(String.Format("Programmet kan inte få kontakt med SQL-servern {0}. Kontrollera att den är korrekt installerad. Programmet avslutas.", App.CurrentSession.DatabaseServerInstance));
          Util.Diagnostics.Trace.Write(String.Format("The application is unable to contact the SQL-server {0}. Check that the server is correctly installed. The application is terminated.\n\nException: {1}", App.CurrentSession.DatabaseServerInstance, ex.ToString()));
          App.IsDuringForcedShutdown = true;
          this.Close();
          return;
        }
        catch (Exception)
        {
          // If the login code has already forced a shutdown, no second error dialog is shown; the
          // window is closed either way.
          if (!App.IsDuringForcedShutdown)
            Message.Error("Ett fel uppstod under inloggningen. Programmet avslutas.");
          App.IsDuringForcedShutdown = true;
          this.Close();
          return;
        }

        // After login, the database must match the data directory. On a mismatch the window
        // closes, and the else branch keeps the post-login steps from running.
        if (!CheckDatabaseId())
        {
          Message.Error(String.Format("Datakatalogen '{0}' hör inte samman med det här företaget.", App.CurrentSession.DataDirectoryInfo.BureauDataDirectory));
          App.IsDuringForcedShutdown = true;
          this.Close();
        }
        else
        {
          // The post-login work runs before the focus handlers below are attached, so those
          // handlers only see focus changes after login has completed.
          OnAfterLogin();

          this.StartUpText = "Kopplar in händelsehantering...";

          // Add handlers to save last focused control
          this.GotKeyboardFocus          += new KeyboardFocusChangedEventHandler(ApplicationMainWindow_GotKeyboardFocus);
          // These handlers track keyboard focus on the window and on huvudM; they are registered
          // only on the successful path.
          this.IsKeyboardFocusWithinChanged += new DependencyPropertyChangedEventHandler(ApplicationMainWindow_IsKeyboardFocusWithinChanged);

          huvudM.GotKeyboardFocus       += new KeyboardFocusChangedEventHandler(huvudM_GotKeyboardFocus);
          huvudM.LostKeyboardFocus      += new KeyboardFocusChangedEventHandler(huvudM_LostKeyboardFocus);
          huvudM.IsKeyboardFocusWithinChanged += new DependencyPropertyChangedEventHandler(huvudM_IsKeyboardFocusWithinChanged);

          // The performance measurement started at the top ends here, so it covers validation,
          // command binding, preparation and login.
          Util.Diagnostics.Trace.PerformanceTestStop(traceId);

          this.StartUpText = "Inloggning klar.";

          if (startUpWindow != null)
          {
            // The startup window is closed and the field cleared, so the error handlers, which
            // check for null, will not try to close it again. Focus then returns to the main
            // window.
            startUpWindow.Close();
            startUpWindow = null;
            this.Focus();
          }

          // The overall trace timer is logged only when a stopwatch exists.
          if (Util.Diagnostics.Trace.TraceStopWatch != null)
            Util.Diagnostics.Trace.Write("Trace-timer: " + Util.Diagnostics.Trace.TraceStopWatch.ElapsedMilliseconds.ToString());

          // Tooltips are refreshed last, once login and command bindings are in place.
          UpdateTooltips();

        }
      }//try
      catch (ArgumentException ex)
      {
        // For validation failures the exception text is the user-facing explanation, so it is
        // traced and then shown as is before the startup window and main window are closed.
        Util.Diagnostics.Trace.ExceptionWrite("ApplicationMainWindow_Loaded failed", ex);
        Message.Error(ex.Message);

        if (startUpWindow != null)
          startUpWindow.Close();

        App.IsDuringForcedShutdown = true;
        this.Close();
      }
      catch (Exception ex)
      {
        Util.Diagnostics.Trace.ExceptionWrite("ApplicationMainWindow_Loaded failed", ex);

        // Unexpected errors show a generic startup message unless a forced shutdown is already in
        // progress. The startup window is closed and the forced-shutdown flag set before the main
        // window closes.
        if (!App.IsDuringForcedShutdown)
          Message.Error("Oväntat fel vid programstart.");
        if (startUpWindow != null)
          startUpWindow.Close();
        App.IsDuringForcedShutdown = true;
        this.Close();
      }
    }


    #endregion




  }
}
