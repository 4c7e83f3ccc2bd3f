/*
 * Links the desktop bureau program to an online service for employee and customer sync, single-use
 * login links, start-page addresses and SIE uploads, and turns service faults into Swedish
 * messages. Most calls follow one pattern: GetPassword supplies the work-email password,
 * credentials go on the request, and an AuthenticationError fault sets resetPassword so the next
 * loop pass asks again. HandleSynchronize chains bureau linking, employee sync, customer
 * collaborations and consultant assignments. Shared state is App.CurrentSession.OnlineStatus,
 * moved between InAccessible, Reconnect and Accessible by OnlineInaccessible, a background poller
 * and OnlineAccessible, plus the static dontSaveToDB flag.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.ServiceModel;
using System.Text;
using System.Threading;
using System.Web;
using System.Windows;
using System.Windows.Input;
using BureauServer;
using BureauServer.BusinessObjects;
using System.IO;
using static BureauServer.BusinessObjects.CustomerApplicationSelections;
using static BureauServer.BusinessObjects.CustomerMissionSelections;
using Bureau.Dialogs;
using Util;
using Util.DataTypeExtension;
using Util.Assembly;
using Util.Diagnostics;
using Util.IO;
using Util.DataTypes;
using WPFUtil;
using WPFUtil.CommonDialogs;
using WPFUtil.Dialog;
using WPFUtil.Message;
using Galbemex.Online.Comm;
using EmployeeManagement = Galbemex.Online.Comm.EmployeeManagement.EmployeeManagement;
using SystemInformation = Galbemex.Online.Comm.SystemInformation.SystemInformation;
using LoginToken = Galbemex.Online.Comm.LoginToken.LoginToken;
using SIEUploadService = Galbemex.Online.Comm.SIEUploadService.UploadService;
using CollaborationService = Galbemex.Online.Comm.CollaborationService.CollaborationService;
using OrgNo = Util.DataTypes.OrgNo;
using Trace = Util.Diagnostics.Trace;
using Debug = Util.Diagnostics.Debug;

namespace Bureau.BureauUtil
{
    public class OnlineUtil
    {
        private static string OfflinePage = "MyPage\\offline.htm";
        private static string LoadingPage = "MyPage\\loading.htm";

        /// <summary>
        /// Swedish user-facing text per VOStatus, read by GetSoapFaultErrorText. Ok, Error,
        /// EmployeeNotApprovedLicence, ArgumentError and ArgumentNullError have no entry here, so
        /// those statuses get the generic connection message instead. Several texts send the user
        /// to the web site to act, such as TemporaryPassword and the SMS licence ones.
        /// </summary>
        private static Dictionary<VOStatus, string> ErrorTexts = new Dictionary<VOStatus, string>()
        {
            {VOStatus.UserNotFoundInCustomer, "Användaren saknas för angiven kund."},
            {VOStatus.AuthenticationError, "Felaktig e-postadress, lösenord eller så är användaren inaktiverad på ralverel.se. Kontrollera uppgifterna och försök igen.\r\n\r\nObservera att det är ditt lösenord till ralverel.se som ska anges."},
            {VOStatus.CustomerIdNotFound, "Kunden kunde inte hittas."},
            {VOStatus.UserNotFound, "Användaren kunde inte hittas på ralverel.se."},
            {VOStatus.CollaborationUserNotFound, "Användaren är inte kopplad till samarbetet."},
            {VOStatus.CollaborationNotFound, "Samarbetet kunde inte hittas."},
            {VOStatus.CollaborationServiceNotFound, "Felaktig typ av samarbete."},
            {VOStatus.CollaborationError, "Samarbetetsfel."},
            {VOStatus.CollaborationServiceManagerNotFound, "Samarbete är inte upprättat."},
            {VOStatus.InvitationError, "Inbjudningsfel."},
            {VOStatus.BadConfirmTransaction, "Inget transaktionsID eller Status OK specificerat."},
            {VOStatus.BadExternalResponse, "Kan inte tolka svaret från datakällan."},
            {VOStatus.ConversionError, "Formatkonvertering kunde inte genomföras. Kontakta Ralverel support."},
            {VOStatus.InternalCommunicationError, "Internt fel i kommunikationen med informationsservern."},
            {VOStatus.ObjectAlreadyWatched, "Företaget är redan bevakat."},
            {VOStatus.TemporaryPassword, "Du behöver byta ut ditt temporära lösenord innan du kan använda tjänsten. Detta gör du genom att logga in på ralverel.se."},
            {VOStatus.MissingOrganisationNumber, "Organisationsnummer måste fyllas i under Byråinställningar."},
            {VOStatus.UnknownExternalUserName, "Okänt användarnamn."},
            {VOStatus.UnknownThreeLetterISOLanguageName, "Felaktig språkkod."},
            {VOStatus.UserLicenceError, "Avtalsvillkoren har inte godkänts av användaren."},
            {VOStatus.SmsUserLicenceError, "Innan du använder SMS-tjänsten måste du godkänna avtalsvillkoren. Gå till Min sida på ralverel.se och välj Vismas internettjänster."},
            {VOStatus.AccessDenied, "Tillgång till tjänsten saknas för aktuell användare eller aktivt företag."},
            {VOStatus.MessageTextTooShort, "Meddelandet innehåller för få tecken."},
            {VOStatus.InvalidMessageText, "Meddelandet innehåller felaktiga tecken."},
            {VOStatus.MessageTextTooLong, "Meddelandet innehåller för många tecken."},
            {VOStatus.InvalidSenderText, "Felaktig avsändare."},
            {VOStatus.BlockedCompany, "Någon av era klienter har spärrats från tjänsten. Kontakta Ralverel support."},
            {VOStatus.TooManyReceivers, "För många mottagare."},
            {VOStatus.CustomerNoSmsAccess, "Din byrå har inte aktiverat SMS-tjänsten. Gå till Min sida på ralverel.se och välj Vismas internettjänster."},
            {VOStatus.EmployeeNoSmsAccess, "Du saknar behörighet för att skicka SMS.\nKontakta din byråadministratör för att få tillgång till tjänsten."},
            {VOStatus.UserNotAuthorisationError, "Du saknar behörighet att synkronisera medarbetare mot ralverel.se."},
            {VOStatus.LoginExpired, "Inloggningen till ralverel.se misslyckades på grund av att lösen gått ut."},
            {VOStatus.UserNotActvatedVC, "Lösenordet har inte konverterats till Visma Connect."},
        };

        /// <summary>
        /// Outcome codes for online calls. Apart from Ok, which GetPassword uses as its starting
        /// value, values come from GetErrorCodeFromSoapFault matching exception type names in fault
        /// text, with Error as its fallback when nothing matches. AuthenticationError is the code
        /// the login loops in this class treat as retryable with a new password.
        /// </summary>
        public enum VOStatus
        {
            Ok,
            Error,
            UserNotFoundInCustomer,
            AuthenticationError,
            CustomerIdNotFound,
            UserNotFound,
            CollaborationUserNotFound,
            CollaborationNotFound,
            CollaborationServiceNotFound,
            CollaborationError,
            CollaborationServiceManagerNotFound,
            InvitationError,
            BadConfirmTransaction,
            BadExternalResponse,
            ConversionError,
            InternalCommunicationError,
            MissingOrganisationNumber,
            ObjectAlreadyWatched,
            TemporaryPassword,
            UnknownExternalUserName,
            UnknownThreeLetterISOLanguageName,
            UserLicenceError,
            SmsUserLicenceError,
            AccessDenied,
            MessageTextTooShort,
            InvalidMessageText,
            MessageTextTooLong,
            InvalidSenderText,
            BlockedCompany,
            TooManyReceivers,
            CustomerNoSmsAccess,
            EmployeeNoSmsAccess,
            EmployeeNotApprovedLicence, ArgumentError, ArgumentNullError, UserNotAuthorisationError, LoginExpired, UserNotActvatedVC,
        }

        /// <summary>
        /// True while a background OnlineAccessibility poller is running. OnlineInaccessible sets
        /// it after starting the thread and the poller clears it once the service answers, so later
        /// calls to OnlineInaccessible skip starting another poller.
        /// </summary>
        public static bool CheckingAccessToVismaOnline { get; set; }

        /// <summary>
        /// Read by ProcessManageEmployeeResponse: when true, remote changes are neither copied onto
        /// ProgramUser objects nor saved. The ManageEmployees overload taking DontSaveToDB is the
        /// one that sets it, and it puts the flag back to false after its call returns.
        /// </summary>
        private static bool dontSaveToDB = false;

        /// <summary>
        /// Puts login credentials on one of three request types and reports whether it could. A
        /// user with OnlineUserGuid gets Credentials2 (user id and password); otherwise a non-empty
        /// work email gets Credentials1 (user name and password), and the other set is nulled so
        /// the request carries one kind. CompanyId is the bureau's OnlineBureauGuid read with
        /// .Value, so the bureau must be linked first. It returns false when the bureau does not
        /// use online services, for any other request type, or when the user has neither GUID nor
        /// email; callers then give up the call.
        /// </summary>
        private static bool CreateRequestObjects(string pwd, object request)
        {
            if (!App.CurrentSession.Bureau.UsesOnline)
            {
                return false;
            }

            // The branches repeat the same steps because each request type uses credential DTO
            // types from its own namespace; a new request type needs its own branch here or it
            // ends in the final else and returns false.
            if (request is Galbemex.Online.Comm.EmployeeManagement.ManageEmployeesRequest)
            {
                Galbemex.Online.Comm.EmployeeManagement.ManageEmployeesRequest manageEmployeesRequest = request as Galbemex.Online.Comm.EmployeeManagement.ManageEmployeesRequest;

                if (App.CurrentSession.ProgramUser.OnlineUserGuid.HasValue)
                {
                    manageEmployeesRequest.Credentials2 = new Galbemex.Online.Comm.EmployeeManagement.Credentials2Dto();
                    manageEmployeesRequest.Credentials2.UserId = App.CurrentSession.ProgramUser.OnlineUserGuid.Value;
                    manageEmployeesRequest.Credentials2.Password = pwd;
                    manageEmployeesRequest.Credentials2.CompanyId = App.CurrentSession.Bureau.OnlineBureauGuid.Value;
                    manageEmployeesRequest.Credentials1 = null;

                    return true;
                }
                else if (!App.CurrentSession.ProgramUser.EmailWork.IsEmpty())
                {
                    manageEmployeesRequest.Credentials1 = new Galbemex.Online.Comm.EmployeeManagement.CredentialsDto();
                    manageEmployeesRequest.Credentials1.UserName = App.CurrentSession.ProgramUser.EmailWork;
                    manageEmployeesRequest.Credentials1.Password = pwd;
                    manageEmployeesRequest.Credentials1.CompanyId = App.CurrentSession.Bureau.OnlineBureauGuid.Value;
                    manageEmployeesRequest.Credentials2 = null;

                    return true;
                }
            }
            else if (request is Galbemex.Online.Comm.CollaborationService.ConnectUsersToCollaborationServiceRequest)
            {
                Galbemex.Online.Comm.CollaborationService.ConnectUsersToCollaborationServiceRequest connectUsersToCollaborationServiceRequest =
                    request as Galbemex.Online.Comm.CollaborationService.ConnectUsersToCollaborationServiceRequest;

                if (App.CurrentSession.ProgramUser.OnlineUserGuid.HasValue)
                {
                    connectUsersToCollaborationServiceRequest.Credentials2 = new Galbemex.Online.Comm.CollaborationService.Credentials2Dto();
                    connectUsersToCollaborationServiceRequest.Credentials2.UserId = App.CurrentSession.ProgramUser.OnlineUserGuid.Value;
                    connectUsersToCollaborationServiceRequest.Credentials2.Password = pwd;
                    connectUsersToCollaborationServiceRequest.Credentials2.CompanyId = App.CurrentSession.Bureau.OnlineBureauGuid.Value;
                    connectUsersToCollaborationServiceRequest.Credentials1 = null;

                    return true;
                }
                else if (!App.CurrentSession.ProgramUser.EmailWork.IsEmpty())
                {
                    connectUsersToCollaborationServiceRequest.Credentials1 = new Galbemex.Online.Comm.CollaborationService.CredentialsDto();
                    connectUsersToCollaborationServiceRequest.Credentials1.UserName = App.CurrentSession.ProgramUser.EmailWork;
                    connectUsersToCollaborationServiceRequest.Credentials1.Password = pwd;
                    connectUsersToCollaborationServiceRequest.Credentials1.CompanyId = App.CurrentSession.Bureau.OnlineBureauGuid.Value;
                    connectUsersToCollaborationServiceRequest.Credentials2 = null;

                    return true;
                }
            }
            else if (request is Galbemex.Online.Comm.CollaborationService.GetCustomerCollaborationsRequest)
            {
                Galbemex.Online.Comm.CollaborationService.GetCustomerCollaborationsRequest getCustomerCollaborationsRequest =
                    request as Galbemex.Online.Comm.CollaborationService.GetCustomerCollaborationsRequest;

                if (App.CurrentSession.ProgramUser.OnlineUserGuid.HasValue)
                {
                    getCustomerCollaborationsRequest.Credentials2 = new Galbemex.Online.Comm.CollaborationService.Credentials2Dto();
                    getCustomerCollaborationsRequest.Credentials2.UserId = App.CurrentSession.ProgramUser.OnlineUserGuid.Value;
                    getCustomerCollaborationsRequest.Credentials2.Password = pwd;
                    getCustomerCollaborationsRequest.Credentials2.CompanyId = App.CurrentSession.Bureau.OnlineBureauGuid.Value;
                    getCustomerCollaborationsRequest.Credentials1 = null;

                    return true;
                }
                else if (!App.CurrentSession.ProgramUser.EmailWork.IsEmpty())
                {
                    getCustomerCollaborationsRequest.Credentials1 = new Galbemex.Online.Comm.CollaborationService.CredentialsDto();
                    getCustomerCollaborationsRequest.Credentials1.UserName = App.CurrentSession.ProgramUser.EmailWork;
                    getCustomerCollaborationsRequest.Credentials1.Password = pwd;
                    getCustomerCollaborationsRequest.Credentials1.CompanyId = App.CurrentSession.Bureau.OnlineBureauGuid.Value;
                    getCustomerCollaborationsRequest.Credentials2 = null;

                    return true;
                }
            }
            else
            {
                return false;
            }

            // Reached when a known request type matched but the user has neither OnlineUserGuid
            // nor a work email.
            return false;
        }

        /// <summary>
        /// Fills caller-supplied collaboration credential objects from explicit values instead of
        /// the session. A user GUID selects credential2, otherwise a non-empty email selects
        /// credential1, both with the customer GUID as CompanyId. Returns false when the customer
        /// GUID is missing or neither identity is present; the object used by the chosen branch is
        /// filled in place and must not be null.
        /// </summary>
        private static bool CreateCollaborationServiceCredentials(Guid? onlineUserGuid, string email, string pwd, Guid? customerOnlineGuid,
            Galbemex.Online.Comm.CollaborationService.CredentialsDto credential1, Galbemex.Online.Comm.CollaborationService.Credentials2Dto credential2)
        {
            if (!customerOnlineGuid.HasValue)
            {
                return false;
            }

            if (onlineUserGuid.HasValue)
            {
                credential2.UserId = onlineUserGuid.Value;
                credential2.Password = pwd;
                credential2.CompanyId = customerOnlineGuid.Value;
                credential1 = null;

                return true;
            }
            else if (!email.IsEmpty())
            {
                credential1.UserName = email;
                credential1.Password = pwd;
                credential1.CompanyId = customerOnlineGuid.Value;
                credential2 = null;

                return true;
            }

            return false;
        }

        /// <summary>
        /// Runs a full sync and gathers findings in one LogMessageDialog. A BureauAdm user links
        /// the bureau with GetRelatedCustomers and syncs employees first; any other user needs the
        /// bureau already linked and skips both steps. Customer collaborations and consultant
        /// assignments follow in both cases. Returns false when linking fails or when the employee
        /// sync fails while the service is still reachable; otherwise it writes a log file and
        /// returns true, also when later steps only logged problems.
        /// </summary>
        public static bool HandleSynchronize()
        {
            LogMessageDialog logMessageDlg = new LogMessageDialog();

            bool connected = false;
            if (App.CurrentSession.ProgramUser.AccessRights == (short)BureauServer.BusinessObjects.ProgramUser.AccessRightsEnum.BureauAdm)
            {
                connected = true;
            }
            else
            {
                // OnlineBureauGuid is set by GetRelatedCustomers, which runs here for an
                // administrator only, so a non-administrator cannot do the first sync.
                if (App.CurrentSession.Bureau.OnlineBureauGuid == null || App.CurrentSession.Bureau.OnlineBureauGuid == Guid.Empty)
                {
                    Message.Error("För att utföra den första synkroniseringen mot Vismas internettjänster krävs behörighet som 'byråadministratör'.");
                    return false;
                }
            }

            // Starts true so that a non-administrator, who skips ManageEmployees, carries on and
            // gets OK in the log file name.
            bool getEmployeesResult = true;
            if (connected)
            {
                if (!GetRelatedCustomers(App.CurrentSession.Bureau))
                {
                    return false;
                }

                getEmployeesResult = ManageEmployees(Application.Current.MainWindow, logMessageDlg);
            }

            // A failed employee sync stops the run only while the service is reachable; if it
            // failed because contact was lost, OnlineAccessible returns false and the remaining
            // steps run and make their own offline checks.
            if (!getEmployeesResult)
            {
                if (OnlineAccessible())
                {
                    logMessageDlg.ForceClose();
                    return false;
                }
            }

            GetCustomerCollaborations(Application.Current.MainWindow, logMessageDlg);

            // Passing null sends the assignments for the customers returned by
            // GetCustomersForOnlineServices, with Replace false, as built in
            // CreateConnectUsersToCollaborationServiceRequest.
            ConnectUsersToCollaborationService(null);


            // A non-empty log means some step reported something, so the dialog is shown and
            // App.CurrentMuc is refreshed through PLChange; with an empty log a header and a
            // single line are written instead, which still end up in the log file below.
            if (!logMessageDlg.LogMessage.Log.IsEmpty())
            {
                logMessageDlg.ShowDialog(Application.Current.MainWindow);
                if (App.CurrentMuc != null)
                {
                    App.CurrentMuc.PLChange(null, new RoutedEventArgs());
                }
            }
            else
            {
                // An empty log can also come from steps that returned early after losing contact,
                // so reachability is checked again before success is announced.
                if (!OnlineUtil.OnlineAccessible())
                {
                    logMessageDlg.Header = "Fel vid uppkoppling";
                    logMessageDlg.Append("Förlorade kontakten med Vismas internettjänster. Kan inte slutföra synkroniseringen.");
                }
                else
                {
                    logMessageDlg.Header = string.Format("Synkronisering mellan {0} och Vismas internettjänster {1}", AssemblyInfo.EntryAssemblyProduct, DateTime.Today);
                    logMessageDlg.Append("Synkronisering har skett utan anmärkning.");
                    Message.Info(string.Format("{0} har synkroniserats mot Vismas internettjänster.", AssemblyInfo.EntryAssemblyProduct));
                }
            }

            // The log file is written on every path that reaches this point, with
            // getEmployeesResult choosing OK or Error in its name.
            SaveLogFile(getEmployeesResult, logMessageDlg, DateTime.Now);

            logMessageDlg.ForceClose();

            return true;
        }

        /// <summary>
        /// Writes the dialog's log into the sync log folder under a name made of time, result and
        /// user signature. The ISO timestamp has its T replaced by a space and colons by dots,
        /// since Windows file names cannot contain colons, and MakeValidFileName is applied to the
        /// signature for the same kind of reason.
        /// </summary>
        private static void SaveLogFile(bool ok, LogMessageDialog logMessageDialog, DateTime syncTime)
        {
            string logFileName = string.Format("{0} {1} {2}.{3}",
                syncTime.ToStringISODateTime().Replace("T", " ").Replace(':', '.'),
                ok ? "OK" : "Error",
                DirectoryUtil.MakeValidFileName(App.CurrentSession.ProgramUser.Signature),
                "WSLog");

            logMessageDialog.WriteToTextFile(Path.Combine(OnlineUtil.GetSyncLogPath(), logFileName), false);
        }

        /// <summary>
        /// Returns the LogFilesOnlineSync folder under the bureau data directory, created when
        /// missing through CreateDirectoryIfNotExists, so SaveLogFile can write without checking
        /// first.
        /// </summary>
        public static string GetSyncLogPath()
        {
            return DirectoryUtil.CreateDirectoryIfNotExists(Path.Combine(App.CurrentSession.DataDirectoryInfo.BureauDataDirectory, "LogFilesOnlineSync"));
        }

        /// <summary>
        /// Hands the address to Process.Start, which opens it with the program registered for it. A
        /// Win32Exception is shown only when its ErrorCode equals the tested value; other Win32
        /// failures produce no message. Any other exception is shown with its message. Nothing is
        /// rethrown, so callers cannot tell whether the page opened.
        /// </summary>
        public static void GotoUrl(string url)
        {
            try
            {
                Process.Start(url);
            }
            catch (System.ComponentModel.Win32Exception ex)
            {
                if (ex.ErrorCode == -2147467259)
                {
                    Message.Error(ex.Message);
                }
            }
            catch (Exception ex)
            {
                Message.Error(ex.Message);
            }
        }

        /// <summary>
        /// Looks up the password-recovery address in the service directory by id; when the lookup
        /// fails or gives an empty string it traces that and opens App.TeldaLinUrl instead, so the
        /// user still gets a page.
        /// </summary>
        public static void GotoRecoverPasswordUrl()
        {
            string url;
            if (Galbemex.Online.Comm.OnlineServiceDirectory.Instance.GetOnlineUriFromId("Endpoint.VismaConnect.ForgotPassword", out url) && !url.IsEmpty())
            {
                GotoUrl(url);
            }
            else
            {
                Trace.Write("GetOnlineUriFromId(\"Endpoint.VismaConnect.ForgotPassword\") failed");
                GotoUrl(App.TeldaLinUrl);
            }
        }

        /// <summary>
        /// Builds the start-page address with product, version and licence parameters, then
        /// requests it and falls back to the local offline page when the server does not answer OK.
        /// </summary>
        public static string GetMyPageUrl()
        {
            // Placeholders: {0} product, {1} version, {2} licence category, {3} flag; country,
            // language and bur are fixed.
            string url = "?prod={0}&ver={1}&Ccat={2}&Flag={3}&coun=SE&lang=sv&bur=0";

            // Only the first space-separated part of the display version is sent; a display
            // version of 5.2 Beta gives ver=5.2.
            string version = AssemblyInfo.DisplayEntryAssemblyVersion.Split(' ')[0];

            // Licence category: a version-limited licence gives 1; otherwise a date-limited
            // licence that is not a limited subscription gives 2; all else gives 0. A date-limited
            // limited subscription therefore sends Ccat=0.
            int ccat = BureauServer.AppInfo.LicenseInfo.IsVersionLimitLicense ? 1 :
                BureauServer.AppInfo.LicenseInfo.IsDateLimitLicense && !BureauServer.AppInfo.LicenseInfo.IsLimitedSubscriptionApplication ? 2 : 0;
            // Education licences send Flag=4; others leave the value empty, so the query carries
            // Flag= with nothing after it.
            string flag = BureauServer.AppInfo.LicenseInfo.IsEducationLicense ? "4" : "";
            url = string.Format(url, "KLIENT", version, ccat, flag);

            string sPage;
            // The query string goes after the base address from the service directory, or after
            // App.TeldaLinUrl with min-sida attached when that lookup fails.
            if (Galbemex.Online.Comm.OnlineServiceDirectory.Instance.GetOnlineUriFromId("BaseUrl.Min-sida", out sPage) && !sPage.IsEmpty())
            {
                url = sPage + url;
            }
            else
            {
                Util.Diagnostics.Trace.Write("GetOnlineUriFromId(\"BaseUrl.Min-sida\") failed");
                url = App.TeldaLinUrl.AppendToResult("min-sida", "/") + url;
            }

            // The response is fetched only to read its status and closed straight away.
            // HttpWebRequest.GetResponse throws WebException for error statuses such as 404 or
            // 500, which the catch turns into the offline page; the StatusCode test covers answers
            // that arrive without an exception but are not 200.
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                if (HttpStatusCode.OK != response.StatusCode)
                {
                    url = GetMyPageOfflineUrl();
                }
                response.Close();
            }
            catch (WebException ex)
            {
                Trace.ExceptionWrite("GetMyPageUrl", ex);
                url = GetMyPageOfflineUrl();
            }

            return url;
        }

        public static string GetMyPageOfflineUrl()
        {
            string url = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location);
            url = url.AppendToResult(OfflinePage, "\\");

            url = "file://" + url;

            return url;
        }

        /// <summary>
        /// Built like the offline address, but returns an empty string when loading.htm is missing,
        /// so callers can test for an empty result and skip the loading page.
        /// </summary>
        public static string GetMyPageLoadingUrl()
        {
            string url = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location);
            url = url.AppendToResult(LoadingPage, "\\");

            if (!System.IO.File.Exists(url))
            {
                return string.Empty;
            }

            url = "file://" + url;

            return url;
        }

        /// <summary>
        /// Shortcut that passes no company GUID, so ShowTeldaLinUrl targets the bureau's own online
        /// company.
        /// </summary>
        private static void ShowOnline(string finalURL)
        {
            ShowOnline(finalURL, null);
        }

        public static void ShowOnline(string relativeURL, Guid? companyGuid)
        {
            if (!(relativeURL.ToLower().StartsWith("http://") || relativeURL.ToLower().StartsWith("https://")))
            {
                relativeURL = "online/" + relativeURL;
            }

            ShowTeldaLinUrl(relativeURL, companyGuid);
        }

        /// <summary>
        /// Asks the LoginToken service for a single-use link that signs the user in and lands on
        /// finalUrl, then opens it. The loop runs once unless the service reports
        /// AuthenticationError; then resetPassword makes GetPassword drop the stored password and
        /// ask again. An empty password, from a cancelled dialog or an invalid email, ends the loop
        /// without a further message from here.
        /// </summary>
        private static void ShowTeldaLinUrl(string finalUrl, Guid? companyGuid)
        {
            bool resetPassword = false;

            while (true)
            {
                try
                {
                    LoginToken loginToken = new Galbemex.Online.Comm.LoginToken.LoginToken();
                    Galbemex.Online.Comm.LoginToken.GetSingleUseLinkRequest linkRequest = new Galbemex.Online.Comm.LoginToken.GetSingleUseLinkRequest();

                    // An explicit customer GUID targets that customer's online company; otherwise
                    // the bureau's own OnlineBureauGuid is sent, which is null for a bureau never
                    // linked.
                    if (companyGuid.HasValue)
                    {
                        linkRequest.CustomerId = companyGuid;
                    }
                    else
                    {
                        linkRequest.CustomerId = App.CurrentSession.Bureau.OnlineBureauGuid;
                    }
                    linkRequest.FinalURL = finalUrl;
                    linkRequest.UserName = App.CurrentSession.ProgramUser.EmailWork;
                    linkRequest.Password = GetPassword(App.CurrentSession.ProgramUser.EmailWork, resetPassword);

                    if (linkRequest.Password.IsEmpty())
                    {
                        break;
                    }

                    string relativeURL = loginToken.GetSingleUseLink(linkRequest);
                    OnlineUtil.GotoUrl(relativeURL);
                }
                catch (System.Net.WebException we)
                {
                    // A network failure shows the connection message and ends the attempt; it does
                    // not lead to a new password prompt.
                    ShowConnectErrorMessage(we.Message);
                }
                catch (Exception except)
                {
                    VOStatus errorCode = OnlineUtil.GetErrorCodeFromSoapFault(except.ToString());
                    Message.Error(OnlineUtil.GetSoapFaultErrorText(errorCode));
                    // kolla om  lösenord felaktigt, ange ny.
                    if (errorCode == VOStatus.AuthenticationError)
                    {
                        resetPassword = true;
                        continue;
                    }

                    break;
                }

                // Success and a WebException both end here; only the AuthenticationError path
                // reaches continue.
                break;
            }
        }

        /// <summary>
        /// Opens the online start page for the bureau.
        /// </summary>
        public static void BringUpMainVOForm()
        {
            ShowOnline("default.aspx");
        }

        /// <summary>
        /// Opens the online start page in the context of the given customer's online company.
        /// </summary>
        public static void BringUpCustomerMainVOForm(Guid vismaOnlineCustomerGuid)
        {
            ShowOnline("default.aspx", vismaOnlineCustomerGuid);
        }

        /// <summary>
        /// Appends name=value to an address, encoding the value with HttpUtility.UrlEncode. An
        /// address ending in ? gets no separator, anything else gets &amp;. Traced:
        /// SendInvitation.aspx? with companyname A B gives SendInvitation.aspx?companyname=A+B, and
        /// a following orgno call adds &amp;orgno= and its value. A null value formats as an empty
        /// string, so the parameter is still sent as name=.
        /// </summary>
        private static string AddFinalUrlParameter(string url, string name, string value)
        {
            if (!url.EndsWith("?"))
            {
                url += "&";
            }

            return string.Format("{0}{1}={2}", url, name, HttpUtility.UrlEncode(value));
        }

        /// <summary>
        /// Opens the bureau's collaboration list; the path goes straight to ShowTeldaLinUrl,
        /// without the online/ prefix that ShowOnline adds.
        /// </summary>
        public static void BringUpVOCollaborationList()
        {
            ShowTeldaLinUrl("collaborations", null);
        }

        /// <summary>
        /// Opens the online invitation form prefilled with the customer's company data and one
        /// contact person. An exception while reading the customer leaves finalURL with the
        /// parameters added so far, possibly none, and the form still opens.
        /// </summary>
        public static void BringUpVOCollaborationForm(Guid customerId)
        {
            string finalURL = "Administration/Customer/SendInvitation.aspx?";

            try
            {
                string email = string.Empty;
                string firstName = string.Empty;
                string lastName = string.Empty;
                int indexContact = -1;

                Customer customer = App.BureauServerAPI.Customers.GetWithChildren(customerId);
                if (customer != null)
                {
                    // Contact choice: a single person is used whatever their flags; with several,
                    // the first flagged Contact wins, then the first flagged CEO. With no match,
                    // or with no persons at all, FindIndex gives -1 and the name fields stay
                    // empty.
                    if (customer.CustomerPersons.Count == 1)
                    {
                        indexContact = 0;
                    }
                    else
                    {
                        indexContact = customer.CustomerPersons.FindIndex(p => p.Contact);
                        if (indexContact == -1)
                        {
                            indexContact = customer.CustomerPersons.FindIndex(p => p.CEO);
                        }
                    }

                    if (indexContact > -1)
                    {
                        email = customer.CustomerPersons[indexContact].Email;
                        firstName = customer.CustomerPersons[indexContact].FirstName;
                        lastName = customer.CustomerPersons[indexContact].LastName;
                    }

                    // The company email fills in when the chosen person has none, and also when no
                    // person was chosen.
                    if (email.IsEmpty())
                    {
                        email = customer.Email;
                    }

                    finalURL = AddFinalUrlParameter(finalURL, "companyname", customer.DisplayName);
                    finalURL = AddFinalUrlParameter(finalURL, "orgno", customer.DisplayOrgNo);
                    finalURL = AddFinalUrlParameter(finalURL, "email", email);
                    finalURL = AddFinalUrlParameter(finalURL, "contactaddress", customer.Address);
                    finalURL = AddFinalUrlParameter(finalURL, "contactcoaddress", customer.Address2);
                    finalURL = AddFinalUrlParameter(finalURL, "contactpostalcode", customer.ZipCode);
                    finalURL = AddFinalUrlParameter(finalURL, "contactcity", customer.City);
                    finalURL = AddFinalUrlParameter(finalURL, "contactfirstname", firstName);
                    finalURL = AddFinalUrlParameter(finalURL, "contactlastname", lastName);
                }

            }
            catch (Exception)
            {

            }

            ShowTeldaLinUrl(finalURL, null);
        }

        /// <summary>
        /// Opens the users page under the default landing page from the service directory. The
        /// address is absolute, so ShowOnline passes it on without the online/ prefix. When the
        /// lookup fails the failure is only traced and nothing opens.
        /// </summary>
        public static void BringUpVOCompanyUserForm(Guid vismaOnlineUserGuid)
        {
            string url;
            if (Galbemex.Online.Comm.OnlineServiceDirectory.Instance.GetOnlineUriFromId("BaseUrl.DefaultLandingPage", out url))
            {
                url += "/users";
                ShowOnline(url);
            }
            else
            {
                Trace.Write("GetOnlineUriFromId(\"BaseUrl.DefaultLandingPage\" failed");
            }
        }

        /// <summary>
        /// Links the bureau to its online company when OnlineBureauGuid is not yet set; with a GUID
        /// already present it returns true at once. The bureau's organisation number and the user's
        /// credentials go to the Portal service, which answers with the matching online companies.
        /// Zero matches abort with guidance, several let the user pick in
        /// OnlineSelectCompanyDialog, one is taken directly. AuthenticationError asks for the
        /// password again; cancel and other failures return false.
        /// </summary>
        public static bool GetRelatedCustomers(BureauServer.BusinessObjects.Bureau bureau)
        {
            if (App.CurrentSession.Bureau.OnlineBureauGuid == null || App.CurrentSession.Bureau.OnlineBureauGuid == Guid.Empty)
            {
                Galbemex.Online.Comm.Portal.Portal portal = new Galbemex.Online.Comm.Portal.Portal();

                try
                {
                    bool resetPassword = false;
                    string email = App.CurrentSession.ProgramUser.EmailWork;

                    while (true)
                    {
                        string pwd = GetPassword(email, resetPassword);

                        if (pwd.IsEmpty())
                        {
                            return false;
                        }

                        Galbemex.Online.Comm.Portal.GetRelatedCustomersOrgNoRequest request = new Galbemex.Online.Comm.Portal.GetRelatedCustomersOrgNoRequest();
                        request.UserName = email;
                        request.Password = pwd;
                        // The organisation number is sent in display form, as GetOrgNoForDisplay
                        // produces it.
                        string orgNo = OrgNo.GetOrgNoForDisplay(App.CurrentSession.Bureau.OrgNo);
                        request.OrgNo = orgNo;

                        using (new WPFUtil.Cursor.WaitCursor())
                        {
                            try
                            {
                                var relatedCustomersResponse = portal.GetRelatedCustomersOrgNo(request);
                                int numCompanies = relatedCustomersResponse.CustomerData.Count();

                                Guid? onlineGuid = Guid.Empty;

                                if (numCompanies == 0)
                                {
                                    Message.Error(string.Format("Det finns inget företag med organisationsnummer {0} kopplat till {1}.\n\nRegistrera din byrå här:\nralverel.se/registrera-konto-for-internettjanster", orgNo, email));
                                    return false;
                                }
                                else if (numCompanies > 1)
                                {
                                    OnlineSelectCompanyDialog dlgOnlineSelectCompany = new OnlineSelectCompanyDialog(relatedCustomersResponse);
                                    if (dlgOnlineSelectCompany.ShowDialog(Application.Current.MainWindow) == WPFUtil.Enums.DialogResult.OK)
                                    {
                                        onlineGuid = dlgOnlineSelectCompany.BureauGuid;
                                    }
                                    else
                                    {
                                        Message.Info("Synkroniseringen mot Vismas internettjänster avbruten.");
                                        return false;
                                    }
                                }
                                else
                                {
                                    // With exactly one company, numCompanies - 1 is 0, the only
                                    // entry.
                                    onlineGuid = relatedCustomersResponse.CustomerData[numCompanies - 1].CustomerGuid;
                                }


                                // A bureau not in edit is put into edit, saved at once and taken
                                // out again; one already in edit, for example open in a dialog,
                                // only gets the property set and is saved by whoever holds the
                                // edit. The code treats a non-null OriginalBusinessObject as the
                                // sign that PrepareForUpdate was called.
                                if (bureau.OriginalBusinessObject == null)
                                {
                                    bureau.PrepareForUpdate();
                                    bureau.OnlineBureauGuid = onlineGuid;

                                    App.BureauServerAPI.Bureaus.Update(bureau);
                                    bureau.OriginalBusinessObject = null;
                                }
                                else
                                {
                                    bureau.OnlineBureauGuid = onlineGuid;
                                }

                                return true;
                            }
                            catch (System.Net.WebException we)
                            {
                                ShowConnectErrorMessage(we.Message);
                                return false;
                            }
                            catch (Exception except)
                            {
                                Debug.ExceptionAlert(except);
                                VOStatus errorCode = OnlineUtil.GetErrorCodeFromSoapFault(except.ToString());
                                Message.Error(OnlineUtil.GetSoapFaultErrorText(errorCode));
                                // Only an authentication fault loops back for a new password; the
                                // fault text was already shown above, and any other fault adds a
                                // pointer to the manual sync command.
                                if (errorCode != VOStatus.AuthenticationError)
                                {
                                    Message.Error("Synkroniseringen kunde inte genomföras. Gå till menyn \nKommando/Synkronisera... för synkronisering.");
                                    return false;
                                }
                                else
                                {
                                    resetPassword = true;
                                    continue;
                                }
                            }
                        }
                    }

                }
                catch (Exception except)
                {
                    // Catches failures outside the inner try, such as from GetPassword or from
                    // formatting the organisation number, and shows the full exception text.
                    Debug.ExceptionAlert(except);
                    Message.Error("Synkroniseringen kunde inte genomföras. " + except.ToString());
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Checks work emails before employees go to the service and builds a Swedish report in
        /// log. It reports a missing email on a user who is active or already linked online, two
        /// users sharing an address, and addresses IsValidEmail rejects. Returns true when none
        /// were found. sameEmailExists is set for shared addresses or when an exception interrupts
        /// the check, and ManageEmployees aborts the whole sync on it but only drops invalid users
        /// otherwise.
        /// </summary>
        public static bool CheckEmail(List<ProgramUser> programUserList, out bool sameEmailExists, out StringBuilder log)
        {
            bool Error = false;
            log = new StringBuilder();
            sameEmailExists = false;

            try
            {
                List<ProgramUser> PUserList;

                // The second part of the condition means a user who is no longer active but still
                // has OnlineUserGuid is also reported for a missing email.
                var PUsers = programUserList.FindAll(pu => pu.EmailWork.IsEmpty() && (pu.ProgramUserStatus == ProgramUser.ProgramUserStatusEnum.Active ||
                    (pu.ProgramUserStatus != ProgramUser.ProgramUserStatusEnum.Active && pu.OnlineUserGuid.HasValue)));
                if (PUsers.Count > 0)
                {
                    Error = true;
                    log.AppendLine("Följande medarbetare saknar e-post:");
                    foreach (var p in PUsers)
                    {
                        log.AppendLine(p.Signature);
                    }
                }

                // Duplicates are found by sorting on email and comparing neighbours, so equal
                // addresses sit next to each other. Three users A, B and C sharing one address
                // give two lines: A och B, then B och C.
                IEnumerable<ProgramUser> SortedProgramUserList = programUserList.Where(pu => !(pu.EmailWork.IsEmpty())).OrderBy(pu => pu.EmailWork);

                bool firstSameMail = true;
                ProgramUser lastpu = null;

                foreach (var pu in SortedProgramUserList)
                {
                    if (lastpu != null && lastpu.EmailWork.StrEq(pu.EmailWork))
                    {
                        // The heading is written once, before the first pair, with a blank line in
                        // front when the missing-email section was written.
                        if (firstSameMail)
                        {
                            firstSameMail = false;
                            if (!Error)
                            {
                                Error = true;
                            }
                            else
                            {
                                log.AppendLine();
                            }
                            log.AppendLine("Följande medarbetare har samma e-postadress:");
                        }
                        log.AppendLine(string.Format("{0} och {1} ({2}).", lastpu.Signature, pu.Signature, pu.EmailWork));
                        sameEmailExists = true;
                    }
                    lastpu = pu;
                }


                // Addresses that IsEmptyTrimEnd treats as empty are skipped here; the others are
                // listed when IsValidEmail rejects them.
                PUserList = programUserList.FindAll(pus => !pus.EmailWork.IsEmptyTrimEnd() && !pus.EmailWork.IsValidEmail());
                if (PUserList.Count() > 0)
                {
                    Error = true;
                    log.AppendLine("Följande medarbetare har felaktig e-postadress:");
                    foreach (var p in PUserList)
                    {
                        log.AppendLine(string.Format("{0}: {1}.", p.Signature, p.EmailWork));
                    }
                }
            }
            catch (Exception)
            {
                // Any exception counts as failure with shared addresses, which makes
                // ManageEmployees abort instead of sending unchecked data.
                Error = true;
                sameEmailExists = true;
            }
            return !Error;
        }

        /// <summary>
        /// Shows a temporary-connection message, adding the exception text when it is not blank.
        /// Unlike ShowOfflineMessage it says nothing about being told when contact returns.
        /// </summary>
        protected static void ShowConnectErrorMessage(string message)
        {
            string errorMsg = "Tillfälligt fel! Kan inte komma i kontakt med Vismas internettjänster. Försök igen om en stund.";
            if (!message.IsEmptyTrimEnd())
            {
                errorMsg += "\r\n\r\nFelmeddelande: " + message;
            }
            Message.Error(errorMsg);
        }

        /// <summary>
        /// Used where a WebException also marks the session offline through OnlineInaccessible; the
        /// text promises a notice on reconnect, which OnlineAccessible gives once the poller has
        /// set Reconnect.
        /// </summary>
        private static void ShowOfflineMessage(string message)
        {
            string errorMsg = "Tillfälligt fel! Kontakten med Vismas internettjänster är bruten och uppgifterna där kan inte uppdateras. Du kommer att få ett meddelande när kontakt med Vismas internettjänster är upprättad igen.";
            if (!message.IsEmptyTrimEnd())
            {
                errorMsg += "\r\n\r\nFelmeddelande: " + message;
            }
            Message.Error(errorMsg);
        }

        /// <summary>
        /// Overload for one user that also reports whether anything was saved; no log dialog is
        /// passed, so ProcessManageEmployeeResponse makes its own.
        /// </summary>
        public static bool ManageEmployees(object dataAffectedEventSource, BureauServer.BusinessObjects.ProgramUser programUser, out bool updated)
        {
            return ManageEmployees(dataAffectedEventSource, null, programUser, out updated);
        }

        /// <summary>
        /// Overload for one user when the caller does not need the updated flag.
        /// </summary>
        public static bool ManageEmployees(object dataAffectedEventSource, BureauServer.BusinessObjects.ProgramUser programUser)
        {
            bool updated;
            return ManageEmployees(dataAffectedEventSource, null, programUser, out updated);
        }

        /// <summary>
        /// Sets the static dontSaveToDB flag for the duration of the call, so the user is sent to
        /// the service but nothing from the answer is written back locally, then clears the flag.
        /// </summary>
        public static bool ManageEmployees(object dataAffectedEventSource, BureauServer.BusinessObjects.ProgramUser programUser, bool DontSaveToDB)
        {
            dontSaveToDB = DontSaveToDB;
            bool updated;
            bool result = ManageEmployees(dataAffectedEventSource, null, programUser, out updated);
            dontSaveToDB = false;
            return result;
        }

        /// <summary>
        /// Overload used by HandleSynchronize: sends every eligible user and appends findings to
        /// the shared dialog.
        /// </summary>
        public static bool ManageEmployees(object dataAffectedEventSource, LogMessageDialog logMessageDialog)
        {
            bool updated;
            return ManageEmployees(dataAffectedEventSource, logMessageDialog, null, out updated);
        }

        /// <summary>
        /// Sends local employees to the EmployeeManagement service and applies the answer. With
        /// programUser null it sends users who are active, or who have a pending online
        /// deactivation and an online link; otherwise just that user. Emails are checked first:
        /// shared addresses abort, invalid ones are dropped. Returns false when offline, when the
        /// bureau does not use online services, on cancel, on a shared address or on a failed call;
        /// true when nothing needed sending or the answer was processed.
        /// </summary>
        public static bool ManageEmployees(object dataAffectedEventSource, LogMessageDialog logMessageDialog, BureauServer.BusinessObjects.ProgramUser programUser, out bool updated)
        {
            using (new WPFUtil.Cursor.WaitCursor())
            {
                updated = false;

                if (!OnlineUtil.OnlineAccessible() || !App.CurrentSession.Bureau.UsesOnline)
                {
                    return false;
                }

                List<ProgramUser> programUserList;
                List<ProgramUser> sameEMailPUList;

                if (programUser == null)
                {
                    List<ProgramUser> tempProgramUserList = App.BureauServerAPI.ProgramUsers.GetBOList(true);
                    programUserList = tempProgramUserList.FindAll(pu => pu.ProgramUserStatus == ProgramUser.ProgramUserStatusEnum.Active ||
                        (pu.OnlineInactiveSyncPending && pu.OnlineUserGuid.HasValue));
                    // The email check covers a wider set than is sent, every active or linked
                    // user, so a shared address with a linked user who is not being sent still
                    // blocks the sync.
                    sameEMailPUList = tempProgramUserList.FindAll(pu => pu.ProgramUserStatus == ProgramUser.ProgramUserStatusEnum.Active || pu.OnlineUserGuid.HasValue);
                }
                else
                {
                    // A single user who is not active and has no pending deactivation has nothing
                    // to send, which counts as success.
                    if (programUser.ProgramUserStatus != ProgramUser.ProgramUserStatusEnum.Active && !programUser.OnlineInactiveSyncPending)
                    {
                        return true;
                    }

                    programUserList = new List<ProgramUser>();
                    programUserList.Add(programUser);
                    // IsEmailWorkUsed asks the database for another user with this address,
                    // because CheckEmail on a one-element list cannot find duplicates.
                    if (App.BureauServerAPI.ProgramUsers.IsEmailWorkUsed(programUser.EmailWork, programUser.ProgramUserId))
                    {
                        Message.Error("Synkningen med Vismas internettjänster avbröts på grund av att två eller flera medarbetare har samma e-postadress.");
                        return false;
                    }

                    sameEMailPUList = programUserList;
                }

                StringBuilder emailLog;
                bool sameEmail;
                if (!CheckEmail(sameEMailPUList, out sameEmail, out emailLog))
                {
                    LogMessageDialog lmsg = new LogMessageDialog();
                    lmsg.Header = "Felaktiga e-postadresser i medarbetarregistret";
                    lmsg.Append(ConvertLogToString(emailLog));
                    // The wait cursor from the using block is replaced by the arrow while the
                    // modal dialog is open and restored afterwards; the same swap surrounds the
                    // messages further down.
                    Cursor old = Mouse.OverrideCursor;
                    Mouse.OverrideCursor = Cursors.Arrow;
                    lmsg.ShowDialog(Application.Current.MainWindow);
                    Mouse.OverrideCursor = old;

                    if (sameEmail)
                    {
                        Message.Error("Synkningen med Vismas internettjänster avbröts på grund av att två eller flera medarbetare har samma e-postadress.");
                        return false;
                    }

                    // With no shared address, users whose email fails IsValidEmail are dropped and
                    // the rest are still sent.
                    programUserList = programUserList.FindAll(pu => pu.EmailWork.IsValidEmail());
                }

                // No user left to send, for example when every address was invalid, counts as
                // done.
                if (programUserList.Count == 0)
                {
                    return true;
                }

                Galbemex.Online.Comm.EmployeeManagement.EmployeeManagement empl = new Galbemex.Online.Comm.EmployeeManagement.EmployeeManagement();
                Galbemex.Online.Comm.EmployeeManagement.ManageEmployeesRequest request = new Galbemex.Online.Comm.EmployeeManagement.ManageEmployeesRequest();
                // The employee items are built once; each pass of the login loop only replaces the
                // credentials.
                request.Employee = CreateManageEmployeeRequestItems(programUserList);
                Galbemex.Online.Comm.Portal.Portal portal = new Galbemex.Online.Comm.Portal.Portal();


                try
                {
                    bool resetPassword = false;
                    string email = App.CurrentSession.ProgramUser.EmailWork;

                    // The do-while repeats while resetPassword is true. An AuthenticationError
                    // sets it and continue jumps to the while test, so the next pass asks for the
                    // password again; a processed answer clears it and ends the loop.
                    do
                    {
                        string pwd = GetPassword(email, resetPassword);

                        if (pwd.IsEmpty())
                        {
                            return false;
                        }

                        if (!CreateRequestObjects(pwd, request))
                        {
                            return false;
                        }

                        Galbemex.Online.Comm.EmployeeManagement.ManageEmployeeResponseItem[] response =
                            new Galbemex.Online.Comm.EmployeeManagement.ManageEmployeeResponseItem[0];
                        try
                        {
                            response = empl.ManageEmployees(request);
                        }
                        catch (System.Net.WebException we)
                        {
                            // A WebException tells the user with the arrow cursor showing, then
                            // marks the session offline and starts the reconnect poller through
                            // OnlineInaccessible.
                            Cursor old = Mouse.OverrideCursor;
                            Mouse.OverrideCursor = Cursors.Arrow;
                            ShowOfflineMessage(we.Message);
                            OnlineInaccessible();
                            Mouse.OverrideCursor = old;
                            return false;
                        }
                        catch (Exception e)
                        {
                            VOStatus errorCode = OnlineUtil.GetErrorCodeFromSoapFault(e.ToString());
                            Cursor old = Mouse.OverrideCursor;
                            Mouse.OverrideCursor = Cursors.Arrow;
                            Message.Error(OnlineUtil.GetSoapFaultErrorText(errorCode));
                            Mouse.OverrideCursor = old;
                            if (errorCode != VOStatus.AuthenticationError)
                            {
                                return false;
                            }
                            else
                            {
                                resetPassword = true;
                                continue;
                            }
                        }
                        // ProcessManageEmployeeResponse writes its findings to the log dialog and
                        // sets updated when a user was saved.
                        ProcessManageEmployeeResponse(dataAffectedEventSource, response, programUserList, logMessageDialog, out updated);
                        resetPassword = false;
                    } while (resetPassword);
                }
                catch (Exception)
                {
                    // Any other failure, including from GetPassword or CreateRequestObjects,
                    // returns false without a message.
                    return false;
                }

                return true;
            }
        }

        private static string ConvertLogToString(StringBuilder log)
        {
            return log.ToString().Replace("@", "@@");
        }

        /// <summary>
        /// Applies the service's answer to local ProgramUser objects, saves changed ones and writes
        /// findings to a log dialog. Each answer item is matched to a local user, by online user id
        /// first and email second; unmatched items are skipped. Per-application errors go to the
        /// error log; without errors, remote email, names and mobile replace local values and the
        /// online id is stored. Returns false when an exception interrupts processing; it shows the
        /// dialog itself only when it created it and App.CurrentMuc is a ProgramUserMuc.
        /// </summary>
        private static bool ProcessManageEmployeeResponse(object dataAffectedEventSource, Galbemex.Online.Comm.EmployeeManagement.ManageEmployeeResponseItem[] responseItems,
            List<ProgramUser> programUserList, LogMessageDialog logMessageDialog, out bool updated)
        {
            // felmeddelande från VO:
            StringBuilder errorLog = new StringBuilder();
            // Ändrat uppgifter lokalt:
            StringBuilder changeLog = new StringBuilder();
            // Skiljer detaljer mellan ralverel och VBS:
            StringBuilder differentLog = new StringBuilder();
            StringBuilder notfoundLog = new StringBuilder();
            // Kunde inte spara i Bureauservern:
            StringBuilder bureauServerLog = new StringBuilder();

            ProgramUser prUser = new ProgramUser();

            bool isClosing = false;
            bool parseError = false;

            updated = false;

            // An empty answer means nothing to apply, and the caller's dialog is left untouched.
            if (responseItems.Count() == 0)
            {
                return true;
            }

            // Without a dialog from the caller a private one collects the text; isClosing marks
            // that case so this method shows it at the end.
            if (logMessageDialog == null)
            {
                logMessageDialog = new LogMessageDialog();
                isClosing = true;
            }

            try
            {
                //  Find and handle the differences betwen ralverel.se and "byråstöd"
                foreach (var vismaOnlineUserData in responseItems)
                {
                    // A null mobile number becomes an empty string before the comparisons and
                    // TrimEnd calls below.
                    if (vismaOnlineUserData.MobileNumber == null)
                    {
                        vismaOnlineUserData.MobileNumber = string.Empty;
                    }

                    prUser = null;
                    // The online id is tried first; when it is empty or matches no local user, the
                    // item's Username is compared with local work emails through StrEq, which is
                    // how a user without OnlineUserGuid is matched and then linked below.
                    if (vismaOnlineUserData.UserId != null && vismaOnlineUserData.UserId != Guid.Empty)
                    {
                        prUser = programUserList.Find(pu => pu.OnlineUserGuid == vismaOnlineUserData.UserId);
                    }

                    if (prUser == null)
                    {
                        prUser = programUserList.Find(pu => pu.EmailWork.StrEq(vismaOnlineUserData.Username));
                    }

                    if (prUser != null)
                    {
                        // An application with HasErrors blocks every update to this user.
                        // parseError records that the error concerned an inactive or deleted local
                        // user, which adds the tips to the log later. A line already in the error
                        // log, found by searching the text so far, is not written twice.
                        bool errorInComming = false;
                        foreach (var application in vismaOnlineUserData.Applications)
                        {
                            if (application.HasErrors)
                            {
                                errorInComming = true;
                                if (prUser.ProgramUserStatus == ProgramUser.ProgramUserStatusEnum.InActive || prUser.ProgramUserStatus == ProgramUser.ProgramUserStatusEnum.Deleted)
                                {
                                    parseError = true;
                                }

                                string errorText = string.Format("Medarbetare {0} ({1}): {2}", prUser.Signature, vismaOnlineUserData.Username, application.ErrorMessage);
                                if (!errorLog.ToString().Contains(errorText))
                                {
                                    errorLog.AppendLine(errorText);
                                }

                            }
                        }

                        if (!errorInComming)
                        {
                            // Remote data is copied only when the service marks the item changed,
                            // the local user is not deleted and saving is allowed. A change line
                            // is logged only when the visible fields differ after trimming the
                            // remote values, so a remote first name differing only by a trailing
                            // space counts as equal.
                            if (vismaOnlineUserData.HasChanges && prUser.ProgramUserStatus != ProgramUser.ProgramUserStatusEnum.Deleted && !dontSaveToDB)
                            {
                                if (!prUser.EmailWork.Equals(vismaOnlineUserData.Username.Trim()) ||
                                    !prUser.FirstName.Equals(vismaOnlineUserData.Firstname.TrimEnd()) ||
                                    !prUser.LastName.Equals(vismaOnlineUserData.Lastname.TrimEnd()) ||
                                    !prUser.PhoneMobileWork.Equals(vismaOnlineUserData.MobileNumber.TrimEnd()))
                                {
                                    string error = string.Format("Medarbetare {0} ({1})", prUser.Signature, vismaOnlineUserData.Username);
                                    if (!vismaOnlineUserData.ErrorMessage.IsEmpty())
                                    {
                                        error += ": ";
                                        error += vismaOnlineUserData.ErrorMessage;
                                    }
                                    if (!changeLog.ToString().Contains(error))
                                    {
                                        changeLog.AppendLine(error);
                                    }
                                }

                                // After PrepareForUpdate the save loop below treats the user as
                                // changed. Remote text is cut to the column's maximum length from
                                // the table definition, so an over-long remote value is shortened
                                // rather than rejected.
                                prUser.PrepareForUpdate();
                                prUser.OnlineUserGuid = vismaOnlineUserData.UserId;
                                prUser.EmailWork = vismaOnlineUserData.Username.SubstringSafe(0, ProgramUser.DbTableDefinition.GetTextBoxMaxInputLength("EmailWork").Value);
                                prUser.FirstName = vismaOnlineUserData.Firstname.SubstringSafe(0, ProgramUser.DbTableDefinition.GetTextBoxMaxInputLength("FirstName").Value);
                                prUser.LastName = vismaOnlineUserData.Lastname.SubstringSafe(0, ProgramUser.DbTableDefinition.GetTextBoxMaxInputLength("LastName").Value);
                                prUser.PhoneMobileWork = vismaOnlineUserData.MobileNumber.HasValue() ? vismaOnlineUserData.MobileNumber : string.Empty;
                            }

                            // An inactive user whose pending deactivation was accepted without
                            // errors has the pending flag cleared, so the next full sync no longer
                            // includes it.
                            if (prUser.ProgramUserStatus == ProgramUser.ProgramUserStatusEnum.InActive && prUser.OnlineInactiveSyncPending && !dontSaveToDB)
                            {
                                prUser.PrepareForUpdate();
                                prUser.OnlineInactiveSyncPending = false;
                            }
                        }
                    }
                }

                ServerBLL bsApi = App.BureauServerAPI;

                // Saving happens after all items are processed, so each user's changes go out in
                // one Update.
                if (!dontSaveToDB)
                {
                    // Save changed programusers to bureauserver
                    foreach (var pr in programUserList)
                    {
                        // Users put into edit above are saved; updated becomes true on the first
                        // of them, even if its save then fails.
                        if (pr.OriginalBusinessObject != null)
                        {
                            updated = true;

                            OpStatus status;
                            // When the work email changed, the stored password is moved from the
                            // old address to the new one so GetPassword finds it under the new
                            // address. If moving fails the old entry is deleted, and a failure of
                            // that delete is only traced.
                            if (!pr.EmailWork.Equals(((ProgramUser)pr.OriginalBusinessObject).EmailWork))
                            {
                                // mail changed. Handle saved pwd.
                                try
                                {
                                    Galbemex.Online.Comm.CommHelper commHelper = new Galbemex.Online.Comm.CommHelper();
                                    if (commHelper.IsPasswordSet(((ProgramUser)pr.OriginalBusinessObject).EmailWork))
                                    {
                                        string pwd = commHelper.GetPassword(((ProgramUser)pr.OriginalBusinessObject).EmailWork);
                                        commHelper.DeletePassword(((ProgramUser)pr.OriginalBusinessObject).EmailWork);
                                        commHelper.SetPassword(pr.EmailWork, pwd, true);
                                    }
                                }
                                catch
                                {
                                    try
                                    {
                                        Galbemex.Online.Comm.CommHelper commHelper = new Galbemex.Online.Comm.CommHelper();
                                        commHelper.DeletePassword(((ProgramUser)pr.OriginalBusinessObject).EmailWork);
                                    }
                                    catch (Exception ex)
                                    {
                                        Trace.ExceptionWrite("commHelper.DeletePassword", ex);
                                    }
                                }

                            }

                            // OriginalBusinessObject is cleared after the save whatever the
                            // status, ending the edit; a failed save adds the server's error text
                            // to the save-failure log.
                            status = bsApi.ProgramUsers.Update(pr);
                            pr.OriginalBusinessObject = null;

                            if (!(status.IsOK))
                            {
                                bureauServerLog.AppendLine(status.ErrorText);
                            }
                            else
                            {
                                // spara eventuell ändring (tex l­ösenord) till App.CurrentSession.ProgramUser
                                if (pr.ProgramUserId == App.CurrentSession.ProgramUser.ProgramUserId)
                                {
                                    App.CurrentSession.ProgramUser = pr;
                                }
                            }
                        }
                    }
                }

                // Alert changes in UI
                if (updated)
                {
                    // Raises an OnlineSync data-affected event for ProgramUser with the caller's
                    // object as source, so other parts of the program can react to the saved
                    // users.
                    PLBase.RaiseAppDataAffectedEvent(dataAffectedEventSource, new AppDataAffectedEventArgs(AppDataAffectedEventArgs.DataAffectedByEnum.OnlineSync,
                        typeof(ProgramUser)));
                }
            }
            catch (Exception)
            {
                // An exception anywhere in matching or saving returns false before any text is
                // written, so the findings gathered so far never reach the dialog.
                return false;
            }

            // write differences to log
            if (differentLog.Length != 0)
            {
                // Sections are appended in a fixed order: differences, updates, unmatched items,
                // errors with optional tips, then save failures, each followed by an empty line.
                logMessageDialog.Append(string.Format("Följande medarbetares e-post och/eller namn skiljer sig mellan {0} och ralverel.se:", AssemblyInfo.EntryAssemblyProduct));
                logMessageDialog.Append(ConvertLogToString(differentLog));
                logMessageDialog.Append("");
            }

            // write updated to log
            if (changeLog.Length != 0)
            {
                logMessageDialog.Append( string.Format("Följande medarbetare i {0} har uppdaterats vid synkronisering med ralverel.se:", AssemblyInfo.EntryAssemblyProduct));
                logMessageDialog.Append(ConvertLogToString(changeLog));
                logMessageDialog.Append("");
            }

            if (notfoundLog.Length != 0)
            {
                logMessageDialog.Append("Följande medarbetare returnerades med information från ralverel.se:");
                logMessageDialog.Append(ConvertLogToString(notfoundLog));
                logMessageDialog.Append("");
            }

            // write errors to log
            if (errorLog.Length != 0)
            {
                logMessageDialog.Append("Följande medarbetare returnerades med fel från ralverel.se. Felen bör åtgärdas för att kopplingen ska fungera korrekt.");
                logMessageDialog.Append(ConvertLogToString(errorLog));
                logMessageDialog.Append("");
                // The tips appear only when an error concerned a local user who is inactive or
                // deleted.
                if (parseError)
                {
                    logMessageDialog.Append(string.Format("Tips! En medarbetare som har inaktiverats eller tagits bort i {0} kan vara kvar som aktiv på ralverel.se om medarbetaren är huvudkontakt eller administratör hos någon av byråns kunder där.", AssemblyInfo.EntryAssemblyProduct));
                    logMessageDialog.Append("Utse i så fall en annan huvudkontakt hos kunden på ralverel.se.");
                    logMessageDialog.Append("Finns medarbetaren kvar i medarbetarregistret rättas kopplingen vid nästa synkronisering, annars måste medarbetaren inaktiveras manuellt på ralverel.se.");
                    logMessageDialog.Append("");
                }
            }

            if (bureauServerLog.Length != 0)
            {
                logMessageDialog.Append("Följande medarbetare kunde inte uppdateras i Visma Byråstöd. Åtgärda felen och försök igen.");
                logMessageDialog.Append(ConvertLogToString(bureauServerLog));
                logMessageDialog.Append("");
            }

            // show dialogbox if we have something to report.
            bool isPU = App.CurrentMuc is ProgramUserMuc && (differentLog.Length > 0 || errorLog.Length > 0 || bureauServerLog.Length > 0);
            // The private dialog is shown only when App.CurrentMuc is a ProgramUserMuc and the
            // difference, error or save-failure logs hold text; changes alone, or a call from
            // another view, show nothing.
            if (isClosing && !logMessageDialog.LogMessage.Log.ToString().IsEmpty() && isPU)
            {
                logMessageDialog.Header = string.Format("Synkronisering mellan {0} och ralverel.se {1}", AssemblyInfo.EntryAssemblyProduct, DateTime.Now);
                if (App.CurrentMuc != null)
                {
                    logMessageDialog.ShowDialog(App.CurrentMuc);
                }
                else
                {
                    logMessageDialog.ShowDialog(System.Windows.Application.Current.MainWindow);
                }
            }

            return true;
        }

        /// <summary>
        /// Builds one request item per user in the same order, so item i matches
        /// programUserList[i]. Each item asks for GlobalRole SuperUser, is stamped with the current
        /// local time, is active only for an Active user, and carries one application entry with an
        /// empty GUID and role name. UserId stays null for users without OnlineUserGuid, which
        /// ProcessManageEmployeeResponse then matches back by email.
        /// </summary>
        public static Galbemex.Online.Comm.EmployeeManagement.ManageEmployeeRequestItem[] CreateManageEmployeeRequestItems(List<ProgramUser> programUserList)
        {
            Galbemex.Online.Comm.EmployeeManagement.ManageEmployeeRequestItem[] retData = new Galbemex.Online.Comm.EmployeeManagement.ManageEmployeeRequestItem[programUserList.Count];

            {
                Galbemex.Online.Comm.EmployeeManagement.ManageEmployeeRequestItem mgempIt;
                for (int i = 0; i < programUserList.Count; ++i)
                {
                    mgempIt = new Galbemex.Online.Comm.EmployeeManagement.ManageEmployeeRequestItem();

                    mgempIt.Firstname = programUserList[i].FirstName;
                    mgempIt.Lastname = programUserList[i].LastName;
                    mgempIt.GlobalRole = "SuperUser";
                    mgempIt.LastUpdate = DateTime.Now;
                    mgempIt.MobileNumber = programUserList[i].PhoneMobileWork;
                    mgempIt.UserId = programUserList[i].OnlineUserGuid;
                    mgempIt.Username = programUserList[i].EmailWork;
                    mgempIt.IsActive = programUserList[i].ProgramUserStatus == ProgramUser.ProgramUserStatusEnum.Active;


                    mgempIt.Applications = new Galbemex.Online.Comm.EmployeeManagement.ManageEmployeeApplicationItem[]
                    {
                        new Galbemex.Online.Comm.EmployeeManagement.ManageEmployeeApplicationItem()
                        {
                            ApplicationId = Guid.Empty,
                            ApplicationRoleName = string.Empty
                        }
                    };

                    retData[i] = mgempIt;
                }
            }
            return retData;
        }

        /// <summary>
        /// Overload for all customers; removeAll is passed on to
        /// CreateConnectUsersToCollaborationServiceRequest.
        /// </summary>
        public static bool ConnectUsersToCollaborationService(bool removeAll)
        {
            return ConnectUsersToCollaborationService(null, removeAll);
        }

        /// <summary>
        /// Overload for one customer, or for all customers when updateCustomer is null, with
        /// removeAll false.
        /// </summary>
        public static bool ConnectUsersToCollaborationService(Customer updateCustomer)
        {
            return ConnectUsersToCollaborationService(updateCustomer, false);
        }

        /// <summary>
        /// Tells the collaboration service which consultants work on which online services, for one
        /// customer or all. Returns false when the bureau does not use online services or the
        /// logged-in user has no OnlineUserGuid, on a cancelled password prompt, on a network
        /// failure, which also marks the session offline, or on a fault other than
        /// AuthenticationError. Returns true after a successful call and also when there is nothing
        /// to do: service offline, or a given customer without OnlineCompanyGuid.
        /// </summary>
        public static bool ConnectUsersToCollaborationService(Customer updateCustomer, bool removeAll)
        {
            bool resetPassword = false;

            if (!CheckOnlineGuidOnBureauAndProgramUser())
            {
                return false;
            }

            Galbemex.Online.Comm.CollaborationService.CollaborationService service = new Galbemex.Online.Comm.CollaborationService.CollaborationService();
            Galbemex.Online.Comm.CollaborationService.ConnectUsersToCollaborationServiceRequest request = new Galbemex.Online.Comm.CollaborationService.ConnectUsersToCollaborationServiceRequest();
            if (!OnlineAccessible() || !CreateConnectUsersToCollaborationServiceRequest(request, updateCustomer, removeAll) ||
                    !App.CurrentSession.Bureau.UsesOnline)
            {
                return true;
            }

            // OnlineBureauGuid is read with .Value, so the bureau must already be linked.
            request.ConsultantCustomerId = App.CurrentSession.Bureau.OnlineBureauGuid.Value;

            // This loop ends only by return; an AuthenticationError sets resetPassword and the
            // next pass asks for the password again.
            while (true)
            {
                string pwd = GetPassword(App.CurrentSession.ProgramUser.EmailWork, resetPassword);

                if (pwd.IsEmpty())
                {
                    return false;
                }

                if (!CreateRequestObjects(pwd, request))
                {
                    return false;
                }
                try
                {
                    service.ConnectUsersToCollaborationService(request);
                    return true;
                }
                catch (System.Net.WebException we)
                {
                    ShowOfflineMessage(we.Message);
                    OnlineInaccessible();
                    return false;
                }
                catch (Exception e)
                {
                    // A fault GetErrorCodeFromSoapFault does not recognise gets a message about
                    // connecting users plus the exception message instead of the generic text; the
                    // customer's number and name are added when a single customer was sent.
                    VOStatus errorCode = OnlineUtil.GetErrorCodeFromSoapFault(e.ToString());
                    string errorText = OnlineUtil.GetSoapFaultErrorText(errorCode);
                    if (errorCode == VOStatus.Error)
                    {
                        errorText = "Misslyckades med att koppla användare till samarbete.";
                    }

                    if (updateCustomer != null)
                    {
                        errorText += string.Format(" Klient: {0}.", updateCustomer.DisplayCustomerNoAndName);
                    }

                    if (errorCode == VOStatus.Error)
                    {
                        string errorMessage = e.Message;
                        if (!errorMessage.IsEmptyTrimEnd())
                        {
                            errorText += "\r\n\r\nFelmeddelande: " + errorMessage;
                        }
                    }

                    Message.Error(errorText);

                    if (errorCode != VOStatus.AuthenticationError)
                    {
                        return false;
                    }
                    else
                    {
                        resetPassword = true;
                    }
                }
            }
        }

        /// <summary>
        /// Fills request.Customers with, per customer, the online services it uses and the
        /// consultants for each. A given customer must have OnlineCompanyGuid, else the method
        /// returns false and nothing is sent; it goes with Replace true. Without a customer and
        /// without removeAll, the customers from GetCustomersForOnlineServices go with Replace
        /// false. Customers without an online GUID are left out, and so are those, outside
        /// removeAll, with no used online service.
        /// </summary>
        private static bool CreateConnectUsersToCollaborationServiceRequest(Galbemex.Online.Comm.CollaborationService.ConnectUsersToCollaborationServiceRequest request,
            Customer updateCustomer, bool removeAll)
        {
            List<Customer> customerList = new List<Customer>();

            if (updateCustomer != null)
            {
                if (!(updateCustomer.OnlineCompanyGuid.HasValue))
                {
                    return false;
                }

                request.Replace = true;
                customerList.Add(updateCustomer);
            }
            else if (!removeAll)
            {
                request.Replace = false;
                customerList = App.BureauServerAPI.Customers.GetCustomersForOnlineServices();
            }

            ListOfProgramUsers programUsers = App.BureauServerAPI.ProgramUsers.GetBOList(false);
            List<Galbemex.Online.Comm.CollaborationService.CustomerData> customerDataList = new List<Galbemex.Online.Comm.CollaborationService.CustomerData>();

            foreach (var customer in customerList)
            {
                if (customer.OnlineCompanyGuid.HasValue)
                {
                    Galbemex.Online.Comm.CollaborationService.CustomerData customerData = new Galbemex.Online.Comm.CollaborationService.CustomerData();
                    customerData.ClientCustomerId = customer.OnlineCompanyGuid.Value;

                    if (!removeAll)
                    {
                        List<Galbemex.Online.Comm.CollaborationService.CollaborationServiceAndConsults> collaborationServList = new List<Galbemex.Online.Comm.CollaborationService.CollaborationServiceAndConsults>();
                        Galbemex.Online.Comm.CollaborationService.CollaborationServiceAndConsults collServ;

                        foreach (CustomerApplicationInfo customerApplicationInfo in customer.ApplicationSelections.Applications)
                        {
                            if (customerApplicationInfo.IsOnlineService && customerApplicationInfo.UsesApplication)
                            {
                                collServ = new Galbemex.Online.Comm.CollaborationService.CollaborationServiceAndConsults();
                                collServ.CollaborationServiceId = customerApplicationInfo.OnlineService.ServiceGuid;
                                List<Guid> userIDs = new List<Guid>();

                                // With NoParticipantCheck every program user with an online link
                                // is a consultant on every used service; otherwise only the users
                                // holding roles on that application who have an online link are.
                                if (App.CurrentSession.Bureau.NoParticipantCheck)
                                {
                                    foreach (ProgramUser prusr in programUsers)
                                    {
                                        if (prusr.OnlineUserGuid.HasValue)
                                        {
                                            userIDs.Add(prusr.OnlineUserGuid.Value);
                                        }
                                    }
                                }
                                else
                                {
                                    foreach (RoleInfo roleInfo in customerApplicationInfo.GetApplicationRoles())
                                    {
                                        if (roleInfo.OnlineUserGuid.HasValue)
                                        {
                                            userIDs.Add(roleInfo.OnlineUserGuid.Value);
                                        }
                                    }
                                }
                                collServ.ConsultantUserIDs = userIDs.ToArray();
                                collaborationServList.Add(collServ);
                            }
                        }

                        // A customer with no used online service is not added to the request.
                        if (collaborationServList.Count > 0)
                        {
                            customerData.CollaborationServiceAndConsults = collaborationServList.ToArray();
                            customerDataList.Add(customerData);
                        }
                    }
                    else
                    {
                        // With removeAll the customer is sent with a null service list.
                        customerData.CollaborationServiceAndConsults = null;
                        customerDataList.Add(customerData);
                    }
                }

            }

            request.Customers = customerDataList.ToArray();
            return true;
        }

        /// <summary>
        /// Matches the service's customers to local ones, links them through OnlineCompanyGuid,
        /// makes each online-service application's UsesApplication follow the collaborations found,
        /// and fills customerCollaborationResult when service ids were requested. For a full sync
        /// or a saved customer not in edit it also unlinks local customers missing from the answer,
        /// saves customers in edit and appends problem lists to the dialog. For a new customer or
        /// one in edit it only changes the object and leaves saving to the caller.
        /// </summary>
        private static bool HandleGetCustomerCollaborationsResponse(object dataAffectedEventSource,
            Galbemex.Online.Comm.CollaborationService.GetCustomerCollaborationsResponse response, List<Guid> onlineServiceIds,
            LogMessageDialog logMsgDlg, CustomerCollaborationResult customerCollaborationResult, Customer requestedCustomer, out bool updated)
        {
            updated = false;
            StringBuilder onlineCustomerLog = new StringBuilder();
            StringBuilder customerDifferense = new StringBuilder();        // Kunder med olika organisationsnummer i VBS och ralverel.
            StringBuilder customerOrgNoLog = new StringBuilder();          // Kunder i VBS med samma organisationsnummer som kunden på ralverel.
            StringBuilder onlineCustomerSameOrgNo = new StringBuilder();   // Kunder i ralverel med samma organisationsnummer.

            // True when no customer was requested, or the requested one is saved and not in edit;
            // it decides whether changes are saved here.
            bool sameCustomerOrgNoLog = requestedCustomer == null || ((requestedCustomer.OriginalBusinessObject == null) && !requestedCustomer.IsNew);
            bool anyCustLog = false;

            List<Customer> customerList;

            // Local candidates: all customers for a full sync; just the requested one when it is
            // already linked; otherwise the customers sharing its organisation number.
            if (requestedCustomer == null)
            {
                customerList = App.BureauServerAPI.Customers.GetListForOnlineSync(null);

            }
            else if (requestedCustomer.OnlineCompanyGuid != null)
            {
                customerList = new List<Customer>();
                customerList.Add(requestedCustomer);
            }
            else
            {
                customerList = App.BureauServerAPI.Customers.GetListForOnlineSync(requestedCustomer.OrgNo);
                // Same-number customers without a link are dropped, except the requested one, and
                // anyCustLog records that some were, which later forces the selection dialog
                // instead of automatic linking. The requested object then replaces its list entry
                // or is added, so the caller's in-memory object is the one changed.
                anyCustLog = customerList.RemoveAll(c => c.CustomerId != requestedCustomer.CustomerId && c.OnlineCompanyGuid == null) > 0;
                if (requestedCustomer.IsNew || !customerList.Exists(c => c.CustomerId == requestedCustomer.CustomerId))
                {
                    customerList.Add(requestedCustomer);
                }
                else
                {
                    var i = customerList.FindIndex(c => c.CustomerId == requestedCustomer.CustomerId);
                    customerList[i] = requestedCustomer;
                }
            }

            // Sorting by organisation number puts online customers with the same number side by
            // side, which the look-ahead at i + 1 below relies on to spot them.
            List<Galbemex.Online.Comm.CollaborationService.Customer> onlineCustomers =
                response.Customers.OrderBy(f => f.OrgNo).ToList();

            for (int i = 0; i < onlineCustomers.Count; ++i)
            {
                Galbemex.Online.Comm.CollaborationService.Customer onlineCustomer = onlineCustomers[i];

                // An existing link by GUID wins; matching by organisation number only considers
                // local customers without a link.
                Customer customer = customerList.Find(f => f.OnlineCompanyGuid == onlineCustomer.Id);

                if (customer == null)
                {
                    var customerlistOrgNos = customerList.FindAll(f => OrgNo.Equals(f.OrgNo, onlineCustomer.OrgNo) && f.OnlineCompanyGuid == null);
                    if (customerlistOrgNos.Count() == 0)
                    {
                        onlineCustomerLog.AppendLine(string.Format("{0} ({1})", onlineCustomer.Name, OrgNo.GetOrgNoForDisplay(onlineCustomer.OrgNo)));
                    }
                    else
                    {
                        // Automatic linking needs exactly one unlinked local match, no dropped
                        // same-number customers, and no next online customer with the same number.
                        // For online customers X and Y sharing a number with one local customer,
                        // at X the next entry Y has the same number, so the user picks in the
                        // dialog instead of X being linked without asking.
                        if (customerlistOrgNos.Count() != 1 || anyCustLog || (i != onlineCustomers.Count - 1 && OrgNo.Equals(onlineCustomer.OrgNo, onlineCustomers[i + 1].OrgNo)))
                        {
                            OnlineSelectCompanyDialog dlgOnlineSelectCompany = new OnlineSelectCompanyDialog(customerlistOrgNos);
                            dlgOnlineSelectCompany.CompanyName = onlineCustomer.Name;
                            Cursor old = Mouse.OverrideCursor;
                            Mouse.OverrideCursor = Cursors.Arrow;
                            if (dlgOnlineSelectCompany.ShowDialog(Application.Current.MainWindow) == WPFUtil.Enums.DialogResult.OK)
                            {
                                Mouse.OverrideCursor = old;
                                customer = dlgOnlineSelectCompany.Customer;
                                customer.PrepareForUpdate();
                                customer.OnlineCompanyGuid = onlineCustomer.Id;
                            }
                            else
                            {
                                // On cancel, a single candidate is logged under online customers
                                // sharing a number and several candidates under local customers
                                // sharing one; customer stays null, so nothing is linked.
                                Mouse.OverrideCursor = old;
                                if (customerlistOrgNos.Count() == 1)
                                {
                                    onlineCustomerSameOrgNo.AppendLine(string.Format("{0} ({1})", onlineCustomers[i].Name, OrgNo.GetOrgNoForDisplay(onlineCustomers[i].OrgNo)));
                                }
                                else
                                {
                                    foreach (var cus in customerlistOrgNos)
                                    {
                                        customerOrgNoLog.AppendLine(string.Format("{0} ({1})", cus.CompanyName, OrgNo.GetOrgNoForDisplay(cus.OrgNo)));
                                    }
                                }
                            }
                        }
                        else
                        {
                            customer = customerlistOrgNos[0];
                            customer.PrepareForUpdate();
                            customer.OnlineCompanyGuid = onlineCustomer.Id;
                        }
                    }
                }
                else if (!OrgNo.Equals(customer.OrgNo, onlineCustomer.OrgNo))
                {
                    customerDifferense.AppendLine(string.Format("{0} ({1})", onlineCustomer.Name, OrgNo.GetOrgNoForDisplay(onlineCustomer.OrgNo)));
                }

                if (customer != null)
                {
                    CustomerCollaborationResult.OnlineCustomer onlineCustomerInfo = new CustomerCollaborationResult.OnlineCustomer();
                    // OnlineCompanyGuid has a value here, because customer was either found by it
                    // or just assigned it.
                    onlineCustomerInfo.CustomerGuid = customer.OnlineCompanyGuid.Value;
                    onlineCustomerInfo.OnlineServices = new Dictionary<Guid, CustomerCollaborationResult.OnlineService>();

                    foreach (var application in customer.ApplicationSelections.Applications)
                    {
                        if (application.IsOnlineService)
                        {
                            bool isGoodInfo = false;
                            // isGoodInfo becomes true when the online customer has any
                            // collaboration for this application's service.
                            foreach (var info in onlineCustomer.Collaborations)
                            {
                                if (info.ServiceId == application.OnlineService.ServiceGuid)
                                {
                                    isGoodInfo = true;

                                    // Result entries are built only when service ids were
                                    // requested, which is also when customerCollaborationResult is
                                    // not null; otherwise OnlineServices stays empty and the Add
                                    // below is skipped.
                                    if (onlineServiceIds != null)
                                    {
                                        StringBuilder sb = new StringBuilder();
                                        foreach (var s in info.Notifications)
                                        {
                                            sb.AppendLine(s);
                                        }
                                        CustomerCollaborationResult.OnlineService onlineServiceInfo = new CustomerCollaborationResult.OnlineService() { ServiceGuid = info.ServiceId, Message = info.Messege, ToolTip = sb.ToString() };
                                        CustomerCollaborationResult.OnlineService tparm;
                                        // Several collaborations for one service merge into one
                                        // entry: the first keeps its Message and later ones add
                                        // their notification lines to ToolTip.
                                        if (onlineCustomerInfo.OnlineServices.TryGetValue(info.ServiceId, out tparm))
                                        {
                                            tparm.ToolTip += sb.ToString();
                                        }
                                        else
                                            onlineCustomerInfo.OnlineServices.Add(info.ServiceId, onlineServiceInfo);

                                    }

                                }
                            }

                            // UsesApplication follows the online state both ways, so a service
                            // used locally without a collaboration online is switched off and the
                            // reverse switched on; the customer enters edit first unless it
                            // already is, which makes it a candidate for saving below.
                            if ((application.UsesApplication && !isGoodInfo) || (!application.UsesApplication && isGoodInfo))
                            {
                                if (customer.OriginalBusinessObject == null)
                                {
                                    customer.PrepareForUpdate();
                                }
                                application.UsesApplication = isGoodInfo;
                            }
                        }
                    }

                    if (onlineCustomerInfo.OnlineServices.Count > 0)
                    {
                        customerCollaborationResult.OnlineCustomers.Add(onlineCustomerInfo.CustomerGuid, onlineCustomerInfo);
                    }
                }
            }

            if (sameCustomerOrgNoLog)
            {
                Dictionary<Guid, Galbemex.Online.Comm.CollaborationService.Customer> onlCompanyDict;

                try
                {
                    // Two online customers with the same Id make ToDictionary throw, which is
                    // reported as a data error and ends the method before anything is saved.
                    onlCompanyDict = response.Customers.ToDictionary(c => c.Id);
                }
                catch
                {
                    Message.Error("Ett fel i databasen gör att uppgifterna inte kan sparas. För att rätta till detta så gå in under Byråinställningar och kryssa ur 'Använder Online' och tryck 'OK'. Gå sedan in i dialogen igen och kryssa i rutan.");
                    return false;
                }

                foreach (var cust in customerList)
                {
                    // remove customers
                    if (cust.OriginalBusinessObject == null)
                    {
                        // A linked customer not in edit whose GUID is absent from the answer loses
                        // its link; putting it into edit makes the next test save it.
                        if (cust.OnlineCompanyGuid != null)
                        {
                            if (!onlCompanyDict.ContainsKey(cust.OnlineCompanyGuid.Value))
                            {
                                cust.PrepareForUpdate();
                                cust.OnlineCompanyGuid = null;
                            }
                        }
                    }
                    if (cust.OriginalBusinessObject != null)
                    {
                        try
                        {
                            // Each save stands alone: a failed status or exception is shown and
                            // the loop moves on; updated becomes true once any save succeeds.
                            var status = App.BureauServerAPI.Customers.Update(cust);
                            cust.OriginalBusinessObject = null;
                            if (!(status.IsOK))
                            {
                                Message.Error(string.Format("Fel vid spara kund nummer {0} ({1}).\r\n\r\n{2}", cust.CustomerNo, cust.DisplayName, status.ErrorText));
                            }
                            else
                            {
                                updated = true;
                            }
                        }
                        catch (Exception except)
                        {
                            Debug.ExceptionAlert(except);
                            Message.Error(except.Message);
                        }
                    }
                }

                if (updated)
                {
                    PLBase.RaiseAppDataAffectedEvent(dataAffectedEventSource, new AppDataAffectedEventArgs(AppDataAffectedEventArgs.DataAffectedByEnum.OnlineSync,
                        typeof(Customer)));
                }

                // Without a dialog nothing is written beyond the saves and the event.
                if (logMsgDlg == null)
                {
                    return true;
                }

                {
                    StringBuilder sb = new StringBuilder();
                    if (onlineCustomerLog.Length > 0)
                    {
                        sb.Append("Följande kunder har byrån ett samarbete med på ralverel.se men de saknas i Visma Byråstöd. De bör därför registreras i Visma Byråstöd:\n" +
                            onlineCustomerLog.ToString());
                    }
                    if (onlineCustomerSameOrgNo.Length > 0)
                    {
                        sb.Append("Följande kunder på ralverel.se har samma organisationsnummer:\n" + onlineCustomerSameOrgNo.ToString());
                    }
                    if (customerOrgNoLog.Length > 0)
                    {
                        sb.Append("Följande kunder i Visma Byråstöds kundregister har samma organisationsnummer:\n" + customerOrgNoLog.ToString());
                    }
                    if (customerDifferense.Length > 0)
                    {
                        sb.Append("För följande kunder skiljer sig organisationsnumret åt mellan Visma Byråstöd och ralverel.se:\n" + customerDifferense.ToString());
                    }
                    if (sb.Length > 0)
                    {
                        logMsgDlg.LogMessage.Append(ConvertLogToString(sb));
                    }
                }
            }
            else
            {
                // Nothing was saved here; updated is true whenever the requested customer is in
                // edit, including edits made before this call.
                updated = requestedCustomer.OriginalBusinessObject != null;
            }

            return true;
        }

        /// <summary>
        /// Overload for all customers without dialog or service ids; it only reports whether
        /// customers were saved.
        /// </summary>
        public static bool GetCustomerCollaborations(object dataAffectedEventSource, out bool updated)
        {
            CustomerCollaborationResult c;
            return GetCustomerCollaborations(dataAffectedEventSource, null, out c, null, null, out updated);
        }

        /// <summary>
        /// Overload for one customer; no result object is built.
        /// </summary>
        public static bool GetCustomerCollaborations(object dataAffectedEventSource, Customer requestedCustomer, out bool updated)
        {
            CustomerCollaborationResult c;
            return GetCustomerCollaborations(dataAffectedEventSource, null, out c, null, requestedCustomer, out updated);
        }

        /// <summary>
        /// Overload used by HandleSynchronize, appending findings to its dialog.
        /// </summary>
        public static bool GetCustomerCollaborations(object dataAffectedEventSource, LogMessageDialog logMessageDlg)
        {
            bool c;
            CustomerCollaborationResult ccr;
            return GetCustomerCollaborations(dataAffectedEventSource, null, out ccr, logMessageDlg, null, out c);
        }

        /// <summary>
        /// Overload for all customers that builds customerCollaborationResult for the listed
        /// service ids.
        /// </summary>
        public static bool GetCustomerCollaborations(object dataAffectedEventSource, List<Guid> onlineServiceIds,
            out CustomerCollaborationResult customerCollaborationResult, out bool updated)
        {
            return GetCustomerCollaborations(dataAffectedEventSource, onlineServiceIds, out customerCollaborationResult, null, null, out updated);
        }

        /// <summary>
        /// Requests the bureau's customer collaborations and hands the answer to
        /// HandleGetCustomerCollaborationsResponse. A requested customer narrows the request by
        /// GUID and organisation number; service ids narrow it to those services. Returns true once
        /// an answer was handled, whatever the handler returned; false when offline, when the
        /// bureau does not use online services or the user has no online link, on a cancelled
        /// password prompt, on a network failure or on a fault other than AuthenticationError.
        /// </summary>
        private static bool GetCustomerCollaborations(object dataAffectedEventSource, List<Guid> onlineServiceIds,
            out CustomerCollaborationResult customerCollaborationResult, LogMessageDialog logMessageDlg, Customer requestedCustomer,
            out bool updated)
        {
            using (new WPFUtil.Cursor.WaitCursor())
            {
                // When offline an empty result object is returned even without service ids, so the
                // caller gets no null in that case.
                if (!OnlineAccessible())
                {
                    customerCollaborationResult = new CustomerCollaborationResult();
                    updated = false;
                    return false;
                }

                bool resetPassword = false;
                updated = false;

                if (onlineServiceIds != null)
                {
                    customerCollaborationResult = new CustomerCollaborationResult();
                }
                else
                {
                    customerCollaborationResult = null;
                }

                if (!CheckOnlineGuidOnBureauAndProgramUser())
                {
                    return false;
                }

                Galbemex.Online.Comm.CollaborationService.CollaborationService service = new Galbemex.Online.Comm.CollaborationService.CollaborationService();
                Galbemex.Online.Comm.CollaborationService.GetCustomerCollaborationsRequest request = new Galbemex.Online.Comm.CollaborationService.GetCustomerCollaborationsRequest();

                if (onlineServiceIds != null)
                {
                    request.ServiceIDs = onlineServiceIds.ToArray();
                }

                if (requestedCustomer != null)
                {
                    request.CustomerGuid = requestedCustomer.OnlineCompanyGuid;
                    request.CustomerOrgNo = Util.DataTypes.OrgNo.GetOrgNoForDisplay(requestedCustomer.OrgNo);
                }
                else
                {
                    request.CustomerGuid = null;
                    request.CustomerOrgNo = string.Empty;
                }

                while (true)
                {
                    string pwd = GetPassword(App.CurrentSession.ProgramUser.EmailWork, resetPassword);

                    if (pwd.IsEmpty())
                    {
                        return false;
                    }

                    if (!CreateRequestObjects(pwd, request))
                    {
                        return false;
                    }

                    try
                    {
                        Galbemex.Online.Comm.CollaborationService.GetCustomerCollaborationsResponse response = service.GetCustomerCollaborations(request);

                        HandleGetCustomerCollaborationsResponse(dataAffectedEventSource, response, onlineServiceIds, logMessageDlg,
                            customerCollaborationResult, requestedCustomer, out updated);

                        return true;
                    }
                    catch (System.Net.WebException we)
                    {
                        ShowOfflineMessage(we.Message);
                        OnlineInaccessible();
                        return false;
                    }
                    catch (Exception e)
                    {
                        Debug.ExceptionAlert(e);
                        VOStatus errorCode = OnlineUtil.GetErrorCodeFromSoapFault(e.ToString());
                        Message.Error(OnlineUtil.GetSoapFaultErrorText(errorCode));

                        if (errorCode != VOStatus.AuthenticationError)
                        {
                            return false;
                        }
                        else
                        {
                            resetPassword = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Asks the SystemInformation service for its version string; any exception gives false,
        /// which the reconnect poller uses as its reachability test.
        /// </summary>
        public static bool GetOnlineVersionString(out string versionString)
        {
            versionString = string.Empty;

            SystemInformation systemInformation;

            try
            {
                systemInformation = new SystemInformation();
                versionString = systemInformation.GetGalbemexOnlineVersionString();
            }
            catch
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Uploads a SIE file for one customer: the file is compressed by CommHelper,
        /// Base64-encoded and sent with the customer's online GUID, name and organisation number
        /// under a new upload id. Returns true only for an Ok status. An AuthenticationError status
        /// asks for the password again; Busy, other statuses and exceptions show a message and
        /// return false.
        /// </summary>
        public static bool UploadSIEFile(string path, Customer customer, DateTime period)
        {
            bool resetPassword = false;

            if (!File.Exists(path))
            {
                Message.Error(string.Format("Filen {0} finns inte.", path));
                return false;
            }

            Galbemex.Online.Comm.CommHelper commHelper = new Galbemex.Online.Comm.CommHelper();

            Galbemex.Online.Comm.SIEUploadService.SIEFileUpload sieFileUpload = new Galbemex.Online.Comm.SIEUploadService.SIEFileUpload();
            Galbemex.Online.Comm.SIEUploadService.CredentialsDTO credentialsDto = new Galbemex.Online.Comm.SIEUploadService.CredentialsDTO();
            credentialsDto.Username = App.CurrentSession.ProgramUser.EmailWork;

            Galbemex.Online.Comm.SIEUploadService.UploadService uploadService;
            bool isOK;
            Galbemex.Online.Comm.SIEUploadService.ResponseStatus status;

            while (true)
            {
                credentialsDto.Password = GetPassword(credentialsDto.Username, resetPassword);

                if (credentialsDto.Password.IsEmpty())
                {
                    return false;
                }

                // OnlineCompanyGuid.ToString() gives an empty string when the customer has no
                // online GUID, as a nullable without a value does.
                credentialsDto.CustomerId = customer.OnlineCompanyGuid.ToString();
                sieFileUpload.Credentials = credentialsDto;
                // The file is read, compressed and encoded again on every pass, and each pass gets
                // a new UploadID, so a retry after a password prompt is a fresh upload.
                sieFileUpload.FileContent = Convert.ToBase64String(commHelper.CompressData(System.IO.File.ReadAllBytes(path)));
                // ShowToDate is the day before the same date next month; for a period on the first
                // of a month this is the last day of that month, so the first of a 30-day month
                // gives day 30.
                sieFileUpload.ShowToDate = period.AddMonths(1).AddDays(-1);
                sieFileUpload.ShowToDateSpecified = true;
                sieFileUpload.UploadID = Guid.NewGuid().ToString();
                sieFileUpload.UserFullName = App.CurrentSession.ProgramUser.DisplayName;
                sieFileUpload.CompanyName = customer.DisplayName;
                sieFileUpload.CorporateIdentityNumber = Util.DataTypes.OrgNo.GetOrgNoForDisplay(customer.OrgNo);
                sieFileUpload.CustomerID = customer.OnlineCompanyGuid.ToString();
                sieFileUpload.OriginalFilename = Path.GetFileName(path);

                uploadService = new Galbemex.Online.Comm.SIEUploadService.UploadService();
                try
                {
                    // Without an exception the status decides: AuthenticationError loops, Ok
                    // breaks out to return true, anything else shows a message and falls through
                    // to return false.
                    uploadService.UploadSIEFile(sieFileUpload, out status, out isOK);

                    if (status == Galbemex.Online.Comm.SIEUploadService.ResponseStatus.AuthenticationError)
                    {
                        resetPassword = true;
                        continue;
                    }

                    if (status == Galbemex.Online.Comm.SIEUploadService.ResponseStatus.Ok)
                    {
                        break;
                    }
                    else
                    {
                        if (status != Galbemex.Online.Comm.SIEUploadService.ResponseStatus.Busy)
                        {
                            Trace.Write(string.Format("ResponseStatus from UploadSIEFile not zero. Upload aborted. ResponseStatus: {0}.", status));
                            Message.Error("Fel upptäckt i SIE-fil. Överföring avbryts.");
                        }
                        else
                        {
                            Message.Error("Uppladdningen avbryts, då bearbetningen av en tidigare uppladdad fil fortfarande pågår. Vänta några minuter och försök igen.");
                        }
                    }
                }
                catch (TimeoutException te)
                {
                    // Timeouts and communication failures show numbered messages, Felkod 1 and 2,
                    // then fall through to return false; a WebException returns at once with the
                    // connection message.
                    Trace.Write("TimeoutException UploadSIEFileToECO: " + te.ToString());
                    Message.Error("Uppladdningen misslyckades.\r\nFörsök igen om 15 minuter. Om problemen kvarstår, kontakta vår support. Felkod 1.");
                }
                catch (CommunicationException ce)
                {
                    Trace.Write("CommunicationException UploadSIEFileToECO: " + ce.ToString());
                    Message.Error("Uppladdningen misslyckades.\r\nFörsök igen om 15 minuter. Om problemen kvarstår, kontakta vår support. Felkod 2.");
                }
                catch (System.Net.WebException we)
                {
                    Trace.Write("WebException UploadSIEFileToECO: " + we.ToString());
                    ShowConnectErrorMessage(we.Message);
                    return false;
                }
                catch (Exception e)
                {
                    Trace.Write("Exception UploadSIEFileToECO: " + e.ToString());
                    Message.Error(OnlineUtil.GetSoapFaultErrorText(OnlineUtil.GetErrorCodeFromSoapFault(e.ToString())));
                }

                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns the online password for email, or an empty string when none was obtained, which
        /// every caller here treats as cancel. A stored password from CommHelper is used unless
        /// forceQ is set; then the stored one is deleted and the user asked in
        /// OnlinePasswordDialog, and a typed password is stored again. An address not yet marked as
        /// checked today is also checked with the LoginToken service for expiry. The startup window
        /// is hidden while each prompt is open and shown again afterwards.
        /// </summary>
        public static string GetPassword(string email, bool forceQ)
        {
            if (!email.IsValidEmail())
            {
                Message.Error("Din e-postadress är felaktig eller saknas helt. Du måste ha en korrekt e-postadress i medarbetarregistret för att kunna synkronisera med Vismas internettjänster.");
                return string.Empty;
            }

            Galbemex.Online.Comm.CommHelper commHelper = new Galbemex.Online.Comm.CommHelper();

            string password = string.Empty;

            if (commHelper.IsPasswordSet(email))
            {
                if (forceQ)
                {
                    try
                    {
                        commHelper.DeletePassword(email);
                    }
                    catch (Exception ex)
                    {
                        Trace.ExceptionWrite("CommHelper.DeletePassword failed.", ex);
                    }
                }
                else
                {
                    // A failed read is traced and treated as no stored password, so the user is
                    // asked instead.
                    try
                    {
                        password = commHelper.GetPassword(email);
                    }
                    catch (Exception ex)
                    {
                        Trace.ExceptionWrite("CommHelper.GetPassword failed.", ex);
                        password = string.Empty;
                    }
                }
            }

            if (password.IsEmpty())
            {
                ApplicationMainWindow appMainWindow = System.Windows.Application.Current.MainWindow as ApplicationMainWindow;
                // The startup window's visibility is remembered so it is shown again only if it
                // was showing before.
                bool startupWindowVisible = appMainWindow.StartUpWindowVisible;
                if (startupWindowVisible)
                {
                    appMainWindow.ShowStartupWindow(false);
                }

                OnlinePasswordDialog opd = new OnlinePasswordDialog(email);
                // A cancelled dialog leaves password empty; a failed store is traced and the typed
                // password is still returned for this call.
                if (opd.ShowDialog(Application.Current.MainWindow) == WPFUtil.Enums.DialogResult.OK)
                {
                    password = opd.Password;
                    using (new WPFUtil.Cursor.WaitCursor())
                    {
                        try
                        {
                            commHelper.SetPassword(email, password, true);
                        }
                        catch (Exception ex)
                        {
                            Trace.ExceptionWrite("CommHelper.SetPassword failed.", ex);
                        }
                    }
                }

                if (startupWindowVisible)
                {
                    appMainWindow.ShowStartupWindow(true);
                }
            }

            // The expiry check is skipped for an address CommHelper has already marked as checked
            // today, and needs a password in hand.
            if (!commHelper.IsLoginCheckedToday(email) && !password.IsEmpty())
            {
                VOStatus errorCode = VOStatus.Ok;
                try
                {
                    Galbemex.Online.Comm.LoginToken.LoginToken loginToken = new Galbemex.Online.Comm.LoginToken.LoginToken();
                    Galbemex.Online.Comm.LoginToken.GetPasswordExpiredRequest request = new Galbemex.Online.Comm.LoginToken.GetPasswordExpiredRequest();
                    request.UserName = email;
                    request.Password = password;

                    Galbemex.Online.Comm.LoginToken.PasswordExpiredResponse response = loginToken.GetPasswordExpiredDays(request);
                    // Fewer than 31 days left brings an offer to change the password now; a Result
                    // of 30 asks, 31 does not.
                    if (response.Result < 31)
                    {
                        ApplicationMainWindow appMainWindow = System.Windows.Application.Current.MainWindow as ApplicationMainWindow;
                        bool startupWindowVisible = appMainWindow.StartUpWindowVisible;
                        if (startupWindowVisible)
                        {
                            appMainWindow.ShowStartupWindow(false);
                        }
                        if (System.Windows.MessageBox.Show(string.Format("Om {0} dagar upphör ditt lösenord till ralverel.se att gälla. Vill du byta lösenord nu?", response.Result), WPFUtil.Message.Default.Title, System.Windows.MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                        {
                            OnlineUtil.GotoRecoverPasswordUrl();
                        }

                        if (startupWindowVisible)
                        {
                            appMainWindow.ShowStartupWindow(true);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Trace.ExceptionWrite("CommHelper.GetPasswordExpiredDays failed.", ex);
                    errorCode = OnlineUtil.GetErrorCodeFromSoapFault(ex.ToString());
                }

                // A LoginExpired or UserNotActvatedVC fault offers the recovery page and marks the
                // day as checked. Ok and AuthenticationError also mark it; any other fault leaves
                // it unmarked, so the next call tries again. The password is returned in all these
                // cases.
                if (errorCode == VOStatus.LoginExpired || errorCode == VOStatus.UserNotActvatedVC)
                {
                    ApplicationMainWindow appMainWindow = System.Windows.Application.Current.MainWindow as ApplicationMainWindow;
                    bool startupWindowVisible = appMainWindow.StartUpWindowVisible;
                    if (startupWindowVisible)
                    {
                        appMainWindow.ShowStartupWindow(false);
                    }
                    if (System.Windows.MessageBox.Show("Ditt lösenord till ralverel.se har upphört att gälla. Vill du byta lösenord nu?", WPFUtil.Message.Default.Title, System.Windows.MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                    {
                        OnlineUtil.GotoRecoverPasswordUrl();
                    }
                    if (startupWindowVisible)
                    {
                        appMainWindow.ShowStartupWindow(true);
                    }

                    commHelper.SetLoginCheckedToday(email);
                }

                else if (errorCode == VOStatus.Ok || errorCode == VOStatus.AuthenticationError )
                {
                    commHelper.SetLoginCheckedToday(email);
                }
            }

            return password;
        }

        /// <summary>
        /// Maps fault text, normally Exception.ToString() with type names and stack trace, to a
        /// VOStatus by searching for server exception type names. Tests run top to bottom and the
        /// first hit wins, so when the text names several types, the one tested earlier decides.
        /// Two names map to TemporaryPassword, and EmployeeNotApprovedLicenceException maps to
        /// SmsUserLicenceError. Text matching nothing is traced in full and gives Error.
        /// </summary>
        protected static VOStatus GetErrorCodeFromSoapFault(string soapFault)
        {
            if (soapFault.Contains("Exceptions.UserNotFoundInCustomerException"))
            {
                return VOStatus.UserNotFoundInCustomer;
            }
            else if (soapFault.Contains("Exceptions.EmployeeIsNotAllowedToManageEmployeesException"))
            {
                return VOStatus.UserNotAuthorisationError;
            }
            else if (soapFault.Contains("Exceptions.AuthenticationException"))
            {
                return VOStatus.AuthenticationError;
            }
            else if (soapFault.Contains("Exceptions.CustomerIdNotFoundException"))
            {
                return VOStatus.CustomerIdNotFound;
            }
            else if (soapFault.Contains("Exceptions.UserNotFoundException"))
            {
                return VOStatus.UserNotFound;
            }
            else if (soapFault.Contains("Exceptions.CollaborationUserNotFoundException"))
            {
                return VOStatus.CollaborationUserNotFound;
            }
            else if (soapFault.Contains("Exceptions.CollaborationNotFoundException"))
            {
                return VOStatus.CollaborationNotFound;
            }
            else if (soapFault.Contains("Exceptions.CollaborationServiceNotFoundException"))
            {
                return VOStatus.CollaborationServiceNotFound;
            }
            else if (soapFault.Contains("Exceptions.CollaborationException"))
            {
                return VOStatus.CollaborationError;
            }
            else if (soapFault.Contains("Exceptions.CollaborationServiceManagerNotFoundException"))
            {
                return VOStatus.CollaborationServiceManagerNotFound;
            }
            else if (soapFault.Contains("Exceptions.InvitationException"))
            {
                return VOStatus.InvitationError;
            }
            else if (soapFault.Contains("CreditCheck.Exceptions.BadConfirmTransactionException"))
            {
                return VOStatus.BadConfirmTransaction;
            }
            else if (soapFault.Contains("CreditCheck.Exceptions.BadExternalResponseException"))
            {
                return VOStatus.BadExternalResponse;
            }
            else if (soapFault.Contains("CreditCheck.Exceptions.ConversionException"))
            {
                return VOStatus.ConversionError;
            }
            else if (soapFault.Contains("CreditCheck.Exceptions.InternalCommunicationException"))
            {
                return VOStatus.InternalCommunicationError;
            }
            else if (soapFault.Contains("CreditCheck.Exceptions.MissingOrganisationNumberException"))
            {
                return VOStatus.MissingOrganisationNumber;
            }
            else if (soapFault.Contains("CreditCheck.Exceptions.ObjectAlreadyWatchedException"))
            {
                return VOStatus.ObjectAlreadyWatched;
            }
            else if (soapFault.Contains("CreditCheck.Exceptions.TemporaryPasswordException"))
            {
                return VOStatus.TemporaryPassword;
            }
            else if (soapFault.Contains("CreditCheck.Exceptions.UnknownExternalUserNameException"))
            {
                return VOStatus.UnknownExternalUserName;
            }
            else if (soapFault.Contains("CreditCheck.Exceptions.UnknownThreeLetterISOLanguageNameException"))
            {
                return VOStatus.UnknownThreeLetterISOLanguageName;
            }
            else if (soapFault.Contains("CreditCheck.Exceptions.UserLicenceException"))
            {
                return VOStatus.UserLicenceError;
            }
            else if (soapFault.Contains("CreditCheck.Exceptions.AccessDeniedException"))
            {
                return VOStatus.AccessDenied;
            }
            else if (soapFault.Contains("Exceptions.MessageTextTooShortException"))
            {
                return VOStatus.MessageTextTooShort;
            }
            else if (soapFault.Contains("Sms.Exceptions.InvalidMessageTextException"))
            {
                return VOStatus.InvalidMessageText;
            }
            else if (soapFault.Contains("Sms.Exceptions.MessageTextTooLongException"))
            {
                return VOStatus.MessageTextTooLong;
            }
            else if (soapFault.Contains("Sms.Exceptions.InvalidSenderTextException"))
            {
                return VOStatus.InvalidSenderText;
            }
            else if (soapFault.Contains("Sms.Exceptions.BlockedCompanyException"))
            {
                return VOStatus.BlockedCompany;
            }
            else if (soapFault.Contains("Sms.Exceptions.TooManyReceiversException"))
            {
                return VOStatus.TooManyReceivers;
            }
            else if (soapFault.Contains("Sms.Exceptions.CustomerNoAccessException"))
            {
                return VOStatus.CustomerNoSmsAccess;
            }
            else if (soapFault.Contains("Sms.Exceptions.EmployeeNoAccessException"))
            {
                return VOStatus.EmployeeNoSmsAccess;
            }
            else if (soapFault.Contains("Sms.Exceptions.EmployeeNotApprovedLicenceException"))
            {
                return VOStatus.SmsUserLicenceError;
            }
            else if (soapFault.Contains("Sms.Exceptions.UserHasTemporaryPasswordException"))
            {
                return VOStatus.TemporaryPassword;
            }
            else if (soapFault.Contains("System.ArgumentException"))
            {
                return VOStatus.ArgumentError;
            }
            else if (soapFault.Contains("System.ArgumentNullException"))
            {
                return VOStatus.ArgumentNullError;
            }
            else if (soapFault.Contains("UserNotActivatedInVCAuthenticationException"))
            {
                return VOStatus.UserNotActvatedVC;
            }
            else if (soapFault.Contains("PasswordExpiredAuthenticationException"))
            {
                return VOStatus.LoginExpired;
            }
            else
            {
                Trace.Write("GetErrorCodeFromSoapFault: " + soapFault);
                return VOStatus.Error;
            }
        }
        /// <summary>
        /// Looks up the Swedish text for a status; statuses without an entry in ErrorTexts, Error
        /// among them, get a generic message saying the program reconnects on its own.
        /// </summary>
        public static string GetSoapFaultErrorText(VOStatus status)
        {
            string error;

            if (ErrorTexts.TryGetValue(status, out error))
            {
                return error;
            }

            return "Tillfälligt fel! Vi har just nu problem att ansluta till Vismas internettjänster. Programmet kommer automatiskt att anslutas så fort felet är åtgärdat.";
        }

        /// <summary>
        /// True when the bureau uses online services and the logged-in user has a non-empty
        /// OnlineUserGuid; the collaboration calls require this before building a request.
        /// </summary>
        protected static bool CheckOnlineGuidOnBureauAndProgramUser()
        {
            return App.CurrentSession.Bureau.UsesOnline && App.CurrentSession.ProgramUser.OnlineUserGuid != null && App.CurrentSession.ProgramUser.OnlineUserGuid != Guid.Empty;
        }

        /// <summary>
        /// Reports whether online calls may be tried, from the session's OnlineStatus. Reconnect,
        /// set by the background poller, is handled on the first call after it: the user is told
        /// contact is back, the status becomes Accessible and OnlineSync data-affected events are
        /// raised for ProgramUser and Customer. InAccessible and any other status give false, as
        /// does an offline service directory.
        /// </summary>
        public static bool OnlineAccessible()
        {
            if (App.IsServiceDirectoryOffline)
            {
                return false;
            }

            bool online = false;

            switch (App.CurrentSession.OnlineStatus)
            {
                case OnlineAccessStatus.Accessible:
                    online = true;
                    break;

                case OnlineAccessStatus.Reconnect:
                    Message.Info(string.Format("{0} har återfått kontakten med Vismas internettjänster." +
                        "\r\n\r\nTips! Om du gjort många ändringar i kund- eller medarbetarregistret kan det vara lämpligt att du går in under Kommandomenyn och väljer Synkronisera.", AssemblyInfo.EntryAssemblyProduct));
                    App.CurrentSession.OnlineStatus = OnlineAccessStatus.Accessible;
                    online = true;
                    PLBase.RaiseAppDataAffectedEvent(Application.Current.MainWindow, new AppDataAffectedEventArgs(AppDataAffectedEventArgs.DataAffectedByEnum.OnlineSync,
                        typeof(ProgramUser)));
                    PLBase.RaiseAppDataAffectedEvent(Application.Current.MainWindow, new AppDataAffectedEventArgs(AppDataAffectedEventArgs.DataAffectedByEnum.OnlineSync,
                        typeof(Customer)));
                    break;
            }

            return online;
        }

        /// <summary>
        /// Marks the session offline and starts a background OnlineAccessibility thread unless a
        /// poll is already running. IsBackground lets the process exit while the thread is
        /// sleeping. Called from the WebException handlers of the sync calls.
        /// </summary>
        protected static void OnlineInaccessible()
        {
            App.CurrentSession.OnlineStatus = OnlineAccessStatus.InAccessible;

            if (!CheckingAccessToVismaOnline)
            {
                Thread accessibilityThread = new Thread(new OnlineAccessibility().CheckOnlineAccessibility);
                accessibilityThread.IsBackground = true;

                accessibilityThread.Start();
                CheckingAccessToVismaOnline = true;
            }
        }

        /// <summary>
        /// Background poller started by OnlineInaccessible.
        /// </summary>
        public class OnlineAccessibility
        {
            /// <summary>
            /// Tries GetOnlineVersionString once a minute until it succeeds, then clears the
            /// checking flag and sets OnlineStatus to Reconnect; the user hears of it on the next
            /// OnlineAccessible call. Success is its only way out of the loop.
            /// </summary>
            public void CheckOnlineAccessibility()
            {
                bool access = false;

                while (!access)
                {
                    // The sleep comes first, so the first probe happens a minute after contact was
                    // lost.
                    Thread.Sleep(60000);

                    try
                    {
                        string versionString;
                        access = OnlineUtil.GetOnlineVersionString(out versionString);
                    }
                    catch (System.Net.WebException)
                    {
                    }
                }

                OnlineUtil.CheckingAccessToVismaOnline = false;
                App.CurrentSession.OnlineStatus = OnlineAccessStatus.Reconnect;
            }
        }
    }
}
