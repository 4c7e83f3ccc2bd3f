/*
 * Reads and saves rows of the Posts table for the caller's bureau. Reading goes through
 * GetDataRows with per-row Post creation. Saving a whole edited list goes through
 * DataAccessBase.SaveList, keyed on PostId, with a delegate that compares post names. InsertPost
 * adds a single row.
 */
namespace BureauServer.DAL
{
   using BureauServer.BusinessObjects;
   using System;
   using System.Collections.Generic;
   using Util.DataTypeExtension;
   using Util.DataTypes;

   public class PostDataAccess :
      DataAccessBase, IPostDataAccess
   {
      /// <summary>
      /// When includeInactive is false, only rows with Active = 1 are returned; the capacity
      /// delegate does nothing for this collection.
      /// </summary>
      public ObservableCollectionOfPosts GetPosts(
         CommonParams commonParams,
         bool includeInactive)
      {
         try
         {
            ObservableCollectionOfPosts posts = new ObservableCollectionOfPosts();

            string query = $"SELECT * FROM Posts WHERE BureauId = {commonParams.BureauId.ToStringSQL()} \n";

            if (!includeInactive)
            {
               query += " AND Active = 1 \n";
            }

            query += " ORDER BY PostName \n";

            this.GetDataRows(commonParams.SqlConnection, "Posts", query,
               delegate (int noOfMainEntriesToAllocate) { }, 
               delegate (String table) { Post post = new Post(); posts.Add(post); return post; });

            return posts;
         }
         catch (Exception e)
         {
            BureauServer.DAL.DataAccessBase.HandleDataAccessException(e);
            throw e;
         }
      }



      public OpStatus SavePosts(
         CommonParams commonParams,
         List<Post> changeList,
         List<Post> deleteList)
      {
         try
         {
            // Check for duplicate names
            return DataAccessBase.SaveList(commonParams.SqlConnection, commonParams.BureauId, "Posts", "PostId",
               delegate(BusinessObject o1, BusinessObject o2) { return ((Post)o1).PostName.Equals(((Post)o2).PostName); },
               changeList, deleteList);
         }
         catch (Exception e)
         {
            BureauServer.DAL.DataAccessBase.HandleDataAccessException(e);
            throw e;
         }
      }



      public OpStatus InsertPost(
         CommonParams commonParams,
         Post newPost)
      {
         OpStatus opStatus = base.InsertRecord(commonParams.SqlConnection, "Posts", newPost);
         return opStatus;
      }
   }
}
