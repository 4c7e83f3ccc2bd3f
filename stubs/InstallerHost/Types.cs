// Stand-in for the installer host's shared enums (TeldaLin.Assist.Client.Utilities); see README, stubs/InstallerHost.
namespace TeldaLin.Assist.Client.Utilities
{
    /// <summary>
    /// How the product is installed on this machine. The host knows each type under several names;
    /// the names of one type share its value.
    /// </summary>
    public enum InstalledType
    {
        Unknown = 0,
        NONE = Unknown,

        /// <summary>Server with database that shares its data and client setup folders.</summary>
        WithDatabase = 1,
        Server = WithDatabase,
        STANDALONE_AND_SERVER = WithDatabase,
        PCS_Server = WithDatabase,

        /// <summary>Standalone with database, nothing shared.</summary>
        WithDatabaseNoShare = 2,
        Standalone = WithDatabaseNoShare,
        STANDALONE = WithDatabaseNoShare,

        /// <summary>Client of a server's database.</summary>
        WithoutDatabase = 3,
        Client = WithoutDatabase,
        CLIENT = WithoutDatabase,

        Char = 4
    }

    public enum UpgradableVersion
    {
        None,
        Unknown
    }

    /// <summary>The add-on's issues; the value is the issue id support sees.</summary>
    public enum IssueType
    {
        MissingKeyOrFile = 1,
        UnexplainedError = 3,
        ConfigFileWriteError = 6,
        ConfigFileClientInstallWriteError = 7,
        FileSystemError = 10,
        UnspecifiedWarning = 35,
        ClientShareNotCreatedWarning = 36,
        BaseDataShareNotCreatedError = 48,
        ConfigFileOtherError = 49,
        WarningMovedSqlDataRoot = 50,
        NotYetImplemented = 51,
        PendingRebootError = 60,
        InvalidInstanceName = 65,
        UserNameEqualsMachineName = 75,
        InvalidSqlServerVersion = 77,
        InvalidSqlServerEdition = 78,
        DatabaseFilesMoved = 79,
        DataCollectionDisapproved = 121
    }
}
