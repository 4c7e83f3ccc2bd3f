/*
 * Runs the contact register screen, which shows a list view and a form view over one shared
 * PLPerson presentation-layer instance. The constructor builds that instance, the search combo and
 * both views. It routes their actions to ExecuteCommand and subscribes both views to the
 * instance's PropertyChanged, then restores the last used list/form layout. The Loaded handler
 * refreshes data at background dispatcher priority and picks a row, and Closing writes the
 * selection and row ratios back to local settings. The print and send-to-group commands gather
 * Person objects from the list grid or the dialog's selection. The nested PersonPrint reloads each
 * person from the server before laying out its fields, user fields and customer roles.
 */
using BureauServer;
using BureauServer.BusinessObjects;
using static BureauServer.ServerBLL;
using Bureau.BureauUtil;
using Bureau.Dialogs;
using Bureau.KlientDLL;
using Bureau.UserControls;
using WPFUtil.Command;
using WPFUtil.DataGrid;
using WPFUtil.DBFieldSupport;
using WPFUtil.Enums;
using WPFUtil.Message;
using WPFUtil.MucSupport;
using static WPFUtil.MucSupport.MucPopUpWindow;
using Util;
using Util.DataClasses;
using Util.DataTypeExtension;
using Util.Diagnostics;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using WPFUtil.Cursor;
using BureauInterop;

namespace Bureau
{
	/// <summary>
	/// Interaction logic for PersonMuc.xaml
	/// </summary>
	public partial class PersonMuc : ListFormMucBase
	{
		#region Properties

		/// <summary>
		/// Casts the base class's pLBase, which the constructor sets to a PLPerson before any other
		/// member uses it; listSuc and formSuc do the same for the views the constructor creates.
		/// </summary>
		private PLPerson plPerson { get { return (PLPerson)pLBase; } }
		private PersonListSuc listSuc { get { return (PersonListSuc)sucList; } }
		private PersonFormSuc formSuc { get { return (PersonFormSuc)sucForm; } }

		#endregion

		#region protected members

		/// <summary>
		/// These overrides hand the base class the XAML objects it lays out and toggles, so the
		/// base class can manage the layout without knowing this screen's element names.
		/// </summary>
		protected override Grid GetGridSucXamlObject()
		{
			return contentControlGrid;
		}

		protected override ContentControl GetListSucXamlObject()
		{
			return listContentControl;
		}

		protected override ContentControl GetFormSucXamlObject()
		{
			return formContentControl;
		}

		/// <summary>
		/// Star units let the list and form rows share space in proportion to the stored values;
		/// for example, 2 and 1 give the list two thirds of the height.
		/// </summary>
		protected override GridLength GetListFormRatioList()
		{
			return new GridLength(App.CurrentApp.LocalSettings.UserInterfaceSettings.ListFormRatioPersonList, GridUnitType.Star);
		}

		protected override GridLength GetListFormRatioForm()
		{
			return new GridLength(App.CurrentApp.LocalSettings.UserInterfaceSettings.ListFormRatioPersonForm, GridUnitType.Star);
		}

		/// <summary>
		/// The stored mode is read back by the constructor's ShowSucContent call, so the next time
		/// the screen is created it opens in the same mode.
		/// </summary>
		protected override void SetLastListFormMode(ChangeContent cc)
		{
			App.CurrentApp.LocalSettings.UserInterfaceSettings.LastListFormModePerson = cc;
		}

		#endregion

		#region protected methods

		protected override RadioButton GetListAndFormRBXamlObject()
		{
			return this.ListAndFormRB;
		}

		protected override RadioButton GetListOnlyRBXamlObject()
		{
			return this.ListOnlyRB;
		}
		
		protected override RadioButton GetFormOnlyRBXamlObject()
		{
			return this.FormOnlyRB;
		}
		
		protected override DBFieldComboDialog GetMucSearchCombo()
		{
			return this.mucSearchCombo;
		}

		#endregion

		#region Public methods

		public PersonMuc()
		{
			try
			{
				InitializeComponent();

				// When the application is not running, the constructor stops right after
				// InitializeComponent, so no PL, views or event wiring are created.
				if (App.IsRunning == false)
				{
					return;
				}
			}
			catch (Exception ex)
			{
				Debug.ExceptionAlert(ex);
				throw;
			}

			try
			{
				this._hotBarItemName = "Kontakter";

				pLBase = new PLPerson();
				// Refreshes are suppressed while the views and handlers are wired up; the finally
				// block clears the flag again even on an exception or on the early return for
				// help-id generation.
				plPerson.SkipRefreshTemporarily = true;

				// Populate searchCombo dynmaically 
				//		 should serach on FirstName, LastName, Phone and PhoneMobile as default
				SetUpSearchCombo("PersonId", new List<ListFieldEntry>()
				{
					new ListFieldEntry() { Hdr = "Förnamn", Fld = "FirstName" },
					new ListFieldEntry() { Hdr = "Efternamn", Fld = "LastName" },
					new ListFieldEntry() { Hdr = "Telefon", Fld = "Phone", Width = new DataGridLength(130) },
					new ListFieldEntry() { Hdr = "Mobil", Fld = "PhoneMobile", Width = new DataGridLength(130) },
				});

				// The column helper is given here, and the Loaded handler later calls
				// ColumnUtil.Init on the same combo, which relies on that helper being present.
				GetMucSearchCombo().ColumnUtil.InitHelper(new DataGridColumnUtilHelper());

				sucList = new PersonListSuc(plPerson);
				sucForm = new PersonFormSuc(this, plPerson);

				// For help-id generation the views are only placed in their content controls: no
				// command or PropertyChanged wiring is done and no layout mode is restored.
				if (HelpUtil.IsDuringGenerateHelpIdFile)
				{
					listContentControl.Content = sucList;
					formContentControl.Content = sucForm;
					return;
				}

				// Commands from the screen itself, the form and the list all go to the same
				// ExecuteCommand handler.
				this.MucExecuteMucAction += ExecuteCommand;
				formSuc.SucExecuteMucAction += ExecuteCommand;
				listSuc.SucExecuteMucAction += ExecuteCommand;

				// Hantera event via PL-instansen istallet för direkt via SUCEN-instanserna
				plPerson.PropertyChanged += listSuc.HandlePLPerson_PropertyChanged;
				// The list handler is added before the form handler, so on each PL property change
				// the list reacts first.
				plPerson.PropertyChanged += formSuc.HandlePLPerson_PropertyChanged;

				ShowSucContent(App.CurrentApp.LocalSettings.UserInterfaceSettings.LastListFormModePerson);
			}
			catch (Exception ex)
			{
				Debug.ExceptionAlert(ex);
				throw;
			}
			finally
			{
				plPerson.SkipRefreshTemporarily = false;
			}
		}

		public override void Closing()
		{
			// The list selection is saved before the row heights are stored.
			listSuc.SaveSelection();

			if (GetListSucXamlObject() != null)
			{
				// Row 0 holds the list and row 2 the form; these are the values
				// GetListFormRatioList and GetListFormRatioForm read back. The null checks test
				// the content controls, not the grid rows.
				App.CurrentApp.LocalSettings.UserInterfaceSettings.ListFormRatioPersonList = contentControlGrid.RowDefinitions[0].Height.Value;
			}

			if (GetFormSucXamlObject() != null)
			{
				App.CurrentApp.LocalSettings.UserInterfaceSettings.ListFormRatioPersonForm = contentControlGrid.RowDefinitions[2].Height.Value;
			}
		}

		#endregion

		#region private members

		/// <summary>
		/// Stays false until the first Loaded has run; Loaded can fire again when the control
		/// re-enters the visual tree, and later calls then keep the current row.
		/// </summary>
		bool _isLoadedCalled = false;
		private void PersonMuc_Loaded(object sender, RoutedEventArgs e)
		{
			try
			{
				if (App.IsRunning == false)
				{
					return;
				}

				plPerson.SkipRefreshTemporarily = true;

				ApplicationMainWindow.HideContextMenu(ListAndFormRB.ContextMenu);

				// When the screen is hosted in a popup window, that window gets a 3D border and
				// shows its button panel.
				if (this.ContainerMucPopUpWindow != null)
				{
					((Window)ContainerMucPopUpWindow).WindowStyle = WindowStyle.ThreeDBorderWindow;
					this.ContainerMucPopUpWindow.ShowButtonPanel();
				}

				// The base handler runs while refreshes are still suppressed.
				ListFormMucBase_Loaded(sender, e);

				// Skapa upp förslaget i mucSearchCombon för aktuell meny
				GetMucSearchCombo().ColumnUtil.Init(GetMucSearchCombo(), "PCD", null);
				GetMucSearchCombo().ClearText();

				plPerson.SkipRefreshTemporarily = false;

				// This is true only on the first Loaded, which forces row 0 to be selected after
				// the first refresh.
				bool selectFirstRecordAfterLoad = _isLoadedCalled == false;
				
				// Background priority delays the refresh and selection until pending layout and
				// rendering work is done. On later loads, row 0 is chosen only when nothing is
				// selected; for example, SelectedIndex 5 on a second load stays 5. The
				// non-short-circuit | evaluates both sides, which gives the same result for these
				// bools.
				Dispatcher.BeginInvoke(new DispatcherOperationCallback(delegate (object param)
				{
					plPerson.RefreshAll();
					if (listSuc.personDataGrid.SelectedIndex == -1 | selectFirstRecordAfterLoad)
					{
						listSuc.personDataGrid.SelectedIndex = 0;
					}
					listSuc.SetFocusToDefault();
					return null;
				}), DispatcherPriority.Background);
			}
			catch (Exception ex)
			{
				Debug.ExceptionAlert(ex);
				throw;
			}
			finally
			{
				plPerson.SkipRefreshTemporarily = false;

				// This is set even when loading throws, so an exception on the first load does not
				// force row 0 on the next one.
				_isLoadedCalled = true;
			}
		}

		#endregion

		#region Print and send to group

		/// <summary>
		/// With add true the Print and SendToGroup bindings are attached, and with false they are
		/// removed; both use the same CanExecute handler.
		/// </summary>
		public override void HandleCustomCommandBindings(bool add)
		{
			// Denna avsiktligt gjord här så inte PLBase programmerarna behöver ägna sig åt dessa kommandon
			HandleCustomCommandBinding(new CustomCommandBinding(this, CustomCommands.Print, HandlePrintExecuted, HandlePrintAndSendToGroupCanExecute), add);
			HandleCustomCommandBinding(new CustomCommandBinding(this, CustomCommands.SendToGroup, HandleSendToGroupExecuted, HandlePrintAndSendToGroupCanExecute), add);

			base.HandleCustomCommandBindings(add);
		}

		protected override string ExportListTitle
		{
			get
			{
				return "Kontaktlista";
			}
		}

		private void HandlePrintExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			HandlePrint();
		}

		private void HandleSendToGroupExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			HandleSendToGroup();
		}
		
		private void HandleSendToGroup()
		{
			// Pending edits must be saved or discarded first; cancelling that prompt aborts the
			// send.
			if (QuerySave().IsCanceled)
			{
				return;
			}

			// The dialog receives every item currently in the list grid and lets the user pick
			// recipients and the message type.
			SendToGroupDialog dlg = new SendToGroupDialog(listSuc.ListDataGrid.Items, SendToGroupDialog.TypeOfGroupEnum.Person);

			if (dlg.ShowDialog(this) == DialogResult.Cancel)
			{
				return;
			}

			using (new WaitCursor())
			{
				List<SendToGroupDialog.MessageRecipient> messageRecipientList = new List<SendToGroupDialog.MessageRecipient>();

				// With only the selected record, the recipient comes from the grid's SelectedItem,
				// and nothing is sent if no Person is selected. The address is the e-mail for
				// EMail messages and the mobile number for every other message type.
				if (dlg.OnlySelectedRecord == true)
				{
					Person person = listSuc.personDataGrid.SelectedItem as Person;
					if (person == null)
					{
						return;
					}

					messageRecipientList.Add(new SendToGroupDialog.MessageRecipient(person.DisplayName,
						dlg.TypeOfMessage == SendToGroupDialog.TypeOfMessageEnum.EMail ? person.Email : person.PhoneMobile, null, string.Empty));
				}
				else
				{
					// Each object the dialog reports as selected is treated as a Person and gets
					// one recipient entry.
					foreach (Person person in dlg.SelectedObjects)
					{
						messageRecipientList.Add(new SendToGroupDialog.MessageRecipient(person.DisplayName,
						dlg.TypeOfMessage == SendToGroupDialog.TypeOfMessageEnum.EMail ? person.Email : person.PhoneMobile, null, string.Empty));
					}
				}

				dlg.Send(this, messageRecipientList);
			}
		}

		private void HandlePrint()
		{
			if (QuerySave().IsCanceled)
			{
				return;
			}

			// The dialog starts preset to a form printout of the selected record to the printer
			// with preview; the user can change all of these settings.
			PrintSelectionDialog dlg = new PrintSelectionDialog(this.listSuc.personDataGrid.Items, PrintSelectionDialog.TypeOfPrintSelectionEnum.Person);

			dlg.TypeOfPrint = PrintSelectionDialog.TypeOfPrintEnum.Form;
			dlg.PrintSelectedRecord = true;
			dlg.OutputDevice = Print.OutputDeviceEnum.Printer; // Arbit default selection
			dlg.PrintPreview = true; // Arbit default selection

			if (dlg.ShowDialog(this) == DialogResult.Cancel)
			{
				return;
			}

			using (new WaitCursor())
			{
				switch (dlg.TypeOfPrint)
				{
					case PrintSelectionDialog.TypeOfPrintEnum.List:
						{
							// The selection text is printed only when the list's selection radio
							// button is checked; otherwise an empty string is passed.
							Print.PrintDataGrid(this.listSuc.personDataGrid, dlg.SelectedObjects, dlg.PrintSelectedRecord,
							"Kontaktlista",
							"#ordning#",
							listSuc.rbUseSelection.IsChecked == true ? this.listSuc.SelectionText.Content.ToString() : string.Empty,
							"Vald kontakt",
							string.Empty,
							"Antal kontakter: %d",
							false,
							string.Empty,
							dlg.OutputDevice, dlg.PrintPreview, true);
						}
						break;

					case PrintSelectionDialog.TypeOfPrintEnum.Form:
						{
							// The form's grid columns become the customer-role table layout, and
							// the user-field columns come from the session's person user-field
							// definitions.
							List<ColDef> colDefs = WPFUtil.DataGrid.Utilities.GetColumnDefinitions(formSuc.dataGrid1);
							List<ColDef> userFieldsColDefs = formSuc.userFieldsUserControl.GetColDefs(App.CurrentSession.PersonUserFieldDefinitionHandler);

							PersonPrint personPrint = new PersonPrint(colDefs, userFieldsColDefs);

							if (dlg.PrintSelectedRecord)
							{
								// Print settings are tab-separated key=value pairs; the
								// single-record case uses a fixed selection text instead of the
								// list's selection description.
								StringBuilder printSettings = new StringBuilder();
								Print.AddCompanyNameAndOrgNoToSettings(ref printSettings);
								
								Print.StrAppendWithSep(printSettings, '\t', "PrintDataHeader=Kontakter");
								Print.StrAppendWithSep(printSettings, '\t', "SelectionText=Vald kontakt");

								personPrint.PrintOneItem(printSettings.ToString(), this.listSuc.personDataGrid.SelectedItem, dlg.OutputDevice, dlg.PrintPreview, "Kontaktuppgifter");
							}
							else
							{
								StringBuilder printSettings = new StringBuilder();

								Print.AddCompanyNameAndOrgNoToSettings(ref printSettings);

								Print.StrAppendWithSep(printSettings, '\t', "PrintDataHeader=Kontakter");
								Print.StrAppendWithSep(printSettings, '\t', string.Format("SelectionText={0}", listSuc.rbUseSelection.IsChecked == true ? this.listSuc.SelectionText.Content.ToString() : string.Empty));

								// The multi-record case prints the objects chosen in the dialog,
								// which the helper starts on separate pages.
								personPrint.PrintItems(printSettings.ToString(), dlg.SelectedObjects, dlg.OutputDevice, dlg.PrintPreview, "Kontaktuppgifter");
							}
						}
						break;

					case PrintSelectionDialog.TypeOfPrintEnum.Label:
						PrintPersonLabel(dlg.PrintSelectedRecord, dlg.SelectedObjects, dlg.NoOfCols, dlg.NoOfRows, dlg.LeftMargin, dlg.RightMargin, dlg.TopMargin, dlg.BottomMargin, dlg.OutputDevice, dlg.PrintPreview);
						break;
				}
			}

			// Print settings are saved on every path where the dialog was not cancelled.
			App.CurrentApp.LocalSettings.PrintSettings.Save();
		}

		/// <summary>
		/// Builds one label data block per person and joins the blocks with newlines. The country
		/// is left out when it is null or its code is "SE"; a person whose CountryCode is "NO" gets
		/// Country.CountryName on the label. In single-record mode, nothing is printed when no
		/// Person is selected.
		/// </summary>
		private void PrintPersonLabel(bool onlySelectedRecord, IEnumerable<object> selectedObjects, int noOfCols, int noOfRows, int LeftMargin, int RightMargin, int TopMargin, int BottomMargin, Print.OutputDeviceEnum outputDevice, bool printPreview)
		{
			StringBuilder dataStrb = new StringBuilder();
			if (onlySelectedRecord)
			{
				Person person = listSuc.personDataGrid.SelectedItem as Person;
				if (person == null)
				{
					return;
				}

				Print.StrAppendWithSep(dataStrb, '\n', Print.GetLabelData(
					string.Empty,
					person.DisplayName,
					person.Address,
					person.Address2,
					person.ZipCode,
					person.City,
					person.Country == null || person.Country.CountryCode.StrEq("SE") ? string.Empty : person.Country.CountryName
				));
			}
			else
			{
				foreach (Person person in selectedObjects)
				{
					Print.StrAppendWithSep(dataStrb, '\n', Print.GetLabelData(
						string.Empty,
						person.DisplayName,
						person.Address,
						person.Address2,
						person.ZipCode,
						person.City,
						person.Country == null || person.Country.CountryCode.StrEq("SE") ? string.Empty : person.Country.CountryName
					));
				}
			}

			Print.DoPrintLabel(noOfCols, noOfRows, LeftMargin, RightMargin, 
				TopMargin, BottomMargin, dataStrb.ToString(), outputDevice, printPreview, "Kontaktetiketter");
		}

		private void HandlePrintAndSendToGroupCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			// Print and send-to-group stay available whenever the PL exists, even with an empty
			// list.
			e.CanExecute = plPerson != null;
		}

		#endregion

		#region New / Delete / Set NewText

		/// <summary>
		/// The order matters: pending changes are settled first, then the subscription limit is
		/// checked, and only then does the PL prepare, select and start editing a new
		/// server-created Person. It returns false when either check stops the action.
		/// </summary>
		protected override bool NewRecord(bool copySelected)
		{
			if (HasPendingChanges() && QuerySave().IsCanceled)
			{
				return false;
			}

			if (App.CheckIsLimitedSubscriptionApplicationWithErrorMessage())
			{
				return false;
			}

			plPerson.PrepareNewRecord();

			Person newPerson = plPerson.ServerBLL.Persons.GetNew();

			plPerson.Selected = newPerson;
			plPerson.Handle_StartEditing(this, new RoutedEventArgs());

			return true;
		}

		/// <summary>
		/// Without the DeletePerson authority, delete is disabled before the base class's own
		/// checks run.
		/// </summary>
		protected override void HandleDeleteCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			// Person behörighet
			if (App.HasAuthority(AuthorityItemEnum.DeletePerson) == false)
			{
				e.CanExecute = false;
				return;
			}

			base.HandleDeleteCanExecute(sender, e);
		}

		protected override void DeleteRecord()
		{
			// Get Person from PL
			Person person = ((PLBase)plPerson).BusinessObjectList.GetAt(plPerson.EntityListSelectedIndex) as Person;
			if (person == null)
			{
				return;
			}

			// Om kontakten finns upplagd på en kund så går det inte att radera
			if (person.IsCustomerContact == true)
			{
				Message.Error("'" + person.DisplayName + "' finns upplagd på en eller flera kunder.\n\n" +
				"Du måste ta bort kontakten under fliken Kontakter på kunden innan du kan ta bort den i kontaktregistret.");
				return;

			}

			// Confirm delete
			if (Message.Query("Vill du ta bort kontakten '" + person.DisplayName + "'?",
				MessageBoxButton.YesNo, MessageBoxResult.No) == MessageBoxResult.Yes)
			{
				OpStatus deleteOpStatus = plPerson.DeleteBusinessObject(this, App.BureauServerAPI);
				if (!deleteOpStatus.IsOK)
				{
					Message.Error(deleteOpStatus.ToString());
				}
			}
		}

		#endregion

		#region Other methods

		/// <summary>
		/// Returns PL.Selected, which after NewRecord can be the new unsaved person, whereas
		/// GetSelectedPersonFromList reads the list row.
		/// </summary>
		public BureauServer.BusinessObjects.Person GetCurrentPerson()
		{
			Person currentPerson = null;

			if (plPerson != null && plPerson.Selected != null)
			{
				currentPerson = plPerson.Selected as Person;
			}
			return currentPerson;
		}

		public void GotoCustomer()
		{
			PersonFormSuc.GotoCustomer(GetSelectedPersonFromList());
		}
		public void GotoCustomerCustomer()
		{
			formSuc.GotoCustomerCustomer();
		}

		public BureauServer.BusinessObjects.Person GetSelectedPersonFromList()
		{
			// An index outside the list, such as -1 when nothing is selected, gives null instead
			// of throwing.
			if ((plPerson.EntityListSelectedIndex >= 0) && (plPerson.EntityListSelectedIndex < ((PLBase)plPerson).BusinessObjectList.Count))
			{
				Person person = ((PLBase)plPerson).BusinessObjectList.GetAt(plPerson.EntityListSelectedIndex) as Person;
				if (person != null)
				{
					return person;
				}
			}
			return null;
		}

		/// <summary>
		/// Returns false when no person is selected or the selected person has no CustomerTaxId.
		/// </summary>
		public bool HasCustomerTaxId()
		{
			Person person = GetSelectedPersonFromList();
			if (person != null)
			{
				return (person.CustomerTaxId != null);
			}

			return false;
		}

		#endregion
		#region TestCodeList buttons

		/// <summary>
		/// These menu handlers switch the list/form arrangement between top and left through the
		/// base helpers.
		/// </summary>
		private void TestCodeListTop(object sender, RoutedEventArgs e)
		{
			TestCodeArrangeListTop(testCodeListTopMenuItem, testCodeListLeftMenuItem, gridSplitter);
		}

		private void TestCodeListLeft(object sender, RoutedEventArgs e)
		{
			TestCodeArrangeListLeft(testCodeListTopMenuItem, testCodeListLeftMenuItem, gridSplitter);
		}

		#endregion

		/// <summary>
		/// Printing helper: the base PrintHelper calls PrintDataOneItem or PrintDataObjects, and
		/// both go through LPPrintPerson.
		/// </summary>
		class PersonPrint : ListFormMucBase.PrintHelper
		{
			List<Util.DataClasses.ColDef> companyRoleColDefs;
			List<Util.DataClasses.ColDef> userFieldsColDefs;

			public PersonPrint(List<Util.DataClasses.ColDef> companyRoleColDefs, List<Util.DataClasses.ColDef> userFieldsColDefs)
			{
				this.companyRoleColDefs = companyRoleColDefs;
				this.userFieldsColDefs = userFieldsColDefs;
			}
			protected override bool PrintDataOneItem(object selectedItem, int PrintInfo)
			{
				Person person = selectedItem as Person;
				if (person == null)
				{
					return false;
				}

				// The person is reloaded from the server by PersonId, so the printout uses stored
				// data, including UserFields, and not the row object held by the list.
				Person person2 = App.BureauServerAPI.Persons.Get(person.PersonId);

				LPPrintPerson(person2);

				return true;	// Indicate continuation
			}

			protected override bool PrintDataObjects(IEnumerable<Object> objectsToPrint, int printInfo)
			{
				// Each person is reloaded and printed, then a new page is started, so every person
				// begins on its own page.
				foreach (Person person in  objectsToPrint)
				{
					Person person2 = App.BureauServerAPI.Persons.Get(person.PersonId);

					LPPrintPerson(person2);

					LPNewPage();
				}
				return true;	// Indicate continuation
			}

			/// <summary>
			/// Labels are placed at posLabel1 and values at posFld1; LPPrintPerson passes 0 and 25.
			/// </summary>
			private void PrintPerson(Person person, int posLabel1, int posFld1)
			{
				PrintFieldNL(@"Förnamn:", person.FirstName, posLabel1, posFld1);
				PrintFieldNL(@"Efternamn:", person.LastName, posLabel1, posFld1);

				PrintFieldNL(@"Postadress rad 1:", person.Address, posLabel1, posFld1);
				PrintFieldNL(@"Postadress rad 2:", person.Address2, posLabel1, posFld1);

				PrintFieldNL(@"Postnr:", person.ZipCode, posLabel1, posFld1);
				PrintFieldNL(@"Ort:", person.City, posLabel1, posFld1);
				PrintFieldNL(@"Land:", person.DisplayCountryName, posLabel1, posFld1);


				PrintFieldNL(@"Alt. postadress rad 1:", person.AlternativeAddress, posLabel1, posFld1);
				PrintFieldNL(@"Alt. postadress rad 2:", person.AlternativeAddress2, posLabel1, posFld1);

				PrintFieldNL(@"Alt. postnr:", person.AlternativeZipCode, posLabel1, posFld1);
				PrintFieldNL(@"Alt. ort:", person.AlternativeCity, posLabel1, posFld1);
				PrintFieldNL(@"Alt. land:", person.DisplayAlternativeCountryName, posLabel1, posFld1);

				PrintFieldNL(@"Telefon:", person.Phone, posLabel1, posFld1);
				PrintFieldNL(@"Telefon 2:", person.Phone2, posLabel1, posFld1);
				PrintFieldNL(@"Mobiltelefon:", person.PhoneMobile, posLabel1, posFld1);
				PrintFieldNL(@"E-post:", person.Email, posLabel1, posFld1);
				PrintFieldNL(@"Fax:", person.Fax, posLabel1, posFld1);
				PrintFieldNL(@"Personnummer:", person.DisplayPersonalNo, posLabel1, posFld1);

				// The comment is passed through FixEscapeCodes and then drawn as multi-line text
				// in Arial 10.
				string comment = FixEscapeCodes(person.Comment);
				LPMLDrawText(comment, "Arial", 10, 0, 80);
				LPNewLine();

				if (person.IncomeTax == true)
				{
					LPLeft(0, string.Format("Har privatdeklaration, kundnummer: {0}", person.CustomerNo));
				}
				else
				{
					LPLeft(0, "Har ej privatdeklaration");
				}

				LPNewLine();
				LPNewLine();

				// Personens egna uppgifter 
				if (userFieldsColDefs != null && person.UserFields.Count > 0)
				{
					StringBuilder settingsStrb = new StringBuilder();

					Print.StrAppendWithSep(settingsStrb, '|', @"Header=Egna uppgifter");
					Print.StrAppendWithSep(settingsStrb, '|', @"UseBoldFont=false");

					LPSelectFont("Arial", Print.FontFamily.Swiss, 8);

					LPTable(settingsStrb.ToString(), userFieldsColDefs, person.UserFields.OfType<Object>(), false);
					LPNewLine();
					LPSelectFont("Arial", Print.FontFamily.Swiss, 10);
				}
				

				LPNewLine();
				LPNewLine();

				// Personens Roller hos olika kunder
				if (companyRoleColDefs != null)
				{
					// The customers linked to the person are fetched and printed with the form
					// grid's column layout, under the heading for roles at customers.
					List<Customer> customers = App.BureauServerAPI.Customers.GetCustomerListByPerson(person.PersonId);

					StringBuilder settingsStrb = new StringBuilder();

					Print.StrAppendWithSep(settingsStrb, '|', @"Header=Roll hos kund");
					Print.StrAppendWithSep(settingsStrb, '|', @"UseBoldFont=false");

					LPSelectFont("Arial", Print.FontFamily.Swiss, 8);

					LPTable(settingsStrb.ToString(), companyRoleColDefs, customers.OfType<Object>(), false);
					LPNewLine();
					LPSelectFont("Arial", Print.FontFamily.Swiss, 10);
				}
			}

			private void LPPrintPerson(BureauServer.BusinessObjects.Person person)
			{
				// The base font is set before each person, so a previous person's table font does
				// not carry over.
				LPSelectFont("Arial", Print.FontFamily.Swiss, 10);

				PrintPerson(person, 0, 25);
			}
		}
	}
}
