using System;

namespace BureauServer.DAL
{
    /// <summary>
    /// Pairs a customer id with one email address.
    /// </summary>
    public class CustomerEmailItem
    {
        /// <summary>
        /// CustomerId
        /// </summary>
        public Guid CustomerId { get; set; }
        /// <summary>
        /// Email
        /// </summary>
        public string Email { get; set; }
    }
}
