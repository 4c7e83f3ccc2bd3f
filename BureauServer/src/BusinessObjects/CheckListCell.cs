/*
 * Represents one cell of a checklist grid and exposes it to data binding through
 * INotifyPropertyChanged. The cell holds free text, a date and signature for activity columns,
 * note text and a radio-button state. It derives whether it is enabled, and which background it
 * shows, from its CheckListColumn (activity, mission, column kind) and from the Customer of its
 * owning CheckListRow. Setters raise change notifications for the computed properties that depend
 * on them, and the IsChecked and IsRbChecked setters call Handle_StartEditing first.
 * GetPrintString renders the cell as text by the column's template name and marks cells that have
 * a background with disabledText.
 */
using System;
using System.ComponentModel;

using Util.Diagnostics;
using Util.DataTypeExtension;
using Util.Object;

namespace BureauServer.BusinessObjects
{
    public class CheckListCell: INotifyPropertyChanged
    {
        /// <summary>
        /// Static, so one object is shared by every cell; CellBackground hands out this object for
        /// greyed cells and null otherwise.
        /// </summary>
        public static object _cellBackground;
        /// <summary>
        /// Appended by GetPrintString to the printed value of any cell whose CellBackground is not
        /// null.
        /// </summary>
        public const string disabledText = "|Gray";      

        bool _active;
        bool _hasOnlineService;
        string _noteText;
        string _text;
        /// <summary>
        /// Read through OnlineToolTip, whose getter returns null instead of this value when
        /// IsEmptyTrimEnd holds for it.
        /// </summary>
        public string _onlineToolTip;
        string _signature;
        string _date;
        DateTime? _datePickerDate;
        bool _isRbChecked;
        /// <summary>
        /// Both button images are static and shared by all cells; ButtonImage picks one of them per
        /// cell.
        /// </summary>
        static string _buttonImageWithNotes;
        static string _buttonImageWithoutNotes;

        #region Constructors, Event handlers and INotifyPropertyChanged

        /// <summary>
        /// CheckListColumn is not set here, and most getters dereference it, so it must be assigned
        /// before they are read; only CompareValue and IsHyperLink tolerate a null column. Text and
        /// NoteText start as empty strings rather than null, and Active going from its default
        /// false to true raises its notifications.
        /// </summary>
        public CheckListCell(CheckListRow checkListRow, string date, string signature )
        {
            CheckListRow = checkListRow;
            Date = date;
            Signature = signature;
            Active = true;
            Text = String.Empty;
            NoteText = String.Empty;
        }

        /// <summary>
        /// Active is left unchanged; Date becomes null, so IsChecked turns false and CompareValue
        /// returns an empty string for status-activity columns.
        /// </summary>
        public void SetEmpty()
        {
            CheckPoint = null;
            Text = String.Empty;
            Signature= null;
            Date = null;
            NoteText = string.Empty;
        }

        public CheckListRow CheckListRow { get; set; }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }

        }

        #endregion
        #region Properties

        /// <summary>
        /// Builds a comparison string whose form depends on the column kind: "0" or "1" for
        /// respite-info columns, the text for ordinary columns, and the date plus a tab and the
        /// signature for status-activity columns, for example "D\tS" for Date "D" and Signature
        /// "S". Since the Date getter substitutes "Ej aktuell" for inactive cells, an inactive
        /// status cell yields that text.
        /// </summary>
        public string CompareValue
        {
            get
            {
                if (CheckListColumn == null)
                    return String.Empty;

                if (CheckListColumn.IsRespiteInfoColumn)
                {
                    if (!IsRbChecked)
                        return "0";
                    else
                        return "1";
                }
                else if (!CheckListColumn.IsStatusActivity)
                {
                    if (Text.IsEmptyTrimEnd())
                        return String.Empty;
                    else
                        return Text;
                }
                else
                {
                    if (Date == null)
                        return String.Empty;

                    if (!Signature.HasValue())
                        return Date;
                    else
                        return Date + "\t" + Signature;
                }
            }
        }

        /// <summary>
        /// Columns that are not mission columns are always enabled; mission cells are disabled when
        /// inactive, when the customer-dependent IsEnabledBackground rule fails, or for the
        /// respite-claimed activity, and otherwise follow IsDefaultEnabled.
        /// </summary>
        public bool IsEnabled
        {
            get
            {
                if (!CheckListColumn.IsMissionColumn)
                    return true;

                if (!Active)
                    return false;

                if (!IsEnabledBackground)
                    return false;

                if (CheckListColumn.ActivityId.Equals(Activity.IncomeTaxesRespiteClaimed))
                    return false;

                return IsDefaultEnabled;
            }
        }

        /// <summary>
        /// Lets the owner refresh bindings after the customer's respite type changes, since
        /// IsEnabled and CellBackground read that value on every get.
        /// </summary>
        public void OnCustomerRespiteTypeChanged()
        {
            OnPropertyChanged("IsEnabled");
            OnPropertyChanged("CellBackground");
        }

        /// <summary>
        /// Raises IsDefaultEnabled and CellBackground so bindings re-read them after customer data
        /// behind this cell has changed.
        /// </summary>
        public void OncustomerCellChanged()
        {
            OnPropertyChanged("IsDefaultEnabled");
            OnPropertyChanged("CellBackground");
        }

        public bool Active
        {
            get { return _active; }
            set
            {
                // The comparison is taken before assigning so the notifications fire only on a
                // real change; Date, IsChecked and the note indicators are included because the
                // Date getter depends on Active.
                bool changed = !(_active == value);
                _active = value;
                if (changed)
                {
                    OnPropertyChanged("IsEnabled");
                    OnPropertyChanged("Date");
                    OnPropertyChanged("Signature");
                    OnPropertyChanged("CellBackground");
                    OnPropertyChanged("IsChecked");
                    OnPropertyChanged("ButtonImage");
                    OnPropertyChanged("HasNotes");
                }
            }
        }

        /// <summary>
        /// Ties selected activities to customer settings; for example an IncomeTaxesExported or
        /// IncomeTaxesReadyToExport cell counts as enabled only when RSVMedia is SRU. Activities
        /// not listed return true.
        /// </summary>
        bool IsEnabledBackground
        {
            get
            {
                var customer = CheckListRow.Customer;
                if (CheckListColumn.ActivityId.Equals(Activity.IncomeTaxesExported))
                {
                    return (customer.RSVMedia == Customer.RSVMediaEnum.SRU);
                }
                else if (CheckListColumn.ActivityId.Equals(Activity.IncomeTaxesReadyToExport))
                {
                    return (customer.RSVMedia == Customer.RSVMediaEnum.SRU);
                }
                else if (CheckListColumn.ActivityId.Equals(Activity.IncomeTaxesRespiteClaimed))
                {
                    return (customer.RespiteType == Customer.RespiteTypeEnum.BureauRespite);
                }
                else if (CheckListColumn.ActivityId.Equals(Activity.IncomeTaxesIndividualRespiteGranted))
                {
                    return (customer.RespiteType == Customer.RespiteTypeEnum.IndividualRespite);
                }
                else if (CheckListColumn.ActivityId.Equals(Activity.VATPeriodocSummarySubmitted))
                {
                    return !(customer.PeriodicSummaryPeriod == Customer.PeriodicSummaryPeriodEnum.NotUsed);
                }
                else if (CheckListColumn.ActivityId.Equals(Activity.AnnualAccountingReadyToExport) || CheckListColumn.ActivityId.Equals(Activity.AnnualAccountingExported))
                {
                    return (customer.AnnualReportType == Customer.AnnualReportTypeEnum.XBRL);
                }
                return true;
            }
        }

        public bool ShowNotesButton
        {
            get
            {
                // The notes button is hidden only for the respite-claimed activity column.
                return (!CheckListColumn.ActivityId.Equals(Activity.IncomeTaxesRespiteClaimed));
            }
        }


        /// <summary>
        /// se till att CheckListColumn.IsOnlineActivity == true innan man anropar
        /// </summary>
        public bool HasOnlineService
        {
            get { return CheckListColumn.IsOnlineActivity && _hasOnlineService; }
            set
            {
                _hasOnlineService = value;
                // Notifications are raised on every assignment, even when the value is unchanged.
                OnPropertyChanged("IsEnabled");
                OnPropertyChanged("CellBackground");
            }
        }

        public bool IsDefaultEnabled
        {
            get
            {
                if (!CheckListColumn.IsMissionColumn)
                    return true;

                if (CheckListRow.Customer.MissionSelections == null)
                    return true;

                // Because && binds tighter than ||, this reads as (Reko mission and active
                // customer) or (customer has the mission and either the row's special checklist
                // flag or the mission is included in checklists).
                bool defaultIsEnabled =
                   (CheckListColumn.MissionCode == MissionEnum.Reko) && (CheckListRow.Customer.CustomerStatus == Customer.CustomerStatusEnum.Active) ||
                   (CheckListRow.Customer.MissionSelections.HasMission(CheckListColumn.MissionCode) && (CheckListRow.IsRespiteOrIncomeTaxSendOrAnnualReportSendCheckList || CheckListRow.Customer.MissionSelections.IncludeInChecklists(CheckListColumn.MissionCode)));


                if (defaultIsEnabled)
                {
                    // Online activities ignore the remaining rules and depend only on whether the
                    // customer has the online service.
                    if (CheckListColumn.IsOnlineActivity)
                    {
                        return HasOnlineService;
                    }
                    if (CheckListColumn.MissionCode == MissionEnum.IncomeTaxes && CheckListColumn.ActivityId == Activity.VATYear)
                    {
                        return (CheckListRow.Customer.VATPeriod == Customer.VATPeriodEnum.Year);
                    }

                    // Bokslut ska läggas till för Privatpersoner som deklarerar
                    if (CheckListRow.Customer.IsPrivatperson && CheckListColumn.MissionCode == MissionEnum.AnnualAccounting)
                    {
                        return true;
                    }

                    if (CheckListColumn.MissionCode == MissionEnum.Accounting)
                    {
                        if (CheckListColumn.ActivityId == Activity.VATAccounting)
                        {
                            return (CheckListRow.Customer.VATPeriod != Customer.VATPeriodEnum.NotUsed);
                        }
                    }

                    // VAT + EmploymentTaxes
                    if (CheckListColumn.MissionCode == MissionEnum.VATAndEmploymentTaxes)
                    {
                        // For VAT and employment-tax columns, private persons are never enabled;
                        // then any activity other than the four submission activities is enabled
                        // outright.
                        if (CheckListRow.Customer.IsPrivatperson)
                            return false;

                        if (CheckListColumn.ActivityId != Activity.VATReturnsSubmitted && CheckListColumn.ActivityId != Activity.VATReturnsSubmittedToCustomer &&
                            CheckListColumn.ActivityId != Activity.VATEmployerDeclaration && CheckListColumn.ActivityId != Activity.VATEmployerDeclarationToCustomer)
                            return true;

                        // Employer-declaration activities follow only the customer's
                        // EmployerDeclaration flag, before VATReturns or the period are checked.
                        if (CheckListColumn.ActivityId == Activity.VATEmployerDeclaration || CheckListColumn.ActivityId == Activity.VATEmployerDeclarationToCustomer)
                            return CheckListRow.Customer.EmployerDeclaration;

                        if (CheckListRow.Customer.VATReturns == false)
                            return false;
                        
                        // The month shown by the whole matrix decides whether a VAT-return
                        // submission falls due in this checklist.
                        DateTime monthYear = CheckListRow.CheckListMatrix.VatAndEmploymentTaxesMonth;

                        switch (CheckListRow.Customer.VATPeriod)
                        {
                            case Customer.VATPeriodEnum.NotUsed:
                                return false;
                                
                            case Customer.VATPeriodEnum.OneMonth:
                            case Customer.VATPeriodEnum.TwoMonths:
                                return true;
                            // Quarterly filers get the submission cells only in February, May,
                            // August and November; other activities stay enabled in every month.
                            case Customer.VATPeriodEnum.Quarter:
                                if (CheckListColumn.ActivityId != Activity.VATReturnsSubmitted && CheckListColumn.ActivityId != Activity.VATReturnsSubmittedToCustomer)
                                {
                                    return (true);
                                }
                                if (monthYear.Month == 2 || monthYear.Month == 5 || monthYear.Month == 8 || monthYear.Month == 11)
                                {
                                    return true;
                                }
                                return false;
                                
                            case Customer.VATPeriodEnum.Year:
                                
                                if (CheckListColumn.ActivityId != Activity.VATReturnsSubmitted && CheckListColumn.ActivityId != Activity.VATReturnsSubmittedToCustomer)
                                {
                                    return (true);
                                }
                                // Yearly filers without a current fiscal year end date are
                                // disabled for submissions.
                                DateTime? fiscalYearEndDate = CheckListRow.Customer.CurrentFiscalYearEndDate;
                                if (!fiscalYearEndDate.HasValue)
                                    return false;

                                if (CheckListRow.Customer.EUTrade)
                                {
                                    // EU traders are due two months after fiscal year end; a year
                                    // ending December 2023 gives February 2024, and both year and
                                    // month must match.
                                    DateTime monthAfterYear = fiscalYearEndDate.Value.AddMonths(2);
                                    return (monthYear.Year== monthAfterYear.Year && monthYear.Month == monthAfterYear.Month);
                                }

                                // Sole traders are due in June when they have the income-tax
                                // mission with some respite, otherwise in May; the year of the
                                // matrix month is not checked here.
                                if (CheckListRow.Customer.IsEnskildFirma)
                                {
                                    if (CheckListRow.Customer.HasMissionIncomeTaxes && CheckListRow.Customer.RespiteType != Customer.RespiteTypeEnum.NoRespite)
                                    {
                                        return (monthYear.Month == 6);
                                    }
                                    return (monthYear.Month == 5);
                                }

                                // Maps the fiscal year end month to the due month: January–April
                                // gives November of the same year, May–June December, July–August
                                // March of the next year, September–December July of the next
                                // year. For example a year ending August 2023 gives March 2024.
                                int year;
                                int month;
                                year = fiscalYearEndDate.Value.Year;
                                if (fiscalYearEndDate.Value.Month < 5) // jan - apr
                                    month = 11;// november app fiscal year
                                else if (fiscalYearEndDate.Value.Month < 7) // maj - jun
                                    month = 12;// december app fiscal year
                                else if (fiscalYearEndDate.Value.Month < 9) // jul - aug
                                {
                                    month = 3; // mars
                                    year++;
                                }
                                else // september - desember
                                {
                                    month = 7; // juli
                                    year++;
                                }
                                // Electronic-signature customers are due one month later; December
                                // wraps to January, so a year ending June 2023 moves from December
                                // 2023 to January 2024.
                                if (CheckListRow.Customer.RespiteType == Customer.RespiteTypeEnum.ElectronicSignature)
                                {
                                    month = month + 1;// one month added to period since is should be after other company
                                    if (month > 12)
                                    {
                                        month = month - 12;
                                        year++;
                                    }
                                }

                                // Both the computed year and the computed month must equal the
                                // matrix month.
                                if ( year == monthYear.Year)
                                    return monthYear.Month == month;
                                else
                                    return false;

                            default:
                                return false;
                        }
                    }
                }
                // Reached when defaultIsEnabled is false, or when it is true and no
                // mission-specific rule above returned first.
                return defaultIsEnabled;
            }
        }

        /// <summary>
        /// The two respite activities are greyed by the customer's respite type directly, not by
        /// IsEnabled, so a respite-claimed cell shows no background under bureau respite even
        /// though IsEnabled is false for it; all other cells are greyed exactly when disabled.
        /// </summary>
        public object CellBackground
        {
            get
            {
                if (CheckListColumn.ActivityId.Equals(Activity.IncomeTaxesRespiteClaimed))
                {
                    if (CheckListRow.Customer.RespiteType != Customer.RespiteTypeEnum.BureauRespite)
                        return _cellBackground;
                    else
                        return null;
                }
                else if (CheckListColumn.ActivityId.Equals(Activity.IncomeTaxesIndividualRespiteGranted))
                {
                    if (CheckListRow.Customer.RespiteType != Customer.RespiteTypeEnum.IndividualRespite)
                        return _cellBackground;
                    else
                        return null;
                }
                else
                {
                    if (!IsEnabled)
                        return _cellBackground;
                    else
                        return null;
                }
            }
        }

        public string NoteText
        {
            get
            {
                return _noteText;
            }
            set
            {
                // ButtonImage and HasNotes are notified so bindings re-read them, though those
                // getters take their notes from CheckPoint.NoteText.
                _noteText = value;
                OnPropertyChanged("NoteText");
                OnPropertyChanged("ButtonImage");
                OnPropertyChanged("HasNotes");
            }
        }
        public string Text
        {
            get
            {
                return _text;
            }
            set
            {
                // Also written by the DatePickerDate setter, which keeps the printed and compared
                // text in step with the picked date.
                _text = value;
                OnPropertyChanged("Text");
            }
        }
        public string OnlineToolTip
        {
            get
            {
                // A blank tooltip is turned into null so a binding receives no tooltip at all.
                if (!_onlineToolTip.IsEmptyTrimEnd())
                    return _onlineToolTip;
                else
                    return null;
            }
            set { _onlineToolTip = value; }
        }
        /// <summary>
        /// May be null; ButtonImage, HasNotes, DatePickerDate and Handle_StartEditing check for
        /// that before using it.
        /// </summary>
        public CheckPoint CheckPoint { get; set; }
        public CheckListColumn CheckListColumn { get; set; }
        #region Activities

        public string Signature
        {
            get
            {
                return _signature;
            }
            set
            {
                _signature = value;
                OnPropertyChanged("Signature");
            }
        }

        public string Date
        {
            get
            {
                // Inactive cells display a fixed text instead of the stored date; IsChecked reads
                // the field, so that text never counts as checked.
                if (Active)
                    return _date;
                else
                    return "Ej aktuell";
            }
            set
            {
                _date = value;
                // IsChecked, ButtonImage and HasNotes are notified because they change whenever
                // the date does.
                OnPropertyChanged("Date");
                OnPropertyChanged("IsChecked");
                OnPropertyChanged("ButtonImage");
                OnPropertyChanged("HasNotes");
            }
        }
        public DateTime? DatePickerDate
        {
            get
            {
                // An attached CheckPoint's InfoDate takes precedence, so while a CheckPoint is
                // present the setter's value is not what the getter returns.
                if (CheckPoint != null)
                    return CheckPoint.InfoDate;
                else
                    return _datePickerDate;
            }
            set
            {
                _datePickerDate = value;
                if (value != null)
                {
                    // Mirrors the picked date into Text via ToStringXShortNoSep, and clears Text
                    // when the date is removed.
                    Text = value.ToStringXShortNoSep();
                }
                else
                {
                    Text = String.Empty;
                }

                OnPropertyChanged("DatePickerDate");

            }
        }
        public bool IsReadOnly
        {
            get
            {
                return !IsEnabled;
            }
        }
        public bool IsChecked
        {
            get 
            { 
                // Checked means a non-empty stored date, independent of Active and of the
                // signature.
                return _date != null && _date.Length > 0 ; 
            }
            set 
            {
                // Runs before any value changes so the first editing step can record the
                // CheckPoint's prior state.
                Handle_StartEditing();
                if (value)
                {
                    // Checking stamps today's date with DateTime.ToString in the current culture,
                    // including the midnight time part, and the signature of the logged-in program
                    // user.
                    Date = DateTime.Today.ToString();
                    Signature = ServerBLL.ServerObject.SessionData.ProgramUser.Signature;
                }
                else
                {
                    // Unchecking clears the date, the signature and the notes to empty strings
                    // rather than null.
                    Date = String.Empty;
                    Signature = String.Empty;
                    NoteText = String.Empty;
                }
               
            }
        }
        public bool IsRbChecked
        {
            get
            {
                return _isRbChecked;
            }
            set
            {
                // Prepares the CheckPoint for editing before the radio state changes; the
                // notification fires even if the value is the same.
                Handle_StartEditing();
               _isRbChecked = value;
               OnPropertyChanged("IsRbChecked");
            }
        }
        public static string ButtonImageWithNotes
        {
            get { return _buttonImageWithNotes; }
            set { _buttonImageWithNotes = value; }
        }

        public static string ButtonImageWithoutNotes
        {
            get { return _buttonImageWithoutNotes; }
            set { _buttonImageWithoutNotes = value; }
        }
        
        public string ButtonImage
        {
            get
            {
                // The with-notes image requires an attached CheckPoint that has a SignedDate and
                // non-empty NoteText; any exception, such as a null NoteText, is reported through
                // Debug.ExceptionAlert and falls back to the plain image.
                try
                {
                    if (CheckPoint != null)
                    {
                        if ((CheckPoint.SignedDate != null) && CheckPoint.NoteText.Length > 0)
                        {
                            return ButtonImageWithNotes;
                        }
                    }
                    return ButtonImageWithoutNotes;
                }
                catch (Exception ex)
                {
                    Debug.ExceptionAlert(ex);
                    return ButtonImageWithoutNotes;
                }
            }
        }

        public bool IsHyperLink
        {
            get
            {
                // Only customer-number and customer-name columns are shown as links; a missing
                // column gives false.
                return (CheckListColumn != null && (CheckListColumn.IsCustomerNo || CheckListColumn.IsCustomerName));
            }
        }

        public bool HasNotes
        {
            get
            {
                if (CheckPoint != null)
                {
                    // Respite-claimed columns never report notes, matching ShowNotesButton.
                    return (CheckPoint.NoteText.Length > 0 && !CheckListColumn.ActivityId.Equals(Activity.IncomeTaxesRespiteClaimed));
                }
                return false;
            }
        }

        #endregion

        /// <summary>
        /// Acts only on the first edit: when a CheckPoint exists and has no OriginalBusinessObject
        /// yet, a new CheckPoint is created and filled from the current one through
        /// ObjectHelper.AssignViaReflection, so later edits leave that stored object in place.
        /// </summary>
        public void Handle_StartEditing()
        {
            if (CheckPoint != null)
            {
                if (CheckPoint.OriginalBusinessObject == null)
                {
                     Guid id = CheckPoint.CheckPointId;

                    CheckPoint.OriginalBusinessObject = new CheckPoint();
                    
                    ObjectHelper.AssignViaReflection(CheckPoint.OriginalBusinessObject, CheckPoint);
                }
            }
        }

        #endregion

        /// <summary>
        /// Renders the cell for printing according to the template the column chooses for this cell
        /// index, checklist type and short mode.
        /// </summary>
        public string GetPrintString(int checkPointCellIx, short? CheckListType, bool bShortMode)
        {
            string retVal = null;

            string template = CheckListColumn.GetTemplateName(checkPointCellIx, CheckListType, bShortMode);

            switch (template)
            {
                case "showOnlineMsg":
                case "editDate":
                case "editText":
                case "showText":
                    retVal = Text;
                    break;
                case "editDatePicker":
                    // Uses the DatePickerDate getter, so an attached CheckPoint's InfoDate is
                    // printed in the short date format when present.
                    if (DatePickerDate == null)
                        retVal = string.Empty;
                    else
                        retVal = DatePickerDate.Value.ToShortDateString();
                    break;
                case "chkActivity":
                    // Prints "X" only for an active cell with a signature.
                    retVal = (Active && !Signature.IsEmpty()) ? "X" : string.Empty;
                    break;
                case "showActivity":
                case "editActivity":
                    // Activity cells print date and signature separated by a space, and nothing
                    // when no CheckPoint is attached.
                    if (CheckPoint == null)
                        retVal = string.Empty;
                    else
                        retVal = String.Format("{0} {1}", Date, Signature);
                    break;
                case "rbActivity":
                    retVal = IsRbChecked ? "X" : string.Empty;
                    break;
                default:
                    // Unknown template names print "##" so they stand out.
                    retVal = "##";
                    break;
            }

            // Cells with a background get disabledText appended, so an "X" becomes "X|Gray".
            if (CellBackground != null)
                retVal = string.Format("{0}{1}", retVal, disabledText);

            return retVal;
        }

       
    }
}
