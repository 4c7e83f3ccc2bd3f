/*
 * Observable typed collection for LineOfTrade items, with no added members.
 */
namespace BureauServer.BusinessObjects
{
    public class ObservableCollectionOfLinesOfTrade : ObservableCollectionOfSomeBusinessObjects<LineOfTrade>
    {
    }
}
