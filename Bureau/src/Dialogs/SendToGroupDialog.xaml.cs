/*
 * Lets the user choose customers or contacts from a checklist, pick SMS or e-mail and a recipient
 * role, and then delivers a recipient list to the matching sender. The two-argument constructor
 * wraps each Customer or Person in a pre-checked SelectionEntry. SendToGroupDialogSub then builds
 * the grid columns and labels for that group type. PLRecalc copies the radio buttons into
 * OnlySelectedRecord and TypeOfMessage and shows the grid only for the "all records" option.
 * Send_Click merely closes with Ok. Sending is the separate public Send method, which takes a
 * ready-made recipient list, drops invalid and duplicate addresses, and opens the mail client,
 * MailSendDialog or SMSSendDialog.
 */
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using BureauServer.BusinessObjects;
using Bureau.BureauUtil;
using WPFUtil.Enums;
using WPFUtil.DBFieldSupport;
using WPFUtil.CommonDialogs;
using WPFUtil.DataGrid;
using WPFUtil.PLRecalcableSupport;
using Util.DataTypeExtension;
using Util.Diagnostics;
using Util.Mail;
using WPFUtil.Dialog;
using WPFUtil.Message;
using WPFUtil.Cursor;

namespace Bureau.Dialogs
{
    /// <summary>
    /// Interaction logic for SendToGroupDialog.xaml
    /// </summary>
    public partial class SendToGroupDialog : Dialog
    {
        public enum TypeOfGroupEnum
        {
            Customer = 0,
            Person = 1
        };

        /// <summary>
        /// One target of a message. Address is an e-mail address or phone number depending on
        /// TypeOfMessage, and a null CustomerId becomes Guid.Empty on the SMS path.
        /// </summary>
        public class MessageRecipient
        {
            public MessageRecipient(string name, string address, Guid? customerId, string CustomerNo)
            {
                Name = name;
                Address = address;
                CustomerId = customerId;
                this.CustomerNo = CustomerNo;
            }

            public string Name { get; set; }
            public string Address { get; set; }
            public Guid? CustomerId { get; set; }
            public string CustomerNo { get; set; }
        }

        /// <summary>
        /// Backed by short so that GroupEntry can pass each value as the short code
        /// ComboInfoShortTextEntry expects.
        /// </summary>
        public enum SendToEnum : short
        {
            Customer = 0,
            MainContact,
            CEO,
            BoardMembers,
            Auditors,
            AllContacts,
            ViceCEO,
            FinanceManager
        };

        /// <summary>
        /// Static list shared by every instance and bound to the RoleGroups combo by Text and Code.
        /// Its display order differs from the enum order: ViceCEO and FinanceManager follow CEO.
        /// </summary>
        public static List<GroupEntry> groups = new List<GroupEntry>
        {
            new GroupEntry(SendToEnum.Customer, "Kunden"),
            new GroupEntry(SendToEnum.MainContact, "Huvudkontakt"),
            new GroupEntry(SendToEnum.CEO, "VD"),
            new GroupEntry(SendToEnum.ViceCEO, "Vice VD"),
            new GroupEntry(SendToEnum.FinanceManager, "Ekonomiansvarig"),
            new GroupEntry(SendToEnum.BoardMembers, "Styrelse"),
            new GroupEntry(SendToEnum.Auditors, "Revisorer"),
            new GroupEntry(SendToEnum.AllContacts, "Alla kontakter")
        };

        private SendToEnum sendTo;
        /// <summary>
        /// Raises OnPropertyChanged so that bound controls see changes.
        /// </summary>
        public SendToEnum SendTo
        {
            get { return sendTo; }
            set
            {
                sendTo = value;
                OnPropertyChanged("SendTo");
            }
        }

        public class GroupEntry : ComboInfoShortTextEntry
        {
            public GroupEntry(SendToEnum code, string text)
              : base((short)code, text)
            {
            }
        }

        /// <summary>
        /// One checklist row. Selected starts true, so every row begins checked. Col1 and Col2 hold
        /// customer number and name, or first and last name, depending on the business object.
        /// </summary>
        public class SelectionEntry
        {
            public SelectionEntry(string col1, string col2, BusinessObject bo)
            {
                Selected = true;
                Col1 = col1;
                Col2 = col2;
                BO = bo;
            }

            public bool Selected { get; set; }
            public string Col1 { get; set; }
            public string Col2 { get; set; }
            public BusinessObject BO { get; set; }
        };
        /// <summary>
        /// Builds a new list on each read from the checked rows. It needs SelectionList, which only
        /// the two-argument constructor sets.
        /// </summary>
        public IEnumerable<object> SelectedObjects
        {
            get
            {
                List<object> objList = new List<object>();
                foreach (SelectionEntry el in SelectionList)
                    if (el.Selected) objList.Add(el.BO);
                return objList;
            }
        }
        private List<SelectionEntry> SelectionList { get; set; }
        private TypeOfGroupEnum TypeOfGroup { get; set; }
        public bool OnlySelectedRecord { get; set; }

        public enum TypeOfMessageEnum : int { SMS, EMail }
        public TypeOfMessageEnum TypeOfMessage { get; set; }

        /// <summary>
        /// Splits recipients into sendable and invalid ones. An address is invalid when it is
        /// blank, or, for e-mail, not a valid address; invalid names are collected once per name.
        /// Valid recipients are kept only if no earlier one has an address that compares equal.
        /// Example, for e-mail: A with "", B with "x@y", C with "x@y", A with "" lists A once as
        /// invalid, keeps B and drops C.
        /// </summary>
        public void Send(ContentControl parentContentControl, List<MessageRecipient> recipients)
        {
            List<MessageRecipient> addresses = new List<MessageRecipient>();

            StringBuilder invalidAddrs = new StringBuilder();
            Dictionary<string, string> uniqueInvalidAddrs = new Dictionary<string, string>();
            foreach (MessageRecipient r in recipients)
            {
                // && binds tighter than ||, so a blank address is invalid for both types, while
                // the format check applies only to e-mail.
                if (r.Address.IsEmptyTrimEnd() || TypeOfMessage == TypeOfMessageEnum.EMail && !r.Address.IsValidEmail())
                {
                    if (!uniqueInvalidAddrs.ContainsKey(r.Name))
                    {
                        try
                        {
                            uniqueInvalidAddrs.Add(r.Name, r.Name);
                        }
                        catch
                        {
                        }
                        invalidAddrs.AppendLine(r.Name);
                    }
                }
                else if (addresses.Find(s => s.Address.CompareTo(r.Address) == 0) == null)
                {
                    addresses.Add(r);
                }
            }

            if (invalidAddrs.Length > 0)
            {
                LogMessageDialog lmd = new LogMessageDialog();
                if (TypeOfMessage == TypeOfMessageEnum.EMail)
                    lmd.Header = "Följande mottagare saknar e-postadress eller har en felaktig sådan:";
                else
                    lmd.Header = "Följande mottagare saknar mobilnummer under fliken grunduppgifter:";
                lmd.Append(invalidAddrs.ToString());
                lmd.AllowContinue = true;
                // The user may continue past the invalid list; any result other than Yes stops
                // without sending.
                if (lmd.ShowDialog(parentContentControl) != DialogResult.Yes)
                    return;
            }

            if (addresses.Count > 0)
            {
                if (TypeOfMessage == TypeOfMessageEnum.EMail)
                {
                    // A single e-mail address opens a MAPI message directly. Several go to
                    // MailSendDialog, whose last argument is true only for customer groups.
                    if (addresses.Count == 1)
                    {
                        MapiMailMessage message = new MapiMailMessage();
                        message.Recipients.Add(addresses[0].Address, addresses[0].Name, MapiMailMessage.RecipientType.To);
                        message.ShowDialog();
                    }
                    else
                        MailSendDialog.ShowMailSendDialog(parentContentControl, addresses, false, TypeOfGroup == TypeOfGroupEnum.Customer ? true : false);
                }
                else
                {
                    // Phone numbers and customer ids are built as parallel arrays, using
                    // Guid.Empty where the id is missing. SMSSendDialog.SaveAsSMS pairs them by
                    // index and requires equal lengths.
                    List<string> phonelist = new List<string>();
                    List<Guid> customerIdList = new List<Guid>();
                    foreach (MessageRecipient strAdress in addresses)
                    {
                        phonelist.Add(strAdress.Address);
                        if (strAdress.CustomerId.HasValue)
                            customerIdList.Add(strAdress.CustomerId.Value);
                        else
                            customerIdList.Add(Guid.Empty);
                    }
                    // Passes false, so the query-save flag is left untouched.
                    SMSSendDialog.ShowSMSSendDialog(parentContentControl, phonelist.ToArray(), customerIdList.ToArray(), false);
                }
            }
            else
                Message.Info("Det finns inga mottagare att skicka till.");
        }

        /// <summary>
        /// Builds no UI and leaves SelectionList null. Send uses only TypeOfMessage and
        /// TypeOfGroup, not the UI or the list.
        /// </summary>
        public SendToGroupDialog()
        {
        }

        public SendToGroupDialog(System.Collections.IEnumerable ic, TypeOfGroupEnum typeOfGroup)
        {
            SelectionList = new List<SelectionEntry>();
            // OfType skips items that are not business objects, and business objects that are
            // neither Customer nor Person add no row.
            foreach (BusinessObject bo in ic.OfType<BusinessObject>())
            {
                if (bo is Customer)
                {
                    Customer cust = bo as Customer;
                    SelectionList.Add(new SelectionEntry(cust.CustomerNo, cust.DisplayName, cust));
                }
                else if (bo is Person)
                {
                    Person person = bo as Person;
                    SelectionList.Add(new SelectionEntry(person.FirstName, person.LastName, person));
                }
            }
            SendToGroupDialogSub(typeOfGroup);
        }

        /// <summary>
        /// Sets the group type, makes the dialog its own data and field context, loads the XAML,
        /// and then, while the app runs outside help-id generation, sets up columns, combo, grid
        /// source and labels for that type. Any exception is reported through Debug.ExceptionAlert
        /// and rethrown.
        /// </summary>
        public void SendToGroupDialogSub(TypeOfGroupEnum typeOfGroup)
        {
            TypeOfGroup = typeOfGroup;
            try
            {
                // The dialog serves as both data contexts, so XAML bindings resolve against its
                // own properties.
                DataContext = this;
                DBFieldDataContext = this;
                InitializeComponent();
                if (App.IsRunning && !HelpUtil.IsDuringGenerateHelpIdFile)
                {
                    if (typeOfGroup == TypeOfGroupEnum.Customer)
                    {
                        List<ListFieldEntry> columns = new List<ListFieldEntry>
                        {
                            new ListFieldEntry
                            {
                                Hdr = "", Fld = "Selected", ColumnControl = ColumnControl.ListBox_CheckBox,
                                LoadedEventHandler = dataGrid1.HandleListBox_CheckBox_Loaded
                            },
                            new ListFieldEntry(){ Hdr="Kundnr", Fld="Col1", Width = 100, ReadOnly = true},
                            new ListFieldEntry(){ Hdr="Namn", Fld="Col2", Width = ListFieldEntry.Star, ReadOnly = true},
                        };
                        Columns.Add(dataGrid1, columns);
                    }
                    else if(typeOfGroup == TypeOfGroupEnum.Person)
                    {
                        List<ListFieldEntry> columns = new List<ListFieldEntry>
                        {
                            new ListFieldEntry
                            {
                                Hdr = "", Fld = "Selected", ColumnControl = ColumnControl.ListBox_CheckBox,
                                LoadedEventHandler = dataGrid1.HandleListBox_CheckBox_Loaded
                            },
                            new ListFieldEntry(){ Hdr="Förnamn", Fld="Col1", Width = ListFieldEntry.Star, ReadOnly = true},
                            new ListFieldEntry(){ Hdr="Efternamn", Fld="Col2", Width = ListFieldEntry.Star, ReadOnly = true},
                        };
                        Columns.Add(dataGrid1, columns);
                    }
                    RoleGroups.InitCombo(groups, "Text", "Code");
                    dataGrid1.ItemsSource = SelectionList;
                    SetWhatHeaderFromTypeOfPS(typeOfGroup);
                    // Customer labels are set first and overwritten for persons, whose role panel
                    // is also hidden.
                    rbAllRecords.Content = "Kunder enligt urval";
                    rbSelectedRecord.Content = "Vald kund";
                    if (TypeOfGroup == TypeOfGroupEnum.Person)
                    {
                        rbAllRecords.Content = "Kontakter enligt urval";
                        rbSelectedRecord.Content = "Vald kontakt";
                        SendToPanel.Visibility = System.Windows.Visibility.Hidden;
                    }
                    // Without online use, SMS cannot be chosen and e-mail is forced.
                    if (!App.CurrentSession.Bureau.UsesOnline)
                    {
                        rbEMail.IsChecked = true;
                        rbSMS.IsEnabled = false;
                    }
                    dataGrid1.DialogCancelButton = buttonCancel;
                }
            }
            catch (Exception Ex)
            {
                Debug.ExceptionAlert(Ex);
                throw Ex;
            }
        }

        public void SetWhatHeader(string headerText)
        {
            WhatHeader.Content = headerText;
        }

        private void SetWhatHeaderFromTypeOfPS(TypeOfGroupEnum typeOfGroup)
        {
            switch (typeOfGroup)
            {
                case TypeOfGroupEnum.Customer:
                    WhatHeader.Content = "Kunder";
                    break;
                case TypeOfGroupEnum.Person:
                    WhatHeader.Content = "Kontakter";
                    break;
                // Reached only for values outside the enum, which fall back to the customer
                // header.
                default:
                    WhatHeader.Content = "Kunder";
                    break;
            }
        }

        /// <summary>
        /// Preselects the single-record option; the Loaded handler then gives it focus.
        /// </summary>
        public void SetDefaultProgramUserToDo()
        {
            rbSelectedRecord.IsChecked = true;
        }

        private void SendToGroupDialog_Loaded(object sender, RoutedEventArgs e)
        {
            if (App.IsRunning)
            {
                // Runs PLRecalc first so that the settings and grid visibility match the initial
                // radio buttons.
                PLRecalc(sender, e);
                // Selects the first row when none is selected yet.
                if (dataGrid1.SelectedIndex == -1)
                    dataGrid1.SelectedIndex = 0;
                dataGrid1.InitSingleClickEditing(pLRecalcableHelper);
                dataGrid1.InitCheckListBox();
                dataGrid1.RowBackground = System.Windows.Media.Brushes.White;
                dataGrid1.AlternatingRowBackground = System.Windows.Media.Brushes.WhiteSmoke;
                if (rbSelectedRecord.IsChecked == true)
                    rbSelectedRecord.Focus();
                else
                    rbAllRecords.Focus();
                WPFUtil.DBFieldSupport.DBFieldComboDialog.SetUpAllComboDialogs(this);
            }
        }

        /// <summary>
        /// If neither message radio button is checked, TypeOfMessage keeps its previous value.
        /// </summary>
        private void SetSettings()
        {
            OnlySelectedRecord = rbSelectedRecord.IsChecked == true;
            
            if (rbSMS.IsChecked == true)
                TypeOfMessage = TypeOfMessageEnum.SMS;
            else if (rbEMail.IsChecked == true)
                TypeOfMessage = TypeOfMessageEnum.EMail;
        }

        /// <summary>
        /// Only closes with Ok; nothing is sent here.
        /// </summary>
        private void Send_Click(object sender, RoutedEventArgs e)
        {
            CloseDialog(DialogResult.Ok);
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

        /// <summary>
        /// Shows the grid only when rbAllRecords is checked. A null IsChecked, or a group type
        /// other than Customer or Person, hides it.
        /// </summary>
        public override void PLRecalc(object sender, EventArgs e)
        {
            SetSettings();
            if (TypeOfGroup == TypeOfGroupEnum.Customer || TypeOfGroup == TypeOfGroupEnum.Person)
            {
                if (rbAllRecords.IsChecked != null)
                {
                    if ((bool)rbAllRecords.IsChecked)
                        dataGrid1.Visibility = System.Windows.Visibility.Visible;
                    else
                        dataGrid1.Visibility = System.Windows.Visibility.Hidden;
                }
                else
                {
                    dataGrid1.Visibility = System.Windows.Visibility.Hidden;
                }
            }
            else
            {
                dataGrid1.Visibility = System.Windows.Visibility.Hidden;
            }
        }
    }
}
