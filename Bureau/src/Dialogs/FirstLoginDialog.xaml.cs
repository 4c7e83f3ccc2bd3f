/*
 * A startup dialog that asks whether to open the training bureau or create a new one, given a flag
 * saying whether a training database exists. Choosing training sets OpenTrainingBureau and closes
 * with OK, but only when that database exists; otherwise an error is shown and the dialog stays
 * open. Creating closes with OK and the flag false. Cancel resets the server API's session data
 * and closes with Cancel, so callers tell the outcomes apart by DialogResult plus
 * OpenTrainingBureau.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using WPFUtil.Message;
using WPFUtil.Dialog;
using Bureau.BureauUtil;
using WPFUtil.Enums;
using Util.Assembly;

namespace Bureau.Dialogs
{
    /// <summary>
    /// Interaction logic for FirstLoginDialog.xaml
    /// </summary>
    public partial class FirstLoginDialog : Dialog
    {
        public bool OpenTrainingBureau { get; set; }
        private bool TrainingDatabaseExists { get; set; }

        public FirstLoginDialog(bool trainingDatabaseExists)
        {
            try
            {
                InitializeComponent();
                if (!App.IsRunning || HelpUtil.IsDuringGenerateHelpIdFile)
                    return;

                this.Title = AssemblyInfo.EntryAssemblyProduct;
                
                // The flag starts false, so only the training button can leave it true.
                OpenTrainingBureau = false;
                this.TrainingDatabaseExists = trainingDatabaseExists;

            }
            catch (Exception ex)
            {
                Util.Diagnostics.Debug.ExceptionAlert(ex);
                throw ex;
            }
        }

        private void FirstLoginDialog_Loaded(object sender, RoutedEventArgs e)
        {
            if (!App.IsRunning)
                return;


        }


        
        private void OpenTrainingBureau_Click(object sender, RoutedEventArgs e)
        {
            // The dialog stays open here, so the user can still create a bureau or cancel.
            if (!TrainingDatabaseExists)
            {
                Message.Error("Det finns inget övningsbolag att öppna. Prova att skapa en ny byrå istället.");
                return;
            }

            OpenTrainingBureau = true;

            this.CloseDialog(DialogResult.OK);
        }

        private void CreateBureau_Click(object sender, RoutedEventArgs e)
        {
            OpenTrainingBureau = false;
            this.CloseDialog(DialogResult.OK);
        }

        public override bool PLQueryChange(object sender, RoutedEventArgs e)
        {
            bool cancel = base.PLQueryChange(sender, e);

            // Both branches return the base result unchanged: false stays false and true stays
            // true.
            if (cancel == false)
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

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            // Session data is reset before closing, so a cancelled first login leaves nothing of
            // it behind in the server API.
            App.BureauServerAPI.ResetSessionData();
            this.CloseDialog(DialogResult.Cancel);
        }
    }
}
