// Stand-in for Excel's object model (Microsoft.Office.Interop.Excel): the members Bureau's ExcelUtil calls. An in-memory
// application whose workbooks and sheets keep the values and formats their caller writes; nothing is shown.
using System;
using System.Collections.Generic;

namespace Microsoft.Office.Interop.Excel
{
    public enum XlPattern
    {
        xlPatternSolid = 1
    }

    public class ApplicationClass
    {
        private readonly Workbooks workbooks = new Workbooks();

        public bool Visible { get; set; }

        /// <summary>True when the user, not the program, is in charge of the application.</summary>
        public bool UserControl { get; set; }

        public Workbooks Workbooks
        {
            get { return workbooks; }
        }
    }

    public class Workbooks
    {
        /// <summary>
        /// A new workbook with one empty sheet; the template argument is ignored.
        /// </summary>
        public Workbook Add(object template)
        {
            return new Workbook();
        }
    }

    public class Workbook
    {
        private readonly Worksheet sheet = new Worksheet();

        public object ActiveSheet
        {
            get { return sheet; }
        }
    }

    public interface _Worksheet
    {
        Range Cells { get; }
        Range get_Range(object cell1, object cell2);
    }

    public class Worksheet : _Worksheet
    {
        internal class CellData
        {
            public object Value;
            public object NumberFormat;
            public object Bold;
            public object ColorIndex;
            public object Pattern;
        }

        internal readonly Dictionary<long, CellData> CellStore = new Dictionary<long, CellData>();
        internal readonly HashSet<int> AutoFitColumns = new HashSet<int>();

        /// <summary>All cells of the sheet; index it with [row, column], both from 1.</summary>
        public Range Cells
        {
            get { return new Range(this, 1, 1, int.MaxValue, int.MaxValue); }
        }

        /// <summary>
        /// The rectangle between two corners, each given as an address such as "A1" or as a cell range.
        /// </summary>
        public Range get_Range(object cell1, object cell2)
        {
            int row1, column1, row2, column2;
            Corner(cell1, out row1, out column1);
            Corner(cell2 ?? cell1, out row2, out column2);
            return new Range(this, Math.Min(row1, row2), Math.Min(column1, column2), Math.Max(row1, row2), Math.Max(column1, column2));
        }

        internal CellData Cell(int row, int column, bool create)
        {
            long key = ((long)row << 32) | (uint)column;
            CellData data;
            if (!CellStore.TryGetValue(key, out data) && create)
            {
                data = new CellData();
                CellStore[key] = data;
            }
            return data;
        }

        private static void Corner(object cell, out int row, out int column)
        {
            Range range = cell as Range;
            if (range != null)
            {
                row = range.Row;
                column = range.Column;
                return;
            }
            string address = Convert.ToString(cell).Replace("$", string.Empty).ToUpperInvariant();
            int i = 0;
            column = 0;
            while (i < address.Length && address[i] >= 'A' && address[i] <= 'Z')
            {
                column = column * 26 + (address[i] - 'A' + 1);
                i++;
            }
            if (column == 0 || i == address.Length || !int.TryParse(address.Substring(i), out row) || row < 1)
                throw new ArgumentException("Not a cell address: " + cell);
        }
    }

    /// <summary>
    /// A rectangle of cells. Writing a format or a value through it writes every cell of the rectangle.
    /// </summary>
    public class Range
    {
        private readonly Worksheet sheet;
        private readonly int row1, column1, row2, column2;

        internal Range(Worksheet sheet, int row1, int column1, int row2, int column2)
        {
            this.sheet = sheet;
            this.row1 = row1;
            this.column1 = column1;
            this.row2 = row2;
            this.column2 = column2;
        }

        public int Row
        {
            get { return row1; }
        }

        public int Column
        {
            get { return column1; }
        }

        /// <summary>
        /// The cell at the given row and column, counted from this range's top left corner; setting it sets that cell's value.
        /// </summary>
        public object this[object rowIndex, object columnIndex]
        {
            get
            {
                int row = row1 + Convert.ToInt32(rowIndex) - 1;
                int column = column1 + Convert.ToInt32(columnIndex) - 1;
                return new Range(sheet, row, column, row, column);
            }
            set
            {
                int row = row1 + Convert.ToInt32(rowIndex) - 1;
                int column = column1 + Convert.ToInt32(columnIndex) - 1;
                sheet.Cell(row, column, true).Value = value is Range ? ((Range)value).Value2 : value;
            }
        }

        /// <summary>The value of the top left cell; setting it sets every cell of the range.</summary>
        public object Value2
        {
            get
            {
                Worksheet.CellData data = sheet.Cell(row1, column1, false);
                return data == null ? null : data.Value;
            }
            set { ForEachCell(data => data.Value = value); }
        }

        public object NumberFormat
        {
            get
            {
                Worksheet.CellData data = sheet.Cell(row1, column1, false);
                return data == null ? null : data.NumberFormat;
            }
            set { ForEachCell(data => data.NumberFormat = value); }
        }

        /// <summary>The whole columns this range spans.</summary>
        public Range EntireColumn
        {
            get { return new Range(sheet, 1, column1, int.MaxValue, column2); }
        }

        public Font Font
        {
            get { return new Font(this); }
        }

        public Interior Interior
        {
            get { return new Interior(this); }
        }

        /// <summary>Marks the range's columns to take the width of their contents.</summary>
        public object AutoFit()
        {
            if (column2 == int.MaxValue)
            {
                foreach (long key in sheet.CellStore.Keys)
                {
                    int column = (int)(key & 0xffffffff);
                    if (column >= column1)
                        sheet.AutoFitColumns.Add(column);
                }
                return true;
            }
            for (int column = column1; column <= column2; column++)
                sheet.AutoFitColumns.Add(column);
            return true;
        }

        /// <summary>
        /// Runs the action on each cell of the range: on every stored cell when the range is whole rows or columns.
        /// </summary>
        internal void ForEachCell(Action<Worksheet.CellData> action)
        {
            if (row2 == int.MaxValue || column2 == int.MaxValue)
            {
                foreach (KeyValuePair<long, Worksheet.CellData> pair in sheet.CellStore)
                {
                    int row = (int)(pair.Key >> 32);
                    int column = (int)(pair.Key & 0xffffffff);
                    if (row >= row1 && row <= row2 && column >= column1 && column <= column2)
                        action(pair.Value);
                }
                return;
            }
            for (int row = row1; row <= row2; row++)
                for (int column = column1; column <= column2; column++)
                    action(sheet.Cell(row, column, true));
        }

        internal Worksheet.CellData TopLeft
        {
            get { return sheet.Cell(row1, column1, false); }
        }
    }

    public class Font
    {
        private readonly Range range;

        internal Font(Range range)
        {
            this.range = range;
        }

        public object Bold
        {
            get { return range.TopLeft == null ? null : range.TopLeft.Bold; }
            set { range.ForEachCell(data => data.Bold = value); }
        }
    }

    public class Interior
    {
        private readonly Range range;

        internal Interior(Range range)
        {
            this.range = range;
        }

        public object ColorIndex
        {
            get { return range.TopLeft == null ? null : range.TopLeft.ColorIndex; }
            set { range.ForEachCell(data => data.ColorIndex = value); }
        }

        public object Pattern
        {
            get { return range.TopLeft == null ? null : range.TopLeft.Pattern; }
            set { range.ForEachCell(data => data.Pattern = value); }
        }
    }
}
