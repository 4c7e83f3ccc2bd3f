/*
 * Collects a subject, a message and an optional attachment, then sends one mail per recipient
 * through KlientInterop.SendMailDirect, optionally saving each successful send as a Mail note on
 * the recipient's customer. The static ShowMailSendDialog shows the dialog modally and reports
 * success when it closes with OK. The Loaded handler fills the recipient list and decides whether
 * the save-as-note checkbox is usable. The PLChange and PLRecalc overrides keep the Send button
 * state and AttachedFilePath in step with the text boxes. Send failures are collected into one log
 * that is shown before the dialog closes.
 */
using System;
using System.Windows;
using WPFUtil.Dialog;
using WPFUtil.Message;
using Util;
using Util.DataTypeExtension;
using WPFUtil.PLRecalcableSupport;
using WPFUtil.Enums;
using Bureau.BureauUtil;
using WinFormsUtil.CommonDialogs;
using System.IO;
using BureauServer.BusinessObjects;
using System.Text;
using BureauInterop.Klient;
using System.Collections.Generic;
using WPFUtil.CommonDialogs;

namespace Bureau.Dialogs
{
    /// <summary>
    /// Interaction logic for MailSendDialog.xaml
    /// </summary>
    public partial class MailSendDialog : Dialog
    {

        /// <summary>
        /// When this is null, Loaded leaves the recipient display empty and disables the
        /// save-as-note checkbox.
        /// </summary>
        private List<SendToGroupDialog.MessageRecipient> recipientsToSend = null;
        /// <summary>
        /// Owner window for the failure log shown by Send_Click.
        /// </summary>
        private System.Windows.Controls.ContentControl parent;

        /// <summary>
        /// Only permits the save-as-note option; Loaded can still disable it.
        /// </summary>
        private bool showSaveAsNote;

        /// <summary>
        /// When setQuerySaveIsNotNeeded is true, SetQuerySaveIsNotNeeded runs before the dialog
        /// opens.
        /// </summary>
        public static void ShowMailSendDialog(System.Windows.Controls.ContentControl parent, List<SendToGroupDialog.MessageRecipient> recipientsToSend, bool setQuerySaveIsNotNeeded, bool showSaveAsNote)
        {
            if (setQuerySaveIsNotNeeded)
            {
                PLRecalcableHelper.SetQuerySaveIsNotNeeded();
            }

            // Blocks until the dialog calls CloseDialog or is cancelled.
            WPFUtil.Enums.DialogResult result = new MailSendDialog(parent, recipientsToSend, showSaveAsNote).ShowDialog(parent);

            // Om brevet är skickat visas en infodialog.
            if (result == WPFUtil.Enums.DialogResult.OK)
            {
                WPFUtil.Message.Message.Info("Dina e-postmeddelande har skickats.");
            }
        }

        public MailSendDialog(System.Windows.Controls.ContentControl parent, List<SendToGroupDialog.MessageRecipient> recipientsToSend, bool showSaveAsNote)
        {
            this.recipientsToSend = recipientsToSend;
            this.parent = parent;
            this.showSaveAsNote = showSaveAsNote;

            try
            {
                InitializeComponent();

                // When the application is not running or help IDs are being generated, the rest of
                // the setup is skipped; the arguments have already been stored above.
                if (!App.IsRunning || HelpUtil.IsDuringGenerateHelpIdFile)
                    return;

                txbRecipients.Foreground = System.Windows.Media.Brushes.Gray;
            }
            catch (Exception e)
            {
                Util.Diagnostics.Debug.ExceptionAlert(e);
                // Rethrows after the alert so the caller still sees the construction failure.
                throw e;
            }
        }

        void MailSendDialog_Loaded(object sender, RoutedEventArgs e)
        {
            if (!App.IsRunning)
                return;

            if (recipientsToSend != null)
            {
                lblShowNumberOfRecipients.Content = recipientsToSend.Count;

                StringBuilder recipientString = new StringBuilder();
                // Each address is followed by "; ", so two recipients give "a@x; b@y; " with a
                // trailing separator.
                foreach (SendToGroupDialog.MessageRecipient rec in recipientsToSend)
                {
                    recipientString.Append(rec.Address);
                    recipientString.Append("; ");
                }
                txbRecipients.Text = recipientString.ToString();
            }

            // Saving as notes needs all of these: the caller allowed it, the session uses a server
            // database, and there is at least one recipient.
            if (!showSaveAsNote || !App.CurrentSession.ServerDatabase || recipientsToSend == null || recipientsToSend.Count < 1)
                cbSaveAsNote.IsEnabled = false;
        }

        private void Send_Click(object sender, RoutedEventArgs e)
        {
            // IsChecked is a nullable bool, and an indeterminate (null) state counts as not
            // saving.
            bool saveAsNote = cbSaveAsNote.IsChecked.HasValue && cbSaveAsNote.IsChecked.Value;

            string header = txbMailHeader.Text;
            string message = txbMailMessage.Text;
            string attachedFile = AttachedFilePath;
            StringBuilder sbLog = new StringBuilder();

            // The existence check runs only when a path was entered; an empty path means no
            // attachment.
            if (!attachedFile.IsEmptyTrimEnd() && !System.IO.File.Exists(attachedFile))
            {
                Message.Error(string.Format("Bifogad fil finns inte: {0}", attachedFile));
                return;
            }

            // Skickar ett mail till varje mottagare i listan som skickats som parameter
            foreach (SendToGroupDialog.MessageRecipient rec in recipientsToSend)
            {
                // Skickar mail med KlientInterop-klassen.
                bool sentOK = KlientInterop.SendMailDirect(rec.Address, header, message, AttachedFilePath, App.UseExtendedMapi);

                // A failed send adds a "Name, (Address)" line to the log, and only a successful
                // send can become a note.
                if (!sentOK)
                {
                    sbLog.AppendLine(string.Format("{0}, ({1})", rec.Name, rec.Address));
                }
                else if (saveAsNote)
                {
                    SaveAsMail(rec.Address, rec.CustomerId, rec.CustomerNo, attachedFile);
                }
            }

            if (saveAsNote)
            {
                // Raised once after the loop rather than once per note, and only when notes were
                // requested.
                PLBase.RaiseAppDataAffectedEvent(this, new AppDataAffectedEventArgs(AppDataAffectedEventArgs.DataAffectedByEnum.RestoreBackup, typeof(BureauServer.BusinessObjects.Customer)));
            }

            // The log appears only if at least one send failed, and the dialog still closes with
            // OK afterwards.
            if (sbLog.Length > 0)
            {
                LogMessageDialog logDialog = new LogMessageDialog() { Title = string.Empty, AllowContinue = true, Header = "Meddelandet kunde inte skickas till följande:" };
                logDialog.Append(sbLog.ToString());
                ((Dialog)logDialog).ShowDialog(parent);
            }

            CloseDialog(WPFUtil.Enums.DialogResult.OK);
        }

        /// <summary>
        /// Builds a Mail note from the dialog's current header and message and inserts it for one
        /// customer.
        /// </summary>
        private void SaveAsMail(string toEmail, Guid? toCustomerGuid, string customerNo, string attachment)
        {
            // A recipient with no customer id gets no note.
            if (toCustomerGuid == null)
                return;

            Note note = new Note();
            note.Type = Note.TypeEnum.Mail;
            note.Date = DateTime.Now;
            // Produces "Signature - DisplayName" from the logged-in program user.
            note.Sender = App.BureauServerAPI.SessionData.ProgramUser.Signature + " - " + App.BureauServerAPI.SessionData.ProgramUser.DisplayName;

            // The header, then a blank line, then the message body.
            note.Text = string.Format("{0}\r\n\r\n{1}", this.txbMailHeader.Text, this.txbMailMessage.Text);

            note.ProgramUserId = App.BureauServerAPI.SessionData.ProgramUser.ProgramUserId;

            Guid noteId = Guid.Empty;

            try
            {
                // The attachment is copied into the customer's attachment folder only when both an
                // attachment path and a customer number exist; File.Copy overwrites a file of the
                // same name.
                if (!attachment.IsEmpty() && !customerNo.IsEmpty())
                {
                    string saveFilePath = App.CurrentSession.DataDirectoryInfo.GetFullAttachFileName(customerNo, Path.GetFileName(attachment));

                    // The note stores only the file name, not the full destination path.
                    note.AttachedFile = Path.GetFileName(saveFilePath);

                    File.Copy(attachment, saveFilePath, true);
                }
            }
            catch (System.Exception exc)
            {
                // A failed copy is reported, but the note is still inserted below, possibly with
                // AttachedFile already set.
                Util.Diagnostics.Debug.ExceptionAlert(exc);
            }

            note.Receiver = toEmail;
            note.CustomerId = toCustomerGuid;

            // NoteId is set only when the server reports the insert as OK.
            if (App.BureauServerAPI.Notes.Insert(note, out noteId).IsOK)
                note.NoteId = noteId;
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
            // Send is enabled only when both the header and the message contain text.
            this.buttonSend.IsEnabled = !this.txbMailMessage.Text.IsEmpty() && !this.txbMailHeader.Text.IsEmpty();
        }

        public override void PLRecalc(object sender, System.EventArgs e)
        {
            // Only the attachment box is handled: an existing file is stored as its full path, and
            // any other text is kept as typed so Send_Click can report it as missing.
            if (sender == this.textBoxAttachedFile)
            {
                if (System.IO.File.Exists(this.textBoxAttachedFile.Text))
                    this.AttachedFilePath = System.IO.Path.GetFullPath(this.textBoxAttachedFile.Text);
                else
                    this.AttachedFilePath = this.textBoxAttachedFile.Text;
            }
        }


        #region Public properties

        /// <summary>
        /// Holds the path used for sending, which can differ from the attachment box because that
        /// box shows only the file name after browsing.
        /// </summary>
        public string AttachedFilePath { get; set; }

        #endregion // Public properties



        private void buttonBrowseAttachedFile_Click(object sender, RoutedEventArgs e)
        {

            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Filter = "Alla filer|*.*";
            dialog.Title = "Välj fil att bifoga";

            // Starts in the typed folder, or else in the folder of the typed file; an invalid path
            // throws here and is ignored, leaving the default start location.
            try
            {
                if (Directory.Exists(this.textBoxAttachedFile.Text))
                {
                    dialog.InitialDirectory = this.textBoxAttachedFile.Text;
                }
                else
                {
                    dialog.InitialDirectory = Path.GetDirectoryName(this.textBoxAttachedFile.Text);
                }
            }
            catch
            {
            }

            if (dialog.ShowDialog() == WinFormsUtil.CommonDialogs.DialogResult.OK)
            {
                // The query, change and recalc steps run before the selection is applied, and a
                // refused query drops the chosen file.
                if (!pLRecalcableHelper.PLQueryChange_Fix(this, new RoutedEventArgs()))
                    return;
                pLRecalcableHelper.PLChange_Raise_Fix(this, new RoutedEventArgs());
                pLRecalcableHelper.PLRecalc_Raise_Fix(this, new RoutedEventArgs());
                this.textBoxAttachedFile.Text = Path.GetFileName(dialog.FileName);
                // Set after the text so the property keeps the full path while the box shows just
                // the name.
                this.AttachedFilePath = dialog.FileName;
            }
        }

    }
}
