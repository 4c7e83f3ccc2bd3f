using System.Windows;
using System.Windows.Controls;

namespace WPFUtil.WindowSupport
{
	public static class UserControlSupport
	{
		/// <summary>
		/// Shows the text of the view's menu item in the main window, found by name, in the view's
		/// header label ("label1", as the views name it). A view whose item the main window lacks
		/// keeps its header as it is.
		/// </summary>
		public static void HandleMenuText(FrameworkElement userControl, string menuItemName)
		{
			Window mainWindow = Application.Current == null ? null : Application.Current.MainWindow;
			HeaderedItemsControl menuItem = (mainWindow == null || menuItemName == null) ? null : mainWindow.FindName(menuItemName) as HeaderedItemsControl;
			ContentControl label = userControl.FindName("label1") as ContentControl;
			if (menuItem != null && label != null && menuItem.Header is string)
				label.Content = menuItem.Header;
		}
	}
}
