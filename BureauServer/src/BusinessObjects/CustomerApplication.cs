/*
 * Links a customer, by CustomerId, to an ApplEnum application value and carries a list of the
 * program users tied to that link.
 */
using System;
using System.Collections.Generic;

namespace BureauServer.BusinessObjects
{
    /// <summary>
    /// Kundapplicering
    /// </summary>
    public class CustomerApplication : BusinessObject
    {
        private Guid _customerApplicationId;
        private ApplEnum _application;
        private Guid _customerId;

        public List<CustomerApplicationProgramUser> ProgramUsers;

        public CustomerApplication()
        {
        }

        /// <summary>
        /// GetUniqueId and SetUniqueId both map onto CustomerApplicationId. Setting the unique id
        /// therefore goes through that property's setter and raises its change notification.
        /// </summary>
        public override Guid GetUniqueId()
        {
            return CustomerApplicationId;
        }

        public override void SetUniqueId(Guid id)
        {
            CustomerApplicationId = id;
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

        public ApplEnum Application
        {
            get { return _application; }
            set
            {
                _application = value;
                OnPropertyChanged("Application");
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
    }
}
