/*
 * Adds a caption button to the Standard command bar of Outlook's active explorer and, when it is
 * clicked, hands the selected mails to a separately running desktop program through a drop folder
 * under the user's Documents folder. OnConnection stores the host application, OnStartupComplete
 * creates the button, and OnBeginShutdown deletes it. A click first passes a 3-second debounce, a
 * non-empty selection check and a check that exactly one matching instance of the receiving
 * program is running. It then clears any earlier hand-off, saves each selected MailItem as a .msg
 * through FileNameHelper, and writes an XML metadata file that lists those mails. The XML is
 * written under a temporary name and renamed at the end, so the metadata file name only appears
 * once writing has finished.
 */
using System;
using Microsoft.Office.Core;
using Extensibility;
using System.Runtime.InteropServices;
using Microsoft.Office.Interop.Outlook;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Xml;
using System.Diagnostics;
using System.Reflection;
using System.IO;
using System.Text;
using Util.DataTypeExtension;

namespace BureauOutlookAddin
{
	/// <summary>
	/// The object for implementing an Add-in.
	/// </summary>
	[ProgId("BureauOutlookAddin.Connect")]
	[Guid("1FC15D11-DA65-4A95-9B43-491EB94FD8E7")]
	public partial class Connect : IDTExtensibility2
	{
        /// <summary>
        /// Holds the fields of one selected mail that CreateDataSet writes out; FileName is the
        /// full path of the .msg copy saved into the drop folder.
        /// </summary>
        public class MailInfo
        {
            public string Subject;
            public string Body;
            public DateTime Date;
            public string SenderName;
            public string SenderEmailAddress;
            public string Receiver;
            public string FileName;
        };

        /// <summary>
        /// Set in OnConnection and cleared in OnDisconnection; OnStartupComplete reads the active
        /// explorer from it.
        /// </summary>
        private Microsoft.Office.Interop.Outlook.Application applicationObject;
        private object addInInstance;
        private Microsoft.Office.Core.CommandBarButton toolbarButton;
        private Microsoft.Office.Core.CommandBarButton _btnExport;
        private bool menyItemInserted;
        private String btnText = "Kopiera till Galbemex Byråstöd";
        /// <summary>
        /// Starts one hour in the past, so the debounce in OnToolbarButtonClick never rejects the
        /// first click.
        /// </summary>
        private DateTime previousButtonClick = DateTime.Now - new TimeSpan(1, 0, 0);   // -1h

        /// <summary>
		/// Implements the constructor for the Add-in object.
		/// </summary>
		public Connect()
		{
		}

        /// <summary>
        /// Implements the OnConnection method of
        /// the IDTExtensibility2 interface. Called when the add-in 
        /// is loaded
        /// </summary>
        /// <param name="application">
        /// Root object of the host application.
        /// </param>
        /// <param name="connectMode">
        /// Describes how the Add-in is being loaded.
        /// </param>
        /// <param name="addInInst">
        /// Object representing this Add-in.
        /// </param>
        public void OnConnection(object application, Extensibility.ext_ConnectMode connectMode,
             object addInInst, ref Array custom)
        {
            // The host passes its root object untyped; for this add-in it is cast to the Outlook
            // Application.
            applicationObject = (Microsoft.Office.Interop.Outlook.Application)application;
            addInInstance = addInInst;

            // Outlook calls OnStartupComplete itself only when the add-in loads at startup; for
            // any other connect mode the button is created here instead.
            if (connectMode != Extensibility.ext_ConnectMode.ext_cm_Startup)
            {
                OnStartupComplete(ref custom);
            }
        }

        /// <summary>
        /// Implements the OnDisconnection method of the IDTExtensibility2
        /// interface. Called when Add-In is unloaded. 
        /// </summary>
        /// <param name="disconnectMode">
        /// Describes how the Add-in is being unloaded.
        /// </param>
        public void OnDisconnection(Extensibility.ext_DisconnectMode disconnectMode, ref Array custom)
        {
            // On host shutdown Outlook has already called OnBeginShutdown, so the button is
            // removed here only when the add-in is unloaded some other way.
            if (disconnectMode != Extensibility.ext_DisconnectMode.ext_dm_HostShutdown)
            {
                OnBeginShutdown(ref custom);
            }

            applicationObject = null;
        }

        /// <summary>
        /// Implements the OnAddInsUpdate method of the IDTExtensibility interface.
        /// Receives notification that the collection of Add-ins has changed.
        /// </summary>
        public void OnAddInsUpdate(ref Array custom)
        {
        }

        /// <summary>
        /// Implements the OnStartupComplete method of the IDTExtensibility2 interface. Puts the
        /// copy button into the explorer's Standard command bar and wires its Click, so
        /// OnBeginShutdown has a button to delete. The button is temporary: Outlook drops it on exit.
        /// </summary>
        public void OnStartupComplete(ref Array custom)
        {
            object missing = Type.Missing;
            CommandBars commandBars = applicationObject.ActiveExplorer().CommandBars;
            // Controls.Add gets Type.Missing for type id, parameter and position, and true as the
            // last argument, which makes the button temporary.
            toolbarButton = (CommandBarButton)commandBars["Standard"].Controls.Add(MsoControlType.msoControlButton, missing, missing, missing, true);
            toolbarButton.Caption = btnText;
            toolbarButton.Style = MsoButtonStyle.msoButtonCaption;
            toolbarButton.Visible = true;
            // The button is kept in a field, so its COM wrapper stays referenced and this Click
            // subscription stays alive.
            toolbarButton.Click += new _CommandBarButtonEvents_ClickEventHandler(OnToolbarButtonClick);
        }

        public void applicationObject_ItemContextMenuDisplay(Microsoft.Office.Core.CommandBarButton CommandBar, Microsoft.Office.Interop.Outlook.Selection Selection)
        {
        }

        /// <summary>
		/// Implements the OnBeginShutdown method of the IDTExtensibility interface.
		/// Receives notification that the host application is being unloaded.
		/// </summary>
		public void OnBeginShutdown(ref Array custom)
		{
            object missingType = Type.Missing;
            // Requires OnStartupComplete to have run; otherwise toolbarButton is null and this
            // call throws.
            toolbarButton.Delete(missingType);            
            toolbarButton = null;
        }

        private void OnToolbarButtonClick(Microsoft.Office.Core.CommandBarButton cmdBarbutton, ref bool cancel)
        {
            // Debouncer
            var timeSpan = DateTime.Now - previousButtonClick;
            // Example: previous click at 10:00:00 and a new click at 10:00:02 gives 2 seconds, so
            // the click is rejected with a message. A negative span, such as after the clock is
            // set back, is let through.
            var time = timeSpan.TotalSeconds;
            if(time >= 0 && time < 3)
            {
                MessageBox.Show("En tidigare förfrågan om att importera korrespondens i Galbemex Byråstöd bearbetas för närvarande. Försök igen om en liten stund.", "Kopiera till Galbemex Byråstöd");
                return;
            }

            // The time is recorded before the later checks, so a click that fails them still
            // starts a new 3-second window.
            previousButtonClick = DateTime.Now;

            Microsoft.Office.Interop.Outlook.Application app = new ApplicationClass();

            if(app.ActiveExplorer().Selection.Count == 0)
            {
                MessageBox.Show("Markera ett eller flera e-postmeddelande och försök igen.", "Kopiera till Galbemex Byråstöd");
                return;
            }

            if(!BureauIsReadyToAcceptEmails())
            {
                return;
            }

            try
            {
                string bureauDir = GetBureauDir();
                
                string metaFileName = Path.Combine(bureauDir, "CorrInfo.dat");
                try
                {
                    // A metadata file from an earlier hand-off is still present. If it can be
                    // opened exclusively, the receiving program is taken not to be reading it, and
                    // the folder is cleared. If it cannot be opened, the import is reported as
                    // still running.
                    if (File.Exists(metaFileName))
                    {
                        FileStream fs = null;
                        try
                        {
                            // File.Open with only FileMode.Open requests read/write access and no
                            // sharing, so it fails while another process holds the file open.
                            fs = File.Open(metaFileName, FileMode.Open);
                        }
                        catch
                        {
                            MessageBox.Show("Import av korrespondens pågår redan i Galbemex Byråstöd.", "Kopiera till Galbemex Byråstöd");
                            return;
                        }
                        fs.Close();

                        EmptyDirectory(metaFileName);
                    }
                }
                catch (Exception)
                {
                    // Any other failure while checking or clearing the old hand-off ends the click
                    // without a message.
                    return;
                }

                List<MailInfo> items = new List<MailInfo>();

                // Outlook selection collections are indexed from 1 up to Count inclusive.
                for(int i = 1; i <= app.ActiveExplorer().Selection.Count; i++)
                {
                    var selectedItem = app.ActiveExplorer().Selection[i];

                    // Selected items that are not MailItem, such as meeting requests or contacts,
                    // are skipped and produce no entry.
                    var mail = selectedItem as MailItem;
                    if(mail != null)
                    {
                        MailInfo mailInfo = new MailInfo();
                        mailInfo.Subject         = mail.Subject;
                        mailInfo.Body            = mail.Body;
                        mailInfo.Date            = mail.ReceivedTime;
                        mailInfo.Receiver        = mail.To;
                        mailInfo.SenderName      = mail.SenderName;
                        mailInfo.SenderEmailAddress = mail.SenderEmailAddress;
                        // The mail is saved to disk here, before any XML exists. If a later step
                        // fails, the .msg files stay in the folder until the next successful
                        // clear.
                        mailInfo.FileName        = FileNameHelper.SaveOutlookItemToFile(bureauDir, mail);

                        items.Add(mailInfo);
                    }
                }

                // The selection held only non-mail items.
                if(items.Count() == 0)
                {
                    MessageBox.Show("Markera ett eller flera e-postmeddelande och försök igen.", "Kopiera till Galbemex Byråstöd");
                    return;
                }

                // CreateDataSet returns null when building the XML throws; the click then ends
                // silently.
                var xd = CreateDataSet(items);
                if (xd == null)
                {
                    return;
                }

                try
                {
                    // The XML is written to this temporary name first and renamed at the end, so a
                    // reader never sees a half-written metadata file.
                    string daFile = Path.Combine(bureauDir, "CorrInfo.da_");
                    FileStream fs = new FileStream(daFile, FileMode.Create);

                    // The writer is given ISO-8859-1 as its output encoding, and xd.Save declares
                    // that encoding in the XML header.
                    XmlTextWriter recordXml = new XmlTextWriter(fs, Encoding.GetEncoding("ISO-8859-1"));

                    xd.Save(recordXml);
                    recordXml.Close();

                    // File.Move throws if the metadata file already exists; the catch below shows
                    // that exception.
                    File.Move(daFile, metaFileName);
                    // Restarts the debounce window from the moment the hand-off completed.
                    previousButtonClick = DateTime.Now;
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.ToString(), "Kopiera till Galbemex Byråstöd");
                    return;
                }
            }
            catch (Exception)
            {
                // Exceptions not handled by the inner blocks are rethrown unchanged to the caller
                // of the Click event.
                throw;
            }
        }

        /// <summary>
        /// Deletes the given metadata file, then every file in the drop folder whose extension
        /// compares equal to .msg ignoring case. The first exception stops any further deletions
        /// and is discarded, including the one thrown when the folder does not exist.
        /// </summary>
        private void EmptyDirectory(string metaFileName)
        {
            try
            {
                string dir = GetBureauDir();

                File.Delete(metaFileName);
                var items = System.IO.Directory.GetFiles(dir);

                foreach (var file in items)
                {
                    var ext = System.IO.Path.GetExtension(file);

                    if (FileNameHelper.StrEq(ext, ".msg"))
                    {
                        File.Delete(file);
                    }
                }
            }
            catch(Exception)
            {
            }
        }

        /// <summary>
        /// Builds one column element of the form MailCol with a Name attribute and the value as its
        /// text. A null value or empty string yields an element with xsi:nil="true" and no content.
        /// For example, an empty subject becomes a MailCol with Name "Subject", nil set and no
        /// text. Non-string values such as a long are written in their XML text form.
        /// </summary>
        private XElement MailInfoElement(string fieldName, object Value)
        {
            XNamespace xsi = "http://www.w3.org/2001/XMLSchema-instance";

            if (Value == null || (Value is string && ((string)Value).Equals(string.Empty)))
            {

                return new XElement("MailCol", new XAttribute(xsi + "nil", "true"),
                    new XAttribute("Name", fieldName)
                );
            }

            return new XElement("MailCol", Value, new XAttribute("Name", fieldName));
        }

        /// <summary>
        /// Produces a root element that declares the xsi prefix. Under it is a Mails element
        /// carrying Version "1.0", holding one Mail element per item with seven MailCol children in
        /// a fixed order. The LINQ query is enumerated inside the XElement constructor, so any
        /// exception from MailInfoElement happens inside this try and turns into a null result.
        /// </summary>
        private XDocument CreateDataSet(List<MailInfo> mailItems)
        {
            XDocument xd = null;
            XNamespace xsi = "http://www.w3.org/2001/XMLSchema-instance";

            try
            {

                xd = new XDocument(
                    new XElement("BRANELIAInhouse",
                        new XAttribute(XNamespace.Xmlns + "xsi", "http://www.w3.org/2001/XMLSchema-instance"),
                        new XElement("Mails",
                            new XAttribute("Name", "Mails"),
                            new XAttribute("Version", "1.0"),
                            from mi in mailItems
                            select new XElement("Mail",
                                MailInfoElement("Subject", mi.Subject),
                                MailInfoElement("Body", mi.Body),
                                MailInfoElement("Date", mi.Date.Ticks),
                                MailInfoElement("SenderName", mi.SenderName),
                                MailInfoElement("SenderEmailAddress", mi.SenderEmailAddress),
                                MailInfoElement("Receiver", mi.Receiver),
                                MailInfoElement("FileName", mi.FileName)
                            )
                        )
                    )
                );
            }
            catch (Exception)
            {
                xd = null;
            }

            return xd;
        }

        private string GetBureauDir()
        {
            // SpecialFolder.Personal is the user's Documents folder; the drop folder is a fixed
            // path below it.
            return Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), @"BRANELIA\Galbemex Byråstöd\DropCorrNote");
        }

        /// <summary>
        /// Returns true only when exactly one process with the given name passes the product
        /// filter; zero or several matches show a message and return false. Any exception returns
        /// false without a message.
        /// </summary>
        private bool BureauIsReadyToAcceptEmails()
        {
            try
            {
                Process[] proc;
                Process.GetCurrentProcess();
                proc = Process.GetProcessesByName("Bureau");
                if(proc.Length > 0)
                {
                    List<Process> bProcList = new List<Process>();

                    foreach(var pro in proc)
                    {
                        try
                        {
                            // Modules[0] is normally the main executable. Processes whose modules
                            // cannot be read, for example because of access rights or bitness,
                            // throw here and are silently left out of the list.
                            if(pro.Modules.Count > 0 && pro.Modules[0].FileVersionInfo.ProductName.StrEq("Galbemex Byråstöd"))
                            {
                                bProcList.Add(pro);
                            }
                        }
                        catch{}
                    }

                    // When no process had the name, proc is already empty and the count checks
                    // below handle it unchanged.
                    proc = bProcList.ToArray();
                }

                if(proc.Count() == 0)
                {
                    MessageBox.Show("Du måste starta Galbemex Byråstöd och logga in i en byrå innan du kan kopiera e-postmeddelanden.", "Kopiera till Galbemex Byråstöd");
                    return false;
                }

                if(proc.Count() > 1)
                {
                    MessageBox.Show("Galbemex Byråstöd får bara vara startad en gång för det ska gå att exportera e-post", "Kopiera till Galbemex Byråstöd");
                    return false;
                }
            }
            catch(Exception)
            {
                return false;
            }

            return true;
        }
    }
}
