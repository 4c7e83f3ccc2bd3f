/*
 * Tests the bureau record and what the bureau keeps in its database: reading and updating the
 * record, settings that survive a reopen, task notices, check-out lookups, and the version check
 * with its upgrade. All tests in the class share one BureauDatabase fixture, so a row written by
 * one test is still there for the next. The collection keeps them from running beside other
 * database test classes. The version test edits MiriVia_DBInfo with raw SQL through
 * ServerBLL.ExecuteSQL to put the database into each state.
 */
using System;
using System.Linq;
using BureauServer;
using BureauServer.BusinessObjects;
using BureauServer.DAL;
using Xunit;

namespace Bureau.Tests.Server
{
    /// <summary>The bureau itself: its record, the settings it keeps in the database, task notices, check-outs and the upgrade.</summary>
    [Collection("Bureau database")]
    public class BureauTests : IClassFixture<BureauDatabase>
    {
        readonly BureauDatabase db;
        readonly ServerBLL server;

        /// <summary>
        /// xUnit makes a new instance per test but shares the fixture across the class; Open points
        /// the static ServerObject and session back at this fixture's database, which another class
        /// may have replaced.
        /// </summary>
        public BureauTests(BureauDatabase db)
        {
            this.db = db;
            db.Open();
            server = db.Server;
        }

        [Fact]
        public void BureauIsReadAndUpdated()
        {
            BureauServer.BusinessObjects.Bureau bureau = server.Bureaus.Get(Guid.Empty);
            Assert.Equal("Testbyrån AB", bureau.Name);
            Assert.Equal("556677-8899", bureau.OrgNo);

            bureau.PrepareForUpdate();
            bureau.City = "Örebro";
            // Flipping the flag makes it differ from the stored value whatever that is, so the
            // update really changes it.
            bureau.NoParticipantCheck = !bureau.NoParticipantCheck;
            // Clearing the dirty flag first means the later check sees only what this Update set.
            server.Galbemex_BureauAppSettings.ResetTaskNoticeDirty();
            OpStatus update = server.Bureaus.Update(bureau);
            Assert.True(update.IsOK, update.ErrorText + update.DebugErrorText);
            Assert.Equal("Örebro", server.Bureaus.Get(Guid.Empty).City);
            // A changed participant rule means the task notices must be made again.
            Assert.True(server.Galbemex_BureauAppSettings.IsTaskNoticeDirty());

            // A fresh read, since the first object has already been saved.
            BureauServer.BusinessObjects.Bureau unnamed = server.Bureaus.Get(Guid.Empty);
            unnamed.PrepareForUpdate();
            unnamed.Name = string.Empty;
            Assert.Contains("Byrånamnet måste anges", server.Bureaus.Update(unnamed).ErrorText);
        }

        [Fact]
        public void SettingsAreKeptInTheDatabase()
        {
            // Open below resets the session, so the values read back after it come from the
            // database, not from memory.
            server.SessionData.Galbemex_BureauAppSettings.DataPath = "/data/byrå";
            server.SessionData.Galbemex_BureauAppSettings.CheckoutUsedInDatabase = true;

            db.Open();
            Assert.Equal("/data/byrå", server.SessionData.Galbemex_BureauAppSettings.DataPath);
            Assert.True(server.SessionData.Galbemex_BureauAppSettings.CheckoutUsedInDatabase);
            // DataPath is also what the session reports as the bureau's data folder.
            Assert.Equal("/data/byrå", server.SessionData.DataDirectoryInfo.BureauDataDirectoryNoCreate);

            // Setting it back shows that false is kept too, and leaves check-outs off for the
            // class's other tests.
            server.SessionData.Galbemex_BureauAppSettings.CheckoutUsedInDatabase = false;
            db.Open();
            Assert.False(server.SessionData.Galbemex_BureauAppSettings.CheckoutUsedInDatabase);
        }

        [Fact]
        public void TaskNoticesAreInsertedAndUpdated()
        {
            // Only this test writes task notices and the fixture's database starts new, so the
            // table is empty here.
            Assert.True(server.TaskNotices.IsEmpty());
            TaskNotice notice = new TaskNotice { IsNew = true, CustomerOrgNo = "5560360793", ProgramUserId = db.AdminId, FileCreated = new DateTime(2024, 2, 1) };
            notice.BureauId = server.SessionData.Bureau.BureauId;
            Guid id;
            OpStatus insert = server.TaskNotices.Insert(notice, out id);
            Assert.True(insert.IsOK, insert.ErrorText + insert.DebugErrorText);
            Assert.False(server.TaskNotices.IsEmpty());

            TaskNotice read = server.TaskNotices.Get(id);
            read.PrepareForUpdate();
            read.Unregister = true;
            Assert.True(server.TaskNotices.Update(read).IsOK);
            // Single shows that the update changed the one row instead of adding another.
            Assert.True(Assert.Single(server.TaskNotices.GetAllTaskNotices()).Unregister);
        }

        [Fact]
        public void CheckOutsAreListedPerCustomerMissionAndUser()
        {
            Guid customerId = db.Insert(db.NewCompany("9501", "Utcheckad AB"));
            // A check-out row is written by the native client DLL when a customer is checked out.
            CheckOut checkOut = new CheckOut { CheckOutId = Guid.NewGuid(), CustomerId = customerId, ProgramUserId = db.AdminId, MissionId = Mission.AccountingId, DateTime = DateTime.Now, CheckedOut = true };
            // The row goes in through the data access class on the session's connection, straight
            // into the CheckOuts table.
            Assert.True(new CheckOutDataAccess().InsertRecord(server.SessionData.SqlConnection, "CheckOuts", checkOut).IsOK);

            Assert.Single(server.CheckOuts.GetCheckOuts(customerId));
            Assert.Single(server.CheckOuts.GetMissionCheckOuts(customerId, Mission.AccountingId));
            // No row under the salaries mission shows that the lookup filters by mission.
            Assert.Empty(server.CheckOuts.GetMissionCheckOuts(customerId, Mission.SalariesId));
            Assert.Equal(checkOut.CheckOutId, server.CheckOuts.GetProgramUserMissionCheckOut(customerId, db.AdminId, Mission.AccountingId).CheckOutId);
            // The overload given the connection, database name, bureau and user finds the same
            // row.
            Assert.Single(server.CheckOuts.GetCheckOuts(server.SessionData.SqlConnection, BureauDatabase.Name, server.SessionData.Bureau.BureauId, server.SessionData.ProgramUser));

            Assert.True(server.CheckOuts.Delete(checkOut.CheckOutId));
            Assert.Empty(server.CheckOuts.GetCheckOuts(customerId));
        }

        [Fact]
        public void AnOlderDatabaseIsUpgradedAndANewerOrTooOldOneRefused()
        {
            Guid bureauId = server.SessionData.Bureau.BureauId;
            // CheckDBVersion compares the LatestDBUpdateDate row of MiriVia_DBInfo with what the
            // program expects; a date ahead of it counts as Newer, and the upgrade throws.
            ServerBLL.ExecuteSQL(server.SessionData.SqlConnection, "UPDATE MiriVia_DBInfo SET Value = '2030-01-01' WHERE Label = 'LatestDBUpdateDate'");
            Assert.Equal(ServerBLL.DBVersionEnum.Newer, server.CheckDBVersion(bureauId));
            Assert.Throws<NotSupportedException>(() => server.UpdateDatabaseTables(BureauDatabase.Name));
            ServerBLL.ExecuteSQL(server.SessionData.SqlConnection, "UPDATE MiriVia_DBInfo SET Value = '2010-01-01' WHERE Label = 'LatestDBUpdateDate'");
            Assert.Equal(ServerBLL.DBVersionEnum.NotSupported, server.CheckDBVersion(bureauId));
            Assert.Throws<NotSupportedException>(() => server.UpdateDatabaseTables(BureauDatabase.Name));

            // A date between the two refused ones is Updateable, and the upgrade then brings the
            // database to Current, which leaves the shared database usable for later tests.
            ServerBLL.ExecuteSQL(server.SessionData.SqlConnection, "UPDATE MiriVia_DBInfo SET Value = '2015-06-01' WHERE Label = 'LatestDBUpdateDate'");
            Assert.Equal(ServerBLL.DBVersionEnum.Updateable, server.CheckDBVersion(bureauId));
            server.UpdateDatabaseTables(BureauDatabase.Name);
            Assert.Equal(ServerBLL.DBVersionEnum.Current, server.CheckDBVersion(bureauId));
        }
    }
}
