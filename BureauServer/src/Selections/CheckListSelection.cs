/*
 * Holds the filter criteria for a checklist view and turns them into a readable summary and a
 * stored selection string. Each criterion is kept in a backing field, and its property setter
 * raises a change notification with the property's name. A protected text method per criterion
 * returns an empty string when that criterion is off, and SelectionText joins these in a fixed
 * order. ResetSelection and the UserFieldDefinitionId setter change several criteria while
 * LockSelectionUpdate is held, and always restore its old value. Store writes the chosen criteria
 * as named values and saves the resulting string to the user's settings only when it differs from
 * the previous one.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Text;


using Util;
using Util.Diagnostics;


using Customer = BureauServer.BusinessObjects.Customer;
using Note = BureauServer.BusinessObjects.Note;
using ProgramUserAppSettings = BureauServer.BusinessObjects.ProgramUserAppSettings;
using Util.DataTypeExtension;


namespace BureauServer.Selections
{
    /// <summary>
    /// A value meaning "no filter" differs by criterion. It is 0 for most short criteria, -1 for
    /// TypeDelivery, a NotUsed member for the Note status and mission criteria, and null for the
    /// Guid? and DateTime? ones.
    /// </summary>
    public class CheckListSelection : SelectionBase
    {
        /// <summary>
        /// All (0) is the unfiltered value, and IncomeTaxRespiteText checks it as the literal 0.
        /// Every other member is translated to a Customer.RespiteTypeEnum name by
        /// IncomeTaxRespiteName.
        /// </summary>
        public enum IncomeTaxRespiteEnum : short
        {
            All = 0,
            ManualSignature = 440,
            ElectronicSignature = 430,
            Byra = 420,
            Individual = 410,
            No = 400
        }

        /// <summary>
        /// ResetSelection later sets UseSelection to the negation of ProgramUserIsActiveSelection.
        /// With these defaults, UseSelection therefore stays false after a reset.
        /// </summary>
        public CheckListSelection()
        {
            this.UseSelection = false;
            this.ProgramUserIsActiveSelection = true;
        }

        // dynamic userfield definition
        public BureauServer.BusinessObjects.UserFieldDefinition UserFieldDefinition { get; set; }

        /// <summary>
        /// Empty Guid means no user field is chosen. UserFieldText and GetUserFieldDefinition both
        /// treat it as "nothing to filter".
        /// </summary>
        Guid userFieldDefinitionId = Guid.Empty;
        public Guid UserFieldDefinitionId
        {
            get
            {
                return this.userFieldDefinitionId;
            }
            set
            {
                // The id is stored first because GetUserFieldDefinition reads it through the
                // property.
                this.userFieldDefinitionId = value;

                // The old lock state is saved rather than set back to false, so this setter also
                // works inside ResetSelection, which already holds the lock.
                bool oldLockSelectionUpdate = this.LockSelectionUpdate;
                this.LockSelectionUpdate = true;

                try
                {
                    // Resolves to null when the id is empty or not found among the session's
                    // definitions. IsUserFieldValueControlVisible then falls back to the
                    // NotSelected control.
                    this.UserFieldDefinition = this.GetUserFieldDefinition();

                    // Changing the field discards any value entered for the previous field.
                    // "<Alla>" is the sentinel that UserFieldText treats as "no text filter" for
                    // Text fields.
                    this.UserFieldTextValue = "<Alla>";
                    this.UserFieldValueFrom = string.Empty;
                    this.UserFieldValueTo = string.Empty;
                }
                finally
                {
                    // Restored in finally, so a failing lookup cannot leave updates locked.
                    this.LockSelectionUpdate = oldLockSelectionUpdate;
                }

                // Raised only after the lock is back to its old state.
                this.OnPropertyChanged("UserFieldDefinitionId");
            }
        }

        /// <summary>
        /// Produces the user-field part of the summary, or empty when the field or its value means
        /// no filter. Text type: "&lt;Alla&gt;" gives empty, otherwise the value is quoted with a
        /// trailing asterisk when non-empty. For example, field "Ort" with value "Sto" gives the
        /// label, "Ort" and 'Sto*', joined by non-breaking spaces. Alternative type: the value is
        /// always quoted. Date, Amount and Number types: the quoted range "from - to" when at least
        /// one bound is set, so from "10" and to "" gives '10 - '. Any other type returns just the
        /// label and name.
        /// </summary>
        protected string UserFieldText()
        {
            if (this.UserFieldDefinitionId.Equals(Guid.Empty) || this.UserFieldDefinition == null)
                return string.Empty;

            // The spaces are U+00A0 non-breaking spaces, so the label and field name stay on one
            // line.
            string retStr = "Egna uppgifter:\u00A0" + this.UserFieldDefinition.Name + "\u00A0";

            switch (this.UserFieldDefinition.Type)
            {
                case BusinessObjects.UserFieldDefinition.DataTypeEnum.Text:
                    if (this.UserFieldTextValue.StrEq("<Alla>"))
                        return string.Empty;

                    // An empty text value still produces the quotes but no asterisk, giving ''.
                    retStr += "'" + this.UserFieldTextValue;
                    if (!this.UserFieldTextValue.IsEmpty()) 
                        retStr += "*";
                    retStr += "'";

                    break;
                case BusinessObjects.UserFieldDefinition.DataTypeEnum.Alternative:
                    retStr += "'" + this.UserFieldTextValue + "'";
                    break;

                case BusinessObjects.UserFieldDefinition.DataTypeEnum.Date:
                case BusinessObjects.UserFieldDefinition.DataTypeEnum.Amount:
                case BusinessObjects.UserFieldDefinition.DataTypeEnum.Number:


                    // Both bounds empty means no range filter, so the whole part is dropped.
                    if (!this.UserFieldValueFrom.IsEmpty() || !this.UserFieldValueTo.IsEmpty())
                        retStr += "'" + this.UserFieldValueFrom + "\u00A0-\u00A0" + this.UserFieldValueTo + "'";
                    else
                        return string.Empty;
                    break;
            }
            return retStr;
        }

        /// <summary>
        /// Linear search of the session's customer user field definitions; the first definition
        /// with a matching id wins. Returns null for an empty id or when nothing matches.
        /// </summary>
        protected BusinessObjects.UserFieldDefinition GetUserFieldDefinition()
        {
            if (this.UserFieldDefinitionId.Equals(Guid.Empty))
                return null;

            foreach (BusinessObjects.UserFieldDefinition userFieldDef in ServerBLL.ServerObject.SessionData.CustomerUserFieldDefinitionHandler.UserFieldDefinitions)
            {
                if (userFieldDef.UserFieldDefinitionId.Equals(this.UserFieldDefinitionId))
                    return userFieldDef;
            }
            return null;
        }

        /// <summary>
        /// With a resolved definition, only the value control for its data type is visible. With no
        /// definition, only the control for NotSelected is.
        /// </summary>
        public bool IsUserFieldValueControlVisible(BusinessObjects.UserFieldDefinition.DataTypeEnum type)
        {
            if (this.UserFieldDefinition != null)
                return this.UserFieldDefinition.Type == type;

            return type == BusinessObjects.UserFieldDefinition.DataTypeEnum.NotSelected;
        }

        /// <summary>
        /// Holds the value for Text and Alternative fields. After a field change it is reset to the
        /// "&lt;Alla&gt;" sentinel.
        /// </summary>
        string userFieldTextValue;
        public string UserFieldTextValue
        {
            get
            {
                return this.userFieldTextValue;
            }
            set
            {
                this.userFieldTextValue = value;
                this.OnPropertyChanged("UserFieldTextValue");
            }
        }


        /// <summary>
        /// Range bounds are kept as entered strings whatever the field type. UserFieldText only
        /// tests them for emptiness and shows them as they are.
        /// </summary>
        string userFieldValueFrom;
        public string UserFieldValueFrom
        {
            get
            {
                return this.userFieldValueFrom;
            }
            set
            {
                this.userFieldValueFrom = value;
                this.OnPropertyChanged("UserFieldValueFrom");
            }
        }

        string userFieldValueTo;
        public string UserFieldValueTo
        {
            get
            {
                return this.userFieldValueTo;
            }
            set
            {
                this.userFieldValueTo = value;
                this.OnPropertyChanged("UserFieldValueTo");
            }
        }

        /// <summary>
        /// Set to true if used by CheckListIncomeTaxesPage.
        /// If set to false selection will always be off.
        /// </summary>
        public bool ProgramUserIsActiveSelection { get; set; }

        /// <summary>
        /// All = 0 equals the default of the short backing field, so a new instance has no submit
        /// filter.
        /// </summary>
        public enum SubmitIncomeTaxesEnum : short
        {
            All = 0,
            SRUFile = 620,
            Paper = 610
        }




        /// <summary>
        /// Unlike the other enums, All is -1 here and 0 means Not_Selected. _typeDelivery starts at
        /// -1, so the default is All.
        /// </summary>
        public enum DeliveryTypesEnum : short
        {
            All = -1,
            SKD_Paper_Customer = 700,
            SKD_Paper_Byra = 730,
            eSKD_Customer = 710,
            eSKD_Byra = 720,
            Not_Selected = 0
        }


        /// <summary>
        /// Values outside the enum fall to default and give an empty name.
        /// </summary>
        public static string GetDeliveryTypesName(DeliveryTypesEnum comboDeliveryTypesEntry)
        {
            switch (comboDeliveryTypesEntry)
            {
                case DeliveryTypesEnum.All :
                    return "<Alla>";
                case DeliveryTypesEnum.SKD_Paper_Customer :
                    return "SKD Papper Kund";
                case DeliveryTypesEnum.SKD_Paper_Byra :
                    return "SKD papper Byrå";
                case DeliveryTypesEnum.eSKD_Byra :
                    return "eSKD Byrå";
                case DeliveryTypesEnum.eSKD_Customer :
                    return "eSKD Kund";
                case DeliveryTypesEnum.Not_Selected :
                    return "<Ej valt>";
                default :
                    return string.Empty;
            }
        }


        /// <summary>
        /// Filled from outside and may be null. ColumnText then shows nothing even when a column is
        /// selected.
        /// </summary>
        public List<BusinessObjects.CheckListColumn> CheckListColumns;



        #region [ ReadyLatest + Respite ]
        /// <summary>
        /// Used only when ReadyLatest is ReadyLatestEnum.Other. Store saves them only in that case.
        /// </summary>
        public DateTime? ReadyLatestStartDate { get; set; }
        public DateTime? ReadyLatestEndDate { get; set; }

        /// <summary>
        /// -1 marks "no previous value". RestoreReadyLatestToPrev does nothing while it holds -1.
        /// </summary>
        short prevReadyLatest = -1;
        public short PrevReadyLatest
        {
            get
            {
                return this.prevReadyLatest;
            }
        }
        short readyLatest;
        public short ReadyLatest
        {
            get
            {
                return this.readyLatest;
            }
            set
            {
                // Every set overwrites the previous value, even with an equal value. Setting the
                // same value twice leaves previous and current equal.
                this.prevReadyLatest = this.readyLatest;
                this.readyLatest = value;
                this.OnPropertyChanged("ReadyLatest");
            }
        }
        /// <summary>
        /// None gives empty. Other needs both custom dates, otherwise empty, and shows them as a
        /// range. Any other value is named through Note.GetReadyLatestName.
        /// </summary>
        protected string ReadyLatestText()
        {
            if (this.ReadyLatest == (short)BusinessObjects.ReadyLatestEnum.None)
                return string.Empty;


            string ret = "Klar senast: ";
            if (this.ReadyLatest == (short)BusinessObjects.ReadyLatestEnum.Other)
            {
                if (this.ReadyLatestStartDate == null || ReadyLatestEndDate == null)
                    return string.Empty;
                else
                    return ret + this.ReadyLatestStartDate.ToStringXShortNoSep() + " - " + this.ReadyLatestEndDate.ToStringXShortNoSep();
            }
            else
            {
                string sText = BusinessObjects.Note.GetReadyLatestName((BusinessObjects.ReadyLatestEnum)this.ReadyLatest);
                return ret + sText;
            }


        }

        /// <summary>
        /// Outside Other, the range has no real lower bound: it starts at 1900-01-01. For Other, a
        /// missing start date falls back to today.
        /// </summary>
        public DateTime GetReadyStartDate()
        {
            if (this.ReadyLatest != (short)BusinessObjects.ReadyLatestEnum.Other)
                return this.GetMinDate();
            else
                return (this.ReadyLatestStartDate == null ? DateTime.Today : (DateTime)this.ReadyLatestStartDate);
        }
        private DateTime GetMinDate()
        {
            return new DateTime(1900, 1, 1);
        }

        /// <summary>
        /// Outside Other, the end date comes from GetDate relative to today. For Other, a missing
        /// end date falls back to today.
        /// </summary>
        public DateTime GetReadyEndDate()
        {
            if (this.ReadyLatest != (short)BusinessObjects.ReadyLatestEnum.Other)
                return GetDate((BusinessObjects.ReadyLatestEnum)this.ReadyLatest);
            else
                return (this.ReadyLatestEndDate == null ? DateTime.Today : (DateTime)this.ReadyLatestEndDate);
        }

        /// <summary>
        /// Adds a fixed number of days to today: OneWeek 7, TwoWeek 14, OneMonth 31. Today plus
        /// OneWeek is therefore seven days ahead. None returns DateTime.MaxValue, so the range has
        /// no upper bound. A value with no case leaves days at 0 and returns today.
        /// </summary>
        private DateTime GetDate(BusinessObjects.ReadyLatestEnum period)
        {
            DateTime retDate = DateTime.Today;
            int days = 0;
            switch (period)
            {
                case BusinessObjects.ReadyLatestEnum.None:
                    retDate = DateTime.MaxValue;
                    return retDate;

                case BusinessObjects.ReadyLatestEnum.OneWeek:
                    days = 7;
                    break;

                case BusinessObjects.ReadyLatestEnum.TwoWeek:
                    days = 14;
                    break;

                case BusinessObjects.ReadyLatestEnum.OneMonth:
                    days = 31;
                    break;

                case BusinessObjects.ReadyLatestEnum.Other:
                    days = 31;
                    break;
            }

            retDate = retDate.AddDays((double)days);
            return retDate;
        }


        /// <summary>
        /// MinValue means no respite filter.
        /// </summary>
        private DateTime _respiteDate = DateTime.MinValue;
        public DateTime RespiteDate
        {
            get
            {
                return this._respiteDate;
            }
            set
            {
                this._respiteDate = value;
                this.OnPropertyChanged("RespiteDate");
            }
        }
        /// <summary>
        /// Uses three sentinel dates. MinValue gives empty, MaxValue minus one day means "applied",
        /// MaxValue means "not applied", and any other date is shown. Comparison goes through
        /// ToShortDateString, so only the date part counts.
        /// </summary>
        protected string RespiteDateText()
        {
            DateTime d = DateTime.MaxValue;
            d = d.AddDays(-1);

            if (this.RespiteDate.ToShortDateString() == DateTime.MinValue.ToShortDateString())
                return string.Empty;
            else if (this.RespiteDate.ToShortDateString() == d.ToShortDateString())
                return "Byråanstånd sökt: Sökt";
            else if (this.RespiteDate.ToShortDateString() == DateTime.MaxValue.ToShortDateString())
                return "Byråanstånd sökt: Inte sökt";
            else
                return "Byråanstånd sökt: " + this.RespiteDate.ToStringXShortNoSep();

        }
        #endregion

        public Guid? CustomerId { get; set; }

        short _customerType;
        public short CustomerType
        {
            get
            {
                return this._customerType;
            }
            set
            {
                this._customerType = value;
                this.OnPropertyChanged("CustomerType");
            }
        }
        /// <summary>
        /// 0 means no customer type filter. Values not listed in the switch give empty rather than
        /// a label.
        /// </summary>
        protected string CustomerTypeText()
        {
            if (this.CustomerType == 0)
                return string.Empty;

            Customer.CustomerTypeEnum customerType = (Customer.CustomerTypeEnum)this.CustomerType;
            string ret = "Typ: ";
            switch (customerType)
            {
                case Customer.CustomerTypeEnum.AB:
                    return ret + "Aktiebolag/Ek. för.";
                case Customer.CustomerTypeEnum.Stiftelse:
                    return ret + "Ideella föreningar/Stiftelser";
                case Customer.CustomerTypeEnum.HB:
                    return ret + "Handels-/Kommanditbolag";
                case Customer.CustomerTypeEnum.EnskildFirma:
                    return ret + "Enskilda firmor";
                case Customer.CustomerTypeEnum.Privatperson:
                    return ret + "Privatpersoner";
                case Customer.CustomerTypeEnum.Foretag:
                    return ret + "Företag";
                default:
                    return string.Empty;
            }
        }

        short _status;
        public short Status
        {
            get
            {
                return this._status;
            }
            set
            {
                this._status = value;
                this.OnPropertyChanged("Status");
            }
        }
        /// <summary>
        /// Status text appears only when a column is selected. NotUsed hides it, as does any status
        /// other than NotReady or Ready.
        /// </summary>
        protected string StatusText()
        {
            if (!this.Column.HasValue || this.Status == (short)Note.StatusEnum.NotUsed)
                return string.Empty;

            BusinessObjects.Note.StatusEnum status = (BusinessObjects.Note.StatusEnum)this.Status;
            string ret = "Status: ";
            switch (status)
            {
                case BusinessObjects.Note.StatusEnum.NotReady:
                    return ret + "Ej klarmarkerad";
                case BusinessObjects.Note.StatusEnum.Ready:
                    return ret + "Klarmarkerad";
                default:
                    return string.Empty;
            }
        }


        Guid? _column;
        public bool ColumnIsSelected()
        {
            return this.Column.HasValue;
        }

        public Guid? Column
        {
            get
            {
                return this._column;
            }
            set
            {
                this._column = value;
                this.OnPropertyChanged("Column");
            }
        }
        /// <summary>
        /// Looks up the selected column by ActivityId in CheckListColumns. Single throws when no
        /// column or more than one column matches. The catch reports this through
        /// Debug.ExceptionAlert and returns empty instead of failing the whole summary.
        /// </summary>
        protected string ColumnText()
        {
            if (this.Status == (short)Note.StatusEnum.NotUsed || !this.Column.HasValue || this.CheckListColumns == null)
                return string.Empty;


            try
            {
                BusinessObjects.CheckListColumn column = this.CheckListColumns
                    .Where((c) => c.ActivityId == this.Column)
                    .Single();

                if (column == null)
                    return string.Empty;

                string ret = "Kolumn: " + column.MissionName + " " + column.DisplayName;
                return ret;
            }
            catch (Exception exp)
            {
                Debug.ExceptionAlert(exp);
                return string.Empty;
            }
        }


        short _typeDelivery = -1;
        /// <summary>
        /// DeliveryTypesEnum
        /// </summary>
        public short TypeDelivery
        {
            get
            {
                return this._typeDelivery;
            }
            set
            {
                this._typeDelivery = value;
                this.OnPropertyChanged("TypeDelivery");
            }
        }
        /// <summary>
        /// Only All (-1) is hidden. Not_Selected (0) still shows "&lt;Ej valt&gt;", and 720 gives
        /// "Typ av inlämning: eSKD Byrå".
        /// </summary>
        protected string TypeDeliveryText()
        {
            if (this.TypeDelivery == (short)DeliveryTypesEnum.All)
                return string.Empty;
            else
                return "Typ av inlämning: " + GetDeliveryTypesName((DeliveryTypesEnum)this.TypeDelivery);
        }


        short _submitIncomeTaxes;
        /// <summary>
        /// SubmitIncomeTaxesEnum
        /// </summary>
        public short SubmitIncomeTaxes
        {
            get
            {
                return this._submitIncomeTaxes;
            }
            set
            {
                this._submitIncomeTaxes = value;
                this.OnPropertyChanged("SubmitIncomeTaxes");
            }
        }
        /// <summary>
        /// 0 (All) hides the part. 620 gives "Inlämning deklaration: SRU-fil".
        /// </summary>
        protected string SubmitIncomeTaxesText()
        {
            if (this.SubmitIncomeTaxes == (short)SubmitIncomeTaxesEnum.All)
                return string.Empty;
            else
                return "Inlämning deklaration: " + SubmitIncomeTaxesName((SubmitIncomeTaxesEnum)this.SubmitIncomeTaxes);
        }
        public static string SubmitIncomeTaxesName(CheckListSelection.SubmitIncomeTaxesEnum SubmitIncomeTaxesEntry)
        {
            switch (SubmitIncomeTaxesEntry)
            {
                case SubmitIncomeTaxesEnum.All:
                    return "<Alla>";
                case SubmitIncomeTaxesEnum.SRUFile:
                    return "SRU-fil";
                case SubmitIncomeTaxesEnum.Paper:
                    return "Blankett";
                default:
                    return string.Empty;
            }
        }

        short _SubmitAnnualReport;
        /// <summary>
        /// AnnualReportType
        /// </summary>
        public short SubmitAnnualReport
        {
            get
            {
                return this._SubmitAnnualReport;
            }
            set
            {
                this._SubmitAnnualReport = value;
                this.OnPropertyChanged("SubmitAnnualReport");
            }
        }
        /// <summary>
        /// The short holds a Customer.AnnualReportTypeEnum value; its All member hides the part.
        /// </summary>
        protected string SubmitAnnualReportText()
        {
            if (this.SubmitAnnualReport == (short)BusinessObjects.Customer.AnnualReportTypeEnum.All)
                return string.Empty;
            else
                return "Inlämning årsredovisning: " + SubmitAnnualReportName((BusinessObjects.Customer.AnnualReportTypeEnum)this.SubmitAnnualReport);
        }
        public static string SubmitAnnualReportName(BusinessObjects.Customer.AnnualReportTypeEnum SubmitAnnualReportEntry)
        {
            switch (SubmitAnnualReportEntry)
            {
                case BusinessObjects.Customer.AnnualReportTypeEnum.All:
                    return "<Alla>";
                case BusinessObjects.Customer.AnnualReportTypeEnum.Paper:
                    return "Manuell";
                case BusinessObjects.Customer.AnnualReportTypeEnum.XBRL:
                    return "E-räkenskap";
                default:
                    return string.Empty;
            }
        }

        short _incomeTaxRespite;
        /// <summary>
        /// RespiteTypeEnum
        /// </summary>
        public short IncomeTaxRespite
        {
            get
            {
                return this._incomeTaxRespite;
            }
            set
            {
                this._incomeTaxRespite = value;
                this.OnPropertyChanged("IncomeTaxRespite");
            }
        }
        /// <summary>
        /// For example, 420 gives "Anstånd: " followed by Customer's name for BureauRespite.
        /// </summary>
        protected string IncomeTaxRespiteText()
        {
            if (this.IncomeTaxRespite == 0)
                return string.Empty;

            return "Anstånd: " + IncomeTaxRespiteName((CheckListSelection.IncomeTaxRespiteEnum)this.IncomeTaxRespite);
        }
        public static string IncomeTaxRespiteName(CheckListSelection.IncomeTaxRespiteEnum IncomeTaxRespiteEntry)
        {
            switch (IncomeTaxRespiteEntry)
            {
                case IncomeTaxRespiteEnum.All:
                    return "<Alla>";
                case IncomeTaxRespiteEnum.Byra:
                    return Customer.GetRespiteTypeName(Customer.RespiteTypeEnum.BureauRespite);
                case IncomeTaxRespiteEnum.Individual:
                    return Customer.GetRespiteTypeName(Customer.RespiteTypeEnum.IndividualRespite);
                case IncomeTaxRespiteEnum.No:
                    return Customer.GetRespiteTypeName(Customer.RespiteTypeEnum.NoRespite);
                case IncomeTaxRespiteEnum.ManualSignature:
                    return Customer.GetRespiteTypeName(Customer.RespiteTypeEnum.ManualSignature);
                case IncomeTaxRespiteEnum.ElectronicSignature:
                    return Customer.GetRespiteTypeName(Customer.RespiteTypeEnum.ElectronicSignature);
                default:
                    return string.Empty;
            }
        }







        // Counters
        public class RespitePeriodHandler
        {
            /// <summary>
            /// Periods are kept in the order AddPeriod adds them. SubmitIncomeTaxesDateText treats
            /// SubmitIncomeTaxesDate as a 1-based index into this list.
            /// </summary>
            private List<RespitePeriod> _periods = new List<RespitePeriod>();
            public List<RespitePeriod> Periods
            {
                get
                {
                    return this._periods;
                }
            }

            public int SumNumberOfSentIn
            {
                get;
                set;
            }

            public int SumNumberOfClaimedIn
            {
                get;
                set;
            }

            public int[] NumberOfClaimed = new int[2];
            public int[] NumberOfSentNotRead = new int[2];
            public int[] NumberOfSentFromMatrix = new int[2];
            public int[] NumberOfSent = new int[2];


            public class RespitePeriod
            {
                public RespitePeriod(DateTime startDate, DateTime endDate)
                {
                    this.StartDate = startDate;
                    this.EndDate = endDate;
                }

                public DateTime StartDate
                {
                    get;
                    set;
                }
                public DateTime EndDate
                {
                    get;
                    set;
                }


            }


            /// <summary>
            /// Adds periods in the order they are defined.
            /// Every period except the first starts one day after its given start date.
            /// </summary>
            public void AddPeriod(bool bFirstPeriod, int Year, string strStartDate, string strEndDate)
            {
                // Empty or unparsable strings are skipped silently, so later periods move down one
                // index.
                if (strStartDate == string.Empty || strEndDate == string.Empty)
                    return;

                DateTime start = new DateTime();
                DateTime end = new DateTime();

                if (!strStartDate.TryParseDateTimeISO(out start))
                    return;
                if (!strEndDate.TryParseDateTimeISO(out end))
                    return;

                // Only month and day are taken from the parsed strings; the year always comes from
                // Year. "2000-03-31" with Year 2023 gives 31 March 2023. A parsed 29 February with
                // a non-leap Year makes the DateTime constructor throw
                // ArgumentOutOfRangeException.
                start = new DateTime(Year, start.Month, start.Day);
                end = new DateTime(Year, end.Month, end.Day);

                if (!bFirstPeriod)
                {
                    // For example, a later period given start 2 May begins on 3 May. When its
                    // given start equals the previous period's end, the two ranges do not share
                    // that day.
                    start = start.AddDays(1);
                }


                _periods.Add(new RespitePeriod(start, end));

            }

        }

        /// <summary>
        /// Each selection owns its own handler, and ResetSelection leaves its periods untouched.
        /// </summary>
        public RespitePeriodHandler respitePeriodHandler = new RespitePeriodHandler();



        short _submitIncomeTaxesDate;
        public short SubmitIncomeTaxesDate
        {
            get
            {
                return this._submitIncomeTaxesDate;
            }
            set
            {
                this._submitIncomeTaxesDate = value;
                this.OnPropertyChanged("SubmitIncomeTaxesDate");
            }
        }
        /// <summary>
        /// 0 means no filter, and -1 means "not submitted". 1 to Periods.Count picks that period
        /// and shows its end date: 2 with three periods shows the second period's EndDate. Other
        /// negative values, or values past Count, give empty.
        /// </summary>
        protected string SubmitIncomeTaxesDateText()
        {
            if (this.SubmitIncomeTaxesDate == 0)
                return string.Empty;
            else if (this.SubmitIncomeTaxesDate == -1)
                return "Inlämningsdatum: Inte inlämnade";
            else if (this.SubmitIncomeTaxesDate < 0 || this.SubmitIncomeTaxesDate > this.respitePeriodHandler.Periods.Count)
                return string.Empty;
            else
            {
                var p = (this.respitePeriodHandler.Periods[this.SubmitIncomeTaxesDate - 1]);
                return "Inlämningsdatum: " + p.EndDate.ToStringXShortNoSep();
            }
        }


        short _readyForExport;
        public short ReadyForExport
        {
            get
            {
                return this._readyForExport;
            }
            set
            {
                this._readyForExport = value;
                this.OnPropertyChanged("ReadyForExport");
            }
        }
        /// <summary>
        /// Only NotReady and Ready produce text. NotUsed and any other value give empty.
        /// </summary>
        protected string ReadyForExportText()
        {
            if (this.ReadyForExport == (short)BusinessObjects.Note.StatusEnum.NotUsed)
                return string.Empty;

            BusinessObjects.Note.StatusEnum status = (BusinessObjects.Note.StatusEnum)this.ReadyForExport;
            string ret = "Klar för export: ";
            switch (status)
            {
                case BusinessObjects.Note.StatusEnum.NotReady:
                    return ret + "Ej klarmarkerad";
                case BusinessObjects.Note.StatusEnum.Ready:
                    return ret + "Klarmarkerad";
                default:
                    return string.Empty;
            }
        }

        short _annualReportReadyForExport;
        public short AnnualReportReadyForExport
        {
            get
            {
                return this._annualReportReadyForExport;
            }
            set
            {
                this._annualReportReadyForExport = value;
                this.OnPropertyChanged("AnnualReportReadyForExport");
            }
        }
        /// <summary>
        /// Uses the same "Klar för export" label as ReadyForExportText, so the two parts read alike
        /// in text.
        /// </summary>
        protected string AnnualReportReadyForExportText()
        {
            if (this.AnnualReportReadyForExport == (short)BusinessObjects.Note.StatusEnum.NotUsed)
                return string.Empty;

            BusinessObjects.Note.StatusEnum status = (BusinessObjects.Note.StatusEnum)this.AnnualReportReadyForExport;
            string ret = "Klar för export: ";
            switch (status)
            {
                case BusinessObjects.Note.StatusEnum.NotReady:
                    return ret + "Ej klarmarkerad";
                case BusinessObjects.Note.StatusEnum.Ready:
                    return ret + "Klarmarkerad";
                default:
                    return string.Empty;
            }
        }


        BusinessObjects.MissionEnum _missionCode;
        public BusinessObjects.MissionEnum MissionCode
        {
            get
            {
                return this._missionCode;
            }
            set
            {
                this._missionCode = value;
                this.OnPropertyChanged("MissionCode");
            }
        }
        /// <summary>
        /// NotUsed gives empty, and so does any mission without a case below.
        /// </summary>
        protected string MissionText()
        {
            if (this.MissionCode == BusinessObjects.MissionEnum.NotUsed)
                return string.Empty;

            BusinessObjects.MissionEnum mission = this.MissionCode;
            string ret = "Uppdrag: ";
            switch (mission)
            {
                case BusinessObjects.MissionEnum.Accounting: // Bokföring
                    return ret + "Redovisning";
                case BusinessObjects.MissionEnum.Salaries:
                    return ret + "Lönehantering";
                case BusinessObjects.MissionEnum.VATAndEmploymentTaxes:
                    return ret + "Skattedeklaration";
                case BusinessObjects.MissionEnum.AnnualAccounting:
                    return ret + "Bokslut";
                case BusinessObjects.MissionEnum.CorpGroupAccounting:
                    return ret + "Koncern";
                case BusinessObjects.MissionEnum.Auditing:
                    return ret + "Revision";
                case BusinessObjects.MissionEnum.IncomeTaxes:
                    return ret + "Deklaration";
                case BusinessObjects.MissionEnum.StatementOfIncome:
                    return ret + "Kontrolluppgift löner";
                case BusinessObjects.MissionEnum.ContractInsurance:
                    return ret + "Avtalsförsäkringar";
                case BusinessObjects.MissionEnum.StatementOfRevenue:
                    return ret + "Kontrolluppgift utdelning";
                case BusinessObjects.MissionEnum.StatementOfInterest:
                    return ret + "Kontrolluppgift ränta";
                case BusinessObjects.MissionEnum.DividendLimitSmallCompany:
                    return ret + "Utdelningsutrymme fåmansbolag";
                case BusinessObjects.MissionEnum.Reko:
                    return ret + "Reko/Rex";
                default:
                    return string.Empty;
            }

        }


        /// <summary>
        /// The backing field _programUser is declared further down. Null means no program user
        /// filter.
        /// </summary>
        public Guid? ProgramUser
        {
            get
            {
                return this._programUser;
            }
            set
            {
                this._programUser = value;
                this.OnPropertyChanged("ProgramUser");
            }
        }



        public bool ProgramUserIsSelected()
        {
            return this.ProgramUser.HasValue;
        }

        /// <summary>
        /// Shown only when a program user is set and ProgramUserIsActiveSelection is true. The text
        /// is the matching entry's Text with no label. An entry matches only if its Id is a boxed
        /// Guid equal to ProgramUser. A null ListOfProgramUsers or no match gives empty.
        /// </summary>
        protected string ProgramUserText()
        {
            if (!this.ProgramUser.HasValue || !this.ProgramUserIsActiveSelection || this.ProgramUser.HasValue == false)
                return string.Empty;

            if (ListOfProgramUsers == null)
                return string.Empty;

            Util.DataClasses.ComboBoxEntry entry = ListOfProgramUsers.Find(
                                                    delegate(Util.DataClasses.ComboBoxEntry pu)
                                                    {
                                                        return ((pu.Id is Guid) && ((Guid)pu.Id == this.ProgramUser.Value));
                                                    }
                                                    );
            if (entry == null)
                return string.Empty;

            return entry.Text;
        }


        Guid? _programUser;


        /// <summary>
        /// Supplied from outside. Null is handled by ProgramUserText returning empty.
        /// </summary>
        public List<Util.DataClasses.ComboBoxEntry> ListOfProgramUsers;

        short _programUserRole;
        public short ProgramUserRole
        {
            get
            {
                return this._programUserRole;
            }
            set
            {
                this._programUserRole = value;
                this.OnPropertyChanged("ProgramUserRole");
            }
        }
        /// <summary>
        /// A role is only described alongside a selected program user. 0 and unlisted roles give
        /// empty.
        /// </summary>
        protected string ProgramUserRoleText()
        {
            if (!ProgramUser.HasValue || this.ProgramUserRole == 0)
                return string.Empty;

            BusinessObjects.ProgramUserRelation.RoleEnum programUserRole = (BusinessObjects.ProgramUserRelation.RoleEnum)this.ProgramUserRole;

            string ret = "Roll: ";
            switch (programUserRole)
            {
                case BusinessObjects.ProgramUserRelation.RoleEnum.AssignmentResponsible:
                    return ret + "Uppdragsansvarig";
                case BusinessObjects.ProgramUserRelation.RoleEnum.CustomerResponsible:
                    return ret + "Kundansvarig";
                case BusinessObjects.ProgramUserRelation.RoleEnum.Participate:
                    return ret + "Deltar";
                default:
                    return string.Empty;
            }

        }



        #region [ Export ]

        /// <summary>
        /// AccountingDateText shows nothing while the date is null.
        /// </summary>
        public DateTime? _accountingDate;

        public DateTime? AccountingDate
        {
            get
            {
                return this._accountingDate;
            }
            set
            {
                this._accountingDate = value;
                this.OnPropertyChanged("AccountingDate");
            }
        }

        protected string AccountingDateText()
        {
            if (this.AccountingDate == null)
                return string.Empty;
            else
                return "Bokslutsdatum:\u00A0" + ((DateTime)this.AccountingDate).ToStringXShortNoSep();
        }

        #endregion





        /// <summary>
        /// Returns every criterion to its "no filter" value while LockSelectionUpdate is held. The
        /// old lock value is restored in finally. CheckListColumns, ListOfProgramUsers, the custom
        /// ReadyLatest dates, CustomerId and respitePeriodHandler are not touched.
        /// </summary>
        public override void ResetSelection()
        {
            bool oldLockSelectionUpdate = this.LockSelectionUpdate;
            try
            {
                this.LockSelectionUpdate = true;

                // A page without an active program user selection gets UseSelection true after a
                // reset.
                this.UseSelection = !this.ProgramUserIsActiveSelection;
                this.ProgramUserRole = (short)BusinessObjects.ProgramUserRelation.RoleEnum.NotUsed;
                // When the program user selection is inactive, the current ProgramUser is kept.
                if (this.ProgramUserIsActiveSelection)
                    this.ProgramUser = null;

                // Goes through the property setter, which also resets UserFieldDefinition, the
                // text value to "<Alla>" and both range bounds.
                this.UserFieldDefinitionId = Guid.Empty;

                this.Column = null;
                this.Status = (short)Note.StatusEnum.NotUsed;

                this.CustomerType = 0;
                this.MissionCode = BusinessObjects.MissionEnum.NotUsed;

                // The setter records the value before the reset in PrevReadyLatest, so
                // RestoreReadyLatestToPrev can bring it back afterwards.
                this.ReadyLatest = (short)BusinessObjects.ReadyLatestEnum.None;

                // IncomeTaxes :
                this.IncomeTaxRespite = (short)CheckListSelection.IncomeTaxRespiteEnum.All;
                this.TypeDelivery = (short)CheckListSelection.DeliveryTypesEnum.All;
                this.IncomeTaxRespite = (short)CheckListSelection.IncomeTaxRespiteEnum.All;
                this.RespiteDate = DateTime.MinValue;
                this.SubmitIncomeTaxes = (short)CheckListSelection.SubmitIncomeTaxesEnum.All;
                this.SubmitIncomeTaxesDate = 0;
                this.ReadyForExport = (short)BusinessObjects.Note.StatusEnum.NotUsed;

                this.AccountingDate = null;

                this.AnnualReportReadyForExport = (short)BusinessObjects.Note.StatusEnum.NotUsed;
                this.SubmitAnnualReport = (short)BusinessObjects.Customer.AnnualReportTypeEnum.All;
            }
            finally
            {
                this.LockSelectionUpdate = oldLockSelectionUpdate;
            }
        }



        /// <summary>
        /// Builds the summary in a fixed order: program user, role, column, status, customer type,
        /// mission, ready date, respite, delivery type, tax submission, user field. Each text
        /// method returns empty for an inactive criterion. The property is virtual, so a derived
        /// selection can change this list.
        /// </summary>
        public virtual string SelectionText
        {
            get
            {
                StringBuilder sb = new StringBuilder();


                this.AddSelection(sb, this.ProgramUserText());
                this.AddSelection(sb, this.ProgramUserRoleText());
                this.AddSelection(sb, this.ColumnText());
                this.AddSelection(sb, this.StatusText());
                this.AddSelection(sb, this.CustomerTypeText());
                this.AddSelection(sb, this.MissionText());
                this.AddSelection(sb, this.ReadyLatestText());
                

                this.AddSelection(sb, this.IncomeTaxRespiteText());
                this.AddSelection(sb, this.TypeDeliveryText());
                this.AddSelection(sb, this.SubmitIncomeTaxesText());
                this.AddSelection(sb, this.UserFieldText());
                return sb.ToString();
            }
        }



        /// <summary>
        /// Writes the field directly instead of using the setter, so PrevReadyLatest keeps its
        /// value. Repeated calls keep restoring that same value. The notification is raised by hand
        /// because the setter is bypassed.
        /// </summary>
        public void RestoreReadyLatestToPrev()
        {
            if (this.PrevReadyLatest == -1)
                return;

            this.readyLatest = PrevReadyLatest;
            this.OnPropertyChanged("ReadyLatest");
        }


        #region DB stuff


        public override string GetStorageLabel()
        {
            return "SelectionCheckList";
        }
        /// <summary>
        /// Stores the selection under the given label when it differs from the old value.
        /// </summary>
        /// <param name="label"></param>
        public void Store(ProgramUserAppSettings pus, string label, string oldVal)
        {
            // ResetStorage is called before any StoreValue, and each name passed to StoreValue is
            // the name of a property of this class.
            this.ResetStorage();

            this.StoreValue("UseSelection");

            this.StoreValue("ProgramUser");
            this.StoreValue("ProgramUserRole");

            this.StoreValue("MissionCode");

            this.StoreValue("UserFieldDefinitionId");
            this.StoreValue("UserFieldTextValue");
            this.StoreValue("UserFieldValueFrom");
            this.StoreValue("UserFieldValueTo");

            this.StoreValue("CustomerType");

            this.StoreValue("ReadyLatest");
            // The custom dates are stored only for Other, the only value whose text and dates read
            // them.
            if (this.ReadyLatest == (short)BusinessObjects.ReadyLatestEnum.Other)
            {
                this.StoreValue("ReadyLatestStartDate");
                this.StoreValue("ReadyLatestEndDate");
            }

            // RespiteDate, SubmitIncomeTaxesDate, ReadyForExport, AnnualReportReadyForExport,
            // SubmitAnnualReport and AccountingDate are not named here, so they are not part of
            // the stored string.
            this.StoreValue("Column");
            this.StoreValue("Status");
            this.StoreValue("IncomeTaxRespite");

            // IncomeTaxes
            this.StoreValue("TypeDelivery");
            this.StoreValue("SubmitIncomeTaxes");


            // Saves only when the new string differs from oldVal. Unchanged criteria cause no
            // write, and a null oldVal always leads to a save.
            if (this.GetSelectionString().Equals(oldVal) == false)
                pus.StoreCheckListSelection(label, this.GetSelectionString());
        }

        /// <summary>
        /// Passes a selection string saved through Store to the inherited LoadSelection.
        /// </summary>
        public void LoadCheckListSelection(string selection)
        {
            this.LoadSelection(selection);
        }

        #endregion

    }
}
