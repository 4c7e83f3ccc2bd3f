/*
 * Lists countries and maps a country code string to the matching country's Guid.
 */
using System;
using System.Collections.Generic;
using BureauServer.BusinessObjects;

namespace BureauServer.DAL
{
	public interface ICountryDataAccess
	{
		List<Country> GetCountries(CommonParams commonParams);

		Guid FindCountryIdFromCountryCode(CommonParams commonParams, string countryCode);
	}
}
