/*
 * Reads posts, with inactive ones optional, inserts one post, or saves a change list and a delete
 * list in one call.
 */
using System.Collections.Generic;
using BureauServer.BusinessObjects;

namespace BureauServer.DAL
{
	public interface IPostDataAccess
	{
		ObservableCollectionOfPosts GetPosts(CommonParams commonParams, bool includeInactive);

		OpStatus SavePosts(CommonParams commonParams, List<Post> changeList, List<Post> deleteList);

		OpStatus InsertPost(CommonParams commonParams, Post newPost);
	}
}
