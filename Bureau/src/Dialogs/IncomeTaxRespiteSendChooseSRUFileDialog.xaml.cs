/*
 * Asks the user which of two SRU file sets to send when both exist for a customer. The caller sets
 * DisplayCustomerNoAndName and CurrentTaxYear before showing the dialog, and the Loaded handler
 * builds the info text from them. Each button stores its choice in ButtonResult and closes the
 * dialog with Yes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using WPFUtil.Enums;
using Util;
using Util.Diagnostics;
using WPFUtil.Dialog;
using Bureau.BureauUtil;

namespace Bureau.Dialogs
{
	/// <summary>
	/// Interaction logic for IncomeTaxRespiteSendChooseSRUFileDialog.xaml
	/// </summary>
	public partial class IncomeTaxRespiteSendChooseSRUFileDialog : Dialog
	{
		/// <summary>
		/// The choice is 1 for the single-file button and 2 for the double-file button. It stays 0
		/// if the dialog is closed any other way.
		/// </summary>
		public int ButtonResult;
		/// <summary>
		/// This field and CurrentTaxYear are read once, in Loaded, so the caller must set them
		/// before the dialog is shown.
		/// </summary>
		public string DisplayCustomerNoAndName;
		public int CurrentTaxYear;

		#region Constructors

		/// <summary>
		/// IncomeTaxRespiteSendChooseSRUFileDialog constructor
		/// </summary>
		public IncomeTaxRespiteSendChooseSRUFileDialog()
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

		private void IncomeTaxRespiteSendChooseSRUFileDialog_Loaded(object sender, RoutedEventArgs e)
		{
			// Undvik problem i designläge
			if (App.IsRunning == false)
			{
				return;
			}

			this.textBlockInfo.Text = String.Format("Det finns SRU-filer för både enkel taxering och dubbla taxeringar för\n{0} som avser taxeringsår {1}. Välj vilka filer du vill skicka in till Skatteverket. ", DisplayCustomerNoAndName, CurrentTaxYear);

		}

		private void buttonSRUSingle_Click(object sender, RoutedEventArgs e)
		{
			ButtonResult = 1;

			// Stäng Dialog
			this.CloseDialog(DialogResult.Yes);
		}

		private void buttonSRUDouble_Click(object sender, RoutedEventArgs e)
		{
			ButtonResult = 2;

			// Stäng Dialog
			this.CloseDialog(DialogResult.Yes);
		}

		#endregion
	}
}
