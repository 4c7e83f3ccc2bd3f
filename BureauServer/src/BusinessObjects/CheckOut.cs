/*
 * CheckOut is a business object that records whether a customer is checked out, by which program
 * user, and optionally for which mission and at what time. It has no behaviour of its own: each
 * setter stores its value and then raises OnPropertyChanged with the property name from the
 * BusinessObject base.
 */
using System;

namespace BureauServer.BusinessObjects
{
    public class CheckOut : BusinessObject
    {
        private Guid _checkOutId;
        private Guid _customerId;
        private Guid _programUserId;
        private Guid? _missionId = null;
        /// <summary>
        /// Nullable, so a check-out can exist without a recorded time.
        /// </summary>
        private DateTime? _dateTime = null;
        /// <summary>
        /// A plain flag; nothing in this class ties it to DateTime or MissionId being set.
        /// </summary>
        private bool _checkedOut;

        #region Properties

        public Guid CheckOutId
        {
            get { return _checkOutId; }
            set
            {
                _checkOutId = value;
                OnPropertyChanged("CheckOutId");
            }
        }

        public Guid CustomerId
        {
            get { return _customerId; }
            set
            {
                _customerId = value;
                OnPropertyChanged("CustomerId");
            }
        }

        public Guid ProgramUserId
        {
            get { return _programUserId; }
            set
            {
                _programUserId = value;
                OnPropertyChanged("ProgramUserId");
            }
        }

        public Guid? MissionId
        {
            get { return _missionId; }
            set
            {
                _missionId = value;
                OnPropertyChanged("MissionId");
            }
        }

        public DateTime? DateTime
        {
            get { return _dateTime; }
            set
            {
                _dateTime = value;
                OnPropertyChanged("DateTime");
            }
        }

        public bool CheckedOut
        {
            get { return _checkedOut; }
            set
            {
                _checkedOut = value;
                OnPropertyChanged("CheckedOut");
            }
        }

        #endregion
    }
}
