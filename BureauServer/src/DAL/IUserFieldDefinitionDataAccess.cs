/*
 * Reads and saves the definitions behind user fields, each tied to a FieldSetEnum field set.
 * Saving takes a change list, a delete list and an int sortOffset. GetUsedAlternatives returns
 * strings for one definition, and batch inserts finish in CommitBatch.
 */
using System;
using System.Collections.Generic;
using BureauServer.BusinessObjects;

namespace BureauServer.DAL
{
	public interface IUserFieldDefinitionDataAccess
	{
		List<string> GetUsedAlternatives(CommonParams commonParams, UserFieldDefinition.FieldSetEnum fieldSet, Guid userFieldDefinitionId);

		List<UserFieldDefinition> GetUserFieldDefinitions(CommonParams commonParams, UserFieldDefinition.FieldSetEnum fieldSet);

		OpStatus SaveUserFieldDefinitions(CommonParams commonParams, List<UserFieldDefinition> changeList, List<UserFieldDefinition> deleteList, UserFieldDefinition.FieldSetEnum fieldSet, int sortOffset);

		void StartBatch();

		void BatchInsertUserFieldDefinition(UserFieldDefinition newUserFieldDefinition);

		OpStatus CommitBatch(CommonParams commonParams);
	}
}
