using System;

namespace BureauServer.DAL
{
    /// <summary>
    /// Used when getting customers that need updating
    /// </summary>
    public class CustomerIdAndLastFiscalYearEndDate
    {
        /// <summary>
        /// CustomerId
        /// </summary>
        public Guid CustomerId { get; set; }
        /// <summary>
        /// LastFiscalYearEndDate
        /// </summary>
        public DateTime? LastFiscalYearEndDate { get; set; }
    }
}
