/*
 * Stores application data as a string for one customer and one ApplEnum value, with the same
 * store-then-notify setters as the other business objects. PrepareForUpdate keeps a copy made by
 * reflection as OriginalBusinessObject and takes it only once.
 */
using System;
using Util.Object;

namespace BureauServer.BusinessObjects
{
    /// <summary>
    /// Klientapplicering
    /// </summary>
    public class CustomerApplicationData : BusinessObject
    {
        private Guid _customerApplicationDataId;
        private ApplEnum _application;
        private Guid _customerId;
        private Customer _customer;
        private string _applicationData;

        public CustomerApplicationData()
        {
        }

        /// <summary>
        /// Both reading and setting the unique id go through CustomerApplicationDataId.
        /// </summary>
        public override Guid GetUniqueId()
        {
            return CustomerApplicationDataId;
        }

        public override void SetUniqueId(Guid id)
        {
            CustomerApplicationDataId = id;
        }

#region Clone skapar en kopia av själva objektet via refelektion

        /// <summary>
        /// Only the first call clones. Later calls return that first snapshot unchanged, so the
        /// original values are kept across edits.
        /// </summary>
        public BusinessObject PrepareForUpdate()
        {
            if (this.OriginalBusinessObject == null)
            {
                this.OriginalBusinessObject = (CustomerApplicationData)Clone();
            }
            return OriginalBusinessObject;
        }

        /// <summary>
        /// Copies onto a new instance through ObjectHelper.AssignViaReflection, as that helper
        /// defines.
        /// </summary>
        public object Clone()
        {
            CustomerApplicationData clone = new CustomerApplicationData();
            ObjectHelper.AssignViaReflection(clone, this);
            return clone;
        }
        #endregion

        #region Public properties
        public Guid CustomerApplicationDataId
        {
            get { return _customerApplicationDataId; }
            set
            {
                _customerApplicationDataId = value;
                OnPropertyChanged("CustomerApplicationDataId");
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

        /// <summary>
        /// Holds the Customer object alongside CustomerId, and setting either one does not change
        /// the other.
        /// </summary>
        public Customer Customer
        {
            get { return _customer; }
            set
            {
                _customer = value;
                OnPropertyChanged("Customer");
            }
        }

        public string ApplicationData
        {
            get { return _applicationData; }
            set
            {
                _applicationData = value;
                OnPropertyChanged("ApplicationData");
            }
        }
        #endregion Public properties
    }
}
