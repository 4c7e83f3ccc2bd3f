/*
 * Holds a customer's fiscal year as a start and end date, keyed by FiscalYearId through
 * GetUniqueId and SetUniqueId. DateTime.MinValue marks an unset date. The string Grid properties
 * show it as an empty string, the nullable Grid properties show it as null, and both convert back
 * the same way when set. Writes through the Grid properties go through the StartDate and EndDate
 * setters, which raise the StartDate and EndDate change notifications.
 */
using System;

using Util.DataTypeExtension;

namespace BureauServer.BusinessObjects
{
    public class FiscalYear : BusinessObject
    {
        /// <summary>
        /// Plain flag, independent of IsEmpty and with no property change notification.
        /// </summary>
        private bool _isEmptyNewItem = false;
        private Guid _customerId;
        private Guid _fiscalYearId;  // Primary key
        private DateTime _startDate;
        private DateTime _endDate;

        public FiscalYear()
        {
        }

        public override Guid GetUniqueId()
        {
            return FiscalYearId;
        }

        public override void SetUniqueId(Guid id)
        {
            FiscalYearId = id;
        }

        /// <summary>
        /// Empty when neither date has a year above 1, as with two default or MinValue dates.
        /// Setting either date to any later year makes IsEmpty false.
        /// </summary>
        public override bool IsEmpty
        {
            get
            {
                return (StartDate.Year > 1 || EndDate.Year > 1) == false;
            }
        }

        public bool IsEmptyNewItem
        {
            get { return _isEmptyNewItem; }
            set { _isEmptyNewItem = value; }
        }

        public String GridStartDate
        {
            get
            {
                if (StartDate.Equals(DateTime.MinValue))
                {
                    return String.Empty;
                }
                else
                {
                    return StartDate.ToShortDateString();
                }
            }
            // An empty string clears StartDate to MinValue. Text that TryParseDateTime cannot
            // parse leaves StartDate unchanged, yet the GridStartDate change is still raised in
            // every case.
            set
            {
                if (value.Equals(String.Empty))
                {
                    StartDate = DateTime.MinValue;
                }
                else
                {
                    DateTime newStartDate = new DateTime();

                    if (value.TryParseDateTime(ref newStartDate))
                    {
                        StartDate = newStartDate;
                    }
                }
                OnPropertyChanged("GridStartDate");
            }
        }

        public String GridEndDate
        {
            get
            {
                if (EndDate.Equals(DateTime.MinValue))
                {
                    return String.Empty;
                }
                else
                {
                    return EndDate.ToShortDateString();
                }
            }
            // Same rules as GridStartDate, applied to EndDate.
            set
            {
                if (value.Equals(String.Empty))
                {
                    EndDate = DateTime.MinValue;
                }
                else
                {
                    DateTime newEndDate = new DateTime();

                    if (value.TryParseDateTime(ref newEndDate))
                    {
                        EndDate = newEndDate;
                    }
                }
                OnPropertyChanged("GridEndDate");
            }
        }

        public DateTime? GridStartDateTime
        {
            get
            {
                if (StartDate.Equals(DateTime.MinValue))
                {
                    return null;
                }
                else
                {
                    return StartDate;
                }
            }
            // Null clears StartDate to MinValue, and any other value is stored as is. Only the
            // StartDate change notification fires, none for GridStartDateTime itself.
            set
            {
                if (value.HasValue == false)
                {
                    StartDate = DateTime.MinValue;
                    return;
                }

                StartDate = value.Value;
            }
        }

        public DateTime? GridEndDateTime
        {
            get
            {
                if (EndDate.Equals(DateTime.MinValue))
                {
                    return null;
                }
                else
                {
                    return EndDate;
                }
            }
            // Mirrors GridStartDateTime for EndDate.
            set
            {
                if (value.HasValue == false)
                {
                    EndDate = DateTime.MinValue;
                    return;
                }

                EndDate = value.Value;
            }
        }

        public Guid CustomerId
        {
            get { return _customerId; }
            set { _customerId = value; OnPropertyChanged("CustomerId"); }
        }

        public Guid FiscalYearId
        {
            get { return _fiscalYearId; }
            set { _fiscalYearId = value; OnPropertyChanged("FiscalYearId"); }
        }

        public DateTime StartDate
        {
            get { return _startDate; }
            set { _startDate = value; OnPropertyChanged("StartDate"); }
        }

        public DateTime EndDate
        {
            get { return _endDate; }
            set { _endDate = value; OnPropertyChanged("EndDate"); }
        }

        /// <summary>
        /// Formats both dates unconditionally, so unlike the Grid properties an unset date prints
        /// as the short form of DateTime.MinValue.
        /// </summary>
        public String DisplayFiscalYear
        {
            get
            {
                return StartDate.ToShortDateString() + " - " + EndDate.ToShortDateString();
            }
        }
    }
}
