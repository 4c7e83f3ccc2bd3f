/*
 * Builds and runs the person list query and handles single-person reads, personal number lookups,
 * deletes, updates and inserts. The list SQL is assembled as text from the session's bureau, an
 * optional person id and the filters of a PersonListSelection, plus user-field columns and joins,
 * and is then handed to GetList(string). Update and Insert adjust and validate the person, then
 * write it and its user fields inside one SQL transaction scope. The user fields are skipped while
 * a database conversion is running.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using Util;
using Util.DataTypeExtension;
using Util.Diagnostics;
using Util.IO;
using Util.Transactions;

using BureauServer.Selections;
using BureauServer.BusinessObjects;
using BureauServer.DAL;

namespace BureauServer
{
    public partial class ServerBLL
    {
        public partial class PersonDataManager : BLLBase
        {
            /// <summary>
            /// Builds the SELECT, FROM, WHERE and ORDER BY parts as separate strings and joins them
            /// at the end. Every query is limited to the session's bureau, and specificPersonId
            /// narrows it to one person. Selection filters are added only when sel.UseSelection is
            /// true. Example: with UseSelection false and a person id, the WHERE clause is only
            /// P.BureauId = bureau AND P.PersonId = id, ordered by last name, then first name.
            /// </summary>
            private string BuildGetBOListDataSetSQL(PersonListSelection sel, List<string> userFields, Guid? specificPersonId)
            {
                string userFieldsSelectList;
                string userFieldsFromAndWhereList;
                // The two outputs are spliced into the query: the first after P.* and the second
                // after FROM Persons AS P. The alias P and the PersonId key passed here must match
                // that table alias.
                UserFieldDataManager.BuildFieldAndJoinSQL(ServerBLLObject.SessionData.PersonUserFieldDefinitionHandler.UserFieldDefinitions, userFields, "PersonUserFields", "P", "PersonId", out userFieldsSelectList, out userFieldsFromAndWhereList);

                string cmd =

"SELECT P.* " +
userFieldsSelectList +

" FROM Persons AS P \n" +
userFieldsFromAndWhereList;

                string whereCmd =

string.Format("WHERE P.BureauId = {0} \n", ServerBLLObject.SessionData.Bureau.BureauId.ToStringSQL());

                if (specificPersonId != null)
                    whereCmd += string.Format("AND P.PersonId = {0} \n", specificPersonId.Value.ToStringSQL());

                if (sel.UseSelection)
                {
                    // A user-field filter applies only when the definition id is non-empty and the
                    // definition object is present.
                    if (!sel.UserFieldDefinitionId.Equals(Guid.Empty) && sel.UserFieldDefinition != null)
                    {
                        // When the user has specifically selected an empty field. Only permitted on text.
                        if (sel.UserFieldDefinition.Type == UserFieldDefinition.DataTypeEnum.Text && sel.UserFieldTextValue.IsEmpty())
                        {
                            // Example: a Text field with an empty value adds AND NOT EXISTS(...),
                            // which keeps only persons who have no row for that field at all.
                            whereCmd += string.Format("AND NOT EXISTS(SELECT NULL FROM PersonUserFields AS UF WHERE UF.PersonId = P.PersonId AND UF.UserFieldDefinitionId = {0}) \n",
                                sel.UserFieldDefinitionId.ToStringSQL());
                        }
                        else
                        {
                            // The EXISTS clause is left open, without its closing parenthesis, so
                            // each type can append its value condition inside it before it is
                            // closed.
                            string existsPart = string.Format("EXISTS(SELECT NULL FROM PersonUserFields AS UF WHERE UF.PersonId = P.PersonId AND UF.UserFieldDefinitionId = {0} \n",
                                sel.UserFieldDefinitionId.ToStringSQL());

                            switch (sel.UserFieldDefinition.Type)
                            {
                                case UserFieldDefinition.DataTypeEnum.Text:
                                    // The value <Alla> on a text field means no filter, so nothing
                                    // is added. Any other value is a prefix match: abc matches
                                    // both abc and abcdef.
                                    if (sel.UserFieldTextValue.StrEq("<Alla>")) break;
                                    whereCmd += "AND " + existsPart;
                                    whereCmd += string.Format("AND UF.ValueText LIKE {0}+'%'", sel.UserFieldTextValue.ToStringSQL());
                                    whereCmd += ") \n";
                                    break;
                                // Alternative fields need an exact ValueText match. An empty value
                                // is matched literally here, because the NOT EXISTS branch above
                                // covers only Text.
                                case UserFieldDefinition.DataTypeEnum.Alternative:
                                    whereCmd += "AND " + existsPart;
                                    whereCmd += string.Format("AND UF.ValueText = {0}", sel.UserFieldTextValue.ToStringSQL());
                                    whereCmd += ") \n";
                                    break;
                                case UserFieldDefinition.DataTypeEnum.Date:
                                    // Date, amount and number filters pass the open EXISTS text
                                    // and their value column to GetFromToSQLSelection. Its result
                                    // is appended as is, and no closing parenthesis is added here
                                    // for these types.
                                    whereCmd += GetFromToSQLSelection(sel.UserFieldDefinition.Type, sel.UserFieldValueFrom, sel.UserFieldValueTo, existsPart, "ValueDate");
                                    break;
                                case UserFieldDefinition.DataTypeEnum.Amount:
                                    whereCmd += GetFromToSQLSelection(sel.UserFieldDefinition.Type, sel.UserFieldValueFrom, sel.UserFieldValueTo, existsPart, "ValueAmount");
                                    break;
                                case UserFieldDefinition.DataTypeEnum.Number:
                                    whereCmd += GetFromToSQLSelection(sel.UserFieldDefinition.Type, sel.UserFieldValueFrom, sel.UserFieldValueTo, existsPart, "ValueNumeric");
                                    break;
                            }
                        }
                    }

                    // Any role other than All requires a CustomerPersons link. The EXISTS is
                    // opened here, each case adds its condition, and the parenthesis is closed
                    // after the switch. A role that matches no case keeps only the link condition.
                    if (sel.Role != PersonListSelection.RoleEnum.All)
                    {
                        whereCmd += "AND EXISTS(SELECT NULL FROM CustomerPersons AS CP WHERE CP.PersonId = P.PersonId \n";
                        switch (sel.Role)
                        {
                            case PersonListSelection.RoleEnum.MainContact: whereCmd += "AND CP.Contact = 1"; break;
                            case PersonListSelection.RoleEnum.CEO: whereCmd += "AND CP.CEO = 1"; break;
                            case PersonListSelection.RoleEnum.ViceCEO: whereCmd += "AND CP.ViceCEO = 1"; break;
                            case PersonListSelection.RoleEnum.FinanceManager: whereCmd += "AND CP.FinanceManager = 1"; break;
                            case PersonListSelection.RoleEnum.Authorized2Sign: whereCmd += "AND CP.Authorized2Sign = 1"; break;
                            case PersonListSelection.RoleEnum.CompanyOwner: whereCmd += "AND CP.CompanyOwner = 1"; break;
                            // These roles are stored as a Post code. The role is cast to short and
                            // compared with CP.Post, so these enum values must equal the codes
                            // stored in that column.
                            case PersonListSelection.RoleEnum.ChairMan:
                            case PersonListSelection.RoleEnum.BoardMember:
                            case PersonListSelection.RoleEnum.DeputyBoardMember:
                            case PersonListSelection.RoleEnum.EmployeeRepresentative:
                            case PersonListSelection.RoleEnum.AuthorizedAuditor:
                            case PersonListSelection.RoleEnum.ApprovedAuditor:
                            case PersonListSelection.RoleEnum.DeputyAuditor:
                            case PersonListSelection.RoleEnum.AccountAuditor:
                                whereCmd += string.Format("AND CP.Post = {0}", (short)sel.Role);
                                break;
                            case PersonListSelection.RoleEnum.Board:
                                // Board matches any of four posts: ChairMan, BoardMember,
                                // DeputyBoardMember and EmployeeRepresentative.
                                whereCmd += string.Format("AND (CP.Post = {0} \nOR CP.Post = {1} \nOR CP.Post = {2} \nOR CP.Post = {3})",
                                    (short)PersonListSelection.RoleEnum.ChairMan,
                                    (short)PersonListSelection.RoleEnum.BoardMember,
                                    (short)PersonListSelection.RoleEnum.DeputyBoardMember,
                                    (short)PersonListSelection.RoleEnum.EmployeeRepresentative);
                                break;
                            case PersonListSelection.RoleEnum.Auditors:
                                // Auditors matches AuthorizedAuditor, ApprovedAuditor and
                                // DeputyAuditor. AccountAuditor is not in this group and is
                                // selected only on its own.
                                whereCmd += string.Format("AND (CP.Post = {0} \nOR CP.Post = {1} \nOR CP.Post = {2})",
                                    (short)PersonListSelection.RoleEnum.AuthorizedAuditor,
                                    (short)PersonListSelection.RoleEnum.ApprovedAuditor,
                                    (short)PersonListSelection.RoleEnum.DeputyAuditor);
                                break;

                        }
                        whereCmd += ") \n";
                    }

                    if (sel.IncomeTax != PersonListSelection.IncomeTaxEnum.All)
                    {
                        // Checked keeps persons with a CustomerTaxId (IS NOT NULL). Any other
                        // value except All keeps persons without one (IS NULL).
                        whereCmd += string.Format("AND P.CustomerTaxId IS {0} NULL \n", (sel.IncomeTax == PersonListSelection.IncomeTaxEnum.Checked) ? "NOT" : string.Empty);
                    }

                    if (!sel.ZipCode.IsEmpty())
                    {
                        // Spaces are removed on both sides before a prefix match. A stored 123 45
                        // is therefore matched by 12345, by 123 45 and by 123.
                        whereCmd += string.Format("AND REPLACE(P.ZipCode, ' ', '') LIKE {0}+'%' \n", sel.ZipCode.Replace(" ", "").ToStringSQL());
                    }

                    // An empty city is a real filter that keeps only persons whose City is the
                    // empty string. Only <Alla> turns the city filter off.
                    if (sel.City.IsEmpty())
                    {
                        whereCmd += string.Format("AND P.City = '' \n");
                    }
                    else if (!sel.City.Equals("<Alla>"))
                    {
                        whereCmd += string.Format("AND P.City = {0} \n", sel.City.ToStringSQL());
                    }
                }
                string orderByCmd =
"ORDER BY P.LastName, P.FirstName \n";

                return cmd + whereCmd + orderByCmd;
            }

            public ListOfPersons GetBOList(PersonListSelection sel, List<string> userFields)
            {
                string cmd = BuildGetBOListDataSetSQL(sel, userFields, null);
                return GetList(cmd);
            }

            /// <summary>
            /// Refreshes one entry of an already loaded list in place by re-reading that person
            /// with filters off, so the WHERE clause holds only the bureau and the person id. If
            /// the person is no longer found, the old entry stays. index must be a valid position
            /// in persons.
            /// </summary>
            public void UpdateBusinessObjectListEntry(ListOfPersons persons, int index, List<string> userFields)
            {
                Guid personId = persons[index].PersonId;
                PersonListSelection sel = new PersonListSelection();
                sel.UseSelection = false;
                string cmd = BuildGetBOListDataSetSQL(sel, userFields, personId);
                ListOfPersons newPersons = GetList(cmd);
                if (newPersons.Count > 0)
                    persons[index] = newPersons[0];
            }

            /// <summary>
            /// Get new unsaved Person
            /// </summary>
            /// <returns>An unitialized Person.</returns>
            public Person GetNew()
            {
                // The new person gets a fresh user-field list for the Person field set to fill in
                // before saving.
                return new Person
                {
                    IsNew = true,
                    UserFields = ServerBLLObject.UserFields.GetNewList(UserFieldDefinition.FieldSetEnum.Person)
                };
            }

            public Person Get(Guid personId)
            {
                // Returns null when no person is found; user fields are loaded only for a found
                // person.
                Person person = _dataAccess.GetPerson(new CommonParams(this), personId);
                if (person != null)
                {
                    person.UserFields = ServerBLLObject.UserFields.GetList(UserFieldDefinition.FieldSetEnum.Person, personId);
                }
                return person;
            }

            public List<string> GetSavedCities()
            {
                return _dataAccess.GetSavedCities(new CommonParams(this));
            }

            public bool RemoveIncomeTaxReference(Guid customerId)
            {
                return _dataAccess.RemoveIncomeTaxReference(new CommonParams(this), customerId);
            }

            public int NoOfPersonsWithPersonalNo(string personalNo)
            {
                return _dataAccess.NoOfPersonsWithPersonalNo(new CommonParams(this), personalNo);
            }

            public List<Person> FindPersonFromPersonalNo(string personalNo)
            {
                return _dataAccess.GetPersonsFromPersonalNo(new CommonParams(this), personalNo);
            }

            public bool PersonalNoExists(Guid id, string personalNo)
            {
                return _dataAccess.PersonalNoExists(new CommonParams(this), id, personalNo);
            }

            public OpStatus Delete(Guid personId)
            {
                return _dataAccess.DeletePerson(new CommonParams(this), personId);
            }

            public OpStatus Update(Person updatedPerson)
            {
                updatedPerson.AdjustBeforeSave(ServerBLLObject);
                if (!updatedPerson.Validate(ServerBLLObject))
                {
                    // Errors when Validate 
                    if (updatedPerson.HasError)
                        return new OpStatus(OpStatus.eErrorCode.Unknown, string.Format("Fel vid spara kontakt:\r\n{0}", updatedPerson.GetErrorTexts()), string.Empty);
                    // Warnings when Validate 
                }

                // One CommonParams is shared by the transaction and the data calls, so both use
                // the same SqlConnection.
                CommonParams commParams = new CommonParams(this);
                OpStatus status;

                // The person row and its user fields are written inside one scope. If
                // CreateSQLTransaction returns null, the using statement accepts it and the check
                // below skips Complete.
                using (var scope = TransactionUtil.CreateSQLTransaction(commParams.SqlConnection))
                {
                    status = _dataAccess.UpdatePerson(commParams, updatedPerson);

                    // Save user fields
                    if (status.IsOK && !ServerBLLObject.SessionData.IsDuringConvertDatabase && updatedPerson.UserFields != null)
                    {
                        // Runs only when the update succeeded, no conversion is running and the
                        // person has a UserFields list. The original values come from
                        // OriginalBusinessObject, which must be a Person; otherwise as yields null
                        // and reading UserFields throws.
                        ServerBLLObject.UserFields.Save(updatedPerson.UserFields, (updatedPerson.OriginalBusinessObject as Person).UserFields,
                            UserFieldDefinition.FieldSetEnum.Person, updatedPerson.PersonId);
                    }

                    // Complete runs whatever status the update returned, so the returned status is
                    // what reports a failed update.
                    if (scope != null)
                        scope.Complete();
                }

                return status;
            }

            public OpStatus Insert(Person newPerson, out Guid newUniqueId)
            {
                newPerson.AdjustBeforeSave(ServerBLLObject);
                if (!newPerson.Validate(ServerBLLObject))
                {
                    // Errors when Validate 
                    if (newPerson.HasError)
                    {
                        newUniqueId = Guid.Empty;
                        return new OpStatus(OpStatus.eErrorCode.Unknown, string.Format("Fel vid skapa kontakt:\r\n{0}", newPerson.GetErrorTexts()), string.Empty);
                    }
                    // Warnings when Validate 
                }

                newPerson.BureauId = ServerBLLObject.SessionData.Bureau.BureauId;

                // An existing id is kept; only Guid.Empty is replaced.
                if (newPerson.PersonId == Guid.Empty)
                    newPerson.PersonId = Guid.NewGuid();

                // This is assigned before the insert runs, so the out id is set even when the
                // returned status is a failure. Callers must check the status first.
                newUniqueId = newPerson.PersonId;

                OpStatus status = new OpStatus();
                CommonParams commParams = new CommonParams(this);

                using (var scope = TransactionUtil.CreateSQLTransaction(commParams.SqlConnection))
                {
                    status = _dataAccess.InsertPerson(commParams, newPerson);

                    // Save user fields
                    if (status.IsOK && !ServerBLLObject.SessionData.IsDuringConvertDatabase && newPerson.UserFields != null)
                    {
                        // A new person has no earlier user fields, so null is passed as the
                        // original set.
                        ServerBLLObject.UserFields.Save(newPerson.UserFields, null,
                            UserFieldDefinition.FieldSetEnum.Person, newUniqueId);
                    }

                    if (scope != null)
                        scope.Complete();
                }

                return status;
            }
        }
    }
}
