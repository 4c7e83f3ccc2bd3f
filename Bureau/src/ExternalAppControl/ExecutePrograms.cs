/*
 * Validates a customer and the current program user before launching an external application for
 * that customer, then starts it. ExecuteProgram runs its checks in a fixed order: it loads the
 * customer, then checks role permissions, then spouse references for the tax program, then
 * installation, then the organisation number. It hands the launch to ExternalAppControl first and
 * falls back to writing a parameter file and starting the process directly. GetCheckOutStatus
 * supplies the check-out flags written into that parameter file. GetParamFileId derives the
 * identifier passed to the started program.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using BureauServer;
using BureauServer.BusinessObjects;
using static BureauServer.BusinessObjects.CustomerMissionSelections;
using Bureau.ExternalAppControl;
using WPFUtil.Message;
using Util.Diagnostics;
using Util.DataTypeExtension;
using Util.DataTypes;
using Bureau.Settings;
using System.Diagnostics;
using Debug = Util.Diagnostics.Debug;
using Trace = Util.Diagnostics.Trace;

namespace Bureau.ExternalAppControl
{
    public class ExecutePrograms
    {
        #region Progam execution

        /// <summary>
        /// Checks user rights etc and then executes the program
        /// </summary>
        /// <param name="applEnum">The ApplEnum of the program</param>
        /// <param name="customerId">The customerId of the mission</param>
        public static bool ExecuteProgram(ApplEnum applEnum, Guid customerId)
        {
            // A customer that cannot be loaded ends the call with false before any message is
            // shown.
            Customer customer = App.BureauServerAPI.Customers.GetComplete(customerId);
            if (customer == null)
            {
                return false;
            }

            // Finds the customers whose personal or customer number matches this customer's spouse
            // number. The result may be null, which is replaced by an empty list further down.
            List<Customer> spouseCusts = App.BureauServerAPI.Customers.GetCustomerFromPersonalNoOrCustomerNo(
                customer.SpousePNo, string.Empty, false);

            List<Customer> customerStructureCusts = App.BureauServerAPI.Customers.GetCustomerStructureList(
                customer.MotherOrgNo, customer.OrgNo);

            // SkattLastYear has no selection entry of its own here and is looked up under Skatt.
            // The same mapping is used for the role lookup and the parameter file.
            List<RoleInfo> requiredRoleTypes = customer.ApplicationSelections.Applications[
                applEnum == ApplEnum.SkattLastYear ? ApplEnum.Skatt : applEnum].GetMissionRoles();
            // Responsible grants handling and Participant grants monitoring. Both only count when
            // the role belongs to the current program user.
            bool handlingPermission = requiredRoleTypes.Exists(
                ri => ri.ProgramUserId == App.CurrentSession.ProgramUser.ProgramUserId && 
                ri.RoleType == ProgramUser.RoleTypeEnum.Responsible);
            bool monitoringPermission = requiredRoleTypes.Exists(
                ri => ri.ProgramUserId == App.CurrentSession.ProgramUser.ProgramUserId && 
                ri.RoleType == ProgramUser.RoleTypeEnum.Participant);

            // Checks if the user is a participant
            if (!App.CurrentSession.Bureau.NoParticipantCheck)
            {
                Guid? roleId = null;                // Not used
                bool roleDefinedByOrganization = false;
                customer.ApplicationSelections.Applications[
                    applEnum == ApplEnum.SkattLastYear ? ApplEnum.Skatt : applEnum].GetRoleInfo(
                        App.CurrentSession.ProgramUser.ProgramUserId,
                        out roleId, out roleDefinedByOrganization);

                // The user is refused only when no organisation-defined role applies and neither
                // permission was found. Any one of the three is enough to continue.
                if (!roleDefinedByOrganization && !handlingPermission && !monitoringPermission)
                {
                    Message.Error("Du är inte behörig att starta programmet. Se behörighet under fliken Programval.");
                    return false;
                }
            }

            // This comes after the permission check, which does not use the spouse list, and
            // before every later use of Count.
            if (spouseCusts == null)
            {
                spouseCusts = new List<Customer>();
            }

            // Checks that GalbemexSkatt will work - tests for duplicate spouse references in different customers
            if (applEnum == ApplEnum.Skatt || applEnum == ApplEnum.SkattLastYear)
            {
                // When several customers match the spouse number, only those pointing back to this
                // customer are kept. For example, with three matches of which one lists this
                // customer as spouse, the list shrinks to that one customer. If none point back,
                // the list ends up empty and no spouse is written to the parameter file.
                if (spouseCusts.Count > 1)
                {
                    List<Customer> backrefCusts = customer.GetBackReferencingCustomers(spouseCusts);
                    if (backrefCusts.Count > 1)
                    {
                        Message.Error(string.Format("Kunderna {0} har personnumret för {1} angivet som make/maka/partners personnummer. " +
                      "Endast en av dessa kunder får ange detta personnummer för att Galbemex Skatt ska kunna startas.",
                      Customer.GetCustomerNumbers(backrefCusts),
                      customer.DisplayName));
                        return false;
                    }

                    // Replaces the ordinary Spouse customer list in the param file
                    // with the list of customers that point back to this customer
                    spouseCusts.Clear();
                    foreach (Customer c in backrefCusts)
                    {
                        spouseCusts.Add(c);
                    }
                }

                // Only runs when a spouse number is set. Any other customer, excluding this one,
                // that names the same spouse number blocks the start.
                if (!StringExtension.IsEmpty(customer.SpousePNo))
                {
                    // Checks for duplicate spouse references that could not be resolved because they
                    // lacked the reverse pointer. If any of these pointers exist, warns the user and
                    // does not start the program.
                    List<Customer> dupSpouseCusts = App.BureauServerAPI.Customers.GetCustomersWithSpouseReference(
                        customer.SpousePNo, customer.CustomerId, false);
                    if (dupSpouseCusts.Count > 0)
                    {
                        Message.Error(string.Format("Personnummer {0} har angetts som make/maka/partners personnummer även av " +
                          "kundnummer {1}. Endast en kund får ange detta personnummer för att Galbemex Skatt ska kunna startas.",
                          OrgNo.GetPersonalNoForDisplay(customer.SpousePNo),
                          Customer.GetCustomerNumbers(dupSpouseCusts)));
                        return false;
                    }
                }
            }

            // Checks if the program is installed on the computer
            PathSettings ps = new PathSettings();

            // Checked only after the customer data checks, so a data error is reported even when
            // the program is missing.
            if (!ps.IsApplicationInstalled(applEnum))
            {
                Message.Error("Programmet är inte installerat på datorn och kan därför inte startas.\r\n" +
                                "Installera programmet eller ange en sökväg under Arkiv – Byråunderhåll - Programinställningar.");
                return false;
            }

            // An empty or invalid number only triggers a warning. OK continues the start. Cancel
            // returns true without starting anything.
            if (customer.OrgNo.IsEmptyTrimEnd() || !OrgNo.IsValidOrgNo(customer.OrgNo))
            {
                if (Message.Query(
                    "Du har inte angivit ett korrekt organisations- eller personnummer för kunden. " +
                    "Detta kan medföra att filer som skapas av det startade programmet inte blir åtkomliga från Galbemex Byråstöd.",
                    MessageBoxButton.OKCancel, MessageBoxResult.OK) == MessageBoxResult.Cancel)
                {
                    return true;
                }
            }

            // Any exception below is logged and reported, and the method still returns true.
            try
            {
                //Start Handle the ExternalResponse
                ExternalAppControl.ExternalAppOperationStatus res = ExternalAppControl.StartProgram(applEnum, customer);

                // The installation and operation results are only acted on for Bravarel. For other
                // applications, only CommandResult is consulted.
                if (applEnum.Equals(ApplEnum.Bravarel) && !res.IsInstalled)
                {
                    Message.Error("Kan inte starta Galbemex Bravarel Ekonomi eftersom programmet inte är installerat.");
                    return false;
                }

                if (applEnum.Equals(ApplEnum.Bravarel) && !res.IsOperationOK)
                {
                    Trace.WriteRaw("Error in ExecuteProgram operation: ExecuteProgram: " + res.ErrorText);
                    return false;
                }

                // The parameter-file path runs only when the external control reports
                // NotImplemented. Any other command result skips it and returns true.
                if (res.CommandResult.Equals(ExternalAppControl.ExecuteCommandResultEnum.NotImplemented))
                {
                    //End Handle the ExternalResponse
                    //Start Hadle paramfile

                    string paramFileName = GetParamFileId();
                    // The same directory is used for the parameter file, as the argument to the
                    // program and as its working directory.
                    string paramFilesPath = App.CurrentSession.DataDirectoryInfo.GetApplicationDirectory(customer.CustomerNo, applEnum).AppendToResult(string.Empty, @"\");
                    bool missionCheckedOut, missionReadOnly;
                    Guid missionId = Guid.Empty;

                    // If the application has no registered mission id, the program is not started.
                    MissionEnum missionEnum = Mission.ApplEnumToMissionEnum(applEnum, false);
                    if (ServerBLL.MissionIdFromEnumDictionary.TryGetValue(missionEnum, out missionId))
                    {
                        // The first out value of GetCheckOutStatus is its customer read-only flag,
                        // and it lands in missionCheckedOut. That value is what the parameter file
                        // receives.
                        GetCheckOutStatus(App.BureauServerAPI, customer.CustomerId, missionId, out missionCheckedOut, out missionReadOnly);
                    }
                    else
                    {
                        Message.Error("Felaktigt uppdrag. Kan inte starta programmet.");
                        return false;
                    }

                    // A spouse is only passed when exactly one remains after the checks above,
                    // otherwise null. The file name @PARAM.INI is appended to the application
                    // directory.
                    if (!ParamFile.WriteParamFile(applEnum == ApplEnum.SkattLastYear ? ApplEnum.Skatt : applEnum,
                                                  paramFilesPath.AppendToResult("@PARAM.INI", @"\"),
                                                  paramFileName,
                                                  customer,
                                                  spouseCusts.Count == 1 ? spouseCusts[0] : null,
                                                  missionCheckedOut,
                                                  missionReadOnly,
                                                  customerStructureCusts))
                    {

                        Message.Error("Det gick inte att skriva parameterfilen till programmet. Kan inte starta programmet.");
                        return false;
                    }

                    // The program receives the parameter file id and the directory, in the form
                    // "-k <id> <path>".
                    Process.Start(new ProcessStartInfo()
                    {
                        FileName = ps.GetProgramPath(applEnum),
                        Arguments = string.Format("-k {0} {1}", paramFileName, paramFilesPath),
                        WorkingDirectory = paramFilesPath
                    });
                }
            }
            catch (Exception err)
            {
                // Logs with the customer id, number and application so the failed start can be
                // traced.
                Bureau.ExternalAppControl.ExternalAppControl.LogProblem("Kan inte starta programmet: ", err, string.Format("CustomerId: {0}", customerId), customer.CustomerNo, applEnum);
                Debug.ExceptionAlert(err);
                Trace.ExceptionWrite("ExecuteProgram failed", err);
            }

            return true;
        }

        /// <summary>
        /// Determines if a mission is checked out.
        /// </summary>
        public static void IsMissionCheckOut(ServerBLL serverBLL, Guid customerId, Guid missionId, out bool missionCheckedOut, out bool missionReadOnly)
        {
            // Both flags default to false, which is also the result when no check-out matches.
            missionCheckedOut = false;
            missionReadOnly = false;

            // On a server database, any check-out of the mission by anyone with CheckedOut set
            // marks it as checked out, and read-only is never set. Otherwise only the current
            // user's own record is consulted.
            if (serverBLL.SessionData.ServerDatabase)
            {
                // Checks if the mission is checked out
                foreach (CheckOut checkOut in serverBLL.CheckOuts.GetMissionCheckOuts(customerId, missionId))
                {
                    if (checkOut.CheckedOut)
                    {
                        missionCheckedOut = true;
                        break;
                    }
                }
            }
            else
            {
                // Checks if the mission is checked out to him
                CheckOut checkOut = serverBLL.CheckOuts.GetProgramUserMissionCheckOut(
                    customerId, 
                    serverBLL.SessionData.ProgramUser.ProgramUserId, 
                    missionId); ;
                // An existing record for the user counts as checked out even when its CheckedOut
                // flag is off. In that case the mission is also marked read-only.
                if (checkOut != null)
                {
                    missionCheckedOut = true;
                    if (!checkOut.CheckedOut)
                    {
                        missionReadOnly = true;
                    }
                }
            }
        }

        /// <summary>
        /// Determines if a mission is checked out.
        /// </summary>
        public static void GetCheckOutStatus(ServerBLL serverBLL, Guid customerId, Guid missionId, out bool customerReadOnly, out bool missionReadOnly)
        {
            // Read-only for the mission is false unless one of the branches below sets it.
            missionReadOnly = false;

            // Against a server database the customer as a whole is never read-only. The mission is
            // read-only as soon as any check-out of it has CheckedOut set.
            if (serverBLL.SessionData.ServerDatabase)
            {
                // Not check out for entire customer as for microbyrå
                customerReadOnly = false;

                // Checks if the mission is checked out
                foreach (CheckOut checkOut in serverBLL.CheckOuts.GetMissionCheckOuts(customerId, missionId))
                {
                    if (checkOut.CheckedOut)
                    {
                        missionReadOnly = true;
                        break;
                    }
                }
            }
            else
            {
                // Without a server database the customer is always reported read-only. The mission
                // is read-only unless the current user holds a check-out record with CheckedOut
                // set.
                customerReadOnly = true;
                // Check is the entire customer is not check out to him
                CheckOut checkOut = serverBLL.CheckOuts.GetProgramUserMissionCheckOut(
                    customerId,
                    serverBLL.SessionData.ProgramUser.ProgramUserId,
                    missionId);

                if (checkOut == null || !checkOut.CheckedOut)
                {
                    missionReadOnly = true;
                }
            }
        }

        /// <summary>
        /// Builds a numeric id as days since 1 January 1998 plus the current hour plus the current
        /// minute. For example, 2000 days after that date at 14:30 gives 2000 + 14 + 30 = 2044.
        /// </summary>
        private static string GetParamFileId()
        {
            DateTime dt98_01_01 = new DateTime(1998, 1, 1);
            DateTime dt1 = DateTime.Now;
            DateTime dt2 = DateTime.Now;
            DateTime dt3 = DateTime.Now;

            // The hour and minute are read again when the clock has moved between the first and
            // third reading.
            if (dt3 > dt1)
                dt2 = DateTime.Now;

            return ((dt3 - dt98_01_01).Days + dt2.Hour + dt2.Minute).ToString();
        }

        #endregion

    }
}
