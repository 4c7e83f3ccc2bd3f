using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Controls;
using Alsavan.KlientDLL;
using BureauServer.BusinessObjects;

namespace Bureau.GetStartedWizard
{
    /// <summary>
    /// Collects what the get-started wizard did for each application: the customers created or
    /// updated, the warnings and the errors. The log is shown in the wizard's pages, printed and
    /// saved as a .WLog file. "@F120"/"@F110" switch the printed font size and "@f"/"@n" mark a
    /// section title; the file on disk and the screen get the text without them.
    /// </summary>
    public class WizardLogMessageHandler
    {
        public class WizardLogMessage
        {
            public enum StatusEnum { CreateOK, UpdateOK, Warning, Error }

            public WizardLogMessage(ApplEnum application, StatusEnum status, string text)
            {
                Application = application;
                Status = status;
                Text = text;
            }

            public ApplEnum Application { get; private set; }
            public StatusEnum Status { get; private set; }
            public string Text { get; private set; }
        }

        private readonly List<WizardLogMessage> messages = new List<WizardLogMessage>();

        /// <summary>
        /// The name the customer register uses for the application; an empty string for codes it
        /// does not list.
        /// </summary>
        public static string GetApplicationName(ApplEnum application)
        {
            return CustomerApplicationSelections.CustomerApplicationInfo.GetGalbemexApplicationName(application);
        }

        #region Adding messages

        private void Add(ApplEnum application, WizardLogMessage.StatusEnum status, string text)
        {
            messages.Add(new WizardLogMessage(application, status, text));
        }

        private static string CustomerText(CreateCustomerWizardArg customer, string text)
        {
            return string.Format("{0} {1} ({2}){3}", customer.CustomerNo, customer.DisplayName, customer.OrgNo, text);
        }

        public void AddCreateCustomerOK(ApplEnum application, CreateCustomerWizardArg customer, string text)
        {
            Add(application, WizardLogMessage.StatusEnum.CreateOK, "Skapad: " + CustomerText(customer, text));
        }

        public void AddUpdateCustomerOK(ApplEnum application, CreateCustomerWizardArg customer, string text)
        {
            Add(application, WizardLogMessage.StatusEnum.UpdateOK, "Uppdaterad: " + CustomerText(customer, text));
        }

        public void AddCreateOrUpdateCustomerError(ApplEnum application, CreateCustomerWizardArg customer, string text)
        {
            Add(application, WizardLogMessage.StatusEnum.Error, "Kunden kunde inte skapas eller uppdateras: " + CustomerText(customer, text));
        }

        public void AddCopyCustomerDataError(ApplEnum application, CreateCustomerWizardArg customer, string text)
        {
            Add(application, WizardLogMessage.StatusEnum.Error, "Kundens data kunde inte kopieras: " + CustomerText(customer, text.Length > 0 ? " " + text : text));
        }

        public void AddDuplicateCustomerIgnoredWarning(ApplEnum application, CreateCustomerWizardArg customer, string text)
        {
            Add(application, WizardLogMessage.StatusEnum.Warning, "Kunden har samma organisationsnummer som en annan kund och kopierades inte: " + CustomerText(customer, text));
        }

        public void AddEmptyOrgNoCustomerIgnoredWarning(ApplEnum application, CreateCustomerWizardArg customer, string text)
        {
            Add(application, WizardLogMessage.StatusEnum.Warning, "Kunden saknar organisationsnummer och kopierades inte: " + CustomerText(customer, text));
        }

        public void AddDataAlreadyExistsWarning(ApplEnum application, CreateCustomerWizardArg customer, string text)
        {
            Add(application, WizardLogMessage.StatusEnum.Warning, "Data finns redan för kunden: " + CustomerText(customer, text));
        }

        public void AddDirectoryOrFileExitsWarning(ApplEnum application, string path)
        {
            Add(application, WizardLogMessage.StatusEnum.Warning, "Mappen eller filen finns redan: " + path);
        }

        public void AddInvalidOrgNoWarning(ApplEnum application, string name)
        {
            Add(application, WizardLogMessage.StatusEnum.Warning, "Ogiltigt organisationsnummer: " + name);
        }

        public void AddGeneralError(ApplEnum application, string text)
        {
            Add(application, WizardLogMessage.StatusEnum.Error, text);
        }

        /// <summary>
        /// Logs a warning when the application's step found no customer to import.
        /// </summary>
        public void AddNoCustomersFound(ApplEnum application, bool customerFound)
        {
            if (!customerFound)
                Add(application, WizardLogMessage.StatusEnum.Warning, "Inga kunder hittades.");
        }

        #endregion

        #region Reading the log

        public int GetCount(ApplEnum application, WizardLogMessage.StatusEnum status)
        {
            return messages.Count(m => m.Application == application && m.Status == status);
        }

        /// <summary>
        /// "OK" when the application's messages hold no warning and no error, otherwise "Fel" when
        /// there is an error and "Varningar" when there are only warnings.
        /// </summary>
        public string GetResultCodeForLog(ApplEnum application)
        {
            return GetResultCode(messages.Where(m => m.Application == application));
        }

        /// <summary>
        /// The same result code over the whole run.
        /// </summary>
        public string GetResultCodeForLog()
        {
            return GetResultCode(messages);
        }

        private static string GetResultCode(IEnumerable<WizardLogMessage> list)
        {
            if (list.Any(m => m.Status == WizardLogMessage.StatusEnum.Error))
                return "Fel";
            if (list.Any(m => m.Status == WizardLogMessage.StatusEnum.Warning))
                return "Varningar";
            return "OK";
        }

        public void PrintShortStatusLog(ApplEnum application, TextBlock textBlock)
        {
            textBlock.Text = string.Format("{0} kunder skapades, {1} uppdaterades. Varningar: {2}. Fel: {3}.",
                GetCount(application, WizardLogMessage.StatusEnum.CreateOK),
                GetCount(application, WizardLogMessage.StatusEnum.UpdateOK),
                GetCount(application, WizardLogMessage.StatusEnum.Warning),
                GetCount(application, WizardLogMessage.StatusEnum.Error));
        }

        /// <summary>
        /// Shows the warnings and errors of one application.
        /// </summary>
        public void PrintLog(ApplEnum application, TextBlock textBlock)
        {
            StringBuilder builder = new StringBuilder();
            AppendProblems(builder, messages.Where(m => m.Application == application).ToList());
            textBlock.Text = StripMarkers(builder.ToString());
        }

        /// <summary>
        /// Shows the log of the whole run and returns it with its print markers.
        /// </summary>
        public string PrintLog(TextBlock textBlock)
        {
            string log = PrintLog();
            textBlock.Text = StripMarkers(log);
            return log;
        }

        /// <summary>
        /// The log of the whole run, one part per application in the order they were logged.
        /// </summary>
        public string PrintLog()
        {
            StringBuilder builder = new StringBuilder();
            foreach (ApplEnum application in messages.Select(m => m.Application).Distinct())
            {
                List<WizardLogMessage> list = messages.Where(m => m.Application == application).ToList();
                string name = GetApplicationName(application);
                builder.Append("@F120").Append(name.Length > 0 ? name : application.ToString()).Append("@F110\r\n");
                foreach (WizardLogMessage message in list.Where(m => m.Status == WizardLogMessage.StatusEnum.CreateOK || m.Status == WizardLogMessage.StatusEnum.UpdateOK))
                    builder.Append(message.Text).Append("\r\n");
                AppendProblems(builder, list);
                builder.Append("\r\n");
            }
            return builder.ToString();
        }

        public void PrintAnlaggningMessage(TextBlock textBlock)
        {
            textBlock.Text += "Anläggningsregistrets data har kopierats. Kontrollera sökvägen till företagen i anläggningsregistret innan du öppnar dem.";
        }

        private static void AppendProblems(StringBuilder builder, List<WizardLogMessage> list)
        {
            AppendSection(builder, "Varningar", list.Where(m => m.Status == WizardLogMessage.StatusEnum.Warning));
            AppendSection(builder, "Fel", list.Where(m => m.Status == WizardLogMessage.StatusEnum.Error));
        }

        private static void AppendSection(StringBuilder builder, string title, IEnumerable<WizardLogMessage> list)
        {
            if (!list.Any())
                return;
            builder.Append("@f").Append(title).Append("@n\r\n");
            foreach (WizardLogMessage message in list)
                builder.Append(message.Text).Append("\r\n");
        }

        private static string StripMarkers(string text)
        {
            return text.Replace("@f", "").Replace("@F120", "").Replace("@F110", "").Replace("@n", "");
        }

        #endregion
    }
}
