using System;
using BureauServer.BusinessObjects;

namespace Bureau.UserControls
{
    /// <summary>
    /// The host contract for a person control: it exposes the person, offers navigation that
    /// returns success flags, and completes customer creation.
    /// </summary>
    public interface IPersonUserControlContainer
    {
        Person UCPerson { get; }
        bool GotoCustomer();
        bool GotoCustomerCustomer();
        void FinishCreateCustomer(Customer customer);
        Guid? GetCurrentCustomer();
    }
}
