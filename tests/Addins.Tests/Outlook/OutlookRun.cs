using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;
using Xunit;

namespace Addins.Tests.Outlook
{
    [CollectionDefinition("Outlook", DisableParallelization = true)]
    public class OutlookCollection
    {
    }

    /// <summary>
    /// One run of Outlook with the add-in loaded at its start, Bureau's drop folder emptied, and
    /// the message boxes the add-in shows closed and collected.
    /// </summary>
    public sealed class OutlookRun : IDisposable
    {
        /// <summary>003's assembly product: the name the add-in looks for and builds its drop folder from.</summary>
        public const string Product = "Galbemex Byråstöd";

        public const string ButtonCaption = "Kopiera till " + Product;

        public static readonly string DropDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), @"BRANELIA\" + Product + @"\DropCorrNote");

        /// <summary>The drop folder's top folder (MONO_IOMAP turns the backslashes into folders).</summary>
        private static readonly string DropRoot = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "BRANELIA");

        private static readonly FieldInfo messageText = typeof(MessageBox).GetNestedType("MessageBoxForm", BindingFlags.NonPublic).GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);

        private readonly List<int> bureaus = new List<int>();
        private readonly System.Windows.Forms.Timer closer = new System.Windows.Forms.Timer { Interval = 50 };
        private readonly bool dropRootCreated = !Directory.Exists(DropRoot);
        private readonly string tempDir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "bureau-" + Guid.NewGuid().ToString("N"))).FullName;

        public readonly ApplicationClass Outlook = new ApplicationClass();
        public readonly COMAddIn AddIn;
        public readonly List<string> Messages = new List<string>();

        public OutlookRun()
        {
            // The trace log goes under the application data: this run's temp folder, not the user's.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", tempDir);
            // Bureau makes the drop folder when its main window opens.
            Directory.CreateDirectory(DropDir);
            foreach (var file in Directory.GetFiles(DropDir))
            {
                File.Delete(file);
            }
            Outlook.ActiveExplorer().ClearSelection();
            AddIn = new COMAddIn(Outlook, typeof(BureauOutlookAddin.Connect));
            AddIn.Startup();

            // Mono's MessageBox is a form of this thread: read its text and close it.
            closer.Tick += (sender, e) =>
            {
                foreach (var form in System.Windows.Forms.Application.OpenForms.Cast<Form>().ToList())
                {
                    if (!form.InvokeRequired && form.GetType().DeclaringType == typeof(MessageBox))
                    {
                        Messages.Add((string)messageText.GetValue(form));
                        form.Close();
                    }
                }
            };
            closer.Start();
        }

        public CommandBarControls StandardBar
        {
            get { return Outlook.ActiveExplorer().CommandBars["Standard"].Controls; }
        }

        public MailItemClass Select(string subject, string body, DateTime received)
        {
            var mail = new MailItemClass { Subject = subject, Body = body, ReceivedTime = received, To = "byran@example.com", SenderName = "Anna Kund", SenderEmailAddress = "anna@example.com" };
            Outlook.ActiveExplorer().AddToSelection(mail);
            return mail;
        }

        /// <summary>The user clicks the add-in's button.</summary>
        public void Click()
        {
            StandardBar[ButtonCaption].Execute();
        }

        /// <summary>
        /// Starts a process that the add-in takes for Bureau: named Bureau, its main module carrying
        /// Bureau's product. Mono reads a process's main module from /proc/PID/exe, so the process
        /// runs /bin/sleep bound over a file Bureau.exe with that product, in its own mount namespace.
        /// </summary>
        public void StartBureau()
        {
            string exe = Path.Combine(tempDir, "Bureau.exe");
            if (!File.Exists(exe))
            {
                var assembly = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName("Bureau"), AssemblyBuilderAccess.Save, tempDir);
                assembly.DefineDynamicModule("Bureau.exe", "Bureau.exe");
                assembly.DefineVersionInfoResource(Product, "1.0", null, null, null);
                assembly.Save("Bureau.exe");
            }
            // Started through a shell that leaves it behind, and watched through /proc only: Mono
            // keeps the name that it first saw for a process, and names its own children by the
            // file it started (unshare), whatever they exec later.
            string script = string.Format("unshare -m sh -c 'mount --bind /bin/sleep {0} && exec {0} 600' </dev/null >/dev/null 2>&1 & echo $!", exe);
            int id = int.Parse(Shell(script));
            bureaus.Add(id);
            string cmdline = "/proc/" + id + "/cmdline";
            for (int i = 0; i < 100 && !(File.Exists(cmdline) && File.ReadAllText(cmdline).StartsWith(exe)); i++)
            {
                Thread.Sleep(50);
            }
            Assert.StartsWith(exe, File.ReadAllText(cmdline));
        }

        private static string Shell(string script)
        {
            var shell = Process.Start(new ProcessStartInfo("sh", "-c \"" + script + "\"") { UseShellExecute = false, RedirectStandardOutput = true });
            string output = shell.StandardOutput.ReadToEnd().Trim();
            shell.WaitForExit();
            return output;
        }

        public void Dispose()
        {
            closer.Stop();
            closer.Dispose();
            if (AddIn.Connect)
            {
                AddIn.Shutdown();
            }
            Outlook.Quit();
            foreach (int id in bureaus)
            {
                Shell("kill " + id);
                for (int i = 0; i < 100 && Directory.Exists("/proc/" + id); i++)
                {
                    Thread.Sleep(50);
                }
            }
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", null);
            Directory.Delete(tempDir, true);
            if (dropRootCreated && Directory.Exists(DropRoot))
            {
                Directory.Delete(DropRoot, true);
            }
            else
            {
                foreach (var file in Directory.GetFiles(DropDir))
                {
                    File.Delete(file);
                }
            }
        }
    }
}
