/*
 * Customer mission operations for the server business layer: an existence check, setting the
 * include-in-checklists flag chosen by mission enum, batched inserts and deletion of a list of
 * ids. Each data call gets a new CommonParams built from this manager. BatchInsert only hands
 * records to the data layer, so callers start a batch with StartBatch first and finish with
 * CommitBatch. The public constructor chains to the injecting one with a default
 * CustomerMissionDataAccess and then stores the ServerBLL that supplies the validation context.
 */
using System;
using System.Collections.Generic;
using BureauServer.BusinessObjects;
using BureauServer.DAL;
using Util.Diagnostics;

namespace BureauServer
{
    public partial class ServerBLL: IServerBLL
    {
        public class CustomerMissionDataManager : BLLBase
        {
            /// <summary>
            /// Set once by the injecting constructor; every storage call goes through it.
            /// </summary>
            ICustomerMissionDataAccess _dataAccess;

            public CustomerMissionDataManager(ServerBLL serverBLL)
                : this(new CustomerMissionDataAccess())
            {
                if (serverBLL == null)
                {
                    throw new ArgumentNullException();
                }

                this.ServerBLLObject = serverBLL;
            }


            public CustomerMissionDataManager(ICustomerMissionDataAccess dataAccess)
            {
                if (dataAccess == null)
                {
                    throw new ArgumentNullException();
                }

                _dataAccess = dataAccess;
            }


            /// <summary>
            /// Indicates whether or not it is ok to delete the specified object.
            /// </summary>
            public bool IsOkToDelete(Guid id)
            {
                // Always permits deletion without checking any stored state.
                return true;
            }

            /// <summary>
            /// Returns a new object with default values.
            /// </summary>
            public CustomerMission GetNew()
            {
                return new CustomerMission() { IsNew = true };
            } // GetNew


            public bool HasCustomerMission(Guid customerId, Guid missionId)
            {
                // True when the data layer returns a mission for the customer and mission pair; a
                // null result means there is none.
                return (_dataAccess.GetCustomerMission(new CommonParams(this), customerId, missionId)) != null;
            }


            public OpStatus UpdateIncludeInCheckLists(Guid customerId, MissionEnum missionEnum, bool includeInCheckLists)
            {
                Guid missionId;
                // The enum must map to an id through ServerBLL.MissionIdFromEnumDictionary; an
                // unmapped value returns an Unknown status and storage is not called.
                if (!ServerBLL.MissionIdFromEnumDictionary.TryGetValue(missionEnum, out missionId))
                {
                    return new OpStatus(OpStatus.eErrorCode.Unknown, "Fel vid uppdatering av kunduppdraget..");
                }

                return _dataAccess.UpdateIncludeInCheckLists(new CommonParams(this), customerId, missionId, includeInCheckLists);
            }

            public void StartBatch()
            {
                _dataAccess.StartBatch();
            }

            public OpStatus CommitBatch()
            {
                return _dataAccess.CommitBatch(new CommonParams(this));
            }

            public OpStatus BatchInsert(CustomerMission newCustomerMission, out Guid newUniqueId)
            {
                string messageList;

                try
                {
                    // Adjustment runs before validation, so Validate checks the adjusted values;
                    // any exception in this block becomes an Unknown status.
                    newCustomerMission.AdjustBeforeSave(ServerBLLObject);

                    // A false Validate blocks the insert only when HasError is set; on that path
                    // newUniqueId is returned empty.
                    if (!newCustomerMission.Validate(this.ServerBLLObject))
                    {
                        if (newCustomerMission.HasError)
                        {
                            newUniqueId = Guid.Empty;
                            return new OpStatus(OpStatus.eErrorCode.Unknown, "Fel vid skapa kunduppdrag:\r\n" + newCustomerMission.GetErrorTexts(), string.Empty);
                        }
                    }

                    // A caller-supplied id is kept and only an empty id is replaced; the id is
                    // returned before any commit.
                    if (newCustomerMission.CustomerMissionId.Equals(Guid.Empty))
                    {
                        newCustomerMission.CustomerMissionId = System.Guid.NewGuid();
                    }

                    _dataAccess.BatchInsertCustomerMission(newCustomerMission);

                    newUniqueId = newCustomerMission.CustomerMissionId;

                    messageList = "Kunduppdrag har sparats.";
                }
                catch (Exception exc)
                {
                    newUniqueId = Guid.Empty;
                    return new OpStatus(OpStatus.eErrorCode.Unknown,
                                        "Det gick inte att spara det nya kunduppdraget.", "Exception: " + exc.ToString());
                }

                return new OpStatus(messageList);
            } // CustomerMissionBatchInsert

            /// <summary>
            /// Deletes the records for the given customerMissions.
            /// </summary>
            public OpStatus Delete(List<Guid> ids)
            {
                // Deletes one id per call and stops at the first failure, which returns a fixed
                // message in place of the data layer's status. Earlier deletions stay in place,
                // and an empty list returns success.
                foreach (var customerMissionId in ids)
                {
                    var opStatus = _dataAccess.DeleteCustomerMission(new CommonParams(this), customerMissionId);
                    if (!opStatus.IsOK)
                    {
                        return new OpStatus(OpStatus.eErrorCode.Unknown, "Det gick inte att hitta kunduppdraget som skulle tas bort.", "DeleteCustomerMissions failed");
                    }
                }
                return new OpStatus("Kunduppdrag har tagits bort.");
            } // CustomerMissionDelete
        }
    }
}
