// Stand-in for the native client DLL: the ids of the tables it locks and defines fields for; they are the ids of BureauServer's DatabaseDefinition.TableId.
namespace Alsavan.ManagedDBLock
{
    public static class Table
    {
        public enum Id
        {
            CheckList = 4
        }
    }
}
