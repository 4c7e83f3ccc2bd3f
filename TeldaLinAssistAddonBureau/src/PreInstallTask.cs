/*
 * Runs the Bureau preinstall check: after the shared task initialisation succeeds, it converts the
 * major part of any upgrade-from version to a number and then looks for an existing Bureau data
 * share.
 */
using System;


using TeldaLin.Assist.Core;
using TeldaLin.Assist.Client.Utilities;




namespace TeldaLin.Assist.Addon.Bureau
{
    /// <summary>
    /// A task that performs a preinstall check.
    /// </summary>
    public class PreInstallTask : BureauBaseTask
    {
        public override TaskType TaskType
        {
            get { return TaskType.BureauPreInstall; }
        }

        public override void Perform(Logger logger, GlobalState globalState)
        {
            if (!CommonTaskFunctions.InitTask())
            {
                return;
            }

            try
            {
                if (!string.IsNullOrEmpty(GlobalState.Instance.UpgradeFrom))
                {
                    // The parsed number is discarded; a non-numeric major part, as in x.1, throws
                    // here and skips the share search.
                    Convert.ToInt32(GlobalState.Instance.UpgradeFrom.Split('.')[0].TrimStart(new char[]{'0'}));
                }


                CommonTaskFunctions.FindExistingBureauDataShare();

            }
            catch (Exception Ex)
            {
                Logger.LogError("Exception during preinstall.\n{0}", Ex.ToString());
                // Any exception records an unexplained-error issue with code 4.
                GlobalState.Instance.Results.Issues.Add(IssueFactory.CreateIssue(IssueType.UnexplainedError, 4));
            }
        }
    }
}
