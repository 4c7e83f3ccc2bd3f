/*
 * Lists the wizard log files in the WizardLogFiles folder under the bureau data directory, newest
 * first, and opens the selected one in a LogViewDialog. The constructor fills the grid once.
 * Double-click and the open button both go through OpenLog, and Enter in the grid only moves focus
 * to the open button.
 */
using Bureau.KlientDLL;
using Bureau.Settings;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Util.Diagnostics;
using Util.IO;
using WPFUtil.DataGrid;
using WPFUtil.Dialog;
using WPFUtil.Enums;
using WPFUtil.ValueConverters;

namespace Bureau.Dialogs
{
    public partial class WizardLogDialog : Dialog
    {
        private List<WPFUtil.IO.FileInfoItem> files = new List<WPFUtil.IO.FileInfoItem>();

        /// <summary>
        /// Computed when the dialog is created and ends in a backslash, so file names can follow
        /// directly.
        /// </summary>
        string path = App.CurrentSession.DataDirectoryInfo.BureauDataDirectory + @"\WizardLogFiles\";

        List<WPFUtil.DataGrid.ListFieldEntry> dataGridCustomerFldList = new List<WPFUtil.DataGrid.ListFieldEntry>
        {
            new WPFUtil.DataGrid.ListFieldEntry{
                Hdr = "Loggfil", Fld = "FileName", Width = 300, ReadOnly = true }
        };

        public WizardLogDialog()
        {
            try
            {
                InitializeComponent();
                if (!App.IsRunning) return;

                WPFUtil.DataGrid.Columns.Add(filesGrid, dataGridCustomerFldList);

                if (Directory.GetFiles(path).Length > 0)
                {
                    foreach (var fileName in Directory.GetFiles(path))
                    {
                        var attribute = File.GetAttributes(fileName);
                        // Files marked hidden or system are left out of the list.
                        if ((attribute & FileAttributes.Hidden) != FileAttributes.Hidden &&
                            (attribute & FileAttributes.System) != FileAttributes.System)
                            files.Add(new WPFUtil.IO.FileInfoItem(
                                (BitmapSource)DirectoryTreeItemToImageConverter.Instance.Convert(new DirectoryTreeInfo(DirectoryTreeItem.LogFile, fileName), typeof(BitmapSource), null, null),
                                fileName, Directory.GetCreationTime(fileName), Directory.GetLastWriteTime(fileName)));
                    }

                    // Sorted ascending by creation time and then reversed, so the newest file
                    // comes first.
                    files = files.OrderBy(p => p.Created).Reverse().ToList();
                    filesGrid.ItemsSource = files;
                }

            }
            catch (Exception ex)
            {
                // Any failure, such as a missing folder making GetFiles throw, is reported and
                // swallowed, leaving the dialog open with an empty or partial grid.
                Debug.ExceptionAlert(ex);
            }
        }

        private void Dialog_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            if (filesGrid.Items.Count > 0)
            {
                filesGrid.SetFocusToFirstRow();
            }
        }

        private void OpenButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            OpenLog();
        }

        private void closeButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            CloseDialog(DialogResult.Cancel);
        }

        private void filesGrid_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            OpenLog();
        }

        private void OpenLog()
        {
            // Does nothing unless a file row is selected.
            if (filesGrid.SelectedItem is WPFUtil.IO.FileInfoItem)
            {
                WPFUtil.IO.FileInfoItem item = filesGrid.SelectedItem as WPFUtil.IO.FileInfoItem;

                StreamReader sr = new StreamReader(item.Path);
                string text = sr.ReadToEnd();
                // Collapses mixed line-break runs. Example: "a\r\n\nb" passes the first two
                // replacements unchanged and becomes "a\nb" at the third.
                text = text.Replace("\n\r\n\n", "\n");
                text = text.Replace("\n\r\n", "\n");
                text = text.Replace("\r\n\n", "\n");
                text = text.Replace("\n\r\n", "\n\r\n\n");

                // Lines starting with Varningar or Fel get a blank line before them, e.g.
                // "x\r\nFel" becomes "x\r\n\r\nFel".
                text = text.Replace("\r\nVarningar", "\r\n\r\nVarningar");
                text = text.Replace("\r\nFel", "\r\n\r\nFel");
                sr.Close();

                LogViewDialog logViewWindow = new LogViewDialog(item.FileName, text)
                {
                    WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner,
                };

                // Shown modally over ParentControl and centred on its owner.
                logViewWindow.ShowDialog(ParentControl);
            }
        }

        private void filesGrid_KeyUp(object sender, KeyEventArgs e)
        {
            // Enter moves focus to the open button rather than opening the log directly.
            if (e.Key.Equals(Key.Return))
            {
                openButton.Focus();
            }
        }
    }
}
