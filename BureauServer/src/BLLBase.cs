/*
 * Gives business-logic classes shared data helpers that use the session connection reached through
 * ServerBLLObject, so that property must be set before any helper runs. The obsolete members send
 * reads through one static DataAccessBase instance. LoadChildren builds a typed list by taking the
 * table name out of its SQL and passing GetDataRows two callbacks, one that sizes the list and one
 * that fills it. GetApplyChildChangesSQL matches an original and an updated child list by unique
 * id and returns one SQL script of deletes, updates and inserts for the caller to run.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Reflection;
using System.Text;
using Util;
using Util.DataTypeExtension;
using BureauServer.BusinessObjects;

namespace BureauServer
{
	/// <summary>
	/// Base för alla BLL-klasser.
	/// </summary>
	public class BLLBase
	{
      /// <summary>
      /// Holds the session whose SqlConnection every data helper here reads; this class never sets
      /// it itself.
      /// </summary>
      private ServerBLL serverBLLObject;
      public ServerBLL ServerBLLObject
      {
         get
         {
            return this.serverBLLObject;
         }
         set
         {
            this.serverBLLObject = value;
         }
      }

      /// <summary>
      /// One instance shared by every BLLBase instance; the connection is passed on each call
      /// rather than stored here.
      /// </summary>
      [System.Obsolete("Use interface and methods in DataAccessBase")]
      static private BureauServer.DAL.DataAccessBase dab = new BureauServer.DAL.DataAccessBase();

      [System.Obsolete("Use interface and methods in DataAccessBase")]
      protected bool GetDataRow(string tableName, string command, ref object record)
      {
         return dab.GetDataRow(this.ServerBLLObject.SessionData.SqlConnection, tableName, command, ref record);
      }

      [System.Obsolete("Use interface and methods in DataAccessBase")]
      protected bool GetDataRows(string tableName, string command,
                                 BureauServer.DAL.DataAccessBase.PrepareMainCollectionDelegate prepareMainCollectionDelegate,
                                 BureauServer.DAL.DataAccessBase.CreateAndAddDelegateWithTable createAndAddDelegate)
      {
         return dab.GetDataRows(this.ServerBLLObject.SessionData.SqlConnection, tableName, command,
                                prepareMainCollectionDelegate, createAndAddDelegate);
      }

      [System.Obsolete("Use interface and methods in DataAccessBase")]
      protected List<T> LoadChildren<T>(Guid id, string sql) where T : new()
      {
         List<T> childList = new List<T>();

         // Takes the word right after the first " FROM " as the table name, so the SQL must
         // contain that token followed by the name and a space; e.g. "SELECT * FROM Child WHERE
         // ParentId = x" gives tableName "Child".
         int startPos = sql.IndexOf(" FROM ") + 6;
         int endPos = sql.IndexOf(' ', startPos);
         string tableName = sql.Substring(startPos, endPos - startPos);

         this.GetDataRows(tableName, sql,
                          (noOfMainEntriesToAllocate) =>
                          {
                             // First callback: presizes the list to the row count GetDataRows
                             // reports.
                             childList.Capacity = noOfMainEntriesToAllocate;
                          },
                          (table) =>
                          {
                             // Second callback: adds a fresh T for each row and returns that same
                             // reference to GetDataRows.
                             T child = new T();
                             childList.Add(child);
                             return child;
                          });

         return childList;
      }

      protected string GetApplyChildChangesSQL<TChildBusinessObj>(SqlConnection sqlConnection, string tableName, string uniqueColumnName, string parentIdColumnName, Guid parentId, List<TChildBusinessObj> originalParentChildren, List<TChildBusinessObj> updatedParentChildren)
         where TChildBusinessObj : BusinessObject
      {
         StringBuilder applyChangesSQL = new System.Text.StringBuilder();

         // A null updated list returns an empty script and deletes nothing; the original list is
         // iterated directly and must not be null.
         if (updatedParentChildren == null)
         {
            return applyChangesSQL.ToString();
         }

         PropertyInfo setParentIdPropInfo;

         // Ta bort poster som inte längre finns kvar
         foreach (TChildBusinessObj originalParentChild in originalParentChildren)
         {
            bool found = false;

            foreach (TChildBusinessObj updatedParentChild in updatedParentChildren)
            {
               if (updatedParentChild.GetUniqueId().Equals(originalParentChild.GetUniqueId()))
               {
                  found = true;
                  break;
               }
            }

            // An original child whose unique id is absent from the updated list gets a DELETE
            // keyed on uniqueColumnName.
            if (!found)
            {
               applyChangesSQL = applyChangesSQL.Append(
                  string.Format("DELETE {0} WHERE {1} = {2} \n", tableName, uniqueColumnName, originalParentChild.GetUniqueId().ToStringSQL()));
            }
         } // foreach

         // Parent-id property cache, looked up from the first new child's runtime type and reused
         // for later new children.
         setParentIdPropInfo = null;

         // Lägg till ev nya poster
         foreach (TChildBusinessObj updatedParentChild in updatedParentChildren)
         {
            bool found = false;

            foreach (TChildBusinessObj originalParentChild in originalParentChildren)
            {
               if (updatedParentChild.GetUniqueId().Equals(originalParentChild.GetUniqueId()))
               {
                  // A child present in both lists adds whatever UPDATE text
                  // CreateUpdateSQLFromObjectDifferences derives from the two versions.
                  applyChangesSQL = applyChangesSQL.Append(
                      DAL.DataAccessBase.CreateUpdateSQLFromObjectDifferences(sqlConnection, tableName, uniqueColumnName,
                                                                     originalParentChild.GetUniqueId(), originalParentChild,
                                                                     updatedParentChild));
                  found = true;
                  break;
               }
            }

            if (!found)
            {
               // A new child without an id gets a fresh Guid first, so the INSERT and the caller's
               // object carry the same key.
               if (updatedParentChild.GetUniqueId().Equals(Guid.Empty))
               {
                  updatedParentChild.SetUniqueId(System.Guid.NewGuid());
               }

               if (setParentIdPropInfo == null)
               {
                  setParentIdPropInfo = updatedParentChild.GetType().GetProperty(parentIdColumnName);
               }

               // If the child type has no property named parentIdColumnName, the parent id is left
               // as the object holds it and the insert still goes ahead.
               if (setParentIdPropInfo != null)
               {
                  setParentIdPropInfo.SetValue(updatedParentChild, parentId, null);
               }

               applyChangesSQL = applyChangesSQL.Append(
                   DAL.DataAccessBase.CreateInsertSQLFromObject(sqlConnection, tableName, updatedParentChild));
            }
         } // foreach

         // All deletes come first, then updates and inserts in updated-list order.
         return applyChangesSQL.ToString();
      }
	}
}
