/*
 * Creates and inserts program-start records that link customer applications to program users, and
 * deletes such records by program user. The public constructor chains to the injecting one with a
 * default CustomerApplicationProgramUserDataAccess and then stores the ServerBLL that supplies the
 * validation context. Insert adjusts, validates, fills in a missing id and stores; DeleteCapus
 * passes straight through to the data layer.
 */
using System;
using BureauServer.BusinessObjects;
using BureauServer.DAL;

namespace BureauServer
{
    public partial class ServerBLL: IServerBLL
    {
        public class CustomerApplicationProgramUserDataManager : BLLBase
        {
            /// <summary>
            /// Set once by the injecting constructor; every storage call goes through it.
            /// </summary>
            ICustomerApplicationProgramUserDataAccess _dataAccess;

            public CustomerApplicationProgramUserDataManager(ServerBLL serverBLL)
                : this(new CustomerApplicationProgramUserDataAccess())
            {
                if (serverBLL == null)
                {
                    throw new ArgumentNullException();
                }

                this.ServerBLLObject = serverBLL;
            }


            public CustomerApplicationProgramUserDataManager(ICustomerApplicationProgramUserDataAccess dataAccess)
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
            public CustomerApplicationProgramUser GetNew()
            {
                return new CustomerApplicationProgramUser() { IsNew = true };
            } // GetNew

            /// <summary>
            /// Adds a new object to the database.
            /// </summary>
            public OpStatus Insert(CustomerApplicationProgramUser newCustomerApplicationProgramUser, out Guid newUniqueId)
            {
                // There is no exception handling here, so failures from adjustment, validation or
                // storage reach the caller.
                newCustomerApplicationProgramUser.AdjustBeforeSave(ServerBLLObject);

                // A false Validate blocks the insert only when HasError is set; on that path
                // newUniqueId is returned empty.
                if (!newCustomerApplicationProgramUser.Validate(this.ServerBLLObject))
                {
                    if (newCustomerApplicationProgramUser.HasError)
                    {
                        newUniqueId = Guid.Empty;
                        return new OpStatus(OpStatus.eErrorCode.Unknown, "Fel vid skapa programstartspost:\r\n" + newCustomerApplicationProgramUser.GetErrorTexts(), string.Empty);
                    }
                }

                // A caller-supplied id is kept. The out id is set before storage runs, so it holds
                // a value even when the insert status is not OK.
                if (newCustomerApplicationProgramUser.CustomerApplicationProgramUserId.Equals(Guid.Empty))
                {
                    newCustomerApplicationProgramUser.CustomerApplicationProgramUserId = System.Guid.NewGuid();
                }

                newUniqueId = newCustomerApplicationProgramUser.CustomerApplicationProgramUserId;

                return _dataAccess.InsertCustomerApplicationProgramUser(new CommonParams(this), newCustomerApplicationProgramUser);
            } // CustomerApplicationProgramUserInsert

            /// <summary>
            /// Deletes programcapus for specified program user.
            /// </summary>
            /// <param name="programUserId"></param>
            /// <returns></returns>
            internal bool DeleteCapus(Guid programUserId)
            {
                // Returns the data layer's result for the records tied to programUserId; being
                // internal, it is callable only from within the same assembly.
                return _dataAccess.DeleteCapusByProgramUser(new CommonParams(this), programUserId);
            }
        }
    }
}
