/*
 * Lets the user view and change where each external application's executable lives, plus two
 * folder paths, working on a private PathSettings instance that is bound as the DataContext. Each
 * executable row changes its path in one of three ways: a file browser (ProgramPath_Click via
 * HandleExePathButton), typing in its text box (PLChange), or a reset button that reads the path
 * from the registry (ResetPath_Click). A matching UserPath flag records the source of the path:
 * browsing or typing sets it to true, and resetting sets it to false. The folder rows use a folder
 * browser, and their reset buttons clear the value. In this class, Save is called only from
 * OK_Click, which then makes the application's shared settings reload the saved values.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;

using WinFormsUtil.CommonDialogs;
using WPFUtil.Dialog;
using WPFUtil.WindowSupport;

using Util.DataTypeExtension;
using Util.Diagnostics;
using BureauServer.BusinessObjects;

using Bureau.BureauUtil;
using Bureau.Settings;

namespace Bureau.Dialogs
{
    /// <summary>
    /// Dialogruta för inställning av program sökvägar.
    /// </summary>
    public partial class ProgramPathsDialog : Dialog
    {
        /// <summary>
        /// Callback that HandleExePathButton calls with the chosen file, so one browse routine can
        /// write to whichever pair of path and flag properties a row owns.
        /// </summary>
        private delegate void SetPathDelegate(string s);

        // workPathSettings, lokal createt här
        private PathSettings workPathSettings { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public ProgramPathsDialog()
        {
            // Any failure during construction is reported through Debug.ExceptionAlert and then
            // thrown again, so the code creating the dialog still receives the exception.
            try
            {
                // The XAML controls must exist before any of the MaxLength or Text assignments
                // below can run.
                InitializeComponent();

                // Outside a running application, or while the help id file is being generated,
                // only the XAML is built. workPathSettings then stays null and no DataContext is
                // set.
                if (!App.IsRunning || HelpUtil.IsDuringGenerateHelpIdFile)
                    return;

                // A new instance, separate from the application's LocalSettings.PathSettings, so
                // edits made here reach the rest of the application only when OK saves them and
                // the shared copy reloads.
                workPathSettings = new PathSettings();
                workPathSettings.Reload();

                // The text boxes bind to this instance, which is why the click handlers below
                // write to workPathSettings properties and never set control text directly.
                DataContext = workPathSettings;

                // Each executable path box accepts at most 260 characters, the classic Windows
                // MAX_PATH length.
                ProgramPathAdmin.MaxLength = 260;
                ProgramPathCompact.MaxLength = 260;
                ProgramPathLonSpecial.MaxLength = 260;
                ProgramPathLon600.MaxLength = 260;
                ProgramPathAnlaggning.MaxLength = 260;
                ProgramPathBokslut.MaxLength = 260;
                ProgramPathKoncern.MaxLength = 260;
                ProgramPathAnalys.MaxLength = 260;
                ProgramPathRevision.MaxLength = 260;
                ProgramPathSkatt.MaxLength = 260;
                ProgramPathSkattLastYear.MaxLength = 260;
                ProgramPathTid.MaxLength = 260;

                // The two folder path boxes get the same 260-character limit.
                fileTransferPath.MaxLength = 260;
                otherMediaPath.MaxLength = 260;

                // Bravarel has no editable text box in this dialog. Only whether a path is stored is
                // shown, as installed or not installed.
                if (StringExtension.IsEmpty(workPathSettings.ProgramPathBravarel))
                    bravarelInfo.Text = "Ej installerat";
                else
                    bravarelInfo.Text = "Installerat";

                // The value is logged as it is stored, so the trace shows an empty path when
                // nothing is set.
                Trace.Write("Using Visma Bravarel Ekonomi dll-path: " + workPathSettings.ProgramPathBravarel);

                // Begränsningar för Lokal Bokföring.
                if (!App.CurrentSession.ServerDatabase)
                {
                    // When the session does not use a server database, every child control of
                    // grpPathBureau is disabled, so that group is read-only in this mode.
                    ControlSupport.SetIsEnabledForChildControls(grpPathBureau, false);
                }
            }
            catch (Exception ex)
            {
                Debug.ExceptionAlert(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Runs when the window has loaded and calls the base class PLRecalc. It is skipped outside
        /// a running application, the same case in which the constructor leaves workPathSettings
        /// unset.
        /// </summary>
        private void ProgramPathsDialog_Loaded(object sender, RoutedEventArgs e)
        {
            if (!App.IsRunning)
                return;

            PLRecalc(sender, e);
        }

        /// <summary>
        /// Order matters here. Save must write the working copy first, because the following Reload
        /// reads the stored values into the application's shared settings. Reloading first would
        /// bring back the old paths.
        /// </summary>
        private void OK_Click(object sender, RoutedEventArgs e)
        {
            workPathSettings.Save();
            App app = (App)Application.Current;
            app.LocalSettings.PathSettings.Reload();
            CloseDialog(WPFUtil.Enums.DialogResult.OK);
        }

        /// <summary>
        /// Finds the row from the clicked button's Name, which must match the XAML names exactly. A
        /// sender that is not a Button, or a name not listed here, does nothing.
        /// </summary>
        private void ProgramPath_Click(object sender, RoutedEventArgs e)
        {
            if (!(sender is Button button))
            {
                return;
            }

            switch (button.Name)
            {
                case "buttonProgramPathAdmin":
                    {
                        // The setter runs only when the user confirms the file dialog. It marks
                        // the path as user-chosen and then stores the selected file.
                        HandleExePathButton(ApplEnum.Admin, workPathSettings.ProgramPathAdmin, s =>
                        {
                            workPathSettings.UserPathAdmin = true;
                            workPathSettings.ProgramPathAdmin = s;
                        });
                    }
                    break;
                case "buttonProgramPathBravarel":
                    {
                        // Bravarel has no text box, but its path can still be browsed. The
                        // installed or not installed text set in the constructor is not refreshed
                        // by this change.
                        HandleExePathButton(ApplEnum.Bravarel, workPathSettings.ProgramPathBravarel, s =>
                        {
                            workPathSettings.UserPathBravarel = true;
                            workPathSettings.ProgramPathBravarel = s;
                        });
                    }
                    break;
                case "buttonProgramPathCompact":
                    {
                        HandleExePathButton(ApplEnum.Compact, workPathSettings.ProgramPathCompact, s =>
                        {
                            workPathSettings.UserPathCompact = true;
                            workPathSettings.ProgramPathCompact = s;
                        });
                    }
                    break;
                case "buttonProgramPathFirma":
                    {
                        HandleExePathButton(ApplEnum.Firma, workPathSettings.ProgramPathFirma, s =>
                        {
                            workPathSettings.UserPathFirma = true;
                            workPathSettings.ProgramPathFirma = s;
                        });
                    }
                    break;
                case "buttonProgramPathLonSpecial":
                    {
                        HandleExePathButton(ApplEnum.LonSpecial, workPathSettings.ProgramPathLonSpecial, s =>
                        {
                            workPathSettings.UserPathLonSpecial = true;
                            workPathSettings.ProgramPathLonSpecial = s;
                        });
                    }
                    break;
                case "buttonProgramPathLon600":
                    {
                        HandleExePathButton(ApplEnum.Lon600, workPathSettings.ProgramPathLon600, s =>
                        {
                            workPathSettings.UserPathLon600 = true;
                            workPathSettings.ProgramPathLon600 = s;
                        });
                    }
                    break;
                case "buttonProgramPathAnlaggning":
                    {
                        HandleExePathButton(ApplEnum.Anlaggning, workPathSettings.ProgramPathAnlaggning, s =>
                        {
                            workPathSettings.UserPathAnlaggning = true;
                            workPathSettings.ProgramPathAnlaggning = s;
                        });
                    }
                    break;
                case "buttonProgramPathBokslut":
                    {
                        HandleExePathButton(ApplEnum.Bokslut, workPathSettings.ProgramPathBokslut, s =>
                        {
                            workPathSettings.UserPathBokslut = true;
                            workPathSettings.ProgramPathBokslut = s;
                        });
                    }
                    break;
                case "buttonProgramPathKoncern":
                    {
                        HandleExePathButton(ApplEnum.Koncern, workPathSettings.ProgramPathKoncern, s =>
                        {
                            workPathSettings.UserPathKoncern = true;
                            workPathSettings.ProgramPathKoncern = s;
                        });
                    }
                    break;
                case "buttonProgramPathAnalys":
                    {
                        HandleExePathButton(ApplEnum.Analys, workPathSettings.ProgramPathAnalys, s =>
                        {
                            workPathSettings.UserPathAnalys = true;
                            workPathSettings.ProgramPathAnalys = s;
                        });
                    }
                    break;
                case "buttonProgramPathRevision":
                    {
                        HandleExePathButton(ApplEnum.Revision, workPathSettings.ProgramPathRevision, s =>
                        {
                            workPathSettings.UserPathRevision = true;
                            workPathSettings.ProgramPathRevision = s;
                        });
                    }
                    break;
                case "buttonProgramPathSkatt":
                    {
                        HandleExePathButton(ApplEnum.Skatt, workPathSettings.ProgramPathSkatt, s =>
                        {
                            workPathSettings.UserPathSkatt = true;
                            workPathSettings.ProgramPathSkatt = s;
                        });
                    }
                    break;
                case "buttonProgramPathSkattLastYear":
                    {
                        HandleExePathButton(ApplEnum.SkattLastYear, workPathSettings.ProgramPathSkattLastYear, s =>
                        {
                            workPathSettings.UserPathSkattLastYear = true;
                            workPathSettings.ProgramPathSkattLastYear = s;
                        });
                    }
                    break;
                case "buttonProgramPathTid":
                    {
                        // The Tid row passes ApplEnum.Tid both here and on reset. A change to
                        // one of the two calls must be made to the other as well.
                        HandleExePathButton(ApplEnum.Tid, workPathSettings.ProgramPathTid, s =>
                        {
                            workPathSettings.UserPathTid = true;
                            workPathSettings.ProgramPathTid = s;
                        });
                    }
                    break;
            }
        }

        /// <summary>
        /// Puts a row back to the registry value and clears its UserPath flag, so the path no
        /// longer counts as user-chosen. For example, after a user browsed Admin to another file,
        /// this reads the Admin path from the registry again and sets UserPathAdmin to false. As in
        /// ProgramPath_Click, the button name selects the row, and other senders or names do
        /// nothing.
        /// </summary>
        private void ResetPath_Click(object sender, RoutedEventArgs e)
        {
            if (!(sender is Button button))
            {
                return;
            }

            switch (button.Name)
            {
                case "buttonResetPathAdmin":
                    workPathSettings.ProgramPathAdmin = PathSettings.GetExePathFromRegistry(ApplEnum.Admin);
                    workPathSettings.UserPathAdmin = false;
                    break;

                case "buttonResetPathBravarel":
                    // The registry lookup's result is stored as returned, including an empty value
                    // when nothing is registered. For Bravarel, that would show as not installed
                    // the next time the dialog opens.
                    workPathSettings.ProgramPathBravarel = PathSettings.GetExePathFromRegistry(ApplEnum.Bravarel);
                    workPathSettings.UserPathBravarel = false;
                    break;

                case "buttonResetPathCompact":
                    workPathSettings.ProgramPathCompact = PathSettings.GetExePathFromRegistry(ApplEnum.Compact);
                    workPathSettings.UserPathCompact = false;
                    break;

                case "buttonResetPathFirma":
                    workPathSettings.ProgramPathFirma = PathSettings.GetExePathFromRegistry(ApplEnum.Firma);
                    workPathSettings.UserPathFirma = false;
                    break;

                case "buttonResetPathLonSpecial":
                    workPathSettings.ProgramPathLonSpecial = PathSettings.GetExePathFromRegistry(ApplEnum.LonSpecial);
                    workPathSettings.UserPathLonSpecial = false;
                    break;

                case "buttonResetPathLon600":
                    workPathSettings.ProgramPathLon600 = PathSettings.GetExePathFromRegistry(ApplEnum.Lon600);
                    workPathSettings.UserPathLon600 = false;
                    break;

                case "buttonResetPathAnlaggning":
                    workPathSettings.ProgramPathAnlaggning = PathSettings.GetExePathFromRegistry(ApplEnum.Anlaggning);
                    workPathSettings.UserPathAnlaggning = false;
                    break;

                case "buttonResetPathBokslut":
                    workPathSettings.ProgramPathBokslut = PathSettings.GetExePathFromRegistry(ApplEnum.Bokslut);
                    workPathSettings.UserPathBokslut = false;
                    break;

                case "buttonResetPathKoncern":
                    workPathSettings.ProgramPathKoncern = PathSettings.GetExePathFromRegistry(ApplEnum.Koncern);
                    workPathSettings.UserPathKoncern = false;
                    break;

                case "buttonResetPathAnalys":
                    workPathSettings.ProgramPathAnalys = PathSettings.GetExePathFromRegistry(ApplEnum.Analys);
                    workPathSettings.UserPathAnalys = false;
                    break;

                case "buttonResetPathRevision":
                    workPathSettings.ProgramPathRevision = PathSettings.GetExePathFromRegistry(ApplEnum.Revision);
                    workPathSettings.UserPathRevision = false;
                    break;

                case "buttonResetPathSkatt":
                    workPathSettings.ProgramPathSkatt = PathSettings.GetExePathFromRegistry(ApplEnum.Skatt);
                    workPathSettings.UserPathSkatt = false;
                    break;

                case "buttonResetPathSkattLastYear":
                    workPathSettings.ProgramPathSkattLastYear = PathSettings.GetExePathFromRegistry(ApplEnum.SkattLastYear);
                    workPathSettings.UserPathSkattLastYear = false;
                    break;

                case "buttonResetPathTid":
                    workPathSettings.ProgramPathTid = PathSettings.GetExePathFromRegistry(ApplEnum.Tid);
                    workPathSettings.UserPathTid = false;
                    break;
            }
        }

        /// <summary>
        /// Picks the file dialog's starting folder in this order: the current setting, then the
        /// registry path for appl, then C:\. When a path is found, its directory is used, so
        /// C:\Prog\App\app.exe starts the dialog in C:\Prog\App. Only a confirmed dialog calls
        /// SetPath. The returned value is the pathSettings argument unchanged, and the callers in
        /// this class ignore it.
        /// </summary>
        private string HandleExePathButton(ApplEnum appl, string pathSettings, SetPathDelegate SetPath)
        {
            var OpenFileDialog = new OpenFileDialog();
            string path = pathSettings;
            // A registry lookup is made only when the row has no path yet, so a user-chosen path
            // always takes priority over the registry one.
            if (StringExtension.IsEmpty(path))
                path = PathSettings.GetExePathFromRegistry(appl);
            // With neither a setting nor a registry entry, the dialog starts at the root of drive
            // C instead of taking a directory from an empty string.
            if (StringExtension.IsEmpty(path))
                path = "C:\\";
            else
                path = Path.GetDirectoryName(path);
            OpenFileDialog.InitialDirectory = path;
            var dialogResult = OpenFileDialog.ShowDialog();
            if (dialogResult == WinFormsUtil.CommonDialogs.DialogResult.OK)
                SetPath(OpenFileDialog.FileName);
            return pathSettings;
        }

        /// <summary>
        /// Preselects the current transfer folder after passing it through
        /// KlientInterop.GetFullPath, then stores the chosen folder only on OK. Cancelling leaves
        /// the setting unchanged. These folder paths have no UserPath flag.
        /// </summary>
        private void FileTransferPath_Click(object sender, RoutedEventArgs e)
        {
            var folderBrowserDialog = new FolderBrowserDialog();
            folderBrowserDialog.SelectedPath = BureauInterop.Klient.KlientInterop.GetFullPath(workPathSettings.FileTransferPath);

            if (folderBrowserDialog.ShowDialog() == WinFormsUtil.CommonDialogs.DialogResult.OK)
            {
                workPathSettings.FileTransferPath = folderBrowserDialog.SelectedPath;
            }
        }

        /// <summary>
        /// Unlike the executable reset buttons, this one has no registry fallback. It simply clears
        /// the stored folder to an empty string.
        /// </summary>
        private void ResetFileTransferPath_Click(object sender, RoutedEventArgs e)
        {
            workPathSettings.FileTransferPath = String.Empty;
        }

        /// <summary>
        /// Works the same way as FileTransferPath_Click, but for the other media folder. The
        /// selection is kept only when the folder dialog returns OK.
        /// </summary>
        private void OtherMediaPath_Click(object sender, RoutedEventArgs e)
        {
            var folderBrowserDialog = new FolderBrowserDialog();
            folderBrowserDialog.SelectedPath = BureauInterop.Klient.KlientInterop.GetFullPath(workPathSettings.OtherMediaPath);

            if (folderBrowserDialog.ShowDialog() == WinFormsUtil.CommonDialogs.DialogResult.OK)
            {
                workPathSettings.OtherMediaPath = folderBrowserDialog.SelectedPath;
            }
        }

        /// <summary>
        /// Runs when one of the bound text boxes changes. Typing in an executable box marks that
        /// row's path as user-chosen, just as browsing would. The check before each assignment
        /// skips a set when the flag is already true. Senders not listed here, including the two
        /// folder boxes, only reach the base call.
        /// </summary>
        public override void PLChange(object sender, RoutedEventArgs e)
        {
            // Each branch compares sender with a text box by reference, so every row has its own
            // branch. Bravarel has no branch because it has no text box.
            if (sender == ProgramPathAdmin)
            {
                if (!workPathSettings.UserPathAdmin)
                    workPathSettings.UserPathAdmin = true;
            }
            else if (sender == ProgramPathCompact)
            {
                if (!workPathSettings.UserPathCompact)
                    workPathSettings.UserPathCompact = true;
            }
            else if (sender == ProgramPathFirma)
            {
                if (!workPathSettings.UserPathFirma)
                    workPathSettings.UserPathFirma = true;
            }
            else if (sender == ProgramPathLonSpecial)
            {
                if (!workPathSettings.UserPathLonSpecial)
                    workPathSettings.UserPathLonSpecial = true;
            }
            else if (sender == ProgramPathLon600)
            {
                if (!workPathSettings.UserPathLon600)
                    workPathSettings.UserPathLon600 = true;
            }
            else if (sender == ProgramPathAnlaggning)
            {
                if (!workPathSettings.UserPathAnlaggning)
                    workPathSettings.UserPathAnlaggning = true;
            }
            else if (sender == ProgramPathBokslut)
            {
                if (!workPathSettings.UserPathBokslut)
                    workPathSettings.UserPathBokslut = true;
            }
            else if (sender == ProgramPathKoncern)
            {
                if (!workPathSettings.UserPathKoncern)
                    workPathSettings.UserPathKoncern = true;
            }
            else if (sender == ProgramPathAnalys)
            {
                if (!workPathSettings.UserPathAnalys)
                    workPathSettings.UserPathAnalys = true;
            }
            else if (sender == ProgramPathRevision)
            {
                if (!workPathSettings.UserPathRevision)
                    workPathSettings.UserPathRevision = true;
            }
            else if (sender == ProgramPathSkatt)
            {
                if (!workPathSettings.UserPathSkatt)
                    workPathSettings.UserPathSkatt = true;
            }
            else if (sender == ProgramPathSkattLastYear)
            {
                if (!workPathSettings.UserPathSkattLastYear)
                    workPathSettings.UserPathSkattLastYear = true;
            }
            else if (sender == ProgramPathTid)
            {
                if (!workPathSettings.UserPathTid)
                    workPathSettings.UserPathTid = true;
            }

            // Anropa basklass!!
            base.PLChange(sender, e);
        }
    }
}
