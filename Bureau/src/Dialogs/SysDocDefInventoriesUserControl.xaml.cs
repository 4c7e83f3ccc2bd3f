/*
 * Settings page for inventory document definitions that binds to the handler's Inventory settings
 * and shows either the Visma or the Other inventory panel, depending on the application chosen in
 * the combo. Init must be called with the handler before use, and base.Init connects the combo to
 * the Apps list. Validate passes errors to the main dialog through AddErrorDescription.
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
	/// Interaction logic for SysDocDefInventoriesUserControl.xaml
	/// </summary>

	public partial class SysDocDefInventoriesUserControl : SysDocDefPageBase
	{
		public SysDocDefInventoriesUserControl()
		{
			try
			{
				this.InitializeComponent();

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

            this.DataContext = sysDocDefHandler.Inventory;

            // Each panel has its own DataContext taken from the Inventory settings.
            this.VismaInventorySettings.DataContext = sysDocDefHandler.Inventory.VismaInventory;
            this.OtherInventorySettings.DataContext = sysDocDefHandler.Inventory.OtherInventory;

            base.Init(sysDocDefHandler, this.appCombo, sysDocDefHandler.Inventory.Apps, mainDialog);
        }

        protected void appCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Hiding both panels first means a missing or unmatched selection shows neither.
            this.VismaInventorySettings.Visibility = Visibility.Collapsed;
            this.OtherInventorySettings.Visibility = Visibility.Collapsed;

            if (this.appCombo.SelectedValue == null)
                return;

            // Assumes the combo's values are AppIdEnum members.
            SysDocDefHandler.AppIdEnum appInEnum = (SysDocDefHandler.AppIdEnum)this.appCombo.SelectedValue;

            switch (appInEnum)
            {
                case SysDocDefHandler.AppIdEnum.VismaInventory:
                    this.VismaInventorySettings.Visibility = Visibility.Visible;
                    break;
                case SysDocDefHandler.AppIdEnum.Other:
                    this.OtherInventorySettings.Visibility = Visibility.Visible;
                    break;
            }
        }

        internal override void Validate()
        {
            SysDocDef.Inventory.Validate(mainDialog.AddErrorDescription);
        }

    }
}
