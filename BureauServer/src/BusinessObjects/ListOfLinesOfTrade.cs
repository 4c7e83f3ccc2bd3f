/*
 * Typed business-object list for LineOfTrade items, with no added members.
 */
namespace BureauServer.BusinessObjects
{
    public class ListOfLinesOfTrade : ListOfSomeBusinessObjects<LineOfTrade>
    {
    }
}
