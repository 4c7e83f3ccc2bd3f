using System;
using System.Linq;
using BureauServer.BusinessObjects;
using BureauServer.DAL;

using BureauInterop = BureauServer.BusinessObjects;
using BureauServer.Selections;
using Util.Diagnostics;
using System.Diagnostics;

namespace BureauServer
{
    public partial class ServerBLL
    {
        /// <summary>
        /// Class to handle a Note. The note is connected to a program user and a customer.
        /// Objects of this class is visiable from the client.
        /// </summary>
        public class NoteDataManager : BLLBase
        {
            /// <summary>
            /// This static stopwatch is shared by every instance but is never read in this file.
            /// </summary>
            private static Stopwatch sinceLastGetList;
            /// <summary>
            /// All note operations go through this single data-access object, set once in the
            /// constructor.
            /// </summary>
            private INoteDataAccess _dataAccess;

            /// <summary>
            /// Initializes a new instance of the <see cref="NoteDataManager"/> class.
            /// </summary>
            public NoteDataManager(ServerBLL serverBLL) : this(new NoteDataAccess())
            {
                // Null is rejected after the chained constructor has already created the
                // data-access object.
                if (serverBLL == null)
                    throw new ArgumentNullException();

                ServerBLLObject = serverBLL;
            }

            /// <summary>Initializes a new instance of the <see cref="NoteDataManager"/> class.</summary>
            public NoteDataManager(INoteDataAccess dataAccess)
            {
                if (dataAccess == null)
                    throw new ArgumentNullException();

                _dataAccess = dataAccess;
            }

            public Note GetNew()
            {
                // A new note defaults to today's date at midnight in local server time.
                return new Note() { IsNew = true, Date = DateTime.Today };
            }

            /// <summary>
            /// Method that indicates if the selected note can be deleted.
            /// </summary>
            public bool IsOkToDelete(Guid id)
            {
                // Notes are never blocked from deletion.
                return true;
            }

            public ListOfNotes GetListByCustomer(Guid customerId, CustomerNotesSelection sel)
            {
                return GetList(customerId, false, sel);
            }

            public ListOfNotes GetListByProgramUser(Guid programUserId, CustomerNotesSelection sel)
            {
                // The same query is used for both cases. The flag tells the data layer whether id
                // is a program user or a customer.
                return GetList(programUserId, true, sel);
            }

            #region GetList
            private ListOfNotes GetList(Guid id, bool isProgramUser, CustomerNotesSelection sel)
            {
                return _dataAccess.GetNotes(new CommonParams(this), id, isProgramUser, sel);
            }
            #endregion GetList

            #region Get and fill
            /// <summary>
            /// Gets a note from the database specified by id
            /// </summary>
            public Note Get(Guid noteId)
            {
                // Timing output for diagnostics only. It does not affect the result.
                Util.Diagnostics.Timer timer = new Util.Diagnostics.Timer();

                Note note = _dataAccess.GetNote(new CommonParams(this), noteId);

                timer.DebugWrite("Note.Get");

                return note;
            }

            /// <summary>
            /// Deletes a note from the database specified by id
            /// </summary>
            public OpStatus Delete(Guid noteId)
            {
                return _dataAccess.DeleteNote(new CommonParams(this), noteId);
            }
            #endregion Get and fill

            #region Update

            /// <summary>Update an existing note.</summary>
            public OpStatus Update(Note updatedNote)
            {
                // Adjust data before check
                updatedNote.AdjustBeforeSave(ServerBLLObject);

                // Checking relations etc
                if (!updatedNote.Validate(ServerBLLObject) && updatedNote.HasError)
                    return new OpStatus(OpStatus.eErrorCode.Unknown, "Fel vid spara anteckning:\r\n" + updatedNote.GetErrorTexts(), String.Empty);

                // OriginalBusinessObject is cleared whatever the status, so a failed update still
                // looks unchanged to the caller.
                OpStatus status = _dataAccess.UpdateNote(new CommonParams(this), updatedNote);

                // When the databaseupdate is complete, clear the original object, indicating the update is complete.
                updatedNote.OriginalBusinessObject = null;

                return status;
            }
            #endregion

            #region Insert
            public OpStatus Insert(Note newNote, out Guid newUniqueId)
            {
                // Adjust data before check
                newNote.AdjustBeforeSave(ServerBLLObject);

                // Checking relations etc
                if (!newNote.Validate(ServerBLLObject) && newNote.HasError)
                {
                    newUniqueId = Guid.Empty;
                    return new OpStatus(OpStatus.eErrorCode.Unknown, "Fel vid skapa anteckning:\r\n" + newNote.GetErrorTexts(), String.Empty);
                }

                // An empty id gets a new GUID. The id is returned even if the insert then fails.
                if (newNote.NoteId == Guid.Empty)
                    newNote.NoteId = Guid.NewGuid();

                newUniqueId = newNote.NoteId;

                return _dataAccess.InsertNote(new CommonParams(this), newNote);
            }
            #endregion
        }
    }
}
