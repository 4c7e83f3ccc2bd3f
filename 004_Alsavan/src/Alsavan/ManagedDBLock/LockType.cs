using Alsavan;

namespace Alsavan.ManagedDBLock
{
	#region LockType Enumeration
	/// <summary>
	/// Values are explicit and start at 2, so zero and 1 match no member; keep existing numbers
	/// unchanged.
	/// </summary>
	public enum LockType {
		LockCustomer = 2, 
		LockProgramUser = 3,
		LockPost = 4,
		LockLineOfTrade = 5,
		LockCustomerCategory = 6,
		LockPerson = 7, 
		LockNote = 8,
		LockCheckList = 9,
		LockActivity = 10,
		LockBureauInformation = 11
		}; 
	#endregion
}
