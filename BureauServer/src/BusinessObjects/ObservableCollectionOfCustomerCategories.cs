/*
 * Observable typed collection for CustomerCategory items, with no added members.
 */
namespace BureauServer.BusinessObjects
{
    public class ObservableCollectionOfCustomerCategories : ObservableCollectionOfSomeBusinessObjects<CustomerCategory>
    {
    }
}
