/*
 * Runs the wizard step that lists the customers parsed from the shared GetStartedData.XmlDocument,
 * lets the user tick rows and edit organisation numbers, and then runs the import on a worker
 * thread. PrepareStep fills GetStartedData.Customers and binds it to the grid. The first DoStep
 * with at least one ticked row switches the layout, disables the buttons and starts
 * GetStartedData.DoStep(this), then returns NoStep. The worker reports back through the
 * IProgressContext members, which marshal onto the dispatcher. Finish shows the log and re-enables
 * Continue, and the next DoStep advances because HasStepped is set.
 */
namespace Bureau.GetStartedWizard
{	
	#region USING
	using System;
	using System.Collections.Generic;
	using System.Windows;
	using System.Windows.Controls;
	using Alsavan.KlientDLL;
	using WPFUtil.DataGrid;
	using System.Threading;
	using Util.CommonDialogSupport;
	using BureauInterop;
	using BureauServer.BusinessObjects;
	using System.Transactions;
	using WPFUtil.Message;
	using System.Linq;
    using WPFUtil.DBFieldSupport;
    using WPFUtil.PLRecalcableSupport;
    using System.Windows.Input;
	#endregion USING

	public partial class Step3UserControl : StepBaseUserControl, IProgressContext
	{
		private PLRecalcableHelper pLRecalcableHelper = new PLRecalcableHelper();
		/// <summary>
		/// Set only by CancelStep, once the import has started, and never reset here.
		/// </summary>
		public Boolean Canceled { get; private set; }

		public Step3UserControl()
		{
			try
			{
				this.InitializeComponent();
				// Each Fld names a property of the bound CreateCustomerWizardArg. The two
				// MultipleRows columns get their cell templates from handlers, and the other
				// columns are read-only.
				var testDirigent = new List<ListFieldEntry>	{ 
					new ListFieldEntry() 
					{
						Hdr = "Välj",
						Fld = "IsChecked",
						MinWidth = 30,
						ColumnControl = ColumnControl.MultipleRows,
						ColumnDefinitionHandler = AddChooseColumn,
					},
                    new ListFieldEntry() 
					{	
                        Hdr = "Företag i Visma Administration", 
						Fld = "DisplayName",
						MinWidth = 220,
						ReadOnly = true
					},
                    new ListFieldEntry()
                    {	
                        Hdr = "Orgnr/Persnr", 
						Fld = "DisplayOrgNo",
						MinWidth = 100,
						ColumnControl = ColumnControl.MultipleRows,
						ColumnDefinitionHandler = AddOrgNoColumn,
					},                   
					new ListFieldEntry() 
					{	
                        Hdr = "Kundnr", 
						Fld = "CustomerNo",
						MinWidth = 50,
						ReadOnly = true
					},
                    new ListFieldEntry()
					{	
                        Hdr = "Information", 
                        Fld = "Information",
						MinWidth = 180,
						ReadOnly = true
					},
				};

                Columns.Add(customerDataGrid, testDirigent);
			}
			catch (Exception ex)
			{
				Util.Diagnostics.Debug.ExceptionAlert(ex);
				throw ex;
			}
		}

		internal override void PrepareStep()
		{
			base.PrepareStep();

			using (new WPFUtil.Cursor.WaitCursor())
			{
                // The document is parsed again on every call, including the call from
                // SearchAgain_Click, and the grid is rebound to the result.
                GetStartedData.ImportAdminXMLData(GetStartedData.XmlDocument);
                UpdateDataSource();
			}
		}

		internal override void SkipStep()
		{
            // Empties the shared list, so no customers from the file remain to be imported.
            GetStartedData.Customers.Clear();
		}

		private void UpdateDataSource()
		{
            // The list itself is bound. EditableItem_GotFocus relies on ItemsSource being a
            // List<CreateCustomerWizardArg>.
            customerDataGrid.ItemsSource = GetStartedData.Customers;
		}

        private System.Windows.Controls.DataGridColumn AddOrgNoColumn(System.Windows.Controls.DataGridColumn dGC)
        {
            return PrepareDataGridTemplateColumn(dGC, "orgNoDataTemplate");
        }

        private System.Windows.Controls.DataGridColumn AddChooseColumn(System.Windows.Controls.DataGridColumn dGC)
        {
            return PrepareDataGridTemplateColumn(dGC, "chooseDataTemplate");
        }

        /// <summary>
        /// The column passed in must be a DataGridTemplateColumn, and templateName must be a
        /// resource key that surroundingGrid can find.
        /// </summary>
        private System.Windows.Controls.DataGridColumn PrepareDataGridTemplateColumn(System.Windows.Controls.DataGridColumn dGC, string templateName)
        {
            (dGC as System.Windows.Controls.DataGridTemplateColumn).CellTemplate =
            surroundingGrid.FindResource(templateName) as DataTemplate;
            return (dGC as System.Windows.Controls.DataGridTemplateColumn);
        }

		internal override bool IsSkipable
		{
			get
			{
				return true;
			}
		}

		private bool HasStepped { get; set; }

		internal override StepType DoStep()
		{
			// A second call, after the import has run, advances the wizard.
			if (HasStepped)
				return StepType.Step;
			
            // When no row is ticked, the wizard moves on without importing anything.
            if (GetStartedData.Customers.Count(c => c.IsChecked) == 0)
				return StepType.Step;

			SwitchContent();
			DoStepWithProgressBar();

			HasStepped = true;

			// NoStep keeps the page open so the progress and log stay visible. Continue stays
			// disabled until Finish re-enables it.
			return StepType.NoStep;
		}

		private void SwitchContent()
		{
			PrepareGrid.Visibility = Visibility.Collapsed;
 			DoStepGrid.Visibility = Visibility.Visible;
 			// The first row sizes to its content and the second row takes the remaining height.
 			surroundingGrid.RowDefinitions[0].Height = new GridLength(1, GridUnitType.Auto);
			surroundingGrid.RowDefinitions[1].Height = new GridLength(1, GridUnitType.Star);
			this.UpdateLayout();
		}

		private void DoStepWithProgressBar()
		{
			mainDialog.buttonContinue.IsEnabled = false;
            mainDialog.buttonSkip.IsEnabled = false;

			progressBar.Minimum = 0;
			// A range of 0 to 1 means callers pass progress as a fraction, for example 0.5 for
			// half done.
			progressBar.Maximum = 1;
			UpdateProgress(0);
			UpdateStatus(String.Empty);
			progressBar.Visibility = Visibility.Visible;

			// A Thread created like this is not a background thread, so it keeps the process alive
			// until GetStartedData.DoStep returns.
			new Thread(DoStepInBackground).Start();
		}

		private void DoStepInBackground()
		{
            GetStartedData.DoStep(this);
		}

		internal override void CancelStep()
		{
			// Cancelling before the import has started does nothing.
			if (!HasStepped)
				return;

			Canceled = true;
		}

		internal override bool Validate()
		{
			// Compares every ticked customer against every other ticked customer with a non-null
			// OrgNo. A row compared with itself is skipped because CustomerNo is equal. For
			// example, ticked rows with CustomerNo 1001 and 1002 that share an organisation number
			// give the error naming both rows, and the step is blocked. The first matching pair
			// ends the check.
			foreach (CreateCustomerWizardArg customer in GetStartedData.Customers)
			{
				if (customer.IsChecked)
				{
					foreach (CreateCustomerWizardArg other in GetStartedData.Customers)
					{
						if (other.IsChecked && other.OrgNo != null && Util.DataTypes.OrgNo.Equals(other.OrgNo, customer.OrgNo) && !customer.CustomerNo.Equals(other.CustomerNo))
						{
							WPFUtil.Message.Message.Error(string.Format("Kunden {0} och kunden {1} har samma organisationsnummer. Bara en av dessa kan importeras.", customer.Name, other.Name));
							return false;
						}
					}
				}
			}

			return true;
		}

		public void UpdateProgress(double progress)
		{
			// BeginInvoke returns at once and runs the setter on the UI thread, so the worker
			// thread can call this method.
			Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new System.Threading.SendOrPostCallback(a => 
				{ 
					progressBar.SetValue(ProgressBar.ValueProperty, progress); 
				}), null);
		}

		public void UpdateStatus(string status)
		{
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new System.Threading.SendOrPostCallback(a => 
				{
					StatusText.SetValue(Label.ContentProperty, status);
				}), null);					
		}

		/// <summary>
		/// The four posts are queued at the same priority and run in order: reset the progress,
		/// clear the status, write the log, then enable Continue.
		/// </summary>
		public void Finish()
		{
			UpdateProgress(0);
			UpdateStatus(String.Empty);
			
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new System.Threading.SendOrPostCallback(a => 
				{
                    SetLogDetails(ApplEnum.Unknown);
				}), null);
			
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new System.Threading.SendOrPostCallback(a => 
				{
					mainDialog.buttonContinue.SetValue(UserControl.IsEnabledProperty, true);
				}), null);
		}


		public void MessageError(string errorMessage)
		{
		}

        /// <summary>
        /// The short status always goes to smallLog. The full log is printed only when the result
        /// code for applEnum is not "OK", otherwise a fixed success message is shown. The progress
        /// bar is hidden either way.
        /// </summary>
        public void SetLogDetails(ApplEnum applEnum)
        {
            GetStartedData.LogHandler.PrintShortStatusLog(applEnum, smallLog);

            if (!GetStartedData.LogHandler.GetResultCodeForLog(applEnum).Equals("OK"))
            {
                GetStartedData.LogHandler.PrintLog(applEnum, log);
            }
            else
            {
                log.Text = "Kundregistret importerades utan problem.";
            }

            progressBar.Visibility = Visibility.Hidden;
        }

        private void DBFieldTextBox_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            PLRecalcableHelper.AddAutoCharacters(sender, e);
        }

        private void DBFieldTextBox_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Tab is let through so focus navigation keeps working.
            if (e.Key.Equals(Key.Tab))
                return;

            if (sender is DBFieldTextBox)
            {
                // A key that IsKeyValidInput rejects is marked handled, so it never reaches the
                // text box.
                if (!new PLRecalcableHelper().IsKeyValidInput(sender, e))
                    e.Handled = true;
            }
        }

		public override void HandleFocus()
		{
			base.HandleFocus();
		}

		public override void PLChangeStep(object sender, RoutedEventArgs e)
		{
		}
		
		private void StepBaseUserControl_Loaded(object sender, RoutedEventArgs e)
		{
		}

		private void SearchAgain_Click(object sender, RoutedEventArgs e)
		{
            WinFormsUtil.CommonDialogs.OpenFileDialog openFileDialog = new WinFormsUtil.CommonDialogs.OpenFileDialog();
            openFileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            if (openFileDialog.ShowDialog() == WinFormsUtil.CommonDialogs.DialogResult.OK)
            {
                bool success = false;
                try
                {
                    // The document is replaced only when Load succeeds, so a read error keeps the
                    // previous document.
                    GetStartedData.XmlDocument = System.Xml.Linq.XDocument.Load(openFileDialog.FileName);
                }
                catch (Exception ex)
                {
                    WPFUtil.Message.Message.Error(string.Format("Filen kunde inte läsas: {0}", ex.Message));
                    return;
                }
                // A failed check leaves the new document assigned but does not change the Continue
                // button.
                if (GetStartedData.CheckXmlDocument())
                {
                    success = true;
                }

                if (success)
                {
                    // Re-parses the new document and rebinds the grid.
                    PrepareStep();
                    mainDialog.buttonContinue.IsEnabled = true;
                }
            }
            else
            {
                // Cancelling the file dialog disables Continue.
                mainDialog.buttonContinue.IsEnabled = false;
            }
		}

		private void customerDataGrid_DataGridCell_Loaded(object sender, RoutedEventArgs e)
		{
			DataGridCell dGc = sender as DataGridCell;

			if (dGc == null)
				return;

			// Cells are not tab stops, so Tab moves between the editors inside the templates
			// rather than the cells.
			dGc.IsTabStop = false;
			dGc.Focusable = false;
		}

		private void customerDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if(customerDataGrid.ItemContainerGenerator != null)
			{
                DataGridRow dataGridRow = customerDataGrid.ItemContainerGenerator.ContainerFromItem(customerDataGrid.SelectedItem) as DataGridRow;
				// Moves focus from the selected row to the next focusable element after it.
				if(dataGridRow != null)
				   dataGridRow.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
			}
		}

		private void EditableItem_GotFocus(object sender, RoutedEventArgs e)
		{
            if (sender is DBFieldTextBox && (sender as DBFieldTextBox).DataContext != null && (sender as DBFieldTextBox).DataContext is CreateCustomerWizardArg)
            {
                CreateCustomerWizardArg createCustomerWizardArg = (sender as DBFieldTextBox).DataContext as CreateCustomerWizardArg;
                // Selects the row whose editor received focus, found by looking up its bound item
                // in the list.
                int rowIndex = (customerDataGrid.ItemsSource as List<CreateCustomerWizardArg>).IndexOf(createCustomerWizardArg);
                customerDataGrid.SelectedIndex = rowIndex;
            }
            else if (sender is CheckBox && (sender as CheckBox).DataContext != null && (sender as CheckBox).DataContext is CreateCustomerWizardArg)
            {
                CreateCustomerWizardArg createCustomerWizardArg = (sender as CheckBox).DataContext as CreateCustomerWizardArg;
                int rowIndex = (customerDataGrid.ItemsSource as List<CreateCustomerWizardArg>).IndexOf(createCustomerWizardArg);
                customerDataGrid.SelectedIndex = rowIndex;
            }
		}

        private void TextBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // Only a visible box reacts. Typing an organisation number ticks its row and clearing
            // it unticks the row, then the text is copied to DisplayOrgNo.
            if (sender is DBFieldTextBox && (sender as DBFieldTextBox).IsVisible && (sender as DBFieldTextBox).DataContext is CreateCustomerWizardArg)
            {
                if (!string.IsNullOrEmpty((sender as DBFieldTextBox).Text))
                   ((sender as DBFieldTextBox).DataContext as CreateCustomerWizardArg).IsChecked = true;
                else if (string.IsNullOrEmpty((sender as DBFieldTextBox).Text))
                    ((sender as DBFieldTextBox).DataContext as CreateCustomerWizardArg).IsChecked = false;

                ((sender as DBFieldTextBox).DataContext as CreateCustomerWizardArg).DisplayOrgNo = (sender as DBFieldTextBox).Text;
            }
        }
	}
}
