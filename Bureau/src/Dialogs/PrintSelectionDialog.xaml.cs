/*
 * Lets the user choose which records to print, what kind of output to make, where to send it, and,
 * for labels, the page layout and recipient group. The ItemCollection constructor turns customers
 * and persons into checkable rows in SelectionList. PrintSelectionDialogSub then builds the grid
 * columns, shows or hides the radio buttons for the selection type and loads the stored label
 * settings. PLRecalc keeps the label settings panel, the grid and the preview button in line with
 * the current choices. Print and Preview copy the choices into public properties through
 * SetSettings and close with OK, so callers read OutputDevice, TypeOfPrint, PrintPreview and
 * SelectedObjects afterwards.
 */
using Bureau.BureauUtil;
using Bureau.KlientDLL;
using static Bureau.KlientDLL.Print;
using BureauInterop;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Util.Diagnostics;
using WPFUtil;
using WPFUtil.DataGrid;
using WPFUtil.Dialog;
using WPFUtil.Enums;
using WPFUtil.Message;
using static System.Windows.SystemParameters;

namespace Bureau.Dialogs
{
    /// <summary>
    /// Interaction logic for PrintSelectionDialog.xaml
    /// </summary>
    public partial class PrintSelectionDialog : Dialog
    {
        /// <summary>
        /// The short value is used as the combo code and is saved to and read from the user
        /// settings as a number, so reordering members changes what stored settings mean.
        /// </summary>
        public enum SendToEnum : short
        {
            Customer,
            MainContact,
            CEO,
            BoardMembers,
            Auditors,
            AllContacts,
            ViceCEO,
            FinanceManager
        }

        /// <summary>
        /// Carries a SendToEnum as the short code that ComboInfoShortTextEntry expects, so the
        /// recipient combo can bind on Code.
        /// </summary>
        public class GroupEntry : ComboInfoShortTextEntry
        {
            public GroupEntry(SendToEnum code, string text) : base((short)code, text)
            {
            }
        }

        /// <summary>
        /// Raises change notification so the bound recipient combo follows values loaded from
        /// settings.
        /// </summary>
        public SendToEnum SendTo
        {
            get => sendTo;
            set
            {
                sendTo = value;
                OnPropertyChanged(nameof(SendTo));
            }
        }

        /// <summary>
        /// Display order differs from enum order (Vice VD comes after VD), which is harmless
        /// because the combo selects by Code, not position. The list is static and shared by every
        /// dialog instance, and it is loaded into RoleGroups only by the ItemCollection
        /// constructor.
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
            new GroupEntry(SendToEnum.AllContacts, "Alla kontakter"),
        };

        private SendToEnum sendTo;

        /// <summary>
        /// One grid row. Selected starts true, so every row is printed unless the user clears its
        /// checkbox. Col1 and Col2 hold customer number and name for customers, and first and last
        /// name for persons.
        /// </summary>
        public class SelectionEntry
        {
            public SelectionEntry(string col1, string col2, BureauServer.BusinessObjects.BusinessObject bo)
            {
                Selected = true;
                Col1 = col1;
                Col2 = col2;
                BO = bo;
            }
            public bool Selected { get; set; }
            public string Col1 { get; set; }
            public string Col2 { get; set; }
            public BureauServer.BusinessObjects.BusinessObject BO { get; set; }
        }

        /// <summary>
        /// Builds a new list on each call with the business object of each checked row, in
        /// SelectionList order. SelectionList is assigned only by the ItemCollection constructor.
        /// </summary>
        public IEnumerable<object> SelectedObjects
        {
            get
            {
                List<object> returnList =
                       new List<object>();
                foreach (var selectionEntry in SelectionList)
                {
                    if (selectionEntry.Selected)
                    {
                        returnList.Add(selectionEntry.BO);
                    }
                }
                return returnList;
            }
        }

        /// <summary>
        /// Decides the heading, the grid columns, the radio button labels and which print kinds are
        /// offered.
        /// </summary>
        public enum TypeOfPrintSelectionEnum : int
        {
            Customer,
            ProgramUser,
            Person,
            CheckList,
            Respite,
            Note,
            IncomeTaxSend,
            AnnualReportSend
        }

        /// <summary>
        /// Derived from the checked radio button in SetSettings. When no button is checked, the
        /// previous value stays, which starts as List (value 0).
        /// </summary>
        public enum TypeOfPrintEnum
        {
            List,
            Form,
            Label,
            ProgramUserToDo
        }

        private List<SelectionEntry> SelectionList { get; set; }

        private TypeOfPrintSelectionEnum TypeOfPrintSelection { get; set; }

        /// <summary>
        /// OutputDevice, PrintPreview, PrintSelectedRecord and TypeOfPrint are results that
        /// SetSettings and the button handlers fill just before the dialog closes.
        /// </summary>
        public OutputDeviceEnum OutputDevice { get; set; }

        public bool PrintPreview { get; set; }

        public bool PrintSelectedRecord { get; set; }

        public TypeOfPrintEnum TypeOfPrint { get; set; }

        /// <summary>
        /// The label layout values are loaded from user settings when the dialog opens and written
        /// back only when a label print is confirmed.
        /// </summary>
        private int _noOfCols;
        public int NoOfCols
        {
            get => _noOfCols;
            set
            {
                _noOfCols = value;
                OnPropertyChanged(nameof(NoOfCols));
            }
        }

        private int _noOfRows;
        public int NoOfRows
        {
            get => _noOfRows;
            set
            {
                _noOfRows = value;
                OnPropertyChanged(nameof(NoOfRows));
            }
        }

        private int _leftMargin;
        public int LeftMargin
        {
            get => _leftMargin;
            set
            {
                _leftMargin = value;
                OnPropertyChanged(nameof(LeftMargin));
            }
        }

        private int _rightMargin;
        public int RightMargin
        {
            get => _rightMargin;
            set
            {
                _rightMargin = value;
                OnPropertyChanged(nameof(RightMargin));
            }
        }

        private int _topMargin;
        public int TopMargin
        {
            get => _topMargin;
            set
            {
                _topMargin = value;
                OnPropertyChanged(nameof(TopMargin));
            }
        }

        private int _bottomMargin;
        public int BottomMargin
        {
            get => _bottomMargin;
            set
            {
                _bottomMargin = value;
                OnPropertyChanged(nameof(BottomMargin));
            }
        }

        /// <summary>
        /// Property names Code and Text match the names passed to InitCombo, so the combo binds to
        /// these entries by name.
        /// </summary>
        public class PrintDestinationsEntry
        {
            public OutputDeviceEnum Code { get; set; }
            public string Text { get; set; }
        }

        /// <summary>
        /// Returns a fresh list on each call: four entries with Excel, three without. The dialog
        /// itself always asks for Excel and checks it later in the click handlers.
        /// </summary>
        public static List<PrintDestinationsEntry> GetPrintDestinations(bool includeExcel)
        {
            List<PrintDestinationsEntry> print_destinations = new List<PrintDestinationsEntry>
            {
                new PrintDestinationsEntry { Code = OutputDeviceEnum.Printer, Text = "Skrivare"},
                new PrintDestinationsEntry { Code = OutputDeviceEnum.EMail, Text = "E-post"},
                new PrintDestinationsEntry { Code = OutputDeviceEnum.PDF, Text = "PDF-fil"},
                new PrintDestinationsEntry { Code = OutputDeviceEnum.Excel, Text = "Excel-fil"}
            };

            if (includeExcel)
                return print_destinations;
            else
                //exclude Excel
                return print_destinations.Where(e => e.Code != OutputDeviceEnum.Excel).ToList();
        }
        /// <summary>
        /// Does not run InitializeComponent and does not create SelectionList.
        /// </summary>
        public PrintSelectionDialog()
        {
        }

        /// <summary>
        /// Only Customer and Person objects become rows; other objects in the collection are
        /// skipped. For example, a customer with number 1001 becomes a row with Col1 "1001", Col2
        /// its display name, and Selected true.
        /// </summary>
        public PrintSelectionDialog(ItemCollection ic, TypeOfPrintSelectionEnum typeOfPrintSelection)
        {
            SelectionList = new List<SelectionEntry>();
            foreach (var businessObject in ic.OfType<BureauServer.BusinessObjects.BusinessObject>())
            {
                if (businessObject is BureauServer.BusinessObjects.Customer)
                {
                    BureauServer.BusinessObjects.Customer bo = businessObject as BureauServer.BusinessObjects.Customer;
                    SelectionList.Add(new SelectionEntry(bo.CustomerNo, bo.DisplayName, bo));
                }
                else if (businessObject is BureauServer.BusinessObjects.Person)
                {
                    BureauServer.BusinessObjects.Person bo = businessObject as BureauServer.BusinessObjects.Person;
                    SelectionList.Add(new SelectionEntry(bo.FirstName, bo.LastName, bo));
                }
            }
            // Runs after SelectionList is filled because the setup assigns it to the grid's
            // ItemsSource. RoleGroups is filled afterwards because the control exists only once
            // InitializeComponent has run.
            PrintSelectionDialogSub(typeOfPrintSelection);
            RoleGroups.InitCombo(groups, nameof(ComboInfoShortTextEntry.Text), nameof(ComboInfoShortTextEntry.Code));

        }

        /// <summary>
        /// Does not create SelectionList and does not fill RoleGroups, so the grid gets a null
        /// source and the recipient combo stays empty.
        /// </summary>
        public PrintSelectionDialog(TypeOfPrintSelectionEnum typeOfPrintSelection)
        {
            PrintSelectionDialogSub(typeOfPrintSelection);
        }

        /// <summary>
        /// Shared setup for both data constructors. It must run once, because it calls
        /// InitializeComponent.
        /// </summary>
        public void PrintSelectionDialogSub(TypeOfPrintSelectionEnum typeOfPrintSelection)
        {
            TypeOfPrintSelection = typeOfPrintSelection;
            try
            {
                // The data contexts are set before InitializeComponent so that XAML bindings
                // resolve against this dialog as soon as they are created.
                DataContext = this;
                DBFieldDataContext = this;

                InitializeComponent();

                // Outside a running app, or while help IDs are generated, only the visual tree is
                // built, and settings and grid columns are skipped.
                if (!App.IsRunning || HelpUtil.IsDuringGenerateHelpIdFile) return;

                // Customer rows get a checkbox column bound to Selected, a fixed 100-wide customer
                // number column and a star-width name column. The text columns are read-only, so
                // only the checkbox can be edited.
                if (typeOfPrintSelection == TypeOfPrintSelectionEnum.Customer)
                {
                    //Hämta kunder
                    List<ListFieldEntry> listFieldEntries = new List<ListFieldEntry>
                    {
                        new ListFieldEntry
                        {
                            Hdr = "",
                            Fld = nameof(SelectionEntry.Selected),
                            ColumnControl = ColumnControl.CheckBox,
                            LoadedEventHandler = dataGrid1.HandleListBox_CheckBox_Loaded
                        },
                        new ListFieldEntry
                        {
                            Hdr = "Kundnr",
                            Fld = nameof(SelectionEntry.Col1),
                            Width = 100,
                            ReadOnly = true
                        },
                        new ListFieldEntry {Hdr = "Namn", Fld = nameof(SelectionEntry.Col2), Width = ListFieldEntry.Star,
                            ReadOnly = true}
                    };

                    Columns.Add(dataGrid1, listFieldEntries);
                }
                else if (typeOfPrintSelection == TypeOfPrintSelectionEnum.Person)
                {
                    //Hämta kontakter
                    List<ListFieldEntry> listFieldEntries = new List<ListFieldEntry>
                    {
                        new ListFieldEntry
                        {
                            Hdr = "",
                            Fld = nameof(SelectionEntry.Selected),
                            ColumnControl = ColumnControl.CheckBox,
                            LoadedEventHandler = dataGrid1.HandleListBox_CheckBox_Loaded
                        },
                        new ListFieldEntry
                        {
                            Hdr = "Förnamn",
                            Fld = nameof(SelectionEntry.Col1),
                            Width = ListFieldEntry.Star,
                            ReadOnly = true
                        },
                        new ListFieldEntry {Hdr = "Efternamn", Fld = nameof(SelectionEntry.Col2), Width = ListFieldEntry.Star,
                            ReadOnly = true}
                    };

                    Columns.Add(dataGrid1, listFieldEntries);
                }
                else
                {
                    // Other selection types have no rows to choose from, so the grid stays hidden;
                    // PLRecalc hides it again on every recalculation.
                    dataGrid1.Visibility = Visibility.Hidden;
                }
                dataGrid1.ItemsSource = SelectionList;

                // Excel is offered here and rejected later in the handlers for anything but a
                // list. Printer is the starting destination.
                PrintDestinationCombo.InitCombo(GetPrintDestinations(true), nameof(ComboInfoShortTextEntry.Text), nameof(ComboInfoShortTextEntry.Code));
                PrintDestinationCombo.SelectedValue = OutputDeviceEnum.Printer;

                // The stored recipient number is cast directly to SendToEnum, so it must match the
                // enum order.
                SendTo = (SendToEnum)App.ProgramUserAppSettings.GetSendTo();

                NoOfCols = App.ProgramUserAppSettings.GetNoOfCols();
                NoOfRows = App.ProgramUserAppSettings.GetNoOfRows();
                LeftMargin = App.ProgramUserAppSettings.GetLeftMargin();
                RightMargin = App.ProgramUserAppSettings.GetRightMargin();
                TopMargin = App.ProgramUserAppSettings.GetTopMargin();
                BottomMargin = App.ProgramUserAppSettings.GetBottomMargin();

                // Label and to-do are hidden by default, and the switch below shows them again
                // only for Customer and Person (label) and for ProgramUser (to-do).
                rbLabel.Visibility = Visibility.Hidden;
                rbProgramUserToDo.Visibility = Visibility.Hidden;

                SetWhatHeaderFromTypeOfPS(TypeOfPrintSelection);

                // Default texts speak of customers. Person, ProgramUser and Note replace them,
                // while CheckList, Respite and the send types keep them.
                rbAllRecords.Content = "Kunder enligt urval";
                rbSelectedRecord.Content = "Vald kund";

                switch (TypeOfPrintSelection)
                {
                    case TypeOfPrintSelectionEnum.Customer:
                        rbLabel.Visibility = Visibility.Visible;
                        break;
                    case TypeOfPrintSelectionEnum.Person:
                        rbAllRecords.Content = "Kontakter enligt urval";
                        rbSelectedRecord.Content = "Vald kontakt";
                        rbLabel.Visibility = Visibility.Visible;
                        SendToPanel.Visibility = Visibility.Hidden;
                        break;
                    case TypeOfPrintSelectionEnum.ProgramUser:
                        rbAllRecords.Content = "Alla medarbetare";
                        rbSelectedRecord.Content = "Vald medarbetare";
                        rbProgramUserToDo.Visibility = Visibility.Visible;
                        break;
                    // These types offer neither list nor form, so those buttons and their caption
                    // are hidden.
                    case TypeOfPrintSelectionEnum.CheckList:
                    case TypeOfPrintSelectionEnum.Respite:
                    case TypeOfPrintSelectionEnum.IncomeTaxSend:
                    case TypeOfPrintSelectionEnum.AnnualReportSend:
                        rbList.Visibility = Visibility.Hidden;
                        rbForm.Visibility = Visibility.Hidden;
                        LabelListType.Visibility = Visibility.Hidden;
                        break;
                    case TypeOfPrintSelectionEnum.Note:
                        rbAllRecords.Content = "Alla anteckningar";
                        rbSelectedRecord.Content = "Vald anteckning";
                        rbList.Visibility = Visibility.Hidden;
                        rbForm.Visibility = Visibility.Hidden;
                        LabelListType.Visibility = Visibility.Hidden;
                        break;
                }

                // Hands the cancel button to the grid.
                dataGrid1.DialogCancelButton = buttonCancel;
            }
            catch (Exception e)
            {
                Debug.ExceptionAlert(e);
                throw;
            }
        }

        /// <summary>
        /// Replaces the heading that the selection type chose. It is useful only after
        /// construction, since the setup sets the heading itself.
        /// </summary>
        public void SetWhatHeader(string headerText)
        {
            WhatHeader.Content = headerText;
        }

        /// <summary>
        /// The parameter shadows the property of the same name. Unknown values fall back to the
        /// customer heading.
        /// </summary>
        private void SetWhatHeaderFromTypeOfPS(TypeOfPrintSelectionEnum TypeOfPrintSelection)
        {
            switch (TypeOfPrintSelection)
            {
                case TypeOfPrintSelectionEnum.Customer:
                    WhatHeader.Content = "Kunder";
                    break;
                case TypeOfPrintSelectionEnum.Person:
                    WhatHeader.Content = "Kontakter";
                    break;
                case TypeOfPrintSelectionEnum.ProgramUser:
                    WhatHeader.Content = "Medarbetare";
                    break;
                case TypeOfPrintSelectionEnum.CheckList:
                    WhatHeader.Content = "Bevakningslistor";
                    break;
                case TypeOfPrintSelectionEnum.IncomeTaxSend:
                    WhatHeader.Content = "Deklarationer";
                    break;
                case TypeOfPrintSelectionEnum.AnnualReportSend:
                    WhatHeader.Content = "Årsredovisningar";
                    break;
                case TypeOfPrintSelectionEnum.Respite:
                    WhatHeader.Content = "Anstånd";
                    break;
                case TypeOfPrintSelectionEnum.Note:
                    WhatHeader.Content = "Anteckningar";
                    break;
                default:
                    WhatHeader.Content = "Kunder";
                    break;
            }
        }

        /// <summary>
        /// For ProgramUser, PLRecalc shows the to-do option only while the selected-record button
        /// is checked, so both are checked together here.
        /// </summary>
        public void SetDefaultProgramUserToDo()
        {
            rbSelectedRecord.IsChecked = true;
            rbProgramUserToDo.IsChecked = true;
        }

        /// <summary>
        /// PLRecalc runs first so that panel, grid and preview visibility match the radio buttons
        /// as the dialog opens. Single-click editing gets the same recalculation helper so checkbox
        /// edits trigger it too.
        /// </summary>
        private void PrintSelectionDialog_Loaded(object sender, RoutedEventArgs e)
        {
            if (!App.IsRunning) return;

            PLRecalc(sender, e);
            dataGrid1.InitSingleClickEditing(pLRecalcableHelper);

            dataGrid1.InitCheckListBox();

            buttonPreview.Focus();

            dataGrid1.RowBackground = System.Windows.Media.Brushes.White;
            dataGrid1.AlternatingRowBackground = System.Windows.Media.Brushes.WhiteSmoke;

        }

        /// <summary>
        /// Reads the radio buttons once, when the user confirms; the properties are not kept in
        /// sync while the dialog is open.
        /// </summary>
        private void SetSettings()
        {
            PrintSelectedRecord = rbSelectedRecord.IsChecked ?? false;

            if (rbList.IsChecked ?? false)
            {
                TypeOfPrint = TypeOfPrintEnum.List;
            }
            else if (rbForm.IsChecked ?? false)
            {
                TypeOfPrint = TypeOfPrintEnum.Form;
            }
            else if (rbLabel.IsChecked ?? false)
            {
                TypeOfPrint = TypeOfPrintEnum.Label;
            }
            else if (rbProgramUserToDo.IsChecked ?? false)
            {
                TypeOfPrint = TypeOfPrintEnum.ProgramUserToDo;
            }

            // The combo's selected value is unboxed as the destination enum.
            OutputDevice = (OutputDeviceEnum)PrintDestinationCombo.SelectedValue;
            // Label layout and recipient are saved together, the recipient as an int, and only for
            // label prints, so list or form prints leave the stored label settings untouched.
            if (rbLabel.IsChecked ?? false)
            {
                App.ProgramUserAppSettings.SetLabelSettings(NoOfCols, NoOfRows, LeftMargin, RightMargin, TopMargin, BottomMargin, (int)SendTo);
            }
        }

        /// <summary>
        /// Excel accepts only lists. For example, Form with Excel shows the error and leaves the
        /// dialog open, with no settings read.
        /// </summary>
        private void Print_Click(object sender, RoutedEventArgs e)
        {
            if ((rbList.IsChecked == false) && (OutputDeviceEnum)PrintDestinationCombo.SelectedValue == OutputDeviceEnum.Excel)
            {
                Message.Error("Endast utskrift av lista kan göras till Excel-fil.");
                return;
            }

            SetSettings();
            PrintPreview = false;
            CloseDialog(DialogResult.OK);
        }

        /// <summary>
        /// PLRecalc already disables this button for Excel; this check repeats the rule when the
        /// handler runs anyway.
        /// </summary>
        private void Preview_Click(object sender, RoutedEventArgs e)
        {
            if ((OutputDeviceEnum)PrintDestinationCombo.SelectedValue == OutputDeviceEnum.Excel)
            {
                Message.Error("Förhandsgranskning är inte tillgänglig vid utskrift till Excel-fil.");
                return;
            }

            SetSettings();
            PrintPreview = true;
            CloseDialog(DialogResult.OK);
        }


        /// <summary>
        /// The result is the base result; this class adds no condition of its own.
        /// </summary>
        public override bool PLQueryChange(object sender, RoutedEventArgs e)
        {
            if (!base.PLQueryChange(sender, e)) return false;

            return true;
        }

        /// <summary>
        /// Adds nothing to the base change handling.
        /// </summary>
        public override void PLChange(object sender, RoutedEventArgs e)
        {
            base.PLChange(sender, e);
        }

        /// <summary>
        /// The label settings panel is collapsed rather than hidden, so it gives up its layout
        /// space when labels are not chosen.
        /// </summary>
        public override void PLRecalc(object sender, EventArgs e)
        {
            LabelSettings.Visibility = rbLabel.IsChecked ?? false ? Visibility.Visible : Visibility.Collapsed;
            if (TypeOfPrintSelection == TypeOfPrintSelectionEnum.ProgramUser)
            {
                // Example: a ProgramUser print with to-do checked, where the user switches to all
                // records. The to-do button collapses and list becomes checked, so a hidden option
                // is never the active choice.
                rbProgramUserToDo.Visibility = rbSelectedRecord.IsChecked ?? false ? Visibility.Visible : Visibility.Collapsed;
                if (rbProgramUserToDo.Visibility == Visibility.Collapsed)
                {
                    if (rbProgramUserToDo.IsChecked ?? false)
                    {
                        rbList.IsChecked = true;
                    }
                }
            }

            // The grid shows only for customers or persons with the all-records button checked. A
            // null check state hides it, as do other selection types.
            if ((TypeOfPrintSelection == TypeOfPrintSelectionEnum.Customer || TypeOfPrintSelection == TypeOfPrintSelectionEnum.Person) && rbAllRecords.IsChecked.HasValue)
            {
                if (rbAllRecords.IsChecked.Value)
                {
                    dataGrid1.Visibility = Visibility.Visible;
                }
                else
                {
                    dataGrid1.Visibility = Visibility.Hidden;
                }
            }
            else
            {
                dataGrid1.Visibility = Visibility.Hidden;
            }
            // Preview is disabled whenever Excel is the destination, matching the check in
            // Preview_Click.
            buttonPreview.IsEnabled = ((OutputDeviceEnum)PrintDestinationCombo.SelectedValue != OutputDeviceEnum.Excel);
        }

    }
}
