// Stand-in for the installer host's task model (TeldaLin.Assist.Core): tasks, their section statuses and the global state; see README, stubs/InstallerHost.
using System.Collections.Generic;
using System.Windows.Forms;

namespace TeldaLin.Assist.Core
{
    public enum TaskType
    {
        Install,
        AutomaticRepairTask,
        BureauModify,
        BureauPreInstall,
        BureauPreUninstall,
        SqlBackupDelete
    }

    public enum StatusTypes
    {
        Pending,
        Running,
        Working,
        Performing,
        OK,
        Success,
        Done,
        SkippedOnFailure,
        Warning,
        Error
    }

    public static class Status
    {
        /// <summary>
        /// Returns the worse of the two statuses: an error stays an error, and any finished status
        /// replaces a status that is still in progress.
        /// </summary>
        public static StatusTypes UpdateStatus(StatusTypes current, StatusTypes update)
        {
            return Rank(update) >= Rank(current) ? update : current;
        }

        private static int Rank(StatusTypes status)
        {
            switch (status)
            {
                case StatusTypes.Error: return 3;
                case StatusTypes.Warning: return 2;
                case StatusTypes.Pending:
                case StatusTypes.Running:
                case StatusTypes.Working:
                case StatusTypes.Performing: return 0;
                default: return 1;
            }
        }
    }

    public enum LoadingModes
    {
        Normal,
        Upgrade
    }

    /// <summary>
    /// A task the host runs. The host sets it as GlobalState.Instance.SelectedTask and calls Perform.
    /// </summary>
    public abstract class BaseTask
    {
        public abstract TaskType TaskType { get; }

        public virtual string InstallPath { get; set; }

        /// <summary>The sections in the order they were first reported, with their last status.</summary>
        public Dictionary<string, StatusTypes> Sections { get; } = new Dictionary<string, StatusTypes>();

        public abstract void Perform(Logger logger, GlobalState globalState);

        public void SetStatus(string section, StatusTypes status)
        {
            Sections[section] = status;
            Logger.LogDebug("Section '{0}': {1}", section, status);
        }
    }

    public class TaskResults
    {
        public List<IDiscoveredIssue> Issues { get; } = new List<IDiscoveredIssue>();

        public List<Control> SummaryControls { get; } = new List<Control>();

        public bool ShowFinishLabel { get; set; } = true;
    }

    public class GlobalState
    {
        public static GlobalState Instance { get; set; } = new GlobalState();

        public TaskResults Results { get; } = new TaskResults();

        public BaseTask SelectedTask { get; set; }

        public TaskType SelectedTaskType
        {
            get { return SelectedTask.TaskType; }
        }

        public LoadingModes LoadingMode { get; set; }

        public bool IsUpgrade
        {
            get { return LoadingMode == LoadingModes.Upgrade; }
        }

        /// <summary>The version upgraded from, e.g. "012.3"; empty when not an upgrade.</summary>
        public string UpgradeFrom { get; set; } = string.Empty;

        public string ProductTitle { get; set; }
    }
}
