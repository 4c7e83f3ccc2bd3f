/*
 * Typed business-object list for CheckList items, with no added members.
 */
namespace BureauServer.BusinessObjects
{
    public class ListOfCheckLists : ListOfSomeBusinessObjects<CheckList>
    {
    }
}
