/*
 * Runs the customer missions panel, where editing a mission's notes always goes through a modal
 * description dialog rather than typing straight into the box. The dialog opens in one of two
 * ways: clicking the image inside a description box, or pressing a key in it. The key path has two
 * steps. CheckDescriptionChange is given a PreviewKeyDown and records a pending DescriptionHelper,
 * and the box's KeyUp then calls ShowDescriptionDialog, which opens the dialog with that captured
 * key state. The CustomerMissionDescriptionDialog property and PendingDescriptionHelper are the
 * state these steps share. The panel also fills the tax-type and summary-type combos and opens
 * CustomerRoleDialog for mission roles.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.ComponentModel;
using System.Xml.Serialization;
using WPFUtil.DBFieldSupport;
using Bureau.BureauUtil;
using Bureau.Dialogs;
using Util.Diagnostics;
using BureauServer;
using BureauServer.BusinessObjects;
using Util;
using WPFUtil.PLRecalcableSupport;
using WPFUtil.Message;
using WPFUtil.DataGridColumnUtil;

using PLUC = Bureau.CustomerMissionsUserControl;

namespace Bureau
{
    public partial class CustomerMissionsUserControl : UserControl
    {
        /// <summary>
        /// Contextinformationen som behövs för att hantera anteckningsdialogen via event som inte är knyta till en textruta (utan t ex keydown)
        /// </summary>
        public class DescriptionHelper
        {
            /// <summary>
            /// The description box that received the key, and the mission resolved from its name by
            /// GetMissionCodeFromTextBox.
            /// </summary>
            public TextBox Tb { get; set; }
            public MissionEnum MissionCode { get; set; }
            /// <summary>
            /// Holds the PreviewKeyDown args. ShowDescriptionDialog later casts them to
            /// KeyEventArgs, which gives null for any other event type.
            /// </summary>
            public RoutedEventArgs EventArgs { get; set; }
            public ModifierKeys Modifiers { get; set; }
            /// <summary>
            /// True when the typed letter is effectively upper case, meaning Shift XOR CapsLock.
            /// For example, CapsLock on with Shift held gives false.
            /// </summary>
            public bool Shift { get; set; }
        }        
        /// <summary>
        /// Non-null from an accepted PreviewKeyDown in CheckDescriptionChange until the next
        /// ShowDescriptionDialog. While it is set, further key presses do not start a new pending
        /// entry.
        /// </summary>
        private DescriptionHelper _pendingDescriptionHelper = null;
        private DescriptionHelper PendingDescriptionHelper { get { return _pendingDescriptionHelper; } set { _pendingDescriptionHelper = value; } }
        /// <summary>
        /// Every handler that opens a dialog first checks that this and its Selected are non-null,
        /// and calls PLInformNoDataExist otherwise.
        /// </summary>
        public PLCustomer plCustomer { get; set; }

        /// <summary>
        /// Optional. If it is set before Loaded, it wires the text-box button handlers for this
        /// control's DBField boxes.
        /// </summary>
        public DBFieldSupportHelper dBFieldSupportHelper = null;

        /// <summary>
        /// Must be set before Loaded and before key handling, because Loaded reads
        /// CustomerResp.DataGridFieldList and the key and description paths use its
        /// pLRecalcableHelper.
        /// </summary>
        public CustomerFormSuc Container { get; set; }

        /// <summary>
        /// Non-null only while a description dialog is showing. It serves as the
        /// one-dialog-at-a-time guard for both the click path and the key path.
        /// </summary>
        private CustomerMissionDescriptionDialog CustomerMissionDescriptionDialog { get; set; }

        public CustomerMissionsUserControl()
        {
            try
            {
                InitializeComponent();

                // When App.IsRunning is false, only the XAML tree is built and no handlers or
                // combo sources are attached. Loaded returns early on the same test.
                if (!App.IsRunning)
                    return;

                // sätt datakontext för gränssnittselementen
                this.DataContext = this.plCustomer;

                // Skd-kontroll
                incomeTaxesHasMission.Click += Handle_incomeTaxesHasMission_ClickEvent;
                // All twelve description boxes share one image handler, and the mission is worked
                // out afterwards from the enclosing box's x:Name.
                accountingDescription.ImageClickHandler = textBoxBtnImage_MouseLeftButtonUp;
                salariesDescription.ImageClickHandler = textBoxBtnImage_MouseLeftButtonUp;
                vATAndEmploymentTaxesDescription.ImageClickHandler = textBoxBtnImage_MouseLeftButtonUp;
                annualAccountingDescription.ImageClickHandler = textBoxBtnImage_MouseLeftButtonUp;
                corpGroupAccountingDescription.ImageClickHandler = textBoxBtnImage_MouseLeftButtonUp;
                auditingDescription.ImageClickHandler = textBoxBtnImage_MouseLeftButtonUp;
                incomeTaxesDescription.ImageClickHandler = textBoxBtnImage_MouseLeftButtonUp;
                statementOfIncomeDescription.ImageClickHandler = textBoxBtnImage_MouseLeftButtonUp;
                contractInsuranceDescription.ImageClickHandler = textBoxBtnImage_MouseLeftButtonUp;
                statementOfRevenueDescription.ImageClickHandler = textBoxBtnImage_MouseLeftButtonUp;
                statementOfInterestDescription.ImageClickHandler = textBoxBtnImage_MouseLeftButtonUp;
                dividendLimitSmallCompanyDescription.ImageClickHandler = textBoxBtnImage_MouseLeftButtonUp;
                // The combo displays each entry's Text and selects by Code, which is the enum
                // value cast to short.
                skdType.ItemsSource = skdTypes;
                skdType.DisplayMemberPath = "Text";
                skdType.SelectedValuePath = "Code";

                PeriodicSummaryType.ItemsSource = PeriodicSummaryTypes;
                PeriodicSummaryType.DisplayMemberPath = "Text";
                PeriodicSummaryType.SelectedValuePath = "Code";
            }
            catch (Exception ex) { Debug.ExceptionAlert(ex); throw ex; }
        }
        /// <summary>
        /// Adapts an enum value to the short code that ComboInfoShortTextEntry stores.
        /// PeriodicSummaryTypeEntry below does the same for its enum.
        /// </summary>
        public class SkdTypeEntry : ComboInfoShortTextEntry
        {
            public SkdTypeEntry(Customer.SkdTypeEnum code, string text) : base((short)code, text) { }
        }
        public class PeriodicSummaryTypeEntry : ComboInfoShortTextEntry
        {
            public PeriodicSummaryTypeEntry(Customer.PeriodicSummaryTypeEnum code, string text) : base((short)code, text) { }
        }
        /// <summary>
        /// Field initializers run before the constructor body, so this list already exists when the
        /// constructor assigns it as ItemsSource. The order here is the order shown in the combo.
        /// </summary>
        protected List<SkdTypeEntry> skdTypes = new List<SkdTypeEntry>() 
        {
            new SkdTypeEntry(Customer.SkdTypeEnum.PaperCustomer, Customer.GetSkdTypeName(Customer.SkdTypeEnum.PaperCustomer)),
            new SkdTypeEntry(Customer.SkdTypeEnum.eSKDCustomer, Customer.GetSkdTypeName(Customer.SkdTypeEnum.eSKDCustomer)),            
            new SkdTypeEntry(Customer.SkdTypeEnum.eSKDBureau, Customer.GetSkdTypeName(Customer.SkdTypeEnum.eSKDBureau)),
            new SkdTypeEntry(Customer.SkdTypeEnum.PaperBureau, Customer.GetSkdTypeName(Customer.SkdTypeEnum.PaperBureau)),
            new SkdTypeEntry(Customer.SkdTypeEnum.NotUsed, Customer.GetSkdTypeName(Customer.SkdTypeEnum.NotUsed))
        };

        /// <summary>
        /// Same pattern as skdTypes, but here NotUsed is listed first instead of last.
        /// </summary>
        protected List<PeriodicSummaryTypeEntry> PeriodicSummaryTypes = new List<PeriodicSummaryTypeEntry>()
        {
            new PeriodicSummaryTypeEntry(Customer.PeriodicSummaryTypeEnum.NotUsed, Customer.GetPeriodicSummaryTypeName(Customer.PeriodicSummaryTypeEnum.NotUsed)),
            new PeriodicSummaryTypeEntry(Customer.PeriodicSummaryTypeEnum.eBureau, Customer.GetPeriodicSummaryTypeName(Customer.PeriodicSummaryTypeEnum.eBureau)),
            new PeriodicSummaryTypeEntry(Customer.PeriodicSummaryTypeEnum.PaperBureau, Customer.GetPeriodicSummaryTypeName(Customer.PeriodicSummaryTypeEnum.PaperBureau)),
            new PeriodicSummaryTypeEntry(Customer.PeriodicSummaryTypeEnum.eCustomer, Customer.GetPeriodicSummaryTypeName(Customer.PeriodicSummaryTypeEnum.eCustomer)),
            new PeriodicSummaryTypeEntry(Customer.PeriodicSummaryTypeEnum.PaperCustomer, Customer.GetPeriodicSummaryTypeName(Customer.PeriodicSummaryTypeEnum.PaperCustomer))
        };

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!App.IsRunning)
                    return;

                // Grids get this control as their context and all other elements get plCustomer
                // (see FixGridDefDataContext).
                FixGridDefDataContext(this, this);
                RefreshExpanders();

                // The KeyUp handlers complete the key path: the pending entry recorded by
                // CheckDescriptionChange is consumed here.
                accountingDescription.KeyUp += Handle_Description_KeyUpEvent;
                salariesDescription.KeyUp += Handle_Description_KeyUpEvent;
                vATAndEmploymentTaxesDescription.KeyUp += Handle_Description_KeyUpEvent;
                annualAccountingDescription.KeyUp += Handle_Description_KeyUpEvent;
                corpGroupAccountingDescription.KeyUp += Handle_Description_KeyUpEvent;
                auditingDescription.KeyUp += Handle_Description_KeyUpEvent;
                incomeTaxesDescription.KeyUp += Handle_Description_KeyUpEvent;
                statementOfIncomeDescription.KeyUp += Handle_Description_KeyUpEvent;
                contractInsuranceDescription.KeyUp += Handle_Description_KeyUpEvent;
                statementOfRevenueDescription.KeyUp += Handle_Description_KeyUpEvent;
                statementOfInterestDescription.KeyUp += Handle_Description_KeyUpEvent;
                dividendLimitSmallCompanyDescription.KeyUp += Handle_Description_KeyUpEvent;

                if (null != dBFieldSupportHelper)
                {
                    dBFieldSupportHelper.DBFieldSetupTextBoxBtnEventHandlers(this);
                }

                // The ItemsSource test makes the program-user combo set up only once, even if
                // Loaded fires again.
                if (null == skdProgramUser.ItemsSource)
                {
                    List<ProgramUser> _ProgramUserArr = CustomerListSuc.GetCachedListOfProgramUsers();
                    // Displays DisplayName and selects by ProgramUserId, using the cached
                    // program-user list and the container's grid field list.
                    skdProgramUser.InitCombo(_ProgramUserArr, "DisplayName", "ProgramUserId", Container.CustomerResp.DataGridFieldList);
                    skdProgramUser.ColumnUtil.InitHelper(new Bureau.BureauUtil.DataGridColumnUtilHelper());
                    skdProgramUser.ColumnUtil.Init(skdProgramUser, "PUCD", null);
                }
            }
            catch (Exception ex) { Debug.ExceptionAlert(ex); throw ex; }
        }
        /// <summary>
        /// The mapping is keyed on x:Name. Renaming a description box in XAML silently yields
        /// MissionEnum.NotUsed.
        /// </summary>
        protected MissionEnum GetMissionCodeFromTextBox(TextBox textBox)
        {
            // The twelve names here match the twelve boxes wired in the constructor and in Loaded.
            switch (textBox.Name)
            {
                case "accountingDescription": return MissionEnum.Accounting;
                case "salariesDescription": return MissionEnum.Salaries;
                case "vATAndEmploymentTaxesDescription": return MissionEnum.VATAndEmploymentTaxes;
                case "annualAccountingDescription": return MissionEnum.AnnualAccounting;
                case "corpGroupAccountingDescription": return MissionEnum.CorpGroupAccounting;
                case "auditingDescription": return MissionEnum.Auditing;
                case "incomeTaxesDescription": return MissionEnum.IncomeTaxes;
                case "statementOfIncomeDescription": return MissionEnum.StatementOfIncome;
                case "contractInsuranceDescription": return MissionEnum.ContractInsurance;
                case "statementOfRevenueDescription": return MissionEnum.StatementOfRevenue;
                case "statementOfInterestDescription": return MissionEnum.StatementOfInterest;
                case "dividendLimitSmallCompanyDescription": return MissionEnum.DividendLimitSmallCompany;
                default: return MissionEnum.NotUsed;
            }
        }

        public void PLInformNoDataExist()
        {
            // Shared "no customer selected" message. It tells the user to click the New customer
            // button.
            Message.Error("Klicka på knappen Ny kund för att lägga upp en ny kund.");
        }

        /// <summary>
        /// Anteckningsknappen har varit nedtryckt
        /// </summary>
        protected void textBoxBtnImage_MouseLeftButtonUp(object sender,MouseButtonEventArgs e)
        {
            if (this.plCustomer == null || this.plCustomer.Selected == null)
            {
                PLInformNoDataExist();
                return;
            }
            // Walks up the visual tree from the clicked image. If no TextBox encloses it, the
            // click does nothing.
            TextBox tb = PLRecalcableHelper.FindVisualParent<TextBox>(sender as Image);
            if (tb == null)
                return;
            // If a dialog is already open, this click is ignored. The property stays set until
            // ShowDialog returns and it is cleared below.
            if (CustomerMissionDescriptionDialog != null)
                return;
            PLRecalcableHelper.SetQuerySaveIsNotNeeded();
            MissionEnum missionCode = GetMissionCodeFromTextBox(tb);
            CustomerMissionDescriptionDialog = new CustomerMissionDescriptionDialog(this.plCustomer.Selected, missionCode, tb);
            // The dialog receives customer reloads only while it is open. Unsubscribing after
            // ShowDialog stops the closed dialog from being notified.
            plCustomer.DataReloadedEvent += CustomerMissionDescriptionDialog.DataReloadedEventHandler;
            // Unlike ShowDescriptionDialog, this path ignores the dialog result and raises no
            // change for the box.
            CustomerMissionDescriptionDialog.ShowDialog(this);
            plCustomer.DataReloadedEvent -= CustomerMissionDescriptionDialog.DataReloadedEventHandler;
            CustomerMissionDescriptionDialog = null;
        }
        public bool IsSkdTypeCombo(Object sender)
        {
            return sender == skdType;
        }
        public bool IsAccountingMission(Object sender)
        {
            // Matches by DBFieldName suffix, for example "Customer.Accounting.HasMission". A
            // checkbox without a DBFieldName never matches.
            return sender is DBFieldCheckBox && (sender as DBFieldCheckBox).DBFieldName != null && (sender as DBFieldCheckBox).DBFieldName.EndsWith(".Accounting.HasMission");
        }
        public bool IsSalaryMission(Object sender)
        {
            return sender is DBFieldCheckBox && (sender as DBFieldCheckBox).DBFieldName != null && (sender as DBFieldCheckBox).DBFieldName.EndsWith(".Salaries.HasMission");
        }
        public bool IsHasMissionCheckBox(Object sender)
        {
            // Broader than the two checks above: any name ending ".HasMission" matches, including
            // ".Accounting.HasMission" and ".Salaries.HasMission".
            return sender is DBFieldCheckBox && (sender as DBFieldCheckBox).DBFieldName != null && (sender as DBFieldCheckBox).DBFieldName.EndsWith(".HasMission");
        }
        public bool IsIncludeInCheckListCheckBox(Object sender)
        {
            return sender is DBFieldCheckBox && (sender as DBFieldCheckBox).DBFieldName != null && (sender as DBFieldCheckBox).DBFieldName.EndsWith(".IncludeInCheckLists");
        }

        /// <summary>
        /// Vid ändringar i textrutan öppnas dialogen för anteckningar.
        /// </summary>
        public bool CheckDescriptionChange(Object sender,RoutedEventArgs e)
        {
            // Only a PreviewKeyDown on a TextBox, with nothing pending, can start a dialog.
            // Returning true means a pending entry now waits for the box's KeyUp.
            if (sender is TextBox && e.RoutedEvent.Equals(Keyboard.PreviewKeyDownEvent) && null == PendingDescriptionHelper)
            {
                TextBox tb = sender as TextBox;
                // For example, "salariesDescription" passes this test. A name that passes but is
                // not in GetMissionCodeFromTextBox yields MissionEnum.NotUsed.
                if (!tb.Name.EndsWith("Description"))
                    return false;

                PendingDescriptionHelper = new DescriptionHelper()
                {
                    Tb = tb,
                    MissionCode = GetMissionCodeFromTextBox(tb)
                };

                if (e is KeyEventArgs)
                {
                    String key = (e as KeyEventArgs).Key.ToString();
                    if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                    {
                        // Ctrl+Z, X, C, V and S leave the box alone. The pending entry is cleared
                        // so the next key press can start afresh.
                        if (key.Equals("Z") || key.Equals("X") || key.Equals("C") || key.Equals("V") || key.Equals("S"))
                        {
                            PendingDescriptionHelper = null;
                            return false;
                        }
                    }
                }

                PendingDescriptionHelper.EventArgs = e;
                PendingDescriptionHelper.Modifiers = Keyboard.Modifiers;
                // Shift XOR CapsLock. For example, CapsLock off with Shift held gives true, and
                // CapsLock on with Shift held gives false.
                PendingDescriptionHelper.Shift = (!Keyboard.IsKeyToggled(Key.CapsLock)
                    && (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift)))
                    || (Keyboard.IsKeyToggled(Key.CapsLock)
                        && !Keyboard.IsKeyDown(Key.LeftShift) && !Keyboard.IsKeyDown(Key.RightShift));

                return true;
            }

            return false;
        }
        private void Handle_Description_KeyUpEvent(object sender, KeyEventArgs e)
        {
            // If nothing is pending, for instance because the key was rejected above,
            // ShowDescriptionDialog only clears state.
            ShowDescriptionDialog();

            // Detta KeyUp event ska inte skapa fler KeyUp event, eller trigga bindingar
            e.Handled = true;
        }
        private void ShowDescriptionDialog()
        {
            // If a dialog is already open, the else branch just focuses it.
            if (null == CustomerMissionDescriptionDialog)
            {
                if (null != PendingDescriptionHelper && null != PendingDescriptionHelper.Tb)
                {
                    if (this.plCustomer == null || this.plCustomer.Selected == null)
                    {
                        PendingDescriptionHelper = null;
                        PLInformNoDataExist();
                        return;
                    }
                    PLRecalcableHelper.SetQuerySaveIsNotNeeded();
                    // The captured key args, modifiers and Shift state go to the dialog together
                    // with the box and mission.
                    CustomerMissionDescriptionDialog = new CustomerMissionDescriptionDialog(this.plCustomer.Selected, PendingDescriptionHelper.MissionCode, PendingDescriptionHelper.Tb, PendingDescriptionHelper.EventArgs as KeyEventArgs, PendingDescriptionHelper.Modifiers, PendingDescriptionHelper.Shift);
                    plCustomer.DataReloadedEvent += CustomerMissionDescriptionDialog.DataReloadedEventHandler;
                    // Only on Ok is a change raised through the container's helper, with the box
                    // as sender, so cancelling leaves the form's change state untouched.
                    if (CustomerMissionDescriptionDialog.ShowDialog(this) == WPFUtil.Enums.DialogResult.Ok)
                    {
                        Container.pLRecalcableHelper.PLChange_Raise_Fix(PendingDescriptionHelper.Tb, new RoutedEventArgs());
                    }
                    plCustomer.DataReloadedEvent -= CustomerMissionDescriptionDialog.DataReloadedEventHandler;
                    CustomerMissionDescriptionDialog = null;
                }

                // Cleared whether or not a dialog was shown, so every KeyUp ends the pending
                // session.
                PendingDescriptionHelper = null;
            }
            else
            {
                CustomerMissionDescriptionDialog.Focus();
            }
        }

        /// <summary>
        /// Has the EventHandler signature so it can be attached to events directly.
        /// </summary>
        public void Refresh(object sender, EventArgs e)
        {
            RefreshExpanders();
        }
        private void RefreshExpanders()
        {
        }
        /// <summary>
        /// Recursively visits the logical tree. Children that are not FrameworkElements, such as
        /// plain content objects, are neither assigned nor descended into. Setting DataContext on
        /// every element overrides the inherited context.
        /// </summary>
        private void FixGridDefDataContext(FrameworkElement parentFwe, Object dBFieldDataContext)
        {
            foreach (Object childObj in LogicalTreeHelper.GetChildren(parentFwe))
            {
                if (childObj is FrameworkElement)
                {
                    FrameworkElement childFwe = childObj as FrameworkElement;
                    if (childFwe is System.Windows.Controls.Grid)
                    {
                        childFwe.DataContext = this;
                    }
                    else
                    {
                        childFwe.DataContext = plCustomer;
                    }
                    FixGridDefDataContext(childFwe, dBFieldDataContext);
                }
            }
        }
        /// <summary>
        /// These are plain CLR properties on the control, which Grids reach because their
        /// DataContext is this control. They raise no change notification, so values set after
        /// bindings are read are not picked up.
        /// </summary>
        public int BtnColWidth { get { return _btnColWidth; } set { _btnColWidth = value; } }
        public int Col0Width { get { return _col0Width; } set { _col0Width = value; } }
        public int Col1Width { get { return _col1Width; } set { _col1Width = value; } }
        public int Col2Width { get { return _col2Width; } set { _col2Width = value; } }
        public int Col3Width { get { return _col3Width; } set { _col3Width = value; } }
        public int Col4Width { get { return _col4Width; } set { _col4Width = value; } }
        public int Col6Width { get { return _col6Width; } set { _col6Width = value; } }
        public int Col7Width { get { return _col7Width; } set { _col7Width = value; } }
        public int ColChBWidth { get { return _colChBWidth; } set { _colChBWidth = value; } }
        public int Col0ProgStartWidth { get { return _col0ProgStartWidth; } set { _col0ProgStartWidth = value; } }
        public int RowHeight { get { return _rowHeight; } set { _rowHeight = value; } }

        private int _btnColWidth = 50;
        private int _col0Width = 155;
        private int _col1Width = 1;
        private int _col2Width = 70;
        private int _col3Width = 180;
        private int _col4Width = 180;
        private int _col6Width = 210;
        private int _col7Width = 60;
        private int _colChBWidth = 18;
        private int _col0ProgStartWidth = 298;
        private int _rowHeight = 25;

        /// <summary>
        /// Öppnar dialogen för att välja ansvarig och deltagare för uppdraget.
        /// </summary>
        private void roleButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.plCustomer == null || this.plCustomer.Selected == null)
            {
                PLInformNoDataExist();
                return;
            }
            PLRecalcableHelper.SetQuerySaveIsNotNeeded();
            // The clicked element's x:Name is passed to the dialog, so renaming a role button in
            // XAML changes what the dialog receives.
            CustomerRoleDialog customerRoleDialog = new CustomerRoleDialog(this.plCustomer.Selected, (sender as FrameworkElement).Name);
            plCustomer.DataReloadedEvent += customerRoleDialog.DataReloadedEventHandler;
            if (customerRoleDialog.ShowDialog(this) == WPFUtil.Enums.DialogResult.Ok)
            {
                RefreshExpanders();
            }
            plCustomer.DataReloadedEvent -= customerRoleDialog.DataReloadedEventHandler;
        }

        private void programUserButton_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Only warns when no customer is selected. The click is not marked handled, so the
        /// checkbox still toggles.
        /// </summary>
        private void Handle_incomeTaxesHasMission_ClickEvent(object sender, RoutedEventArgs e)
        {
            if (this.plCustomer == null || this.plCustomer.Selected == null)
            {
                // Måste ha en kund att jobba med
                PLInformNoDataExist();
                return;
            }
        }

        private void displayResponsibleOrParticipant_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Keys that the container's helper counts as modifying are blocked with a hint to use
            // the Choose button. Setting Handled keeps the key from reaching the box.
            if (Container.pLRecalcableHelper.IsModifyingKey(sender, e.Key, e.IsDown))
            {
                Message.Error("Klicka på Välj... för att välja ansvarig och/eller deltagare för uppdraget.");
                e.Handled = true;
            }
        }
        private void displayResponsibleOrParticipant_PreviewKeyDown2(object sender, KeyEventArgs e)
        {
            if (Container.pLRecalcableHelper.IsModifyingKey(sender, e.Key, e.IsDown))
            {
                // Always opens the role dialog as if vATAndEmploymentTaxesRoleBtn had been
                // clicked, whichever box sent the key.
                roleButton_Click(vATAndEmploymentTaxesRoleBtn, e);
                e.Handled = true;
            }
        }

        private void TextBox_Loaded(object sender, RoutedEventArgs e)
        {
            TextBox tb = sender as TextBox;
            if (null != tb)
            {
                // These display boxes cannot take focus, so they are read-only in practice.
                // Changes go through CustomerRoleDialog instead.
                tb.ToolTip = "Klicka på Välj... för att välja ansvarig och deltagare för uppdraget.";
                tb.Focusable = false;
            }
        }

        private void Accounting_DisplayParticipants_TextChanged(object sender, TextChangedEventArgs e)
        {

        }
    }
}
