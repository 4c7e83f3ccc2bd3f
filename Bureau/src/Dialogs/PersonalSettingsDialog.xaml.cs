/*
 * Edits per-user settings: the reminder days before, the search result limit with its optimization
 * switch, and whether the Outlook add-in is registered under the current user's registry hive. The
 * constructor fills the reminder field from the program's user settings, and the Loaded handler
 * reads the add-in registry key and the local interface settings. OK_Click validates the input and
 * writes everything back. It then compares the checkbox with the registry state captured on load,
 * and only when they differ does it insert or delete the add-in key and tell the user that Outlook
 * must be restarted.
 */
using Bureau.BureauUtil;
using System;
using System.Windows;
using Util.DataTypeExtension;
using Util.Diagnostics;
using WPFUtil.DBFieldSupport;
using WPFUtil.Dialog;
using WPFUtil.Enums;
using WPFUtil.Message;
using Trace = Util.Diagnostics.Trace;

namespace Bureau.Dialogs
{
    /// <summary>
    /// Interaction logic for PersonalSettingsDialog.xaml
    /// </summary>
    public partial class PersonalSettingsDialog : Dialog
    {
        /// <summary>
        /// Registry state found in the Loaded handler; OK_Click compares the checkbox against it to
        /// decide whether to add or remove the add-in key.
        /// </summary>
        private bool outlookRegistryKeysInstalled = false;

        public PersonalSettingsDialog()
        {
            try
            {
                InitializeComponent();
                if (!App.IsRunning || HelpUtil.IsDuringGenerateHelpIdFile)
                {
                    return;
                }

                string reminderDaysBeforeFromXcu = App.ProgramUserAppSettings.ReminderDaysBefore;
                // An empty stored value leaves the field with whatever text the XAML gives it.
                if (!reminderDaysBeforeFromXcu.IsEmpty())
                {
                    reminderDaysBefore.Text = reminderDaysBeforeFromXcu;
                }
            }
            catch (Exception ex)
            {
                Debug.ExceptionAlert(ex);
                throw ex;
            }
        }

        private void PersonalSettingsDialog_Loaded(object sender, RoutedEventArgs e)
        {
            if (!App.IsRunning)
            {
                return;
            }

            // Read from system registry if it has already been installed, i.e. checkbox should be marked.
            try
            {
                Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(
                    @"SOFTWARE\Microsoft\Office\Outlook\AddIns\BureauOutlookAddin.Connect");
                // A missing key means not installed. All three values must match what
                // InsertOutlookRegistryKeys writes, with LoadBehavior as the integer 3; any
                // exception while reading is logged and leaves the flag false.
                if (key != null)
                {
                    outlookRegistryKeysInstalled = key.GetValue("FriendlyName").Equals("Bureau Outlook Addin") &&
                                                   key.GetValue("Description").Equals("Bureau Outlook Addin") &&
                                                   key.GetValue("LoadBehavior").Equals(3);
                    key.Close();
                }
            }
            catch (Exception ex)
            {
                Trace.ExceptionWrite("Error reading Outlook addin registry keys.", ex);
            }

            maxNoInSeachResult.Text = ((App)Application.Current).LocalSettings.UserInterfaceSettings.MaxNoInSeachResult.ToString();
            chbUseSeachOptimization.IsChecked = ((App)Application.Current).LocalSettings.UserInterfaceSettings.UseSeachOptimization;
            UseOutlookAddin.IsChecked = outlookRegistryKeysInstalled;
        }

        private bool ReminderDaysBeforeIsValid()
        {
            var days = 0;
            var isNum = int.TryParse(reminderDaysBefore.Text, out days);
            // Accepts only whole numbers from 0 to 999 inclusive; for example "12" passes, while
            // "-1", "1000" and "abc" fail.
            return isNum && days >= 0 && days <= 999;
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            if (!ReminderDaysBeforeIsValid())
            {
                Message.Error("Värdet ska vara ett heltal mellan 0 och 999.");
                return;
            }

            App.ProgramUserAppSettings.ReminderDaysBefore = reminderDaysBefore.Text;

            // TryParse overwrites max even when parsing fails, setting it to 0, and the floor then
            // raises it to 10: "abc" and "5" both store 10, while "50" stores 50.
            var max = ((App)Application.Current).LocalSettings.UserInterfaceSettings.MaxNoInSeachResult;
            try
            {
                int.TryParse(maxNoInSeachResult.Text, out max);
                if (max < 10)
                {
                    max = 10;
                }
            }
            catch { }

            ((App)Application.Current).LocalSettings.UserInterfaceSettings.MaxNoInSeachResult = max;
            ((App)Application.Current).LocalSettings.UserInterfaceSettings.UseSeachOptimization = chbUseSeachOptimization.IsChecked.Value;
            // With optimization off, the combo dialog limit is set to -1 instead of the entered
            // maximum; the entered maximum is still saved in the settings above.
            if (chbUseSeachOptimization.IsChecked.Value)
            {
                DBFieldComboDialog.MaxNoOfItemInCD = max;
            }
            else
            {
                DBFieldComboDialog.MaxNoOfItemInCD = -1;
            }

            bool outlookRegistryKeysChecked = UseOutlookAddin.IsChecked ?? false;
            // Registry writes and the restart notice happen only when the checkbox differs from
            // the state read on load.
            if (outlookRegistryKeysInstalled != outlookRegistryKeysChecked)
            {
                string messagePrefix = "Ändringen kommer att slå igenom när Microsoft Outlook har startats om.";
                if (outlookRegistryKeysInstalled)
                {
                    RemoveOutlookRegistryKeys();
                    messagePrefix += "\r\nKnappen 'Kopiera till Galbemex Byråstöd' kommer dock att finnas kvar.";
                }
                else
                {
                    InsertOutlookRegistryKeys();
                    // GetTypeFromProgID returns null when no Outlook COM class is registered on
                    // the machine, and in that case the user gets an extra note about a local
                    // install.
                    if (Type.GetTypeFromProgID("Outlook.Application") == null)
                    {
                        messagePrefix += "\r\n\r\nObservera att för att kunna kopiera från Microsoft Outlook måste programmet vara lokalt installerat.";
                    }
                }
                Message.Info(messagePrefix);
            }

            base.CloseDialog(DialogResult.Ok);
        }

        private void RemoveOutlookRegistryKeys()
        {
            // Delete the RootKey in HKEY_CURRENT_USER if it already exists.
            try
            {
                // DeleteSubKeyTree removes the key together with all its values; failures, such as
                // the key not existing, are logged rather than shown to the user.
                Microsoft.Win32.Registry.CurrentUser.DeleteSubKeyTree(@"SOFTWARE\Microsoft\Office\Outlook\AddIns\BureauOutlookAddin.Connect");
            }
            catch (Exception ex)
            {
                Trace.ExceptionWrite("Error deleting Outlook addin registry keys.", ex);
            }
        }

        private void InsertOutlookRegistryKeys()
        {
            // Register addin in Outlook.
            try
            {
                // CreateSubKey opens the key if it already exists, so its values are overwritten.
                // LoadBehavior is stored as the DWORD 3 to match the check in the Loaded handler.
                Microsoft.Win32.RegistryKey key =
                Microsoft.Win32.Registry.CurrentUser.CreateSubKey(
                    @"SOFTWARE\Microsoft\Office\Outlook\AddIns\BureauOutlookAddin.Connect");

                key.SetValue("FriendlyName", "Bureau Outlook Addin");
                key.SetValue("Description", "Bureau Outlook Addin");
                key.SetValue("LoadBehavior", 3, Microsoft.Win32.RegistryValueKind.DWord);

                key.Close();
            }
            catch (Exception ex)
            {
                Trace.ExceptionWrite("Error inserting Outlook addin registry keys.", ex);
            }
        }
    }
}
