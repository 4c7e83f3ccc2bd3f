/*
 * Collects a date, a program user and a note, and closes with OK only when both the date and the
 * user are set. The user combo is filled from the server's program user list, showing DisplayName
 * with ProgramUserId as the value. The date picker accepts typed dates and can be cleared.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Bureau.BureauUtil;
using WPFUtil.DataGrid;
using WPFUtil.DataGridColumnUtil;
using WPFUtil.Dialog;
using WPFUtil.Enums;
using WPFUtil.Message;
using Util.DataTypeExtension;

#endregion

namespace Bureau.Dialogs
{
    public partial class CheckPointDialog : Dialog
    {
        #region CONSTRUCTOR

        public CheckPointDialog()
        {
            InitializeComponent();

            if (!App.IsRunning || HelpUtil.IsDuringGenerateHelpIdFile)
                return;

            programUserComboBox.DefaultBinding = false;
            List<ListFieldEntry> lfEntries = new List<ListFieldEntry>();
            lfEntries.Add(new ListFieldEntry() { Hdr = "Signatur", Fld = "Signature" });
            lfEntries.Add(new ListFieldEntry() { Hdr = "Förnamn", Fld = "FirstName" });
            lfEntries.Add(new ListFieldEntry() { Hdr = "Efternamn", Fld = "LastName" });
            // The drop-down lists signature, first name and last name for each user.
            programUserComboBox.InitCombo(App.BureauServerAPI.ProgramUsers.GetSelBOList(), "DisplayName", "ProgramUserId", lfEntries);
            programUserComboBox.ColumnUtil.InitHelper(new BureauUtil.DataGridColumnUtilHelper());
        }

        #endregion //CONSTRUCTOR

        #region EVENT HANDLER FUNCTIONS

        private void CheckPointDialog_Loaded(object sender, RoutedEventArgs e)
        {
			if (!App.IsRunning)
				return;
			programUserComboBox.ColumnUtil.Init(programUserComboBox, "PUCD", null);

            // The note gets focus first when the dialog opens.
            noteTextBox.Focus();
        }

        private bool Validate()
        {
            // Both missing values are reported in one message; otherwise only the single missing
            // one is. Returning false keeps the dialog open.
            if (!datePicker.SelectedDate.HasValue && programUserComboBox.SelectedItem == null)
            {
                Message.Error("Datum och medarbetare saknas.");
                return false;
            }

            if (!datePicker.SelectedDate.HasValue)
            {
                Message.Error("Datum saknas.");
                return false;
            }

            if (programUserComboBox.SelectedItem == null)
            {
                Message.Error("Medarbetare saknas.");
                return false;
            }

            return true;
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            if (Validate())
                CloseDialog(DialogResult.OK);
        }

        public override bool PLQueryChange(object sender, RoutedEventArgs e)
        {
            return base.PLQueryChange(sender, e);
        }

        public override void PLChange(object sender, RoutedEventArgs e)
        {
            base.PLChange(sender, e);
            // Any change enables OK, which is its only effect beyond the base handler.
            buttonOK.IsEnabled = true;
        }

        public override void PLRecalc(object sender, EventArgs e)
        {
        }

        #endregion

        /// <summary>
        /// Handles date validation allowing empty text.
        /// </summary>
        private void datePicker_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Parses the typed text when focus leaves; text that does not parse is left as typed.
            DateTime? value = null;
            if (datePicker.Text.TryParseDateTime(out value))
            {
                if (value.HasValue)
                    datePicker.Text = value.Value.ToShortDateString(); // To enable user to type in the date without / and get a valid date.
                else
                    datePicker.Text = string.Empty; // To enable user to erase a previous value.
            }
        }

        /// <summary>
        /// Return, Space and Escape close the calendar drop-down unless another handler has already
        /// handled the key.
        /// </summary>
        private void datePicker_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (!e.Handled)
            {
                if (e.Key == Key.Return || e.Key == Key.Space || e.Key == Key.Escape)
                    datePicker.IsDropDownOpen = false;
            }
        }
    }
}
