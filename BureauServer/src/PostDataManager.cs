/*
 * Manages posts through a data access object: it lists them with or without inactive posts, saves
 * edits and deletions together and inserts single posts. Its delete check asks the program user
 * manager whether any user still holds the post. Saves and inserts validate first and stop on
 * errors, but not on warnings.
 */
using System;
using System.Collections.Generic;

using Util;
using Util.DataTypeExtension;
using Util.Transactions;

using BureauServer.BusinessObjects;
using BureauServer.DAL;
using BureauServer.Selections;

namespace BureauServer
{
    public partial class ServerBLL
    {
        public class PostDataManager : BLLBase
        {
            IPostDataAccess _dataAccess;

            /// <summary>
            /// Chains to the data access constructor first, then stores the owning ServerBLL, which
            /// IsOkToDelete and validation read.
            /// </summary>
            public PostDataManager(ServerBLL serverBLL) : this(new PostDataAccess())
            {
                if (serverBLL == null)
                    throw new ArgumentNullException();

                ServerBLLObject = serverBLL; 
            }

            public PostDataManager(IPostDataAccess dataAccess)
            {
                if (dataAccess == null)
                    throw new ArgumentNullException();

                _dataAccess = dataAccess;
            }

            /// <summary>
            /// Deletion is allowed only when the lookup returns an empty, non-null list. Zero users
            /// gives true and one user gives false. A null list also gives false, and so does an
            /// exception, which first goes to HandleConnectionException.
            /// </summary>
            public bool IsOkToDelete(Guid id)
            {
                try
                {
                    List<ProgramUser> programUsers = ServerBLLObject.ProgramUsers.GetProgramUsersFromPost(id);

                    if (programUsers != null && programUsers.Count == 0)
                        return true;
                }
                catch (Exception ex)
                {
                    ServerBLL.HandleConnectionException(ex);
                }
                return false;
            }

            public ObservableCollectionOfPosts GetSelList()
            {
                return GetList(false);
            }

            /// <summary>
            /// Get ObservableCollectionOfPosts in a business object collection.
            /// </summary>
            /// <param name="includeInactive">If inactive Posts should be included.</param>
            /// <returns>A business object ObservableCollectionOfPosts collection.</returns>
            public ObservableCollectionOfPosts GetBOList(bool includeInactive)
            {
                return GetList(includeInactive);
            }

            public ObservableCollectionOfPosts GetList(bool includeInactive)
            {
                return _dataAccess.GetPosts(new CommonParams(this), includeInactive);
            }

            public Post GetNew()
            {
                return new Post { IsNew = true };
            }

            public OpStatus SaveList(List<Post> changeList, List<Post> deleteList)
            {
                // Make sure there are no errors
                foreach (Post post in changeList)
                {
                    // Only changeList is validated. The first post with HasError aborts before any
                    // data access call, and warnings alone do not block the save.
                    if (!post.Validate(ServerBLLObject))
                    {
                        if (post.HasError)
                            return new OpStatus(OpStatus.eErrorCode.Unknown, string.Format("Fel, kan ej spara befattningar:\r\n{0}", post.GetErrorTexts()), string.Empty);
                    }
                }

                OpStatus status = _dataAccess.SavePosts(new CommonParams(this), changeList, deleteList);

                // On failure both lists and the posts' flags stay unchanged, so the caller can
                // retry.
                if (!status.IsOK)
                    return status;

                // After a successful save both lists are emptied and each saved post is marked as
                // neither new nor modified. The flags are reset before changeList is cleared,
                // while it still holds the posts.
                deleteList.Clear();
                foreach (Post post in changeList)
                {
                    post.IsNew = false;
                    post.IsBusinessObjectModified = false;
                }

                changeList.Clear();

                return new OpStatus("Uppgifterna sparade.");
            }

            public OpStatus Insert(Post newPost, out Guid newUniqueId)
            {
                // Any exception is caught and turned into an Unknown status with Guid.Empty as the
                // id, so failures come back through the returned status.
                try
                {
                    // Adjusting comes before validation, so the checked values are the ones
                    // stored.
                    newPost.AdjustBeforeSave(ServerBLLObject);
                    if (!newPost.Validate(ServerBLLObject))
                    {
                        // Errors when Validate 
                        if (newPost.HasError)
                        {
                            newUniqueId = Guid.Empty;
                            return new OpStatus(OpStatus.eErrorCode.Unknown, string.Format("Fel vid skapa befattning:\r\n{0}", newPost.GetErrorTexts()), string.Empty);
                        }
                        // Warnings when Validate 
                    }
                    // The bureau id always comes from the session. A caller-supplied PostId is
                    // kept, and only Guid.Empty is replaced by a new id.
                    newPost.BureauId = ServerBLLObject.SessionData.Bureau.BureauId;

                    if (newPost.PostId.Equals(Guid.Empty))
                        newPost.PostId = Guid.NewGuid();

                    OpStatus retval = _dataAccess.InsertPost(new CommonParams(this), newPost);
                    // A failed insert resets the out id to Guid.Empty, so the caller never
                    // receives the generated id for a post that was not added.
                    if (!retval.IsOK)
                    {
                        newUniqueId = Guid.Empty;
                        return retval;
                    }

                    newUniqueId = newPost.PostId;

                    return new OpStatus("Befattningen har lagts till i befattningsregistret.");
                }
                catch (Exception ex)
                {
                    newUniqueId = Guid.Empty;
                    return new OpStatus(OpStatus.eErrorCode.Unknown, "Det gick inte att spara den nya befattningsposten.", "Exception: " + ex.ToString());
                }
            }
        }
    }
}
