/*
 * Keeps a selection's settings as one text of name=value pairs joined by '¤', and restores them by
 * reflection. StoreValue reads a named property of the concrete subclass and appends its pair to a
 * shared builder; SaveSelection writes the accumulated text to the ProgramUserAppSettings property
 * named by GetStorageLabel. LoadSelection does the reverse: it resets the subclass, splits the
 * text, and sets each property through SetValue while LockSelectionUpdate is true, then calls
 * AdjustValuesAfterLoad. Call ResetStorage before storing a fresh set, because StoreValue only
 * appends.
 */
using System;
using System.ComponentModel;
using System.Text;
using System.Reflection;
using BureauServer.BusinessObjects;
using Util.Diagnostics;

namespace BureauServer.Selections
{
    /// <summary>Used for all selections</summary>
    public abstract class SelectionBase : INotifyPropertyChanged
    {
        /// <summary>
        /// Accumulates pairs across StoreValue calls until ResetStorage replaces it with an empty
        /// builder.
        /// </summary>
        private StringBuilder _selectionStorage = new StringBuilder();

        public enum RBUseSelection
        {
            UseSelection,
            NoSelection
        }

        /// <summary>
        /// One backing value shared by UseSelection, UseSelectionRB and UseSelectionRB_2, so
        /// setting any of them changes all three.
        /// </summary>
        private RBUseSelection _useSelectionRB = RBUseSelection.UseSelection;
        private bool _lockSelectionUpdate = false;

        /// <summary>Label for storage in ProgramUserSettings</summary>
        /// <returns>Storage label</returns>
        public abstract string GetStorageLabel();
        /// <summary>Reset all values to default</summary>
        public abstract void ResetSelection();

        public virtual bool UseSelection
        {
            get { return _useSelectionRB == RBUseSelection.UseSelection; }
            // Both notification names are raised even when the value does not change, so views
            // bound to either RB property refresh.
            set
            {
                if (value == true)
                {
                    _useSelectionRB = RBUseSelection.UseSelection;
                    OnPropertyChanged("UseSelectionRB");
                    OnPropertyChanged("UseSelectionRB_2");
                }
                else
                {
                    _useSelectionRB = RBUseSelection.NoSelection;
                    OnPropertyChanged("UseSelectionRB");
                    OnPropertyChanged("UseSelectionRB_2");
                }
            }
        }

        public RBUseSelection UseSelectionRB
        {
            get { return _useSelectionRB; }
            // Raises only its own name, so a binding to UseSelectionRB_2 is not told about this
            // change.
            set
            {
                if (_useSelectionRB == value) return;
                _useSelectionRB = value;
                OnPropertyChanged("UseSelectionRB");
            }
        }
        public RBUseSelection UseSelectionRB_2
        {
            get { return _useSelectionRB; }
            set
            {
                if (_useSelectionRB == value) return;
                _useSelectionRB = value;
                OnPropertyChanged("UseSelectionRB_2");
            }
        }

        #region PropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        #region Methods

        public string GetExpanderHeaderText()
        {
            // The header text depends only on UseSelection.
            if (this.UseSelection)
                return "_Urval används";
            return "_Urval";
        }

        /// <summary>Use this to check if you are attempting to update a selection field which is locked</summary>
        public bool IsSelectionLockedForUpdate()
        {
            return LockSelectionUpdate;
        }

        /// <summary>
        /// LoadSelection sets this to true while it assigns properties, so subclass setters can
        /// check IsSelectionLockedForUpdate and skip side effects during a load.
        /// </summary>
        public bool LockSelectionUpdate
        {
            get { return _lockSelectionUpdate; }
            set { _lockSelectionUpdate = value; }
        }

        /// <summary>
        /// Joins display text with single spaces; for example, "A" then "B" gives "A B", with no
        /// leading space on the first item.
        /// </summary>
        public void AddSelection(StringBuilder sb, string newSelectionText)
        {
            if (sb.Length > 0)
                sb.Append(" ");
            sb.Append(newSelectionText);
        }

        #region Store

        private char GetSelectionListSep
        {
            get { return '¤'; }
        }

        private char GetAssignValueSep
        {
            get { return '='; }
        }

        internal string GetSelectionString()
        {
            return _selectionStorage.ToString();
        }

        public void ResetStorage()
        {
            _selectionStorage = new StringBuilder();
        }

        private void AddStringSelectionStorage(string name, string value)
        {
            if (_selectionStorage.Length > 0)
                _selectionStorage.Append(GetSelectionListSep);

            // Any '¤' inside a value becomes a space, so a value cannot split the list on load. An
            // '=' is kept, though, and LoadSelection needs each item to split into exactly two
            // parts.
            value = value.Replace(GetSelectionListSep.ToString(), " ");
            _selectionStorage.Append(name);
            _selectionStorage.Append(GetAssignValueSep);
            _selectionStorage.Append(value);
        }

        public void StoreValue(string propName)
        {
            // Unknown property names and null values are skipped and store nothing.
            PropertyInfo pi = this.GetType().GetProperty(propName);
            if (pi == null)
                return;

            object value = pi.GetValue(this, null);
            if (value == null)
                return;

            if (pi.PropertyType.IsEnum)
            {
                // Enums backed by Int16 or Int32 are stored as their number, for example "2".
                // Other enums fall through and are stored by name via ToString. Enum.Parse in
                // SetValue accepts either form.
                if (Enum.GetUnderlyingType(pi.PropertyType) == typeof(System.Int16) ||
                     Enum.GetUnderlyingType(pi.PropertyType) == typeof(System.Int32))
                {
                    short valueInt16;
                    if (Enum.GetUnderlyingType(pi.PropertyType) == typeof(System.Int16))
                    {
                        valueInt16 = (short)pi.GetValue(this, null);
                        AddStringSelectionStorage(propName, valueInt16.ToString());
                    }
                    else
                    {
                        int value2 = (int)pi.GetValue(this, null);
                        AddStringSelectionStorage(propName, value2.ToString());
                    }
                    return;
                }
            }

            // A bool stores "True" or "False", which Convert.ToBoolean reads back. A DateTime uses
            // ToString in the current culture, and DateTime.Parse reads it back in that culture.
            AddStringSelectionStorage(propName, value.ToString());
            return;
        }
        #endregion

        #region Load

        public void LoadSelection(string selectionString)
        {
            // Every load starts from defaults, so properties missing from the text keep their
            // reset values. An empty string ends here without calling AdjustValuesAfterLoad.
            this.ResetSelection();
            if (selectionString == string.Empty)
                return;

            // Keeps the caller's lock state so the finally block can restore it rather than force
            // it back to false.
            bool lockSelection = LockSelectionUpdate;
            try
            {
                this.LockSelectionUpdate = true;
                string[] sa = selectionString.Split(GetSelectionListSep);
                foreach (string sText in sa)
                {
                    string[] splitItem = sText.Split(GetAssignValueSep);
                    // A malformed item stops the load. Pairs set before it stay applied, and
                    // AdjustValuesAfterLoad is not called.
                    if (splitItem.Length != 2)
                    {
                        LockSelectionUpdate = lockSelection;
                        return; // Do not adjust anything if error in splittning
                    }

                    // For example, "A=1¤B=x" sets property A from "1" and then property B from
                    // "x".
                    this.SetValue(splitItem[0], splitItem[1]);
                }
            }
            finally
            {
                this.LockSelectionUpdate = lockSelection;
            }
            // Runs only after every pair has loaded, with the lock already restored.
            AdjustValuesAfterLoad();
        }

        public virtual void AdjustValuesAfterLoad()
        {
        }
        
        private void SetValue(string propertyName, string newValue)
        {
            try
            {
                // Unknown names and property types not listed below are ignored silently.
                PropertyInfo pi = GetType().GetProperty(propertyName);
                if (pi == null)
                    return;

                Type tp = pi.PropertyType;
                if (tp == typeof(string))
                {
                    pi.SetValue(this, newValue, null);
                }
                else if (tp == typeof(bool))
                {
                    pi.SetValue(this, Convert.ToBoolean(newValue), null);
                }
                else if (tp == typeof(Guid))
                {
                    Guid guidt = new Guid(newValue);
                    pi.SetValue(this, guidt, null);
                }
                else if (tp == typeof(Guid?))
                {
                    Guid? guidt = new Guid(newValue);
                    pi.SetValue(this, guidt, null);
                }
                else if (tp == typeof(Int16))
                {
                    pi.SetValue(this, Convert.ToInt16(newValue), null);
                }
                else if (tp == typeof(Int32))
                {
                    pi.SetValue(this, Convert.ToInt32(newValue), null);
                }
                else if (tp == typeof(DateTime))
                {
                    pi.SetValue(this, DateTime.Parse(newValue), null);
                }
                else if (tp == typeof(DateTime?))
                {
                    pi.SetValue(this, DateTime.Parse(newValue), null);
                }
                else if (tp.IsEnum)
                {
                    object o = Enum.Parse(tp, newValue);
                    pi.SetValue(this, o, null);
                }
            }
            catch (Exception exc)
            {
                // Each failing pair, such as a bad Guid or date, is reported here and swallowed,
                // so the remaining pairs still load.
                Debug.ExceptionAlert(exc);
            }
        }

        private void SetProgramUserAppSettingsValue(ProgramUserAppSettings pus, string propertyName, object value)
        {
            PropertyInfo pi = pus.GetType().GetProperty(propertyName);
            if (pi == null)
                return;
            
            if (pi.PropertyType == null)
                return;

            pi.SetValue(pus, value, null);
        }


        #endregion

        /// <summary>Save selection to program user settings</summary>
        /// <param name="pus">Program user settings</param>
        public virtual void SaveSelection(ProgramUserAppSettings pus)
        {
            // Saves whatever StoreValue has accumulated since the last ResetStorage, so store the
            // values before calling this.
            SetProgramUserAppSettingsValue(pus, GetStorageLabel(), GetSelectionString());
        }

        #endregion
    }
}
