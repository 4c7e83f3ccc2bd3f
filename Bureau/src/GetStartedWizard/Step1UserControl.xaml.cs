/*
 * Runs the wizard step that sets the bureau's start customer number. PrepareStep takes the stored
 * number from App.CurrentSession.Bureau and lets the user type one only when none is stored,
 * filling in 1000 as a default. DoStep writes the box back into the session bureau and sends that
 * bureau to the server through Bureaus.Update. The Continue button is enabled when the box is not
 * empty, checked both in PrepareStep and on every PLChangeStep.
 */
namespace Bureau.GetStartedWizard
{
	#region USING
	using System;
    using System.Windows;
    using System.Windows.Controls;
    using Util.DataTypeExtension;
	#endregion USING

	public partial class Step1UserControl : StepBaseUserControl
	{
        public double DialogWidth
        {
            get { return mainDialog.Width; }
            set { mainDialog.Width = value; }
        }

        public double DialogHeight
        {
            get { return mainDialog.Height; }
            set { mainDialog.Height = value; }
        }

		public Step1UserControl()
		{
			try
			{
				this.InitializeComponent();
			}
			catch (Exception ex)
			{
				Util.Diagnostics.Debug.ExceptionAlert(ex);
				throw ex;
			}
		}

        internal override bool IsSkipable
        {
            get { return false; }
        }

        internal override void PrepareStep()
        {
            startCustomerNo.Text = App.CurrentSession.Bureau.StartCustomerNo;
            // The enable and visibility checks must run before the default is filled in, because
            // they test whether a number was stored. If they came after it, the panel would always
            // collapse and the box would always be disabled.
            startCustomerNo.IsEnabled = startCustomerNo.Text.IsEmpty();
            StartCustomerNoPanel.Visibility = startCustomerNo.Text.IsEmpty() ? Visibility.Visible : Visibility.Collapsed;

            if (startCustomerNo.Text.IsEmpty())
            {
                startCustomerNo.Text = "1000";
            }

            // By this point the box holds either the stored number or the default, so this enables
            // Continue on entry.
            mainDialog.buttonContinue.IsEnabled = !startCustomerNo.Text.IsEmpty();

            base.PrepareStep();
        }

        internal override StepType DoStep()
        {
            // PrepareForUpdate is called before the property changes and before the bureau is
            // sent.
            App.CurrentSession.Bureau.PrepareForUpdate();
            App.CurrentSession.Bureau.StartCustomerNo = startCustomerNo.Text;

            // The step always advances, because Validate accepts everything and nothing here
            // checks the text.
            App.BureauServerAPI.Bureaus.Update(App.CurrentSession.Bureau);
            
            return StepType.Step;
        }

		internal override bool  Validate()
		{
			return true;
		}

        public override void HandleFocus()
        {
            // After PrepareStep the box is not empty, so focus goes to the box only if the user
            // has cleared it.
            if (startCustomerNo.Text.IsEmpty())
            {
                startCustomerNo.Focus();
            }
            else
            {
                base.HandleFocus();
            }
        }

		public override void PLChangeStep(object sender, RoutedEventArgs e)
		{
			mainDialog.buttonContinue.IsEnabled = !startCustomerNo.Text.IsEmpty();
		}
	}
}
