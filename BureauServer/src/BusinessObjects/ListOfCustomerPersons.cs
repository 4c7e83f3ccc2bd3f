/*
 * Typed business-object list for CustomerPerson items, with no added members.
 */
namespace BureauServer.BusinessObjects
{
    public class ListOfCustomerPersons : ListOfSomeBusinessObjects<CustomerPerson>
    {
    }
}
