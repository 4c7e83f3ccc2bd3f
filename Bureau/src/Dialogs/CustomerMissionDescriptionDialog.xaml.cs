/*
 * Lets the user edit a customer's mission description in a dialog seeded from a caller's TextBox,
 * then writes the result back to that TextBox. The constructor copies the caller's text into
 * MissionDescription and fills the header. The Loaded handler copies the caller's caret and
 * selection and sets the length limit from the database. If a key event opened the dialog, the
 * Loaded handler replays that key into the editor and enables OK. DataReloadedEventHandler
 * refreshes the customer and text, or closes the dialog, and OK_Click copies text, caret and
 * selection back before closing.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BureauServer.BusinessObjects;
using BureauServer;
using Bureau.UserControls;
using WPFUtil.VirtualKeyboard;
using BureauServer.Database;
using Util.DataTypeExtension;

namespace Bureau.Dialogs {
    /// <summary>
    /// Interaction logic for CustomerMissionDescriptionDialog.xaml
    /// </summary>
    public partial class CustomerMissionDescriptionDialog : global::WPFUtil.Dialog.Dialog {

        private Customer _customer { get; set; }
        private MissionEnum _missionCode { get; set; }

        public string MissionDescription { get; set; }

        /// <summary>
        /// The caller's TextBox: read by FillDialogData and Loaded, and overwritten only by
        /// OK_Click.
        /// </summary>
        private TextBox _originalTextBoxMissionDescription { get; set; }

        private KeyEventArgs _sourceKeyEvent { get; set; }
        /// <summary>Modifiers to assign to the key pressed</summary>
        private ModifierKeys? _modifiers { get; set; }
        /// <summary>Is the shift key pressed</summary>
        private bool _shift { get; set; }
        /// <summary>For determine if user left OK, Cancel or X button</summary>
        private bool _leavingDialog { get; set; }
        /// <summary>For determine if show Dialog by key or click button</summary>
        protected bool IsShowDialogByKey {
            get {
                // True only when modifiers were supplied; the three-argument constructor passes
                // null, so a dialog opened by a button click reports false.
                return _modifiers.HasValue;
            }
        }

        /// <summary>
        /// Opens without a replayed key: no key event, no modifiers, shift off.
        /// </summary>
        public CustomerMissionDescriptionDialog(Customer customer, MissionEnum missionCode, TextBox textBoxMissionDescription) : this(customer, missionCode, textBoxMissionDescription, null, null, false) { }

        public CustomerMissionDescriptionDialog(Customer customer, MissionEnum missionCode, TextBox textBoxMissionDescription, KeyEventArgs sourceEvent, ModifierKeys? modifiers, bool shift) {

            InitializeComponent();
            // Setup stops here outside a running app or during help-id generation, leaving every
            // field unset.
            if (App.IsRunning == false || Bureau.BureauUtil.HelpUtil.IsDuringGenerateHelpIdFile == true)
                return;

            IsPLRecalcableSubDialog = true;
            _customer = customer;
            _missionCode = missionCode;
            _originalTextBoxMissionDescription = textBoxMissionDescription;
            _sourceKeyEvent = sourceEvent;
            _modifiers = modifiers;
            _shift = shift;
            //------------------
            _leavingDialog = false;
            //------------------
            DataContext = this;

            string missionName = Mission.GetDisplayName(_missionCode);
            // An empty display name leaves the header template as it is; otherwise the mission
            // name fills {0} and the customer's display name fills {1}.
            if (missionName.Length != 0) {
                header.Content = string.Format(header.Content.ToString(), missionName, _customer.DisplayName);
            }

            // MissionDescription is still null here, so Equals fails and the caller's text is
            // always copied in.
            FillDialogData();

            // Whenever the dialog itself takes keyboard focus, focus is passed to the description
            // box.
            GotKeyboardFocus += Handle_GotKeyboardFocus;
        }

        private void Handle_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e) {
            description.Focus();
        }

        /// <summary>Fill dialog data</summary>
        /// <returns>Mission Description is unchanged or not</returns>
        private bool FillDialogData() {

            string sunlightManHrs = _originalTextBoxMissionDescription.Text;
            // Returns true only when the caller's text already matches MissionDescription; a
            // reload that changed the text returns false.
            bool isSameMissionDescription = sunlightManHrs.Equals(MissionDescription);
            if (isSameMissionDescription == false) {
                MissionDescription = sunlightManHrs;
            }
            return isSameMissionDescription;
        }

        /// <summary>
        /// Update the local objects when the data is reloaded.
        /// </summary>
        /// <param name="businessObject">The reloaded business object.</param>
        public void DataReloadedEventHandler(BusinessObject businessObject) {

            // A reloaded object that is null or not a Customer flags the change query to return
            // false and closes the dialog.
            if ((businessObject as Customer) == null) {
                FormSucBase.DoReturnFalseInReloadSelectedFirstInPLQueryChange = true;
                ForceClose();
            } else {
                _customer = businessObject as Customer;
                // The flag is also raised when the reload brought a different description.
                if (FillDialogData() == false) {
                    FormSucBase.DoReturnFalseInReloadSelectedFirstInPLQueryChange = true;
                }
            }
        }

        private void CustomerMissionDescriptionDialog_Loaded(object sender, RoutedEventArgs e) {
            if (App.IsRunning == false)
                return;

            description.Focus();
            // The selection is set after the caret, so a non-empty selection from the caller
            // decides where editing starts.
            description.CaretIndex = _originalTextBoxMissionDescription.CaretIndex;
            description.SelectionStart = _originalTextBoxMissionDescription.SelectionStart;
            description.SelectionLength = _originalTextBoxMissionDescription.SelectionLength;
            if (this.IsShowDialogByKey == false) {
                int descriptionLength = _originalTextBoxMissionDescription.Text.Length;
                // Only for click-opened dialogs: a caret at 0 is moved to the end, e.g. 12
                // characters of text put the caret at 12.
                if (description.CaretIndex == 0) {
                    //  The caret may be put in the first position after loading the text when a multiline textbox gets the focus.
                    //  But it should be put at the end.
                    description.CaretIndex = descriptionLength;
                    description.SelectionStart = descriptionLength;
                    description.SelectionLength = descriptionLength;
                }
            }

            //------------------------------------------------------------
            //  Set MaxLength of TextBox Description with AppDatabase
            //------------------------------------------------------------
            description.MaxLength = AppDatabase.GetTextBoxMaxInputLength((short)DatabaseDefinition.TableId.CustomerMissions, "Description").Value;
            //------------------------------------------------------------

            if (_sourceKeyEvent != null) {
                // The focused element is captured before the change query and start-editing calls;
                // if none is focused, the description box receives the key.
                IInputElement focusedElement = Keyboard.FocusedElement;
                if (PLQueryChange(sender, e)) {
                    PLStartEditing(sender, e);
                    //  For Dialog which needs Press Key to show Dialog
                    if (focusedElement == null) {
                        //  For Dialog after Press Key to Load
                        focusedElement = description;
                    }
                    // _modifiers.Value needs modifiers to have been passed with the key event, as
                    // the six-argument constructor allows.
                    VirtualKeyboard.SendKey(focusedElement, _sourceKeyEvent.Key, _modifiers.Value, _shift);                         
                    // Sending the opening key counts as an edit, so OK becomes enabled.
                    PLChange(sender, e);
                }
            }
        }

        public override void PLChange(object sender, RoutedEventArgs e) {
            // OK is enabled by any change notification.
            buttonOK.IsEnabled = true;
        }

        public override void PLStartEditing(object sender, RoutedEventArgs e) {
            base.PLStartEditing(sender, e);
        }

        private void OK_Click(object sender, RoutedEventArgs e) {
            _leavingDialog = true;
            //------------------
            _originalTextBoxMissionDescription.Text = description.Text.SubstringSafe(0, description.MaxLength);
            _originalTextBoxMissionDescription.CaretIndex = description.CaretIndex;
            _originalTextBoxMissionDescription.SelectionStart = description.SelectionStart;
            _originalTextBoxMissionDescription.SelectionLength = description.SelectionLength;
            //------------------

            CloseDialog(WPFUtil.Enums.DialogResult.OK);
        }

    }
}
