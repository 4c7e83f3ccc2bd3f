/*
 * Base class for each wizard step control. Init links a step to the dialog and the shared data,
 * makes the data its binding context, adds the step to the dialog's Steps list and then runs the
 * overridable Init hook. Subclasses override the prepare, do, cancel, skip and validate hooks,
 * whose defaults do nothing, return Step or accept. LogWidth, LogHeight and HandleFocus read the
 * dialog, so they need Init to have run.
 */
namespace Bureau.GetStartedWizard
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    public class StepBaseUserControl : UserControl
    {
        protected Bureau.Dialogs.GetStartedWizardDialog mainDialog;
        public Visibility SkipButtonVisibility;

        public GetStartedData GetStartedData { get; set; }

        public double LogWidth
        {
            get
            {
                // Example: a dialog 600 wide gives 580.
                return this.mainDialog.Width - 20.0;
            }
        }

        public double LogHeight
        {
            get
            {
                return this.mainDialog.Height - 50.0;
            }
        }

        public enum StepType
        {
            NoStep,
            Step,
            Skip
        }

        internal void Init(Bureau.Dialogs.GetStartedWizardDialog mainDialog, GetStartedData getStartedData)
        {
            // When the app is not running, mainDialog stays null and the step is not registered.
            if (!App.IsRunning)
                return;

            this.mainDialog = mainDialog;
            this.GetStartedData = getStartedData;
            this.DataContext = this.GetStartedData;
            this.SkipButtonVisibility = Visibility.Collapsed;
            // Registration comes before the subclass hook, so the hook already sees mainDialog and
            // GetStartedData.
            this.mainDialog.Steps.Add(this);
            this.Init();
        }

        internal virtual bool IsSkipable { get { return false; } }
        internal virtual void Init() { }
        internal virtual void PrepareStep() { }
        internal virtual StepType DoStep() { return StepType.Step; }
        internal virtual void CancelStep() { }
        internal virtual void SkipStep() { }
        internal virtual bool Validate() { return true; }

        public virtual void HandleFocus()
        {
            // Focus goes to continue, then skip, then cancel, whichever is enabled first.
            if (this.mainDialog.buttonContinue.IsEnabled)
            {
                this.mainDialog.buttonContinue.Focus();
            }
            else if (this.mainDialog.buttonSkip.IsEnabled)
            {
                this.mainDialog.buttonSkip.Focus();
            }
            else
            {
                this.mainDialog.buttonCancel.Focus();
            }
        }

        public virtual void PLChangeStep(object sender, RoutedEventArgs e) { }

        protected void AddErrorDescription(string propertyName, string errorText)
        {
        }

        internal void SetFocusToFirstControl()
        {
            // Any exception from layout or focus moving is swallowed, and focus stays where it
            // was.
            try
            {
                this.UpdateLayout();
                this.MoveFocus(new TraversalRequest(FocusNavigationDirection.First));
            }
            catch { }
        }
    }
}
