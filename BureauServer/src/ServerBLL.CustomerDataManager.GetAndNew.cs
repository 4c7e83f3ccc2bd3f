/*
 * Reads customer records and their related rows from the database for the bureau in the current
 * session, and builds new customers and new customer numbers. Most loading goes through
 * GetDataRows, which takes two callbacks: one that receives the number of main rows so a list can
 * reserve space, and a factory that is given a table name and returns a fresh object for that
 * row's columns to fill. The queries tag each joined table's columns with a "1 AS Table_<name>"
 * marker, and the factories use the name they receive to hang each joined object on the right
 * parent. HandleGet uses flags to choose how much of a customer to load, and it calls
 * LoadCustomerMissions and LoadRoleProgramUsers in that order. Customer numbers come from three
 * steps: GetStartCustomerNoParts splits a prefix from a numeric start,
 * GetMaxUsedCustomerNoFromPrefix finds the highest number already used, and GetNextCustomerNo
 * formats the next one.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Diagnostics;
using BureauServer.DAL;
using System.Collections;
using Util;
using Util.DataTypeExtension;
using Timer = Util.Diagnostics.Timer;
using Trace = Util.Diagnostics.Trace;



namespace BureauServer
{
    public partial class ServerBLL
    {
        public partial class CustomerDataManager : BLLBase
        {
            /// <summary>
            /// Loads every program user of the session's bureau and indexes them by ProgramUserId.
            /// </summary>
            private Dictionary<Guid, BureauServer.BusinessObjects.ProgramUser> GetProgramUserDictionary()
            {
                // The bureau id is written into the SQL text through ToStringSQL, not passed as a
                // parameter.
                String sql = String.Format("SELECT * FROM ProgramUsers WHERE BureauId = {0}", ServerBLLObject.SessionData.Bureau.BureauId.ToStringSQL());
                List<BureauServer.BusinessObjects.ProgramUser> pusTmp = new List<BureauServer.BusinessObjects.ProgramUser>();
                // The factory adds each new object to the list before GetDataRows fills it, so the
                // list holds one filled user per row once the call returns.
                GetDataRows("ProgramUsers", sql,
                    delegate(int noOfMainEntriesToAllocate)
                    {
                        pusTmp.Capacity = noOfMainEntriesToAllocate;
                    },
                    delegate(String tableName)
                    {
                        BureauServer.BusinessObjects.ProgramUser pu = new BureauServer.BusinessObjects.ProgramUser();
                        pusTmp.Add(pu);
                        return pu;
                    });

                Dictionary<Guid, BureauServer.BusinessObjects.ProgramUser> dictProgramUsers = new Dictionary<Guid, BureauServer.BusinessObjects.ProgramUser>();

                foreach (BureauServer.BusinessObjects.ProgramUser pu in pusTmp)
                {
                    // Dictionary.Add throws if two rows share a ProgramUserId, so the ids are
                    // expected to be unique.
                    dictProgramUsers.Add(pu.ProgramUserId, pu);
                }
                return dictProgramUsers;
            }

            /// <summary>
            /// Selects customers that are active or already linked to an online company, optionally
            /// narrowed to one organisation number.
            /// </summary>
            public List<BureauServer.BusinessObjects.Customer> GetListForOnlineSync(string orgNo)
            {
                CommonParams prms = new CommonParams(this);

                // The enum is cast to short so the status is written into the SQL as a plain
                // number.
                String where = String.Format("(CustomerStatus = {0} OR OnlineCompanyGuid IS NOT NULL)", (short)BusinessObjects.Customer.CustomerStatusEnum.Active);
                // When orgNo is empty under IsEmptyTrimEnd, no filter is added. Otherwise the
                // value is first normalised by GetOrgNoForSave, so it matches the stored format.
                if (!orgNo.IsEmptyTrimEnd())
                { where += String.Format(" AND OrgNo = {0}", Util.DataTypes.OrgNo.GetOrgNoForSave(orgNo).ToStringSQL()); }

                return GetCustomersForOnline(prms, where);
            }

            /// <summary>
            /// Stricter than GetListForOnlineSync: a customer must be active and also have an
            /// OnlineCompanyGuid, and there is no organisation number filter.
            /// </summary>
            public List<BureauServer.BusinessObjects.Customer> GetCustomersForOnlineServices() //orgno bortfaller
            {
                CommonParams prms = new CommonParams(this);

                String where = String.Format("CustomerStatus = {0} AND OnlineCompanyGuid IS NOT NULL", (short)BusinessObjects.Customer.CustomerStatusEnum.Active);
                return GetCustomersForOnline(prms, where);
            }

            /// <summary>
            /// Passes the comma-free string straight to the data access layer and only times the
            /// call around it.
            /// </summary>
            public List<DAL.CustomerEmailItem> GetCustomerIDFromPersonEmail(String eMails)
            {
                Timer timer = new Timer();
                List<DAL.CustomerEmailItem> customerIds = _dataAccess.GetCustomerIDFromPersonEmail(new CommonParams(this), eMails);
                timer.DebugWrite("Customer.GetCustomerStructureList");
                return customerIds;
            }
            /// <summary>
            /// Builds a list of the mother companies for motherOrgNo followed by the daughter
            /// companies for orgNo. An empty argument skips its lookup, so two empty arguments give
            /// an empty list. A customer found by both lookups appears twice, because no duplicates
            /// are removed.
            /// </summary>
            public List<BureauServer.BusinessObjects.Customer> GetCustomerStructureList(string motherOrgNo, string orgNo)
            {
                Timer timer = new Timer();
                List<BureauServer.BusinessObjects.Customer> cstmrs = new List<BureauServer.BusinessObjects.Customer>();
                if (!motherOrgNo.IsEmpty())
                {
                    foreach (BureauServer.BusinessObjects.Customer c in _dataAccess.GetMotherCustomers(new CommonParams(this), motherOrgNo))
                    {
                        cstmrs.Add(c);
                    }
                }

                if (!orgNo.IsEmpty())
                {
                    foreach (BureauServer.BusinessObjects.Customer c in _dataAccess.GetDaughterCustomers(new CommonParams(this), orgNo))
                    {
                        cstmrs.Add(c);
                    }
                }
                timer.DebugWrite("Customer.GetCustomerStructureList");
                return cstmrs;
            }

            /// <summary>
            /// Thin wrapper that passes the session parameters and the income year to the data
            /// access layer.
            /// </summary>
            public List<BureauServer.BusinessObjects.Customer> GetCustomerWithRespiteClaimedAndIncomeTaxesNotSubmitted(int incomeYear)
            {
                return _dataAccess.GetCustomerWithRespiteClaimedAndIncomeTaxesNotSubmitted(new CommonParams(this), incomeYear);
            }

            /// <summary>
            /// Looks customers up by a board member's personal number, through the board-member
            /// data access query.
            /// </summary>
            public List<BureauServer.BusinessObjects.Customer> GetCustomerListByPersonalNo(string personalNo)
            {
                return _dataAccess.GetBoardMemberInfoFromPersonalNo(new CommonParams(this), personalNo);
            }

            /// <summary>
            /// Same lookup as GetCustomerListByPersonalNo, keyed by the person's id instead.
            /// </summary>
            public List<BureauServer.BusinessObjects.Customer> GetCustomerListByPerson(Guid personId)
            {
                return _dataAccess.GetBoardMemberInfoFromPersonId(new CommonParams(this), personId);
            }

            /// <summary>
            /// Builds an unsaved customer in memory with a new id, empty child lists and default
            /// applications. The customer is its own GroupParent and is flagged as no group member,
            /// which is how a standalone customer is represented. The selection objects get a
            /// back-reference to the customer. The user fields come from the customer field-set
            /// definitions, not from stored values.
            /// </summary>
            public BureauServer.BusinessObjects.Customer GetNew()
            {
                BureauServer.BusinessObjects.Customer c = new BureauServer.BusinessObjects.Customer();
                c.IsNew = true;
                c.CustomerId = Guid.NewGuid();
                c.FiscalYears = new List<BureauServer.BusinessObjects.FiscalYear>();
                c.CustomerPersons = new List<BureauServer.BusinessObjects.CustomerPerson>();
                c.GroupParent = c;
                c.IsGroupMember = false;
                c.MissionSelections = new BureauServer.BusinessObjects.CustomerMissionSelections(c);
                c.ApplicationSelections = new BureauServer.BusinessObjects.CustomerApplicationSelections(c);
                c.StandardAccountingApplication = BureauServer.BusinessObjects.ApplEnum.Admin;
                c.StandardSalariesApplication = BureauServer.BusinessObjects.ApplEnum.Lon600;
                c.UserFields = ServerBLLObject.UserFields.GetNewList(BureauServer.BusinessObjects.UserFieldDefinition.FieldSetEnum.Customer);
                return c;
            }

            /// <summary>
            /// Splits a start-number setting at its trailing digits. "K00100" gives prefix "K" and
            /// number 100, and "123" gives prefix "" and 123. Only trailing digits count, so "A1B2"
            /// gives "A1B" and 2. A setting with no trailing digits, such as "ABC", fails the parse
            /// and falls back to 1, and so does a digit run too long for a long.
            /// </summary>
            public static void GetStartCustomerNoParts(string startCustomerNoSetting, out string startCustomerNoPrefix, out long startCustomerNo)
            {
                char[] digits = "0123456789".ToCharArray();
                startCustomerNoPrefix = startCustomerNoSetting.TrimEnd(digits);
                if (!long.TryParse(startCustomerNoSetting.Substring(startCustomerNoPrefix.Length), out startCustomerNo))
                    startCustomerNo = 1;
            }

            /// <summary>
            /// An empty setting yields an empty string, so no number is proposed. Otherwise the
            /// setting is split into its parts, the highest used number with the same prefix is
            /// looked up, and the next number is built from both.
            /// </summary>
            public static string GetNextCustomerNo(string startCustomerNoSetting, ServerBLL serverBLL)
            {
                if (startCustomerNoSetting.IsEmpty())
                    return string.Empty;

                string startCustomerNoPrefix;
                long startCustomerNo;
                GetStartCustomerNoParts(startCustomerNoSetting, out startCustomerNoPrefix, out startCustomerNo);
                // The value returned here is never null, because an absent maximum is replaced by
                // int.MinValue, so the overload below can read .Value safely.
                long? maxUsedCustomerNo = GetMaxUsedCustomerNoFromPrefix(startCustomerNoPrefix, serverBLL);
                return GetNextCustomerNo(startCustomerNoSetting, startCustomerNoPrefix, startCustomerNo, ref maxUsedCustomerNo);
            }

            /// <summary>
            /// Returns int.MinValue when no numeric customer number exists. Any parsed start number
            /// is then larger, and GetNextCustomerNo takes its branch that uses the start number.
            /// </summary>
            public static long? GetMaxUsedCustomerNoFromPrefix(String startCustomerNoPrefix, ServerBLL serverBLL)
            {
                long? maxUsedCustomerNo = serverBLL.Customers.GetMaxUsedCustomerNo(startCustomerNoPrefix);
                if (!maxUsedCustomerNo.HasValue)
                    maxUsedCustomerNo = int.MinValue;
                return maxUsedCustomerNo;
            }

            /// <summary>
            /// Returns the next customer number and writes the number it used back into
            /// maxUsedCustomerNo, so repeated calls yield consecutive numbers. Take setting
            /// "K00100" (prefix "K", start 100). With a maximum of 104 the result is "K00105" and
            /// the maximum becomes 105. With a maximum of 50 the result is "K00100" and the maximum
            /// becomes 100, and calling again gives "K00101". maxUsedCustomerNo must have a value,
            /// since .Value is read directly.
            /// </summary>
            public static string GetNextCustomerNo(string startCustomerNoSetting, string startCustomerNoPrefix, long startCustomerNo, ref long? maxUsedCustomerNo)
            {
                String ret;
                if (startCustomerNo <= maxUsedCustomerNo.Value)
                    try
                    {
                        // The number after the highest one in use is taken when the start number
                        // is already taken or passed.
                        maxUsedCustomerNo = maxUsedCustomerNo + 1;

                        string startCustomerNoPostfix = maxUsedCustomerNo.Value.ToString();
                        // Left-pads with zeros so that prefix plus number is as long as the
                        // setting: "K" + "105" is 4 characters against 6, so "00" is inserted. A
                        // number that is already long enough is never shortened. Only twenty zeros
                        // are available for padding.
                        if (startCustomerNoPrefix.Length + startCustomerNoPostfix.Length < startCustomerNoSetting.Length)
                            startCustomerNoPostfix = "00000000000000000000".Substring(0, startCustomerNoSetting.Length - (startCustomerNoPrefix.Length + startCustomerNoPostfix.Length)) + startCustomerNoPostfix;

                        ret = startCustomerNoPrefix + startCustomerNoPostfix;
                    }
                    catch
                    {
                        // Any exception in this branch, such as needing more than twenty padding
                        // zeros, returns this fixed text in place of a number.
                        ret = "<För stort kundnummer>";
                    }
                else
                {
                    // No used number reaches the start number, so the start number itself is used
                    // and recorded as the new maximum.
                    maxUsedCustomerNo = startCustomerNo;

                    string startCustomerNoPostfix = startCustomerNo.ToString();
                    // Same zero padding as in the first branch, applied to the start number.
                    if (startCustomerNoPrefix.Length + startCustomerNoPostfix.Length < startCustomerNoSetting.Length)
                        startCustomerNoPostfix = "00000000000000000000".Substring(0, startCustomerNoSetting.Length - (startCustomerNoPrefix.Length + startCustomerNoPostfix.Length)) + startCustomerNoPostfix;

                    ret = startCustomerNoPrefix + startCustomerNoPostfix;
                }

                return ret;
            }

            /// <summary>
            /// Finds the largest purely numeric customer number among those returned for the
            /// prefix, or among all customer numbers when the prefix is empty. Returns null when
            /// none qualify.
            /// </summary>
            public long? GetMaxUsedCustomerNo(string customerNoPrefix)
            {
                long? maxUsedCustomerNo = null;
                IEnumerable<string> customerNos;
                if (customerNoPrefix.Length > 0)
                    customerNos = _dataAccess.GetCustomerNosFromPrefix(new CommonParams(this), customerNoPrefix);
                else
                    customerNos = _dataAccess.GetCustomerNos(new CommonParams(this));
                if (customerNos != null)
                {

                    char[] digits = "0123456789".ToCharArray();
                    // Only non-empty strings made entirely of digits and at most 18 characters
                    // long are kept. At most 18 digits always fit in a long, so Int64.Parse cannot
                    // overflow. Values such as "K12" or "12A" are skipped rather than failing.
                    IEnumerable<long> lcustomerNos = customerNos.Where(s => s.Length > 0 && s.Trim(digits).Length == 0 && s.Length < 19).Select(s => Int64.Parse(s));
                    if (lcustomerNos != null && lcustomerNos.Count() > 0)
                    {
                        maxUsedCustomerNo = lcustomerNos.Select(i => i).Max();
                    }
                }
                return maxUsedCustomerNo;
            }

            public List<BureauServer.BusinessObjects.CustomerGroupDef> GetGroupList(Guid? groupParentId)
            {
                List<BureauServer.BusinessObjects.CustomerGroupDef> customerGroupDefs = null;
                return customerGroupDefs;
            }

            /// <summary>
            /// Loads only the customer row itself: no parent lookups, no child collections and no
            /// contact columns.
            /// </summary>
            public BureauServer.BusinessObjects.Customer Get(Guid id)
            {
                return HandleGet(id, false, false, false, false);
            }

            /// <summary>
            /// Loads the customer with its fiscal years, full person list, missions and
            /// applications, but not the category, line of trade or responsible user.
            /// </summary>
            public BureauServer.BusinessObjects.Customer GetWithChildren(Guid id)
            {
                return HandleGet(id, false, true, true, true);
            }

            /// <summary>
            /// Loads the children, but takes the contact person from a join in the main query
            /// instead of loading the full person list.
            /// </summary>
            public BureauServer.BusinessObjects.Customer GetForFormSuc(Guid id)
            {
                return HandleGet(id, false, true, false, true);
            }

            /// <summary>
            /// Loads everything: parent lookups, all children, the person list and the contact
            /// fields.
            /// </summary>
            public BureauServer.BusinessObjects.Customer GetComplete(Guid id)
            {
                return HandleGet(id, true, true, true, true);
            }

            /// <summary>
            /// Builds one SELECT for the customer row and, when loadChildren is set, runs further
            /// queries for fiscal years, persons, user fields, missions with roles and their users,
            /// and applications with their users. Returns null when no row matches the id or when a
            /// non-SQL exception occurs. SqlExceptions are alerted and then rethrown.
            /// </summary>
            private BureauServer.BusinessObjects.Customer HandleGet(Guid id, bool loadParents, bool loadChildren, bool loadCustomerPersons, bool loadCustomerPersonsContact)
            {
                BureauServer.BusinessObjects.Customer customer = null;
                Timer timer = new Timer();
                int timerHandle = Trace.PerformanceTestStart("CustomerDataManager.HandleGet #### ");
                try
                {
                    int timerHanldleC = Trace.PerformanceTestStart("CustomerDataManager.HandleGet läs Customer ");

                    String sql;

                    String contactPersonSelect = string.Empty;
                    String contactPersonJoin = string.Empty;
                    // The contact join is only needed when the full person list will not be
                    // loaded. When it is loaded, the contact is taken from that list further down.
                    if (!loadCustomerPersons & loadCustomerPersonsContact)
                    {
                        // The aliases match the customer's CustomerPersonsContact* properties, so
                        // the contact values fill the Customer object directly.
                        contactPersonSelect += ", P.FirstName  AS CustomerPersonsContactFirstName, P.LastName AS CustomerPersonsContactLastName, P.Phone2 AS CustomerPersonsContactPhone2, P.Phone AS CustomerPersonsContactPhone1, P.PhoneMobile AS CustomerPersonsContactPhoneMobile, P.Email AS CustomerPersonsContactEmail\n";
                        contactPersonJoin += "LEFT OUTER JOIN CustomerPersons AS CP ON CP.CustomerId = C.CustomerId AND CP.Contact = 1 \nLEFT OUTER JOIN Persons AS P ON P.PersonId = CP.PersonId \n";
                    }

                    // Yields bit 1 when any customer names this one as its GroupParentCustomerId,
                    // and bit 0 otherwise.
                    String isGroupParent = ", ISNULL((SELECT TOP 1 CONVERT(BIT,1) FROM Customers AS C1 WHERE C1.GroupParentCustomerId = C.Customerid), CONVERT(BIT,0)) AS IsGroupParent \n";
                    if (loadParents)
                    {
                        // Each "1 AS Table_<name>" column marks where that joined table's columns
                        // begin, and the factory below is asked for an object of that name.
                        sql = "SELECT C.* \n" + isGroupParent + contactPersonSelect
                            + ", 1 AS Table_CustomerCategories, CC.*, 1 AS Table_LinesOfTrade, LOT.* \n"
                            + ", 1 AS Table_ProgramUsers, PU.* \n"
                            + "FROM Customers AS C \n";
                        sql += "LEFT OUTER JOIN CustomerCategories AS CC ON CC.CustomerCategoryId = C.CustomerCategoryId \n"
                             + "LEFT OUTER JOIN LinesOfTrade AS LOT ON LOT.LineOfTradeId = C.LineOfTradeId \n"
                             + "LEFT OUTER JOIN ProgramUsers AS PU ON PU.ProgramUserId = C.ResponsibleProgramUserId \n"
                             + contactPersonJoin;
                    }
                    else
                    {
                        sql = "SELECT C.* \n" + isGroupParent + contactPersonSelect + " FROM Customers AS C \n" + contactPersonJoin;
                    }
                    sql += String.Format("WHERE C.CustomerId = {0} \n", id.ToStringSQL());
                    // The capacity callback does nothing because at most one customer row is
                    // expected. The factory creates the Customer for the main table first, and
                    // each joined table then attaches its object to that customer, so the main
                    // table must come first in every row.
                    GetDataRows("Customers", sql,
                        delegate(int noOfMainTableRows)
                        {
                            // Ok, nothing needed to be done. Only one main row, no need to allocate a large collection
                        },
                        delegate(String tableName)
                        {
                            if (tableName.Equals("CustomerCategories"))
                            {
                                BureauServer.BusinessObjects.CustomerCategory cc = new BureauServer.BusinessObjects.CustomerCategory();
                                customer.SetCustomerCategory(cc);
                                return cc;
                            }
                            else if (tableName.Equals("LinesOfTrade"))
                            {
                                BureauServer.BusinessObjects.LineOfTrade lot = new BureauServer.BusinessObjects.LineOfTrade();
                                customer.SetLineOfTrade(lot);
                                return lot;
                            }
                            else if (tableName.Equals("ProgramUsers"))
                            {
                                BureauServer.BusinessObjects.ProgramUser mpu = new BureauServer.BusinessObjects.ProgramUser();
                                customer.SetResponsibleProgramUser(mpu);
                                return mpu;
                            }
                            else
                            {
                                customer = new BureauServer.BusinessObjects.Customer();
                                return customer;
                            }
                        });

                    // No row was read, so the id does not exist.
                    if (customer == null)
                        return null;

                    Trace.PerformanceTestStop(timerHanldleC);

                    if (loadChildren)
                    {
                        timerHanldleC = Trace.PerformanceTestStart("CustomerDataManager.HandleGet läs FiscalYears ");
                        // Fiscal years are ordered by StartDate before SetCurrentFiscalYear picks
                        // the current one, so that call must come after this load.
                        customer.FiscalYears =
                            LoadChildren<BureauServer.BusinessObjects.FiscalYear>(customer.CustomerId,
                                String.Format("SELECT * FROM FiscalYears WHERE CustomerId = {0} ORDER BY StartDate", id.ToStringSQL()));
                        SetCurrentFiscalYear(customer);
                        Trace.PerformanceTestStop(timerHanldleC);
                        if (loadCustomerPersons)
                        {
                            timerHanldleC = Trace.PerformanceTestStart("CustomerDataManager.HandleGet läs CustomerPersons ");
                            // Persons are joined to their person details and sorted by last name
                            // and then first name, and their user fields are attached next.
                            customer.CustomerPersons =
                                LoadChildren<BureauServer.BusinessObjects.CustomerPerson>(
                                    customer.CustomerId, "SELECT CP.*, P.* FROM CustomerPersons AS CP JOIN Persons AS P ON CP.PersonId = P.PersonId"
                                    + String.Format(" WHERE CustomerId = {0}", id.ToStringSQL()) + " ORDER BY LastName, FirstName");
                            ServerBLLObject.UserFields.GetCustomerPersonsUserFields(id, customer.CustomerPersons);
                            // The first person flagged as Contact supplies the customer's contact
                            // fields. With no flagged person the fields stay unset here.
                            BureauServer.BusinessObjects.CustomerPerson cPerson = customer.CustomerPersons.Find(cp => cp.Contact);
                            if (cPerson != null)
                            {
                                customer.CustomerPersonsContactFirstName = cPerson.FirstName;
                                customer.CustomerPersonsContactLastName = cPerson.LastName;
                                customer.CustomerPersonsContactPhone1 = cPerson.Phone;
                                customer.CustomerPersonsContactPhone2 = cPerson.Phone2;
                                customer.CustomerPersonsContactPhoneMobile = cPerson.PhoneMobile;
                                customer.CustomerPersonsContactEmail = cPerson.Email;
                            }
                            Trace.PerformanceTestStop(timerHanldleC);
                        }
                        // When contact data was requested but no contact was found, the six fields
                        // are set to empty strings so callers never see null. A null FirstName is
                        // taken as "no contact", so a contact whose first name is null also has
                        // all six fields blanked.
                        if ((loadCustomerPersonsContact | loadCustomerPersons) && customer.CustomerPersonsContactFirstName == null)
                        {
                            customer.CustomerPersonsContactFirstName = String.Empty;
                            customer.CustomerPersonsContactLastName = String.Empty;
                            customer.CustomerPersonsContactPhone1 = String.Empty;
                            customer.CustomerPersonsContactPhone2 = String.Empty;
                            customer.CustomerPersonsContactPhoneMobile = String.Empty;
                            customer.CustomerPersonsContactEmail = String.Empty;
                        }

                        timerHanldleC = Trace.PerformanceTestStart("CustomerDataManager.HandleGet läs UserFields ");
                        customer.UserFields = ServerBLLObject.UserFields.GetList(BureauServer.BusinessObjects.UserFieldDefinition.FieldSetEnum.Customer, id);
                        Trace.PerformanceTestStop(timerHanldleC);

                        timerHanldleC = Trace.PerformanceTestStart("CustomerDataManager.HandleGet läs CustomerMissions ");
                        int timerHanldleC1 = Trace.PerformanceTestStart("CustomerDataManager.HandleGet läs CustomerMissions och Roles");
                        // The ordering by mission id and then role id keeps all rows of one
                        // mission adjacent, which LoadCustomerMissions depends on for merging.
                        sql = "SELECT CM.*, 1 AS Table_Roles, R.* FROM CustomerMissions AS CM \n" +
                            "LEFT OUTER JOIN Roles AS R ON R.CustomerMissionId = CM.CustomerMissionId \n" +
                            String.Format("WHERE CM.CustomerId = {0} \n", id.ToStringSQL()) +
                            "ORDER BY CM.CustomerMissionId, R.RoleId \n";
                        List<BureauServer.BusinessObjects.CustomerMission> cmsTmp = LoadCustomerMissions(sql);
                        Trace.PerformanceTestStop(timerHanldleC1);

                        timerHanldleC1 = Trace.PerformanceTestStart("CustomerDataManager.HandleGet läs ProgramUsers till CustomerMissions och dess Roles");
                        // Attaches the program user to every loaded role. The returned query
                        // string is replaced by the application query below.
                        sql = LoadRoleProgramUsers(sql, cmsTmp);
                        Trace.PerformanceTestStop(timerHanldleC1);
                        Trace.PerformanceTestStop(timerHanldleC);

                        timerHanldleC = Trace.PerformanceTestStart("CustomerDataManager.HandleGet GetMissionProperties ");
                        // Turns the loaded missions into the customer's mission selections.
                        customer.MissionSelections = GetMissionPropertiesDS(cmsTmp, customer);
                        Trace.PerformanceTestStop(timerHanldleC);

                        timerHanldleC = Trace.PerformanceTestStart("CustomerDataManager.HandleGet läs CustomerApplications ");
                        // The ordering keeps all rows of one application adjacent, which the merge
                        // loop below depends on.
                        sql = "SELECT CA.*, 1 AS Table_CustomerApplicationProgramUsers, CAPU.*, 1 AS Table_ProgramUsers, PU.* FROM CustomerApplications AS CA" +
                             " LEFT OUTER JOIN CustomerApplicationProgramUsers AS CAPU ON CAPU.CustomerApplicationId = CA.CustomerApplicationId" +
                             " LEFT OUTER JOIN ProgramUsers AS PU ON CAPU.ProgramUserId = PU.ProgramUserId" +
                                     String.Format(" WHERE CA.CustomerId = {0}", id.ToStringSQL()) +
                                     " ORDER BY CA.CustomerApplicationId, CAPU.CustomerApplicationProgramUserId";
                        List<BureauServer.BusinessObjects.CustomerApplication> casTmp = new List<BureauServer.BusinessObjects.CustomerApplication>();
                        BureauServer.BusinessObjects.CustomerApplicationProgramUser lastAddedCustomerApplicationProgramUser = null;
                        // Every main row creates a new CustomerApplication, so an application with
                        // three users arrives as three entries. A link row is added to the most
                        // recently added application, and a ProgramUsers row is attached to the
                        // most recent link, which relies on the column order CA, CAPU, PU within
                        // each row.
                        GetDataRows("CustomerApplications", sql,
                            delegate(int noOfMainEntriesToAllocate)
                            {
                                casTmp.Capacity = noOfMainEntriesToAllocate;
                            },
                            delegate(String table)
                            {
                                if (table.Equals("CustomerApplicationProgramUsers"))
                                {
                                    BureauServer.BusinessObjects.CustomerApplicationProgramUser capu = new BureauServer.BusinessObjects.CustomerApplicationProgramUser();
                                    casTmp[casTmp.Count - 1].ProgramUsers.Add(capu);
                                    lastAddedCustomerApplicationProgramUser = capu;
                                    return capu;
                                }
                                else if (table.Equals("ProgramUsers"))
                                {
                                    BureauServer.BusinessObjects.ProgramUser pu = new BureauServer.BusinessObjects.ProgramUser();
                                    lastAddedCustomerApplicationProgramUser.FixDataSetProgramUser = pu;
                                    return pu;
                                }
                                else
                                {
                                    BureauServer.BusinessObjects.CustomerApplication ca = new BureauServer.BusinessObjects.CustomerApplication();
                                    ca.ProgramUsers = new List<BureauServer.BusinessObjects.CustomerApplicationProgramUser>();
                                    casTmp.Add(ca);
                                    return ca;
                                }
                            });
                        //Slå samman multipla CustomerApplications till en
                        for (int i = casTmp.Count - 1; i > 0; i--)
                            if (casTmp[i].CustomerApplicationId.Equals(casTmp[i - 1].CustomerApplicationId))
                            {
                                // Walking backwards, each entry with the same id as its
                                // predecessor hands over its users and is removed. For ids A, A, B
                                // this gives [A with two users, B]. Going backwards keeps the
                                // remaining indexes valid after RemoveAt.
                                casTmp[i - 1].ProgramUsers.AddRange(casTmp[i].ProgramUsers);
                                casTmp.RemoveAt(i);
                            }
                        Trace.PerformanceTestStop(timerHanldleC);
                        timerHanldleC = Trace.PerformanceTestStart("CustomerDataManager.HandleGet GetApplicationProperties ");
                        // Turns the merged applications into the customer's application
                        // selections.
                        customer.ApplicationSelections = GetApplicationPropertiesDS(casTmp, customer);
                        Trace.PerformanceTestStop(timerHanldleC);
                    }
                }
                catch (SqlException sqlex)
                {
                    // SQL errors propagate to the caller after the alert. Any other exception is
                    // swallowed and returns null, so a null result can mean either a missing
                    // customer or a failure.
                    Util.Diagnostics.Debug.ExceptionAlert(sqlex);
                    throw sqlex;
                }
                catch (Exception ex)
                {
                    Util.Diagnostics.Debug.ExceptionAlert(ex);
                    return null;
                }
                // The outer timers are stopped only on this successful path.
                Trace.PerformanceTestStop(timerHandle);
                timer.DebugWrite("Customer.HandleGet");
                return customer;
            }

            /// <summary>
            /// Merges application rows while they stream in instead of afterwards. The previous
            /// application is kept pending until the next main row starts. It is then appended, or,
            /// if it has the same id as the last appended one, its users are moved into that one.
            /// Rows must arrive grouped by application id.
            /// </summary>
            private List<BureauServer.BusinessObjects.CustomerApplication> LoadCustomerApplications(string sql)
            {
                List<BureauServer.BusinessObjects.CustomerApplication> casTmp = new List<BureauServer.BusinessObjects.CustomerApplication>();
                BureauServer.BusinessObjects.CustomerApplicationProgramUser lastAddedCustomerApplicationProgramUser = null;
                BureauServer.BusinessObjects.CustomerApplication lastAddedCustomerApplication = null;
                BureauServer.BusinessObjects.CustomerApplication lastReadCustomerApplication = null;
                GetDataRows("CustomerApplications", sql,
                    delegate(int noOfMainEntriesToAllocate)
                    {
                        casTmp.Capacity = noOfMainEntriesToAllocate;
                    },
                    delegate(String table)
                    {
                        // A link row joins the application currently being read, so the main row's
                        // object must be requested before its link rows.
                        if (table.Equals("CustomerApplicationProgramUsers"))
                        {
                            BureauServer.BusinessObjects.CustomerApplicationProgramUser capu = new BureauServer.BusinessObjects.CustomerApplicationProgramUser();
                            lastReadCustomerApplication.ProgramUsers.Add(capu);
                            lastAddedCustomerApplicationProgramUser = capu;
                            return capu;
                        }
                        else
                        {
                            // The pending application has been filled by now, so its id can be
                            // compared with the last appended one.
                            if (lastReadCustomerApplication != null)
                                if (lastAddedCustomerApplication == null || lastReadCustomerApplication.CustomerApplicationId != lastAddedCustomerApplication.CustomerApplicationId)
                                {
                                    casTmp.Add(lastReadCustomerApplication);
                                    lastAddedCustomerApplication = lastReadCustomerApplication;
                                }
                                else
                                {
                                    lastAddedCustomerApplication.ProgramUsers.AddRange(lastReadCustomerApplication.ProgramUsers);
                                }
                            BureauServer.BusinessObjects.CustomerApplication ca = new BureauServer.BusinessObjects.CustomerApplication();
                            ca.ProgramUsers = new List<BureauServer.BusinessObjects.CustomerApplicationProgramUser>();
                            lastReadCustomerApplication = ca;
                            return ca;
                        }
                    });
                // The last pending application is handled once more here, because no further main
                // row comes along to push it into the list.
                if (lastReadCustomerApplication != null)
                    if (lastAddedCustomerApplication == null || lastReadCustomerApplication.CustomerApplicationId != lastAddedCustomerApplication.CustomerApplicationId)
                    {
                        casTmp.Add(lastReadCustomerApplication);
                        lastAddedCustomerApplication = lastReadCustomerApplication;
                    }
                    else
                    {
                        lastAddedCustomerApplication.ProgramUsers.AddRange(lastReadCustomerApplication.ProgramUsers);
                    }
                return casTmp;
            }

            /// <summary>
            /// Collapses mission rows, one per role, into distinct missions with their roles, using
            /// the same pending-object merge as LoadCustomerApplications. For rows M1/R1, M1/R2,
            /// M2/R3: the first M1 is appended, the second M1's role R2 is merged into it, and M2
            /// is appended after the loop. The result is [M1(R1, R2), M2(R3)]. Rows must be grouped
            /// by mission id.
            /// </summary>
            internal List<BureauServer.BusinessObjects.CustomerMission> LoadCustomerMissions(string sql)
            {
                List<BureauServer.BusinessObjects.CustomerMission> cmsTmp = new List<BureauServer.BusinessObjects.CustomerMission>();
                BureauServer.BusinessObjects.Role lastAddedRole = null;
                BureauServer.BusinessObjects.CustomerMission lastAddedCustomerMission = null;
                BureauServer.BusinessObjects.CustomerMission lastReadCustomerMission = null;
                GetDataRows("CustomerMissions", sql,
                    delegate(int noOfMainEntriesToAllocate)
                    {
                        cmsTmp.Capacity = noOfMainEntriesToAllocate;
                    },
                    delegate(String table)
                    {
                        if (table.Equals("Roles"))
                        {
                            BureauServer.BusinessObjects.Role role = new BureauServer.BusinessObjects.Role();
                            // A role joins the mission currently being read, so the mission column
                            // group must come first in each row.
                            lastReadCustomerMission.Roles.Add(role);
                            lastAddedRole = role;
                            return role;
                        }
                        else
                        {
                            if (lastReadCustomerMission != null)
                                if (lastAddedCustomerMission == null || lastReadCustomerMission.CustomerMissionId != lastAddedCustomerMission.CustomerMissionId)
                                {
                                    cmsTmp.Add(lastReadCustomerMission);
                                    lastAddedCustomerMission = lastReadCustomerMission;
                                }
                                else
                                {
                                    lastAddedCustomerMission.Roles.AddRange(lastReadCustomerMission.Roles);
                                }
                            BureauServer.BusinessObjects.CustomerMission ca = new BureauServer.BusinessObjects.CustomerMission();
                            ca.Roles = new List<BureauServer.BusinessObjects.Role>();
                            lastReadCustomerMission = ca;
                            return ca;
                        }
                    });
                // Handles the final pending mission, which no later row would push into the list.
                if (lastReadCustomerMission != null)
                    if (lastAddedCustomerMission == null || lastReadCustomerMission.CustomerMissionId != lastAddedCustomerMission.CustomerMissionId)
                    {
                        cmsTmp.Add(lastReadCustomerMission);
                        lastAddedCustomerMission = lastReadCustomerMission;
                    }
                    else
                    {
                        lastAddedCustomerMission.Roles.AddRange(lastReadCustomerMission.Roles);
                    }
                return cmsTmp;
            }

            /// <summary>
            /// Collects the distinct ProgramUserIds of all roles, loads those users in one IN
            /// query, and sets each role's FixDataSetProgramUser. Roles with ids X, Y, X produce
            /// "IN (X,Y)". Returns the query that was run, or the given sql unchanged when there
            /// are no roles.
            /// </summary>
            private string LoadRoleProgramUsers(string sql, List<BureauServer.BusinessObjects.CustomerMission> cmsTmp)
            {
                Dictionary<Guid, bool> dictRPUId = new Dictionary<Guid, bool>();
                foreach (BureauServer.BusinessObjects.CustomerMission cm in cmsTmp)
                    foreach (BureauServer.BusinessObjects.Role r in cm.Roles)
                    {
                        // The dictionary is used only as a set, so each id is added once.
                        if (!dictRPUId.TryGetValue(r.ProgramUserId, out bool b))
                            dictRPUId.Add(r.ProgramUserId, true);
                    }
                if (dictRPUId.Count > 0)
                {
                    StringBuilder sb = new StringBuilder();
                    foreach (KeyValuePair<Guid, bool> kvp in dictRPUId)
                        sb.AppendFormat("{0},", kvp.Key.ToStringSQL());
                    string puIds = sb.ToString();
                    // Removes the trailing comma left by the formatting loop. The list is
                    // non-empty here, so there is always one to remove.
                    puIds = puIds.Remove(puIds.Length - 1);
                    sql = string.Format("SELECT * FROM ProgramUsers WHERE ProgramUserId IN ({0})", puIds);
                    List<BureauServer.BusinessObjects.ProgramUser> pusTmp = new List<BureauServer.BusinessObjects.ProgramUser>();
                    GetDataRows("CustomerMissions", sql,
                        delegate(int noOfMainEntriesToAllocate)
                        {
                            pusTmp.Capacity = noOfMainEntriesToAllocate;
                        },
                        delegate(String tableName)
                        {
                            BureauServer.BusinessObjects.ProgramUser pu = new BureauServer.BusinessObjects.ProgramUser();
                            pusTmp.Add(pu);
                            return pu;
                        });

                    Dictionary<Guid, BureauServer.BusinessObjects.ProgramUser> dictProgramUsers = new Dictionary<Guid, BureauServer.BusinessObjects.ProgramUser>();

                    foreach (BureauServer.BusinessObjects.ProgramUser pu in pusTmp)
                    {
                        dictProgramUsers.Add(pu.ProgramUserId, pu);
                    }
                    foreach (BureauServer.BusinessObjects.CustomerMission cm in cmsTmp)
                        foreach (BureauServer.BusinessObjects.Role r in cm.Roles)
                        {
                            // A role whose user was not returned keeps whatever
                            // FixDataSetProgramUser it already had.
                            if (dictProgramUsers.TryGetValue(r.ProgramUserId, out BureauServer.BusinessObjects.ProgramUser pu))
                                r.FixDataSetProgramUser = pu;
                        }
                }
                return sql;
            }

            /// <summary>
            /// Thin wrapper that returns the Guid the data access layer finds for the spouse's
            /// personal number.
            /// </summary>
            public Guid GetSpouseCustomerIdFromSpousePersonalNo(string spousePersonalNo)
            {
                return _dataAccess.GetSpouseCustomerIdFromSpousePersonalNo(new CommonParams(this), spousePersonalNo);
            }
        }
    }
}
