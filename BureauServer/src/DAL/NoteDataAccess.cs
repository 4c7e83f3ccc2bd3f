/*
 * Reads and writes Notes, loading each note with its assigned program user, the program user in
 * N.ProgramUserId, its customer and its ready program user from one joined query. A 1 AS Table_X
 * marker precedes each joined table's columns, and the private GetNotes turns each marker into a
 * child object on the last note added. Lists follow a CustomerNotesSelection for either a program
 * user or a customer.
 */
using System;
using BureauServer.BusinessObjects;
using BureauServer.Selections;
using Util.DataTypeExtension;

namespace BureauServer.DAL
{
    public class NoteDataAccess : DataAccessBase, INoteDataAccess
    {
        #region INoteDataAccess Members

        public Note GetNote(CommonParams commonParams, Guid noteid)
        {
            try
            {
                string sql =
                    "SELECT N.*, 1 AS Table_AssignedToProgramUsers, APU.*, 1 AS Table_ProgramUsers, PU.*, 1 AS Table_Customers, C.*,\n" +
                    " 1 AS Table_ReadyProgramUsers, RPU.*\n" +
                    " FROM Notes AS N\n" +
                    " LEFT OUTER JOIN ProgramUsers AS APU ON APU.ProgramUserId = N.AssignedToProgramUserId\n" +
                    " LEFT OUTER JOIN ProgramUsers AS PU ON PU.ProgramUserId = N.ProgramUserId\n" +
                    " LEFT OUTER JOIN Customers AS C ON C.CustomerId = N.CustomerId\n" +
                    " LEFT OUTER JOIN ProgramUsers AS RPU ON RPU.ProgramUserId = N.ReadyProgramUserId" +

                    "\n WHERE NoteId = {0} \n".Args(noteid.ToStringSQL());

                ListOfNotes notes = new ListOfNotes();
                GetNotes(commonParams, notes, sql);
                // Anything but exactly one loaded note yields null; the joins match the customer
                // form of BuildGetListDataSetSQL, ready program user included.
                if (notes.Count != 1)
                    return null;

                return notes[0];
            }
            catch (Exception e)
            {
                HandleDataAccessException(e);
                throw e;
            }
        }

        public ListOfNotes GetNotes(CommonParams commonParams, Guid id, bool isProgramUser, CustomerNotesSelection sel)
        {
            ListOfNotes notes = new ListOfNotes();

            // An empty id returns an empty list without querying; otherwise id is read as a
            // program user id or a customer id according to isProgramUser.
            if (id.Equals(Guid.Empty))
                return notes;

            // Build get list of dataset SQL.
            string sql = BuildGetListDataSetSQL(sel, isProgramUser, id);
            GetNotes(commonParams, notes, sql);
            return notes;
        }

        /// <summary>
        /// The table names the delegate checks are the Table_ markers without their prefix, and N.*
        /// comes first in every query that feeds this method.
        /// </summary>
        private void GetNotes(CommonParams commonParams, ListOfNotes notes, string sql)
        {
            try
            {
                GetDataRows(commonParams.SqlConnection, "Notes", sql,
                    delegate(int noOfMainEntriesToAllocate)
                    {
                        notes.Capacity = noOfMainEntriesToAllocate;
                    },
                    delegate(string table)
                    {
                        // A marker attaches a new child to the last note added, so each row must
                        // start with its note columns; a marker with the list still empty would
                        // make notes[notes.Count - 1] throw.
                        if (table.Equals("AssignedToProgramUsers"))
                        {
                            ProgramUser pu = new ProgramUser();
                            notes[notes.Count - 1].AssignedToProgramUser = pu;
                            return pu;
                        }
                        else if (table.Equals("ProgramUsers"))
                        {
                            ProgramUser pu = new ProgramUser();
                            notes[notes.Count - 1].ProgramUser = pu;
                            return pu;
                        }
                        else if (table.Equals("Customers"))
                        {
                            Customer c = new Customer();
                            notes[notes.Count - 1].Customer = c;
                            return c;
                        }
                        else if (table.Equals("ReadyProgramUsers"))
                        {
                            ProgramUser pu = new ProgramUser();
                            notes[notes.Count - 1].ReadyProgramUser = pu;
                            return pu;
                        }

                        // Any table name other than the four markers starts a new Note.
                        Note note = new Note();
                        notes.Add(note);
                        return note;
                    });
            }
            catch (Exception e)
            {
                HandleDataAccessException(e);
                throw e;
            }
        }

        /// <summary>
        /// Builds the list query piece by piece; WHERE 1=1 lets each filter be appended as AND ...
        /// whichever ones apply.
        /// </summary>
        private string BuildGetListDataSetSQL(CustomerNotesSelection sel, bool isProgramUser, Guid programUserIdOrCustomerId)
        {
            string sql = "SELECT N.*, 1 AS Table_AssignedToProgramUsers, APU.*, 1 AS Table_ProgramUsers, PU.*, 1 AS Table_Customers, C.*";

            // Customer lists also load the ready program user; program-user lists skip both its
            // marker and its join, so the delegate never sets ReadyProgramUser on their notes.
            if (!isProgramUser)
                sql += ", 1 AS Table_ReadyProgramUsers, RPU.*";

            sql += " FROM Notes AS N\n" +
                " LEFT OUTER JOIN ProgramUsers AS APU ON APU.ProgramUserId = N.AssignedToProgramUserId\n" +
                " LEFT OUTER JOIN ProgramUsers AS PU ON PU.ProgramUserId = N.ProgramUserId\n" +
                " LEFT OUTER JOIN Customers AS C ON C.CustomerId = N.CustomerId";

            if (!isProgramUser)
                sql += "\n LEFT OUTER JOIN ProgramUsers AS RPU ON RPU.ProgramUserId = N.ReadyProgramUserId";

            // The Missions join depends only on MissionCode, while the M.MissionCode condition
            // below also needs UseSelection; the join supplies the alias M that condition uses.
            if (sel.MissionCode != 0)
                sql += "\n LEFT OUTER JOIN Missions AS M ON M.MissionId = N.MissionId";

            sql += "\n WHERE 1=1";

            // For a program user the id argument is not used here: the assignee comes from
            // sel.ProgramUser, and when that is null no owner filter applies. For a customer the
            // id always restricts N.CustomerId.
            if (isProgramUser)
            {
                if (sel.ProgramUser != null)
                    sql += "\n AND N.AssignedToProgramUserId = {0}".Args(sel.ProgramUser.Value.ToStringSQL());
            }
            else // Get notes for customer.
                sql += "\n AND N.CustomerId = {0}".Args(programUserIdOrCustomerId.ToStringSQL());

            if (sel.UseSelection)
            {
                // For a customer list this adds a second N.CustomerId condition beside the one
                // above, and both must hold.
                if (sel.Customer != null)
                    sql += "\n AND N.CustomerId = {0}".Args(sel.Customer.Value.ToStringSQL());

                // Send a certain type.
                if (sel.Type != CustomerNotesSelection.eType.All)
                {
                    // WorkNote selects type 100; ManagementReport selects 200, 300 and 400
                    // together, the codes RemindNote, ReadyNote and ArchivedNote select one at a
                    // time. Any other value apart from All adds no type condition.
                    if (sel.Type == CustomerNotesSelection.eType.WorkNote)
                        sql += "\n AND N.Type = 100";
                    else if (sel.Type == CustomerNotesSelection.eType.ManagementReport)
                        sql += "\n AND ((N.Type = 200) OR (N.Type = 300) OR (N.Type = 400))";
                    else if (sel.Type == CustomerNotesSelection.eType.RemindNote)
                        sql += "\n AND N.Type = 200";
                    else if (sel.Type == CustomerNotesSelection.eType.ReadyNote)
                        sql += "\n AND N.Type = 300";
                    else if (sel.Type == CustomerNotesSelection.eType.ArchivedNote)
                        sql += "\n AND N.Type = 400";
                }

                if (sel.MissionCode != 0)
                    sql += "\n AND M.MissionCode = {0}".Args(sel.MissionCode);

                // Assignee, remind and due-date filters apply only to All or WorkNote selections
                // and are ignored for other types even when set.
                if ((sel.Type == CustomerNotesSelection.eType.All) ||
                    (sel.Type == CustomerNotesSelection.eType.WorkNote))
                {
                    if (!isProgramUser)
                    {
                        // Program-user lists got this filter above, so it is added here only for
                        // customer lists.
                        if (sel.ProgramUser != null)
                            sql += "\n AND N.AssignedToProgramUserId = {0}".Args(sel.ProgramUser.Value.ToStringSQL());
                    }

                    if (sel.Remind != CustomerNotesSelection.eRemind.All)
                    {
                        // Build remind start date end and date.
                        DateTime startDate = sel.GetRemindStartDate();
                        DateTime endDate = sel.GetRemindEndDate();
                        // Both remind bounds are inclusive, unlike the note date range below.
                        sql += "\n AND N.RemindDate >= {0} AND N.RemindDate <= {1}".Args(startDate.ToStringSQL(), endDate.ToStringSQL());
                    }

                    if (sel.ReadyLatest != CustomerNotesSelection.eReadyLatest.All)
                    {
                        // Build ready latest interval.
                        DateTime startDate = sel.GetReadyStartDate();
                        DateTime endDate = sel.GetReadyEndDate();

                        sql += "\n AND N.DueDate IS NOT NULL";                  // Add NOT NULL.
                        sql += "\n AND N.DueDate >= {0} AND N.DueDate <= {1}".Args(startDate.ToStringSQL(), endDate.ToStringSQL());
                    }
                }

                // Open is written as Ready <> 1, so any non-null value other than 1 counts as
                // open; other eStatus values add nothing.
                if (sel.Status == CustomerNotesSelection.eStatus.Open)
                    sql += "\n AND N.Ready <> 1";
                if (sel.Status == CustomerNotesSelection.eStatus.Completed)
                    sql += "\n AND N.Ready = 1";

                if (sel.Date != CustomerNotesSelection.eDate.All)
                {
                    // Build date start and end date.
                    DateTime startDate = sel.GetDateStartDate();
                    DateTime endDate = sel.GetDateEndDate();

                    // The end bound moves one day on and is compared with <, so an end date at
                    // midnight of some day admits every time on that day but nothing from the
                    // next.
                    endDate = endDate.AddDays(1.0);

                    sql += "\n AND N.Date >= {0} AND N.Date < {1}".Args(startDate.ToStringSQL(), endDate.ToStringSQL());
                }
            }

            // Order by rule.
            if (isProgramUser)
                sql += " ORDER BY N.RemindDate";
            else
                sql += " ORDER BY N.Date DESC";
            // Program-user lists come by ascending remind date and customer lists newest note
            // first; the ORDER BY text has its own leading space because the last condition ends
            // without one.
            return sql;
        }

        public OpStatus DeleteNote(CommonParams commonParams, Guid noteId)
        {
            // Build sql statement.
            string sql =
                "DELETE Notes \n" +
                "WHERE \n" +
                "NoteId = {0} \n".Args(noteId.ToStringSQL());

            // Delete's status is replaced only on success; a failed status passes through
            // unchanged, as in UpdateNote and InsertNote.
            OpStatus status = Delete(commonParams.SqlConnection, sql);
            if (status.IsOK)
                status = new OpStatus("Anteckningen har tagits bort från anteckningsregistret.");
            return status;
        }

        public OpStatus UpdateNote(CommonParams commonParams, Note note)
        {
            OpStatus status = UpdateRecord(commonParams.SqlConnection, "Notes", "NoteId", note);
            if (status.IsOK)
                status = new OpStatus("Anteckningen har uppdaterats.");
            return status;
        }

        public OpStatus InsertNote(CommonParams commonParams, Note newNote)
        {
            OpStatus status = InsertRecord(commonParams.SqlConnection, "Notes", newNote);
            if (status.IsOK)
                status = new OpStatus("Anteckningen har lagts till.");
            return status;
        }

        #endregion
    }
}
