/*
 * Queries and maintains the ProgramUsers table, mostly filtered by the caller's bureau, building
 * SQL text for the DataAccessBase helpers. Lookups by id, signature or Windows user name return
 * one ProgramUser or null. The existence checks return a bool from GetDataRow or an in-memory
 * scan. The optional excludeProgramUserId lets callers check uniqueness while editing an existing
 * user. Reads pass errors to HandleDataAccessException and rethrow.
 * GetProgramUserByWindowsUserName returns null for one recognised column error instead, and the
 * insert, update and delete methods do no exception handling of their own.
 */
namespace BureauServer.DAL
{
   using BureauServer;
   using BureauServer.BusinessObjects;
   using System;
   using System.Collections.Generic;
   using System.Linq;
   using Util.DataTypeExtension;
   using Util.DataTypes;
   using Util.Diagnostics;

   public class ProgramUserDataAccess : DataAccessBase, IProgramUserDataAccess
    {
      /// <summary>
      /// True when at least one program user row exists for the caller's bureau, whatever its
      /// status.
      /// </summary>
      public bool ProgramUsersExists(
         CommonParams commonParams)
      {
         try
         {
            string sql =
               "SELECT TOP 1 NULL FROM ProgramUsers \n" +
               "WHERE \n" +
              $"BureauId = {commonParams.BureauId.ToStringSQL()}";

            object programUserObj = new object();

            bool existProgramUsers = GetDataRow(commonParams.SqlConnection, "ProgramUsers", sql, ref programUserObj);

            return existProgramUsers;
         }
         catch (Exception e)
         {
            BureauServer.DAL.DataAccessBase.HandleDataAccessException(e);
            throw e;
         }
      }



      /// <summary>
      /// Guid.Empty returns every user of the bureau, and any other id narrows the result to that
      /// user. The left join keeps users without a matching post and reads the post name under the
      /// alias DisplayPostName_AssignOnRead, which is NULL in that case.
      /// </summary>
      public ListOfProgramUsers GetProgramUsersOrProgramUser(
         CommonParams commonParams,
         Guid programUserId,
         bool includeInactive)
      {
         try
         {
            ListOfProgramUsers programUsers = new ListOfProgramUsers();

            string sql =
                "SELECT PU.*, P.PostName AS DisplayPostName_AssignOnRead FROM ProgramUsers AS PU \n" +
                "LEFT OUTER JOIN Posts AS P ON P.PostId = PU.PostId \n" +
                "WHERE \n" +
                $"PU.BureauId = {commonParams.BureauId.ToStringSQL()} \n";

            if (!programUserId.Equals(Guid.Empty))
            {
               sql += $"AND PU.ProgramUserId = {programUserId.ToStringSQL()} \n";
            }

            if (!includeInactive)
            {
               // The Active enum value is cast to short so the number itself is written into the
               // SQL.
               sql += $"AND PU.ProgramUserStatus = {(short)ProgramUser.ProgramUserStatusEnum.Active} \n";
            }

            sql += "ORDER BY PU.LastName, PU.FirstName \n";

            this.GetDataRows(commonParams.SqlConnection, "ProgramUsers", sql,
               delegate (int noOfMainEntriesToAllocate) { programUsers.Capacity = noOfMainEntriesToAllocate; },
               delegate (String table) { ProgramUser programUser = new ProgramUser(); programUsers.Add(programUser); return programUser; });

            return programUsers;
         }
         catch (Exception e)
         {
            BureauServer.DAL.DataAccessBase.HandleDataAccessException(e);
            throw e;
         }
      }



      /// <summary>
      /// Uses the same post join as the list query, but filters only on ProgramUserId, with no
      /// bureau or status condition.
      /// </summary>
      public ProgramUser GetProgramUserAndPost(
         CommonParams commonParams,
         Guid programUserId)
      {
         try
         {
            string sql =
                 "SELECT PU.*, P.PostName AS DisplayPostName_AssignOnRead FROM ProgramUsers AS PU \n" +
                 "LEFT OUTER JOIN Posts AS P ON P.PostId = PU.PostId \n" +
                 "WHERE \n" +
                 $"PU.ProgramUserId = {programUserId.ToStringSQL()} \n";

            object programUserObject = new ProgramUser();

            // Get row from SQL Server "ProgramUser"-table and convert it to an "ProgramUser"-object
            // if it exists; if it does not exist, return null
            if (!GetDataRow(commonParams.SqlConnection, "ProgramUsers", sql, ref programUserObject))
            {
               return null;
            }

            return programUserObject as ProgramUser;
         }
         catch (Exception e)
         {
            BureauServer.DAL.DataAccessBase.HandleDataAccessException(e);
            throw e;
         }
      }



      /// <summary>
      /// Same id lookup as GetProgramUserAndPost but without the Posts join, so no post name is
      /// read.
      /// </summary>
      public ProgramUser GetProgramUserById(
         CommonParams commonParams,
         Guid id)
      {
         try
         {
            string sql =
                 "SELECT * FROM ProgramUsers \n" +
                 "WHERE \n" +
                 $"ProgramUserId = {id.ToStringSQL()} \n";

            object programUserObject = new ProgramUser();

            // Get row from SQL Server "ProgramUser"-table and convert it to an "ProgramUser"-object
            // if it exists; if it does not exist, return null
            if (!GetDataRow(commonParams.SqlConnection, "ProgramUsers", sql, ref programUserObject))
            {
               return null;
            }

            return programUserObject as ProgramUser;
         }
         catch (Exception e)
         {
            BureauServer.DAL.DataAccessBase.HandleDataAccessException(e);
            throw e;
         }
      }



      /// <summary>
      /// Finds a user in the bureau with this signature. When excludeProgramUserId has a value,
      /// that user is skipped, so a user being edited does not match its own signature.
      /// </summary>
      public ProgramUser GetProgramUserBySignature(
         CommonParams commonParams,
         string signature,
         Guid? excludeProgramUserId)
      {
         try
         {
            string sql =
               "SELECT * FROM ProgramUsers \n" +
               "WHERE \n" +
              $"BureauId = {commonParams.BureauId.ToStringSQL()} \n" +
              $"AND Signature = {signature.ToStringSQL()} \n";

            if (excludeProgramUserId != null)
            {
               sql += $"AND ProgramUserId <> {excludeProgramUserId.Value.ToStringSQL()} \n";
            }

            object programUserObject = new ProgramUser();

            // Get row from SQL Server "ProgramUser"-table and convert it to an "ProgramUser"-object
            // if it exists; if it does not exist, return null
            if (!GetDataRow(commonParams.SqlConnection, "ProgramUsers", sql, ref programUserObject))
            {
               return null;
            }

            return programUserObject as ProgramUser;
         }
         catch (Exception e)
         {
            BureauServer.DAL.DataAccessBase.HandleDataAccessException(e);
            throw e;
         }
      }



      public ProgramUser GetProgramUserByWindowsUserName(
         CommonParams commonParams,
         string windowsUserName,
         Guid? excludeProgramUserId)
      {
         try
         {
            string sql =
               "SELECT * FROM ProgramUsers \n" +
               "WHERE \n" +
              $"BureauId = {commonParams.BureauId.ToStringSQL()} \n" +
              $"AND WindowsUserName = {windowsUserName.ToStringSQL()} \n";

            if (excludeProgramUserId != null)
            {
               sql += $"AND ProgramUserId <> {excludeProgramUserId.Value.ToStringSQL()} \n";
            }

            object programUserObject = new ProgramUser();

            // Get row from SQL Server "ProgramUser"-table and convert it to an "ProgramUser"-object
            // if it exists; if it does not exist, return null
            if (!GetDataRow(commonParams.SqlConnection, "ProgramUsers", sql, ref programUserObject))
            {
               return null;
            }

            return programUserObject as ProgramUser;
         }
         catch (Exception e)
         {
            // A failure whose inner exception mentions an invalid column name, while commonParams
            // has no ProgramUser, is written to the trace and yields null.
            // HandleDataAccessException is skipped in that case; every other error takes the usual
            // handle-and-rethrow path.
            if (e.InnerException != null &&
                e.InnerException.ToString().Contains("Invalid column name") &&
                commonParams.ProgramUser == null)
            {
               // Database conversion in progress
               Trace.Write("Database conversion error in GetProgramUserByWindowsUserName: ProgramUser not converted yet.");
               return null;
            }

            BureauServer.DAL.DataAccessBase.HandleDataAccessException(e);
            throw e;
         }
      }



      /// <summary>
      /// Only users who are Active or have an OnlineUserGuid are considered. The rows SQL returns
      /// for the untrimmed address are rechecked in memory with StrEq against the trimmed address,
      /// and true needs one row to pass both checks.
      /// </summary>
      public bool IsEmailWorkUsed(
         CommonParams commonParams,
         string emailWork,
         Guid? excludeProgramUserId)
      {
         try
         {
            string query =
               $"SELECT EmailWork FROM ProgramUsers WHERE " +
               $"BureauId = {commonParams.BureauId.ToStringSQL()} " +
               $"AND EmailWork = {emailWork.ToStringSQL()} " +
               $"AND ({nameof(ProgramUser.ProgramUserStatus)}" +
              $" = {(short)ProgramUser.ProgramUserStatusEnum.Active} " +
               $"OR {nameof(ProgramUser.OnlineUserGuid)} IS NOT NULL) ";

            if (excludeProgramUserId != null)
            {
               query += $"AND ProgramUserId <> {excludeProgramUserId.Value.ToStringSQL()} \n";
            }

            List<ProgramUser> programUsers = new List<ProgramUser>();

            this.GetDataRows(commonParams.SqlConnection, "ProgramUsers", query, 
               delegate (int noOfMainEntriesToAllocate) { programUsers.Capacity = noOfMainEntriesToAllocate; }, 
               delegate (String table) { ProgramUser programUser = new ProgramUser(); programUsers.Add(programUser); return programUser; });

            foreach (ProgramUser programUser in programUsers)
            {
               if (programUser.EmailWork.StrEq(emailWork.Trim()))
               {
                  return true;
               }
            }

            return false;
         }
         catch (Exception e)
         {
            BureauServer.DAL.DataAccessBase.HandleDataAccessException(e);
            throw e;
         }
      }



      /// <summary>
      /// Unlike UpdatePerson, this calls the UpdateRecord overload that takes the key column name
      /// but no separate key value.
      /// </summary>
      public OpStatus UpdateProgramUser(
         CommonParams commonParams,
         ProgramUser updatedProgramUser)
      {
         return UpdateRecord(commonParams.SqlConnection, "ProgramUsers", "ProgramUserId", updatedProgramUser);
      }



      /// <summary>
      /// Returns the OpStatus from InsertRecord unchanged.
      /// </summary>
      public OpStatus InsertProgramUser(
           CommonParams commonParams,
           ProgramUser newProgramUser)
      {
         return InsertRecord(commonParams.SqlConnection, "ProgramUsers", newProgramUser);
      }


      /// <summary>
      /// Only IsOK from the delete is returned, so any message in the OpStatus is dropped.
      /// </summary>
      public bool DeleteProgramUser(
         CommonParams commonParams,
         Guid programUserId)
      {
         string sql =
            "DELETE ProgramUsers \n" +
            "WHERE \n" +
            $"ProgramUserId = {programUserId.ToStringSQL()} \n";

         OpStatus opStatus = Delete(commonParams.SqlConnection, sql);

         return opStatus.IsOK;
      }



      /// <summary>
      /// Returns all users assigned to the post, of any status and with no bureau filter.
      /// </summary>
      public List<ProgramUser> GetProgramUsersFromPost(
        CommonParams commonParams,
        Guid postId)
      {
         try
         {
            string sql =
               "SELECT * FROM ProgramUsers \n" +
               "WHERE \n" +
               $"PostId = {postId.ToStringSQL()} \n";

            List<ProgramUser> programUsers = new List<ProgramUser>();

            base.GetDataRows(commonParams.SqlConnection, "ProgramUsers", sql,
               delegate (int noOfMainEntriesToAllocate) { programUsers.Capacity = noOfMainEntriesToAllocate; },
               delegate (String table) { ProgramUser programUser = new ProgramUser(); programUsers.Add(programUser); return programUser; });

            return programUsers;
         }
         catch (Exception e)
         {
            BureauServer.DAL.DataAccessBase.HandleDataAccessException(e);
            throw e;
         }
      }



      /// <summary>
      /// Returns true when any of the given users has an InterbranchAssociation other than No.
      /// </summary>
      public bool CheckIfFARSRFMembershipExists(
         CommonParams commonParams,
         IEnumerable<Guid> programUserIds)
      {
         string programUserIdsString = string.Empty;

         // Each id is formatted with ToStringSQL and joined with ", " through AppendToResult to
         // build the IN list.
         foreach (Guid programUserId in programUserIds)
         {
            programUserIdsString = programUserIdsString.AppendToResult(programUserId.ToStringSQL(), ", ");
         }

         try
         {
            string sql =
               $"SELECT TOP 1 NULL FROM ProgramUsers WHERE {nameof(ProgramUser.InterbranchAssociation)} <> {(short)ProgramUser.InterbranchAssociationEnum.No} " +
               $"AND {nameof(ProgramUser.ProgramUserId)} IN ( {programUserIdsString} )";

            // Only whether a row exists matters, so a plain object receives the result.
            object programUserObject = new object();

            bool associationExists = GetDataRow(commonParams.SqlConnection, "ProgramUsers", sql, ref programUserObject);

            return associationExists;
         }
         catch (Exception e)
         {
            BureauServer.DAL.DataAccessBase.HandleDataAccessException(e);
            throw e;
         }
      }
   }
}
