/*
 * Sets up the customer manager with its data access object and owning ServerBLL. It exposes the
 * selection list as GetList called with false.
 */
using System;
using System.Transactions;

using Util;
using Util.DataTypeExtension;
using Util.Diagnostics;
using Util.Transactions;

using BureauServer.BusinessObjects;
using BureauServer.Selections;
using BureauServer.DAL;

namespace BureauServer
{
    public partial class ServerBLL
    {
        public partial class CustomerDataManager : BLLBase
        {
            ICustomerDataAccess _dataAccess;
            /// <summary>
            /// Static, so one Stopwatch is shared by every CustomerDataManager instance.
            /// </summary>
            private static System.Diagnostics.Stopwatch sinceLastGetList;

            /// <summary>
            /// The chained constructor runs first, so a CustomerDataAccess is created before
            /// serverBLL is checked.
            /// </summary>
            public CustomerDataManager(ServerBLL serverBLL) : this(new CustomerDataAccess())
            {
                if (serverBLL == null)
                    throw new ArgumentNullException();

                ServerBLLObject = serverBLL; 
            }

            public CustomerDataManager(ICustomerDataAccess dataAccess)
            {
                if (dataAccess == null)
                    throw new ArgumentNullException();

                _dataAccess = dataAccess;
            }

            /// <summary>
            /// Always allows deletion, whatever id is passed.
            /// </summary>
            public bool IsOkToDelete(Guid id)
            {
                return true;
            }

            public ListOfCustomers GetSelBOList()
            {
                return GetList(false);
            }
        }
    }
}
