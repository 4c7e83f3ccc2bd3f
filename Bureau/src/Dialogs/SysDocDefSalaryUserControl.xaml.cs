/*
 * A settings page for salary document definitions. It binds the handler's Salary data to the page
 * and to each app-specific settings panel. It then shows only the panel that matches the app
 * chosen in the combo box, and passes validation errors to the owning dialog.
 */
using System;
using System.Windows;

using Base = Bureau.Base;

namespace Bureau.Dialogs
{
    public partial class SysDocDefSalaryUserControl : Base.SysDocDefPageBase
    {
        public SysDocDefSalaryUserControl()
        {
            try
            {
                InitializeComponent();
                // The handler is attached after InitializeComponent because appCombo exists only
                // once the XAML has been loaded.
                this.appCombo.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(appCombo_SelectionChanged);
            }
            catch (Exception ex)
            {
                Util.Diagnostics.Debug.ExceptionAlert(ex);
                throw ex;
            }
        }

        internal void Init(SysDocDefHandler sysDocDefHandler, SysDocDefDialog mainDialog)
        {
            this.DataContext = sysDocDefHandler.Salary;
            // Each panel gets its own sub-object as DataContext, so its bindings resolve against
            // that app's settings rather than against the whole Salary object.
            this.VismaSalarySettings.DataContext = sysDocDefHandler.Salary.VismaSalary;
            this.VismaSalarySpecialSettings.DataContext = sysDocDefHandler.Salary.VismaSalarySpecial;
            this.OtherSalarySettings.DataContext = sysDocDefHandler.Salary.OtherSalary;

            Init(sysDocDefHandler, this.appCombo, sysDocDefHandler.Salary.Apps, mainDialog);
        }

        protected void appCombo_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Every panel is hidden first, so a null selection or an app without a panel leaves
            // none visible; Hidden still keeps their layout space.
            this.VismaSalarySettings.Visibility = Visibility.Hidden;
            this.VismaSalarySpecialSettings.Visibility = Visibility.Hidden;
            this.OtherSalarySettings.Visibility = Visibility.Hidden;

            if (this.appCombo.SelectedValue == null)
                return;

            // SelectedValue must hold an AppIdEnum; for example, choosing Other shows only
            // OtherSalarySettings.
            switch ((SysDocDefHandler.AppIdEnum)this.appCombo.SelectedValue)
            {
                case SysDocDefHandler.AppIdEnum.VismaSalary:
                    this.VismaSalarySettings.Visibility = Visibility.Visible;
                    break;
                case SysDocDefHandler.AppIdEnum.VismaSalarySpecial:
                    this.VismaSalarySpecialSettings.Visibility = Visibility.Visible;
                    break;
                case SysDocDefHandler.AppIdEnum.Other:
                    this.OtherSalarySettings.Visibility = Visibility.Visible;
                    break;
                default:
                    break;
            }
        }

        internal override void Validate()
        {
            // Errors found in the salary settings go to the dialog's AddErrorDescription through
            // mainDialog.
            SysDocDef.Salary.Validate(new SysDocDefHandler.AddErrorDescriptionDelegate(this.mainDialog.AddErrorDescription));
        }
    }
}
