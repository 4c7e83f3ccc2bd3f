// Example host: does Outlook's part for the Bureau Outlook add-in, on the Outlook stand-in (see README, stubs/Office).
// It selects two mails, loads the add-in as Outlook does at startup, clicks its button and shuts down.
using System;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;

namespace OutlookHost
{
    public static class Program
    {
        [STAThread]
        public static int Main(string[] args)
        {
            var outlook = new ApplicationClass();
            Explorer explorer = outlook.ActiveExplorer();
            explorer.AddToSelection(new MailItemClass
            {
                Subject = "Offert: bokslut 2026",
                Body = "Hej!\r\nHär kommer offerten för bokslutet.",
                To = "byran@example.com",
                SenderName = "Anna Kund",
                SenderEmailAddress = "anna@example.com",
                ReceivedTime = DateTime.Now.AddHours(-2)
            });
            explorer.AddToSelection(new MailItemClass
            {
                Subject = "Re: Deklaration",
                Body = "Tack, underlagen är inskickade.",
                To = "byran@example.com",
                SenderName = "Bo Kund",
                SenderEmailAddress = "bo@example.com",
                ReceivedTime = DateTime.Now.AddMinutes(-5)
            });

            // Outlook loads the add-in registered under its ProgID at its start.
            var addin = new COMAddIn(outlook, typeof(BureauOutlookAddin.Connect));
            CommandBarControls controls = explorer.CommandBars["Standard"].Controls;
            int before = controls.Count;
            addin.Startup();
            if (controls.Count == before)
            {
                Console.Error.WriteLine("{0} put no button into the Standard command bar.", addin.ProgId);
                return 1;
            }

            CommandBarControl button = controls[controls.Count];
            Console.WriteLine("Selected {0} mails, clicking \"{1}\".", explorer.Selection.Count, button.Caption);
            button.Execute();

            addin.Shutdown();
            outlook.Quit();
            return 0;
        }
    }
}
