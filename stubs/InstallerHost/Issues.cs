// Stand-in for the installer host's issue model (TeldaLin.Assist.Core: BaseIssue, IssueSeverity, ...); see README, stubs/InstallerHost.
using System.Collections.Generic;

namespace TeldaLin.Assist.Core
{
    public enum IssueSeverity
    {
        Info,
        Success,
        Recommendation,
        Warning,
        Critical,
        Error = Critical
    }

    public enum IssueProductId
    {
        COMMON_ID = 0,
        BUREAU_ID = 21
    }

    public interface IDiscoveredIssue
    {
        IssueSeverity Severity { get; }
        string Title { get; }
        string Description { get; }
        string Solution { get; }
        List<string> DetailsList { get; }
        string GetIdText();
    }

    public class BaseIssue : IDiscoveredIssue
    {
        public IssueProductId ProductId { get; set; }
        public int Id { get; set; }
        public List<int> SubIDs { get; } = new List<int>();
        public IssueSeverity Severity { get; set; }
        public string Title { get; set; } = string.Empty;
        public string Description { get; set; } = string.Empty;
        public string Solution { get; set; } = string.Empty;
        public List<string> DetailsList { get; } = new List<string>();

        /// <summary>Product, issue and sub ids as support sees them, e.g. "21-3-2".</summary>
        public string GetIdText()
        {
            var parts = new List<string> { ((int)ProductId).ToString(), Id.ToString() };
            SubIDs.ForEach(s => parts.Add(s.ToString()));
            return string.Join("-", parts);
        }
    }
}
