using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using WPFUtil.PLRecalcableSupport;

namespace WPFUtil.VirtualKeyboard
{
	/// <summary>
	/// Sends a key to an element as if it was typed: PreviewKeyDown/KeyDown, then the key's work
	/// when no handler took it (Tab moves focus, backwards with shift; a character key types its
	/// character), then PreviewKeyUp/KeyUp. While a key is being sent, CurrentVirtualKeyboard
	/// tells key handlers which key it is and whether it is down, since synthesized events do not
	/// report the keyboard's state.
	/// </summary>
	public class VirtualKeyboard
	{
		private static readonly VirtualKeyboard _currentVirtualKeyboard = new VirtualKeyboard();

		/// <summary>
		/// The key being sent now; Key is Key.None when no key is being sent.
		/// </summary>
		public static VirtualKeyboard CurrentVirtualKeyboard
		{
			get { return _currentVirtualKeyboard; }
		}

		public Key Key { get; private set; }

		public ModifierKeys Modifiers { get; private set; }

		public bool Shift { get; private set; }

		public bool IsDown { get; private set; }

		public static void SendKey(IInputElement target, Key key, ModifierKeys modifiers, bool shift)
		{
			if (target == null || key == Key.None)
			{
				return;
			}
			PresentationSource source = target is Visual ? PresentationSource.FromVisual((Visual)target) : null;
			if (source == null)
			{
				source = Keyboard.PrimaryDevice.ActiveSource;
			}
			if (source == null)
			{
				return;
			}

			VirtualKeyboard current = _currentVirtualKeyboard;
			Key oldKey = current.Key;
			ModifierKeys oldModifiers = current.Modifiers;
			bool oldShift = current.Shift;
			bool oldIsDown = current.IsDown;
			try
			{
				current.Key = key;
				current.Modifiers = modifiers;
				current.Shift = shift;
				current.IsDown = true;

				bool handled = Raise(target, source, key, Keyboard.PreviewKeyDownEvent);
				if (!handled)
				{
					handled = Raise(target, source, key, Keyboard.KeyDownEvent);
				}
				if (!handled)
				{
					DoKeyWork(target, source, key, modifiers, shift);
				}

				current.IsDown = false;
				if (!Raise(target, source, key, Keyboard.PreviewKeyUpEvent))
				{
					Raise(target, source, key, Keyboard.KeyUpEvent);
				}
			}
			finally
			{
				current.Key = oldKey;
				current.Modifiers = oldModifiers;
				current.Shift = oldShift;
				current.IsDown = oldIsDown;
			}
		}

		private static bool Raise(IInputElement target, PresentationSource source, Key key, RoutedEvent routedEvent)
		{
			KeyEventArgs args = new KeyEventArgs(Keyboard.PrimaryDevice, source, 0, key);
			args.RoutedEvent = routedEvent;
			target.RaiseEvent(args);
			return args.Handled;
		}

		/// <summary>
		/// What the key does when no handler took it.
		/// </summary>
		private static void DoKeyWork(IInputElement target, PresentationSource source, Key key, ModifierKeys modifiers, bool shift)
		{
			if (key == Key.Tab)
			{
				UIElement element = target as UIElement;
				if (element != null)
				{
					element.MoveFocus(new TraversalRequest(shift ? FocusNavigationDirection.Previous : FocusNavigationDirection.Next));
				}
				return;
			}
			if ((modifiers & (ModifierKeys.Control | ModifierKeys.Alt)) != 0)
			{
				return;
			}
			char c = PLRecalcableHelper.KeyEventArgsToChar(new KeyEventArgs(Keyboard.PrimaryDevice, source, 0, key));
			if (c == '\0' || char.IsControl(c))
			{
				return;
			}
			string text = c.ToString();
			text = shift ? text.ToUpperInvariant() : text;
			TextCompositionManager.StartComposition(new TextComposition(InputManager.Current, target, text));
		}
	}
}
