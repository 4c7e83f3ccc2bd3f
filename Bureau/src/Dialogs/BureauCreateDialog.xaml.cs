/*
 * Asks whether to create a new bureau from a name and organisation number or to create it from a
 * backup, and closes with Ok in both cases. OK_Click validates only the create path: the name must
 * be present and not already used on the server, while an empty or invalid organisation number
 * only asks the user to confirm. The OK button is enabled while a name is typed or the backup
 * option is selected, and PLChange and PLRecalc both recompute it.
 */
using System;
using System.Windows;

using WPFUtil.Dialog;
using WPFUtil.Enums;
using WPFUtil.Message;

using Util.Diagnostics;
using Util.DataTypeExtension;

using BureauServer;
using BureauServer.Helpers;


namespace Bureau.Dialogs {

    public partial class BureauCreateDialog : Dialog {

        /// <summary>
        /// True only when OK was pressed with the backup option selected; it stays false for a
        /// plain create.
        /// </summary>
        public bool RestoreOnCreate { get; private set; }

        public BureauCreateDialog() {
            try {
            InitializeComponent();

                if(App.IsRunning && Bureau.BureauUtil.HelpUtil.IsDuringGenerateHelpIdFile) {

                }

            } catch(Exception ex) {
                Debug.ExceptionAlert(ex);
                throw ex;
            }
        }

        void BureauCreateDialog_Loaded(object sender, RoutedEventArgs e) {
            if(!App.IsRunning)
                return;

            // Focus starts in the name field so the user can type right away.
            name.Focus();
        }

        void OK_Click(object sender, RoutedEventArgs e) {
            if (rbCreateBureau.IsChecked.GetValueOrDefault()) {
                if (!name.Text.HasValue()) {
                    Message.Error("Namn saknas.");
                    return;
                }

                // Duplicate names are checked through App.BureauServerAPI, and a match keeps the
                // dialog open.
                if (DatabaseInfoHelper.CompanyNameExists(name.Text, App.BureauServerAPI)) {
                    Message.Error("Namnet används redan.");
                    return;
                }

                // The organisation number is optional. Both an empty value and one that fails
                // IsOrgNo ask a Yes/No question, and answering No returns without closing.
                if (orgNo.Text.IsEmpty()) {
                    if (Message.Query("Organisationsnummer har inte angetts. Vill du trots det skapa byrån?", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxResult.Yes) == System.Windows.MessageBoxResult.No)
                        return;
                } else if (!orgNo.Text.IsOrgNo() && Message.Query("Organisationsnumret är inte ett giltigt svenskt organisationsnummer.\nVill du trots det skapa byrån?", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxResult.Yes) == System.Windows.MessageBoxResult.No)
                    return;

                CloseDialog(DialogResult.Ok);
            } else {
                // Restore answers Ok like a plain create; this flag tells the two apart.
                RestoreOnCreate = true;
                CloseDialog(DialogResult.Ok);
            }
        }

        /// <summary>
        /// Adds no checks of its own: a change is allowed exactly when the base dialog allows it.
        /// </summary>
        public override bool PLQueryChange(object sender, RoutedEventArgs e) {
            if(!base.PLQueryChange(sender, e))
                return false;

			return true;
		}

		public override void PLChange(object sender, RoutedEventArgs e) {
			base.PLChange(sender, e);

            // For example, an empty name with the create option selected disables OK, while
            // selecting the backup option enables it whatever the name holds.
            buttonOK.IsEnabled = !this.name.Text.IsEmpty() || rbCreateBureauFromBackup.IsChecked.GetValueOrDefault();
		}

		public override void PLRecalc(object sender, EventArgs e) {
            buttonOK.IsEnabled = !this.name.Text.IsEmpty() || rbCreateBureauFromBackup.IsChecked.GetValueOrDefault();
		}

        private void rbCreateBureau_Checked(object sender, RoutedEventArgs e) {
            // The null checks let this handler run before the name and orgNo fields are assigned,
            // as can happen while InitializeComponent is still loading the XAML.
            if (this.name != null)
                this.name.IsEnabled = true;
            if (this.orgNo != null)
                this.orgNo.IsEnabled = true;
        }

        private void rbCreateBureauFromBackup_Checked(object sender, RoutedEventArgs e) {
            
            // Backup mode locks both inputs; their text is kept but OK_Click ignores it on that
            // path.
            this.name.IsEnabled = false;
            this.orgNo.IsEnabled = false;
           
        }

	}

}
