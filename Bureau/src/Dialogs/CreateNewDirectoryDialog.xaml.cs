/*
 * Lets the user create either a plain folder under a given parent path or the next year folder for
 * a customer, optionally copying from an existing year folder. The constructor fills the year
 * combo, shows the next year name and disables the year controls when the session has no server
 * database. EnableCtrl sets which controls are usable for the current CreateDirType, and it runs
 * on load and after every field change through PLChange. OK_Click validates only the plain folder
 * mode. After the dialog closes, the caller reads newDirectoryName, CreateDirType and
 * GetCopyFromYear to act on the choice.
 */
using System;
using System.Collections.Generic;
using System.Windows;

using Bureau.BureauUtil;

using Util.Diagnostics;
using Util.DataTypeExtension;
using Util.IO;

using WPFUtil.Enums;
using WPFUtil.Dialog;

namespace Bureau.Dialogs
{
    /// <summary>
    /// Interaction logic for CreateNewDirectoryDialog.xaml
    /// </summary>
    public partial class CreateNewDirectoryDialog : Dialog
    {
        /// <summary>
        /// The two creation modes. CreateDirType holds the current mode, and EnableCtrl, OK_Click
        /// and GetCopyFromYear branch on it.
        /// </summary>
        public enum CreateDirEnum
        {
            CreateDir = 0,
            CreateRekoDir = 1
        }
        /// <summary>
        /// Starts in plain folder mode, so EnableCtrl first shows the name field enabled.
        /// </summary>
        private CreateDirEnum _createDir = CreateDirEnum.CreateDir;
        /// <summary>
        /// Set only by OK_Click in plain folder mode, after the name passes validation and no
        /// folder of that name exists yet.
        /// </summary>
        public string newDirectoryName { get; set; }

        // Directory where the new directory is created
        public string pathForNewDirectory { get; set; }
        /// <summary>
        /// Pairs a year folder name, shown through DisplayMemberPath, with the year taken from it,
        /// used as SelectedValuePath and returned by GetCopyFromYear.
        /// </summary>
        public class YearDir
        {
            public YearDir(string dir, int year)
            {
                Dir = dir;
                Year = year;
            }
            public string Dir { get; set; }
            public Int32 Year { get; set; }
        }
        public CreateNewDirectoryDialog(string pathForNewDirectory, string CustomerNo)
        {
            try
            {
                InitializeComponent();

                // Both early returns leave the parent path, the combo and the data context unset,
                // so the dialog is not usable in those runs.
                if (!App.IsRunning)
                    return;

                if (HelpUtil.IsDuringGenerateHelpIdFile)
                    return;

                this.pathForNewDirectory = pathForNewDirectory;
                parentFullPath.Content = App.CurrentSession.DataDirectoryInfo.GetCustomerDocumentShowPart(CustomerNo, pathForNewDirectory);

                // The combo is filled before the server check below, so the server check's
                // disabling overrides the enabling that FillcomboRekoYearMaps may leave in place.
                FillcomboRekoYearMaps(CustomerNo);
                SetNextRekoName(CustomerNo);
                if (!App.CurrentSession.ServerDatabase)
                {
                    copyRekoYear.IsEnabled = false;
                    comboRekoYearMaps.IsEnabled = false;
                    rbCreateRekoDir.IsEnabled = false;
                }
                // The dialog itself becomes the data context, so bindings in the markup can reach
                // CreateDirType, which raises property change.
                DBFieldDataContext = this;
            }
            catch (Exception e)
            {
                Debug.ExceptionAlert(e);
                throw e;
            }
        }
        public CreateDirEnum CreateDirType
        {
            get { return _createDir; }
            set
            {
                _createDir = value;
                OnPropertyChanged("CreateDirType");
            }
        }

        /// <summary>
        /// An indeterminate checkbox (IsChecked null) counts as unchecked.
        /// </summary>
        public bool CopyRekoYear
        {
            get
            {
                if (copyRekoYear.IsChecked != null)
                    return (Boolean)copyRekoYear.IsChecked;
                else
                    return false;
            }
        }

        private void SetNextRekoName(string CustomerNo)
        {
            RekoName.Content = App.CurrentSession.DataDirectoryInfo.GetNextRekoYear(CustomerNo);
        }

        /// <summary>
        /// Each folder from GetYearActs becomes a YearDir, and the last one is preselected. For
        /// example, with three folders SelectedIndex becomes 2. With no folders the copy controls
        /// are disabled and nothing is selected.
        /// </summary>
        private void FillcomboRekoYearMaps(string CustomerNo)
        {
            string[] folders = App.CurrentSession.DataDirectoryInfo.GetYearActs(CustomerNo);
            List<YearDir> YearList = new List<YearDir>();

            foreach (var folder in folders)
            {
                YearList.Add(new YearDir(folder, App.CurrentSession.DataDirectoryInfo.GetYearFromRekoYearDir(folder)));
            }
            comboRekoYearMaps.ItemsSource = YearList;
            comboRekoYearMaps.DisplayMemberPath = "Dir";
            comboRekoYearMaps.SelectedValuePath = "Year";
            if (folders.Length <= 0)
            {
                copyRekoYear.IsEnabled = false;
                comboRekoYearMaps.IsEnabled = false;
                return;
            }
            comboRekoYearMaps.SelectedIndex = folders.Length - 1;
        }

        /// <summary>
        /// Returns the year to copy from, or -1 when the mode is not the year folder mode, the copy
        /// box is unchecked or indeterminate, or no item is selected. Callers must treat -1 as "no
        /// copy".
        /// </summary>
        public int GetCopyFromYear()
        {
            if (CreateDirType != CreateDirEnum.CreateRekoDir ||
                copyRekoYear.IsChecked == null || (!((Boolean)copyRekoYear.IsChecked)))
                return -1;

            try
            {
                YearDir year = comboRekoYearMaps.SelectedItem as YearDir;
                if (year == null) return -1;
                return year.Year;
            }
            catch (Exception e)
            {
                Debug.ExceptionAlert(e);
                return -1;
            }
        }

        /*****************************************************************************************************
         * Laddas då dialogen visas
         *****************************************************************************************************/
        private void CreateNewDirectoryDialog_Loaded(System.Object sender, System.Windows.RoutedEventArgs e)
        {
            if (!App.IsRunning)
                return;

            directoryName.Focus();
            // Sets the control states once on load, because field changes only reach EnableCtrl
            // later through PLChange.
            EnableCtrl();
        }

        /*****************************************************************************************************
         * OK klickad
         *****************************************************************************************************/
        private void OK_Click(object sender, RoutedEventArgs e)
        {
            // Guards the Enter key path too, which calls this method directly.
            if (!buttonOK.IsEnabled)
                return;

            if (CreateDirType == CreateDirEnum.CreateDir)
            {
                if (!DirectoryUtil.IsValidDirectoryName(directoryName.Text))
                {
                    WPFUtil.Message.Message.Error(string.Format("Mappnamnet '{0}' kan inte innehålla något av följande tecken: \\/:*?\"<>|, eller börja med .", directoryName.Text));
                    return;
                }

                // The folder name must not already exist under pathForNewDirectory. The dialog
                // stays open on either error so the user can edit the name.
                if (System.IO.Directory.Exists(pathForNewDirectory.AppendToResult(directoryName.Text, "\\")))
                {
                    WPFUtil.Message.Message.Error(string.Format("Mappen '{0}' finns redan.", directoryName.Text));
                    return;
                }
                newDirectoryName = directoryName.Text;
                CloseDialog(DialogResult.OK);
            }
            else
            {
                // Year folder mode needs no input check; the caller uses the mode and
                // GetCopyFromYear.
                this.CloseDialog(DialogResult.OK);
            }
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

            EnableCtrl();
        }

        /// <summary>
        /// In plain folder mode OK needs a non-empty name and the copy controls are off. In year
        /// folder mode OK is always on, the copy box is on only when the combo has items, and the
        /// combo follows the box's checked state, with null counting as unchecked.
        /// </summary>
        private void EnableCtrl()
        {
            if (this.CreateDirType == CreateDirEnum.CreateDir)
            {
                this.buttonOK.IsEnabled = !this.directoryName.Text.IsEmpty();
                this.parentFullPath.IsEnabled = true;
                this.parentFullPath.Focusable = false;
                this.directoryName.IsEnabled = true;
                copyRekoYear.IsEnabled = false;
                comboRekoYearMaps.IsEnabled = false;
            }
            else
            {
                this.parentFullPath.IsEnabled = false;
                this.directoryName.IsEnabled = false;
                this.buttonOK.IsEnabled = true;
                this.RekoName.Focusable = false;

                copyRekoYear.IsEnabled = (comboRekoYearMaps.Items.Count > 0);
                comboRekoYearMaps.IsEnabled = copyRekoYear.IsChecked ?? false;
            }
        }

        public override void PLRecalc(object sender, EventArgs e)
        {
        }

        private void directoryName_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Enter acts as OK only when OK is enabled. Marking the key handled stops further
            // processing of the Enter press.
            if (e.Key == System.Windows.Input.Key.Return && buttonOK.IsEnabled)
            {
                OK_Click(this, new RoutedEventArgs());
                e.Handled = true;
            }
        }
    }
}
