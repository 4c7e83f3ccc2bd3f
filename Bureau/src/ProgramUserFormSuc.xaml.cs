/*
 * Code-behind for the tab that edits one program user, held as the Selected object of a
 * PLProgramUser. The constructor binds the controls to that object and fills the combos. Every
 * edit goes through PLQueryChange, which reloads the selection and then runs CanChange, a chain of
 * authority, training-database, last-administrator, inactivation and online-account checks, before
 * the base class accepts it. Selection changes arrive in HandlePLProgramUser_PropertyChanged,
 * which resets the per-user state (status items, password button, SignatureChanged) and refreshes
 * the work items tab. That tab is served through IProgramUserWorkItemsUserControlContainer, and
 * IsDataModifyingSender keeps its edits from being treated as edits of the selected user.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

using System.ComponentModel;
using System.Linq;

using Util.Diagnostics;
using Util.DataTypeExtension;
using BureauServer;
using BureauServer.Helpers;
using BureauServer.BusinessObjects;
using static BureauServer.ServerBLL;
using Alsavan.ManagedDBLock;
using WPFUtil.DBFieldSupport;
using WPFUtil.Enums;
using WPFUtil.Events;
using WPFUtil.Message;
using WPFUtil.PLRecalcableSupport;
using WPFUtil.WindowSupport;
using WPFUtil.MucSupport;
using Util.Mail;

namespace Bureau
{
	// Programanvändarfliken
	public partial class ProgramUserFormSuc : Bureau.UserControls.FormSucBase, IProgramUserWorkItemsUserControlContainer
	{
		/// <summary>
		/// Presentation layer object whose Selected is the user being edited; GetPLBase hands it to
		/// the base class, so locking, saving and change tracking there work on it.
		/// </summary>
		private PLProgramUser _pLProgramUser;
		protected override PLBase GetPLBase()
		{
			return (_pLProgramUser);
		}

		/// <summary>
		/// True when no user is logged in to the session. The access rights combo is then disabled,
		/// and CanChange treats any administrator as the current user.
		/// </summary>
		public bool IsFirstProgramUser
		{
			get
			{
				return (App.CurrentSession.ProgramUser == null);
			}
		}

		/// <summary>
		/// Owning Muc. It is compared with App.CurrentMuc to decide whether data events are handled
		/// at once, and it is asked to QuerySave before tab switches, moves and opening the online
		/// settings.
		/// </summary>
		private ProgramUserMuc _containerMuc;
		/// <summary>
		/// Set at the end of the first Loaded, so queued data events are replayed only when the
		/// form is loaded again, not on its first appearance.
		/// </summary>
		private bool isLoadedCalled;
		/// <summary>
		/// Set by CanChange once a signature edit has been confirmed, so the warning query is asked
		/// only once per selected user. It is cleared in the constructor and whenever Selected
		/// changes.
		/// </summary>
		public bool SignatureChanged { get; set; }

		#region combotabs

		/// <summary>
		/// Items for the access rights combo. Each entry's Code is the enum value cast to short,
		/// which is the type CanChange compares AccessRights against.
		/// </summary>
		protected List<AccessRightsEntry> accessRightsTab = new List<AccessRightsEntry>
		{
			new AccessRightsEntry(ProgramUser.AccessRightsEnum.User, ProgramUser.GetAccessRightsText(ProgramUser.AccessRightsEnum.User)),
			new AccessRightsEntry(ProgramUser.AccessRightsEnum.CustomerAdm, ProgramUser.GetAccessRightsText(ProgramUser.AccessRightsEnum.CustomerAdm)),
			new AccessRightsEntry(ProgramUser.AccessRightsEnum.BureauAdm, ProgramUser.GetAccessRightsText(ProgramUser.AccessRightsEnum.BureauAdm))
		};
		protected List<RevisionEntry> revisionTab = new List<RevisionEntry>
		{
			new RevisionEntry(ProgramUser.RevisionEnum.No, ProgramUser.GetRevisionText(ProgramUser.RevisionEnum.No)),
			new RevisionEntry(ProgramUser.RevisionEnum.Approved, ProgramUser.GetRevisionText(ProgramUser.RevisionEnum.Approved)),
			new RevisionEntry(ProgramUser.RevisionEnum.Authorized, ProgramUser.GetRevisionText(ProgramUser.RevisionEnum.Authorized)),
			new RevisionEntry(ProgramUser.RevisionEnum.Accounting, ProgramUser.GetRevisionText(ProgramUser.RevisionEnum.Accounting))
		};
		protected List<InterbranchAssociationEntry> interbranchAssociationTab = new List<InterbranchAssociationEntry>{
            new InterbranchAssociationEntry(ProgramUser.InterbranchAssociationEnum.No, ProgramUser.GetInterbranchAssociationText(ProgramUser.InterbranchAssociationEnum.No)),
            new InterbranchAssociationEntry(ProgramUser.InterbranchAssociationEnum.FAR, ProgramUser.GetInterbranchAssociationText(ProgramUser.InterbranchAssociationEnum.FAR)),
            new InterbranchAssociationEntry(ProgramUser.InterbranchAssociationEnum.SRF, ProgramUser.GetInterbranchAssociationText(ProgramUser.InterbranchAssociationEnum.SRF))
        };
		/// <summary>
		/// Status items offered normally: only Active and InActive, so Deleted can't be chosen from
		/// the combo.
		/// </summary>
		protected List<ProgramUserStatusEntry> statusTab = new List<ProgramUserStatusEntry>{
            new ProgramUserStatusEntry(ProgramUser.ProgramUserStatusEnum.Active, ProgramUser.GetStatusText(ProgramUser.ProgramUserStatusEnum.Active)),
            new ProgramUserStatusEntry(ProgramUser.ProgramUserStatusEnum.InActive, ProgramUser.GetStatusText(ProgramUser.ProgramUserStatusEnum.InActive))};
			
		/// <summary>
		/// Used only while the selected user already has status Deleted, so that status can still
		/// be shown in the combo.
		/// </summary>
		protected List<ProgramUserStatusEntry> statusWithDeleteTab = new List<ProgramUserStatusEntry>{
            new ProgramUserStatusEntry(ProgramUser.ProgramUserStatusEnum.Active, "Aktiv"),
            new ProgramUserStatusEntry(ProgramUser.ProgramUserStatusEnum.InActive, "Inaktiv"),
			new ProgramUserStatusEntry(ProgramUser.ProgramUserStatusEnum.Deleted, "Borttagen")};
		#endregion combotabs

		/// <summary>
		/// The lock type passed to the base marks this form as editing program user data;
		/// HandleLock below skips locking while there are no users at all.
		/// </summary>
		public ProgramUserFormSuc(ProgramUserMuc containerMuc, PLProgramUser plProgramUser)
			: base(LockType.ProgramUserData)
		{
			try
			{
				InitializeComponent();

				// At design time, or while help ids are being generated, construction stops here:
				// _pLProgramUser stays null and none of the bindings below are set up.
				if(!App.IsRunning || BureauUtil.HelpUtil.IsDuringGenerateHelpIdFile)
					return;

				_pLProgramUser = plProgramUser;
				workItemsUserCtrl.IUserControlContainer = this;
			}
			catch(Exception x)
			{
				// Failures are traced, alerted and rethrown, so a broken form is never
				// constructed.
				Trace.ExceptionWrite("ProgramUserFormSuc after InitializeComponent", x);
				Debug.ExceptionAlert(x);
				throw x;
			}

			try
			{
				_containerMuc = containerMuc;
				SurroundingGrid.DataContext = plProgramUser;
				// The sub-path and table id tell the base DB field support which object and table
				// the bound fields belong to.
				DBFieldDataContextSubPath = "Selected.";
				DBFieldTableId = (short)BureauServer.Database.DatabaseDefinition.TableId.ProgramUsers;

				// The basic info and work items tabs bind to the form itself rather than to the
				// presentation layer, so their bindings can reach the form's own properties.
				basicInfoTabItem.DataContext = this;
				ScrollGrid.DataContext = SurroundingGrid.DataContext;

				programUserWorkItemsTabItem.DataContext = this;

				// Clicking the image in these fields opens the SMS dialog for a mobile number or a
				// mail message for the work address.
				PhoneMobileWork.ImageClickHandler = PhoneMobileWorkBtn_Click;
				PhoneMobileHome.ImageClickHandler = PhoneMobileHomeBtn_Click;
				EmailWork.ImageClickHandler = EmailBtn_Click;

				// Passbehörigheter:
				accessRightsCombo.InitCombo(accessRightsTab, "Text", "Code");
				revisionCombo.InitCombo(revisionTab, "Text", "Code");

				// Samverkan:
				interbranchAssociationCombo.InitCombo(interbranchAssociationTab, "Text", "Code");

				// Befattning:
				postCombo.InitCombo(() => plProgramUser.ServerBLL.Posts.GetSelList(), "PostName", "PostId");

				// The button to create or edit posts is offered only when working against the
				// server database and the session has ShowPosts authority.
				if(App.CurrentSession.ServerDatabase)
				{
					if(App.HasAuthority(AuthorityItemEnum.ShowPosts))
					{
						postCombo.InitButton("Ny/ändra...", postCombo_ComboDialogClick);
					}
				}

				ProgramUserStatusCombo.InitCombo(statusTab, "Text", "Code");
			}
			catch(Exception x)
			{
				Debug.ExceptionAlert(x);
				throw x;
			}

			SignatureChanged = false;
		}

		#region PLBase stuff

		/// <summary>
		/// Runs on every load, not only the first: events queued while the form was out of view are
		/// applied, then PLRecalc sets the online link's state and the help context is set to the
		/// basic tab.
		/// </summary>
		private void ProgramUserFormSuc_Loaded(object sender, RoutedEventArgs e)
		{
            try
            {
                if (!App.IsRunning)
                    return;

                if (isLoadedCalled)
                {
                    HandlePendingDataAffectedEvents();
                }
                tblHyperLinkMoreProgramUserSettings.Text = "Inställningar för Vismas internettjänster";
                PLRecalc(sender, e);

                HelpSupport.HelpSupport_TabItemIsSelected(_containerMuc, basicInfoTabItem);

                isLoadedCalled = true;
            }
            catch (Exception x)
            {
                Debug.ExceptionAlert(x);
            }
		}

		/// <summary>
		/// When this form's Muc is current, a ProgramUser change raised by the app reloads
		/// Selected, and a change sent from PostMuc refreshes the post list. Any other event is
		/// passed to the base class. Later loads consume pendingDataAffectedEvents through
		/// HandlePendingDataAffectedEvents.
		/// </summary>
		protected override void Handle_DataAffectedEvent(object sender, DataAffectedEventArgs e)
		{
			try
			{
				if(_containerMuc == App.CurrentMuc)
				{
					if(e is AppDataAffectedEventArgs && e.AffectedDataType == typeof(ProgramUser))
					{
						_pLProgramUser.RefreshSelected();
						return;
					}
					if(e.Sender is PostMuc)
					{
						postCombo.RefreshItemsSource();
					}
				}
				else
				{
					base.Handle_DataAffectedEvent(sender, e);
				}
			}
			catch(Exception x)
			{
				Debug.ExceptionAlert(x);
			}
		}

        /// <summary>
        /// Replays queued events in order. Post events refresh the post combo, ProgramUser events
        /// reload Selected at most once, and Customer events reload Selected and the work items
        /// every time. For example, a queue of ProgramUser, ProgramUser, Customer reloads Selected
        /// twice. The queue is cleared afterwards so nothing is replayed twice.
        /// </summary>
        private void HandlePendingDataAffectedEvents()
        {
            bool currentProgramUserAlreadyRefreshedDuringHandling = false;
            if (pendingDataAffectedEvents != null)
            {
                foreach (var e in pendingDataAffectedEvents)
                {
                    if (e.AffectedDataType == typeof(Post))
                    {
                        postCombo.RefreshItemsSource();
                    }
                    else if (e.AffectedDataType == typeof(ProgramUser))
                    {
                        if (!currentProgramUserAlreadyRefreshedDuringHandling)
                        {
                            _pLProgramUser.RefreshSelected();
                            currentProgramUserAlreadyRefreshedDuringHandling = true;
                        }
                    }
                    else if (e.AffectedDataType == typeof(Customer))
                    {
                        _pLProgramUser.RefreshSelected();
                        workItemsUserCtrl.Refresh(this, new EventArgs());
                    }
                }
            }
            pendingDataAffectedEvents = null;
        }

        /// <summary>
        /// Starts as true because the basic tab is the one shown first. Setting it to true shows
        /// Save again after the work items tab has hidden it; setting it to false does nothing
        /// more.
        /// </summary>
        private bool _basicInfoTabItemIsSelected = true;
		public bool BasicInfoTabItemIsSelected
		{
			get { return _basicInfoTabItemIsSelected; }
			set
			{
				_basicInfoTabItemIsSelected = value;
				if(value)
				{
					btnSave.Visibility = Visibility.Visible;
					HelpSupport.HelpSupport_TabItemIsSelected(_containerMuc, basicInfoTabItem);
				}
			}
		}

		public override void ActivateSucWithInfo(ActivateMucInfo activateInfo)
		{
			// Acts only on the "FirstLoginNewDb" activation with an empty user list. It switches
			// to the form alone, starts a new user without a query and tells the user to enter and
			// save an employee.
			if(activateInfo!=null && activateInfo.ActivateInfo!=null && (activateInfo.ActivateInfo is string) && ((activateInfo.ActivateInfo as string).Equals("FirstLoginNewDb")) && _pLProgramUser.BusinessObjectList.Count == 0)
			{
				// "Snabbstart/introduktion" för ny byrå
				_containerMuc.ShowSucContent(ChangeContent.OnlyForm);
				_containerMuc.HandleNew(false);
				UpdateLayout();
				WPFUtil.Message.Message.Info("Mata in en medarbetare och välj Spara.\r\n\r\nNär det är klart får du tillgång till övriga programdelar.");
			}
		}

		/// <summary>
		/// Returns false for the work items grid, and for any event whose source is bound to a
		/// ProgramUserCustomerRoles row. Those controls aren't bound to Selected, so PLChange and
		/// PLStartEditing skip the base class for them and the user isn't marked as edited.
		/// </summary>
		protected bool IsDataModifyingSender(object sender, RoutedEventArgs e)
		{
			if((sender is DataGrid && (sender as DataGrid).Name.Equals("dataGridWorkItems")) || 
                (e.Source is FrameworkElement &&
                (((e.Source as FrameworkElement).DataContext) is ProgramUser.ProgramUserCustomerRoles)))
			{
				return false;
			}
			return true;
		}

		public override void PLInformNoDataExist()
		{
			Message.Error("Klicka på knappen Ny medarbetare för att lägga upp en ny medarbetare.");
		}

		// Verifierar att ett byte får göras.
		public override bool PLQueryChange(object sender, RoutedEventArgs e)
		{
			// Reload the selected first
			if(!ReloadSelectedFirstInPLQueryChange())
			{
				// If reloading the selected user fails, the change is refused before any check
				// runs.
				return false;
			}

			// Then, check if the change is allowed
			return CanChange(sender, e) && base.PLQueryChange(sender, e);
		}

		/// <summary>
		/// Runs the checks in order; the first one that fails shows its message and returns false.
		/// It has one side effect: it sets SignatureChanged when a Signature edit gets past the
		/// confirmation checks.
		/// </summary>
		public bool CanChange(object sender, RoutedEventArgs e)
		{
			#region Checks
			// In a checked-out bureau every change is refused. The message is shown only when the
			// sender is a Control, so other callers just get false.
			if(!App.CurrentSession.ServerDatabase)
			{
				if(sender is Control)
					Message.Error("Ändringen är inte tillåten i en utcheckad byrå.");
				return false;
			}

			// These checks apply only to users that already exist. Editing another user needs
			// UpdateOtherProgramUser, the status combo needs ChangeProgramUserStatus, and the
			// access rights combo needs ChangeOwnaccessRights.
			if(_pLProgramUser.Selected != null && !_pLProgramUser.Selected.IsNew)
			{
				// Logged in administrator is not allowed to alter other administrators.
				if(App.CurrentSession.ProgramUser.ProgramUserId != _pLProgramUser.Selected.ProgramUserId &&
					!App.HasAuthority(AuthorityItemEnum.UpdateOtherProgramUser))
				{
					Message.Info("Du saknar behörighet att ändra inställningar för andra medarbetare.");
					return false;
				}
				if(sender.Equals(ProgramUserStatusCombo) && !App.HasAuthority(AuthorityItemEnum.ChangeProgramUserStatus))
				{
					Message.Info("Endast byråadministratör får ändra detta fält.");
					return false;
				}
				if(sender.Equals(accessRightsCombo) && !App.HasAuthority(AuthorityItemEnum.ChangeOwnaccessRights))
				{
					Message.Info("Du saknar behörighet att ändra inställningar för detta fält.");
					return false;
				}
			}

			// In the training database, the user whose signature matches the training signature
			// (ignoring case) may not have the signature or status changed; other fields stay
			// editable.
			if(DatabaseInfoHelper.IsTrainingDatabase(App.CurrentSession.DatabaseName) && !_pLProgramUser.Selected.IsNew)
			{
				string trainingSignatureStr = DatabaseInfoHelper.GetTrainingSignature();
				if(_pLProgramUser.Selected.Signature.Equals(trainingSignatureStr, StringComparison.OrdinalIgnoreCase))
				{
					bool allow = true;
					if(sender.Equals(Signature))
					{
						allow = false;
					}
					if(sender.Equals(ProgramUserStatusCombo))
					{
						allow = false;
					}

					if(!allow)
					{
						Message.Error(String.Format("Signaturen '{0}' får inte ändras, inaktiveras eller tas bort (gäller övningsbolaget).", trainingSignatureStr));
						return false;
					}
				}
			}

			// The first signature edit on an existing user asks for confirmation, because the
			// signature is used to log in. Answering No refuses the edit. After a Yes,
			// SignatureChanged suppresses the question until another user is selected.
			if(sender.Equals(Signature) && !_pLProgramUser.Selected.IsNew && !SignatureChanged)
			{
				if(Message.Query(String.Format("Genom att ändra signaturen påverkas inloggningen till programmet.\nVill du trots detta ändra signaturen '{0}' för '{1} {2}'?",
								 _pLProgramUser.Selected.Signature, _pLProgramUser.Selected.FirstName, _pLProgramUser.Selected.LastName)
								 , System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxResult.Yes) == System.Windows.MessageBoxResult.No)
				{
					return false;
				}
			}
			#endregion

			#region Checks accessRightsCombo
			// The stored value is still the old one here. An administrator may not change their
			// own rights, and none may when no one is logged in, so at least one administrator
			// remains. Only a logged-in administrator may change anyone's rights.
			if(sender.Equals(accessRightsCombo))
			{
				// Old setting for comparison:
				if(_pLProgramUser.Selected.AccessRights.Equals((short)ProgramUser.AccessRightsEnum.BureauAdm))
				{
					// Administers for branch may not denie administrator rights on him self
					if(IsFirstProgramUser || _pLProgramUser.Selected.ProgramUserId.Equals(App.CurrentSession.ProgramUser.ProgramUserId))
					{
						Message.Error("Det är inte tillåtet för en byråadministratör att ändra på sin egen behörighet. Detta för att garantera att det alltid ska finnas minst en byråadministratör.");
						return false;
					}
				}

				// Only admins are allowed by non admins to change access rights
				if(!App.CurrentSession.ProgramUser.AccessRights.Equals((short)ProgramUser.AccessRightsEnum.BureauAdm))
				{
					Message.Error("Endast byråadministratörer har tillåtelse att ändra behörighet.");
					return false;
				}
			}
			#endregion

			#region Checks ProgramUserStatusCombo
			// An active administrator may not inactivate themselves, for the same
			// last-administrator reason; this is judged on the status before the change.
			if(sender.Equals(ProgramUserStatusCombo))
			{
				if(_pLProgramUser.Selected.ProgramUserStatus == ProgramUser.ProgramUserStatusEnum.Active)
				{
					if(_pLProgramUser.Selected.AccessRights.Equals((short)ProgramUser.AccessRightsEnum.BureauAdm))
					{
						// Administers for branch may not denie administrator rights on him self
						if(IsFirstProgramUser || _pLProgramUser.Selected.ProgramUserId.Equals(App.CurrentSession.ProgramUser.ProgramUserId))
						{
							Message.Error("Det är inte tillåtet för en byråadministratör att inaktivera sig själv. Detta för att garantera att det alltid ska finnas minst en byråadministratör.");
							return false;
						}
					}
				}
			}
			#endregion

			    
            // Reached only when every check above has passed, so SignatureChanged is set only for
            // an allowed signature edit.
            if (sender == Signature)
			{
				SignatureChanged = true;
			}

			#region InRoleManagement
			// Leaving Active on an existing user is refused while the server reports them as
			// responsible for customers. Otherwise a Yes/No query lists the consequences, with
			// extra online lines when the bureau uses online services; No refuses the change.
			if(!_pLProgramUser.Selected.IsNew && sender.Equals(ProgramUserStatusCombo))
			{
                if (_pLProgramUser.Selected.ProgramUserStatus.Equals(ProgramUser.ProgramUserStatusEnum.Active))
                {
                    string adminRemove = string.Empty;

                    if (App.BureauServerAPI.Customers.IsProgramUserResponsible(_pLProgramUser.Selected.ProgramUserId))
                    {
                        Message.Error(
                            "Det går inte att sätta statusen \"Inaktiv\" eftersom den h" +
                            "är medarbetaren är uppdrags- och/eller kundansvarig." +
                            "\n\nTips! Om du vill se vilka kunder den här medarbetaren " +
                            "är uppdrags- och/eller kundansvarig för, gå till medarbetaren och " +
                            "välj fliken \"Arbetsuppgifter\".");
                        return false;
                    }

                    if (App.CurrentSession.Bureau.UsesOnline)
                    {
                        adminRemove = "- att sättas till inaktiv på ralverel.se\n" +
                                            "- inte längre kunna komma åt byråns och kundernas Vismas internettjänster\n";
                    }

                    if (Message.Query(
                        "Genom att byta status till \"Inaktiv\" kommer " +
                        _pLProgramUser.Selected.DisplayName + ":\n\n" +
                        "- att tas bort från alla uppdrag\n" +
                        "- att tas bort från alla program och tjänster under \"Program och tjänster\"\n" +
                        adminRemove +
                        "\nTips! Om du vill se vilka kunders uppdrag den här medarbetaren deltar i, " +
                        "gå till medarbetaren och välj fliken \"Arbetsuppgifter\".\n\n\n" +
                        "Vill du sätta statusen \"Inaktiv\" på den här medarbetaren?",
                        MessageBoxButton.YesNo, MessageBoxResult.Yes) == MessageBoxResult.No)
                    {
                        return false;
                    }
                }
			}
            #endregion
            #region Ralverel online
            // For a user linked to an online account, first name, last name, work email and work
            // mobile are locked here and must be changed through the online settings link.
            if (App.CurrentSession.Bureau.UsesOnline)
            {
                if (_pLProgramUser.Selected.OnlineUserGuid != null)
                {
                    if (sender.Equals(FirstName))
                    {
                        Message.Error("Medarbetaren är kopplad till Vismas internettjänster. Vill du ändra förnamnet så använd länken \"Inställningar för Vismas internettjänster\" som finns i medarbetarregistret.");
                        return false;
                    }
                    if (sender.Equals(LastName))
                    {
                        Message.Error("Medarbetaren är kopplad till Vismas internettjänster. Vill du ändra efternamnet så använd länken \"Inställningar för Vismas internettjänster\" som finns i medarbetarregistret.");
                        return false;
                    }
                    if (sender.Equals(EmailWork))
                    {
                        Message.Error("Medarbetaren är kopplad till Vismas internettjänster. Vill du ändra e-postadress så använd länken \"Inställningar för Vismas internettjänster\" som finns i medarbetarregistret.");
                        return false;
                    }
                    if (sender.Equals(PhoneMobileWork))
                    {
                        Message.Error("Medarbetaren är kopplad till Vismas internettjänster. Vill du ändra mobiltelefonnumret så använd länken \"Inställningar för Vismas internettjänster\" som finns i medarbetarregistret.");
                        return false;
                    }
                }
            }
            #endregion
			return true;
		}

		// Anropas bland annat då något ändrats.
		public override void PLChange(object sender, RoutedEventArgs e)
		{
			// De här databundna kontrollerna är inte kopplade till Selected, utan finns på fliken "Arbetsuppgifter"
			if(IsDataModifyingSender(sender, e))
				base.PLChange(sender, e);
		}
		// Anropas av alla GUI-kontrollers egenskapers, kan behöva ändras beroende på behörighet.
		public override void PLRecalc(object sender, EventArgs e)
		{
			// Re-evaluated on every recalc, so the combo becomes usable as soon as a user is
			// logged in.
			accessRightsCombo.IsEnabled = !IsFirstProgramUser;

			// Ticking the Windows user name box while the name is empty copies the signature into
			// it; an existing name is kept.
			if(sender == windowsUserNameCheckBox)
			{
				if(windowsUserNameCheckBox.IsChecked.Value && WindowsUserName.Text.IsEmpty())
					_pLProgramUser.Selected.WindowsUserName = Signature.Text;
			}

			// The online link is shown when the bureau uses online services, a user is logged in
			// and has LinkSettingsVO authority. It is enabled only if the selected user has an
			// OnlineUserGuid; a user without one sees the link, but disabled.
			bool CanChangeOnlineAccount = App.CurrentSession.Bureau.UsesOnline && App.CurrentSession.ProgramUser != null && App.HasAuthority(AuthorityItemEnum.LinkSettingsVO);

			bool hasOnlineUserGuid = CanChangeOnlineAccount && _pLProgramUser.Selected != null && _pLProgramUser.Selected.OnlineUserGuid != null;

			tblHyperLinkMoreProgramUserSettings.IsEnabled = hasOnlineUserGuid ? true : false;
			imageHyperLinkMoreProgramUserSettings.IsEnabled = hasOnlineUserGuid ? true : false;

			tblHyperLinkMoreProgramUserSettings.Visibility = CanChangeOnlineAccount ? Visibility.Visible : Visibility.Collapsed;
			imageHyperLinkMoreProgramUserSettings.Visibility = CanChangeOnlineAccount ? Visibility.Visible : Visibility.Collapsed;
		}
		/// <summary>
		/// Uses the same filter as PLChange, so editing a work items row doesn't start editing the
		/// selected user.
		/// </summary>
		public override void PLStartEditing(object sender, RoutedEventArgs e)
		{
			// De här databundna kontrollerna är inte kopplade till Selected, utan finns på fliken "Arbetsuppgifter"
			if(IsDataModifyingSender(sender, e))
				base.PLStartEditing(sender, e);
		}
		#endregion PLBase stuff
				
		#region Workitems
		#region IProgramUserWorkItemsUserControlContainer Members
		/// <summary>
		/// Gives the work items control the base class's recalc helper, so its edits share the
		/// form's editing state.
		/// </summary>
		public WPFUtil.PLRecalcableSupport.PLRecalcableHelper PLRecalcableHelper
		{
			get { return base.pLRecalcableHelper; }
		}
		/// <summary>
		/// Null when nothing is selected; otherwise the selected user's own list of customer roles.
		/// </summary>
		public List<ProgramUser.ProgramUserCustomerRoles> ProgramUserRoles
		{
			get
			{
				if(_pLProgramUser.Selected == null)
					return null;
				return _pLProgramUser.Selected.ProgramUserRoles;
			}
		}
		/// <summary>
		/// Always false for this container.
		/// </summary>
		public bool IsDataGridCheckMarkRequired
		{
			get
			{
				return false;
			}
		}
		#endregion
		#endregion workitems

		#region Event handlers

		// Uppdatera ändrad post i ruta
		public void HandlePLProgramUser_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Only a change of Selected is handled; other property changes are ignored.
			if(e.PropertyName == "Selected")
			{
				UnmarkErrorsAndWarnings(this);
				if(_pLProgramUser.Selected != null)
				{
					// A user who is already Deleted gets the list that includes Deleted, so the
					// combo can display the stored value.
					if(_pLProgramUser.Selected.ProgramUserStatus == ProgramUser.ProgramUserStatusEnum.Deleted)
					{
						ProgramUserStatusCombo.ItemsSource = statusWithDeleteTab;
					}
					else
					{
						ProgramUserStatusCombo.ItemsSource = statusTab;
					}

					// New users always get "set password". For existing users, changing someone
					// else's password, or anyone's when no one is logged in, needs
					// ChangePasswordOther.
					if(_pLProgramUser.Selected.IsNew)
					{
						changePasswordButton.Content = "Ange lösenord...";
						changePasswordButton.IsEnabled = true;
					}
					else
					{
						changePasswordButton.Content = "Byt lösenord...";
						changePasswordButton.IsEnabled = true;
						if(!_pLProgramUser.Selected.IsNew && _pLProgramUser.Selected != null)
						{
							if(App.CurrentSession.ProgramUser == null || App.CurrentSession.ProgramUser.ProgramUserId != _pLProgramUser.Selected.ProgramUserId)
							{
								if(!App.HasAuthority(AuthorityItemEnum.ChangePasswordOther))
								{
									changePasswordButton.IsEnabled = false;
								}
							}
						}
					}					
                    // For existing users in an online bureau, ManageEmployees may report that the
                    // user must be saved; the list entry is then updated and BusinessObjectList is
                    // announced as changed.
                    if (App.CurrentSession.Bureau.UsesOnline && _pLProgramUser.Selected != null && _pLProgramUser.Selected.IsNew == false)
                    {
                        bool mustBeSaved;
                        Bureau.BureauUtil.OnlineUtil.ManageEmployees(_containerMuc, _pLProgramUser.Selected, out mustBeSaved);                        
                        if (mustBeSaved)
                        {
                            _pLProgramUser.BaseUpdateBusinessObjectListEntry();
                            OnPropertyChanged("BusinessObjectList");
                        }
                    }
				}
				// The work items and recalc run even when Selected is null, so the tab and the
				// link state follow the empty selection.
				workItemsUserCtrl.Refresh(sender, e);
				PLRecalc(sender, e);

				SignatureChanged = false;
			}
		}
		private void newPassword_Click(object sender, RoutedEventArgs e)
		{
			// The training signature's password may not be changed; this is checked against the
			// text in the Signature field.
			if(DatabaseInfoHelper.IsTrainingDatabase(App.CurrentSession.DatabaseName) && DatabaseInfoHelper.IsTrainingSignature(Signature.Text))
			{
				Message.Error(String.Format("Lösenordet för signaturen '{0}' får inte ändras (gäller övningsbolaget).", DatabaseInfoHelper.GetTrainingSignature()));
				return;
			}

			PLRecalcableHelper.SetQuerySaveIsNotNeeded();

			// Changing another user's password requires a logged-in user with ChangePasswordOther.
			// Either that or a new user sets the first dialog argument.
			bool changingOtherUser = false;
			if(App.CurrentSession.ProgramUser != null && _pLProgramUser.Selected.ProgramUserId != App.CurrentSession.ProgramUser.ProgramUserId && App.HasAuthority(AuthorityItemEnum.ChangePasswordOther))
			{
				changingOtherUser = true;
			}
			var dlg = new Bureau.Dialogs.ChangePasswordDialog(_pLProgramUser.Selected.IsNew || changingOtherUser, true, _pLProgramUser.Selected);
			if(dlg.ShowDialog(this) == DialogResult.OK)
			{
				// The passwords are stored on Selected only when the dialog returns OK; cancelling
				// leaves them untouched.
				_pLProgramUser.Selected.NewPassword = dlg.newPassword1.Password;
				_pLProgramUser.Selected.OldPassword = dlg.oldPassword.Password;
			}
		}

		/// <summary>
		/// Opens the SMS dialog only when the field content is valid; otherwise the click does
		/// nothing.
		/// </summary>
		public void PhoneMobileWorkBtn_Click(object sender, RoutedEventArgs e)
		{
			if(PhoneMobileWork.HasValidContent)
				CallSMSDialog(true);
		}

		public void PhoneMobileHomeBtn_Click(object sender, RoutedEventArgs e)
		{
			if(PhoneMobileHome.HasValidContent)
				CallSMSDialog(false);
		}

		/// <summary>
		/// Sends a single number, taken from the selected user rather than the field text: the work
		/// mobile when fromWorkNumber is true, otherwise the home mobile.
		/// </summary>
		private void CallSMSDialog(bool fromWorkNumber)
		{
            string[] selectedPhoneNumbers =
                new string[] {
                    fromWorkNumber ?
                    _pLProgramUser.Selected.PhoneMobileWork :
                    _pLProgramUser.Selected.PhoneMobileHome
                };

            Bureau.Dialogs.SMSSendDialog.ShowSMSSendDialog(this, selectedPhoneNumbers, true);
		}

		public void EmailBtn_Click(object sender, RoutedEventArgs e)
		{
			// Does nothing while no user is logged in. An invalid address gets an error; a valid
			// one opens a mail message addressed to the user's work email and display name.
			if(App.CurrentSession.ProgramUser == null)
				return;

			if(EmailWork.HasValidContent)
			{
				if(EmailWork.Text.IsValidEmail())
				{
					MapiMailMessage message = new MapiMailMessage();
					message.Recipients.Add(_pLProgramUser.Selected.EmailWork, _pLProgramUser.Selected.DisplayName, MapiMailMessage.RecipientType.To);
					message.ShowDialog();
				}
				else
				{
					Message.Error("E-postadressen är ofullständig eller inte giltig.");
				}
			}
		}

		private void postCombo_ComboDialogClick(object sender, RoutedEventArgs e)
		{
			// A refused change stops the dialog from opening at all.
			if(!base.pLRecalcableHelper.PLQueryChange_Fix(sender, e))
				return;

			var ret = ApplicationMainWindow.OpenPostsDialog();
			postCombo.RefreshItemsSource();
			// The combo has just been refreshed, so pending Post events are dropped; a Guid
			// returned by the dialog becomes the selected post.
			RemoveDataAffectedEvent(typeof(Post));
			if(ret is Guid)
			{
				postCombo.SelectedValue = (Guid)ret;
			}
		}

		/// <summary>
		/// Pending edits must be saved or discarded first. At least one customer row must be
		/// checked, and Selected is reloaded only when the move dialog returns OK.
		/// </summary>
		private void moveButton_Click(object sender, RoutedEventArgs e)
		{
			if(_containerMuc.QuerySave().IsCanceled)
				return;

			if(_pLProgramUser.Selected == null)
				return;

			if(_pLProgramUser.Selected.ProgramUserRoles.Where(p => p.CheckMark).Count() == 0)
			{
				Message.Info("Du måste välja en eller flera kunder i listan genom att sätta en bock i " +
					"kolumnen 'Markering' innan du väljer Flytta till annan medarbetare.");
				return;
			}

			var dlg = new Bureau.Dialogs.ProgramUserMoveWorkItemsDialog(_pLProgramUser.Selected);
			if(dlg.ShowDialog(this) == DialogResult.OK)
			{
				_pLProgramUser.RefreshSelected();
			}
		}
		#endregion EventHandlers


		/// <summary>
		/// While no user exists yet, locking is skipped so the first user can be created.
		/// </summary>
		public override bool HandleLock(bool isnew)
		{
			// Special case medan en programmedarbetare ännu inte finns registrerad
			if(this.GetPLBase().BusinessObjectList.Count == 0)
				return true;

			return base.HandleLock(isnew);
		}

		/// <summary>
		/// Selecting the work items tab first asks to save pending edits. Cancelling unselects the
		/// tab; otherwise Save is hidden, because that tab's rows are not saved with the user.
		/// </summary>
		private bool _programUserWorkItemsTabItemIsSelected = false;
		public bool ProgramUserWorkItemsTabItemIsSelected
		{
			get { return _programUserWorkItemsTabItemIsSelected; }
			set
			{
				_programUserWorkItemsTabItemIsSelected = value;
				if(value)
				{
					if (_containerMuc.QuerySave().IsCanceled)
					{
						programUserWorkItemsTabItem.IsSelected = false;
						return;
					}
					btnSave.Visibility = Visibility.Hidden;
					HelpSupport.HelpSupport_TabItemIsSelected(_containerMuc, programUserWorkItemsTabItem);
				}
			}
		}

        /// <summary>
        /// After pending edits are saved or discarded, opens the online user form for the selected
        /// user's OnlineUserGuid; a user without one gets nothing. Errors are alerted and reported
        /// to the user.
        /// </summary>
        private void HyperLinkTextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!_containerMuc.QuerySave().IsCanceled)
            {
                {
                    try
                    {
                        if (_pLProgramUser.Selected.OnlineUserGuid != null)
                            BureauUtil.OnlineUtil.BringUpVOCompanyUserForm(_pLProgramUser.Selected.OnlineUserGuid.Value);
                    }
                    catch (Exception ex)
                    {
                        Debug.ExceptionAlert(ex);
                        Message.Error("Hittar inte sidan på ralverel.se.");
                    }
                }
            }
        }

		#region Combo entries
		/// <summary>
		/// Combo entries pair an enum value, cast to short, with display text.
		/// ProgramUserStatusEntry instead keeps the enum itself as Code.
		/// </summary>
		public class AccessRightsEntry : ComboInfoShortTextEntry
		{
			public AccessRightsEntry(ProgramUser.AccessRightsEnum code, string text)
				: base((short)code, text)
			{
			}
		}

		public class RevisionEntry : ComboInfoShortTextEntry
		{
			public RevisionEntry(ProgramUser.RevisionEnum code, string text)
				: base((short)code, text)
			{
			}
		}

		public class InterbranchAssociationEntry : ComboInfoShortTextEntry
		{
			public InterbranchAssociationEntry(ProgramUser.InterbranchAssociationEnum code, string text)
				: base((short)code, text)
			{
			}
		}

		public class ProgramUserStatusEntry
		{
			public ProgramUserStatusEntry(ProgramUser.ProgramUserStatusEnum code, string text)
			{
				Code = code;
				Text = text;
			}

			public ProgramUser.ProgramUserStatusEnum Code { get; set; }
			public string Text { get; set; }
		}
		#endregion Combo entries
    }
}
