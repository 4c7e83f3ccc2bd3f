/*
 * Holds the filters for both the note list and the to-do list, chosen by IsToDoList, and supplies
 * the summary text, the stored setting and the date bounds for each filter. Filters are short
 * codes and nullable ids, and their setters raise a change notification only when the value really
 * changes. Remind, ReadyLatest and Date also remember their previous value so the Restore methods
 * can put it back; -1 means there is no previous value. In to-do mode UseSelection is worked out
 * from the filters rather than stored. ResetSelection, Store and GetStorageLabel each take a
 * separate branch for to-do mode.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Transactions;
using BureauServer.BusinessObjects;
using static BureauServer.ServerBLL;
using Util;
using Util.DataClasses;
using Util.DataTypeExtension;

namespace BureauServer.Selections
{
    public class CustomerNotesSelection : SelectionBase
    {
        /// <summary>
        /// The choices of the note selection, as its short properties hold them. The type choices
        /// follow Note.TypeOfNoteEnum; 0 is every note.
        /// </summary>
        public static class eType
        {
            /// <summary>
            /// Each constant is its enum member cast to short, so it compares directly with Type.
            /// </summary>
            public const short All = (short)Note.TypeOfNoteEnum.All, WorkNote = (short)Note.TypeOfNoteEnum.Note, ManagementReport = (short)Note.TypeOfNoteEnum.Corr,
                RemindNote = (short)Note.TypeOfNoteEnum.SMS, ReadyNote = (short)Note.TypeOfNoteEnum.Email, ArchivedNote = (short)Note.TypeOfNoteEnum.Other;
        }

        /// <summary>
        /// Equals ReadyLatestEnum.None as a short, for comparison with Remind; eReadyLatest below
        /// holds the same value for ReadyLatest.
        /// </summary>
        public static class eRemind { public const short All = (short)ReadyLatestEnum.None; }

        public static class eReadyLatest { public const short All = (short)ReadyLatestEnum.None; }

        /// <summary>
        /// The NotReady and Ready statuses as shorts, matching the two cases StatusText labels.
        /// </summary>
        public static class eStatus { public const short Open = (short)Note.StatusEnum.NotReady, Completed = (short)Note.StatusEnum.Ready; }

        public static class eDate { public const short All = (short)DateSelectionEnum.None; }

        #region Properties

        /// <summary>
        /// Switches between to-do and note-list behaviour. UseSelection, ResetSelection, Store and
        /// GetStorageLabel all read it, so set it before calling ResetSelection if the to-do
        /// defaults are wanted.
        /// </summary>
        public bool IsToDoList { get; set; }

        /// <summary>
        /// The six dates below are read only when the matching choice (ReadyLatest, Remind or Date)
        /// is Other. Each Get method falls back to today when the date it needs is null.
        /// </summary>
        public DateTime? ReadyLatestStartDate { get; set; }

        public DateTime? ReadyLatestEndDate { get; set; }

        public DateTime? RemindStartDate { get; set; }

        public DateTime? RemindEndDate { get; set; }

        public DateTime? DateStartDate { get; set; }

        public DateTime? DateEndDate { get; set; }

        /// <summary>
        /// In to-do mode the setter ignores assignments. The getter then reports true whenever an
        /// employee is chosen or any filter differs from 0 or null, so an empty to-do selection
        /// counts as unused. Outside to-do mode both the getter and setter pass through to the base
        /// property.
        /// </summary>
        public override bool UseSelection
        {
            set
            {
                if (!IsToDoList)
                    base.UseSelection = value;
            }
            get
            {
                if (IsToDoList)
                {
                    if (ProgramUser != null)
                        return true;

                    if ((Customer == null) && (Type == 0) && (Remind == 0) && (Status == 0)
                        && (MissionCode == 0) && (ReadyLatest == 0) && (Date == 0))
                        return false;

                    return true;
                }
                return base.UseSelection;
            }
        }

        private Guid? _programUser;
        /// <summary>
        /// Medarbetare för att filtrera i notehanteringen
        /// </summary>
        public Guid? ProgramUser
        {
            set
            {
                // Nullable comparison treats two nulls as equal, so clearing an already empty
                // employee raises no notification.
                if (_programUser != value)
                {
                    _programUser = value;
                    OnPropertyChanged("ProgramUser");
                }
            }
            get { return _programUser; }
        }

        public string ProgramUserText()
        {
            return ProgramUserText(false);
        }

        /// <summary>
        /// With forMucHeader true, no employee gives "&lt;Alla&gt;", and the name is looked up even
        /// when ProgramUserIsActiveSelection is false. Otherwise the text is empty unless an
        /// employee is chosen and the selection is active. The name comes from ListOfProgramUsers,
        /// matching entries whose Id is a Guid equal to ProgramUser. A null list or no match gives
        /// an empty string.
        /// </summary>
        public string ProgramUserText(bool forMucHeader)
        {
            if ((ProgramUser == null) || ((!ProgramUserIsActiveSelection) && (!forMucHeader)))
            {
                if (forMucHeader)
                    return "<Alla>";

                return string.Empty;
            }

            if (ListOfProgramUsers == null)
                return string.Empty;

            var user = ListOfProgramUsers.Find(pu => (pu.Id is Guid) && ((Guid)pu.Id == ProgramUser));

            if (user == null)
                return string.Empty;

            return user.Text;
        }

        /// <summary>
        /// Sant om USERALLNOTES.
        /// </summary>
        public bool ProgramUserIsActiveSelection { get; set; }

        /// <summary>
        /// Stays null until a caller assigns it. While it is null, ProgramUserText returns an empty
        /// string for any chosen employee.
        /// </summary>
        public List<ComboBoxEntry> ListOfProgramUsers = null;

        private Guid? _customer;
        /// <summary>
        /// Kund för att filtrera i notehanteringen
        /// </summary>
        public Guid? Customer
        {
            set
            {
                if (_customer != value)
                {
                    _customer = value;
                    OnPropertyChanged("Customer");
                }
            }
            get { return _customer; }
        }

        /// <summary>
        /// Loads the chosen customer to get its display name. When the id matches no customer, it
        /// also clears Customer with the lock set. Building SelectionText can therefore change the
        /// selection and raise a Customer change.
        /// </summary>
        private string CustomerText()
        {
            if (Customer == null)
                return string.Empty;

            var customer = ServerObject.Customers.GetWithChildren((Guid)Customer);

            if (customer == null)
            {
                LockSelectionUpdate = true;
                Customer = null;
                LockSelectionUpdate = false;
                return string.Empty;
            }

            return " Kund: " + customer.DisplayName;
        }

        private short _type = 0;
        /// <summary>
        /// Notetyputvalet för att filtrera i notehanteringen
        /// </summary>
        public short Type
        {
            set
            {
                if (value != _type)
                {
                    _type = value;
                    OnPropertyChanged("Type");
                }
            }
            get { return _type; }
        }

        /// <summary>
        /// The label comes from Note.GetTypeOfNoteName for the code cast to TypeOfNoteEnum.
        /// </summary>
        private string TypeText()
        {
            if (Type == 0)
                return string.Empty;

            return "Typ: " +
                   BusinessObjects.Note.GetTypeOfNoteName((BusinessObjects.Note.TypeOfNoteEnum)Type);
        }

        private short _missionCode = 0;
        /// <summary>
        /// Uppdragskoden för att filtrera i notehanteringen
        /// </summary>
        public short MissionCode
        {
            set
            {
                if (_missionCode != value)
                {
                    _missionCode = value;
                    OnPropertyChanged("MissionCode");
                }
            }
            get { return _missionCode; }
        }

        /// <summary>
        /// Uses the same labels as the customer list's mission text but with plain spaces. Here 0,
        /// not MissionEnum.NotUsed, marks the unused filter; 0 and codes without a case give an
        /// empty string.
        /// </summary>
        private string MissionCodeText()
        {
            if (MissionCode == 0)
                return string.Empty;

            var mission = (BusinessObjects.MissionEnum)MissionCode;
            var result = "Uppdrag: ";

            switch (mission)
            {
                case BusinessObjects.MissionEnum.Accounting:
                    return result + "Redovisning";
                case BusinessObjects.MissionEnum.Salaries:
                    return result + "Lönehantering";
                case BusinessObjects.MissionEnum.VATAndEmploymentTaxes:
                    return result + "Skattedeklaration";
                case BusinessObjects.MissionEnum.AnnualAccounting:
                    return result + "Bokslut";
                case BusinessObjects.MissionEnum.CorpGroupAccounting:
                    return result + "Koncern";
                case BusinessObjects.MissionEnum.Auditing:
                    return result + "Revision";
                case BusinessObjects.MissionEnum.IncomeTaxes:
                    return result + "Deklaration";
                case BusinessObjects.MissionEnum.StatementOfIncome:
                    return result + "Kontrolluppgift löner";
                case BusinessObjects.MissionEnum.ContractInsurance:
                    return result + "Avtalsförsäkringar";
                case BusinessObjects.MissionEnum.StatementOfRevenue:
                    return result + "Kontrolluppgift utdelning";
                case BusinessObjects.MissionEnum.StatementOfInterest:
                    return result + "Kontrolluppgift ränta";
                case BusinessObjects.MissionEnum.DividendLimitSmallCompany:
                    return result + "Utdelningsutrymme fåmansbolag";
                case BusinessObjects.MissionEnum.Reko:
                    return result + "Reko/Rex";
                default:
                    return string.Empty;
            }
        }

        private short _status;
        /// <summary>
        /// Notestatusvalet för att filtrera i notehanteringen
        /// </summary>
        public short Status
        {
            set
            {
                if (_status != value)
                {
                    _status = value;
                    OnPropertyChanged("Status");
                }
            }
            get { return _status; }
        }

        /// <summary>
        /// Only the NotReady and Ready statuses have labels; 0 and other codes add nothing.
        /// </summary>
        private string StatusText()
        {
            if (Status == 0)
                return string.Empty;

            var status = (BusinessObjects.Note.StatusEnum)Status;
            var result = "Status: ";

            switch (status)
            {
                case BusinessObjects.Note.StatusEnum.NotReady:
                    return result + "Ej klarmarkerad";
                case BusinessObjects.Note.StatusEnum.Ready:
                    return result + "Klarmarkerad";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// -1 means no earlier Remind value is known, and RestoreRemindToPrev then does nothing.
        /// </summary>
        private short _prevRemind = -1;
        public short PrevRemind
        {
            get { return _prevRemind; }
        }

        private short _remind;
        /// <summary>
        /// Påminnelsevalet för att filtrera i notehanteringen
        /// </summary>
        public short Remind
        {
            set
            {
                if (_remind != value)
                {
                    // The old value is saved only on a real change, so setting the same value
                    // twice does not overwrite PrevRemind with the current value.
                    _prevRemind = _remind;
                    _remind = value;
                    OnPropertyChanged("Remind");
                }
            }
            get { return _remind; }
        }

        /// <summary>
        /// For Other, the text is the stored date range, or empty when either bound is missing. Any
        /// other nonzero code takes its name from Note.GetReadyLatestName.
        /// </summary>
        private string RemindText()
        {
            if (Remind == 0)
                return string.Empty;

            var result = "Påminn: ";

            if (Remind == (short)ReadyLatestEnum.Other)
            {
                if (RemindStartDate == null || RemindEndDate == null)
                    return "";

                return result + ((DateTime)RemindStartDate).ToStringXShortNoSep() + " - " + ((DateTime)RemindEndDate).ToStringXShortNoSep();
            }

            return result + BusinessObjects.Note.GetReadyLatestName((BusinessObjects.ReadyLatestEnum)Remind);
        }

        /// <summary>
        /// Start of the ready-by range. For Other it is the chosen start date, or today when unset.
        /// For preset choices it is the fixed first day of 1900 from GetMinDate, so presets reach
        /// back without a practical lower bound.
        /// </summary>
        public DateTime GetReadyStartDate()
        {
            if (ReadyLatest == (short)ReadyLatestEnum.Other)
            {
                if (ReadyLatestStartDate == null)
                    return DateTime.Today;

                return (DateTime)ReadyLatestStartDate;
            }

            return GetMinDate();
        }

        /// <summary>
        /// For a preset choice the start lies in the past: GetDate subtracts 7, 14 or 31 days from
        /// today. With Date at None, GetDate returns DateTime.MaxValue.
        /// </summary>
        public DateTime GetDateStartDate()
        {
            if (Date == (short)DateSelectionEnum.Other)
            {
                if (DateStartDate == null)
                    return DateTime.Today;

                return (DateTime)DateStartDate;
            }

            return GetDate((DateSelectionEnum)Date);
        }

        /// <summary>
        /// For presets the end is DateTime.Now, which keeps the time of day. For Other it is the
        /// stored date, or today at midnight when unset.
        /// </summary>
        public DateTime GetDateEndDate()
        {
            if (Date == (short)DateSelectionEnum.Other)
            {
                if (DateEndDate == null)
                    return DateTime.Today;

                return (DateTime)DateEndDate;
            }

            return DateTime.Now;
        }

        private DateTime GetMinDate()
        {
            return new DateTime(1900, 1, 1);
        }

        /// <summary>
        /// For presets the end lies ahead: GetDate adds 7, 14 or 31 days to today, and None gives
        /// DateTime.MaxValue.
        /// </summary>
        public DateTime GetReadyEndDate()
        {
            if (ReadyLatest == (short)ReadyLatestEnum.Other)
            {
                if (ReadyLatestEndDate == null)
                    return DateTime.Today;

                return (DateTime)ReadyLatestEndDate;
            }

            return GetDate((ReadyLatestEnum)ReadyLatest);
        }

        /// <summary>
        /// Mirrors GetReadyStartDate for the reminder choice.
        /// </summary>
        public DateTime GetRemindStartDate()
        {
            if (Remind == (short)ReadyLatestEnum.Other)
            {
                if (RemindStartDate == null)
                    return DateTime.Today;

                return (DateTime)RemindStartDate;
            }

            return GetMinDate();
        }

        /// <summary>
        /// Mirrors GetReadyEndDate for the reminder choice, using the same ReadyLatestEnum periods.
        /// </summary>
        public DateTime GetRemindEndDate()
        {
            if (Remind == (short)ReadyLatestEnum.Other)
            {
                if (RemindEndDate == null)
                    return DateTime.Today;

                return (DateTime)RemindEndDate;
            }

            return GetDate((ReadyLatestEnum)Remind);
        }

        /// <summary>
        /// Counts back from today, so LastMonth gives today minus 31 days rather than one calendar
        /// month back. None returns DateTime.MaxValue at once. A value without a case leaves days
        /// at 0 and gives today.
        /// </summary>
        private DateTime GetDate(DateSelectionEnum period)
        {
            var date = DateTime.Today;
            var days = 0;

            switch (period)
            {
                case DateSelectionEnum.None:
                    date = DateTime.MaxValue;
                    return date;
                case DateSelectionEnum.LastWeek:
                    days = 7;
                    break;
                case DateSelectionEnum.Last2Week:
                    days = 14;
                    break;
                case DateSelectionEnum.LastMonth:
                    days = 31;
                    break;
                case DateSelectionEnum.Other: // Datumintervall
                    days = 31;
                    break;
            }

            date = date.AddDays(-days);

            return date;
        }

        /// <summary>
        /// Counts forward from today: OneWeek gives today plus 7 days. None returns before AddDays
        /// is reached, because adding days to DateTime.MaxValue would throw. A value without a case
        /// gives today.
        /// </summary>
        private DateTime GetDate(ReadyLatestEnum period)
        {
            var date = DateTime.Today;
            var days = 0;

            switch (period)
            {
                case ReadyLatestEnum.None:
                    date = DateTime.MaxValue;
                    return date;
                case ReadyLatestEnum.OneWeek:
                    days = 7;
                    break;
                case ReadyLatestEnum.TwoWeek:
                    days = 14;
                    break;
                case ReadyLatestEnum.OneMonth:
                    days = 31;
                    break;
                case ReadyLatestEnum.Other: // Datumintervall
                    days = 31;
                    break;
            }

            date = date.AddDays(days);

            return date;
        }

        /// <summary>
        /// Follows the same -1 rule as _prevRemind, here for ReadyLatest.
        /// </summary>
        private short _prevReadyLatest = -1;
        public short PrevReadyLatest
        {
            get { return _prevReadyLatest; }
        }

        private short _readyLatest = 0;
        /// <summary>
        /// Klarmarkerad senast valet för att filtrera i notehanteringen
        /// </summary>
        public short ReadyLatest
        {
            set
            {
                if (_readyLatest != value)
                {
                    _prevReadyLatest = _readyLatest;
                    _readyLatest = value;
                    OnPropertyChanged("ReadyLatest");
                }
            }
            get { return _readyLatest; }
        }

        /// <summary>
        /// Same shape as RemindText, but reads the ready-by dates.
        /// </summary>
        private string ReadyLatestText()
        {
            if (ReadyLatest == 0)
                return string.Empty;

            var result = "Klar senast: ";

            if (ReadyLatest == (short)ReadyLatestEnum.Other)
            {
                if (ReadyLatestStartDate == null || ReadyLatestEndDate == null)
                    return "";

                return result + ((DateTime)ReadyLatestStartDate).ToStringXShortNoSep() + " - " + ((DateTime)ReadyLatestEndDate).ToStringXShortNoSep();
            }

            return result + BusinessObjects.Note.GetReadyLatestName((BusinessObjects.ReadyLatestEnum)ReadyLatest);
        }

        private short _prevDate = -1;
        public short PrevDate
        {
            get { return _prevDate; }
        }

        private short _date = 0;
        /// <summary>
        /// Datumvalet för att filtrera i notehanteringen
        /// </summary>
        public short Date
        {
            set
            {
                if (_date != value)
                {
                    _prevDate = _date;
                    _date = value;
                    OnPropertyChanged("Date");
                }
            }
            get { return _date; }
        }

        /// <summary>
        /// Same shape as RemindText, except that preset names come from Note.GetDateSelectionName.
        /// </summary>
        private string DateText()
        {
            if (Date == 0)
                return string.Empty;

            var result = "Datum: ";

            if (Date == (short)DateSelectionEnum.Other)
            {
                if (DateStartDate == null || DateEndDate == null)
                    return "";

                return result + ((DateTime)DateStartDate).ToStringXShortNoSep() + " - " + ((DateTime)DateEndDate).ToStringXShortNoSep();
            }

            return result + BusinessObjects.Note.GetDateSelectionName((BusinessObjects.DateSelectionEnum)Date);
        }

        #endregion

        #region Methods

        public CustomerNotesSelection()
            : base()
        {
            // Set before ResetSelection because the reset reads it. IsToDoList still has its
            // default false here, so this reset takes the note-list branch.
            ProgramUserIsActiveSelection = true;
            ResetSelection();
        }

        public override void ResetSelection()
        {
            var lockUpdate = LockSelectionUpdate;
            try
            {
                LockSelectionUpdate = true; //Stop ResetSelection() in Resolve().

                if (IsToDoList)
                {
                    // In to-do mode the employee defaults to the session's own user, but only
                    // while the employee filter is active.
                    if (ProgramUserIsActiveSelection)
                        ProgramUser = ServerObject.SessionData.ProgramUser.ProgramUserId;

                    Status = (short)BusinessObjects.Note.StatusEnum.NotReady;
                }
                else
                {
                    // In to-do mode the UseSelection setter would ignore this, which is why it is
                    // set only in this branch.
                    UseSelection = false;
                    ProgramUser = null;
                    Status = 0;
                }

                Type = 0;
                Customer = null;
                MissionCode = 0;
                ReadyLatest = 0;
                Remind = 0;
                Date = 0;
                // These come after the assignments above because the Remind, ReadyLatest and Date
                // setters record the replaced value as previous. Resetting the markers last leaves
                // nothing to restore after a reset.
                _prevReadyLatest = -1;
                _prevRemind = -1;
                _prevDate = -1;
            }
            finally
            {
                LockSelectionUpdate = lockUpdate;
            }
        }

        #endregion

        #region TextGeneration

        /// <summary>
        /// Parts appear in a fixed order: employee, customer, type, reminder, status, mission,
        /// ready-by, date. ProgramUserText is called without the header flag.
        /// </summary>
        public string SelectionText
        {
            get
            {
                var result = new StringBuilder();

                AddSelection(result, ProgramUserText());
                AddSelection(result, CustomerText());
                AddSelection(result, TypeText());
                AddSelection(result, RemindText());
                AddSelection(result, StatusText());
                AddSelection(result, MissionCodeText());
                AddSelection(result, ReadyLatestText());
                AddSelection(result, DateText());

                return result.ToString();
            }
        }

        /// <summary>
        /// Writes the backing field directly so PrevRemind is not overwritten, then raises the
        /// change itself. After the first call PrevRemind equals the current value, so a second
        /// call changes nothing.
        /// </summary>
        public void RestoreRemindToPrev()
        {
            if (PrevRemind == -1)
                return;

            _remind = PrevRemind;

            OnPropertyChanged("Remind");
        }

        /// <summary>
        /// Works like RestoreRemindToPrev, for ReadyLatest.
        /// </summary>
        public void RestoreReadyLatestToPrev()
        {
            if (PrevReadyLatest == -1)
                return;

            _readyLatest = PrevReadyLatest;

            OnPropertyChanged("ReadyLatest");
        }

        /// <summary>
        /// Works like RestoreRemindToPrev, for Date.
        /// </summary>
        public void RestoreDateToPrev()
        {
            if (PrevDate == -1)
                return;

            _date = PrevDate;

            OnPropertyChanged("Date");
        }


        #endregion

        /// <summary>
        /// Gives the to-do list and the note list separate storage labels.
        /// </summary>
        public override string GetStorageLabel()
        {
            if (IsToDoList)
                return "SelectionToDoList";

            return "SelectionCustomerNotes";
        }

        public void Store(ProgramUserAppSettings pus)
        {
            ResetStorage();

            StoreValue("UseSelection");
            StoreValue("ProgramUser");
            // Customer is stored only in to-do mode and Type only in note-list mode.
            if (IsToDoList)
                StoreValue("Customer");
            else
                StoreValue("Type");
            StoreValue("Status");
            StoreValue("MissionCode");
            StoreValue("ReadyLatest");
            // The start and end dates are stored only when their choice is Other, the one case in
            // which the Get methods and the texts read them.
            if (ReadyLatest == (short)ReadyLatestEnum.Other)
            {
                StoreValue("ReadyLatestStartDate");
                StoreValue("ReadyLatestEndDate");
            }
            StoreValue("Remind");
            if (Remind == (short)ReadyLatestEnum.Other)
            {
                StoreValue("RemindStartDate");
                StoreValue("RemindEndDate");
            }
            StoreValue("Date");
            if (Date == (short)DateSelectionEnum.Other)
            {
                StoreValue("DateStartDate");
                StoreValue("DateEndDate");
            }

            SaveSelection(pus);
        }
    }
}
