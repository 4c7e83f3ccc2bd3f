/*
 * Check-list selection with its own storage label, stored properties and summary text, plus a load
 * hook that snaps the respite date back to one of two exact end-of-range values.
 */
using System;
using System.Text;
using BureauServer.BusinessObjects;
using Util;
using Util.DataTypeExtension;

namespace BureauServer.Selections
{
    public class RespiteSelection : CheckListSelection
    {
        public override string GetStorageLabel()
        {
            return "SelectionRespite";
        }

        public void Store(ProgramUserAppSettings pus)
        {
            ResetStorage();

            StoreValue("UseSelection");
            StoreValue("ProgramUser");
            StoreValue("ProgramUserRole");
            StoreValue("CustomerType");
            StoreValue("IncomeTaxRespite");
            StoreValue("RespiteDate");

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
                AddSelection(result, RespiteDateText());

                return result.ToString();
            }
        }

        /// <summary>
        /// DateTime.MaxValue is the last representable moment, and StandardDate is exactly one day
        /// earlier. A loaded RespiteDate on MaxValue's day or the day before, at any time of day,
        /// is replaced by the exact value, so it again equals MaxValue or StandardDate. Other dates
        /// stay unchanged.
        /// </summary>
        public override void AdjustValuesAfterLoad()
        {
            DateTime StandardDate = DateTime.MaxValue;
            StandardDate = StandardDate.AddDays(-1);

            if (this.RespiteDate.Year == 9999 && this.RespiteDate.Month == 12 && this.RespiteDate.Day == 31)
            {
                this.RespiteDate = DateTime.MaxValue;
            }
            else if (this.RespiteDate.Year == 9999 && this.RespiteDate.Month == 12 && this.RespiteDate.Day == 30)
            {
                this.RespiteDate = StandardDate;
            }
        }
    }
}
