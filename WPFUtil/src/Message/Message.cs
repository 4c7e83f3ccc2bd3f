using System.Windows;
using System.Windows.Controls;
using WPFUtil.CommonDialogs;
using WPFUtil.Enums;

namespace WPFUtil.Message
{
	/// <summary>
	/// Default values for the message boxes; the main window sets Title to its own title so every
	/// message carries the program's name.
	/// </summary>
	public static class Default
	{
		public static string Title { get; set; } = string.Empty;
	}

	/// <summary>
	/// The program's message boxes: errors, information, warnings and questions, shown over the
	/// active window with Default.Title unless a title is given.
	/// </summary>
	public static class Message
	{
		/// <summary>
		/// The window the box is shown over: the active window of the application, else its main
		/// window; null when there is no application window (the box is then shown on its own).
		/// </summary>
		private static Window GetOwner()
		{
			if (Application.Current == null)
			{
				return null;
			}
			foreach (Window window in Application.Current.Windows)
			{
				if (window.IsActive && window.IsVisible)
				{
					return window;
				}
			}
			Window main = Application.Current.MainWindow;
			return main != null && main.IsVisible ? main : null;
		}

		private static MessageBoxResult Show(string text, string title, MessageBoxButton button, MessageBoxImage image, MessageBoxResult defaultResult)
		{
			Window owner = GetOwner();
			if (owner != null)
			{
				return MessageBox.Show(owner, text, title, button, image, defaultResult);
			}
			return MessageBox.Show(text, title, button, image, defaultResult);
		}

		public static void Error(string text)
		{
			Error(text, Default.Title);
		}

		public static void Error(string text, string title)
		{
			Show(text, title, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
		}

		public static void Info(string text)
		{
			InfoWithTitle(text, Default.Title);
		}

		/// <summary>
		/// Information under a title of its own instead of Default.Title.
		/// </summary>
		public static void InfoWithTitle(string text, string title)
		{
			Show(text, title, MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK);
		}

		public static void Warning(string text)
		{
			Show(text, Default.Title, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
		}

		public static MessageBoxResult Query(string text, MessageBoxButton button, MessageBoxResult defaultResult)
		{
			return Query(text, Default.Title, button, defaultResult);
		}

		public static MessageBoxResult Query(string text, string title, MessageBoxButton button, MessageBoxResult defaultResult)
		{
			return Show(text, title, button, MessageBoxImage.Question, defaultResult);
		}

		public static MessageBoxResult Warning(string text, MessageBoxButton button, MessageBoxResult defaultResult)
		{
			return Show(text, Default.Title, button, MessageBoxImage.Warning, defaultResult);
		}

		/// <summary>
		/// Information with buttons of its own: buttons lists their texts separated by '|' ("OK|_Öppna
		/// mapp"; '_' marks the access key). Answers the 1-based number of the button chosen;
		/// defaultButton is the one Enter chooses, cancelButton the one Escape or closing the box
		/// answers.
		/// </summary>
		public static int Info(string text, string buttons, int defaultButton, int cancelButton)
		{
			return ShowWithButtons(text, buttons, defaultButton, cancelButton);
		}

		/// <summary>
		/// A question with buttons of its own, answered as Info(text, buttons, ...) is.
		/// </summary>
		public static int Query(string text, string buttons, int defaultButton, int cancelButton)
		{
			return ShowWithButtons(text, buttons, defaultButton, cancelButton);
		}

		private static int ShowWithButtons(string text, string buttons, int defaultButton, int cancelButton)
		{
			string[] buttonTexts = (buttons ?? string.Empty).Split('|');
			int answer = cancelButton;
			Window window = new Window
			{
				Title = Default.Title,
				SizeToContent = SizeToContent.WidthAndHeight,
				ResizeMode = ResizeMode.NoResize,
				ShowInTaskbar = false,
				WindowStartupLocation = WindowStartupLocation.CenterOwner,
			};
			StackPanel panel = new StackPanel { Margin = new Thickness(12) };
			panel.Children.Add(new TextBlock { Text = text, TextWrapping = TextWrapping.Wrap, MaxWidth = 450, Margin = new Thickness(0, 0, 0, 12) });
			StackPanel buttonPanel = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
			for (int i = 0; i < buttonTexts.Length; i++)
			{
				int number = i + 1;
				Button button = new Button
				{
					Content = buttonTexts[i],
					MinWidth = 75,
					Margin = new Thickness(6, 0, 0, 0),
					Padding = new Thickness(8, 2, 8, 2),
					IsDefault = number == defaultButton,
					IsCancel = number == cancelButton,
				};
				button.Click += (sender, e) =>
				{
					answer = number;
					window.Close();
				};
				buttonPanel.Children.Add(button);
			}
			panel.Children.Add(buttonPanel);
			window.Content = panel;
			Window owner = GetOwner();
			if (owner != null)
			{
				window.Owner = owner;
			}
			else
			{
				window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
			}
			window.ShowDialog();
			return answer;
		}

		/// <summary>
		/// Asks OK/Cancel where OK stays locked until countDownSeconds have passed. Closing the
		/// dialog any other way than OK answers Cancel.
		/// </summary>
		public static MessageBoxResult CountDownQuery(string text, string title, int countDownSeconds)
		{
			CountDownQueryDialog dialog = new CountDownQueryDialog(text, title, countDownSeconds);
			return dialog.ShowDialog(GetOwner()) == DialogResult.OK ? MessageBoxResult.OK : MessageBoxResult.Cancel;
		}
	}
}
