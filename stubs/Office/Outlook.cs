// Stand-in for Outlook's object model (Microsoft.Office.Interop.Outlook): see README, stubs/Office.
// One Outlook runs per process: every ApplicationClass joins it, as COM hands out the running Outlook.
// Its explorer holds the selection that its caller (a host, a test) builds with AddToSelection.
// MailItem.SaveAs writes a stand-in .msg file: plain UTF-8 text, not Outlook's file format.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.Outlook
{
    public enum OlSaveAsType
    {
        olMSG
    }

    public interface Application
    {
        Explorer ActiveExplorer();
        void Quit();
    }

    public class ApplicationClass : Application
    {
        private static readonly object sync = new object();
        private static Explorer running;
        private readonly Explorer explorer;

        public ApplicationClass()
        {
            lock (sync)
            {
                if (running == null)
                {
                    running = new Explorer();
                }
                explorer = running;
            }
        }

        public Explorer ActiveExplorer()
        {
            return explorer;
        }

        /// <summary>Ends the running Outlook; the next ApplicationClass starts a new one.</summary>
        public void Quit()
        {
            lock (sync)
            {
                if (running == explorer)
                {
                    running = null;
                }
            }
        }
    }

    public class Explorer
    {
        private readonly Selection selection = new Selection();
        private readonly CommandBars commandBars = new CommandBars("Standard");

        public Selection Selection
        {
            get { return selection; }
        }

        public CommandBars CommandBars
        {
            get { return commandBars; }
        }

        public void AddToSelection(object item)
        {
            selection.Items.Add(item);
        }

        public void ClearSelection()
        {
            selection.Items.Clear();
        }
    }

    /// <summary>The selected items, 1-based as Outlook's collections are.</summary>
    public class Selection
    {
        internal readonly List<object> Items = new List<object>();

        public int Count
        {
            get { return Items.Count; }
        }

        public object this[object Index]
        {
            get { return Items[Convert.ToInt32(Index) - 1]; }
        }
    }

    public interface _MailItem
    {
        string Subject { get; set; }
        string Body { get; set; }
        string To { get; set; }
        string SenderName { get; }
        string SenderEmailAddress { get; }
        DateTime ReceivedTime { get; }
        void SaveAs(string Path, object Type);
    }

    public interface MailItem : _MailItem
    {
    }

    /// <summary>
    /// A mail as its caller builds it. SaveAs writes a stand-in .msg file: not Outlook's compound
    /// file format but plain UTF-8 text, a header line per field, a blank line, then the body.
    /// </summary>
    public class MailItemClass : MailItem
    {
        public string Subject { get; set; }
        public string Body { get; set; }
        public string To { get; set; }
        public string SenderName { get; set; }
        public string SenderEmailAddress { get; set; }
        public DateTime ReceivedTime { get; set; }

        public void SaveAs(string Path, object Type)
        {
            if (!(Type is OlSaveAsType) || (OlSaveAsType)Type != OlSaveAsType.olMSG)
            {
                throw new ArgumentException("Only olMSG is supported by the Outlook stand-in.", "Type");
            }
            var text = new StringBuilder();
            text.Append("X-Format: Outlook stand-in message (stubs/Office)\r\n");
            text.Append("Subject: ").Append(Subject).Append("\r\n");
            text.Append("From: ").Append(SenderName).Append(" <").Append(SenderEmailAddress).Append(">\r\n");
            text.Append("To: ").Append(To).Append("\r\n");
            text.Append("Date: ").Append(ReceivedTime.ToString("o")).Append("\r\n");
            text.Append("\r\n");
            text.Append(Body);
            File.WriteAllText(Path, text.ToString(), Encoding.UTF8);
        }
    }
}
