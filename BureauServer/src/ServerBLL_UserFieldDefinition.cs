/*
 * Manages user field definitions for the customer or person field set: reading them, creating new
 * ones singly or in a batch, and saving an edited list. UpdateList validates the changed
 * definitions and then works inside one SQL transaction. There it converts stored values of
 * definitions switched to Text or Alternative and resets values that are no longer among an
 * alternative field's choices. It then saves the definitions through
 * IUserFieldDefinitionDataAccess and gives every existing customer or person a row with the
 * default for each new Alternative field. Insert wraps one BatchInsert between StartBatch and
 * CommitBatch; batch callers follow the same order with any number of BatchInsert calls.
 */
using BureauServer.BusinessObjects;
using BureauServer.DAL;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Globalization;
using System.Transactions;
using Util.DataTypeExtension;
using Util.Transactions;

namespace BureauServer
{
    public partial class ServerBLL
    {
        public class UserFieldDefinitionDataManager : BLLBase
        {
            private IUserFieldDefinitionDataAccess _dataAccess;

            /// <summary>
            /// Chains to the data-access constructor with a new UserFieldDefinitionDataAccess, then
            /// rejects a null serverBLL; only this overload assigns ServerBLLObject, which
            /// Validate, AdjustBeforeSave and BatchInsert read.
            /// </summary>
            public UserFieldDefinitionDataManager(ServerBLL serverBLL)
                : this(new UserFieldDefinitionDataAccess())
            {
                if (serverBLL == null)
                {
                    throw new ArgumentNullException();
                }

                ServerBLLObject = serverBLL;
            }
            public UserFieldDefinitionDataManager(IUserFieldDefinitionDataAccess dataAccess)
            {
                if (dataAccess == null)
                {
                    throw new ArgumentNullException();
                }

                _dataAccess = dataAccess;
            }

            public UserFieldDefinitionHandler LoadUserFieldDefinitionHandler(UserFieldDefinition.FieldSetEnum fieldSet)
            {
                // The handler is created for the given field set and filled with that set's
                // definitions from GetList.
                UserFieldDefinitionHandler handler = new UserFieldDefinitionHandler(fieldSet); 
                handler.UserFieldDefinitions = GetList(fieldSet);
                return handler;
            }

            public List<UserFieldDefinition> GetList(UserFieldDefinition.FieldSetEnum fieldSet)
            {
                return _dataAccess.GetUserFieldDefinitions(new CommonParams(this), fieldSet);
            }

            public bool IsOkToDelete(Guid id)
            {
                return true;
            }
            public UserFieldDefinition GetNew()
            {
                // IsNew marks the definition for UpdateList, which skips type conversion for it
                // and, for an Alternative type, fills existing records with its default.
                return new UserFieldDefinition() { IsNew = true };
            }
            public List<string> GetUsedAlternatives(UserFieldDefinition.FieldSetEnum fieldSet, Guid userFieldDefinitionId)
            {
                return _dataAccess.GetUsedAlternatives(new CommonParams(this), fieldSet, userFieldDefinitionId);
            }

            public OpStatus UpdateList(List<UserFieldDefinition> changeList, List<UserFieldDefinition> deleteList, UserFieldDefinition.FieldSetEnum fieldSet, 
            int sortOffset)
            {
                foreach (UserFieldDefinition deletedDef in deleteList)
                {
                    // Deleting of user field definitions has been supressed (cause UserField is an interface to QBProcessor). 
                }
                            
                // Collected before anything is written, because the default-value rows for new
                // alternative fields are inserted only after the definitions are saved.
                List<UserFieldDefinition> newAlternatives = new List<UserFieldDefinition>();
                foreach (UserFieldDefinition ufDef in changeList)
                {
                    // Returns at the first definition that fails validation with HasError set,
                    // before the transaction opens, so nothing is written.
                    if (!ufDef.Validate(ServerBLLObject) && ufDef.HasError)
                    {
                        return new OpStatus(OpStatus.eErrorCode.Unknown,
                            $"Fel, kan ej spara definitionerna för de egna uppgifterna:\r\n{ufDef.GetErrorTexts()}",
                            string.Empty);
                    }

                    if (ufDef.IsNew && ufDef.Type == UserFieldDefinition.DataTypeEnum.Alternative)
                    {
                        newAlternatives.Add(ufDef);
                    }
                }

                CommonParams cp = new CommonParams(this);
                using (TransactionScope transactionScope = TransactionUtil.CreateSQLTransaction(cp.SqlConnection))
                {
                    try
                    {
                        string keyTableName = string.Empty;
                        // Any field set other than Customer uses Person; the prefix forms table
                        // names such as CustomerUserFields and, in the insert, Customers.
                        if (fieldSet == UserFieldDefinition.FieldSetEnum.Customer)
                        {
                            keyTableName = "Customer";
                        }
                        else
                        {
                            keyTableName = "Person";
                        }

                        string sql = string.Empty;
                        string sqlCommon = string.Empty;
                            
                        // {0} is the current culture's decimal separator, {1} the table prefix and
                        // {2} the definition id; the doubled braces survive interpolation as {2}
                        // for string.Format. Dates keep the first 10 characters of style 126, a
                        // yyyy-mm-dd value, amounts and numerics get '.' replaced by the
                        // separator, and the typed columns are then cleared.
                        sqlCommon = "UPDATE UF SET ValueText = CASE \n" +
                            "WHEN UFD.Type = 6 THEN LEFT(CONVERT(varchar, ValueDate, 126), 10) \n" +
                            "WHEN UFD.Type = 10 THEN REPLACE(CONVERT(varchar, ValueAmount), '.', {0}) \n" +
                            "WHEN UFD.Type = 14 THEN REPLACE(CONVERT(varchar, ValueNumeric), '.', {0}) END, \n" +
                            "ValueDate = NULL, ValueAmount = NULL, ValueNumeric = NULL \n" +
                            "FROM {1}UserFields AS UF \n" +
                            "JOIN UserFieldDefinitions AS UFD ON UFD.UserFieldDefinitionId = UF.UserFieldDefinitionId \n" +
                            $"WHERE UF.UserFieldDefinitionId = {{2}} \n";

                        // Sets to the default every row whose text is not one of the
                        // semicolon-separated Alternatives. Example: with Alternatives "Red;Blue",
                        // a row "Green" fails the match against ";Red;Blue;" and gets the default,
                        // while "Red" is kept.
                        string sqlAltCommon = "UPDATE {0}UserFields SET ValueText = {1} \n" +
                            $"WHERE UserFieldDefinitionId = {{2}} \n" +
                            "AND ';'+{3}+';' NOT LIKE('%;'+ValueText+';%') \n";

                        // Handle convert of old data from other field types to the Text- or Alternative-field-type if changed in the configuration.
                        foreach (UserFieldDefinition ufDef in changeList)
                        {
                            if (!ufDef.IsNew)
                            {
                                UserFieldDefinition origUf = ufDef.OriginalBusinessObject as UserFieldDefinition;

                                // Conversion runs only when the type moves from a non-text type to
                                // Text or Alternative; a change between those two needs no
                                // conversion.
                                if (ufDef.Type == UserFieldDefinition.DataTypeEnum.Text || ufDef.Type == UserFieldDefinition.DataTypeEnum.Alternative)
                                {
                                    if (origUf.Type != UserFieldDefinition.DataTypeEnum.Text && origUf.Type != UserFieldDefinition.DataTypeEnum.Alternative)
                                    {
                                        // Convert from xxx to string
                                        sql = sql.AppendToResult(
                                            string.Format(sqlCommon, CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator.
                                            ToStringSQL(), keyTableName, ufDef.UserFieldDefinitionId.ToStringSQL())
                                            , SQL_GO);
                                    }
                                }
                                // Every existing Alternative definition in changeList is checked
                                // again against its list, whether or not its type or alternatives
                                // changed.
                                if (ufDef.Type == UserFieldDefinition.DataTypeEnum.Alternative)
                                {
                                    sql = sql.AppendToResult(
                                        string.Format(sqlAltCommon, keyTableName, ufDef.DefaultValue.ToStringSQL(), 
                                        ufDef.UserFieldDefinitionId.ToStringSQL(), ufDef.Alternatives.ToStringSQL())
                                        , SQL_GO);
                                }
                            }
                        }
                        if (!sql.IsEmpty())
                        {
                            // All statements, joined by SQL_GO, run before
                            // SaveUserFieldDefinitions, so the CASE on UFD.Type still sees each
                            // definition's stored original type.
                            ExecuteSQL(cp.SqlConnection, sql);
                        }

                        OpStatus opStatus = _dataAccess.SaveUserFieldDefinitions(cp, changeList, deleteList, fieldSet, sortOffset);
                        if (!opStatus.IsOK)
                        {
                            // Returning here disposes the scope without Complete, so the
                            // transaction is not committed and the caller's lists stay as they
                            // were.
                            return opStatus;
                        }

                        // New Alternative: Fill existing rows with default alternative
                        const string insertSQLCommon = "INSERT INTO {0}UserFields ({0}UserFieldId, {0}Id, UserFieldDefinitionId, ValueText" +
                            " ,ValueDate, ValueNumeric, ValueAmount) " +
                            "SELECT NEWID(), {0}Id " +
                            ", {1}, {2}, NULL ,NULL ,NULL " +
                            "FROM {0}s";
                        sql = string.Empty;
                        foreach (UserFieldDefinition ufDef in newAlternatives)
                        {
                            sql = sql.AppendToResult(
                                string.Format(insertSQLCommon, keyTableName, ufDef.UserFieldDefinitionId.ToStringSQL(), ufDef.DefaultValue.ToStringSQL()),
                                SQL_GO);
                        }
                        if (!sql.IsEmpty())
                        {
                            ExecuteSQL(cp.SqlConnection, sql);
                        }
                    }
                    catch (Exception e)
                    {
                        // Any exception inside the scope, including one from ExecuteSQL, becomes
                        // an error status with the exception text as detail, and the scope is
                        // disposed without being completed.
                        return new OpStatus(OpStatus.eErrorCode.Unknown,
                            "Fel, kan ej uppdatera förvalt alternativ för de egna uppgifterna.",
                            e.ToString());
                    }
                    // The null-conditional call skips completion if no scope was created.
                    transactionScope?.Complete();
                }
                // The lists and the IsNew and modified flags are reset only after a successful
                // save, so on any error return the caller can resubmit them unchanged.
                deleteList.Clear();
                foreach (UserFieldDefinition ufDef in changeList)
                {
                    ufDef.IsNew = false;
                    ufDef.IsBusinessObjectModified = false;
                }
                changeList.Clear();

                return new OpStatus("Uppgifterna sparade.");
            }

            public OpStatus Insert(UserFieldDefinition newUserFieldDefinition, out Guid newUniqueId)
            {
                newUniqueId = Guid.Empty;
                string userMsg;
                try
                {
                    // Adjustment and validation run here and again in BatchInsert; a validation
                    // error returns before StartBatch.
                    newUserFieldDefinition.AdjustBeforeSave(ServerBLLObject);

                    if (!newUserFieldDefinition.Validate(ServerBLLObject) && newUserFieldDefinition.HasError)
                    {
                        return new OpStatus(OpStatus.eErrorCode.Unknown, "Fel vid skapa egna-fält-definition:\r\n" + newUserFieldDefinition.GetErrorTexts(), string.Empty);
                    }

                    StartBatch();
                    OpStatus opStatus = this.BatchInsert(newUserFieldDefinition, out newUniqueId);
                    if (!opStatus.IsOK)
                    {
                        return opStatus;
                    }
                    // If the commit fails, newUniqueId still holds the id that BatchInsert
                    // assigned.
                    opStatus = CommitBatch();
                    if (!opStatus.IsOK)
                    {
                        return opStatus;
                    }
                    userMsg = "Egna-fält-definitionen har sparats.";
                }
                catch (Exception e)
                {
                    return new OpStatus(OpStatus.eErrorCode.Unknown,
                        "Det gick inte att spara den nya egna-fält-definitionen.",
                        "Exception: " + e.ToString());
                }
                return new OpStatus(userMsg);
            }
            public void StartBatch()
            {
                _dataAccess.StartBatch();
            }
            public OpStatus CommitBatch()
            {
                return _dataAccess.CommitBatch(new CommonParams(this));
            }
            public OpStatus BatchInsert(UserFieldDefinition newUserFieldDefinition, out Guid newUniqueId)
            {
                string userMsg;
                try
                {
                    newUserFieldDefinition.AdjustBeforeSave(ServerBLLObject);

                    if (!newUserFieldDefinition.Validate(ServerBLLObject) && newUserFieldDefinition.HasError)
                    {
                        newUniqueId = Guid.Empty;
                        return new OpStatus(OpStatus.eErrorCode.Unknown, "Fel vid skapa egna-fält-definition:\r\n" + newUserFieldDefinition.GetErrorTexts(), string.Empty);
                    }

                    // The bureau comes from the current session and replaces any value the caller
                    // set.
                    newUserFieldDefinition.BureauId = ServerBLLObject.SessionData.Bureau.BureauId;
                    // A caller-supplied id is kept; only an empty one is replaced with a new Guid,
                    // which is returned through newUniqueId.
                    if (newUserFieldDefinition.UserFieldDefinitionId.Equals(Guid.Empty))
                    {
                        newUserFieldDefinition.UserFieldDefinitionId = Guid.NewGuid();
                    }
                    // The definition is handed to the batch started by StartBatch; Insert sends it
                    // with CommitBatch.
                    _dataAccess.BatchInsertUserFieldDefinition(newUserFieldDefinition);
                    newUniqueId = newUserFieldDefinition.UserFieldDefinitionId;

                    userMsg = "Eget fält har lagts till i egna-fält-definitionsregistret.";
                }
                catch (Exception e)
                {
                    newUniqueId = Guid.Empty;
                    return new OpStatus(OpStatus.eErrorCode.Unknown,
                        "Det gick inte att spara den nya egna-fält-definitionen.",
                        "Exception: " + e.ToString());
                }
                return new OpStatus(userMsg);
            }
        }
    }
}
