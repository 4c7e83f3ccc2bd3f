using System;
using System.Windows;
using Microsoft.Win32;
using WPFUtil.Dialog;
using WPFUtil.Enums;
using WPFUtil.Message;
using Util.DataTypeExtension;
using Util.Diagnostics;
using Util.Object;
using Util.SystemUtil;
using BureauServer;
using BureauServer.Database;
using Bureau.BureauUtil;

namespace Bureau.Dialogs
{
    /// <summary>
    /// The bureau's own settings that the other screens read and nothing else sets: the company
    /// folder of the administration program, the Time database, the first customer number and the
    /// defaults for tax filing, respite and the participant check. Works on a copy of the session
    /// bureau, which is updated only when the server accepts the change.
    /// </summary>
    public partial class BureauSettingsDialog : Dialog
    {
        /// <summary>The administration program's settings key (32-bit view of HKLM\Software).</summary>
        private const string AdminRegistryKey = "Scandinavian PC Systems\\Administration";

        public BureauServer.BusinessObjects.Bureau BureauWorkCopy { get; set; }

        public BureauSettingsDialog()
        {
            try
            {
                InitializeComponent();

                if (!App.IsRunning || HelpUtil.IsDuringGenerateHelpIdFile)
                    return;
                DBFieldTableId = (short)DatabaseDefinition.TableId.Bureaus;
                BureauWorkCopy = new BureauServer.BusinessObjects.Bureau();
                ObjectHelper.AssignViaReflection(BureauWorkCopy, App.CurrentSession.Bureau);
                BureauWorkCopy.PrepareForUpdate();
                DataContext = BureauWorkCopy;
            }
            catch (Exception e)
            {
                Debug.ExceptionAlert(e);
                throw e;
            }
        }

        /// <summary>
        /// A value the administration program keeps under its settings key; empty when it is not
        /// installed or has no such value.
        /// </summary>
        public static string GetRegistryKeyAdmin(string valueName)
        {
            try
            {
                using (RegistryKey key = SystemUtility.GetLocalMachineSoftwareKey32(false).OpenSubKey(AdminRegistryKey, false))
                {
                    object value = key == null ? null : key.GetValue(valueName);
                    return value == null ? string.Empty : value.ToString();
                }
            }
            catch (Exception ex)
            {
                Trace.ExceptionWrite("GetRegistryKeyAdmin " + valueName, ex);
                return string.Empty;
            }
        }

        private void CompanyPathAdmin_Click(object sender, RoutedEventArgs e)
        {
            SelectAdminCompanyDialog dlg = new SelectAdminCompanyDialog(BureauWorkCopy);
            if (dlg.ShowDialog(this) == DialogResult.OK)
                BureauWorkCopy.CompanyPathAdmin = dlg.GetSelectedCompanyPathAdmin();
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            OpStatus os = App.BureauServerAPI.Bureaus.Update(BureauWorkCopy);
            if (!os.IsOK)
            {
                Message.Error(os.ToString());
                return;
            }

            ObjectHelper.AssignViaReflection(App.CurrentSession.Bureau, BureauWorkCopy);
            CloseDialog(DialogResult.OK);
        }
    }
}
