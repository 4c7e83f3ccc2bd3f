/*
 * Lists the contact persons of the customer selected in plCustomer in a read-only grid and lets
 * the user open, add, link, unlink or delete them through CustomerPersonDialog. Refresh reloads
 * the list from App.BureauServerAPI by customer id. It then reselects the remembered person or
 * moves to the first row, tells a CustomerFormSuc container to re-read its main-contact
 * properties, and updates the buttons. The selection handler keeps the last selected id for
 * Refresh to use. Opening the detail dialog detaches the Enter-key handler, and focusing a row
 * without Return held re-attaches it.
 */
using BureauServer.BusinessObjects;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Bureau.BureauUtil;
using System.ComponentModel;
using Bureau.Dialogs;
using WPFUtil.DataGrid;
using WPFUtil.DataGridColumnUtil;
using WPFUtil;
using WPFUtil.Enums;
using Util.Diagnostics;
using WPFUtil.PLRecalcableSupport;
using Bureau.KlientDLL;
using Alsavan.ManagedDBLock;
using WPFUtil.Message;
using System.Windows.Data;
using WPFUtil.MucSupport;

namespace Bureau {
	/// <summary>
	/// Interaction logic for CustomerPersonsUserControl.xaml
	/// </summary>
	public partial class CustomerPersonsUserControl : UserControl {


		/// <summary>
		/// Set by the owning form; Customer, the dialogs and the delete path all read the selected
		/// customer through it.
		/// </summary>
		private PLCustomer _plCustomer = null;
		public PLCustomer plCustomer {
			get {
				return _plCustomer;
			}
			set {
				_plCustomer = value;
			}
		}

		/// <summary>
		/// Returns null when there is no PL customer or nothing is selected in it; Refresh uses
		/// that case to empty the grid.
		/// </summary>
		private BureauServer.BusinessObjects.Customer Customer {
			get {
				if (_plCustomer == null || _plCustomer.Selected == null)
					return null;
				return _plCustomer.Selected;
			}
		}
		/// <summary>
		/// Assigned only in Refresh when a customer is selected, so it stays null until then.
		/// </summary>
		private ListOfCustomerPersons CustomerPersons { get; set; }
		public Bureau.UserControls.SubUserControl Container { get; set; }

		/// <summary>
		/// Name of the first person flagged Contact, or an empty string when the list is null or
		/// has no contact. For persons A (Contact false), B (true) and C (true), it returns B's
		/// DisplayName.
		/// </summary>
		public string DisplayContactName {
			get {
				string retval = String.Empty;
				if (CustomerPersons != null) {
					foreach (CustomerPerson cp in CustomerPersons) {
						if (cp.Contact) {
							retval = cp.DisplayName;
							break;
						}
					}
				}
				return retval;
			}
		}

		/// <summary>
		/// Each entry pairs a header with the CustomerPerson property it shows. The constructor
		/// passes this list to Columns.Add to build the grid columns.
		/// </summary>
		private List<WPFUtil.DataGrid.ListFieldEntry> CustomerPersonFldList = new List<WPFUtil.DataGrid.ListFieldEntry>{
			new WPFUtil.DataGrid.ListFieldEntry{Hdr = "Förnamn",  Fld = "FirstName",  PixWidth = 200},
			new WPFUtil.DataGrid.ListFieldEntry{Hdr = "Efternamn",  Fld = "LastName", PixWidth = 200},
			new WPFUtil.DataGrid.ListFieldEntry{Hdr = "E-post",  Fld = "Email",   PixWidth = 200},
			new WPFUtil.DataGrid.ListFieldEntry{Hdr = "Personnummer",  Fld = "PersonalNo",   Visible=false},
			new WPFUtil.DataGrid.ListFieldEntry{Hdr = "Telefon",  Fld = "Phone",    PixWidth = 100},
			new WPFUtil.DataGrid.ListFieldEntry{Hdr = "Telefon 2",  Fld = "Phone2",    Visible=false},
			new WPFUtil.DataGrid.ListFieldEntry{Hdr = "Mobil",  Fld = "PhoneMobile",   PixWidth = 100},
			new WPFUtil.DataGrid.ListFieldEntry{Hdr = "Fax",  Fld = "Fax",    PixWidth = 100,Visible=false},
			new WPFUtil.DataGrid.ListFieldEntry{Hdr = "Roll",  Fld = "DisplayFunction", ReadOnly = true, PixWidth = 100},
			new WPFUtil.DataGrid.ListFieldEntry{Hdr = "Privatdeklaration",   Fld = "DisplayIncomeTax", ReadOnly = true, Visible = false, HorizontalAlignment = HorizontalAlignment.Center},
			new WPFUtil.DataGrid.ListFieldEntry{Hdr = "Huvudkontakt",  Fld = "DisplayContact", ReadOnly = true,PixWidth = 100, HorizontalAlignment = HorizontalAlignment.Center}
		};

		/// <summary>
		/// Used in three steps: InitHelper in the constructor, Init once the control is loaded, and
		/// RestoreSortOrder at the start of each Refresh.
		/// </summary>
		private DataGridColumnUtil columnUtil = new DataGridColumnUtil();

		public CustomerPersonsUserControl() {
			try {
				InitializeComponent();
				// When the application is not running, only the XAML is built: no columns, grid
				// settings or handlers are set up.
				if (!App.IsRunning)
					return;

				columnUtil.InitHelper(new DataGridColumnUtilHelper());
				WPFUtil.DataGrid.Columns.Add(customerPersonsDataGrid, CustomerPersonFldList);

				// The grid itself is never edited; every change goes through CustomerPersonDialog
				// or the delete query.
				customerPersonsDataGrid.IsReadOnly = true;
				customerPersonsDataGrid.CanUserAddRows = false;
				customerPersonsDataGrid.CanUserDeleteRows = true;
				customerPersonsDataGrid.SelectionMode = DataGridSelectionMode.Single;
				customerPersonsDataGrid.CanUserSortColumns = true;
				customerPersonsDataGrid.CanUserReorderColumns = true;
				customerPersonsDataGrid.CanUserResizeColumns = true;
				// CustomerPersons is still null here, so the grid starts empty until the first
				// Refresh.
				customerPersonsDataGrid.SetItemsSourceKeepSorting(CustomerPersons);
				customerPersonsDataGrid.SelectionChanged += customerPersonsDataGrid_SelectionChanged;

				Unloaded += CustomerPersonsUserControl_Unloaded;
			}
			catch (Exception exc) {
				Util.Diagnostics.Debug.ExceptionAlert(exc);
				throw exc;
			}

		}
		private void CustomerPersonsUserControl_Unloaded(object sender, RoutedEventArgs e) {
		}

		/// <summary>
		/// Remembered across reloads so Refresh can reselect the same person by id.
		/// </summary>
		private Guid? lastSelectedCustomerPersonId = null;

		private void customerPersonsDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e) {
			EnableButtons();
			if (this.customerPersonsDataGrid.SelectedItem is CustomerPerson) {
				this.lastSelectedCustomerPersonId = (this.customerPersonsDataGrid.SelectedItem as CustomerPerson).CustomerPersonId;
			} else {
				// The id is cleared only while a customer is loaded. If the selection is lost with
				// no customer, the remembered id survives for the next Refresh.
				if (Customer != null) {
					this.lastSelectedCustomerPersonId = null;
				}
			}
		}

		private void UserControl_Loaded(object sender, RoutedEventArgs e) {
			try {
				if (!App.IsRunning)
					return;
				// Runs on Loaded rather than in the constructor; the string key is passed through
				// unchanged.
				columnUtil.Init(customerPersonsDataGrid, null, "CPUC_CPDG", null);
				customerPersonsDataGrid.InitListBox();
			}
			catch (Exception exc) {
				Util.Diagnostics.Debug.ExceptionAlert(exc);
				throw exc;
			}
		}




		public void Refresh(object sender, EventArgs e) {
			// Restores the sort order before the new source is set, so the reloaded rows appear in
			// the user's order.
			columnUtil.RestoreSortOrder(customerPersonsDataGrid);
			if (Customer != null) {
				// Copied first, because setting the new items source can change the selection.
				// That raises SelectionChanged, which would clear lastSelectedCustomerPersonId
				// while a customer is loaded.
				Guid? selectedItemId = this.lastSelectedCustomerPersonId;
				CustomerPersons = App.BureauServerAPI.CustomerPersons.GetCustomerPersonsFromCustomerId(Customer.CustomerId);

				this.customerPersonsDataGrid.SetItemsSourceKeepSorting(CustomerPersons);

				// The loop does not stop at a match, so if several rows share the id, the last one
				// ends up selected.
				if (selectedItemId != null) {
					foreach (CustomerPerson p in CustomerPersons) {
						if (p.CustomerPersonId.Equals(selectedItemId)) {
							customerPersonsDataGrid.SelectedItem = p;
						}
					}
				} else {
					// With no remembered id, the default view's current position moves to the
					// first row. If the view is not a ListCollectionView, lcv is null and nothing
					// moves.
					ListCollectionView lcv = CollectionViewSource.GetDefaultView(customerPersonsDataGrid.ItemsSource) as ListCollectionView;
					lcv?.MoveCurrentToFirst();
				}
			} else {
				customerPersonsDataGrid.SetItemsSourceKeepSorting(null);
			}
			if (Container is CustomerFormSuc) //avoid errors from Detail Dialog
			{
				((CustomerFormSuc)Container).OnPropertyChanged("DisplayMainContactName");
				((CustomerFormSuc)Container).OnPropertyChanged("DisplayMainContactPhone");
				((CustomerFormSuc)Container).OnPropertyChanged("DisplayMainContactPhoneMobile");
				((CustomerFormSuc)Container).OnPropertyChanged("DisplayMainContactEmail");
				((CustomerFormSuc)Container).OnPropertyChanged("MainContactHasName");
				((CustomerFormSuc)Container).OnPropertyChanged("MainContactHasEmail");
				((CustomerFormSuc)Container).OnPropertyChanged("MainContactHasPhone");
				((CustomerFormSuc)Container).OnPropertyChanged("MainContactHasPhoneMobile");

			}
			// Called again because reloading or reselecting may have changed which row is
			// selected.
			EnableButtons();
		}

		/// <summary>
		/// Delete needs a CustomerPerson selected; going to the customer also needs a
		/// CustomerTaxId. Inside CustomerFormSuc the go-to button is hidden, but its menu item
		/// still follows the same rule.
		/// </summary>
		private void EnableButtons() {
			bool isCustomerPersonSelected = this.customerPersonsDataGrid.SelectedItem is CustomerPerson;
			btnDelete.IsEnabled = isCustomerPersonSelected;

			bool canGotoCustomer = isCustomerPersonSelected && ((CustomerPerson)this.customerPersonsDataGrid.SelectedItem).CustomerTaxId != null;
			btnGotoCustomer.IsEnabled = canGotoCustomer;
			if (Container is CustomerFormSuc) {
				btnGotoCustomer.Visibility = Visibility.Hidden;
			}

			menuShowCustomerPerson.IsEnabled = isCustomerPersonSelected;
			menuDeleteCustomerPerson.IsEnabled = isCustomerPersonSelected;
			menuGotoCustomerPerson.IsEnabled = canGotoCustomer;
		}

		private void DataGridAddColumn(object sender, RoutedEventArgs e) {
		}

		private void CustomerPersonDataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e) {
			if (WPFUtil.DataGrid.DataGridExtension.GetDoubleClickSource(customerPersonsDataGrid, e) == WPFUtil.DataGrid.DataGridExtension.DoubleClickSource.DataGridRow)
				ShowSelectedCustomerPerson();
		}
		private void CustomerPersonDataGrid_OnEnterKey(object sender, KeyEventArgs e) {
			if (e.Key.Equals(Key.Return))
				ShowSelectedCustomerPerson();
		}

		/// <summary>
		/// Starts true, so a bind request does nothing until a dialog opener or delete has first
		/// unbound the handler.
		/// </summary>
		private bool keyUpBinded = true;
		/// <summary>
		/// fix that prevents this control from opening it's own Detail dialog when tabbing into it via keyboard.
		/// </summary>
		/// <param name="bind">wether to bind or unbind the events.</param>
		/// <returns>is keyUp currently binded</returns>
        private bool tryChangeKeyUpBind(bool bind) {
            // The single & gives the same result as && for these two bools. Each branch returns
            // the new state.
            if (!keyUpBinded & bind) {
                customerPersonsDataGrid.KeyUp += CustomerPersonDataGrid_OnEnterKey;
                keyUpBinded = true;
                return keyUpBinded;
            }

            if (keyUpBinded && !bind) {
                customerPersonsDataGrid.KeyUp -= CustomerPersonDataGrid_OnEnterKey;
                keyUpBinded = false;
                return keyUpBinded;
            }

            return keyUpBinded;
        }

        private void ShowSelectedCustomerPerson() {
			if (this.customerPersonsDataGrid.SelectedItem is CustomerPerson) {
				CustomerPerson SelectedCustomerPerson = this.customerPersonsDataGrid.SelectedItem as CustomerPerson;
				// The dialog gets the shared list and the PL customer, not a copy of the row's
				// data source.
				CustomerPersonDialog dlg = new CustomerPersonDialog(plCustomer, CustomerPersons, SelectedCustomerPerson);
				PLRecalcableHelper.SetQuerySaveIsNotNeeded();
                // Subscribed only while the modal dialog is open, so the dialog sees reloads of
                // the customer data; it is unsubscribed as soon as ShowDialog returns.
                plCustomer.DataReloadedEvent += dlg.DataReloadedEventHandler;
				// Enter handling stays off until a row gets keyboard focus again without Return
				// held down.
				tryChangeKeyUpBind(false);
				DialogResult ret = dlg.ShowDialog(this);
                plCustomer.DataReloadedEvent -= dlg.DataReloadedEventHandler;
				// Any result other than cancel announces a Person change, reloads the grid and,
				// for gotoCustomer, jumps to the person's customer.
				if (ret != DialogResult.cancel) {
                    this.plCustomer.RaiseDataAffectedEvent(App.CurrentMuc, typeof(Person), null);
					Refresh(this.customerPersonsDataGrid, new RoutedEventArgs());
					if (ret == DialogResult.gotoCustomer)
						GotoCustomer_Click(this.customerPersonsDataGrid, new RoutedEventArgs());
				}
			}
		}


		private void NewCustomerPerson_Click(object sender, RoutedEventArgs e) {
			// The action is gated by the container's PLQueryChange_Fix, which needs Container to
			// be set.
			if (this.Container.pLRecalcableHelper.PLQueryChange_Fix(sender, e)) {
				CustomerPerson newCustomerPerson = App.BureauServerAPI.CustomerPersons.GetNew();
				CustomerPersonDialog dlg = new CustomerPersonDialog(plCustomer, CustomerPersons, newCustomerPerson);
				DialogResult ret = dlg.ShowDialog(this);
				if (ret != DialogResult.cancel) {
                    this.plCustomer.RaiseDataAffectedEvent(App.CurrentMuc, typeof(Person), null);
					Refresh(sender, e);
					// Refresh may first reselect the previously remembered person; this then moves
					// the selection to the saved one by id.
					SelectInDataGrid(dlg.CustomerPerson.CustomerPersonId);
					if (ret == DialogResult.gotoCustomer)
						GotoCustomer_Click(sender, e);
				}
			}
		}

		/// <summary>
		/// Does nothing if no row has the id.
		/// </summary>
		private void SelectInDataGrid(Guid customerPersonId) {
			foreach (CustomerPerson cp in CustomerPersons) {
				if (cp.CustomerPersonId.Equals(customerPersonId)) {
					this.customerPersonsDataGrid.SelectedItem = cp;
					return;
				}
			}
		}

		private void DeleteCustomerPerson_Click(object sender, RoutedEventArgs e) {
			// The save query comes first; a cancel skips the whole delete but still reaches the
			// unbind at the end.
			if (!App.QuerySave().IsCanceled) {
				CustomerPerson oldSelectedCustomerPerson = this.customerPersonsDataGrid.SelectedItem as CustomerPerson;
				if (!(oldSelectedCustomerPerson is null) &&
					 this.Container.pLRecalcableHelper.PLQueryChange_Fix(sender, e) &&
					 this.customerPersonsDataGrid.SelectedItem is CustomerPerson) {

					CustomerPerson SelectedCustomerPerson = this.customerPersonsDataGrid.SelectedItem as CustomerPerson;
					// PLQueryChange_Fix can change the selection. The ids are compared so that
					// only the row the user chose is acted on.
					if (oldSelectedCustomerPerson.CustomerPersonId != SelectedCustomerPerson.CustomerPersonId) //abort if another is selected
						return;
					string name = SelectedCustomerPerson.DisplayName;

					string querystring;
					string strButtons;
					int deleteRetCode, cancelRetCode;
					// Button 2 is the default: "Koppla bort" in both layouts, so accepting the
					// default only unlinks.
					int defaultButton = 2;


					// Only two buttons here. deleteRetCode is int.MaxValue so no answer matches
					// it: 1 unlinks and 2 cancels.
					if (SelectedCustomerPerson.IsMultiCustomerContact) {
                        querystring = $"Vill du koppla bort kontaktpersonen '{name}'?\r\n" +
                            $"Koppla bort innebär att kontaktpersonen tas bort från kunden, men fortfarande finns kvar i kontaktregistret.\r\n" +
                            $"Radera är inte möjligt då personen är kontakt för flera kunder.";

                        strButtons = "Koppla bort|Avbryt";
						cancelRetCode = 2;
						deleteRetCode = int.MaxValue;
						
					} else {
                        querystring = $"Vill du radera eller koppla bort kontaktpersonen '{name}'?\r\n" +
                             $"Om du väljer Koppla bort finns kontaktpersonen kvar i kontaktregistret.";

                        // Three buttons: 1 deletes the person record too, 2 only unlinks, 3
                        // cancels.
                        strButtons = "Radera|Koppla bort|Avbryt";
						deleteRetCode = 1;
						cancelRetCode = 3;
					}

					int retval = WPFUtil.Message.Message.Query(querystring, strButtons, defaultButton, 2);
					if (retval != cancelRetCode) {
						// Changes are made only if AddWait obtains the lock on the person. If it
						// does not, nothing is deleted and nothing is refreshed.
						DBLock dbl = new DBLock(LockType.PERSON_MULTIUSER_COLUMN);
						if (dbl.AddWait(SelectedCustomerPerson.PersonId, "Kontakten")) {
							// Records the person's linked customer among the affected customers
							// before the link is removed.
							if (SelectedCustomerPerson.CustomerTaxId != null)
								plCustomer.Selected.AffectedCustomerPersonCustomers.Add((Guid)SelectedCustomerPerson.CustomerTaxId);
							// The customer–person link is removed for both answers; the person
							// record is also deleted only when the answer is deleteRetCode.
							App.BureauServerAPI.CustomerPersons.Delete(SelectedCustomerPerson.CustomerPersonId);
							if (retval == deleteRetCode) {
								App.BureauServerAPI.Persons.Delete(SelectedCustomerPerson.PersonId);
                                this.plCustomer.RaiseDataAffectedEvent(App.CurrentMuc, typeof(Person), null);
                                
                            }
							dbl.Release();

							// When a main contact is removed inside CustomerFormSuc, the cached
							// contact data is cleared. Its person list is emptied and copied to
							// the matching list entry, which is notified, and the cached contact
							// name, phone and e-mail fields are blanked.
							if (SelectedCustomerPerson.Contact && Container is CustomerFormSuc) {
								if (Customer.CustomerPersons != null &&  Customer.CustomerPersons.Count > 0) { // There may be other persons (non contacts)
									Customer.CustomerPersons.Clear();
								}
								if (plCustomer.EntityListSelectedIndex != -1) {
									var tmp = (Customer)plCustomer.BusinessObjectList.GetAt(plCustomer.EntityListSelectedIndex);
									tmp.CustomerPersons = Customer.CustomerPersons;
									tmp.OnPropertyChanged("DisplayFirstCustomerPersonDisplayName");
								}
								Customer.CustomerPersonsContactFirstName = string.Empty;
								Customer.CustomerPersonsContactLastName = string.Empty;
								Customer.CustomerPersonsContactPhone = string.Empty;
								Customer.CustomerPersonsContactPhoneMobile = string.Empty;
								Customer.CustomerPersonsContactEmail = string.Empty;
							}


							// The remembered id belongs to the removed person, so after reloading,
							// the first row is selected if any remain.
							Refresh(sender, e);
							if (CustomerPersons.Count > 0) {
								SelectInDataGrid(CustomerPersons[0].CustomerPersonId);
							}
						}
					}
				}
			}
			// Runs on every path through the method, including cancel and lock failure.
			tryChangeKeyUpBind(false);
		}


		private void FindExisting_Click(object sender, RoutedEventArgs e) {

			if (this.Container.pLRecalcableHelper.PLQueryChange_Fix(sender, e)) {
				// A blank object marked IsNew false. The dialog opens in SelectExistingPerson mode
				// with OK already enabled. Unlike the new-person path, no data-affected event is
				// raised afterwards.
				var customerPerson = App.BureauServerAPI.CustomerPersons.GetNew();
				customerPerson.IsNew = false;
				CustomerPersonDialog dlg = new CustomerPersonDialog(plCustomer, CustomerPersons, customerPerson);
				dlg.SelectExistingPerson = true;
				dlg.buttonOK.IsEnabled = true;
				PLRecalcableHelper.SetQuerySaveIsNotNeeded();
				DialogResult ret = dlg.ShowDialog(this);
				if (ret != DialogResult.cancel) {
					Refresh(this.customerPersonsDataGrid, new RoutedEventArgs());
					SelectInDataGrid(dlg.CustomerPerson.CustomerPersonId);
					if (ret == DialogResult.gotoCustomer)
						GotoCustomer_Click(this.customerPersonsDataGrid, new RoutedEventArgs());
				}
			}
		}



		void GotoCustomer_Click(object sender, RoutedEventArgs e) {

			if (this.customerPersonsDataGrid.SelectedItem is CustomerPerson) {
				CustomerPerson SelectedCustomerPerson = this.customerPersonsDataGrid.SelectedItem as CustomerPerson;
				// Checked in order: a tax id, then the customer found in plCustomer's list. The
				// save query is asked only when both pass, and a cancel there stops the jump.
				if (SelectedCustomerPerson.CustomerTaxId !=null && 
					plCustomer.FindCustomerInList((Guid)SelectedCustomerPerson.CustomerTaxId) != null &&
					!App.QuerySave().IsCanceled) {
					ListFormMucBase.GotoRecord(typeof(CustomerMuc), new ActivateMucInfo((Guid)SelectedCustomerPerson.CustomerTaxId, null));

				}
			}
		}
		
		private void ShowSelected_Click(object sender, RoutedEventArgs e) {
			ShowSelectedCustomerPerson();
		}


		private void customerPersonsDataGrid_ContextMenuOpening(object sender, ContextMenuEventArgs e) {
			//Prevent the context menu from displaying outside the data cells
			if (customerPersonsDataGrid.GetMouseDataGridCell() == null) {
                // Marking the event handled stops the menu from opening when the mouse is not over
                // a data cell.
                e.Handled = true;
            }
		}

		private void customerPersonsDataGrid_DataGridRow_PreviewGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e) {
            // If Return is held as focus arrives, the handler stays detached, so that key-up
            // cannot open the dialog.
            if (!Keyboard.IsKeyDown(Key.Return)) {
                tryChangeKeyUpBind(true);
            }
		}



	}




}
