/*
 * Business-layer code for staff users (ProgramUser), their per-customer mission roles and their
 * custom user fields. Each manager validates business objects and forwards reads and writes to its
 * data-access object, building a fresh CommonParams(this) for each call. ProgramUserDataManager
 * builds a user's customer-role grid by merging the customers the user is responsible for with
 * role rows from RoleDataManager. RoleDataManager and UserFieldDataManager share a batch pattern:
 * StartBatch, then BatchInsert for each object, then CommitBatch. UserFieldDataManager returns one
 * field for every definition in the session's customer or person handler, creating default fields
 * where nothing is stored. Write failures are mostly returned as OpStatus, with Swedish user text
 * plus the exception as detail.
 */
using BureauServer.BusinessObjects;
using BureauServer.DAL;
using BureauServer.Helpers;
using Util.DataTypeExtension;
using Util.Diagnostics;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace BureauServer
{
    public partial class ServerBLL
    {
        public partial class ProgramUserDataManager : BLLBase
        {
            /// <summary>Hämta medarbetare med roller</summary>
            public ProgramUser GetCompleteWithProgramUserRoles(Guid id)
            {
                Util.Diagnostics.Timer t = new Util.Diagnostics.Timer();
                // Loads the user together with post data. A null result, meaning no such user,
                // skips all role building and is returned as null.
                ProgramUser p = _dataAccess.GetProgramUserAndPost(new CommonParams(this), id);
                if (p != null)
                {
                    // Two sources feed the grid: the customers this user is responsible for, and
                    // role rows per customer and mission from RoleDataManager.
                    List<ProgramUserWorkItem> customerItems = ServerBLLObject.Customers.GetCustomersFromProgramUserId(id);
                    List<ProgramUserWorkItem> roleItems = ServerBLLObject.Roles.GetProgramUserWorkItems(id);
                    // Keyed by CustomerId, so each customer gets exactly one row, whether it comes
                    // from the responsible list, the role list or both.
                    Dictionary<Guid, ProgramUser.ProgramUserCustomerRoles> customerRoleDictionary = new Dictionary<Guid, ProgramUser.ProgramUserCustomerRoles>();

                    // Responsible customers are added first with IsResponsible set. Dictionary.Add
                    // throws if the responsible list holds the same CustomerId twice, and nothing
                    // in this method catches that.
                    foreach (var item in customerItems)
                    {
                        ProgramUser.ProgramUserCustomerRoles pucr = new ProgramUser.ProgramUserCustomerRoles();
                        pucr.CustomerId = item.CustomerId;
                        pucr.CustomerNo = item.CustomerNo;
                        // The first argument tells GetDisplayName whether the customer is a
                        // private person. It also receives the company name and the first and last
                        // names to build the name from.
                        pucr.CustomerDisplayName = Customer.GetDisplayName(item.CustomerType == (short)Customer.CustomerTypeEnum.Privatperson, item.CompanyName, item.FirstName, item.LastName);
                        pucr.IsResponsible = true;
                        customerRoleDictionary.Add(pucr.CustomerId, pucr);
                    }
                    foreach (var item in roleItems)
                    {
                        ProgramUser.ProgramUserCustomerRoles pucr;
                        // A customer that appears only through a role row gets a new entry with
                        // IsResponsible false. The flag therefore marks responsibility, not
                        // whether the user holds any role.
                        if (!customerRoleDictionary.TryGetValue(item.CustomerId, out pucr))
                        {
                            pucr = new ProgramUser.ProgramUserCustomerRoles();
                            pucr.CustomerId = item.CustomerId;
                            pucr.CustomerNo = item.CustomerNo;
                            pucr.CustomerDisplayName = Customer.GetDisplayName(item.CustomerType == (short)Customer.CustomerTypeEnum.Privatperson, item.CompanyName, item.FirstName, item.LastName);
                            pucr.IsResponsible = false;
                            customerRoleDictionary.Add(pucr.CustomerId, pucr);
                        }
                        // MissionDictionary maps the row's MissionId to a mission, and an id
                        // missing from it makes the indexer throw. Each mission fills one column
                        // of the customer's row, so a later row for the same customer and mission
                        // overwrites an earlier one. Missions not listed in the switch leave the
                        // row unchanged.
                        switch (MissionDictionary[item.MissionId])
                        {
                            case MissionEnum.Accounting:
                                // RoleType is cast straight into ExtRoleTypeEnum, so the stored
                                // numbers must match that enum's values.
                                pucr.Accounting = (ProgramUser.ExtRoleTypeEnum)item.RoleType;
                                break;
                            case MissionEnum.Salaries:
                                pucr.Salaries = (ProgramUser.ExtRoleTypeEnum)item.RoleType;
                                break;
                            case MissionEnum.VATAndEmploymentTaxes:
                                pucr.VATAndEmploymentTaxes = (ProgramUser.ExtRoleTypeEnum)item.RoleType;
                                break;
                            case MissionEnum.AnnualAccounting:
                                pucr.AnnualAccounting = (ProgramUser.ExtRoleTypeEnum)item.RoleType;
                                break;
                            case MissionEnum.CorpGroupAccounting:
                                pucr.CorpGroupAccounting = (ProgramUser.ExtRoleTypeEnum)item.RoleType;
                                break;
                            case MissionEnum.Auditing:
                                pucr.Auditing = (ProgramUser.ExtRoleTypeEnum)item.RoleType;
                                break;
                            case MissionEnum.IncomeTaxes:
                                pucr.IncomeTaxes = (ProgramUser.ExtRoleTypeEnum)item.RoleType;
                                break;
                            case MissionEnum.StatementOfIncome:
                                pucr.StatementOfIncome = (ProgramUser.ExtRoleTypeEnum)item.RoleType;
                                break;
                            case MissionEnum.ContractInsurance:
                                pucr.ContractInsurance = (ProgramUser.ExtRoleTypeEnum)item.RoleType;
                                break;
                            case MissionEnum.StatementOfRevenue:
                                pucr.StatementOfRevenue = (ProgramUser.ExtRoleTypeEnum)item.RoleType;
                                break;
                            case MissionEnum.StatementOfInterest:
                                pucr.StatementOfInterest = (ProgramUser.ExtRoleTypeEnum)item.RoleType;
                                break;
                            case MissionEnum.DividendLimitSmallCompany:
                                pucr.DividendLimitSmallCompany = (ProgramUser.ExtRoleTypeEnum)item.RoleType;
                                break;
                        }
                    }
                    // The rows are handed back sorted with CompareByCustomerName, not in load
                    // order.
                    List<ProgramUser.ProgramUserCustomerRoles> roles = customerRoleDictionary.Values.ToList();
                    roles.Sort(ProgramUser.ProgramUserCustomerRoles.CompareByCustomerName);
                    p.ProgramUserRoles = roles;
                }
                return p;
            }

            public OpStatus Delete(Guid id)
            {
                // opText first receives ValidateBeforeDelete's refusal text through its out
                // parameter, and later holds the success message.
                string opText = string.Empty;
                try
                {
                    // A user that cannot be found returns Unknown without any delete being
                    // attempted.
                    ProgramUser programUser = Get(id);
                    if (programUser == null)
                        return new OpStatus(OpStatus.eErrorCode.Unknown, "Det gick inte att hitta medarbetaren som skulle tas bort.", "Linq query returned null");
                    // ValidateBeforeDelete can veto the delete. Its text is returned to the caller
                    // unchanged.
                    if (!programUser.ValidateBeforeDelete(ServerBLLObject, out opText))
                    {
                        return new OpStatus(OpStatus.eErrorCode.Unknown, opText);
                    }
                    // A false result from the data layer is turned into an exception. It then
                    // lands in the same catch as every other failure and is reported with error
                    // code Referenced.
                    if (!_dataAccess.DeleteProgramUser(new CommonParams(this), id))
                    {
                        throw new Exception("Error from DeleteProgramUser.");
                    }
                    opText = programUser.DisplayName + " har tagits bort från medarbetarregistret.";
                }
                catch (Exception exc)
                {
                    // Every exception, including the one thrown above, is reported as Referenced,
                    // with the full exception text as detail.
                    return new OpStatus(OpStatus.eErrorCode.Referenced, "Det gick inte att ta bort medarbetaren.", "Exception: " + exc.ToString());
                }
                return new OpStatus(opText);
            }

            public OpStatus Update(ProgramUser updatedProgramUser)
            {
                try
                {
                    // AdjustBeforeSave runs before Validate, so validation sees the adjusted
                    // values. A false Validate result aborts only when HasError is set; otherwise
                    // the save goes on.
                    updatedProgramUser.AdjustBeforeSave(ServerBLLObject);
                    if (!updatedProgramUser.Validate(ServerBLLObject))
                    {
                        if (updatedProgramUser.HasError)
                        {
                            return new OpStatus(OpStatus.eErrorCode.Unknown,
                                "Fel vid spara medarbetare:\r\n" + updatedProgramUser.GetErrorTexts(), string.Empty);
                        }
                    }
                    // Only a non-empty NewPassword replaces the stored Password. The encrypted
                    // value is derived from the session bureau, the user id, OldUserId and the
                    // plain text.
                    if (!updatedProgramUser.NewPassword.IsEmpty())
                    {
                        string newEncPwd;
                        var bureau = ServerBLLObject.SessionData.Bureau;
                        PasswordHelper.GetEncrypted(bureau, updatedProgramUser.ProgramUserId, updatedProgramUser.OldUserId, updatedProgramUser.NewPassword, out newEncPwd);
                        updatedProgramUser.Password = newEncPwd;
                    }

                    // A data-layer failure is returned as its own OpStatus, and the task-notice
                    // check is skipped.
                    var updatedUserStatus = _dataAccess.UpdateProgramUser(new CommonParams(this), updatedProgramUser);
                    if (!updatedUserStatus.IsOK) return updatedUserStatus;

                    // OriginalBusinessObject holds the state before editing. The as-cast yields
                    // null when it is absent or of another type, and the check below then treats
                    // the earlier state as having the association off.
                    ProgramUser oriProgramUser = updatedProgramUser.OriginalBusinessObject as ProgramUser;
                    HandleTaskNotices(updatedProgramUser, oriProgramUser);
                }
                catch (Exception exc)
                {
                    return new OpStatus(OpStatus.eErrorCode.Unknown, "Det gick inte att uppdatera medarbetaren.", "Exception: " + exc.ToString());
                }
                return new OpStatus(updatedProgramUser.DisplayName + " har uppdaterats i medarbetarregistret.");
            }

            /// <summary>
            /// Marks the task notices dirty in the bureau app settings, but only when the saved
            /// change may alter which users those notices concern.
            /// </summary>
            private void HandleTaskNotices(ProgramUser updatedProgramUser, ProgramUser oriProgramUser)
            {
                bool dependentsNotAffected = CheckTaskNoticesDependentsNotAffected(updatedProgramUser, oriProgramUser);
                if (!dependentsNotAffected)
                {
                    ServerBLLObject.Galbemex_BureauAppSettings.SetTaskNoticeDirty();
                }
            }
            /// <summary>
            /// Returns false only when three things hold: the saved user is active,
            /// InterbranchAssociation flipped between zero and non-zero, and the user is
            /// responsible for or takes part in a task-noticed customer. Example: an active user
            /// whose association goes from 0 to 2 and who is responsible for such a customer yields
            /// false. A status change with the association unchanged yields true.
            /// </summary>
            private bool CheckTaskNoticesDependentsNotAffected(ProgramUser programUserToSave, ProgramUser oriProgramUserOrNull)
            {
                var on = programUserToSave.InterbranchAssociation != 0;
                var wasOn = oriProgramUserOrNull != null && oriProgramUserOrNull.InterbranchAssociation != 0;
                var isActive = programUserToSave.ProgramUserStatus == ProgramUser.ProgramUserStatusEnum.Active;
                var wasActive = oriProgramUserOrNull != null && oriProgramUserOrNull.ProgramUserStatus == ProgramUser.ProgramUserStatusEnum.Active;
                // The customer query is evaluated last, so the database is asked only when the
                // field checks already show a change. The bureau's NoParticipantCheck flag is
                // passed through to that query.
                if (isActive && (on != wasOn)
                    && ServerBLLObject.Customers.IsProgramUserResponsibleOrParticipantInAnyTaskNoticedCompany(programUserToSave.ProgramUserId,
                                                                                                              ServerBLL.ServerObject.SessionData.Bureau.NoParticipantCheck))
                {
                    return false;
                }
                return true;
            }

            public OpStatus Insert(ProgramUser newProgramUser, out Guid newUniqueId)
            {
                // newUniqueId stays Guid.Empty on every failure path. It is set only after the
                // data layer accepts the row.
                newUniqueId = Guid.Empty;
                string opText;
                try
                {
                    newProgramUser.AdjustBeforeSave(ServerBLLObject);
                    if (!newProgramUser.Validate(ServerBLLObject))
                    {
                        if (newProgramUser.HasError)
                            return new OpStatus(OpStatus.eErrorCode.Unknown,
                                "Fel vid skapa medarbetare:\r\n" + newProgramUser.GetErrorTexts(), string.Empty);
                    }
                    // BureauId always comes from the session, overriding whatever the caller set.
                    // An empty ProgramUserId gets a fresh Guid, while a caller-supplied id is
                    // kept.
                    newProgramUser.BureauId = ServerBLLObject.SessionData.Bureau.BureauId;
                    if (newProgramUser.ProgramUserId.Equals(Guid.Empty))
                        newProgramUser.ProgramUserId = Guid.NewGuid();

                    // Encryption runs only when Password is empty, using NewPassword, the session
                    // bureau, OldUserId and the user id. The id must be assigned first because it
                    // is one of GetEncrypted's inputs.
                    if (newProgramUser.Password.IsEmpty())
                    {
                        string newEncPwd;
                        var bureau = ServerBLLObject.SessionData.Bureau;
                        PasswordHelper.GetEncrypted(bureau, newProgramUser.ProgramUserId,
                            newProgramUser.OldUserId, newProgramUser.NewPassword, out newEncPwd);
                        newProgramUser.Password = newEncPwd;
                    }
                    OpStatus busStatus = _dataAccess.InsertProgramUser(new CommonParams(this), newProgramUser);
                    if (!busStatus.IsOK)
                        return busStatus;
                    newUniqueId = newProgramUser.ProgramUserId;
                    opText = newProgramUser.DisplayName + " har lagts till i medarbetarregistret.";
                }
                catch (Exception exc)
                {
                    return new OpStatus(OpStatus.eErrorCode.Unknown, "Det gick inte att spara den nya medarbetaren.", "Exception: " + exc.ToString());
                }
                return new OpStatus(opText);
            }

            public ProgramUser GetProgramUserBySignature(Guid bureauId, string signatureToCheck, Guid? excludeProgramUserId = null)
            {
                // This overload lets a caller name a bureau explicitly instead of the session's.
                // excludeProgramUserId is forwarded so that one user can be left out of the match.
                return _dataAccess.GetProgramUserBySignature(new CommonParams(this, bureauId), signatureToCheck, excludeProgramUserId);
            }
            public ProgramUser GetProgramUserBySignature(string signatureToCheck, Guid? excludeProgramUserId = null)
            {
                return GetProgramUserBySignature(ServerBLLObject.SessionData.Bureau.BureauId, signatureToCheck, excludeProgramUserId);
            }

            /// <summary>
            /// A signature counts as used when some user in the session bureau, other than
            /// excludeProgramUserId, holds it.
            /// </summary>
            public bool IsSignatureUsed(string signatureToCheck, Guid? excludeProgramUserId)
            {
                return GetProgramUserBySignature(signatureToCheck, excludeProgramUserId) != null;
            }

            public bool IsProgramUserActive(Guid ProgramUserId)
            {
                return Get(ProgramUserId).ProgramUserStatus.Equals(ProgramUser.ProgramUserStatusEnum.Active);
            }


            /// <summary>
            /// Same pattern as the signature lookups: the public overload takes a bureau id, and
            /// the private one below fixes it to the session bureau.
            /// </summary>
            public ProgramUser GetProgramUserByWindowsUserName(Guid bureauId, string windowsUserNameToCheck, Guid? excludeProgramUserId)
            {
                return _dataAccess.GetProgramUserByWindowsUserName(new CommonParams(this, bureauId), windowsUserNameToCheck, excludeProgramUserId);
            }
            private ProgramUser GetProgramUserByWindowsUserName(string windowsUserNameToCheck, Guid? excludeProgramUserId)
            {
                return GetProgramUserByWindowsUserName(ServerBLLObject.SessionData.Bureau.BureauId, windowsUserNameToCheck, excludeProgramUserId);
            }

            public bool IsWindowsUserNameUsed(string windowsUserNameToCheck, Guid? excludeProgramUserId)
            {
                return GetProgramUserByWindowsUserName(windowsUserNameToCheck, excludeProgramUserId) != null;
            }

            /// <summary>
            /// Unlike the two checks above, this one is answered by the data layer directly, with a
            /// CommonParams that carries no explicit bureau id.
            /// </summary>
            public bool IsEmailWorkUsed(string emailWorkToCheck, Guid? excludeProgramUserId)
            {
                return _dataAccess.IsEmailWorkUsed(new CommonParams(this), emailWorkToCheck, excludeProgramUserId);
            }

            /// <summary>
            /// Removes the user's roles first and then their customer application selections, each
            /// through its own manager. An exception from either step is returned as Unknown, and
            /// nothing here restores roles already removed by the first step.
            /// </summary>
            internal OpStatus DeleteMissionsAndApplicationSelections(Guid programUserId)
            {
                string opText;
                try
                {
                    ServerBLLObject.Roles.DeleteRoles(programUserId);
                    ServerBLLObject.CustomerApplicationProgramUsers.DeleteCapus(programUserId);
                    opText = "Medarbetarens alla uppdrags- och programval har tagits bort.";
                }
                catch (Exception exc)
                {
                    return new OpStatus(OpStatus.eErrorCode.Unknown, "Det gick inte att ta bort medarbetarens uppdrags- och programval.", "Exception: " + exc.ToString());
                }
                return new OpStatus(opText);
            }

            internal string GetSignatureFromId(Guid programUserId)
            {
                // An unknown id yields the text "Felaktigt id" in place of a signature, so callers
                // always receive a string.
                ProgramUser programUser = Get(programUserId);
                if (programUser != null)
                {
                    return programUser.Signature;
                }
                return "Felaktigt id";
            }

            /// <summary>Hämta medarbetare försedd med postinfo</summary>
            public List<ProgramUser> GetProgramUsersFromPost(Guid postId)
            {
                return _dataAccess.GetProgramUsersFromPost(new CommonParams(this), postId);
            }

            internal bool CheckIfFARSRFMembershipExists(IEnumerable<Guid> programUserIds)
            {
                // Passes the whole id list to the data layer in a single call.
                return _dataAccess.CheckIfFARSRFMembershipExists(new CommonParams(this), programUserIds);
            }
        }
        /// <summary>
        /// Manager for the per-customer mission roles of staff users. Reads go straight to the data
        /// layer, while inserts are collected in a batch that CommitBatch writes.
        /// </summary>
        public class RoleDataManager : BLLBase
        {
            private IRoleDataAccess _dataAccess;
            /// <summary>
            /// This constructor builds its own RoleDataAccess through the other constructor and
            /// then requires the owning ServerBLL. The data-access-only constructor does not assign
            /// ServerBLLObject itself.
            /// </summary>
            public RoleDataManager(ServerBLL serverBLL)
                : this(new RoleDataAccess())
            {
                if (serverBLL == null)
                    throw new ArgumentNullException();
                ServerBLLObject = serverBLL;
            }

            public RoleDataManager(IRoleDataAccess dataAccess)
            {
                if (dataAccess == null)
                    throw new ArgumentNullException();
                _dataAccess = dataAccess;
            }

            public bool IsOkToDelete(Guid id)
            {
                return true;
            }

            public Role GetNew()
            {
                return new BureauServer.BusinessObjects.Role { IsNew = true };
            }

            public List<ProgramUserWorkItem> GetProgramUserWorkItems(Guid programUserId)
            {
                // The participant flag is read from the static ServerBLL.ServerObject session and
                // negated before it is passed on. It does not come from this manager's
                // ServerBLLObject.
                return _dataAccess.GetProgramUserWorkItemsByProgramUser(new CommonParams(this), programUserId, !ServerBLL.ServerObject.SessionData.Bureau.NoParticipantCheck);
            }

            public bool DeleteRoles(Guid programUserId)
            {
                return _dataAccess.DeleteRolesByProgramUser(new CommonParams(this), programUserId);
            }

            /// <summary>
            /// StartBatch must come before the BatchInsert calls. CommitBatch then writes them, and
            /// its OpStatus is where data-layer write errors for batched roles show up.
            /// </summary>
            public void StartBatch()
            {
                _dataAccess.StartBatch();
            }

            public OpStatus CommitBatch()
            {
                OpStatus opStatus = _dataAccess.CommitBatch(new CommonParams(this));
                return opStatus;
            }

            /// <summary>
            /// Validates one role and hands it to the data-access batch. An OK result only means
            /// the role was accepted into the batch; it is stored when CommitBatch runs.
            /// </summary>
            public OpStatus BatchInsert(Role newRole, out Guid newUniqueId)
            {
                newUniqueId = Guid.Empty;
                string opText;
                try
                {
                    newRole.AdjustBeforeSave(ServerBLLObject);
                    if (!newRole.Validate(ServerBLLObject))
                    {
                        if (newRole.HasError)
                            return new OpStatus(OpStatus.eErrorCode.Unknown,
                                "Fel vid skapa roll:\r\n" + newRole.GetErrorTexts(), string.Empty);
                    }
                    // An empty RoleId is replaced with a new Guid before batching, so newUniqueId
                    // is known before the commit.
                    if (newRole.RoleId.Equals(Guid.Empty))
                        newRole.RoleId = Guid.NewGuid();
                    _dataAccess.BatchInsertRole(newRole);
                    newUniqueId = newRole.RoleId;
                    opText = "Rollen har sparats.";
                }
                catch (Exception exc)
                {
                    return new OpStatus(OpStatus.eErrorCode.Unknown, "Det gick inte att spara den nya rollen.", "Exception: " + exc.ToString());
                }
                return new OpStatus(opText);
            }


        }
        public partial class UserFieldDataManager : BLLBase
        {
            /// <summary>
            /// UserField data access, injected or built by the ServerBLL constructor below. The
            /// same guard and chaining pattern as RoleDataManager applies.
            /// </summary>
            private IUserFieldDataAccess _dataAccess;
            public UserFieldDataManager(ServerBLL serverBLL)
                : this(new UserFieldDataAccess())
            {
                if (serverBLL == null)
                    throw new ArgumentNullException();
                ServerBLLObject = serverBLL;
            }

            public UserFieldDataManager(IUserFieldDataAccess dataAccess)
            {
                if (dataAccess == null)
                    throw new ArgumentNullException();
                _dataAccess = dataAccess;
            }

            /// <summary>
            /// The Customer field set uses the session's customer definition handler. Every other
            /// FieldSetEnum value falls to the person handler.
            /// </summary>
            private UserFieldDefinitionHandler GetUserFieldDefinitionHandler(UserFieldDefinition.FieldSetEnum fieldSet)
            {
                if (fieldSet == UserFieldDefinition.FieldSetEnum.Customer)
                {
                    return ServerBLL.ServerObject.SessionData.CustomerUserFieldDefinitionHandler;
                }
                else
                {
                    return ServerBLL.ServerObject.SessionData.PersonUserFieldDefinitionHandler;
                }
            }

            public List<UserField> GetList(UserFieldDefinition.FieldSetEnum fieldSet, Guid id)
            {
                Util.Diagnostics.Timer t = new Util.Diagnostics.Timer();
                // Returns one UserField per definition, in definition order: the stored field
                // where one exists, otherwise a new default. Exceptions go to
                // HandleConnectionException, and the list built so far is returned, which may be
                // empty or partial.
                UserFieldDefinitionHandler udh = GetUserFieldDefinitionHandler(fieldSet);
                List<UserField> userFields = new List<UserField>();
                try
                {
                    List<UserField> databaseUserFields = _dataAccess.GetUserFieldsForReference(new CommonParams(this), fieldSet, id, udh);
                    userFields.Capacity = udh.UserFieldDefinitions.Count;
                    foreach (UserFieldDefinition ufd in udh.UserFieldDefinitions)
                    {
                        // Matches with == on Definition against the handler's definition objects.
                        // A definition with no match gets a new field.
                        UserField uf = databaseUserFields.Find(u => { return u.Definition == ufd; });
                        if (uf == null)
                        {
                            uf = GetNew();
                            uf.Definition = ufd;
                            // Only Alternative fields start with the definition's DefaultValue as
                            // text; other types keep GetNew's defaults.
                            if (ufd.DataType == UserFieldDefinition.DataTypeEnum.Alternative)
                            {
                                uf.ValueText = ufd.DefaultValue;
                            }

                        }
                        userFields.Add(uf);
                    }
                }
                catch (Exception e)
                {
                    ServerBLL.HandleConnectionException(e);
                }
                return userFields;
            }

            /// <summary>population the sorted customerPersons list with the found personUserFields belonging to the customer</summary>
            /// <remarks>The lists are sorted ascending on personId</remarks>
            internal void GetCustomerPersonsUserFields(Guid customerId, List<CustomerPerson> customerPersons)
            {
                // Fills each person's UserFields from a single query for the whole customer. Both
                // lists are sorted on person id and walked in step, like a merge join.
                if (customerPersons.Count == 0)
                {
                    return;
                }
                UserFieldDefinitionHandler definitionHandler = GetUserFieldDefinitionHandler(UserFieldDefinition.FieldSetEnum.Person);
                // Sorted copies are walked while the caller's list keeps its order. The
                // CustomerPerson objects themselves are shared, so the UserFields assignment below
                // updates the caller's entries.
                List<CustomerPerson> loopList = customerPersons.ToList().OrderBy(p => p.PersonId).ToList();
                List<UserField> userFields = _dataAccess.GetPersonUserFieldsForCustomer(new CommonParams(this),
                     customerId, definitionHandler).ToList().OrderBy(u => u.ReferenceId).ToList();
                // i marks the first field not yet consumed, and it only ever moves forward.
                int i = 0;
                foreach (CustomerPerson customerPerson in loopList)
                {
                    List<UserField> newList = new List<UserField>();
                    //skip before current
                    while (i < userFields.Count && customerPerson.PersonId.CompareTo(userFields[i].ReferenceId) > 0)
                        i++;
                    //last loop + 1, count userFields belonging to person
                    int i2 = i;
                    // Example: persons A < B and fields sorted as A, A, B. For A, i stays 0 and i2
                    // stops at 2; i then becomes 2, and for B i2 reaches 3. Fields whose
                    // ReferenceId matches no listed person are skipped by the loop above.
                    while (i2 < userFields.Count && customerPerson.PersonId.Equals(userFields[i2].ReferenceId))
                        i2++;

                    newList.Capacity = definitionHandler.UserFieldDefinitions.Count;
                    foreach (UserFieldDefinition ufd in definitionHandler.UserFieldDefinitions)
                    {
                        UserField uf = null;
                        // Scans only this person's slice, from i up to but not including i2. If
                        // two stored fields share a definition, the later one wins.
                        for (int i3 = i; i3 < i2; i3++)
                        {
                            if (userFields[i3].Definition == ufd)
                            {
                                uf = userFields[i3];
                            }
                        }
                        if (uf == null)
                        {
                            uf = GetNew();
                            uf.Definition = ufd;
                            if (ufd.DataType == UserFieldDefinition.DataTypeEnum.Alternative)
                            {
                                uf.ValueText = ufd.DefaultValue;
                            }
                        }
                        newList.Add(uf);
                    }
                    //update the original list
                    customerPerson.UserFields = newList;
                    // Moving i past this person's slice keeps the whole walk linear in both lists.
                    i = i2;
                }
            }

            public bool Save(List<UserField> userFields, List<UserField> originalUserFields, 
                             UserFieldDefinition.FieldSetEnum fieldSet, Guid relatedId)
            {
                // A null list counts as success without calling the data layer. Otherwise the new
                // and original lists are both forwarded in one call.
                if (userFields == null)
                    return true;
                return _dataAccess.SaveUserFieldForReference(new CommonParams(this), userFields, originalUserFields, fieldSet, relatedId);
            }


            public bool IsOkToDelete(Guid id)
            {
                return true;
            }

            public UserField GetNew()
            {
                return new BureauServer.BusinessObjects.UserField { IsNew = true };
            }

            public List<UserField> GetNewList(UserFieldDefinition.FieldSetEnum fieldSet)
            {
                // Unlike GetList, these new fields do not get the Alternative default text.
                UserFieldDefinitionHandler udh = GetUserFieldDefinitionHandler(fieldSet);
                List<UserField> newList = new List<UserField>();
                foreach (UserFieldDefinition ufd in udh.UserFieldDefinitions)
                {
                    UserField uf = GetNew();
                    uf.Definition = ufd;
                    newList.Add(uf);
                }
                return newList;
            }

            public OpStatus Insert(UserField newUserField, UserFieldDefinition.FieldSetEnum fieldSet, out Guid newUniqueId)
            {
                newUniqueId = Guid.Empty;
                string opText;
                try
                {
                    // Wraps a single BatchInsert in its own StartBatch and CommitBatch. A failed
                    // BatchInsert returns before CommitBatch is called.
                    StartBatch();

                    OpStatus opStatus = BatchInsert(newUserField, out newUniqueId);
                    if (!opStatus.IsOK)
                        return opStatus;

                    opStatus = CommitBatch(fieldSet);
                    if (!opStatus.IsOK)
                        return opStatus;

                    opText = "Det egna fältet har lagts till i egna-fält-registret.";
                }
                catch (Exception exc)
                {
                    return new OpStatus(OpStatus.eErrorCode.Unknown, "Det gick inte att spara det nya egna fältet.", "Exception: " + exc.ToString());
                }
                return new OpStatus(opText);
            }

            public void StartBatch()
            {
                _dataAccess.StartBatch();
            }

            public OpStatus CommitBatch(UserFieldDefinition.FieldSetEnum fieldSet)
            {
                // The field set goes to the commit, unlike RoleDataManager's CommitBatch, which
                // takes none.
                OpStatus opStatus = _dataAccess.CommitBatch(new CommonParams(this), fieldSet);
                return opStatus;
            }

            public OpStatus BatchInsert(UserField newUserField, out Guid newUniqueId)
            {
                string opText;
                try
                {
                    // newUniqueId is assigned on every path because it is an out parameter. It
                    // gets Guid.Empty on failure, and the existing or newly created UserFieldId on
                    // success.
                    newUserField.AdjustBeforeSave(ServerBLLObject);
                    if (!newUserField.Validate(ServerBLLObject))
                    {
                        if (newUserField.HasError)
                        {
                            newUniqueId = Guid.Empty;
                            return new OpStatus(OpStatus.eErrorCode.Unknown,
                                 "Fel vid skapa eget fält:\r\n" + newUserField.GetErrorTexts(), string.Empty);
                        }
                    }
                    // An empty UserFieldId gets a new Guid, so the id is known before the batch is
                    // committed.
                    if (newUserField.UserFieldId.Equals(Guid.Empty))
                        newUserField.UserFieldId = Guid.NewGuid();

                    _dataAccess.BatchInsertUserField(newUserField);
                    newUniqueId = newUserField.UserFieldId;
                    opText = "Eget fält har lagts till i egna-fält-registret.";
                }
                catch (Exception exc)
                {
                    newUniqueId = Guid.Empty;
                    return new OpStatus(OpStatus.eErrorCode.Unknown, "Det gick inte att spara det nya egna fältet.", "Exception: " + exc.ToString());
                }
                return new OpStatus(opText);
            }
        }
    }
}
