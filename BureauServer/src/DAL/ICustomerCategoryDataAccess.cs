/*
 * Loads customer categories into an observable collection, with inactive ones optional, and saves
 * edits as a change list plus a delete list. New categories can also be batch inserted through
 * CommitBatch.
 */
using System.Collections.Generic;
using BureauServer.BusinessObjects;

namespace BureauServer.DAL
{
	public interface ICustomerCategoryDataAccess
	{
		ObservableCollectionOfCustomerCategories GetCustomerCategories(CommonParams commonParams, bool includeInactive);

		OpStatus SaveCustomerCategories(CommonParams commonParams, List<CustomerCategory> changeList, List<CustomerCategory> deleteList);

		void StartBatch();

		void BatchInsertCustomerCategory(CustomerCategory newCustomerCategory);

		OpStatus CommitBatch(CommonParams commonParams);
	}
}
