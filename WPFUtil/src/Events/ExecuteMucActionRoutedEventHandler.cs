/*
 * Delegate for handlers of ExecuteMucActionRoutedEventArgs, with a sender-and-args signature.
 */
namespace WPFUtil.Events
{
	public delegate void ExecuteMucActionRoutedEventHandler(object sender, ExecuteMucActionRoutedEventArgs e);
}
