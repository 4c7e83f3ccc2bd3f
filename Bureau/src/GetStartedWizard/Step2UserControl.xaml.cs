/*
 * Runs the wizard step that picks the XML file customers are imported from. The step is skippable
 * when the server reports that no customers exist, and that same check chooses between the import
 * grid and the error grid. DoStep loads the chosen file into GetStartedData.XmlDocument, which the
 * next step reads, and keeps the wizard on this page with an error text if loading or
 * CheckXmlDocument fails. An empty path skips the step. Browse_Click fills the path and reports
 * the change to the dialog.
 */
#region USING
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using Alsavan.KlientDLL;
using System.Xml;
using System.Xml.Linq;
using WPFUtil.DataGrid;
using Util.CommonDialogSupport;
using System.Windows.Threading;
using WPFUtil.Cursor;
using Util.Diagnostics;
using BureauServer.BusinessObjects;
using Util.DataTypeExtension;
#endregion USING

namespace Bureau.GetStartedWizard
{
	public partial class Step2UserControl : StepBaseUserControl
	{
		public Step2UserControl()
		{
			try
			{
				this.InitializeComponent();
			}
			catch (Exception ex)
			{
				Util.Diagnostics.Debug.ExceptionAlert(ex);
				throw ex;
			}
		}

		internal override bool IsSkipable
		{
			get { return !App.BureauServerAPI.Customers.CustomerExists(); }
		}

		internal override void Init()
		{
            bool customersExists = App.BureauServerAPI.Customers.CustomerExists();

            SkipButtonVisibility = Visibility.Visible;
			// Exactly one of the two grids is visible: the import grid when no customers exist,
			// the error grid otherwise.
			ImportGrid.Visibility = !customersExists ? Visibility.Visible : Visibility.Collapsed;
			errorGrid.Visibility = !customersExists ? Visibility.Collapsed : Visibility.Visible;
		}

		internal override StepType DoStep()
		{
			if (!filePath.Text.IsEmpty())
			{
				bool success = false;
				try
				{
					using (new WaitCursor())
					{
                        // The document is stored on the shared GetStartedData before it is
                        // checked, so a document that fails CheckXmlDocument still stays assigned.
                        GetStartedData.XmlDocument = XDocument.Load(filePath.Text);
                        if (GetStartedData.CheckXmlDocument())
						{
							success = true;
						}
					}
				}
				catch(Exception e)
				{
					// Load and parse exceptions are only traced. They leave success false, so an
					// unreadable file and invalid content end up in the same error path.
					Trace.ExceptionWrite("DoStep(2)", e);
				}

                if (!success)
                {
                    xmlErrorText.Visibility = System.Windows.Visibility.Visible;
                    // NoStep keeps the wizard on this page with the error text showing.
                    return StepType.NoStep;
                }
			}

            // A non-empty path reaches this point only after a successful load, so Step means a
            // valid document is in place. An empty path returns Skip.
            if (!filePath.Text.IsEmpty())
                return StepType.Step;
            else
                return StepType.Skip;
		}

		internal override void PrepareStep()
		{
		}

		internal override bool Validate()
		{
			return true;
		}

		public override void HandleFocus()
		{
			base.HandleFocus();
		}

		public override void PLChangeStep(object sender, RoutedEventArgs e)
		{
            // Any change hides the old error. Continue is enabled when customers already exist, or
            // when the path panel is visible and IsEmptyTrimEnd reports the path as not empty.
            xmlErrorText.Visibility = Visibility.Collapsed;
            mainDialog.buttonContinue.IsEnabled = App.BureauServerAPI.Customers.CustomerExists() || (FilePathPanel.Visibility == Visibility.Visible && !filePath.Text.IsEmptyTrimEnd());
		}

		private void Browse_Click(object sender, RoutedEventArgs e)
		{
            WinFormsUtil.CommonDialogs.OpenFileDialog openFileDialog = new WinFormsUtil.CommonDialogs.OpenFileDialog();
            // The dialog opens in the user's Personal (Documents) folder.
            openFileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            if (openFileDialog.ShowDialog() == WinFormsUtil.CommonDialogs.DialogResult.OK)
            {
					filePath.Text = openFileDialog.FileName;
					// Setting the text in code is followed by an explicit mainDialog.PLChange call
					// with the path box as sender.
					mainDialog.PLChange(filePath, new RoutedEventArgs());
                    HandleFocus();
            }
		}
	}
}
