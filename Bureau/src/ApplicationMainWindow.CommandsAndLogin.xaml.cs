/*
 * Implements the main window's routed-command handlers and its startup login sequence. Each
 * command has an Execute handler that acts on the record shown in App.CurrentMuc, and a CanExecute
 * handler that enables the command from login state, session database type, authority checks and
 * the current record's fields. Many commands first call App.QuerySave and stop if the user
 * cancels, so unsaved edits are settled before another view or dialog opens. Resetting an online
 * link takes a DBLock, steps through three confirmation dialogs and writes the change through
 * App.BureauServerAPI. Login chooses between a first-login dialog, a training-database sign-in and
 * the regular login dialog, then saves the last-used login settings and refreshes the window.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows.Markup;
using System.Windows.Media;
using WPFUtil.MucSupport;
using WPFUtil;
using Util;
using Util.DataTypeExtension;
using Util.Diagnostics;
using Util.Mail;
using Util.Assembly;
using System.Collections.Generic;
using BureauServer;
using BureauServer.BusinessObjects;
using BureauServer.Helpers;
using static BureauServer.ServerBLL;
using Bureau.KlientDLL;
using Bureau.Settings;
using Alsavan.ManagedDBLock;
using WPFUtil.Cursor;
using Bureau.UserControls;
using System.Configuration;
using Bureau.BureauUtil;
using WPFUtil.Enums;
using System.Diagnostics;
using Bureau.Dialogs;
using WPFUtil.Message;
using Trace = Util.Diagnostics.Trace;

namespace Bureau
{
    public partial class ApplicationMainWindow : Window, INotifyPropertyChanged
    {
        #region GotoCustomerCustomer

        /// <summary>
        /// Acts only when the current view is a PersonMuc; for any other view, or no view, the
        /// command does nothing.
        /// </summary>
        private void ExecuteGotoCustomerCustomer(object sender, ExecutedRoutedEventArgs e)
        {
            MainUserControl muc = App.CurrentMuc;
            if (muc != null && muc is PersonMuc)
                (muc as PersonMuc).GotoCustomerCustomer();
        }

        #endregion // GotoCustomerCustomer

        #region About

        private void ExecuteAbout(object sender, ExecutedRoutedEventArgs e)
        {
            // Shown modally with the application's main window as owner, so the main window is
            // blocked until the dialog closes.
            new AboutDialog().ShowDialog(Application.Current.MainWindow);
        }
        #endregion // About

        #region CanExecuteGotoCustomer

        /// <summary>
        /// Enabled in two independent cases: a PersonMuc whose person has a customer tax id, or a
        /// TaskNoticeMuc with a selected grid row. Every other view leaves the command disabled.
        /// </summary>
        private void CanExecuteGotoCustomer(object sender, CanExecuteRoutedEventArgs e)
        {
            Boolean enable = false;
            MainUserControl muc = App.CurrentMuc;
            if (muc != null)
            {
                if (muc is PersonMuc && (muc as PersonMuc).HasCustomerTaxId())
                    enable = true;
                if (muc is TaskNoticeMuc && (muc as TaskNoticeMuc).TaskNoticeDataGrid.SelectedItem != null)
                    enable = true;
            }
            e.CanExecute = enable;
        }

        #endregion // CanExecuteGotoCustomer

        #region CanExecuteGotoCustomerCustomer

        private void CanExecuteGotoCustomerCustomer(object sender, CanExecuteRoutedEventArgs e)
        {
            Boolean enable = false;
            MainUserControl muc = App.CurrentMuc;
            if (muc != null)
                if (muc is PersonMuc)
                {
                    PersonMuc sucMuc = muc as PersonMuc;
                    // A PersonMuc without a loaded form keeps the command disabled; otherwise the
                    // form itself decides whether it is enabled.
                    if (sucMuc.sucForm != null)
                        enable = (sucMuc.sucForm as PersonFormSuc).IsGotoCustomerCustomerEnabled();
                }
            e.CanExecute = enable;
        }

        #endregion // CanExecuteGotoCustomerCustomer

        #region DisplayLinesOfTrade

        /// <summary>
        /// Opens the same view that DisplayMuc would show, but as a pop-up window. The view type is
        /// passed by name and resolved from the entry assembly. The result is whatever
        /// OpenPopUpWindow returns.
        /// </summary>
        public static object OpenLineOfTradeDialog()
        {
            return (Application.Current.MainWindow as ApplicationMainWindow).OpenPopUpWindow("Branscher",
                "LineOfTradeMuc", Assembly.GetEntryAssembly());
        }

        private void ExecuteDisplayLinesOfTrade(object sender, ExecutedRoutedEventArgs e)
        {
            // The parameter must equal the string "PopUp" for the pop-up path; a null or any other
            // parameter shows the view in the main window instead.
            if (e.Parameter != null && e.Parameter.Equals("PopUp"))
            {
                // Unsaved changes are settled before the pop-up opens. If the user cancels the
                // save prompt, nothing opens.
                if (App.QuerySave().IsCanceled)
                    return;
                OpenLineOfTradeDialog();
                return;
            }

            DisplayMuc(typeof(LineOfTradeMuc));
        }

        private void CanExecuteDisplayLinesOfTrade(object sender, CanExecuteRoutedEventArgs e)
        {
            // Needs a logged-in user, a session on the server database and the ShowLinesOfTrade
            // authority; if any one is missing the command is disabled.
            e.CanExecute = App.IsLoggedIn && App.CurrentSession.ServerDatabase &&
                App.HasAuthority(AuthorityItemEnum.ShowLinesOfTrade);
        }

        #endregion // DisplayLinesOfTrade

        #region DisplayCustomerCategory

        /// <summary>
        /// Same pattern as OpenLineOfTradeDialog, but for the customer category view.
        /// </summary>
        public static object OpenCustomerCategoryDialog()
        {
            return (Application.Current.MainWindow as ApplicationMainWindow).OpenPopUpWindow("Kundkategorier",
                "CustomerCategoryMuc", Assembly.GetEntryAssembly());
        }

        private void ExecuteDisplayCustomerCategory(object sender, ExecutedRoutedEventArgs e)
        {
            // As with lines of trade, only the parameter "PopUp" opens a separate window, and only
            // after the save prompt is not canceled.
            if (e.Parameter != null && e.Parameter.Equals("PopUp"))
            {
                if (App.QuerySave().IsCanceled)
                    return;
                OpenCustomerCategoryDialog();
                return;
            }

            DisplayMuc(typeof(CustomerCategoryMuc));
        }

        private void CanExecuteDisplayCustomerCategory(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = App.IsLoggedIn && App.CurrentSession.ServerDatabase &&
                App.HasAuthority(AuthorityItemEnum.ShowCustomerCategory);
        }

        #endregion // DisplayCustomerCategory

        #region DisplayPosts

        /// <summary>
        /// Same two-way dispatch as the other Display commands: "PopUp" opens a window after the
        /// save prompt, and anything else shows PostMuc in the main window.
        /// </summary>
        private void ExecuteDisplayPosts(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Parameter != null && e.Parameter.Equals("PopUp"))
            {
                if (App.QuerySave().IsCanceled)
                    return;
                OpenPostsDialog();
                return;
            }

            DisplayMuc(typeof(PostMuc));
        }

        private void CanExecuteDisplayPosts(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = App.IsLoggedIn && App.CurrentSession.ServerDatabase &&
                App.HasAuthority(AuthorityItemEnum.ShowPosts);
        }

        /// <summary>
        /// Opens the post view as a pop-up window, resolving the view type name from the entry
        /// assembly.
        /// </summary>
        public static object OpenPostsDialog()
        {
            return (Application.Current.MainWindow as ApplicationMainWindow).OpenPopUpWindow("Befattningar",
                "PostMuc", Assembly.GetEntryAssembly());
        }

        #endregion // DisplayPosts

        #region SyncVismaOnline

        /// <summary>
        /// Runs a synchronization with the online service after the user confirms in a dialog. The
        /// online status is checked twice: before the sync starts, and again after it so that a
        /// connection lost mid-run is reported instead of success.
        /// </summary>
        private void ExecuteSyncVismaOnline(object sender, ExecutedRoutedEventArgs e)
        {
            if (App.QuerySave().IsCanceled)
                return;

            OnlineSynchronizeDialog osd = new OnlineSynchronizeDialog();
            if (osd.ShowDialog(Application.Current.MainWindow) == WPFUtil.Enums.DialogResult.OK)
            {
                // If the service is already unreachable, an error is shown and no sync is
                // attempted.
                if (App.CurrentSession.OnlineStatus == OnlineAccessStatus.InAccessible)
                {
                    Message.Error("Kontakten med Vismas internettjänster är bruten. Synkroniseringen kunde därför inte genomföras. Du kommer att få ett meddelande när kontakt med Vismas internettjänster är upprättad igen.");
                    return;
                }

                // When HandleSynchronize returns false, this handler shows no message at all. Only
                // a true result leads to either the lost-connection error or the completion
                // message.
                if (OnlineUtil.HandleSynchronize())
                    if (App.CurrentSession.OnlineStatus == OnlineAccessStatus.InAccessible)
                        Message.Error("Förlorade kontakten med Vismas internettjänster. Synkroniseringen kunde ej slutföras.");
                    else
                        Message.Info("Synkronisering är klar.");
            }
        }

        private void CanExecuteSyncVismaOnline(object sender, CanExecuteRoutedEventArgs e)
        {
            // Available only when a user is logged in and the current bureau uses the online
            // service.
            e.CanExecute = App.IsLoggedIn && App.CurrentSession.Bureau.UsesOnline;
        }

        #endregion // SyncVismaOnline

        #region ResetVismaOnlineGuid

        /// <summary>
        /// Owns the lock created by the worker overload. The worker can return early right after it
        /// creates the lock, for example when AddWait fails or a dialog is declined, and this
        /// wrapper releases the lock in those cases.
        /// </summary>
        private void ExecuteResetVismaOnlineGuid(object sender, ExecutedRoutedEventArgs e)
        {
            DBLock dbLock = null;
            ExecuteResetVismaOnlineGuid(ref dbLock);
            if (dbLock != null)
                dbLock.Release();
        }

        /// <summary>
        /// Clears the online link of the customer or program user shown in the current view. The
        /// record is locked first, the user confirms through three dialogs in order, and then the
        /// record is updated. A view of any other type leaves both records null, so no lock is
        /// taken and no dialog is shown.
        /// </summary>
        private void ExecuteResetVismaOnlineGuid(ref DBLock dbLock)
        {
            Customer customer = null;
            ProgramUser programUser = null;
            string invokeInText = null;
            string attributeInText = null;
            bool isCompleted = false;

            if (App.QuerySave().IsCanceled)
                return;

            if (App.CurrentMuc is CustomerMuc)
            {
                customer = (App.CurrentMuc as CustomerMuc).GetCurrentCustomer();
                if (customer == null)
                    return;
                invokeInText = "kundens";
                attributeInText = "organisationsnummer";
                dbLock = new DBLock(LockType.HoldLockToEntryAssemblyClose);
                // If the lock cannot be obtained, the method returns before any dialog opens. The
                // lock object is still handed back through the ref parameter for release.
                if (!dbLock.AddWait(customer.CustomerId, "Kunden"))
                    return;
            }
            else if (App.CurrentMuc is ProgramUserMuc)
            {
                programUser = (App.CurrentMuc as ProgramUserMuc).GetCurrentProgramUser();
                if (programUser == null)
                    return;
                invokeInText = "medarbetarens";
                attributeInText = "e-postadress";
                // A program user is locked with a different lock type than a customer.
                dbLock = new DBLock(LockType.HoldLockToPersonChange);
                if (!dbLock.AddWait(programUser.ProgramUserId, "Medarbetaren"))
                    return;
            }

            // Each dialog must return OK before the next one opens; a cancel at any step ends the
            // method without changes.
            if (customer != null || programUser != null)
            {
                OnlineAdvancedStepOneDialog osaom = new OnlineAdvancedStepOneDialog() { InvokeInText = invokeInText };
                if (osaom.ShowDialog(Application.Current.MainWindow) == WPFUtil.Enums.DialogResult.OK)
                {
                    OnlineAdvancedStepTwoDialog osatd = new OnlineAdvancedStepTwoDialog() { InvokeInText = invokeInText };
                    if (osatd.ShowDialog(Application.Current.MainWindow) == WPFUtil.Enums.DialogResult.OK)
                    {
                        // For a program user the shown text is the employment number, a space and
                        // the display name. For example, employment number 12 gives "12 " followed
                        // by the name.
                        OnlineAdvancedStepThreeDialog osath = new OnlineAdvancedStepThreeDialog()
                        {
                            InvokeInText = invokeInText,
                            DisplayNumberAndName = (customer != null) ? customer.DisplayCustomerNoAndName :
                                programUser.EmploymentNo + " " + programUser.DisplayName
                        };
                        if (osath.ShowDialog(Application.Current.MainWindow) == WPFUtil.Enums.DialogResult.OK)
                        {
                            // Starts out as a failure status. Any path below that does not assign
                            // a new status reports this error. An example is a program user that
                            // is already InActive with no pending inactive sync, which skips the
                            // update block.
                            OpStatus opStatus = new OpStatus(OpStatus.eErrorCode.Unknown, String.Format(
                                "Borttagning av {0} koppling till Vismas internettjänster misslyckades.", invokeInText));

                            if (customer != null)
                                try
                                {
                                    // A non-null OriginalBusinessObject means the customer has an
                                    // edit in progress. The user must save first, because the
                                    // update below would otherwise start from a record that is
                                    // mid-edit.
                                    if (customer.OriginalBusinessObject != null)
                                    {
                                        Message.Error("Kunden håller på att ändras. Spara och försök igen.");
                                        return;
                                    }

                                    // First connect Offline users with Collaboration Service
                                    OnlineUtil.ConnectUsersToCollaborationService(customer, true);

                                    // The online company id is cleared and the whole customer is
                                    // written back. isCompleted is set only on this customer path,
                                    // and it triggers the Customer data-affected event further
                                    // down.
                                    customer.PrepareForUpdate();
                                    customer.OnlineCompanyGuid = null;
                                    opStatus = App.BureauServerAPI.Customers.Update(customer);
                                    isCompleted = true;
                                }
                                catch (Exception e)
                                {
                                    dbLock.Release();
                                    e.ToString();
                                }
                            else if (programUser != null)
                                if (programUser.ProgramUserStatus != ProgramUser.ProgramUserStatusEnum.InActive ||
                                    programUser.OnlineInactiveSyncPending)
                                {
                                    // The link of the user who is currently logged in cannot be
                                    // removed.
                                    if (programUser.ProgramUserId == App.CurrentSession.ProgramUser.ProgramUserId)
                                    {
                                        Message.Error("Det är inte tillåtet att ta bort kopplingen till Vismas internettjänster på den inloggade medarbetaren.");
                                        return;
                                    }

                                    if (programUser.OriginalBusinessObject != null)
                                    {
                                        Message.Error("Medarbetaren håller på att ändras. Spara och försök igen.");
                                        return;
                                    }

                                    programUser.PrepareForUpdate();
                                    // The real status and pending flag are saved so they can be
                                    // put back. The user is then marked InActive with a pending
                                    // sync, so that ManageEmployees handles the user as one to
                                    // remove from the online service.
                                    ProgramUser.ProgramUserStatusEnum status = programUser.ProgramUserStatus;
                                    bool inactiveSyncPending = programUser.OnlineInactiveSyncPending;
                                    programUser.ProgramUserStatus = ProgramUser.ProgramUserStatusEnum.InActive;
                                    programUser.OnlineInactiveSyncPending = true;
                                    if (!OnlineUtil.ManageEmployees(Application.Current.MainWindow, programUser, true))
                                    {
                                        // Something wrong happened while renmoving Employee online. Don't remove programUser.
                                        programUser.OriginalBusinessObject = null;
                                        // The temporary InActive values are rolled back and the
                                        // edit state is cleared, so the local record ends up as it
                                        // was before the attempt.
                                        programUser.ProgramUserStatus = status;
                                        programUser.OnlineInactiveSyncPending = inactiveSyncPending;
                                        opStatus = new OpStatus(OpStatus.eErrorCode.Unknown, "Synkningen med Vismas internettjänster misslyckades");
                                    }
                                    else
                                    {
                                        // A new edit is started and the saved status and pending
                                        // flag are restored, so only the online user id changes in
                                        // the stored record.
                                        programUser.PrepareForUpdate();
                                        programUser.ProgramUserStatus = status;
                                        programUser.OnlineInactiveSyncPending = inactiveSyncPending;
                                        programUser.OnlineUserGuid = null;
                                        opStatus = App.BureauServerAPI.ProgramUsers.Update(programUser);
                                        // Clearing OriginalBusinessObject ends the edit state, so
                                        // the check above no longer treats the user as being
                                        // changed.
                                        programUser.OriginalBusinessObject = null;
                                        // Databinding
                                        PLBase.RaiseAppDataAffectedEvent(Application.Current.MainWindow,
                                            new AppDataAffectedEventArgs(AppDataAffectedEventArgs.DataAffectedByEnum.OnlineSync,
                                                typeof(ProgramUser)));
                                    }
                                }

                            if (opStatus.IsOK)
                            {
                                // On success the user is asked to compare the identifying field
                                // with the one in the online service. Placeholder 0 is the
                                // whose-text, 1 is the field name (organisation number or e-mail
                                // address) and 2 is the product name.
                                Message.InfoWithTitle(String.Format("Du bör nu kontrollera att {0} {1} i {2} stämmer överens med {0} {1} på ralverel.se. Om dessa inte stämmer, ändra i {2} och spara.",
                                    invokeInText, attributeInText, AssemblyInfo.EntryAssemblyProduct), "Återställ koppling");
                            }
                            else
                            {
                                Message.Error(opStatus.ErrorText);
                            }

                            // Only the customer path raises its event here; the program user path
                            // raises its own event right after its update.
                            if (isCompleted)
                                PLBase.RaiseAppDataAffectedEvent(Application.Current.MainWindow,
                                    new AppDataAffectedEventArgs(AppDataAffectedEventArgs.DataAffectedByEnum.OnlineSync,
                                        typeof(Customer)));
                        }
                    }
                }
            }
            // Release lock
            dbLock.Release();
        }

        private void CanExecuteResetVismaOnlineGuid(object sender, CanExecuteRoutedEventArgs e)
        {
            // Each flag needs both the right view type and a loaded current record.
            Boolean customerEnabled = (App.CurrentMuc is CustomerMuc) && (App.CurrentMuc as CustomerMuc).GetCurrentCustomer() != null;
            Boolean programUserEnabled = (App.CurrentMuc is ProgramUserMuc) && (App.CurrentMuc as ProgramUserMuc).GetCurrentProgramUser() != null;
            // Also requires online use, a server database session and the advanced online
            // authority.
            e.CanExecute = App.IsLoggedIn && App.CurrentSession.Bureau.UsesOnline &&
                App.CurrentSession.ServerDatabase && (customerEnabled | programUserEnabled) &&
                App.HasAuthority(AuthorityItemEnum.AdvancedGalbemexOnline);
        }

        #endregion // ResetVismaOnlineGuid

        #region SendSMSVismaOnline

        private void ExecuteSendSMSVismaOnline(object sender, ExecutedRoutedEventArgs e)
        {
            // Starts as an empty array, so a view of another type gives a count of zero and no
            // dialog opens.
            string[] mobileNumbers = new string[] { };
            Guid[] customerIds = null;

            if (App.CurrentMuc is CustomerMuc)
            {
                mobileNumbers = new string[] { (App.CurrentMuc as CustomerMuc).GetCurrentCustomer().PhoneMobile };
                // Customer ids are passed only for a customer. For a program user or a person the
                // ids stay null and only the phone number goes to the dialog.
                customerIds = new Guid[] { (App.CurrentMuc as CustomerMuc).GetCurrentCustomer().CustomerId };
            }
            else if (App.CurrentMuc is ProgramUserMuc)
            {
                mobileNumbers = new string[] { (App.CurrentMuc as ProgramUserMuc).GetCurrentProgramUser().PhoneMobileWork };
            }
            else if (App.CurrentMuc is PersonMuc)
            {
                mobileNumbers = new string[] { (App.CurrentMuc as PersonMuc).GetCurrentPerson().PhoneMobile };
            }

            if (mobileNumbers.Count() > 0)
                SMSSendDialog.ShowSMSSendDialog(this, mobileNumbers, customerIds, true);
        }

        private void CanExecuteSendSMSVismaOnline(object sender, CanExecuteRoutedEventArgs e)
        {
            // Each flag needs the matching view type, a loaded record and a mobile number on that
            // record, which is the work mobile for a program user.
            Boolean customerEnabled = (App.CurrentMuc is CustomerMuc) &&
                (App.CurrentMuc as CustomerMuc).GetCurrentCustomer() != null &&
                (App.CurrentMuc as CustomerMuc).GetCurrentCustomer().HasPhoneMobile;
            Boolean programUserEnabled = (App.CurrentMuc is ProgramUserMuc) &&
                (App.CurrentMuc as ProgramUserMuc).GetCurrentProgramUser() != null &&
                (App.CurrentMuc as ProgramUserMuc).GetCurrentProgramUser().HasPhoneMobileWork;
            Boolean personEnabled = (App.CurrentMuc is PersonMuc) &&
                (App.CurrentMuc as PersonMuc).GetCurrentPerson() != null &&
                (App.CurrentMuc as PersonMuc).GetCurrentPerson().HasPhoneMobile;
            e.CanExecute = App.IsLoggedIn && App.CurrentSession.Bureau.UsesOnline &&
                (customerEnabled | programUserEnabled | personEnabled);
        }

        #endregion // SendSMSVismaOnline

        #region StartVismaTime

        /// <summary>
        /// Launches the external time program at the path from local settings, passing the bureau's
        /// time database name as the argument. Any exception, such as a bad path, is turned into an
        /// error message that points the user to the program settings.
        /// </summary>
        private void ExecuteStartVismaTime(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                if (!CanStartVismaTime())
                    return;

                string path = (System.Windows.Application.Current as App).LocalSettings.PathSettings.GetProgramPath(ApplEnum.Tid);
                string arguments = App.CurrentSession.Bureau.DatabaseNameTime;
                Process.Start(path, arguments);
            }
            catch
            {
                Message.Error("Kunde inte starta Visma Tid.\r\nKontrollera sökvägen under programinställningar.");
            }
        }

        private void CanExecuteStartVismaTime(object sender, CanExecuteRoutedEventArgs e)
        {
            try
            {
                // Whether the program path is set is computed on the first query and then reused,
                // so later CanExecute calls skip the settings lookup.
                if (isVismaTimeInstalled == null)
                    isVismaTimeInstalled = ((System.Windows.Application.Current) as App).LocalSettings.PathSettings.GetProgramPath(ApplEnum.Tid).IsEmpty() == false;

                // An exception while evaluating, for example with no current session, disables the
                // command after it is traced.
                e.CanExecute = isVismaTimeInstalled.Value && App.IsLoggedIn && CanStartVismaTime();
            }
            catch(Exception ex)
            {
                Trace.ExceptionWrite("Exception in CanExecuteStartVismaTime", ex);
                e.CanExecute = false;
            }
        }

        private Boolean CanStartVismaTime()
        {
            // The bureau's time-integration flag decides whether the time program may be started.
            return App.CurrentSession.Bureau.CheckIntegrationTime;
        }

        #endregion // StartVismaTime

        #region SendEmail

        /// <summary>
        /// Takes the recipient name and address from the current customer, program user or person,
        /// with the work address for a program user. It opens a mail dialog only when the address
        /// is valid and the name is not empty. A view of any other type leaves both strings empty
        /// and leads to the invalid-address error.
        /// </summary>
        private void ExecuteSendEmail(object sender, ExecutedRoutedEventArgs e)
        {
            String recipientName = String.Empty;
            String recipientAddress = String.Empty;
            if (App.CurrentMuc is CustomerMuc)
            {
                recipientName = (App.CurrentMuc as CustomerMuc).GetCurrentCustomer().DisplayName;
                recipientAddress = (App.CurrentMuc as CustomerMuc).GetCurrentCustomer().Email;
            }
            else if (App.CurrentMuc is ProgramUserMuc)
            {
                recipientName = (App.CurrentMuc as ProgramUserMuc).GetCurrentProgramUser().DisplayName;
                recipientAddress = (App.CurrentMuc as ProgramUserMuc).GetCurrentProgramUser().EmailWork;
            }
            else if (App.CurrentMuc is PersonMuc)
            {
                recipientName = (App.CurrentMuc as PersonMuc).GetCurrentPerson().DisplayName;
                recipientAddress = (App.CurrentMuc as PersonMuc).GetCurrentPerson().Email;
            }

            if (recipientAddress.IsValidEmail() && !recipientName.IsEmpty())
            {
                MapiMailMessage msg = new MapiMailMessage();
                msg.Recipients.Add(recipientAddress, recipientName, MapiMailMessage.RecipientType.To);
                msg.ShowDialog();
            }
            else
            {
                // The address is checked first. If both the address and the name are bad, only the
                // address error is shown.
                if (!recipientAddress.IsValidEmail())
                    Message.Error("E-postadressen är ofullständig eller inte giltig.");
                else
                    Message.Error("Addressatens namn saknas.");
            }
        }

        private void CanExecuteSendEmail(object sender, CanExecuteRoutedEventArgs e)
        {
            Boolean customerEnabled = (App.CurrentMuc is CustomerMuc) && (App.CurrentMuc as CustomerMuc).GetCurrentCustomer() != null && (App.CurrentMuc as CustomerMuc).GetCurrentCustomer().HasEmail;
            Boolean programUserEnabled = (App.CurrentMuc is ProgramUserMuc) && (App.CurrentMuc as ProgramUserMuc).GetCurrentProgramUser() != null && (App.CurrentMuc as ProgramUserMuc).GetCurrentProgramUser().HasEmailWork;
            Boolean personEnabled = (App.CurrentMuc is PersonMuc) && (App.CurrentMuc as PersonMuc).GetCurrentPerson() != null && (App.CurrentMuc as PersonMuc).GetCurrentPerson().HasEmail;
            // Unlike the other commands, this one does not check login state; it depends only on a
            // current record with an e-mail address.
            e.CanExecute = customerEnabled | programUserEnabled | personEnabled;
        }

        #endregion // ExecuteSendEmail

        #region Helpers

        /// <summary>
        /// Walks up the visual tree, starting with the element itself, and returns the first
        /// element of type T. It returns null when no ancestor matches or when element is null.
        /// </summary>
        public static T FindVisualParent<T>(UIElement element) where T : UIElement
        {
            var parent = element;
            while (parent != null)
            {
                var correctlyTyped = parent as T;
                if (correctlyTyped != null)
                {
                    return correctlyTyped;
                }

                parent = VisualTreeHelper.GetParent(parent) as UIElement;
            }

            return null;
        }

        /// <summary>
        /// Finds the tree view item containing the element directly under the mouse pointer. It
        /// returns null when the pointer is not over any item.
        /// </summary>
        public static TreeViewItem GetMouseTreeViewItem(TreeView treeViewObject)
        {
            TreeViewItem tvi = FindVisualParent<TreeViewItem>(Mouse.DirectlyOver as UIElement);
            if (tvi == null)
                return null;

            return tvi;
        }

        /// <summary>
        /// Moves the hotbar selection to the named item and runs its command if it is a
        /// CustomTreeViewItem. Returns false when the name is not found or the item is already
        /// selected. It also returns false when setting IsSelected does not take, so no command
        /// runs in that case.
        /// </summary>
        public Boolean SelectHotBarItem(string nameToSelect)
        {
            TreeViewItem treeViewItemToSelect = tvHotbarMenu.FindName(nameToSelect) as TreeViewItem;
            TreeViewItem selectedItem = tvHotbarMenu.SelectedItem as TreeViewItem;
            // A different selected item is deselected first, so only one item is selected at a
            // time.
            if (selectedItem != null && treeViewItemToSelect != selectedItem && selectedItem.IsSelected)
            {
                selectedItem.IsSelected = false;
            }
            if (treeViewItemToSelect != null && treeViewItemToSelect.IsSelected == false)
            {
                treeViewItemToSelect.IsSelected = true;
                // Reading IsSelected back detects a selection that was rejected while being set;
                // in that case no command runs.
                if (treeViewItemToSelect.IsSelected == false)
                    return false;
                if (treeViewItemToSelect is CustomTreeViewItem)
                    (treeViewItemToSelect as CustomTreeViewItem).ExecuteCommand();

                return treeViewItemToSelect.IsSelected;
            }

            return false;
        }
        #endregion  // Helpers

        #region Event handlers

        /// <summary>
        /// Selection is handled here instead of by the TreeView. A click on an item first prompts
        /// to save, and selects the item only if the prompt is not canceled.
        /// </summary>
        private void hotbar_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            TreeViewItem tvi = GetMouseTreeViewItem(tvHotbarMenu);
            if (tvi != null)
            {
                if (!App.QuerySave().IsCanceled)
                    SelectHotBarItem(tvi.Name);
                // The click is marked handled even when the save is canceled, which stops the
                // TreeView from changing the selection by itself.
                e.Handled = true;
            }
        }

        #endregion // Event handlers

        #region Settings

        #region ShowUserConfig

        /// <summary>
        /// Opens the per-user configuration file path in Explorer and copies that path to the
        /// clipboard. The true argument keeps the clipboard data after the application exits.
        /// </summary>
        private void ShowUserConfig(object sender, RoutedEventArgs e)
        {
            var cfg = System.Configuration.ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal);
            Process.Start("explorer.exe", cfg.FilePath);
            Clipboard.SetDataObject(cfg.FilePath, true);
        }
        #endregion

        #endregion // Settings

        #region Login

        /// <summary>
        /// Returns true when a login or empty-database session was established. Without a server
        /// connection it goes straight to the login dialog. No databases, a training database or a
        /// failed lookup lead to the first-login dialog; otherwise the regular login dialog opens.
        /// Every path that does not return early then saves login settings and refreshes the
        /// window.
        /// </summary>
        private bool Login()
        {
            int performTest = Trace.PerformanceTestStart("Login");
            Boolean trainingDB = false;
            Boolean showLoginDialog = false;
            bool loggedIn = false;

            // Read bureaus from current database
            StartUpText = "Inloggning läser in byråer...";
            List<DatabaseInfoHelper.DatabaseInfo> dbInfo;

            if (!AppInfo.StartWithoutServer)
            {
                // trainingDB is set through the out parameter and decides, together with the
                // count, which dialog opens.
                dbInfo = DatabaseInfoHelper.GetDatabases(out trainingDB, false, true);
                if (dbInfo == null)
                    Trace.Write("Login: DatabaseInfoHelper.GetDatabases return null.");
                else if (dbInfo.Count == 0)
                    Trace.Write("Login: DatabaseInfoHelper.GetDatabases return 0 databases.");

                StartUpText = "Inloggning...";
                // Example: two databases with trainingDB false skip the first-login dialog and
                // open the regular login dialog. A null list, an empty list or a training database
                // opens the first-login dialog.
                if (dbInfo == null || trainingDB || dbInfo.Count == 0)
                {
                    // The dialog gets true only for exactly one database that is a training
                    // database.
                    FirstLoginDialog wdow = new FirstLoginDialog((dbInfo != null && dbInfo.Count == 1) && trainingDB);
                    StartUpText = "Upprättar kontakt med databasen ...";
                    // The startup window is hidden while the modal dialog is open and shown again
                    // afterwards, so it cannot cover the dialog.
                    if (startUpWindow != null)
                        startUpWindow.Hide();
                    var result = wdow.ShowDialog(this);
                    if (startUpWindow != null)
                        startUpWindow.Show();
                    
                    if (result == WPFUtil.Enums.DialogResult.OK)
                    {
                        if (wdow.OpenTrainingBureau)
                        {
                            // The training path connects to the first database and reads the
                            // bureau stored under the empty Guid. It checks that the database
                            // version is current or updateable, then signs in the user with the
                            // training signature.
                            App.CurrentSession.SetDatabaseName(dbInfo[0].DatabaseName);
                            App.BureauServerAPI.AddBureauFieldsIfNeededYYMMDD(App.CurrentSession.DatabaseName);
                            BureauServer.BusinessObjects.Bureau bureau = App.BureauServerAPI.Bureaus.Get(Guid.Empty);
                            if (bureau == null)
                                Trace.Write("Login(): App.BureauServerAPI.Bureaus.Get(Guid.Empty) returned null");
                            if (bureau != null)
                            {
                                DBVersionEnum dbVersion = App.BureauServerAPI.CheckDBVersion(bureau.BureauId);
                                if (dbVersion == DBVersionEnum.Current || dbVersion == DBVersionEnum.Updateable)
                                {
                                    String loginSignature = DatabaseInfoHelper.GetTrainingSignature();
                                    ProgramUser programUser = App.BureauServerAPI.ProgramUsers.GetProgramUserBySignature(bureau.BureauId, loginSignature, null);
                                    if (programUser != null)
                                    {
                                        App.CurrentSession.ProgramUser = programUser;
                                        // The bureau is set only while InitKlientDLLDatabase runs
                                        // and is cleared again afterwards. If initialization
                                        // fails, the whole login returns false.
                                        App.CurrentSession.Bureau = bureau;
                                        if (!InitKlientDLLDatabase())
                                            return false;
                                        App.CurrentSession.Bureau = null;

                                        // In single-user mode the lock value is 0, so login always
                                        // succeeds here. In multi-user mode the login lock call
                                        // must return 0.
                                        loggedIn = ((App.IsMultiUser ? KlientDLLInstance.UserLock_LoginLock(programUser.ProgramUserId) : 0) == 0);
                                    }
                                }
                                else
                                {
                                    Trace.Write($"CheckDBVersion returns: {dbVersion}");
                                    showLoginDialog = true;
                                }
                            }

                            // Any failure on the training path (no bureau, no user, or a lock
                            // error) shows an error and falls back to the regular login dialog. An
                            // unsupported version falls back to the dialog without this error only
                            // when a user was found.
                            if (!loggedIn)
                            {
                                Message.Error("Övningsbolaget saknas eller så saknas användare SE.");
                                showLoginDialog = true;
                            }
                        }
                        else
                            CreateBureau();
                    }
                }
                else
                    showLoginDialog = true;
            }
            else
            {
                // Without a server there is no database list, so the login dialog can only offer
                // local databases.
                dbInfo = new List<DatabaseInfoHelper.DatabaseInfo>();
                showLoginDialog = true;
            }

            LoginSettings loginSettings = (App.Current as App).LocalSettings.LoginSettings;
            if (showLoginDialog)
            {
                LoginDialog login = new LoginDialog(dbInfo);
                // With no server and no local databases, no login is possible and the method
                // returns false before the window is refreshed.
                if (!login.HasLocalDatabases && AppInfo.StartWithoutServer)
                {
                    Message.Error("Det finns inga utcheckade byråer och ingen kontakt med servern. Det går därför inte att logga in.");
                    return false;
                }

                login.LoginType = loginSettings.LastLoginType;
                StartUpText = "Upprättar kontakt med databasen ...";
                if (startUpWindow != null)
                    startUpWindow.Hide();
                var result = login.ShowDialog(this);
                if (startUpWindow != null)
                    startUpWindow.Show();

                if (result == WPFUtil.Enums.DialogResult.OK)
                {
                    // An OK result counts only if a user is now logged in or the dialog opened an
                    // empty database. The chosen login type is remembered only in that case.
                    if (App.IsLoggedIn || login.EmptyDatabase)
                    {
                        loggedIn = true;
                        loginSettings.LastLoginType = login.LoginType;
                    }
                }
            }

            using (WaitCursor wc = new WaitCursor())
            {
                if (loggedIn)
                {
                    loginSettings.LastUsedDatabaseName = App.CurrentSession.DatabaseName;
                    loginSettings.LastUsedSQLServerInstance = App.CurrentSession.DatabaseServerInstance;
                    // With an empty database there is no program user, so an empty signature is
                    // stored.
                    if (App.IsLoggedIn)
                        loginSettings.LastUsedSignature = App.CurrentSession.ProgramUser.Signature;
                    else
                        loginSettings.LastUsedSignature = String.Empty;
                    loginSettings.Save();

                    try
                    {
                        // A SQL error at this step is treated as fatal: an error is shown, a
                        // forced shutdown is flagged and the window is closed.
                        App.ResetProgramUserAppSettings();
                        App.InitBureau(Guid.Empty);
                    }
                    catch (System.Data.SqlClient.SqlException e)
                    {
                        Message.Error(String.Format("Programmet kan inte få kontakt med SQL-servern {0}. Kontrollera att den är korrekt installerad. Programmet avslutas.", App.CurrentSession.DatabaseServerInstance));
                        Trace.Write(String.Format("The application is unable to contact the SQL-server {0}. Check that the server is correctly installed. The application is terminated.\n\nException: {1}", App.CurrentSession.DatabaseServerInstance, e.ToString()));
                        App.IsDuringForcedShutdown = true;
                        Close();
                    }
                }

                // These refresh steps run whether or not login succeeded, so the title and menus
                // match the final state. The client DLL database is updated only after a
                // successful login.
                LoadSettings();
                SetTitle();
                ShowAndEnableMenuItems();
                if (loggedIn)
                    UpdateKlientDLLDatabase();
                UpdateTooltips();
            }

            // A successful login with no program user is the empty-database case. The view jumps
            // to the program user list marked as a first login, so that a user can be created.
            if (App.CurrentSession != null && App.CurrentSession.ProgramUser == null && loggedIn)
            {
                ListFormMucBase.GotoRecord(typeof(ProgramUserMuc), new ActivateMucInfo("FirstLoginNewDb"));
            }

            // Ends the timing measurement that was started at the top of the method.
            Trace.PerformanceTestStop(performTest);
            return loggedIn;
        }

        #endregion // Login

    }
}
