// Stand-in for the installer host's common issues (TeldaLin.Assist.Client.Utilities.CommonIssues); see README, stubs/InstallerHost.
using TeldaLin.Assist.Core;

namespace TeldaLin.Assist.Client.Utilities.CommonIssues
{
    /// <summary>Issues the host's own checks raise for every product.</summary>
    public enum CommonIssueType
    {
        InsufficientMemory = 1,
        MissingServicePack = 2
    }

    public static class CommonIssueFactory
    {
        public static BaseIssue CreateIssue(CommonIssueType issueType, int occurenceCode)
        {
            var issue = new BaseIssue { ProductId = IssueProductId.COMMON_ID, Id = (int)issueType, Severity = IssueSeverity.Warning };
            switch (issueType)
            {
                case CommonIssueType.InsufficientMemory:
                    issue.Title = "För lite minne";
                    issue.Description = "Datorn har mindre än 1 GB arbetsminne.";
                    issue.Solution = "Utöka datorns arbetsminne.";
                    break;
                case CommonIssueType.MissingServicePack:
                    issue.Title = "Service pack saknas";
                    issue.Description = "Windows Vista saknar service pack.";
                    issue.Solution = "Installera det senaste service packet för Windows Vista.";
                    break;
            }
            issue.SubIDs.Add(occurenceCode);
            Logger.LogWarning("Issue {0} created.", issue.GetIdText());
            return issue;
        }
    }
}
