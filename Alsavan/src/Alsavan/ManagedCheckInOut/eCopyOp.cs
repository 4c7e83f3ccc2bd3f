namespace Alsavan.ManagedCheckInOut
{
	#region eCopyOp Enumeration
	/// <summary>
	/// Values are implicit from zero, so inserting or reordering members changes every stored or
	/// compared number.
	/// </summary>
	public enum eCopyOp {CheckOut, Get, CheckIn, Undo,
		// The names Bureau uses: check-out, update and check-in copy between the central database and the checked-out one.
		CopyFromCentralWithCheckOut = CheckOut, CopyFromCentral = Get, CopyToCentralWithCheckOut = CheckIn, CopyToCentral = 4} 
	#endregion
}
