/*
 * Part of the main window class that handles several areas: menu focus and access-key scoping,
 * command-target routing through the logical tree, window sizing on start and saving it on close,
 * the collapsible hotbar panel, zoom, and closing or reopening a bureau session. Opening goes
 * through CloseBureau, Login and CheckDatabaseId. CheckDatabaseId compares the session's database
 * id with the one kept in the data directory's DBInfo.cfg and writes the file when it is missing.
 * The client library is set up by InitKlientDLLDatabase from App.CurrentSession and shut down in
 * CloseBureau and when the window closes. The hotbar handlers share hotbarAutoHide,
 * hotbarSavedWidth and the width of column 1 of griden, where 34 is the collapsed width.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Reflection;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using WPFUtil.Enums;
using WPFUtil.Message;
using Util.Diagnostics;
using Util.DataTypeExtension;
using BureauServer;
using BureauServer.BusinessObjects;
using Alsavan.KlientDLL;
using Bureau.UserControls;
using Bureau.Dialogs;
using Bureau.Settings;
using Microsoft.Win32;
using Trace = Util.Diagnostics.Trace;

namespace Bureau
    {
    /// <summary>
    /// Interaction logic for ApplicationMainWindow.xaml
    /// </summary>
    public partial class ApplicationMainWindow : Window, INotifyPropertyChanged
        {
        /// <summary>
        /// Hides the specified context menu.
        /// </summary>
        /// <param name="contextMenu">The context menu to hidw.</param>
        [Conditional("RELEASE")]
        public static void HideContextMenu(ContextMenu contextMenu)
            {
            // Because of the Conditional("RELEASE") attribute, calls to this method are compiled
            // in only where the RELEASE symbol is defined, so in other builds the context menu
            // stays visible.
            contextMenu.Visibility = Visibility.Collapsed;
            }

        /// <summary>
        /// Runs only for a logged-in session on a local (non-server) database. The customer row is
        /// removed only after both its check points and its check-outs were deleted successfully,
        /// so no dependent local records are left pointing at a missing customer.
        /// </summary>
        private void DeleteLocalCustomer(Guid customerId)
            {
            if (App.IsLoggedIn && !App.CurrentSession.ServerDatabase)
                {
                if (App.BureauServerAPI.CheckPoints.DeleteCheckPointsByCustomer(customerId).IsOK &&
                    App.BureauServerAPI.CheckOuts.DeleteCheckOutsByCustomer(customerId).IsOK)
                    App.BureauServerAPI.Customers.Delete(customerId);
                }
            }

        /// <summary>
        /// Ny version för att kontrollera mot databasen.
        /// En byråadministratör kan ha ändrat utchecningsstatus på alla uppdrag som tillhör utcheckade kunder.
        /// Delete CheckOuts where the customer is not checked out.
        /// </summary>
        private void CheckForRestoredCheckOuts()
            {
            // The check needs a reachable server, so it is skipped for server-database sessions
            // and when the program was started without a server.
            if (App.IsLoggedIn && !App.CurrentSession.ServerDatabase && 
                !AppInfo.StartWithoutServer)
                {
                StartUpText = "Kontrollerar utcheckningsstatus...";

                // Only the part of the session database name before the first '$' identifies the
                // server database; for example "Name$Suffix" gives "Name", and a name without '$'
                // is used whole.
                string databaseInfo = App.CurrentSession.DatabaseName.Split('$')[0];

                // Starts as null so that a failed connection attempt, whose exception is swallowed
                // below, simply skips the whole reconciliation.
                SqlConnection databaseConnection = null;
                try // läggs till för att hantera fallet att det Bureau- EXE-filen inte har tillgång till bureaudatabasservern.
                    {
                    databaseConnection = ServerBLL.GetBureauDatabaseConnection(AppInfo.ServerDatabaseServer, databaseInfo);
                    }
                catch
                    {
                    }

                // Without a server connection, local check-outs cannot be compared, so nothing is
                // deleted and no connection needs closing.
                if (databaseConnection != null)
                    {
                    // Local check-out records are compared by CheckOutId against the server's list
                    // for this bureau and program user. The comparison is a nested linear search,
                    // so the cost grows with the product of the two list sizes.
                    List<CheckOut> localCheckOuts = App.BureauServerAPI.CheckOuts.GetCheckOuts(Guid.Empty);
                    List<CheckOut> serverCheckouts = App.BureauServerAPI.CheckOuts.GetCheckOuts(databaseConnection, databaseInfo, App.CurrentSession.Bureau.BureauId, App.CurrentSession.ProgramUser);
                    // The user is asked at most once. The first mismatch raises the question, and
                    // if the user picks automatic repair, every later mismatch is deleted without
                    // another prompt.
                    bool ask = true;
                    foreach (CheckOut localCheckOut in localCheckOuts)
                        {
                        bool found = false;
                        foreach (CheckOut serverCheckOut in serverCheckouts)
                            {
                            if (localCheckOut.CheckOutId.Equals(serverCheckOut.CheckOutId))
                                {
                                found = true;
                                break;
                                }
                            }
                        // Utcheckningen finns inte på servern.
                        if (!found)
                            {
                            if (ask)
                                {
                                ask = false;

                                // Choosing the second button (manual check) breaks out of the loop
                                // at the first mismatch, so no local check-out is deleted. The
                                // customer cleanup below still runs on the unchanged list.
                                if (Message.Query(
                                        "Den utcheckade byrån innehåller uppgifter om utcheckningar som inte överensstämmer med servern.\n" +
                                        "Dessa uppgifter kan höra till utcheckningar som har reparerats av en byråadministratör.\n\n" +
                                        "Du kan låta programmet försöka att automatiskt ta bort dessa utcheckningar eller " +
                                        "så kan du välja att själv kontrollera och ångra de utcheckningar som har reparerats på servern. " +
                                        "Du ångrar utcheckningar genom att välja Arkiv - In- och utcheckning - Incheckning. " +
                                        "I dialogen anger du \"Ångra utcheckning\" för uppdraget som reparerats.",
                                        "Reparera automatiskt|Kontrollera manuellt",
                                        1, 2) == 2)
                                    break;
                                }
                            // Ta inte bort en kundutcheckning utan tillhörande uppdrag som inte är utcheckad.
                            if (!localCheckOut.CheckedOut && localCheckOut.MissionId == null)
                                continue;
                            // A local check-out missing on the server is removed. Customer-level
                            // records with no mission that are not checked out are kept by the
                            // continue above.
                            App.BureauServerAPI.CheckOuts.Delete(localCheckOut.CheckOutId);
                            }
                        }

                    //Ta bort kunder som inte har några utcheckningar
                    localCheckOuts = App.BureauServerAPI.CheckOuts.GetCheckOuts(Guid.Empty);
                    // Holds the customer that is a candidate for deletion: one seen with a
                    // mission-less record and not yet with any mission record. Guid.Empty means no
                    // candidate.
                    Guid checkOutCustomerId = Guid.Empty;
                    // The scan assumes that the records of one customer lie next to each other in
                    // the list. For example, [A no mission, A mission, B no mission] makes A a
                    // candidate, clears it at A's mission, then makes B a candidate, and B is
                    // deleted after the loop.
                    for (int i=0; i < localCheckOuts.Count; i++)
                        {
                        // When the list moves on to another customer while a candidate is pending,
                        // that earlier customer had no mission record after its customer record
                        // and is deleted locally.
                        if (!checkOutCustomerId.Equals(Guid.Empty) && !checkOutCustomerId.Equals(localCheckOuts[i].CustomerId))
                            {
                            DeleteLocalCustomer(checkOutCustomerId);
                            checkOutCustomerId = Guid.Empty;
                            }
                        // A mission-less record makes its customer the candidate, unless that
                        // customer is already the candidate.
                        if (!localCheckOuts[i].CustomerId.Equals(checkOutCustomerId) && localCheckOuts[i].MissionId == null) // kollar inte CheckedOut.true
                            {
                            checkOutCustomerId = localCheckOuts[i].CustomerId;
                            }
                        // Any mission record means the customer still has work checked out, so the
                        // pending candidate is dropped.
                        if (localCheckOuts[i].MissionId != null)
                            {
                            checkOutCustomerId = Guid.Empty;
                            }
                        }
                    // The last customer in the list has no following record to trigger deletion,
                    // so its pending candidate is handled here.
                    if (!checkOutCustomerId.Equals(Guid.Empty))
                        {
                        DeleteLocalCustomer(checkOutCustomerId);
                        }

                    ServerBLL.CloseConnection(databaseConnection);
                    }
                }
            }

        /// <summary>
        /// With add set, matching menu items, toolbar buttons and custom tree items get
        /// commandTarget as their CommandTarget. With add cleared, they are pointed back at the
        /// window itself. A null command matches every element that has a command.
        /// </summary>
        public void SetInputElementCommandTarget(ICommand command, IInputElement commandTarget, bool add)
            {
            IInputElement newCommandTarget;
            if (add)
                newCommandTarget = commandTarget;
            else
                newCommandTarget = this;
            SetInputElementCommandTarget((object)this, command, newCommandTarget, add);
            }

        /// <summary>
        /// Walks the logical tree depth-first from obj. Non-FrameworkElement nodes end that branch,
        /// and matched elements still have their children visited.
        /// </summary>
        private void SetInputElementCommandTarget(object obj, ICommand command, IInputElement newCommandTarget, bool add)
            {
            FrameworkElement element = obj as FrameworkElement;
            if (element == null)
                return;

            if (element is MenuItem || element is WPFUtil.Toolbar.ToolbarButton)
                {
                ICommandSource commandSource = element as ICommandSource;
                // Only elements that already carry a command are changed, so plain menu headers
                // and separators keep their CommandTarget.
                if (commandSource.Command != null && (command == null || commandSource.Command.Equals(command)))
                    {
                    if (element is MenuItem)
                        (element as MenuItem).CommandTarget = newCommandTarget;
                    else if (element is WPFUtil.Toolbar.ToolbarButton)
                        ((System.Windows.Controls.Primitives.ButtonBase)element).CommandTarget = newCommandTarget;
                    }
                }
            else if (element is CustomTreeViewItem)
                {
                CustomTreeViewItem treeViewItem = element as CustomTreeViewItem;
                if (treeViewItem.Command != null && (command == null || treeViewItem.Command.Equals(command)))
                    treeViewItem.CommandTarget = newCommandTarget;
                }

            foreach (object child in LogicalTreeHelper.GetChildren(obj as DependencyObject))
                SetInputElementCommandTarget(child, command, newCommandTarget, add);
            }

        [Conditional("DEBUG")]
        private void EGTest()
            {
            }

        [Conditional("DEBUG")]
        private void HRTest()
            {
            }

        [Conditional("DEBUG")]
        private void TOTest()
            {
            }

        [Conditional("DEBUG")]
        private void UPTest()
            {
            }

        [Conditional("DEBUG")]
        private void APTest()
            {
            }

        [Conditional("DEBUG")]
        private void MGTest()
            {
            }

        #region Event handlers - Menu

        /// <summary>
        /// When focus returns to the window itself straight from a menu item, the grid container
        /// that had focus before the menu opened gets it back. The reference is then cleared so the
        /// restore happens only once per menu visit.
        /// </summary>
        private void ApplicationMainWindow_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
            {
            if (e.NewFocus == this && e.OldFocus as MenuItem != null)
                {
                if (this.LastGridContainterBeforeMenu != null)
                    {
                    LastGridContainterBeforeMenu.RestoreFocus();
                    LastGridContainterBeforeMenu = null;
                    }
                }
            }


        /// <summary>
        /// Runs when focus leaves the whole menu. Clearing FocusedElementBeforeMenu lets the next
        /// visit to the menu record a fresh element in huvudM_GotKeyboardFocus.
        /// </summary>
        private void huvudM_IsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
            {
            if ((bool)e.NewValue == false)
                {
                FocusedElementBeforeMenu = null;
                this.sw.Reset();
                this.sw.Start();
                }
            }
        /// <summary>
        /// The element that had keyboard focus just before the menu got it. It is set only on the
        /// first focus change into the menu and cleared when focus leaves the menu.
        /// </summary>
        IInputElement FocusedElementBeforeMenu { get; set; }
        /// <summary>
        /// A copy of FocusedElementBeforeMenu that is not cleared when focus leaves the menu, so
        /// the last recorded element stays available afterwards.
        /// </summary>
        IInputElement FocusedElementBeforeMenu_saved = null;

        /// <summary>
        /// GotKeyboardFocus also fires as focus moves between items inside the menu. The null check
        /// keeps the element from outside the menu instead of overwriting it with a menu item.
        /// </summary>
        private void huvudM_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
            {
            if (FocusedElementBeforeMenu == null)
                {
                FocusedElementBeforeMenu = e.OldFocus;
                FocusedElementBeforeMenu_saved = FocusedElementBeforeMenu;
                }

            // While the menu has focus, access keys pressed in the content area and in the menu
            // are limited to their own scopes, so Alt shortcuts do not jump between the two.
            this.EnableAltShortCuts(mucContentControl, false);
            }


        private void huvudM_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
            {
            this.EnableAltShortCuts(mucContentControl, true);
            }


        /// <summary>
        /// Applies the same change to startNode and to huvudM. Passing false installs the scoping
        /// handler and passing true removes it.
        /// </summary>
        private void EnableAltShortCuts(FrameworkElement startNode, bool enable)
            {
            this.HandleAccessKeyPressedHandler(startNode, enable);
            this.HandleAccessKeyPressedHandler(this.huvudM, enable);
            }

        /// <summary>
        /// Does nothing unless node is a FrameworkElement and param is a bool. Note the inverted
        /// sense: a false value adds the scoping handler.
        /// </summary>
        private void HandleAccessKeyPressedHandler(object node, object param)
            {
            if (node is FrameworkElement && param is bool)
                {
                FrameworkElement el = node as FrameworkElement;
                bool enable = (bool)param;

                if (!enable)
                    {
                    AccessKeyManager.AddAccessKeyPressedHandler(el, HandleScopedElementAccessKeyPressed);
                    }
                else if (enable)
                    AccessKeyManager.RemoveAccessKeyPressedHandler(el, HandleScopedElementAccessKeyPressed);
                }
            }

        /// <summary>
        /// Setting Scope to the element that owns the handler and marking the event handled makes
        /// access-key lookup stay inside that element's subtree.
        /// </summary>
        static void HandleScopedElementAccessKeyPressed(object sender, AccessKeyPressedEventArgs e)
            {
            e.Scope = sender; // Delegate clients can set a custom AccessKeyPressedEventArgs.Scope object.
            e.Handled = true;
            }

        private void ApplicationMainWindow_IsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
            {

            }

        /// <summary>
        /// Debug method to help out when some considerable amount of memory is allocated but how is not immediatley obvious
        /// </summary>
        [Conditional("DEBUG")]
        private void DebugAllocTest1()
            {
            }
        #endregion

        #region DLL methods

        /// <summary>
        /// Full client-library initialisation with a connection, as opposed to the settings-only
        /// update and the no-connection variant below.
        /// </summary>
        internal static bool InitKlientDLLDatabase()
            {
            return InitKlientDLLDatabase(false, false, false);
            }

        internal static bool InitKlientDLLNoConnection()
            {
            return InitKlientDLLDatabase(false, false, true);
            }

        /// <summary>
        /// Builds a KlientDLLInit from the current session and AppInfo, then hands it to
        /// KlientDLLInstance.Init. Without a session nothing is initialised and true is returned.
        /// </summary>
        private static bool InitKlientDLLDatabase(bool restoreOnCreate, bool onlyUpdateKlientSettings, bool noConnection)
            {
            if (App.CurrentSession != null)
                {
                KlientDLLInit klientDLLInit = new KlientDLLInit();

                klientDLLInit.onlyUpdateKlientSettings = onlyUpdateKlientSettings;
                if (App.IsLoggedIn)
                    {
                    klientDLLInit.programUserId = App.CurrentSession.ProgramUser.ProgramUserId.ToString();
                    // Maps the user's numeric access-rights value to a one-letter code for the
                    // client library. Values other than the four listed leave behorighet unset.
                    switch (App.CurrentSession.ProgramUser.AccessRights)
                        {
                        case 140:
                            klientDLLInit.behorighet = "S";
                            break;

                        case 130:
                            klientDLLInit.behorighet = "K";
                            break;

                        case 120:
                            klientDLLInit.behorighet = "A";
                            break;

                        case 110:
                            klientDLLInit.behorighet = "?";
                            break;
                        }
                    }
                klientDLLInit.restoreOnCreate = restoreOnCreate;
                klientDLLInit.serverName = AppInfo.ServerDatabaseServer;
                klientDLLInit.completeDatabaseName = App.CurrentSession.DatabaseName;
                if (App.CurrentSession.DataDirectoryInfo != null)
                    {
                    string dataDirectory = App.CurrentSession.DataDirectoryInfo.BureauDataDirectory;
                    string ds = new string(Path.DirectorySeparatorChar, 1);

                    // Ensures the data directory ends with the directory separator; for example
                    // "C:\Data" becomes "C:\Data\" on Windows. An empty path is passed on
                    // unchanged.
                    if (!dataDirectory.IsEmpty() && !dataDirectory.EndsWith(ds))
                        dataDirectory = dataDirectory + ds;
                    klientDLLInit.dataDirectory = dataDirectory;
                    }
                klientDLLInit.isServer = App.CurrentSession.ServerDatabase;
                klientDLLInit.noConnection = noConnection;
                // No local SQL instance name is passed when the program was started without a
                // local database.
                klientDLLInit.sqlLocalInstance = AppInfo.StartWithoutLocal ? null : AppInfo.LocalDBServerInstanceName;
                // Set to true before Init, and the same field is returned afterwards as this
                // method's result.
                klientDLLInit.userDefineRVal = true;

                KlientDLLInstance.Init(klientDLLInit);
                return klientDLLInit.userDefineRVal;
                }
            return true;
            }

        /// <summary>
        /// Re-runs initialisation with onlyUpdateKlientSettings set, for refreshing settings in the
        /// client library.
        /// </summary>
        internal static void UpdateKlientDLLDatabase()
            {
            InitKlientDLLDatabase(false, true, false);
            }

        private static void ExitKlientDLLDatabase()
            {
            KlientDLLInstance.Exit();
            }
        #endregion

        /// <summary>
        /// Shows the start Muc.
        /// </summary>
        private void ShowInfoLineFromStart()
            {
            try
                {
                // Any exception from displaying the start view is reported through ExceptionAlert
                // instead of propagating to the caller.
                DisplayMuc(typeof(StartMuc));
                }
            catch (Exception ex)
                {
                Util.Diagnostics.Debug.ExceptionAlert(ex);
                }
            }

        ///<summary>
        ///Makes certain MenuItems that are placed in debug versions of Huvud.xaml visible
        ///</summary>
        [Conditional("DEBUG")]
        private void MakeDebugVersionMenuItemsVisible()
            {
            // Because of the Conditional("DEBUG") attribute, calls to this method exist only in
            // DEBUG builds, so these two menu items stay in their declared visibility otherwise.
            debugMenuBreak.Visibility = Visibility.Visible;
            menuCreateHelpIdFile.Visibility = Visibility.Visible;
            }

        private void SetStartSize()
            {
            startUpText.Margin = new Thickness(287, 185, 0, 0);
            StartUpText = "Läser inställningar...";
            Settings.ScreenSettings.StartPosEnum startPos = ((App)Application.Current).LocalSettings.ScreenSettings.StartPos;

            StartUpText = "Justerar programfönstrets storlek...";
            int startWidth = -1, startHeight = -1, startPosLeft = -1, startPosTop = -1;
            // Position and size start from the saved restore bounds; width and height are Right −
            // Left and Bottom − Top, truncated to int.
            startPosLeft = (int)((App)Application.Current).LocalSettings.ScreenSettings.RestoreBounds.Left;
            startPosTop = (int)((App)Application.Current).LocalSettings.ScreenSettings.RestoreBounds.Top;
            startWidth = (int)(((App)Application.Current).LocalSettings.ScreenSettings.RestoreBounds.Right - ((App)Application.Current).LocalSettings.ScreenSettings.RestoreBounds.Left);
            startHeight = (int)(((App)Application.Current).LocalSettings.ScreenSettings.RestoreBounds.Bottom - ((App)Application.Current).LocalSettings.ScreenSettings.RestoreBounds.Top);

            // The fixed-size choices override the saved size but keep the saved position. LastPos
            // and Maximized keep both saved values.
            switch (startPos)
                {
                case Settings.ScreenSettings.StartPosEnum.Default:
                case Settings.ScreenSettings.StartPosEnum.Size1280:
                    startWidth = 1280;
                    startHeight = 1024;
                    break;

                case Settings.ScreenSettings.StartPosEnum.Size1024:
                    startWidth = 1024;
                    startHeight = 768;
                    break;

                case Settings.ScreenSettings.StartPosEnum.Size800:
                    startWidth = 800;
                    startHeight = 600;
                    break;
                }

            if (startHeight != -1 || startWidth != -1)
                {
                //If the wanted size is larger than the secondary window (i.e. primary monitor) then we start the app from the primary window (working area).
                int primMonitorWidth = (int)System.Windows.SystemParameters.WorkArea.Width;
                // The work area is the primary screen minus taskbars, and it is in
                // device-independent units like the window's own size.
                int primMonitorHeight = (int)System.Windows.SystemParameters.WorkArea.Height;


                // A size that does not fit the work area in either dimension switches to maximized
                // at 0,0 with 20 units spare. For example, Default (1280×1024) on a 1366×728 work
                // area gives 1346×708, maximized.
                if (startHeight >= primMonitorHeight || startWidth >= primMonitorWidth)
                    {
                    startPos = Settings.ScreenSettings.StartPosEnum.Maximized;
                    startPosTop = startPosLeft = 0;
                    startHeight = primMonitorHeight - 20;
                    startWidth = primMonitorWidth - 20;
                    }

                // Moves the window up so its bottom edge fits the work area, never above 0. For
                // example, top 300, height 600 and a work height of 768 give a new top of 168.
                if ((startPosTop + startHeight) > primMonitorHeight)
                    {
                    startPosTop = primMonitorHeight - startHeight;
                    if (startPosTop < 0)
                        startPosTop = 0;
                    }

                if (startPosLeft != -1)
                    Left = startPosLeft;
                if (startPosTop != -1)
                    Top = startPosTop;
                if (startWidth != -1)
                    Width = startWidth;
                if (startHeight != -1)
                    Height = startHeight;

                // Maximized sets the window state. Every other choice uses manual placement so
                // that the Left and Top values set above take effect.
                switch (startPos)
                    {
                    case Settings.ScreenSettings.StartPosEnum.Maximized:
                        WindowState = WindowState.Maximized;
                        break;

                    case Settings.ScreenSettings.StartPosEnum.LastPos:
                        WindowStartupLocation = WindowStartupLocation.Manual;
                        break;

                    default:
                        WindowStartupLocation = WindowStartupLocation.Manual;
                        break;
                    }
                StartUpText = "Justering av programfönstrets storlek klar.";
                }
            }

        #region Event handlers - Menu

        private void ApplicationMainWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
            {
            // Once shutdown is under way (set in ApplicationMainWindow_Closed), closing runs no
            // save prompt or settings writes.
            if (App.IsDuringForcedShutdown)
                return;

            // Times the whole closing sequence. A second handle below times the view closing and
            // settings save on their own.
            int performanceTestHandle = Trace.PerformanceTestStart("ApplicationMainWindow_Closing()");

            // Cancelling the save prompt cancels the window close, so nothing below is saved or
            // closed.
            if (App.QuerySave().IsCanceled)
                {
                e.Cancel = true;
                return;
                }

            // Sätt sidans placering / storlek och antal kolumner
            Settings.ScreenSettings ss = ((App)Application.Current).LocalSettings.ScreenSettings;

            Window windowToMove = ((System.Windows.Window)(this));

            // Any state other than Normal, including minimized, is saved as Maximized.
            // RestoreBounds is stored in both cases, so the normal size survives the next start.
            if (windowToMove.WindowState.Equals(System.Windows.WindowState.Normal))
                {
                ss.StartPos = Bureau.Settings.ScreenSettings.StartPosEnum.LastPos;
                ss.RestoreBounds = RestoreBounds;
                ss.Save();
                }
            else
                {
                ss.StartPos = Bureau.Settings.ScreenSettings.StartPosEnum.Maximized;
                ss.RestoreBounds = RestoreBounds;
                ss.Save();
                }

            int performanceTestHandle2 = Trace.PerformanceTestStart("ApplicationMainWindow_Closing() CloseAllMucs()");

            // The open views are closed before the user interface settings are saved.
            mucContentControl.CloseAllMucs();

            ((App)Application.Current).LocalSettings.UserInterfaceSettings.Save();

            Trace.PerformanceTestStop(performanceTestHandle2);

            // In multi-user mode the login lock is released so the user can log in again
            // elsewhere.
            if (App.IsMultiUser)
                KlientDLLInstance.UserLock_LoginUnlock();

            Trace.PerformanceTestStop(performanceTestHandle);
            }

        private void ApplicationMainWindow_Closed(object sender, EventArgs e)
            {
            Trace.Write("ShutDown...\n");
            // Set first so that any later Closing run returns at once instead of prompting or
            // saving again.
            App.IsDuringForcedShutdown = true;
                KlientDLLInstance.Exit();
                KlientDLLInstance.Dispose();
            // Removes the window's handler from the static SystemEvents event, which would
            // otherwise keep a reference to this window.
            SystemEvents.PowerModeChanged -= new PowerModeChangedEventHandler(SystemEvents_PowerModeChanged);
            // Ends the application explicitly instead of relying on the shutdown mode.
            Application.Current.Shutdown();
            }


        #endregion

        #region Miscellaneous menu handlers

        private void OnMenuItemClick(object sender, RoutedEventArgs e)
            {
            }

        private void SelectVismaSkin(object sender, RoutedEventArgs e)
            {
            this.ApplySkinFromMenuItem(vismaSkinMenuItem);
            }

        private void SelectStandardSkin(Object sender, RoutedEventArgs e)
            {
            this.ApplySkinFromMenuItem(standardSkinMenuItem);
            }

        /// <summary>
        /// Requires the menu item's Tag to hold a relative URI string for the skin resource,
        /// because the Uri constructor throws on a null string.
        /// </summary>
        private void ApplySkinFromMenuItem(MenuItem item)
            {
            Uri uri = new Uri(item.Tag as string, UriKind.Relative);
            (Application.Current as App).ApplySkin(uri);

            #region synchronization between items
            //
            // The radio check shall 'stick' to the selected item
            //
            if (item == vismaSkinMenuItem)
                {
                // Keeps exactly one of the two skin items checked, whichever was chosen, even if
                // clicking toggled its IsChecked off.
                standardSkinMenuItem.IsChecked = false;
                if (!vismaSkinMenuItem.IsChecked)
                    vismaSkinMenuItem.IsChecked = true;
                }
            else
                {
                vismaSkinMenuItem.IsChecked = false;
                if (!standardSkinMenuItem.IsChecked)
                    standardSkinMenuItem.IsChecked = true;
                }
            #endregion
            }
        #endregion

        #region Interface duties
        public void ActionHandler(object sender, WPFUtil.Events.ExecuteAmwActionRoutedEventArgs e)
            {
            ((RoutedEventArgs)e).Handled = true;
            // The event is marked handled for every action, so it stops routing even for actions
            // this switch ignores.
            switch (e.Action)
                {
                case MainWindowAction.Close:
                    mucContentControl.CloseActive(this);
                    break;

                case MainWindowAction.SetStatusBarText:
                    // Data that is not a string makes the status bar text null.
                    string s = e.Data as string;
                    StatusBarText = s;
                    break;
                }
            }
        #endregion

        #region Modal dialogs

        private void NotYetImplemented(object sender, RoutedEventArgs e)
            {
            Message.Error("Not yet implemented.");
            }

        /// <summary>
        /// Shows the pop-up modally and returns its OutParameter only after the dialog has closed.
        /// </summary>
        private object OpenPopUpWindow(string windowTitle, string controlToLoad, Assembly assembly)
            {
            WPFUtil.MucSupport.MucPopUpWindow popupWindow =
                ((App)Application.Current).BuildPopUp(this, windowTitle, controlToLoad, assembly);
            popupWindow.ShowDialog(this);
            return (popupWindow.OutParameter);
            }
        #endregion

        #region Hotbar Method
        private void TreeViewItem_Selected(object sender, RoutedEventArgs e)
            {
            try
                {
                TreeViewItem tvi;
                string sheader;

                // bNoRec guards against re-entry while this handler runs, for example when
                // expanding the item raises selection events again.
                if (bNoRec) return;
                bNoRec = true;
                tvi = sender as TreeViewItem;
                sheader = "";
                if (e.Source is System.Windows.Controls.TreeViewItem)
                    sheader = (e.Source as TreeViewItem).Header.ToString();
                // Selecting the item whose header is "Utskrifter" also expands it.
                if (tvi.Header.Equals("Utskrifter"))
                    tvi.IsExpanded = true;
                bNoRec = false;
                }
            catch (WPFUtil.AbortUserActionException)
                {
                }
            }

        public void SetTitle()
            {
            // The title is the product name, with " - " and the display name of the logged-in
            // program user appended.
            this.Title = Util.Assembly.AssemblyInfo.EntryAssemblyProduct;
            if (App.IsLoggedIn)
                this.Title += " - " + App.CurrentSession.ProgramUser.DisplayName;
            }
        #endregion

        internal void ShowAndEnableMenuItems()
            {
            // The sync menu item shows only for a logged-in session whose bureau uses the online
            // service.
            bool enableSync = App.IsLoggedIn && App.CurrentSession.Bureau != null && App.CurrentSession.Bureau.UsesOnline;
            MenuCommandSyncVismaOnline.Visibility = enableSync ? Visibility.Visible : Visibility.Collapsed;
            // The reset menu item needs the sync conditions plus bureau-administrator rights.
            MenuCommandResetVismaOnlineGuid.Visibility = enableSync && App.CurrentSession.ProgramUser.AccessRights.Equals((short)ProgramUser.AccessRightsEnum.BureauAdm) ? Visibility.Visible : Visibility.Collapsed;
            // The separator is shown only when at least one of the two items next to it is
            // visible.
            SeparatorMenuSyncVO.Visibility = (MenuCommandSyncVismaOnline.Visibility == Visibility.Visible || MenuCommandResetVismaOnlineGuid.Visibility == Visibility.Visible) ? Visibility.Visible : Visibility.Collapsed;
            }


        /// <summary>
        /// Does nothing when no one is logged in. Otherwise it creates LocalSettings if missing
        /// before loading the per-user application settings.
        /// </summary>
        private void LoadSettings()
            {
            if (App.IsLoggedIn)
                {
                #region Load userinterface settings

                if (((App)Application.Current).LocalSettings == null)
                    ((App)Application.Current).LocalSettings = new LocalSettings();

                App.ProgramUserAppSettings.Load();
                #endregion
                }
            }

        #region Hotbarmetoder
        /// <summary>
        /// Swaps the two hotbar buttons, so exactly one of them is visible: the Out button when the
        /// bar is expanded, the In button when it is not.
        /// </summary>
        private void HotBarShow(bool bExpanded)
            {
            if (bExpanded)
                {
                HotBarButtonIn.Visibility = Visibility.Collapsed;
                HotBarButtonOut.Visibility = Visibility.Visible;
                }
            else
                {
                HotBarButtonIn.Visibility = Visibility.Visible;
                HotBarButtonOut.Visibility = Visibility.Collapsed;
                }
            }

        /// <summary>
        /// Hidden rather than Collapsed keeps the tree items' layout space while the bar is narrow.
        /// </summary>
        private void HotBarMenuItemsShow(bool bShow)
            {
            if (bShow)
                {
                foreach (TreeViewItem tvi in tvHotbarMenu.Items)
                    tvi.Visibility = Visibility.Visible;
                }
            else
                foreach (TreeViewItem tvi in tvHotbarMenu.Items)
                    tvi.Visibility = Visibility.Hidden;
            }
        #endregion Hotbarmetoder

        /// <summary>
        /// Toggles auto-hide. Switching it on collapses column 1 to 34 and hides the splitter.
        /// Switching it off, or switching it on while Left Ctrl is held, expands the bar.
        /// </summary>
        private void HotBarButton_Click(object sender, RoutedEventArgs e)
            {
            hotbarAutoHide = !hotbarAutoHide;

            // While Left Ctrl is down, auto-hide is still switched on but the else branch runs, so
            // the bar stays open at its restored width.
            if (hotbarAutoHide && !Keyboard.IsKeyDown(Key.LeftCtrl))
                {
                // sparar längden på hotbaren innan den sätts till 34
                hotbarSavedWidth = griden.ColumnDefinitions[1].Width;

                // The current width is saved first so that the later expand can return to it.
                griden.ColumnDefinitions[1].Width = new GridLength(34);
                splitter.Visibility = Visibility.Hidden;
                }
            else
                {
                // Sätter längden på hotbaren efter det den varit = 34
                if (hotbarSavedWidth.Value <= 34)
                    griden.ColumnDefinitions[1].Width = new GridLength(hotbarExpandWidth);
                else
                    griden.ColumnDefinitions[1].Width = hotbarSavedWidth;

                // sparar längden på hotbaren efter det den varit
                hotbarSavedWidth = griden.ColumnDefinitions[1].Width;

                // A saved width of 34 or less counts as collapsed, so the bar opens at
                // hotbarExpandWidth instead; otherwise the saved width is restored.
                splitter.Visibility = Visibility.Visible;
                }
            // Buttons and tree items follow the new mode: shown when auto-hide is off, hidden when
            // it is on.
            HotBarShow(!hotbarAutoHide);
            HotBarMenuItemsShow(!hotbarAutoHide);
            }

        private void Open_Hotbar(System.Object sender, System.EventArgs e)
            {
            // Öppnar hotbaren om den är i autohide mode
            if (hotbarAutoHide)
                {
                // Expands only from the exact collapsed width of 34, so a bar that is already open
                // keeps its current width.
                if (griden.ColumnDefinitions[1].Width.Equals(new GridLength(34)))
                    {
                    // A saved width of 34 would reopen the bar at the collapsed width, so the
                    // default expanded width is used instead.
                    if (hotbarSavedWidth.Equals(new GridLength(34)))
                        hotbarSavedWidth = new GridLength(hotbarExpandWidth);
                    griden.ColumnDefinitions[1].Width = hotbarSavedWidth;
                    splitter.Visibility = Visibility.Visible;
                    }
                }
            // This is reached through hotbar_MouseEnter only while auto-hide is on, so the tree
            // items are shown here.
            HotBarMenuItemsShow(hotbarAutoHide);
            }

        private void Close_Hotbar(System.Object sender, System.EventArgs e)
            {
            // Collapses only while auto-hide is on and the pointer is over neither the splitter
            // nor the hotbar panel, so moving between the two does not close the bar.
            if (hotbarAutoHide && !splitter.IsMouseOver && !((DockPanel)dpHotbar).IsMouseOver)
                {
                // Om hotbaren är längre än 34 så sparar vi längden
                if (griden.ColumnDefinitions[1].Width.Value > 34)
                    {
                    // Widths above 34 are kept so the next open returns to the width the user
                    // dragged the bar to.
                    hotbarSavedWidth = griden.ColumnDefinitions[1].Width;
                    }
                //Göter hotbaren mindre
                griden.ColumnDefinitions[1].Width = new GridLength(34);

                // The splitter is hidden while the bar is collapsed so the column cannot be
                // dragged open.
                splitter.Visibility = Visibility.Hidden;
                //Stänger tvmenu:n
                HotBarMenuItemsShow(!hotbarAutoHide);
                // Ändrar ikon
                HotBarShow(!hotbarAutoHide);
                }
            }

        private void hotbar_MouseLeave(System.Object sender, System.Windows.Input.MouseEventArgs e)
            {
            if (hotbarAutoHide)
                {
                // Leaving the hotbar onto the splitter keeps the bar open.
                if (!this.splitter.IsMouseOver)
                    {
                    Close_Hotbar(sender, e);
                    }
                }
            }

        private void splitter_MouseLeave(System.Object sender, System.Windows.Input.MouseEventArgs e)
            {
            if (hotbarAutoHide)
                {
                // Leaving the splitter onto the hotbar panel keeps the bar open, the mirror case
                // of hotbar_MouseLeave.
                if (!((DockPanel)this.dpHotbar).IsMouseOver)
                    {
                    Close_Hotbar(sender, e);
                    }
                }
            }

        private void hotbar_MouseEnter(System.Object sender, System.Windows.Input.MouseEventArgs e)
            {
            if (hotbarAutoHide)
                {
                Open_Hotbar(sender, e);
                }
            }
        private void HelpTbBtn_MouseEnter(System.Object sender, System.Windows.Input.MouseEventArgs e)
            {
            this.Cursor = Cursors.Hand;
            }

        private void HelpTbBtn_MouseLeave(System.Object sender, System.Windows.Input.MouseEventArgs e)
            {
            // Setting the window cursor to null returns to each element's own cursor.
            this.Cursor = null;
            }

        /// <summary>
        /// Features the selected item must have to be considered applicable: 
        ///  - Recursive check through itemControl tree
        ///  - Sets the selected item by X y Z
        ///  - Makes selected item visible
        /// </summary>
        /// <param name="rootNode">The current visual tree root to check</param>
        /// <param name="nameToSelect">The x.Name to select if found among current Items</param>
        public bool HotbarSetSelectedItem(ItemsControl rootNode, string nameToSelect)
            {
            // Updating layout first gives the tree items their item containers before the search.
            rootNode.UpdateLayout();
            // Every item in Items must be an ItemsControl, because the foreach casts each one and
            // an item of another type throws InvalidCastException. Items that are not
            // TreeViewItems are skipped.
            foreach (ItemsControl c in rootNode.Items)
                {
                // Due to this statement only TreeViewItem:s are checked
                if (c is TreeViewItem) // Maybe unneccessary due to method defined on TreeViewItem
                    {
                    TreeViewItem tvi = (TreeViewItem)c;

                    // The match is by the element's Name, an exact comparison that is
                    // case-sensitive.
                    if (c.Name.Equals(nameToSelect))
                        {
                        tvi.IsSelected = true;
                        // Also calls TreeViewItem's non-public Select(true) through reflection,
                        // alongside setting IsSelected.
                        typeof(TreeViewItem).GetMethod("Select", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                            .Invoke(tvi, new object[] { true });
                        tvi.BringIntoView();

                        return true;
                        }
                    else
                        {
                        // Searches children depth-first, so the first match in document order
                        // wins.
                        if (tvi.Items != null && tvi.Items.Count > 0)
                            {
                            if (HotbarSetSelectedItem(tvi, nameToSelect))
                                {
                                // On the way back up, each ancestor of the match is expanded so
                                // the selected item is reachable.
                                tvi.IsExpanded = true;
                                return true;
                                }
                            }
                        }
                    }
                }
            // Returns false when no item in this subtree has the name; nothing is selected or
            // expanded in that case.
            return false;
            }

        /// <summary>
        /// The setter stores the value and refreshes the zoom, but updateZoomFactor reads the
        /// slider's current value, not _zoomFactor.
        /// </summary>
        public int ZoomFactor
            {
            get { return _zoomFactor; }
            set
                {
                _zoomFactor = value;
                updateZoomFactor();
                }
            }


        private void updateZoomFactor()
            {
            // Slider percent becomes a scale factor; for example 125 gives a ScaleTransform of
            // 1.25 in both directions on surroundingGrid.
            double zoom = (double)(zoomSlider.Value) / 100.0;
            this.surroundingGrid.LayoutTransform = new ScaleTransform(zoom, zoom);

            string zoomInPercent = zoomSlider.Value.ToString();
            // Keeps only the text before the first comma, so a slider value shown as 87,5 gives
            // the label "87%".
            int commaIndex = zoomInPercent.IndexOf(",");
            if (commaIndex >= 0)
                zoomInPercent = zoomInPercent.Substring(0, commaIndex);
            zoomInPercent += "%";
            zoomLabel.Content = zoomInPercent;
            }

        private void restoreZoomBtn_Click(object sender, RoutedEventArgs e)
            {
            // 100 means a scale of 1.0. The explicit update refreshes the transform and the label
            // as well.
            zoomSlider.Value = 100;
            updateZoomFactor();
            }


        private void CreateHelpIdFile_Click(object sender, RoutedEventArgs e)
            {
            }

        /// <summary>
        /// Shutdown order: release the multi-user login lock, exit the client library, close all
        /// views, then clear caches and session, mission, country, period-item and user-setting
        /// state.
        /// </summary>
        private void CloseBureau()
            {
            if (App.IsMultiUser)
                KlientDLLInstance.UserLock_LoginUnlock();

            ExitKlientDLLDatabase();

            mucContentControl.CloseAllMucs();

            ClearAllCaches();
            App.BureauServerAPI.ResetSessionData();
            Mission.ResetMissions(); // Is also reset in App.ResetProgramUserAppSettings, but not if the session is lost.
            Country.ResetCountries(); // Same goes for countries
            Bureau.CheckListFormSuc.ResetStoredPeriodItems();
            App.ResetProgramUserAppSettings();
            
            Trace.Write("CloseBureau Done.\n\n");


            // Title, status bar and menu visibility are refreshed last so they reflect the reset
            // session.
            this.SetTitle();
            App.UpdateStatusBarText();
            this.ShowAndEnableMenuItems();
            }


        private void ClearAllCaches()
            {
            CustomerListSuc.ResetCachedListOfProgramUsers();
            }

        /// <summary>
        /// Asks for confirmation only when someone is logged in. Answering No returns false and
        /// closes nothing. The query-save state is marked as not needed afterwards in both
        /// outcomes.
        /// </summary>
        private bool CloseBureau(string message)
            {
            WPFUtil.PLRecalcableSupport.PLRecalcableHelper.CheckQuerySaveDone();
            bool Result = true;
            if (App.IsLoggedIn)
                {
                if (Message.Query(message, MessageBoxButton.YesNo, MessageBoxResult.Yes) == MessageBoxResult.No)
                    Result = false;
                }

            if (Result)
                CloseBureau();
            WPFUtil.PLRecalcableSupport.PLRecalcableHelper.SetQuerySaveIsNotNeeded();
            return Result;
            }

        /// <summary>
        /// Always closes the current session and logs in anew. If the data directory belongs to
        /// another database, the error is shown and OpenBureau calls itself, so OnAfterLogin runs
        /// only for an accepted login.
        /// </summary>
        public void OpenBureau()
            {
            CloseBureau();
            App.ResetProgramUserAppSettings();
            Login();

            if (!CheckDatabaseId())
                {
                Message.Error(String.Format("Datakatalogen '{0}' hör inte samman med det här företaget.", App.CurrentSession.DataDirectoryInfo.BureauDataDirectory));
                this.OpenBureau();
                return;
                }
            OnAfterLogin();
            }

        private string ReadDBId()
            {
            // The database id is kept in DBInfo.cfg inside the bureau data directory.
            string cfgFile = Path.Combine(App.CurrentSession.DataDirectoryInfo.BureauDataDirectory, "DBInfo.cfg");
            if (File.Exists(cfgFile))
                {
                try
                    {
                    string currCfgFileContents = File.ReadAllText(cfgFile);
                    // Reads up to 40 characters starting 5 after the last "DBId=", which covers
                    // the 38-character braced form that WriteDBId writes. Without "DBId=",
                    // LastIndexOf gives −1 and reading starts at index 4. ToString yields the
                    // unbraced form for comparison.
                    Guid dbIdFromFile = new Guid(currCfgFileContents.SubstringSafe(currCfgFileContents.LastIndexOf("DBId=") + 5, 40));
                    return dbIdFromFile.ToString();
                    }
                catch (Exception e)
                    {
                    // A read or parse failure is logged and treated like a missing file, returning
                    // an empty string.
                    Trace.ExceptionWrite(String.Format("Error reading {0}.", cfgFile), e);
                    return string.Empty;
                    }
                }
            return string.Empty;
            }

        private void WriteDBId(string dbId)
            {
            string cfgFile = Path.Combine(App.CurrentSession.DataDirectoryInfo.BureauDataDirectory, "DBInfo.cfg");

            // Writes the id in braces after "DBId=" on a second line, the form that ReadDBId
            // parses.
            string cfgFileContents =
                "[Info]\r\nDBId={" + String.Format("{0}", dbId) + "}";
            try
                {
                File.WriteAllText(cfgFile, cfgFileContents);
                }
            catch (Exception e)
                {
                // A write failure is logged and then rethrown to the caller.
                Trace.ExceptionWrite(String.Format("Error writing {0}.", cfgFile), e);
                throw e;
                }
            }

        private bool CheckDatabaseId()
            {
            // Runs only when session data is loaded and a database name is set; otherwise the
            // directory is accepted.
            if (App.BureauServerAPI.IsSessionDataInitialized && !App.CurrentSession.DatabaseName.IsEmpty())
                {
                string dbIdFromDb = App.CurrentSession.Bureau.DatabaseId.ToString();
                string dbIdFromFile = ReadDBId();

                // A stored id that differs from the session database's id rejects the data
                // directory.
                if (!dbIdFromFile.IsEmpty() && !dbIdFromDb.StrEq(dbIdFromFile))
                    {
                    return false;
                    }

                // With no readable stored id, the session database's id is written, so later
                // openings can check the directory against this database.
                if (dbIdFromFile.IsEmpty() && !dbIdFromDb.IsEmpty())
                    {
                    WriteDBId(dbIdFromDb);
                    }
                }
            return true;
            }
        }
    }
