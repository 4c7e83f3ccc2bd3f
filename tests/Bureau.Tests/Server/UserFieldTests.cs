/*
 * Tests user-defined fields. Definitions for the customer field set are saved through UpdateList
 * and read back in order. A customer's values are stored against them, and then a field's type is
 * changed after values exist. NewDefinition builds an unsaved customer definition from a name,
 * type and alternatives string. The session's handler is reset after the definitions are saved and
 * before the customer is built; UserFields then holds one value per definition, in saved order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BureauServer;
using BureauServer.BusinessObjects;
using Xunit;

namespace Bureau.Tests.Server
{
    [Collection("Bureau database")]
    public class UserFieldTests : IClassFixture<BureauDatabase>
    {
        readonly BureauDatabase db;
        readonly ServerBLL server;

        public UserFieldTests(BureauDatabase db)
        {
            this.db = db;
            db.Open();
            server = db.Server;
        }

        UserFieldDefinition NewDefinition(string name, UserFieldDefinition.DataTypeEnum type, string alternatives)
        {
            UserFieldDefinition definition = server.UserFieldDefinitions.GetNew();
            definition.FieldSet = UserFieldDefinition.FieldSetEnum.Customer;
            definition.Name = name;
            definition.Type = type;
            definition.Alternatives = alternatives;
            return definition;
        }

        [Fact]
        public void DefinitionsAndCustomerValues()
        {
            UserFieldDefinition size = NewDefinition("Storlek", UserFieldDefinition.DataTypeEnum.Alternative, "Liten;Stor");
            List<UserFieldDefinition> definitions = new List<UserFieldDefinition>
            {
                size,
                NewDefinition("Omsättning", UserFieldDefinition.DataTypeEnum.Amount, string.Empty),
            };
            OpStatus saved = server.UserFieldDefinitions.UpdateList(definitions, new List<UserFieldDefinition>(), UserFieldDefinition.FieldSetEnum.Customer, 0);
            Assert.True(saved.IsOK, saved.ErrorText + saved.DebugErrorText);
            // Names come back in the order they were given, and the person field set stays empty.
            Assert.Equal(new[] { "Storlek", "Omsättning" }, server.UserFieldDefinitions.GetList(UserFieldDefinition.FieldSetEnum.Customer).Select(d => d.Name));
            Assert.Empty(server.UserFieldDefinitions.GetList(UserFieldDefinition.FieldSetEnum.Person));

            server.SessionData.ResetCustomerUserFieldDefinitionHandler();
            Customer customer = db.NewCompany("9001", "Egna Fält AB");
            Assert.Equal(2, customer.UserFields.Count);
            // Index 0 is Storlek and index 1 Omsättning, the saved order.
            customer.UserFields[0].ValueText = "Stor";
            customer.UserFields[1].ValueAmount = 1250000.50m;
            Guid id = db.Insert(customer);

            List<UserField> read = server.UserFields.GetList(UserFieldDefinition.FieldSetEnum.Customer, id);
            Assert.Equal("Stor", read.Single(f => f.Definition.Name == "Storlek").ValueText);
            Assert.Equal(1250000.50m, read.Single(f => f.Definition.Name == "Omsättning").ValueAmount);
            // Only the alternative in use is listed: Stor, not Liten.
            Assert.Equal(new[] { "Stor" }, server.UserFieldDefinitions.GetUsedAlternatives(UserFieldDefinition.FieldSetEnum.Customer, size.UserFieldDefinitionId));

            // An amount field turned into text keeps its values as text.
            UserFieldDefinition amount = server.UserFieldDefinitions.GetList(UserFieldDefinition.FieldSetEnum.Customer).Single(d => d.Name == "Omsättning");
            // A clone of the read definition becomes the original, and the object is flagged as
            // modified, before the type changes, so the original keeps the Amount type.
            amount.OriginalBusinessObject = (UserFieldDefinition)amount.Clone();
            amount.IsBusinessObjectModified = true;
            amount.Type = UserFieldDefinition.DataTypeEnum.Text;
            OpStatus changed = server.UserFieldDefinitions.UpdateList(new List<UserFieldDefinition> { amount }, new List<UserFieldDefinition>(), UserFieldDefinition.FieldSetEnum.Customer, 0);
            Assert.True(changed.IsOK, changed.ErrorText + changed.DebugErrorText);
            UserField asText = server.UserFields.GetList(UserFieldDefinition.FieldSetEnum.Customer, id).Single(f => f.Definition.Name == "Omsättning");
            // After the change the amount is gone and only text remains. Only the leading 1250000
            // is checked, so the assertion holds whatever decimal separator or trailing digits the
            // text gets.
            Assert.Null(asText.ValueAmount);
            Assert.StartsWith("1250000", asText.ValueText);
        }

        [Fact]
        public void DefinitionSaveIsRefusedWhenIncomplete()
        {
            // A name of a single space is refused as missing.
            OpStatus refused = server.UserFieldDefinitions.UpdateList(new List<UserFieldDefinition>
            {
                NewDefinition(" ", UserFieldDefinition.DataTypeEnum.Text, string.Empty),
            }, new List<UserFieldDefinition>(), UserFieldDefinition.FieldSetEnum.Customer, 0);
            Assert.Contains("Fältnamn måste anges", refused.ErrorText);
            // An alternative field with an empty alternatives string is refused.
            Assert.Contains("minst ett alternativ", server.UserFieldDefinitions.UpdateList(new List<UserFieldDefinition>
            {
                NewDefinition("Val", UserFieldDefinition.DataTypeEnum.Alternative, string.Empty),
            }, new List<UserFieldDefinition>(), UserFieldDefinition.FieldSetEnum.Customer, 0).ErrorText);
            // Neither refused definition was saved.
            Assert.DoesNotContain(server.UserFieldDefinitions.GetList(UserFieldDefinition.FieldSetEnum.Customer), d => d.Name == "Val");
        }
    }
}
