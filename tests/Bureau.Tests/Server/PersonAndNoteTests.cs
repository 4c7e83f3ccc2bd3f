/*
 * Tests the person, customer-person and note managers of the server: full insert, read, update,
 * lookup and delete cycles, plus the validation messages a refused save returns. Two helpers build
 * unsaved objects from the managers' GetNew. NewPerson uses the fixed last name Ek, and NewNote
 * makes a plain note written by the admin user. Inserting a customer person creates the person as
 * well, so the tests read it back through the person manager. A note given an assigned user and
 * dates becomes a reminder, which an open-status selection by user picks out until it is marked
 * ready.
 */
using System;
using System.Linq;
using BureauServer;
using BureauServer.BusinessObjects;
using BureauServer.Selections;
using Xunit;

namespace Bureau.Tests.Server
{
    [Collection("Bureau database")]
    public class PersonAndNoteTests : IClassFixture<BureauDatabase>
    {
        readonly BureauDatabase db;
        readonly ServerBLL server;

        public PersonAndNoteTests(BureauDatabase db)
        {
            this.db = db;
            db.Open();
            server = db.Server;
        }

        /// <summary>
        /// The personal number is left to the caller, so tests can pass a used one or an empty one.
        /// </summary>
        Person NewPerson(string firstName, string personalNo)
        {
            Person person = server.Persons.GetNew();
            person.FirstName = firstName;
            person.LastName = "Ek";
            person.PersonalNo = personalNo;
            return person;
        }

        [Fact]
        public void PersonInsertGetUpdateFindAndDelete()
        {
            Guid id;
            OpStatus insert = server.Persons.Insert(NewPerson("Örjan", "197001011233"), out id);
            Assert.True(insert.IsOK, insert.ErrorText + insert.DebugErrorText);

            Person person = server.Persons.Get(id);
            Assert.Equal("Örjan", person.FirstName);
            person.PrepareForUpdate();
            person.City = "Västerås";
            OpStatus update = server.Persons.Update(person);
            Assert.True(update.IsOK, update.ErrorText + update.DebugErrorText);
            Assert.Equal("Västerås", server.Persons.Get(id).City);
            // FindPersonFromPersonalNo returns a list; this number belongs to one person only.
            Assert.Equal(id, Assert.Single(server.Persons.FindPersonFromPersonalNo("197001011233")).PersonId);
            // The updated city shows up among the saved cities.
            Assert.Contains("Västerås", server.Persons.GetSavedCities());

            Assert.True(server.Persons.Delete(id).IsOK);
            Assert.Null(server.Persons.Get(id));
        }

        [Fact]
        public void PersonSaveIsRefusedWithoutNameOrWithAUsedPersonalNumber()
        {
            Guid id;
            Assert.True(server.Persons.Insert(NewPerson("Per", "198002022385"), out id).IsOK);
            // A second person with the same personal number is refused, and the count below
            // confirms the refused one was not stored.
            OpStatus duplicate = server.Persons.Insert(NewPerson("Pål", "198002022385"), out id);
            Assert.False(duplicate.IsOK);
            Assert.Contains("Personnumret används redan", duplicate.ErrorText);
            // Only the missing-first-name message is checked, not the empty personal number.
            OpStatus noName = server.Persons.Insert(NewPerson(string.Empty, string.Empty), out id);
            Assert.Contains("Förnamn måste anges", noName.ErrorText);
            Assert.Equal(1, server.Persons.NoOfPersonsWithPersonalNo("198002022385"));
        }

        [Fact]
        public void CustomerPersonIsAddedFoundAndRemoved()
        {
            Guid customerId = db.Insert(db.NewCompany("4001", "Kontakt AB"));
            CustomerPerson contact = server.CustomerPersons.GetNew();
            contact.CustomerId = customerId;
            contact.FirstName = "Karin";
            contact.LastName = "Berg";
            contact.Contact = true;
            contact.CEO = true;
            Guid id, personId;
            // The insert hands back two ids, the customer-person link and the person it created,
            // whose last name is then read through the person manager.
            OpStatus insert = server.CustomerPersons.Insert(contact, out id, out personId);
            Assert.True(insert.IsOK, insert.ErrorText + insert.DebugErrorText);

            CustomerPerson read = Assert.Single(server.CustomerPersons.GetCustomerPersonsFromCustomerId(customerId));
            Assert.Equal(personId, read.PersonId);
            Assert.True(read.CEO);
            Assert.Equal("Berg", server.Persons.Get(personId).LastName);
            Assert.Equal(customerId, Assert.Single(server.CustomerPersons.GetCustomerPersonsFromPersonId(personId)).CustomerId);
            // The person leads back to the customer both through its link list and through
            // GetCustomerListByPerson.
            Assert.Equal(customerId, Assert.Single(server.Customers.GetCustomerListByPerson(personId)).CustomerId);

            // Deleting by the link id removes the link from the customer's list.
            Assert.True(server.CustomerPersons.Delete(id).IsOK);
            Assert.Empty(server.CustomerPersons.GetCustomerPersonsFromCustomerId(customerId));
        }

        Note NewNote(Guid customerId, string text)
        {
            Note note = server.Notes.GetNew();
            note.CustomerId = customerId;
            note.ProgramUserId = db.AdminId;
            note.Type = Note.TypeEnum.Note;
            note.Text = text;
            return note;
        }

        [Fact]
        public void NotesByCustomerAndByProgramUser()
        {
            Guid customerId = db.Insert(db.NewCompany("5001", "Anteckning AB"));
            Guid noteId, reminderId;
            OpStatus insert = server.Notes.Insert(NewNote(customerId, "Ringde om bokslutet"), out noteId);
            Assert.True(insert.IsOK, insert.ErrorText + insert.DebugErrorText);
            Note reminder = NewNote(customerId, "Skicka deklarationen");
            reminder.AssignedToProgramUserId = db.AdminId;
            reminder.RemindDate = DateTime.Today;
            reminder.DueDate = DateTime.Today.AddDays(7);
            Assert.True(server.Notes.Insert(reminder, out reminderId).IsOK);

            // An empty selection lists both notes of the customer.
            Assert.Equal(2, server.Notes.GetListByCustomer(customerId, new CustomerNotesSelection()).Count);
            // Open notes for the admin give only the reminder, the note with an assigned user; the
            // plain note is left out.
            CustomerNotesSelection mine = new CustomerNotesSelection { UseSelection = true, ProgramUser = db.AdminId, Status = CustomerNotesSelection.eStatus.Open };
            Assert.Equal(reminderId, Assert.Single(server.Notes.GetListByProgramUser(db.AdminId, mine)).NoteId);

            Note done = server.Notes.Get(reminderId);
            // An original copy is filled from the read note by reflection before any field
            // changes, in place of the PrepareForUpdate call used elsewhere.
            done.OriginalBusinessObject = new Note();
            Util.Object.ObjectHelper.AssignViaReflection(done.OriginalBusinessObject, done);
            done.Ready = true;
            done.ReadyProgramUserId = db.AdminId;
            Assert.True(server.Notes.Update(done).IsOK);
            // Once ready, the reminder no longer counts as open, so the same selection gives an
            // empty list.
            Assert.Empty(server.Notes.GetListByProgramUser(db.AdminId, mine));

            Assert.True(server.Notes.Delete(noteId).IsOK);
            Assert.Null(server.Notes.Get(noteId));
        }

        [Fact]
        public void NoteSaveIsRefusedWhenIncomplete()
        {
            Guid id;
            // With neither text nor customer, one ErrorText carries both messages, so a refused
            // save reports every fault and not just the first.
            Note noText = NewNote(Guid.Empty, string.Empty);
            noText.CustomerId = null;
            OpStatus refused = server.Notes.Insert(noText, out id);
            Assert.False(refused.IsOK);
            Assert.Contains("inte någon text", refused.ErrorText);
            Assert.Contains("saknas en kund", refused.ErrorText);

            Note reminder = NewNote(Guid.Empty, "Påminn");
            reminder.CustomerId = null;
            reminder.AssignedToProgramUserId = db.AdminId;
            reminder.RemindDate = DateTime.Today;
            // A due date one day before the remind date is refused.
            reminder.DueDate = DateTime.Today.AddDays(-1);
            Assert.Contains("ligger före datum för påminnelse", server.Notes.Insert(reminder, out id).ErrorText);
        }
    }
}
