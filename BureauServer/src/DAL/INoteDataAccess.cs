/*
 * Reads, inserts, updates and deletes notes. GetNotes takes one id, an isProgramUser flag that
 * goes with that id, and a CustomerNotesSelection filter.
 */
using System;
using BureauServer.BusinessObjects;
using BureauServer.Selections;

namespace BureauServer.DAL
{
	public interface INoteDataAccess
	{
		Note GetNote(CommonParams commonParams, Guid noteid);

		ListOfNotes GetNotes(CommonParams commonParams, Guid id, bool isProgramUser, CustomerNotesSelection sel);

		OpStatus DeleteNote(CommonParams commonParams, Guid noteId);

		OpStatus UpdateNote(CommonParams commonParams, Note note);

		OpStatus InsertNote(CommonParams commonParams, Note newNote);
	}
}
