/*
 * Hands a backup folder under the machine-wide common application data directory to
 * SqlServerUtility.SqlBackupDelete, and sets the SqlBackupDelete GUI section to Running before the
 * call and to Done after it.
 */
using TeldaLin.Assist.Client.Utilities;
using TeldaLin.Assist.Core;

namespace TeldaLin.Assist.Addon.Bureau
{
    public class SQLBackupDeleteTask : BureauBaseTask
    {
        public override TaskType TaskType
        {
            get { return TaskType.SqlBackupDelete; }
        }

        /// <summary>
        /// Deletes the database backups in the common application data folder.
        /// </summary>
        public override void Perform(Logger logger, GlobalState globalState)
        {
            // When InitTask returns false, the task exits before changing any status.
            if (!CommonTaskFunctions.InitTask()) { return; }
            try
            {
                SetStatus(GUI.SectionSqlBackupDelete, StatusTypes.Running);
                // The path is built by plain concatenation, so the folder name carries its own
                // leading backslash.
                SqlServerUtility.SqlBackupDelete(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData) + @"\Visma database backup", true);
                SetStatus(GUI.SectionSqlBackupDelete, StatusTypes.Done);
            }
            catch (System.Exception ex)
            {
                // After an exception the section stays Running, because Done is set only after a
                // successful call, and an UnexplainedError issue with code 4 is recorded.
                Logger.LogError($"Exception during SqlBackupdelete.\n{ex}");
                GlobalState.Instance.Results.Issues.Add(IssueFactory.CreateIssue(IssueType.UnexplainedError, 4));
            }
        }
    }
}
