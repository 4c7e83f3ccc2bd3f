/*
 * Tests what is stored beside a customer: missions with their responsible and participant roles,
 * role and fiscal year batches, and per-customer programs and program data. Missions and their
 * roles are set on the customer's MissionSelections and go into the database with the customer's
 * Insert. The mission ids are then read back with GetComplete for the calls that need them. Role
 * and fiscal year inserts made after StartBatch stay unseen until CommitBatch. The tests share one
 * BureauDatabase fixture, and each uses its own customer number and user signatures.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BureauServer;
using BureauServer.BusinessObjects;
using Xunit;

namespace Bureau.Tests.Server
{
    /// <summary>What the customer form keeps beside the customer: missions and roles, programs and their data, fiscal years.</summary>
    [Collection("Bureau database")]
    public class CustomerMissionTests : IClassFixture<BureauDatabase>
    {
        readonly BureauDatabase db;
        readonly ServerBLL server;

        public CustomerMissionTests(BureauDatabase db)
        {
            this.db = db;
            db.Open();
            server = db.Server;
        }

        [Fact]
        public void MissionsWithResponsibleAndParticipantAreSavedWithTheCustomer()
        {
            Guid participantId;
            // A second user, to take part in the mission beside the fixture's admin.
            Assert.True(server.ProgramUsers.Insert(db.NewProgramUser("DEL", ProgramUser.AccessRightsEnum.User), out participantId).IsOK);
            Customer customer = db.NewCompany("8001", "Uppdrag AB");
            CustomerMissionSelections.CustomerMissionInfo accounting = customer.MissionSelections.Accounting;
            accounting.HasMission = true;
            accounting.IncludeInCheckLists = true;
            // The responsible is the fixture's admin, given by id and signature.
            accounting.Responsible = new CustomerMissionSelections.RoleInfo(null, db.AdminId, "ADM", null, ProgramUser.RoleTypeEnum.Responsible);
            accounting.Participants.Add(new CustomerMissionSelections.RoleInfo(null, participantId, "DEL", null, ProgramUser.RoleTypeEnum.Participant));
            // Insert stores the mission and both roles together with the customer.
            Guid id = db.Insert(customer);

            Assert.True(server.CustomerMissions.HasCustomerMission(id, Mission.AccountingId));
            Assert.False(server.CustomerMissions.HasCustomerMission(id, Mission.SalariesId));
            Customer read = server.Customers.GetComplete(id);
            Assert.True(read.MissionSelections.Accounting.HasMission);
            Assert.Equal(db.AdminId, read.MissionSelections.Accounting.Responsible.ProgramUserId);
            Assert.Equal(participantId, Assert.Single(read.MissionSelections.Accounting.Participants).ProgramUserId);
            // The participant role shows up as a work item for that user on this customer.
            Assert.Contains(server.Roles.GetProgramUserWorkItems(participantId), w => w.CustomerId == id);
            // The admin is now responsible for at least one customer.
            Assert.True(server.Customers.IsProgramUserResponsible(db.AdminId));

            // This changes the flag of one mission, found by customer and mission type.
            Assert.True(server.CustomerMissions.UpdateIncludeInCheckLists(id, MissionEnum.Accounting, false).IsOK);
            Assert.False(server.Customers.GetComplete(id).MissionSelections.Accounting.IncludeInCheckLists);

            // A mission's roles go with the mission.
            Assert.True(server.CustomerMissions.Delete(new List<Guid> { read.MissionSelections.Accounting.CustomerMissionId.Value }).IsOK);
            Assert.False(server.CustomerMissions.HasCustomerMission(id, Mission.AccountingId));
            Assert.DoesNotContain(server.Roles.GetProgramUserWorkItems(participantId), w => w.CustomerId == id);
        }

        [Fact]
        public void RolesAreAddedInABatchAndRemovedPerProgramUser()
        {
            Customer customer = db.NewCompany("8005", "Roll AB");
            // Auditing is set up the same way as accounting above, but with a responsible only.
            customer.MissionSelections.Auditing.HasMission = true;
            customer.MissionSelections.Auditing.Responsible = new CustomerMissionSelections.RoleInfo(null, db.AdminId, "ADM", null, ProgramUser.RoleTypeEnum.Responsible);
            Guid id = db.Insert(customer);
            // The mission id is made on save, so it is read back from the stored customer.
            Guid customerMissionId = server.Customers.GetComplete(id).MissionSelections.Auditing.CustomerMissionId.Value;
            Guid userId;
            Assert.True(server.ProgramUsers.Insert(db.NewProgramUser("REV", ProgramUser.AccessRightsEnum.User), out userId).IsOK);

            server.Roles.StartBatch();
            Role role = server.Roles.GetNew();
            role.CustomerMissionId = customerMissionId;
            role.ProgramUserId = userId;
            role.RoleType = ProgramUser.RoleTypeEnum.Participant;
            Guid roleId;
            Assert.True(server.Roles.BatchInsert(role, out roleId).IsOK);
            // Before the commit the role is not in the database, so the user has no work items
            // yet.
            Assert.Empty(server.Roles.GetProgramUserWorkItems(userId));
            Assert.True(server.Roles.CommitBatch().IsOK);
            Assert.Contains(server.Roles.GetProgramUserWorkItems(userId), w => w.CustomerId == id);
            // The responsible is held apart from the participants, so the one participant is the
            // new user.
            Assert.Equal(userId, Assert.Single(server.Customers.GetComplete(id).MissionSelections.Auditing.Participants).ProgramUserId);

            // DeleteRoles removes every role of the user, here the one just added.
            Assert.True(server.Roles.DeleteRoles(userId));
            Assert.Empty(server.Roles.GetProgramUserWorkItems(userId));
        }

        [Fact]
        public void ARoleBatchCommittedTwiceSavesEachRoleOnce()
        {
            Customer customer = db.NewCompany("8006", "Två Roller AB");
            customer.MissionSelections.Auditing.HasMission = true;
            customer.MissionSelections.Auditing.Responsible = new CustomerMissionSelections.RoleInfo(null, db.AdminId, "ADM", null, ProgramUser.RoleTypeEnum.Responsible);
            Guid id = db.Insert(customer);
            Guid customerMissionId = server.Customers.GetComplete(id).MissionSelections.Auditing.CustomerMissionId.Value;

            // One batch is started, but each pass commits it, so the second commit follows an
            // insert on a batch that was already committed once.
            server.Roles.StartBatch();
            foreach (string signature in new[] { "RO1", "RO2" })
            {
                Guid userId, roleId;
                Assert.True(server.ProgramUsers.Insert(db.NewProgramUser(signature, ProgramUser.AccessRightsEnum.User), out userId).IsOK);
                Role role = server.Roles.GetNew();
                role.CustomerMissionId = customerMissionId;
                role.ProgramUserId = userId;
                role.RoleType = ProgramUser.RoleTypeEnum.Participant;
                Assert.True(server.Roles.BatchInsert(role, out roleId).IsOK);
                Assert.True(server.Roles.CommitBatch().IsOK);
            }
            // Two participants means the second commit neither wrote the first role again nor lost
            // the second.
            Assert.Equal(2, server.Customers.GetComplete(id).MissionSelections.Auditing.Participants.Count);
        }

        [Fact]
        public void AMissionNeedsAResponsible()
        {
            Customer customer = db.NewCompany("8002", "Utan Ansvarig AB");
            customer.MissionSelections.Salaries.HasMission = true;
            Guid id;
            // Insert is called on the server here, since db.Insert asserts success.
            OpStatus refused = server.Customers.Insert(customer, out id);
            Assert.False(refused.IsOK);
            // The error names the mission that lacks a responsible, by its display name.
            Assert.Contains(Mission.GetDisplayName(MissionEnum.Salaries), refused.ErrorText);
        }

        [Fact]
        public void ProgramsAndTheirDataArePerCustomer()
        {
            Customer customer = db.NewCompany("8003", "Program AB");
            Guid id = db.Insert(customer);
            CustomerApplication application = server.CustomerApplications.GetNew();
            application.CustomerId = id;
            application.Application = ApplEnum.Bokslut;
            Guid applicationId;
            OpStatus insert = server.CustomerApplications.Insert(application, out applicationId);
            Assert.True(insert.IsOK, insert.ErrorText + insert.DebugErrorText);
            Customer read = server.Customers.GetComplete(id);
            // Adding a program row for the customer makes GetComplete report that program as used.
            Assert.Contains(read.ApplicationSelections.Applications, a => a.Application == ApplEnum.Bokslut && a.UsesApplication);

            CustomerApplicationData data = server.CustomerApplicationsData.GetNew();
            data.CustomerId = id;
            data.Application = ApplEnum.Skatt;
            // The program's data is kept as a string and read back unchanged.
            data.ApplicationData = "<Skatt år=\"2024\"/>";
            Guid dataId;
            Assert.True(server.CustomerApplicationsData.Insert(data, out dataId).IsOK);
            // Get finds the data by program and customer.
            CustomerApplicationData stored = server.CustomerApplicationsData.Get(ApplEnum.Skatt, read);
            Assert.Equal(data.ApplicationData, stored.ApplicationData);
            stored.PrepareForUpdate();
            stored.ApplicationData = "<Skatt år=\"2025\"/>";
            OpStatus update = server.CustomerApplicationsData.Update(stored);
            Assert.True(update.IsOK, update.ErrorText + update.DebugErrorText);
            // The list for the program holds only this row, updated in place.
            Assert.Equal("<Skatt år=\"2025\"/>", Assert.Single(server.CustomerApplicationsData.GetCustomerApplicationDataList(ApplEnum.Skatt)).ApplicationData);

            // The data is deleted by program and customer id, after which the customer's list is
            // empty.
            Assert.True(server.CustomerApplicationsData.DeleteCustomerApplicationData(ApplEnum.Skatt, id));
            Assert.Empty(server.CustomerApplicationsData.GetCustomerApplicationDataList(read));
        }

        [Fact]
        public void FiscalYearsAreAddedInABatch()
        {
            Guid id = db.Insert(db.NewCompany("8004", "Räkenskap AB"));
            server.FiscalYears.StartBatch();
            foreach (int year in new[] { 2023, 2024 })
            {
                // GetNew(id) makes a fiscal year for this customer.
                FiscalYear fiscalYear = server.FiscalYears.GetNew(id);
                fiscalYear.StartDate = new DateTime(year, 5, 1);
                fiscalYear.EndDate = new DateTime(year + 1, 4, 30);
                Guid yearId;
                Assert.True(server.FiscalYears.BatchInsert(fiscalYear, out yearId).IsOK);
            }
            // Nothing is stored until CommitBatch, so the customer has no fiscal years yet.
            Assert.Empty(server.Customers.GetComplete(id).FiscalYears);
            Assert.True(server.FiscalYears.CommitBatch().IsOK);
            // The order in which rows are read back is not relied on: the start dates are sorted
            // before comparing.
            Assert.Equal(new[] { new DateTime(2023, 5, 1), new DateTime(2024, 5, 1) },
                server.Customers.GetComplete(id).FiscalYears.Select(f => f.StartDate).OrderBy(d => d));
        }
    }
}
