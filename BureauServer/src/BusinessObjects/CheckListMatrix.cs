/*
 * Builds and edits a customer-by-column checklist grid. The constructor loads customers and their
 * check points for either a monthly accounting period or a date range. It filters customers by the
 * selection, then fills one cell per column for each remaining row. Compress drops empty activity
 * cells afterwards, and Expand puts placeholders back so each row lines up with CheckListColumns
 * again. SaveCell and DeleteCell write a cell's edits to check points through
 * AssignCheckPointValuesFromCell and AssignCellValuesFromCheckPoint. Rows of the same customer can
 * share one check point instance, so an edit or delete also refreshes those rows.
 */
#region

using System;
using System.Collections.Generic;
using Util.DataTypeExtension;

using Util.Diagnostics;
#endregion

namespace BureauServer.BusinessObjects
{

    #region Public Class CheckListMatrix

    /// <summary>
    /// Holds the columns, the rows and the period settings of one checklist view, plus the
    /// operations that keep cells and stored check points in step.
    /// </summary>
    public class CheckListMatrix
    {
        #region Public Properties

        /// <summary>
        /// The constructor assigns the checklist's own column list here, so both objects refer to
        /// the same list. Cells are matched to these columns by reference in Expand and by
        /// CheckListColumnId in SaveCell and DeleteCell.
        /// </summary>
        public List<CheckListColumn> CheckListColumns { get; set; }

        #region CheckListRows
        private List<CheckListRow> _checkListRows;

        /// <summary>
        /// The constructor creates the list before it loads anything. Rows are added only for
        /// customers that pass every selection filter.
        /// </summary>
        public List<CheckListRow> CheckListRows
        {
            get { return _checkListRows; }
            set { _checkListRows = value; }
        } 
        #endregion

        #region Demo_data

        /// <summary>
        /// Adds one row for each entry in DemoCustomers. Only the id is copied, and the fiscal year
        /// end is set to 1 January of the current year. No stored data is read.
        /// </summary>
        private void GenerateDemoData()
        {
            for (int i = 0; i < DemoCustomers.Count; i++)
            {
                Customer customer = new Customer();
                customer.CustomerId = DemoCustomers[i].CustomerId;
                customer.CurrentFiscalYearEndDate = new DateTime(DateTime.Today.Year, 1, 1);

                // The third argument is false here, while real rows pass the checklist's respite,
                // income tax or annual report flag.
                CheckListRows.Add(new CheckListRow(this, customer, false));
            }

            // Runs after all demo rows exist, so each row is adjusted against the full column
            // list.
            AdjustCellListEntryCount();
        }

        /// <summary>
        /// Set once in the constructor. When true, DeleteCell and SaveCell change cells only and
        /// skip every Insert, Update and Delete on stored check points.
        /// </summary>
        private bool DemoData { get; set; }
        #endregion

        #region AccountingPeriod
        /// <summary>
        /// Set only in the non-demo branch of the constructor. It picks monthly periods over
        /// fiscal-year or calendar-year periods when new check points are saved.
        /// </summary>
        private bool _accountingPeriod;

        public bool AccountingPeriod
        {
            get { return _accountingPeriod; }
        }
        #endregion

        #region PeriodStart
        /// <summary>
        /// The constructor's fromDate, kept only for real data; SaveCell derives new check point
        /// periods from it.
        /// </summary>
        private DateTime _periodStart;

        public DateTime PeriodStart
        {
            get { return _periodStart; }
        }
        #endregion

        #region PeriodEnd
        /// <summary>
        /// The constructor's toDate, kept only for real data.
        /// </summary>
        private DateTime _periodEnd;

        public DateTime PeriodEnd
        {
            get { return _periodEnd; }
        }
        #endregion

        #region AccountingMonth

        /// <summary>
        /// Check points in accounting columns belong to the month before the period start, matching
        /// the month SaveCell uses for them. A start of 2024-03-01 gives 2024-02-01.
        /// </summary>
        public DateTime AccountingMonth
        {
            get { return _periodStart.AddMonths(-1); }
        }
        #endregion

        #region SalariesMonth

        /// <summary>
        /// Salary check points use the period start month itself, as in SaveCell.
        /// </summary>
        public DateTime SalariesMonth
        {
            get { return _periodStart; }
        }
        #endregion

        #region VatAndEmploymentTaxesMonth

        /// <summary>
        /// VAT and employment tax check points also use the period start month, as in SaveCell.
        /// </summary>
        public DateTime VatAndEmploymentTaxesMonth
        {
            get { return _periodStart; }
        }
        #endregion

        #endregion

        #region Public Methods

        #region ctor

        /// <summary>
        /// Loads the matrix in one pass, then compresses it. The accounting, salaries and VAT flags
        /// reach the loaders only in accounting period mode. The natural person and company filters
        /// are used only in year mode. customerCollaborationResult is read only for online activity
        /// cells, and sel drives every row filter.
        /// </summary>
        public CheckListMatrix(CheckList checkList, CustomerCollaborationResult customerCollaborationResult, bool demoData, bool accountingPeriod, bool accounting, bool salaries, bool vatAndEmploymentTaxes,
            bool onlyNaturalPersonCustomers, bool onlyCompanyCustomers, DateTime fromDate, DateTime toDate, Selections.CheckListSelection sel)
        {
            // Set before anything else, because GenerateDemoData and the save and delete paths
            // read it.
            DemoData = demoData;

            CheckListColumns = checkList.CheckListColumns;
            // Must exist before GenerateDemoData or the customer loop, which both add to it.
            CheckListRows = new List<CheckListRow>();

            // Decides whether the ready-latest date range is read from the selection and whether
            // its filter applies at all.
            bool bHasReadyLastestCol = CheckListColumn.HasReadyLastestCol(this.CheckListColumns);

            if (DemoData)
                GenerateDemoData();
            else
            {
                // The period fields are set only for real data; in demo mode they keep their
                // defaults.
                _accountingPeriod = accountingPeriod;
                _periodStart = fromDate;
                _periodEnd = toDate;

                try
                {
                    Customer c = new Customer();
                    List<Customer> customers;
                    List<CheckPoint> checkPoints = new List<CheckPoint>();
                    //list of sorted mission codes in the columns to use for the Customer list filtering
                    List<MissionEnum> missionList = null;
                    // Only mission columns contribute. A code is added when it differs from the
                    // previous mission column's code, so only adjacent repeats are dropped:
                    // missions A, A, B, A give A, B, A.
                    missionList = new List<MissionEnum>();
                    MissionEnum prevMission = MissionEnum.NotUsed;
                    foreach (var clCol in checkList.CheckListColumns)
                    {
                        if (clCol.IsMissionColumn)
                        {
                            if (prevMission == MissionEnum.NotUsed || (prevMission != clCol.MissionCode))
                            {
                                missionList.Add(clCol.MissionCode);
                                prevMission = clCol.MissionCode;
                            }
                        }

                    }

                    // Customers and check points are each loaded once for the whole matrix, from
                    // monthly loaders keyed on fromDate or from year-period loaders over fromDate
                    // to toDate. They are matched per customer below.
                    if (accountingPeriod)
                    {
                        customers = ServerBLL.ServerObject.Customers.GetCustomerListWithAccountingPeriod(accounting, salaries, vatAndEmploymentTaxes, fromDate, sel, missionList);
                        checkPoints = ServerBLL.ServerObject.CheckPoints.GetAccountingPeriodList(accounting, salaries, vatAndEmploymentTaxes, fromDate);
                    }
                    else
                    {
                        customers = ServerBLL.ServerObject.Customers.GetCustomerListWithYearPeriodMissions(CheckListColumns, checkList.IsRespiteOrIncomeTaxSendOrAnnualReportSendCheckList, onlyNaturalPersonCustomers, onlyCompanyCustomers, fromDate, toDate, sel, missionList);  
                        checkPoints = ServerBLL.ServerObject.CheckPoints.GetYearPeriodMissions(false, CheckListColumns, fromDate, toDate);
                    }

                    // Users are keyed by the string form of ProgramUserId. Every signature lookup
                    // below builds its key the same way.
                    var someProgramUsers =ServerBLL.ServerObject.ProgramUsers.GetSortedList(true, p => p.ProgramUserId.ToString());
                    

                        // The default range covers all dates. It is narrowed from the selection
                        // only when a ready-latest column exists, and only that filter reads it.
                        DateTime readyStartDate = DateTime.MinValue;
                        DateTime readyEndDate = DateTime.MaxValue;
                        if (bHasReadyLastestCol)
                        {
                            readyStartDate = sel.GetReadyStartDate();
                            readyEndDate = sel.GetReadyEndDate();

                        }
                        var timeId = Trace.PerformanceTestStart("CheckListMatrix foreach-loop");
                        // Each filter below ends with continue when the customer fails it. The new
                        // row is then dropped before any cell is built, so only customers passing
                        // every active filter reach CheckListRows.
                        foreach (var customer in customers)
                        {
                            CheckListRow checkListRow = new CheckListRow(this, customer, checkList.IsRespiteOrIncomeTaxSendOrAnnualReportSendCheckList);
                            // Picks this customer's check points out of the full list, so every
                            // filter and cell below sees only these.
                            List<CheckPoint> customerCheckPoints = checkPoints.FindAll((p) => p.CustomerId == customer.CustomerId);
                             { 
                                 //RESPITE
                                if (sel.UseSelection && sel.RespiteDate != DateTime.MinValue)
                                 {
                                     // Subtracting one day from DateTime.MaxValue gives a second
                                     // marker value. MaxValue keeps customers without a signed
                                     // respite claim, MaxValue minus one day keeps those with one,
                                     // and any other date keeps only claims signed on that date.
                                     DateTime testRespiteDate = DateTime.MaxValue;
                                     testRespiteDate = testRespiteDate.AddDays(-1);
                                     if (sel.RespiteDate == DateTime.MaxValue)
                                     {
                                         if (customerCheckPoints.Find((p2) => p2.ActivityId == Activity.IncomeTaxesRespiteClaimed && p2.SignedDate!=null) != null) continue;
                                     }
                                     else if (sel.RespiteDate == testRespiteDate)
                                     {
                                         if (customerCheckPoints.Find((p2) => p2.ActivityId == Activity.IncomeTaxesRespiteClaimed && p2.SignedDate!=null) == null) continue;
                                     }
                                     else
                                     {
                                        // The signed date and the selected date are compared as
                                        // formatted strings, not as DateTime values.
                                        if (customerCheckPoints.Find((p2) => p2.ActivityId == Activity.IncomeTaxesRespiteClaimed && p2.SignedDate !=null && p2.SignedDate.Value.ToStringXShortNoSep() == sel.RespiteDate.ToStringXShortNoSep())==null) continue;
                                    }
                                 }
                                //SUBMIT INCOME TAXES
                                if (sel.UseSelection && sel.SubmitIncomeTaxesDate != 0)
                                {
                                    // -1 keeps customers with no signed submission. A value from 1
                                    // to the period count is a 1-based index into the respite
                                    // periods: 2 selects Periods[1]. Any other value filters
                                    // nothing.
                                    if (sel.SubmitIncomeTaxesDate == -1)
                                    {
                                        if (customerCheckPoints.Find((p2) => p2.ActivityId == Activity.IncomeTaxesSubmitted && p2.SignedDate != null) != null) continue;
                                    }
                                    else if (sel.SubmitIncomeTaxesDate > 0 && sel.SubmitIncomeTaxesDate <= sel.respitePeriodHandler.Periods.Count)
                                    {
                                        var period = sel.respitePeriodHandler.Periods[sel.SubmitIncomeTaxesDate - 1];
                                        // The upper bound is EndDate plus one day and is
                                        // exclusive, so signed dates later on the EndDate day
                                        // still match.
                                        if (customerCheckPoints.Find((p2) => p2.ActivityId == Activity.IncomeTaxesSubmitted && p2.SignedDate!=null && p2.SignedDate >= period.StartDate && p2.SignedDate < period.EndDate.AddDays(1)) == null) continue;
                                     }
                                }
                                //Income taxes ready for export
                                if (sel.UseSelection && sel.ReadyForExport != 0)
                                {
                                    bool has_export_cp = customerCheckPoints.Find((p2) => p2.ActivityId == Activity.IncomeTaxesReadyToExport && p2.SignedDate!=null) !=null;
                                    // 1 skips customers that have a signed ready-for-export check
                                    // point, and 2 skips those that lack one. Other non-zero
                                    // values filter nothing.
                                    if ((has_export_cp && sel.ReadyForExport == 1 )|| (!has_export_cp && sel.ReadyForExport == 2)) continue;
                                }
                                //Annual report ready for export
                                if (sel.UseSelection && sel.AnnualReportReadyForExport != 0)
                                {
                                    bool has_export_cp = customerCheckPoints.Find((p2) => p2.ActivityId == Activity.AnnualAccountingReadyToExport && p2.SignedDate!=null) !=null;
                                    if ((has_export_cp && sel.AnnualReportReadyForExport == 1 )|| (!has_export_cp && sel.AnnualReportReadyForExport == 2)) continue;
                                }
                                //Klar senaste
                                if (bHasReadyLastestCol && sel.UseSelection && sel.ReadyLatest != 0)
                                {
                                    // Keeps the customer only if one of the four due-date check
                                    // points has an InfoDate within the ready range, both ends
                                    // inclusive.
                                    if (customerCheckPoints.Find((p2) => (p2.ActivityId == Activity.AnnualAccountingDueDate || p2.ActivityId == Activity.AuditingDueDate || p2.ActivityId == Activity.IncomeTaxesDueDate || p2.ActivityId == Activity.CorpGroupAccountingDueDate)
                                                    && p2.InfoDate != null && p2.InfoDate >= readyStartDate && p2.InfoDate <= readyEndDate) == null) continue;
                                }
                                //Column and status
                                if (sel.UseSelection)
                                {
                                    if (sel.Column != null && sel.Status != 0)
                                    {
                                        if (sel.Column != null)
                                        {
                                            // Any check point of the selected activity counts
                                            // here, signed or not. Status 2 keeps only customers
                                            // that have one, and status 1 keeps only those that
                                            // don't.
                                            bool exists = customerCheckPoints.Find((p2) => p2.ActivityId == sel.Column) != null;
                                            if ((sel.Status == 2 && !exists) || (sel.Status == 1 & exists)) continue;
                                        }
                                    }
                                }
                                // One cell is added for each column, in column order. Expand and
                                // DeleteColumn rely on that order once Compress has removed cells.
                                foreach (var clc in CheckListColumns)
                                {
                                    // Each cell starts empty. The first column flag that matches
                                    // below decides its content, and columns matching no flag keep
                                    // it empty.
                                    CheckListCell checkListCell = new CheckListCell(checkListRow, null, null);
                                    checkListCell.CheckListColumn = clc;

                                    if (clc.IsCustomerName)
                                        checkListCell.Text = customer.DisplayName;
                                    else if (clc.IsCustomerNo)
                                        checkListCell.Text = customer.CustomerNo;
                                    else if (clc.IsFiscalYearEndDate)
                                        checkListCell.Text = Util.DataTypeExtension.DateTimeExtension.ToStringXShort(customer.CurrentFiscalYearEndDate);
                                    else if (clc.IsFiscalYear)
                                        checkListCell.Text = Util.DataTypeExtension.DateTimeExtension.ToStringXShortNoSep(customer.CurrentFiscalYearStartDate) + " - " + Util.DataTypeExtension.DateTimeExtension.ToStringXShortNoSep(customer.CurrentFiscalYearEndDate);
                                    else if (clc.IsIncomeTaxesSubmitPeriod)
                                        checkListCell.Text = customer.CurrentIncomeTaxSubmitPeriod;
                                    else if (clc.IsSignature)
                                    {
                                        // A customer with no responsible user gets a null Text. An
                                        // id that yields no user leaves Text at its initial value.
                                        if (customer.ResponsibleProgramUserId != null)
                                        {
                                            
                                            ProgramUser programUser = someProgramUsers[customer.ResponsibleProgramUserId.ToString()];
                                            if (programUser != null)
                                                checkListCell.Text = programUser.Signature;
                                        }
                                        else
                                            checkListCell.Text = null;
                                    }
                                    else if (clc.IsOrgNo)
                                        checkListCell.Text = customer.DisplayOrgNo;
                                    else if (clc.IsMissionResponsibleIncomeTaxes)
                                    {
                                        // The whole chain down to Responsible must be non-null
                                        // before the user is looked up. Otherwise the cell text is
                                        // cleared.
                                        if (customer.MissionSelections != null && customer.MissionSelections.IncomeTaxes != null && customer.MissionSelections.IncomeTaxes.Responsible != null)
                                        {
                                            Guid x = customer.MissionSelections.IncomeTaxes.Responsible.ProgramUserId;
                                            ProgramUser programUser = someProgramUsers[customer.MissionSelections.IncomeTaxes.Responsible.ProgramUserId.ToString()];
                                            if (programUser != null)
                                                checkListCell.Text = programUser.Signature;
                                        }
                                        else
                                            checkListCell.Text = null;
                                    }
                                    else if (clc.IsMissionResponsibleAnnualAccounting)
                                    {
                                        // Same lookup as the income tax responsible column, for
                                        // the annual accounting mission.
                                        if (customer.MissionSelections != null && customer.MissionSelections.AnnualAccounting != null && customer.MissionSelections.AnnualAccounting.Responsible != null)
                                        {
                                            Guid x = customer.MissionSelections.AnnualAccounting.Responsible.ProgramUserId;
                                            ProgramUser programUser = someProgramUsers[customer.MissionSelections.AnnualAccounting.Responsible.ProgramUserId.ToString()];
                                            if (programUser != null)
                                                checkListCell.Text = programUser.Signature;
                                        }
                                        else
                                            checkListCell.Text = null;
                                    }
                                    else if (clc.IsBureauRespite)
                                        checkListCell.IsRbChecked = customer.RespiteType == Customer.RespiteTypeEnum.BureauRespite;
                                    else if (clc.IsIndividualRespite)
                                        checkListCell.IsRbChecked = customer.RespiteType == Customer.RespiteTypeEnum.IndividualRespite;
                                    else if (clc.IsNoRespite)
                                        checkListCell.IsRbChecked = customer.RespiteType == Customer.RespiteTypeEnum.NoRespite;

                                    else if (clc.IsSkdType || clc.IsSkdTypeX)
                                        checkListCell.Text = Customer.GetSkdTypeName(customer.SkdType);
                                    else if (clc.IsVATPeriod)
                                        checkListCell.Text = Customer.GetVATPeriodName(customer.VATPeriod);
                                    else if (clc.IsPeriodicSummaryType)
                                        checkListCell.Text = customer.DisplayPeriodicSummaryType;
                                    else if (clc.IsPeriodicSummaryPeriod)
                                        checkListCell.Text = Customer.GetPeriodicSummaryPeriodName(customer.PeriodicSummaryPeriod);
                                    else if (clc.IsRespiteType)
                                        checkListCell.Text = Customer.GetRespiteTypeName(customer.RespiteType);
                                    else if (clc.IsIncomeTaxesFileMedia)
                                        checkListCell.Text = Customer.GetRSVMediaName(customer.RSVMedia);
                                    else if (clc.IsAnnualAccountingFileMedia)
                                        checkListCell.Text = customer.AnnualReportType == Customer.AnnualReportTypeEnum.Paper ? "Manuell" : "E-räkenskap";
                                    else if (clc.IsActivity)
                                    {
                                        // Mission-responsible activity columns show the signature
                                        // of the user responsible for the column's mission, not a
                                        // check point value.
                                        if (clc.IsMissionResponsible)
                                        {
                                            checkListCell.Text = null;
                                            if (customer.MissionSelections != null)
                                            {
                                                CustomerMissionSelections.CustomerMissionInfo info = customer.MissionSelections.GetMissionInfo(clc.MissionCode);
                                                if (info != null && info.Responsible != null)
                                                {
                                                    var gg = info.Responsible.ProgramUserId;
                                                    ProgramUser programUser = someProgramUsers[info.Responsible.ProgramUserId.ToString()];
                                                    if (programUser != null)
                                                        checkListCell.Text = programUser.Signature;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // Only check points of this column's activity are
                                            // considered.
                                            List<CheckPoint> itemCheckPoints = customerCheckPoints.FindAll(p => p.ActivityId == clc.ActivityId);
                                            if (itemCheckPoints.Count > 0)
                                            {
                                                // Every matching check point that passes the period
                                                // test overwrites the cell, so the last one in list
                                                // order wins.
                                                foreach (var checkPoint in itemCheckPoints)
                                                {
                                                    bool periodOk = true;
                                                    // Fiscal-year missions accept only check points
                                                    // whose Period is the customer's current fiscal year
                                                    // end coded as yyyymmdd. An end date of 2023-12-31
                                                    // needs Period 20231231. A customer without an end
                                                    // date gets no check point in these columns.
                                                    if (clc.MissionCode == MissionEnum.IncomeTaxes || clc.MissionCode == MissionEnum.AnnualAccounting || clc.MissionCode == MissionEnum.CorpGroupAccounting || clc.MissionCode == MissionEnum.Auditing)
                                                    {
                                                        if (!(customer.CurrentFiscalYearEndDate.HasValue && checkPoint.Period == (customer.CurrentFiscalYearEndDate.Value.Year * 100 + customer.CurrentFiscalYearEndDate.Value.Month) * 100 + customer.CurrentFiscalYearEndDate.Value.Day))
                                                        {
                                                            periodOk = false;
                                                        }
                                                    }

                                                    if (periodOk)
                                                    {
                                                        // Info-text columns show the note text, info-date
                                                        // and deadline columns show the date, and every
                                                        // other activity shows the signed date and signer.
                                                        if (clc.IsInfoTextActivity || clc.IsSkdType)
                                                        {
                                                            checkListCell.Text = checkPoint.InfoText;
                                                        }
                                                        else if (clc.IsInfoDateActivity || clc.IsDeadline)
                                                        {
                                                            checkListCell.Text = checkPoint.InfoDate.ToStringXShortNoSep();
                                                        }
                                                        else
                                                        {
                                                            // An unsigned check point leaves date and signature
                                                            // empty but still copies Active and NoteText.
                                                            if (checkPoint.SignedDate is null)
                                                            {
                                                                checkListCell.Date = null;
                                                                checkListCell.Signature = null;
                                                            }
                                                            else
                                                            {
                                                                checkListCell.Date = Util.DataTypeExtension.DateTimeExtension.ToStringXShortNoSep(checkPoint.SignedDate);
                                                                // The signer is looked up only when the check point
                                                                // has a user id. A user that yields no entry leaves
                                                                // Signature unset.
                                                                if (checkPoint.ProgramUserId is object)
                                                                {
                                                                    ProgramUser programUser = someProgramUsers[checkPoint.ProgramUserId.ToString()];
                                                                    if (programUser != null)
                                                                        checkListCell.Signature = programUser.Signature;
                                                                }
                                                                else
                                                                    checkListCell.Signature = null;
                                                            }

                                                            checkListCell.Active = checkPoint.Active;
                                                            checkListCell.NoteText = checkPoint.NoteText;
                                                        }
                                                        // Keeping the reference makes Compress keep the
                                                        // cell, sends later saves down SaveCell's update
                                                        // path, and lets DeleteCell find the stored record.
                                                        checkListCell.CheckPoint = checkPoint;
                                                    }
                                                }
                                            }
                                            else if (clc.IsOnlineActivity)
                                            {
                                                // An online cell needs three things: online use
                                                // turned on for the bureau, an online company id on
                                                // the customer, and a service for this activity in
                                                // the collaboration result. Otherwise
                                                // HasOnlineService is false and Compress drops the
                                                // cell.
                                                if (ServerBLL.ServerObject.SessionData.Bureau.UsesOnline)
                                                {
                                                    if (customer.OnlineCompanyGuid != null)
                                                    {
                                                        var onlineCollaboration = customerCollaborationResult.GetService(customer.OnlineCompanyGuid, clc.ActivityId);
                                                        if (onlineCollaboration != null)
                                                        {
                                                            checkListCell.HasOnlineService = true;
                                                            checkListCell.Text = onlineCollaboration.Message;
                                                            checkListCell.OnlineToolTip = onlineCollaboration.ToolTip;
                                                        }
                                                        else
                                                            checkListCell.HasOnlineService = false;
                                                    }
                                                    else
                                                        checkListCell.HasOnlineService = false;
                                                }
                                                else
                                                    checkListCell.HasOnlineService = false;
                                            }
                                        }
                                    }
                                    checkListRow.CheckListCells.Add(checkListCell);
                                }
                                CheckListRows.Add(checkListRow);

                            }
                        }
                        Trace.PerformanceTestStop(timeId);
                }
                    catch (Exception exc)
                {
                    // The exception is reported and then rethrown with its original stack, so the
                    // constructor fails and no partial matrix is returned.
                    Debug.ExceptionAlert((exc));
                    throw;
                }
            }

            // Runs for demo and real data alike, so callers always receive compressed rows.
            Compress();
        }

        #endregion

        #region Compress

        /// <summary>
        /// Removes activity cells that carry no check point and no online service, except SkdType
        /// and mission-responsible columns. Non-activity cells always stay. After this a row may
        /// hold fewer cells than there are columns, so position no longer equals column index.
        /// </summary>
        public void Compress()
        {
            foreach (CheckListRow checkListRow in CheckListRows)
            {
                checkListRow.CheckListCells.RemoveAll(p => p.CheckPoint == null && p.CheckListColumn.IsActivity && !p.HasOnlineService && !(p.CheckListColumn.IsSkdType) && !(p.CheckListColumn.IsMissionResponsible));
            }
        }

        #endregion

        #region Expand

        /// <summary>
        /// Restores one cell per column in each row by inserting empty cells where Compress removed
        /// them. It walks columns with i and existing cells with j, which works because the
        /// remaining cells are still in column order.
        /// </summary>
        public void Expand()
        {
            try
            {
                foreach (CheckListRow checkListRow in CheckListRows)
                {
                    // j is the position of the next existing cell to compare against column i.
                    int j = 0;
                    for (int i = 0; i < CheckListColumns.Count; i++)
                    {
                        CheckListCell checkListCell;
                        // The row has run out of cells, so the remaining columns get empty cells
                        // appended.
                        if (j >= checkListRow.CheckListCells.Count)
                        {
                            checkListCell = new CheckListCell(checkListRow, null, null);
                            checkListCell.CheckListColumn = (CheckListColumns[i]);
                            checkListRow.CheckListCells.Add(checkListCell);
                        }
                        else if (CheckListColumns[i] != checkListRow.CheckListCells[j].CheckListColumn)
                        {
                            checkListCell = new CheckListCell(checkListRow, null, null);
                            checkListCell.CheckListColumn = (CheckListColumns[i]);
                            checkListRow.CheckListCells.Insert(j, checkListCell);
                        }

                        // j advances in every case, because after an append or insert the cell at
                        // j belongs to column i.
                        j++;
                    }
                }
            }
            catch (Exception exc)
            {
                // The exception is reported and rethrown; rows already expanded stay expanded.
                Debug.ExceptionAlert((exc));
                throw;
            }
        }

        #endregion

        #region AssignCheckPointValuesFromCell

        /// <summary>
        /// Copies the edited cell values into its check point, creating a new one when the cell has
        /// none. Returns true when the check point holds valid values and can be stored. Returns
        /// false when input is rejected or the cell was deleted. A rejected new check point is
        /// reset to null so the cell ends up without one.
        /// </summary>
        private bool AssignCheckPointValuesFromCell(CheckListCell checkListCell)
        {
            bool newCheckPoint = false;

            if (checkListCell.CheckPoint == null)
            {
                checkListCell.CheckPoint = new CheckPoint();
                newCheckPoint = true;
            }

            // Status activities carry a signed date, signer, note and active flag.
            if (checkListCell.CheckListColumn.IsStatusActivity)
            {
                // An inactive cell is accepted at once, with date, signature and note cleared.
                // SaveCell still stores it.
                if (!checkListCell.Active)
                {
                    checkListCell.CheckPoint.Active = false;
                    checkListCell.CheckPoint.SignedDate = null;
                    checkListCell.CheckPoint.Signature = string.Empty;
                    checkListCell.CheckPoint.NoteText = string.Empty;
                    return true;
                }

                bool invalidSignedAndDate = false; 
                // A respite info column is invalid when its radio button is unchecked. Any other
                // status column is invalid when its date or signature text is blank.
                if (checkListCell.CheckListColumn.IsRespiteInfoColumn)
                {
                    if (!checkListCell.IsRbChecked)
                        invalidSignedAndDate = true;
                }
                else
                {
                    invalidSignedAndDate = checkListCell.Date.IsEmptyTrimEnd() || checkListCell.Signature.IsEmptyTrimEnd();
                }

                // Invalid input deletes an existing check point. A new check point continues
                // instead, and its blank date and signature get the defaults below.
                if (!newCheckPoint && invalidSignedAndDate)
                {
                    DeleteCell(checkListCell);
                    return false;
                }

                // A blank date means today.
                if (checkListCell.Date.IsEmptyTrimEnd())
                {
                    checkListCell.CheckPoint.SignedDate = DateTime.Today;
                }
                else
                {
                    // The current signed date is passed in by reference, so the parse result
                    // replaces it only when the text is a valid date.
                    DateTime? d = checkListCell.CheckPoint.SignedDate;
                    if (checkListCell.Date.TryParseDateTime(ref d))
                    {
                        checkListCell.CheckPoint.SignedDate = d;
                    }
                    else
                    {
                        // Unparsable text rejects the edit; an existing check point keeps its old
                        // values.
                        if (newCheckPoint)
                            checkListCell.CheckPoint = null;

                        return false;
                    }
                }

                if (checkListCell.Signature.HasValue())
                {
                    // The signer is resolved again only when the typed signature differs from the
                    // stored one.
                    if (!checkListCell.Signature.Equals(checkListCell.CheckPoint.Signature))
                    {
                        ProgramUser programUser;
                        // The signed-in user is checked first; any other signature is looked up
                        // among the program users.
                        if (ServerBLL.ServerObject.SessionData.ProgramUser.Signature.Equals(checkListCell.Signature))
                            programUser = ServerBLL.ServerObject.SessionData.ProgramUser;
                        else
                            programUser = ServerBLL.ServerObject.ProgramUsers.GetProgramUserBySignature(checkListCell.Signature, null);

                        if (programUser != null)
                        {
                            checkListCell.CheckPoint.ProgramUserId = programUser.ProgramUserId;
                            checkListCell.CheckPoint.Signature = programUser.Signature;
                        }
                        else
                        {
                            // An unknown signature rejects the edit.
                            if (newCheckPoint)
                                checkListCell.CheckPoint = null;

                            return false;
                        }
                    }
                }
                else
                {
                    // A blank signature makes the signed-in user the signer.
                    checkListCell.CheckPoint.ProgramUserId = ServerBLL.ServerObject.SessionData.ProgramUser.ProgramUserId;
                    checkListCell.CheckPoint.Signature = ServerBLL.ServerObject.SessionData.ProgramUser.Signature;
                }

                checkListCell.CheckPoint.NoteText = checkListCell.NoteText;
            }
            else if ((checkListCell.CheckListColumn.IsInfoDateActivity || checkListCell.CheckListColumn.IsDeadline))
            {
                // Blank text on an info-date or deadline column removes the check point.
                if (checkListCell.Text == null || string.IsNullOrEmpty(checkListCell.Text.Trim()))
                {
                    DeleteCell(checkListCell);
                    return false;
                }
                else
                {
                    // Same parse pattern as the signed date: InfoDate changes only on a successful
                    // parse, otherwise the edit is rejected.
                    DateTime? d = checkListCell.CheckPoint.InfoDate;
                    if (checkListCell.Text.TryParseDateTime(ref d))
                    {
                        checkListCell.CheckPoint.InfoDate = d;
                    }
                    else
                    {
                        if (newCheckPoint)
                            checkListCell.CheckPoint = null;

                        return false;
                    }
                }
            }
            else if (checkListCell.CheckListColumn.IsInfoTextActivity || checkListCell.CheckListColumn.IsMissionResponsible)
            {
                // Text is trimmed before the emptiness test, so whitespace-only input deletes the
                // check point.
                if (checkListCell.Text != null)
                    checkListCell.Text = checkListCell.Text.Trim();
                 if (string.IsNullOrEmpty(checkListCell.Text))
                {
                    DeleteCell(checkListCell);
                    return false;
                }

                checkListCell.CheckPoint.InfoText = checkListCell.Text;

            }
            else
            {
                // Columns of any other kind cannot hold check point values, so the edit is
                // rejected.
                if (newCheckPoint)
                    checkListCell.CheckPoint = null;

                return false;
            }

            return true;
        }

        #endregion

        #region AssignCellValuesFromCheckPoint

        /// <summary>
        /// Refreshes the cell's displayed values from its check point after a save or a rejected
        /// edit. With no check point, date, signature and text are cleared, while Active and
        /// NoteText stay as they are.
        /// </summary>
        private void AssignCellValuesFromCheckPoint(CheckListCell checkListCell)
        {
            if (checkListCell.CheckPoint == null)
            {
                checkListCell.Date = null;
                checkListCell.Signature = null;
                checkListCell.Text = null;
                return;
            }

            if (checkListCell.CheckListColumn.IsStatusActivity)
            {
                checkListCell.Date = checkListCell.CheckPoint.SignedDate.ToStringXShortNoSep();
                checkListCell.Signature = checkListCell.CheckPoint.Signature;
                checkListCell.Active = checkListCell.CheckPoint.Active;
                checkListCell.NoteText = checkListCell.CheckPoint.NoteText;
            }
            else if (checkListCell.CheckListColumn.IsInfoDateActivity || checkListCell.CheckListColumn.IsDeadline)
            {
                checkListCell.Text = checkListCell.CheckPoint.InfoDate.ToStringXShortNoSep();
            }
            else if (checkListCell.CheckListColumn.IsInfoTextActivity || checkListCell.CheckListColumn.IsMissionResponsible)
            {
                checkListCell.Text = checkListCell.CheckPoint.InfoText;
            }
        }

        #endregion

        #region DeleteCell
        /// <summary>
        /// Removes the cell's check point and always returns true. In demo mode nothing changes at
        /// all.
        /// </summary>
        public bool DeleteCell(CheckListCell checkListCell)
        {
            if (DemoData)
                return true;

            // A check point with an empty id was never inserted, so dropping the reference is
            // enough and storage is not touched.
            if (checkListCell.CheckPoint == null || checkListCell.CheckPoint.CheckPointId == Guid.Empty)
            {
                checkListCell.CheckPoint = null;
                return true;
            }

            // After the stored record is deleted, every cell of the same customer and column still
            // holding this instance is emptied, including rows that got it through SaveCell's
            // sharing.
            ServerBLL.ServerObject.CheckPoints.Delete(checkListCell.CheckPoint);

            CheckPoint checkPoint = checkListCell.CheckPoint;
            List<CheckListRow> checkListRows =
                CheckListRows.FindAll(p => p.CustomerId == checkListCell.CheckListRow.CustomerId);
            foreach (CheckListRow checkListRow in checkListRows)
            {
                CheckListCell otherChecklistCell = checkListRow.CheckListCells.Find(
                    p => p.CheckListColumn.CheckListColumnId == checkListCell.CheckListColumn.CheckListColumnId);
                // Cells are cleared by reference, so a cell of the same customer and column
                // holding a different check point is left alone.
                if (otherChecklistCell != null && ReferenceEquals(otherChecklistCell.CheckPoint, checkPoint))
                {
                    otherChecklistCell.SetEmpty();
                }
            }
            return true;

        }

        #endregion


        #region SaveCell

        /// <summary>
        /// Writes one edited cell to storage and returns false when the edit is rejected. Activity
        /// columns create or update a check point. Respite info columns only delete when unchecked.
        /// Any other column returns true without action.
        /// </summary>
        public bool SaveCell(CheckListCell checkListCell)
        {
            if (checkListCell.CheckListColumn.IsActivity)
            {
                if (checkListCell.CheckPoint == null)
                {
                    // When a new check point cannot be built, the cell is refreshed from whatever
                    // check point remains, which clears the typed values when none is left.
                    if (!AssignCheckPointValuesFromCell(checkListCell))
                    {
                        AssignCellValuesFromCheckPoint(checkListCell);
                        return false;
                    }

                    int period;
                    // Accounting period mode codes the period as yyyymm. With a period start of
                    // 2024-03-01, accounting gives 202402, and salaries and VAT give 202403. Other
                    // missions are rejected here.
                    if (_accountingPeriod)
                    {
                        DateTime d = _periodStart;
                        if (checkListCell.CheckListColumn.MissionCode == MissionEnum.Accounting)
                            d = d.AddMonths(-1);
                        else if (checkListCell.CheckListColumn.MissionCode != MissionEnum.Salaries &&
                                 checkListCell.CheckListColumn.MissionCode != MissionEnum.VATAndEmploymentTaxes)
                        {
                            checkListCell.CheckPoint = null;
                            return false;
                        }
                        period = d.Year * 100 + d.Month;
                    }
                    else
                    {
                        // Fiscal-year missions code the row's fiscal year end as yyyymmdd, so
                        // 2023-12-31 gives 20231231, the form the constructor matches against.
                        if (checkListCell.CheckListColumn.MissionCode == MissionEnum.IncomeTaxes ||
                            checkListCell.CheckListColumn.MissionCode == MissionEnum.AnnualAccounting ||
                            checkListCell.CheckListColumn.MissionCode == MissionEnum.CorpGroupAccounting ||
                            checkListCell.CheckListColumn.MissionCode == MissionEnum.Auditing)
                            period = (checkListCell.CheckListRow.FiscalYearEndDate.Year * 100 +
                                      checkListCell.CheckListRow.FiscalYearEndDate.Month) *
                                     100 + checkListCell.CheckListRow.FiscalYearEndDate.Day;
                        else
                        {
                            // Other missions in year mode use the period start year, as in 2024.
                            period = _periodStart.Year;
                            // When the checklist has fiscal-year mission columns, or columns of
                            // type None with one of these column types, one customer can fill
                            // several rows. The new check point instance is then handed to that
                            // customer's cell in the same column on every other row.
                            if (CheckListColumns.Exists(cc => (cc.MissionCode == MissionEnum.IncomeTaxes || cc.MissionCode == MissionEnum.AnnualAccounting
                            || cc.MissionCode == MissionEnum.CorpGroupAccounting || cc.MissionCode == MissionEnum.Auditing) ||
                            (cc.ActivityType == Activity.ActivityTypeEnum.None && (cc.ColumnType == 150 || cc.ColumnType == 160 || cc.ColumnType == 165))))
                            {
                                foreach (CheckListRow checkListRow in CheckListRows.FindAll(rr => rr.CustomerId == checkListCell.CheckListRow.CustomerId && rr != checkListCell.CheckListRow))
                                {
                                    CheckListCell otherChecklistCell = checkListRow.CheckListCells.Find(cc => cc.CheckListColumn.CheckListColumnId == checkListCell.CheckListColumn.CheckListColumnId);
                                    if (otherChecklistCell != null)
                                    {
                                        otherChecklistCell.CheckPoint = checkListCell.CheckPoint;
                                    }
                                }
                            }
                        }

                    }
                    // Period, activity and customer are set only for new check points; an update
                    // keeps the stored values.
                    checkListCell.CheckPoint.Period = period;
                    checkListCell.CheckPoint.ActivityId = checkListCell.CheckListColumn.ActivityId;
                    checkListCell.CheckPoint.CustomerId = checkListCell.CheckListRow.CustomerId;
                    // A new check point without a signature is owned by the signed-in user; an
                    // entered signature keeps the owner resolved from it.
                    if (string.IsNullOrEmpty(checkListCell.CheckPoint.Signature))
                        checkListCell.CheckPoint.ProgramUserId = ServerBLL.ServerObject.SessionData.ProgramUser.ProgramUserId;

                    // The id returned by Insert marks the check point as stored. DeleteCell needs
                    // a non-empty id before it deletes from storage, and later saves take the
                    // update path.
                    if (!DemoData)
                    {
                        Guid checkPointId;
                        ServerBLL.ServerObject.CheckPoints.Insert(checkListCell.CheckPoint, out checkPointId);
                        checkListCell.CheckPoint.CheckPointId = checkPointId;
                    }
                }
                else
                {
                    // A rejected update returns without refreshing, so the cell keeps the typed
                    // values unless it was deleted.
                    if (!AssignCheckPointValuesFromCell(checkListCell))
                        return false;

                    if (!DemoData)
                    {
                        ServerBLL.ServerObject.CheckPoints.Update(checkListCell.CheckPoint);
                        checkListCell.CheckPoint.OriginalBusinessObject = null;
                    }
                }

                // The cell now shows the stored values, for example a blank date turned into
                // today.
                AssignCellValuesFromCheckPoint(checkListCell);

                // In year mode, outside the annual accounting, group accounting and auditing
                // missions, the same customer's cells in this column on other rows are refreshed.
                // When they share this instance, they show the new values.
                if (!_accountingPeriod && checkListCell.CheckListColumn.MissionCode != MissionEnum.AnnualAccounting && checkListCell.CheckListColumn.MissionCode != MissionEnum.CorpGroupAccounting && checkListCell.CheckListColumn.MissionCode != MissionEnum.Auditing)
                {
                    if (CheckListColumns.Exists(cc => (cc.MissionCode == MissionEnum.IncomeTaxes || cc.MissionCode == MissionEnum.AnnualAccounting
                    || cc.MissionCode == MissionEnum.CorpGroupAccounting || cc.MissionCode == MissionEnum.Auditing) ||
                    (cc.ActivityType == Activity.ActivityTypeEnum.None && (cc.ColumnType == 150 || cc.ColumnType == 160 || cc.ColumnType == 165))))
                    {
                        foreach (CheckListRow checkListRow in CheckListRows.FindAll(rr => rr.CustomerId == checkListCell.CheckListRow.CustomerId && rr != checkListCell.CheckListRow))
                        {
                            CheckListCell otherChecklistCell = checkListRow.CheckListCells.Find(cc => cc.CheckListColumn.CheckListColumnId == checkListCell.CheckListColumn.CheckListColumnId);
                            if (otherChecklistCell != null)
                            {
                                AssignCellValuesFromCheckPoint(otherChecklistCell);
                            }
                        }
                    }
                }
            }
            else if (checkListCell.CheckListColumn.IsRespiteInfoColumn)
            {
                // Clearing a respite radio button removes its check point.
                if (!checkListCell.IsRbChecked)
                    DeleteCell(checkListCell);
            }

            return true;
        }

        #endregion

        #region AdjustCellListEntryCount

        /// <summary>
        /// Passes the full column list to each row, which adjusts its own cells against it.
        /// </summary>
        public void AdjustCellListEntryCount()
        {
            foreach (CheckListRow checkListRow in CheckListRows)
            {
                checkListRow.AdjustEntryCount(CheckListColumns);
            }
        }

        #endregion

        #region DeleteColumn
        /// <summary>
        /// Removes cells by position in every row, so clcIndex matches the column only while each
        /// row holds one cell per column in column order, as after Expand. A row with too few cells
        /// makes RemoveAt throw ArgumentOutOfRangeException. CheckListColumns itself is not changed
        /// here.
        /// </summary>
        public void DeleteColumn(int clcIndex)
        {
            foreach (CheckListRow checkListRow in CheckListRows)
            {
                checkListRow.CheckListCells.RemoveAt(clcIndex);
            }
        }
        #endregion
        #region DemoCustomer
        /// <summary>
        /// Static sample customers used when demo data is requested. The ids are new on each start,
        /// and the display dates use the year at the moment the type is first initialised.
        /// </summary>
        public static List<DemoCustomer> DemoCustomers = new List<DemoCustomer>()
            {
                new DemoCustomer()
                {
                    CustomerId = Guid.NewGuid(),
                    CustomerNo = "100",
                    DisplayName ="Galbemex Cykel HB",
                    ResponsibleSignature = "SE",
                    DisplayFiscalYearEnd = new DateTime(DateTime.Today.Year, 12,31).ToStringXShortNoSep(),
                    DisplayFiscalYearStart = new DateTime(DateTime.Today.Year, 1,1).ToStringXShortNoSep()
                },
                new DemoCustomer()
                {
                    CustomerId = Guid.NewGuid(),
                    CustomerNo = "110",
                    DisplayName ="Galbemex Livsmedel AB",
                    ResponsibleSignature = "BI",
                    DisplayFiscalYearEnd = new DateTime(DateTime.Today.Year, 12,31).ToStringXShortNoSep(),
                    DisplayFiscalYearStart = new DateTime(DateTime.Today.Year, 1,1).ToStringXShortNoSep()
                },
                new DemoCustomer()
                {
                    CustomerId = Guid.NewGuid(),
                    CustomerNo = "120",
                    DisplayName ="Per Perssons Verkstad",
                    ResponsibleSignature = "SE",
                    DisplayFiscalYearEnd = new DateTime(DateTime.Today.Year, 12,31).ToStringXShortNoSep(),
                    DisplayFiscalYearStart = new DateTime(DateTime.Today.Year, 1,1).ToStringXShortNoSep()
                }
            };

        /// <summary>
        /// Plain data holder for the sample customers. GenerateDemoData copies only CustomerId from
        /// it.
        /// </summary>
        public class DemoCustomer
        {
            public Guid CustomerId;
            public string DisplayName;
            public string CustomerNo;
            public string DisplayFiscalYearEnd;
            public string DisplayFiscalYearStart;
            public string ResponsibleSignature;
        }
        #endregion
        #endregion
    }

    #endregion
}
