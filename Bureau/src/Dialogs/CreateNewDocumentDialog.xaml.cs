/*
 * Lets the user start a new document in a customer folder, either from a template file listed in
 * the shared template directory or by browsing to any file on disk. The constructor lists the
 * accepted templates in the combo and shows both paths. PLRecalc fills in a default name when a
 * template is picked, and PLChange keeps OK enabled only with a name and a template. OK closes
 * with DialogResult.OK after building the target path. Browsing closes with DialogResult.Browse.
 * In both cases templateToUse holds the source file and newDocumentFileName holds the target path
 * for the caller.
 */
using Bureau.Settings;
using Bureau.BureauUtil;
using System;
using System.Collections.Generic;
using Util.Diagnostics;
using Util.IO;
using System.Windows;
using WPFUtil.Dialog;
using WPFUtil.Enums;
using WPFUtil.DBFieldSupport;
using Util.DataTypeExtension;
using System.IO;
using WinFormsUtil.CommonDialogs;
using DialogResult = WPFUtil.Enums.DialogResult;

namespace Bureau.Dialogs
{
    /// <summary>
    /// Interaction logic for CreateNewDocumentDialog.xaml
    /// </summary>
    public partial class CreateNewDocumentDialog : Dialog
    {
        // Directory where templates are placed for selection
        private string templateDirectory { get; set; }
        // The template for the new document
        public string templateToUse { get; set; }
        /// <summary>
        /// Full path of the file to create, set just before closing with OK or Browse.
        /// </summary>
        public string newDocumentFileName { get; set; }

        // Directory where the new document is created
        public string newDocumentDirectory { get; set; }

        // store previous documentname to be able to change document name when changing template
        // automaticaly if the user hasn't changed the document name manually
        private string OldDocumentName { get; set; }

        /// <summary>
        /// templateToUse is cleared before the combo is filled, so
        /// UpdateTemplateDirectoryShowAndCombo makes no preselection here.
        /// </summary>
        public CreateNewDocumentDialog(string pathForNewDocument, string CustomerNo)
        {
            try
            {
                InitializeComponent();

                if (!App.IsRunning)
                    return;

                if (HelpUtil.IsDuringGenerateHelpIdFile)
                    return;

                templateDocumentCombo.InitCombo(null, "Value", "Value");
                templateDirectory = App.CurrentSession.DataDirectoryInfo.BureauDocumentTemplateDirectory;
                newDocumentDirectory = pathForNewDocument;
                UpdatePathForNewDocumentShow(CustomerNo);
                templateToUse = string.Empty;

                UpdateTemplateDirectoryShowAndCombo();

                // Empty means no default name has been set yet, so the first template choice will
                // fill the name field.
                OldDocumentName = string.Empty;
            }
            catch (Exception e)
            {
                Debug.ExceptionAlert(e);
                throw e;
            }
        }

        /*****************************************************************************************************
         * Laddas då dialogen visas
         *****************************************************************************************************/
        private void CreateNewDocumentDialog_Loaded(System.Object sender, System.Windows.RoutedEventArgs e)
        {
            if (!App.IsRunning)
                return;

            templateDocumentCombo.Focus();
        }

        // Select file from disk to use as template for new document
        private void btnGetFile_Click(System.Object sender, System.Windows.RoutedEventArgs e)
        {
            // The last folder used for browsing is kept in the local path settings, and My
            // Documents (SpecialFolder.Personal) is the fallback when none is stored.
            PathSettings pathSettings = ((App)Application.Current).LocalSettings.PathSettings;
            OpenFileDialog OpenDlg = new OpenFileDialog();
            OpenDlg.Filter = "Alla filer|*.*";
            OpenDlg.InitialDirectory = pathSettings.CustomerDocumentGetFilePath;
            if (OpenDlg.InitialDirectory.IsEmpty())
                OpenDlg.InitialDirectory = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            if (OpenDlg.ShowDialog() == WinFormsUtil.CommonDialogs.DialogResult.OK)
            {
                // The target keeps the picked file's own name, placed in the customer folder.
                string newFullFileName = newDocumentDirectory.AppendToResult(Path.GetFileName(OpenDlg.FileName), "\\");

                // A failure to save the remembered folder is ignored, so browsing still goes on.
                try
                {
                    pathSettings.CustomerDocumentGetFilePath = Path.GetDirectoryName(OpenDlg.FileName);
                    pathSettings.Save();
                }
                catch  { }

                // An existing target stops here and the dialog stays open, so the user can pick
                // another file.
                if (File.Exists(newFullFileName))
                {
                    WPFUtil.Message.Message.Error(string.Format("Dokumentet '{0}' finns redan.", Path.GetFileName(newFullFileName)));
                    return;
                }
                templateToUse = OpenDlg.FileName;
                newDocumentFileName = newFullFileName;
                // Browse, not OK, tells the caller that templateToUse is a file outside the
                // template directory.
                CloseDialog(DialogResult.Browse);
            }
        }


        /*****************************************************************************************************
         * OK klickad
         *****************************************************************************************************/
        private void OK_Click(object sender, RoutedEventArgs e)
        {
            if (!DirectoryUtil.IsValidFileName(documentName.Text))
            {
                WPFUtil.Message.Message.Error(string.Format("Dokumentnamnet '{0}' kan inte innehålla något av följande tecken: \\/:*?\"<>|, eller börja med .", documentName.Text));
                return;
            }

            string newDocumentPath = newDocumentDirectory.AppendToResult(documentName.Text, "\\");


            // The template's extension is appended when the name has none or a different one.
            // string.Equals is ordinal, so case counts. Example: name "Offer" with template
            // "Letter.docx" gives "Offer.docx". "Offer.txt" gives "Offer.txt.docx", and
            // "Offer.DOCX" gives "Offer.DOCX.docx".
            if (Path.GetExtension(newDocumentPath).IsEmpty() || !Path.GetExtension(newDocumentPath).Equals(Path.GetExtension(templateDocumentCombo.SelectedItem.ToString())))
            {
                newDocumentPath += Path.GetExtension(templateDocumentCombo.SelectedItem.ToString());
            }

            if (File.Exists(newDocumentPath))
            {
                WPFUtil.Message.Message.Error(string.Format("Dokumentet '{0}' finns redan.", Path.GetFileName(newDocumentPath)));
                return;
            }

            newDocumentFileName = newDocumentPath;
            // The template path is built from the shared template directory and the combo entry's
            // text.
            templateToUse = templateDirectory.AppendToResult(templateDocumentCombo.SelectedItem.ToString(), "\\");

            CloseDialog(DialogResult.OK);
        }

        public override bool PLQueryChange(object sender, RoutedEventArgs e)
        {
            if (!base.PLQueryChange(sender, e))
                return false;
            return true;
        }

        public override void PLChange(object sender, RoutedEventArgs e)
        {
            base.PLChange(sender, e);
            EnableButtons();
        }

        private void EnableButtons()
        {
            // OK needs both a non-empty name and a selected template.
            buttonOK.IsEnabled = !documentName.Text.IsEmpty() && !(templateDocumentCombo.SelectedIndex < 0);
        }

        /// <summary>
        /// A template change overwrites the name only if the name is empty or still equals the last
        /// default. Example: choosing "Letter.docx" sets the name to "Letter.docx", and then
        /// choosing "Contract.docx" replaces it. If the user had typed "Customer", the name stays.
        /// </summary>
        public override void PLRecalc(object sender, EventArgs e)
        {
            if (sender == templateDocumentCombo)
            {
                if (documentName.Text.IsEmpty() || OldDocumentName.StrEq(documentName.Text))
                {
                    DefaultDocumentName();
                }
            }
        }

        private void DefaultDocumentName()
        {
            documentName.Text = templateDocumentCombo.SelectedItem.ToString();
            // Remembering the default lets PLRecalc tell a default name apart from one the user
            // typed.
            OldDocumentName = documentName.Text;
            EnableButtons();
        }

        private void UpdateTemplateDirectoryShowAndCombo()
        {
            // Replace removes the common files directory wherever it occurs. If anything was
            // removed, "..." marks the shortened path. For example, with the common directory at
            // C:\Data\Common, C:\Data\Common\Templates shows as "...\Templates". A directory
            // outside it is shown unchanged.
            string showTemplateDir = templateDirectory.Replace(App.CurrentSession.DataDirectoryInfo.BureauCommonFilesDirectory, string.Empty);
            if (!showTemplateDir.Equals(templateDirectory))
                showTemplateDir = "..." + showTemplateDir;

            templateDirectoryShow.Text = showTemplateDir;

            List<DBFieldComboDialog.StringEntry> templateEntries = new List<DBFieldComboDialog.StringEntry>();
            try
            {
                string[] fileTemplates = GetDocumentTemplates(templateDirectory);
                for (int i = 0; i < fileTemplates.Length; i++)
                {
                    templateEntries.Add(new DBFieldComboDialog.StringEntry(fileTemplates[i]));
                }
            }
            catch (Exception)
            {
                // Any failure to read the directory, such as a missing folder thrown by
                // Directory.GetFiles, leaves the combo empty rather than partly filled.
                templateEntries.Clear();
            }

            // Clearing ItemsSource first makes the combo rebind to the new list.
            templateDocumentCombo.ItemsSource = null;
            templateDocumentCombo.ItemsSource = templateEntries;

            if (!this.templateToUse.IsEmpty())
            {
                templateDocumentCombo.SelectedItem = this.templateToUse;
            }
        }

        /// <summary>
        /// Returns false for the listed template extensions and for files with the System
        /// attribute, so those are left out of the combo. If reading the attributes throws, the
        /// error is shown and the file is still accepted.
        /// </summary>
        public static bool AcceptFileAsDocumentTemplate(string fileFullPath)
        {

            try
            {
                string ext = Path.GetExtension(Path.GetFileName(fileFullPath));

                if (ext.StrEq(".dot") ||
                    ext.StrEq(".dotx") ||
                    ext.StrEq(".xlt") ||
                    ext.StrEq(".xltx") ||
                    ext.StrEq(".xltm") ||
                    ext.StrEq(".pot") ||
                    ext.StrEq(".potx") ||
                    ext.StrEq(".potm"))
                {
                    return false;
                }

                if ((File.GetAttributes(fileFullPath) & FileAttributes.System) == FileAttributes.System)
                {
                    return false;
                }
            }
            catch (Exception e)
            {
                Debug.ExceptionAlert(e);
            }

            return true;
        }



        /// <summary>
        /// Returns bare file names, not full paths, of the accepted files in the directory's top
        /// level. Directory.GetFiles throws on a missing or unreadable directory, and the caller
        /// catches that.
        /// </summary>
        public static string[] GetDocumentTemplates(string templateDirectory)
        {
            string[] templateFiles = Directory.GetFiles(templateDirectory);
            List<string> templates = new List<string>();

            for (int i = 0; i < templateFiles.Length; i++)
            {
                if (AcceptFileAsDocumentTemplate(templateFiles[i]))
                {
                    templates.Add(Path.GetFileName(templateFiles[i]));
                }
            }

            return templates.ToArray();
        }


        private void UpdatePathForNewDocumentShow(string CustomerNo)
        {
            pathForNewDocumentShow.Text = App.CurrentSession.DataDirectoryInfo.GetCustomerDocumentShowPart(CustomerNo, newDocumentDirectory);
        }

        private void documentName_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Enter submits only when OK is enabled. Handling the key stops further processing of
            // the press.
            if (e.Key == System.Windows.Input.Key.Return && this.buttonOK.IsEnabled)
            {
                OK_Click(this, new System.Windows.RoutedEventArgs());
                e.Handled = true;
            }
        }
    }
}
