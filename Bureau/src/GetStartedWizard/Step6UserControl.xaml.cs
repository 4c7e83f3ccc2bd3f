/*
 * Defines the wizard's last step, which can never be skipped. Preparing it shows the print button,
 * disables cancel, hides skip, fills the dialog's print message from the log handler and saves the
 * log to disk. Performing it gives this control a fresh GetStartedData.
 */
namespace Bureau.GetStartedWizard
{
    using System.Windows;

    /// <summary>
    /// Interaction logic for Step6UserControl.xaml
    /// </summary>
    public partial class Step6UserControl : StepBaseUserControl
    {
        internal override bool IsSkipable => false;

        public Step6UserControl()
        {
            try
            {
                this.InitializeComponent();
            }
            catch (System.Exception exception)
            {
                // Shows the failure, then rethrows so that construction still fails.
                Util.Diagnostics.Debug.ExceptionAlert(exception);
                throw exception;
            }
        }
        internal override void PrepareStep()
        {
            this.mainDialog.buttonPrint.Visibility = Visibility.Visible;
            this.mainDialog.buttonCancel.IsEnabled = false;
            this.mainDialog.buttonSkip.Visibility = Visibility.Hidden;

            this.mainDialog.PrintMessage = this.GetStartedData.LogHandler.PrintLog(this.log);
            this.GetStartedData.SaveLogOnDisk();
        }

        internal override StepType DoStep()
        {
            // Only this control's property changes; DataContext and other steps keep the object
            // passed to Init.
            this.GetStartedData = new GetStartedData();

            return StepType.Step;
        }

        internal override bool Validate()
        {
            return true;
        }

        public override void HandleFocus()
        {
            base.HandleFocus();
        }
        public override void PLChangeStep(object sender, RoutedEventArgs e)
        {
        }
    }
}
