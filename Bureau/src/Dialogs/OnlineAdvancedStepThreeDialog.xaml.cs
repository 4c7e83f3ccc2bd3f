/*
 * Final confirmation step for removing a connection to the online services. The caller sets
 * InvokeInText and DisplayNumberAndName before showing the dialog; Loaded fills the header, the
 * info label and the checkbox caption from them. Each time PLChange runs, the delete button's
 * enabled state follows the checkbox. Delete closes the dialog with OK.
 */
using System;
using System.Windows;
using WPFUtil.Dialog;
using Util.Diagnostics;
using Bureau.BureauUtil;

namespace Bureau.Dialogs
{
	/// <summary>
	/// Interaction logic for OnlineAdvancedStepThreeDialog
	/// </summary>
	public partial class OnlineAdvancedStepThreeDialog : Dialog
	{
		#region Data members

		public string InvokeInText;
		/// <summary>
		/// This becomes the checkbox caption, which the user must tick before the delete button can
		/// be used.
		/// </summary>
		public string DisplayNumberAndName;
		public string CustomerNo;

		#endregion

		#region Constructors

		/// <summary>
		/// OnlineAdvancedStepThreeDialog constructor
		/// </summary>
		public OnlineAdvancedStepThreeDialog()
		{
			try
			{
				this.InitializeComponent();

				if (App.IsRunning && HelpUtil.IsDuringGenerateHelpIdFile) { }
			}
			catch (Exception ex)
			{
				Debug.ExceptionAlert(ex);
				throw ex;
			}
		}

		#endregion

		#region Eventhandlers

		private void OnlineAdvancedStepThreeDialog_Loaded(object sender, RoutedEventArgs e)
		{
			// Undvik problem i designläge
			if (App.IsRunning == false)
			{
				return;
			}

			lblHeader.Content = String.Format("Ta bort {0} koppling till Vismas internettjänster", this.InvokeInText);
			lblInfoText.Content = String.Format("Ta bort {0} koppling till Vismas internettjänster:", this.InvokeInText);
			chkbxNumberAndName.Content = this.DisplayNumberAndName;
		}

		private void Delete_Click(object sender, RoutedEventArgs e)
		{
			// Stäng Dialog
			this.CloseDialog(WPFUtil.Enums.DialogResult.OK);
		}

		public override bool PLQueryChange(object sender, RoutedEventArgs e)
		{
			if (base.PLQueryChange(sender, e) == false)
			{
				return false;
			}

			return true;
		}

		public override void PLChange(object sender, RoutedEventArgs e)
		{
			base.PLChange(sender, e);
			// An unchecked or indeterminate box gives false from GetValueOrDefault, which disables
			// the delete button.
			this.buttonDelete.IsEnabled = chkbxNumberAndName.IsChecked.GetValueOrDefault();
		}

		public override void PLRecalc(object sender, EventArgs e)
		{
		}

		#endregion
	}
}
