/*
 * Typed business-object list for Customer items, with no added members.
 */
namespace BureauServer.BusinessObjects
{
    public class ListOfCustomers : ListOfSomeBusinessObjects<Customer>
    {
    }
}
