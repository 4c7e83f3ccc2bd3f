/*
 * CheckListRow holds one customer's line in a check-list matrix: its cells, positional accessors
 * for their compare values, and the customer's fiscal-year end. Cells are matched to columns by
 * list index, so cell i belongs to column i. AdjustEntryCount tops the row up to the column count.
 * Text columns take their values from the matching entry in CheckListMatrix.DemoCustomers, and
 * activity columns get random demo dates and signatures. Cells that already exist are left
 * untouched.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BureauServer.BusinessObjects
{
    public class CheckListRow
    {
        private List<CheckListCell> _checkListCells;

        public CheckListRow GroupParent { get; set; }
        public Customer Customer { get; set; }

        public bool IsCheckedAndOKForRespite { get; set; }

        /// <summary>
        /// This reads through Customer, so Customer must be set before CustomerId,
        /// FiscalYearEndDate or AdjustEntryCount is used.
        /// </summary>
        public Guid CustomerId
        {
            get { return Customer.CustomerId; }
        }

        /// <summary>
        /// One generator is shared by all rows, so successive calls continue a single sequence
        /// instead of each row starting its own.
        /// </summary>
        private static Random rnd = new Random();

        /// <summary>
        /// Falls back to 1 January of the current year when the customer has no current fiscal-year
        /// end. For example, on any day in year Y it returns Y-01-01.
        /// </summary>
        public DateTime FiscalYearEndDate
        {
            get
            {
                if (Customer.CurrentFiscalYearEndDate.HasValue)
                    return Customer.CurrentFiscalYearEndDate.Value;
                else
                    return new DateTime(DateTime.Today.Year, 1, 1);

            }
        }

        public CheckListRow(CheckListMatrix checkListMatrix, Customer customer,
            bool isRespiteOrIncomeTaxSendOrAnnualReportSendCheckList)
        {
            Customer = customer;
            CheckListMatrix = checkListMatrix;
            IsRespiteOrIncomeTaxSendOrAnnualReportSendCheckList = isRespiteOrIncomeTaxSendOrAnnualReportSendCheckList;
        }

        public CheckListMatrix CheckListMatrix { get; set; }

        public bool IsRespiteOrIncomeTaxSendOrAnnualReportSendCheckList { get; set; }

        /// <summary>
        /// Created on first read, so the getter never returns null. If null is assigned through the
        /// setter, the next read replaces it with a new empty list.
        /// </summary>
        public List<CheckListCell> CheckListCells
        {
            get
            {
                if (_checkListCells == null)
                    _checkListCells = new List<CheckListCell>();

                return _checkListCells;
            }
            set
            {
                _checkListCells = value;
            }
        }

        /// <summary>
        /// CompareValue0 to CompareValue19 each read the cell at the matching index. A row needs at
        /// least N+1 cells before CompareValueN is read; otherwise the List indexer throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public string CompareValue0
        {
            get { return CheckListCells[0].CompareValue; }
        }
        public string CompareValue1
        {
            get { return CheckListCells[1].CompareValue; }
        }
        public string CompareValue2
        {
            get { return CheckListCells[2].CompareValue; }
        }
        public string CompareValue3
        {
            get { return CheckListCells[3].CompareValue; }
        }
        public string CompareValue4
        {
            get { return CheckListCells[4].CompareValue; }
        }
        public string CompareValue5
        {
            get { return CheckListCells[5].CompareValue; }
        }
        public string CompareValue6
        {
            get { return CheckListCells[6].CompareValue; }
        }
        public string CompareValue7
        {
            get { return CheckListCells[7].CompareValue; }
        }
        public string CompareValue8
        {
            get { return CheckListCells[8].CompareValue; }
        }
        public string CompareValue9
        {
            get { return CheckListCells[9].CompareValue; }
        }
        public string CompareValue10
        {
            get { return CheckListCells[10].CompareValue; }
        }
        public string CompareValue11
        {
            get { return CheckListCells[11].CompareValue; }
        }
        public string CompareValue12
        {
            get { return CheckListCells[12].CompareValue; }
        }
        public string CompareValue13
        {
            get { return CheckListCells[13].CompareValue; }
        }
        public string CompareValue14
        {
            get { return CheckListCells[14].CompareValue; }
        }
        public string CompareValue15
        {
            get { return CheckListCells[15].CompareValue; }
        }
        public string CompareValue16
        {
            get { return CheckListCells[16].CompareValue; }
        }
        public string CompareValue17
        {
            get { return CheckListCells[17].CompareValue; }
        }
        public string CompareValue18
        {
            get { return CheckListCells[18].CompareValue; }
        }
        public string CompareValue19
        {
            get { return CheckListCells[19].CompareValue; }
        }

        /// <summary>
        /// Does nothing if the row already has as many cells as there are columns. Extra cells are
        /// never removed.
        /// </summary>
        public void AdjustEntryCount(List<CheckListColumn> checkListColumns)
        {
            if (CheckListCells.Count >= checkListColumns.Count)
                return;

            // One blank CheckPoint is shared by every cell added in this call. Its constructor
            // makes it Active with no ProgramUserId or SignedDate, so it reports unchecked and a
            // null Signature.
            CheckPoint checkPoint = new CheckPoint();

            // Looked up once by CustomerId before the loop. The text columns below read their
            // values from this entry.
            BureauServer.BusinessObjects.CheckListMatrix.DemoCustomer demoCustomer = BureauServer.BusinessObjects.CheckListMatrix.DemoCustomers.Find(f => f.CustomerId == CustomerId);

            while (CheckListCells.Count < checkListColumns.Count)
            {
                // The next column is the one at the current cell count, which keeps cell i paired
                // with column i. For example, a row with 3 cells and 5 columns gets new cells for
                // columns 3 and 4.
                CheckListColumn column = checkListColumns[CheckListCells.Count];
                CheckListCell cell = new CheckListCell(this, null, null);
                cell.CheckListColumn = column;
                cell.CheckPoint = checkPoint;
                // The first matching flag wins, so a column with several flags takes the earliest
                // branch. A column with none of these flags gets a cell with no text set.
                if (column.IsCustomerName)
                {
                    cell.Text = demoCustomer.DisplayName;
                }
                else if (column.IsCustomerNo)
                {
                    cell.Text = demoCustomer.CustomerNo;
                }
                else if (column.IsSignature)
                {
                    cell.Text = demoCustomer.ResponsibleSignature;
                }
                else if (column.IsFiscalYearEndDate)
                {
                    cell.Text = demoCustomer.DisplayFiscalYearEnd;
                }
                else if (column.IsFiscalYear)
                {
                    cell.Text = demoCustomer.DisplayFiscalYearStart + " - " + demoCustomer.DisplayFiscalYearEnd;
                }
                else if (column.IsActivity)
                {
                    string akitivityDate = string.Empty;
                    string signedBy = string.Empty;

                    // Next(0, 9) yields 0 to 8, so 6 of 9 outcomes (3 to 8) produce a date and the
                    // signature "SE". The other outcomes leave both as empty strings.
                    if (rnd.Next(0, 9) > 2)
                    {
                        int BasedOnMonth = rnd.Next(0, 2);
                        // The range depends on BasedOnMonth: 1 to 9 when it is 0, and 0 to 2 when
                        // it is 1. Together the two digits therefore run from 01 to 12.
                        int SmalltimeChanges = rnd.Next(BasedOnMonth <= 0 ? 1 : 0, BasedOnMonth > 0 ? 3 : 10);
                        // Builds six digits: "0", then 7 or 8, the two digits above, then 0 to 2
                        // and 1 to 9. For example, BasedOnMonth 1 and SmalltimeChanges 2, followed
                        // by draws 8, 1 and 5, give "081215".
                        akitivityDate = "0" + rnd.Next(7, 9).ToString() + BasedOnMonth.ToString() + SmalltimeChanges.ToString() + rnd.Next(0, 3).ToString() + rnd.Next(1, 10).ToString();
                        signedBy = "SE";
                    }

                    cell.Date = akitivityDate;
                    cell.Signature = signedBy;
                }
                
                CheckListCells.Add(cell);
            }
        }
    }
}
