/*
 * Wraps the Windows Forms open, save and folder dialogs, and the system double-click time, in
 * classes of their own, so callers work with plain properties and this namespace's DialogResult.
 * Each ShowDialog builds a new Windows Forms dialog and copies the properties into it, turning
 * null strings into empty ones. It then shows the dialog modally and casts the result to the local
 * enum. The chosen path is written back only on OK, and the `using` block disposes the dialog when
 * it returns, whatever the result.
 */
using System.Windows.Forms;

namespace WinFormsUtil.CommonDialogs
{
    /// <summary>
    /// The result of one of the common dialogs below; the values are those of Windows Forms.
    /// </summary>
    public enum DialogResult
    {
        /// <summary>
        /// Each member has the numeric value of its Windows Forms counterpart, so the casts in
        /// ShowDialog map results one to one without a lookup; changing a value here would mis-map
        /// results.
        /// </summary>
        None = System.Windows.Forms.DialogResult.None,
        OK = System.Windows.Forms.DialogResult.OK,
        Cancel = System.Windows.Forms.DialogResult.Cancel,
        Abort = System.Windows.Forms.DialogResult.Abort,
        Retry = System.Windows.Forms.DialogResult.Retry,
        Ignore = System.Windows.Forms.DialogResult.Ignore,
        Yes = System.Windows.Forms.DialogResult.Yes,
        No = System.Windows.Forms.DialogResult.No
    }

    /// <summary>
    /// Opens one existing file with the Windows Forms open dialog.
    /// </summary>
    public class OpenFileDialog
    {
        public string FileName { get; set; }
        public string InitialDirectory { get; set; }
        public string Filter { get; set; }
        public string Title { get; set; }
        public string DefaultExt { get; set; }

        public DialogResult ShowDialog()
        {
            using (System.Windows.Forms.OpenFileDialog dialog = new System.Windows.Forms.OpenFileDialog())
            {
                // Null properties are passed as empty strings, so an unset property reaches
                // Windows Forms as "" rather than null.
                dialog.FileName = FileName ?? string.Empty;
                dialog.InitialDirectory = InitialDirectory ?? string.Empty;
                dialog.Filter = Filter ?? string.Empty;
                dialog.Title = Title ?? string.Empty;
                dialog.DefaultExt = DefaultExt ?? string.Empty;
                DialogResult result = (DialogResult)dialog.ShowDialog();
                // On Cancel or any other result FileName keeps the value the caller set, so
                // callers must check the returned result rather than FileName alone.
                if (result == DialogResult.OK)
                    FileName = dialog.FileName;
                return result;
            }
        }
    }

    /// <summary>
    /// Asks for the name of a file to write with the Windows Forms save dialog.
    /// </summary>
    public class SaveFileDialog
    {
        /// <summary>
        /// Appends the default extension when none is typed, requires an existing folder and asks
        /// before overwriting. CreatePrompt and SupportMultiDottedExtensions stay false unless the
        /// caller sets them.
        /// </summary>
        public SaveFileDialog()
        {
            AddExtension = true;
            CheckPathExists = true;
            OverwritePrompt = true;
        }

        public string FileName { get; set; }
        public string InitialDirectory { get; set; }
        public string Filter { get; set; }
        public string Title { get; set; }
        public string DefaultExt { get; set; }
        public bool AddExtension { get; set; }
        public bool CheckPathExists { get; set; }
        public bool CreatePrompt { get; set; }
        public bool OverwritePrompt { get; set; }
        public bool SupportMultiDottedExtensions { get; set; }

        public DialogResult ShowDialog()
        {
            using (System.Windows.Forms.SaveFileDialog dialog = new System.Windows.Forms.SaveFileDialog())
            {
                dialog.FileName = FileName ?? string.Empty;
                dialog.InitialDirectory = InitialDirectory ?? string.Empty;
                dialog.Filter = Filter ?? string.Empty;
                dialog.Title = Title ?? string.Empty;
                dialog.DefaultExt = DefaultExt ?? string.Empty;
                dialog.AddExtension = AddExtension;
                dialog.CheckPathExists = CheckPathExists;
                dialog.CreatePrompt = CreatePrompt;
                dialog.OverwritePrompt = OverwritePrompt;
                dialog.SupportMultiDottedExtensions = SupportMultiDottedExtensions;
                DialogResult result = (DialogResult)dialog.ShowDialog();
                if (result == DialogResult.OK)
                    FileName = dialog.FileName;
                return result;
            }
        }
    }

    /// <summary>
    /// Picks a folder with the Windows Forms folder browser.
    /// </summary>
    public class FolderBrowserDialog
    {
        public string SelectedPath { get; set; }
        public string Description { get; set; }

        public DialogResult ShowDialog()
        {
            using (System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog())
            {
                // A preset SelectedPath is the folder the browser starts at; it is replaced only
                // when the user confirms with OK.
                dialog.SelectedPath = SelectedPath ?? string.Empty;
                dialog.Description = Description ?? string.Empty;
                DialogResult result = (DialogResult)dialog.ShowDialog();
                if (result == DialogResult.OK)
                    SelectedPath = dialog.SelectedPath;
                return result;
            }
        }
    }

    /// <summary>
    /// Lets callers read a system setting without referencing Windows Forms themselves.
    /// </summary>
    public static class SystemInformationUtil
    {
        /// <summary>
        /// The longest time between the two clicks of a double click, as the system is set.
        /// </summary>
        public static int GetMouseDoubleClickTimeMs()
        {
            // Returned in milliseconds, as SystemInformation reports it, so the value follows the
            // user's mouse settings.
            return SystemInformation.DoubleClickTime;
        }
    }
}
