/*
 * Ties a program user to a customer application by storing both ids next to its own id, with each
 * setter raising a change notification.
 */
using System;

namespace BureauServer.BusinessObjects
{
    /// <summary>
    /// Applicering till användare
    /// </summary>
    public class CustomerApplicationProgramUser : BusinessObject
    {
        private Guid _customerApplicationProgramUserId;
        private Guid _customerApplicationId;
        private Guid _programUserId;

        /// <summary>
        /// A public field that carries a ProgramUser object; nothing in this class reads or sets
        /// it.
        /// </summary>
        public ProgramUser FixDataSetProgramUser;

        /// <summary>
        /// Only reading the unique id is overridden here, and it returns
        /// CustomerApplicationProgramUserId.
        /// </summary>
        public override Guid GetUniqueId()
        {
            return CustomerApplicationProgramUserId;
        }

        #region Public properties
        public Guid CustomerApplicationProgramUserId
        {
            get { return _customerApplicationProgramUserId; }
            set
            {
                _customerApplicationProgramUserId = value;
                OnPropertyChanged("CustomerApplicationProgramUserId");
            }
        }

        public Guid CustomerApplicationId
        {
            get { return _customerApplicationId; }
            set
            {
                _customerApplicationId = value;
                OnPropertyChanged("CustomerApplicationId");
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
        #endregion Public properties
    }
}
