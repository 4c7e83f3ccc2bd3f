using System;
using System.Windows;

using WPFUtil.Dialog;
using WPFUtil.Message;
using WPFUtil.Enums;

using Util.Diagnostics;
using Util.Assembly;
using Util.DataTypeExtension;

using BureauServer;
using BureauServer.BusinessObjects;

using Bureau.BureauUtil;

namespace Bureau.Dialogs {

    public partial class AboutDialog : Dialog {

        /// <summary>
        /// A bare file name: it is resolved through the process working directory set to the
        /// program file directory, and the error message combines the same two parts into a full
        /// path.
        /// </summary>
        const string LicenseAgreementFileName = "Nordvik-Anvandningsvillkor.pdf";

        public AboutDialog() {
            try {
            InitializeComponent();

            // When the application is not running, construction stops right after
            // InitializeComponent and no assembly or license data is read.
            if(!App.IsRunning)
                return;

                versionTextLabel.Content = AssemblyInfo.EntryAssemblyProduct + " " + AssemblyInfo.EntryAssemblyVersion;
                versionDateLabel.Content = "(" + AssemblyInfo.EntryAssemblyDateCreated + ")";
                copyrightsTextBlock.Text = AssemblyInfo.AssemblyCopyright;

                SetLicenseInfo();
            
            } catch(Exception ex) {
                // The exception is reported through Debug.ExceptionAlert and then rethrown, so the
                // caller still sees construction fail.
                Debug.ExceptionAlert(ex);
                throw ex;
            }
        }

        void SetLicenseInfo() {


            customerNoLabel.Text = AppInfo.LicenseInfo.CustomerNo.ToString();
            orgNoLabel.Text = AppInfo.LicenseInfo.OrgNo.ToString();
            contactLabel.Text = AppInfo.LicenseInfo.Contact.ToString();
            emailLabel.Text = AppInfo.LicenseInfo.EMail.ToString();
            // The user count is shown only for a regular license: an education license, a trial,
            // or a MaxUsers of 32767 leaves the field blank.
            if (!AppInfo.LicenseInfo.IsEducationLicense && !AppInfo.LicenseInfo.Trial && AppInfo.LicenseInfo.MaxUsers != 32767) {
                noUsersLabel.Text = AppInfo.LicenseInfo.MaxUsers.ToString();
            } else {
                noUsersLabel.Text = string.Empty;
            }

            // The checks run in this order, so a license marked both date-limited and
            // version-limited shows its end date. For a trial with DemoDaysLeft of 5 the text
            // reads "5 dagar kvar.". When none of the three kinds applies, the header is cleared
            // and the text reports invalid license information.
            if (AppInfo.LicenseInfo.IsDateLimitLicense) {
                licVersionInfoHdr.Content = "Giltig t o m:";
                licVersionInfoTxt.Text = AppInfo.LicenseInfo.ValidTo;
            } else if (AppInfo.LicenseInfo.IsVersionLimitLicense) {
                licVersionInfoHdr.Content = "Version:";
                licVersionInfoTxt.Text = AppInfo.LicenseInfo.Version;
            } else if (AppInfo.LicenseInfo.Trial) {
                licVersionInfoHdr.Content = "Demoversion:";
                licVersionInfoTxt.Text = string.Format("{0} dagar kvar.",AppInfo.LicenseInfo.DemoDaysLeft);
            } else {
                licVersionInfoHdr.Content = "";
                licVersionInfoTxt.Text = "<felaktig licensinformation>";
            }


        }


        void AboutDialog_Loaded(object sender, RoutedEventArgs e) {
            if(!App.IsRunning)
                return;

            // An education license disables the agreement, license guide and print buttons. The
            // other license kinds leave them in their XAML state.
            if(AppInfo.LicenseInfo.IsEducationLicense)  {
                licenseAgreementButton.IsEnabled = false;
                runLicenseGuide.IsEnabled = false;
                printButton.IsEnabled = false;
            }
        }

        void closeButton_Click(object sender, RoutedEventArgs e) {
            CloseDialog(DialogResult.Ok);
        }

        void systeminfoButton_Click(object sender, RoutedEventArgs e) {
            new SystemInformationDialog().ShowDialog(Application.Current.MainWindow);
        }

        void printButton_Click(object sender, RoutedEventArgs e) {
            ApplicationMainWindow.KlientDLLInstance.PrintInfo();
        }


        void runLicenseGuide_Click(object sender, RoutedEventArgs e) {
            // The license guide runs through InitKlientDLLWithLicense(true); the labels and the
            // status bar are then refreshed so they show the license as it is after the guide.
            App.InitKlientDLLWithLicense(true);
            SetLicenseInfo();
            App.UpdateStatusBarText();
        }

        void licenseAgreementButton_Click(object sender, RoutedEventArgs e) {
            try{

                // Any failure to start the file, such as a missing file, is caught and shown as an
                // error naming the full path instead of propagating.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo() { FileName = LicenseAgreementFileName, WorkingDirectory = AppDirUtil.ProgramFileDirectory });

            } catch {
                Message.Error(string.Format("Kan ej visa filen {0}.", System.IO.Path.Combine(AppDirUtil.ProgramFileDirectory, LicenseAgreementFileName)));
            }
        }


    }

}
