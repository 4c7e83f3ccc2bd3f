/*
 * Wraps bureau data access with validation, conversion of failures into status objects, and
 * follow-up work for the server business layer. Each data call builds a fresh CommonParams from
 * this manager. The ServerBLL set by the public constructor supplies session data, settings and
 * the validation context. Update runs adjust, validate, the DatabaseInfoHelper name step and the
 * store call, then compares the bureau against its OriginalBusinessObject before clearing it;
 * Insert runs adjust, validate and store with a freshly generated id. ResetOnlineData clears
 * online identifiers in storage, on the session user and on the bureau, and calls Update when the
 * bureau has no original yet.
 */
using System;
using System.Data.SqlClient;
using BureauServer.Helpers;
using BureauServer.BusinessObjects;
using Util.Diagnostics;
using BureauServer.DAL;

namespace BureauServer
{
    public partial class ServerBLL: IServerBLL
    {
        /// <summary>
        /// Handles bureau records.
        /// </summary>
        public class BureauDataManager : BLLBase
        {

            /// <summary>
            /// Set once by the injecting constructor and used by every data call, so it is not null
            /// after construction.
            /// </summary>
            IBureauDataAccess _dataAccess;

            /// <summary>
            /// Chains to the injecting constructor with a default BureauDataAccess, then stores the
            /// ServerBLL that later calls read session data and settings from. The chained
            /// constructor runs first, so a BureauDataAccess is created even when serverBLL turns
            /// out to be null.
            /// </summary>
            public BureauDataManager(ServerBLL serverBLL)
                : this(new BureauDataAccess())
            {
                if (serverBLL == null)
                {
                    throw new ArgumentNullException();
                }

                this.ServerBLLObject = serverBLL;
            }


            /// <summary>
            /// Does not assign ServerBLLObject, so methods that read session data or pass
            /// ServerBLLObject need it assigned separately.
            /// </summary>
            public BureauDataManager(IBureauDataAccess dataAccess)
            {
                if (dataAccess == null)
                {
                    throw new ArgumentNullException();
                }

                _dataAccess = dataAccess;
            }

            /// <summary>
            /// Indicates whether or not it is ok to delete the active bureau.
            /// </summary>
            public bool IsOkToDelete(Guid id)
            {
                // Always answers false, so callers that consult it never get permission to delete
                // a bureau.
                return false;
            } // BureauIsOkToDelete

            /// <summary>
			/// Retrieve the active bureau in database.
			/// </summary>
			public Bureau Get(Guid bureauId)
            {
                // Passes skipDebugAlert as false, so a failure raises a debug alert as well as a
                // trace line.
                return Get(bureauId, false);
            }

            /// <summary>
            /// Retrieve the active bureau in database.
            /// </summary>
            public Bureau Get(Guid bureauId, bool skipDebugAlert)
            {
                // Any exception is traced and swallowed and the method then returns null, so
                // callers must treat null as a failed lookup.
                try
                {
                    return _dataAccess.GetBureau(new CommonParams(this));
                }
                catch (Exception exc)
                {
                    Trace.Write(string.Format("BusinessObjects.Bureau.Get: exception {0}", exc));

                    // skipDebugAlert only suppresses the alert; the trace line above is written on
                    // every failure.
                    if (!skipDebugAlert)
                    {
                        Debug.ExceptionAlert(exc);
                    }
                }

                return null;
            }

            public BureauMoreInfo GetBureauMoreInfo(SqlConnection saConnection, Guid bureauId)
            {
                // ServerBLLObject must be set here, because the database name comes from its
                // session data; the caller's connection is passed straight through.
                return _dataAccess.GetBureauMoreInfo(saConnection, bureauId, this.ServerBLLObject.SessionData.DatabaseName);
            }


            /// <summary>
            /// Updates the records for the given bureau.
            /// </summary>
            public OpStatus Update(Bureau updatedBureau)
            {
                try
                {
                    // Adjustment runs before validation, so Validate checks the adjusted values.
                    updatedBureau.AdjustBeforeSave(ServerBLLObject);

                    // A false Validate stops the save only when HasError is also set; a false
                    // result with no errors falls through and the bureau is still saved.
                    if (!updatedBureau.Validate(this.ServerBLLObject))
                    {
                        if (updatedBureau.HasError)
                        {
                            return new OpStatus(OpStatus.eErrorCode.Unknown, "Fel vid spara byrå:\r\n" + updatedBureau.GetErrorTexts(), string.Empty);
                        }
                    }

                    try
                    {
                        // The name goes through a local because a property cannot be passed by
                        // ref; UpdateCompanyName receives it together with Active, and whatever it
                        // leaves there is written back before saving.
                        var dbName = updatedBureau.Name;
                        DatabaseInfoHelper.UpdateCompanyName(ref dbName, updatedBureau.Active, this.ServerBLLObject);
                        updatedBureau.Name = dbName;
                    }
                    catch (Exception exDb)
                    {
                        // Failures in the name step only raise an alert, so the save continues
                        // with the bureau's current name.
                        Debug.ExceptionAlert(exDb);
                    }

                    // A non-OK status from storage is returned as it is, which skips the
                    // task-notice check and leaves OriginalBusinessObject in place.
                    var opStatus = _dataAccess.UpdateBureau(new CommonParams(this), updatedBureau);
                    if (!opStatus.IsOK)
                        return opStatus;

                    // This must run before the next line clears OriginalBusinessObject, because it
                    // compares the saved bureau against that original.
                    HandleTaskNotices(updatedBureau, updatedBureau.OriginalBusinessObject as Bureau);
                    updatedBureau.OriginalBusinessObject = null;
                }
                catch (Exception exc)
                {
                    // Any exception, including one from adjustment or validation, becomes an
                    // Unknown status with the exception text as detail.
                    return new OpStatus(OpStatus.eErrorCode.Unknown, "Det gick inte att uppdatera byrån.", "Exception: " + exc.ToString());
                }

                return new OpStatus(updatedBureau.Name + " har uppdaterats i byråregistret.");
            }

            private void HandleTaskNotices(Bureau updatedBureau, Bureau oriBureau)
            {
                // Only a change in NoParticipantCheck between the saved and the original bureau
                // marks the task notices as dirty.
                if (updatedBureau.NoParticipantCheck != oriBureau.NoParticipantCheck)
                    ServerBLLObject.Galbemex_BureauAppSettings.SetTaskNoticeDirty();
            }


            /// <summary>
            /// Inserts a new bureau.
            /// </summary>
            public OpStatus Insert(Bureau newBureau, out Guid newUniqueId)
            {
                // Assigned first because an out parameter must be set on every return path,
                // including the validation-failure return.
                newUniqueId = Guid.Empty;
                string messageList;

                try
                {
                    newBureau.AdjustBeforeSave(ServerBLLObject);

                    // Kolla om det nya objektet är korrekt ifyllt
                    if (!newBureau.Validate(this.ServerBLLObject))
                    {
                        if (newBureau.HasError)
                        {
                            return new OpStatus(OpStatus.eErrorCode.Unknown, "Fel vid skapa byrå:\r\n" + newBureau.GetErrorTexts(), string.Empty);
                        }
                    }

                    // A new id is always generated here and overwrites any id the caller set; it
                    // reaches newUniqueId only after the insert reports OK.
                    newBureau.BureauId = System.Guid.NewGuid();
                    OpStatus opStatus = _dataAccess.InsertBureau(new CommonParams(this), newBureau);
                    if (!opStatus.IsOK)
                        return opStatus;

                    newUniqueId = newBureau.BureauId;
                    messageList = newBureau.Name + " har lagts till i byråregistret.";
                }
                catch (Exception exc)
                {
                    newUniqueId = Guid.Empty;
                    return new OpStatus(OpStatus.eErrorCode.Unknown,
                                        "Det gick inte att spara den nya byrån.", "Exception: " + exc.ToString());
                }

                return new OpStatus(messageList);
            } // BureauInsert

            // Uppdaterar speciella OnlineBureauGuid för aktuell Bureau och Uppdaterar Online till tomma
            // Raderar alla åtkomster i Buro-OnlineMyPage men behåller händelser
            public bool ResetOnlineData(Bureau bureau)
            {
                try
                {
                    bool saveBureau = false;
                    // Storage is reset first; if that fails, nothing in memory is touched and
                    // false is returned.
                    if (!_dataAccess.ResetOnlineData(new CommonParams(this)))
                        return false;

                    // The session user's online id is cleared before any bureau save, so it stays
                    // cleared even if the Update below fails.
                    ServerBLLObject.SessionData.ProgramUser.OnlineUserGuid = null;
                    // With no original, the bureau is prepared for update and saved here; when an
                    // original exists, only OnlineBureauGuid is cleared in memory and true is
                    // returned without saving.
                    if (bureau.OriginalBusinessObject == null)
                    {
                        // Om vi har uppdaterat en post, skall inte oroginal visa på detta Bureau
                        // Så se till att vi uppdaterar OnlineBureaGuid för denna post
                        bureau.PrepareForUpdate(); // fixa period nr, anglä orginal
                        saveBureau = true;
                    }

                    bureau.OnlineBureauGuid = null;

                    if (saveBureau)
                    {
                        // Update clears OriginalBusinessObject when it succeeds; a failed update
                        // falls through to return false.
                        if (Update(bureau).IsOK)
                        {
                            return true;
                        }
                    }
                    else
                    {
                        return true;
                    }
                }
                catch (Exception)
                {
                }
                // Exceptions caught above also end here, so every failure is reported only as
                // false.
                return false;
            } // ResetOnlineData
        }
    }
}
