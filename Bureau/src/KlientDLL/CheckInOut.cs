/*
 * Links one selected customer to the check-in/check-out callbacks of its CheckInOutWrapper base,
 * moving data between two server objects, App.BureauServerAPI and App.AltServerBLLObject. The
 * customer passed to the constructor is kept in SelectedCustomer and read by every instance
 * override. Session flags pick the direction of each copy: App.CurrentSession.ServerDatabase in
 * CopyCustomer, and BureauServerAPI.SessionData.ServerDatabase in CopyCheckPoints and InitBureau.
 * Copies replace rather than merge: destination notes or checkpoints are deleted before source
 * rows are inserted. CheckInCheckPoints always syncs AltServerBLLObject first and only then
 * deletes the local checkpoints. Access checks go by numeric mission codes (100 to 800), and
 * external programs are driven per application data entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Transactions;
using Bureau.ExternalAppControl;
using BureauServer;
using BureauServer.BusinessObjects;
using BureauServer.DAL;
using BureauServer.Selections;
using Alsavan.ManagedCheckInOut;
using Util.Transactions;
using WPFUtil.Message;

namespace Bureau.KlientDLL
{

    /// <summary>
    /// CheckInOut function declarations.
    /// </summary>
    public class CheckInOut: CheckInOutWrapper
    {
        /// <summary>
        /// Set once in the constructor and never replaced. IsPartOfMission, CopyCustomer,
        /// CopyCheckPoints and CheckInCheckPoints read its id, mission and application selections,
        /// persons and notes from it.
        /// </summary>
        private BureauServer.BusinessObjects.Customer SelectedCustomer { get; set; }

        /// <summary>
        /// If ServerDatabase, use App.BureauServerAPI, else use App.AltServerBLLObject.
        /// </summary>
        private static BureauServer.ServerBLL ServerServerBLL => App.BureauServerAPI.SessionData.ServerDatabase ? App.BureauServerAPI : App.AltServerBLLObject;

        /// <summary>
        /// Get spouse customer id from SpousePersonalNo.
        /// </summary>
        /// <param name="customer"></param>
        /// <returns></returns>
        private static Guid GetSpouseCustomerId(BureauServer.BusinessObjects.Customer customer)
        {
            // Static because it is evaluated in the base-constructor argument list, before the
            // instance exists. When ServerServerBLL yields null, Guid.Empty is passed to the base
            // as the spouse id instead of a lookup result.
            BureauServer.ServerBLL serverBLLObject = ServerServerBLL;
            return serverBLLObject == null ? Guid.Empty : serverBLLObject.Customers.GetSpouseCustomerIdFromSpousePersonalNo(customer.SpousePNo);
        }

        /// <summary>
        /// CheckInOut constructor
        /// </summary>
        /// <param name="customer"></param>
        public CheckInOut(BureauServer.BusinessObjects.Customer customer) : base(customer.CustomerId, customer.CustomerNo, customer.DisplayName, GetSpouseCustomerId(customer))
        {
            // The base already has the id, number, display name and spouse id. The full object is
            // kept here because the overrides need its selections, persons and
            // OriginalBusinessObject.
            SelectedCustomer = customer;
        }

        /// <summary>
        /// Get the path of the company used for admin integration.
        /// </summary>
        /// <returns></returns>
        public override string GetAdminIntegrationCompanyPath()
        {
            // Reads straight through the current session with no null check, so
            // App.CurrentSession.Bureau must already be set when this is called.
            return App.CurrentSession.Bureau.CompanyPathAdmin;
        }

        /// <summary>
        /// Is the current user part of a specified mission.
        /// </summary>
        /// <param name="mission"></param>
        /// <returns></returns>
        public override bool IsPartOfMission(int mission)
        {
            // Mission 0 is answered by the customer's general authorization check alone. The known
            // codes 100 to 800 each pick one mission and/or application. Any other code hits no
            // case, so hasMission keeps its initial false. For example, mission 900 returns false.
            Guid programUserId = App.CurrentSession.ProgramUser.ProgramUserId;

            if (mission == 0)
            {
                return this.SelectedCustomer.UserIsAuthorizedToWorkWithCustomer(programUserId);
            }

            #region Init Variables

            // These start false so that a skipped lookup denies access. isParticipant and
            // isAccessProtected only change when the customer has the mission, and hasMission only
            // changes through a grant or an out parameter.
            bool isParticipant = false;
            bool isAccessProtected = false;
            Guid? roleId;
            Guid? applicationRoleId = null;
            bool hasMission = false;

            #endregion

            // Cases 100, 200, 400, 500, 700 and 800 share one pattern. If the customer has that
            // mission, either the bureau's NoParticipantCheck grants access outright or the
            // mission's role info decides. If neither grants it, the listed applications are tried
            // in order. Cases 300 and 600 check only one application.
            switch (mission)
            {
                #region Accounting
                // Accounting. Its fallback order is Admin, Compact, Bravarel, then Firma, and the
                // first application that grants access ends the chain.
                case 100:
                    // Check mission participant
                    if (this.SelectedCustomer.MissionSelections.Accounting.HasMission)
                    {
                        // With NoParticipantCheck set, any user is treated as access-protected for
                        // a customer that has the mission, and no per-user role lookup runs.
                        if (App.CurrentSession.Bureau.NoParticipantCheck)
                        {
                            isAccessProtected = true;
                        }
                        else
                        {
                            this.SelectedCustomer.MissionSelections.Accounting.GetRoleInfo(programUserId, out roleId, out isParticipant, out isAccessProtected);
                        }
                    }

                    // Either flag is enough. Access protection reported by GetRoleInfo grants the
                    // mission even when the user is not a participant.
                    if (isParticipant || isAccessProtected)
                    {
                        hasMission = true;
                    }
                    else
                    {
                        // Check advanced access
                        if (this.SelectedCustomer.ApplicationSelections.Applications.Admin.UsesApplication)
                        {
                            // hasMission is written by the out parameter. Each later application
                            // runs only while it is still false, so a granted result is never
                            // overwritten with false by a later lookup.
                            this.SelectedCustomer.ApplicationSelections.Applications.Admin.GetRoleInfo(programUserId, out applicationRoleId, out hasMission);
                        }

                        if ((!hasMission) && this.SelectedCustomer.ApplicationSelections.Applications.Compact.UsesApplication)
                        {
                            this.SelectedCustomer.ApplicationSelections.Applications.Compact.GetRoleInfo(programUserId, out applicationRoleId, out hasMission);
                        }

                        if ((!hasMission) && this.SelectedCustomer.ApplicationSelections.Applications.Bravarel.UsesApplication)
                        {
                            this.SelectedCustomer.ApplicationSelections.Applications.Bravarel.GetRoleInfo(programUserId, out applicationRoleId, out hasMission);
                        }

                        if ((!hasMission) && this.SelectedCustomer.ApplicationSelections.Applications.Firma.UsesApplication)
                        {
                            this.SelectedCustomer.ApplicationSelections.Applications.Firma.GetRoleInfo(programUserId, out applicationRoleId, out hasMission);
                        }
                    }

                    break;
                #endregion Accounting

                #region Salaries
                // Salaries. The fallback applications are LonSpecial, then Lon600.
                case 200:
                    // Check mission participant
                    if (this.SelectedCustomer.MissionSelections.Salaries.HasMission)
                    {
                        if (App.CurrentSession.Bureau.NoParticipantCheck)
                        {
                            isAccessProtected = true;
                        }
                        else
                        {
                            this.SelectedCustomer.MissionSelections.Salaries.GetRoleInfo(programUserId, out roleId, out isParticipant, out isAccessProtected);
                        }
                    }

                    if (isParticipant || isAccessProtected)
                    {
                        hasMission = true;
                    }
                    else
                    {
                        // Check advanced access
                        if (this.SelectedCustomer.ApplicationSelections.Applications.LonSpecial.UsesApplication)
                        {
                            this.SelectedCustomer.ApplicationSelections.Applications.LonSpecial.GetRoleInfo(programUserId, out applicationRoleId, out hasMission);
                        }

                        if ((!hasMission) && this.SelectedCustomer.ApplicationSelections.Applications.Lon600.UsesApplication)
                        {
                            this.SelectedCustomer.ApplicationSelections.Applications.Lon600.GetRoleInfo(programUserId, out applicationRoleId, out hasMission);
                        }
                    }

                    break;
                #endregion Salaries

                #region Assets
                // Assets has no mission selection to check. If the customer does not use the
                // Anlaggning application, the result is false whatever the user's roles.
                case 300:
                    if (this.SelectedCustomer.ApplicationSelections.Applications.Anlaggning.UsesApplication)
                    {
                        if (App.CurrentSession.Bureau.NoParticipantCheck)
                        {
                            // With NoParticipantCheck set, use of the application alone grants
                            // access.
                            hasMission = true;
                        }
                        else
                        {
                            this.SelectedCustomer.ApplicationSelections.Applications.Anlaggning.GetRoleInfo(programUserId, out applicationRoleId, out hasMission);
                        }
                    }

                    break;
                #endregion Assets

                #region AnnualAccounting
                // Annual accounting. Its only fallback application is Bokslut.
                case 400:
                    // Check mission participant
                    if (this.SelectedCustomer.MissionSelections.AnnualAccounting.HasMission)
                    {
                        if (App.CurrentSession.Bureau.NoParticipantCheck)
                        {
                            isAccessProtected = true;
                        }
                        else
                        {
                            this.SelectedCustomer.MissionSelections.AnnualAccounting.GetRoleInfo(programUserId, out roleId, out isParticipant, out isAccessProtected);
                        }
                    }

                    if (isParticipant || isAccessProtected)
                    {
                        hasMission = true;
                    }
                    else
                    {
                        // Check advanced access
                        if (this.SelectedCustomer.ApplicationSelections.Applications.Bokslut.UsesApplication)
                        {
                            this.SelectedCustomer.ApplicationSelections.Applications.Bokslut.GetRoleInfo(programUserId, out applicationRoleId, out hasMission);
                        }
                    }

                    break;
                #endregion AnnualAccounting

                #region CorpGroupAccounting
                // Corporate group accounting. Its only fallback application is Koncern.
                case 500: // KONCERN
                    // Check mission participant
                    if (this.SelectedCustomer.MissionSelections.CorpGroupAccounting.HasMission)
                    {
                        if (App.CurrentSession.Bureau.NoParticipantCheck)
                        {
                            isAccessProtected = true;
                        }
                        else
                        {
                            this.SelectedCustomer.MissionSelections.CorpGroupAccounting.GetRoleInfo(programUserId, out roleId, out isParticipant, out isAccessProtected);
                        }
                    }

                    if (isParticipant || isAccessProtected)
                    {
                        hasMission = true;
                    }
                    else
                    {
                        // Check advanced access
                        if (this.SelectedCustomer.ApplicationSelections.Applications.Koncern.UsesApplication)
                        {
                            this.SelectedCustomer.ApplicationSelections.Applications.Koncern.GetRoleInfo(programUserId, out applicationRoleId, out hasMission);
                        }
                    }

                    break;
                #endregion CorpGroupAccounting

                #region Analysis
                // Analysis follows the same application-only pattern as case 300, using Analys.
                case 600:
                    if (this.SelectedCustomer.ApplicationSelections.Applications.Analys.UsesApplication)
                    {
                        if (App.CurrentSession.Bureau.NoParticipantCheck)
                        {
                            hasMission = true;
                        }
                        else
                        {
                            this.SelectedCustomer.ApplicationSelections.Applications.Analys.GetRoleInfo(programUserId, out applicationRoleId, out hasMission);
                        }
                    }

                    break;
                #endregion Analysis

                #region Auditing
                // Auditing. Its only fallback application is Revision.
                case 700:
                    // Check mission participant
                    if (this.SelectedCustomer.MissionSelections.Auditing.HasMission)
                    {
                        if (App.CurrentSession.Bureau.NoParticipantCheck)
                        {
                            isAccessProtected = true;
                        }
                        else
                        {
                            this.SelectedCustomer.MissionSelections.Auditing.GetRoleInfo(programUserId, out roleId, out isParticipant, out isAccessProtected);
                        }
                    }

                    if (isParticipant || isAccessProtected)
                    {
                        hasMission = true;
                    }
                    else
                    {
                        // Check advanced access
                        if (this.SelectedCustomer.ApplicationSelections.Applications.Revision.UsesApplication)
                        {
                            this.SelectedCustomer.ApplicationSelections.Applications.Revision.GetRoleInfo(programUserId, out applicationRoleId, out hasMission);
                        }
                    }

                    break;
                #endregion Auditing

                #region IncomeTaxes
                // Income taxes. Its only fallback application is Skatt.
                case 800:
                    // Check mission participant
                    if (this.SelectedCustomer.MissionSelections.IncomeTaxes.HasMission)
                    {
                        if (App.CurrentSession.Bureau.NoParticipantCheck)
                        {
                            isAccessProtected = true;
                        }
                        else
                        {
                            this.SelectedCustomer.MissionSelections.IncomeTaxes.GetRoleInfo(programUserId, out roleId, out isParticipant, out isAccessProtected);
                        }
                    }

                    if (isParticipant || isAccessProtected)
                    {
                        hasMission = true;
                    }
                    else
                    {
                        // Check advanced access
                        if (this.SelectedCustomer.ApplicationSelections.Applications.Skatt.UsesApplication)
                        {
                            this.SelectedCustomer.ApplicationSelections.Applications.Skatt.GetRoleInfo(programUserId, out applicationRoleId, out hasMission);
                        }
                    }

                    break;
                    #endregion IncomeTaxes
            }

            // false when the code is unknown, when the customer lacks both the mission and every
            // related application, or when no lookup granted the user a role.
            return hasMission;
        }

        /// <summary>
        /// Copy notes between Core and Bureau databases.
        /// </summary>
        /// <returns></returns>
        private OpStatus CopyNotes(ServerBLL srcServerBLLObject, ServerBLL destServerBLLObject, Guid customerId)
        {
            OpStatus opStatus = new OpStatus();

            #region Delete Destination Notes

            CustomerNotesSelection customerNotesSelection = new CustomerNotesSelection
            {
                UseSelection = false
            };
            // All of the customer's notes in the destination are removed first, so the result
            // mirrors the source instead of adding duplicates. The first failed delete stops the
            // loop.
            List<BureauServer.BusinessObjects.Note> destNotes = destServerBLLObject.Notes.GetListByCustomer(customerId, customerNotesSelection);
            foreach (BureauServer.BusinessObjects.Note destNote in destNotes)
            {
                opStatus = destServerBLLObject.Notes.Delete(destNote.NoteId);
                if (!opStatus.IsOK)
                {
                    break;
                }
            }

            #endregion Delete Destination Notes

            #region Copy Source Notes

            Guid noteId = Guid.Empty;

            // Source notes are inserted only if every delete succeeded. Otherwise the failed
            // delete status is returned.
            if (opStatus.IsOK)
            {
                List<BureauServer.BusinessObjects.Note> notes = srcServerBLLObject.Notes.GetListByCustomer(customerId, customerNotesSelection);
                foreach (BureauServer.BusinessObjects.Note note in notes)
                {
                    // Each source note is inserted into the destination in list order. The first
                    // failure stops the copy and becomes the return value. In CopyCustomer these
                    // calls run inside its TransactionScope, so a failure there leads to no
                    // Complete call.
                    opStatus = destServerBLLObject.Notes.Insert(note, out noteId);
                    if (!opStatus.IsOK)
                    {
                        break;
                    }
                }
            }

            #endregion Copy Source Notes

            return opStatus;
        }

        /// <summary>
        /// Copy customer to or from the central database.
        /// </summary>
        /// <param name="op"></param>
        /// <param name="deleteSrc"></param>
        /// <returns></returns>
        public override bool CopyCustomer(eCopyOp op, bool deleteSrc)
        {
            // Starting with an Unknown error means false is returned for an op outside both
            // branches. It is also returned when deleteSrc is set but App.CurrentMuc is not a
            // CustomerMuc.
            OpStatus opStatus = new OpStatus(OpStatus.eErrorCode.Unknown, string.Empty);
            
            // Both "to central" ops behave the same here; the check-out variant adds nothing in
            // this method.
            if (op == eCopyOp.CopyToCentral || op == eCopyOp.CopyToCentralWithCheckOut)
            {
                // The customer and person user-field definition handlers are reset on
                // App.AltServerBLLObject's session when the current session is on the server
                // database. Otherwise they are reset on App.BureauServerAPI's session.
                if (App.CurrentSession.ServerDatabase)
                {
                    App.AltServerBLLObject.SessionData.ResetCustomerUserFieldDefinitionHandler();
                    App.AltServerBLLObject.SessionData.ResetPersonUserFieldDefinitionHandler();
                }
                else
                {
                    App.BureauServerAPI.SessionData.ResetCustomerUserFieldDefinitionHandler();
                    App.BureauServerAPI.SessionData.ResetPersonUserFieldDefinitionHandler();
                }
                // The customer is looked up by the same id in App.AltServerBLLObject. A null
                // result selects the insert path below.
                BureauServer.BusinessObjects.BusinessObject centralCustomer = App.AltServerBLLObject.Customers.GetComplete(this.SelectedCustomer.CustomerId);
                CommonParams commonParams;
                // The connection chosen here belongs to the side the following branch writes to.
                // AltServerBLLObject is used for the insert and the server-database update, and
                // BureauServerAPI for the reverse update. That way the transaction covers those
                // writes.
                if ((centralCustomer == null) || App.CurrentSession.ServerDatabase)
                {
                    commonParams = new CommonParams(App.AltServerBLLObject.Customers);
                }
                else
                {
                    commonParams = new CommonParams(App.BureauServerAPI.Customers);
                }
                using (TransactionScope transactionScope = TransactionUtil.CreateSQLTransaction(commonParams.SqlConnection))
                {
                    // There are three cases. The customer is missing in AltServerBLLObject and is
                    // inserted there. It exists and the current session is on the server database,
                    // so AltServerBLLObject is updated from SelectedCustomer. Or it exists
                    // otherwise, and BureauServerAPI is updated from the AltServerBLLObject copy.
                    if (centralCustomer == null)
                    {
                        // Tax ids are cleared on the outgoing persons before they are written, so
                        // the copy carries none of them.
                        this.ResetCustomerTaxId(this.SelectedCustomer);
                        Guid dummyCustomerId = Guid.Empty;
                        // The out id is not read; later steps keep using
                        // SelectedCustomer.CustomerId, so notes are attached by that id.
                        opStatus = App.AltServerBLLObject.Customers.Insert(this.SelectedCustomer, out dummyCustomerId);
                        if (opStatus.IsOK)
                        {
                            // A customer with a null person list is inserted without persons, and
                            // the status from the customer insert carries on to the notes copy.
                            if (this.SelectedCustomer.CustomerPersons != null)
                            {
                                opStatus = App.AltServerBLLObject.CustomerPersons.InsertCustomerPersons(commonParams, this.SelectedCustomer.CustomerPersons);
                            }

                            if (opStatus.IsOK)
                            {
                                // Notes go from App.BureauServerAPI to App.AltServerBLLObject,
                                // matching the insert direction.
                                opStatus = this.CopyNotes(App.BureauServerAPI, App.AltServerBLLObject, this.SelectedCustomer.CustomerId);
                            }
                        }
                    }
                    else if (App.CurrentSession.ServerDatabase)
                    {
                        BureauServer.BusinessObjects.BusinessObject origBusinessObject = this.SelectedCustomer.OriginalBusinessObject;
                        this.SelectedCustomer.OriginalBusinessObject = centralCustomer;
                        this.ResetCustomerTaxId(this.SelectedCustomer);
                        opStatus = App.AltServerBLLObject.Customers.Update(this.SelectedCustomer);
                        if (opStatus.IsOK && (this.SelectedCustomer.CustomerPersons != null))
                        {
                            // The old person list comes from the AltServerBLLObject copy, and the
                            // new list from SelectedCustomer.
                            opStatus = App.AltServerBLLObject.CustomerPersons.UpdateCustomerPersons(commonParams, ((BureauServer.BusinessObjects.Customer)centralCustomer).CustomerPersons, this.SelectedCustomer.CustomerPersons);
                        }
                        this.SelectedCustomer.OriginalBusinessObject = origBusinessObject;

                        if (opStatus.IsOK)
                        {
                            // Notes again go from App.BureauServerAPI to App.AltServerBLLObject,
                            // and they are copied only after the customer and persons updated.
                            opStatus = this.CopyNotes(App.BureauServerAPI, App.AltServerBLLObject, this.SelectedCustomer.CustomerId);
                        }
                    }
                    else
                    {
                        // Here the direction is reversed. The AltServerBLLObject copy is written
                        // into App.BureauServerAPI, with SelectedCustomer serving as its original
                        // object.
                        centralCustomer.OriginalBusinessObject = this.SelectedCustomer;
                        this.ResetCustomerTaxId(centralCustomer as BureauServer.BusinessObjects.Customer);
                        opStatus = App.BureauServerAPI.Customers.Update(centralCustomer as BureauServer.BusinessObjects.Customer);
                        if (opStatus.IsOK)
                        {
                            if (this.SelectedCustomer.CustomerPersons != null)
                            {
                                opStatus = App.BureauServerAPI.CustomerPersons.UpdateCustomerPersons(commonParams, ((BureauServer.BusinessObjects.Customer)centralCustomer.OriginalBusinessObject).CustomerPersons, ((BureauServer.BusinessObjects.Customer)centralCustomer).CustomerPersons);
                            }

                            if (opStatus.IsOK)
                            {
                                // Notes flow from App.AltServerBLLObject to App.BureauServerAPI,
                                // the opposite of the other two branches.
                                opStatus = this.CopyNotes(App.AltServerBLLObject, App.BureauServerAPI, this.SelectedCustomer.CustomerId);
                            }
                        }
                    }

                    // Commit happens only when every step in the chosen branch reported OK.
                    if (opStatus.IsOK && transactionScope != null)
                    {
                        // Everything is OK, commit the transaction
                        transactionScope.Complete();
                    }
                }
            }
            else if (op == eCopyOp.CopyFromCentral || op == eCopyOp.CopyFromCentralWithCheckOut)
            {
                // Copying from central writes nothing in this method. The only action is the
                // optional deletion of the customer through the current customer view object.
                if (deleteSrc)
                {
                    // The 'as' cast yields null for any other type of App.CurrentMuc. The status
                    // then stays Unknown and false is returned.
                    CustomerMuc customerMuc = App.CurrentMuc as CustomerMuc;
                    if (customerMuc != null)
                    {
                        // No confirmation is asked for, and the delete's status becomes the return
                        // value.
                        opStatus = customerMuc.DeleteCustomerNoQuestionAsked(this.SelectedCustomer.CustomerId);
                    }
                }
                else
                {
                    // Without deleteSrc, the result depends only on this freshly built status.
                    opStatus = new OpStatus();
                }
            }
            // The caller receives only the boolean. Error codes and texts in opStatus are not
            // passed on from here.
            return opStatus.IsOK;
        }

        /// <summary>
        /// Ask an external program to do checkin/checkout.
        /// </summary>
        /// <param name="customerNo"></param>
        /// <param name="op"></param>
        /// <returns></returns>
        public override bool BravarelCheckInOut(string customerNo, int op)
        {
            // Stays null unless at least one application data entry has ApplicationData and is
            // processed.
            ExternalAppControl.ExternalAppControl.ExternalAppOperationStatus status = null;
            // The number is looked up only through App.BureauServerAPI, and exactly one match is
            // required. A null list, zero matches or two or more matches all show an error naming
            // the number and return false.
            List<BureauServer.BusinessObjects.Customer> customerList = App.BureauServerAPI.Customers.GetCustomerFromCustomerNo(customerNo, false);
            if (customerList == null || customerList.Count > 1 || customerList.Count == 0)
            {
                Message.Error(string.Format("Kundnummret {0} är felaktigt.", customerNo));
                return false;
            }

            // Each application data entry of the single matching customer is processed in order.
            // Entries without ApplicationData are skipped.
            foreach (var customerApplicationData in App.BureauServerAPI.CustomerApplicationsData.GetCustomerApplicationDataList(customerList[0]))
            {
                if (customerApplicationData.ApplicationData != null)
                {
                    // The external program is asked to perform op for this entry. A NotImplemented
                    // result counts as acceptable, so programs without check-in/out support do not
                    // block the rest.
                    status = ExternalAppControl.ExternalAppControl.CheckInOut(customerApplicationData, op);
                    if (!status.IsOperationOK && status.CommandResult != ExternalAppControl.ExternalAppControl.ExecuteCommandResultEnum.NotImplemented)
                    {
                        // The first real failure shows its error text and stops at once. Entries
                        // after it are not processed.
                        Message.Error(status.ErrorText);
                        return false;
                    }
                }
            }

            // True is also returned when the customer has no entries with ApplicationData, since
            // nothing was attempted.
            return true;
        }

        /// <summary>
        /// Clears CustomerTaxId on each person of the given customer. PrepareForUpdate is called on
        /// each person before its field changes. CopyCustomer calls this right before every
        /// customer insert or update.
        /// </summary>
        private void ResetCustomerTaxId(BureauServer.BusinessObjects.Customer customer)
        {
            // Reset tax ids to get a new ones if file is checked in to a different Salary program.
            // A customer without a person list has no tax ids to reset.
            if (customer.CustomerPersons == null)
            {
                return;
            }
            foreach (CustomerPerson customerPerson in customer.CustomerPersons)
            {
                Person person = customerPerson;
                person.PrepareForUpdate();
                person.CustomerTaxId = null;
            }
        }

        /// <summary>
        /// Copy check points to or from from the central database.
        /// </summary>
        /// <returns></returns>
        public override bool CopyCheckPoints(int missionCode)
        {
            // The direction follows App.BureauServerAPI.SessionData.ServerDatabase. When set,
            // checkpoints go from BureauServerAPI to AltServerBLLObject. Otherwise they go the
            // other way.
            ServerBLL.CheckPointDataManager srcCheckPointManager = null;
            ServerBLL.CheckPointDataManager destCheckPointManager = null;
            if (App.BureauServerAPI.SessionData.ServerDatabase)
            {
                srcCheckPointManager = App.BureauServerAPI.CheckPoints;
                destCheckPointManager = App.AltServerBLLObject.CheckPoints;
            }
            else
            {
                srcCheckPointManager = App.AltServerBLLObject.CheckPoints;
                destCheckPointManager = App.BureauServerAPI.CheckPoints;
            }
            OpStatus opStatus = new OpStatus();
            Guid dummyCheckPointId = Guid.Empty;
            Guid missionId;
            // A nonzero code is parsed through its number string, so 400 becomes the MissionEnum
            // value 400 and is looked up in MissionIdFromEnumDictionary. Code 0 means no
            // particular mission.
            if (missionCode != 0)
            {
                ServerBLL.MissionIdFromEnumDictionary.TryGetValue((BureauServer.BusinessObjects.MissionEnum)Enum.Parse(typeof(BureauServer.BusinessObjects.MissionEnum), missionCode.ToString()), out missionId);
            }
            else
            {
                missionId = Guid.Empty;
            }
            // Both sides are read for the same customer and missionId, so source and destination
            // are filtered alike.
            List<BureauServer.BusinessObjects.CheckPoint> checkPoints = srcCheckPointManager.GetCustomerCheckPoints(this.SelectedCustomer.CustomerId, missionId);
            List<BureauServer.BusinessObjects.CheckPoint> destCheckPoints = destCheckPointManager.GetCustomerCheckPoints(this.SelectedCustomer.CustomerId, missionId);
            List<BureauServer.BusinessObjects.CheckPoint> checkPointsWithMissionActivityId = null;
            List<BureauServer.BusinessObjects.CheckPoint> destCheckPointsWithMissionActivityId = null;
            List<Guid> missionActivityIds;
            // The activity set comes from App.BureauServerAPI in both directions. With an empty
            // missionId, GetList(null) is asked for activities regardless of mission. Otherwise
            // only that mission's activities are returned.
            if (missionId.Equals(Guid.Empty))
            {
                missionActivityIds = App.BureauServerAPI.Activities.GetList(null).Select(a => a.ActivityId).ToList();
            }
            else
            {
                missionActivityIds = App.BureauServerAPI.Activities.GetList(missionId).Select(a => a.ActivityId).ToList();
            }
            // Only checkpoints whose activity is in the set are copied or deleted.
            // ActivityId.Value throws if a checkpoint has no activity, so every checkpoint read
            // here must carry one.
            checkPointsWithMissionActivityId = checkPoints.Where(cp => missionActivityIds.Contains(cp.ActivityId.Value)).ToList();
            destCheckPointsWithMissionActivityId = destCheckPoints.Where(cp => missionActivityIds.Contains(cp.ActivityId.Value)).ToList();

            if ((destCheckPointsWithMissionActivityId != null) && (checkPointsWithMissionActivityId != null))
            {
                // All matching destination checkpoints are deleted before the source ones are
                // inserted. The first failure stops that loop, and then nothing is inserted, so the
                // failed status is returned.
                foreach (BureauServer.BusinessObjects.CheckPoint destCheckPoint in destCheckPointsWithMissionActivityId)
                {
                    opStatus = destCheckPointManager.Delete(destCheckPoint);
                    if (!opStatus.IsOK)
                    {
                        break;
                    }
                }

                if (opStatus.IsOK)
                {
                    foreach (BureauServer.BusinessObjects.CheckPoint checkPoint in checkPointsWithMissionActivityId)
                    {
                        opStatus = destCheckPointManager.Insert(checkPoint, out dummyCheckPointId);
                        if (!opStatus.IsOK)
                        {
                            break;
                        }
                    }
                }
            }
            return opStatus.IsOK;
        }


        /// <summary>
        /// CheckIn or CheckOut checkpoints. Compares custRecords until op failes. Inserts or deletes checkpoints to sync custData with customer to resolve the same way two instances of admin are shown. Inserts can only happen from custData, they clear up when copied to Central.
        /// </summary>
        /// <param name="op"></param>
        /// <param name="missionCode"></param>
        /// <returns></returns>
        public override bool CheckInCheckPoints(eCopyOp op, int missionCode)
        {
            Guid dummyCheckPointId = Guid.Empty;
            // Unlike CopyCheckPoints, code 0 gets no special handling here. The number is parsed
            // to MissionEnum and looked up directly to filter both reads below.
            ServerBLL.MissionIdFromEnumDictionary.TryGetValue((BureauServer.BusinessObjects.MissionEnum)Enum.Parse(typeof(BureauServer.BusinessObjects.MissionEnum), missionCode.ToString()), out Guid missionId);
            // The direction is fixed. The local checkpoints come from App.BureauServerAPI and the
            // central ones from App.AltServerBLLObject, whatever the session flags are.
            List<BureauServer.BusinessObjects.CheckPoint> custCheckPoints = App.BureauServerAPI.CheckPoints.GetCustomerCheckPoints(this.SelectedCustomer.CustomerId, missionId);
            List<BureauServer.BusinessObjects.CheckPoint> centralCheckPoints = App.AltServerBLLObject.CheckPoints.GetCustomerCheckPoints(this.SelectedCustomer.CustomerId, missionId);
            List<BureauServer.BusinessObjects.CheckPoint> checkPointsWithMissionActivityId = null;
            List<BureauServer.BusinessObjects.CheckPoint> destCheckPointsWithMissionActivityId = null;

            if (missionCode == 400)
            {
                // Get checkpoints for Årsbokslut, checkpoints
                checkPointsWithMissionActivityId = custCheckPoints
                    .Where(
                        cp => cp.ActivityId == Activity.AnnualAccountingStarted ||
                              cp.ActivityId == Activity.AnnualAccountingFinished ||
                              cp.ActivityId == Activity.AnnualAccountingToCustomer ||
                              cp.ActivityId == Activity.AnnualAccountingSigned ||
                              cp.ActivityId == Activity.AnnualAccountingSubmitted ||
                              cp.ActivityId == Activity.AnnualAccountingConfirmed ||
                              cp.ActivityId == Activity.AnnualAccountingDueDate
                    )
                    .OrderBy(cp => cp.ActivityId)
                    .ThenBy(cp => cp.Period)
                    .ToList()
                    ;

                // The central list uses the same activity filter and order as the local list
                // above.
                destCheckPointsWithMissionActivityId = centralCheckPoints
                    .Where(
                        cp => cp.ActivityId == Activity.AnnualAccountingStarted ||
                              cp.ActivityId == Activity.AnnualAccountingFinished ||
                              cp.ActivityId == Activity.AnnualAccountingToCustomer ||
                              cp.ActivityId == Activity.AnnualAccountingSigned ||
                              cp.ActivityId == Activity.AnnualAccountingSubmitted ||
                              cp.ActivityId == Activity.AnnualAccountingConfirmed ||
                              cp.ActivityId == Activity.AnnualAccountingDueDate
                    )
                    .OrderBy(cp => cp.ActivityId)
                    .ThenBy(cp => cp.Period)
                    .ToList()
                    ;
            }
            else if (missionCode == 500)
            {
                // Get checkpoints for Koncernredovisning, checkpoints
                checkPointsWithMissionActivityId = custCheckPoints
                    .Where(
                        cp => cp.ActivityId == Activity.CorpGroupAccountingStarted ||
                              cp.ActivityId == Activity.CorpGroupAccountingFinished ||
                              cp.ActivityId == Activity.CorpGroupAccountingToCustomer ||
                              cp.ActivityId == Activity.CorpGroupAccountingSigned ||
                              cp.ActivityId == Activity.CorpGroupAccountingSubmitted ||
                              cp.ActivityId == Activity.CorpGroupAccountingConfirmed ||
                              cp.ActivityId == Activity.CorpGroupAccountingDueDate
                    )
                    .OrderBy(cp => cp.ActivityId)
                    .ThenBy(cp => cp.Period)
                    .ToList()
                    ;

                // The central list uses the same filter and order.
                destCheckPointsWithMissionActivityId = centralCheckPoints
                    .Where(
                        cp => cp.ActivityId == Activity.CorpGroupAccountingStarted ||
                              cp.ActivityId == Activity.CorpGroupAccountingFinished ||
                              cp.ActivityId == Activity.CorpGroupAccountingToCustomer ||
                              cp.ActivityId == Activity.CorpGroupAccountingSigned ||
                              cp.ActivityId == Activity.CorpGroupAccountingSubmitted ||
                              cp.ActivityId == Activity.CorpGroupAccountingConfirmed ||
                              cp.ActivityId == Activity.CorpGroupAccountingDueDate
                    )
                    .OrderBy(cp => cp.ActivityId)
                    .ThenBy(cp => cp.Period)
                    .ToList()
                    ;
            }
            else if (missionCode == 800)
            {
                // Get checkpoints for IncomeTaxes, checkpoints
                checkPointsWithMissionActivityId = custCheckPoints
                    .Where(
                        cp => cp.ActivityId == Activity.IncomeTaxesStarted ||
                              cp.ActivityId == Activity.IncomeTaxesFinished ||
                              cp.ActivityId == Activity.IncomeTaxesToCustomer ||
                              cp.ActivityId == Activity.IncomeTaxesSigned ||
                              cp.ActivityId == Activity.IncomeTaxesReadyToExport ||
                              cp.ActivityId == Activity.IncomeTaxesExported ||
                              cp.ActivityId == Activity.IncomeTaxesSubmitted ||
                              cp.ActivityId == Activity.IncomeTaxesConfirmed ||
                              cp.ActivityId == Activity.IncomeTaxesDueDate
                    )
                    .OrderBy(cp => cp.ActivityId)
                    .ThenBy(cp => cp.Period)
                    .ToList()
                    ;

                // The central list uses the same filter and order.
                destCheckPointsWithMissionActivityId = centralCheckPoints
                    .Where(
                        cp => cp.ActivityId == Activity.IncomeTaxesStarted ||
                              cp.ActivityId == Activity.IncomeTaxesFinished ||
                              cp.ActivityId == Activity.IncomeTaxesToCustomer ||
                              cp.ActivityId == Activity.IncomeTaxesSigned ||
                              cp.ActivityId == Activity.IncomeTaxesReadyToExport ||
                              cp.ActivityId == Activity.IncomeTaxesExported ||
                              cp.ActivityId == Activity.IncomeTaxesSubmitted ||
                              cp.ActivityId == Activity.IncomeTaxesConfirmed ||
                              cp.ActivityId == Activity.IncomeTaxesDueDate
                    )
                    .OrderBy(cp => cp.ActivityId)
                    .ThenBy(cp => cp.Period)
                    .ToList()
                    ;
            }

            if ((destCheckPointsWithMissionActivityId != null) && (checkPointsWithMissionActivityId != null))
            {
                OpStatus opStatus = new OpStatus();
                if (op == eCopyOp.CopyFromCentralWithCheckOut)
                {
                    // Loop throug both lists comparing each entry
                    // Insert and Delete is done on centralSql to presserve checkpoints at an earlier state in custData
                    int indexChk = 0;   // Check points from custData
                    int indexDest = 0;  // Check points from central
                    // This is a two-pointer merge over lists sorted by (ActivityId, Period). Each
                    // pass advances at least one index or breaks, so the loop ends. Example: local
                    // [A/1, B/1] and central [A/1, A/2]. A/1 matches and advances both. B/1
                    // against A/2 deletes A/2. Then B/1 is inserted, leaving central equal to
                    // local. A failed status ends the loop.
                    while (opStatus.IsOK)
                    {
                        BureauServer.BusinessObjects.CheckPoint myChk = null;
                        BureauServer.BusinessObjects.CheckPoint destChk = null;
                        if (indexChk < checkPointsWithMissionActivityId.Count)
                        {
                            myChk = checkPointsWithMissionActivityId[indexChk];
                        }
                        if (indexDest < destCheckPointsWithMissionActivityId.Count)
                        {
                            destChk = destCheckPointsWithMissionActivityId[indexDest];
                        }

                        if (myChk != null && destChk != null)
                        {
                            // Guid.CompareTo gives the same order as the OrderBy above. A smaller
                            // local key means that checkpoint is missing in central, so it is
                            // inserted.
                            if (myChk.ActivityId.Value.CompareTo(destChk.ActivityId.Value) < 0)
                            {
                                opStatus = App.AltServerBLLObject.CheckPoints.Insert(myChk, out dummyCheckPointId);
                                indexChk++;
                            }
                            else if (myChk.ActivityId.Value.CompareTo(destChk.ActivityId.Value) > 0)
                            {
                                // A smaller central key has no local counterpart, so that central
                                // checkpoint is deleted.
                                opStatus = App.AltServerBLLObject.CheckPoints.Delete(destChk);
                                indexDest++;
                            }
                            else
                            {
                                // The activity is the same, so Period breaks the tie with the same
                                // insert or delete rule.
                                if (myChk.Period < destChk.Period)
                                {
                                    opStatus = App.AltServerBLLObject.CheckPoints.Insert(myChk, out dummyCheckPointId);
                                    indexChk++;
                                }
                                else if (myChk.Period > destChk.Period)
                                {
                                    opStatus = App.AltServerBLLObject.CheckPoints.Delete(destChk);
                                    indexDest++;
                                }
                                else
                                {
                                    // For the same activity and period, the central row is
                                    // replaced only if any listed field differs. Signature counts
                                    // as equal when both are null or myChk's Equals holds. A null
                                    // local signature against a non-null central one counts as a
                                    // difference.
                                    if ((myChk.Active != destChk.Active)
                                        || (myChk.CheckPointId != destChk.CheckPointId)
                                        || (myChk.InfoDate != destChk.InfoDate)
                                        || (myChk.InfoText != destChk.InfoText)
                                        || (myChk.NoteId != destChk.NoteId)
                                        || (myChk.NoteText != destChk.NoteText)
                                        || (myChk.ProgramUserId != destChk.ProgramUserId)
                                        || ((((myChk.Signature == null) && (destChk.Signature == null)) || ((myChk.Signature != null) && (myChk.Signature.Equals(destChk.Signature)))) == false)
                                        || (myChk.SignedDate != destChk.SignedDate)
                                        )
                                    {
                                        // The replacement deletes the central row first and
                                        // inserts the local one only if the delete succeeded.
                                        opStatus = App.AltServerBLLObject.CheckPoints.Delete(destChk);
                                        if (opStatus.IsOK)
                                        {
                                            opStatus = App.AltServerBLLObject.CheckPoints.Insert(myChk, out dummyCheckPointId);
                                        }
                                    }
                                    // Both indices advance whether the pair matched, was replaced
                                    // or failed. A failure ends the loop on the next check.
                                    indexChk++;
                                    indexDest++;
                                }
                            }
                        }
                        else if (myChk != null)
                        {
                            // The central list is exhausted, so each remaining local checkpoint is
                            // inserted.
                            opStatus = App.AltServerBLLObject.CheckPoints.Insert(myChk, out dummyCheckPointId);
                            indexChk++;
                        }
                        else if (destChk != null)
                        {
                            // The local list is exhausted, so each remaining central checkpoint is
                            // deleted.
                            opStatus = App.AltServerBLLObject.CheckPoints.Delete(destChk);
                            indexDest++;
                        }
                        else
                        {
                            // Both lists are exhausted, so the merge is complete.
                            break;
                        }
                    }
                }

                // Delete chk points from custData to ready for copping of central
                if (opStatus.IsOK)
                {
                    // Every filtered local checkpoint is deleted from App.BureauServerAPI, for any
                    // op, once the merge (if any) succeeded. The first failed delete stops the
                    // loop and gives the result.
                    foreach (BureauServer.BusinessObjects.CheckPoint myChk in checkPointsWithMissionActivityId)
                    {
                        opStatus = App.BureauServerAPI.CheckPoints.Delete(myChk);
                        if (!opStatus.IsOK)
                        {
                            break;
                        }
                    }
                }
                // The result is the status of the last merge step or local delete.
                return opStatus.IsOK;
            }
            // This false comes only from a mission code outside 400, 500 and 800.
            return false;
        }

        /// <summary>
        /// Not in use yet.
        /// </summary>
        /// <param name="checkIn"></param>
        /// <param name="documentList"></param>
        /// <returns></returns>
        public override bool ShowSelectDocumentDialog(bool checkIn, ref string documentList)
        {
            // Always false, and documentList is returned unchanged.
            return false;
        }

        /// <summary>
        /// Initialize the bureau.
        /// </summary>
        /// <returns></returns>
        public override bool InitBureau()
        {
            // When App.BureauServerAPI is not on the server database, nothing is initialised and
            // success is reported.
            if (!App.BureauServerAPI.SessionData.ServerDatabase) // Bureau database is used.
            {
                return true;  
            }
            //No track flash is displayed if the check is performed. There is not program user in altsql when the check is performed (The program user is copied to altsql after the call to InitBureau).
            //And no flash message with a link to the download page is displayed on startup if we're not connected. So no track flash if we're not connected.
            //Since a check of the program user password hash in bureau is performed it is known if the user is connected or not!
            App.SetBureauServerAPI(false);
            App.BureauServerAPI.SessionData.Bureau = null;
            bool ok = App.InitBureau(Guid.Empty);
            // The switch back to true runs whether App.InitBureau returned true or false.
            App.SetBureauServerAPI(true);
            // The caller receives App.InitBureau's result after the original server object is
            // restored.
            return ok;
        }
    }
}
