/*
 * Delegate for handlers of DataAffectedEventArgs, with the usual sender-and-args signature.
 */
namespace WPFUtil.Events
{
	public delegate void DataAffectedEventHandler(object sender, DataAffectedEventArgs e);
}
