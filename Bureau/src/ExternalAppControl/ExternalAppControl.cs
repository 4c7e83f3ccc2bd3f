/*
 * Connects the host application to per-program plugin assemblies, passing XML text in and getting
 * XML text back. Each public operation builds a request document with GetXMLParam, which holds
 * session, user, customer and operation nodes, and hands it to ExecuteCommand. ExecuteCommand
 * finds the plugin DLL beside the configured program path, loads it into a static Assembly shared
 * by all calls, and invokes a static method named after the operation. The reply's Status node
 * becomes an ExternalAppOperationStatus, and any connection info in it is saved for the customer.
 * A password error opens a login dialog and sends the request again. Failures are traced, and for
 * installed plugins ExecuteCommand shows them to the user.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;

using BureauServer;

using BureauServer.BusinessObjects;
using Bureau.GetStartedWizard;
using WPFUtil.Cursor;
using Util.DataTypes;
using Util.Assembly;
using Util.Diagnostics;
using Util.DataTypeExtension;
using WPFUtil.Message;
using Bureau.Settings;
using System.IO;
using Bureau.Dialogs;
using WPFUtil.Enums;

namespace Bureau.ExternalAppControl
{
    /// <summary>
    /// Holds only static members, so every caller uses the same cached plugin assembly kept in the
    /// field below.
    /// </summary>
    public class ExternalAppControl
    {
        /// <summary>
        /// The last plugin assembly loaded. It is null until the first load succeeds and is
        /// replaced whenever a call names a DLL at a different full path, so calls for different
        /// programs in turn reload each time.
        /// </summary>
        private static Assembly assembly = null;

        /// <summary>
        /// Writes a failed program start to the trace log with the customer and program it concerned.
        /// </summary>
        public static void LogProblem(string message, Exception ex, string details, string customerNo, ApplEnum applEnum)
        {
            // The message is joined directly to "Appl:" with no separator, so callers should end
            // it with a space or a full stop. For example, "Start failed. " with customer 1001
            // gives "Start failed. Appl: <enum>. Customer: 1001. <details>".
            Trace.ExceptionWrite(string.Format("{0}Appl: {1}. Customer: {2}. {3}", message, applEnum, customerNo, details), ex);
        }

        /// <summary>
        /// Resolves the plugin DLL, runs one command through ExecuteCommandInCSharpDll and reports
        /// any failure to the user. xmlResult stays null unless the plugin's reply held a Result
        /// node. The Unknown start value is always overwritten before the status is checked below.
        /// </summary>
        private static ExternalAppControl.ExternalAppOperationStatus ExecuteCommand(ApplEnum applEnum, Customer customer, string methodName, XDocument xmlCommand, out XElement xmlResult)
        {
            ExternalAppControl.ExternalAppOperationStatus externalAppOperationStatus = new ExternalAppControl.ExternalAppOperationStatus(ExecuteCommandResultEnum.Unknown, string.Empty);
            xmlResult = (XElement)null;
            try
            {
                string dllFileName = ExternalAppControl.GetDllFileName(applEnum);
                // An empty name means no program path, an Unknown program, a missing file or a
                // path error. All of these become NotImplemented, which callers read as "not
                // installed" through IsInstalled.
                if (dllFileName.IsEmpty())
                {
                    externalAppOperationStatus = new ExternalAppControl.ExternalAppOperationStatus(ExecuteCommandResultEnum.NotImplemented, string.Empty);
                }
                else
                {
                    externalAppOperationStatus = ExternalAppControl.ExecuteCommandInCSharpDll(applEnum, customer, methodName, dllFileName, xmlCommand, out xmlResult);
                }
            }
            catch
            {
                // Any exception here also becomes NotImplemented, so IsInstalled turns false and
                // the block below shows no dialog for it.
                externalAppOperationStatus = new ExternalAppControl.ExternalAppOperationStatus(ExecuteCommandResultEnum.NotImplemented, "Det går inte att köra kommandot.");
            }
            // A dialog is shown only when the plugin counts as installed and the result is neither
            // Ok nor UserAbort. Examples are Error, Unknown, DatabaseBusyError, or a reply code
            // outside the enum.
            if (externalAppOperationStatus.IsInstalled && !externalAppOperationStatus.IsOperationOK && !externalAppOperationStatus.IsOperationUserAborted)
            {
                // The application name goes into the message through placeholder {3} or {0},
                // depending on whether a customer is present.
                string applicationName = WizardLogMessageHandler.GetApplicationName(applEnum);
                Trace.Write("Error executing command: " + methodName);
                // Unknown adds the "unknown error" wording to the dialog. In every case the
                // customer's display name and number appear only when a customer was passed.
                // GetBackupInfo, for example, passes none.
                if (externalAppOperationStatus.CommandResult.Equals(ExecuteCommandResultEnum.Unknown))
                {
                    if (customer != null)
                        Message.Error(string.Format("Det går inte att utföra kommandot i {3} för {0} ({1}). Okänt fel. \r\n\r\nFöljande har inträffat: {2}", customer.DisplayName, customer.CustomerNo, externalAppOperationStatus.ErrorText, applicationName));
                    else
                        Message.Error(string.Format("Det går inte att utföra kommandot i {0}. Okänt fel. \r\n\r\nFöljande har inträffat: {1}", applicationName, externalAppOperationStatus.ErrorText));
                }
                else if (customer != null)
                    Message.Error(string.Format("Det går inte att utföra kommandot i {3} för {0} ({1}).\r\n\r\nFöljande har inträffat: {2}", customer.DisplayName, customer.CustomerNo, externalAppOperationStatus.ErrorText, applicationName));
                else
                    Message.Error(string.Format("Det går inte att utföra kommandot i {0}.\r\n\r\nFöljande har inträffat: {1}", applicationName, externalAppOperationStatus.ErrorText));
            }
            return externalAppOperationStatus;
        }

        /// <summary>
        /// Loads the assembly, invokes the method and decodes the reply. The reply may update
        /// stored connection info, ask for a login retry, or be turned into a user-facing error
        /// text. Every path returns a status; exceptions only leave through the catch blocks, each
        /// of which returns Error.
        /// </summary>
        private static ExternalAppControl.ExternalAppOperationStatus ExecuteCommandInCSharpDll(ApplEnum applEnum, Customer customer, string methodName, string dllFileName, XDocument xmlCommand, out XElement xmlResultNode)
        {
            string errorText = string.Empty;
            ExecuteCommandResultEnum commandResult = ExecuteCommandResultEnum.Unknown;
            xmlResultNode = (XElement)null;
            try
            {
                // The assembly is kept in the static field and loaded again only when dllFileName
                // points to a different file than the one already loaded.
                if (ExternalAppControl.assembly == (Assembly)null || !string.Equals(ExternalAppControl.assembly.Location, Path.GetFullPath(dllFileName), StringComparison.OrdinalIgnoreCase))
                    ExternalAppControl.assembly = Assembly.LoadFrom(dllFileName);
                // Assembly.GetType returns null for an unknown type name, and the GetMethod call
                // that follows then throws. The outer catch turns that into Error with the generic
                // DLL text. GetMethod by name alone also throws if the type has overloads with
                // that name.
                MethodInfo method = ExternalAppControl.assembly.GetType("MiriViaInterface.BureauInterface").GetMethod(methodName);
                // The type exists but has no public method with the operation name. This is
                // reported as Error with a message asking the user to check the program path and
                // the DLL version.
                if (method == (MethodInfo)null)
                    return new ExternalAppControl.ExternalAppOperationStatus(ExecuteCommandResultEnum.Error, "Kunde inte utföra kommandot mot Avendos dll. Är Avendosökvägen rätt eller har integrationsdll:en rätt version?");
                // Repeats the call each time the plugin answers UserPasswordError and the user
                // confirms the login dialog. Any other result leaves through the break or a
                // return, and cancelling the dialog returns UserAbort.
                while (true)
                {
                    string str;
                    // The request is turned into text again on each pass, so the UserName and
                    // Password written into xmlCommand at the end of the previous pass are sent
                    // this time.
                    object[] parameters = new object[1] { xmlCommand.ToString() };
                    try
                    {
                        // The wait cursor is disposed when the using block ends, so it is restored
                        // even if the invoked method throws.
                        using (new WaitCursor())
                            str = (string)method.Invoke(null, parameters);
                    }
                    catch (Exception ex)
                    {
                        // Exceptions thrown inside the plugin arrive wrapped by reflection. They
                        // are logged with the method and DLL names, and the user-facing status
                        // gets only a short generic text.
                        Trace.ExceptionWrite(string.Format("Undantagsfel vid anrop av {0} i {1}.", methodName, dllFileName), ex);
                        return new ExternalAppControl.ExternalAppOperationStatus(ExecuteCommandResultEnum.Error, "Fel vid anrop av program.");
                    }
                    try
                    {
                        // Parse throws on malformed text, and the catch below turns that into
                        // Error carrying the parser's message. When Parse succeeds the document is
                        // never null, so the check that follows always passes.
                        XDocument xdocument = XDocument.Parse(str);
                        if (xdocument != null)
                        {
                            // The reply must contain RootNode/Status with ConnectInfo,
                            // ConnectInfoOp, ReturnStatus, ErrorText and LogMessage children. If
                            // any of them is missing, the lookup helpers throw, and the catch
                            // below returns Error.
                            XElement xmlElement = ExternalAppControl.GetElementFromXmlElement(ExternalAppControl.GetElementFromXmlDocument(xdocument, "RootNode"), "Status");
                            string ConnectInfo = ExternalAppControl.GetElementValueFromXmlElement(xmlElement, "ConnectInfo");
                            // ConnectInfoOp is read as an integer: 0 is Ignore, 1 is Save and 2 is
                            // Delete. int.Parse throws on text that is not a number. The cast does
                            // not check the range, so a value such as 5 reaches UpdateConnectInfo
                            // and takes the save path there.
                            ExternalAppControl.ConnectInfoOpEnum connectInfoOp = (ExternalAppControl.ConnectInfoOpEnum)int.Parse(ExternalAppControl.GetElementValueFromXmlElement(xmlElement, "ConnectInfoOp"));
                            // ReturnStatus must be the numeric value of an
                            // ExecuteCommandResultEnum member. For example, "12" becomes
                            // UserPasswordError and "1" becomes Ok. Numbers outside the enum pass
                            // through unchanged.
                            commandResult = (ExecuteCommandResultEnum)int.Parse(ExternalAppControl.GetElementValueFromXmlElement(xmlElement, "ReturnStatus"));
                            errorText = ExternalAppControl.GetElementValueFromXmlElement(xmlElement, "ErrorText");
                            string xmlValue = ExternalAppControl.GetElementValueFromXmlElement(xmlElement, "LogMessage");
                            // LogMessage is traced only when it still has text after trimming
                            // trailing white space. The customer number and id are added when a
                            // customer was given.
                            if (!xmlValue.IsEmptyTrimEnd())
                            {
                                if (customer != null)
                                    Trace.Write(string.Format("Appl: {1}. Method: {0}. Customer: {2} ({3}). LogMessage: '{4}'", methodName, applEnum.ToString(), customer.CustomerNo, customer.CustomerId, xmlValue));
                                else
                                    Trace.Write(string.Format("Appl: {1}. Method: {0}. LogMessage: '{2}'", methodName, applEnum.ToString(), xmlValue));
                            }
                            // ParameterError shows a support message naming the application and
                            // returns at once with empty text. The connection-info update and the
                            // Result extraction are both skipped.
                            if (commandResult == ExecuteCommandResultEnum.ParameterError)
                            {
                                Message.Error(string.Format("Anropet till {0} misslyckades. Kontakta Ralverel support.", CustomerApplicationSelections.CustomerApplicationInfo.GetGalbemexApplicationName(applEnum)));
                                return new ExternalAppControl.ExternalAppOperationStatus(commandResult, string.Empty);
                            }
                            // Connection info is saved only when the plugin did not answer
                            // NotImplemented and a session exists with a server API, a server
                            // instance, a database name and an open SQL connection. This runs
                            // before the password check, so a UserPasswordError reply's
                            // ConnectInfo is also stored.
                            if (commandResult != ExecuteCommandResultEnum.NotImplemented && App.CurrentSession != null && App.BureauServerAPI != null && !App.CurrentSession.DatabaseServerInstance.IsEmpty() && !App.CurrentSession.DatabaseName.IsEmpty() && App.CurrentSession.SqlConnection.State == ConnectionState.Open)
                                ExternalAppControl.UpdateConnectInfo(applEnum, customer, ConnectInfo, connectInfoOp);
                            // RootNode is known to exist at this point, so a reply with no Result
                            // child gives a null xmlResultNode rather than an exception. Callers
                            // that read from it must handle that.
                            xmlResultNode = ExternalAppControl.GetSubElementFromXmlDocument(xdocument, "RootNode", "Result");
                        }
                    }
                    catch (Exception ex)
                    {
                        Trace.ExceptionWrite("Error in decode result:", ex);
                        return new ExternalAppControl.ExternalAppOperationStatus(ExecuteCommandResultEnum.Error, ex.Message);
                    }
                    // NotImplemented from the plugin keeps the plugin's own error text and skips
                    // the translation switch below.
                    if (commandResult == ExecuteCommandResultEnum.NotImplemented)
                        return new ExternalAppControl.ExternalAppOperationStatus(ExecuteCommandResultEnum.NotImplemented, errorText);
                    // Every result other than UserPasswordError ends the loop, including Ok and
                    // Error.
                    if (commandResult != ExecuteCommandResultEnum.UserPasswordError)
                        break;
                    // The dialog is owned by the main window. Any result other than OK returns
                    // UserAbort, which ExecuteCommand does not show to the user.
                    ExternalApplicationLoginDialog applicationLoginDialog = new ExternalApplicationLoginDialog();
                    if (DialogResult.OK != applicationLoginDialog.ShowDialog((ContentControl)Application.Current.MainWindow))
                        return new ExternalAppControl.ExternalAppOperationStatus(ExecuteCommandResultEnum.UserAbort, errorText);
                    string userName = applicationLoginDialog.signature.Text;
                    string password = applicationLoginDialog.password.Password;
                    // Relies on the RootNode/Parameters/LoginData path that GetXMLParam always
                    // creates. A request without it would throw here and end in the outer catch.
                    XElement parametersElement = xmlCommand.Element("RootNode").Element("Parameters");
                    XElement loginDataElement = parametersElement.Element("LoginData");
                    // SetElementValue replaces the existing values, so repeated retries overwrite
                    // the credentials instead of adding more elements.
                    loginDataElement.SetElementValue("UserName", userName);
                    loginDataElement.SetElementValue("Password", password);
                }
                // The plugin's text is kept as a "more information" suffix on a new line. For
                // example, AppNotFoundError with plugin text "x" gives the not-found sentence
                // followed by "\nMera information: x".
                string detailedText = string.Empty;
                if (!errorText.IsEmpty())
                    detailedText = "\nMera information: " + errorText;
                // Only the five codes listed below are given a fixed Swedish sentence. Ok, Error,
                // Unknown and other codes keep the plugin's raw ErrorText.
                switch (commandResult)
                {
                    case ExecuteCommandResultEnum.CreateStatusError:
                        errorText = "Operationen misslyckades." + detailedText;
                        break;
                    case ExecuteCommandResultEnum.LaunchApplicationError:
                        errorText = "Applikationen kunde inte startas." + detailedText;
                        break;
                    case ExecuteCommandResultEnum.AppNotFoundError:
                        errorText = "Applikationen hittas inte. Kontrollera att den är rätt installerad." + detailedText;
                        break;
                    case ExecuteCommandResultEnum.DatabaseNotFoundError:
                        errorText = "Applikationen hittar inte företaget." + detailedText;
                        break;
                    case ExecuteCommandResultEnum.DatabaseBusyError:
                        errorText = "Företaget är låst." + detailedText;
                        break;
                }
                return new ExternalAppControl.ExternalAppOperationStatus(commandResult, errorText);
            }
            catch (Exception ex)
            {
                // Reached when Assembly.LoadFrom fails, for example because the file is invalid,
                // or when anything else throws outside the inner try blocks. It falls through to
                // return Error with the generic DLL text.
                Trace.ExceptionWrite("Error when calling external application: ", ex);
                errorText = "Fel vid anrop av dll.";
            }
            return new ExternalAppControl.ExternalAppOperationStatus(ExecuteCommandResultEnum.Error, errorText);
        }

        /// <summary>
        /// Keeps the stored connection string for this customer and program in step with what the
        /// plugin reported. Depending on the operation it deletes, inserts or updates one
        /// CustomerApplicationData record. Failures are traced and shown but not returned to the
        /// caller.
        /// </summary>
        private static void UpdateConnectInfo(ApplEnum applEnum, Customer customer, string ConnectInfo, ExternalAppControl.ConnectInfoOpEnum connectInfoOp)
        {
            // Nothing is stored when there is no customer or the plugin asked for Ignore.
            if (customer == null || connectInfoOp == ExternalAppControl.ConnectInfoOpEnum.Ignore)
                return;
            if (connectInfoOp == ExternalAppControl.ConnectInfoOpEnum.Delete)
            {
                // Delete removes the record by program and customer id and does not check
                // ConnectInfo.
                App.BureauServerAPI.CustomerApplicationsData.DeleteCustomerApplicationData(applEnum, customer.CustomerId);
            }
            else
            {
                // A save request with empty ConnectInfo is refused with a message and a trace, and
                // the stored record is left unchanged.
                if (ConnectInfo.IsEmpty())
                {
                    Message.Error("Felaktigt svar från Galbemex Bravarel Ekonomi. Kontakta Ralverel support.");
                    Trace.Write("Error! Empty ConnectInfo");
                }
                else
                {
                    // A null ApplicationData on the returned object is treated as "no record yet".
                    // The old value is kept in applicationData only so the update-failure trace
                    // can show it.
                    CustomerApplicationData customerApplicationsData = App.BureauServerAPI.CustomerApplicationsData.Get(applEnum, customer);
                    string applicationData = customerApplicationsData.ApplicationData;
                    if (customerApplicationsData.ApplicationData == null)
                    {
                        // A fresh record is filled with the connection string, customer id and
                        // program before Insert. The new id returned through newId is not read
                        // afterwards.
                        customerApplicationsData = App.BureauServerAPI.CustomerApplicationsData.GetNew();
                        customerApplicationsData.ApplicationData = ConnectInfo;
                        customerApplicationsData.CustomerId = customer.CustomerId;
                        customerApplicationsData.Application = applEnum;
                        Guid newId = Guid.Empty;
                        OpStatus opStatus = App.BureauServerAPI.CustomerApplicationsData.Insert(customerApplicationsData, out newId);
                        if (!opStatus.IsOK)
                        {
                            Trace.Write(string.Format("Could not insert {0}(1)(2)'s connectInfo to ({3})", customerApplicationsData.Customer.DisplayName, customerApplicationsData.Customer.CustomerId, customerApplicationsData.Customer.DisplayOrgNo, customerApplicationsData.ApplicationData) + "Errorcode:" + opStatus.ErrorCode.ToString() + "\n CompleteMessage:" + opStatus.ErrorText + opStatus.OpCompletedMessage);
                            Message.Error("Fel vi databasanrop");
                        }
                    }
                    else if (!customerApplicationsData.ApplicationData.Equals(ConnectInfo, StringComparison.Ordinal))
                    {
                        // Reached only when the stored value differs from the reply by ordinal
                        // comparison, so an identical reply causes no database write.
                        // PrepareForUpdate is called before the field changes, the same order
                        // CheckInOut follows.
                        customerApplicationsData.PrepareForUpdate();
                        customerApplicationsData.ApplicationData = ConnectInfo;
                        OpStatus opStatus = App.BureauServerAPI.CustomerApplicationsData.Update(customerApplicationsData);
                        if (!opStatus.IsOK)
                        {
                            Trace.Write(string.Format("Could not update {0}(1)(2)'s connectInfo({3}) to ({4})", customerApplicationsData.Customer.DisplayName, customerApplicationsData.Customer.CustomerId, customerApplicationsData.Customer.DisplayOrgNo, applicationData, customerApplicationsData.ApplicationData) + "Errorcode:" + opStatus.ErrorCode.ToString() + "\n CompleteMessage:" + opStatus.ErrorText + opStatus.OpCompletedMessage);
                            Message.Error("Fel vi databasanrop");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds the plugin path from the configured program path: the directory of that path plus
        /// "MiriVia_" + the enum name + ".dll". Returns empty when there is no path, the
        /// program is Unknown, the file is missing, or path handling throws.
        /// </summary>
        private static string GetDllFileName(BureauServer.BusinessObjects.ApplEnum applEnum)
        {
            string dllFileName = string.Empty;
            try
            {
                dllFileName = ((App)Application.Current).LocalSettings.PathSettings.GetProgramPath(applEnum);
                if (dllFileName.IsEmpty())
                    return dllFileName;
                // For example, a program path of C:\Prog\App\app.exe keeps only C:\Prog\App. The
                // fixed prefix, the enum name (such as Skatt) and ".dll" are then combined with
                // that directory.
                dllFileName = Path.GetDirectoryName(dllFileName);
                string fileName = "MiriVia_";
                // This check comes after the settings lookup, so Unknown still reads the program
                // path. It then returns empty whether or not a path was configured.
                if (applEnum == ApplEnum.Unknown)
                    return string.Empty;
                fileName = fileName + applEnum.ToString() + ".dll";
                dllFileName = Path.Combine(dllFileName, fileName);
                if (!File.Exists(dllFileName))
                {
                    Trace.Write("GetDllFileName:: dll dont exist: " + dllFileName);
                    dllFileName = string.Empty;
                }
            }
            catch
            {
                Trace.Write("GetDllFileName:: Error in precessing file: " + ((App)Application.Current).LocalSettings.PathSettings.GetProgramPath(applEnum));
                dllFileName = string.Empty;
            }
            return dllFileName;
        }

        /// <summary>
        /// Reads the stored record for this customer and program. An exception from the lookup
        /// gives Error with empty text and a null record. When errorIfNotExists is true, a record
        /// with null ApplicationData gives DatabaseNotFoundError with a message naming the program.
        /// Otherwise Ok is returned even when no data is stored.
        /// </summary>
        private static ExternalAppControl.ExternalAppOperationStatus GetCustomerApplicationData(ApplEnum applEnum, Customer customer, bool errorIfNotExists, out CustomerApplicationData customerApplicationData)
        {
            try
            {
                customerApplicationData = App.BureauServerAPI.CustomerApplicationsData.Get(applEnum, customer);
            }
            catch (Exception ex)
            {
                Trace.ExceptionWrite("Exception in App.BureauServerAPI.CustomerApplicationsData.Get() in BackupCompany:", ex);
                customerApplicationData = (CustomerApplicationData)null;
                return new ExternalAppControl.ExternalAppOperationStatus(ExecuteCommandResultEnum.Error, string.Empty);
            }
            return !errorIfNotExists || customerApplicationData.ApplicationData != null ? new ExternalAppControl.ExternalAppOperationStatus(ExecuteCommandResultEnum.Ok, string.Empty) : new ExternalAppControl.ExternalAppOperationStatus(ExecuteCommandResultEnum.DatabaseNotFoundError, string.Format("Det finns inget företag upplagt i {0} för kunden.", CustomerApplicationSelections.CustomerApplicationInfo.GetGalbemexApplicationName(applEnum)));
        }

        public static bool IsExcternalAppDllPresent(ApplEnum applEnum)
        {
            // True only when GetDllFileName finds the DLL file on disk. The assembly is not loaded
            // and nothing is invoked.
            return !ExternalAppControl.GetDllFileName(applEnum).IsEmpty();
        }

        /// <summary>
        /// Opening the program is allowed even when no connection data is stored yet
        /// (errorIfNotExists is false). The request carries the full customer description from
        /// GetOpenApplicationNode, and the plugin's reply may then save new connection info.
        /// </summary>
        public static ExternalAppControl.ExternalAppOperationStatus StartProgram(ApplEnum applEnum, Customer customer)
        {
            XElement xmlResult;
            CustomerApplicationData customerApplicationData;
            ExternalAppControl.ExternalAppOperationStatus applicationData = ExternalAppControl.GetCustomerApplicationData(applEnum, customer, false, out customerApplicationData);
            if (!applicationData.IsOperationOK)
                return applicationData;
            XDocument xmlParam = ExternalAppControl.GetXMLParam(customerApplicationData, ExternalAppControl.GetOpenApplicationNode(customer, applEnum));
            return ExternalAppControl.ExecuteCommand(applEnum, customer, "OpenApplication", xmlParam, out xmlResult);
        }

        /// <summary>
        /// Sends no pre-check. The program and customer are taken from the record itself, and its
        /// current ConnectInfo goes in CustomerInfo.
        /// </summary>
        public static ExternalAppControl.ExternalAppOperationStatus RemoveCompany(CustomerApplicationData customerApplicationData)
        {
            XElement xmlResult;
            XDocument xmlParam = ExternalAppControl.GetXMLParam(customerApplicationData, new XElement("RemoveCompany"));
            return ExternalAppControl.ExecuteCommand(customerApplicationData.Application, customerApplicationData.Customer, "RemoveCompany", xmlParam, out xmlResult);
        }

        /// <summary>
        /// A backup needs an existing stored company, so errorIfNotExists is true and a customer
        /// without data gets DatabaseNotFoundError before the plugin is called.
        /// </summary>
        public static ExternalAppControl.ExternalAppOperationStatus BackupCompany(ApplEnum applEnum, Customer customer, string filePath)
        {
            XElement xmlResult;
            CustomerApplicationData customerApplicationData;
            ExternalAppControl.ExternalAppOperationStatus applicationData = ExternalAppControl.GetCustomerApplicationData(applEnum, customer, true, out customerApplicationData);
            if (!applicationData.IsOperationOK)
                return applicationData;
            XDocument xmlParam = ExternalAppControl.GetXMLParam(customerApplicationData, new XElement("BackupCompany", new XElement("FilePath", filePath)));
            return ExternalAppControl.ExecuteCommand(applEnum, customer, "BackupCompany", xmlParam, out xmlResult);
        }

        /// <summary>
        /// Runs without a customer. GetXMLParam therefore leaves out CustomerInfo and
        /// CurrentApplication, and UpdateConnectInfo stores nothing. backupInfo is always a new
        /// object, and its fields stay null unless the reply is Ok and holds Result/GetBackupInfo.
        /// </summary>
        public static ExternalAppControl.ExternalAppOperationStatus GetBackupInfo(ApplEnum applEnum, string backupFilePath, out ExternalAppControl.BackupInfo backupInfo)
        {
            XElement xmlResult;
            XDocument xmlParam = ExternalAppControl.GetXMLParam((CustomerApplicationData)null, new XElement("GetBackupInfo", new XElement("FilePath", backupFilePath)));
            ExternalAppControl.ExternalAppOperationStatus externalAppOperationStatus = ExternalAppControl.ExecuteCommand(applEnum, (Customer)null, "GetBackupInfo", xmlParam, out xmlResult);
            backupInfo = new ExternalAppControl.BackupInfo();
            try
            {
                if (externalAppOperationStatus.IsInstalled && externalAppOperationStatus.IsOperationOK)
                {
                    // A null xmlResult makes the lookup throw, and the catch below returns Error.
                    // A Result node without a GetBackupInfo child gives null and leaves backupInfo
                    // empty.
                    XElement elementFromXmlElement = ExternalAppControl.GetElementFromXmlElement(xmlResult, "GetBackupInfo");
                    if (elementFromXmlElement != null)
                    {
                        backupInfo.CompanyName = ExternalAppControl.GetElementValueFromXmlElement(elementFromXmlElement, "CompanyName");
                        // The organisation number is normalised with GetOrgNoForSave. Every other
                        // field is copied as text, and a missing child throws, which returns Error
                        // with backupInfo partly filled.
                        backupInfo.OrgNo = OrgNo.GetOrgNoForSave(ExternalAppControl.GetElementValueFromXmlElement(elementFromXmlElement, "OrgNo"));
                        backupInfo.Address1 = ExternalAppControl.GetElementValueFromXmlElement(elementFromXmlElement, "Address1");
                        backupInfo.Address2 = ExternalAppControl.GetElementValueFromXmlElement(elementFromXmlElement, "Address2");
                        backupInfo.VisitingAddress = ExternalAppControl.GetElementValueFromXmlElement(elementFromXmlElement, "VisitingAddress");
                        backupInfo.ZipCode = ExternalAppControl.GetElementValueFromXmlElement(elementFromXmlElement, "ZipCode");
                        backupInfo.City = ExternalAppControl.GetElementValueFromXmlElement(elementFromXmlElement, "City");
                        backupInfo.Phone = ExternalAppControl.GetElementValueFromXmlElement(elementFromXmlElement, "Phone");
                        backupInfo.Phone2 = ExternalAppControl.GetElementValueFromXmlElement(elementFromXmlElement, "Phone2");
                        backupInfo.Fax = ExternalAppControl.GetElementValueFromXmlElement(elementFromXmlElement, "Fax");
                        backupInfo.Email = ExternalAppControl.GetElementValueFromXmlElement(elementFromXmlElement, "Email");
                        backupInfo.HomePage = ExternalAppControl.GetElementValueFromXmlElement(elementFromXmlElement, "HomePage");
                    }
                }
            }
            catch (Exception ex)
            {
                // Replaces the command's status, which may have been Ok, with Error carrying the
                // exception message.
                return new ExternalAppControl.ExternalAppOperationStatus(ExecuteCommandResultEnum.Error, ex.Message);
            }
            return externalAppOperationStatus;
        }

        public static ExternalAppControl.ExternalAppOperationStatus RestoreCompanyBackup(ApplEnum applEnum, Customer customer, string filePath)
        {
            XElement xmlResult;
            CustomerApplicationData customerApplicationData;
            ExternalAppControl.ExternalAppOperationStatus applicationData = ExternalAppControl.GetCustomerApplicationData(applEnum, customer, false, out customerApplicationData);
            if (!applicationData.IsOperationOK)
                return applicationData;
            XDocument xmlParam = ExternalAppControl.GetXMLParam(customerApplicationData, new XElement("RestoreCompanyBackup", new XElement("FilePath", filePath)));
            return ExternalAppControl.ExecuteCommand(applEnum, customer, "RestoreCompanyBackup", xmlParam, out xmlResult);
        }

        /// <summary>
        /// Sends no operation node; XElement drops the null child. inUse is parsed for every
        /// installed status, not only Ok, so a non-Ok reply without Result/IsCompanyInUse/InUse
        /// returns Error with the parse message in place of the original status.
        /// </summary>
        public static ExternalAppControl.ExternalAppOperationStatus IsCompanyInUse(CustomerApplicationData customerApplicationData, out bool inUse)
        {
            inUse = false;
            XElement xmlResult;
            XDocument xmlParam = ExternalAppControl.GetXMLParam(customerApplicationData, (XElement)null);
            ExternalAppControl.ExternalAppOperationStatus externalAppOperationStatus = ExternalAppControl.ExecuteCommand(customerApplicationData.Application, customerApplicationData.Customer, "IsCompanyInUse", xmlParam, out xmlResult);
            try
            {
                if (externalAppOperationStatus.IsInstalled)
                    inUse = bool.Parse(ExternalAppControl.GetSubElementValueFromXmlElement(xmlResult, "IsCompanyInUse", "InUse"));
            }
            catch (Exception ex)
            {
                return new ExternalAppControl.ExternalAppOperationStatus(ExecuteCommandResultEnum.Error, ex.Message);
            }
            return externalAppOperationStatus;
        }

        /// <summary>
        /// An empty application directory is only traced. The request is still sent with an empty
        /// Path element.
        /// </summary>
        public static ExternalAppControl.ExternalAppOperationStatus ApplicationDataToFile(CustomerApplicationData customerApplicationData)
        {
            XElement xmlResult;
            string applicationDirectory = App.CurrentSession.DataDirectoryInfo.GetApplicationDirectory(customerApplicationData.Customer.CustomerNo, customerApplicationData.Application);
            if (applicationDirectory.IsEmpty())
                Trace.Write("Empty Path in ApplicationDataToFile. Customer: " + customerApplicationData.Customer.CustomerNo);
            XDocument xmlParam = ExternalAppControl.GetXMLParam(customerApplicationData, new XElement("ApplicationDataToFile", new XElement("Path", applicationDirectory)));
            return ExternalAppControl.ExecuteCommand(customerApplicationData.Application, customerApplicationData.Customer, "ApplicationDataToFile", xmlParam, out xmlResult);
        }

        /// <summary>
        /// Sends the customer's application directory so the plugin can load data from files there.
        /// For Admin it may also send an extra folder.
        /// </summary>
        public static ExternalAppControl.ExternalAppOperationStatus FileToApplicationData(CustomerApplicationData customerApplicationData)
        {
            XElement xmlResult;
            string oldDataPath = string.Empty;
            string applicationDirectory = App.CurrentSession.DataDirectoryInfo.GetApplicationDirectory(customerApplicationData.Customer.CustomerNo, customerApplicationData.Application);
            if (applicationDirectory.IsEmpty())
                Trace.Write("Empty Path in FileToApplicationData. Customer: " + customerApplicationData.Customer.CustomerNo);
            if (customerApplicationData.Application == ApplEnum.Admin)
            {
                // For example, BureauDataDirectory D:\Data and customer number 1001 give
                // D:\Data\1001\Bokf\~TMP~Admin~TMP~. The path is kept only if that folder exists.
                oldDataPath = Path.Combine(App.CurrentSession.DataDirectoryInfo.BureauDataDirectory, Path.Combine(customerApplicationData.Customer.CustomerNo, "Bokf\\~TMP~Admin~TMP~"));
                if (!Directory.Exists(oldDataPath))
                    oldDataPath = string.Empty;
            }
            // OldDataPath is always present and is empty for programs other than Admin or when the
            // folder is absent.
            XDocument xmlParam = ExternalAppControl.GetXMLParam(customerApplicationData, new XElement("FileToApplicationData", new object[2]
            {
        new XElement("Path", applicationDirectory),
        new XElement("OldDataPath", oldDataPath)
            }));
            return ExternalAppControl.ExecuteCommand(customerApplicationData.Application, customerApplicationData.Customer, "FileToApplicationData", xmlParam, out xmlResult);
        }

        /// <summary>
        /// op is read differently depending on the session. On a server-database session, 0 does
        /// nothing, 1 checks out and 2 gets a write-protected copy. On a local session, 0 does
        /// nothing, 1 checks in, 2 undoes a checkout, 3 removes and 4 updates the write-protected
        /// copy. Any other op returns Error. A record without ApplicationData returns Ok at once.
        /// </summary>
        public static ExternalAppControl.ExternalAppOperationStatus CheckInOut(CustomerApplicationData customerApplicationData, int op)
        {
            Guid newId = Guid.Empty;
            if (customerApplicationData.ApplicationData == null)
                return new ExternalAppControl.ExternalAppOperationStatus(ExecuteCommandResultEnum.Ok, string.Empty);
            ExternalAppControl.CheckInOutOperation checkInOutOperation;
            if (App.CurrentSession.ServerDatabase)
            {
                switch (op)
                {
                    case 0:
                        return new ExternalAppControl.ExternalAppOperationStatus(ExecuteCommandResultEnum.Ok, string.Empty);
                    case 1:
                        checkInOutOperation = ExternalAppControl.CheckInOutOperation.CheckOut;
                        break;
                    case 2:
                        checkInOutOperation = ExternalAppControl.CheckInOutOperation.GetWriteProtectedCopy;
                        break;
                    default:
                        return new ExternalAppControl.ExternalAppOperationStatus(ExecuteCommandResultEnum.Error, string.Empty);
                }
            }
            else
            {
                switch (op)
                {
                    case 0:
                        return new ExternalAppControl.ExternalAppOperationStatus(ExecuteCommandResultEnum.Ok, string.Empty);
                    case 1:
                        checkInOutOperation = ExternalAppControl.CheckInOutOperation.ChechIn;
                        break;
                    case 2:
                        checkInOutOperation = ExternalAppControl.CheckInOutOperation.UndoCheckOut;
                        break;
                    case 3:
                        checkInOutOperation = ExternalAppControl.CheckInOutOperation.RemoveWriteProtectedCopy;
                        break;
                    case 4:
                        checkInOutOperation = ExternalAppControl.CheckInOutOperation.UpdateWriteProtectedCopy;
                        break;
                    default:
                        return new ExternalAppControl.ExternalAppOperationStatus(ExecuteCommandResultEnum.Error, string.Empty);
                }
            }
            // AltServerBLLObject is used as the database opposite the current session: the local
            // one while on the server, and the server one while local. The customer must match
            // exactly one record there by customer number.
            BureauServer.ServerBLL altServerBllObject = App.AltServerBLLObject;
            List<Customer> fromCustomerNo = altServerBllObject.Customers.GetCustomerFromCustomerNo(customerApplicationData.Customer.CustomerNo, false);
            if (fromCustomerNo.Count != 1)
            {
                Trace.Write(string.Format("CheckInOut::Can find customer {0} in database.", customerApplicationData.Customer.CustomerNo));
                return new ExternalAppControl.ExternalAppOperationStatus(ExecuteCommandResultEnum.Error, "Uppdateringen av den lokala kunden misslyckades.");
            }
            Customer localCustomer = fromCustomerNo[0];
            // The opposite database's record for the same program. Its ApplicationData is sent as
            // DestinationConnectInfo and may be null when nothing is stored there yet.
            CustomerApplicationData localApplicationData = altServerBllObject.CustomerApplicationsData.Get(customerApplicationData.Application, localCustomer);
            string customerNo = customerApplicationData.Customer.CustomerNo;
            ApplEnum currentApplication = customerApplicationData.Application;
            XElement targetInfo;
            // The Local* and Server* elements always name the local and server databases. Only
            // their source is swapped: on a server session Local* comes from the opposite object,
            // and on a local session Server* does.
            if (App.CurrentSession.ServerDatabase)
            {
                targetInfo = new XElement("CheckInOut",
                    new XElement("LocalDatabaseName", App.AltServerBLLObject.SessionData.DatabaseName),
                    new XElement("LocalApplicationDirectory", App.AltServerBLLObject.SessionData.DataDirectoryInfo.GetApplicationDirectory(customerNo, currentApplication)),
                    new XElement("LocalApplicationBaseDirectory", App.AltServerBLLObject.SessionData.DataDirectoryInfo.GetApplicationBaseDirectory(customerNo, currentApplication)),
                    new XElement("ServerDatabaseName", App.CurrentSession.DatabaseName),
                    new XElement("ServerApplicationDirectory", App.CurrentSession.DataDirectoryInfo.GetApplicationDirectory(customerNo, currentApplication)),
                    new XElement("ServerApplicationBaseDirectory", App.CurrentSession.DataDirectoryInfo.GetApplicationBaseDirectory(customerNo, currentApplication)),
                    new XElement("DestinationConnectInfo", localApplicationData.ApplicationData),
                    new XElement("Operation", (int)checkInOutOperation));
            }
            else
            {
                targetInfo = new XElement("CheckInOut",
                    new XElement("LocalDatabaseName", App.CurrentSession.DatabaseName),
                    new XElement("LocalApplicationDirectory", App.CurrentSession.DataDirectoryInfo.GetApplicationDirectory(customerNo, currentApplication)),
                    new XElement("LocalApplicationBaseDirectory", App.CurrentSession.DataDirectoryInfo.GetApplicationBaseDirectory(customerNo, currentApplication)),
                    new XElement("ServerDatabaseName", App.AltServerBLLObject.SessionData.DatabaseName),
                    new XElement("ServerApplicationDirectory", App.AltServerBLLObject.SessionData.DataDirectoryInfo.GetApplicationDirectory(customerNo, currentApplication)),
                    new XElement("ServerApplicationBaseDirectory", App.AltServerBLLObject.SessionData.DataDirectoryInfo.GetApplicationBaseDirectory(customerNo, currentApplication)),
                    new XElement("DestinationConnectInfo", localApplicationData.ApplicationData),
                    new XElement("Operation", (int)checkInOutOperation));
            }
            // The Operation element holds the enum's integer value. For example, UndoCheckOut is
            // sent as 12 and CheckOut as 1.
            XElement xmlResult;
            XDocument xmlParam = ExternalAppControl.GetXMLParam(customerApplicationData, targetInfo);
            // ExecuteCommand already updates connection info in the current session's store from
            // the Status node. The code after it updates the opposite database from the CheckInOut
            // part of Result.
            ExternalAppControl.ExternalAppOperationStatus externalAppOperationStatus = ExternalAppControl.ExecuteCommand(customerApplicationData.Application, customerApplicationData.Customer, "CheckInOut", xmlParam, out xmlResult);
            try
            {
                // Only an Ok reply is read. It must contain Result/CheckInOut with ConnectInfo and
                // a numeric ConnectInfoOp, or the catch returns Error.
                if (externalAppOperationStatus.IsOperationOK)
                {
                    string connectInfo = ExternalAppControl.GetSubElementValueFromXmlElement(xmlResult, "CheckInOut", "ConnectInfo");
                    ExternalAppControl.ConnectInfoOpEnum connectInfoOp = (ExternalAppControl.ConnectInfoOpEnum)int.Parse(ExternalAppControl.GetSubElementValueFromXmlElement(xmlResult, "CheckInOut", "ConnectInfoOp"));
                    BureauServer.BusinessObjects.ApplEnum applEnum = customerApplicationData.Application;
                    // Ignore leaves the opposite database untouched, and Delete removes its
                    // record. Any other value inserts or updates without the empty check or
                    // equality check that UpdateConnectInfo makes.
                    if (connectInfoOp != ExternalAppControl.ConnectInfoOpEnum.Ignore)
                    {
                        if (connectInfoOp == ExternalAppControl.ConnectInfoOpEnum.Delete)
                        {
                            altServerBllObject.CustomerApplicationsData.DeleteCustomerApplicationData(applEnum, localCustomer.CustomerId);
                        }
                        else
                        {
                            if (localApplicationData.ApplicationData == null)
                            {
                                localApplicationData = altServerBllObject.CustomerApplicationsData.GetNew();
                                localApplicationData.ApplicationData = connectInfo;
                                localApplicationData.CustomerId = localCustomer.CustomerId;
                                localApplicationData.Application = applEnum;
                                // A failed insert or update is traced and returned as Error with a
                                // fixed Swedish text. The command itself has already run in the
                                // plugin by this point.
                                if (!altServerBllObject.CustomerApplicationsData.Insert(localApplicationData, out newId).IsOK)
                                {
                                    Trace.Write("CheckInOut::Can't insert record in CustomerApplicationData.");
                                    return new ExternalAppControl.ExternalAppOperationStatus(ExecuteCommandResultEnum.Error, "Uppdateringen av den lokala kunden misslyckades.");
                                }
                            }
                            else
                            {
                                localApplicationData.PrepareForUpdate();
                                localApplicationData.ApplicationData = connectInfo;
                                if (!altServerBllObject.CustomerApplicationsData.Update(localApplicationData).IsOK)
                                {
                                    Trace.Write("CheckInOut::Can't update record in CustomerApplicationData.");
                                    return new ExternalAppControl.ExternalAppOperationStatus(ExecuteCommandResultEnum.Error, "Uppdateringen av den lokala kunden misslyckades.");
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                return new ExternalAppControl.ExternalAppOperationStatus(ExecuteCommandResultEnum.Error, ex.Message);
            }
            return externalAppOperationStatus;
        }

        /// <summary>
        /// Passes the customer's application directory as Path. Unlike ApplicationDataToFile, an
        /// empty directory is not traced.
        /// </summary>
        public static ExternalAppControl.ExternalAppOperationStatus CleanTempApplicationData(CustomerApplicationData customerApplicationData)
        {
            XElement xmlResult;
            string applicationDirectory = App.CurrentSession.DataDirectoryInfo.GetApplicationDirectory(customerApplicationData.Customer.CustomerNo, customerApplicationData.Application);
            XDocument xmlParam = ExternalAppControl.GetXMLParam(customerApplicationData, new XElement("CleanTempApplicationData", new XElement("Path", applicationDirectory)));
            return ExternalAppControl.ExecuteCommand(customerApplicationData.Application, customerApplicationData.Customer, "CleanTempApplicationData", xmlParam, out xmlResult);
        }

        /// <summary>
        /// Requires stored company data (errorIfNotExists is true), then asks the plugin to write a
        /// file to filePath for the given date.
        /// </summary>
        public static ExternalAppControl.ExternalAppOperationStatus GetSIEFile(ApplEnum applEnum, Customer customer, DateTime dateTime, string filePath)
        {
            XElement xmlResult;
            CustomerApplicationData customerApplicationData;
            ExternalAppControl.ExternalAppOperationStatus applicationData = ExternalAppControl.GetCustomerApplicationData(applEnum, customer, true, out customerApplicationData);
            if (!applicationData.IsOperationOK)
                return applicationData;
            // The date is sent as ToShortDateString text, so its format follows the current thread
            // culture and is not a fixed XML date form.
            XDocument xmlParam = ExternalAppControl.GetXMLParam(customerApplicationData, new XElement("GetSieFile", new object[3]
            {
        new XElement("Type", (object) 4),
        new XElement("Date", dateTime.ToShortDateString()),
        new XElement("FilePath", filePath)
            }));
            return ExternalAppControl.ExecuteCommand(applEnum, customer, "GetSieFile", xmlParam, out xmlResult);
        }

        /// <summary>
        /// databaseName is read from Result/GetCompanySystemInfo/DatabaseName whatever the status.
        /// If it is absent, for example because Result is null after a failure, databaseName is
        /// empty and Error replaces the original status.
        /// </summary>
        public static ExternalAppControl.ExternalAppOperationStatus GetCompanySystemInfo(CustomerApplicationData customerApplicationData, out string databaseName)
        {
            XElement xmlResult;
            XDocument xmlParam = ExternalAppControl.GetXMLParam(customerApplicationData, (XElement)null);
            ExternalAppControl.ExternalAppOperationStatus externalAppOperationStatus = ExternalAppControl.ExecuteCommand(customerApplicationData.Application, customerApplicationData.Customer, "GetCompanySystemInfo", xmlParam, out xmlResult);
            try
            {
                databaseName = ExternalAppControl.GetSubElementValueFromXmlElement(xmlResult, "GetCompanySystemInfo", "DatabaseName");
            }
            catch (Exception ex)
            {
                databaseName = string.Empty;
                return new ExternalAppControl.ExternalAppOperationStatus(ExecuteCommandResultEnum.Error, ex.Message);
            }
            return externalAppOperationStatus;
        }

        /// <summary>
        /// Builds the request envelope: RootNode with version, timestamp and host-version
        /// attributes, then a Parameters node. Each optional section is null when its source is
        /// missing, and LINQ to XML leaves null children out. So DataStore needs a session, Bureau
        /// needs a session with a database name, a bureau and data directories, ProgramUser needs a
        /// logged-in user, and CustomerInfo and CurrentApplication need customerApplicationData.
        /// opNode is added last and may itself be null.
        /// </summary>
        private static XDocument GetXMLParam(CustomerApplicationData customerApplicationData, XElement opNode)
        {
            // A new PathSettings object is used here for program paths, whereas GetDllFileName
            // reads them from the application's LocalSettings.
            PathSettings pathSettings = new PathSettings();
            XElement dataStoreNode = App.CurrentSession == null ? null : new XElement("DataStore",
                new XElement("UsesLocalServer", !App.CurrentSession.ServerDatabase),
                new XElement("SQLServer", BureauServer.AppInfo.ServerDatabaseServer),
                new XElement("LocalSQLServer", BureauServer.AppInfo.LocalDatabaseServer));
            XElement bureauNode = App.CurrentSession == null || App.CurrentSession.DatabaseName == null || App.CurrentSession.Bureau == null || App.CurrentSession.DataDirectoryInfo == null ? null : new XElement("Bureau",
                new XElement("SQLServer", App.CurrentSession.DatabaseServerInstance),
                new XElement("DatabaseName", App.CurrentSession.DatabaseName),
                new XElement("BaseDataDirectory", App.CurrentSession.DataDirectoryInfo.BaseDataDirectory),
                new XElement("BureauDataDirectory", App.CurrentSession.DataDirectoryInfo.BureauDataDirectory),
                new XElement("BureauCommonFilesDirectory", App.CurrentSession.DataDirectoryInfo.BureauCommonFilesDirectory),
                new XElement("OnlineBureauGuid", App.CurrentSession.Bureau.OnlineBureauGuid));
            XElement programUserNode = App.CurrentSession == null || App.CurrentSession.ProgramUser == null ? null : new XElement("ProgramUser",
                new XElement("Signature", App.CurrentSession.ProgramUser.Signature),
                new XElement("FirstName", App.CurrentSession.ProgramUser.FirstName),
                new XElement("LastName", App.CurrentSession.ProgramUser.LastName),
                new XElement("OnlineUserGuid", App.CurrentSession.ProgramUser.OnlineUserGuid),
                new XElement("EmailWork", App.CurrentSession.ProgramUser.EmailWork),
                new XElement("OnlineUser", App.CurrentSession.ProgramUser.OnlineUserGuid.HasValue));
            XElement customerInfoNode = customerApplicationData == null ? null : new XElement("CustomerInfo",
                new XElement("ConnectInfo", customerApplicationData.ApplicationData),
                new XElement("CustomerId", customerApplicationData.CustomerId));
            XElement currentApplicationNode = customerApplicationData == null ? null : new XElement("CurrentApplication",
                new XElement("Application", customerApplicationData.Application.ToString()),
                new XElement("ApplicationId", ((short)customerApplicationData.Application).ToString()),
                new XElement("Path", pathSettings.GetProgramPath(customerApplicationData.Application)),
                new XElement("ApplicationDirectory", App.CurrentSession.DataDirectoryInfo.GetApplicationDirectory(customerApplicationData.Customer.CustomerNo, customerApplicationData.Application)),
                new XElement("ApplicationBaseDirectory", App.CurrentSession.DataDirectoryInfo.GetApplicationBaseDirectory(customerApplicationData.Customer.CustomerNo, customerApplicationData.Application)),
                new XElement("ReadOnly", false));
            // LoginData is always created with empty UserName and Password. The retry loop in
            // ExecuteCommandInCSharpDll fills these in after a password error, and it depends on
            // this path existing.
            return new XDocument(new XDeclaration("1.0", "utf-8", "yes"),
                new XElement("RootNode",
                    new XAttribute("Version", "1.0"),
                    new XAttribute("Date", DateTime.Now),
                    new XAttribute("BureauVersion", AssemblyInfo.DisplayEntryAssemblyVersion),
                    new XElement("Parameters",
                        new XElement("LoginData",
                            new XElement("UserName", string.Empty),
                            new XElement("Password", string.Empty)),
                        new XElement("BureauApp",
                            new XElement("BureauExe", Assembly.GetEntryAssembly().Location),
                            new XElement("BureauVersion", AssemblyInfo.DisplayEntryAssemblyVersion),
                            new XElement("BureauAppName", AssemblyInfo.EntryAssemblyProduct)),
                        dataStoreNode,
                        bureauNode,
                        programUserNode,
                        customerInfoNode,
                        currentApplicationNode,
                        opNode)));
        }

        /// <summary>
        /// Describes the mission tied to this program for the OpenApplication request. It returns
        /// null when the program maps to MissionEnum.NotUsed, when the customer has no such
        /// mission, or when the mission has no responsible user. A null node leaves the Missions
        /// element empty.
        /// </summary>
        private static XElement GetMissionInfoNode(Customer customer, ApplEnum applEnum, bool responsible, bool participant)
        {
            XElement xelement = (XElement)null;
            MissionEnum missionEnum = Mission.ApplEnumToMissionEnum(applEnum, true);
            if (missionEnum != MissionEnum.NotUsed)
            {
                CustomerMissionSelections.CustomerMissionInfo mission = customer.MissionSelections.GetMissionInfo(missionEnum);
                if (mission != null && mission.Responsible != null)
                {
                    // If the responsible user is not found, the null-conditional access gives null
                    // names, and XElement writes those as empty elements.
                    ProgramUser programUser = App.BureauServerAPI.ProgramUsers.Get(mission.Responsible.ProgramUserId);
                    xelement = new XElement("Mission", new object[3]
                    {
            new XElement("Name", missionEnum.ToString()),
            new XElement("HasMission", mission.HasMission),
            new XElement("Responsible", new object[2]
            {
              new XElement("FirstName", programUser?.FirstName),
              new XElement("LastName", programUser?.LastName)
            })
                    });
                    // The flags describe the logged-in user's own role and are worked out by the
                    // caller from the program's mission roles.
                    xelement.Add(new XElement("CurrentProgramUser", new object[2]
                    {
            new XElement("IsResponsible", responsible),
            new XElement("IsParticipant", participant)
                    }));
                }
            }
            return xelement;
        }

        /// <summary>
        /// Returns null when the customer has no spouse number. With exactly one matching customer
        /// it sends that partner's details. With zero or several matches it sends only the spouse
        /// number stored on this customer, because a single partner cannot be chosen.
        /// </summary>
        private static XElement GetSpouseNode(Customer customer, List<Customer> partners)
        {
            XElement xelement = (XElement)null;
            if (!customer.SpousePNo.IsEmptyTrimEnd())
            {
                if (partners.Count == 1)
                {
                    Customer partner = partners[0];
                    xelement = new XElement("Spouse", new object[9]
                    {
            new XElement("PersonalNo", OrgNo.GetOrgNoForDisplay(partner.OrgNo)),
            new XElement("CustomerNo", partner.CustomerNo),
            new XElement("FirstName", partner.FirstName),
            new XElement("LastName", partner.LastName),
            new XElement("Phone", partner.Phone),
            new XElement("Phone2", partner.Phone2),
            new XElement("PhoneMobile", partner.PhoneMobile),
            new XElement("Email", partner.Email),
            new XElement("RSVMedia", partner.RSVMedia.ToString())
                    });
                    // TaxAppDirectory is the Skatt base directory for this customer, not for the
                    // partner.
                    xelement.Add(new XElement("TaxAppDirectory", App.CurrentSession.DataDirectoryInfo.GetApplicationBaseDirectory(customer.CustomerNo, ApplEnum.Skatt)));
                }
                else
                    xelement = new XElement("Spouse", new XElement("PersonalNo", OrgNo.GetOrgNoForDisplay(customer.SpousePNo)));
            }
            return xelement;
        }

        /// <summary>
        /// Builds the OpenApplication operation node. It holds the mission for this program, every
        /// program the customer uses with the current one flagged, and a full customer description
        /// with contacts, fiscal years, spouse and company structure.
        /// </summary>
        private static XElement GetOpenApplicationNode(Customer customer, ApplEnum applEnum)
        {
            PathSettings pathSettings = new PathSettings();
            // The spouse is looked up by personal number only, with an empty customer number. The
            // result goes to GetSpouseNode, which needs exactly one match to send full details.
            List<Customer> customerFromPersonalNoOrCustomerNo = App.BureauServerAPI.Customers.GetCustomerFromPersonalNoOrCustomerNo(customer.SpousePNo, string.Empty, false);
            List<Customer> customerStructureList = App.BureauServerAPI.Customers.GetCustomerStructureList(customer.MotherOrgNo, customer.OrgNo);
            // Removes duplicates from the structure list by CustomerId and keeps the first
            // occurrence in order. For example, [A, B, A] becomes [A, B].
            HashSet<Guid> guidSet = new HashSet<Guid>();
            List<Customer> customerList = new List<Customer>();
            foreach (Customer relatedCustomer in customerStructureList)
            {
                if (!guidSet.Contains(relatedCustomer.CustomerId))
                {
                    guidSet.Add(relatedCustomer.CustomerId);
                    customerList.Add(relatedCustomer);
                }
            }
            // The indexer expects the customer to have an entry for applEnum. The role checks
            // compare each role's user id with the logged-in user, so a session without a
            // ProgramUser cannot build this node.
            List<CustomerMissionSelections.RoleInfo> missionRoles = customer.ApplicationSelections.Applications[applEnum].GetMissionRoles();
            bool isResponsible = missionRoles.Exists((Predicate<CustomerMissionSelections.RoleInfo>)(ri => ri.ProgramUserId == App.CurrentSession.ProgramUser.ProgramUserId && ri.RoleType == ProgramUser.RoleTypeEnum.Responsible));
            bool isParticipant = missionRoles.Exists((Predicate<CustomerMissionSelections.RoleInfo>)(ri => ri.ProgramUserId == App.CurrentSession.ProgramUser.ProgramUserId && ri.RoleType == ProgramUser.RoleTypeEnum.Participant));
            XElement spouseNode = ExternalAppControl.GetSpouseNode(customer, customerFromPersonalNoOrCustomerNo);
            XElement missionInfoNode = ExternalAppControl.GetMissionInfoNode(customer, applEnum, isResponsible, isParticipant);
            return new XElement("OpenApplication", new object[]
            {
        new XElement("Missions", missionInfoNode),
        new XElement("Applications",
          customer.ApplicationSelections.Applications.Where<CustomerApplicationSelections.CustomerApplicationInfo>((Func<CustomerApplicationSelections.CustomerApplicationInfo, bool>) (a =>
          {
            // Only programs the customer uses that are also flagged IsApplication are listed. The
            // Current attribute is true just for the program being opened.
            if (a.UsesApplication)
              return a.IsApplication;
            return false;
          })).Select<CustomerApplicationSelections.CustomerApplicationInfo, XElement>((Func<CustomerApplicationSelections.CustomerApplicationInfo, XElement>) (a => new XElement("Application", new object[7]
          {
            new XAttribute("Current", (object) (a.Application == applEnum)),
            new XElement("Application", a.Application.ToString()),
            new XElement("ApplicationId", (object) ((short) a.Application).ToString()),
            new XElement("Path", pathSettings.GetProgramPath(a.Application)),
            new XElement("ApplicationDirectory", App.CurrentSession.DataDirectoryInfo.GetApplicationDirectory(customer.CustomerNo, a.Application)),
            new XElement("ApplicationBaseDirectory", App.CurrentSession.DataDirectoryInfo.GetApplicationBaseDirectory(customer.CustomerNo, a.Application)),
            new XElement("ReadOnly", false)
          })))),
        new XElement("Customer", new object[]
          {
                new XElement("OnlineCompanyGuid", customer.OnlineCompanyGuid),
                new XElement("CustomerId", customer.CustomerId),
                new XElement("CustomerNo", customer.CustomerNo),
                new XElement("OrgNo", OrgNo.GetOrgNoForDisplay(customer.OrgNo)),
                new XElement("CompanyName", customer.CompanyName),
                new XElement("FirstName", customer.FirstName),
                new XElement("LastName", customer.LastName),
                new XElement("Address", customer.Address),
                new XElement("Address2", customer.Address2),
                new XElement("ZipCode", customer.ZipCode),
                new XElement("City", customer.City),
                new XElement("Country", new object[]
                {
            new XElement("Code", ExternalAppControl.GetXMLCountryCodeFromCountryId(customer.CountryId)),
            new XElement("Code3", ExternalAppControl.GetXMLCountryCode3FromCountryId(customer.CountryId)),
            new XElement("Name", ExternalAppControl.GetXMLCountryNativeFromCountryId(customer.CountryId)),
            new XElement("EnglishName", ExternalAppControl.GetXMLCountryNameFromCountryId(customer.CountryId))
                }),
                new XElement("VisitingAddress", customer.VisitingAddress),
                new XElement("Phone", customer.Phone),
                new XElement("Phone2", customer.Phone2),
                new XElement("Fax", customer.Fax),
                new XElement("Email", customer.Email),
                new XElement("HomePage", customer.HomePage),
                new XElement("CreditLimit", customer.CreditLimit),
                new XElement("PG", customer.PG),
                new XElement("BG", customer.BG),
                new XElement("VAT", customer.VAT),
                new XElement("EAN", customer.EAN),
                new XElement("RSVMedia", customer.RSVMedia.ToString()),
                new XElement("StocksA", customer.StocksA),
                new XElement("StocksB", customer.StocksB),
                new XElement("NomValueA", customer.NomValueA),
                new XElement("NomValueB", customer.NomValueB),
                new XElement("VotesA", customer.VotesA),
                new XElement("VotesB", customer.VotesB),
                new XElement("FemaleEmpl", customer.FemaleEmpl),
                new XElement("MaleEmpl", customer.MaleEmpl),
                new XElement("BoardSite", customer.BoardSite),
                new XElement("DistrictCode", customer.DistrictCode),
                new XElement("CivilStatus", customer.CivilStatus.ToString()),
                new XElement("LineOfTrade", customer.LineOfTrade?.LineOfTradeName),
                new XElement("Responsible", new object[3]
                {
            new XElement("Signature", customer.ResponsibleProgramUser.Signature),
            new XElement("FirstName", customer.ResponsibleProgramUser.FirstName),
            new XElement("LastName", customer.ResponsibleProgramUser.LastName)
                }),
                spouseNode,
                new XElement("FiscalYears", customer.FiscalYears.OrderBy<FiscalYear, DateTime>((Func<FiscalYear, DateTime>) (fy => fy.StartDate)).Select<FiscalYear, XElement>((Func<FiscalYear, XElement>) (fy => new XElement("FiscalYear", new object[2]
                {
                  new XElement("StartDate", fy.StartDate),
                  new XElement("EndDate", fy.EndDate)
                })))),
                new XElement("Contacts", customer.CustomerPersons.Select<CustomerPerson, XElement>((Func<CustomerPerson, XElement>) (cp => new XElement("Contact", new object[]
                {
                  new XElement("FirstName", cp.FirstName),
                  new XElement("LastName", cp.LastName),
                  new XElement("PersonalNo", OrgNo.GetOrgNoForDisplay(cp.PersonalNo)),
                  new XElement("Address", cp.Address),
                  new XElement("Address2", cp.Address2),
                  new XElement("ZipCode", cp.ZipCode),
                  new XElement("City", cp.City),
                  new XElement("Country", new object[]
                  {
                    new XElement("Code", ExternalAppControl.GetXMLCountryCodeFromCountryId(cp.CountryId)),
                    new XElement("Code3", ExternalAppControl.GetXMLCountryCode3FromCountryId(cp.CountryId)),
                    new XElement("Name", ExternalAppControl.GetXMLCountryNativeFromCountryId(cp.CountryId)),
                    new XElement("EnglishName", ExternalAppControl.GetXMLCountryNameFromCountryId(cp.CountryId))
                  }),
                  new XElement("Phone", cp.Phone),
                  new XElement("Phone2", cp.Phone2),
                  new XElement("PhoneMobile", cp.PhoneMobile),
                  new XElement("Fax", cp.Fax),
                  new XElement("Email", cp.Email),
                  new XElement("Email2", cp.Email2),
                  new XElement("StocksA", cp.StocksA),
                  new XElement("StocksB", cp.StocksB),
                  new XElement("Votes", cp.Votes),
                  new XElement("Authorized2Sign", cp.Authorized2Sign),
                  new XElement("CompanyOwner", cp.CompanyOwner),
                  new XElement("CEO", cp.CEO),
                  new XElement("ViceCEO", cp.ViceCEO),
                  new XElement("FinanceManager", cp.FinanceManager),
                  new XElement("MainContact", cp.Contact),
                  new XElement("Post", cp.Post.ToString())
                })))),
                new XElement("CompanyStructure", new object[2]
                {
                  customerList.Where<Customer>((Func<Customer, bool>) (rc => rc.OrgNo == customer.MotherOrgNo)).Select<Customer, XElement>((Func<Customer, XElement>) (rc => new XElement("ParentCompany", new object[6]
                  {
                    new XElement("OrgNo", OrgNo.GetOrgNoForDisplay(rc.OrgNo)),
                    new XElement("CompanyName", rc.CompanyName),
                    new XElement("FirstName", rc.FirstName),
                    new XElement("LastName", rc.LastName),
                    new XElement("CustomerType", rc.CustomerType.ToString()),
                    new XElement("CivilStatus", rc.CivilStatus.ToString())
                  }))),
                  ExternalAppControl.AddSubsidiaries(customer, customerList)
                })
          })
            });
        }

        /// <summary>
        /// Each related company whose organisation number is not the customer's mother number
        /// becomes a Subsidiary. Each one carries its own nested Subsidiaries, built from a new
        /// structure query for that company, so the depth follows the stored company tree. The
        /// parent company is written separately by the caller.
        /// </summary>
        private static XElement AddSubsidiaries(Customer customer, List<Customer> relatedCustomerList)
        {
            return new XElement("Subsidiaries", relatedCustomerList.Where<Customer>((Func<Customer, bool>)(rc => rc.OrgNo != customer.MotherOrgNo)).Select<Customer, XElement>((Func<Customer, XElement>)(rc => new XElement("Subsidiary", new object[7]
            {
        new XElement("OrgNo", OrgNo.GetOrgNoForDisplay(rc.OrgNo)),
        new XElement("CompanyName", rc.CompanyName),
        new XElement("FirstName", rc.FirstName),
        new XElement("LastName", rc.LastName),
        new XElement("CustomerType", rc.CustomerType.ToString()),
        new XElement("CivilStatus", rc.CivilStatus.ToString()),
        ExternalAppControl.AddSubsidiaries(rc, App.BureauServerAPI.Customers.GetCustomerStructureList(rc.MotherOrgNo, rc.OrgNo))
            }))));
        }

        /// <summary>
        /// Returns null for a missing id or one not in the shared country dictionary. The four
        /// helpers below then return null, which becomes an empty XML element.
        /// </summary>
        private static BureauServer.BusinessObjects.Country GetCountryFromId(Guid? countryId)
        {
            if (!countryId.HasValue)
                return (BureauServer.BusinessObjects.Country)null;
            BureauServer.BusinessObjects.Country country;
            return !BureauServer.ServerBLL.CountryFromCountryIdDictionary.TryGetValue(countryId.Value, out country) ? (BureauServer.BusinessObjects.Country)null : country;
        }

        private static string GetXMLCountryCodeFromCountryId(Guid? countryId)
        {
            BureauServer.BusinessObjects.Country countryFromId = ExternalAppControl.GetCountryFromId(countryId);
            if (countryFromId == null)
                return (string)null;
            return countryFromId.CountryCode;
        }

        private static string GetXMLCountryCode3FromCountryId(Guid? countryId)
        {
            BureauServer.BusinessObjects.Country countryFromId = ExternalAppControl.GetCountryFromId(countryId);
            if (countryFromId == null)
                return (string)null;
            return countryFromId.CountryCode3;
        }

        private static string GetXMLCountryNativeFromCountryId(Guid? countryId)
        {
            BureauServer.BusinessObjects.Country countryFromId = ExternalAppControl.GetCountryFromId(countryId);
            if (countryFromId == null)
                return (string)null;
            return countryFromId.CountryNative;
        }

        private static string GetXMLCountryNameFromCountryId(Guid? countryId)
        {
            BureauServer.BusinessObjects.Country countryFromId = ExternalAppControl.GetCountryFromId(countryId);
            if (countryFromId == null)
                return (string)null;
            return countryFromId.CountryName;
        }

        /// <summary>
        /// XElement.Element returns null for a missing child, and reading Value then throws. The
        /// catch logs this and rethrows it as an ArgumentException naming the element and including
        /// the searched XML. Callers in this class rely on that exception to reach their own catch
        /// and return Error.
        /// </summary>
        private static string GetElementValueFromXmlElement(XElement xmlElement, string subElement)
        {
            try
            {
                return xmlElement.Element((XName)subElement).Value;
            }
            catch (Exception ex)
            {
                Trace.ExceptionWrite(string.Format("Exception while parsing XML.\n Could not found \"{0}\" in: {1}", subElement, xmlElement.ToString()), ex);
                throw new ArgumentException(string.Format("Exception while parsing XML.\n Could not found \"{0}\" in: {1}", subElement, xmlElement.ToString()));
            }
        }

        /// <summary>
        /// Either level missing leads to an exception, which is logged and rethrown as
        /// ArgumentException naming both element names.
        /// </summary>
        private static string GetSubElementValueFromXmlElement(XElement xmlElement, string subElement, string subsubElement)
        {
            try
            {
                return xmlElement.Element((XName)subElement).Element((XName)subsubElement).Value;
            }
            catch (Exception ex)
            {
                Trace.ExceptionWrite(string.Format("Exception while parsing XML.\n Could not found \"{0}\" in \"{1}\" in: \n {2}", subsubElement, subElement, xmlElement.ToString()), ex);
                throw new ArgumentException(string.Format("Exception while parsing XML.\n Could not found \"{0}\" in \"{1}\" in: \n {2}", subsubElement, subElement, xmlElement.ToString()));
            }
        }

        /// <summary>
        /// A missing child gives null rather than an exception here. The catch can only be reached
        /// through a null xmlElement.
        /// </summary>
        private static XElement GetElementFromXmlElement(XElement xmlElement, string subElement)
        {
            try
            {
                return xmlElement.Element((XName)subElement);
            }
            catch (Exception ex)
            {
                Trace.ExceptionWrite(string.Format("Exception while parsing XML.\n Could not found \"{0}\" in: {1}", subElement, xmlElement.ToString()), ex);
                throw new ArgumentException(string.Format("Exception while parsing XML.\n Could not found \"{0}\" in: {1}", subElement, xmlElement.ToString()));
            }
        }

        /// <summary>
        /// A missing outer element throws and is rethrown as ArgumentException. A missing inner
        /// element only gives null.
        /// </summary>
        private static XElement GetSubElementFromXmlElement(XElement xmlElement, string subElement, string subsubElement)
        {
            try
            {
                return xmlElement.Element((XName)subElement).Element((XName)subsubElement);
            }
            catch (Exception ex)
            {
                Trace.ExceptionWrite(string.Format("Exception while parsing XML.\n Could not found \"{0}\" in \"{1}\" in: \n {2}", subsubElement, subElement, xmlElement.ToString()), ex);
                throw new ArgumentException(string.Format("Exception while parsing XML.\n Could not found \"{0}\" in \"{1}\" in: \n {2}", subsubElement, subElement, xmlElement.ToString()));
            }
        }

        /// <summary>
        /// Looks only at the document's root element by name, so any root name other than
        /// subElement gives null.
        /// </summary>
        private static XElement GetElementFromXmlDocument(XDocument xmlDocument, string subElement)
        {
            try
            {
                return xmlDocument.Element((XName)subElement);
            }
            catch (Exception ex)
            {
                Trace.ExceptionWrite(string.Format("Exception while parsing XML.\n Could not found \"{0}\" in: {1}", subElement, xmlDocument.ToString()), ex);
                throw new ArgumentException(string.Format("Exception while parsing XML.\n Could not found \"{0}\" in: {1}", subElement, xmlDocument.ToString()));
            }
        }

        /// <summary>
        /// The same rules as GetSubElementFromXmlElement, starting from the document root.
        /// ExecuteCommandInCSharpDll uses it to get the Result node.
        /// </summary>
        private static XElement GetSubElementFromXmlDocument(XDocument xmlDocument, string subElement, string subsubElement)
        {
            try
            {
                return xmlDocument.Element((XName)subElement).Element((XName)subsubElement);
            }
            catch (Exception ex)
            {
                Trace.ExceptionWrite(string.Format("Exception while parsing XML.\n Could not found \"{0}\" in \"{1}\" in: \n {2}", subsubElement, subElement, xmlDocument.ToString()), ex);
                throw new ArgumentException(string.Format("Exception while parsing XML.\n Could not found \"{0}\" in \"{1}\" in: \n {2}", subsubElement, subElement, xmlDocument.ToString()));
            }
        }

        public class ApplicationInfo
        {
            public string Name;
            public string ShortName;
        }

        /// <summary>
        /// Filled by GetBackupInfo from the plugin's GetBackupInfo reply. Each field stays null
        /// when the reply was not Ok or held no such node.
        /// </summary>
        public class BackupInfo
        {
            public string CompanyName;
            public string OrgNo;
            public string Address1;
            public string Address2;
            public string VisitingAddress;
            public string ZipCode;
            public string City;
            public string Phone;
            public string Phone2;
            public string Fax;
            public string Email;
            public string HomePage;
        }

        /// <summary>
        /// Pairs a result code with a user-facing text. The three flags are derived only from the
        /// code, and the setters can change both values after construction.
        /// </summary>
        public class ExternalAppOperationStatus
        {
            private ExecuteCommandResultEnum commandResult;
            private string errorText;

            public ExternalAppOperationStatus(ExecuteCommandResultEnum commandResultEnum, string errorText)
            {
                this.commandResult = commandResultEnum;
                this.errorText = errorText;
            }

            public ExecuteCommandResultEnum CommandResult
            {
                get
                {
                    return this.commandResult;
                }
                set
                {
                    this.commandResult = value;
                }
            }

            public string ErrorText
            {
                get
                {
                    return this.errorText;
                }
                set
                {
                    this.errorText = value;
                }
            }

            /// <summary>
            /// True only for Ok. UserAbort, NotImplemented and all error codes give false.
            /// </summary>
            public bool IsOperationOK
            {
                get
                {
                    if (this.commandResult.Equals(ExecuteCommandResultEnum.Ok))
                        return true;
                    else
                        return false;
                }
            }

            public bool IsOperationUserAborted
            {
                get
                {
                    return this.commandResult.Equals(ExecuteCommandResultEnum.UserAbort);
                }
            }

            /// <summary>
            /// False only for NotImplemented. ExecuteCommand uses NotImplemented for a missing DLL
            /// and for unexpected exceptions, so Unknown, Error and UserAbort all count as
            /// installed.
            /// </summary>
            public bool IsInstalled
            {
                get
                {
                    if (this.commandResult.Equals(ExecuteCommandResultEnum.NotImplemented))
                        return false;
                    return true;
                }
            }
        }

        /// <summary>
        /// The numbers are the integers the plugin returns in ReturnStatus and are cast directly.
        /// The values 4 to 9 and 14 have no name, but a reply may still carry them.
        /// </summary>
        public enum ExecuteCommandResultEnum
        {
            Unknown = -1,
            Ok = 1,
            NotImplemented = 2,
            UserAbort = 3,
            Error = 10,
            CreateStatusError = 11,
            UserPasswordError = 12,
            ParameterError = 13,
            LaunchApplicationError = 15,
            AppNotFoundError = 16,
            DatabaseNotFoundError = 17,
            DatabaseBusyError = 18,
        }

        /// <summary>
        /// Read from the numeric ConnectInfoOp in replies: 0, 1 and 2 in order of declaration.
        /// </summary>
        public enum ConnectInfoOpEnum
        {
            Ignore,
            Save,
            Delete,
        }

        /// <summary>
        /// Sent as integers in the CheckInOut Operation element. CheckInOut uses 1 and 2 from
        /// server-database sessions and 11 to 14 from local sessions.
        /// </summary>
        public enum CheckInOutOperation
        {
            CheckOut = 1,
            GetWriteProtectedCopy = 2,
            ChechIn = 11,
            UndoCheckOut = 12,
            RemoveWriteProtectedCopy = 13,
            UpdateWriteProtectedCopy = 14,
        }
    }
}
