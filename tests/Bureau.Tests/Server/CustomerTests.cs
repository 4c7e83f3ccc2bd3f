/*
 * Exercises the server's customer manager against a real bureau database. The tests insert
 * customers with fiscal years, contacts, notes and missions, then read them back, list them by
 * status, look them up by number, update and delete them, and check the refusals. Each test builds
 * unsaved customers with the fixture's NewCompany, stores them with its Insert, and then reads and
 * changes them through the fixture's ServerBLL. Each test uses customer numbers of its own, so its
 * duplicate and lookup checks don't depend on what the other tests insert.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BureauServer;
using BureauServer.BusinessObjects;
using BureauServer.DAL;
using BureauServer.Selections;
using Xunit;

namespace Bureau.Tests.Server
{
    /// <summary>
    /// The shared collection name keeps this class from running in parallel with the other classes
    /// that carry it. IClassFixture gives every test of the class the same BureauDatabase instance.
    /// </summary>
    [Collection("Bureau database")]
    public class CustomerTests : IClassFixture<BureauDatabase>
    {
        readonly BureauDatabase db;
        readonly ServerBLL server;

        /// <summary>
        /// Runs before every test, since xUnit makes a new instance per test; the fixture passed in
        /// is the same object each time.
        /// </summary>
        public CustomerTests(BureauDatabase db)
        {
            this.db = db;
            db.Open();
            server = db.Server;
        }

        [Fact]
        public void InsertWithFiscalYearGetAndList()
        {
            Customer customer = db.NewCompany("1001", "Ärlig Revision AB");
            // The fiscal year is made for the customer's id before the insert and added to the
            // customer, so one Insert stores both; GetComplete below is expected to return it with
            // the same dates.
            FiscalYear year = server.FiscalYears.GetNew(customer.CustomerId);
            year.StartDate = new DateTime(2024, 1, 1);
            year.EndDate = new DateTime(2024, 12, 31);
            customer.FiscalYears.Add(year);
            Guid id = db.Insert(customer);

            Customer read = server.Customers.GetComplete(id);
            Assert.Equal("Ärlig Revision AB", read.CompanyName);
            // NewCompany is expected to give the AB type without it being set here.
            Assert.Equal(Customer.CustomerTypeEnum.AB, read.CustomerType);
            Assert.Contains(read.FiscalYears, f => f.StartDate == year.StartDate && f.EndDate == year.EndDate);

            // A new customer counts as Active: it is listed for that status and missing from the
            // Prospect list.
            CustomerListSelection selection = new CustomerListSelection();
            selection.CustomerStatus = (short)Customer.CustomerStatusEnum.Active;
            Assert.Contains(server.Customers.GetBOList(selection, null, null), c => c.CustomerId == id);
            selection.CustomerStatus = (short)Customer.CustomerStatusEnum.Prospect;
            Assert.DoesNotContain(server.Customers.GetBOList(selection, null, null), c => c.CustomerId == id);
        }

        // Deleting a customer takes its missions, contacts and notes with it; the contact person stays.
        [Fact]
        public void UpdateAndDelete()
        {
            Customer created = db.NewCompany("1002", "Gammalt Namn AB");
            created.MissionSelections.Accounting.HasMission = true;
            // The accounting mission, with the admin as responsible, gives the delete below a
            // customer mission to remove.
            created.MissionSelections.Accounting.Responsible = new CustomerMissionSelections.RoleInfo(null, db.AdminId, "ADM", null, ProgramUser.RoleTypeEnum.Responsible);
            Guid id = db.Insert(created);
            CustomerPerson contact = server.CustomerPersons.GetNew();
            contact.CustomerId = id;
            contact.FirstName = "Lena";
            contact.LastName = "Ström";
            Guid contactId, personId, noteId;
            // Besides the contact's id, the insert yields the id of the person behind it, which
            // the checks after the delete use.
            Assert.True(server.CustomerPersons.Insert(contact, out contactId, out personId).IsOK);
            Note note = server.Notes.GetNew();
            note.CustomerId = id;
            note.ProgramUserId = db.AdminId;
            note.Text = "Möte";
            Assert.True(server.Notes.Insert(note, out noteId).IsOK);

            Customer customer = server.Customers.GetComplete(id);
            // PrepareForUpdate is called on the read object before any field is changed.
            customer.PrepareForUpdate();
            customer.CompanyName = "Nytt Namn AB";
            OpStatus update = server.Customers.Update(customer);
            // The assertion's message joins ErrorText and DebugErrorText, so a failed update shows
            // both.
            Assert.True(update.IsOK, update.ErrorText + update.DebugErrorText);
            Assert.Equal("Nytt Namn AB", server.Customers.Get(id).CompanyName);

            OpStatus delete = server.Customers.Delete(id);
            Assert.True(delete.IsOK, delete.ErrorText + delete.DebugErrorText);
            Assert.False(server.Customers.CustomerExists(id));
            Assert.Null(server.Notes.Get(noteId));
            Assert.Empty(server.CustomerPersons.GetCustomerPersonsFromPersonId(personId));
            Assert.NotNull(server.Persons.Get(personId));
            Assert.False(server.CustomerMissions.HasCustomerMission(id, Mission.AccountingId));
        }

        [Fact]
        public void NextCustomerNumberFollowsTheHighestUsed()
        {
            db.Insert(db.NewCompany("K0107", "Nummer AB"));
            // With K0107 the highest number in use, a start of K0100 gives K0108; a start of K0500
            // is expected back unchanged.
            Assert.Equal("K0108", ServerBLL.CustomerDataManager.GetNextCustomerNo("K0100", server));
            Assert.Equal("K0500", ServerBLL.CustomerDataManager.GetNextCustomerNo("K0500", server));
        }

        [Fact]
        public void FoundByPersonalAndCustomerNumber()
        {
            // The company in SaveIsRefusedWhenTheCustomerIsInvalid is refused for an empty name,
            // but this customer is saved with one after being made a private person with a first
            // and last name.
            Customer person = db.NewCompany("2001", string.Empty);
            person.CustomerType = Customer.CustomerTypeEnum.Privatperson;
            person.LastName = "Svensson";
            person.FirstName = "Åsa";
            person.CivilStatus = Customer.CivilStatusEnum.Unmarried;
            person.OrgNo = "196408233234";
            Guid id = db.Insert(person);

            // Both lookups take a number and a false flag and return a list. Each list is expected
            // to hold exactly this customer, and an unused customer number gives an empty list.
            Assert.Equal(id, Assert.Single(server.Customers.GetCustomerFromPersonalNo("196408233234", false)).CustomerId);
            Assert.Equal(id, Assert.Single(server.Customers.GetCustomerFromCustomerNo("2001", false)).CustomerId);
            Assert.Empty(server.Customers.GetCustomerFromCustomerNo("2999", false));
        }

        [Fact]
        public void SaveIsRefusedWhenTheCustomerIsInvalid()
        {
            db.Insert(db.NewCompany("3001", "Först AB"));
            Guid id;

            // The failed insert leaves the out id empty, and its ErrorText names the number
            // already in use.
            OpStatus duplicate = server.Customers.Insert(db.NewCompany("3001", "Dubblett AB"), out id);
            Assert.False(duplicate.IsOK);
            Assert.Contains("3001 används redan", duplicate.ErrorText);
            Assert.Equal(Guid.Empty, id);

            OpStatus noName = server.Customers.Insert(db.NewCompany("3002", string.Empty), out id);
            Assert.False(noName.IsOK);
            Assert.Contains("Företagsnamnet måste anges", noName.ErrorText);

            // A slash in the customer number is refused.
            OpStatus badNo = server.Customers.Insert(db.NewCompany("30/03", "Snedstreck AB"), out id);
            Assert.False(badNo.IsOK);
            // The refused insert of 3002 wrote no row.
            Assert.False(server.Customers.CustomerNoExists(Guid.Empty, "3002"));
        }

        // A customer row without an e-mail address (NULL) reads back as null.
        [Fact]
        public void CustomerWithoutEmailIsSaved()
        {
            Customer customer = server.Customers.GetComplete(db.Insert(db.NewCompany("3101", "Utan Post AB")));
            customer.PrepareForUpdate();
            // Email is set to null after PrepareForUpdate; the test asserts only that Update
            // succeeds.
            customer.Email = null;
            OpStatus update = server.Customers.Update(customer);
            Assert.True(update.IsOK, update.ErrorText + update.DebugErrorText);
        }

        // The check-outs are read for all customers; one of a customer left out of the list is passed by.
        [Fact]
        public void CheckOutsAreAttachedPastACustomerLeftOutOfTheList()
        {
            Customer prospect = db.NewCompany("3201", "Intressent AB");
            // The fixed ids put the prospect's id just below the active customer's, 3201 against
            // 3202 in the last digits.
            prospect.CustomerId = new Guid("00000000-0000-0000-0000-000000003201");
            prospect.CustomerStatus = Customer.CustomerStatusEnum.Prospect;
            Customer active = db.NewCompany("3202", "Utcheckad AB");
            active.CustomerId = new Guid("00000000-0000-0000-0000-000000003202");
            // One accounting check-out is written for each of the two customers, straight through
            // CheckOutDataAccess on the session's connection.
            foreach (Guid id in new[] { db.Insert(prospect), db.Insert(active) })
            {
                CheckOut checkOut = new CheckOut { CheckOutId = Guid.NewGuid(), CustomerId = id, ProgramUserId = db.AdminId, MissionId = Mission.AccountingId, DateTime = DateTime.Now, CheckedOut = true };
                Assert.True(new CheckOutDataAccess().InsertRecord(server.SessionData.SqlConnection, "CheckOuts", checkOut).IsOK);
            }

            CustomerListSelection selection = new CustomerListSelection();
            selection.CustomerStatus = (short)Customer.CustomerStatusEnum.Active;
            // Only the active customer is listed, and it is expected to carry just its own
            // check-out, not the prospect's.
            Assert.Single(server.Customers.GetBOList(selection, null, null).Single(c => c.CustomerId == active.CustomerId).CheckOuts);
        }
    }
}
