// Stand-in for the native client DLL: the start values Bureau hands to KlientDLLWrapper.Init, and the answer userDefineRVal (licence and database accepted) that Init gives back.
namespace Alsavan.KlientDLL
{
    public class KlientDLLInit
    {
        public bool onlyUpdateKlientSettings;
        public bool noConnection;
        public bool restoreOnCreate;
        public bool isServer;
        public bool isUserDefined;
        public bool isUserDefinedA;
        public string serverName;
        public string completeDatabaseName;
        public string sqlLocalInstance;
        public string dataDirectory;
        public string programUserId;
        public string behorighet;
        public bool userDefineRVal;
    }
}
