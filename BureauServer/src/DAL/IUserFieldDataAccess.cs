/*
 * Reads and saves user-defined field values, grouped by a FieldSetEnum field set and tied to a
 * reference id. Reads take a UserFieldDefinitionHandler, and SaveUserFieldForReference gets both
 * the new and the original values. Unlike the other batch interfaces, CommitBatch here also needs
 * the field set.
 */
using System;
using System.Collections.Generic;
using BureauServer.BusinessObjects;

namespace BureauServer.DAL
{
	public interface IUserFieldDataAccess
	{
		List<UserField> GetUserFieldsForReference(CommonParams commonParams, UserFieldDefinition.FieldSetEnum fieldSet, Guid ReferenceId, UserFieldDefinitionHandler userFieldDefinitionHandler);

		List<UserField> GetPersonUserFieldsForCustomer(CommonParams commonParams, Guid customerId, UserFieldDefinitionHandler userFieldDefinitionHandler);

		bool SaveUserFieldForReference(CommonParams commonParams, List<UserField> userFields, List<UserField> originalUserFields, UserFieldDefinition.FieldSetEnum fieldSet, Guid relatedId);

		void StartBatch();

		void BatchInsertUserField(UserField newUserField);

		OpStatus CommitBatch(CommonParams commonParams, UserFieldDefinition.FieldSetEnum fieldSet);
	}
}
