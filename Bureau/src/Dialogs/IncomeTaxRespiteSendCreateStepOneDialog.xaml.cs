/*
 * First step of creating submission files, shared by the respite flow and the income-tax flow; the
 * constructor flag picks which one. The caller presets SRUPath. Loaded hides the other flow's
 * header and label, retitles the dialog for income tax, and shows the path. The browse button
 * opens a folder picker that starts at SRUPath. OK records the radio choice, offers to create a
 * missing folder, copies the text box back into SRUPath and closes with OK.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using Bureau.BureauUtil;
using WPFUtil.Enums;
using Util;
using Util.DataTypeExtension;
using Util.Diagnostics;
using WPFUtil.Dialog;
using WinFormsUtil.CommonDialogs;

namespace Bureau.Dialogs
{
	/// <summary>
	/// Interaction logic for IncomeTaxRespiteSendCreateStepOneDialog.xaml
	/// </summary>
	public partial class IncomeTaxRespiteSendCreateStepOneDialog : Dialog
	{
		/// <summary>
		/// Fixed at construction. It drives both the Loaded layout and the help path.
		/// </summary>
		private bool _isRespiteDlg;
		/// <summary>
		/// On input, this is the folder shown and the picker's start folder. After OK it holds
		/// whatever the text box contains, even when other media is not selected.
		/// </summary>
		public string SRUPath;
		public bool SaveOnOtherMedia;

		#region Constructors

		/// <summary>
		/// Constructor
		/// </summary>
		public IncomeTaxRespiteSendCreateStepOneDialog(bool isRespiteDlg)
		{
			_isRespiteDlg = isRespiteDlg;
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

		#region Subroutines
		private bool IsRespiteDlg
		{
			get
			{
				return _isRespiteDlg;
			}
		}

		#endregion

		/// <summary>
		/// Appends a section name to the base path. For example, a base of "help/" with the respite
		/// flag gives "help/anstånd".
		/// </summary>
		public override string GetHelpPath(string helpPath)
		{
			string respitePath = _isRespiteDlg ? "anstånd" : "deklarationer";
			return helpPath + respitePath;
		}

		private void RespiteCreateStepOneDialog_Loaded(object sender, RoutedEventArgs e)
		{
			// Undvik problem i designläge
			if (App.IsRunning == false)
			{
				return;
			}

			if (IsRespiteDlg)
			{
				// Byråanstånd
				this.txtblInfoHeaderIncomeTaxSend.Visibility = Visibility.Collapsed;
				this.lblSendViaIncomeTaxSend.Visibility = Visibility.Collapsed;
			}
			else
			{
				// Inkomstdeklarationer
				this.Title = "Skapa inlämningsfiler - steg 1";
				this.txtblInfoHeaderRespite.Visibility = Visibility.Collapsed;
				this.lblSendViaRespite.Visibility = Visibility.Collapsed;
			}

			tbPathOtherMedia.Text = SRUPath;
		}

		private void OK_Click(object sender, RoutedEventArgs e)
		{
			// Assigned before validation, so the value is updated even when the user later
			// declines to create the folder.
			SaveOnOtherMedia = rbOtherMedia.IsChecked.GetValueOrDefault();

			// The folder check runs only for other media with a non-empty path. An empty path
			// passes straight through and is returned as an empty SRUPath.
			if (rbOtherMedia.IsChecked.GetValueOrDefault() && !tbPathOtherMedia.Text.IsEmpty() && !(Directory.Exists(tbPathOtherMedia.Text)))
			{
				MessageBoxResult result = WPFUtil.Message.Message.Query(String.Format("Mappen '{0}' finns inte. Vill du skapa den?", tbPathOtherMedia.Text), MessageBoxButton.YesNo, MessageBoxResult.Yes);

				if (result == MessageBoxResult.No)
				{
					// Answering No returns without closing, so the user can edit the path and try
					// again.
					return;
				}
				else
				{
					// Skapa katalog
					Util.IO.DirectoryUtil.CreateDirectoryIfNotExists(this.tbPathOtherMedia.Text);
				}
			}
			SRUPath = tbPathOtherMedia.Text;

			CloseDialog(WPFUtil.Enums.DialogResult.OK);
		}

		private void btnPathOtherMedia_Click(object sender, RoutedEventArgs e)
		{
			var dialog = new FolderBrowserDialog();
			dialog.Description = "Välj katalog:";
			dialog.SelectedPath = SRUPath;

			// On cancel the text box keeps its previous value.
			if (dialog.ShowDialog() == WinFormsUtil.CommonDialogs.DialogResult.OK)
			{
				tbPathOtherMedia.Text = dialog.SelectedPath;

			}
		}
	}
}
