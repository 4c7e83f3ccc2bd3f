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
            Assert.True(db.Server.IsValidDatabase(BureauDatabase.Name));
            Assert.False(db.Server.IsValidDatabase("NoSuchBureau"));
            Assert.NotNull(db.Server.SessionData.Bureau);
            Assert.Equal(ServerBLL.DBVersionEnum.Current, db.Server.CheckDBVersion(db.Server.SessionData.Bureau.BureauId));
        }
    }
}
