/*
 * Turns report settings, column layouts and row data into tab-separated strings and hands them to
 * the inherited print wrapper, for table reports, address labels and grid listings, with typed
 * pass-throughs for line-by-line drawing. Settings are "Key=value" entries joined by fieldSep.
 * Column specs are "Header|width|span|alignment" joined by fieldSep. The static helpers create a
 * new Print for each call, so nothing carries over between reports. An instance caches lookup
 * lists (program users, categories, lines of trade, customers), which are fetched from the server
 * on first use unless a caller assigns them through the setters. SendReceive only subclasses the
 * send/receive wrapper.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using Alsavan.ManagedPrint;
using Alsavan.ManagedSendReceive;
using System.Diagnostics;  // För Debug
using System.Text;

using Bureau;
using Util;
using Util.DataTypeExtension;
using WPFUtil.DataGrid;
using Util.DataClasses;

namespace Bureau.KlientDLL
{
	public class Print : PrintWrapper
	{
		/// <summary>
		/// Joins settings entries and column specs, and in GetLabelData it also separates the lines
		/// of one label.
		/// </summary>
		public const char fieldSep = '\t';
		/// <summary>
		/// Row separator, matching the '\n' between rows that the LPTable comment describes for
		/// dataToPrint.
		/// </summary>
		public const char itemSep = '\n';
		/// <summary>
		/// Separates the properties inside one column spec, e.g. "Name|1500|1|Left".
		/// </summary>
		public const char propSep = '|';

		#region enum declaration

		// Destination device types
		public enum OutputDeviceEnum
		{
			/// <summary>
			/// Cast to int and passed unchanged to the wrapper, so these numbers must not be
			/// changed. Excel also switches off UseLPCell and enables cell spans in PrintDataGrid.
			/// </summary>
			Printer = 1,
			PDF = 3,
            EMail = 4,
			Excel = 7,
		}


		// Truncate Type
		public enum TruncateTypeEnum
		{
			/// <summary>
			/// Cast to int for the wrapper in LPTruncate, so the values must stay as they are.
			/// </summary>
			left = 1,
			center = 2,
			right = 3,
		}

		/// <summary>
		/// Cast to int in LPSelectFont and passed straight to the wrapper.
		/// </summary>
		public enum FontFamily
		{
			DontCare = 0,
			Swiss = 32,
		}
		#endregion

		#region Constructors
		public Print()
			: base()
		{
		}
		#endregion

		/// <summary>
		/// Adds the CompanyName and OrgNo entries only when the session has a Bureau; otherwise the
		/// builder is left as it was. The org number is formatted for display first.
		/// </summary>
		public static void AddCompanyNameAndOrgNoToSettings(ref StringBuilder settings)
		{
			if (App.CurrentSession.Bureau != null)
			{
				StrAppendWithSep(settings, fieldSep, string.Format("CompanyName={0}", App.CurrentSession.Bureau.Name));
				StrAppendWithSep(settings, fieldSep, string.Format("OrgNo={0}", Util.DataTypes.OrgNo.GetOrgNoForDisplay(App.CurrentSession.Bureau.OrgNo)));
			}
		}


		#region Printer settings
		/// <summary>
		/// Uses a new instance, so no cached lookups or print state from other reports are
		/// involved.
		/// </summary>
		public static void PrinterSettings()
		{
			Print p = new Print();
			p.DoPrinterSettings();
		}
		#endregion

		#region Save to PDF
		public static void HandleSaveToPDF(string defaultDir, string defaultFileName, string data, bool ePost)
		{
			Print p = new Print();
			p.SaveToPDF(defaultDir, defaultFileName, data, ePost);
		}

        public static void HandleSaveToPDF(string fileName, string data)
        {
            Print p = new Print();
            p.SaveToPDF(fileName, data);
        }

        #endregion

        #region Print label
        /// <summary>
        /// Builds one label as lines joined by fieldSep and pads it with blank lines so the text
        /// sits centred vertically. Company and the "zip  city" line never decrement the counter.
        /// Contact, both address lines and a non-SE country do. So the result always has 5 lines
        /// without a company and 6 with one. Example: contact and adress only, country "SE": three
        /// lines, counter 2, giving one blank in front and one at the end, 5 lines in total.
        /// </summary>
        public static string GetLabelData(string contactName, string companyName, string adress, string adress2, string zip, string city, string country)
		{
			StringBuilder label = new StringBuilder();
			int numberOfEmptyRows = 4; // Vi ska ha 4 rader.

			if (!companyName.IsEmpty())
				StrAppendWithSep(label, fieldSep, companyName);
			if (!contactName.IsEmpty())
			{
				StrAppendWithSep(label, fieldSep, contactName);
				numberOfEmptyRows--;
			}
			if (!adress.IsEmpty())
			{
				StrAppendWithSep(label, fieldSep, adress);
				numberOfEmptyRows--;
			}
			if (!adress2.IsEmpty())
			{
				StrAppendWithSep(label, fieldSep, adress2);
				numberOfEmptyRows--;
			}
			StrAppendWithSep(label, fieldSep, zip + "  " + city);
			// An empty country or "SE" (compared with StrEq) prints no country line and keeps its
			// blank row for padding.
			if (!country.IsEmpty() && !country.StrEq("SE"))
			{
				StrAppendWithSep(label, fieldSep, country);
				numberOfEmptyRows--;
			}

			// Nu är alla rader fyllda, fyll med blankrader.
			for (int i = 0; i < (numberOfEmptyRows / 2); i++)
				label.Insert(0, string.Empty + fieldSep);

			// The first half of the padding (rounded down) was inserted at the front; this adds
			// the remaining, larger half at the end. With a counter of 3, that is 1 in front and 2
			// behind.
			for (int i = 0; i < numberOfEmptyRows - (numberOfEmptyRows / 2); i++)
				StrAppendWithSep(label, fieldSep, string.Empty);

			return label.ToString();
		}

		/// <summary>
		/// Prints labels through the table report with Label=true. The label grid size and margins
		/// are given as settings, and six fixed columns Rad1–Rad6 hold the up to six lines that
		/// GetLabelData produces.
		/// </summary>
		public static void DoPrintLabel(
			int noOfCols,
			int noOfRows,
			int LeftMargin,
			int RightMargin,
			int TopMargin,
			int BottomMargin,
			string dataToPrint,
			OutputDeviceEnum outputDevice,
			bool printPreview,
			string title)
		{
			StringBuilder settings = new StringBuilder();

			StrAppendWithSep(settings, fieldSep, "Label=true");
			StrAppendWithSep(settings, fieldSep, string.Format("NoOfColsLabels={0}", noOfCols));
			StrAppendWithSep(settings, fieldSep, string.Format("NoOfRowsLabels={0}", noOfRows));
			StrAppendWithSep(settings, fieldSep, string.Format("LeftMargin={0}", LeftMargin));
			StrAppendWithSep(settings, fieldSep, string.Format("RightMargin={0}", RightMargin));
			StrAppendWithSep(settings, fieldSep, string.Format("TopMargin={0}", TopMargin));
			StrAppendWithSep(settings, fieldSep, string.Format("BottomMargin={0}", BottomMargin));

			StringBuilder columns = new StringBuilder();

			// Each spec is header "RadN", width 2500, span 1 and an empty alignment after the last
			// '|'.
			StrAppendWithSep(columns, fieldSep, "Rad1|2500|1|");
			StrAppendWithSep(columns, fieldSep, "Rad2|2500|1|");
			StrAppendWithSep(columns, fieldSep, "Rad3|2500|1|");
			StrAppendWithSep(columns, fieldSep, "Rad4|2500|1|");
			StrAppendWithSep(columns, fieldSep, "Rad5|2500|1|");
			StrAppendWithSep(columns, fieldSep, "Rad6|2500|1|");

			Print printobj = new Print();
			printobj.DoPrintTableReport(settings.ToString(), columns.ToString(), dataToPrint, outputDevice, printPreview, title);
		}
		#endregion

		#region Print Datagrid
		/// <summary>
		/// Takes the column layout from the grid and the data from the grid's items, passing
		/// printSelectedRecord on to the extension, then delegates to the ColDef overload.
		/// </summary>
		public static void PrintDataGrid(
			DataGrid dataGrid,
			bool printSelectedRecord,
			string listTitle,
			string sortOrder,
			string selectionText,
			string selectionTextOneSelectedRecord,
			string periodText,
			string noOfText,
			bool gridLines,
			string specialSettings,
			OutputDeviceEnum outputDevice,
			bool printPreview)
		{
			List<ColDef> colDefs = dataGrid.GetColumnDefinitions();
			string dataToPrint = dataGrid.GetItemsAsTabbedString(colDefs, printSelectedRecord);

			PrintDataGrid(colDefs, dataToPrint,
						  printSelectedRecord, listTitle,
						  sortOrder, selectionText,
						  selectionTextOneSelectedRecord,
						  periodText, noOfText, gridLines,
						  specialSettings, outputDevice, printPreview);
		}

		/// <summary>
		/// Uses the grid only for its columns (optionally skipping columns via skipColWithFldNull).
		/// The rows come from objectList, except when printing the selected record, where they are
		/// taken from the grid as in the shorter overload.
		/// </summary>
		public static void PrintDataGrid(
			DataGrid dataGrid,
			IEnumerable<object> objectList,
			bool printSelectedRecord,
			string listTitle,
			string sortOrder,
			string selectionText,
			string selectionTextOneSelectedRecord,
			string periodText,
			string noOfText,
			bool gridLines,
			string specialSettings,
			OutputDeviceEnum outputDevice,
			bool printPreview,
			bool skipColWithFldNull)
		{
			List<ColDef> colDefs = dataGrid.GetColumnDefinitions(skipColWithFldNull);
			string dataToPrint;

			if (printSelectedRecord)
			{
				dataToPrint = dataGrid.GetItemsAsTabbedString(colDefs, printSelectedRecord);
			}
			else
			{
				dataToPrint = objectList.GetIEnumerableAsTabbedString(colDefs);
			}

			PrintDataGrid(colDefs, dataToPrint,
						  printSelectedRecord, listTitle,
						  sortOrder, selectionText,
						  selectionTextOneSelectedRecord,
						  periodText, noOfText, gridLines,
						  specialSettings, outputDevice, printPreview);
		}

		/// <summary>
		/// Builds the settings and column specs for a grid listing. Which selection text is used
		/// depends on printSelectedRecord. Excel output gets UseLPCell=false and each column's
		/// CSType as its cell span; other devices get UseLPCell=true and span 1. Checkbox and
		/// gray-background columns are flagged as gray by header name.
		/// </summary>
		public static void PrintDataGrid(
			List<ColDef> colDefs,
			string dataToPrint,
			bool printSelectedRecord,
			string listTitle,
			string sortOrder,
			string selectionText,
			string selectionTextOneSelectedRecord,
			string periodText,
			string noOfText,
			bool gridLines,
			string specialSettings,
			OutputDeviceEnum outputDevice,
			bool printPreview)
		{
			var pr = new Print();

			StringBuilder settings = new StringBuilder();

			StrAppendWithSep(settings, fieldSep, "HeaderFontBold=false");
			StrAppendWithSep(settings, fieldSep, "NormalFontSize=8");
			StrAppendWithSep(settings, fieldSep, string.Format("ListTitle={0}", listTitle));
			Print.AddCompanyNameAndOrgNoToSettings(ref settings);
			StrAppendWithSep(settings, fieldSep, "HeaderLine=false");
			StrAppendWithSep(settings, fieldSep, string.Format("SortOrder={0}", sortOrder));
			if (printSelectedRecord)
				StrAppendWithSep(settings, fieldSep, string.Format("SelectionText={0}", selectionTextOneSelectedRecord));
			else
				StrAppendWithSep(settings, fieldSep, string.Format("SelectionText={0}", selectionText));
			StrAppendWithSep(settings, fieldSep, string.Format("PeriodText={0}", periodText));
			StrAppendWithSep(settings, fieldSep, string.Format("NoOfText={0}", noOfText));

			if (outputDevice == OutputDeviceEnum.Excel)
				StrAppendWithSep(settings, fieldSep, "UseLPCell=false");
			else StrAppendWithSep(settings, fieldSep, "UseLPCell=true");

			// Ange grå fält 
			foreach (ColDef col in colDefs)
			{
				if (col.CheckBoxCol || col.GrayBackground)
					StrAppendWithSep(settings, fieldSep, string.Format("CellGrayField={0}", col.Hdr));
			}

			// "Label=false" is added only when specialSettings does not mention Label (ignoring
			// case), so a caller's own Label entry is not contradicted. specialSettings must not
			// be null, because IndexOf is called on it before the IsEmpty check.
			if (specialSettings.IndexOf("Label", StringComparison.OrdinalIgnoreCase) < 0)
				StrAppendWithSep(settings, fieldSep, "Label=false");

			if (!specialSettings.IsEmpty())
				StrAppendWithSep(settings, fieldSep, specialSettings);

			StringBuilder fields = new StringBuilder();
			foreach (ColDef colDef in colDefs)
			{
				// The column width is scaled by 1440/96 (15) and rounded half up by adding 0.5
				// before truncation, e.g. width 50.3 gives 754.5 + 0.5, which is 755.
				double fWidth = colDef.Width * 1440 / 96 + 0.5;
				int width = (int)fWidth;
				string allignment = "Left";
				if (colDef.CheckBoxCol)
					allignment = "Center";

				int cellSpan = outputDevice == OutputDeviceEnum.Excel
					? colDef.CSType
					: 1;

				StrAppendWithSep(fields, fieldSep, colDef.Hdr + propSep + width.ToString() + propSep + cellSpan.ToString() + propSep + allignment);
			}

			pr.DoPrintTableReport(settings.ToString(), fields.ToString(), dataToPrint, outputDevice, printPreview, listTitle);
		}
		#endregion

		#region String manipulation methods
		/// <summary>
		/// A separator is written only when the builder already holds text. Appending an empty
		/// string to an empty builder therefore leaves it empty, and the next append gets no
		/// separator in front of it.
		/// </summary>
		public static void StrAppendWithSep(StringBuilder str, char separator, string appendString)
		{
			if (str.Length > 0)
				str.Append(separator);
			str.Append(appendString);
		}
		#endregion

        /// <summary>
        /// Casts the device enum to the int the wrapper expects.
        /// </summary>
        public void DoPrintTableReport(string settings, string fields, string data, OutputDeviceEnum outputDevice, bool printPreview, string title)
		{
			base.DoPrintTableReport(settings, fields, data, (int)outputDevice, printPreview, title);
		}

		public void DoPrinterSettings()
		{
			base.DoPrinterSettings();
		}

		public void SaveToPDF(string defaultDir, string defaultFileName, string data, bool ePost)
		{		  
			base.SaveToPDF(defaultDir, defaultFileName, data, ePost);
		}

		/// <summary>
		/// Prints only when InitPrintData returns true; otherwise nothing is sent and DoPrintLP is
		/// not called.
		/// </summary>
		public void DoPrintObject(string settings, OutputDeviceEnum outputDevice, bool printPreview, string title)
		{
			if (InitPrintData(settings, outputDevice, printPreview))
				DoPrintLP(title);
		}

		public bool InitPrintData(string settings, OutputDeviceEnum outputDevice, bool printPreview)
		{
			return base.InitPrintData(settings, (int)outputDevice, printPreview);
		}

		public void DoPrintLP(string title)
		{
			base.DoPrintLP(title);
		}

        /// <summary>
        /// Returns false without using printInfo.
        /// </summary>
        public override bool PrintData(int printInfo)
        {
            return false;
        }

		public void LPLeft(int relPos, string str)
		{
			base.LPLeft(relPos, str);
		}

		public void LPRight(int relPos, string str)
		{
			base.LPRight(relPos, str);
		}

		public void LPNewLine()
		{
			base.LPNewLine();
		}

		public void LPNewPage()
		{
			base.LPNewPage();
		}

        public void LPSelectFont(string lpFontNamn, FontFamily FontFamily, int height, bool bFet = false, bool Kursiv = false, bool Understruken = false)
		{
			base.LPSelectFont(lpFontNamn, (int)FontFamily, height, bFet, Kursiv, Understruken);
		}

		public void LPNeededLines(int NoOfLines)
		{
			base.LPNeededLines(NoOfLines);
		}

		/// <summary>
		/// Calls to this method are compiled only in DEBUG builds. The result of the "@@" search is
		/// discarded, so the method has no effect on output.
		/// </summary>
		[Conditional("DEBUG")]
		public static void CheckBulle(string str)
		{
			if (str != null && str.IndexOf("@") >= 0)
			{
				str.IndexOf("@@");
			}
		}

        public static string FixEscapeCodes(string str)
		{
			return str.Replace("@", "@@");
		}

		public void LPMLDrawText(string lpszBuf, string szFontName, int FontHeight, int RelLeft, int RelRight, bool bBold = false, bool bItalic = false, bool bUnderline = false)
		{
			base.LPMLDrawText(lpszBuf, szFontName, FontHeight, RelLeft, RelRight, bBold, bItalic, bUnderline);
		}

		/// <summary>
		/// Metoden tar inte hänsyn till "@", ska endast användas i speciella fall.
		/// </summary>
		/// <param name="lpszBuf"></param>
		/// <param name="szFontName"></param>
		/// <param name="FontHeight"></param>
		/// <param name="RelLeft"></param>
		/// <param name="RelRight"></param>
		public void LPMLDrawTextWithoutFixEscapeCodes(string lpszBuf, string szFontName, int FontHeight, int RelLeft, int RelRight)
		{
			base.LPMLDrawText(lpszBuf, szFontName, FontHeight, RelLeft, RelRight, false, false, false);
		}

		public string LPTruncate(string lpszText, int xRelCoord1, int xRelCoord2, TruncateTypeEnum truncType)
		{
			return base.LPTruncate(lpszText, xRelCoord1, xRelCoord2, (int)truncType);
		}

		public void LPDrawLine(int xRelCoordStart, int xRelCoordEnd)
		{
			base.LPDrawLine(xRelCoordStart, xRelCoordEnd);
		}

		/// <summary>
		/// The decimal is formatted with ToString() under the current culture, so 1234.5m can come
		/// out as "1234.5" or "1234,5" depending on the culture.
		/// </summary>
		public void LPRightAmt(int xRelCoord, decimal Value)
		{
			base.LPRightAmt(xRelCoord, Value.ToString());
		}

		public void LPTable(string settings, string fields, string data)
		{
			base.LPTable(settings, fields, data);
		}

		/// <summary>
		/// Overloaded method som omvandlar en kollektion med ColDef till en strängrepresentation som skickas vidare till där
		/// riktiga tabellprint förbereds.
		/// </summary>
		/// <param name="settings"></param>
		/// <param name="colDefs">Ska vara redo att använda, d.v.s innehåll för varje kolumn enbart i teckenvidder som datan har.</param>
		/// <param name="data"></param>
		/// <param name="widthInPercent">Om koldefs innehåller teckenvidder ska denna vara false, om proceduren ska räkna om till procent ska denna vara true.</param>
		public void LPTable(string settings, List<ColDef> colDefs, IEnumerable<Object> data, bool widthInPercent)
		{
			string dataToPrint = data.GetIEnumerableAsTabbedString(colDefs);

			LPTable(settings, colDefs, dataToPrint, widthInPercent);
		}

		/// <summary>
		/// Overloaded method som omvandlar en kollektion med ColDef till en strängrepresentation som skickas vidare till där
		/// riktiga tabellprint förbereds.
		/// </summary>
		/// <param name="settings"></param>
		/// <param name="colDefs">Ska vara redo att använda, d.v.s innehåll för varje kolumn enbart i teckenvidder som datan har.</param>
		/// <param name="dataToPrint">Olika kolumner separeras med '\t', olika rader med '\n'.</param>
		/// <param name="widthInPercent">Om koldefs innehåller teckenvidder ska denna vara false, om proceduren ska räkna om till procent ska denna vara true.</param>
		public void LPTable(string settings, List<ColDef> colDefs, string dataToPrint, bool widthInPercent)
		{
			// When widthInPercent is true, each Width is used as it stands. Otherwise each width
			// becomes its truncated share of the total. Example: widths 10, 20 and 30 give a total
			// of 60 and 16, 33 and 50 percent, which together can fall short of 100. Every column
			// gets span 1, and right alignment comes from RightAlign.
			int totalWidth = 0;

			foreach (ColDef colDef in colDefs)
			{
				// Vi behöver först räkna ut total bredd så vi senare kan räkna ut procent.
				totalWidth += (int)colDef.Width;
			}

			StringBuilder colStr = new StringBuilder();
			foreach (ColDef colDef in colDefs)
			{
				int cw;
				if (widthInPercent)
					cw = (int)colDef.Width;
				else
					cw = (int)(((double)colDef.Width / (double)totalWidth) * 100);

				string align = "Left";
				if (colDef.RightAlign)
					align = "Right";

				StrAppendWithSep(colStr, fieldSep, colDef.Hdr + propSep + cw.ToString() + propSep + 1 + propSep + align);
			}

			LPTable(settings, colStr.ToString(), dataToPrint);
		}

		/// <summary>
		/// Lets a caller supply an already loaded list, so GetProgramUserString does not fetch one
		/// from the server.
		/// </summary>
		public BureauServer.BusinessObjects.ListOfProgramUsers ProgramUsers
		{
			set { programUsers = value; }
		}

		/// <summary>
		/// A missing id gives an empty string. A failed fetch or an unknown id gives "?", and a
		/// failed fetch is retried on the next call because the field stays null. A match gives the
		/// signature and display name joined by no-break spaces, so the pair does not wrap at the
		/// dash.
		/// </summary>
		protected string GetProgramUserString(Guid? programUserId)
		{
			if (!programUserId.HasValue)
				return string.Empty;

			if (programUsers == null)
			{
				programUsers = App.BureauServerAPI.ProgramUsers.GetBOList(true);
				if (programUsers == null)
					return "?";
			}

			var pu = programUsers.Find
				(
					delegate (BureauServer.BusinessObjects.ProgramUser p)
					{
						return p.ProgramUserId == programUserId.Value;
					}
				);

			if (pu == null)
				return "?";

			return (pu.Signature + "\u00A0-\u00A0" + pu.DisplayName); // Mellanslag innanför bindestrecket
		}

		public BureauServer.BusinessObjects.ObservableCollectionOfCustomerCategories CustomerCategories
		{
			set { customerCategories = value; }
		}

		/// <summary>
		/// Same lazy loading and "?" fallbacks as GetProgramUserString; returns the first category
		/// with a matching id.
		/// </summary>
		protected string GetCustomerCategoryString(Guid? customerCategoryId)
		{
			if (!customerCategoryId.HasValue)
				return string.Empty;

			if (customerCategories == null)
			{
				customerCategories = App.BureauServerAPI.CustomerCategories.GetList(true);
				if (customerCategories == null)
					return "?";
			}

			foreach (BureauServer.BusinessObjects.CustomerCategory cc in customerCategories)
			{
				if (cc.CustomerCategoryId == customerCategoryId.Value)
					return cc.Category;
			}
			return "?";
		}

		public BureauServer.BusinessObjects.ObservableCollectionOfLinesOfTrade LinesOfTrade
		{
			set { linesOfTrade = value; }
		}

		/// <summary>
		/// Same pattern as GetCustomerCategoryString, returning the name of the first line of trade
		/// with a matching id.
		/// </summary>
		protected string GetLineOfTradeString(Guid? lineOfTradeId)
		{
			if (!lineOfTradeId.HasValue)
				return string.Empty;

			if (linesOfTrade == null)
			{
				linesOfTrade = App.BureauServerAPI.LinesOfTrade.GetList(true);
				if (linesOfTrade == null)
					return "?";
			}

			foreach (BureauServer.BusinessObjects.LineOfTrade ol in linesOfTrade)
			{
				if (ol.LineOfTradeId == lineOfTradeId.Value)
					return ol.LineOfTradeName;
			}
			return "?";
		}

		public BureauServer.BusinessObjects.ListOfCustomers CustomerList
		{
			set { customerList = value; }
		}

		/// <summary>
		/// Loads customers with GetList(false) on first use. It returns the number-and-name and
		/// org-number display texts joined by no-break spaces, or "?" when the load or the lookup
		/// fails.
		/// </summary>
		protected string GetCustomerNoNameOrgNoString(Guid? customerId)
		{
			if (!customerId.HasValue)
				return string.Empty;

			if (customerList == null)
			{
				customerList = App.BureauServerAPI.Customers.GetList(false);
				if (customerList == null)
					return "?";
			}

			var customer = customerList.Find
				(
					delegate (BureauServer.BusinessObjects.Customer c)
					{
						return c.CustomerId == customerId.Value;
					}
				);

			if (customer == null)
				return "?";

			return (customer.DisplayCustomerNoAndName + "\u00A0-\u00A0" + customer.DisplayOrgNo); // Mellanslag innanför bindestrecket
		}

		/// <summary>
		/// These caches belong to one instance; the static helpers create new instances and so
		/// never share them.
		/// </summary>
		private BureauServer.BusinessObjects.ListOfProgramUsers programUsers = null;
		private BureauServer.BusinessObjects.ObservableCollectionOfCustomerCategories customerCategories = null;
		private BureauServer.BusinessObjects.ObservableCollectionOfLinesOfTrade linesOfTrade = null;
		private BureauServer.BusinessObjects.ListOfCustomers customerList = null;
	}

	/// <summary>
	/// Adds no members to its base class.
	/// </summary>
	public class SendReceive : SendReceiveWrapper
	{
		// konstruktor
		public SendReceive()
		{
		}
	}

}
