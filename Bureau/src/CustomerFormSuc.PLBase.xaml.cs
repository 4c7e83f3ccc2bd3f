/*
 * Handles drag-over highlighting for the customer folder tree and implements the PLBase edit hooks
 * that decide whether and how a change on the customer form is accepted. PLQueryChange first
 * requires a reload check and then calls CanChange, which tests, in order, the subscription, the
 * server-database state, the selected tab, the mission checkboxes and the current user's access
 * rights. PLStartEditing, PLChange and PLRecalc send note-related senders to noteUC and other
 * senders to the base class, and PLRecalc also brings the respite type, tax media and mission
 * controls back in line. HandlePLCustomer_PropertyChanged runs when the selected customer changes
 * and rebuilds the layout, the visible tab, the mother org-number combo and the online
 * collaborations. The refreshMotherOrgNoComboDialogOnLayoutUpdated flag links that handler to
 * MotherOrgNo_LayoutUpdated, which finishes the combo refresh once its text box exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.ComponentModel;
using System.Threading;

using Message = WPFUtil.Message.Message;
using DataTypes = Util.DataTypes;

using BureauServer.BusinessObjects;
using static BureauServer.ServerBLL;

using WPFUtil.PLRecalcableSupport;
using WPFUtil.Controls;
using WPFUtil.DBFieldSupport;
using WPFUtil.WindowSupport;

using Util;
using Util.DataTypes;
using Util.DataTypeExtension;

using Bureau.UserControls;

using System.Runtime.CompilerServices;
using Bureau.BureauUtil;
using Util.Diagnostics;

namespace Bureau
{
	/// <summary>
	/// Interaction logic for CustomerFormSuc.xaml
	/// </summary>
    public partial class CustomerFormSuc : FormSucBase, 
                                           INoteUserControlContainer, 
                                           WPFUtil.WindowSupport.IDragDropSupport
    {
        /// <summary>
        /// Searches the item's descendants depth-first and returns true as soon as a direct child
        /// reports IsMouseOver. Otherwise it ORs in the recursive result, and once ret is true the
        /// || skips any further recursion. The foreach casts every entry in Items to TreeViewItem,
        /// so the items must be TreeViewItem instances.
        /// </summary>
        private bool HasChildMouseOver(System.Windows.Controls.TreeViewItem tvi)
        {
            bool ret = false;
            foreach (System.Windows.Controls.TreeViewItem filetvi in tvi.Items)
            {
                if (filetvi.IsMouseOver) return true;
                ret = ret || HasChildMouseOver(filetvi);
            }
            return ret;
        }

        /// <summary>
        /// Finds the TreeViewItem that the drag event came from and hands the event to
        /// _dragDropSupport only when that item is the folder item itself. A drag over a nested
        /// child item therefore only triggers highlighting on this folder and is not treated as a
        /// drop target here.
        /// </summary>
        public void FolderItem_DragOver(Object sender, DragEventArgs e)
        {
            CustomTreeViewItemX folderItem = sender as CustomTreeViewItemX;
            IInputElement over = Mouse.DirectlyOver;
            System.Windows.Controls.TreeViewItem tvItem = null;

            // om muspekaren är på treeviewitemet för nuvarnde kundmapp eller över namnet av mappen,ska dragevents genomföras

			if (e.Source is System.Windows.Controls.TreeViewItem && e.Source != null)
			{
				tvItem = e.Source as System.Windows.Controls.TreeViewItem;

			}
			else if (e.Source is System.Windows.UIElement && e.Source != null)
			{
				// A source that is not a TreeViewItem (for example a header element) is walked up
				// the visual tree to its nearest TreeViewItem ancestor. If the source is neither
				// kind, tvItem stays null.
				tvItem = ControlSupport.FindVisualParent<System.Windows.Controls.TreeViewItem>((e.Source as UIElement));
			}

			// This is reference equality. A source that resolves to a different item, or to no
			// item, does not forward the drag.
			if (folderItem == tvItem)
            {
                _dragDropSupport.FilesDragOver(e);
            }

            // The highlight is applied whether or not the event was forwarded. Resetting every
            // TreeViewItem ancestor to white then leaves only the hovered folder highlighted, not
            // the whole chain above it.
            folderItem.Background = System.Windows.Media.Brushes.LightSteelBlue;
            RemoveBackgroundOnTreeviewItemParents(folderItem);

        }

        /// <summary>
        /// Resets to White, the same colour used for ancestors in
        /// RemoveBackgroundOnTreeviewItemParents, so leaving an item returns it to the
        /// unhighlighted look.
        /// </summary>
        public void FolderItem_DragLeave(Object sender, DragEventArgs e)
        {
            (sender as System.Windows.Controls.TreeViewItem).Background = System.Windows.Media.Brushes.White;
        }

        /// <summary>
        /// Climbs the logical Parent chain while the parent is a TreeViewItem and whitens each one.
        /// Recursion stops at the first parent of any other type, such as the TreeView.
        /// </summary>
        private void RemoveBackgroundOnTreeviewItemParents(System.Windows.Controls.TreeViewItem tvi)
        {
            if (tvi.Parent is System.Windows.Controls.TreeViewItem)
            {
                (tvi.Parent as System.Windows.Controls.TreeViewItem).Background = System.Windows.Media.Brushes.White;
                RemoveBackgroundOnTreeviewItemParents(tvi.Parent as System.Windows.Controls.TreeViewItem);
            }
        }

		#region PLBase related code
        /// <summary>
        /// Shown when no customer data exists. It tells the user to click the New customer button
        /// to add a customer.
        /// </summary>
        public override void PLInformNoDataExist()
        {
            Message.Error("Klicka på knappen Ny kund för att lägga upp en ny kund.");
        }
        /// <summary>
        /// The selection/deselection in the Document Tab should not activate the "Sparaknapp" logic.
        /// So we check if the sender is any kind of control that would not rechedule the data to be stored.
        /// </summary>
        /// <param name="sender">The object to check</param>
        /// <returns>A boolean specifying whether the sender is some kind of document control or not.</returns>
        private bool IsSelectionCtrl( object sender )
        {
            // Matches by reference against the note control's filter combos and the two selection
            // radio buttons. Only these exact instances count as selection controls.
            return sender == noteUC.ProgramUserCombo ||
                sender == noteUC.RemindCombo ||
                sender == noteUC.DateCombo ||
                sender == noteUC.MissionCodeCombo ||
                sender == noteUC.TypeCombo ||
                sender == noteUC.CustomerCombo ||
                sender == noteUC.StatusCombo ||
                sender == noteUC.ReadyLatestCombo ||
                sender == noteUC.rbUseSelection_2 ||
                sender == noteUC.rbNotUseSelection_2;
        }

        /// <summary>
        /// On the document, notes or contacts tab, only note-grid senders start editing (through
        /// noteUC) and everything else is ignored, so base.PLStartEditing is never reached on those
        /// tabs. On other tabs, selection controls are ignored, note-grid senders go to noteUC and
        /// everything else goes to the base class.
        /// </summary>
        public override void PLStartEditing(object sender, System.Windows.RoutedEventArgs e)
        {
            if ((CustDocumentTabItemIsSelected || CustNotesTabItemIsSelected || CustContactsTabItemIsSelected) )
			{
				if ( IsNoteDataGridControl( sender ) )
				{
					noteUC.UserControl_PLStartEditing( sender, e );
				}
				return;
			}
			if (IsSelectionCtrl(sender))
			{
			    return;
			}    

			if ( IsNoteDataGridControl( sender ) )
            {
                noteUC.UserControl_PLStartEditing(sender, e);
            }
            else
            {
                base.PLStartEditing(sender, e);
            }
        }

		/// <summary>
		/// Returns true when the bureau has turned off the participant check; otherwise it returns
		/// the container's answer on whether the user takes part in, or has a mission for, the
		/// customer.
		/// </summary>
		public bool CurrentUserCanChangeContent()
		{
			return App.CurrentSession.Bureau.NoParticipantCheck || _containerMuc.ParticipateOrHasMissionForCustomer();
		}


		/// <summary>
		/// Determines is the editing of the given sender item should be allowed or not.
		/// </summary>
		/// <param name="sender">the object suggested for editing</param>
        /// <param name="e">member of the PLQueryChange event arguments list.</param>
        /// <returns>true if the editing of the item should be allowed, false otherwise</returns>
		public override bool PLQueryChange(object sender, RoutedEventArgs e)
        {
            // The && chain short-circuits, so ReloadSelectedFirstInPLQueryChange is only called
            // when neither the document tab nor the notes tab is selected and file-name edit mode
            // is off. A false result from it refuses the change.
            if (!CustDocumentTabItemIsSelected && !CustNotesTabItemIsSelected && !IsInEditFileNameMode && !ReloadSelectedFirstInPLQueryChange())
			{
				return false;
			}

			// The base query only runs after CanChange accepts, so its checks come after all the
			// form-specific ones.
			if (!CanChange(sender, e))
			{
				return false;
			}
			return base.PLQueryChange(sender, e);
		}


		public bool CanChange(object sender, RoutedEventArgs e)
        {
			// Limited-subscription installations refuse every change. The called method shows its
			// own error message.
			if (App.CheckIsLimitedSubscriptionApplicationWithErrorMessage())
			{
				return false;
			}
			// Without a server database (the message calls this a checked-out bureau), changes
			// outside the document tab are refused, except for the note selection controls. The
			// error is shown only when the sender is a Control, so other senders are refused
			// silently.
			if (!App.CurrentSession.ServerDatabase && !CustDocumentTabItemIsSelected)
			{
				if (IsSelectionCtrl(sender))
				{
					return true;
				}
				if (sender is Control)
				{
					Message.Error("Ändringen är inte tillåten i en utcheckad byrå.");
				}
				return false;
			}

			bool existingChanges = GetPLBase().IsDataModified;
			
			// On the document and notes tabs, any sender that is not part of the note grid is
			// allowed right away. Note-grid senders get their answer from noteUC.
			if ( CustDocumentTabItemIsSelected || CustNotesTabItemIsSelected )
            {
                return !IsNoteDataGridControl(sender) || noteUC.UserControl_PLQueryChange(sender, e);
            }

			// The messages below concern unmarking a mission, so a box that is still checked here
			// means the change being queried will clear it. A box that is unchecked skips these
			// checks.
			if (customerMissionsUC.IsHasMissionCheckBox(sender) ||
				customerMissionsUC.IsIncludeInCheckListCheckBox (sender))
			{
				if ((sender as DBFieldCheckBox).IsChecked.Value)
				{
					// Clearing a mission or its checklist inclusion needs the
					// UpdateCustomerMissionStart authority for the selected customer. Without it
					// the change is refused with no message here.
					if (!App.HasAuthority(AuthorityItemEnum.UpdateCustomerMissionStart, plCustomer.Selected))
						return false;
					// An accounting mission cannot be cleared while either of the two listed
					// accounting applications is in use. A salary mission cannot be cleared while
					// either of the two listed salary applications is in use. The user is told to
					// end the collaboration first.
					if ((customerMissionsUC.IsAccountingMission(sender) && (plCustomer.Selected.ApplicationSelections.Applications.Tegner.UsesApplication || 
																				plCustomer.Selected.ApplicationSelections.Applications.Ekonomioversikt.UsesApplication)) ||
						(customerMissionsUC.IsSalaryMission(sender) && (plCustomer.Selected.ApplicationSelections.Applications.ResaStampla.UsesApplication ||
																				plCustomer.Selected.ApplicationSelections.Applications.CompanyExpense.UsesApplication)))
					{
						Message.Info ("Det finns samarbeten knutna till uppdraget. Du måste först avsluta samarbetet för att kunna avmarkera uppdraget.");
						return false;
					}

					// The mission checkbox and the checklist checkbox get different warnings. Both
					// warn that the customer drops off the watch lists for this mission.
					string warningMessage;
					if (customerMissionsUC.IsHasMissionCheckBox(sender))
					{
						warningMessage = "En avmarkering av uppdraget innebär att kunden inte längre kommer med på bevakningslistor som rör detta uppdrag. Det är viktigt att uppdraget är slutfört innan du tar bort markeringen för uppdraget.";
					}
					else
					{
						warningMessage = "En avmarkering av Bevakas innebär att kunden inte längre kommer med på bevakningslistor som rör detta uppdrag. Det är viktigt att uppdraget är slutfört innan du tar bort markeringen för bevakning.";
					}
					// Cancel is the default button. Any result other than OK, including closing
					// the box, refuses the change.
					if (Message.Warning(warningMessage, MessageBoxButton.OKCancel, MessageBoxResult.Cancel) != MessageBoxResult.OK)
						return false;
				}
			}
			
			// Note-grid senders on other tabs still give noteUC its query call. The checks below
			// decide the final result.
			if ( IsNoteDataGridControl( sender ) )
			{
				noteUC.UserControl_PLQueryChange( sender, e );
			}
			
			// CheckDescriptionChange returning true means the description change is blocked.
			if (customerMissionsUC.CheckDescriptionChange(sender, e))
			{
				return false;
			}

			// Access-right limits apply only to a selected customer with a non-empty BureauId and
			// a user whose rights equal the User level. Every other user falls through to the
			// final return true.
			if (plCustomer.Selected != null && plCustomer.Selected.BureauId != Guid.Empty)
			{
				if (App.CurrentSession.ProgramUser.AccessRights.Equals((short)ProgramUser.AccessRightsEnum.User))
				{
				    // On the missions and start tabs, the respite and tax-media radio buttons need
				    // the user to take part in one of the customer's missions, unless the bureau
				    // has turned off the participant check. Every other control on these tabs
				    // needs the UpdateCustomerMissionStart authority.
				    if (CustMissionsTabItemIsSelected || CustStartTabItemIsSelected)
				    {
					    if (sender == customerMissionsUC.rbBureauRespite ||
						    sender == customerMissionsUC.rbIndividualRespite ||
						    sender == customerMissionsUC.rbNoRespite ||
						    sender == customerMissionsUC.rbSRU ||
						    sender == customerMissionsUC.rbPaperForm)    
                        {
                            if (App.CurrentSession.ProgramUser.AccessRights.Equals((short)ProgramUser.AccessRightsEnum.User) && 
                                !App.CurrentSession.Bureau.NoParticipantCheck && 
                                !CustomerMuc.ParticipateOrHasMissionForCustomer(plCustomer.Selected))
                            {
                                Message.Info("För att få ändra värdet måste du delta i något av kundens uppdrag.");
                                return false;
                            }
                           return true;
                        }
                        else
					    {
                            bool hasAccessProduction = App.HasAuthority(AuthorityItemEnum.UpdateCustomerMissionStart, plCustomer.Selected);
                            var pw = WindowSupport.GetActiveWindow();
						    // The missing-authority message is suppressed when the active window
						    // is the customer role dialog or the application dialog. The change is
						    // still refused there when authority is missing.
						    if (!hasAccessProduction && !(pw is Dialogs.CustomerRoleDialog) && !(pw is Dialogs.CustomerApplicationDialog))
						    {
							    Message.Info("Du saknar behörighet att ändra inställningarna.");
						    }
						    return hasAccessProduction;
					    } 
				    }
                    else
				    {
					    // On the other tabs, a User-level user can never change the customer
					    // responsible. Other changes depend on CurrentUserCanChangeContent, and
					    // the new-contact, link-contact and delete-contact buttons each get their
					    // own message when it is false.
					    if (sender == CustomerResp)
						    return false;
					    bool currentUserCanChangeContent = CurrentUserCanChangeContent();
					    if (!currentUserCanChangeContent)
					    {
						    if (sender == customerPersonsUC.newCustomerPersonBtn)
						    {
							    Message.Info("Du kan inte skapa nya kontakter om du inte deltar i något uppdrag för kunden.");
							    return false;
						    }
						    if (sender == customerPersonsUC.findExistingBtn)
						    {
							    Message.Info("Du kan inte koppla kontakter om du inte har uppdrag för kunden.");
							    return false;
						    }
						    if (sender == customerPersonsUC.btnDelete)
						    {																	
							    Message.Info("Du kan inte ta bort kontakter om du inte har uppdrag för kunden.");
							    return false;						    
						    }
						    Message.Info("För att få ändra på kunden måste du delta i något av kundens uppdrag.");
						    return false;
					    }
					    return currentUserCanChangeContent;
				    }
                }
            }
			// Reached by users above User level, by customers without a BureauId, or when no
			// customer is selected.
			return true;
		}

		/// <summary>
        /// A change in the code editing should be requested.
        /// 
		/// </summary>
        /// <param name="sender">Object that should be changed</param>
        /// <param name="e">member of the PLCChange event arguments list.</param>
		public override void PLChange(object sender, RoutedEventArgs e)
        {
            // Selection controls are handled only by noteUC and skip base.PLChange.
            if ( IsSelectionCtrl( sender ) )
            {
                noteUC.UserControl_PLChange( sender, e );
                return;
            }
            base.PLChange(sender, e);
        }

        /// <summary>
        /// A recalculation of shown information is asked for.
        /// This method has gotten more and more complex as functionality has been added.
        /// Add a new method if needed.
        /// </summary>
        /// <param name="sender">Object that invoked PLRecalc</param>
        /// <param name="e">member of the PLRecalc event arguments list.</param>
        public override void PLRecalc (object sender, EventArgs e)
		{
			// The layout is rebuilt only when the sender is a control that affects which rows
			// apply: customer type, civil status, the tax-declaration type combo, or a
			// CustomerMuc.
			if (sender == CustomerType || sender == CivilStatus || customerMissionsUC.IsSkdTypeCombo(sender) || sender is CustomerMuc)
				AdjustFormDueToSettings ();

			if (_plCustomer.Selected != null)
			{
				// Natural persons may not keep a signature respite type, so a signature type is
				// replaced by bureau or individual respite according to the bureau default.
				// Example: an ElectronicSignature person becomes BureauRespite when
				// DefaultCollectiveRespite is set.
				if (_plCustomer.Selected.isNaturalPerson)
				{
					if (_plCustomer.Selected.RespiteType == Customer.RespiteTypeEnum.ElectronicSignature || _plCustomer.Selected.RespiteType == Customer.RespiteTypeEnum.ManualSignature)
					{
						if (App.CurrentSession.Bureau.DefaultCollectiveRespite)
						{
							plCustomer.Selected.RespiteType = Customer.RespiteTypeEnum.BureauRespite;
						}
						else
						{
							plCustomer.Selected.RespiteType = Customer.RespiteTypeEnum.IndividualRespite;
						}
					}
				}
				// The reverse rule applies to everyone else: any non-signature respite becomes
				// ManualSignature. A company with IndividualRespite therefore ends up with
				// ManualSignature.
				if (!_plCustomer.Selected.isNaturalPerson && _plCustomer.Selected.RespiteType != Customer.RespiteTypeEnum.ElectronicSignature && _plCustomer.Selected.RespiteType != Customer.RespiteTypeEnum.ManualSignature)
				{
					plCustomer.Selected.RespiteType = Customer.RespiteTypeEnum.ManualSignature;
				}

				// RSVMedia always ends up as SRU or PaperForm. Any other value is replaced by the
				// bureau's DefaultTaxOnADB choice.
				if (plCustomer.Selected.RSVMedia != BureauServer.BusinessObjects.Customer.RSVMediaEnum.SRU && plCustomer.Selected.RSVMedia != BureauServer.BusinessObjects.Customer.RSVMediaEnum.PaperForm)
				{
					if (App.CurrentSession.Bureau.DefaultTaxOnADB)
					{
						plCustomer.Selected.RSVMedia = BureauServer.BusinessObjects.Customer.RSVMediaEnum.SRU;
					}
					else
					{
						plCustomer.Selected.RSVMedia = BureauServer.BusinessObjects.Customer.RSVMediaEnum.PaperForm;
					}
				}
			}

			// Row "Skattedeklaration av", Combo skdProgramUser
			customerMissionsUC.skdProgramUser.IsEnabled = plCustomer.Selected != null && plCustomer.Selected.MissionSelections != null && plCustomer.Selected.MissionSelections.VATAndEmploymentTaxes.HasMission && plCustomer.Selected.SkdType == Customer.SkdTypeEnum.eSKDBureau;
			// The label's enabled state follows its combo so the two stay in step.
			customerMissionsUC.skdProgramUserText.IsEnabled = customerMissionsUC.skdProgramUser.IsEnabled;
			// Row "Digital skattedeklaration (SKV, Skatteverket)"
			customerMissionsUC.skdType.IsEnabled = plCustomer.Selected != null && !plCustomer.Selected.IsPrivatperson && plCustomer.Selected.MissionSelections.VATAndEmploymentTaxes.HasMission;
			// The VAT, EU-trade and employer-declaration checkboxes below all follow this enabled
			// state, so they are usable only for non-private customers that have the VAT and
			// employment taxes mission.
			customerMissionsUC.skdTypeText.IsEnabled = customerMissionsUC.skdType.IsEnabled;
			// Checkbox "Momsredovisningar"
			customerMissionsUC.cbVATReturns.IsEnabled = customerMissionsUC.skdType.IsEnabled;
			// Checkbox "Förenklad offentlig ... (EU-handel)"
			customerMissionsUC.cbEUTrade.IsEnabled = customerMissionsUC.cbVATReturns.IsEnabled;
			// Checkbox "Arbetsgivardeklarationer"
			customerMissionsUC.cbEmployerDeclaration.IsEnabled = customerMissionsUC.cbVATReturns.IsEnabled;
			// Disabling also clears the VAT and employer-declaration boxes. The next block then
			// clears EU trade as well, because EU trade may only stay checked while VAT returns is
			// checked.
			if (!customerMissionsUC.cbVATReturns.IsEnabled)
			{
				customerMissionsUC.cbVATReturns.IsChecked = false;
				customerMissionsUC.cbEmployerDeclaration.IsChecked = false;
			}
			if (!customerMissionsUC.cbVATReturns.IsChecked.Value)
			{
				if (customerMissionsUC.cbEUTrade.IsChecked.Value)
				{
					customerMissionsUC.cbEUTrade.IsChecked = false;
				}
			}

			// Runs after the change, so IsChecked is the new state. A newly checked mission box
			// calls HandleApplicationCheckBoxes with its name only, and a newly unchecked one
			// calls it with the name and false in the next block.
			if (sender  is System.Windows.Controls.CheckBox)
			{
                if ((sender as System.Windows.Controls.CheckBox).IsChecked.Value)
                {
                    if (sender == customerMissionsUC.accountingHasMission ||
                        sender == customerMissionsUC.salariesHasMission ||
                        sender == customerMissionsUC.vATAndEmploymentHasMission ||
                        sender == customerMissionsUC.annualAccountingHasMission ||
                        sender == customerMissionsUC.corpGroupAccountingHasMission ||
                        sender == customerMissionsUC.auditingHasMission ||
                        sender == customerMissionsUC.incomeTaxesHasMission)
                    {
                        HandleApplicationCheckBoxes((sender as System.Windows.Controls.CheckBox).Name);
                    }
                }
			}
			if (sender is System.Windows.Controls.CheckBox)
			{
                if (!(sender as System.Windows.Controls.CheckBox).IsChecked.Value)
                {
                    if (sender == customerMissionsUC.accountingHasMission ||
                        sender == customerMissionsUC.salariesHasMission ||
                        sender == customerMissionsUC.vATAndEmploymentHasMission ||
                        sender == customerMissionsUC.annualAccountingHasMission ||
                        sender == customerMissionsUC.corpGroupAccountingHasMission ||
                        sender == customerMissionsUC.auditingHasMission ||
                        sender == customerMissionsUC.incomeTaxesHasMission)
                    {
                        HandleApplicationCheckBoxes((sender as System.Windows.Controls.CheckBox).Name, (sender as System.Windows.Controls.CheckBox).IsChecked.Value);
                    }
                }
			}
			// Any checkbox or radio-button change raises UsesApplication on every online-service
			// application, so bindings re-read it after the mission changes above.
			if (sender is System.Windows.Controls.CheckBox || sender is System.Windows.Controls.RadioButton)
			{
				foreach (CustomerApplicationSelections.CustomerApplicationInfo cai in plCustomer.Selected.ApplicationSelections.Applications)
				{
					if (cai.IsOnlineService)
					{
						cai.OnPropertyChanged("UsesApplication");
					}
				}
			}

            // The standard-application radio buttons are refreshed when one of the listed
            // application checkboxes or the accounting or salary mission box changes.
            if (sender == cbAdmin || sender == cbBravarel || sender == cbCompact || sender == cbFirma ||
                sender == cbLon600 || sender == cbLonSpecial || sender == customerMissionsUC.accountingHasMission ||
                sender == customerMissionsUC.salariesHasMission)
            {
                HandleStandardApplicationRadioButtons();
            }

            if (IsNoteDataGridControl(sender))
            {
                noteUC.UserControl_PLRecalc(sender, e);
            }

            // The document tab is enabled only when a customer is selected, the list exists, and
            // either the list holds more than one customer or the selected customer is saved.
            // Example: a list with one new customer leaves the tab disabled.
            custDocumentTabItem.IsEnabled = false;
            if (plCustomer.Selected != null && plCustomer.CustomerList != null)
            {
                if ((plCustomer.CustomerList as List<Customer>).Count > 1 ||
                    !plCustomer.Selected.IsNew)
                {
                    custDocumentTabItem.IsEnabled = true;
                }
            }
            // If the document tab is already selected while the list is missing or holds at most
            // one customer, selection moves to the basic-info tab.
            if (custDocumentTabItem.IsSelected)
            {
                if (plCustomer.CustomerList == null ||
                    (plCustomer.CustomerList as List<Customer>).Count <= 1)
                    custBasicInfoTabItem.IsSelected = true;
            }

        }


        /// <summary>
        /// &amp;&amp; binds tighter than ||. The result is true for a CheckBox or DataGridCell
        /// while the notes tab is selected, or for a DataGrid named NoteDataGrid on any tab.
        /// </summary>
        private bool IsNoteDataGridControl(Object sender)
        {
            return CustNotesTabItemIsSelected && (sender is CheckBox || sender is DataGridCell)
                || (sender is DataGrid && ((DataGrid)sender).Name.Equals("NoteDataGrid"));
        }
        /// <summary>
        /// Perform operations on the form related to a change in the current customer.
        /// </summary>
        /// <param name="sender">The BaseSuc that invoked the method.</param>
        /// <param name="e">member of the propertychanged event argmument list.</param>
        public void HandlePLCustomer_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a change of the Selected customer is handled. Any other property name does
            // nothing.
            if (e.PropertyName.Equals("Selected"))
            {
                // Old validation marks are cleared and the layout and missions control are rebuilt
                // first. The main-contact properties are then raised so their bindings re-read the
                // new customer.
                UnmarkErrorsAndWarnings(this);
                AdjustFormDueToSettings();
                customerMissionsUC.Refresh(sender, e);
                OnPropertyChanged("DisplayMainContactName");
                OnPropertyChanged("DisplayMainContactPhone");
                OnPropertyChanged("DisplayMainContactPhoneMobile");
                OnPropertyChanged("DisplayMainContactEmail");
                OnPropertyChanged("MainContactHasName");
                OnPropertyChanged("MainContactHasEmail");
                OnPropertyChanged("MainContactHasPhone");
                OnPropertyChanged("MainContactHasPhoneMobile");
                HandleStandardApplicationRadioButtons();
                // Only the tab currently shown (documents, notes or contacts) is reloaded for the
                // new customer. The others load when selected.
                if (custDocumentTabItem.IsSelected)
                {
                    string custDir = String.Empty;
                    if (plCustomer.Selected != null && !plCustomer.Selected.CustomerNo.IsEmpty())
                    {
                        custDir = App.CurrentSession.DataDirectoryInfo.GetCustomerDirectory(plCustomer.Selected.CustomerNo);
                    }
                    // Raising events is turned off while Path changes and then turned back on, so
                    // watching moves to the new customer's directory. With no customer number or
                    // directory, the watcher keeps its previous path.
                    if (!custDir.IsEmpty())
                    {
                        fileSystemWatcher.EnableRaisingEvents = false;
                        fileSystemWatcher.Path = custDir;
                        fileSystemWatcher.EnableRaisingEvents = true;
                    }
                    // InitDocumentTab is timed between the performance start and stop calls using
                    // the returned id.
                    int testId = Trace.PerformanceTestStart("InitDocumentTab");
                    InitDocumentTab();
                    Trace.PerformanceTestStop(testId);
                }
                else if (custNotesTabItem.IsSelected)
                {
                    InitNotesTab();
                }
                else if (custContactsTabItem.IsSelected)
                {
                    customerPersonsUC.Refresh(sender, e);
                }

                if (MotherOrgNo.GetComboDialogTextBox() == null)
                {
                    // The first time this runs, the ComboDialogTextBox is not loaded, but we
                    // need it to set the text.
                    // Test run and if it's not fixed, use LayoutUpdated as a temporary solution:
                    MotherOrgNo.UpdateLayout();
                    // If the text box still does not exist after the forced layout, the flag makes
                    // MotherOrgNo_LayoutUpdated do the refresh later.
                    if (MotherOrgNo.GetComboDialogTextBox() == null)
                    {
                        refreshMotherOrgNoComboDialogOnLayoutUpdated = true;
                        // I would like to put the code here, but the effect is the same as with BeginInvoke.
                    }
                }
                // Has no effect while the combo's text box is missing; the deferred call covers
                // that case.
                RefreshMotherOrgNoComboDialog();

                // Synk online collaborations
                if (App.CurrentSession.Bureau.UsesOnline && plCustomer.Selected != null && !plCustomer.Selected.IsNew &&
                    !_containerMuc.DuringCustomerCollaborationsUpdate)
                {
                    // Collaborations are fetched only for saved customers when online is in use,
                    // and never while the container is already updating collaborations. Users are
                    // connected when the fetch reports a change or a sync is forced, and only if
                    // the customer has an online company id.
                    bool collabsWasChanged;
                    OnlineUtil.GetCustomerCollaborations(_containerMuc, plCustomer.Selected, out collabsWasChanged);
                    if ((plCustomer.ForceCollaborationSynk || collabsWasChanged) && App.CurrentSession.Bureau.UsesOnline)
                    {
                        if (plCustomer.Selected.OnlineCompanyGuid.HasValue)
                        {
                            OnlineUtil.ConnectUsersToCollaborationService(plCustomer.Selected);
                        }
                    }
                }

                // A group parent cannot itself choose a group parent. Its combo is disabled and
                // collapsed, and the text shows that the customer is a main customer. With no
                // customer selected, the combo is disabled but visible and the text is empty.
                GroupParentCustomer.IsEnabled = plCustomer.Selected != null && !plCustomer.Selected.IsGroupParent;
                GroupParentCustomer.Visibility = plCustomer.Selected != null && plCustomer.Selected.IsGroupParent ? Visibility.Collapsed : Visibility.Visible;
                GroupParentText.Visibility = plCustomer.Selected != null && plCustomer.Selected.IsGroupParent ? Visibility.Visible : Visibility.Collapsed;
                string groupParentInfoText = string.Empty;
                if (!GroupParentCustomer.IsEnabled && plCustomer.Selected != null)
                {
                    groupParentInfoText = "Kunden är huvudkund";
                }
                if (!String.IsNullOrEmpty(groupParentInfoText))
                {
                    GroupParentText.Text = groupParentInfoText;
                }
                else
                {
                    GroupParentText.Text = string.Empty;
                }

                // Updatera moderbolagsorgnummerlistan
                if (plCustomer.Selected != null)
                {
                    // The list of possible group parents is loaded at Background priority after
                    // the current work. Selected is checked again inside the callback because it
                    // may have become null by then, in which case Guid.Empty is passed and no
                    // selection is set.
                    Dispatcher.BeginInvoke(DispatcherPriority.Background, (SendOrPostCallback)delegate 
                    {
                        GroupParentCustomer.SetItemsSource(plCustomer.ServerBLL.Customers.GetPossibleGroupParents(plCustomer.Selected == null ? Guid.Empty : plCustomer.Selected.CustomerId));
                        if (plCustomer.Selected != null)
                        {
                            GroupParentCustomer.SelectedValue = plCustomer.Selected.GroupParentCustomerId;
                        }
                     }, null);
                }
                pLRecalcableHelper.PLRecalc_Raise_Fix(sender, new RoutedEventArgs());  // PLRecalc gets lost in the object order. Make the last statement raise the PLRecalc.
            }
        }

        /// <summary>
        /// With a mother org number, the combo selects it. If no list item matches, the stored
        /// number is shown formatted; otherwise the selected value is shown formatted. Without a
        /// mother org number, both the selection and the text are cleared.
        /// </summary>
        private void RefreshMotherOrgNoComboDialog()
        {
            System.Windows.Controls.TextBox motherOrgNoDialogTextBox = MotherOrgNo.GetComboDialogTextBox();
            if (motherOrgNoDialogTextBox != null)
            {
                if (plCustomer.Selected != null && !plCustomer.Selected.MotherOrgNo.IsEmpty())
                {
                    MotherOrgNo.SelectedValue = plCustomer.Selected.MotherOrgNo;
                    if (MotherOrgNo.SelectedItem == null)
                    {
                        motherOrgNoDialogTextBox.Text = DataTypes.OrgNo.GetOrgNoForDisplay(plCustomer.Selected.MotherOrgNo);
                    }
                    else
                    {
                        motherOrgNoDialogTextBox.Text = DataTypes.OrgNo.GetOrgNoForDisplay(MotherOrgNo.SelectedValue as string);
                    }
                }
                else
                {
                    MotherOrgNo.SelectedValue = null;
                    motherOrgNoDialogTextBox.Text = string.Empty;
                }
            }
        }

        /// <summary>
        /// A one-shot completion of the deferred refresh. The flag is cleared only once the text
        /// box exists and the refresh has run, so later layout passes do nothing.
        /// </summary>
        private void MotherOrgNo_LayoutUpdated(object sender, EventArgs e)
        {
            if (refreshMotherOrgNoComboDialogOnLayoutUpdated && MotherOrgNo.GetComboDialogTextBox() != null)
            {
                RefreshMotherOrgNoComboDialog();
                refreshMotherOrgNoComboDialogOnLayoutUpdated = false;
            }
        }

        /// <summary>
        /// Updates the selected Customer with value from the combo dialog box.
        /// </summary>
        public void UpdateSelectedMotherOrgNoFromComboDialog()
        {
            // A Customer picked in the combo supplies its OrgNo; otherwise the typed text is used.
            // The stored value is written in save format only when it differs from that text.
            // plCustomer.Selected and its MotherOrgNo must be non-null for the comparison.
            string comboDialogText = null;
            Customer selectedCustomer = MotherOrgNo.SelectedItem as Customer;
            if (selectedCustomer != null)
            {
                comboDialogText = (MotherOrgNo.SelectedItem as Customer).OrgNo;
            }
            else if (MotherOrgNo.GetComboDialogTextBox() != null)
            {
                comboDialogText = MotherOrgNo.GetComboDialogTextBox().Text;
            }
            if (comboDialogText != null && !plCustomer.Selected.MotherOrgNo.Equals(comboDialogText))
            {
                plCustomer.Selected.MotherOrgNo = DataTypes.OrgNo.GetOrgNoForSave(comboDialogText);
            }
        }


        /// <summary>
        /// Adjusts the form based on settings such as customertype, civilstatus.
        /// </summary>
        protected void AdjustFormDueToSettings()
        {
            // With no selected customer, the layout falls back to an unmarried corporation.
            Customer customer = plCustomer.Selected;
            // switch to corp if customer is null
            bool isCorporation = true;
            bool isAssociation = false;
            bool isPrivateParticipant = false;
            bool isPrivatePerson = false;
            bool isSingle = true;
            bool isCivilStatusWidow = false;
            if (customer != null)
            {
                isCorporation = customer.CustomerType == Customer.CustomerTypeEnum.AB;
                isAssociation = (customer.CustomerType == Customer.CustomerTypeEnum.Stiftelse);
                isPrivateParticipant = customer.CustomerType == Customer.CustomerTypeEnum.EnskildFirma;
                isPrivatePerson = (customer.CustomerType == Customer.CustomerTypeEnum.Privatperson);
                isSingle = (customer.CivilStatus == Customer.CivilStatusEnum.Unmarried);
                isCivilStatusWidow = (customer.CivilStatus == Customer.CivilStatusEnum.DecedentEstate);

            }

            // The last argument is a row-height multiple of 23, so GridFiscalYear at 2 gets 46 and
            // PeriodicSummaryPeriod at 1.4 gets 32.2.
            ShowGridRow(GridCustBasicInfo1, CompanyName, !isPrivatePerson, 1);
            ShowGridRow(GridCustBasicInfo1, FirstName, isPrivatePerson || isPrivateParticipant, 1);
            ShowGridRow(GridCustBasicInfo1, LastName, isPrivatePerson || isPrivateParticipant, 1);

            ShowGridRow(GridCustBasicInfo1VU, GridFiscalYear, !isPrivatePerson && !isPrivateParticipant, 2);
            ShowGridRow(GridCustBasicInfo1VU, VATPeriod, !isPrivatePerson, 1);
            ShowGridRow(GridCustBasicInfo1VU, PeriodicSummaryPeriod, !isPrivatePerson, 1.4);
            ShowGridRow(GridCustBasicInfo1VU, GroupParentCustomer, true, 1.4);
            ShowGridRow(GridCustBasicInfo1VU, CivilStatus, isPrivatePerson || isPrivateParticipant, 1);
            ShowGridRow(GridCustBasicInfo1VU, SpousePNo, (isPrivatePerson || isPrivateParticipant) && !isSingle && !isCivilStatusWidow, 1);
            ShowGridRow(GridCustBasicInfo1VU, DeathYear, isCivilStatusWidow && (isPrivatePerson || isPrivateParticipant), 1);
            ShowGridRow(GridCustBasicInfo1VU, NoOfEmployeesLabel, !isPrivatePerson, 1);
            ShowGridRow(GridCustBasicInfo1VU, FemaleEmpl, !isPrivatePerson, 1);
            ShowGridRow(GridCustBasicInfo1VU, MaleEmpl, !isPrivatePerson, 1);
            ShowGridRow(GridCustBasicInfo1VU, SumOfEmployees, !isPrivatePerson, 1);
            ShowGridRow(GridCustBasicInfo1VU, BoardCommission, isPrivatePerson || isPrivateParticipant, 1.6);
            ShowGridRow(GridCustBasicInfo1VU, GridStocks, isCorporation, 1);
            ShowGridRow(GridCustBasicInfo1VU, GridAStocks, isCorporation, 1);
            ShowGridRow(GridCustBasicInfo1VU, GridBStocks, isCorporation, 1);
            ShowGridRow(GridCustBasicInfo2VU, GridMotherOrgNo, isCorporation || isAssociation, 2);
            ShowGridRow(GridCustBasicInfo2VU, BoardSite, isCorporation || isAssociation, 1.4);




            // Both flags can only be true when a customer exists, so reading
            // plCustomer.Selected.CivilStatus here has a customer to read. For NotUsed, the spouse
            // field is Hidden, which keeps its space, rather than Collapsed. Other statuses leave
            // the label text unchanged.
            if (isPrivatePerson || isPrivateParticipant)
            {
                OrgNoLabel.Visibility = Visibility.Collapsed;
                PersonalNoLabel.Visibility = Visibility.Visible;
                SpousePNo.Visibility = Visibility.Visible;
                switch ((int)plCustomer.Selected.CivilStatus)
                {
                    case (int)Customer.CivilStatusEnum.Cohabitation:
                    case (int)Customer.CivilStatusEnum.CohabitationWithChild:
                        SpousePNoLabel.Content = "Sambos personnr:";
                        break;
                    case (int)Customer.CivilStatusEnum.Married:
                        SpousePNoLabel.Content = "Make/makas personnr:";
                        break;
                    case (int)Customer.CivilStatusEnum.Partnership:
                        SpousePNoLabel.Content = "Partners personnr:";
                        break;
                    case (int)Customer.CivilStatusEnum.NotUsed:
                        SpousePNoLabel.Content = "";
                        SpousePNo.Visibility = Visibility.Hidden;
                        break;
                    default:
                        break;
                }
            }
            else
            {
                OrgNoLabel.Visibility = Visibility.Visible;
                PersonalNoLabel.Visibility = Visibility.Collapsed;
            }
            // Sole traders get the business-name label; every other type gets the plain name
            // label.
            CompanyNameLabel.Content = isPrivateParticipant ? "Firmanamn:" : "Namn:";
        }


        /// <summary>
        /// Shows or hides the element and sets its grid row to 23 × numberOfRows, or to zero when
        /// hidden. Example: 1.4 gives 32.2. If the element's row index has no RowDefinition, only
        /// the visibility changes.
        /// </summary>
        protected void ShowGridRow(Grid grid, FrameworkElement fwe, bool show, double numberOfRows)
        {
            int row = Grid.GetRow(fwe);
            GridLength gl;
            double gridRowHeight = 23.0 * numberOfRows;
            if (show)
            {
                fwe.Visibility = Visibility.Visible;
                gl = new GridLength(gridRowHeight);

            }
            else
            {
                fwe.Visibility = Visibility.Collapsed;
                gl = new GridLength(0);
            }
            if (grid.RowDefinitions.Count <= row)
            {
                return;
            }
            grid.RowDefinitions[row].Height = gl;

        }

        /// <summary>
        /// Marks that no save query is needed before opening the dialog. The dialog receives
        /// DataReloadedEvent while it is open; removing a new delegate with the same target and
        /// method unsubscribes it again. The fiscal-year display properties are raised afterwards
        /// so the form shows any edits.
        /// </summary>
        private void Handle_FiscalYearBtn(object sender, RoutedEventArgs e)
        {
            if (plCustomer.Selected != null)
            {
                PLRecalcableHelper.SetQuerySaveIsNotNeeded(); // There is no change at this time, so we want to reload the data if the user closes the form.
                Dialogs.CustomerFiscalYearDialog dlg = new Dialogs.CustomerFiscalYearDialog(plCustomer.Selected);
                plCustomer.DataReloadedEvent += new PLBase.DataReloadedHandler(dlg.DataReloadedEventHandler);
                dlg.ShowDialog(this);
                plCustomer.DataReloadedEvent -= new PLBase.DataReloadedHandler(dlg.DataReloadedEventHandler);
                plCustomer.Selected.OnPropertyChanged("DisplayFiscalYearStart");
                plCustomer.Selected.OnPropertyChanged("DisplayFiscalYearEnd");
            }
        }

        /// <summary>
        /// The dialog needs OrgNo, which for a person holds the personal number. If it is empty,
        /// the user is told to enter it on the basic-info tab, and no dialog opens.
        /// </summary>
        private void Handle_BoardCommissionBtn(object sender, RoutedEventArgs e)
        {
            if (plCustomer.Selected != null)
            {
                PLRecalcableHelper.SetQuerySaveIsNotNeeded(); // There is no change at this time, so we want to reload the data if the user closes the form.
                if (plCustomer.Selected.OrgNo.IsEmpty())
                {
                    Message.Error("Kan ej visa styrelseuppdrag eftersom personnumret saknas. Mata in personnummer på fliken grunduppgifter och försök igen.");
                    return;
                }
                Dialogs.CustomerBoardCommissionDialog dlg = new Dialogs.CustomerBoardCommissionDialog(plCustomer.Selected);
                dlg.ShowDialog(this);
            }
        }

        /// <summary>
        /// Returns the responsible's display name or empty string.
        /// </summary>
        public string CustomerResponsibleName
        {
            // Returns an empty string when nothing is selected or when the selection is not a
            // ProgramUser.
            get
            {
                object p = CustomerResp.SelectedItem;
                return p is ProgramUser ? ((ProgramUser)p).DisplayName : String.Empty;
            }
        }

        /// <summary>
        /// Returns true if the responsible has a display name, otherwise false.
        /// </summary>
        public bool CustomerResponsibleHasName
        {
            // False both when the selection is not a ProgramUser and when its display name is
            // empty.
            get
            {
                var p = CustomerResp.SelectedItem;
                return p is ProgramUser && !((ProgramUser)p).DisplayName.IsEmpty();
            }
        }
		#endregion
    }
}
