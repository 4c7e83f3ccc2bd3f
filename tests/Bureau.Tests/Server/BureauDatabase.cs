using System;
using System.IO;
using BureauServer;
using BureauServer.BusinessObjects;
using Xunit;

namespace Bureau.Tests.Server
{
    /// <summary>
    /// A fresh bureau database on the SQL Server stand-in, in a folder of its own, created and
    /// opened as the program does after "create bureau": CreateDatabaseTables, a new session on
    /// the database, the bureau read with Guid.Empty.
    /// </summary>
    public class BureauDatabase : IDisposable
    {
        public const string Name = "TestByra";
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "BureauTests_" + Guid.NewGuid().ToString("N"));
        public readonly ServerBLL Server = new ServerBLL();
        public readonly bool Created;
        /// <summary>A new database has no program users: the first login is made with an empty signature.</summary>
        public readonly bool EmptyWhenCreated;

        public BureauDatabase()
        {
            Directory.CreateDirectory(Path.Combine(Folder, "Data"));
            AppInfo.ServerDatabaseServer = Folder;
            AppInfo.AppDirUtil.ServerBaseDataDirectory = Path.Combine(Folder, "Data");
            ServerBLL.ServerObject = Server;
            Server.CreateSessionData(true);
            Created = Server.CreateDatabaseTables(Name, "Testbyrån AB", "556677-8899");
            Open();
            EmptyWhenCreated = !Server.ProgramUsers.HasProgramUsers(Server.SessionData.Bureau.BureauId);
            ProgramUser admin = NewProgramUser("ADM", ProgramUser.AccessRightsEnum.BureauAdm);
            admin.NewPassword = AdminPassword;
            admin.WindowsUserName = "byraadmin";
            OpStatus status = Server.ProgramUsers.Insert(admin, out AdminId);
            Assert.True(status.IsOK, status.ErrorText + status.DebugErrorText);
            Open();
        }

        public const string AdminPassword = "Hemligt1";
        public readonly Guid AdminId;

        /// <summary>Makes this database the one the static ServerObject and its session use.</summary>
        public void Open()
        {
            AppInfo.ServerDatabaseServer = Folder;
            AppInfo.AppDirUtil.ServerBaseDataDirectory = Path.Combine(Folder, "Data");
            ServerBLL.ServerObject = Server;
            // The lists read once per database, as the program drops them when it changes database.
            ServerBLL.ResetCountries();
            ServerBLL.ResetMissions();
            Server.ResetSessionData();
            Server.SessionData.SetDatabaseName(Name);
            Server.SessionData.Bureau = Server.Bureaus.Get(Guid.Empty);
            if (AdminId != Guid.Empty)
                Server.SessionData.ProgramUser = Server.ProgramUsers.GetProgramUserBySignature(Server.SessionData.Bureau.BureauId, "ADM", null);
        }

        public ProgramUser NewProgramUser(string signature, ProgramUser.AccessRightsEnum accessRights)
        {
            ProgramUser user = Server.ProgramUsers.GetNew();
            user.Signature = signature;
            user.FirstName = "Anna";
            user.LastName = "Lind " + signature;
            user.AccessRights = (short)accessRights;
            user.ProgramUserStatus = ProgramUser.ProgramUserStatusEnum.Active;
            return user;
        }

        /// <summary>A company customer as the customer form fills it in before the first save.</summary>
        public Customer NewCompany(string customerNo, string companyName)
        {
            Customer customer = Server.Customers.GetNew();
            customer.CustomerNo = customerNo;
            customer.CompanyName = companyName;
            customer.CustomerType = Customer.CustomerTypeEnum.AB;
            customer.CustomerStatus = Customer.CustomerStatusEnum.Active;
            customer.OrgNo = "5560360793";
            customer.ResponsibleProgramUserId = AdminId;
            return customer;
        }

        public Guid Insert(Customer customer)
        {
            Guid id;
            OpStatus status = Server.Customers.Insert(customer, out id);
            Assert.True(status.IsOK, status.ErrorText + " " + status.DebugErrorText);
            return id;
        }

        public void Dispose()
        {
            Server.SessionData.ResetSQLConnection();
            try { Directory.Delete(Folder, true); } catch (IOException) { }
        }
    }

    /// <summary>ServerBLL keeps one static ServerObject, so the database tests run one at a time.</summary>
    [CollectionDefinition("Bureau database")]
    public class BureauDatabaseCollection
    {
    }
}
