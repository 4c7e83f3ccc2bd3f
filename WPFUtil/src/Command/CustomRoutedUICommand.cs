/*
 * Extends RoutedUICommand with a settable CustomCommands.CommandId. The second constructor passes
 * the id's ToString() to the base as the command's name, next to the display text, owner type and
 * gestures.
 */
namespace WPFUtil.Command
{
	using System.Windows.Input;
	using System;

	public class CustomRoutedUICommand : RoutedUICommand
	{
		public CustomRoutedUICommand()
		{
		}

		public CustomRoutedUICommand(CustomCommands.CommandId commandId, string text, Type ownerType,
			InputGestureCollection inputGestures) : base(text, commandId.ToString(), ownerType, inputGestures)
		{
			this.CommandId = commandId;
		}

		public CustomCommands.CommandId CommandId { get; set; }
	}
}
