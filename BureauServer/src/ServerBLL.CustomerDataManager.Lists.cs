using System;
using System.Collections.Generic;
using BureauServer.BusinessObjects;
using Util.DataTypeExtension;
using Util.Diagnostics;
using BureauServer.DAL;
using System.Linq;
namespace BureauServer
{
  public partial class ServerBLL
  {
    #region CustomerDataManager

    /// <summary>
    /// A manager for customer data.
    /// </summary>
    public partial class CustomerDataManager : BLLBase
    {
      private string GetCustomersSqlWhere(bool includeInactive)
      {
        // The column is unqualified, because the condition is also used inside subqueries on
        // Customers without an alias.
        string sql = String.Format("BureauId = {0} \n", ServerBLLObject.SessionData.Bureau.BureauId.ToStringSQL());
        if (!includeInactive)
        {
          // Inactive customers are left out unless asked for.
          sql += String.Format("AND CustomerStatus <> {0} \n", (short)Customer.CustomerStatusEnum.NotActive);
        }
        return sql;
      }
      #region Customers
      /// <summary>
      /// Return a list of all customers of the bureau.
      /// </summary>
      /// <param name="includeInactive">If inactive customers should be part of the list.</param>
      /// <returns>Collection of all customers of the bureau.</returns>
      public ListOfCustomers GetList(bool includeInactive)
      {
        // With inactive customers excluded, only the bureau and status limit the list.
        return GetList(this.GetCustomersSqlWhere(includeInactive));
      }

      /// <summary>
      /// Hämta alla kunder ur databasen vilka kan väljas som huvudkund för gruppen.
      /// </summary>
      /// <param name="currentCustomerId">Kundens id som gruppen rör.</param>
      /// <returns>Lista av kunder, tom om inga finns.</returns>
      public ListOfCustomers GetPossibleGroupParents(Guid currentCustomerId)
      {
        string sqlWhere = this.GetCustomersSqlWhere(false);
        // Only customers that are not themselves in a group, and not the customer itself, can
        // become the parent.
        sqlWhere += "AND GroupParentCustomerId IS NULL \n";
        sqlWhere += String.Format("AND CustomerId <> {0} \n", currentCustomerId.ToStringSQL());
        return this._dataAccess.GetGroupParentList(new CommonParams(this), sqlWhere);
      }

      /// <summary>
      /// Hämtar de kunder som matchar villkoret.
      /// </summary>
      /// <param name="sqlWhere">SQL där satsen.</param>
      /// <returns>Mycket BO- "lätt" CustomerList.</returns> 
      private ListOfCustomers GetList(string sqlWhere)
      {
        return this._dataAccess.GetList(new CommonParams(this), sqlWhere);
      }

      /// <summary>
      /// Hämtar alla kunder som finns i systemet.
      /// </summary>
      /// <returns>Lista med kunder.</returns>
      public ListOfCustomers GetCustomerIdNoAndDisplayNameList()
      {
        List<string> commonFields = new List<string>()
        {
          nameof(Customer.CustomerId),
          nameof(Customer.CustomerNo),
          nameof(Customer.DisplayName)
        };
        // Unsorted selection with UseSelection left at its default, reading only id, number and
        // display name.
        return this.GetBOList(new Selections.CustomerListSelection(), false, commonFields, null, Guid.Empty, true);
      }

      /// <summary>
      /// Hämta lista på klienter att ta ut som lista till Excel.
      /// </summary>
      /// <param name="sel">Urval av kunder.</param>
      /// <returns>Lista med klienter.</returns>
      public ListOfCustomers GetListForExport(Selections.CustomerListSelection sel)
      {
        // Export reads every column and keeps only active customers.
        return GetBOList(sel, true, null, null, Guid.Empty, true);
      }

      /// <summary>
      /// Hämta kunder för TaskNotice register job
      /// </summary>
      /// <param name="sel">Urval av kunder.</param>
      /// <returns>Lista med kunder.</returns>
      public ListOfCustomers GetListForTaskNotice(Selections.CustomerListSelection sel, out Dictionary<Guid, ProgramUser> programUserDictionary)
      {
        // Hämta aktuella uppdrag
        List<MissionEnum> missions = new List<MissionEnum>();
        missions.Add(MissionEnum.VATAndEmploymentTaxes);
        missions.Add(MissionEnum.VATAndEmploymentTaxes);
        missions.Add(MissionEnum.VATAndEmploymentTaxes);

        // Valda kolumner
        List<string> fields = new List<string>();
        fields.Add(nameof(Customer.TaskNoticeVATReturns));
        fields.Add(nameof(Customer.TaskNoticePeriodicSummary));
        fields.Add(nameof(Customer.TaskNoticeEmployerContributions));
        
        fields.Add(nameof(Customer.TaskNoticeStatementOfIncome));
        fields.Add(nameof(Customer.TaskNoticeIncomeTax));
        fields.Add(nameof(Customer.TaskNoticeExciseTax));
        
        // Rows come back unsorted here, because they are sorted by display name after the missions
        // are loaded.
        ListOfCustomers custList = GetBOList(sel, false, fields, null, Guid.Empty, false); // Läs customers och dess missions + roller
        programUserDictionary = GetProgramUserDictionary();
        // All roles are loaded, with no customer condition, so missions for every customer of the
        // query are read and matched by id.
        LoadMissionSelections(custList, programUserDictionary, String.Empty, true, null);

        // Sortera alla på kundnamn
        IOrderedEnumerable<Customer> enumCust = custList.OrderBy(c => c.DisplayName);
        // The sorted sequence is copied into a new list, so the caller gets a materialised result.
        ListOfCustomers result = new ListOfCustomers();
        foreach (Customer cust in enumCust)
        {
          result.Add(cust);
        }

        return result;
      }

      /// <summary>
      /// Hämta en lista med kunder. (vald kolumns)
      /// </summary>
      /// <param name="sel">Användarens val av filter</param>
      /// <param name="commonFields">De vanliga kolumnerna som ska hämtas.</param>
      /// <param name="userFields">Genomsök fokuserat efter specifka UF</param>
      /// <returns>Lista av kunder.</returns>
      public ListOfCustomers GetBOList(Selections.CustomerListSelection sel, List<string> commonFields, List<string> userFields)
      {
        return GetBOList(sel, false, commonFields, userFields, Guid.Empty, true);
      }

      /// <summary>
      /// Hämta en lista med kunder. (vald kolumns)
      /// </summary>
      /// <param name="commonFields">De vanliga kolumnerna som ska hämtas.</param>
      /// <param name="userFields">Genomsök fokuserat efter specifka UF</param>
      /// <param name="specificCustomerId">Behöver man genomsöka specifikt på en kund</param>
      /// <returns>Lista av kunder.</returns>
      public ListOfCustomers GetBOList(List<string> commonFields, List<string> userFields, Guid specificCustomerId)
      {
        Selections.CustomerListSelection sel = new Selections.CustomerListSelection();
        // The selection is turned off so that only the customer id, when given, limits the rows.
        sel.UseSelection = false;
        return GetBOList(sel, false, commonFields, userFields, specificCustomerId, true);
      }

      /// <summary>
      /// Hämta en lista med kunder. (vald kolumns)
      /// </summary>
      /// <param name="forExport">Om detta urval ska hämta med för Excel</param>
      /// <param name="commonFields">De vanliga kolumnerna som ska hämtas.</param>
      /// <param name="userDefinedFields">Genomsök fokuserat efter specifka UF</param>
      /// <param name="sortByCustomerName">Sortera efter kundnamn på klient</param>
      /// <returns>Lista av kunder.</returns>
      private ListOfCustomers GetBOList(Selections.CustomerListSelection sel, bool forExport, List<string> commonFields, List<string> userDefinedFields, Guid customerId, bool sortByCustomerName)
      {
        string sqlSelect = this.BuildGetBOListDataSetSQL(sel, forExport, commonFields, userDefinedFields, customerId); // Skapa sql satsen för hämtningen
        ListOfCustomers retList = new ListOfCustomers(); // Init lista
        return this._dataAccess.GetBOList(new CommonParams(this), sqlSelect, sortByCustomerName); // Hämta kund lista från SQL-read + mapping
      }

      /// <summary>
      /// Bygg sql satsen för att hämta listan med kunder. (Med vald kolumns hämtning)
      /// </summary>
      /// <param name="sel">Användarens val av filter</param>
      /// <param name="forExport">Om alla kolumner ska hämtas för export</param>
      /// <param name="commonFields">De vanliga kolumnerna som ska hämtas.</param>
      /// <param name="userFields">Genomsök fokuserat efter specifka UF</param>
      /// <returns>SQL-sats.</returns>
      private string BuildGetBOListDataSetSQL(Selections.CustomerListSelection sel, bool forExport, List<string> commonFields, List<string> userFields, Guid customerId)
      {
        #region Init sql bit variabler
        string sqlGetFY;
        string fieldsUFs, joinUFs;
        // One timestamp is taken up front so that both bounds of the fiscal-year test use the same
        // instant.
        string sqlNow = DateTime.Now.ToStringSQL(); // Spara hur nuläget var i SQL

        #region UF
        // Bygg UF kolumnernas additions
        ServerBLL.UserFieldDataManager.BuildFieldAndJoinSQL(ServerBLLObject.SessionData.CustomerUserFieldDefinitionHandler.UserFieldDefinitions, userFields, "CustomerUserFields", "C", "CustomerId", out fieldsUFs, out joinUFs);
        #endregion
        #endregion
        // Om allt ska hämtas
        if (forExport)
        {
          // The constant "1 AS Table_..." columns mark where the columns of the next table begin
          // in the flat row. The row mapping uses these markers to split the row into customer,
          // fiscal year and person objects.
          sqlGetFY = "SELECT C.*" + fieldsUFs + ", 1 AS Table_FiscalYears, FY.*, 1 AS Table_CustomerPersons, CP.*, P.* ";
        }
        else
        { // Bara de vanliga kolumnerna, plus de extra kolumner som begärts

          string commonFieldsAdditon = "C.CustomerId, C.CustomerNo, C.OrgNo, C.CompanyName, C.FirstName, C.LastName, C.CustomerType, C.CustomerStatus, C.CountryId, C.VATPeriod, C.GroupParentCustomerId, C.OnlineCompanyGuid \n";
          // Lägg till dem utöver dem som redan satts i egenskaps select statements
          if (commonFields != null)
          {
            // Om kolumnerna som hämtas är exklusiva för uppdrag så är dessa bitarna
            string missionHasExclusiveFieldAddtionSQL = ", ISNULL((SELECT TOP 1 CONVERT(BIT,1) FROM CustomerMissions AS CM WHERE CM.CustomerId = C.CustomerId AND CM.MissionId = {0}), CONVERT(BIT,0)) as {1} \n";
            foreach (string customerField in commonFields) // Gå igenom alla kolumner
            {
              // Empty column names are ignored.
              if (!customerField.IsEmpty())
              {
                switch (customerField)
                {
                  // Åtgärda ingen ändring behövs
                  case nameof(Customer.CustomerId):
                  // These columns are already in the base column list or are computed on the
                  // client, so nothing is added for them.
                  case nameof(Customer.CustomerNo):
                  case nameof(Customer.OrgNo):
                  case nameof(Customer.CompanyName): case nameof(Customer.DisplayName):
                  case nameof(Customer.FirstName):
                  case nameof(Customer.CountryId):
                  case nameof(Customer.VATPeriod):
                  case nameof(Customer.LastName):
                  case nameof(Customer.CustomerType):
                  case nameof(Customer.DisplayOrgNo):
                  case nameof(Customer.CustomerStatus):
                  case nameof(Customer.GroupParentCustomerId):
                  case nameof(Customer.DisplayCustomerStatus):
                  case nameof(Customer.OnlineCompanyGuid):
                  case nameof(Customer.DisplayCheckedOut):
                  case nameof(Customer.DisplayFirstCustomerPersonDisplayName):
                  case nameof(Customer.CurrentFiscalYearEndDate):
                  case nameof(Customer.DisplayCurrentFiscalYear):
                  case nameof(Customer.DisplayCustomerType):
                  case nameof(Customer.DisplayCountryName):
                  case nameof(Customer.DisplayVATPeriod):
                    break;


                  // Kolumner som innheller värden som måste fixas
                  case nameof(Customer.DisplayResponsibleProgramUser):
                    // Each Display lookup falls back to an empty string when the referenced row is
                    // missing, so the column is never NULL.
                    commonFieldsAdditon += ", ISNULL((SELECT Signature+' - '+ FirstName+' '+LastName FROM ProgramUsers AS PU WHERE PU.ProgramUserId = C.ResponsibleProgramUserId), '') AS DisplayResponsibleProgramUser \n"; // Lista fältet
                    break;
                  case nameof(Customer.DisplayCustomerCategory):
                    commonFieldsAdditon += ", ISNULL((SELECT Category FROM CustomerCategories AS CC WHERE CC.CustomerCategoryId = C.CustomerCategoryId), '') AS DisplayCustomerCategory \n"; // Lista fältet
                    break;
                  case nameof(Customer.DisplayLineOfTrade):
                    commonFieldsAdditon += ", ISNULL((SELECT LineOfTradeName FROM LinesOfTrade AS PU WHERE PU.LineOfTradeId = C.LineOfTradeId), '') AS DisplayLineOfTrade \n"; // Lista fältet
                    break;

                  // Mission bitarna som endast förekommer i denna fil
                  case nameof(Customer.HasMissionAccounting):
                    commonFieldsAdditon += String.Format(missionHasExclusiveFieldAddtionSQL, Mission.AccountingId.ToStringSQL(), customerField);
                    break;
                  case nameof(Customer.HasMissionSalaries):
                    commonFieldsAdditon += String.Format(missionHasExclusiveFieldAddtionSQL, Mission.SalariesId.ToStringSQL(), customerField);
                    break;
                  case nameof(Customer.HasMissionVATAndEmploymentTaxes):
                    commonFieldsAdditon += String.Format(missionHasExclusiveFieldAddtionSQL, Mission.VATAndEmploymentTaxesId.ToStringSQL(), customerField);
                    break;
                  case nameof(Customer.HasMissionAnnualAccounting):
                    commonFieldsAdditon += String.Format(missionHasExclusiveFieldAddtionSQL, Mission.AnnualAccountingId.ToStringSQL(), customerField);
                    break;

                  case nameof(Customer.HasMissionCorpGroupAccounting):
                    commonFieldsAdditon += String.Format(missionHasExclusiveFieldAddtionSQL, Mission.CorpGroupAccountingId.ToStringSQL(), customerField);
                    break;

                  case nameof(Customer.HasMissionAuditing):
                    commonFieldsAdditon += String.Format(missionHasExclusiveFieldAddtionSQL, Mission.AuditingId.ToStringSQL(), customerField);
                    break;


                  case nameof(Customer.HasMissionIncomeTaxes):
                    commonFieldsAdditon += String.Format(missionHasExclusiveFieldAddtionSQL, Mission.IncomeTaxesId.ToStringSQL(), customerField);
                    break;
                  case nameof(Customer.HasMissionStatementOfIncome):
                    commonFieldsAdditon += String.Format(missionHasExclusiveFieldAddtionSQL, Mission.StatementOfIncomeId.ToStringSQL(), customerField);
                    break;
                  case nameof(Customer.HasMissionContractInsurance):
                    commonFieldsAdditon += String.Format(missionHasExclusiveFieldAddtionSQL, Mission.ContractInsuranceId.ToStringSQL(), customerField);
                    break;
                  case nameof(Customer.HasMissionStatementOfRevenue):
                    commonFieldsAdditon += String.Format(missionHasExclusiveFieldAddtionSQL, Mission.StatementOfRevenueId.ToStringSQL(), customerField);
                    break;
                  case nameof(Customer.HasMissionStatementOfInterest):
                    commonFieldsAdditon += String.Format(missionHasExclusiveFieldAddtionSQL, Mission.StatementOfInterestId.ToStringSQL(), customerField);
                    break;
                  case nameof(Customer.HasMissionDividendLimitSmallCompany):
                    commonFieldsAdditon += String.Format(missionHasExclusiveFieldAddtionSQL, Mission.DividendLimitSmallCompanyId.ToStringSQL(), customerField);
                    break;

                  // Alla andra blir C.*
                  default:
                    // Any other name is appended verbatim as a column of Customers, so it must be
                    // a real column name.
                    commonFieldsAdditon += ", C." + customerField;
                    break;
                }
              }
            }
          }

          // In the non-export case only the id and name of the person are read, not every person
          // column.
          sqlGetFY = "SELECT " + commonFieldsAdditon + " \n" + fieldsUFs + " \n, 1 AS Table_FiscalYears, FY.*, 1 AS Table_CustomerPersons, P.PersonId, P.FirstName, P.LastName ";
        }

        // Lägg på with the where + join delen av SQL-satsen
        sqlGetFY += "FROM Customers AS C \n" + String.Format(" LEFT OUTER JOIN FiscalYears AS FY ON FY.CustomerId = C.CustomerId AND FY.StartDate <= {0} AND {1} <= FY.EndDate \n", sqlNow, sqlNow) +
                  "LEFT OUTER JOIN CustomerPersons AS CP ON CP.CustomerId = C.CustomerId AND CP.Contact = 1 \n" +
                  "LEFT OUTER JOIN Persons AS P ON P.PersonId = CP.PersonId \n" + joinUFs;
        // This is always limited to the bureau of the current session.
        sqlGetFY += String.Format("WHERE C.BureauId = {0} \n", ServerBLLObject.SessionData.Bureau.BureauId.ToStringSQL()); // Från den Angivna Byrån

        #region Where selection
        // A specific customer id replaces the whole user selection and the active-only export
        // filter. Only the bureau and the id constrain the query.
        if (customerId.Equals(Guid.Empty))
        {
          if (sel.UseSelection)
          {
            // A user-field filter applies only when both the id and the loaded definition are
            // present.
            if (!sel.UserFieldDefinitionId.Equals(Guid.Empty) && sel.UserFieldDefinition != null)
            {
              // An empty text value means "customers that have no value for this field", so NOT
              // EXISTS is used instead of a match.
              if (sel.UserFieldDefinition.Type == UserFieldDefinition.DataTypeEnum.Text && sel.UserFieldTextValue.IsEmpty())
              { // Sökningen är Text och det är tomt -- Håll på annat
                sqlGetFY += String.Format("AND NOT EXISTS(SELECT NULL FROM CustomerUserFields AS UF WHERE UF.CustomerId = C.CustomerId AND UF.UserFieldDefinitionId = {0}) \n", sel.UserFieldDefinitionId.ToStringSQL());
              }
              else
              { // Bygg SQL från sökning Alla mot det som söks
                string sqlTmp = String.Format("EXISTS(SELECT NULL FROM CustomerUserFields AS UF WHERE UF.CustomerId = C.CustomerId AND UF.UserFieldDefinitionId = {0} \n", sel.UserFieldDefinitionId.ToStringSQL());
                switch (sel.UserFieldDefinition.Type)
                {
                  case UserFieldDefinition.DataTypeEnum.Text: // teckensträng
                    // The value "<Alla>" means no filter for text fields. Any other text is
                    // matched as a prefix, with LIKE value + '%'.
                    if (!sel.UserFieldTextValue.StrEq("<Alla>"))
                    {
                      sqlGetFY += "AND ";
                      sqlGetFY += sqlTmp;
                      sqlGetFY += String.Format("AND UF.ValueText LIKE {0}+'%'", sel.UserFieldTextValue.ToStringSQL());
                      sqlGetFY += ") \n";
                    }
                    break;
                  // Alternative fields must match the chosen value exactly.
                  case UserFieldDefinition.DataTypeEnum.Alternative:
                    sqlGetFY += "AND ";
                    sqlGetFY += sqlTmp;
                    sqlGetFY += String.Format("AND UF.ValueText = {0}", sel.UserFieldTextValue.ToStringSQL());
                    sqlGetFY += ") \n";
                    break;
                  case UserFieldDefinition.DataTypeEnum.Date: // Datumformat
                    sqlGetFY += GetFromToSQLSelection(sel.UserFieldDefinition.Type, sel.UserFieldValueFrom, sel.UserFieldValueTo, sqlTmp, "ValueDate");
                    break;
                  case UserFieldDefinition.DataTypeEnum.Amount: // Currency typ
                    sqlGetFY += GetFromToSQLSelection(sel.UserFieldDefinition.Type, sel.UserFieldValueFrom, sel.UserFieldValueTo, sqlTmp, "ValueAmount");
                    break;
                  case UserFieldDefinition.DataTypeEnum.Number: // Decemaltal
                    sqlGetFY += GetFromToSQLSelection(sel.UserFieldDefinition.Type, sel.UserFieldValueFrom, sel.UserFieldValueTo, sqlTmp, "ValueNumeric");
                    break;
                  default: break;
                }
              }
            }
            // A MissionCode of 0 means no mission filter. The same code is also passed on to the
            // staff filter, so it limits which missions count for the role match.
            if (sel.MissionCode != 0)
            {
              sqlGetFY += "AND EXISTS (SELECT NULL FROM CustomerMissions AS CM2 JOIN Missions AS M2 ON CM2.MissionId = M2.MissionId \n" +
                          String.Format(" WHERE CM2.CustomerId = C.CustomerId AND M2.MissionCode = {0}) \n", sel.MissionCode);
            }
            sqlGetFY += GetCustomerTypeSelSQL(sel.CustomerType);
            // CustomerStatus 0 means any status.
            if (sel.CustomerStatus != 0)
            {
              sqlGetFY += String.Format("AND C.CustomerStatus = {0} \n", sel.CustomerStatus);
            }

            sqlGetFY += GetProgramUserSelSQL(sel.ProgramUser, sel.ProgramUserRole, sel.MissionCode);
            if (sel.AccountingDate.HasValue) // Ta med detta också, passar upp på både xls export och i listan i huvudmenyn
            {
              sqlGetFY += "AND EXISTS (SELECT NULL FROM FiscalYears AS FY4 \n" +
                          String.Format(" WHERE FY4.CustomerId = C.CustomerId AND FY4.EndDate = {0}) \n", sel.AccountingDate.Value.ToStringSQL());
            }
          }
          if (forExport)
          {
            // An export without a specific customer always keeps only active customers, on top of
            // any status selection.
            sqlGetFY += String.Format("AND C.CustomerStatus = {0} \n", (short)Customer.CustomerStatusEnum.Active); // Bara aktiva kunder vid export
          }
        }
        else
        {
          sqlGetFY += String.Format("AND C.Customerid ={0} \n", customerId.ToStringSQL());
        }
        #endregion
        return sqlGetFY;
      }

      /// <summary>
      /// Hämta program users selection av listan som sql
      /// </summary>
      /// <param name="programUserSel">Valt användare med PU.</param>
      /// <param name="programUserRoleSel">Valt roll.</param>
      /// <param name="missionCode">Valt uppdrag.</param>
      /// <returns>SQL-villkor för urvalet.</returns>
      private string GetProgramUserSelSQL(Guid? programUserSel, Int16 programUserRoleSel, Int16 missionCode)
      {
        List<MissionEnum> missions = null;
        // A code of 0 gives no mission list, so roles under any mission count.
        if (missionCode != 0)
        {
          missions = new List<MissionEnum>();
          missions.Add((MissionEnum)missionCode);
        }
        return GetProgramUserSelSQL(programUserSel, programUserRoleSel, missions);
      }

      /// <summary>
      /// Hämta program users selection av listan som sql
      /// </summary>
      /// <param name="programUserSel">Valt användare med PU.</param>
      /// <param name="programUserRoleSel">Valt roll.</param>
      /// <param name="missions">Valt uppdrag.</param>
      /// <returns>SQL-villkor för urvalet.</returns>
      private string GetProgramUserSelSQL(Guid? programUserSel, Int16 programUserRoleSel, List<MissionEnum> missions)
      {
        if (programUserSel.HasValue)
        {
          // When the bureau has participant checks turned off, the "all" and "participant" role
          // choices put no staff filter on the list.
          if (ServerObject.SessionData.Bureau.NoParticipantCheck)
          {
            if (programUserRoleSel == (Int16)ProgramUserRelation.RoleEnum.NotUsed || programUserRoleSel == (Int16)ProgramUserRelation.RoleEnum.Participate)
            {
              return string.Empty;
            }
          }
          // Responsible participant is decided only by the customer's own responsible-user column,
          // not by mission roles.
          if (programUserRoleSel == (Int16)ProgramUserRelation.RoleEnum.CustomerResponsible)
          {
            return String.Format("AND C.ResponsibleProgramUserId = {0} \n", programUserSel.Value.ToStringSQL());
          }
          else
          {
            string missionSQLSel = string.Empty;
            if (missions != null && missions.Count > 0)
            {
              bool isFirst = true;
              missionSQLSel = " AND CM3.MissionId IN (";
              Guid missionId;
              foreach (MissionEnum mission in missions)
              {
                if (!isFirst)
                  missionSQLSel += ", ";
                if (ServerBLL.MissionIdFromEnumDictionary.TryGetValue(mission, out missionId))
                {
                  missionSQLSel += missionId.ToStringSQL();
                  isFirst = false;
                }
              }
              missionSQLSel += ") ";
            }
            // The user must hold a role on one of the customer's missions, optionally limited to
            // the chosen missions.
            string sql = "AND ( EXISTS (SELECT NULL FROM CustomerMissions AS CM3 JOIN Roles AS R3 ON R3.CustomerMissionId = CM3.CustomerMissionId \n" +
                     String.Format(" WHERE CM3.CustomerId = C.CustomerId AND R3.ProgramUserId = {0} {1} \n", programUserSel.Value.ToStringSQL(), missionSQLSel);
            // Only the responsible role narrows by role type. Other choices accept any role.
            if (programUserRoleSel == (Int16)ProgramUserRelation.RoleEnum.AssignmentResponsible)
            {
              sql += String.Format(" AND R3.RoleType = {0} \n", programUserRoleSel);
            }
            sql += ")";
            // "All roles" also includes customers where the user is the main responsible, through
            // the outer OR.
            if (programUserRoleSel == (Int16)ProgramUserRelation.RoleEnum.NotUsed)
            { // Vid alla roller tas även kunder med där användaren är huvudansvarig
              sql += String.Format("OR C.ResponsibleProgramUserId = {0} \n", programUserSel.Value.ToStringSQL());
            }
            sql += ")";
            return sql;
          }
        }
        // With no user chosen, no staff condition is added.
        return string.Empty;
      }

      /// <summary>
      /// Hämt the selected customer types to view in sql
      /// </summary>
      /// <param name="customerTypeSel">Valt typ.</param>
      /// <returns>Vald typ.</returns>
      private static string GetCustomerTypeSelSQL(short customerTypeSel)
      {
        switch (customerTypeSel)
        {
          // A selection of 0 means every customer type.
          case 0:

            return string.Empty;
          case (short)CustomerTypeSelectionEnum.CompaniesAndOthers:
            return String.Format("AND C.CustomerType <> {0} \n", (short)Customer.CustomerTypeEnum.NaturalPerson);
          case (short)CustomerTypeSelectionEnum.PersonsAndOthers:
            // This choice covers natural persons and companies only.
            return String.Format("AND (C.CustomerType = {0} OR C.CustomerType = {1}) \n", (short)Customer.CustomerTypeEnum.NaturalPerson, (short)Customer.CustomerTypeEnum.Foretag);
          default:
            // Any other value is taken as a single customer type to match.
            return String.Format("AND C.CustomerType = {0} \n", customerTypeSel);
        }
      }
      #endregion



      /// <summary>
      /// Check to see if the foreseen list contains the given type.
      /// </summary>
      /// <param name="checkListColumns">Collection of checklist columns.</param>
      /// <returns>True if the type was found.</returns>
      private bool HasColumnTypeMissionResponsibleIncomeTaxes(List<CheckListColumn> checkListColumns)
      {
        return checkListColumns.Exists(delegate (CheckListColumn f) { return f.ColumnType == (Int16)CheckListColumn.ColumnTypeEnum.MissionResponsibleIncomeTaxes; });
      }

      /// <summary>
      /// Check to see if the foreseen list contains the given type.
      /// </summary>
      /// <param name="checkListColumns">Collection of checklist columns.</param>
      /// <returns>True if the type was found.</returns>
      private bool HasColumnTypeMissionResponsibleAnnualAccounting(List<CheckListColumn> checkListColumns)
      {
        return checkListColumns.Exists(delegate (CheckListColumn f) { return f.ColumnType == (Int16)CheckListColumn.ColumnTypeEnum.MissionResponsibleAnnualAccounting; });
      }

      /// <summary>
      /// En listning med klienter via checklistvyn.
      /// </summary>
      /// <param name="checkListColumns">Alla kolumner med filter hämtningar.</param>
      /// <param name="isRespiteOrIncomeTaxSend">Kan inte använda PaymentRefForeseenDate och byta till ForeseenDate då detta redan används till något annat för anstånd i checklist 2</param>
      /// <param name="fromDate">datum-delningen fromdatet.</param>
      /// <param name="toDate">datum-delningen todatet.</param>
      /// <param name="userSelection">användarens val av klienter.</param>
      /// <param name="missions">Vald mission, null för alla typer.</param>
      /// <returns>Sorterad lista av kunder.</returns>
      public List<Customer> GetCustomerListWithYearPeriodMissions(
        List<CheckListColumn> checkListColumns,
        bool isRespiteOrIncomeTaxSend,
        bool onlyNaturalPersonCustomers,
        bool onlyCompanyCustomers,
        DateTime fromDate,
        DateTime toDate,
        Selections.CheckListSelection userSelection,
        List<MissionEnum> missions)
      {

        int testTicks1 = Trace.PerformanceTestStart("GetCustomerListWithYearPeriodMissions");

        // Packs the date into one integer as YYYYMMDD (Year*10000 + Month*100 + Day), so comparing
        // two such integers gives the same order as comparing the calendar dates.
        int from = fromDate.Year * 10000 + fromDate.Month * 100 + fromDate.Day;
        int to = toDate.Year * 10000 + toDate.Month * 100 + toDate.Day;
        bool hasMissionRKO = checkListColumns.Exists(delegate (CheckListColumn f) { return f.MissionCode == MissionEnum.Reko; }); // Gäller bara REKO

        try
        {
          #region Hämta från Server
          int testTicks2 = Trace.PerformanceTestStart("GetCustomerListWithYearPeriodMissions data access");

          // Hämta kundlistan 
          int testTicks3 = Trace.PerformanceTestStart("CustomerDataManager.GetCustomerListWithPeriodMissions läs Customers");
          #region SQL sats hämtning
          string sqlNow = DateTime.Now.ToStringISODate();
          string sql = GetCustomerListWithYearPeriodMissionsSQL(ref fromDate, ref toDate, from, to, checkListColumns, isRespiteOrIncomeTaxSend, onlyNaturalPersonCustomers, onlyCompanyCustomers, userSelection, missions);
          #endregion
          List<Customer> custTmp = new List<Customer>(); // init tomlistan lokalt
          GetDataRows("Customers", sql,
                        delegate (int noOfMainEntriesToAllocate)
                        {
                          // Called once with the expected number of main rows, so the list is
                          // allocated once.
                          custTmp.Capacity = noOfMainEntriesToAllocate;
                        },
                        delegate (string table)
                        {
                          if (table.Equals("FiscalYears"))
                          {
                            // A FiscalYears row always belongs to the customer read just before
                            // it. The reader must deliver child rows directly after their customer
                            // row.
                            FiscalYear fy = ServerBLL.ServerObject.FiscalYears.GetNew(custTmp[custTmp.Count - 1].CustomerId); // Skapa nu ett från BLL-lagret så att allt är på plats
                            if (custTmp[custTmp.Count - 1].FiscalYears == null)
                            {
                              custTmp[custTmp.Count - 1].FiscalYears = new List<FiscalYear>();
                            }
                            custTmp[custTmp.Count - 1].FiscalYears.Add(fy); // Lägg på
                            return fy;
                          }
                          else
                          {
                            Customer c = new Customer(); // Skapa tomt
                            custTmp.Add(c); // Lägg till i arrayen
                            return c;
                          }
                        }); // Hämta alla rader
          foreach (Customer c in custTmp)
          { // Fixa datas som måste ordnas efter att databasen läst in på grund av til och fromdatset i SQL.
            // Current fiscal-year dates are copied only when exactly one fiscal year was joined.
            // With zero or several matches they stay unset.
            if (c.FiscalYears != null && c.FiscalYears.Count == 1)
            {
              c.CurrentFiscalYearStartDate = c.FiscalYears[0].StartDate;
              c.CurrentFiscalYearEndDate = c.FiscalYears[0].EndDate;
            }
          }


          #region Remove duplicates when mission responsible is in SQL fields
          // Rows are deduplicated only when no column asks for mission-responsible or per-role
          // data. When such columns are present, the repeated rows per customer are kept as the
          // query returned them.
          if (!(checkListColumns.Exists(f => (f.MissionCode == MissionEnum.IncomeTaxes || f.MissionCode == MissionEnum.AnnualAccounting || f.MissionCode == MissionEnum.CorpGroupAccounting || f.MissionCode == MissionEnum.Auditing)
          || ((f.ActivityType == Activity.ActivityTypeEnum.None && f.ColumnType == (Int16)CheckListColumn.ColumnTypeEnum.MissionResponsibleNameFromRolesId)
          || (f.ActivityType == Activity.ActivityTypeEnum.None && f.ColumnType == (Int16)CheckListColumn.ColumnTypeEnum.MissionResponsibleReversedCurrentProgramUserIdFlagsLastYearRoles) // Which missions has roles form last year
          || (f.ActivityType == Activity.ActivityTypeEnum.None && f.ColumnType == (Int16)CheckListColumn.ColumnTypeEnum.MissionResponsibleReversedCurrentProgramUserIdFlagsCurrentYearRoles)))) // Which missions has roles for the current year
          )
          {
            Customer custPrec = null;
            // The list is compacted in place. When a row has the same CustomerId as the row before
            // it, the earlier row is removed and i stays where it is, because the current row has
            // moved down to i-1. Only the last row of each run is kept. This relies on all rows
            // for one customer being next to each other in the result.
            for (int i = 0; i < custTmp.Count; )
            {
              if (custPrec != null && custPrec.CustomerId == custTmp[i].CustomerId)
              {
                custPrec = custTmp[i];
                custTmp.RemoveAt(i - 1);
              }
              else
              {
                custPrec = custTmp[i++];
              }
            }
          }
          #endregion

          Trace.PerformanceTestStop(testTicks3);
          testTicks3 = Trace.PerformanceTestStart("CustomerDataManager.GetCustomerListWithPeriodMissions läs ProgramUsers");
          Dictionary<Guid, ProgramUser> pusDictionary = GetProgramUserDictionary(); // Läs in alla PU
          Trace.PerformanceTestStop(testTicks3);

          testTicks3 = Trace.PerformanceTestStart("CustomerDataManager.GetCustomerListWithPeriodMissions läs CustomerMissions");
          // Only responsible roles are loaded here, limited to the given missions when a list is
          // passed.
          LoadMissionSelections(custTmp, pusDictionary, null, false, missions); // Hämta mission/roller 
          Trace.PerformanceTestStop(testTicks3);

          #endregion

          testTicks3 = Trace.PerformanceTestStart("CustomerDataManager.GetCustomerListWithPeriodMissions sortering");
          // The result is ordered by display name. The mission merge above needs the database
          // order, so sorting must come after loading missions.
          List<Customer> sortedCustTmp = Sort_List_Customer(custTmp);
          Trace.PerformanceTestStop(testTicks3);

          Trace.PerformanceTestStop(testTicks2);
          Trace.PerformanceTestStop(testTicks1);

          return sortedCustTmp;
        }
        catch (Exception ex)
        {
          HandleConnectionException(ex);
          // On any failure the exception is passed to the connection handler and null is returned,
          // so callers must handle null.
          return null;
        }
      }

      /// <summary>
      /// Ladda in customermissions för alla valda klinter.
      /// </summary>
      /// <param name="customers">Klienerna som skall byggas upp.</param>
      /// <param name="pusDictionary">Program users med ProgramUserId som key.</param>
      /// <param name="sqlCustomerWhereCondition">Customer sql selections ex "CustomerId = @CustomerId AND <customerStatuses>" Kan vara null utan denna del.</param>
      /// <param name="allRoles">Ska alla roller eller endast huvudansvarig hämtas, True-alla roller, False-endast huvudansvarig.</param>
      /// <param name="missionEnumList">Om endast missions som namnts ska med. Null för alla.</param>
      private void LoadMissionSelections(List<Customer> customers, Dictionary<Guid, ProgramUser> pusDictionary, string sqlCustomerWhereCondition, bool allRoles, List<MissionEnum> missionEnumList)
      {
        string sqlRoleType = string.Empty;
        string sqlCMWhereCondition = "SELECT CM.*, 1 AS Table_Roles, R.* FROM CustomerMissions AS CM \n" +
                     "LEFT OUTER JOIN Roles AS R ON R.CustomerMissionId = CM.CustomerMissionId \n";
        if (!sqlCustomerWhereCondition.IsEmptyTrimEnd())
        { // Gör sql satsen dynamisk för att sökas med urval
          // With a condition, only missions of customers matching it are read. The condition is
          // written against Customers without an alias.
          sqlCMWhereCondition += "WHERE CM.CustomerId IN (SELECT CustomerId FROM Customers WHERE " + sqlCustomerWhereCondition + ") \n";
        }
        if (missionEnumList != null && missionEnumList.Count > 0)
        {
          bool isFirst = true;
          sqlRoleType += "CM.MissionId IN (";
          foreach (MissionEnum me in missionEnumList)
          {
            Guid missionId;
            if (ServerBLL.MissionIdFromEnumDictionary.TryGetValue(me, out missionId))
            {
              if (!isFirst)
                sqlRoleType += ",";
              sqlRoleType += missionId.ToStringSQL();
              isFirst = false;
            }
          }
          sqlRoleType += ") \n";
        }
        // Without allRoles, only rows whose role is responsible are kept.
        if (!allRoles)
        {
          if (!sqlRoleType.IsEmpty())
            sqlRoleType += "AND ";
          sqlRoleType += String.Format("R.RoleType = {0} \n", (short)ProgramUserRelation.RoleEnum.AssignmentResponsible);
        }
        if (!sqlRoleType.IsEmpty())
        {
          sqlCMWhereCondition += String.Format("WHERE {0}", sqlRoleType);
        }
        // This ordering is what the merge loop below depends on. Changing it, or the string
        // comparison used there, breaks the matching of missions to customers.
        sqlCMWhereCondition += "ORDER BY CONVERT(varchar(36), CM.CustomerId), CM.CustomerMissionId, R.RoleId \n"; // Sorterigen för LoadCustomerMissions (samma i DS)

        List<CustomerMission> customerMissionList = LoadCustomerMissions(sqlCMWhereCondition);
        int missionIndex = 0;
        Customer prevCustomer = null;
        foreach (Customer c in customers)
        {
          // Consecutive rows for the same customer share one MissionSelections instance instead of
          // building it again. A change through one row is seen by the others.
          if (prevCustomer != null && prevCustomer.CustomerId == c.CustomerId)
          {
            c.MissionSelections = prevCustomer.MissionSelections;
            continue;
          }
          prevCustomer = c;
          // This is a merge walk over two lists sorted the same way, by the string form of
          // CustomerId. It matches the CONVERT(varchar(36)) ORDER BY in the missions query.
          // missionIndex only moves forward, so missions are matched to a customer only if the
          // customers also arrive in that string order. Missions for customers not in the list are
          // skipped here.
          while (missionIndex < customerMissionList.Count && (c.CustomerId.ToString().CompareTo(customerMissionList[missionIndex].CustomerId.ToString()) > 0))
          { // Hoppa över uppdrag för kunder som inte finns i listan
            missionIndex++;
          }
          List<CustomerMission> customerMissions = new List<CustomerMission>();
          if (missionIndex < customerMissionList.Count)
          {
            if (c.CustomerId.Equals(customerMissionList[missionIndex].CustomerId))
            {
              while (missionIndex < customerMissionList.Count && c.CustomerId.Equals(customerMissionList[missionIndex].CustomerId))
              { // Order allted by CustomerId here
                CustomerMission cm = customerMissionList[missionIndex];
                ProgramUser pu;
                foreach (Role r in cm.Roles)
                {
                  // Roles whose user is not in the dictionary keep no program-user object.
                  if (pusDictionary.TryGetValue(r.ProgramUserId, out pu))
                  {
                    r.FixDataSetProgramUser = pu;
                  }
                }
                customerMissions.Add(cm);
                missionIndex++;
              }
            }
          }
          c.MissionSelections = GetMissionPropertiesDS(customerMissions, c);
        }
      }

      /// <summary>
      /// Sortera listan med kunderna med kundnamn.
      /// </summary>
      /// <param name="custTmp">Oordnad lista med kunder.</param>
      /// <returns>Sorterad lista med kunder.</returns>
      private static List<Customer> Sort_List_Customer(List<Customer> custTmp)
      {
        var enumCust = custTmp.OrderBy(c => c.DisplayName);
        List<Customer> result = new List<Customer>();
        foreach (Customer c in enumCust)
        {
          result.Add(c);
        }

        return result;
      }

      /// <summary>
      /// Hämta date value i sql selectionstatement
      /// </summary>
      /// <param name="dt">datmet.</param>
      /// <returns>datumet i sql.</returns>
      private string GetDateTimeSQLInSelection(DateTime dt)
      {
        // SQL Server datetime cannot hold years before 1753, so earlier values, including
        // DateTime.MinValue, are clamped to the first day of 1753.
        if (dt.Year < 1753)
        { // MSSQL kan bara datum värden som är från 1753+ (Hanterar ej år 0)
          return "'17530101'";
        }
        else
        {
          return dt.ToStringSQL();
        }
      }
    } // End class
    #endregion
  } // End ServerBLL
} // End Namespace
