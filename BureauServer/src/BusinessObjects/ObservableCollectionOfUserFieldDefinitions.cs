/*
 * Declares a collection type holding UserFieldDefinition objects; all of its behaviour comes from
 * ObservableCollectionOfSomeBusinessObjects.
 */
namespace BureauServer.BusinessObjects
{
  public class ObservableCollectionOfUserFieldDefinitions : ObservableCollectionOfSomeBusinessObjects<UserFieldDefinition>
  {
    public ObservableCollectionOfUserFieldDefinitions()
      : base()
    {
    }

  }
}
