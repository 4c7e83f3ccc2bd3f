/*
 * Keeps one program user's settings as strings. The named properties save each assignment through
 * ServerBLL.ServerObject.ProgramUserAppSettings.SaveChangedSetting unless IsDuringLoad is set.
 * Label and binder label printing options are each packed into one delimited string and read back
 * by position. Grid column, sort, grouping and check list settings live in SettingsDictionary
 * under a prefix-plus-label key. Store methods update the dictionary and save at once, Get methods
 * return an empty string for a missing key, and Delete methods touch only the dictionary, while
 * RestoreOriginalColumnSettings also deletes on the server.
 */
using System;
using System.Collections.Generic;
using Util.DataTypeExtension;

namespace BureauServer.BusinessObjects
{
    // Alla properties måste vara string, annars kommer databindningarna
    // i WPF inte att fungera korrekt. :-(
    public class ProgramUserAppSettings
    {
        /// <summary>
        /// Key prefixes for SettingsDictionary. Those ending in a space are followed by a caller's
        /// label, e.g. ColumnSettingsLabel plus "Customers" gives "ColData Customers". The group
        /// labels have no trailing space.
        /// </summary>
        public static string ColumnSettingsLabel = "ColData ";
        public static string ColumnSortSettingsLabel = "ColSort ";
        public static string GroupCustomersLabel = "GroupCustomers";
        public static string GroupCheckListCustomersLabel = "GroupCheckListCustomers";
        public static string GroupAnnualReportCustomersLabel = "GroupAnnualReportCustomers";
        public static string GroupIncomeTaxCustomersLabel = "GroupIncomeTaxCustomers";
        public static string GroupRespiteCustomersLabel = "GroupRespiteCustomers";
        public static string CheckListSelectionSettingsLabel = "SelChList ";
        public static string ShowShortModeSettingsLabel = "ShModeChList ";

        internal bool IsDuringLoad = false;

        /// <summary>
        /// Defaults to five; the value is kept as text and converted by GetReminderDaysBefore.
        /// </summary>
        string _reminderDaysBefore = "5";
        public string ReminderDaysBefore {
            get {
                return _reminderDaysBefore;
            }
            set {
                _reminderDaysBefore = value;
                HandlePropertyChanged("ReminderDaysBefore");
            }
        }

        /// <summary>
        /// Kan vara null.
        /// </summary>
        internal int? GetReminderDaysBefore()  {
            // Null and empty both give null, and "5" gives 5, while text such as "abc" or " "
            // makes Convert.ToInt32 throw FormatException.
            if (_reminderDaysBefore != null && !_reminderDaysBefore.Equals(string.Empty)) {
                return Convert.ToInt32(_reminderDaysBefore);
            } else {
                return null;
            }
        }




        /// <summary>
        /// Settings för etikettutskrifter.
        /// Antal kolumner (0), antal rader (1), vänstermarginal (2), högermarginal (3), toppmarginal (4), bottenmarginal (5), adressera till (6).
        /// </summary>
        string _LabelSettings = "3;8;5;5;0;0;0";
        /// <summary>
        /// Settings för etikettutskrifter.
        /// Antal kolumner (0), antal rader (1), vänstermarginal (2), högermarginal (3), toppmarginal (4), bottenmarginal (5), adressera till (6).
        /// </summary>
        public string LabelSettings {
            get {
                return _LabelSettings;
            }
            set {
                _LabelSettings = value;
                HandlePropertyChanged("LabelSettings");
            }
        }
        /// <summary>
        /// Settings för etikettutskrifter.
        /// Antal kolumner (0), antal rader (1), vänstermarginal (2), högermarginal (3), toppmarginal (4), bottenmarginal (5), adressera till (6).
        /// </summary>
        public void SetLabelSettings(int noOfCols, int noOfRows, int leftMargin, int rightMargin, int topMargin, int bottomMargin, int sendTo) {
            // Writes the seven values in the index order the getters below read, so the order here
            // and the indices passed to GetLabelSetting must stay in step.
            LabelSettings = string.Format("{0};{1};{2};{3};{4};{5};{6}",  // Inte längre "Metrisk" med...
                noOfCols, noOfRows, leftMargin, rightMargin, topMargin, bottomMargin, sendTo);
        }
        /// <summary>
        /// Splits the string on every call. With the default "3;8;5;5;0;0;0", index 1 gives 8 rows.
        /// A string with fewer than index + 1 segments throws IndexOutOfRangeException, and a
        /// non-integer segment throws FormatException.
        /// </summary>
        private int GetLabelSetting(int index) {
            string[] array = LabelSettings.Split(';');
            return Convert.ToInt32(array[index]);
        }
        public int GetNoOfCols() {
            return GetLabelSetting(0);
        }
        public int GetNoOfRows() {
            return GetLabelSetting(1);
        }
        public int GetLeftMargin() {
            return GetLabelSetting(2);
        }
        public int GetRightMargin() {
            return GetLabelSetting(3);
        }
        public int GetTopMargin() {
            return GetLabelSetting(4);
        }
        public int GetBottomMargin() {
            return GetLabelSetting(5);
        }
        public int GetSendTo() {
            return GetLabelSetting(6);
        }


        // Settings för etikettutskrifter till pärmrygg.
        string binderLabelSettings = "<Kundnamn>\n<Kundnummer>\n<Orgnr/Persnr>\n<Räkenskapsår>\n\n\nTrue";
        public string BinderLabelSettings {
            get {
                return this.binderLabelSettings;
            }
            set {
                this.binderLabelSettings = value;
                HandlePropertyChanged("BinderLabelSettings");
            }
        }


        /// <summary>
        /// wideBinder is written as True or False, which GetBinderWide reads back. A newline inside
        /// any text argument adds a line and shifts every later index.
        /// </summary>
        public void SetBinderLabelSettings(string headerText, string binderText1, string binderText2, string binderText3, string footerText, string logotypePath, bool wideBinder) {
            BinderLabelSettings = String.Format("{0}\n{1}\n{2}\n{3}\n{4}\n{5}\n{6}",
                                                headerText, binderText1, binderText2, binderText3, footerText, logotypePath, wideBinder);
        }
        /// <summary>
        /// Returns the raw line; an index past the last line throws IndexOutOfRangeException.
        /// </summary>
        private string GetBinderLabelSetting(int index) {
            string[] array = BinderLabelSettings.Split('\n');
            return array[index];
        }
        public string GetBinderHeaderText() {
            return GetBinderLabelSetting(0);
        }
        public string GetBinderText1() {
            return GetBinderLabelSetting(1);
        }
        public string GetBinderText2() {
            return GetBinderLabelSetting(2);
        }
        public string GetBinderText3() {
            return GetBinderLabelSetting(3);
        }
        public string GetBinderFooterText() {
            return GetBinderLabelSetting(4);
        }
        public string GetBinderLogotypePath() {
            return GetBinderLabelSetting(5);
        }
        public bool GetBinderWide() {
            // Any failure, whether a missing seventh line or text that is not true or false in any
            // letter case, falls back to true.
            try {
                return Convert.ToBoolean(GetBinderLabelSetting(6));
            } catch {
            }
            return true;
        }


        string _lastUsedCheckList = string.Empty;
        public string LastUsedCheckList {
            get {
                return _lastUsedCheckList;
            }
            set {
                _lastUsedCheckList = value;
                HandlePropertyChanged("LastUsedCheckList");
            }
        }


        /// <summary>
        /// These selection strings all start empty and, like the other string properties, are saved
        /// on every assignment, even when the value is unchanged.
        /// </summary>
        string _selectionCustomer = string.Empty;
        public string SelectionCustomer {
            get {
                return _selectionCustomer;
            }
            set {
                _selectionCustomer = value;
                HandlePropertyChanged("SelectionCustomer");
            }
        }

        string _selectionIncomeTaxSend = string.Empty;
        public string SelectionIncomeTaxSend {
            get {return _selectionIncomeTaxSend;}
            set {
                _selectionIncomeTaxSend = value;
                HandlePropertyChanged("SelectionIncomeTaxSend");
            }
        }

        string _selectionAnnualReportSend = string.Empty;
        public string SelectionAnnualReportSend {
            get {return _selectionAnnualReportSend;}
            set {
                _selectionAnnualReportSend = value;
                HandlePropertyChanged("SelectionAnnualReportSend");
            }
        }

        string _selectionRespite = string.Empty;
        public string SelectionRespite {
            get {return _selectionRespite;}
            set {
                _selectionRespite = value;
                HandlePropertyChanged("SelectionRespite");
            }
        }

        string _selectionTaskNotice = string.Empty;
        public string SelectionTaskNotice {
            get {
                return _selectionTaskNotice;
            }
            set {
                _selectionTaskNotice = value;
                HandlePropertyChanged("SelectionTaskNotice");
            }
        }

        string _selectionPerson = string.Empty;
        public string SelectionPerson {
            get {
                return _selectionPerson;
            }
            set {
                _selectionPerson = value;
                HandlePropertyChanged("SelectionPerson");
            }
        }

        string _selectionCustomerNotes = string.Empty;
        public string SelectionCustomerNotes {
            get {return _selectionCustomerNotes;}
            set {
                _selectionCustomerNotes = value;
                HandlePropertyChanged("SelectionCustomerNotes");
            }
        }

        string _selectionToDoList = string.Empty;
        public string SelectionToDoList {
            get {return _selectionToDoList;}
            set {
                _selectionToDoList = value;
                HandlePropertyChanged("SelectionToDoList");
            }
        }

        /// <summary>
        /// The field is public, so callers can also change it directly, which bypasses the save
        /// made by StoreSettingsDictionary.
        /// </summary>
        public Dictionary<string, string> SettingsDictionary = new Dictionary<string, string>();

        /// <summary>
        /// Returns true when the label begins with any of the nine static prefixes, so a full key
        /// such as "SelChList Main" matches; a null label throws NullReferenceException.
        /// </summary>
        internal bool IsSettingForDictionary(string label) {
            return label.StartsWith(ColumnSettingsLabel) || 
                label.StartsWith(ColumnSortSettingsLabel) ||
                label.StartsWith(GroupCustomersLabel) ||
                label.StartsWith(GroupCheckListCustomersLabel) ||
                label.StartsWith(GroupAnnualReportCustomersLabel) ||
                label.StartsWith(GroupIncomeTaxCustomersLabel) ||
                label.StartsWith(GroupRespiteCustomersLabel) ||
                label.StartsWith(CheckListSelectionSettingsLabel) ||
                label.StartsWith(ShowShortModeSettingsLabel);
        }

        public bool StoreColumnSettings(string label, string value) {
            return StoreSettingsDictionary(ColumnSettingsLabel, label, value);
        }

        public bool StoreColumnSortSettings(string label, string value) {
            return StoreSettingsDictionary(ColumnSortSettingsLabel, label, value);
        }
        /// <summary>
        /// Unlike the other Store methods, label becomes the whole key with an empty suffix; true
        /// is stored as "1" and false as "0".
        /// </summary>
        public bool StoreGroupCustomers(string label, bool useGrouping) {
            string strUseGrouping = useGrouping ? "1" : "0";
            return StoreSettingsDictionary(label, string.Empty, strUseGrouping);
        }

        /// <summary>
        /// Stores "1" for short mode and "0" otherwise; GetCheckListShowMode reads it back as a
        /// nullable bool.
        /// </summary>
        public bool StoreCheckListShowMode(string label, bool isShortSelected) {
            string strIsShortSelcted = isShortSelected ? "1" : "0";
            return StoreSettingsDictionary(ShowShortModeSettingsLabel, label, strIsShortSelcted);
        }

        public bool StoreCheckListSelection(string label, string value) {
            return StoreSettingsDictionary(CheckListSelectionSettingsLabel, label, value);
        }

        /// <summary>
        /// Removing an existing key first avoids the ArgumentException that Add throws on a
        /// duplicate, so a repeated store overwrites. The save runs even while IsDuringLoad is
        /// true, and the method returns true in every case. Example: prefix "ColSort " and label
        /// "Customers" store and save under "ColSort Customers".
        /// </summary>
        public bool StoreSettingsDictionary(string prefix, string label, string value) {
            string existingValue;
            if (SettingsDictionary.TryGetValue(prefix + label, out existingValue)) {
                SettingsDictionary.Remove(prefix + label);
            }
            SettingsDictionary.Add(prefix + label, value);
            ServerBLL.ServerObject.ProgramUserAppSettings.SaveChangedSetting(prefix + label, value);
            return true;
        }

        public string GetColumnSettings(string label) {
            return GetSettingsDictionary(ColumnSettingsLabel, label);
        }

        public string GetColumnSortSettings(string label) {
            return GetSettingsDictionary(ColumnSortSettingsLabel, label);
        }
        /// <summary>
        /// A missing key gives an empty string and so false; only "1" means grouping is on.
        /// </summary>
        public bool GetGroupCustomers(string label) {
            string value = GetSettingsDictionary(label, string.Empty);

            if (value.Equals(string.Empty)) return false;
            return value.Equals("1") ? true : false;
        }
        /// <summary>
        /// There are three outcomes: a missing key gives null, "1" gives true, and any other stored
        /// text gives false.
        /// </summary>
        public bool? GetCheckListShowMode(string label) {
            string value = GetSettingsDictionary(ShowShortModeSettingsLabel, label);
            if (value.Equals(string.Empty)) return null;
            return value.Equals("1") ? true : false;
        }

        public string GetCheckListSelection(string label) {
            return GetSettingsDictionary(CheckListSelectionSettingsLabel, label);
        }

        /// <summary>
        /// A stored empty string and a missing key both return string.Empty, so callers cannot tell
        /// them apart.
        /// </summary>
        public string GetSettingsDictionary(string prefix, string label) {
            string value;
            if (SettingsDictionary.TryGetValue(prefix + label, out value)) {
                return value;
            } else {
                return string.Empty;
            }
        }

        public void DeleteColumnSettings(string label) {
            DeleteSettingsDictionary(ColumnSettingsLabel, label);
        }

        public void DeleteColumnSortSettings(string label) {
            DeleteSettingsDictionary(ColumnSortSettingsLabel, label);
        }

        public void DeleteCheckListSelection(string label) {
            DeleteSettingsDictionary(CheckListSelectionSettingsLabel, label);
        }

        /// <summary>
        /// Removes the entry only from SettingsDictionary, with no call to ServerBLL; a missing key
        /// is ignored because Dictionary.Remove just returns false.
        /// </summary>
        public void DeleteSettingsDictionary(string prefix, string label) {
            SettingsDictionary.Remove(prefix + label);
        }

        /// <summary>
        /// Clears both the column entry and the sort entry for the label. Each is removed from the
        /// dictionary and through DeleteDataGridSetting, using the same prefixed keys the Store
        /// methods save under.
        /// </summary>
        public void RestoreOriginalColumnSettings(string label) {
            SettingsDictionary.Remove(ColumnSettingsLabel + label);
            ServerBLL.ServerObject.ProgramUserAppSettings.DeleteDataGridSetting(ColumnSettingsLabel + label);
            SettingsDictionary.Remove(ColumnSortSettingsLabel + label);
            ServerBLL.ServerObject.ProgramUserAppSettings.DeleteDataGridSetting(ColumnSortSettingsLabel + label);
        }

        /// <summary>
        /// Reads the just-set property back by name with reflection. The name must match a public
        /// property exactly, or GetValue is called on null and throws NullReferenceException.
        /// Nothing is saved while IsDuringLoad is true.
        /// </summary>
        void HandlePropertyChanged(string propName) {
            if (!IsDuringLoad) {
                System.Reflection.PropertyInfo info = GetType().GetProperty(propName);
                object o = info.GetValue(this, null);

                ServerBLL.ServerObject.ProgramUserAppSettings.SaveChangedSetting(propName, o);                
            }
        }
    }
}
