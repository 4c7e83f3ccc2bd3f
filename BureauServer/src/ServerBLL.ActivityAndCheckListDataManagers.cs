/*
 * Business-layer managers for customer application data, activities, check lists, check-outs and
 * checkpoints, each nested in ServerBLL and each wrapping one data-access object. Every call
 * builds a fresh CommonParams from the manager, so connection and session context come from the
 * manager's BLLBase state at call time. Save paths validate the business object against
 * ServerBLLObject first and report problems as an OpStatus carrying Swedish user text plus
 * technical detail. Many read paths catch data-access exceptions and return a default (null, false
 * or an empty list) after tracing. Check lists are written by generating SQL from the differences
 * between an original snapshot and the edited object, then running it as one batch.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Data.SqlClient;
using System.Transactions;
using System.Xml.XPath;
using System.Diagnostics;
using Util.DataTypeExtension;
using Util.Object;
using BureauServer.BusinessObjects;
using Activity = BureauServer.BusinessObjects.Activity;

namespace BureauServer
{
    public partial class ServerBLL
    {
        public partial class CustomerApplicationDataDataManager : BLLBase
        {
            /// <summary>
            /// Adjusts the object, validates it, then runs the data-access update inside a SQL
            /// transaction bound to the same connection the update uses. The OpStatus from the data
            /// access is returned unchanged to the caller.
            /// </summary>
            public OpStatus Update(CustomerApplicationData updatedCustomerApplicationData)
            {
                // Adjustment runs before validation so that Validate checks the adjusted values,
                // not the ones the caller passed in.
                updatedCustomerApplicationData.AdjustBeforeSave(ServerBLLObject);
                // Both conditions must hold to reject: a Validate result of false with HasError
                // false still goes on to save.
                if (!updatedCustomerApplicationData.Validate(ServerBLLObject)&&updatedCustomerApplicationData.HasError)
                    return new OpStatus(OpStatus.eErrorCode.Unknown, "Fel vid spara programdatan:\r\n" + updatedCustomerApplicationData.GetErrorTexts(), String.Empty);

                // One CommonParams instance is shared by the transaction and the update, so both
                // work on the same SqlConnection.
                BureauServer.DAL.CommonParams commonParams = new BureauServer.DAL.CommonParams(this);
                OpStatus opStatus;

                // CreateSQLTransaction may hand back null; the update then still runs, just
                // without a scope to complete.
                using (var scope = Util.Transactions.TransactionUtil.CreateSQLTransaction(commonParams.SqlConnection))
                {
                    opStatus = _dataAccess.UpdateCustomerApplicationData(commonParams, updatedCustomerApplicationData);
                    // Complete is called whatever status the update returned; the IsOK check is
                    // left to the caller.
                    if (scope != null)
                        scope.Complete();
                }
                return opStatus;
            }

            /// <summary>
            /// Loads by customer id only; the returned object has no Customer attached, which is
            /// why this overload stays private.
            /// </summary>
            private CustomerApplicationData Get(ApplEnum program, Guid customerId)
            {
                return _dataAccess.GetCustomerApplicationData(new BureauServer.DAL.CommonParams(this), program, customerId);
            }

            /// <summary>
            /// Attaches the passed Customer to the loaded data so callers get it without a second
            /// lookup. The customer must be non-null because its CustomerId is read first.
            /// </summary>
            public CustomerApplicationData Get(ApplEnum program, Customer customer)
            {
                var customerApplicationData = Get(program, customer.CustomerId);
                customerApplicationData.Customer = customer;
                return customerApplicationData;
            }

            /// <summary>
            /// The three list overloads differ only in what goes into the program and customer
            /// slots. ApplEnum.Unknown and Guid.Empty are passed where the caller gives no value,
            /// and how they are read is up to the data access.
            /// </summary>
            public List<CustomerApplicationData> GetCustomerApplicationDataList(Customer customer)
            {
                return _dataAccess.GetCustomerApplicationDataList(new BureauServer.DAL.CommonParams(this), ApplEnum.Unknown, customer.CustomerId);
            }

            public List<CustomerApplicationData> GetCustomerApplicationDataList(ApplEnum program)
            {
                return _dataAccess.GetCustomerApplicationDataList(new BureauServer.DAL.CommonParams(this), program, Guid.Empty);
            }

            public List<CustomerApplicationData> GetCustomerApplicationDataList()
            {
                return _dataAccess.GetCustomerApplicationDataList(new BureauServer.DAL.CommonParams(this), ApplEnum.Unknown, Guid.Empty);
            }

            /// <summary>
            /// Failure is reduced to false for the caller; the error text from the data access is
            /// only written to the trace.
            /// </summary>
            public bool DeleteCustomerApplicationData(ApplEnum program, Guid customerId)
            {
                var opStatus = _dataAccess.DeleteCustomerApplicationData(new BureauServer.DAL.CommonParams(this), program, customerId);
                if (!opStatus.IsOK)
                {
                    Util.Diagnostics.Trace.Write( string.Format("Error deleting CustomerApplicationData for Customer: {0}\n{1}",customerId, opStatus.ErrorText));
                }
                return opStatus.IsOK;
            }
        }

        /// <summary>
        /// Manages Activity objects through an IActivityDataAccess. Before deletion it checks, via
        /// the ServerBLL's CheckLists manager, whether any check list still uses the activity.
        /// </summary>
        public class ActivityDataManager : BLLBase
        {
            #region Class Variables

            /// <summary>
            /// Set only by the constructor that takes a data-access object; the ServerBLL
            /// constructor chains to it, so every construction path sets this field.
            /// </summary>
            BureauServer.DAL.IActivityDataAccess _dataAccess;

            #endregion // Class Variables

            #region Constructor(s)

            /// <summary>
            /// The chained constructor builds the default ActivityDataAccess before serverBLL is
            /// checked, so a null serverBLL still creates the data access and then throws.
            /// </summary>
            public ActivityDataManager(ServerBLL serverBLL)
                : this(new BureauServer.DAL.ActivityDataAccess())
            {
                if (serverBLL == null)
                    throw new ArgumentNullException();

                this.ServerBLLObject = serverBLL;
            }

            /// <summary>
            /// This constructor does not set ServerBLLObject. The members that read it
            /// (IsOkToDelete, Delete, Save and Insert) need it to be assigned some other way.
            /// </summary>
            public ActivityDataManager(BureauServer.DAL.IActivityDataAccess dataAccess)
            {
                if (dataAccess == null)
                    throw new ArgumentNullException();

                _dataAccess = dataAccess;
            }

            #endregion // Constructor(s)

            public void SyncOnlineServiceNames()
            {
                _dataAccess.SyncOnlineServiceNames(new BureauServer.DAL.CommonParams(this));
            }

            /// <summary>
            /// Returns false when at least one check list contains the activity, and lists those
            /// check lists in errorText. For example, with two lists named A and B, errorText ends
            /// up as the Swedish heading followed by "A\n" and "B\n".
            /// </summary>
            public bool IsOkToDelete(Guid id, out string errorText)
            {
                // On the success path errorText stays empty, so callers can show it without
                // checking the result.
                errorText = String.Empty;

                // Check if the Activity is used in any CheckList
                var activityIds = ServerBLLObject.CheckLists.GetCheckLists(id);
                if (activityIds.Count > 0)
                {
                    errorText = "Kolumnen kan inte tas bort eftersom den ingår i följande bevakningslistor:\n";
                    foreach (var checkList in activityIds)
                    {
                        errorText += checkList.CheckListName + "\n";
                    }
                    return false;
                }
                return true;
            }

            /// <summary>
            /// A null missionId is passed straight to the data access; what a null mission returns
            /// is decided there.
            /// </summary>
            public List<Activity> GetList()
            {
                return GetList(null);
            }

            public List<Activity> GetList(Guid? missionId)
            {
                return _dataAccess.GetActivitiesForMission(new BureauServer.DAL.CommonParams(this), missionId);
            }

            /// <summary>
            /// The new activity already carries a fresh Guid and is flagged IsNew. Insert therefore
            /// keeps this id and only generates one when the id is Guid.Empty.
            /// </summary>
            public Activity GetNew()
            {
                Activity activity = new Activity()
                {
                    IsNew = true,
                    ActivityId = Guid.NewGuid(),
                    ActivityType = Activity.ActivityTypeEnum.Status,
                    UserDefined = true,
                    Active = true
                };
                return activity;
            }

            /// <summary>
            /// Any exception from the data access is reported through ExceptionAlert and turned
            /// into null. Delete relies on that null to produce its "not found" status.
            /// </summary>
            public Activity Get(Guid activityId)
            {
                try
                {
                    return _dataAccess.Get(new BureauServer.DAL.CommonParams(this), activityId);
                }
                catch (Exception ex)
                {
                    Util.Diagnostics.Debug.ExceptionAlert(ex);
                }
                return null;
            }

            /// <summary>
            /// An activity without a MissionId is treated as not unique without querying. A
            /// connection failure, after HandleConnectionException, also gives false.
            /// </summary>
            public bool IsNameUnique(Activity activity)
            {
                Guid id = activity.ActivityId;

                if (activity.MissionId is null)
                    return false;

                try
                {
                    return _dataAccess.IsActivityNameUnique(new BureauServer.DAL.CommonParams(this), id, activity.Name, activity.MissionId.Value);
                }
                catch (Exception e)
                {
                    HandleConnectionException(e);
                }
                return false;
            }

            /// <summary>
            /// On an exception this falls back to false, so a failed query reads the same as "no
            /// checkpoints".
            /// </summary>
            public bool HasCheckPoints(Guid activityId)
            {
                try
                {
                    return _dataAccess.HasCheckPoints(new BureauServer.DAL.CommonParams(this), activityId);
                }
                catch (Exception e)
                {
                    HandleConnectionException(e);
                }
                return false;
            }

            /// <summary>
            /// Deletes in three steps: load, ValidateBeforeDelete, then the data-access delete. Any
            /// exception on the way, including the one raised for a false delete result, becomes a
            /// single failure OpStatus carrying the exception text as detail.
            /// </summary>
            public OpStatus Delete(Guid id)
            {
                try
                {
                    string errorText = string.Empty;
                    var activity = Get(id);
                    if (activity == null)
                        return new OpStatus(OpStatus.eErrorCode.Unknown, "Det gick inte att hitta aktiviteten som skulle tas bort.", "Get returned null");

                    // ValidateBeforeDelete fills errorText, which is passed to the caller as the
                    // user message.
                    if (!activity.ValidateBeforeDelete(ServerBLLObject, out errorText))
                        return new OpStatus(OpStatus.eErrorCode.Unknown, errorText);

                    // A false result is turned into an exception so it reaches the same catch
                    // block and message as any other delete failure.
                    if (!_dataAccess.DeleteActivity(new BureauServer.DAL.CommonParams(this), id))
                        throw new Exception("Error from DeleteActivity.");

                    // The success text includes the activity name taken from the copy loaded
                    // before deletion.
                    return new OpStatus("Aktiviteten '" + activity.Name + "' har tagits bort.");
                }
                catch (Exception e)
                {
                    return new OpStatus(OpStatus.eErrorCode.Unknown, "Det gick inte att ta bort aktiviteten.", "Exception: " + e.ToString());
                }
            }

            /// <summary>
            /// Validates, normalises ShortName, then dispatches on IsNew. A Validate result of
            /// false blocks the save only when HasError is set.
            /// </summary>
            public OpStatus Save(Activity activity)
            {
                if (!activity.Validate(this.ServerBLLObject))
                {
                    if (activity.HasError)
                        return new OpStatus(OpStatus.eErrorCode.Unknown, "Fel vid spara aktivitet:\r\n" + activity.GetErrorTexts(), String.Empty);
                }

                // Only Status activities keep a short name. For example, an activity of any other
                // type saved with ShortName "X" is stored with an empty ShortName.
                if (activity.ActivityType != Activity.ActivityTypeEnum.Status)
                    activity.ShortName = string.Empty;

                if (activity.IsNew)
                {
                    // Insert writes the resulting id into val; Save returns only the OpStatus, and
                    // the id is also left on activity.ActivityId.
                    Guid val = activity.ActivityId;
                    OpStatus opStatus = this.Insert(activity, out val);
                    return opStatus;
                }
                else
                {
                    OpStatus opStatus = this.Update(activity);
                    return opStatus;
                }
            }

            #region Private Methods

            /// <summary>
            /// A non-OK status from the data access is passed back as is, and an exception becomes
            /// a failure OpStatus. Only a clean update produces the "updated" message with the
            /// activity name.
            /// </summary>
            OpStatus Update(Activity updatedActivity)
            {
                try
                {
                    OpStatus status = _dataAccess.UpdateActivity(new BureauServer.DAL.CommonParams(this), updatedActivity);
                    if (!status.IsOK)
                        return status;
                }
                catch (Exception e)
                {
                    return new OpStatus(OpStatus.eErrorCode.Unknown, "Det gick inte att uppdatera bevakningslistan.", "Exception: " + e.ToString());
                }

                return new OpStatus(updatedActivity.Name + " har uppdaterats i registret.");
            }

            /// <summary>
            /// newUniqueId stays Guid.Empty on every failure path; it is set only after
            /// InsertActivity reports OK. AdjustBeforeSave and Validate run here even when Save has
            /// already validated, so the adjusted object is checked again.
            /// </summary>
            OpStatus Insert(Activity newActivity, out Guid newUniqueId)
            {
                string infoText = string.Empty;
                newUniqueId = Guid.Empty;

                try
                {
                    newActivity.AdjustBeforeSave(ServerBLLObject);

                    // As in Save, a failed Validate stops the insert only when HasError is true.
                    if (!newActivity.Validate(ServerBLLObject))
                    {
                        if (newActivity.HasError)
                            return new OpStatus(OpStatus.eErrorCode.Unknown, "Fel vid skapa kontrollpunkt:\r\n" + newActivity.GetErrorTexts(), String.Empty);
                    }

                    // An id already assigned (as GetNew does) is kept; only Guid.Empty is
                    // replaced.
                    if (newActivity.ActivityId.Equals(Guid.Empty))
                        newActivity.ActivityId = Guid.NewGuid();

                    OpStatus status = _dataAccess.InsertActivity(new BureauServer.DAL.CommonParams(this), newActivity);
                    if (!status.IsOK)
                        return status;

                    newUniqueId = newActivity.ActivityId;
                    infoText = newActivity.Name + " har lagts till.";
                }
                catch (Exception e)
                {
                    return new OpStatus(OpStatus.eErrorCode.Unknown, "Det gick inte att spara aktiviteten.", "Exception: " + e.ToString());
                }
                return new OpStatus(infoText);
            }

            #endregion Private Methods
        }

        /// <summary>
        /// Stateless mapping from a user's access right to whether an AuthorityItemEnum feature is
        /// allowed.
        /// </summary>
        public class AuthorityManager
        {
            /// <summary>
            /// Three items (ProgramPaths, PersonalSettings, DeletePerson) are granted to every
            /// access right. A second group is granted to CustomerAdm and BureauAdm, and the rest
            /// only to BureauAdm, so BureauAdm is granted every item listed here. For example,
            /// CustomerAdm gets true for NewCustomer and false for BureauSettings. An item with no
            /// case is traced and denied.
            /// </summary>
            public static bool HasAuthority(BureauServer.BusinessObjects.ProgramUser.AccessRightsEnum accessRight, AuthorityItemEnum authorityItem)
            {
                var isUser = BureauServer.BusinessObjects.ProgramUser.AccessRightsEnum.User.Equals(accessRight);
                var isCustomerAdmin = BureauServer.BusinessObjects.ProgramUser.AccessRightsEnum.CustomerAdm.Equals(accessRight);
                var isAdmin = BureauServer.BusinessObjects.ProgramUser.AccessRightsEnum.BureauAdm.Equals(accessRight);
                switch (authorityItem)
                {
                    case AuthorityItemEnum.BureauSettings:
                        return isAdmin;
                    case AuthorityItemEnum.ProgramPaths:
                        return true;
                    case AuthorityItemEnum.BureauInformation:
                        return isAdmin;
                    case AuthorityItemEnum.PersonalSettings:
                        return true;
                    case AuthorityItemEnum.DocumentTemplate:
                        return isAdmin;
                    case AuthorityItemEnum.UserFieldDefinitions:
                        return isAdmin;
                    case AuthorityItemEnum.CreateBureau:
                        return isAdmin;
                    case AuthorityItemEnum.DeleteBureau:
                        return isAdmin;
                    case AuthorityItemEnum.ExportImportCustomers:
                        return isAdmin;
                    case AuthorityItemEnum.GetStartedWizard:
                        return isAdmin;
                    case AuthorityItemEnum.Restore:
                        return isAdmin;
                    case AuthorityItemEnum.RestoreCheckOut:
                        return isAdmin;
                    case AuthorityItemEnum.NewProgramUser:
                        return isAdmin;
                    case AuthorityItemEnum.UpdateOtherProgramUser:
                        return isAdmin;
                    case AuthorityItemEnum.ChangePasswordOther:
                        return isAdmin;
                    case AuthorityItemEnum.DeleteProgramUser:
                        return isAdmin;
                    case AuthorityItemEnum.ChangeProgramUserStatus:
                        return isAdmin;
                    case AuthorityItemEnum.ChangeOwnaccessRights:
                        return (isCustomerAdmin || isAdmin);
                    case AuthorityItemEnum.LinkSettingsVO:
                        return isAdmin;
                    case AuthorityItemEnum.NewCustomer:
                        return (isCustomerAdmin || isAdmin);
                    case AuthorityItemEnum.DeleteCustomer:
                        return (isCustomerAdmin || isAdmin);
                    case AuthorityItemEnum.UpdateCustomerMissionStart:
                        return (isCustomerAdmin || isAdmin);
                    case AuthorityItemEnum.CanReceiveItems:
                        return (isCustomerAdmin || isAdmin);
                    case AuthorityItemEnum.CanReceiveSRU:
                        return (isCustomerAdmin || isAdmin);
                    case AuthorityItemEnum.CanWorkNonPrivateList:
                        return (isCustomerAdmin || isAdmin);
                    case AuthorityItemEnum.CreateCancelRespite:
                        return (isCustomerAdmin || isAdmin);
                    case AuthorityItemEnum.CancelAnnualReportSend:
                        return (isCustomerAdmin || isAdmin);
                    case AuthorityItemEnum.CreateUpdateDeleteNewCheckListColumn:
                        return isAdmin;
                    case AuthorityItemEnum.ShowCustomerCategory:
                        return isAdmin;
                    case AuthorityItemEnum.ShowLinesOfTrade:
                        return isAdmin;
                    case AuthorityItemEnum.ShowPosts:
                        return isAdmin;
                    case AuthorityItemEnum.AdvancedGalbemexOnline:
                        return isAdmin;
                    case AuthorityItemEnum.CancelIncomeTaxSend:
                        return (isCustomerAdmin || isAdmin);
                    case AuthorityItemEnum.FullInviteRightToOnline:
                        return (isCustomerAdmin || isAdmin);
                    case AuthorityItemEnum.IsAllowToChangesPersonConnectedToCustomer:
                        return (isCustomerAdmin || isAdmin);
                    case AuthorityItemEnum.DeletePerson:
                        return true;
                    default:
                        Util.Diagnostics.Trace.Write("Unhandled parameter in AuthorityManager.HasAuthority: " + authorityItem.ToString());
                        return false;
                }
            }
        }

        /// <summary>
        /// Manages CheckList objects and their CheckListColumn children. Reads and deletes go
        /// through ICheckListDataAccess, while Get, Update and Insert build SQL directly through
        /// BLLBase helpers.
        /// </summary>
        public class CheckListDataManager : BLLBase
        {
            #region Class Variables

            /// <summary>
            /// Assigned by the data-access constructor, which the ServerBLL constructor chains to.
            /// </summary>
            BureauServer.DAL.ICheckListDataAccess _dataAccess;

            #endregion // Class Variables

            #region Constructor(s)

            /// <summary>
            /// As with the other managers, the default CheckListDataAccess is created before the
            /// null check on serverBLL.
            /// </summary>
            public CheckListDataManager(ServerBLL serverBLL)
                : this(new BureauServer.DAL.CheckListDataAccess())
            {
                if (serverBLL == null)
                    throw new ArgumentNullException();

                this.ServerBLLObject = serverBLL;
            }

            public CheckListDataManager(BureauServer.DAL.ICheckListDataAccess dataAccess)
            {
                if (dataAccess == null)
                    throw new ArgumentNullException();

                _dataAccess = dataAccess;
            }

            #endregion // Constructor(s)

            public bool IsOkToDelete(Guid id)
            {
                return true;
            }

            /// <summary>
            /// The result depends on the logged-in session: the current user's id and admin flag go
            /// to the data access. SessionData.ProgramUser must therefore be set.
            /// </summary>
            public ListOfCheckLists GetBOList(bool includeInactive)
            {
                return _dataAccess.GetCheckLists(
                    new BureauServer.DAL.CommonParams(this),
                    ServerBLLObject.SessionData.ProgramUser.ProgramUserId,
                    ServerBLLObject.SessionData.IsLoggedInAsAdmin,
                    includeInactive);
            }

            /// <summary>
            /// Returns the check lists containing a given activity;
            /// ActivityDataManager.IsOkToDelete uses this to block deleting an activity that is
            /// still in use.
            /// </summary>
            public List<CheckList> GetCheckLists(Guid activityId)
            {
                return _dataAccess.GetCheckListsWithActivity(new BureauServer.DAL.CommonParams(this), activityId);
            }

            public void RemoveRetiredOnlineServiceColumns()
            {
                _dataAccess.RemoveRetiredOnlineServiceColumns(new BureauServer.DAL.CommonParams(this));
            }

            #region Get

            /// <summary>
            /// The owner is set to the session user, which is the owner Insert later insists on.
            /// </summary>
            public CheckList GetNew()
            {
                return new CheckList()
                {
                    IsNew = true,
                    ProgramUserId = this.ServerBLLObject.SessionData.ProgramUser.ProgramUserId
                };
            }

            /// <summary>
            /// Copies the source list and its columns into new instances while leaving their id
            /// properties uncopied. The copy is reassigned to the current user so that Insert's
            /// owner check accepts it.
            /// </summary>
            public CheckList GetNewCopy(CheckList checkListToCopy)
            {
                // Note: Use new instance to observe Dirty/Error tracking
                var newCopy = new CheckList();

                // With a null source, the result is only flagged IsNew; ProgramUserId is not
                // assigned on that path.
                if (checkListToCopy != null)
                {
                    // Copy all original CheckList property values except Guid.
                    Util.Object.ObjectHelper.AssignViaReflection(newCopy, checkListToCopy, "CheckListId");

                    // Copy the CheckList columns, all property values except their Guid.
                    foreach (var col in checkListToCopy.CheckListColumns)
                    {
                        // Each column is rebuilt as a new instance with its CheckListColumnId
                        // excluded from the copy. No new column id is assigned here.
                        var newColumn = new CheckListColumn();
                        Util.Object.ObjectHelper.AssignViaReflection(newColumn, col, "CheckListColumnId");

                        newCopy.CheckListColumns.Add(newColumn);
                    }

                    // This overwrites the owner copied by reflection. For example, copying another
                    // user's list yields a list owned by the caller.
                    newCopy.ProgramUserId = ServerBLLObject.SessionData.ProgramUser.ProgramUserId;
                }
                newCopy.IsNew = true;
                return newCopy;
            }

            /// <summary>
            /// Loads one check list row, then its columns joined with activity and mission data,
            /// ordered by ColumnNo. Returns null when GetDataRow finds no row.
            /// </summary>
            public CheckList Get(Guid id)
            {
                string sql = string.Format(@"SELECT * FROM CheckLists WHERE CheckListId = {0}", id.ToStringSQL());
                // Declared as object because GetDataRow takes it by ref as object; it is cast back
                // to CheckList after the row is parsed.
                object drParser = new CheckList();

                if (!this.GetDataRow("CheckLists", sql, ref drParser))
                    return null;

                var newCheckList = drParser as CheckList;

                // The LEFT OUTER JOINs keep columns whose activity or mission has no match; those
                // rows get null activity and mission fields instead of being dropped.
                newCheckList.CheckListColumns = this.LoadChildren<CheckListColumn>(newCheckList.CheckListId, 
                    "SELECT CLC.*, \n" + 
                    "A.Name AS ActivityName, A.ShortName AS ActivityShortName, A.ActivityType, A.UserDefined, \n" +
                    "M.Name AS MissionName, M.MissionCode \n" +
                    "FROM CheckListColumns AS CLC \n" +
                    "LEFT OUTER JOIN Activities AS A ON A.ActivityId = CLC.ActivityId \n" +
                    "LEFT OUTER JOIN Missions AS M ON M.MissionId = A.MissionId \n" +
                    string.Format( "WHERE CheckListId = {0} ORDER BY CLC.ColumnNo", id.ToStringSQL()));

                return newCheckList;
            }
            #endregion // Get

            #region Update and Insert (Save) lista

            /// <summary>
            /// checkListId is nullable and passed through unchanged to the data access.
            /// </summary>
            public bool IsCheckListNameUsed(string checkListName, Guid? checkListId)
            {
                return _dataAccess.IsCheckListNameUsed(new BureauServer.DAL.CommonParams(this), checkListName, checkListId);
            }

            public OpStatus Delete(Guid id)
            {
                if (!IsOkToDelete(id))
                    return new OpStatus(OpStatus.eErrorCode.Unknown, "Bevakningslistan gick ej att ta bort.");

                return _dataAccess.DeleteCheckList(new BureauServer.DAL.CommonParams(this), id);
            }

            /// <summary>
            /// Builds an UPDATE for changed CheckList fields by comparing OriginalBusinessObject
            /// with the edited object, keyed by the original's unique id. Column changes are then
            /// derived from the original and current column lists, and the whole batch runs at
            /// once. OriginalBusinessObject must be a CheckList; otherwise the cast yields null and
            /// the resulting exception is turned into a failure status.
            /// </summary>
            public OpStatus Update(CheckList updatedCheckList)
            {
                try
                {
                    // A failed Validate stops the save only when HasError is set.
                    if (!updatedCheckList.Validate(this.ServerBLLObject))
                    {
                        if (updatedCheckList.HasError)
                            return new OpStatus(OpStatus.eErrorCode.Unknown, "Fel vid spara bevakningslista:\r\n" + updatedCheckList.GetErrorTexts(), String.Empty);
                    }

                    var commonParams = new BureauServer.DAL.CommonParams(this);
                    string sql = DAL.DataAccessBase.CreateUpdateSQLFromObjectDifferences(commonParams.SqlConnection,
                        "CheckLists",
                        "CheckListId",
                        updatedCheckList.OriginalBusinessObject.GetUniqueId(),
                        updatedCheckList.OriginalBusinessObject,
                        updatedCheckList);

                    // Child SQL is generated by comparing the original column list with the
                    // current one under the given parent id, and is appended to the parent
                    // statement.
                    sql += GetApplyChildChangesSQL<CheckListColumn>(
                        commonParams.SqlConnection,
                        "CheckListColumns",
                        "CheckListColumnId",
                        "CheckListId",
                        updatedCheckList.CheckListId,
                        (updatedCheckList.OriginalBusinessObject as CheckList).CheckListColumns,
                        updatedCheckList.CheckListColumns);

                    // When nothing differs, no SQL runs, the snapshot is kept and the success
                    // message is still returned.
                    if (sql.Length > 0)
                    {
                        // A result of 0 from ExecuteSQL is treated as a failed save.
                        if (ExecuteSQL(commonParams.SqlConnection, sql) == 0)
                            return new OpStatus(OpStatus.eErrorCode.Unknown, String.Format("Fel, kan inte spara bevakningslistan, ExecuteSQL returnerade 0.\nsql", sql));
                        // The snapshot is cleared only after a successful execution, so the saved
                        // object no longer holds its pre-edit state.
                        updatedCheckList.OriginalBusinessObject = null;
                    }
                }
                catch (Exception e)
                {
                    return new OpStatus(OpStatus.eErrorCode.Unknown, "Det gick inte att uppdatera bevakningslistan.", "Exception: " + e.ToString());
                }

                return new OpStatus(updatedCheckList.CheckListName + " har uppdaterats i registret.");
            }

            /// <summary>
            /// Validates, enforces that the list belongs to the session user, stamps the session
            /// bureau, then inserts the list and its columns in one SQL batch. newUniqueId is set
            /// only when that batch ran and ExecuteSQL returned non-zero.
            /// </summary>
            public OpStatus Insert(CheckList newCheckList, out Guid newUniqueId)
            {
                string infoText = String.Empty;
                newUniqueId = Guid.Empty;
                try
                {
                    if (!newCheckList.Validate(this.ServerBLLObject))
                    {
                        if (newCheckList.HasError)
                            return new OpStatus(OpStatus.eErrorCode.Unknown, "Fel vid skapa bevakningslista:\r\n" + newCheckList.GetErrorTexts(), String.Empty);
                    }

                    // A list whose ProgramUserId differs from the session user is refused; GetNew
                    // and GetNewCopy both set the session user, so lists from them pass.
                    if (newCheckList.ProgramUserId != ServerBLLObject.SessionData.ProgramUser.ProgramUserId)
                    {
                        return new OpStatus(OpStatus.eErrorCode.Unknown, "Fel vid skapa bevakningslista:\r\n" + "Försök att spara annan ägare till bevakningslistan.", String.Empty);
                    }

                    // Any BureauId already on the object is replaced by the session bureau.
                    newCheckList.BureauId = ServerBLLObject.SessionData.Bureau.BureauId;
                    // Ids left empty by GetNewCopy get a fresh Guid here before the SQL is built.
                    if (newCheckList.CheckListId.Equals(Guid.Empty))
                        newCheckList.CheckListId = Guid.NewGuid();

                    var commonParams = new BureauServer.DAL.CommonParams(this);
                    string sql = DAL.DataAccessBase.CreateInsertSQLFromObject(commonParams.SqlConnection,
                                            "CheckLists",
                                            newCheckList);

                    // The current columns are compared against an empty original list, and the
                    // resulting SQL is appended after the INSERT for the list.
                    sql += GetApplyChildChangesSQL<CheckListColumn>(
                        commonParams.SqlConnection,
                        "CheckListColumns",
                        "CheckListColumnId",
                        "CheckListId",
                        newCheckList.CheckListId,
                        new List<CheckListColumn>(),
                        newCheckList.CheckListColumns);

                    // If no SQL was produced, newUniqueId stays Guid.Empty and the returned status
                    // carries an empty info text.
                    if (sql.Length > 0)
                    {
                        if (ExecuteSQL(commonParams.SqlConnection, sql) == 0)
                            return new OpStatus(OpStatus.eErrorCode.Unknown, String.Format("Fel, kan inte spara bevakningslistan, ExecuteSQL returnerade 0.\nsql", sql));
                        newUniqueId = newCheckList.CheckListId;
                        infoText = newCheckList.CheckListName + " har lagts till.";
                    }
                }
                catch (Exception e)
                {
                    Util.Diagnostics.Debug.ExceptionAlert(e);
                    return new OpStatus(OpStatus.eErrorCode.Unknown, String.Format("Det gick inte att spara bevakningslistan."), "Exception: " + e.ToString());
                }
                return new OpStatus(infoText);
            }

            #endregion Update and Insert (Save) lista
        }

        /// <summary>
        /// Reads and deletes CheckOut records through ICheckOutDataAccess. Read failures are traced
        /// and replaced by empty results rather than thrown.
        /// </summary>
        public class CheckOutDataManager : BLLBase
        {
            #region Class Variables

            BureauServer.DAL.ICheckOutDataAccess _dataAccess;

            #endregion // Class Variables

            #region Constructor(s)

            public CheckOutDataManager(ServerBLL serverBLL)
                : this(new BureauServer.DAL.CheckOutDataAccess())
            {
                if (serverBLL == null)
                    throw new ArgumentNullException();

                this.ServerBLLObject = serverBLL;
            }

            public CheckOutDataManager(BureauServer.DAL.ICheckOutDataAccess dataAccess)
            {
                if (dataAccess == null)
                    throw new ArgumentNullException();

                _dataAccess = dataAccess;
            }

            #endregion // Constructor(s)

            public bool IsOkToDelete(Guid id)
            {
                return true;
            }

            /// <summary>
            /// Mission and user are passed as Guid.Empty. On an exception an empty list is
            /// returned, so callers cannot tell a failure from a customer with no check-outs.
            /// </summary>
            public List<CheckOut> GetCheckOuts(Guid customerId)
            {
                try
                {
                    return _dataAccess.GetCustomerCheckOuts(new BureauServer.DAL.CommonParams(this), customerId, Guid.Empty, Guid.Empty);
                }
                catch (Exception)
                {
                    Util.Diagnostics.Trace.Write("Error in GetCheckOuts: 1) check Connectionstring MiriVia.DatabaseServerInstance. 2) Check if all databases are converted and up to date.");
                    return new List<CheckOut>();
                }
            }

            /// <summary>
            /// Uses the caller's connection, database name, bureau and user instead of this
            /// manager's session context. All three filter ids are Guid.Empty.
            /// </summary>
            public List<CheckOut> GetCheckOuts( SqlConnection sqlConnection, string databaseName, Guid bureauId, ProgramUser programUser)
            {
                try
                {
                    var commonParams = new BureauServer.DAL.CommonParams(sqlConnection, databaseName, bureauId, programUser);
                    return _dataAccess.GetCustomerCheckOuts(commonParams, Guid.Empty, Guid.Empty, Guid.Empty);
                }
                catch (Exception)
                {
                    Util.Diagnostics.Trace.Write("Error in GetCheckOuts: 1) check Connectionstring MiriVia.DatabaseServerInstance. 2) Check if all databases are converted and up to date.");
                    return new List<CheckOut>();
                }
            }

            #region GetMissionCheckOuts

            /// <summary>
            /// Same fallback as GetCheckOuts: an exception yields an empty list after tracing.
            /// </summary>
            public List<CheckOut> GetMissionCheckOuts(Guid customerId, Guid missionId)
            {
                List<CheckOut> checkOuts = new List<CheckOut>();
                try
                {
                    return _dataAccess.GetCustomerCheckOuts(new BureauServer.DAL.CommonParams(this), customerId, missionId, Guid.Empty);
                }
                catch (Exception)
                {
                    Util.Diagnostics.Trace.Write("Error in GetMissionCheckOuts: 1) check Connectionstring MiriVia.DatabaseServerInstance. 2) Check if all databases are converted and up to date.");
                    return new List<CheckOut>();
                }
            }

            /// <summary>
            /// Returns a check-out only when exactly one row matches. For example, two matching
            /// rows, no rows or an exception all give null.
            /// </summary>
            public CheckOut GetProgramUserMissionCheckOut(Guid customerId, Guid programUserId, Guid missionId)
            {
                List<CheckOut> checkOuts = new List<CheckOut>();
                try
                {
                    checkOuts = _dataAccess.GetCustomerCheckOuts(new BureauServer.DAL.CommonParams(this), customerId, missionId, programUserId);
                }
                catch (Exception)
                {
                    Util.Diagnostics.Trace.Write("Error in GetProgramUserMissionCheckOut: 1) check Connectionstring MiriVia.DatabaseServerInstance. 2) Check if all databases are converted and up to date.");
                }

                if (checkOuts.Count == 1)
                    return checkOuts[0];
                else
                    return null;
            }
            #endregion

            #region HasLocalMissionData

            /// <summary>
            /// Gives false without querying when AppInfo.IsCheckInOutPossible is false, and also
            /// when the query throws.
            /// </summary>
            public bool HasLocalMissionData(Guid programUserId)
            {
                try
                {
                    if (AppInfo.IsCheckInOutPossible)
                    {
                        return _dataAccess.HasLocalMissionData(new BureauServer.DAL.CommonParams(this), programUserId);
                    }
                }
                catch (Exception)
                {
                    Util.Diagnostics.Trace.Write("Error in HasLocalMissionData: 1) check Connectionstring MiriVia.DatabaseServerInstance. 2) Check if all databases are converted and up to date.");
                }
                return false;
            }
            #endregion

            #region Insert, Update, Delete Check

            /// <summary>
            /// Runs only when SessionData.ServerDatabase is false; otherwise a Cancelled status is
            /// returned without calling the data access.
            /// </summary>
            public OpStatus DeleteCheckOutsByCustomer(Guid customerId)
            {
                if (!this.ServerBLLObject.SessionData.ServerDatabase)
                {
                    return _dataAccess.DeleteCheckOutsByCustomer(new BureauServer.DAL.CommonParams(this), customerId);
                }
                return new OpStatus(OpStatus.eErrorCode.Cancelled, "Otillåtet anrop i serverdatabas!");
            }

            /// <summary>
            /// Forwards the data-access result directly, so callers get only true or false with no
            /// error text.
            /// </summary>
            public bool Delete(Guid checkOutId)
            {
                return _dataAccess.Delete(new BureauServer.DAL.CommonParams(this), checkOutId);
            }

            #endregion Insert, Update, Delete Check
        }

        public partial class CheckPointDataManager : BLLBase
        {
            #region Class Variables

            /// <summary>
            /// Assigned by the data-access constructor, which the ServerBLL constructor chains to.
            /// </summary>
            BureauServer.DAL.ICheckPointDataAccess _dataAccess;

            #endregion // Class Variables

            #region Constructor(s)

            /// <summary>
            /// The default CheckPointDataAccess is built before serverBLL is checked, as in the
            /// other managers.
            /// </summary>
            public CheckPointDataManager(ServerBLL serverBLL)
                : this(new BureauServer.DAL.CheckPointDataAccess())
            {
                if (serverBLL == null)
                    throw new ArgumentNullException();

                this.ServerBLLObject = serverBLL;
            }

            public CheckPointDataManager(BureauServer.DAL.ICheckPointDataAccess dataAccess)
            {
                if (dataAccess == null)
                    throw new ArgumentNullException();

                _dataAccess = dataAccess;
            }

            #endregion // Constructor(s)

            public bool IsOkToDelete(Guid id)
            {
                return true;
            }

            /// <summary>
            /// The four year-range queries are direct pass-throughs; what they return when no
            /// checkpoints exist is decided by the data access.
            /// </summary>
            public int GetMinYearRegisteredForYearPeriod()
            {
                return _dataAccess.GetMinYearRegisteredForYearPeriod(new BureauServer.DAL.CommonParams(this));
            }

            public int GetMaxYearRegisteredForYearPeriod()
            {
                return _dataAccess.GetMaxYearRegisteredForYearPeriod(new BureauServer.DAL.CommonParams(this));
            }

            public int GetMinYearRegisteredForAccountingPeriod()
            {
                return _dataAccess.GetMinYearRegisteredForAccountingPeriod(new BureauServer.DAL.CommonParams(this));
            }

            public int GetMaxYearRegisteredForAccountingPeriod()
            {
                return _dataAccess.GetMaxYearRegisteredForAccountingPeriod(new BureauServer.DAL.CommonParams(this));
            }

            public List<CheckPoint> GetCustomerCheckPoints(Guid customerId, Guid missionId)
            {
                return _dataAccess.GetCheckPoints(new BureauServer.DAL.CommonParams(this), customerId, missionId);
            }

            /// <summary>
            /// Uses the fixed Mission.RekoId with GetCustomerCheckPoints, so the result is that
            /// customer's checkpoints for that one mission.
            /// </summary>
            public List<CheckPoint> GetRekoCheckPointList(Guid customerId)
            {
                return GetCustomerCheckPoints(customerId, Mission.RekoId);
            }

            /// <summary>
            /// excludePeriods is handed to the data access as given; its handling of a null or
            /// empty list is not decided here.
            /// </summary>
            public List<CheckPoint> GetCheckPointsForCustomerAndFiscalYear(Guid customerId, List<DateTime> excludePeriods)
            {
                return _dataAccess.GetCheckPointsForCustomerAndFiscalYear(new BureauServer.DAL.CommonParams(this), customerId, excludePeriods);
            }

            // Used for list.
            public List<CheckPoint> GetRespiteClaimedList(int incomeYear, bool onPaper)
            {
                return _dataAccess.GetCheckPointsRespiteClaimed(new BureauServer.DAL.CommonParams(this), incomeYear, onPaper);
            }

            // Used for list.
            public List<CheckPoint> GetRespiteClaimedAndIncomeTaxesSubmittedList(int incomeYear, bool onPaper)
            {
                return _dataAccess.GetCheckPointsRespiteClaimedIncomeTaxesSubmitted(new BureauServer.DAL.CommonParams(this), incomeYear, onPaper);
            }

            #region Statistics

            /// <summary>
            /// All four out values are filled by the data access for the fromDate to toDate range;
            /// this method adds no logic of its own.
            /// </summary>
            public void GetIncomeTaxSubmitStatistics(DateTime fromDate, DateTime toDate, out int count, out int forms, out int eSign, out int sumitted)
            {
                _dataAccess.GetIncomeTaxSubmitStatistics(new BureauServer.DAL.CommonParams(this), fromDate, toDate, out count, out forms, out eSign, out sumitted);
            }
            #endregion Statistics
        }
    }
}
