/*
 * Asks for the password that belongs to a given email address. The constructor shows the email and
 * caps the password at 50 characters. Loaded disables OK, and PLChange enables it again only while
 * the trimmed password is non-empty. Enter in the password box and the OK button both close with
 * OK, after which the caller reads Password.
 */
using System.Windows.Input;
using Bureau.BureauUtil;
using Key = System.Windows.Input.Key;

namespace Bureau.Dialogs
{
    using BureauServer.BusinessObjects;
    using BureauUtil;
    using WPFUtil.Enums;
    using System;
    using Util;
    using Util.DataTypeExtension;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for OnlinePasswordDialog.xaml
    /// </summary>
    public partial class OnlinePasswordDialog
    {
        private string _email;

        private string Email
        {
            set => _email = value;
            get
            {
                return _email;
            }
        }
        
        /// <summary>
        /// Trimmed on every read, so "  abc " gives "abc" and a password of only spaces counts as
        /// empty.
        /// </summary>
        public string Password
        {
            get
            {
                return Pwd.Password.Trim();
            }
        }

        public OnlinePasswordDialog(string email) : this(false, email)
        {
        }

        public OnlinePasswordDialog(bool isPLRecalcableSubDialog, string email)
        {
            InitializeComponent();

            // Returning here leaves the email box empty and the length cap unset, which happens
            // when the app is not running or help ids are being generated.
            if (!App.IsRunning || HelpUtil.IsDuringGenerateHelpIdFile)
                return;

            IsPLRecalcableSubDialog = isPLRecalcableSubDialog;
            Email = email;
            tbEmailAddress.Text = email;
            Pwd.MaxLength = 50;
        }

        private void OnlinePasswordDialog_Loaded(object sender, RoutedEventArgs e)
        {
            if (!App.IsRunning) 
                return;

            // Mouse.OverrideCursor applies across the whole application, so this forces the arrow
            // cursor while the dialog is up.
            Mouse.OverrideCursor = Cursors.Arrow;

            // OK stays disabled until PLChange sees a non-empty password.
            buttonOK.IsEnabled = false;
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            CloseDialog(DialogResult.OK);
        }

        public override bool PLQueryChange(object sender, RoutedEventArgs e)
        {
            return base.PLQueryChange(sender, e);
        }

        public override void PLChange(object sender, RoutedEventArgs e)
        {
            base.PLChange(sender, e);
            // Evaluated on each change, so clearing the box disables OK again.
            buttonOK.IsEnabled = !Password.IsEmpty();
        }

        public override void PLRecalc(object sender, EventArgs e)
        {
        }

        private void newPassword2_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Enter only acts while OK is enabled, so an empty password ignores it; Handled stops
            // the key from going on to further handlers.
            if (e.Key == Key.Return && buttonOK.IsEnabled)
            {
                OK_Click(this, new RoutedEventArgs());
                e.Handled = true;
            }
        }

        private void ClickUrlRecoverPassword_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            OnlineUtil.GotoRecoverPasswordUrl();
        }
    }
}
