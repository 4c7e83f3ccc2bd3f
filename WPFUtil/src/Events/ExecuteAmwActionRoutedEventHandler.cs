/*
 * Delegate for handlers of ExecuteAmwActionRoutedEventArgs, with a sender-and-args signature.
 */
namespace WPFUtil.Events
{
	public delegate void ExecuteAmwActionRoutedEventHandler(object sender, ExecuteAmwActionRoutedEventArgs e);
}
