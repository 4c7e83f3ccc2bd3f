/*
 * Runs the automatic repair by reusing the full install routine, passing in this task instance,
 * once the shared task initialisation succeeds; any failure is recorded as an issue instead of
 * being thrown.
 */
using TeldaLin.Assist.Client.Utilities;
using TeldaLin.Assist.Core;

namespace TeldaLin.Assist.Addon.Bureau
{
    /// <summary>
    /// The installation task which does the repair.
    /// </summary>
    public class RepairTask : BureauBaseTask
    {
        #region Public properties

        public override TaskType TaskType
        {
            get { return TaskType.AutomaticRepairTask; }
        }
        #endregion

        #region Public methods

        /// <summary>
        /// The logger and globalState parameters are not used; errors go to the static Logger and
        /// to the GlobalState singleton.
        /// </summary>
        public override void Perform(Logger logger, GlobalState globalState)
        {
            if (!CommonTaskFunctions.InitTask()) { return; }

            try
            {
                InstallTask.PerformInstall(this);
            }
            catch (System.Exception ex)
            {
                Logger.LogError($"Exception during repair.\n{ex}");
                // Exceptions become an UnexplainedError issue with code 6, so the caller sees
                // failure only through the GlobalState results.
                GlobalState.Instance.Results.Issues.Add(IssueFactory.CreateIssue(IssueType.UnexplainedError, 6));
            }
        }
        #endregion
    }
}
