using System;

namespace BureauServer.DAL
{
    /// <summary>
    /// Used when getting customer group mother
    /// </summary>
    public class CustomerGroupMother
    {
        /// <summary>
        /// CustomerId
        /// </summary>
        public Guid CustomerId { get; set; }
        /// <summary>
        /// CustomerType
        /// </summary>
        public short CustomerType { get; set; }
        /// <summary>
        /// CustomerNo
        /// </summary>
        public string CustomerNo { get; set; }
        /// <summary>
        /// CompanyName
        /// </summary>
        public string CompanyName { get; set; }
        /// <summary>
        /// FirstName
        /// </summary>
        public string FirstName { get; set; }
        /// <summary>
        /// LastName
        /// </summary>
        public string LastName { get; set; }
    }
}
