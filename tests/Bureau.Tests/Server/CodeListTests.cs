/*
 * Tests the bureau's code lists against a class-wide BureauDatabase fixture. Categories, lines of
 * trade and posts are saved through list calls that take the new or changed items and the deleted
 * items together. A read item is marked changed through Edit before its fields are altered. Posts
 * are also checked against a program user who holds one, and countries against the seeded list and
 * the static lookup by id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BureauServer;
using BureauServer.BusinessObjects;
using Xunit;

namespace Bureau.Tests.Server
{
    /// <summary>The bureau's own code lists, saved as the list editors save them: changed and deleted items together.</summary>
    [Collection("Bureau database")]
    public class CodeListTests : IClassFixture<BureauDatabase>
    {
        readonly BureauDatabase db;
        readonly ServerBLL server;

        public CodeListTests(BureauDatabase db)
        {
            this.db = db;
            db.Open();
            server = db.Server;
        }

        /// <summary>
        /// Keeps a clone of the item as read in OriginalBusinessObject and flags it modified;
        /// callers must change fields only after this, or the clone would hold the new values too.
        /// </summary>
        static T Edit<T>(T item) where T : BusinessObject, ICloneable
        {
            item.OriginalBusinessObject = (BusinessObject)item.Clone();
            item.IsBusinessObjectModified = true;
            return item;
        }

        [Fact]
        public void CustomerCategoriesSaveAChangedList()
        {
            CustomerCategory a = server.CustomerCategories.GetNew();
            a.Category = "A-kund";
            a.Active = true;
            CustomerCategory b = server.CustomerCategories.GetNew();
            b.Category = "B-kund";
            b.Active = true;
            // Two new items and an empty delete list make a save of additions only.
            OpStatus first = server.CustomerCategories.UpdateList(new List<CustomerCategory> { a, b }, new List<CustomerCategory>());
            Assert.True(first.IsOK, first.ErrorText + first.DebugErrorText);

            List<CustomerCategory> saved = server.CustomerCategories.GetList(false).Cast<CustomerCategory>().ToList();
            CustomerCategory changed = Edit(saved.Single(c => c.Category == "A-kund"));
            changed.Description = "Störst";
            CustomerCategory removed = saved.Single(c => c.Category == "B-kund");
            // One call both updates the A category and deletes the B category.
            OpStatus second = server.CustomerCategories.UpdateList(new List<CustomerCategory> { changed }, new List<CustomerCategory> { removed });
            Assert.True(second.IsOK, second.ErrorText + second.DebugErrorText);

            // Single shows that B is gone and that A was updated in place rather than added again.
            CustomerCategory read = Assert.Single(server.CustomerCategories.GetList(true).Cast<CustomerCategory>());
            Assert.Equal("Störst", read.Description);

            CustomerCategory empty = server.CustomerCategories.GetNew();
            // A category of one space is refused, so whitespace alone counts as empty.
            empty.Category = " ";
            Assert.Contains("Kategori måste anges", server.CustomerCategories.UpdateList(new List<CustomerCategory> { empty }, new List<CustomerCategory>()).ErrorText);
        }

        [Fact]
        public void PostsAreSavedAndAPostInUseIsKept()
        {
            Post post = server.Posts.GetNew();
            post.PostName = "Redovisningskonsult";
            post.Active = true;
            Guid postId;
            Assert.True(server.Posts.Insert(post, out postId).IsOK);
            Post other = server.Posts.GetNew();
            other.PostName = "Lönekonsult";
            other.Active = false;
            Assert.True(server.Posts.SaveList(new List<Post> { other }, new List<Post>()).IsOK);
            // GetList(false) leaves out the inactive post, while GetList(true) returns both.
            Assert.Equal(new[] { "Redovisningskonsult" }, server.Posts.GetList(false).Cast<Post>().Select(p => p.PostName));
            Assert.Equal(2, server.Posts.GetList(true).Count);

            ProgramUser user = db.NewProgramUser("PO", ProgramUser.AccessRightsEnum.User);
            user.PostId = postId;
            Guid userId;
            Assert.True(server.ProgramUsers.Insert(user, out userId).IsOK);
            Assert.Equal(userId, Assert.Single(server.ProgramUsers.GetProgramUsersFromPost(postId)).ProgramUserId);
            string error;
            // A post held by a program user can't be deleted: ValidateBeforeDelete returns false
            // and fills in the error.
            Assert.False(server.Posts.GetList(true).Cast<Post>().Single(p => p.PostId == postId).ValidateBeforeDelete(server, out error));
            Assert.Contains("invald på en eller flera medarbetare", error);

            Post tooLong = server.Posts.GetNew();
            tooLong.PostName = new string('x', 51);
            // A 51-character name makes SaveList fail, so the list save checks the name's length.
            Assert.False(server.Posts.SaveList(new List<Post> { tooLong }, new List<Post>()).IsOK);
        }

        [Fact]
        public void LinesOfTradeSaveAChangedList()
        {
            LineOfTrade line = server.LinesOfTrade.GetNew();
            line.LineOfTradeName = "Bygg";
            line.Active = true;
            Assert.True(server.LinesOfTrade.UpdateList(new List<LineOfTrade> { line }, new List<LineOfTrade>()).IsOK);
            // The lookup by lowercase name finds the item saved with a capital, so it ignores
            // case.
            Guid id = server.LinesOfTrade.FindLineOfTradeId("bygg");
            Assert.NotEqual(Guid.Empty, id);

            LineOfTrade changed = Edit(server.LinesOfTrade.GetList(true).Cast<LineOfTrade>().Single(l => l.LineOfTradeId == id));
            changed.LineOfTradeName = "Byggverksamhet";
            OpStatus status = server.LinesOfTrade.UpdateList(new List<LineOfTrade> { changed }, new List<LineOfTrade>());
            Assert.True(status.IsOK, status.ErrorText + status.DebugErrorText);
            // The same id under the new name shows that the item was updated, not added again.
            Assert.Equal(id, server.LinesOfTrade.FindLineOfTradeId("Byggverksamhet"));

            Assert.True(server.LinesOfTrade.UpdateList(new List<LineOfTrade>(), new List<LineOfTrade> { changed }).IsOK);
            // The item passed only in the delete list is removed.
            Assert.Empty(server.LinesOfTrade.GetList(true));
        }

        [Fact]
        public void CountriesAreSeeded()
        {
            List<Country> countries = server.Countries.GetList();
            // The countries come with the new database; no test adds any.
            Assert.True(countries.Count > 200);
            Guid sweden = server.Countries.FindCountryId("SE");
            Assert.Equal("Sverige", countries.Single(c => c.CountryId == sweden).CountryNative);
            // Same compares references, so this passes only when the static dictionary's entry and
            // the list's entry hold one string instance, not just equal text.
            Assert.Same(ServerBLL.CountryFromCountryIdDictionary[sweden].CountryCode, countries.Single(c => c.CountryId == sweden).CountryCode);
        }
    }
}
