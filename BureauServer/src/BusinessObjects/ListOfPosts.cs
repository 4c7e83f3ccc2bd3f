/*
 * Typed business-object list for Post items, with no added members.
 */
namespace BureauServer.BusinessObjects
{
    public class ListOfPosts : ListOfSomeBusinessObjects<Post>
    {
    }
}
