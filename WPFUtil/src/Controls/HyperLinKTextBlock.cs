/*
 * A text block with an IsHyperLink flag, registered as an attached property with empty metadata,
 * so it defaults to false; this class does nothing else with the flag.
 */
using System.Windows;
using System.Windows.Controls;

namespace WPFUtil.Controls
{
	public class HyperLinkTextBlock : TextBlock
	{
		public static readonly DependencyProperty IsHyperLinkProperty =
			DependencyProperty.RegisterAttached("IsHyperLink",
												typeof(bool),
												typeof(HyperLinkTextBlock), new FrameworkPropertyMetadata());

		public bool IsHyperLink
		{
			get { return (bool)GetValue(IsHyperLinkProperty); }
			set { SetValue(IsHyperLinkProperty, value); }
		}
	}
}
