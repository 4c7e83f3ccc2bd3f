/*
 * Runs a customer import through the ImportWrapper base class and answers its overridable
 * questions from the current session's bureau settings and from server data. DoImport first caches
 * the start-number prefix, the numeric start and the highest number already used, so that later
 * calls to GetNextCustomerNoFromApp can work from them. It then builds a settings string and hands
 * control to the base DoImport. Mission codes are mapped to mission Guid strings, and Guids back
 * to up to two application ids. PrintTest lays out tab-separated diff lines on fixed pages, saves
 * them as an XPS file and shows that file in a dialog.
 */
using Alsavan.ManagedImport;
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Controls;

namespace Bureau.KlientDLL
{
    public class Import : ImportWrapper
    {
        // Cachevariabler för GetNextCustomerNoFromApp innan start av import
        private string startCustomerNoPrefix;
        private long startCustomerNo;
        private long? maxUsedCustomerNo; //nullable

        public Import(Guid bureauId) : base(bureauId)
        {
        }

        public void DoImport(ApplicationMainWindow.ImportSource importSource)
        {
            // An empty bureau start number means numbering with no prefix from 1; otherwise the
            // server splits the configured value into a text prefix and a numeric part.
            if (App.CurrentSession.Bureau.StartCustomerNo.Length == 0)
            {
                startCustomerNoPrefix = string.Empty;
                startCustomerNo = 1;
            }
            else
            {
                BureauServer.ServerBLL.CustomerDataManager.GetStartCustomerNoParts(App.CurrentSession.Bureau.StartCustomerNo, out startCustomerNoPrefix, out startCustomerNo);
            }

            try
            {
                // The highest number used with this prefix is fetched once, here; it is kept in
                // the field and passed by ref to GetNextCustomerNo, which can update it between
                // calls.
                maxUsedCustomerNo = BureauServer.ServerBLL.CustomerDataManager.GetMaxUsedCustomerNoFromPrefix(startCustomerNoPrefix, App.BureauServerAPI);
            }
            // Normalt OverFlowExeption om kundnr med ett för stort numeriskt värde inkommer, eller kräver psedo-fix i RDWCustomerDataManager.GetMaxUsedCustomerNoFromPrefix()
            catch (Exception ex)
            { 
                Util.Diagnostics.Trace.ExceptionWrite("Error assigning maxUsedCustomerNo.", ex);
                WPFUtil.Message.Message.Error("Fel vid hitta nästa lediga kundnummer vid automatisk numrering av kunder. Detta beror troligen på att det finns något kundnummer med ett för stort numerisk värde. Importen avbryts.");
                // Returning here skips the base DoImport entirely, so nothing is imported when the
                // numbering state could not be set up.
                return;
            }

            // Skapa inställningsstring
            StringBuilder sb = new StringBuilder();
            // The settings string starts empty and receives the company name and organisation
            // number through the ref parameter.
            Print.AddCompanyNameAndOrgNoToSettings(ref sb);

            // The import source enum goes to the base as its int value; the three numbering fields
            // must already be set at this point, because GetNextCustomerNoFromApp reads them.
            DoImport((int)importSource, sb.ToString());
        }

        override public string GetNextCustomerNoFromApp()
        {
            // Reads only the fields cached by DoImport; called before DoImport, it would pass a
            // null prefix, start number 0 and a null max value.
            return BureauServer.ServerBLL.CustomerDataManager.GetNextCustomerNo(App.CurrentSession.Bureau.StartCustomerNo, startCustomerNoPrefix, startCustomerNo, ref maxUsedCustomerNo);
        }

        /// <summary>
        /// Hämta aktuellt mission-Guid för aktuell missionenum i app
        /// </summary>
        override public string GetMissionGuidFromApp(string missionCodeVer46)
        {
            BureauServer.BusinessObjects.MissionEnum missionCodeVer65;
            // Known codes map to a MissionEnum, and any other code returns an empty string; a
            // found mission's id is returned as its Guid string, which
            // GetApplicationIdFromMissionGuid parses back.
            switch (missionCodeVer46)
            {
                case "BF":
                    missionCodeVer65 = BureauServer.BusinessObjects.MissionEnum.Accounting;
                    break;
                case "BL":
                    missionCodeVer65 = BureauServer.BusinessObjects.MissionEnum.Salaries;
                    break;
                case "XSKD":
                    missionCodeVer65 = BureauServer.BusinessObjects.MissionEnum.VATAndEmploymentTaxes;
                    break;
                case "BS":
                    missionCodeVer65 = BureauServer.BusinessObjects.MissionEnum.AnnualAccounting;
                    break;
                case "K_":
                    missionCodeVer65 = BureauServer.BusinessObjects.MissionEnum.CorpGroupAccounting;
                    break;
                case "RE":
                    missionCodeVer65 = BureauServer.BusinessObjects.MissionEnum.Auditing;
                    break;
                case "SK":
                    missionCodeVer65 = BureauServer.BusinessObjects.MissionEnum.IncomeTaxes;
                    break;
                case "XKU":
                    missionCodeVer65 = BureauServer.BusinessObjects.MissionEnum.StatementOfRevenue;
                    break;
                case "XAVT":
                    missionCodeVer65 = BureauServer.BusinessObjects.MissionEnum.ContractInsurance;
                    break;
                case "XUTD":
                    missionCodeVer65 = BureauServer.BusinessObjects.MissionEnum.DividendLimitSmallCompany;
                    break;
                case "XINT":
                    missionCodeVer65 = BureauServer.BusinessObjects.MissionEnum.StatementOfInterest;
                    break;
                case "XFAM":
                    missionCodeVer65 = BureauServer.BusinessObjects.MissionEnum.StatementOfIncome;
                    break;
                default:
                    return ""; //Migration/import kan innehålla missioner som inte finns i tidsredovisnings-systemet sedan tidigare
            }
            BureauServer.BusinessObjects.Mission m;
            // A known code can still have no Mission in the dictionary, which also gives an empty
            // string.
            if (!BureauServer.ServerBLL.MissionFromEnumDictionary.TryGetValue(missionCodeVer65, out m))
                return ""; //Migration/import kan innehålla missioner som inte finns i tidsredovisnings-systemet sedan tidigare

            return m.MissionId.ToString();
        }

        /// <summary>
        /// ApplicationId1 = -1 är ogiltig
        /// </summary>
        override public void GetApplicationIdFromMissionGuid(string missionId, ref short applicationId1, ref short applicationId2)
        {
            //Defaultvärden
            applicationId1 = -1; 
            applicationId2 = -1; 

            // The Guid constructor throws FormatException on an empty or malformed string, so the
            // empty result of GetMissionGuidFromApp must not be passed in here; an unknown but
            // valid Guid leaves both ids at -1.
            Guid missionGuid = new Guid(missionId);
            BureauServer.BusinessObjects.Mission m;
            if (!BureauServer.ServerBLL.MissionFromMissionIdDictionary.TryGetValue(missionGuid, out m))
                return;

            // Programmässigt Guard
            switch ((BureauServer.BusinessObjects.MissionEnum)m.MissionCode)
            {
                case BureauServer.BusinessObjects.MissionEnum.Accounting:
                    applicationId1 = (short)BureauServer.BusinessObjects.ApplEnum.Admin;
                    applicationId2 = (short)BureauServer.BusinessObjects.ApplEnum.Compact;
                    break;
                case BureauServer.BusinessObjects.MissionEnum.Salaries:
                    applicationId1 = (short)BureauServer.BusinessObjects.ApplEnum.LonSpecial;
                    applicationId2 = (short)BureauServer.BusinessObjects.ApplEnum.Lon600;
                    break;
                case BureauServer.BusinessObjects.MissionEnum.VATAndEmploymentTaxes:
                    //Ska ej importeras
                    break;
                case BureauServer.BusinessObjects.MissionEnum.AnnualAccounting:
                    applicationId1 = (short)BureauServer.BusinessObjects.ApplEnum.Bokslut;
                    break;
                case BureauServer.BusinessObjects.MissionEnum.CorpGroupAccounting:
                    applicationId1 = (short)BureauServer.BusinessObjects.ApplEnum.Koncern;
                    break;
                case BureauServer.BusinessObjects.MissionEnum.Auditing:
                    applicationId1 = (short)BureauServer.BusinessObjects.ApplEnum.Revision;
                    break;
                case BureauServer.BusinessObjects.MissionEnum.IncomeTaxes: //Endast kund
                    {
                        applicationId1 = (short)BureauServer.BusinessObjects.ApplEnum.Skatt;
                        break;
                    }
                case BureauServer.BusinessObjects.MissionEnum.StatementOfRevenue: //Endast kund
                    //Ska ej importeras
                    break;
                case BureauServer.BusinessObjects.MissionEnum.ContractInsurance: //Endast kund
                    //Ska ej importeras
                    break;
                case BureauServer.BusinessObjects.MissionEnum.DividendLimitSmallCompany: //Endast kund
                    //Ska ej importeras
                    break;
                case BureauServer.BusinessObjects.MissionEnum.StatementOfInterest: //Endast kund
                    //Ska ej importeras
                    break;
                case BureauServer.BusinessObjects.MissionEnum.StatementOfIncome: //Endast kund
                    //Ska ej importeras
                    break;
                default:
                    break;
            }
        }

        // Typ av uppskov
        public override short GetDefaultRespiteType()
        {
            // Returns 420 when DefaultCollectiveRespite is set, else 400; the same flag picks
            // BureauRespite or IndividualRespite in ImportSRU.UpdateCustomer.
            if (App.CurrentSession.Bureau.DefaultCollectiveRespite)
                return 420;

            return 400;
        }

        // Media
        public override short GetDefaultRSVMedia()
        {
            // Returns 620 when DefaultTaxOnADB is set, else 610; the same flag picks SRU or
            // PaperForm media in ImportSRU.UpdateCustomer.
            if (App.CurrentSession.Bureau.DefaultTaxOnADB)
                return 620;

            return 610;
        }

       
        public override void DoPreviewDiffsInApp(List<String> diffLinesToPrint)
        {
            PrintTest(diffLinesToPrint);  
        }

        /// <summary>
        /// Inroducerad 2014-06
        /// </summary>
        public static void PrintTest(List<String> diffLinesToPrint)
        {
            /* Inledningsvis helt utan layout... innan BDW-generator klar */
            System.Windows.Documents.FixedDocument fd = new System.Windows.Documents.FixedDocument();

            
            System.Windows.Documents.FixedPage fp = null;
            System.Windows.Controls.Grid grid = null;
            int pageCounter = 0;
            // A gridRow of -1 means no page is open, so the next input line starts a new page with
            // a fresh six-column grid.
            int gridRow = -1;
            bool bPrintNonSelect = false;
            List<string> nonSelectLines = new List<string>();
            foreach (String strLine in diffLinesToPrint)
            {
                if (gridRow == -1)
                { //Start ny sida
                    fp = new System.Windows.Documents.FixedPage();
                    pageCounter++;
                    grid = new System.Windows.Controls.Grid();
                    gridRow = 0;
                    for (int i = 0; i < 6; i++)
                    {
                        grid.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition());
                    }
                }
                // A row definition is added for every input line, marker lines included, while
                // gridRow advances only for content lines.
                grid.RowDefinitions.Add(new System.Windows.Controls.RowDefinition());

                bool bForceNewpage = false;
                string[] values = strLine.Split('\t');
                switch (values[0])
                {
                    case "ÿ":
                        bForceNewpage = true;
                        break;
                    case "\u0001":
                        bPrintNonSelect = true;
                        break;
                    case "\u0002":
                        bPrintNonSelect = false;
                        break;
                    default:
                        if (bPrintNonSelect)
                            nonSelectLines.Add(strLine);

                        System.Windows.Controls.TextBlock currentTextBlock = null;
                        int col = 0;
                        int colTextInserted = 0;
                        foreach (String strField in values)
                        {
                            // Empty fields place nothing but still advance col, so tabs keep
                            // alignment: "a\t\tb" puts "a" in column 0 and "b" in column 2.
                            if (strField.Length > 0)
                            {
                                currentTextBlock = new System.Windows.Controls.TextBlock();
                                // The prefix is added only to the first content row of page one,
                                // and only if that row's first field is non-empty.
                                if ((pageCounter == 1) && (gridRow == 0) && (col == 0))
                                    currentTextBlock.Text = "[Betaversion] Formatering av utskriften är inte klar. " + strField;
                                else
                                    currentTextBlock.Text = strField;
                                currentTextBlock.Margin = new System.Windows.Thickness(0, 0, 10, 0);
                                grid.Children.Add(currentTextBlock);
                                System.Windows.Controls.Grid.SetRow(currentTextBlock, gridRow);
                                System.Windows.Controls.Grid.SetColumn(currentTextBlock, col);
                                colTextInserted = col;
                            }
                            col++;
                        }

                        // The last placed text block spans to the right edge: text last placed in
                        // column 2 gets span 6 - 2 = 4, covering columns 2 to 5; the check keeps
                        // the span positive.
                        if ((currentTextBlock != null) && (colTextInserted < 6))
                            System.Windows.Controls.Grid.SetColumnSpan(currentTextBlock, 6 - colTextInserted);

                        gridRow++;
                        break;
                } 

                // After the 61st content line gridRow reaches 61 and the page is committed; a "ÿ"
                // marker commits the page however few rows it holds, even none.
                if ((gridRow > 60) || bForceNewpage)
                {
                    PrintCommitPage(fd, fp, grid);
                    gridRow = -1;
                }
            }
            //Importeringen var inte exakt 60 eller mindre än 60 defaultrader.
            if (gridRow != -1)
                PrintCommitPage(fd, fp, grid);
            
            //Skriv ut sidorna i xps-format till fil och visa sedan denna fil i en bildskärmsutskriftsformproducerande form
            {
                // The file path is fixed under the user's Personal folder and FileMode.Create
                // overwrites the file on each call; the folder has to exist already, or opening
                // the package fails.
                string xpsFile = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal) + @"\spcs\Visma Klient" + @"\tmp_testprint.xps";
                using (System.IO.Packaging.Package container = System.IO.Packaging.Package.Open(xpsFile, System.IO.FileMode.Create))
                {
                    System.Windows.Xps.Packaging.XpsDocument xpsDoc = new System.Windows.Xps.Packaging.XpsDocument(container);
                    System.Windows.Xps.XpsDocumentWriter xw = System.Windows.Xps.Packaging.XpsDocument.CreateXpsDocumentWriter(xpsDoc);
                    // The whole FixedDocument is written in one call, and document and package are
                    // closed so the file is complete before it is reopened for viewing below.
                    xw.Write(fd);
                    xpsDoc.Close();

                    container.Close();
                }

                WPFUtil.Dialog.Dialog d = new WPFUtil.Dialog.Dialog();
                d.MinHeight = 200;
                d.MinWidth = 200;
                d.Height = 500;
                d.Width = 800;
                d.ResizeMode = System.Windows.ResizeMode.CanResizeWithGrip;

                System.Windows.Controls.DocumentViewer docViewer = new System.Windows.Controls.DocumentViewer(); // Create a document viewer.
                docViewer.Name = "documentViewer1";
                d.Content = docViewer; // Add document viewer to the page.

                // Open the XPS document.
                System.Windows.Xps.Packaging.XpsDocument xpsDocument = new System.Windows.Xps.Packaging.XpsDocument(xpsFile, System.IO.FileAccess.Read);
                // Get a fixed document sequence reference.
                docViewer.Document = xpsDocument.GetFixedDocumentSequence();

                // The dialog is shown with the main window as owner; the read-only XPS document
                // stays open for the viewer until this call returns.
                d.ShowDialog(System.Windows.Application.Current.MainWindow);

                xpsDocument.Close(); // xpsDoucment closed after doc.viewer.
            }
        }

        /// <summary>
        /// private method for committing a print-output page
        /// </summary>
        private static void PrintCommitPage(System.Windows.Documents.FixedDocument fd, System.Windows.Documents.FixedPage fp, System.Windows.Controls.Grid grid)
        {
            // The grid becomes the page's only child, the page is attached to a PageContent
            // through IAddChild, and appending it keeps pages in commit order.
            fp.Children.Add(grid);
            System.Windows.Documents.PageContent pageContent = new System.Windows.Documents.PageContent();
            ((System.Windows.Markup.IAddChild)pageContent).AddChild(fp);
            fd.Pages.Add(pageContent);
        }

    }

}
