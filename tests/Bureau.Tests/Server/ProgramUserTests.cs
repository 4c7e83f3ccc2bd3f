/*
 * Tests the program user manager. It finds the admin by signature or Windows user name, checks
 * passwords, and runs the insert, update and delete cycle. It also checks the refusals for
 * duplicates and missing fields and the rules that protect the administrator and a customer's
 * responsible. The fixture supplies the admin's id and password and NewProgramUser, which builds
 * an unsaved user from a signature and an access right. Lookups take a bureau id, so the login
 * test reads the bureau first.
 */
using System;
using System.Linq;
using BureauServer;
using BureauServer.BusinessObjects;
using BureauServer.Helpers;
using Xunit;

namespace Bureau.Tests.Server
{
    [Collection("Bureau database")]
    public class ProgramUserTests : IClassFixture<BureauDatabase>
    {
        readonly BureauDatabase db;
        readonly ServerBLL server;

        public ProgramUserTests(BureauDatabase db)
        {
            this.db = db;
            db.Open();
            server = db.Server;
        }

        // The login dialog: the user by signature, then the password or the Windows user name.
        [Fact]
        public void LoginBySignaturePasswordAndWindowsUserName()
        {
            BureauServer.BusinessObjects.Bureau bureau = server.Bureaus.Get(Guid.Empty);
            Assert.True(server.ProgramUsers.HasProgramUsers(bureau.BureauId));

            // The lower-case "adm" is expected to find the admin, whose signature CustomerTests
            // writes as "ADM"; an unknown signature gives null.
            ProgramUser user = server.ProgramUsers.GetProgramUserBySignature(bureau.BureauId, "adm", null);
            Assert.Equal(db.AdminId, user.ProgramUserId);
            // IsEqual takes the bureau as well as the user and the typed password.
            Assert.True(PasswordHelper.IsEqual(bureau, user, BureauDatabase.AdminPassword));
            Assert.False(PasswordHelper.IsEqual(bureau, user, "fel"));
            Assert.Null(server.ProgramUsers.GetProgramUserBySignature(bureau.BureauId, "XYZ", null));

            Assert.Equal(db.AdminId, server.ProgramUsers.GetProgramUserByWindowsUserName(bureau.BureauId, "BYRAADMIN", null).ProgramUserId);
            // The same name in lower case, with the admin's own id as the last argument, gives
            // null.
            Assert.Null(server.ProgramUsers.GetProgramUserByWindowsUserName(bureau.BureauId, "byraadmin", db.AdminId));
        }

        [Fact]
        public void InsertUpdateAndDelete()
        {
            Guid id;
            OpStatus insert = server.ProgramUsers.Insert(db.NewProgramUser("BO", ProgramUser.AccessRightsEnum.User), out id);
            Assert.True(insert.IsOK, insert.ErrorText + insert.DebugErrorText);
            // GetBOList(false) lists the new, active user.
            Assert.Contains(server.ProgramUsers.GetBOList(false), u => u.ProgramUserId == id);

            ProgramUser user = server.ProgramUsers.Get(id);
            user.PrepareForUpdate();
            user.ProgramUserStatus = ProgramUser.ProgramUserStatusEnum.InActive;
            // The NewPassword set here is expected to become the stored password, which IsEqual
            // then accepts against the session's bureau.
            user.NewPassword = "nytt";
            OpStatus update = server.ProgramUsers.Update(user);
            Assert.True(update.IsOK, update.ErrorText + update.DebugErrorText);
            // Once inactive, the user drops out of GetBOList(false).
            Assert.DoesNotContain(server.ProgramUsers.GetBOList(false), u => u.ProgramUserId == id);
            ProgramUser read = server.ProgramUsers.Get(id);
            Assert.True(PasswordHelper.IsEqual(server.SessionData.Bureau, read, "nytt"));

            OpStatus delete = server.ProgramUsers.Delete(id);
            Assert.True(delete.IsOK, delete.ErrorText + delete.DebugErrorText);
            Assert.Null(server.ProgramUsers.Get(id));
        }

        [Fact]
        public void SaveIsRefusedForDuplicatesAndMissingFields()
        {
            Guid id;
            // The admin's signature in lower case counts as a signature already in use.
            OpStatus sameSignature = server.ProgramUsers.Insert(db.NewProgramUser("adm", ProgramUser.AccessRightsEnum.User), out id);
            Assert.False(sameSignature.IsOK);
            Assert.Contains("används redan", sameSignature.ErrorText);

            ProgramUser sameWindowsUser = db.NewProgramUser("CE", ProgramUser.AccessRightsEnum.User);
            sameWindowsUser.WindowsUserName = "byraadmin";
            Assert.Contains("Inloggningsnamnet byraadmin används redan", server.ProgramUsers.Insert(sameWindowsUser, out id).ErrorText);

            ProgramUser noName = db.NewProgramUser("DF", ProgramUser.AccessRightsEnum.ExternalUser);
            noName.FirstName = string.Empty;
            // Both messages come back from one refused insert.
            OpStatus invalid = server.ProgramUsers.Insert(noName, out id);
            Assert.Contains("Förnamn saknas", invalid.ErrorText);
            Assert.Contains("Behörighet saknas", invalid.ErrorText);
            // The refused user was not stored under its signature.
            Assert.Null(server.ProgramUsers.GetProgramUserBySignature("DF", null));
        }

        // The rules that keep at least one bureau administrator and the customers' responsible.
        [Fact]
        public void AdministratorAndResponsibleAreNotRemoved()
        {
            ProgramUser admin = server.ProgramUsers.Get(db.AdminId);
            admin.PrepareForUpdate();
            admin.ProgramUserStatus = ProgramUser.ProgramUserStatusEnum.InActive;
            // The admin can neither inactivate nor delete itself.
            Assert.Contains("inaktivera sig själv", server.ProgramUsers.Update(admin).ErrorText);
            Assert.Contains("ta bort sig själv", server.ProgramUsers.Delete(db.AdminId).ErrorText);

            Guid id;
            // A second user with customer administrator rights is made responsible for a customer;
            // its delete is then refused and the user is still there.
            Assert.True(server.ProgramUsers.Insert(db.NewProgramUser("RA", ProgramUser.AccessRightsEnum.CustomerAdm), out id).IsOK);
            Customer customer = db.NewCompany("7001", "Ansvar AB");
            customer.ResponsibleProgramUserId = id;
            db.Insert(customer);
            OpStatus delete = server.ProgramUsers.Delete(id);
            Assert.False(delete.IsOK);
            Assert.Contains("kundansvarig", delete.ErrorText);
            Assert.NotNull(server.ProgramUsers.Get(id));
        }
    }
}
