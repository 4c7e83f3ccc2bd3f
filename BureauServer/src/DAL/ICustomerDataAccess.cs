/*
 * Reads, checks and writes customers, with each call scoped by CommonParams. Lookups go by id,
 * customer number, organisation or personal number, person email, person id, program user or
 * mission, and several methods take SQL text from the caller. Besides the whole-customer
 * UpdateCustomer, several updates take a customer id and single values instead.
 */
using System;
using System.Collections.Generic;
using BureauServer.BusinessObjects;

namespace BureauServer.DAL
{
	public interface ICustomerDataAccess
	{
		/// <summary>
		/// The filter arrives as a SQL where-clause string rather than typed parameters, as it also
		/// does in GetGroupParentList.
		/// </summary>
		ListOfCustomers GetList(CommonParams commonParams, string sqlWhere);

		/// <summary>
		/// Takes a full SQL string, and the bool chooses ordering by customer name.
		/// </summary>
		ListOfCustomers GetBOList(CommonParams commonParams, string sql, bool sortOnCustomerName);

		ListOfCustomers GetGroupParentList(CommonParams commonParams, string sqlWhere);

		Customer GetCustomerWithoutRelatives(CommonParams commonParams, Guid customerId);

		Customer GetCustomerWithoutRelativesFromCustomerNo(CommonParams commonParams, string customerNo, Guid? excludeCustomerId);

		List<Customer> GetMotherCustomers(CommonParams commonParams, string motherOrgNo);

		List<Customer> GetDaughterCustomers(CommonParams commonParams, string orgNo);

		List<Customer> GetCustomerWithRespiteClaimedAndIncomeTaxesNotSubmitted(CommonParams commonParams, int incomeYear);

		/// <summary>
		/// eMails is one string, not a list, and each result is a CustomerEmailItem.
		/// </summary>
		List<CustomerEmailItem> GetCustomerIDFromPersonEmail(CommonParams commonParams, string eMails);

		List<Customer> GetBoardMemberInfoFromPersonalNo(CommonParams commonParams, string personalNo);

		List<Customer> GetBoardMemberInfoFromPersonId(CommonParams commonParams, Guid personId);

		/// <summary>
		/// Filters on bureau id, customer number, mission and application at once, using both
		/// MissionEnum and ApplEnum.
		/// </summary>
		ListOfCustomers GetCustomersWithMission(CommonParams commonParams, Guid bureauId, string customerNo, MissionEnum missionEnum, ApplEnum applEnum);

		bool CustomerExists(CommonParams commonParams);

		bool CustomerExists(CommonParams commonParams, Guid customerId);

		List<ProgramUserWorkItem> GetCustomersFromProgramUserId(CommonParams commonParams, Guid programUserId);

		bool IsProgramUserResponsibleOrParticipant(CommonParams commonParams, Guid programUserId, bool ignoreParticipants);

		bool IsProgramUserResponsibleOrParticipantInAnyTaskNoticedCompany(CommonParams commonParams, Guid programUserId, bool ignoreParticipants);

		bool IsProgramUserResponsible(CommonParams commonParams, Guid programUserId);

		List<string> GetCustomerNos(CommonParams commonParams);

		List<string> GetCustomerNosFromPrefix(CommonParams commonParams, string customerNoPrefix);

		bool CustomerNoExists(CommonParams commonParams, string customerNo, Guid? customerId);

		Guid GetSpouseCustomerIdFromSpousePersonalNo(CommonParams commonParams, string spousePersonalNo);

		string GetCustomerValueFromSql(CommonParams commonParams, string command);

		/// <summary>
		/// Like GetCustomerValueFromSql, this runs a caller-supplied command string, but it returns
		/// a Guid? that may be null.
		/// </summary>
		Guid? GetCustomerIdFromSql(CommonParams commonParams, string command);

		OpStatus UpdateCustomer(CommonParams commonParams, Customer updatedCustomer);

		OpStatus InsertCustomer(CommonParams commonParams, Customer newCustomer);

		OpStatus DeleteCustomer(CommonParams commonParams, Guid customerId);

		bool UpdateStandardAccountingApplication(CommonParams commonParams, Guid customerId, ApplEnum applEnum);

		bool UpdateStandardSalariesApplication(CommonParams commonParams, Guid customerId, ApplEnum applEnum);

		bool UpdateResponsibleProgramUser(CommonParams commonParams, Guid customerId, Guid responsibleProgramUserId);

		/// <summary>
		/// The respite type and RSV media values are enums nested in Customer, so callers pass
		/// Customer.RespiteTypeEnum and Customer.RSVMediaEnum members.
		/// </summary>
		OpStatus UpdateRespiteInfo(CommonParams commonParams, Guid customerId, Customer.RespiteTypeEnum respiteType, Customer.RSVMediaEnum rsvMedia);

		bool CheckAndUpdateRSVMedia(CommonParams commonParams, Customer.RSVMediaEnum RSVMediaDefault);

		OpStatus UpdateLatestRekoYear(CommonParams commonParams, Guid customerId, int rekoYear, bool force);

		bool UpdateTaskNotice(CommonParams commonParams, Guid customerId, bool newvalue, Customer.TaskNoticeEnum taskNotice);
	}
}
