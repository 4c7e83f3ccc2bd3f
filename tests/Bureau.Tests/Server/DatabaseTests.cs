/*
 * Checks the bureau database the shared fixture creates. The database must have been made new and
 * empty and be recognised as valid and at the current version. Deletes of unknown records must
 * fail without throwing, and re-creating the existing bureau must leave it unchanged.
 */
using System;
using BureauServer;
using Xunit;

namespace Bureau.Tests.Server
{
    [Collection("Bureau database")]
    public class DatabaseTests : IClassFixture<BureauDatabase>
    {
        readonly BureauDatabase db;

        public DatabaseTests(BureauDatabase db)
        {
            this.db = db;
            db.Open();
        }

        [Fact]
        public void CreatedDatabaseIsValidAndCurrent()
        {
            Assert.True(db.Created);
            Assert.True(db.EmptyWhenCreated);
            // A name other than the fixture's database is not valid.
            Assert.True(db.Server.IsValidDatabase(BureauDatabase.Name));
            Assert.False(db.Server.IsValidDatabase("NoSuchBureau"));
            Assert.NotNull(db.Server.SessionData.Bureau);
            Assert.Equal(ServerBLL.DBVersionEnum.Current, db.Server.CheckDBVersion(db.Server.SessionData.Bureau.BureauId));
        }

        // A record that is gone gives an error status, not an exception.
        [Fact]
        public void DeletingWhatIsNotThereGivesAnErrorStatus()
        {
            // A fresh random id matches no customer, program user or activity, so each delete's
            // ErrorText names the kind of record it looked for.
            Guid unknown = Guid.NewGuid();
            OpStatus customer = db.Server.Customers.Delete(unknown);
            Assert.False(customer.IsOK);
            Assert.Contains("hitta kunden", customer.ErrorText);
            Assert.Contains("hitta medarbetaren", db.Server.ProgramUsers.Delete(unknown).ErrorText);
            Assert.Contains("hitta aktiviteten", db.Server.Activities.Delete(unknown).ErrorText);
        }

        // Creating a bureau that exists leaves it as it is.
        [Fact]
        public void AnExistingDatabaseIsKept()
        {
            // CreateDatabaseTables still returns true for the existing name; the different bureau
            // name passed in is expected not to replace Testbyrån AB.
            Assert.True(db.Server.CreateDatabaseTables(BureauDatabase.Name, "Annan byrå", string.Empty));
            db.Open();
            Assert.Equal("Testbyrån AB", db.Server.SessionData.Bureau.Name);
            Assert.NotNull(db.Server.ProgramUsers.Get(db.AdminId));
        }
    }
}
