/*
 * Exercises the server business layer against a shared test database, covering activities, check
 * lists and check points. Each test creates, reads, changes and deletes rows through ServerBLL,
 * then asserts on the returned OpStatus and on what a fresh read gives back. Every test works on
 * the fixture's Server, taken after the database is opened in the constructor. Rows that one test
 * adds are not removed by the others, so each test uses names and customer numbers of its own.
 * Refusals are checked by searching ErrorText for fragments of the expected message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BureauServer;
using BureauServer.BusinessObjects;
using Xunit;

namespace Bureau.Tests.Server
{
    /// <summary>
    /// The collection name puts this class with any others of that name, so xUnit runs them one
    /// after another rather than in parallel. IClassFixture gives every test in the class the same
    /// BureauDatabase instance.
    /// </summary>
    [Collection("Bureau database")]
    public class CheckListTests : IClassFixture<BureauDatabase>
    {
        readonly BureauDatabase db;
        readonly ServerBLL server;

        /// <summary>
        /// xUnit constructs this class anew for each test method, so Open runs before every test
        /// even though the fixture itself is shared.
        /// </summary>
        public CheckListTests(BureauDatabase db)
        {
            this.db = db;
            db.Open();
            server = db.Server;
        }

        /// <summary>
        /// Builds an unsaved activity under the accounting mission. ShortName is the first three
        /// characters of the name, e.g. "Moms klar" gives "Mom", so a name shorter than three
        /// characters makes Substring throw ArgumentOutOfRangeException.
        /// </summary>
        Activity NewActivity(string name)
        {
            Activity activity = server.Activities.GetNew();
            activity.MissionId = Mission.AccountingId;
            activity.Name = name;
            activity.ShortName = name.Substring(0, 3);
            return activity;
        }

        [Fact]
        public void MissionsAndTheirActivitiesAreSeeded()
        {
            List<Mission> missions = server.Missions.GetListWithActivities();
            Assert.Contains(missions, m => m.MissionId == Mission.AccountingId);
            // The enum-to-id dictionary must map Accounting to the same id as the Mission
            // constant.
            Assert.Equal(Mission.AccountingId, ServerBLL.MissionIdFromEnumDictionary[MissionEnum.Accounting]);
            Assert.Contains(server.Activities.GetList(Mission.AccountingId), a => a.ActivityId == Activity.AccountingMaterialArrived);
            // The seeded activity belongs to its own mission only, so it must not be listed under
            // salaries.
            Assert.DoesNotContain(server.Activities.GetList(Mission.SalariesId), a => a.ActivityId == Activity.AccountingMaterialArrived);
        }

        [Fact]
        public void ActivityInsertGetUpdateAndDelete()
        {
            Activity activity = NewActivity("Avstämning bank");
            OpStatus insert = server.Activities.Save(activity);
            Assert.True(insert.IsOK, insert.ErrorText + insert.DebugErrorText);

            Activity read = server.Activities.Get(activity.ActivityId);
            Assert.Equal("Avstämning bank", read.Name);
            // The update goes through the same Save call as the insert, with the freshly read
            // object prepared for edit before it is changed.
            read.PrepareForEdit();
            read.Name = "Avstämning bankkonto";
            OpStatus update = server.Activities.Save(read);
            Assert.True(update.IsOK, update.ErrorText + update.DebugErrorText);
            Assert.Equal("Avstämning bankkonto", server.Activities.Get(activity.ActivityId).Name);

            OpStatus delete = server.Activities.Delete(activity.ActivityId);
            Assert.True(delete.IsOK, delete.ErrorText + delete.DebugErrorText);
            // After the delete, Get is expected to return null rather than throw.
            Assert.Null(server.Activities.Get(activity.ActivityId));
        }

        [Fact]
        public void ActivitySaveIsRefusedForDuplicatesAndStandardOnes()
        {
            Assert.True(server.Activities.Save(NewActivity("Moms klar")).IsOK);
            // The second name differs from the first only in letter case, so the test expects the
            // uniqueness check to ignore case.
            OpStatus duplicate = server.Activities.Save(NewActivity("moms klar"));
            Assert.False(duplicate.IsOK);
            Assert.Contains("Namnet måste vara unikt", duplicate.ErrorText);

            // Seeded activities have UserDefined false, and saving one after a rename is expected
            // to be refused with a message about standard activities.
            Activity standard = server.Activities.Get(Activity.AccountingMaterialArrived);
            Assert.False(standard.UserDefined);
            standard.Name = "Ändrad";
            Assert.Contains("standardaktiviteter", server.Activities.Save(standard).ErrorText);

            Activity noMission = NewActivity("Utan uppdrag");
            // An activity with no mission is expected to be refused.
            noMission.MissionId = null;
            Assert.Contains("Uppdrag måste anges", server.Activities.Save(noMission).ErrorText);
        }

        [Fact]
        public void CheckListCopyUpdateAndDelete()
        {
            // GetBOList(true) gives base objects; Cast and First pick the first standard list, and
            // First throws InvalidOperationException if none is seeded.
            CheckList standard = server.CheckLists.GetBOList(true).Cast<CheckList>().First(c => c.CheckListType == (short)CheckList.CheckListTypeEnum.Standard);
            string error;
            // Standard lists are expected to fail the pre-delete validation.
            Assert.False(standard.ValidateBeforeDelete(server, out error));

            // The copy is made from a full Get of the standard list and turned into a private list
            // under a new name before insert. The reread must have as many columns as the source.
            CheckList copy = server.CheckLists.GetNewCopy(server.CheckLists.Get(standard.CheckListId));
            copy.CheckListName = "Min lista";
            copy.CheckListType = (short)CheckList.CheckListTypeEnum.Private;
            Guid id;
            OpStatus insert = server.CheckLists.Insert(copy, out id);
            Assert.True(insert.IsOK, insert.ErrorText + insert.DebugErrorText);
            CheckList read = server.CheckLists.Get(id);
            Assert.Equal(server.CheckLists.Get(standard.CheckListId).CheckListColumns.Count, read.CheckListColumns.Count);
            // The name check is expected to match regardless of case: "min lista" finds "Min
            // lista".
            Assert.True(server.CheckLists.IsCheckListNameUsed("min lista", null));

            // Update is handed a separately read copy of the stored list as OriginalBusinessObject
            // before the edits. Then the description changes and the last column is dropped, and
            // the reread must have the reduced column count.
            read.OriginalBusinessObject = server.CheckLists.Get(id);
            read.CheckListDescr = "Egen";
            read.CheckListColumns.RemoveAt(read.CheckListColumns.Count - 1);
            OpStatus update = server.CheckLists.Update(read);
            Assert.True(update.IsOK, update.ErrorText + update.DebugErrorText);
            CheckList updated = server.CheckLists.Get(id);
            Assert.Equal("Egen", updated.CheckListDescr);
            Assert.Equal(read.CheckListColumns.Count, updated.CheckListColumns.Count);

            // Unlike the standard list, the private copy passes the pre-delete validation; error
            // is passed as the assertion message.
            Assert.True(updated.ValidateBeforeDelete(server, out error), error);
            Assert.True(server.CheckLists.Delete(id).IsOK);
            Assert.Null(server.CheckLists.Get(id));
        }

        [Fact]
        public void CheckListSaveIsRefusedWhenInvalid()
        {
            // A new list that has only a name, taken from an existing list, is expected to be
            // refused with three separate message fragments in one ErrorText. This shows that
            // Insert reports all failed rules together.
            CheckList list = server.CheckLists.GetNew();
            list.CheckListName = server.CheckLists.GetBOList(true).Cast<CheckList>().First().CheckListName;
            Guid id;
            OpStatus refused = server.CheckLists.Insert(list, out id);
            Assert.False(refused.IsOK);
            Assert.Contains("Namnet måste vara unikt", refused.ErrorText);
            Assert.Contains("Minst ett uppdrag", refused.ErrorText);
            Assert.Contains("Namn eller kundnummer", refused.ErrorText);
        }

        [Fact]
        public void AnActivityInACheckListIsKept()
        {
            Activity activity = NewActivity("Kontroll lager");
            Assert.True(server.Activities.Save(activity).IsOK);
            // Picks a standard list that has at least one accounting column, reading each
            // candidate with Get to see its columns.
            CheckList list = server.CheckLists.GetNewCopy(server.CheckLists.Get(server.CheckLists.GetBOList(true).Cast<CheckList>()
                .First(c => c.CheckListType == (short)CheckList.CheckListTypeEnum.Standard && server.CheckLists.Get(c.CheckListId).CheckListColumns.Any(col => col.MissionCode == MissionEnum.Accounting)).CheckListId));
            list.CheckListName = "Lagerlista";
            list.CheckListType = (short)CheckList.CheckListTypeEnum.Private;
            CheckListColumn column = list.CheckListColumns.First(c => c.MissionCode == MissionEnum.Accounting);
            CheckListColumn added = new CheckListColumn();
            Util.Object.ObjectHelper.AssignViaReflection(added, column, "CheckListColumnId");
            added.ActivityId = activity.ActivityId;
            // The added column gets one past the highest column number, e.g. a highest of 8 gives
            // 9, and points at the new activity.
            added.ColumnNo = (short)(list.CheckListColumns.Max(c => c.ColumnNo) + 1);
            list.CheckListColumns.Add(added);
            Guid id;
            OpStatus insert = server.CheckLists.Insert(list, out id);
            Assert.True(insert.IsOK, insert.ErrorText + insert.DebugErrorText);

            // Because a saved list uses the activity, the delete is expected to fail with a
            // message that names that list.
            OpStatus delete = server.Activities.Delete(activity.ActivityId);
            Assert.False(delete.IsOK);
            Assert.Contains("Lagerlista", delete.ErrorText);
        }

        [Fact]
        public void CheckPointsInsertGetBatchAndDelete()
        {
            Guid customerId = db.Insert(db.NewCompany("6001", "Bevakning AB"));
            CheckPoint point = server.CheckPoints.GetNew();
            point.CustomerId = customerId;
            point.ActivityId = Activity.RekoRisk;
            point.Period = 2024;
            point.ProgramUserId = db.AdminId;
            point.SignedDate = new DateTime(2024, 4, 2);
            Guid id;
            OpStatus insert = server.CheckPoints.Insert(point, out id);
            Assert.True(insert.IsOK, insert.ErrorText + insert.DebugErrorText);
            // GetCheckPoint looks up by customer, activity and period, and a stored point is
            // expected to report IsChecked.
            CheckPoint read = server.CheckPoints.GetCheckPoint(customerId, Activity.RekoRisk, 2024);
            Assert.True(read.IsChecked);

            // Between StartBatch and CommitBatch, BatchInsert reports OK but its rows are not yet
            // readable. The list still holds only the 2024 point until the commit, and all three
            // points after it.
            server.CheckPoints.StartBatch();
            foreach (int period in new[] { 2025, 2026 })
            {
                CheckPoint next = server.CheckPoints.GetNew();
                next.CustomerId = customerId;
                next.ActivityId = Activity.RekoPlan;
                next.Period = period;
                Guid nextId;
                Assert.True(server.CheckPoints.BatchInsert(next, out nextId).IsOK);
            }
            Assert.Single(server.CheckPoints.GetRekoCheckPointList(customerId));
            Assert.True(server.CheckPoints.CommitBatch().IsOK);
            Assert.Equal(3, server.CheckPoints.GetRekoCheckPointList(customerId).Count);

            // One point is deleted by passing the read object, the other by its customer, activity
            // and period.
            OpStatus delete = server.CheckPoints.Delete(read);
            Assert.True(delete.IsOK, delete.ErrorText + delete.DebugErrorText);
            Assert.Null(server.CheckPoints.GetCheckPoint(customerId, Activity.RekoRisk, 2024));
            Assert.True(server.CheckPoints.DeleteCheckPointByCustomerActivityAndPeriod(customerId, Activity.RekoPlan, 2025).IsOK);
            // Only the 2026 plan point is left, and Assert.Single returns it so its Period can be
            // checked.
            Assert.Equal(2026, Assert.Single(server.CheckPoints.GetRekoCheckPointList(customerId)).Period);
            // Clearing all of a customer's check points is for the checked-out database only.
            Assert.Equal(OpStatus.eErrorCode.Cancelled, server.CheckPoints.DeleteCheckPointsByCustomer(customerId).ErrorCode);
            Assert.Single(server.CheckPoints.GetRekoCheckPointList(customerId));
        }

        // An inactive customer whose income tax return was submitted in the range is still counted.
        [Fact]
        public void IncomeTaxStatisticsCountAnInactiveCustomerThatSubmitted()
        {
            Customer customer = db.NewCompany("6201", "Deklarerat AB");
            customer.CustomerStatus = Customer.CustomerStatusEnum.NotActive;
            // The 2019 fiscal year is added to the customer before insert, so it is stored
            // together with the customer.
            FiscalYear year = server.FiscalYears.GetNew(customer.CustomerId);
            year.StartDate = new DateTime(2019, 1, 1);
            year.EndDate = new DateTime(2019, 12, 31);
            customer.FiscalYears.Add(year);
            Guid customerId = db.Insert(customer);
            CheckPoint point = server.CheckPoints.GetNew();
            point.CustomerId = customerId;
            point.ActivityId = Activity.IncomeTaxesSubmitted;
            // The income tax period is the fiscal year end written as yyyymmdd, 31 Dec 2019, which
            // falls inside the December 2019 range asked for below.
            point.Period = 20191231;
            point.SignedDate = new DateTime(2020, 5, 2);
            Guid id;
            Assert.True(server.CheckPoints.Insert(point, out id).IsOK);

            int count, forms, eSign, submitted;
            // The statistics come back through four out parameters. count and submitted must both
            // be 1 for this one customer, even though the customer is not active.
            server.CheckPoints.GetIncomeTaxSubmitStatistics(new DateTime(2019, 12, 1), new DateTime(2019, 12, 31), out count, out forms, out eSign, out submitted);
            Assert.Equal(1, count);
            Assert.Equal(1, submitted);
        }

        // Undoing an income tax export takes only this bureau's check points, also the submitted ones.
        [Fact]
        public void UndoingAnIncomeTaxExportLeavesOtherBureausSubmissions()
        {
            // A separate BureauDatabase is used so the second bureau stays out of the shared
            // fixture. db.Open after the block opens the shared database again.
            using (BureauDatabase own = new BureauDatabase())
            {
                ServerBLL ownServer = own.Server;
                // Get with Guid.Empty yields a bureau object that is renamed and inserted as a new
                // row.
                BureauServer.BusinessObjects.Bureau other = ownServer.Bureaus.Get(Guid.Empty);
                other.Name = "Grannbyrån";
                Guid otherBureauId;
                // The program reads a database's first bureau row; the second is made the session's bureau here.
                Assert.True(ownServer.Bureaus.Insert(other, out otherBureauId).IsOK);
                DateTime exported = new DateTime(2020, 4, 1, 10, 30, 0);
                Guid[] customers = new Guid[2];
                // Customer 0 is made under the original bureau and customer 1 after the session
                // bureau is switched. Each customer gets an exported point and a submitted point,
                // both signed at the same moment.
                for (int i = 0; i < 2; i++)
                {
                    own.Open();
                    Customer customer = own.NewCompany("630" + i, "Export " + i + " AB");
                    if (i == 1)
                        ownServer.SessionData.Bureau = other;
                    customers[i] = own.Insert(customer);
                    foreach (Guid activityId in new[] { Activity.IncomeTaxesExported, Activity.IncomeTaxesSubmitted })
                    {
                        CheckPoint point = ownServer.CheckPoints.GetNew();
                        point.CustomerId = customers[i];
                        point.ActivityId = activityId;
                        point.Period = 20191231;
                        point.SignedDate = exported;
                        Guid id;
                        Assert.True(ownServer.CheckPoints.Insert(point, out id).IsOK);
                    }
                }
                own.Open();
                // The undo is given the export timestamp, false and the 2019 range. Customer 0 is
                // expected to lose both of its points, while customer 1 keeps its two.
                Assert.True(ownServer.CheckPoints.DeleteListOfCheckPoints(new List<DateTime> { exported }, false, new DateTime(2019, 1, 1), new DateTime(2019, 12, 31)).IsOK);
                Assert.Empty(ownServer.CheckPoints.GetCustomerCheckPoints(customers[0], Guid.Empty));
                Assert.Equal(2, ownServer.CheckPoints.GetCustomerCheckPoints(customers[1], Guid.Empty).Count);
            }
            db.Open();
        }

        // A check point ticked in the check list with another user's signature is stored with that user.
        [Fact]
        public void ANewCheckPointKeepsTheSignatureEntered()
        {
            Guid otherId;
            // A second user with signature EVA is added, so the signature typed into the cell
            // differs from the customer's responsible user, ADM.
            Assert.True(server.ProgramUsers.Insert(db.NewProgramUser("EVA", ProgramUser.AccessRightsEnum.User), out otherId).IsOK);
            Customer customer = db.NewCompany("6101", "Signatur AB");
            customer.MissionSelections.Accounting.HasMission = true;
            customer.MissionSelections.Accounting.Responsible = new CustomerMissionSelections.RoleInfo(null, db.AdminId, "ADM", null, ProgramUser.RoleTypeEnum.Responsible);
            Guid customerId = db.Insert(customer);
            // Lists are read in full with Get, and the first one that has an accounting status
            // column is used.
            CheckList list = server.CheckLists.GetBOList(true).Cast<CheckList>().Select(c => server.CheckLists.Get(c.CheckListId))
                .First(c => c.CheckListColumns.Any(col => col.IsStatusActivity && col.MissionCode == MissionEnum.Accounting));
            DateTime month = new DateTime(2024, 3, 1);
            // The factory builds a fresh matrix for March 2024, with AddMonths(1).AddDays(-1)
            // giving 31 March, so the second matrix rereads stored data instead of reusing the
            // first.
            Func<CheckListMatrix> matrix = () => new CheckListMatrix(list, new CustomerCollaborationResult(), false, true, true, false, false, false, false, month, month.AddMonths(1).AddDays(-1), new BureauServer.Selections.CheckListSelection());
            // The grid expands the matrix before it shows the cells.
            Func<CheckListMatrix, CheckListCell> cell = m => m.CheckListRows.Single(r => r.CustomerId == customerId).CheckListCells
                .First(c => c.CheckListColumn.IsStatusActivity && c.CheckListColumn.MissionCode == MissionEnum.Accounting);

            CheckListMatrix first = matrix();
            first.Expand();
            // Date and Signature are entered as text, as in the grid. SaveCell must return true,
            // and the stored point's ProgramUserId must be EVA's id rather than the admin's.
            cell(first).Date = "2024-03-05";
            cell(first).Signature = "EVA";
            Assert.True(first.SaveCell(cell(first)));
            Assert.Equal(otherId, cell(first).CheckPoint.ProgramUserId);
            CheckListMatrix reread = matrix();
            reread.Expand();
            // A new matrix must show the signature from the stored point.
            Assert.Equal("EVA", cell(reread).Signature);
        }
    }
}
