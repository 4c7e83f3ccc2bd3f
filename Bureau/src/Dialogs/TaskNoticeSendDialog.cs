using System.Windows;

namespace Bureau.Dialogs
{
    /// <summary>
    /// Asks where the task notice file goes: through the tax agency's file transfer service or
    /// onto other media (SRUPath). It is the first step of the respite send, with the task
    /// notice's own title and texts.
    /// </summary>
    public class TaskNoticeSendDialog : IncomeTaxRespiteSendCreateStepOneDialog
    {
        public TaskNoticeSendDialog()
            : base(true)
        {
            Loaded += TaskNoticeSendDialog_Loaded;
        }

        private void TaskNoticeSendDialog_Loaded(object sender, RoutedEventArgs e)
        {
            if (!App.IsRunning)
                return;

            Title = "Skapa uppdragsanmälan";
            txtblInfoHeaderRespite.Text = "Skapa fil för uppdragsanmälan.";
            lblSendViaRespite.Content = "Skicka uppdragsanmälan via:";
        }

        public override string GetHelpPath(string helpPath)
        {
            return helpPath + "uppdragsanmälan";
        }
    }
}
