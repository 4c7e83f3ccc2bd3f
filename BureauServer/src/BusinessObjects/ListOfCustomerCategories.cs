/*
 * Typed business-object list for CustomerCategory items, with no added members.
 */
namespace BureauServer.BusinessObjects
{
    public class ListOfCustomerCategories : ListOfSomeBusinessObjects<CustomerCategory>
    {
    }
}
