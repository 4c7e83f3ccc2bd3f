/*
 * Shows a confirmation step before an online connection is removed. On load it writes InvokeInText
 * into the header together with a fixed warning text, and Continue closes the dialog with OK.
 * InvokeInText must therefore be set before the dialog is shown.
 */
namespace Bureau.Dialogs
{
    using System;
    using System.Windows;
    
    using BureauServer.BusinessObjects;
    using BureauUtil;
    using WPFUtil.Enums;
    using Util;
    using Util.DataTypeExtension;
    using Util.Diagnostics;

    /// <summary>
    /// Interaction logic for OnlineAdvancedStepTwoDialog.xaml
    /// </summary>
    public partial class OnlineAdvancedStepTwoDialog
    {
        /// <summary>
        /// Read only in Loaded, so setting it later has no effect; string.Format turns a null value
        /// into empty text.
        /// </summary>
        public string InvokeInText;

        public OnlineAdvancedStepTwoDialog()
        {
            // A failure while building the XAML is reported through Debug.ExceptionAlert and then
            // rethrown, so the caller still gets the exception.
            try
            {
                InitializeComponent();
            }
            catch (Exception e)
            {
                Debug.ExceptionAlert(e);
                throw;
            }
        }

        private void OnlineAdvancedStepTwoDialog_Loaded(object sender, RoutedEventArgs e)
        {
            // When App.IsRunning is false, the labels keep whatever the XAML defines.
            if (!App.IsRunning) 
                return;

            lblHeader.Content = string.Format("Ta bort {0} koppling till Vismas internettjänster", InvokeInText);

            lblInfoText.Content = "Om du tar bort denna koppling kommer Vismas internettjänster att\nförändras. I vissa fall kan även andra produkter, som t ex löneprogrammet\npåverkas.\n\nKontakta gärna supporten på Visma Ralverel AB innan du fortsätter,\ntelefon 012-345 67 89.";
        }

        private void Continue_Click(object sender, RoutedEventArgs e)
        {
            CloseDialog(DialogResult.OK);
        }


        public override bool PLQueryChange(object sender, RoutedEventArgs e)
        {
            if (!base.PLQueryChange(sender, e))
                return false;

            return true;
        }

        public override void PLChange(object sender, RoutedEventArgs e)
        {
            base.PLChange(sender, e);
        }

        public override void PLRecalc(object sender, EventArgs e)
        {
        }
    }
}
