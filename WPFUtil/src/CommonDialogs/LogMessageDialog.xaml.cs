/*
 * Dialog that shows the text of a LogMessage with an optional header and two extra info lines. The
 * caller chooses between a single OK button and a Continue/Cancel pair. Layout is decided in the
 * Loaded handler from properties, so AllowContinue, AllowContinueShort, ExtraInfo and the header
 * must be set before the window loads. The log can also be written to a text file or handed to a
 * print delegate. While the dialog is open, the mouse override cursor is an arrow, and it is
 * restored on closing.
 */
using System;
using System.Linq;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using System.IO;

using System.ComponentModel;
using System.Windows.Threading;
using WPFUtil.CommonDialogs;
using WPFUtil.Enums;
using Util.Diagnostics;
using WPFUtil.Dialog;
using Util.IO;
using Util.DataTypeExtension;
using WPFUtil.Message;
using Util.CommonDialogSupport;

namespace WPFUtil.CommonDialogs {
    /// <summary>
    /// Interaction logic for LogMessageDialog.xaml
    /// </summary>
    public partial class LogMessageDialog : WPFUtil.Dialog.Dialog {
        /// <summary>
        /// The header is stored on the LogMessage, so reading it needs LogMessage to be non-null;
        /// both constructors set one.
        /// </summary>
        public string Header {
            get {
                return this.LogMessage.Header;
            }
            set {
                this.LogMessage.Header = value;
            }
        }

        public string ExtraInfo { get; set; }
        public string ExtraInfo2 { get; set; }

        public LogMessage LogMessage { get; set; }

        public bool AllowContinue { get; set; }
        public bool AllowContinueShort { get; set; }

        public string ButtonOKText {
            get {
                return buttonOK.Content.ToString();
            }
            set {
                buttonOK.Content = value;
            }
        }

        System.Windows.Input.Cursor oldCursor;
        bool cursorOverridden;

        public LogMessageDialog() : this(new LogMessage()) {
        }

        public LogMessageDialog(LogMessage logMessage) {
            InitializeComponent();

            this.LogMessage = logMessage;

            Closing += LogMessageDialog_Closing;
        }

        private void LogMessage_Loaded(object sender, RoutedEventArgs e) {
            // Either continue flag hides OK and shows Continue and Cancel together; AllowContinue
            // also gives Continue the longer caption.
            this.buttonOK.Visibility = this.AllowContinue || this.AllowContinueShort ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
            this.buttonContinue.Content = this.AllowContinue ? "Fortsätt ändå" : "Fortsätt";
            this.buttonContinue.Visibility = this.AllowContinue || this.AllowContinueShort ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            this.buttonCancel.Visibility = this.buttonContinue.Visibility;

            // With Cancel hidden, OK takes over the IsCancel role so Escape still closes the
            // dialog.
            if (this.buttonCancel.Visibility == System.Windows.Visibility.Collapsed) {
                buttonCancel.IsCancel = false;
                buttonOK.IsCancel = true;
            }

            string text = this.Header;
            if (!text.IsEmpty()) {
                // A non-empty header gets a trailing colon once, so "Errors" becomes "Errors:". An
                // empty header hides the header panel.
                if (!text.EndsWith(":")) text = text + ":";
            }
            this.logMessageHeader.Content = text;
            this.headerPanel.Visibility = text.IsEmpty() ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
            this.logMessageExtraInfo.Content = this.ExtraInfo;
            this.logMessageExtraInfo2.Content = this.ExtraInfo2;
            this.extraInfoPanel.Visibility = this.ExtraInfo.IsEmpty() && this.ExtraInfo2.IsEmpty() ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
            // Doubled @ signs are collapsed only for display; WriteToTextFile writes the raw Log.
            this.logMessageText.Text = this.LogMessage.Log.Replace("@@", "@");

            try {
                this.oldCursor = Mouse.OverrideCursor;
                Mouse.OverrideCursor = Cursors.Arrow;
                // The flag records that the cursor really was swapped, so Closing restores it only
                // in that case, and only once.
                this.cursorOverridden = true;
            } catch { }
        }

        public void Append(string text) {
            this.LogMessage.Append(text);
        }

        public bool WriteToTextFile(string filePath, bool removeFormatInfo) {
            string directory = Path.GetDirectoryName(filePath);
            // An empty result from the directory helper counts as failure, before any file is
            // opened.
            if (DirectoryUtil.CreateDirectoryIfNotExists(directory).IsEmpty()) return false;
            try {
                // The file is overwritten, not appended to.
                StreamWriter streamWriter = new StreamWriter(filePath, false);
                streamWriter.Write(this.LogMessage.Log);
                streamWriter.Close();
            } catch (Exception e) {
                Debug.ExceptionAlert(e);
                return false;
            }

            return true;
        }

        public override void PLChange(object sender, RoutedEventArgs e) {
            base.PLChange(sender, e);
        }

        #region event handlers

        public override void PLRecalc(object sender, EventArgs e) {
            // base.PLRecalc  DO NOT base this method => PLRecalc will be called over and over
        }

        private void OK_Click(object sender, RoutedEventArgs e) {
            this.CloseDialog(WPFUtil.Enums.DialogResult.OK);
        }

        private void Continue_Click(object sender, RoutedEventArgs e) {
            this.CloseDialog(WPFUtil.Enums.DialogResult.Continue);
        }

        private void LogMessageDialog_Closing(object sender, CancelEventArgs e) {
            if (this.cursorOverridden) {
                Mouse.OverrideCursor = this.oldCursor;
                this.oldCursor = null;
                this.cursorOverridden = false;
            }
        }

        public static PrintDelegate PrintMethodDelegate { get; set; }

        public delegate bool PrintDelegate(LogMessageDialog logMessageDialog);

        private void buttonPrint_Click(object sender, RoutedEventArgs e) {
            // Without a delegate, the print button does nothing; the delegate's bool result is
            // ignored.
            if (PrintMethodDelegate != null) PrintMethodDelegate(this);
        }

        #endregion
    }
}
