/*
 * Holds bureau-wide settings, and each setter writes the change straight through to
 * ServerBLL.ServerObject.Galbemex_BureauAppSettings.SaveChangedSetting. The save passes the
 * property name and the current value, which is read back by reflection. IsDuringLoad suppresses
 * that write, so values can be filled in without being saved again. LastChanged is kept as a
 * string; LastChangedDate parses and formats it and only ever moves it forward.
 */
using System;
using Util.DataTypeExtension;

namespace BureauServer.BusinessObjects
{
    public class Galbemex_BureauAppSettings
    {
        /// <summary>
        /// While true, every setter only stores its field, because HandlePropertyChanged skips the
        /// save.
        /// </summary>
        internal bool IsDuringLoad = false;
        public bool CheckoutUsedInDatabase {
            get {
                return _checkoutUsedInDatabase;
            }
            set {
                // Only this property compares before saving, so assigning the same value again
                // sends nothing; the string setters save on every assignment.
                if (_checkoutUsedInDatabase != value) {
                    _checkoutUsedInDatabase = value;
                    HandlePropertyChanged("CheckoutUsedInDatabase");
                }
            }
        }
        bool _checkoutUsedInDatabase = false;

        string _lastChanged;
        public string LastChanged {
            get {
                return _lastChanged;
            }
            set {
                _lastChanged = value;
                HandlePropertyChanged("LastChanged");
            }
        }

        string _dateTaskNoticeSent = string.Empty;
        public string DateTaskNoticeSent {
            get {
                return _dateTaskNoticeSent;
            }
            set {
                _dateTaskNoticeSent = value;
                HandlePropertyChanged("DateTaskNoticeSent");
            }
        }

        string _dataPath;
        public string DataPath {
            get {
                return _dataPath;
            }
            set {
                _dataPath = value;
                HandlePropertyChanged("DataPath");
            }
        }

        public DateTime LastChangedDate {
            get {
                // new DateTime() equals DateTime.MinValue, so an empty, missing or unparsable
                // LastChanged all give MinValue.
                DateTime lastChangedDate = new DateTime();

                if (LastChanged.HasValue() && !LastChanged.TryParseDateTime(out lastChangedDate))
                    lastChangedDate = DateTime.MinValue;

                return lastChangedDate;
            }
            set {
                // An earlier or equal date is ignored; a later one is written through LastChanged,
                // whose setter triggers the save.
                if (value > LastChangedDate)
                    LastChanged = value.ToStringISODate();
            }
        }

        string _latestDBUpdateDate;
        /// <summary>
        /// Unlike the other properties, this one neither saves nor can be read from outside the
        /// class.
        /// </summary>
        public string LatestDBUpdateDate {
            set {
                _latestDBUpdateDate = value;
            }
            private get {
                return _latestDBUpdateDate;
            }
        }

        void HandlePropertyChanged(string propName) {
            if (!IsDuringLoad) {
                // propName must match a public property name exactly; otherwise GetProperty
                // returns null and the GetValue call throws NullReferenceException.
                System.Reflection.PropertyInfo info = GetType().GetProperty(propName);
                object o = info.GetValue(this, null);

                ServerBLL.ServerObject.Galbemex_BureauAppSettings.SaveChangedSetting(propName, o);
            }
        }
    }
}
