/*
 * Holds a fixed summary of one customer and turns its type and name fields into a single display
 * name. The id and number are public read-only, while the type and name parts stay private.
 * Everything is set once by the constructor.
 */
using System;

namespace BureauServer.BusinessObjects
{
    public class CustomerGroupDef
    {
        private Guid _customerId;
        public Guid CustomerId
        {
            get
            {
                return _customerId;
            }
        }

        private string _customerNo;
        public string CustomerNo
        {
            get
            {
                return _customerNo;
            }
        }

        /// <summary>
        /// These private auto-properties are written only by the constructor and read only by
        /// DisplayName, so callers cannot see or change the raw name parts after construction.
        /// </summary>
        private Int16 CustomerType { get; set; }
        private string CompanyName { get; set; }
        private string FirstName { get; set; }
        private string LastName { get; set; }
        public CustomerGroupDef(Guid customerId, string customerNo, Int16 customerType, string companyName, string firstName, string lastName)
        {
            _customerId = customerId;
            _customerNo = customerNo;
            CustomerType = customerType;
            CompanyName = companyName;
            FirstName = firstName;
            LastName = lastName;
        }

        public string DisplayName
        {
            get
            {
                // A Privatperson shows "FirstName LastName"; any other type shows CompanyName, which may
                // be null.
                if (CustomerType == (short)Customer.CustomerTypeEnum.Privatperson)
                    return FirstName + " " + LastName;
                else
                    return CompanyName;
            }
        }
    }
}
