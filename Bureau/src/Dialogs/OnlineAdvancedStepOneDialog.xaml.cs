/*
 * First step of removing a connection to the online services. The caller sets InvokeInText, and
 * Loaded inserts it into the header and info labels. Continue closes the dialog with OK. The PL
 * overrides add nothing to the base class: PLQueryChange passes on the base result, PLChange
 * delegates, and PLRecalc does nothing.
 */
using System;
using System.Windows;
using WPFUtil.Dialog;
using Util.Diagnostics;
using Bureau.BureauUtil;

namespace Bureau.Dialogs
{
	/// <summary>
	/// Interaction logic for OnlineAdvancedStepOneDialog
	/// </summary>
	public partial class OnlineAdvancedStepOneDialog : Dialog
	{
		#region Data members

		/// <summary>
		/// Read only in Loaded, so it must be set before the dialog is shown. A null value is
		/// formatted as an empty string.
		/// </summary>
		public string InvokeInText;

		#endregion

		#region Constructors

		/// <summary>
		/// OnlineAdvancedStepOneDialog constructor
		/// </summary>
		public OnlineAdvancedStepOneDialog()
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

		private void OnlineAdvancedStepOneDialog_Loaded(object sender, RoutedEventArgs e)
		{
			// Undvik problem i designläge
			if (App.IsRunning == false)
			{
				return;
			}

			lblHeader.Content = String.Format("Ta bort {0} koppling till Vismas internettjänster.", this.InvokeInText);
			lblInfoText.Content = String.Format("Innan du tar bort {0} koppling till tjänsterna kan du prova\natt synkronisera under Kommandomenyn för att se om\ndet löser dina problem.", this.InvokeInText);
		}

		private void Continue_Click(object sender, RoutedEventArgs e)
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
		}

		public override void PLRecalc(object sender, EventArgs e)
		{
		}

		#endregion

	}
}
