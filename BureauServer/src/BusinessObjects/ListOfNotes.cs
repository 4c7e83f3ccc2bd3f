/*
 * Typed business-object list for Note items, with no added members.
 */
namespace BureauServer.BusinessObjects
{
    public class ListOfNotes : ListOfSomeBusinessObjects<Note>
    {
    }
}
