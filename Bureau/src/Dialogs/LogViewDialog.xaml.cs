using WPFUtil.Dialog;

namespace Bureau.Dialogs
{
    /// <summary>
    /// Shows the text of one log file, read-only, under the file's name.
    /// </summary>
    public partial class LogViewDialog : Dialog
    {
        public LogViewDialog(string fileName, string text)
        {
            InitializeComponent();
            Title = fileName;
            logText.Text = text;
        }
    }
}
