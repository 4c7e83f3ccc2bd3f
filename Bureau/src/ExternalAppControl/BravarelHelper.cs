/*
 * Moves a company's data between the bureau's customer register and an external accounting
 * application through backup files. Receiving lets the user pick a backup file and reads the
 * company details from it. It then creates a customer from those details, looks up that customer's
 * application data and asks before replacing existing data, and finally restores the backup into
 * the application. Sending either saves a fresh backup to a file the user picks, or writes it to
 * the temp folder and attaches it to a mail dialog. Both directions first ask the app to save
 * pending work and return false on any cancel or failure.
 */
using System;
using System.IO;
using System.Diagnostics;
using Util.DataTypes;
using Util.Diagnostics;
using WPFUtil.Message;
using WinFormsUtil.CommonDialogs;
using Alsavan;
using WinFormsUtil.CommonDialogs;
using Util.Mail;
using Bureau.GetStartedWizard;
using BureauServer.BusinessObjects;
using System.Windows;
using Bureau.Dialogs;
using Alsavan.KlientDLL;
using xml = System.Xml.Linq;
using BureauInterop;
using Util.DataTypeExtension;
using Trace = Util.Diagnostics.Trace;

namespace Bureau.ExternalAppControl
{
    /// <summary>
    /// Stateless helper: both methods are static, share no fields and report plain success or
    /// failure, showing their own messages to the user.
    /// </summary>
    public class BravarelHelper
    {

        /// <summary>
        /// Ta emot en backup från ett externt program
        /// </summary>
        /// <param name="customer">aktuell företagsbyggare: kan vara null</param>
        /// <param name="app">Signum för applikationen som ska tas emot backupdatan för</param>
        /// <param name="defaultBackupPath">Defaultvägen för att söka efter filen</param>
        /// <returns>True om rutinen helt avslutats, annars false</returns>
        public static bool ReceiveExternalAppBackup(BureauServer.BusinessObjects.Customer customer, ApplEnum app, string defaultBackupPath)
        {
            // Stays empty until the open dialog returns OK; every later step works on the chosen
            // path.
            string filePath = string.Empty;
            OpenFileDialog od = new OpenFileDialog();
            // The display name is used in every user message below, so errors name the right
            // application.
            string appName = WizardLogMessageHandler.GetApplicationName(app);
            // The filter decides which backup extension the user can pick: .bak for Bravarel, .bck
            // for every other application.
            if (app == ApplEnum.Bravarel)
            {
                od.Filter = "Bravarel säkerhetskopior|*.bak";
                od.Title = "Öppna Avendobackup";
            }
            else
            {
                od.Filter = "Säkerhetskopior|*.bck";
                od.Title = "Öppna säkerhetskopia";
            }
            // Pending work is offered for saving before any file is chosen; cancelling here ends
            // the routine with nothing changed.
            if (App.QuerySave().IsCanceled)
            {
                return false;
            }
            od.InitialDirectory = defaultBackupPath;
            if (od.ShowDialog() == DialogResult.OK)
            {
                filePath = od.FileName;
            }
            else
            {
                return false;
            }
            ExternalAppControl.ExternalAppOperationStatus status;
            ExternalAppControl.BackupInfo backupInfo;
            // Reads the company details out of the chosen file; the installation check comes first
            // because a missing application makes the operation result meaningless.
            status = ExternalAppControl.GetBackupInfo(app, filePath, out backupInfo);
            if (!status.IsInstalled)
            {
                Message.Error(string.Format("Kan inte ta emot en säkerhetskopia från {0} eftersom programmet inte är installerat.", appName));
                return false;
            }
            if (!status.IsOperationOK)
            {
                // A failed read is only traced, so the user gets no message and the routine just
                // returns false.
                Trace.WriteRaw("Error in KlientDLL operation: GetBackupInfo: " + status.ErrorText);
                return false;
            }
            MessageBoxResult result = Message.Query(string.Format("Vill du ta emot företaget {0} för {1}?", backupInfo.CompanyName, appName), MessageBoxButton.YesNo, MessageBoxResult.No);
            if (result.Equals(MessageBoxResult.No))
            {
                return false;
            }
            string newCustomerId = string.Empty;
            string custName = string.Empty;
            // Without an organisation number the customer cannot be matched from the file, so the
            // user decides where the data goes. With a current customer the three buttons map to 1
            // (use current), 2 (create new) and 3 (cancel).
            if (backupInfo.OrgNo.IsEmpty())
            {
                if (customer == null)
                {
                    result = Message.Query("Det finns inget organisationsnummer i filen.\nVill du spara uppgifterna under en ny kund?", MessageBoxButton.OKCancel, MessageBoxResult.OK);
                    if (result.Equals(MessageBoxResult.OK))
                    {
                        custName = string.Empty;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    int choice = Message.Query("Det finns inget organisationsnummer i filen.\nVill du spara uppgifterna under en aktuell kund?", "Ja|Nej, skapa ny|Avbryt", 2, 3);
                    if (choice.Equals(1))
                    {
                        // The current customer's number is passed by reference to CreateCustomer
                        // below; in every other surviving branch custName is empty.
                        custName = customer.CustomerNo;
                    }
                    else if (choice.Equals(2))
                    {
                        custName = string.Empty;
                    }
                    else if (choice.Equals(3))
                    {
                        return false;
                    }
                }
            }
            else
            {
                // A file carrying an organisation number always goes on with an empty custName,
                // whether or not a current customer was given.
                custName = string.Empty;
            }

            // The new customer is built from the backup's company details, with fixed values for
            // fiscal year, mission and civil status and empty strings for fields the backup does
            // not supply.
            CreateCustomerArg arg = new CreateCustomerArg();
            arg.FiscalYear = "0101-1231";
            arg.Type = eCreateCustomerType.FreeText;
            arg.Name = backupInfo.CompanyName;
            arg.OrgNo = backupInfo.OrgNo;
            arg.Address = backupInfo.Address1;
            arg.Address2 = backupInfo.Address2;
            arg.VisitingAddress = backupInfo.VisitingAddress;
            // Zip code and city are joined with one space, so "12345" and "Stad" give "12345
            // Stad".
            arg.Postaladdress = backupInfo.ZipCode + " " + backupInfo.City;
            arg.Phone = backupInfo.Phone;
            arg.Phone2 = backupInfo.Phone2;
            arg.Fax = backupInfo.Fax;
            arg.Email = backupInfo.Email;
            arg.Web = backupInfo.HomePage;
            arg.Mission = "BF";
            arg.Responsible = App.CurrentSession.ProgramUser.Signature;
            arg.CivilStatus = "O";
            // A number that is a valid personal or coordination number marks the customer as "E";
            // any other value, including an empty one, gives "A".
            arg.CustomerType = OrgNo.IsValidPersonalNo(arg.OrgNo, false) || OrgNo.IsValidSamordningsNo(arg.OrgNo, false) ? "E" : "A";
            arg.MissionDescr = "Bokföring";
            // Admin gets 0 and every other application gets 1.
            arg.AlternativeProgram = app == ApplEnum.Admin ? 0 : 1;
            arg.Bankgiro = string.Empty;
            arg.Comment = string.Empty;
            arg.Contact = string.Empty;
            arg.CountryCode = string.Empty;
            arg.CustomerStatus = string.Empty;
            arg.EAN = string.Empty;
            arg.LineOfTrade = string.Empty;
            arg.Mobile = string.Empty;
            arg.Plusgiro = string.Empty;
            arg.PrivatePersonFirstName = string.Empty;
            arg.SpousePNo = string.Empty;
            arg.VAT = string.Empty;

            // If CreateCustomer returns false, nothing is restored and the method returns
            // false.
            if (ApplicationMainWindow.KlientDLLInstance.CreateCustomer(arg, ref custName, ref newCustomerId, false, false))
            {
                CustomerApplicationData custAppData = null;
                BureauServer.BusinessObjects.Customer customerFromDb = null;

                try
                {
                    // new Guid throws on an id that is not a GUID string; the catch below handles
                    // that the same way as a failed database call.
                    customerFromDb = App.BureauServerAPI.Customers.Get(new Guid(newCustomerId));
                    custAppData = App.BureauServerAPI.CustomerApplicationsData.Get(app, customerFromDb);
                }
                catch (Exception e)
                {
                    Message.Error("Fel vid databasanrop");
                    Trace.ExceptionWrite("Error in BravarelHelper.ReceiveExternalAppBackup operation: CustomerApplicationsData.Get", e);
                    return false;
                }

                // Existing application data means a restore would overwrite a company already
                // linked to this customer, so the user must confirm first; answering No leaves it
                // untouched.
                if (custAppData.ApplicationData != null)
                {
                    if (Message.Query(
                        string.Format("Det finns redan ett företag i {2} till kund nr: {0} (organisationsnummer: {1} ). Ska dessa uppgifter ersättas?",
                        customerFromDb.CustomerNo, OrgNo.GetOrgNoForDisplay(customerFromDb.DisplayOrgNo), appName),
                        MessageBoxButton.YesNo, MessageBoxResult.No).Equals(MessageBoxResult.No))
                    {
                        return false;
                    }
                }

                // The restore targets the customer from the application-data record, not the one
                // passed in, so it lands on the customer CreateCustomer returned.
                status = ExternalAppControl.RestoreCompanyBackup(app, custAppData.Customer, filePath);
                if (!status.IsOperationOK)
                {
                    // A user abort gets a message; other restore failures are only traced.
                    if (status.IsOperationUserAborted)
                    {
                        Message.Error("Mottagningen av säkerhetskopian är avbruten.");
                    }
                    else
                    {
                        Trace.WriteRaw("Error in BravarelHelper.ReceiveExternalAppBackup operation: RestoreCompanyBackup: " + status.ErrorText);
                    }
                    return false;
                }
                Message.Info(string.Format("Uppgifter i {1} för kunden {0} har tagits emot.", custAppData.Customer.DisplayName, appName));

            }
            else
            {
                return false;
            }

            return true;

        }

        /// <summary>
        /// Skicka en backup från ett externt program
        /// </summary>
        /// <param name="customer">Aktuell företagsbyggare</param>
        /// <param name="app">Signum för applikationen som ska skickas backupdatan</param>
        /// <returns>True om det gick bra, annars false</returns>
        public static bool SendExternalAppBackup(BureauServer.BusinessObjects.Customer customer, ApplEnum app)
        {
            string appName = WizardLogMessageHandler.GetApplicationName(app);

            // The result maps the buttons in order: 1 saves to a file, 2 sends by e-mail, and
            // anything else returns false.
            int sendEMailResult = Message.Query(string.Format("Skicka {0}-backup för kunden {1} ({2}).", appName, customer.DisplayName, customer.DisplayOrgNo), "Spara|Skicka e-post|Avbryt", 1, 3);
            if (sendEMailResult.Equals(1))
            {
                string filePath = string.Empty;
                SaveFileDialog fd = new SaveFileDialog();
                if (app == ApplEnum.Bravarel)
                {
                    fd.Filter = "Bravarel säkerhetskopior|*.bak";
                    fd.Title = "Spara Avendobackup";
                }
                else
                {                //Övriga program
                    fd.Filter = "Säkerhetskopior|*.bck";
                    fd.Title = "Spara säkerhetskopia";
                }
                // The suggested name joins application, customer number and display name, for
                // example "App 100 - Foo AB".
                fd.FileName = appName + " " + customer.CustomerNo + " - " + customer.DisplayName;
                // As when receiving, pending work is offered for saving before the save dialog
                // opens.
                if (App.QuerySave().IsCanceled)
                { return false; }
                fd.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

                if (fd.ShowDialog() == DialogResult.OK)
                {
                    filePath = fd.FileName;
                }
                else
                {
                    return false;
                }

                ExternalAppControl.ExternalAppOperationStatus status;
                // On failure the installation check decides the message first. A missing database
                // shows its error text, while any other failure is only traced.
                status = ExternalAppControl.BackupCompany(app, customer, filePath);
                if (!status.IsOperationOK)
                {
                    if (!status.IsInstalled)
                    {
                        Message.Error(string.Format("Kan inte skicka en säkerhetskopia eftersom {0} inte är installerat.", appName));
                        return false;
                    }
                    if (status.CommandResult == ExternalAppControl.ExecuteCommandResultEnum.DatabaseNotFoundError)
                    {
                        Message.Error(string.Format("{0} kunde inte skapa en backup av företaget.\n\n", appName) + status.ErrorText);
                    }
                    Trace.Write("Fel i BravarelHelper.SendExternalAppBackup: " + status.ErrorText);
                    return false;
                }

                // Choosing the second button, "Öppna mapp", opens Explorer on the folder holding
                // the new backup.
                if (Message.Query(string.Format("Filen {0} som innehåller {1}-företaget är nu klar att skickas iväg.", filePath, appName), "OK|Öppna mapp", 2, 1).Equals(2))
                {
                    Process.Start("explorer.exe", Path.GetDirectoryName(filePath));
                }

            }
            else if (sendEMailResult.Equals(2))
            {
                string backupSuffix = app == ApplEnum.Bravarel ? ".bak" : ".bck";
                // The temp path uses the same naming scheme plus the extension, for example the
                // temp folder followed by "App 100 - Foo AB.bck".
                string file = Path.GetTempPath() + appName + " " + customer.CustomerNo + " - " + customer.DisplayName + backupSuffix;

                // Removing a leftover file first means the existence check after the backup sees
                // only the file this call created.
                if (File.Exists(file))
                {
                    File.Delete(file);
                }
                ExternalAppControl.ExternalAppOperationStatus status;
                status = ExternalAppControl.BackupCompany(app, customer, file);

                // On this path every failure except a missing installation shows an error with the
                // status text before returning false.
                if (!status.IsOperationOK)
                {
                    if (!status.IsInstalled)
                    {
                        Message.Error(string.Format("Kan inte skicka en säkerhetskopia eftersom {0} inte är installerat.", appName));
                        return false;
                    }

                    if (status.CommandResult == ExternalAppControl.ExecuteCommandResultEnum.DatabaseNotFoundError)
                    {
                        Message.Error(String.Format("{0} kunde inte skapa en backup av företaget.\n\n", appName) + status.ErrorText);
                    }
                    else
                    {
                        Message.Error(String.Format("{0} kunde inte skapa en backup av företaget.\n\n", appName) + status.ErrorText);
                    }

                    Trace.Write("Fel i BravarelHelper.SendExternalAppBackup: " + status.ErrorText);
                    return false;
                }


                // A successful status without a file on disk is still treated as failure.
                if (File.Exists(file))
                {
                    MapiMailMessage msg = new MapiMailMessage();
                    msg.Files.Add(file);
                    msg.ShowDialog();
                    // The temp copy is deleted once the mail dialog returns, so it is not left in
                    // the temp folder.
                    File.Delete(file);
                }
                else
                {
                    Message.Error("Kunde inte hitta säkerhetskopian.");
                    return false;
                }
            }
            else
            {
                return false;
            }

            return true;

        }



    }
}
