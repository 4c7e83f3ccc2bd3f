using System.Windows;
using System.Windows.Controls;
using WPFUtil.Enums;

namespace WPFUtil.MucSupport
{
	/// <summary>
	/// A dialog window that shows a main user control (SetMuc). The caller hands data in through
	/// InParameter and the view hands its result back through OutParameter and the dialog result.
	/// An OK/Cancel button panel is shown on request (ShowButtonPanel); the view may take over
	/// what the buttons do (SetOKHandler, SetCancelHandler).
	/// </summary>
	public class MucPopUpWindow : WPFUtil.Dialog.Dialog
	{
		public enum ButtonPanelPosition
		{
			Above,
			Right,
			OnBottom,
			Bottom = OnBottom,
		}

		public delegate void OKHandler();

		/// <summary>
		/// Answers whether the dialog may close.
		/// </summary>
		public delegate bool CancelHandler();

		/// <summary>
		/// The OK and Cancel buttons of the pop-up window.
		/// </summary>
		public class ButtonPanel : StackPanel
		{
			/// <summary>
			/// Answers whether a button is enabled now.
			/// </summary>
			public delegate bool ButtonEnabledLogic();

			public Button OKButton { get; private set; }
			public Button CancelButton { get; private set; }

			public ButtonPanel()
			{
				OKButton = new Button { Content = "OK", MinWidth = 75, Margin = new Thickness(4), IsDefault = true };
				CancelButton = new Button { Content = "Avbryt", MinWidth = 75, Margin = new Thickness(4), IsCancel = true };
				Children.Add(OKButton);
				Children.Add(CancelButton);
			}
		}

		private readonly DockPanel _dockPanel = new DockPanel { LastChildFill = true };

		/// <summary>
		/// Holds the view.
		/// </summary>
		public readonly ContentControl mucPlaceHolder = new ContentControl { Focusable = false };
		private readonly ButtonPanel _buttonPanel = new ButtonPanel();
		private OKHandler _okHandler;
		private CancelHandler _cancelHandler;

		public MucPopUpWindow()
		{
			_buttonPanel.Visibility = Visibility.Collapsed;
			_buttonPanel.OKButton.Click += OKButton_Click;
			_buttonPanel.CancelButton.Click += CancelButton_Click;
			_dockPanel.Children.Add(_buttonPanel);
			_dockPanel.Children.Add(mucPlaceHolder);
			Content = _dockPanel;
		}

		/// <summary>
		/// The view sets up its own fields and recalc handlers, so the window adds none.
		/// </summary>
		protected override void SetupDialogSupport()
		{
		}

		/// <summary>
		/// Data handed in by the caller, for example the command that opened the view.
		/// </summary>
		public object InParameter { get; set; }

		/// <summary>
		/// Data handed back by the view, for example the id of the saved record.
		/// </summary>
		public object OutParameter { get; set; }

		/// <summary>
		/// Puts the view into the window.
		/// </summary>
		public void SetMuc(MainUserControlBase muc)
		{
			mucPlaceHolder.Content = muc;
		}

		/// <summary>
		/// Shows the OK/Cancel panel at the bottom.
		/// </summary>
		public void ShowButtonPanel()
		{
			ShowButtonPanel(ButtonPanelPosition.OnBottom);
		}

		public void ShowButtonPanel(ButtonPanelPosition position)
		{
			switch (position)
			{
				case ButtonPanelPosition.Above:
					DockPanel.SetDock(_buttonPanel, Dock.Top);
					_buttonPanel.Orientation = Orientation.Horizontal;
					_buttonPanel.HorizontalAlignment = HorizontalAlignment.Right;
					break;
				case ButtonPanelPosition.Right:
					DockPanel.SetDock(_buttonPanel, Dock.Right);
					_buttonPanel.Orientation = Orientation.Vertical;
					_buttonPanel.VerticalAlignment = VerticalAlignment.Top;
					break;
				default:
					DockPanel.SetDock(_buttonPanel, Dock.Bottom);
					_buttonPanel.Orientation = Orientation.Horizontal;
					_buttonPanel.HorizontalAlignment = HorizontalAlignment.Right;
					break;
			}
			_buttonPanel.Visibility = Visibility.Visible;
		}

		/// <summary>
		/// Sets the result the dialog answers when it closes, without closing it.
		/// </summary>
		public void SetDialogResult(DialogResult dialogResult)
		{
			DialogResult = dialogResult;
		}

		/// <summary>
		/// OK runs handler instead of closing the dialog as OK.
		/// </summary>
		public void SetOKHandler(OKHandler handler)
		{
			_okHandler = handler;
		}

		/// <summary>
		/// Cancel asks handler whether the dialog may close.
		/// </summary>
		public void SetCancelHandler(CancelHandler handler)
		{
			_cancelHandler = handler;
		}

		private void OKButton_Click(object sender, RoutedEventArgs e)
		{
			if (_okHandler != null)
			{
				_okHandler();
			}
			else
			{
				CloseDialog(DialogResult.OK);
			}
		}

		private void CancelButton_Click(object sender, RoutedEventArgs e)
		{
			if (_cancelHandler != null)
			{
				if (_cancelHandler())
				{
					Close();
				}
			}
			else
			{
				CloseDialog(DialogResult.Cancel);
			}
		}
	}
}
