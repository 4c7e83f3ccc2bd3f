/*
 * Observable typed collection for Post items, with no added members.
 */
namespace BureauServer.BusinessObjects
{
    public class ObservableCollectionOfPosts : ObservableCollectionOfSomeBusinessObjects<Post>
    {
    }
}
