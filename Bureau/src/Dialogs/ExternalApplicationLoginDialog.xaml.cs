/*
 * Code-behind for a dialog that builds its XAML content in the constructor and stops early when
 * App.IsRunning is false; the OK handler closes it through CloseDialog.
 */
using System;
using WPFUtil.Dialog;
using WPFUtil.Enums;

namespace Bureau.Dialogs
{
    public partial class ExternalApplicationLoginDialog : Dialog
    {
        public ExternalApplicationLoginDialog()
        {
            try
            {
                InitializeComponent();
                if (!App.IsRunning) return;
            }
            catch (Exception exception)
            {
                // The alert is shown before the exception is rethrown, so a failed build of the
                // dialog is reported even if the caller catches it.
                Util.Diagnostics.Debug.ExceptionAlert(exception);
                throw exception;
            }
        }

        private void ExternalApplicationLoginDialog_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            if (!App.IsRunning) return;


        }

        private void OK_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            CloseDialog(DialogResult.Cancel);
        }

        private void buttonCancel_Click(object sender, System.Windows.RoutedEventArgs e)
        {
        }
    }
}
