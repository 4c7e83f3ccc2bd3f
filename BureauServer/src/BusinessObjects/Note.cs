/*
 * Represents one customer note, which counts as correspondence when its Type is anything other
 * than Note, and as a reminder when an assigned user, due date or remind date is set. Stored
 * values sit behind properties that raise change notifications, while the Display and Sort
 * properties derive grid and print text from them and from the loaded Customer, ProgramUser and
 * AssignedToProgramUser objects. Brushes and type images are static objects assigned from outside
 * and returned unchanged. File icons come from a settable delegate and are cached per extension.
 * Validate checks the saving rules, and DateTimePart parses typed times into Date, with Midnight
 * separating an explicit 00:00 from no time.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using Util.DataTypeExtension;
using Util.Object;
using System.Diagnostics;
using Util.Diagnostics;
using System.Text.RegularExpressions;

namespace BureauServer.BusinessObjects
{
  /// <summary>Business object class that holds all logic regarding document notes</summary>

  public class Note : BusinessObject
  {
    private Guid? _customerId;
    private Guid _programUserId;
    /// <summary>
    /// The display properties read these loaded objects rather than the id properties, so they show
    /// empty text until the objects are attached.
    /// </summary>
    public Customer Customer;
    public ProgramUser ProgramUser;
    public ProgramUser AssignedToProgramUser;
    public ProgramUser ReadyProgramUser;
    public List<CheckPoint> CheckPoint;
    #region Some constructors ------------------
    public Note()
      : base()
    {
    }
    #endregion

    /// <summary>
    /// Assigned from outside; RemindBrush and ReadyBrush return these objects unchanged, so unset
    /// brushes come back as null.
    /// </summary>
    public static object BrushNormal;
    public static object BrushLate;
    public static object BrushToday;

    /// <summary>
    /// Filter categories numbered apart from TypeEnum; GetTypeOfNoteName labels them, and any value
    /// without a case is labelled #?#.
    /// </summary>
    public enum TypeOfNoteEnum : short
    {
      All = 0,
      Note = 2,
      Corr = 3,
      SMS = 4,
      Email = 5,
      Other = 6,
    }

    //-----------------------------------------------------------------------------------
    public static string GetReadyLatestName(ReadyLatestEnum readyLatest)
    {
      // OtherSelected, and any value without a case, gives an empty label.
      switch (readyLatest) {
        case ReadyLatestEnum.None: return "<Alla>";
        case ReadyLatestEnum.Today: return "Idag";
        case ReadyLatestEnum.OneWeek: return "Inom 1 vecka";
        case ReadyLatestEnum.TwoWeek: return "Inom 2 veckor";
        case ReadyLatestEnum.OneMonth: return "Inom 1 månad";
        case ReadyLatestEnum.Other: return "<Annan period...>";
        case ReadyLatestEnum.OtherSelected: return "";
        default: return "";
      }
    }

    //-----------------------------------------------------------------------------------
    public static string GetDateSelectionName(DateSelectionEnum readyLatest)
    {
      // Same scheme as GetReadyLatestName, for past periods: OtherSelected and unlisted values
      // give an empty label.
      switch (readyLatest) {
        case DateSelectionEnum.None: return "<Alla>";
        case DateSelectionEnum.Today: return "Idag";
        case DateSelectionEnum.LastWeek: return "Senaste veckan";
        case DateSelectionEnum.Last2Week: return "Senaste 2 veckorna";
        case DateSelectionEnum.LastMonth: return "Senaste månaden";
        case DateSelectionEnum.Other: return "<Annan period...>";
        case DateSelectionEnum.OtherSelected: return "";
        default: return "";
      }
    }

    //-----------------------------------------------------------------------------------
    public bool IsReminder
    {
      get
      {
        // Any one of the three being set makes the note a reminder, which switches Validate to the
        // reminder rules.
        return (AssignedToProgramUserId.HasValue || DueDate.HasValue || RemindDate.HasValue);
      }
    }

    //-----------------------------------------------------------------------------------
    // Validering som ska göras INNAN objektet sparas
    public override bool Validate(ServerBLL serverBLL)
    {
      // Earlier results are cleared first. All checks below run, so several errors can be reported
      // at once.
      ResetValidation();

      if (IsCorr) {
        // An unset Date is DateTime.MinValue, so year 1 is taken to mean no date. Only
        // correspondence needs a date, and the error is keyed to Text.
        if (Date.Year == DateTime.MinValue.Year) {
          AddErrorDescription(this.NameOf(() => Text), "Det saknas datum. Anteckningen kan inte sparas.");
        }
      }

      if (Text.IsEmpty()) {
        AddErrorDescription(this.NameOf(() => Text), "Det finns inte någon text att spara.");
      }

      // A plain note needs a customer. A reminder instead needs an assigned user, a due date and a
      // remind date, with the due date not earlier than the remind date; for example, a remind
      // date one day after the due date gives the ordering error.
      if (IsReminder == false) {
        if (_customerId.HasValue == false) {
          AddErrorDescription("#Customer", "Det saknas en kund. Anteckningen kan inte sparas.");
        }

      } else {
          if (AssignedToProgramUserId==null) {
          AddErrorDescription("#AssignedToProgramUser", "Det saknas en tilldelad medarbetare. Anteckningen kan inte sparas.");
        }

        if (DueDate == null) {
          AddErrorDescription(this.NameOf ( () => DueDate), "Det saknas datum för klar senast. Anteckningen kan inte sparas.");
        } else if (_remindDate != null) {
          if (DueDate < _remindDate) {
            AddErrorDescription(this.NameOf (() =>DueDate) , "Datum för klar senast ligger före datum för påminnelse. Anteckningen kan inte sparas.");
          }
        }

        if (_remindDate == null) {
          AddErrorDescription("#RemindDate", "Det saknas datum för påminnelse. Anteckningen kan inte sparas.");
        }
      }

      return !HasWarning;
    }

    //-----------------------------------------------------------------------------------
    public static string GetStatusName(StatusEnum status)
    {
      // NotUsed has no case and is labelled #?#.
      switch (status) {
        case StatusEnum.NotReady: return "Ej klarmarkerad";
        case StatusEnum.Ready: return "Klarmarkerad";
        default: return "#?#";
      }
    }

    //-----------------------------------------------------------------------------------
    public static string GetTypeOfNoteName(TypeOfNoteEnum typeOfNote)
    {
      switch (typeOfNote) {
        case TypeOfNoteEnum.All: return "<Alla>";
        case TypeOfNoteEnum.Note: return "Anteckning";
        case TypeOfNoteEnum.Corr: return "Korrespondens";
        case TypeOfNoteEnum.SMS: return "SMS";
        case TypeOfNoteEnum.Email: return "E-post";
        case TypeOfNoteEnum.Other: return "Övrigt";
        default: return "#?#";
      }
    }

    //-----------------------------------------------------------------------------------
    public override Guid GetUniqueId()
    {
      return NoteId;
    }

    //-----------------------------------------------------------------------------------
    public override void SetUniqueId(Guid id)
    {
      NoteId = id;
    }

    //-----------------------------------------------------------------------------------
    // Logical reference (owned by customer)
    public Guid? CustomerId
    {
      get
      {
        return _customerId;
      }
      set
      {
        _customerId = value;
        // Also notifies the customer display properties, so grid cells bound to them are read
        // again when the id changes.
        OnPropertyChanged(this.NameOf(() => CustomerId));
        OnPropertyChanged(this.NameOf(() => DisplayCustomerName));
        OnPropertyChanged(this.NameOf(() => DisplayCustomerNo));
      }
    }

    //-----------------------------------------------------------------------------------
    // Logical reference (owned by system)
    public Guid ProgramUserId
    {
      get
      {
        return _programUserId;
      }
      set
      {
        _programUserId = value;
        OnPropertyChanged(this.NameOf(() => ProgramUserId));
        OnPropertyChanged(this.NameOf(() => DisplayProgramUserSign));
      }
    }

    //-----------------------------------------------------------------------------------
    // Display text normalized to a single lined text
    public string DisplayText
    {
      get
      {
        // CRLF is replaced before a bare LF, because in the other order each CRLF would leave its
        // CR behind; for example, a CRLF b becomes "a  b".
        if (_text != null) return _text.Replace("\r\n", "  ").Replace("\n", "  ");
        else return string.Empty;
      }
    }

    public object RemindBrush
    {
      get
      {
        // A null remind date fails both comparisons and gives BrushNormal, and a ready note is
        // never shown as late or due today. Equality with DateTime.Today holds only when the
        // stored value is exactly today's midnight.
        if (_remindDate < DateTime.Today && !_ready) {
          return BrushLate;
        }else if(_remindDate == DateTime.Today && !_ready)// Be careful comparing with DateTime.Now. Works only if we are Strictly Less Than (<)
        {
          return BrushToday;
        }
        return BrushNormal;
      }
      set
      {
      }
    }

    public object ReadyBrush
    {
      get
      {
        // Only a past due date on a note that is not ready is flagged; a due date of today and a
        // null DueDate both give BrushNormal.
        if (DueDate < DateTime.Today && !_ready) { return BrushLate; }
        return BrushNormal;
      }
      set
      {
      }
    }

    // Displayed in grid when Note is a reminder
    public string DisplayCustomerName
    {
      get
      {
        if (Customer != null) {
          return this.Customer.DisplayName;
        }
        return string.Empty;
      }
    }

    // Displayed in grid when Note is a reminder
    public string DisplayCustomerNo
    {
      get
      {
        if (Customer != null) {
          return this.Customer.CustomerNo;
        }
        return string.Empty;
      }
    }

    //-----------------------------------------------------------------------------------
    public string DisplayOrgNo
    {
      get
      {
        if (Customer != null) {
          return this.Customer.OrgNo;
        } else {
          return string.Empty;
        }
      }
    }

    //-----------------------------------------------------------------------------------
    // Displayed in grid and in print
    public string DisplayProgramUserSign
    {
      get
      {
        if (ProgramUser != null) {
          return this.ProgramUser.Signature;
        }
        return string.Empty;
      }
    }

    //-----------------------------------------------------------------------------------
    // Displayed in grid and in print
    public string DisplayAssignedToProgramUserName
    {
      get
      {
        // An id without a loaded AssignedToProgramUser object shows as #, which tells it apart
        // from an unassigned note, which shows empty text.
        if (AssignedToProgramUserId.HasValue) {
          if (AssignedToProgramUser != null) {
            return AssignedToProgramUser.DisplayName;
          } else {
            return "#";
          }
        }
        return string.Empty;
      }
    }

    //-----------------------------------------------------------------------------------
    // Displayed in grid and in print
    public string DisplayAssignedToProgramUserSignature
    {
      get
      {
        // Same rule as DisplayAssignedToProgramUserName: # when the id is set but the object is
        // not loaded.
        if (AssignedToProgramUserId.HasValue) {
          if (AssignedToProgramUser != null) {
            return AssignedToProgramUser.Signature;
          } else {
            return "#";
          }
        }
        return string.Empty;
      }
    }

    //-----------------------------------------------------------------------------------
    public string DisplayMissionName
    {
      get
      {
        Mission mission;
        if (MissionId.HasValue) {
          // The name is looked up in the shared ServerBLL dictionary; an unknown id shows empty
          // text, just like an unset one.
          if (ServerBLL.MissionFromMissionIdDictionary.TryGetValue(MissionId.Value, out mission)) {
            return mission.Name;
          }
        }
        return string.Empty;
      }
    }

    public bool IsCorr
    {
      get
      {
        // Every type other than Note counts as correspondence, so SMS, Mail and OtherCorr all do.
        return ! (this.Type == TypeEnum.Note);
      }
    }

    //-----------------------------------------------------------------------------------
    public bool XamlSupport1
    {
      get
      {
        // Returns the same value as IsReminder; XamlSupport2 likewise returns IsCorr.
        return this.IsReminder;
      }
    }

    public bool XamlSupport2
    {
      get
      {
        return this.IsCorr;
      }
    }

    //-----------------------------------------------------------------------------------
    public string DateAndTime
    {
      get
      {
        // Goes through DateTimePart, so an explicit midnight shows as 00:00, while a note without
        // a time shows the date alone.
        string time = this.DateTimePart;

        if (time.IsEmpty()) {
          return this.Date.ToShortDateString();
        } else {
          return string.Format("{0} {1}", this.Date.ToShortDateString(), time);
        }
      }
    }

    //-----------------------------------------------------------------------------------
    public string SortType
    {
      get
      {
        // Type label used for sorting; an unlisted type gives empty text.
        switch (this.Type) {
          case Note.TypeEnum.Note:
            return "Anteckning";
          case Note.TypeEnum.SMS:
            return "SMS";
          case Note.TypeEnum.Mail:
            return "E-mail";
          case Note.TypeEnum.OtherCorr:
            return "Övrigt";
          default:
            return string.Empty;
        }
      }
    }

    //-----------------------------------------------------------------------------------
    public string SortDateAndTime
    {
      get
      {
        if (this.DateTimePart.IsEmpty()) {
          return this.Date.ToShortDateString();
        } else {
          // Unlike DateAndTime, the time here is formatted from Date with ToShortTimeString, so an
          // explicit midnight appears in the current culture's short time format.
          return string.Format("{0} {1}", this.Date.ToShortDateString(), this.Date.ToShortTimeString());
        }
      }
    }



    //-----------------------------------------------------------------------------------
    public string DisplaySender
    {
      get
      {
        // Sender and Receiver show only for correspondence; plain notes show empty text.
        if (this.IsCorr) return this.Sender;
        return string.Empty;
      }
    }

    //-----------------------------------------------------------------------------------
    public string DisplayReceiver
    {
      get
      {
        if (this.IsCorr) return this.Receiver;
        return string.Empty;
      }
    }

    public static object TypeImageNote { get; set; }

    //-----------------------------------------------------------------------------------
    public static object TypeImageSMS { get; set; }

    //-----------------------------------------------------------------------------------
    public static object TypeImageEmail { get; set; }

    //-----------------------------------------------------------------------------------
    public static object TypeImageOther { get; set; }

    //-----------------------------------------------------------------------------------
    public object TypeImage
    {
      get
      {
        // Unlisted types fall back to the note image, and the setter discards values.
        switch (this.Type) {
          case Note.TypeEnum.Note:
            return TypeImageNote;
          case Note.TypeEnum.SMS:
            return TypeImageSMS;
          case Note.TypeEnum.Mail:
            return TypeImageEmail;
          case Note.TypeEnum.OtherCorr:
            return TypeImageOther;
          default:
            return TypeImageNote;
        }
      }
      set
      {
      }
    }

    //-----------------------------------------------------------------------------------
    public delegate object GetIconObjectFromExtensionDelegate(string ext);
    /// <summary>
    /// Set from outside to turn an upper-cased extension into an icon object; while it is null,
    /// FileImage stores null in the cache for each new extension.
    /// </summary>
    public static GetIconObjectFromExtensionDelegate GetIconObjectFromExtensionMethod = null;
    public static Dictionary<string, object> FileBitmaps { get; set; }

    //-----------------------------------------------------------------------------------
    public object FileImage
    {
      get
      {
        // A note with no attached file has no image.
        if (this.AttachedFile.IsEmpty()) return null;
        // The extension is upper-cased, so report.pdf and REPORT.PDF share one cache entry, .PDF.
        string ext = Path.GetExtension(AttachedFile).ToUpper();
        // The cache is created on first use and is shared by all notes, since it is static.
        if (FileBitmaps == null) FileBitmaps = new System.Collections.Generic.Dictionary<string, object>();
        object objectFromExtension;
        // On a miss, the result is stored whether or not the delegate ran. If the delegate or Add
        // throws, the error goes to ExceptionAlert and null is returned without caching.
        if (FileBitmaps.TryGetValue(ext, out objectFromExtension) == false) {
          try {
            if (GetIconObjectFromExtensionMethod != null) {
              objectFromExtension = GetIconObjectFromExtensionMethod(ext);
            }

            FileBitmaps.Add(ext, objectFromExtension);
          } catch (Exception ex) {
            Util.Diagnostics.Debug.ExceptionAlert(ex);
            objectFromExtension = null;
          }
        }
        return objectFromExtension;
      }
    }

    public enum StatusEnum : short
    {
      NotUsed = 0,
      NotReady = 1,
      Ready = 2
    }

    public enum TypeEnum : short
    {
      Note = 100,
      SMS = 200,
      Mail = 300,
      OtherCorr = 400
    }


    //-----------------------------------------------------------------------------------
    public static void AdjustLength(ref string subject, ref string text, ref string sender, ref string receiver)
    {
      // The subject is put before the text, separated by a blank line, before the length check, so
      // it counts toward the 6000 limit; for example, subject Hi and text Ok become Hi, CRLF,
      // CRLF, Ok. Sender and receiver are checked separately against 100. Each value over its
      // limit is passed to Truncate with the limit minus three. Sender and receiver must not be
      // null, because their Length is read.
      text = string.Format("{0}\r\n\r\n{1}", subject, text);
      if (text.Length > 6000) text = text.Truncate(6000 - 3);
      if (sender.Length > 100) sender = sender.Truncate(100 - 3);
      if (receiver.Length > 100) receiver = receiver.Truncate(100 - 3);
    }

    private Guid _noteId;

    // Primary key
    public Guid NoteId
    {
      get { return _noteId; }
      set { _noteId = value; OnPropertyChanged("NoteId"); }
    }

    // Date and (for corr) time for the note
    private DateTime _date;

    public DateTime Date
    {
      get
      {
        return _date;
      }
      set
      {
        _date = value;
        OnPropertyChanged("Date");
      }
    }

    public bool ValidTime(string time)
    {
      // Dots are allowed as separators by turning them into colons first, so 9.30 is checked as
      // 9:30.
      time = time.Replace('.', ':');
      string pattern;
      // three digits without separator are rejected
      // 123, 930 etc
      pattern = @"^((\d){3})$";
      // Three bare digits such as 930 would otherwise pass the pattern below as hour 9 and minute
      // 30. Without this refusal, GetTimeFromString would call Substring(3, 2) on a
      // three-character string and throw.
      if (Regex.IsMatch(time, pattern)) {
        return false;
      }

      // this will match the numeric time in HH:mm representation 
      pattern = @"^([0]|[0][0]|[1-9]|0[1-9]|1[0-9]|2[0-3]){1}(:{0,1}[0-5][0-9]){1}$";
      return Regex.IsMatch(time, pattern);
    }

    private bool GetTimeFromString(string time, out int hours, out int minutes)
    {
      // Outputs start at zero. The method returns true with 0 and 0 for blank input, false for an
      // invalid time, and otherwise true with the parsed hours and minutes.
      hours = 0;
      minutes = 0;

      time = time.Trim();
      // Blank input is a valid "no time" and succeeds with 00:00.
      if (time.IsEmpty()) return true;
      if (!ValidTime(time)) return false;

      string pattern;

      // four digits without separator
      // 1200 or  1234 etc
      pattern = @"^((\d){4})$";
      // Four bare digits get a dot after the hours, so 0930 becomes 09.30.
      if (Regex.IsMatch(time, pattern)) {
        time = time.Insert(2, ".");
      }

      time = time.Replace(':', '.');
      // After this normalising, a length of 4 means a one-digit hour such as 9.30. It is padded to
      // 09.30 so that the fixed Substring positions 0 and 3 hold the hours and minutes.
      if (time.Length == 4) {
        time = "0" + time;
      }
      if (int.TryParse(time.Substring(0, 2), out hours) && int.TryParse(time.Substring(3, 2), out minutes)) {
        return true;
      }

      // Reset so that callers never see half-parsed values when the method fails.
      hours = 0;
      minutes = 0;
      return false;
    }

    public static string GetTime(DateTime dt, bool handleZeroValueAsMidnight)
    {

      string time = dt.ToShortTimeString();
      // Only hours and minutes are tested, so seconds are ignored. A zero time gives 00:00 or
      // empty text depending on the flag; any other time gives the culture's short time format.
      if (dt.TimeOfDay.Hours == 0 && dt.TimeOfDay.Minutes == 0) {
        if (handleZeroValueAsMidnight) {
          return "00:00";
        } else {
          return string.Empty;
        }
      }
      return dt.ToShortTimeString();
    }

    // Part of the date and time compound
    public string DateTimePart
    {
      get
      {
        // Midnight decides whether a 00:00 time shows as 00:00 or as no time.
        return GetTime(this._date, this._midnight);
      }
      set
      {
        int hours;
        int minutes;
        // Input that fails to parse is ignored, and Date keeps its old time.
        if (GetTimeFromString(value, out hours, out minutes)) {
          // Records that a time was typed and was 00:00. Typing 00:00 sets it and blank input
          // clears it, although both store hour 0 and minute 0.
          Midnight = !value.IsEmpty() && hours == 0 && minutes == 0;
          // The date part is kept and seconds reset to 0; the change is announced under Date, not
          // DateTimePart.
          _date = new DateTime(_date.Year, _date.Month, _date.Day, hours, minutes, 0);
          OnPropertyChanged(this.NameOf(() => Date));
        }
      }
    }

    // Note text
    private string _text;

    public string Text
    {
      get
      {
        return _text;
      }
      set
      {
        _text = value;
        OnPropertyChanged("Text");
      }
    }

    // Indication since when the note is active, not set for corr
    private DateTime? _remindDate;

    // Indication since when the note is active, not set for corr
    public DateTime? RemindDate
    {
      get
      {
        return _remindDate;
      }
      set
      {
        _remindDate = value;
        OnPropertyChanged("RemindDate");
      }
    }

    private Guid? _missionId;
    // Logical reference (owned by customer)
    public Guid? MissionId
    {
      get
      {
        return _missionId;
      }
      set
      {
        _missionId = value;
        OnPropertyChanged("MissionId");
      }
    }

    // Flagga som indikerar att Notisen är klarmarkerad
    private bool _ready;

    public bool Ready
    {
      get
      {
        return _ready;
      }
      set
      {
        _ready = value;
        OnPropertyChanged("Ready");
      }
    }

    // Ska klaras senast
    private DateTime? _dueDate;

    public DateTime? DueDate
    {
      get
      {
        return _dueDate;
      }
      set
      {
        _dueDate = value;
        OnPropertyChanged("DueDate");
      }
    }

    private DateTime? _readyDate;
    private Guid? _assignedToProgramUserId;
    private Guid? _readyProgramUserId;

    // Uträknat datum när det är dags för in
    public DateTime? ReadyDate
    {
      get
      {
        return _readyDate;
      }
      set
      {
        _readyDate = value;
        OnPropertyChanged("ReadyDate");
      }
    }

    // Logical reference (owned by system)
    // Användaren som ska meddelas
    public Guid? AssignedToProgramUserId
    {
      get
      {
        return _assignedToProgramUserId;
      }
      set
      {
        _assignedToProgramUserId = value;
        OnPropertyChanged("AssignedToProgramUserId");
      }
    }

    // Logical reference (owned by system)
    // Den user som klarmarkerat påminnelsen
    public Guid? ReadyProgramUserId
    {
      get
      {
        return _readyProgramUserId;
      }
      set
      {
        _readyProgramUserId = value;
        OnPropertyChanged("ReadyProgramUserId");
      }
    }

    // Avsändare
    private string _sender;

    public string Sender
    {
      get
      {
        return _sender;
      }
      set
      {
        _sender = value;
        OnPropertyChanged("Sender");
      }
    }
    // Mottagare
    private string _receiver;

    public string Receiver
    {
      get
      {
        return _receiver;
      }
      set
      {
        _receiver = value;
        OnPropertyChanged("Receiver");
      }
    }

    // The type
    private TypeEnum _type = TypeEnum.Note;

    public TypeEnum Type
    {
      get
      {
        return _type;
      }
      set
      {
        _type = value;
        OnPropertyChanged("Type");
      }
    }

    public static string GetTypeName(TypeEnum status)
    {
      // Mail gets a different label here than in SortType, and unlisted values give empty text.
      switch (status) {
        case TypeEnum.Note:
          return "Anteckning";
        case TypeEnum.SMS:
          return "SMS";
        case TypeEnum.Mail:
          return "E-post";
        case TypeEnum.OtherCorr:
          return "Övrigt";
        default:
          return "";
      }
    }
    // Namn på fil i arkivet
    private string _attachedFile;

    public string AttachedFile
    {
      get
      {
        return _attachedFile;
      }
      set
      {
        _attachedFile = value;
        OnPropertyChanged("AttachedFile");
      }
    }
    // Indikation att datum är midnatt
    private bool _midnight;

    public bool Midnight
    {
      get
      {
        return _midnight;
      }
      set
      {
        _midnight = value;
        OnPropertyChanged("Midnight");
      }
    }

    // Filnamn
    public string Value2PrintAttachedFile { get; set; }

  }
}
