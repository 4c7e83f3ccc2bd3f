/*
 * A menu item whose tooltip follows its enabled state: EnabledToolTip shows while it is enabled,
 * DisabledToolTip while it is disabled. Each setter stores its text and updates ToolTip at once if
 * the item is in the matching state. The IsEnabledChanged handler switches the text on every
 * change. Setting EnabledToolTip turns ShowOnDisabled off, so DisabledToolTip must be set after it
 * for a disabled tooltip to appear.
 */
using System.Windows;
using System.Windows.Controls;

namespace WPFUtil.Controls
{
    public class ExtMenuItem : MenuItem
    {
        public static readonly DependencyProperty EnabledToolTipProperty = DependencyProperty.RegisterAttached(
            "EnabledToolTip", typeof (string), typeof (MenuItem), new FrameworkPropertyMetadata(null));
        public static readonly DependencyProperty DisabledToolTipProperty = DependencyProperty.RegisterAttached(
            "DisabledToolTip", typeof (string), typeof (MenuItem), new FrameworkPropertyMetadata(null));

        public ExtMenuItem()
        {
            ToolTipService.SetShowOnDisabled(this, true);
            IsEnabledChanged += Handle_IsEnabledChanged;
        }

        void Handle_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Both branches yield the stored text, or null when there is none, which removes the
            // tooltip.
            this.ToolTip = this.IsEnabled ? EnabledToolTip != null
                               ? EnabledToolTip
                               : null
                               : DisabledToolTip != null
                                     ? DisabledToolTip
                                     : null;
        }

        public string EnabledToolTip
        {
            get { return (string) GetValue(EnabledToolTipProperty); }
            set
            {
                // Empty text is stored as null, so an empty tooltip counts as no tooltip.
                if (value == string.Empty) value = null;
                ToolTipService.SetShowOnDisabled(this, false);
                SetValue(EnabledToolTipProperty, value);
                if (IsEnabled) ToolTip = EnabledToolTip;
            }
        }

        public string DisabledToolTip
        {
            get { return (string) GetValue(DisabledToolTipProperty); }
            set
            {
                if (value == string.Empty) value = null;
                // A disabled tooltip is shown only when a disabled text exists.
                ToolTipService.SetShowOnDisabled(this, value != null);
                SetValue(DisabledToolTipProperty, value);
                if (!IsEnabled) ToolTip = DisabledToolTip;
            }
        }
    }
}
