/*
 * Holds task-notice filter criteria as properties that raise change notifications: a staff member,
 * that member's role, a customer type and a mission. It turns them into a summary text. Numeric
 * codes map to Swedish labels, and zero or unknown codes produce no text. Store saves these four
 * criteria plus UseSelection under "SelectionTaskNotice". ResetSelection clears them while
 * LockSelectionUpdate is held.
 */
using System;
using Util;
using BureauServer.BusinessObjects;

namespace BureauServer.Selections
{
    public class TaskNoticeSelection : SelectionBase
    {
        public TaskNoticeSelection()
        { }

        private short _customerType;
        public short CustomerType
        {
            get { return _customerType; }
            set
            {
                _customerType = value;
                OnPropertyChanged("CustomerType");
            }
        }

        /// <summary>
        /// Zero means no filter. Other values are cast to Customer.CustomerTypeEnum, and a value
        /// with no case below also returns empty.
        /// </summary>
        private string CustomerTypeText()
        {
            if (CustomerType == 0)
                return string.Empty;

            var ct = (Customer.CustomerTypeEnum)CustomerType;
            var name = "Typ:\u00A0";
            switch (ct)
            {
                case Customer.CustomerTypeEnum.AB: return name + "Aktiebolag/Ek.\u00A0för.";
                case Customer.CustomerTypeEnum.Stiftelse: return name + "Ideella\u00A0föreningar/Stiftelser";
                case Customer.CustomerTypeEnum.HB: return name + "Handels-/Kommanditbolag";
                case Customer.CustomerTypeEnum.EnskildFirma: return name + "Enskilda\u00A0firmor";
                case Customer.CustomerTypeEnum.Privatperson: return name + "Privatpersoner";
                case Customer.CustomerTypeEnum.Foretag: return name + "Företag";
            }

            return string.Empty;
        }

        public override string GetStorageLabel()
        {
            return "SelectionTaskNotice";
        }

        public void Store(ProgramUserAppSettings pus)
        {
            ResetStorage();

            StoreValue("UseSelection");
            StoreValue("ProgramUser");
            StoreValue("ProgramUserRole");
            StoreValue("MissionCode");
            StoreValue("CustomerType");

            base.SaveSelection(pus);
        }

        private Guid? _programUser;
        public Guid? ProgramUser
        {
            get { return _programUser; }
            set
            {
                _programUser = value;
                OnPropertyChanged("ProgramUser");
            }
        }

        public bool ProgramUserIsSelected()
        {
            return ProgramUser.HasValue;
        }
        /// <summary>
        /// Looks up the chosen user through ServerBLL.ServerObject.ProgramUsers and returns the
        /// display name. No selection or an unknown id gives empty. The text starts with a space,
        /// unlike the other parts.
        /// </summary>
        private string ProgramUserText()
        {
            if (!ProgramUser.HasValue)
                return string.Empty;

            // The returned handle ties this start to the Stop call right after the lookup, so only
            // the lookup is timed.
            int performanceTest = Util.Diagnostics.Trace.PerformanceTestStart("TaskNoticeSelection ProgramUserText");

            ProgramUser user = ServerBLL.ServerObject.ProgramUsers.Get(ProgramUser.Value);

            Util.Diagnostics.Trace.PerformanceTestStop(performanceTest);
            if (user == null)
                return string.Empty;

            return " Medarbetare:\u00A0" + user.DisplayName;
        }

        private short _programUserRole;
        public short ProgramUserRole
        {
            get { return _programUserRole; }
            set
            {
                _programUserRole = value;
                OnPropertyChanged("ProgramUserRole");
            }
        }
        /// <summary>
        /// A role counts only when a user is chosen; without ProgramUser it is dropped even if set.
        /// Only codes 300, 2 and 310 have labels, and any other code returns empty.
        /// </summary>
        private string ProgramUserRoleText()
        {
            if (!ProgramUser.HasValue || ProgramUserRole == 0)
                return string.Empty;

            short roleCode = ProgramUserRole;
            string roleName = "Roll:\u00A0";

            switch (roleCode)
            {
                case 300: return roleName + "Uppdragsansvarig";
                case 2: return roleName + "Kundansvarig";
                case 310: return roleName + "Deltar";
            }

            return string.Empty;
        }

        private short _missionCode;
        public short MissionCode
        {
            get { return _missionCode; }
            set
            {
                _missionCode = value;
                OnPropertyChanged("MissionCode");
            }
        }

        /// <summary>
        /// Zero means no filter. The code is cast to MissionEnum, each listed member maps to a
        /// label, and any other value returns empty.
        /// </summary>
        private string MissionText()
        {
            if (MissionCode == 0)
                return string.Empty;

            MissionEnum mission = (MissionEnum)MissionCode;
            string missionName = "Uppdrag:\u00A0";

            switch (mission)
            {
                case MissionEnum.Accounting: return missionName + "Redovisning";
                case MissionEnum.Salaries: return missionName + "Lönehantering";
                case MissionEnum.VATAndEmploymentTaxes: return missionName + "Skattedeklaration";
                case MissionEnum.AnnualAccounting: return missionName + "Bokslut";
                case MissionEnum.CorpGroupAccounting: return missionName + "Koncern";
                case MissionEnum.Auditing: return missionName + "Revision";
                case MissionEnum.IncomeTaxes: return missionName + "Deklaration";
                case MissionEnum.StatementOfIncome: return missionName + "Kontrolluppgift\u00A0löner";
                case MissionEnum.ContractInsurance: return missionName + "Avtalsförsäkringar";
                case MissionEnum.StatementOfRevenue: return missionName + "Kontrolluppgift\u00A0utdelning";
                case MissionEnum.StatementOfInterest: return missionName + "Kontrolluppgift\u00A0ränta";
                case MissionEnum.DividendLimitSmallCompany: return missionName + "Utdelningsutrymme\u00A0fåmansbolag";
                case MissionEnum.Reko: return missionName + "Reko/Rex";
            }

            return string.Empty;
        }

        /// <summary>
        /// Turns the selection off and zeroes each criterion under the lock. The caller's lock
        /// state is restored in finally, so an outer lock survives.
        /// </summary>
        public override void ResetSelection()
        {
            bool lockUpdate = base.LockSelectionUpdate;
            try
            {
                base.LockSelectionUpdate = true;
                base.UseSelection = false;
                ProgramUserRole = 0;
                ProgramUser = null;
                CustomerType = 0;
                MissionCode = 0;
            }
            finally
            {
                base.LockSelectionUpdate = lockUpdate;
            }
        }

        /// <summary>
        /// The parts follow the order user, role, customer type, mission, which differs from the
        /// order used in Store.
        /// </summary>
        public string SelectionText
        {
            get
            {
                var sb = new System.Text.StringBuilder();
                AddSelection(sb, ProgramUserText());
                AddSelection(sb, ProgramUserRoleText());
                AddSelection(sb, CustomerTypeText());
                AddSelection(sb, MissionText());
                return sb.ToString();
            }
        }
    }
}
