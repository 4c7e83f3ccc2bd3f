/*
 * Collects the source of the SIE data and an optional display period. The caller sets
 * StandardAccountingAppl before showing the dialog. Loaded then labels, enables and checks the
 * automatic option for Admin, Compact or Bravarel, and checks the other-location option for
 * Unknown. DataContext is the dialog itself, and the radio handlers raise PropertyChanged for
 * IsGetFromAdminCompact so bindings read it again. OK checks the file path and period before
 * filling SIEFilePath and ShowPeriod and closing.
 */
namespace Bureau.Dialogs
{
    using System;
    using System.ComponentModel;
    using System.IO;
    using System.Windows;
    using BureauServer.BusinessObjects;
    using BureauUtil;
    using WPFUtil.Message;
    using Util;
    using Util.DataTypeExtension;
    using Util.Diagnostics;
    using WinFormsUtil.CommonDialogs;

    using CommonDialogs = WinFormsUtil.CommonDialogs;
    using DialogResult = WPFUtil.Enums.DialogResult;

    /// <summary>
    /// Interaction logic for OnlineSummaryOfEconomyDialog.xaml
    /// </summary>
    public partial class OnlineSummaryOfEconomyDialog : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised only when something has subscribed.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null) 
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Copied from the text box on every successful OK, even when the automatic option is
        /// chosen and the path was never checked.
        /// </summary>
        public string SIEFilePath;
        /// <summary>
        /// Assigned only by the period parse in OK_Click; an empty period leaves it untouched.
        /// </summary>
        public DateTime ShowPeriod;

        public OnlineSummaryOfEconomyDialog()
        {
            try
            {
                InitializeComponent();

                if (App.IsRunning && !HelpUtil.IsDuringGenerateHelpIdFile)
                {
                    DataContext = this;
                }
            }
            catch (Exception e)
            {
                Debug.ExceptionAlert(e);
                throw;
            }
        }

        /// <summary>
        /// With the default Unknown, Loaded disables and unchecks the automatic option and checks
        /// the other-location option.
        /// </summary>
        public ApplEnum StandardAccountingAppl = ApplEnum.Unknown;
        public bool IsGetFromAdminCompact
        {
            get
            {
                // Only Administration and Compact count here; Bravarel can select automatic
                // generation but the year choices stay disabled for it.
                if (StandardAccountingAppl.Equals(ApplEnum.Admin) || StandardAccountingAppl.Equals(ApplEnum.Compact))
                {
                    // IsChecked is nullable, and a null value is treated as false.
                    if (radiobuttonAutoGenerate.IsChecked != null)
                        return radiobuttonAutoGenerate.IsChecked.Value;
                }

                return false;
            }
        }
        protected void Radio_OnChecked(object sender, RoutedEventArgs e)
        {
            // Raised on both check and uncheck because the property's value follows the radio
            // state.
            OnPropertyChanged("IsGetFromAdminCompact");
        }

        protected void Radio_OnUnchecked(object sender, RoutedEventArgs e)
        {
            OnPropertyChanged("IsGetFromAdminCompact");
        }

        private void OnlineSummaryOfEconomyDialog_Loaded(object sender, RoutedEventArgs e)
        {
            if (!App.IsRunning)
                return;

            try
            {
                if (StandardAccountingAppl.Equals(ApplEnum.Admin))
                {
                    radiobuttonAutoGenerate.Content = "Automatisk generering av SIE-fil från Visma Administration";
                }
                else if (StandardAccountingAppl.Equals(ApplEnum.Compact))
                {
                    radiobuttonAutoGenerate.Content = "Automatisk generering av SIE-fil från Visma Compact";
                }
                else if (StandardAccountingAppl.Equals(ApplEnum.Bravarel))
                {
                    radiobuttonAutoGenerate.Content = "Automatisk generering av SIE-fil från Visma Bravarel Ekonomi";
                }

                // Enable and check use the same three-value test, so a supported application
                // always starts with automatic generation selected.
                radiobuttonAutoGenerate.IsEnabled = (StandardAccountingAppl.Equals(ApplEnum.Admin)
                                                    || StandardAccountingAppl.Equals(ApplEnum.Compact) 
                                                    || StandardAccountingAppl.Equals(ApplEnum.Bravarel));
                radiobuttonAutoGenerate.IsChecked = (StandardAccountingAppl.Equals(ApplEnum.Admin)
                                                     || StandardAccountingAppl.Equals(ApplEnum.Compact) 
                                                     || StandardAccountingAppl.Equals(ApplEnum.Bravarel));

                // The current-year choice is checked whatever the application is.
                radiobuttonAutoGenerateCurrentYear.IsChecked = true;
                radiobuttonSIEFromOtherLocation.IsChecked = StandardAccountingAppl.Equals(ApplEnum.Unknown);
            }
            catch (Exception exc)
            {
                Debug.ExceptionAlert(exc);
                // After the alert and message, the dialog stays open with whatever state was set
                // before the failure.
                Message.Error("Fel vid öppning av dialog Ekonomiöversikt, Budget & Prognos.");
                return;
            }
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            // The file must exist only when the other-location option is checked; File.Exists
            // returns false for an empty path.
            if (radiobuttonSIEFromOtherLocation.IsChecked != null && (radiobuttonSIEFromOtherLocation.IsChecked.Value && !File.Exists(textboxFilePath.Text)))
            {
                Message.Error("Angiven sökväg till SIE-fil är felaktig eller saknas.");
                return;
            }

            SIEFilePath = textboxFilePath.Text;

            // An empty period skips parsing, and OK goes ahead.
            if (!textboxPeriod.Text.IsEmpty())
            {
                string strDateTime = textboxPeriod.Text;

                strDateTime = strDateTime.Trim();

                // Input without a dash is rebuilt: "20235" has length 5, Insert(4,"0") gives
                // "202305", and Insert(4,"-") gives "2023-05". Input that already has a dash is
                // left as it is.
                if (strDateTime.IndexOf('-').Equals(-1))
                {
                    if (strDateTime.Length.Equals(5) || strDateTime.Length.Equals(6))
                    {
                        if (strDateTime.Length.Equals(5))
                        {
                            strDateTime = strDateTime.Insert(4, "0");
                        }

                        strDateTime = strDateTime.Insert(4, "-");

                        // The rebuilt period is written back, so the length test below sees the
                        // rebuilt text.
                        textboxPeriod.Text = strDateTime;
                    }
                }

                strDateTime += "-01";

                // The length test rejects short entries even when the parse succeeds: "2023" is
                // not rebuilt, parses as "2023-01", but the box length of 4 is below 5.
                if (!strDateTime.TryParseDateTime(ref ShowPeriod) || textboxPeriod.Text.Length < 5)
                {
                    Message.Error("Angiven visningsperiod är felaktig. Skrivs ÅÅÅÅ-MM.");
                    return;
                }
            }

            CloseDialog(DialogResult.OK);
        }

        private void buttonBrowse_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Filter = "SIE-filer|*.se|Alla filer|*.*";

            if (!textboxFilePath.Text.IsEmpty())
            {
                try
                {
                    // If the directory cannot be taken from the typed path, the dialog opens with
                    // no initial directory.
                    ofd.InitialDirectory = Path.GetDirectoryName(textboxFilePath.Text);
                }
                catch
                {
                    ofd.InitialDirectory = string.Empty;
                }
            }
            else
            {
                ofd.InitialDirectory = string.Empty;
            }

            // The path box changes only when the file dialog returns OK.
            if (ofd.ShowDialog() == CommonDialogs.DialogResult.OK)
            {
                textboxFilePath.Text = ofd.FileName;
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
        }

        public override void PLRecalc(object sender, EventArgs e)
        {
        }
    }
}
