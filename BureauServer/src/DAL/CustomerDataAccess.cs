/*
 * Reads and writes customer rows and their related fiscal years, customer persons, checkouts,
 * missions, roles and applications in SQL Server by building SQL text and handing it to
 * DataAccessBase helpers. List readers pass GetDataRows two callbacks: one presizes the result
 * list and one creates the object to fill for each row. Where a query returns child rows, that
 * second callback branches on the table name it receives and attaches the child to the customer
 * added last. Insert and update run inside a transaction scope from TransactionUtil and write the
 * customer row before its child lists, with roles after missions. Single-column changes go
 * straight through ServerBLL.ExecuteSQL.
 */
namespace BureauServer.DAL
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using BureauServer;
    using BureauServer.BusinessObjects;
    using System.Data.SqlClient;
    using Util.Object;
    using Util.Transactions;
    using System.Transactions;
    using Util;
    using Util.DataTypes;
    using Util.DataTypeExtension;

    /// <summary>
    /// Holds no instance fields, so each call works only from its arguments and the connection and
    /// bureau carried in commonParams.
    /// </summary>
    public class CustomerDataAccess : DataAccessBase, ICustomerDataAccess
    {
        /// <summary>
        /// Gets a customer.
        /// 
        /// Note: Does not load relatives.
        /// </summary>
        /// <param name="customerId">Id of customer to load.</param>
        /// <returns>Returns the customer with id customerId, null if not found.</returns>
        public Customer GetCustomerWithoutRelatives(CommonParams commonParams, Guid customerId)
        {
            // Returns null both when no row matches and when the row belongs to another bureau.
            try
            {
                // The resulting text reads WHERE BureauId = <bureau> AND CustomerId = <id>, so a
                // customer id from a different bureau is not found.
                string sqlWhere = "SELECT * FROM Customers \nWHERE \n" +
                    String.Format("BureauId = {0} \n", commonParams.BureauId.ToStringSQL() +
                    String.Format("AND CustomerId = {0} \n", customerId.ToStringSQL()));

                // GetDataRow takes its target by ref as object, so the Customer is held in an
                // object variable here and cast back after the call.
                object oCust = new Customer();

                if (!GetDataRow(commonParams.SqlConnection, "Customers", sqlWhere, ref oCust))
                    return null;

                // The as cast yields null rather than throwing if the ref argument comes back as
                // something other than a Customer.
                Customer c = oCust as Customer;

                return c;
            }
            catch (Exception ex)
            {
                // Failures go to HandleDataAccessException and are then rethrown, so the caller
                // still receives the exception; most methods below end with the same pattern.
                DataAccessBase.HandleDataAccessException(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Gets a list of customers.
        /// </summary>
        public ListOfCustomers GetList(CommonParams commonParams, string sqlWhere)
        {
            // sqlWhere is pasted after WHERE verbatim, so it must be a complete predicate with no
            // ORDER BY of its own, because one is appended below.
            ListOfCustomers customers = new ListOfCustomers();

            try
            {
                string sql = "SELECT * FROM Customers \nWHERE " + sqlWhere + "\n";

                // SQL orders by CompanyName, CustomerNo, and the list is then re-sorted in memory
                // by DisplayName; LINQ OrderBy is stable, so customers with equal DisplayName keep
                // this SQL order.
                sql += "ORDER BY CompanyName, CustomerNo \n";

                ListOfCustomers custTmp = new ListOfCustomers();

                // The first callback receives the number of main entries and only presizes the
                // list. The second is called with a table name and must return the new object that
                // will be filled; adding it to custTmp before returning it is what collects the
                // rows.
                GetDataRows(commonParams.SqlConnection, "Customers", sql, delegate(int noOfMainEntriesToAllocate)
                {
                    custTmp.Capacity = noOfMainEntriesToAllocate;
                }, delegate(string table)
                {
                    Customer cust = new Customer();
                    custTmp.Add(cust);
                    return cust;
                });

                IEnumerable<Customer> custAux = custTmp.OrderBy(c => c.DisplayName);
                customers.Clear();

                // OrderBy yields a lazy sequence rather than a ListOfCustomers, so the sorted
                // customers are copied one by one into the list that is returned.
                foreach (Customer cust in custAux)
                {
                    customers.Add(cust);
                }
            }
            catch (Exception ex)
            {
                DataAccessBase.HandleDataAccessException(ex);
                throw ex;
            }

            return customers;
        }

        /// <summary>
        /// The caller's sql must select from Customers aliased as C, because the ORDER BY added
        /// below refers to C.CustomerId, and it must not carry its own ORDER BY. Child rows are
        /// expected under the table names FiscalYears and CustomerPersons; every other table name
        /// starts a new customer.
        /// </summary>
        public ListOfCustomers GetBOList(CommonParams commonParams, string sql, bool sortOnCustomerName)
        {
            ListOfCustomers customers = new ListOfCustomers();

            try
            {
                ListOfCustomers custTmp = new ListOfCustomers();

                // Sorting on the text form of CustomerId uses the same expression as the CheckOuts
                // query below, so both lists come back in the same order and can be merged in one
                // pass.
                sql += " ORDER BY CONVERT(varchar(36), C.CustomerId)";

                GetDataRows(commonParams.SqlConnection, "Customers", sql, delegate(int noOfMainEntriesToAllocate)
                {
                    custTmp.Capacity = noOfMainEntriesToAllocate;
                }, delegate(string table)
                {
                    // A fiscal-year row is attached to the customer created last, so each group of
                    // child rows must follow its customer row; a child before any customer would
                    // index at -1 and throw.
                    if (table.Equals("FiscalYears"))
                    {
                        FiscalYear newFiscalYear = ServerBLL.ServerObject.FiscalYears.GetNew(custTmp[custTmp.Count - 1].CustomerId);

                        custTmp[custTmp.Count - 1].FiscalYears.Add(newFiscalYear);
                        return newFiscalYear;
                    }
                    else if (table.Equals("CustomerPersons"))
                    {
                        CustomerPerson customerPerson = new CustomerPerson();
                        // The persons list is created only when still null, so several
                        // CustomerPersons rows for the same customer accumulate in one list.
                        if (custTmp[custTmp.Count - 1].CustomerPersons == null)
                        {
                            custTmp[custTmp.Count - 1].CustomerPersons = new List<CustomerPerson>();
                        }
                        custTmp[custTmp.Count - 1].CustomerPersons.Add(customerPerson);
                        return customerPerson;
                    }
                    else
                    {
                        Customer cust = new Customer();
                        custTmp.Add(cust);
                        // Every new customer gets an empty FiscalYears list, so the FiscalYears
                        // branch above can Add without a null check, and a customer without fiscal
                        // years shows a count of 0 further down.
                        custTmp[custTmp.Count - 1].FiscalYears = new List<FiscalYear>();

                        return cust;
                    }
                });

                // Load CheckOuts.
                List<CheckOut> checkOuts = new List<CheckOut>();

                // All CheckOuts are loaded, not only those of the selected customers; checkouts
                // whose customer is not in custTmp are stepped over during the merge.
                string sqlCheckOuts = "SELECT * FROM CheckOuts ORDER BY CONVERT(varchar(36), CustomerId)";

                GetDataRows(commonParams.SqlConnection, "CheckOuts", sqlCheckOuts, delegate(int noOfMainEntriesToAllocate)
                {
                    checkOuts.Capacity = noOfMainEntriesToAllocate;
                }, delegate(string table)
                {
                    CheckOut checkOut = new CheckOut();
                    checkOuts.Add(checkOut);
                    return checkOut;
                });


                // Set CurrentFiscalYearStartDate/EndDate. Add CheckOuts.
                int checkOutsIndex = 0;
                // Merge of two lists sorted the same way: checkOutsIndex only moves forward.
                // Example: checkout ids [a, c, c] and customers [a, b, c]. Customer a skips none
                // and takes index 0, leaving index 1; customer b finds c greater than b, so it
                // skips none and takes none; customer c takes indexes 1 and 2. Each customer ends
                // with a non-null list, possibly empty.
                foreach (Customer customer in custTmp)
                {
                    // With 2 or more fiscal years we do not set CurrentFiscalYearStartDate/EndDate. They must be
                    // set individually per customer by loading FiscalYears from server.
                    if (customer.FiscalYears != null && customer.FiscalYears.Count == 1)
                    {
                        // Zero fiscal years also leaves the current-year dates as loaded; only the
                        // single-year case copies StartDate and EndDate.
                        customer.CurrentFiscalYearStartDate = customer.FiscalYears[0].StartDate;
                        customer.CurrentFiscalYearEndDate = customer.FiscalYears[0].EndDate;
                    }

                    if (checkOuts != null)
                    {
                        customer.CheckOuts = new List<CheckOut>();
                        // SQL Server converts a uniqueidentifier to uppercase hex text while
                        // Guid.ToString gives lowercase, so the ordinal ignore-case compare is
                        // what makes this C# order agree with the SQL sort; the loop skips
                        // checkouts whose customer sorts before the current one.
                        while (checkOutsIndex < checkOuts.Count && string.Compare(checkOuts[checkOutsIndex].CustomerId.ToString(), customer.CustomerId.ToString(), StringComparison.OrdinalIgnoreCase) < 0)
                        {
                            checkOutsIndex += 1;
                        }
                        // Guid equality needs no case handling; this loop takes the run of
                        // checkouts that belong to the current customer.
                        while (checkOutsIndex < checkOuts.Count && checkOuts[checkOutsIndex].CustomerId == customer.CustomerId)
                        {
                            customer.CheckOuts.Add(checkOuts[checkOutsIndex]);
                            checkOutsIndex += 1;
                        }
                    }
                }

                // Sorting by DisplayName is optional here; without it the result stays in
                // CustomerId text order.
                if (sortOnCustomerName)
                {
                    IEnumerable<Customer> custAux = custTmp.OrderBy(c => c.DisplayName);
                    customers.Clear();

                    foreach (Customer cust in custAux)
                    {
                        customers.Add(cust);
                    }
                }
                else
                {
                    // The working list itself is returned, with no copy made.
                    customers = custTmp;
                }

            }
            catch (Exception ex)
            {
                DataAccessBase.HandleDataAccessException(ex);
                throw ex;
            }

            return customers;
        }

        /// <summary>
        /// Used to show the group structure.
        /// </summary>
        public ListOfCustomers GetGroupParentList(CommonParams commonParams, string sqlWhere)
        {
            // Only seven columns are selected, so every other Customer property keeps its default
            // value. No separator is inserted between sqlWhere and ORDER BY, so a predicate that
            // ends in a name or number must supply its own trailing space or newline.
            ListOfCustomers customers = new ListOfCustomers();

            try
            {
                string sql = "SELECT CustomerId, CustomerNo, OrgNo, FirstName, LastName, CompanyName, CustomerType FROM Customers WHERE \n" + sqlWhere; 

                sql += "ORDER BY CompanyName, CustomerNo \n";

                ListOfCustomers custTmp = new ListOfCustomers();

                GetDataRows(commonParams.SqlConnection, "Customers", sql, delegate(int noOfMainEntriesToAllocate)
                {
                    custTmp.Capacity = noOfMainEntriesToAllocate;
                }, delegate(string table)
                {
                    Customer cust = new Customer();
                    custTmp.Add(cust);

                    return cust;
                });

                // Same stable in-memory re-sort by DisplayName as in GetList, applied after the
                // SQL order by CompanyName, CustomerNo.
                IEnumerable<Customer> custAux = custTmp.OrderBy(c => c.DisplayName);
                customers.Clear();

                foreach (Customer cust in custAux)
                {
                    customers.Add(cust);
                }
            }
            catch (Exception ex)
            {
                DataAccessBase.HandleDataAccessException(ex);
                throw ex;
            }

            return customers;
        }

        /// <summary>
        /// Gets a customer by it's customerNo, it excludes the customerId
        /// </summary>
        public Customer GetCustomerWithoutRelativesFromCustomerNo(CommonParams commonParams, string customerNo, Guid? excludeCustomerId)
        {
            // Unlike the other readers, this method has no try/catch, so exceptions reach the
            // caller without passing through HandleDataAccessException.
            Customer customer = new Customer();

            string where = "SELECT * FROM Customers \n" +
                String.Format("WHERE BureauId = {0} AND CustomerNo = {1} \n", commonParams.BureauId.ToStringSQL(), customerNo.ToStringSQL());

            // With a value, the customer with that id is left out, so a match means a different
            // customer of this bureau uses customerNo.
            if (excludeCustomerId != null)
                where += String.Format("AND CustomerId <> {0} \n", excludeCustomerId.Value.ToStringSQL());

            object oCust = customer;

            // The Customer object created above is returned when GetDataRow reports a row, and
            // null otherwise.
            if (!GetDataRow(commonParams.SqlConnection, "Customers", where, ref oCust))
                return null;

            return customer;
        }

        /// <summary>
        /// Gets all customers belonging to a bureau which have motherOrgNo as org no.
        /// </summary>
        public List<Customer> GetMotherCustomers(CommonParams commonParams, string motherOrgNo)
        {
            // motherOrgNo passes through OrgNo.GetOrgNoForSave before it is compared, the same
            // conversion this file applies to every OrgNo, MotherOrgNo and PersonalNo value it
            // compares. Results stay in SQL order by CompanyName, CustomerNo; no DisplayName
            // re-sort follows.
            try
            {
                List<Customer> customers = new List<Customer>();

                string sqlWhere = "SELECT * FROM Customers \nWHERE \n" +
                    String.Format("BureauId = {0} \n", commonParams.BureauId.ToStringSQL()) +
                    String.Format("AND OrgNo = {0} \n", OrgNo.GetOrgNoForSave(motherOrgNo).ToStringSQL()) +
                    "ORDER BY CompanyName, CustomerNo \n";

                GetDataRows(commonParams.SqlConnection, "Customers", sqlWhere, delegate(int noOfMainEntriesToAllocate)
                {
                    customers.Capacity = noOfMainEntriesToAllocate;
                }, delegate(string table)
                {
                    Customer customer = new Customer();
                    customers.Add(customer);

                    return customer;
                });

                return customers;
            }
            catch (Exception ex)
            {
                DataAccessBase.HandleDataAccessException(ex);
                throw ex;
            }

        }

        /// <summary>
        /// Gets all customers where the persons email exist
        /// </summary>
        public List<CustomerEmailItem> GetCustomerIDFromPersonEmail(CommonParams commonParams, string eMails)
        {
            // eMails is inserted right after IN in both halves of the query without quoting, so it
            // must already be a parenthesised list of quoted SQL string literals.
            try
            {
                List<CustomerEmailItem> customerEmails = new List<CustomerEmailItem>();

                // UNION combines emails stored on linked persons with emails stored on the
                // customer itself and drops duplicate (CustomerId, Email) pairs, so a customer
                // whose email appears in both places comes back once for that address.
                string sqlWhere = "SELECT CP.CustomerId, P.Email FROM CustomerPersons AS CP \nJOIN Persons AS P ON CP.PersonId = P.PersonId \n" +
                    String.Format("WHERE P.Email IN {0} \n", eMails) +
                    String.Format("AND BureauId = {0} \n", commonParams.BureauId.ToStringSQL()) +        
                    "UNION \nSELECT C.CustomerId, C.Email FROM Customers as C \n" +
                    String.Format("WHERE C.Email IN {0} \n", eMails) +
                    String.Format("AND BureauId = {0} \n", commonParams.BureauId.ToStringSQL());

                GetDataRows(commonParams.SqlConnection, "customerEmails", sqlWhere, "CustomerId=CustomerId", delegate(int noOfMainEntriesToAllocate)
                {
                    customerEmails.Capacity = noOfMainEntriesToAllocate;
                }, delegate(string table)
                {
                    CustomerEmailItem customerEmailItem = new CustomerEmailItem();
                    customerEmails.Add(customerEmailItem);

                    return customerEmailItem;
                });   

                return customerEmails;
            }
            catch (Exception ex)
            {
                DataAccessBase.HandleDataAccessException(ex);
                throw ex;
            }

        }

        /// <summary>
        /// Gets all customers belonging to a bureau which have orgNo as mother.
        /// </summary>
        public List<Customer> GetDaughterCustomers(CommonParams commonParams, string orgNo)
        {
            // Inverse of GetMotherCustomers: here the converted orgNo is matched against
            // MotherOrgNo, giving the customers that name orgNo as their mother.
            try
            {
                List<Customer> customers = new List<Customer>();

                string sqlWhere = "SELECT * FROM Customers \nWHERE \n" +
                    String.Format("BureauId = {0} \n", commonParams.BureauId.ToStringSQL()) +
                    String.Format("AND MotherOrgNo = {0} \n", OrgNo.GetOrgNoForSave(orgNo).ToStringSQL()) +
                    "ORDER BY CompanyName, CustomerNo \n";

                GetDataRows(commonParams.SqlConnection, "Customers", sqlWhere, delegate(int noOfMainEntriesToAllocate)
                {
                    customers.Capacity = noOfMainEntriesToAllocate;
                }, delegate(string table)
                {
                    Customer customer = new Customer();
                    customers.Add(customer);

                    return customer;
                });

                return customers;
            }
            catch (Exception ex)
            {
                DataAccessBase.HandleDataAccessException(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Returns customers of this bureau with a respite-claimed checkpoint in incomeYear and no
        /// income-taxes-submitted checkpoint in that year, each carrying the fiscal years that end
        /// within that calendar year.
        /// </summary>
        public List<Customer> GetCustomerWithRespiteClaimedAndIncomeTaxesNotSubmitted(CommonParams commonParams, int incomeYear)
        {
            string sql;

            try
            {
                List<Customer> customers = new List<Customer>();

                // HasMissionIncomeTaxes is 1 when the customer has the income-taxes mission and 0
                // otherwise, through ISNULL. The Table_FiscalYears column comes just before FY.*.
                // The LEFT JOIN keeps customers that have no fiscal year ending between January 1
                // and December 31 of incomeYear. Period / 10000 drops the last four digits, so
                // with incomeYear 2023 any Period from 20230000 through 20239999 matches.
                sql = string.Format("SELECT C.*, CONVERT(BIT, ISNULL((SELECT 1 FROM CustomerMissions AS CM WHERE CM.CustomerId = C.CustomerId AND CM.MissionId = {0}), 0)) AS HasMissionIncomeTaxes, 1 AS Table_FiscalYears, FY.* FROM Customers AS C \n", Mission.IncomeTaxesId.ToStringSQL()) +
                "JOIN CheckPoints AS CP ON C.CustomerId = CP.CustomerId \n" +
                string.Format("LEFT OUTER JOIN FiscalYears AS FY ON FY.CustomerId = C.CustomerId AND FY.EndDate >= {0} AND FY.EndDate <= {1} \n", new DateTime(incomeYear, 1, 1).ToStringSQL(), new DateTime(incomeYear, 12, 31).ToStringSQL()) +
                "WHERE \n" +
                string.Format("C.BureauId = {0} \n", commonParams.BureauId.ToStringSQL()) +
                string.Format("AND (CP.Period / 10000) = {0} \n", incomeYear) +
                string.Format("AND CP.ActivityId = {0} \n", Activity.IncomeTaxesRespiteClaimed.ToStringSQL()) +
                "AND NOT EXISTS( \n" +
                " SELECT NULL FROM CheckPoints AS CP2 \n" +
                " WHERE \n" +
                " CP2.CustomerId = CP.CustomerId \n" +
                string.Format("AND (CP2.Period / 10000) = {0} \n", incomeYear) +
                string.Format("AND CP2.ActivityId = {0} \n", Activity.IncomeTaxesSubmitted.ToStringSQL()) +
                ") ORDER BY C.CustomerNo\n";

                // As in GetBOList, a FiscalYears row is attached to the customer created last, and
                // every new customer gets an empty FiscalYears list so that Add cannot meet null.
                GetDataRows(commonParams.SqlConnection, "Customers", sql, delegate(int noOfMainEntriesToAllocate)
                {
                    customers.Capacity = noOfMainEntriesToAllocate;
                }, delegate(string table)
                {
                    if (table.Equals("FiscalYears"))
                    {
                        FiscalYear newFiscalYear = ServerBLL.ServerObject.FiscalYears.GetNew(customers[customers.Count - 1].CustomerId);

                        customers[customers.Count - 1].FiscalYears.Add(newFiscalYear);
                        return newFiscalYear;
                    }
                    else
                    {
                        Customer customer = new Customer();
                        customers.Add(customer);
                        customers[customers.Count - 1].FiscalYears = new List<FiscalYear>();

                        return customer;
                    }
                });

                // Remove customers with the same customer no
                Customer oldcust = null;
                // Because the query orders by C.CustomerNo, equal numbers sit next to each other;
                // only the first entry of each run is kept. Example: CustomerNo values 10, 10, 12
                // produce 10 and 12. The check compares each entry with its predecessor, so equal
                // numbers that are not adjacent would both stay.
                List<Customer> customersOut = new List<Customer>();
                foreach (Customer cust in customers)
                {
                    if(oldcust != null)
                    {
                        if (!oldcust.CustomerNo.StrEq(cust.CustomerNo))
                        {
                            customersOut.Add(cust);
                        }
                    }
                    else
                    {
                        customersOut.Add(cust);
                    }
                    oldcust = cust;
                }

                return customersOut;
            }
            catch (Exception ex)
            {
                DataAccessBase.HandleDataAccessException(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Gets all information needed to display all information for a person, if a person is a board member
        /// </summary>
        public List<Customer> GetBoardMemberInfoFromPersonalNo(CommonParams commonParams, string personalNo)
        {
            // An empty personalNo returns null, not an empty list, so callers must handle null.
            if (personalNo.IsEmpty())
            {
                return null;
            }
            try
            {
                // The Table_CustomerPersons column precedes the CP.* and P.* columns. The four
                // role codes are embedded as their numeric short values, and the personal number
                // is converted with GetOrgNoForSave before it is compared.
                string sql = "SELECT C.*, 1 AS Table_CustomerPersons, CP.*, P.* \nFROM Customers AS C \nJOIN CustomerPersons AS CP ON CP.CustomerId = C.CustomerId \nJOIN Persons AS P ON P.PersonId = CP.PersonId \nWHERE \n" +
                    String.Format("C.BureauId = {0} \n", commonParams.BureauId.ToStringSQL()) +
                    String.Format("AND (CP.Post IN ({0}, {1}, {2}, {3})) \n", (short)CustomerPerson.PostEnum.ChairMan, (short)CustomerPerson.PostEnum.BoardMember, (short)CustomerPerson.PostEnum.DeputyBoardMember, (short)Selections.PersonListSelection.RoleEnum.CEO) +
                    String.Format("AND P.PersonalNo = {0} \n", OrgNo.GetOrgNoForSave(personalNo).ToStringSQL()) +
                    "ORDER BY C.CustomerNo";

                List<Customer> customers = new List<Customer>();

                GetDataRows(commonParams.SqlConnection, "Customers", sql, delegate(int noOfMainEntriesToAllocate)
                {
                    customers.Capacity = noOfMainEntriesToAllocate;
                }, delegate(string table)
                {
                    if (table.Equals("CustomerPersons"))
                    {
                        CustomerPerson customerPerson = new CustomerPerson();

                        // Each CustomerPersons row replaces the customer's list with a new one
                        // before adding, unlike GetBOList, which keeps an existing list; a
                        // customer object therefore holds only the last person created for it.
                        customers[customers.Count - 1].CustomerPersons = new List<CustomerPerson>();
                        customers[customers.Count - 1].CustomerPersons.Add(customerPerson);
                        return customerPerson;
                    }
                    else
                    {
                        Customer customer = new Customer();
                        customers.Add(customer);

                        return customer;
                    }
                });

                return customers;
            }
            catch (Exception ex)
            {
                DataAccessBase.HandleDataAccessException(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Gets all information needed to display all information for a person, if a person is a board member
        /// </summary>
        public List<Customer> GetBoardMemberInfoFromPersonId(CommonParams commonParams, Guid personId)
        {
            try
            {
                // Same shape as the personal-number query, but keyed by PersonId, with no filter
                // on Post and no ORDER BY, so every link the person has to a customer of this
                // bureau is returned in no fixed order.
                string sql = "SELECT C.*, 1 AS Table_CustomerPersons, CP.*, P.* \nFROM Customers AS C \nJOIN CustomerPersons AS CP ON CP.CustomerId = C.CustomerId \nJOIN Persons AS P ON P.PersonId = CP.PersonId \nWHERE \n" +
                    String.Format("C.BureauId = {0} \n", commonParams.BureauId.ToStringSQL()) +
                    String.Format("AND P.PersonId = {0} \n", personId.ToStringSQL());

                List<Customer> customers = new List<Customer>();

                GetDataRows(commonParams.SqlConnection, "Customers", sql, delegate(int noOfMainEntriesToAllocate)
                {
                    customers.Capacity = noOfMainEntriesToAllocate;
                }, delegate(string table)
                {
                    if (table.Equals("CustomerPersons"))
                    {
                        CustomerPerson customerPerson = new CustomerPerson();

                        customers[customers.Count - 1].CustomerPersons = new List<CustomerPerson>();
                        customers[customers.Count - 1].CustomerPersons.Add(customerPerson);
                        return customerPerson;
                    }
                    else
                    {
                        Customer customer = new Customer();
                        customers.Add(customer);

                        return customer;
                    }
                });

                return customers;
            }
            catch (Exception ex)
            {
                DataAccessBase.HandleDataAccessException(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Gets a list of customers which subscribes to mission 'missionEnum'.
        /// </summary>
        public ListOfCustomers GetCustomersWithMission(CommonParams commonParams, Guid bureauId, string customerNo, MissionEnum missionEnum, ApplEnum applEnum)
        {
            ListOfCustomers customers = new ListOfCustomers();

            try
            {
                // Both enums are cast to Int16 and embedded as plain numbers; the mission is
                // matched through Missions.MissionCode, not through CustomerMissions.MissionId
                // directly.
                Int16 mission = (Int16)missionEnum;
                Int16 appl = (short)applEnum;

                string sql = String.Format("SELECT C.* FROM Customers AS C WHERE BureauId = {0}", commonParams.BureauId.ToStringSQL());

                // When customerNo IsEmptyTrimEnd, no CustomerNo condition is added and every
                // qualifying customer of the bureau is returned.
                if (!customerNo.IsEmptyTrimEnd())
                    sql += String.Format(" AND CustomerNo = {0}", customerNo.ToStringSQL());

                // A customer qualifies through the mission or through the application; EXISTS does
                // not multiply rows, so each customer appears once however many missions or
                // applications match. No ORDER BY is applied.
                sql += String.Format(" AND (EXISTS (SELECT NULL FROM CustomerMissions AS CM JOIN Missions AS M ON CM.MissionId = M.MissionId " +
                    "WHERE CM.CustomerId = C.CustomerId AND M.MissionCode = {0}) " +
                    "OR EXISTS (SELECT NULL FROM CustomerApplications AS CA WHERE CA.CustomerId = C.CustomerId AND CA.Application = {1}))",
                    mission, appl);

                GetDataRows(commonParams.SqlConnection, "Customers", sql, delegate(int noOfMainEntriesToAllocate)
                {
                    customers.Capacity = noOfMainEntriesToAllocate;
                }, delegate(string table)
                {
                    Customer customer = new Customer();
                    customers.Add(customer);
                    return customer;
                });
            }
            catch (Exception ex)
            {
                DataAccessBase.HandleDataAccessException(ex);
                throw ex;
            }

            return customers;
        }

        public bool CustomerExists(CommonParams commonParams)
        {
            bool retVal;

            try
            {
                // TOP 1 NULL asks only whether any row exists; oCust is a throwaway target and the
                // bool from GetDataRow is the answer.
                string sqlWhere = "SELECT TOP 1 NULL FROM Customers \nWHERE \n" +
                    String.Format("BureauId = {0}", commonParams.BureauId.ToStringSQL());

                object oCust = new object();

                retVal = GetDataRow(commonParams.SqlConnection, "Customers", sqlWhere, ref oCust);
            }
            catch (Exception ex)
            {
                DataAccessBase.HandleDataAccessException(ex);
                throw ex;
            }

            return retVal;
        }

        public bool CustomerExists(CommonParams commonParams, Guid customerId)
        {
            bool retVal;

            try
            {
                // Matches on CustomerId alone, with no BureauId condition, unlike the overload
                // above.
                string sql = "SELECT NULL FROM Customers \n" +
                    String.Format("WHERE CustomerId = {0} \n", customerId.ToStringSQL());

                object oCust = new object();

                retVal = GetDataRow(commonParams.SqlConnection, "Customers", sql, ref oCust);
            }
            catch (Exception ex)
            {
                DataAccessBase.HandleDataAccessException(ex);
                throw ex;
            }

            return retVal;
        }

        /// <summary>
        /// Gets a list of all customers connected to a program user
        /// </summary>
        public List<ProgramUserWorkItem> GetCustomersFromProgramUserId(CommonParams commonParams, Guid programUserId)
        {
            List<ProgramUserWorkItem> workItemsOut = new List<ProgramUserWorkItem>();

            try
            {
                // programUserId is echoed back as a literal column, so GetDataRows fills
                // ProgramUserId on every work item without a later loop.
                string sql = "SELECT CustomerId, CustomerType, CustomerNo, CompanyName, FirstName, LastName, \n" +
                    string.Format(" {0} AS ProgramUserId \n",programUserId.ToStringSQL()) +
                    "FROM Customers \nWHERE \n" +
                    String.Format("ResponsibleProgramUserId = {0} \n", programUserId.ToStringSQL());
                               
                GetDataRows(commonParams.SqlConnection, "Customers", sql, delegate(int noOfMainEntriesToAllocate)
                {
                    workItemsOut.Capacity = noOfMainEntriesToAllocate;
                }, delegate(string table)
                {
                    ProgramUserWorkItem workItem = new ProgramUserWorkItem();
                    workItemsOut.Add(workItem);
                    // Responsible is set on every item because the query selects only customers
                    // whose ResponsibleProgramUserId is this user.
                    workItem.Responsible = true;

                    return workItem;
                });
                
            }
            catch (Exception ex)
            {
                DataAccessBase.HandleDataAccessException(ex);
                throw ex;
            }

            return workItemsOut;
        }

        public bool IsProgramUserResponsibleOrParticipant(CommonParams commonParams, Guid programUserId, bool ignoreParticipants)
        {
            bool retVal;

            try
            {
                string notParticipants = string.Empty;

                // The exclusion is placed inside the parentheses of the role test below, so it
                // removes participant roles only from the role branch and never from the
                // responsible-user branch. Example: with ignoreParticipants true, a user who is
                // only a participant finds no row and gets false.
                if (ignoreParticipants)
                    notParticipants = string.Format(" AND R.RoleType <> {0} \n", (Int16)ProgramUser.RoleTypeEnum.Participant);

                // The LEFT JOINs keep customers that have no missions or roles, so the
                // ResponsibleProgramUserId test still finds them; there is no BureauId condition.
                string sqlWhere =
                     "SELECT TOP 1 NULL FROM Customers AS C \n" +
                     "LEFT OUTER JOIN CustomerMissions AS CM ON CM.CustomerId = C.CustomerId \n" +
                     "LEFT OUTER JOIN Roles AS R ON R.CustomerMissionId = CM.CustomerMissionId \n" +
                     String.Format("WHERE C.ResponsibleProgramUserId = {0} \n", programUserId.ToStringSQL()) +
                     String.Format("OR ( R.ProgramUserId = {0} {1} ) \n", programUserId.ToStringSQL(), notParticipants);

                object oObject = new object();

                retVal = GetDataRow(commonParams.SqlConnection, "Customers", sqlWhere, ref oObject);
            }
            catch (Exception ex)
            {
                DataAccessBase.HandleDataAccessException(ex);
                throw ex;
            }

            return retVal;
        }

        // Används av Behörighetsnivån 'Endast egna bevakade kunder' för att kolla om läst behörighet skall ges
        public bool IsProgramUserResponsibleOrParticipantInAnyTaskNoticedCompany(CommonParams commonParams, Guid programUserId, bool ignoreParticipants)
        {
            bool retVal;

            try
            {
                string notParticipants = string.Empty;

                if (ignoreParticipants)
                    notParticipants = string.Format(" AND R.RoleType <> {0} \n", (Int16)ProgramUser.RoleTypeEnum.Participant);

                // Unlike the method above, only a role match counts here, with no
                // ResponsibleProgramUserId branch; the customer must also be Active and have at
                // least one of the six TaskNotice flags set, the same six columns that
                // GetFieldNameFromTaskNotice can name.
                string sqlWhere =
                     "SELECT TOP 1 NULL FROM Customers AS C \n" +
                     "LEFT OUTER JOIN CustomerMissions AS CM ON CM.CustomerId = C.CustomerId \n" +
                     "LEFT OUTER JOIN Roles AS R ON R.CustomerMissionId = CM.CustomerMissionId \n" +
                     string.Format("WHERE ( R.ProgramUserId = {0} {1} ) \n", programUserId.ToStringSQL(), notParticipants) +
                     string.Format(" AND C.CustomerStatus = {0} \n", (Int16)Customer.CustomerStatusEnum.Active) +
                     " AND (C.TaskNoticeVATReturns = 1 OR C.TaskNoticePeriodicSummary = 1 OR C.TaskNoticeEmployerContributions = 1 \n" +
                     " OR C.TaskNoticeStatementOfIncome = 1 OR C.TaskNoticeIncomeTax = 1 OR C.TaskNoticeExciseTax = 1)";

                object oObject = new object();

                retVal = GetDataRow(commonParams.SqlConnection, "Customers", sqlWhere, ref oObject);
            }
            catch (Exception ex)
            {
                DataAccessBase.HandleDataAccessException(ex);
                throw ex;
            }

            return retVal;
        }

        public bool IsProgramUserResponsible(CommonParams commonParams, Guid programUserId)
        {
            bool retVal;

            try
            {
                // SQL evaluates AND before OR, so the RoleType condition applies only to the
                // R.ProgramUserId branch: a row matches when the user is the customer's
                // responsible user, or holds a Responsible role on one of its missions.
                string sqlWhere =
                     "SELECT TOP 1 NULL FROM Customers AS C \n" +
                     "LEFT OUTER JOIN CustomerMissions AS CM ON CM.CustomerId = C.CustomerId \n" +
                     "LEFT OUTER JOIN Roles AS R ON R.CustomerMissionId = CM.CustomerMissionId \n" +
                     String.Format("WHERE C.ResponsibleProgramUserId = {0} \n", programUserId.ToStringSQL()) +
                     String.Format("OR R.ProgramUserId = {0} \n", programUserId.ToStringSQL()) +
                     String.Format("AND R.RoleType = {0} \n", (Int16)ProgramUser.RoleTypeEnum.Responsible);

                object oObject = new object();

                retVal = GetDataRow(commonParams.SqlConnection, "Customers", sqlWhere, ref oObject);
            }
            catch (Exception ex)
            {
                DataAccessBase.HandleDataAccessException(ex);
                throw ex;
            }

            return retVal;

        }

        public List<string> GetCustomerNosFromPrefix(CommonParams commonParams, string customerNoPrefix)
        {
            List<string> retVal = new List<string>();

            try
            {
                // Returns the rest of each number after the prefix, up to 20 characters. Example:
                // prefix "AB" has length 2, so LEFT(CustomerNo, 2) must equal 'AB' and SUBSTRING
                // starts at position 3, turning "AB123" into "123".
                string sql = String.Format("SELECT SUBSTRING(CustomerNo, {0}, 20) AS CustomerNo FROM Customers \n", customerNoPrefix.Length + 1) +
                    String.Format("WHERE BureauId = {0} \n", commonParams.BureauId.ToStringSQL()) +
                    String.Format("AND LEFT(CustomerNo, {0}) = {1} \n", customerNoPrefix.Length, customerNoPrefix.ToStringSQL());

                // StringObject receives the column aliased CustomerNo; its values are then copied
                // out into plain strings.
                List<StringObject> stringObjects = new List<StringObject>();

                GetDataRows(commonParams.SqlConnection, "Customers", sql, delegate(int noOfMainEntriesToAllocate)
                {
                    stringObjects.Capacity = noOfMainEntriesToAllocate;
                }, delegate(string table)
                {
                    StringObject sObject = new StringObject();
                    stringObjects.Add(sObject);

                    return sObject;
                });

                foreach(StringObject sObject in stringObjects)
                {
                    retVal.Add(sObject.CustomerNo);

                }
            }
            catch (Exception ex)
            {
                DataAccessBase.HandleDataAccessException(ex);
                throw ex;
            }

            return retVal;
        }

        public List<string> GetCustomerNos(CommonParams commonParams)
        {
            List<string> retVal = new List<string>();

            try
            {
                // Every customer number of the bureau, in no fixed order.
                string sql = "SELECT CustomerNo FROM Customers \n" +
                    String.Format("WHERE BureauId = {0} \n", commonParams.BureauId.ToStringSQL());

                List<StringObject> stringObjects = new List<StringObject>();

                GetDataRows(commonParams.SqlConnection, "Customers", sql, delegate(int noOfMainEntriesToAllocate)
                {
                    stringObjects.Capacity = noOfMainEntriesToAllocate;
                }, delegate(string table)
                {
                    StringObject sObject = new StringObject();
                    stringObjects.Add(sObject);

                    return sObject;
                });

                foreach (StringObject sObject in stringObjects)
                {
                    retVal.Add(sObject.CustomerNo);

                }
            }
            catch (Exception ex)
            {
                DataAccessBase.HandleDataAccessException(ex);
                throw ex;
            }

            return retVal;
        }

        public bool CustomerNoExists(CommonParams commonParams, string customerNo, Guid? customerId)
        {
            bool customerNoExists;

            try
            {
                string sql = "SELECT TOP 1 NULL FROM Customers \n" +
                    String.Format("WHERE BureauId = {0} \n", commonParams.BureauId.ToStringSQL()) +
                    String.Format("AND CustomerNo = {0} \n", customerNo.ToStringSQL());

                if (customerId != null)
                {
                    // Guid.Empty is treated like null and adds no exclusion. Example: for a
                    // customer that has not been saved yet, its empty id leaves every row using
                    // customerNo in the check.
                    if (!customerId.Value.Equals(Guid.Empty))
                    {
                        sql += String.Format("AND CustomerId <> {0} \n", customerId.Value.ToStringSQL());
                    }
                }

                object cust = new object();
                // True means some customer of this bureau, other than the excluded one, already
                // uses customerNo.
                customerNoExists = (GetDataRow(commonParams.SqlConnection, "Customers", sql, ref cust));
            }
            catch (Exception ex)
            {
                DataAccessBase.HandleDataAccessException(ex);
                throw ex;
            }

            return customerNoExists;
        }

        public Guid GetSpouseCustomerIdFromSpousePersonalNo(CommonParams commonParams, string spousePersonalNo)
        {
            Guid spouseCustomerId;

            try
            {
                // An empty string returns Guid.Empty without querying; a null argument throws at
                // .Length inside the try and so takes the HandleDataAccessException path.
                if (spousePersonalNo.Length == 0)
                    return Guid.Empty;

                // The spouse's personal number is compared against the OrgNo column after
                // GetOrgNoForSave; when several customers share it, TOP 1 with ORDER BY CustomerNo
                // picks the lowest number.
                string sql = "SELECT TOP 1 CustomerId FROM Customers \n" +
                    String.Format("WHERE BureauId = {0} \n", commonParams.BureauId.ToStringSQL()) +
                    String.Format("AND OrgNo = {0} \n", OrgNo.GetOrgNoForSave(spousePersonalNo).ToStringSQL()) +
                    "ORDER BY CustomerNo";

                // GetValueOrDefault turns a null result into Guid.Empty, so callers see no match
                // and empty input the same way.
                spouseCustomerId = GetDataGuid(commonParams.SqlConnection, "Customers",  sql).GetValueOrDefault();
            }
            catch (Exception ex)
            {
                DataAccessBase.HandleDataAccessException(ex);
                throw ex;
            }

            return spouseCustomerId;
        }

        public string GetCustomerValueFromSql(CommonParams commonParams, string command)
        {
            try
            {
                // command is run as given; only its first value is used.
                string retString = GetDataString(commonParams.SqlConnection, "Customers", command);

                // A null result becomes an empty string, so callers cannot tell a missing value
                // from an empty one.
                if (retString == null)
                    return string.Empty;

                return retString;
            }
            catch (Exception ex)
            {
                DataAccessBase.HandleDataAccessException(ex);
                throw ex;
            }
        }

        public Guid? GetCustomerIdFromSql(CommonParams commonParams, string command)
        {
            try
            {
                // A null result is passed back unchanged, unlike
                // GetSpouseCustomerIdFromSpousePersonalNo, which converts it to Guid.Empty.
                Guid? result = GetDataGuid(commonParams.SqlConnection, "Customers", command);
                
                return result;
            }
            catch (Exception ex)
            {
                DataAccessBase.HandleDataAccessException(ex);
                throw ex;
            }
        }

        private List<Person> GetPersonsFromCustomerPersons(List<CustomerPerson> customerPersons)
        {
            // A null input gives null and an empty input gives an empty list; each CustomerPerson
            // is copied into a new Person through AssignViaReflection.
            List<Person> persons = null;

            if (customerPersons != null)
            {
                persons = new List<Person>();
                foreach (CustomerPerson customerPerson in customerPersons)
                {
                    Person person = new Person();
                    person.AssignViaReflection(customerPerson);
                    persons.Add(person);
                }
            }

            return persons;
        }

        public OpStatus UpdateCustomer(CommonParams commonParams, Customer updatedCustomer)
        {
            OpStatus opStat = new OpStatus(OpStatus.eErrorCode.Unknown, "Error starting transaction");

            // When a scope is returned, every early return below leaves it without Complete, so
            // disposal rolls back all writes made so far, including the customer row; a null scope
            // (checked at the end) means no such rollback.
            using (System.Transactions.TransactionScope scope = TransactionUtil.CreateSQLTransaction(commonParams.SqlConnection))
            {
                // The customer row is written first, keyed by CustomerId. If it fails, all child
                // lists are skipped, but the scope is still completed below and the failed status
                // is returned.
                opStat = UpdateRecord(commonParams.SqlConnection, "Customers", "CustomerId", updatedCustomer);

                if (opStat.IsOK)
                {
                    // Kunden är uppdaterar till databasen

                    Customer originalCustomer = updatedCustomer.OriginalBusinessObject as Customer;

                    // OriginalBusinessObject must be a Customer; otherwise originalCustomer is
                    // null and reading its FiscalYears throws.
                    List<FiscalYear> insertedFiscalYears = null;
                    List<FiscalYear> deletedFiscalYears = null;
                    // Fiscal years are compared only when the original customer had a list;
                    // otherwise both result lists stay null and no fiscal-year change is saved.
                    if (originalCustomer.FiscalYears != null)
                        BusinessObjectHelper.CompareLists(originalCustomer.FiscalYears, updatedCustomer.FiscalYears, out insertedFiscalYears, out deletedFiscalYears);

                    if (insertedFiscalYears != null)
                    {
                        // The comparer treats two fiscal years as equal when both StartDate and
                        // EndDate match; deletions go into the same call as the inserts.
                        opStat = SaveList(commonParams.SqlConnection, commonParams.BureauId, "FiscalYears", "FiscalYearId", delegate(BusinessObject o1, BusinessObject o2)
                        {
                            return ((FiscalYear)o1).StartDate.Equals(((FiscalYear)o2).StartDate) &&
                                ((FiscalYear)o1).EndDate.Equals(((FiscalYear)o2).EndDate);
                        }, insertedFiscalYears, deletedFiscalYears);

                        // Returning here inside the using block ends the scope without Complete,
                        // which rolls back the customer update as well.
                        if (!opStat.IsOK)
                            return opStat;
                    }


                    List<CustomerMission> oldCustomerMissions = null;
                    List<Role> oldMissionRoles = null;
                    // GetBusinessObjectLists splits the selections into mission rows and role
                    // rows; a null MissionSelections leaves both lists null.
                    if (originalCustomer.MissionSelections != null)
                        originalCustomer.MissionSelections.GetBusinessObjectLists(out oldCustomerMissions, out oldMissionRoles);

                    List<CustomerMission> newCustomerMissions = null;
                    List<Role> newMissionRoles = null;
                    if (updatedCustomer.MissionSelections != null)
                        updatedCustomer.MissionSelections.GetBusinessObjectLists(out newCustomerMissions, out newMissionRoles);

                    // Updatera CustomerMissions
                    List<CustomerMission> insertedCustomerMissions = null;
                    List<CustomerMission> deletedCustomerMissions = null;
                    BusinessObjectHelper.CompareLists(oldCustomerMissions, newCustomerMissions, out insertedCustomerMissions, out deletedCustomerMissions);

                    List<Role> insertedMissionRoles = null;
                    List<Role> deletedMissionRoles = null;
                    BusinessObjectHelper.CompareLists(oldMissionRoles, newMissionRoles, out insertedMissionRoles, out deletedMissionRoles);

                    // The save is gated on the inserted list being non-null, so deletions are
                    // saved only together with that call.
                    if (insertedCustomerMissions != null)
                    {
                        // This comparer never reports two objects as equal.
                        opStat = SaveList(commonParams.SqlConnection, commonParams.BureauId, "CustomerMissions", "CustomerMissionId", delegate(BusinessObject o1, BusinessObject o2)
                        {
                            return false;
                        }, insertedCustomerMissions, deletedCustomerMissions);

                        if (!opStat.IsOK)
                            return opStat;
                    }

                    // Roles are saved after CustomerMissions because roles refer to
                    // CustomerMissionId, as the joins in this file show, so a new role's mission
                    // row must already exist.
                    if (insertedMissionRoles != null)
                    {
                        opStat = SaveList(commonParams.SqlConnection, commonParams.BureauId, "Roles", "RoleId", delegate(BusinessObject o1, BusinessObject o2)
                        {
                            return false;
                        }, insertedMissionRoles, deletedMissionRoles);

                        if (!opStat.IsOK)
                            return opStat;
                    }

                    // Spara CustomerApplications i databasen
                    List<CustomerApplication> oldCustomerApplications = null;
                    List<CustomerApplicationProgramUser> oldApplicationAEs = null;
                    // Applications follow the same pattern as missions: the original and updated
                    // selections are each split into application rows and program-user rows before
                    // comparing.
                    if (originalCustomer.ApplicationSelections != null)
                        originalCustomer.ApplicationSelections.GetBusinessObjectLists(out oldCustomerApplications, out oldApplicationAEs);

                    List<CustomerApplication> newCustomerApplications = null;
                    List<CustomerApplicationProgramUser> newApplicationAEs = null;
                    if (updatedCustomer.ApplicationSelections != null)
                        updatedCustomer.ApplicationSelections.GetBusinessObjectLists(out newCustomerApplications, out newApplicationAEs);

                    // Updatera CustomerApplications
                    List<CustomerApplication> insertedCustomerApplications = null;
                    List<CustomerApplication> deletedCustomerApplications = null;
                    BusinessObjectHelper.CompareLists(oldCustomerApplications, newCustomerApplications, out insertedCustomerApplications, out deletedCustomerApplications);

                    List<CustomerApplicationProgramUser> insertedApplicationAEs = null;
                    List<CustomerApplicationProgramUser> deletedApplicationAEs = null;
                    BusinessObjectHelper.CompareLists(oldApplicationAEs, newApplicationAEs, out insertedApplicationAEs, out deletedApplicationAEs);

                    if (insertedCustomerApplications != null)
                    {
                        opStat = SaveList(commonParams.SqlConnection, commonParams.BureauId, "CustomerApplications", "CustomerApplicationId", delegate(BusinessObject o1, BusinessObject o2)
                        {
                            return false;
                        }, insertedCustomerApplications, deletedCustomerApplications);

                        if (!opStat.IsOK)
                            return opStat;
                    }

                    // Program-user links are saved after their applications, mirroring roles after
                    // missions.
                    if (insertedApplicationAEs != null)
                    {
                        opStat = SaveList(commonParams.SqlConnection, commonParams.BureauId, "CustomerApplicationProgramUsers", "CustomerApplicationProgramUserId", delegate(BusinessObject o1, BusinessObject o2)
                        {
                            return false;
                        }, insertedApplicationAEs, deletedApplicationAEs);

                        if (!opStat.IsOK)
                            return opStat;
                    }
                }

                // Completing the scope commits every write made inside it; this line is also
                // reached when the customer row update failed.
                if (scope != null)
                    scope.Complete();
            }

            return opStat;
        }

        public OpStatus InsertCustomer(CommonParams commonParams, Customer newCustomer)
        {
            OpStatus opStat = new OpStatus(OpStatus.eErrorCode.Unknown, "Error starting transaction");
            using (System.Transactions.TransactionScope scope = TransactionUtil.CreateSQLTransaction(commonParams.SqlConnection))
            {
                // BureauId is always taken from commonParams, overriding any value already set on
                // newCustomer.
                newCustomer.BureauId = commonParams.BureauId;
                opStat = InsertRecord(commonParams.SqlConnection, "Customers", newCustomer);

                if (opStat.IsOK)
                {
                    // FiscalYears is enumerated without a null check, so a new customer must carry
                    // a non-null list, which may be empty.
                    foreach (FiscalYear fy in newCustomer.FiscalYears)
                    {
                        fy.IsNew = true;
                    }

                    // The deleted list is null because a new customer has nothing to remove.
                    opStat = SaveList(commonParams.SqlConnection, commonParams.BureauId, "FiscalYears", "FiscalYearId", delegate(BusinessObject o1, BusinessObject o2)
                        {
                            return false;
                        }, newCustomer.FiscalYears, null);

                    if (!opStat.IsOK)
                        return opStat;

                    // Spara CustomerMissions i databasen
                    List<CustomerMission> newCustomerMissions = null;
                    List<Role> newMissionRoles = null;
                    if (newCustomer.MissionSelections != null)
                        newCustomer.MissionSelections.GetBusinessObjectLists(out newCustomerMissions, out newMissionRoles);

                    if (newCustomerMissions != null)
                    {
                        // Every mission and role is flagged new before saving, the same as the
                        // fiscal years above.
                        foreach (CustomerMission cm in newCustomerMissions)
                        {
                            cm.IsNew = true;
                        }
                    }

                    if (newMissionRoles != null)
                    {
                        foreach (Role role in newMissionRoles)
                        {
                            role.IsNew = true;
                        }
                    }
                    
                    if (newCustomerMissions != null)
                    {
                        opStat = SaveList(commonParams.SqlConnection, commonParams.BureauId, "CustomerMissions", "CustomerMissionId", delegate(BusinessObject o1, BusinessObject o2)
                        {
                            return false;
                        }, newCustomerMissions, null);

                        if (!opStat.IsOK)
                            return opStat;
                    }

                    // Roles are saved after CustomerMissions, for the same reason as in
                    // UpdateCustomer.
                    if (newMissionRoles != null)
                    {
                        opStat = SaveList(commonParams.SqlConnection, commonParams.BureauId, "Roles", "RoleId", delegate(BusinessObject o1, BusinessObject o2)
                        {
                            return false;
                        }, newMissionRoles, null);

                        if (!opStat.IsOK)
                            return opStat;
                    }

                    // Spara CustomerApplications i databasen
                    List<CustomerApplication> newCustomerApplications = null;
                    List<CustomerApplicationProgramUser> newApplicationsAE = null;
                    if (newCustomer.ApplicationSelections != null)
                        newCustomer.ApplicationSelections.GetBusinessObjectLists(out newCustomerApplications, out newApplicationsAE);

                    // Applications and their program-user links are flagged new and then saved in
                    // that order.
                    if (newCustomerApplications != null)
                        foreach (CustomerApplication ca in newCustomerApplications)
                            ca.IsNew = true;

                    if (newApplicationsAE != null)
                        foreach (CustomerApplicationProgramUser applAE in newApplicationsAE)
                            applAE.IsNew = true;

                    if (newCustomerApplications != null)
                    {
                        opStat = SaveList(commonParams.SqlConnection, commonParams.BureauId, "CustomerApplications", "CustomerApplicationId", delegate(BusinessObject o1, BusinessObject o2)
                        {
                            return false;
                        }, newCustomerApplications, null);

                        if (!opStat.IsOK)
                            return opStat;
                    }

                    if (newApplicationsAE != null)
                    {
                        opStat = SaveList(commonParams.SqlConnection, commonParams.BureauId, "CustomerApplicationProgramUsers", "CustomerApplicationProgramUserId", delegate(BusinessObject o1, BusinessObject o2)
                        {
                            return false;
                        }, newApplicationsAE, null);

                        if (!opStat.IsOK)
                            return opStat;
                    }
                }

                // Reached only when every child save succeeded, or when the customer insert itself
                // failed, in which case nothing else was attempted.
                if (scope != null)
                    scope.Complete();
            }

            return opStat;
        }

        public OpStatus DeleteCustomer(CommonParams commonParams, Guid customerId)
        {
            // Deletes by CustomerId alone, with no BureauId condition and no try/catch.
            string sql = String.Format("DELETE Customers WHERE CustomerId = {0} \n", customerId.ToStringSQL());

            OpStatus opStat = Delete(commonParams.SqlConnection, sql);

            // The status from Delete is replaced by a fixed message, so on failure the original
            // error detail does not reach the caller.
            if (opStat.IsOK)
            {
                return new OpStatus("Kunden har tagits bort från kundregistret.");
            }

            return new OpStatus(OpStatus.eErrorCode.Unknown, "Det gick inte att ta bort kunden.", "DeleteCustomer");
        }

        public bool UpdateStandardAccountingApplication(CommonParams commonParams, Guid customerId, ApplEnum applEnum)
        {
            try
            {
                // The enum is stored as its Int16 value.
                string sql =
                    "UPDATE Customers \n" +
                    String.Format("SET StandardAccountingApplication = {0} \n", (Int16)applEnum) +
                    String.Format("WHERE CustomerId = {0} \n", customerId.ToStringSQL());

                // The row count from ExecuteSQL is ignored, so the method returns true even when
                // no customer matched; failures surface only as exceptions.
                ServerBLL.ExecuteSQL(commonParams.SqlConnection, sql);

                return true;
            }
            catch (Exception ex)
            {
                DataAccessBase.HandleDataAccessException(ex);
                throw ex;
            }
        }

        public bool UpdateStandardSalariesApplication(CommonParams commonParams, Guid customerId, ApplEnum applEnum)
        {
            try
            {
                string sql =
                    "UPDATE Customers \n" +
                    String.Format("SET StandardSalariesApplication = {0} \n", (Int16)applEnum) +
                    String.Format("WHERE CustomerId = {0} \n", customerId.ToStringSQL());

                ServerBLL.ExecuteSQL(commonParams.SqlConnection, sql);

                return true;
            }
            catch (Exception ex)
            {
                DataAccessBase.HandleDataAccessException(ex);
                throw ex;
            }
        }

        public bool UpdateResponsibleProgramUser(CommonParams commonParams, Guid customerId, Guid responsibleProgramUserId)
        {
            try
            {
                // Sets the responsible program user, the same column that the responsible checks
                // above query.
                string sql =
                    "UPDATE Customers \n" +
                    String.Format("SET ResponsibleProgramUserId = {0} \n", responsibleProgramUserId.ToStringSQL()) +
                    String.Format("WHERE CustomerId = {0} \n", customerId.ToStringSQL());

                ServerBLL.ExecuteSQL(commonParams.SqlConnection, sql);

                return true;
            }
            catch (Exception ex)
            {
                DataAccessBase.HandleDataAccessException(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Sätter RespiteType och RSVMedia för enskild kund.
        /// </summary>
        public OpStatus UpdateRespiteInfo(CommonParams commonParams, Guid customerId, Customer.RespiteTypeEnum respiteType, Customer.RSVMediaEnum rsvMedia)
        {
            // Both enums are stored as their Int16 values; the status comes from
            // DoUpdateCostomerTable.
            string sql =
                String.Format("UPDATE Customers SET RespiteType = {0}, RSVMedia = {1} \n", (Int16)respiteType, (Int16)rsvMedia) +
                String.Format("WHERE CustomerId = {0} \n", customerId.ToStringSQL());

            return DoUpdateCostomerTable(commonParams, sql);
        }

        /// <summary>
        /// Sätter RSVMedia för alla kunder med missionen INR där RSVMedia inte är satt.
        /// </summary>
        public bool CheckAndUpdateRSVMedia(CommonParams commonParams, Customer.RSVMediaEnum RSVMediaDefault)
        {
            try
            {
                // RSVMedia = 0 marks customers where the value is not set. UPDATE with a join
                // changes each matching customer once, even when it has several income-taxes
                // mission rows.
                string sql = string.Format("UPDATE C SET RSVMedia = {0} FROM Customers AS C JOIN CustomerMissions CM ON C.CustomerId = CM.CustomerId WHERE CM.MissionId = {1} AND C.RSVMedia = 0", (int)RSVMediaDefault, Mission.IncomeTaxesId.ToStringSQL());

                ServerBLL.ExecuteSQL(commonParams.SqlConnection, sql);

                return true;
            }
            catch (Exception ex)
            {
                DataAccessBase.HandleDataAccessException(ex);
                throw ex;
            }
        }

        static OpStatus DoUpdateCostomerTable(CommonParams commonParams, string sql)
        {
            // Success is reported unless ExecuteSQL returns more than one row; zero rows also
            // count as success.
            OpStatus opStat = new OpStatus("Kunden har uppdaterats.");

            if (ServerBLL.ExecuteSQL(commonParams.SqlConnection, sql) > 1)
            {
                opStat = new OpStatus(OpStatus.eErrorCode.Unknown, "Fel vid uppdatering av kunden.");
            }

            return opStat;
        }

        public OpStatus UpdateLatestRekoYear(CommonParams commonParams, Guid customerId, int rekoYear, bool force)
        {
            string sql =
                String.Format("UPDATE Customers SET LatestRekoYear = {0} \n", rekoYear) +
                String.Format("WHERE CustomerId = {0} \n", customerId.ToStringSQL());

            // Without force, the year is only raised, never lowered, and a stored NULL counts as
            // 0. Example: stored 2021 and rekoYear 2020 updates 0 rows, and DoUpdateCostomerTable
            // still reports success.
            if (!force)
                sql += String.Format("AND ISNULL(LatestRekoYear, 0) < {0} \n", rekoYear);

            return DoUpdateCostomerTable(commonParams, sql);
        }

        public bool UpdateTaskNotice(CommonParams commonParams, Guid customerId, bool newValue, Customer.TaskNoticeEnum taskNotice)
        {
            try
            {
                // The column name is chosen by the switch in GetFieldNameFromTaskNotice, so only
                // its six fixed names can appear; the bool is written as 1 or 0.
                string sql =
                    "UPDATE Customers \n" +
                    String.Format("SET {0} = {1} \n", GetFieldNameFromTaskNotice(taskNotice), newValue == true ? 1 : 0) +
                    String.Format("WHERE CustomerId = {0} \n", customerId.ToStringSQL());

                ServerBLL.ExecuteSQL(commonParams.SqlConnection, sql);

                return true;
            }
            catch (Exception ex)
            {
                DataAccessBase.HandleDataAccessException(ex);
                throw ex;
            }
        }

        string GetFieldNameFromTaskNotice(Customer.TaskNoticeEnum taskNotice)
        {
            // Each of the six TaskNoticeEnum values maps to its own column; any other value throws
            // InvalidEnumArgumentException, which in UpdateTaskNotice passes through its catch
            // block.
            switch(taskNotice)
            {
                case Customer.TaskNoticeEnum.VATReturns:
                    return "TaskNoticeVATReturns";
                case Customer.TaskNoticeEnum.EmployerContributions:
                    return "TaskNoticeEmployerContributions";
                case Customer.TaskNoticeEnum.IncomeTax:
                    return "TaskNoticeIncomeTax";
                case Customer.TaskNoticeEnum.StatementOfIncome:
                    return "TaskNoticeStatementOfIncome";
                case Customer.TaskNoticeEnum.ExciseTax:
                    return "TaskNoticeExciseTax";
                case Customer.TaskNoticeEnum.PeriodicSummary:
                    return "TaskNoticePeriodicSummary";
                default:
                    throw new System.ComponentModel.InvalidEnumArgumentException();
            }
        }

        /// <summary>
        /// Row target whose CustomerNo property receives the column named CustomerNo in both
        /// customer-number queries.
        /// </summary>
        class StringObject
        {
            string customerNo;

            public string CustomerNo
            {
                get { return customerNo; }
                set { customerNo = value; }
            }
        }

        /// <summary>
        /// Same shape as StringObject, holding a single CustomerId.
        /// </summary>
        class GuidObject
        {
            Guid customerId;

            public Guid CustomerId
            {
                get { return customerId; }
                set { customerId = value; }
            }
        }
    }
}
