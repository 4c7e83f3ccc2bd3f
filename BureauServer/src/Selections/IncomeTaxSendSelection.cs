/*
 * Gives this check-list selection its own storage label, chooses which inherited properties Store
 * saves, and builds SelectionText from inherited part texts: employee, role, customer type,
 * respite, submission choice and date, and export readiness.
 */
using System.Text;
using BureauServer.BusinessObjects;

namespace BureauServer.Selections
{
    public class IncomeTaxSendSelection : CheckListSelection
    {

        public override string GetStorageLabel()
        {
            return "SelectionIncomeTaxSend";
        }

        /// <summary>
        /// Follows the same pattern as the other Store methods: reset, record the listed
        /// properties, then save to the given settings.
        /// </summary>
        public void Store(ProgramUserAppSettings pus)
        {
            ResetStorage();

            StoreValue("UseSelection");
            StoreValue("ProgramUser");
            StoreValue("ProgramUserRole");
            StoreValue("CustomerType");
            StoreValue("SubmitIncomeTaxes");
            StoreValue("IncomeTaxRespite");
            StoreValue("SubmitIncomeTaxesDate");
            StoreValue("ReadyForExport");

            SaveSelection(pus);
        }



        public override string SelectionText
        {
            get
            {
                var result = new StringBuilder();

                AddSelection(result, ProgramUserText());
                AddSelection(result, ProgramUserRoleText());
                AddSelection(result, CustomerTypeText());
                AddSelection(result, IncomeTaxRespiteText());
                AddSelection(result, SubmitIncomeTaxesText());
                AddSelection(result, SubmitIncomeTaxesDateText());
                AddSelection(result, ReadyForExportText());

                return result.ToString();
            }
        }
    }
}
