using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Serialization;
using BureauServer.BusinessObjects;
using WPFUtil.Dialog;
using WPFUtil.Enums;
using WPFUtil.Message;
using Util.Diagnostics;

namespace Bureau.Dialogs
{
    /// <summary>
    /// The customer's system documentation plan (the .bif file in the year's system documentation
    /// folder): shows what each area uses and opens the SysDocDefDialog pages to define it. The
    /// definition is kept in the file as the XML of SysDocDefHandler.
    /// </summary>
    public partial class SysDocMainDialog : Dialog
    {
        private readonly Customer customer;
        private readonly string filePath;

        public SysDocDefHandler SysDocDef { get; private set; }

        /// <summary>
        /// Set by the caller when the definition was made just before the plan is shown.
        /// </summary>
        public bool IsFirstCallForThisFile { get; set; }

        public SysDocMainDialog(Customer customer, string filePath)
        {
            InitializeComponent();
            this.customer = customer;
            this.filePath = filePath;
            SysDocDef = Load(filePath);
            Title = Title + " - " + customer.DisplayName;
            ShowTexts();
        }

        /// <summary>
        /// Opens the definition pages on a copy of the plan. OK writes the new definition to the
        /// file; cancel leaves plan and file as they were.
        /// </summary>
        public bool HandleSysDocDefDialog(ContentControl owner)
        {
            SysDocDefDialog dialog = new SysDocDefDialog((SysDocDefHandler)SysDocDef.Clone(), customer);
            if (dialog.ShowDialog(owner) != DialogResult.OK)
                return false;

            SysDocDef = dialog.SysDocDef;
            Save(SysDocDef, filePath);
            ShowTexts();
            return true;
        }

        private void changeButton_Click(object sender, RoutedEventArgs e)
        {
            HandleSysDocDefDialog(this);
        }

        private void ShowTexts()
        {
            accountingText.Text = SysDocDef.Accounting.GetText();
            inventoryText.Text = SysDocDef.Inventory.GetText();
            salaryText.Text = SysDocDef.Salary.GetText();
            timeText.Text = SysDocDef.Time.GetText();
            annualAccountingText.Text = SysDocDef.AnnualAccounting.GetText();
        }

        /// <summary>
        /// An empty or unreadable file gives a new, undefined plan.
        /// </summary>
        private static SysDocDefHandler Load(string path)
        {
            try
            {
                if (File.Exists(path) && new FileInfo(path).Length > 0)
                {
                    using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read))
                    {
                        return (SysDocDefHandler)new XmlSerializer(typeof(SysDocDefHandler)).Deserialize(fs);
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.ExceptionWrite("SysDocMainDialog.Load " + path, ex);
            }
            return new SysDocDefHandler();
        }

        private static void Save(SysDocDefHandler sysDocDef, string path)
        {
            try
            {
                using (StreamWriter writer = new StreamWriter(path))
                {
                    new XmlSerializer(typeof(SysDocDefHandler)).Serialize(writer, sysDocDef);
                }
            }
            catch (Exception ex)
            {
                Trace.ExceptionWrite("SysDocMainDialog.Save " + path, ex);
                Message.Error(string.Format("Samlingsplanen '{0}' kunde inte sparas.", path));
            }
        }
    }
}
