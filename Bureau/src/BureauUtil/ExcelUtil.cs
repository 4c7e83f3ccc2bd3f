/*
 * Exports the rows of an ExtDataGrid to Excel. The public CreateNewExcelFromDataGrid overloads
 * fill in defaults and pass the grid to Print.PrintDataGrid with the Excel output device, sending
 * checklist grids through CheckListMuc's column definitions and print text. A second path drives
 * Excel over COM: it opens a visible workbook and calls PutDataGridInExcelSheet, which writes
 * headers in row 1 and one sheet row per grid item from row 2 on, formatting cells as it goes. The
 * static IsRunning flag is shared state that keeps the COM path from being entered twice at once.
 */
using System;
using Range = Microsoft.Office.Interop.Excel.Range;
using System.Text;
using System.Linq;
using System.Collections.Generic;
using System.Windows;
using Microsoft.Office.Interop.Excel;
using WPFUtil.Message;
using WPFUtil.Cursor;
using WPFUtil.DataGrid;
using Util.DataClasses;
using System.Windows.Data;
using System.Collections;
using Excel = Microsoft.Office.Interop.Excel;
using BureauServer.BusinessObjects;
using Bureau.KlientDLL;
using System.Windows.Controls;

namespace Bureau.BureauUtil
{
    public class ExcelUtil
    {
        /// <summary>
        /// Set while a COM export runs and cleared on every exit of CreateNewExcelFromDataGridSub
        /// except the early reentry return; being static, it is shared by all callers in the
        /// process.
        /// </summary>
        static public bool IsRunning = false; 

        static public bool CreateNewExcelFromDataGrid(ExtDataGrid dataGrid, bool isCheckListDataGrid, short? checkListType) 
        {
            return CreateNewExcelFromDataGrid(dataGrid, isCheckListDataGrid, checkListType, false);
        }

        static public bool CreateNewExcelFromDataGrid(ExtDataGrid dataGrid, bool isCheckListDataGrid, short? checkListType, bool bShortMode)
        {
            return CreateNewExcelFromDataGrid(dataGrid, isCheckListDataGrid, checkListType, bShortMode, string.Empty);
        }

        /// <summary>
        /// A null or empty listTitle falls back to "Lista". Returns false without printing when the
        /// grid is null or has no items, otherwise true once Print.PrintDataGrid returns; any
        /// exception from printing propagates to the caller.
        /// </summary>
        static public bool CreateNewExcelFromDataGrid(ExtDataGrid dataGrid, bool isCheckListDataGrid, short? checkListType, bool bShortMode, string listTitle) // ListTitle med default=Lista
        {
            if (dataGrid == null || dataGrid.Items.Count == 0)
                return false;

            if (string.IsNullOrEmpty(listTitle))
                listTitle = "Lista";

            using (new WaitCursor())
            {
                if (isCheckListDataGrid)
                {
                    // Checklist grids are not printed from their bound columns: CheckListMuc
                    // supplies both the column layout and the preformatted text, both depending on
                    // checkListType and bShortMode.
                    List<ColDef> colDefs = CheckListMuc.GetColDefs(dataGrid, checkListType, bShortMode);
                    string sPrintString = CheckListMuc.GetDataToPrint(dataGrid, false, checkListType, bShortMode);

                    Print.PrintDataGrid(colDefs, sPrintString, false, listTitle, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, true, string.Empty, Print.OutputDeviceEnum.Excel, false);
                }
                else
                    Print.PrintDataGrid(dataGrid, false, listTitle, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, false, string.Empty, Print.OutputDeviceEnum.Excel, false);
            }
            return true;
        }

        static private bool CreateNewExcelFromDataGridViaCOM(ExtDataGrid dataGrid, bool isCheckListDataGrid,
                                                            short? checkListType, bool bShortMode)
        {
            // Any exception escaping the COM work ends in an error message box and a false result,
            // and resets IsRunning so later exports are not blocked.
            try
            {
                return CreateNewExcelFromDataGridSub(dataGrid, isCheckListDataGrid, checkListType, bShortMode);
            }
            catch (Exception)
            {
                Message.Error("Galbemex Byråstöd hittar inte någon installerad version av Excel som programmet stödjer.");
                IsRunning = false;
                return false;
            }
        }

        static private bool CreateNewExcelFromDataGridSub(ExtDataGrid dataGrid, bool isCheckListDataGrid,
                                                            short? checkListType, bool bShortMode)
        {
            // ASFW_ANY (-1) lets any process bring its window to the foreground, so the Excel
            // window can come to the front when it is shown.
            Util.SystemUtil.User32.AllowSetForegroundWindow(-1); 
            // A second call while an export runs returns false at once and leaves IsRunning set
            // for the export in progress.
            if (IsRunning) 
                return false;

            try
            {
                IsRunning = true;
                ApplicationClass app = new ApplicationClass();
                app.Visible = true;

                // Get a new workbook.
                Microsoft.Office.Interop.Excel.Workbook wb = app.Workbooks.Add(System.Reflection.Missing.Value);
                Microsoft.Office.Interop.Excel.Worksheet sheet = (Microsoft.Office.Interop.Excel.Worksheet)wb.ActiveSheet;

                // Header styling is first applied to a fixed A1:Z1 range on the empty sheet;
                // PutDataGridInExcelSheet repeats it at the end over the real header width once
                // text is present.
                Range headerRange = sheet.get_Range("A1", "Z1");
                headerRange.EntireColumn.AutoFit();
                headerRange.Font.Bold = true;

                PutDataGridInExcelSheet(sheet, dataGrid, isCheckListDataGrid, checkListType, bShortMode);

                app.Visible = true;
                // UserControl set to true puts the Excel instance under the user's control, so it
                // stays open for them after this method returns.
                app.UserControl = true;
            }
            catch (Exception)
            {
                Message.Error("Fel vid anrop till Excel, har du avslutat programmet innan operationen är klar?");
                IsRunning = false;
                return false;
            }

            IsRunning = false;
            return true;
        }

        static public void PutDataGridInExcelSheet(_Worksheet sheet, ExtDataGrid dataGrid, bool isCheckListDataGrid, short? checkListType, bool bShortMode)
        {
            object value = null;

            using (new WaitCursor())
            {
                // Excel stuff
                List<ColDef> colDefs = null;

                IEnumerable<object> objects = dataGrid.Items.OfType<object>();

                // Tracks the last column that received a header so the final bold and autofit
                // cover exactly the used header cells; it stays at 1 when nothing was written.
                int lastHeaderCellColumn = 1;

                if (isCheckListDataGrid)
                {
                    colDefs = CheckListMuc.GetColDefs(dataGrid);
                    int rowIndex = 1;
                    foreach (CheckListRow row in objects)
                    {
                        StringBuilder rowBuilder = new StringBuilder();
                        int cellIndex = 1;

                        foreach (CheckListCell cell in row.CheckListCells)
                        {
                            // Headers come from the cells of the first row only, so columns that
                            // only later rows have get no header.
                            if (rowIndex == 1)
                            {
                                sheet.Cells[1, cellIndex] = cell.CheckListColumn.DisplayName;
                                lastHeaderCellColumn = cellIndex;
                            }

                            String printString = cell.GetPrintString(cellIndex - 1, checkListType, bShortMode);

                            // A "|Gray" marker in the print string means a shaded cell: the cell
                            // gets text format, Excel palette colour index 24 and a solid fill,
                            // and the marker is cut out of the text, e.g. "Done|Gray" becomes
                            // "Done". A string that is only the marker leaves the shaded cell
                            // empty.
                            if (printString != null && printString.Contains("|Gray"))
                            {
                                sheet.get_Range(sheet.Cells[rowIndex + 1, cellIndex], sheet.Cells[rowIndex + 1, cellIndex]).NumberFormat = "@";
                                sheet.get_Range(sheet.Cells[rowIndex + 1, cellIndex], sheet.Cells[rowIndex + 1, cellIndex]).Interior.ColorIndex = 24;
                                sheet.get_Range(sheet.Cells[rowIndex + 1, cellIndex], sheet.Cells[rowIndex + 1, cellIndex]).Interior.Pattern = XlPattern.xlPatternSolid;
                                if (!printString.Equals("|Gray"))
                                {
                                    int positionOfGray = printString.IndexOf("|Gray");
                                    string temp = printString.Remove(positionOfGray, "|Gray".Length);
                                    sheet.Cells[rowIndex + 1, cellIndex] = temp;
                                }
                            }
                            else
                            {
                                // Format "@" stores the value as text, so Excel does not
                                // reinterpret strings that look like dates or numbers with leading
                                // zeros.
                                sheet.get_Range(sheet.Cells[rowIndex + 1, cellIndex], sheet.Cells[rowIndex + 1, cellIndex]).NumberFormat = "@";
                                sheet.Cells[rowIndex + 1, cellIndex] = printString;
                            }

                            cellIndex = cellIndex + 1;
                        }

                        rowIndex = rowIndex + 1;
                    }
                }
                else
                {
                    colDefs = WPFUtil.DataGrid.Utilities.GetColumnDefinitions(dataGrid, false);
                    int rowIndex = 1;
                    foreach (object row in dataGrid.Items)
                    {
                        int cellIndex = 1;

                        foreach (ColDef col in colDefs)
                        {
                            if (rowIndex == 1)
                            {
                                sheet.Cells[rowIndex, cellIndex] = col.Hdr;
                                lastHeaderCellColumn = cellIndex;
                            }

                            Util.Object.ObjectHelper.GetValueViaReflection(row, col.Fld, out value);

                            // User fields holding numeric text are rewritten into Excel's raw
                            // number form so they land as numbers; other string values get text
                            // format instead. The converter below still runs on the rewritten
                            // value.
                            if (IsUserField(col.Fld))
                            {
                                if (IsNummeric(value))
                                {
                                    value = GetExcelRawNumber(value);
                                }
                            }
                            else if (value is String)
                            {
                                sheet.get_Range(sheet.Cells[rowIndex + 1, cellIndex], sheet.Cells[rowIndex + 1, cellIndex]).NumberFormat = "@";
                            }

                            if (col.Converter is IValueConverter)
                            {
                                value = (col.Converter as IValueConverter).Convert(value, typeof(string), col.ConverterParameter, col.CultureInfo);
                            }

                            // Dates are written as the current culture's short date string, not as
                            // Excel date values.
                            if (value is DateTime)
                                value = ((DateTime)value).ToShortDateString();

                            if (col.CheckBoxCol && value is bool)
                            {
                                if (value as bool? == true)
                                    value = "X";
                                else
                                    value = "";
                            }

                            sheet.Cells[rowIndex + 1, cellIndex] = value;

                            cellIndex = cellIndex + 1;
                        }

                        rowIndex = rowIndex + 1;
                    }
                }

                Range range = sheet.get_Range(sheet.Cells[1, 1], sheet.Cells[1, lastHeaderCellColumn]);
                range.EntireColumn.AutoFit();
                range.Font.Bold = true;
            }
        }

        /// <summary>
        /// Gets a string that has a culture setting independent format for Excels raw number format
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        static private object GetExcelRawNumber(object value)
        {
            // Precondition: value is a string, which IsNummeric has checked; any other type makes
            // the cast throw. All whitespace is dropped and commas become dots, e.g. "1 234,50"
            // gives "1234.50".
            string tmpStr = (string)value;
            StringBuilder sb = new StringBuilder(tmpStr.Length);
            foreach (char c in tmpStr)
            {
                if (!char.IsWhiteSpace(c))
                {
                    sb.Append(c);
                }
            }
            value = sb.ToString();

            value = ((string)value).Replace(',', '.');
            return value;
        }

        static private bool IsNummeric(object value)
        {
            double result;
            if (!(value is string))
                return false;

            return double.TryParse(value as string, out result);
        }

        /// <summary>
        /// Matches only ten-character names starting with "UserField", that is the prefix plus one
        /// more character such as "UserField3"; null gives false.
        /// </summary>
        private static bool IsUserField(string fieldName)
        {
            return fieldName != null && fieldName.Length == 10 && fieldName.StartsWith("UserField");
        }

    }
}
