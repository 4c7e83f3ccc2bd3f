using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Diagnostics;
using BureauServer.BusinessObjects;
using BureauServer.DAL;
using Util.Diagnostics;
using Util.DataTypeExtension;

using BureauInterop = BureauServer.BusinessObjects;
using BureauServer.Selections;

namespace BureauServer
{
    public partial class ServerBLL
    {
        /// <summary>Class to handle a person. The person is connected to an bureau and the user that currently
        /// is logged in to the bureau. Objects of this class is visiable from the client.
        /// </summary>
        /// <remarks>This class contains methods used to handle persons on the server. A person is
        /// always connected to the current programuser and the bureau the programuser is connected to.
        /// When a new person is saved the bureau_id of the current programuser is alwyas taken (you cant
        /// and shouldnt be able to set this value to someone else).
        /// A programuser, belonging to a bureau, handels only their own persons in personregistry.
        /// A sales representative, who belongs to the bureau, can chose a contact and a estimate/order to
        /// a new or an existing person.
        /// The permissions is based on the bureau_id part of the primary key. (and the sales_representative
        /// who has the right to do that as well).
        /// </remarks>
        public partial class PersonDataManager : BLLBase
        {
            /// <summary>
            /// Set by the constructors and never replaced afterwards, so every query in this
            /// manager goes through this one data-access object.
            /// </summary>
            private IPersonDataAccess _dataAccess;
            private static Stopwatch sinceLastGetList;

            /// <summary>Initializes a new instance of the <see cref="PersonDataManager"/> class.</summary>
            public PersonDataManager(ServerBLL serverBLL) : this(new PersonDataAccess())
            {
                // Chaining to the other constructor runs first, so the data-access object already
                // exists when this check fails.
                if (serverBLL == null)
                    throw new ArgumentNullException();

                // The ServerBLL constructor is the only path that sets ServerBLLObject. An
                // instance built through the data-access constructor alone has it unset, so
                // IsOkToDelete would fail on it.
                ServerBLLObject = serverBLL;
            }

            /// <summary>Initializes a new instance of the <see cref="PersonDataManager"/> class.</summary>
            public PersonDataManager(IPersonDataAccess dataAccess)
            {
                if (dataAccess == null)
                    throw new ArgumentNullException();

                _dataAccess = dataAccess;
            }

            /// <summary>
            /// A person may be deleted only when no customer-person rows refer to it. A null list
            /// or any data error both answer false, so a failure never allows a delete.
            /// </summary>
            public bool IsOkToDelete(Guid id)
            {
                try
                {
                    List<CustomerPerson> list = ServerBLLObject.CustomerPersons.GetCustomerPersonsFromPersonId(id);

                    return (list != null && list.Count == 0);
                }
                catch (Exception e)
                {
                    // The handler decides whether to rethrow. If it returns, the method falls
                    // through to false.
                    ServerBLL.HandleConnectionException(e);
                }

                return false;
            }

            #region GetList
            public ListOfPersons GetList()
            {
                // An empty string is passed as the extra SQL filter. How that is treated is up to
                // the data-access layer.
                return GetList(string.Empty);
            }

            /// <summary>
            /// The sql text goes to the data-access layer alongside the bureau-scoped CommonParams,
            /// so callers pass a filter fragment, not a whole query.
            /// </summary>
            public ListOfPersons GetList(string sql)
            {
                CommonParams commonParams = new CommonParams(this);

                return _dataAccess.GetPersons(commonParams, sql);
            }
            #endregion GetList
         

            #region SqlParamMethods
            private string GetDateTimeSQLInSelection(DateTime dt)
            {
                // SQL Server datetime cannot hold dates before 1753, so earlier dates are clamped.
                // For example, 1600-05-01 becomes '17530101'.
                const int minYear = 1753;       // Años anteriores a este rompen horriblemente la base de datos

                if (dt.Year < minYear)
                    return "'" + minYear.ToString("0000") + "0101'";

                return dt.ToStringSQL();
            }

            // Function handles UserFieldInSelections where you have choosen two field values from and to;
            private string GetFromToSQLSelection(UserFieldDefinition.DataTypeEnum dataType, string userFieldValueFrom, string userFieldValueTo, string sqlExists, string fieldName)
            {
                // Builds an AND clause for a from/to range on one user field. sqlExists is
                // expected to open a parenthesised EXISTS subquery that this code closes.
                StringBuilder sbResult = new StringBuilder();

                string sqlValueFrom = null;           // field value to get from DB
                string sqlValueTo = null;             // field value to get from DB

                // Only Date, Amount and Number fields support ranges. Any other type yields an
                // empty string, meaning no filter.
                if (dataType == UserFieldDefinition.DataTypeEnum.Date)
                {
                    DateTime dt = default(DateTime);

                    // dt is reused for the 'to' parse. A failed parse leaves that side null, which
                    // is treated the same as a missing value.
                    if (userFieldValueFrom.TryParseDateTime(ref dt))
                        sqlValueFrom = GetDateTimeSQLInSelection(dt);

                    if (userFieldValueTo.TryParseDateTime(ref dt))
                        sqlValueTo = GetDateTimeSQLInSelection(dt);
                }
                else if (dataType == UserFieldDefinition.DataTypeEnum.Amount || dataType == UserFieldDefinition.DataTypeEnum.Number)
                {
                    decimal valueDecimal;

                    if (decimal.TryParse(userFieldValueFrom, out valueDecimal))
                        sqlValueFrom = valueDecimal.ToStringSQL();

                    if (decimal.TryParse(userFieldValueTo, out valueDecimal))
                        sqlValueTo = valueDecimal.ToStringSQL(); 
                }
                else 
                    return string.Empty;

                // Create sql selection
                if (!(sqlValueFrom.IsEmpty() && sqlValueTo.IsEmpty()))
                {
                    // With only a 'to' value, rows that have no user-field row still match. For
                    // example, to=100 selects the missing ones plus those with value <= 100.
                    if (sqlValueFrom.IsEmpty())
                    {
                        // No from value, the 'to' fields has value, then this is an ok solution.
                        sbResult.Append("AND (NOT ");
                        sbResult.Append(sqlExists);
                        sbResult.AppendLine(") ");

                        sbResult.Append("OR " + sqlExists);
                        sbResult.Append(string.Format("AND UF.{0} <= {1} \n", fieldName, sqlValueTo));
                        sbResult.Append(") ");
                        sbResult.AppendLine(") ");
                    }
                    else
                    {
                        // This value is never empty
                        sbResult.Append("AND " + sqlExists);

                        // With a 'from' value, a user-field row must exist. The 'to' bound is
                        // added only when it parsed.
                        sbResult.Append(string.Format("AND UF.{0} >= {1} \n", fieldName, sqlValueFrom));

                        if (!sqlValueTo.IsEmpty())
                            sbResult.Append(string.Format("AND UF.{0} <= {1} \n", fieldName, sqlValueTo));

                        sbResult.AppendLine(") ");
                    }
                }

                return sbResult.ToString();
            }
            #endregion SqlParamMethods
        }
    }
}
