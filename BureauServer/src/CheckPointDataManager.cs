/*
 * Checkpoint operations for the server business layer: lookups that pass filters to the
 * data-access layer, single and batched inserts, updates, deletions, and a toggle routine for
 * checked and active flags. Every data call receives a new CommonParams built from this manager,
 * and ServerBLLObject supplies the validation context and the signing user. Insert wraps
 * BatchInsert between StartBatch and CommitBatch, and callers that use BatchInsert directly follow
 * the same order. SaveCheckPointChange reads the stored checkpoint and then picks insert, update,
 * delete or nothing from what exists and which flag was requested, reusing Insert, Update and
 * Delete for the writes.
 */
using System;
using System.Collections.Generic;
using Util.Diagnostics;
using BureauServer.BusinessObjects;
using BureauServer.DAL;

namespace BureauServer
{
    public partial class ServerBLL : IServerBLL
    {
        public partial class CheckPointDataManager : BLLBase
        {
            public List<CheckPoint> GetCOMRelatedCheckPoints(string customerNo, Guid missionId, string startDate, string endDate)
            {
                return _dataAccess.GetCOMRelatedCheckPoints(new CommonParams(this), customerNo, missionId, startDate, endDate);
            }

            public CheckPoint GetNew()
            {
                // Only marks the object as new; every other field keeps its constructor default.
                return new CheckPoint() { IsNew = true };
            }

            public OpStatus Delete(CheckPoint checkPoint)
            {
                try
                {
                    string errorMsg;
                    // A delete refused by the checkpoint's own check returns that message before
                    // storage is touched.
                    if (!checkPoint.ValidateBeforeDelete(ServerBLLObject, out errorMsg))
                    {
                        return new OpStatus(OpStatus.eErrorCode.Unknown, errorMsg);
                    }

                    // A false result from storage is turned into an exception, so it reaches the
                    // same catch and status as other failures.
                    if (!_dataAccess.DeleteCheckPoint(new CommonParams(this), checkPoint.CheckPointId))
                    {
                        throw new Exception("Error from DeleteCheckPoint.");
                    }

                    return new OpStatus("Bevakningspunkten har tagits bort.");
                }
                catch (Exception exc)
                {
                    return new OpStatus(OpStatus.eErrorCode.Unknown, "Det gick inte att ta bort bevakningspunkten.", "Exception: " + exc.ToString());
                }
            } // Delete


            public List<CheckPoint> GetAccountingPeriodList(bool accounting, bool salaries, bool vatAndEmploymentTaxes, DateTime selectedMonth)
            {
                // Months are encoded as year*100+month; for a selectedMonth in January,
                // AddMonths(-1) rolls back to December of the previous year, giving
                // (year-1)*100+12 and not year*100+0.
                var previousMonth = selectedMonth.AddMonths(-1);
                var previousMonthDate = previousMonth.Year * 100 + previousMonth.Month;
                var currentMonth = selectedMonth.Year * 100 + selectedMonth.Month;
                var nextMonthDate = selectedMonth.Year * 100 + selectedMonth.Month;

                return _dataAccess.GetAccountingCheckPoints(new CommonParams(this), accounting, salaries, vatAndEmploymentTaxes, previousMonthDate, currentMonth, nextMonthDate);
            }

            public List<CheckPoint> GetYearPeriodMissions(bool includeInactive, List<CheckListColumn> checkListColumns, DateTime fromDate, DateTime toDate)
            {
                // The returned id must be handed to PerformanceTestStop; an exception from the
                // data call skips the stop.
                int perfTestId = Trace.PerformanceTestStart("GetYearPeriodMissions");
                // Dates are encoded at day precision as year*10000+month*100+day, so a date in
                // month 7 on day 5 becomes year*10000+705.
                var fromDateInt = fromDate.Year * 10000 + fromDate.Month * 100 + fromDate.Day;
                var toDateInt = toDate.Year * 10000 + toDate.Month * 100 + toDate.Day;

                // Kolla vilka bevakningspunkter/bevakningslistekolumner som finns
                bool accounting = checkListColumns.Exists(f => f.MissionCode == MissionEnum.AnnualAccounting);
                bool corpGroup = checkListColumns.Exists(f => f.MissionCode == MissionEnum.CorpGroupAccounting);
                bool audit = checkListColumns.Exists(f => f.MissionCode == MissionEnum.Auditing);
                bool incomeTax = checkListColumns.Exists(f => f.MissionCode == MissionEnum.IncomeTaxes);
                bool incomeTaxStatement = checkListColumns.Exists(f => f.MissionCode == MissionEnum.StatementOfIncome);
                bool incomeTaxStatementEF = checkListColumns.Exists(f => f.MissionCode == MissionEnum.ContractInsurance);
                bool incomeTaxStatementRek = checkListColumns.Exists(f => f.MissionCode == MissionEnum.StatementOfRevenue);
                bool incomeTaxStatementRan = checkListColumns.Exists(f => f.MissionCode == MissionEnum.StatementOfInterest);
                bool incomeTaxStatementGrans = checkListColumns.Exists(f => f.MissionCode == MissionEnum.DividendLimitSmallCompany);
                bool reko = checkListColumns.Exists(f => f.MissionCode == MissionEnum.Reko);
                // The range is passed both as DateTime values and as the integer encodings,
                // together with all ten mission flags.
                var list = _dataAccess.GetCheckPointsWithYearPeriodMissions(new CommonParams(this), includeInactive, fromDate, toDate, fromDateInt, toDateInt, accounting, corpGroup, audit, incomeTax, incomeTaxStatement, incomeTaxStatementEF, incomeTaxStatementRek, incomeTaxStatementRan, incomeTaxStatementGrans, reko);

                Trace.PerformanceTestStop(perfTestId);
                return list;
            } // GetYearPeriodMissions

            public List<DateTime> GetIncomeTaxExportedDates(DateTime fromDate, DateTime toDate)
            {
                return _dataAccess.GetIncomeTaxExportedDates(new CommonParams(this), fromDate, toDate);
            }

            public List<DateTime> GetRespiteExportedDates(int year)
            {
                return _dataAccess.GetRespiteExportedDates(new CommonParams(this), year);
            }

            // Tar bort checkpoints vars CustomerMission datum finns i dateList
            public OpStatus DeleteListOfCheckPoints(List<DateTime> dateList, bool isRespiteDlg, DateTime fromDate, DateTime toDate)
            {
                // Stops at the first date that fails and returns an error; deletions already made
                // for earlier dates stay in place. An empty list returns a default OpStatus
                // without calling storage.
                foreach (var item in dateList)
                {
                    // isRespiteDlg picks the same delete for every date, and the same fromDate and
                    // toDate bound each call.
                    if (isRespiteDlg)
                    {
                        var result = _dataAccess.DeleteListOfRespiteCheckPoints(new CommonParams(this), item, fromDate, toDate);
                        if (!result)
                            return new OpStatus(OpStatus.eErrorCode.Unknown, "Fel vid DeleteListOfRespiteCheckPoints");
                    }
                    else
                    {
                        var result = _dataAccess.DeleteListOfIncomeTaxCheckPoints(new CommonParams(this), item, fromDate, toDate);
                        if (!result)
                            return new OpStatus(OpStatus.eErrorCode.Unknown, "Fel vid DeleteListOfIncomeTaxCheckPoints");
                    }
                }
                return new OpStatus();
            }

            public OpStatus DeleteCheckPointsByCustomer(Guid customerId)
            {
                // Deletion by customer runs only when the session is not on a server database;
                // otherwise a Cancelled status is returned and storage is not called.
                if (!ServerBLLObject.SessionData.ServerDatabase)
                    return _dataAccess.DeleteCheckPointsByCustomer(new CommonParams(this), customerId);

                return new OpStatus(OpStatus.eErrorCode.Cancelled, "Otillåtet anrop i serverdatabas!");

            } // DeleteCheckPointsByCustomer

            public OpStatus DeleteCheckPointByCustomerActivityAndPeriod(Guid customerId, Guid activityId, int period)
            {
                return _dataAccess.DeleteCheckPointByCustomerActivityAndPeriod(new CommonParams(this), customerId, activityId, period);
            } // DeleteCheckPointByCustomerActivityAndPeriod

            public OpStatus Update(CheckPoint updatedCheckPoint)
            {
                // Unlike the insert paths, nothing here catches exceptions, so failures from
                // adjustment, validation or storage reach the caller.
                updatedCheckPoint.AdjustBeforeSave(ServerBLLObject);

                // As in the other save paths, a false Validate blocks the save only when HasError
                // is also set.
                if (!updatedCheckPoint.Validate(ServerBLLObject))
                {
                    if (updatedCheckPoint.HasError)
                    {
                        return new OpStatus(OpStatus.eErrorCode.Unknown, "Fel vid spara bevakningspunkt:\r\n" + updatedCheckPoint.GetErrorTexts(), string.Empty);
                    }
                }

                return _dataAccess.UpdateCheckPoint(new CommonParams(this), updatedCheckPoint);
            }

            // Lägg till en ny bevakningstyp med tillhörande datum
            public OpStatus Insert(CheckPoint newCheckPoint, out Guid newUniqueId)
            {
                newUniqueId = Guid.Empty;
                string messageList;
                try
                {
                    // Runs the insert as a one-item batch; the commit runs only when BatchInsert
                    // reports OK.
                    StartBatch();
                    var opStatus = BatchInsert(newCheckPoint, out newUniqueId);
                    if (!opStatus.IsOK)
                    {
                        return opStatus;
                    }

                    // newUniqueId already holds the id set by BatchInsert here, even if this
                    // commit then fails.
                    opStatus = CommitBatch();
                    if (!opStatus.IsOK)
                    {
                        return opStatus;
                    }

                    messageList = "Bevakningspunkten har lagts till.";

                }
                catch (Exception exc)
                {
                    return new OpStatus(OpStatus.eErrorCode.Unknown,
                                        "Det gick inte att spara kolumnen i bevakningslistan.", "Exception: " + exc.ToString());
                }

                return new OpStatus(messageList);
            } // Insert

            public CheckPoint GetCheckPoint(Guid customerId, Guid activityId, short period)
            {
                return _dataAccess.GetCheckPoint(new CommonParams(this), customerId, activityId, period);
            }

            public OpStatus SaveRekoCheckPoint(Guid customerId, Guid rekoActivity, short year, bool isChecked)
            {
                return this.SaveCheckPointChange(customerId, rekoActivity, year, isChecked, null);
            }

            /// <summary>
            /// Shared by SaveRekoCheckPoint and SaveRekoCheckPointActiveFlag, which each pass
            /// exactly one of isChecked and active. The year is stored as the checkpoint period.
            /// Checking or deactivating creates or edits a checkpoint. Unchecking or activating
            /// deletes an existing checkpoint, or reverts the flag on it.
            /// </summary>
            private OpStatus SaveCheckPointChange(Guid customerId, Guid rekoActivity, short year, bool? isChecked, bool? active)
            {
                // Years outside 1900..2999 throw instead of returning a status.
                if (year < 1900 || year > 2999) throw new Exception("Unexpected param error (SaveRekoCheckPoint).");
                OpStatus retStatus;
                CheckPoint cp = this.GetCheckPoint(customerId, rekoActivity, year);
                var isExistent = cp != null;
                // Write branch. SaveRekoCheckPoint with true gives isChecked=true and active=null,
                // so this branch runs; SaveRekoCheckPointActiveFlag with true gives active=true,
                // which goes to the else branch.
                if ((isChecked.HasValue && isChecked.Value) || (active.HasValue && !active.Value))
                {
                    if (!isExistent)
                    {
                        // A new checkpoint starts active; the deactivation path sets Active to
                        // false just below.
                        cp = new CheckPoint();
                        cp.CustomerId = customerId;
                        cp.ActivityId = rekoActivity;
                        cp.Period = year;
                        cp.Active = true;
                    }
                    else
                    {
                        // An existing checkpoint is prepared for edit before any of its fields
                        // change.
                        cp.PrepareForEdit();
                    }
                    // In this branch a non-null isChecked is always true, so this records the
                    // signing time and the session user's id and signature.
                    if (isChecked.HasValue)
                    {
                        cp.SignedDate = DateTime.Now;
                        cp.ProgramUserId = ServerBLLObject.SessionData.ProgramUser.ProgramUserId;
                        cp.Signature = ServerBLLObject.SessionData.ProgramUser.Signature;
                    }
                    else
                    {
                        cp.Active = false;
                    }
                    if (!isExistent)
                    {
                        Guid newId;
                        // The id generated by the insert is not needed here; only the status is
                        // returned.
                        retStatus = this.Insert(cp, out newId);
                    }
                    else
                    {
                        retStatus = this.Update(cp);
                    }
                }
                else
                {
                    if (!isExistent)
                    {
                        // Nothing is stored and nothing needs to be set, so this is success
                        // without a storage call.
                        retStatus = new OpStatus();
                    }
                    else
                    {
                        bool doDelete;
                        // Unchecking deletes the checkpoint unless it is inactive; activating
                        // deletes it only when it is not checked. For example, unchecking an
                        // inactive checkpoint keeps it and clears the signature, while activating
                        // a checked one keeps it and sets Active to true.
                        if (isChecked.HasValue)
                        {
                            doDelete = !cp.Active.Equals(false);
                        }
                        else
                        {
                            doDelete = cp.IsChecked == false;
                        }
                        if (doDelete)
                        {
                            // Delete runs its own pre-delete check, so a refused delete comes back
                            // as this status.
                            retStatus = this.Delete(cp);
                        }
                        else
                        {
                            cp.PrepareForEdit();
                            if (isChecked.HasValue)
                            {
                                cp.SignedDate = null;
                                cp.ProgramUserId = null;
                                cp.Signature = null;
                            }
                            else
                            {
                                cp.Active = true;
                            }
                            retStatus = this.Update(cp);
                        }
                    }
                }
                return retStatus;
            }

            public OpStatus SaveRekoCheckPointActiveFlag(Guid customerId, Guid rekoActivity, short year, bool isActive)
            {
                return this.SaveCheckPointChange(customerId, rekoActivity, year, null, isActive);
            }

            public void StartBatch()
            {
                // Starts collecting inserts in the data-access layer; pair it with CommitBatch.
                _dataAccess.StartBatch();
            }

            public OpStatus CommitBatch()
            {
                return _dataAccess.CommitBatch(new CommonParams(this));
            }

            /// <summary>
            /// Does not start or commit a batch itself; it relies on the caller to call StartBatch
            /// before and CommitBatch after.
            /// </summary>
            public OpStatus BatchInsert(CheckPoint newCheckPoint, out Guid newUniqueId)
            {
                string messageList;
                try
                {
                    newCheckPoint.AdjustBeforeSave(ServerBLLObject);

                    if (!newCheckPoint.Validate(ServerBLLObject))
                    {
                        if (newCheckPoint.HasError)
                        {
                            newUniqueId = Guid.Empty;
                            return new OpStatus(OpStatus.eErrorCode.Unknown, "Fel vid skapa bevakningspunkt:\r\n" + newCheckPoint.GetErrorTexts(), string.Empty);
                        }
                    }

                    // A caller-supplied id is kept and only an empty id is replaced; the id is
                    // returned before the batch is committed.
                    if (newCheckPoint.CheckPointId.Equals(Guid.Empty))
                    {
                        newCheckPoint.CheckPointId = System.Guid.NewGuid();
                    }

                    _dataAccess.BatchInsertCheckPoint(newCheckPoint);
                    newUniqueId = newCheckPoint.CheckPointId;

                    messageList = "Bevakningspunkten har lagts till.";
                }
                catch (Exception exc)
                {
                    newUniqueId = Guid.Empty;
                    return new OpStatus(OpStatus.eErrorCode.Unknown,
                                        "Det gick inte att spara kolumnen i bevakningslistan.", "Exception: " + exc.ToString());
                }

                return new OpStatus(messageList);
            } // BatchInsert

        }
    }
}
