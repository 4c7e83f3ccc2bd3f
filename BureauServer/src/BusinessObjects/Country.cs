/*
 * Holds one country's identifiers and names as a business object that raises change notifications;
 * each setter stores its value and raises OnPropertyChanged with the property's name.
 */
using System;
using System.Collections.Generic;

namespace BureauServer.BusinessObjects
{
    /// <summary>
    /// Landinformation
    /// </summary>
    public class Country : BusinessObject
    {
        private Guid _countryId;
        private string _countryName;
        private string _countryCode;
        private string _countryNative;
        /// <summary>
        /// _countryCode and _countryCode3 are separate fields behind separate properties, and
        /// setting one does not update the other.
        /// </summary>
        private string _countryCode3;
        private int _countryNo;

        /// <summary>
        /// Related records kept as public lists. Customers and Customers1 both hold Customer
        /// objects, and nothing in this class reads or fills any of them.
        /// </summary>
        public List<CustomerPerson> CustomerPersons;
        public List<BusinessObjects.Customer> Customers;
        public List<BusinessObjects.Customer> Customers1;
        public List<ProgramUser> ProgramUsers;

        #region Static methods from ProviderFactory obsolete code
        /// <summary>
        /// Delegates to the static ServerBLL.ResetCountries and does not touch this object's own
        /// values.
        /// </summary>
        public static void ResetCountries()
        {
            ServerBLL.ResetCountries();
        }
        #endregion

        #region Public properties
        /// <summary>
        /// Declared virtual, unlike the other properties, so a subclass can override it.
        /// </summary>
        public virtual Guid CountryId
        {
            get { return _countryId; }
            set
            {
                _countryId = value;
                OnPropertyChanged("CountryId");
            }
        }

        public string CountryName
        {
            get { return _countryName; }
            set
            {
                _countryName = value;
                OnPropertyChanged("CountryName");
            }
        }

        public string CountryCode
        {
            get { return _countryCode; }
            set
            {
                _countryCode = value;
                OnPropertyChanged("CountryCode");
            }
        }

        public string CountryNative
        {
            get { return _countryNative; }
            set
            {
                _countryNative = value;
                OnPropertyChanged("CountryNative");
            }
        }

        public string CountryCode3
        {
            get { return _countryCode3; }
            set
            {
                _countryCode3 = value;
                OnPropertyChanged("CountryCode3");
            }
        }

        public int CountryNo
        {
            get { return _countryNo; }
            set
            {
                _countryNo = value;
                OnPropertyChanged("CountryNo");
            }
        }
        #endregion Public properties
    }
}
