/*
 * Loads and saves user-defined field values for customers or persons, choosing the
 * CustomerUserFields or PersonUserFields table from the field set; anything other than Customer
 * means Person. Both loaders go through GetUserFieldsHelper, which maps table-specific id columns
 * onto UserField and resolves definitions through a UserFieldDefinitionHandler.
 * SaveUserFieldForReference compares new and original lists pairwise and runs one combined batch
 * of DELETE, INSERT and UPDATE statements. The batch methods collect fields in NewUserFields for a
 * single CommitBatch, which needs StartBatch or a first BatchInsertUserField to have run.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text;
using Util.Diagnostics;
using Util.DataTypeExtension;
using Util;

using BureauServer.BusinessObjects;
using BureauInterop;
using Debug=Util.Diagnostics.Debug;

namespace BureauServer.DAL
{
  public class UserFieldDataAccess : DataAccessBase, IUserFieldDataAccess
  {
    #region Properties

    private List<BusinessObject> NewUserFields { get; set; } // För BatchInsert

    #endregion

    #region Data access methods

    #region Get

    public List<UserField> GetUserFieldsForReference(CommonParams commonParams, UserFieldDefinition.FieldSetEnum fieldSet, Guid ReferenceId, UserFieldDefinitionHandler userFieldDefinitionHandler)
    {
      string tablePrefix = (fieldSet == UserFieldDefinition.FieldSetEnum.Customer) ? "Customer" : "Person";
      // Example: for Customer this reads CustomerUserFields WHERE CustomerId equals the quoted
      // ReferenceId.
      string sql =
          String.Format("SELECT * FROM {0}UserFields WHERE {0}Id = {1}", tablePrefix, ReferenceId.ToStringSQL());
      return GetUserFieldsHelper(commonParams, userFieldDefinitionHandler, tablePrefix, sql);
    }

    public List<UserField> GetPersonUserFieldsForCustomer(CommonParams commonParams, Guid customerId, UserFieldDefinitionHandler userFieldDefinitionHandler)
    {
      // Collects the fields of every person linked to the customer through CustomerPersons,
      // ordered by person so each person's fields are contiguous.
      string sql =
          "SELECT PUF.*, PUF.PersonId AS ReferenceId FROM PersonUserFields AS PUF \n" +
          "JOIN Persons AS P ON P.PersonId = PUF.PersonId \n" +
          "JOIN CustomerPersons AS CP ON CP.PersonId = P.PersonId \n" +
          String.Format("WHERE CP.CustomerId = {0} \n", customerId.ToStringSQL()) +
          "ORDER BY CP.PersonId";
      return GetUserFieldsHelper(commonParams, userFieldDefinitionHandler, "Person", sql);
    }

    private List<UserField> GetUserFieldsHelper(CommonParams commonParams, UserFieldDefinitionHandler userFieldDefinitionHandler, string tablePrefix, string sql)
    {
      List<UserField> userFieldsFromDB = new List<UserField>();
      GetDataRows(commonParams.SqlConnection, tablePrefix + "UserFields", sql,
        delegate(int noOfMainEntriesToAllocate)
        {
          userFieldsFromDB.Capacity = noOfMainEntriesToAllocate;
        },
        delegate
        {
          UserField newUserField = new UserField();
          userFieldsFromDB.Add(newUserField);
          return newUserField;
        },
        delegate(object record, string columnName, object value)
        {
          // The third callback handles three columns itself. The definition id becomes a
          // Definition object via the handler, and the prefixed id columns map to generic
          // properties, e.g. PersonUserFieldId to UserFieldId and PersonId to ReferenceId. It
          // returns true after handling one of these and false for any other column.
          if (columnName.StrEq("UserFieldDefinitionId"))
          {
            ((UserField)record).Definition = userFieldDefinitionHandler.GetDefinition((Guid)value);
          }
          else if (columnName.StrEq(tablePrefix + "UserFieldId"))
          {
            ((UserField)record).UserFieldId = (Guid)value;
          }
          else if (columnName.StrEq(tablePrefix + "Id"))
          {
            ((UserField)record).ReferenceId = (Guid)value;
          }
          else
          {
            return false;
          }
          return true;
        }
      );

      return userFieldsFromDB;
    }

    #endregion

    #region Save, Delete and Create

    /// <summary>
    /// Stores or updates User fields for a specified customer
    /// Compares old entries and new entries, only new or updated records are saved.
    /// </summary>
    /// <param name="commonParams">The common params.</param>
    /// <param name="userFields">The new user fields.</param>
    /// <param name="originalUserFields">The original user fields.</param>
    /// <param name="fieldSet"></param>
    /// <param name="relatedId">The object id the fields belong to.</param>
    public bool SaveUserFieldForReference(CommonParams commonParams, List<UserField> userFields, List<UserField> originalUserFields, UserFieldDefinition.FieldSetEnum fieldSet, Guid relatedId)
    {
      StringBuilder sql = new StringBuilder();
      // The lists are paired by index and may be both null, the same size, or userFields with
      // originalUserFields null, which treats every field as new. Any other shape returns false
      // before SQL is built.
      string tableName = (fieldSet == UserFieldDefinition.FieldSetEnum.Customer) ? "Customer" : "Person";
      // Store the new fields
      if ((userFields == null && originalUserFields != null) || (userFields != null && originalUserFields != null && userFields.Count != originalUserFields.Count))
      {
        // There is an error, both lists must be null or the same size
        return false;
      }

      // Nothing to store
      if (userFields == null)
      {
        return true;
      }

      for (int index = 0; index < userFields.Count; ++index)
      {
        UserField userField = userFields[index];
        UserField originalUserField = (originalUserFields != null) ? originalUserFields[index] : null;

        // Remove entry if the value has been cleared.
        if (userField.DisplayValue.IsEmpty() && userField.Definition.Alternatives.IsEmpty())
        {
          // A cleared field (empty display value on a definition without alternatives) is deleted
          // only if the original held a value; a field empty both times emits nothing.
          if (originalUserField != null && !originalUserField.DisplayValue.IsEmpty())
          {
            sql.AppendLine(String.Format("DELETE {0}UserFields WHERE {0}UserFieldId = {1}", tableName, GetAssignSQLValueFromPropertyValue(userField.UserFieldId)));
          }
          continue;
        }

        // Assign store value for new or updated value
        string valueAmount = "null";
        string valueNumeric = "null";
        string valueDate = "null";
        string valueText = "''";

        // Only the column matching the definition's data type is taken from the field. The others
        // are written as SQL null, and ValueText as an empty string. Example: for a Number field
        // only ValueNumeric comes from the field, while ValueAmount and ValueDate stay null and
        // ValueText is ''.
        switch (userField.Definition.DataType)
        {
          case UserFieldDefinition.DataTypeEnum.Amount:
            valueAmount = userField.ValueAmount.ToStringSQLAssign();
            break;
          case UserFieldDefinition.DataTypeEnum.Number:
            valueNumeric = userField.ValueNumeric.ToStringSQLAssign();
            break;
          case UserFieldDefinition.DataTypeEnum.Date:
            valueDate = userField.ValueDate.ToStringSQLAssign();
            break;
          case UserFieldDefinition.DataTypeEnum.Text:
          case UserFieldDefinition.DataTypeEnum.Alternative:
            valueText = userField.ValueText.ToStringSQL();
            break;
        }
        // Create new entry in database
        if (originalUserField == null || originalUserField.IsNew)
        {
          // The new id is written back into the caller's UserField, so it carries the key of the
          // inserted row.
          userField.UserFieldId = Guid.NewGuid();
          sql.AppendLine(
          String.Format("INSERT {0}UserFields ({0}UserFieldId, {1}Id, UserFieldDefinitionId, ValueAmount, ValueNumeric, ValueDate, ValueText) VALUES ({2}, {3}, {4}, {5}, {6}, {7}, {8})",
            tableName, tableName, userField.UserFieldId.ToStringSQL(), relatedId.ToStringSQL(), userField.Definition.UserFieldDefinitionId.ToStringSQL(),
            valueAmount, valueNumeric, valueDate, valueText));
        }
        // User fields changed
        else if (!userField.DisplayValue.Equals(originalUserField.DisplayValue))
        {
          // An existing field is updated only when its display value differs from the original;
          // unchanged fields emit nothing.
          sql.AppendLine(
            String.Format("UPDATE {0}UserFields SET ValueAmount={1}, ValueNumeric={2}, ValueDate={3}, ValueText={4} WHERE {0}UserFieldId={5}",
            tableName, valueAmount, valueNumeric, valueDate, valueText, userField.UserFieldId.ToStringSQL()));
        }
      }
      // Execute Delete, Insert and Update sql
      try
      {
        // All statements run in one ExecuteSQL call, and nothing runs when none were built. A
        // failure is reported through Debug.ExceptionAlert and returned as false rather than
        // thrown.
        if (!sql.ToString().IsEmptyTrimEnd())
        {
          ServerBLL.ExecuteSQL(commonParams.SqlConnection, sql.ToString());
        }
      }
      catch (Exception exception)
      {
        Debug.ExceptionAlert(exception);
        return false;
      }
      return true;
    }

    #endregion

    #region Batch

    public void StartBatch()
    {
      NewUserFields = new List<BusinessObject>();
    }

    /// <summary>
    /// Starts a batch lazily, so callers need not call StartBatch before the first insert.
    /// </summary>
    public void BatchInsertUserField(UserField newUserField)
    {
      // Start if not started
      if (NewUserFields == null)
      {
        StartBatch();
      }
      NewUserFields.Add(newUserField);
    }

    public OpStatus CommitBatch(CommonParams commonParams, UserFieldDefinition.FieldSetEnum fieldSet)
    {
      string insertSql = String.Empty;
      // Column order is ValueText, ValueDate, ValueNumeric, ValueAmount, matching the arguments
      // formatted below. Unlike SaveUserFieldForReference, all four values come from the field
      // whatever its data type.
      if (fieldSet == UserFieldDefinition.FieldSetEnum.Customer)
      {
          insertSql = "INSERT INTO CustomerUserFields(CustomerUserFieldId ,CustomerId ,UserFieldDefinitionId ,ValueText ,ValueDate ,ValueNumeric ,ValueAmount) \n" +
                   "VALUES({0}, {1}, {2}, {3}, {4}, {5}, {6}) \n";
      }
      else
      {
          insertSql = "INSERT INTO PersonUserFields(PersonUserFieldId ,PersonId ,UserFieldDefinitionId ,ValueText ,ValueDate ,ValueNumeric ,ValueAmount) \n" +
                   "VALUES({0}, {1}, {2}, {3}, {4}, {5}, {6}) \n";
      }

      try
      {
        StringBuilder sql = new StringBuilder();
        int noOfInserts = 0;
        foreach (UserField newUserField in NewUserFields)
        {
          string inserter = String.Format(insertSql,
            newUserField.UserFieldId.ToStringSQL(),
            newUserField.ReferenceId.ToStringSQL(),
            newUserField.Definition.UserFieldDefinitionId.ToStringSQL(),
            newUserField.ValueText.ToStringSQL(),
            newUserField.ValueDate.ToStringSQLAssign(),
            newUserField.ValueNumeric.ToStringSQLAssign(),
            newUserField.ValueAmount.ToStringSQLAssign());
          // Each statement goes to AppendInsert together with the shared builder and insert
          // counter, both passed by ref.
          AppendInsert(ref sql, ref noOfInserts, inserter);
        }

        if (sql.ToString().Length > 0)
        {
          int noOfStatementsExecuted = ServerBLL.ExecuteSQL(commonParams.SqlConnection, sql.ToString());
          // Zero executed statements is treated as failure even without an exception.
          if (noOfStatementsExecuted == 0)
          {
            return new OpStatus(OpStatus.eErrorCode.Unknown, "Fel, kan inte spara nya poster, ExecuteSQL returnerade 0.\nsql");
          }
        }
      }
      catch (Exception e)
      {
        // On any failure NewUserFields is left as it was. CommitBatch with no batch started also
        // lands here, since iterating the null list throws.
        return new OpStatus(OpStatus.eErrorCode.Unknown, "Fel, kan inte spara nya poster.", e.ToString());
      }

      // The batch is cleared only after success, so later inserts start fresh.
      StartBatch();
      return new OpStatus();
    }

    #endregion

    #endregion
  }
}
