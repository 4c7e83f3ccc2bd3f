/*
 * Shows the second step of a file-creation flow in one of two modes chosen by a constructor flag.
 * The flag decides the title, which of two info headers stays visible and which help topic is
 * used. The dialog closes with either OK or OpenDirectory, and the caller reads that result.
 */
namespace Bureau.Dialogs {
	using System;
	using System.Windows;
	using System.Windows.Controls;

	using WPFUtil.Dialog;
	using WPFUtil.Enums;

	using Util.Diagnostics;

	using BureauServer.BusinessObjects;

	/// <summary>
	/// Interaction logic for IncomeTaxRespiteSendCreateStepTwoDialog.xaml.
	/// </summary>
	public partial class IncomeTaxRespiteSendCreateStepTwoDialog : Dialog {
		private bool _isRespiteDlg;
		private bool IsRespiteDlg { get { return _isRespiteDlg; } }

		/// <summary>
		/// The flag is stored before InitializeComponent, so the Loaded handler and GetHelpPath can
		/// both read it.
		/// </summary>
		public IncomeTaxRespiteSendCreateStepTwoDialog(bool isRespiteDlg) {
			_isRespiteDlg = isRespiteDlg;

			try {
				InitializeComponent();

				if (!App.IsRunning || BureauUtil.HelpUtil.IsDuringGenerateHelpIdFile) {
					return;
				}
			}
			catch(Exception excp) {
				Debug.ExceptionAlert(excp);
				throw excp;
			}
		}

		private void IncomeTaxRespiteSendCreateStepTwoDialog_Loaded(object sender, System.Windows.RoutedEventArgs e) {
			if (!App.IsRunning) {
				return;
			}

			// In the non-respite mode the title is replaced and the respite header is hidden. In
			// respite mode the XAML title is kept and only the income-tax header is hidden.
			if (!IsRespiteDlg) {
				Title = "Skapa inlämningsfiler - steg 2";
				txtblInfoHeaderRespite.Visibility = Visibility.Collapsed;
			}
			else {
				txtblInfoHeaderIncomeTaxSend.Visibility = Visibility.Collapsed;
			}
		}

		public override string GetHelpPath(string helpPath) {
			// For example, helpPath "x/" gives "x/anstånd" in respite mode and "x/deklarationer"
			// otherwise.
			string helpId = _isRespiteDlg ? "anstånd" : "deklarationer";
			return helpPath + helpId;
		}

		private void OK_Click(object sender, RoutedEventArgs e) {
			CloseDialog(WPFUtil.Enums.DialogResult.OK);
		}

		private void btnOpenDirectory_Click(object sender, RoutedEventArgs e) {
			CloseDialog(WPFUtil.Enums.DialogResult.OpenDirectory);
		}
	}
}
