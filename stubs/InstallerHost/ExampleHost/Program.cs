// Example host (stand-in for the installer host program): runs one task of the add-on with a logger and the global state, then prints the results; see README, stubs/InstallerHost.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using TeldaLin.Assist.Core;

namespace TeldaLin.Assist.ExampleHost
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            string addon = Option(args, "/addon:") ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TeldaLinAssistAddonBureau.dll");
            var tasks = Assembly.LoadFrom(addon).GetTypes()
                .Where(t => typeof(BaseTask).IsAssignableFrom(t) && !t.IsAbstract)
                .Select(t => (BaseTask)Activator.CreateInstance(t)).ToList();
            string taskName = args.FirstOrDefault(a => !a.StartsWith("/"));
            BaseTask task = tasks.FirstOrDefault(t => string.Equals(t.TaskType.ToString(), taskName, StringComparison.OrdinalIgnoreCase));
            if (task == null)
            {
                Console.WriteLine("Usage: ExampleHost.exe <task> [/upgrade:<from version>] [/addon:<add-on dll>] [/allerrors] [/launchedbyclient]");
                Console.WriteLine("Tasks: " + string.Join(", ", tasks.Select(t => t.TaskType)));
                return 2;
            }

            GlobalState state = GlobalState.Instance;
            state.SelectedTask = task;
            state.ProductTitle = "Galbemex Byråstöd";
            string upgradeFrom = Option(args, "/upgrade:");
            if (upgradeFrom != null)
            {
                state.LoadingMode = LoadingModes.Upgrade;
                state.UpgradeFrom = upgradeFrom;
            }

            task.Perform(new Logger(Console.Out), state);

            Console.WriteLine();
            Console.WriteLine("Task {0}, install folder '{1}'", task.TaskType, task.InstallPath);
            foreach (var section in task.Sections)
            {
                Console.WriteLine("  {0,-30} {1}", section.Key, section.Value);
            }
            Console.WriteLine("Issues: {0}", state.Results.Issues.Count);
            foreach (IDiscoveredIssue issue in state.Results.Issues)
            {
                Console.WriteLine("  [{0}] {1} {2}: {3} {4}", issue.Severity, issue.GetIdText(), issue.Title, issue.Description, issue.Solution);
                issue.DetailsList.ForEach(d => Console.WriteLine("      " + d));
            }
            foreach (Control control in state.Results.SummaryControls)
            {
                PrintText(control);
            }
            Console.WriteLine("Finish label shown: {0}", state.Results.ShowFinishLabel);
            return state.Results.Issues.Any(i => i.Severity == IssueSeverity.Critical) ? 1 : 0;
        }

        private static void PrintText(Control control)
        {
            if (!string.IsNullOrEmpty(control.Text))
            {
                Console.WriteLine("Summary: " + control.Text);
            }
            foreach (Control child in control.Controls)
            {
                PrintText(child);
            }
        }

        private static string Option(string[] args, string prefix)
        {
            string arg = args.FirstOrDefault(a => a.StartsWith(prefix, StringComparison.OrdinalIgnoreCase));
            return arg?.Substring(prefix.Length);
        }
    }
}
