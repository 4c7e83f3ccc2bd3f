/*
 * Settings page for annual accounting document definitions that binds to the handler's
 * AnnualAccounting settings and shows either the Visma or the Other settings panel, depending on
 * the application chosen in the combo. Init must be called with the handler before use, and
 * base.Init connects the combo to the Apps list. Validate passes errors to the main dialog through
 * AddErrorDescription.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using WPFUtil.Controls;
using Util;
using Util.Diagnostics;
using Bureau.Base;

namespace Bureau.Dialogs
{
	/// <summary>
	/// Interaction logic for SysDocDefAnnualAccountingUserControl.xaml
	/// </summary>

	public partial class SysDocDefAnnualAccountingUserControl : SysDocDefPageBase
	{
		public SysDocDefAnnualAccountingUserControl()
		{
			try
			{
				this.InitializeComponent();

				// Subscribed once, before Init fills the combo.
				this.appCombo.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(appCombo_SelectionChanged);

            }
			catch (System.Exception e)
			{
				Debug.ExceptionAlert(e);
				throw e;
			}
		}

        internal void Init(SysDocDefHandler sysDocDefHandler, SysDocDefDialog mainDialog)
        {

            this.DataContext = sysDocDefHandler.AnnualAccounting;

            // Each settings panel binds to its own sub-object rather than to the page's
            // DataContext.
            this.VismaAnnualAccountingSettings.DataContext = sysDocDefHandler.AnnualAccounting.VismaAnnualAccounting;
            this.OtherAnnualAccountingSettings.DataContext = sysDocDefHandler.AnnualAccounting.OtherAnnualAccounting;

            base.Init(sysDocDefHandler, this.appCombo, sysDocDefHandler.AnnualAccounting.Apps, mainDialog);
        }

        protected void appCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Both panels are collapsed first so that at most one is visible, and with no
            // selection both stay hidden.
            this.VismaAnnualAccountingSettings.Visibility = Visibility.Collapsed;
            this.OtherAnnualAccountingSettings.Visibility = Visibility.Collapsed;

            if (this.appCombo.SelectedValue == null)
                return;

            // SelectedValue must be an AppIdEnum value, or the cast throws.
            SysDocDefHandler.AppIdEnum appInEnum = (SysDocDefHandler.AppIdEnum)this.appCombo.SelectedValue;

            switch (appInEnum)
            {
                case SysDocDefHandler.AppIdEnum.VismaAnnualAccounting:
                    this.VismaAnnualAccountingSettings.Visibility = Visibility.Visible;
                    break;
                case SysDocDefHandler.AppIdEnum.Other:
                    this.OtherAnnualAccountingSettings.Visibility = Visibility.Visible;
                    break;
            }
        }

        internal override void Validate()
        {
            SysDocDef.AnnualAccounting.Validate(mainDialog.AddErrorDescription);
        }

    }
}
