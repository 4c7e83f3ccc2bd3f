/*
 * A plain settable record of one customer's id, number, company name, first and last name and
 * type, with no logic of its own.
 */
using System;
using BureauServer.BusinessObjects;
using Util.Diagnostics;

namespace BureauServer.DAL
{
    public class CustomerGroupInfo
    {
        public Guid CustomerId { get; set; }
        public string CustomerNo { get; set; }
        public string CompanyName { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public Int16 CustomerType { get; set; }
    }
}
