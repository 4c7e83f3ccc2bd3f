/*
 * Serves country data for the current ServerBLL. GetList reads the shared ServerBLL.CountryList
 * cache, while GetListUncached and FindCountryId call the data access object directly. Each of
 * those calls builds fresh CommonParams from this manager.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Util;
using Util.DataTypeExtension;
using Util.Transactions;

using BureauServer.BusinessObjects;
using BureauServer.DAL;
using BureauServer.Selections;

namespace BureauServer
{
    public partial class ServerBLL
    {
        public class CountryDataManager : BLLBase
        {
            ICountryDataAccess _dataAccess;

            /// <summary>
            /// This chains to the other constructor first, so a CountryDataAccess is created even
            /// when serverBLL is null and the exception follows.
            /// </summary>
            public CountryDataManager(ServerBLL serverBLL) : this(new CountryDataAccess())
            {
                if (serverBLL == null)
                    throw new ArgumentNullException();

                ServerBLLObject = serverBLL; 
            }

            public CountryDataManager(ICountryDataAccess dataAccess)
            {
                if (dataAccess == null)
                    throw new ArgumentNullException();

                _dataAccess = dataAccess;
            }

            public bool IsOkToDelete(Guid id)
            {
                return true;
            }

            public List<Country> GetList()
            {
                // ToList returns a new list, so callers can add or remove items without changing
                // the cached collection itself.
                return ServerBLL.CountryList.ToList();
            }

            internal List<Country> GetListUncached()
            {
                return _dataAccess.GetCountries(new CommonParams(this));
            }

            public Guid FindCountryId(string countryCode)
            {
                return _dataAccess.FindCountryIdFromCountryCode(new CommonParams(this), countryCode);
            }
        }
    }
}
