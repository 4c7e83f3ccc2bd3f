/*
 * A WPF form control for editing one person record held in a PLPerson. It embeds the PersonUC
 * child control and a read-only grid of the customers linked to the selected person. The
 * constructor builds the grid columns and binds the form to the PLPerson. It also hooks a
 * save-time event that aborts saving when PersonUC cannot create a customer. The Loaded handler
 * refills the grid and sizes the user-field control each time, but loads user-field data only on
 * the first load. The PL overrides hand each lifecycle call to PersonUC, and the navigation
 * methods open a customer either from the person's tax id or from the grid selection.
 */
using BureauServer.BusinessObjects;
using Alsavan;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using WPFUtil.DBFieldSupport;
using WPFUtil.DataGrid;
using WPFUtil.DataGridColumnUtil;
using WPFUtil.MucSupport;
using Bureau.UserControls;
using WPFUtil.Events;
using System.Runtime.Serialization.Formatters.Binary;
using WPFUtil;
using WPFUtil.Message;
using System.Windows.Threading;

namespace Bureau
{
	public partial class PersonFormSuc : FormSucBase, Bureau.UserControls.IPersonUserControlContainer
	{
        private PLPerson _plPerson;
        private PersonMuc _containerMuc;

        PLPerson plPerson
        {
            get { return _plPerson; }
            set { _plPerson = value; }
        }

        /// <summary>
        /// Public wrapper that exposes the protected GetPLBase result, the same PLPerson, to
        /// outside callers.
        /// </summary>
        public PLBase GetPLBaseFix()
        {
            return GetPLBase();
        }

        protected override PLBase GetPLBase()
        {
            return _plPerson;
        }

        WPFUtil.DataGridColumnUtil.DataGridColumnUtil columnUtil = new WPFUtil.DataGridColumnUtil.DataGridColumnUtil();
        /// <summary>
        /// Column set for the customer grid; each Fld is a property path on the rows returned by
        /// GetCustomerListByPerson, and every column is read-only.
        /// </summary>
        public List<WPFUtil.DataGrid.ListFieldEntry> DataGridFldList = new List<WPFUtil.DataGrid.ListFieldEntry>()
        {
            new WPFUtil.DataGrid.ListFieldEntry { Hdr = "Kundnr", Fld = "CustomerNo", Width = 60, ReadOnly = true },
            new WPFUtil.DataGrid.ListFieldEntry { Hdr = "Kund", Fld = "DisplayName", Width = 80, ReadOnly = true },
            new WPFUtil.DataGrid.ListFieldEntry { Hdr = "Huvudkontakt", Fld = "DisplayFirstCustomerPersonContact", Width = 80, ReadOnly = true },
            new WPFUtil.DataGrid.ListFieldEntry { Hdr = "Roll", Fld = "DisplayFirstCustomerPersonFunction", Width = 133, ReadOnly = true }
        };


		#region Constructors

		public PersonFormSuc( PersonMuc containerMuc, PLPerson plPerson )
            : base( Alsavan.ManagedDBLock.LockType.PlPerson )
		{ // Init
			try
			{
                InitializeComponent();

                // Returning here leaves the whole constructor, so the second block below never
                // runs at design time or during help-id generation, and the form stays unbound.
                if (!App.IsRunning || BureauUtil.HelpUtil.IsDuringGenerateHelpIdFile)
                    return; // GenerateDesign

                dataGrid1.CanUserAddRows = false;
                dataGrid1.CanUserDeleteRows = false;

                WPFUtil.DataGrid.Columns.Add(dataGrid1, DataGridFldList);

                this.plPerson = plPerson;

                columnUtil.InitHelper(new BureauUtil.DataGridColumnUtilHelper());
            }
			catch ( Exception ex )
			{
				// Every failure is shown to the user and then rethrown, so a form that fails to
				// build is never handed back half-initialised.
				Util.Diagnostics.Debug.ExceptionAlert( ex );	// Vi lagrar inget i loggen
                throw ex;								// Vi avbryter upplägget
			}

			try
			{
				_containerMuc	= containerMuc;
				DataContext = plPerson;

				// Runs PersonUC's customer creation after validation passes, so a failure there
				// can still cancel the save.
				plPerson.PostPrepareForSaveAfterValidateEvent += new PLBase.PrepareForSaveHandler( HandlePostPrepareForSaveAfterValidate );

				PersonUC.Container = this;
                PersonUC.DataContext = plPerson;

				// Field bindings resolve relative to the person's Selected record, so a field path
				// such as "Name" binds to "Selected.Name".
				DBFieldDataContextSubPath = "Selected.";
				DBFieldTableId = (short)BureauServer.Database.DatabaseDefinition.TableId.Persons;

                userFieldsUserControl.PLRecalcableHelper = pLRecalcableHelper;
			}
			catch ( Exception ex )
			{
				Util.Diagnostics.Debug.ExceptionAlert( ex );	// Vi lagrar inget i loggen
                throw ex;								// Vi avbryter upplägget
			}
		}

		#endregion

		#region Events

		private void PersonFormSuc_Loaded(object sender, RoutedEventArgs e)
		{
			try
			{
                if (!App.IsRunning)
                    return;

                // On a repeat load, such as after switching tabs, any pending data-affected events
                // are dropped before the grid is refilled below.
                if (this.isLoadedCalled)
					HandlePendingDataAffectedEvents();

				
                // The grid is reloaded on every load, so the customer list reflects server data at
                // the time the form is shown.
                if (plPerson != null && plPerson.Selected != null)
                {                 
                    this.dataGrid1.ItemsSource = App.BureauServerAPI.Customers.GetCustomerListByPerson(plPerson.Selected.PersonId);                    
                }
                else
                {                    
                    this.dataGrid1.ItemsSource = null;
                }


                columnUtil.Init(this.dataGrid1, null, "PFS_PRDG", null);

                // Indices 0 to 5 are read, so at least six columns are needed; for example, widths
                // of 50 and 70 give NameWidth 120, and four widths of 50 give ValueWidth 200.
                if (PersonUC.surroundingGrid.ColumnDefinitions != null && PersonUC.surroundingGrid.ColumnDefinitions.Count > 5)
                {
                    this.userFieldsUserControl.NameWidth = PersonUC.surroundingGrid.ColumnDefinitions[0].ActualWidth + PersonUC.surroundingGrid.ColumnDefinitions[1].ActualWidth;
                    this.userFieldsUserControl.ValueWidth = PersonUC.surroundingGrid.ColumnDefinitions[2].ActualWidth + PersonUC.surroundingGrid.ColumnDefinitions[3].ActualWidth + PersonUC.surroundingGrid.ColumnDefinitions[4].ActualWidth + PersonUC.surroundingGrid.ColumnDefinitions[5].ActualWidth;
                }
                else
                {
                    this.userFieldsUserControl.NameWidth = 120;
                    this.userFieldsUserControl.ValueWidth = 200;
                }
                // User-field definitions are bound only once, while the combo dialogs are set up
                // again on every load.
                if (!this.isLoadedCalled)
                    userFieldsUserControl.InitUserFieldData(App.CurrentSession.PersonUserFieldDefinitionHandler, "Selected");
				DBFieldComboDialog.SetUpAllComboDialogs(userFieldsUserControl);

                isLoadedCalled = true;
			}
			catch (Exception f)
			{
                Util.Diagnostics.Debug.ExceptionAlert(f);
			}
		}
        private bool isLoadedCalled = false;

        private void HandlePendingDataAffectedEvents()
        {
            // Discards the pending events without processing them.
            if (pendingDataAffectedEvents != null)
            {
                pendingDataAffectedEvents = null;
            }
        }
		#endregion

		#region Databinding

		private void HandlePostPrepareForSaveAfterValidate( ref bool aborted )
		{
			// Once another handler has set aborted, it stays set, and customer creation is not
			// attempted.
			if (!aborted)
			{
				if (!PersonUC.CreateCustomerIfNeeded())
					aborted = true;
			}
		}

		public void HandlePLPerson_PropertyChanged( object sender, PropertyChangedEventArgs e )
		{
			// Only a change of the selected person matters; other property changes leave the grid
			// untouched.
			if ( e.PropertyName == "Selected" )
			{
				UnmarkErrorsAndWarnings( this );

				if (plPerson.Selected != null)
				{
					PersonUC.InvalidatePerson();

					// Unlike the Loaded handler, this keeps the user's current sort order when the
					// rows are replaced.
					this.dataGrid1.SetItemsSourceKeepSorting(App.BureauServerAPI.Customers.GetCustomerListByPerson(plPerson.Selected.PersonId));

					
				}
				else
				{
					this.dataGrid1.SetItemsSourceKeepSorting(null);
				}
			}
		}

		#endregion

		#region PLFormMuc(Default)

		public override void PLInformNoDataExist()
		{
			Message.Error("Klicka på knappen Ny kontakt för att lägga upp en ny kontakt.");
		}

		/// <summary>
		/// The three checks run in order and stop at the first refusal, so the base check runs only
		/// if reloading and PersonUC both allow the change.
		/// </summary>
		public override bool PLQueryChange(object sender, RoutedEventArgs e)
		{
			if (!ReloadSelectedFirstInPLQueryChange())
				return false;
			if (!PersonUC.UserControl_PLQueryChange(sender, e))
				return false;
			if (!base.PLQueryChange(sender, e))
				return false;

			return true;
		}

		public override void PLChange(object sender, RoutedEventArgs e)
		{
			PersonUC.UserControl_PLChange(sender, e);
			base.PLChange(sender, e);
		}

		/// <summary>
		/// Recalculation goes only to PersonUC; the base implementation is not called.
		/// </summary>
		public override void PLRecalc(object sender, EventArgs e)
		{
			PersonUC.UserControl_PLRecalc(sender, e);
		}

		public override void PLStartEditing(object sender, RoutedEventArgs e)
		{
			PersonUC.UserControl_PLStartEditing(sender, e);

			base.PLStartEditing(sender, e);
		}

		#endregion

		#region IPersonUserControlContainer Members

		public BureauServer.BusinessObjects.Person UCPerson
		{
			get { return plPerson.Selected; }
		}

		public bool GotoCustomer()
		{
            // With no person selected, the user gets the no-data message instead of navigating.
            if (plPerson == null || plPerson.Selected == null)
            {
                this.PLInformNoDataExist();
                return false;
            }

            return GotoCustomer(plPerson.Selected);
        }

        public bool IsGotoCustomerCustomerEnabled()
        {
            // Used to enable the go-to action only when a customer row is selected in the grid.
            return this.dataGrid1.SelectedItem is Customer;
        }

        public bool GotoCustomerCustomer()
        {
            Customer cust = this.dataGrid1.SelectedItem as Customer;

            if (cust == null)
            {
                Message.Error("Ingen kund är markerad.");
                return false;
            }

            // Opens the customer form on the selected customer's id without calling QuerySave,
            // unlike the static GotoCustomer below.
            ListFormMucBase.GotoRecord(typeof(CustomerMuc), new ActivateMucInfo(cust.CustomerId, null));
            return true;
        }



		public static bool GotoCustomer(BureauServer.BusinessObjects.Person person)
		{
			if (person != null)
			{
				// Navigation needs a tax id that the server confirms as an existing customer;
				// otherwise false is returned silently.
				if (person.CustomerTaxId.HasValue && App.BureauServerAPI.Customers.CustomerExists(person.CustomerTaxId.Value))
				{
					// If the user cancels the save prompt, navigation is skipped and false is
					// returned.
					if (!App.QuerySave().IsCanceled)
					{
						ListFormMucBase.GotoRecord(typeof(CustomerMuc),
							new ActivateMucInfo(person.CustomerTaxId.Value, null));
                        
                        return true;
					}
				}
			}

            return false;
		}

		#endregion

        #region IPersonUserControlContainer Members


        public void FinishCreateCustomer(BureauServer.BusinessObjects.Customer customer)
        {
            //Ingen post-behandling behövs ännu...
        }

        /// <summary>
        /// This form has no current customer, so the container always reports null.
        /// </summary>
        public Guid? GetCurrentCustomer()
        {
            return null;
        }

        #endregion

        /// <summary>
        /// Both image buttons forward to PersonUC's own handlers, so the SMS and email logic stays
        /// in the child control.
        /// </summary>
        private void imgbtnSMS_Click(object sender, RoutedEventArgs e)
        {
            PersonUC.PhoneMobileBtn_Click(sender, e);
        }

        private void imgbtnEmail_Click(object sender, RoutedEventArgs e)
        {
            PersonUC.EmailBtn_Click(sender, e);
        }
    }
}
