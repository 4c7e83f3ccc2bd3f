/*
 * Typed business-object list for ProgramUser items, with no added members.
 */
namespace BureauServer.BusinessObjects
{
    public class ListOfProgramUsers : ListOfSomeBusinessObjects<ProgramUser>
    {
    }
}
