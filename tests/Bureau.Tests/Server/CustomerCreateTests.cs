using System;
using BureauServer;
using BureauServer.Database;
using Xunit;

namespace Bureau.Tests.Server
{
    /// <summary>What a new customer gets from the bureau's settings and the schema: the next number and the input limits.</summary>
    [Collection("Bureau database")]
    public class CustomerCreateTests : IClassFixture<BureauDatabase>
    {
        readonly BureauDatabase db;
        readonly ServerBLL server;

        public CustomerCreateTests(BureauDatabase db)
        {
            this.db = db;
            db.Open();
            server = db.Server;
        }

        [Fact]
        public void NextCustomerNumberSkipsANumberThatIsOnlyThePrefix()
        {
            db.Insert(db.NewCompany("K", "Bara Prefix AB"));
            Assert.Equal("K100", ServerBLL.CustomerDataManager.GetNextCustomerNo("K100", server));
        }

        [Fact]
        public void ANumericFieldWithoutMaxLenTakesTwelveDigits()
        {
            // CreditLimit is numeric(14,2): a sign, twelve digits, the decimal point and two decimals.
            Assert.Equal(16, AppDatabase.GetTextBoxMaxInputLength((short)DatabaseDefinition.TableId.Customers, "CreditLimit"));
        }
    }
}
