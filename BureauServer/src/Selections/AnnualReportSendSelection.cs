/*
 * Keeps and describes a check-list filter for sending annual reports. Store registers seven
 * property names and writes them to the given user settings under "SelectionAnnualReportSend".
 * SelectionText joins the inherited per-criterion texts into one summary.
 */
using System.Text;
using BureauServer.BusinessObjects;

namespace BureauServer.Selections
{
    public class AnnualReportSendSelection : CheckListSelection
    {
        public override string GetStorageLabel()
        {
            return "SelectionAnnualReportSend";
        }

        public void Store(ProgramUserAppSettings pus)
        {
            // Storage is reset before the names are registered, so each call starts from an empty
            // list.
            ResetStorage();

            StoreValue("UseSelection");
            StoreValue("ProgramUser");
            StoreValue("ProgramUserRole");
            StoreValue("CustomerType");
            StoreValue("AccountingDate");
            StoreValue("SubmitAnnualReport");
            StoreValue("AnnualReportReadyForExport");

            SaveSelection(pus);
        }

        public override string SelectionText
        {
            get
            {
                var sb = new StringBuilder();
                // Texts are appended in this fixed order, so the summary always lists the criteria
                // in this order.
                AddSelection(sb, ProgramUserText());
                AddSelection(sb, ProgramUserRoleText());
                AddSelection(sb, CustomerTypeText());
                AddSelection(sb, AccountingDateText());
                AddSelection(sb, SubmitAnnualReportText());
                AddSelection(sb, AnnualReportReadyForExportText());
                return sb.ToString();
            }
        }
    }
}
