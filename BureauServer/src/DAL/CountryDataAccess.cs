/*
 * Reads country rows from the Countries table through the DataAccessBase row helpers. GetCountries
 * loads every country, sorted by CountryNative. FindCountryIdFromCountryCode looks up one country
 * by its code and returns its CountryId. Both methods pass any exception to
 * HandleDataAccessException and then throw it again.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using Util.DataTypeExtension;

using BureauServer.BusinessObjects;

namespace BureauServer.DAL
{
    public class CountryDataAccess : DataAccessBase, ICountryDataAccess
    {
        public List<Country> GetCountries(CommonParams commonParams)
        {
            try
            {
                List<Country> countries = new List<Country>();
                string SQL =
                    "SELECT * FROM Countries \n" +
                    "ORDER BY CountryNative";

                // The first callback sizes the list from the count it is given. The second creates
                // a Country, appends it and returns it for the base class to fill.
                base.GetDataRows(commonParams.SqlConnection, "Countries", SQL,
                    delegate (int noOfMainEntriesToAllocate)
                    {
                        countries.Capacity = noOfMainEntriesToAllocate;
                    },
                    delegate (string table)
                    {
                        Country country = new Country();
                        countries.Add(country);
                        return country;
                    }
                );

                return countries;
            }
            catch (Exception ex)
            {
                HandleDataAccessException(ex);
                throw ex;
            }
        }

        public Guid FindCountryIdFromCountryCode(CommonParams commonParams, string countryCode)
        {
            try
            {
                // The code becomes part of the SQL text through ToStringSQL, not through a command
                // parameter.
                string SQL =
                string.Format("SELECT * FROM Countries \n") +
                             string.Format("WHERE CountryCode = {0} \n", countryCode.ToStringSQL());

                // It is typed as object because GetDataRow takes it by ref as object. It is cast
                // back to Country below.
                object country = new Country();
                bool success = base.GetDataRow(commonParams.SqlConnection, "Countries", SQL,
                    ref country);

                // Guid.Empty is the "not found" result. Callers have to test for it, because no
                // exception is raised.
                if (!success)
                {
                    return Guid.Empty;
                }

                return (country as Country).CountryId;
            }
            catch (Exception ex)
            {
                // The exception is rethrown after handling, so the caller still sees the failure.
                HandleDataAccessException(ex);
                throw ex;
            }
        }
    }
}
