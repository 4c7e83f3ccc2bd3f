/*
 * Typed business-object list for Person items, with no added members.
 */
namespace BureauServer.BusinessObjects
{
    public class ListOfPersons : ListOfSomeBusinessObjects<Person>
    {
    }
}
