namespace Alsavan.ManagedCheckInOut
{
	#region eCopyOp Enumeration
	/// <summary>
	/// Values are implicit from zero, so inserting or reordering members changes every stored or
	/// compared number.
	/// </summary>
	public enum eCopyOp {CheckOut, Get, CheckIn, Undo} 
	#endregion
}
