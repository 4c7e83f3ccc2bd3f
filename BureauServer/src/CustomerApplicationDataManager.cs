/*
 * Creates and inserts customer application records, using the ServerBLL for the validation context
 * and an injectable data-access object for storage. The public constructor chains to the injecting
 * one with a default CustomerApplicationDataAccess and then stores the ServerBLL; Insert adjusts,
 * validates, fills in a missing id and then stores.
 */
using System;
using BureauServer.BusinessObjects;
using BureauServer.DAL;

namespace BureauServer
{
    public partial class ServerBLL: IServerBLL
    {
        public class CustomerApplicationDataManager : BLLBase
        {
            /// <summary>
            /// Set once by the injecting constructor; every storage call goes through it.
            /// </summary>
            ICustomerApplicationDataAccess _dataAccess;

            public CustomerApplicationDataManager(ServerBLL serverBLL)
                : this(new CustomerApplicationDataAccess())
            {
                if (serverBLL == null)
                {
                    throw new ArgumentNullException();
                }

                this.ServerBLLObject = serverBLL;
            }


            public CustomerApplicationDataManager(ICustomerApplicationDataAccess dataAccess)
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
            public CustomerApplication GetNew()
            {
                return new CustomerApplication() { IsNew = true };
            } // GetNew

            /// <summary>
            /// Adds a new object to the database.
            /// </summary>
            public OpStatus Insert(CustomerApplication newCustomerApplication, out Guid newUniqueId)
            {
                // There is no exception handling here, so failures from adjustment, validation or
                // storage reach the caller.
                newCustomerApplication.AdjustBeforeSave(ServerBLLObject);

                // A false Validate blocks the insert only when HasError is set; on that path
                // newUniqueId is returned empty.
                if (!newCustomerApplication.Validate(this.ServerBLLObject))
                {
                    if (newCustomerApplication.HasError)
                    {
                        newUniqueId = Guid.Empty;
                        return new OpStatus(OpStatus.eErrorCode.Unknown, "Fel vid skapa programval:\r\n" + newCustomerApplication.GetErrorTexts(), string.Empty);
                    }
                }

                // A caller-supplied id is kept. The out id is set before storage runs, so it holds
                // a value even when the returned status is not OK.
                if (newCustomerApplication.CustomerApplicationId.Equals(Guid.Empty))
                {
                    newCustomerApplication.CustomerApplicationId = System.Guid.NewGuid();
                }

                newUniqueId = newCustomerApplication.CustomerApplicationId;

                return _dataAccess.InsertCustomerApplication(new CommonParams(this), newCustomerApplication);
            } // CustomerApplicationInsert


        }
    }
}
