/*
 * Defines ten lock kinds numbered 2 to 11, and gives each kind extra alias names that share its
 * value, so different names compare equal and cast to the same integer.
 */
using Alsavan;

namespace Alsavan.ManagedDBLock
{
	#region LockType Enumeration
	public enum LockType {
		/// <summary>
		/// Numbering starts at 2, so default(LockType), which is 0, matches no named member.
		/// </summary>
		LockCustomer = 2, 
		LockProgramUser = 3,
		LockPost = 4,
		LockLineOfTrade = 5,
		LockCustomerCategory = 6,
		LockPerson = 7, 
		LockNote = 8,
		LockCheckList = 9,
		LockActivity = 10,
		LockBureauInformation = 11,
		// The names Bureau uses for the same locks.
		Customer = LockCustomer, CUSTOMER_SUC = LockCustomer, CUSTOMER_POC = LockCustomer, CUSTOMER_PERSON = LockCustomer, MISSION_SUC = LockCustomer,
		/// <summary>
		/// These aliases all equal LockCustomer (2), so ToString on such a value may return any
		/// name sharing it.
		/// </summary>
		HoldLockToEntryAssemblyClose = LockCustomer, HiddenForAll = LockCustomer, Single = LockCustomer, ttlOneMinute = LockCustomer,
		ProgramUser = LockProgramUser, ProgramUserData = LockProgramUser, HoldLockToPersonChange = LockProgramUser,
		Post = LockPost,
		LineOfTrade = LockLineOfTrade,
		Base = LockCustomerCategory,
		Person = LockPerson, PlPerson = LockPerson, PERSON_MULTIUSER_COLUMN = LockPerson,
		Note = LockNote, Write = LockNote, ldltBlockTypeInfo = LockNote, Update = LockNote, PICKUP = LockNote,
		GlobalReadLock = LockCheckList, CommandExec = LockCheckList,
		CheckPointDef = LockActivity,
		BureauInformation = LockBureauInformation
		}; 
	#endregion
}
