/*
 * Delegate taking no arguments, so handlers receive neither a sender nor event data.
 */
namespace WPFUtil.Events
{
	public delegate void SavedEventHandler();
}
