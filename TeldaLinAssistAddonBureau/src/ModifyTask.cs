/*
 * Implements the Bureau modify operation as a task that reports failure: once the shared task
 * initialisation succeeds, it marks the base-test section as working, logs an error, records an
 * unexplained-error issue with code 15 and marks the section as errored.
 */
using System;

using TeldaLin.Assist.Core;
using TeldaLin.Assist.Client.Utilities;

namespace TeldaLin.Assist.Addon.Bureau
{
    public class ModifyTask : BureauBaseTask
    {
        public override TaskType TaskType
        {
            get { return TaskType.BureauModify; }
        }

        public override void Perform(Logger logger, GlobalState globalState)
        {
            // A failed initialisation returns at once and leaves section status and issues
            // untouched.
            if (!CommonTaskFunctions.InitTask())
            {
                return;
            }

            try
            {
                base.SetStatus(GUI.SectionBaseTest, StatusTypes.Working);

                Logger.LogError("Task /modify is not implementet for Galbemex Bureau.");
                GlobalState.Instance.Results.Issues.Add(IssueFactory.CreateIssue(IssueType.UnexplainedError, 15));

                base.SetStatus(GUI.SectionBaseTest, StatusTypes.Error);
            }
            catch (Exception Ex)
            {
                // An exception records issue code 3 instead of 15, so the results tell the normal
                // failure path apart from an unexpected one.
                Logger.LogError("Exception during modify.\n{0}", Ex.ToString());
                GlobalState.Instance.Results.Issues.Add(IssueFactory.CreateIssue(IssueType.UnexplainedError, 3));
            }
        }
    }
}
