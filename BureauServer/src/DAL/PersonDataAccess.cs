/*
 * Reads and writes rows of the Persons table by building SQL text and passing it to the
 * DataAccessBase helpers. List queries give GetDataRows two delegates: one sizes the list from the
 * count it reports, and one creates a Person for each row, appends it and returns it. Single-row
 * lookups pass a pre-created object by ref to GetDataRow and return null or false when it reports
 * no row. Most read methods pass exceptions to HandleDataAccessException and then rethrow; the
 * insert, update and delete methods have no catch and turn a successful OpStatus into a
 * confirmation message.
 */
namespace BureauServer.DAL
{
   using BureauServer.BusinessObjects;
   using BureauServer.DAL;
   using System;
   using System.Collections.Generic;
   using Util.DataTypes;
   using Util.DataTypeExtension;
   using Util.Diagnostics;

   public class PersonDataAccess :
      DataAccessBase, IPersonDataAccess
   {
      /// <summary>
      /// An empty sql means all persons of the caller's bureau, sorted by last name and then first
      /// name; a non-empty sql runs as given, with no bureau filter added.
      /// </summary>
      public ListOfPersons GetPersons(
         CommonParams commonParams,
         string sql)
      {
         try
         {
            ListOfPersons persons = new ListOfPersons();

            if (StringExtension.IsEmpty(sql))
            {
               sql = "SELECT * FROM Persons \n" +
                     "WHERE \n" +
                    $"BureauId = {commonParams.BureauId.ToStringSQL()} \n" +
                     "ORDER BY LastName, FirstName \n";
            }

            // The first delegate presets the list capacity to the count GetDataRows reports. The
            // second is called per row and returns the newly added Person to GetDataRows.
            this.GetDataRows(commonParams.SqlConnection, "Persons", sql,
               delegate(int noOfMainEntriesToAllocate) 
                  { persons.Capacity = noOfMainEntriesToAllocate; }, 
               delegate(String table) 
                  { Person person = new Person(); persons.Add(person); return person; });

            return persons;
         }
         catch (Exception e)
         {
            BureauServer.DAL.DataAccessBase.HandleDataAccessException(e);
            // HandleDataAccessException runs first, then the same exception is rethrown, so
            // callers still see the failure.
            throw e;
         }
      }



      /// <summary>
      /// Filters on PersonId alone, with no bureau condition; returns null when no row matches.
      /// </summary>
      public Person GetPerson(
         CommonParams commonParams,
         Guid personId)
      {
         try
         {
            string sql =
               "SELECT * FROM Persons \n" +
               "WHERE \n" +
               $"PersonId = {personId.ToStringSQL()} \n";

            // Declared as object because GetDataRow takes a ref object; the Person instance gives
            // it the target to fill.
            object personObject = new Person();

            // Get row from SQL Server "Person"-table and convert it to an "Person"-object
            // if it exists; if it does not exist, return null
            if (!GetDataRow(commonParams.SqlConnection, "Persons", sql, ref personObject))
            {
               return null;
            }

            return personObject as Person;
         }
         catch (Exception e)
         {
            BureauServer.DAL.DataAccessBase.HandleDataAccessException(e);
            throw e;
         }
      }



      /// <summary>
      /// Returns each City of the bureau once, sorted, as plain strings.
      /// </summary>
      public List<string> GetSavedCities(
         CommonParams commonParams)
      {
         List<string> localCities = new List<string>();

         try
         {
            string query =
               $"SELECT DISTINCT City FROM Persons WHERE BureauId = {commonParams.BureauId.ToStringSQL()} ORDER BY City";

            localCities = GetDataStrings(commonParams.SqlConnection, "Persons", query);
         }
         catch (Exception e)
         {
            // There is no rethrow here, so if HandleDataAccessException returns, the method
            // returns the empty list created before the query.
            HandleDataAccessException(e);
         }

         return localCities;
      }



      /// <summary>
      /// Clears CustomerTaxId and zeroes IncomeTax on every person row that points at customerId,
      /// with no bureau filter. Returns true whenever ExecuteSQL does not throw, including when no
      /// row matches.
      /// </summary>
      public bool RemoveIncomeTaxReference(
         CommonParams commonParams,
         Guid customerId)
      {
         try
         {
            string sql =
               "UPDATE Persons \n" +
               "SET \n" +
               "CustomerTaxId = NULL, \n" +
               "IncomeTax = 0 \n" +
               "WHERE CustomerTaxId = {0} \n";

            // The statement uses a {0} placeholder, so string.Format inserts the customer id here.
            ServerBLL.ExecuteSQL(commonParams.SqlConnection, string.Format(sql, customerId.ToStringSQL()));

            return true;
         }
         catch (Exception e)
         {
            BureauServer.DAL.DataAccessBase.HandleDataAccessException(e);
            throw e;
         }
      }



      /// <summary>
      /// Counts persons in the caller's bureau with the given personal number after passing it
      /// through OrgNo.GetOrgNoForSave. The other personal-number queries here use the same
      /// conversion.
      /// </summary>
      public int NoOfPersonsWithPersonalNo(
         CommonParams commonParams,
         string personalNo)
      {
         try
         {
            string sql =
               "SELECT count(*) FROM Persons \n" +
               "WHERE \n" +
              $"BureauId = {commonParams.BureauId.ToStringSQL()} \n" +
              $"AND PersonalNo = {OrgNo.GetOrgNoForSave(personalNo).ToStringSQL()} \n";

            int? noOfPersonsWithPersonalNo = GetDataInt(commonParams.SqlConnection, "Persons", sql);

            return noOfPersonsWithPersonalNo.Value;
         }
         catch (Exception e)
         {
            BureauServer.DAL.DataAccessBase.HandleDataAccessException(e);
            throw e;
         }
      }



      /// <summary>
      /// Uses the same bureau and personal-number filter as the count query, but returns the full
      /// rows sorted by name.
      /// </summary>
      public List<Person> GetPersonsFromPersonalNo(
         CommonParams commonParams,
         string personalNo)
      {
         try
         {
            List<Person> persons = new List<Person>();

            string sql =
               "SELECT * FROM Persons \n" +
               "WHERE \n" +
               $"BureauId = {commonParams.BureauId.ToStringSQL()} \n" +
               $"AND PersonalNo = {OrgNo.GetOrgNoForSave(personalNo).ToStringSQL()} \n" +
               "ORDER BY LastName, FirstName \n";

            this.GetDataRows(commonParams.SqlConnection, "Persons", sql,
               delegate(int noOfMainEntriesToAllocate) { persons.Capacity = noOfMainEntriesToAllocate; }, 
               delegate(String table) { Person person = new Person(); persons.Add(person); return person; });

            return persons;
         }
         catch (Exception e)
         {
            BureauServer.DAL.DataAccessBase.HandleDataAccessException(e);
            throw e;
         }
      }



      /// <summary>
      /// Searches all bureaus. With a non-empty personId, that person's own row is excluded, so an
      /// existing person keeping its number does not count as a duplicate. With Guid.Empty, as for
      /// a person not yet saved, any row with that number makes the result true.
      /// </summary>
      public bool PersonalNoExists(
         CommonParams commonParams,
         Guid personId,
         string personalNo)
      {
         try
         {
            string sql =
               "SELECT TOP 1 NULL FROM Persons \n" +
               "WHERE \n" +
               $"PersonalNo = {OrgNo.GetOrgNoForSave(personalNo).ToStringSQL()} \n";

            if (personId != Guid.Empty)
            {
               sql += $"AND PersonId <>{personId.ToStringSQL()} \n";
            }

            // Only whether a row exists matters, so a plain object is passed and the query selects
            // NULL from at most one row.
            object personObject = new object();

            // Get row from SQL Server "Person"-table and convert it to an "Person"-object
            // if it exists; if it does not exist, return null
            if (!GetDataRow(commonParams.SqlConnection, "Persons", sql, ref personObject))
            {
               return false;
            }

            return true;
         }
         catch (Exception e)
         {
            BureauServer.DAL.DataAccessBase.HandleDataAccessException(e);
            throw e;
         }
      }



      /// <summary>
      /// Without a catch, the OpStatus from Delete is returned as is unless IsOK, in which case a
      /// confirmation text replaces it.
      /// </summary>
      public OpStatus DeletePerson(
         CommonParams commonParams,
         Guid personId)
      {
         string sql =
            "DELETE Persons \n" +
            "WHERE \n" +
            $"PersonId = {personId.ToStringSQL()} \n";

         OpStatus opStatus = Delete(commonParams.SqlConnection, sql);

         if (opStatus.IsOK)
            opStatus = new OpStatus("Kontakten har tagits bort från kontaktregistret.");

         return opStatus;
      }



      /// <summary>
      /// The row is matched on the PersonId column using person.PersonId as the key value.
      /// </summary>
      public OpStatus UpdatePerson(
         CommonParams commonParams,
         Person person)
      {
         OpStatus opStatus = base.UpdateRecord(commonParams.SqlConnection, "Persons", "PersonId", person.PersonId, person);

         if (opStatus.IsOK)
         {
            opStatus = new OpStatus("Kontakten har uppdaterats i kontaktregistret.");
         }

         return opStatus;
      }



      /// <summary>
      /// On success, the OpStatus from InsertRecord is replaced with a confirmation text; otherwise
      /// it is returned unchanged.
      /// </summary>
      public OpStatus InsertPerson(
         CommonParams commonParams,
         Person newPerson)
      {
         OpStatus opStatus = base.InsertRecord(commonParams.SqlConnection, "Persons", newPerson);

         if (opStatus.IsOK)
         {
            opStatus = new OpStatus("Kontakten har lagts till i kontaktregistret.");
         }

         return opStatus;
      }
   }
}
