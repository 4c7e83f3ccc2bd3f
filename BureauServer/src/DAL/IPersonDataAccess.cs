/*
 * Reads and writes persons, with lookups by raw SQL, by id and by personal number.
 * NoOfPersonsWithPersonalNo returns a count and GetPersonsFromPersonalNo the matches.
 * PersonalNoExists also takes a person id, and GetSavedCities returns plain strings.
 */
using System;
using System.Collections.Generic;
using BureauServer.BusinessObjects;

namespace BureauServer.DAL
{
	public interface IPersonDataAccess
	{
		ListOfPersons GetPersons(CommonParams commonParams, string sql);

		Person GetPerson(CommonParams commonParams, Guid personId);

		List<string> GetSavedCities(CommonParams commonParams);

		bool RemoveIncomeTaxReference(CommonParams commonParams, Guid customerId);

		int NoOfPersonsWithPersonalNo(CommonParams commonParams, string personalNo);

		List<Person> GetPersonsFromPersonalNo(CommonParams commonParams, string personalNo);

		bool PersonalNoExists(CommonParams commonParams, Guid personId, string personalNo);

		OpStatus DeletePerson(CommonParams commonParams, Guid personId);

		OpStatus UpdatePerson(CommonParams commonParams, Person person);

		OpStatus InsertPerson(CommonParams commonParams, Person newPerson);
	}
}
