/*
 * A password dialog that collects a new password typed twice and, outside new-password mode, the
 * current password as well. It closes with OK only after both new entries match and the current
 * password checks out against the session's bureau through PasswordHelper. The OK button starts
 * disabled on load. PLChange enables it once every required box has text. Pressing Return in the
 * second new-password box goes through the same OK handler, so both ways of confirming share one
 * set of checks.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using BureauServer.BusinessObjects;
using BureauServer.Helpers;

using WPFUtil.Dialog;
using WPFUtil.Message;
using WPFUtil.Enums;

namespace Bureau.Dialogs
{
    /// <summary>
    /// Interaction logic for ChangePasswordDialog.xaml
    /// </summary>
    public partial class ChangePasswordDialog : Dialog
    {
        /// <summary>
        /// When true, the current-password row is collapsed, and both OK_Click and PLChange skip
        /// every check on it.
        /// </summary>
        public bool IsNewPasswordMode
        {
            get;
            set;
        }

        private ProgramUser ProgramUser
        {
            get;
            set;
        }

        /// <summary>
        /// Change mode: the current password is required, and the dialog is not a sub-dialog.
        /// </summary>
        public ChangePasswordDialog(ProgramUser programUser) : this(false, false, programUser)
        {
        }

        public ChangePasswordDialog(bool isNewPasswordMode, bool isPLRecalcableSubDialog, ProgramUser programUser)
        {
            InitializeComponent();
            // Returns before any state is set, so at design time or during help-id generation only
            // the controls are built.
            if (!App.IsRunning || Bureau.BureauUtil.HelpUtil.IsDuringGenerateHelpIdFile) { return; }

            IsNewPasswordMode = isNewPasswordMode;
            IsPLRecalcableSubDialog = isPLRecalcableSubDialog;
            ProgramUser = programUser;

            // Each of the three boxes accepts at most 20 characters.
            oldPassword.MaxLength = 20;
            newPassword1.MaxLength = 20;
            newPassword2.MaxLength = 20;

            if (IsNewPasswordMode)
            {
                this.Title = "Nytt lösenord";
                oldPasswordLabel.Visibility = Visibility.Collapsed;
                oldPassword.Visibility = Visibility.Collapsed;
                newDummy.Visibility = Visibility.Collapsed;
            }
        }

        private void ChangePasswordDialog_Loaded(object sender, RoutedEventArgs e)
        {
            if (!App.IsRunning) { return; }
            // Stays disabled until PLChange sees every required box filled.
            buttonOK.IsEnabled = false;
        }

        #region Command implementation

        void OK_Click(object sender, RoutedEventArgs e)
        {
            // Guards the Return-key path, which calls this handler directly rather than through
            // the button.
            if (!buttonOK.IsEnabled) { return; }

            // string.Equals(string) is an ordinal, case-sensitive comparison, so "Abc" and "abc"
            // count as different.
            if (!newPassword1.Password.Equals(newPassword2.Password))
            {
                Message.Error("De båda angivna lösenorden är inte identiska. Försök igen.");
                return;
            }

            // Skipped in new-password mode because there is no current password to verify.
            if (!IsNewPasswordMode &&
                !PasswordHelper.IsEqual(App.BureauServerAPI.SessionData.Bureau, ProgramUser, oldPassword.Password))
            {
                Message.Error("Nuvarande lösenord är felaktigt.");
                return;
            }

            CloseDialog(DialogResult.OK);
        }

        #endregion

        #region Dialog implementation

        public override bool PLQueryChange(object sender, RoutedEventArgs e)
        {
            //Kolla ev förändring
            bool rc = base.PLQueryChange(sender, e);

            return rc;
        }


        public override void PLChange(object sender, System.Windows.RoutedEventArgs e)
        {
            base.PLChange(sender, e);

            // For example, in change mode with the current-password box empty, the button stays
            // disabled even when both new boxes are filled.
            this.buttonOK.IsEnabled =
                (this.IsNewPasswordMode || oldPassword.Password.Length > 0) &&
                newPassword1.Password.Length > 0 &&
                newPassword2.Password.Length > 0;
        }

        public override void PLRecalc(object sender, System.EventArgs e)
        {
        }

        private void newPassword2_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Marking the key as handled stops Return from being processed further once OK has
            // run.
            if (e.Key == Key.Return && this.buttonOK.IsEnabled)
            {
                OK_Click(this, new RoutedEventArgs());
                e.Handled = true;
            }
        }

        #endregion Dialog implementation

    }
}
