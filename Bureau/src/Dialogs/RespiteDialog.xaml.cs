/*
 * A plain dialog whose code only builds its XAML content, closes with an OK result on OK, hands
 * the PL change hooks to the base class and leaves recalculation empty.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using WPFUtil.Dialog;
using WPFUtil.DBFieldSupport;
using WPFUtil.DataGrid;
using Bureau.BureauUtil;
using WPFUtil;
using WPFUtil.PLRecalcableSupport;
using WPFUtil.Enums;

namespace Bureau.Dialogs
{
    /// <summary>
    /// Interaction logic for RespiteDialog.xaml
    /// </summary>
    public partial class RespiteDialog : Dialog
    {
        public RespiteDialog()
        {
            try
            {
                InitializeComponent();

                if (App.IsRunning)
                {
                    if (BureauUtil.HelpUtil.IsDuringGenerateHelpIdFile)
                        return;
                }
            }
            catch (Exception Ex)
            {
                // Any construction error is shown through ExceptionAlert, then rethrown to the
                // caller.
                Util.Diagnostics.Debug.ExceptionAlert(Ex);
                throw Ex;
            }
        }

        private void RespiteDialog_Loaded(object sender, RoutedEventArgs e)
        {
            if (!App.IsRunning) // Designer?
                return;
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            CloseDialog(WPFUtil.Enums.DialogResult.OK);
        }

        /// <summary>
        /// Returns false only when the base class refuses the change.
        /// </summary>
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
        /// Does nothing, so no recalculation runs for this dialog.
        /// </summary>
        public override void PLRecalc(object sender, EventArgs e)
        {
            return;
        }

    }
}
