/*
 * Shows a modal dialog for writing one SMS text and sending it to a list of phone numbers, and can
 * save each sent message as an SMS note on its customer. The static ShowSMSSendDialog creates a
 * SendSMSHandler and opens the dialog only if InitSMS succeeds. It fills the public fields before
 * ShowDialog, because the Loaded handler already reads them. Each edit runs PLChange, which
 * recounts characters and message parts into numberOfSMS, and Send_Click checks that count before
 * sending. After a send, SaveAsSMS may insert notes, and closing with DialogResult.Save triggers
 * the confirmation message.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using WPFUtil.Dialog;
using WPFUtil.Enums;
using WPFUtil.Message;
using WPFUtil.PLRecalcableSupport;
using Bureau.BureauUtil;
using BureauServer.BusinessObjects;
using Util.DataTypeExtension;
using Util.Diagnostics;
using WPFUtil.Cursor;

namespace Bureau.Dialogs
{
    /// <summary>
    /// Interaction logic for SMSSendDialog.xaml
    /// </summary>
    public partial class SMSSendDialog : Dialog
    {
        /// <summary>
        /// Part count from the last PLChange. It starts at 0, so Send_Click rejects a send until
        /// the text has been evaluated at least once.
        /// </summary>
        private int numberOfSMS = 0;
        /// <summary>
        /// These public fields are assigned by ShowSMSSendDialog after construction; SaveAsSMS
        /// pairs ReceiverPhoneList and CustomerIdList by index.
        /// </summary>
        public string[] ReceiverPhoneList;
        public Guid[] CustomerIdList;
        public SendSMSHandler SendSMSHandler;
        /// <summary>
        /// Used only for the recipient-count label; ShowSMSSendDialog passes phoneList.Length.
        /// </summary>
        private int NoOfRecipients;

        /// <summary>
        /// Passes no customer ids, so the Loaded handler disables the save-as-note checkbox.
        /// </summary>
        public static void ShowSMSSendDialog(ContentControl parent, string[] phoneList, bool setQuerySaveIsNotNeeded)
        {
            ShowSMSSendDialog(parent, phoneList, null, setQuerySaveIsNotNeeded);
        }
        public static void ShowSMSSendDialog(ContentControl parent, string[] phoneList, Guid[] customerIdList, bool setQuerySaveIsNotNeeded)
        {
            SendSMSHandler sendSMSHandler = new SendSMSHandler();
            // If InitSMS returns false, no dialog is created and nothing is shown.
            if (sendSMSHandler.InitSMS())
            {
                if (setQuerySaveIsNotNeeded)
                    PLRecalcableHelper.SetQuerySaveIsNotNeeded();

                // phoneList must be non-null here, since its Length is read before anything else.
                SMSSendDialog smsSendDialog = new SMSSendDialog(phoneList.Length);

                smsSendDialog.ReceiverPhoneList = phoneList;
                smsSendDialog.CustomerIdList = customerIdList;
                smsSendDialog.SendSMSHandler = sendSMSHandler;

                // Only the successful path of Send_Click closes with Save, so cancelling shows no
                // message.
                if (smsSendDialog.ShowDialog(parent) == DialogResult.Save) Message.Info("Ditt SMS har skickats.");
            }
        }

        public SMSSendDialog(int NoOfRecipients)
        {
            this.NoOfRecipients = NoOfRecipients;
            try
            {
                InitializeComponent();
            }
            catch (Exception Ex)
            {
                Debug.ExceptionAlert(Ex);
                throw Ex;
            }
        }

        private void SMSSendDialog_Loaded(object sender, RoutedEventArgs e)
        {
            if (App.IsRunning)
            {
                lblShowNumberOfCharacters.Content = SendSMSHandler.CalculateMessageCharacters(txbSMSMessage.Text);
                lblShowNumberOfSMS.Content = numberOfSMS;
                lblShowWarning.Visibility = Visibility.Hidden;
                lblShowWarning.Content = string.Empty;
                lblShowNumberOfRecipients.Content = NoOfRecipients.ToString();
                comboboxSender.ItemsSource = SendSMSHandler.Senders;
                comboboxSender.SelectedIndex = 0;
                // Selects the last sender whose text after its first character is all digits, e.g.
                // Senders ["Firm", "+46701234567"] ends on index 1. Substring(1) needs every
                // sender to have at least one character.
                for (int i = 0; i < SendSMSHandler.Senders.Count(); i++)
                {
                    if (Regex.IsMatch(SendSMSHandler.Senders[i].Substring(1), @"^\d+$"))
                    {
                        comboboxSender.SelectedIndex = i;
                    }
                }
                // Notes are possible only against a server database with customer ids, and at
                // least one of those ids must be non-empty.
                if (!App.CurrentSession.ServerDatabase || CustomerIdList == null)
                {
                    cbSaveAsNote.IsEnabled = false;
                    return;
                }
                if (CustomerIdList.Where(cid => cid != Guid.Empty).Count() == 0)
                    cbSaveAsNote.IsEnabled = false;
            }
        }

        private void Send_Click(object sender, RoutedEventArgs e)
        {
            // A part count of 0 (no evaluated text) or above MaxNumberOfMessages both give the
            // too-many-characters error.
            if (numberOfSMS > 0 && numberOfSMS <= SendSMSHandler.MaxNumberOfMessages)
            {
                if (SendSMSHandler.MessageCharactersAreValid(txbSMSMessage.Text))
                {
                    using (new WaitCursor())
                    {
                        SendSMSHandler.SendSMS(ReceiverPhoneList, comboboxSender.SelectedItem.ToString(), txbSMSMessage.Text);
                    }
                }
                else
                {
                    Message.Error("Meddelandet innehåller otillåtna tecken");
                    return;
                }
            }
            else
            {
                Message.Error("Meddelandet överskrider maximalt antal tecken.");
                return;
            }
            // Notes are written only after SendSMS has returned, and before the dialog closes.
            if (cbSaveAsNote.IsChecked == true)
                SaveAsSMS();

            CloseDialog(DialogResult.Save);
        }

        /// <summary>
        /// Writes one SMS note per receiver, pairing ReceiverPhoneList[i] with CustomerIdList[i].
        /// It returns without writing anything when the counts differ or are zero. A Guid.Empty id
        /// is stored as it is. A failed Insert only leaves NoteId unset.
        /// </summary>
        private void SaveAsSMS()
        {
            int receiverCount = ReceiverPhoneList.Count();
            int customerCount = CustomerIdList.Count();

            if (receiverCount != customerCount || receiverCount == 0)
                return;

            for (int i = 0; i < receiverCount; i++)
            {
                Note note = new Note();

                note.Type = Note.TypeEnum.SMS;
                note.Date = DateTime.Now;

                note.Sender = comboboxSender.SelectedItem.ToString();
                // When the chosen sender is the user's own work mobile, it is replaced by an id
                // built from that number and the user's display name.
                if (note.Sender.StrEq(App.CurrentSession.ProgramUser.PhoneMobileWork))
                    note.Sender = NoteDialog.GetSenderReceiverId(App.CurrentSession.ProgramUser.PhoneMobileWork, App.CurrentSession.ProgramUser.DisplayName);

                note.Text = txbSMSMessage.Text;
                note.ProgramUserId = App.BureauServerAPI.SessionData.ProgramUser.ProgramUserId;

                note.Receiver = ReceiverPhoneList[i];
                note.CustomerId = CustomerIdList[i];

                Guid noteId;
                if (App.BureauServerAPI.Notes.Insert(note, out noteId).IsOK)
                {
                    note.NoteId = noteId;
                }
            }

            // Raised once after the loop, whatever the individual inserts returned.
            PLBase.RaiseAppDataAffectedEvent(this, new AppDataAffectedEventArgs(AppDataAffectedEventArgs.DataAffectedByEnum.RestoreBackup, typeof(Customer)));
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
            // Send needs both non-empty text and a chosen sender.
            buttonSend.IsEnabled = (!txbSMSMessage.Text.IsEmpty()) && comboboxSender.SelectedItem != null;
            lblShowNumberOfCharacters.Content = SendSMSHandler.CalculateMessageCharacters(txbSMSMessage.Text);
            numberOfSMS = SendSMSHandler.CalculateMessageParts(txbSMSMessage.Text);
            lblShowNumberOfSMS.Content = numberOfSMS;
            if (numberOfSMS > SendSMSHandler.MaxNumberOfMessages)
            {
                lblShowWarning.Visibility = Visibility.Visible;
                lblShowWarning.Content = "Max antal tecken har överskridits.";
                // Caps the text box at the current character count so the text cannot grow further
                // while over the limit.
                txbSMSMessage.MaxLength = SendSMSHandler.CalculateMessageCharacters(txbSMSMessage.Text);
            }
            else
            {
                lblShowWarning.Visibility = Visibility.Hidden;
                lblShowWarning.Content = "";
            }
        }

        public override void PLRecalc(object sender, EventArgs e)
        {
        }
    }
}
