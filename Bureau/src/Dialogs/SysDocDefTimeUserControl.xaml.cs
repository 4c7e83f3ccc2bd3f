/*
 * A settings page for time document definitions. It binds the handler's Time data to the page and
 * to its two app-specific panels. It then shows the one panel that matches the app selected in the
 * combo box, and passes validation errors to the owning dialog.
 */
using System;
using System.Windows;

using Base = Bureau.Base;

namespace Bureau.Dialogs
{
    /// <summary>
    /// Interaction logic for SysDocDefTimeUserControl.xaml
    /// </summary>
    public partial class SysDocDefTimeUserControl : Base.SysDocDefPageBase
    {
        public SysDocDefTimeUserControl()
        {
            try
            {
                InitializeComponent();
                this.appCombo.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(appCombo_SelectionChanged);
            }
            catch (Exception ex)
            {
                Util.Diagnostics.Debug.ExceptionAlert(ex);
                throw ex;
            }
        }

        internal void Init(SysDocDefHandler sysDocDefHandler, SysDocDefDialog mainDialog)
        {
            this.DataContext = sysDocDefHandler.Time;
            // Each panel binds to its own Time sub-object rather than to the page's DataContext.
            this.VismaTimeSettings.DataContext = sysDocDefHandler.Time.VismaTime;
            this.OtherTimeSettings.DataContext = sysDocDefHandler.Time.OtherTime;
            Init(sysDocDefHandler, this.appCombo, sysDocDefHandler.Time.Apps, mainDialog);
        }

        protected void appCombo_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Both panels are hidden first, so an empty selection or an app id with no matching
            // case shows nothing.
            this.VismaTimeSettings.Visibility = Visibility.Hidden;
            this.OtherTimeSettings.Visibility = Visibility.Hidden;

            if (this.appCombo.SelectedValue == null)
                return;

            // The cast requires the combo's SelectedValue to be an AppIdEnum; VismaTime and Other
            // each reveal one panel.
            switch ((SysDocDefHandler.AppIdEnum)this.appCombo.SelectedValue)
            {
                case SysDocDefHandler.AppIdEnum.VismaTime:
                    this.VismaTimeSettings.Visibility = Visibility.Visible;
                    break;
                case SysDocDefHandler.AppIdEnum.Other:
                    this.OtherTimeSettings.Visibility = Visibility.Visible;
                    break;
                default:
                    break;
            }
        }

        internal override void Validate()
        {
            // The time settings report each error through the dialog's AddErrorDescription.
            SysDocDef.Time.Validate(new SysDocDefHandler.AddErrorDescriptionDelegate(this.mainDialog.AddErrorDescription));
        }
    }
}
