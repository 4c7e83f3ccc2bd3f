using WPFUtil.Enums;
using System.Windows;

namespace WPFUtil.Events
{
	/// <summary>
	/// Carries which MainContentAction to run plus optional Data through WPF routed events, so a
	/// sub control can ask the main user control that holds it to act.
	/// </summary>
	public class ExecuteMucActionRoutedEventArgs : RoutedEventArgs
	{
		public MainContentAction Action { get; set; }

		/// <summary>
		/// Null when no data was given.
		/// </summary>
		public object Data { get; set; }

		public ExecuteMucActionRoutedEventArgs(RoutedEvent routedEvent, object source, MainContentAction action) : base(routedEvent, source)
		{
			Action = action;
		}

		public ExecuteMucActionRoutedEventArgs(RoutedEvent routedEvent, object source, MainContentAction action, object data) : base(routedEvent, source)
		{
			Action = action;
			Data = data;
		}
	}
}
