/*
 * Holds the presentation logic for editing program users in a list, built on PLBase. The user list
 * is loaded through ServerBLL.ProgramUsers, filtered by ShowInactive, and a static copy is kept
 * for a search combo. Before a save, the code checks the licence limit and asks for a password for
 * a new user when none is set. It also clears the Windows user name when WindowsUserNameCheck is
 * off and validates the work e-mail address. The insert, update and delete callbacks call
 * ServerBLL.ProgramUsers, raise data-affected events and reset the cached program user combo in
 * CustomerListSuc. WindowsUserNameCheck follows the selected user through the PropertyChanged
 * handler.
 */
using System;
using System.Linq;

using Util.DataTypeExtension;
using Util.Object;

using WPFUtil.Message;
using WPFUtil.PLRecalcableSupport;

using BureauServer;
using BureauServer.BusinessObjects;

using ServerBLL = BureauServer.ServerBLL;

using Bureau.Dialogs;
using System.Windows;
using System.ComponentModel;
using WPFUtil;
using System.Windows.Controls;
using WPFUtil.Cursor;

namespace Bureau
{
   public class PLProgramUser :PLBase
   {
       #region Member variables

       /// <summary>
       /// Static, so all instances share it. SaveSearchComboList sets it after each database load
       /// and GetViewForSearchCombo returns it, so the combo shows the list from the most recent
       /// load by any instance.
       /// </summary>
       private static IListOfSomeBusinessObjects SearchComboList; 
       bool _extraUppgifter;
       bool _windowsUserNameCheck;
       /// <summary>
       /// Starts as false, so the first database load passes false to GetBOList.
       /// </summary>
       bool? _showInactive= false;

       #endregion

       #region Constructor, Destructor

       public PLProgramUser()
       {
          // Listens to its own PropertyChanged so that a change of Selected also updates
          // WindowsUserNameCheck; see HandlePropertyChanged.
          this.PropertyChanged += new PropertyChangedEventHandler(HandlePropertyChanged);
       }

       /// <summary>
       /// Typed view of the base list; the as cast makes the getter return null when the base holds
       /// a list of another type.
       /// </summary>
       private ListOfProgramUsers BusinessObjectList
       {
          get
          {
             return base.BusinessObjectList as ListOfProgramUsers;
          }
          set
          {
             base.BusinessObjectList = value;
          }
       }

       public bool? ShowInactive
       {
           get { return _showInactive; }
           set 
           { 
               _showInactive = value;
               // Every assignment reloads through RefreshAll, even when the value does not change.
               RefreshAll();
           }
       }

       #endregion

       #region Properties

       public ProgramUser Selected
       {
          get
          {
             // Direct cast: a SelectedBase that is not a ProgramUser throws, while null passes
             // through.
             return (ProgramUser)SelectedBase;
          }
          set
          {
             SelectedBase = value;
          }
       }

       #endregion

       #region Public Methods

       public ProgramUser GetMedarbetareFromList(int ix)
       {
          return BusinessObjectList[ix];
       }
      #endregion

      #region Implementation of Abstract Methods from base class

      /// <summary>
      /// Returns the snapshot of Selected taken before editing. The first call copies Selected into
      /// a new ProgramUser by reflection and stores it in Selected.OriginalBusinessObject. Later
      /// calls return the stored copy without copying again. UpdateInDBCallBack compares against
      /// this snapshot.
      /// </summary>
      protected override BusinessObject CloneSelected()
      {
          if (Selected.OriginalBusinessObject != null)
          {
              return Selected.OriginalBusinessObject;
          }
          BusinessObject clonedBO = null;
          try
         {
             clonedBO = new ProgramUser();
             ObjectHelper.AssignViaReflection(clonedBO, Selected);
         }
         catch (Exception exp)
         {
            // Reports and rethrows, so OriginalBusinessObject stays unset when the copy fails.
            Util.Diagnostics.Debug.ExceptionAlert(exp);
            throw exp;
         }
          Selected.OriginalBusinessObject = clonedBO as ProgramUser;
          return clonedBO;
      }

      protected override BusinessObject GetBusinessObjectFromDB(Guid UniqueId)
      {
         // Loads the user together with its program user roles, not only the list fields.
         return ServerBLL.ProgramUsers.GetCompleteWithProgramUserRoles(UniqueId);
      }

      protected override void UpdateBusinessObjectListEntry()
      {
         // Refreshes only the row at EntityListSelectedIndex instead of reloading the whole list.
         ServerBLL.ProgramUsers.UpdateBusinessObjectListEntry(BusinessObjectList, EntityListSelectedIndex);
      }

      /// <summary>
      /// Gives callers the base class behaviour, bypassing the override above.
      /// </summary>
      public void BaseUpdateBusinessObjectListEntry()
      {
          base.UpdateBusinessObjectListEntry();
      }

      protected override void UpdateBusinessObjectListFromDB()
      {
         using (new WaitCursor())
         {
             // Passes true only when ShowInactive is true. After the reload, the static search
             // combo copy is refreshed from the new list.
             BusinessObjectList = ServerBLL.ProgramUsers.GetBOList(ShowInactive.Value.Equals(true));
            SaveSearchComboList();
         }
      }

      public override bool PrepareSaveBeforeValidate(ListFormMucBase muc)
      {
          // When the licence check reports too many users for this list with Selected, an error is
          // shown and false stops the save before validation.
          if (BureauServer.AppInfo.LicenseInfo.IsMaxUsersExceeded(BusinessObjectList, Selected))
          {
              Message.Error("Medarbetaren kan inte sparas med statusen Aktiv medarbetare eftersom alla licenser används för närvarande. Ändra antalet aktiva medarbetare eller kontakta Ralverel 0123-45 67 89 för att ändra antal licenser.");
              return false;
          }
          if (!WindowsUserNameCheck)
          {
              Selected.WindowsUserName = String.Empty;
          }
          return base.PrepareSaveBeforeValidate(muc);
      }

      public override bool PrepareSaveAfterValidate(ListFormMucBase muc)
      {
          // A new user saved from a form (muc not null) who has no password yet gets the password
          // dialog. The query-save prompt is switched off before the dialog opens. OK stores the
          // typed password on Selected, and cancel returns false so the save stops.
          if(muc != null && Selected.IsNew)
          {
              if (Selected.NewPassword.IsEmpty())
              {
                  PLRecalcableHelper.SetQuerySaveIsNotNeeded();
                  ChangePasswordDialog dlg = new ChangePasswordDialog(true, true, Selected);
                  if (dlg.ShowDialog(muc) == WPFUtil.Enums.DialogResult.OK)
                  {
                      Selected.NewPassword = dlg.newPassword1.Password;
                  }
                  else
                  {
                      return false;
                  }
              }
          }
          if (!WindowsUserNameCheck)
          {
              Selected.WindowsUserName = String.Empty;
          }
          return true;
      }

      /// <summary>
      /// Runs the object's own validation, then adds errors under "EmailWork". A missing address is
      /// an error unless the user is InActive. A non-empty address is checked for format. For
      /// Active users, or any user with an OnlineUserGuid, the address is also checked against the
      /// other users' addresses. The result is the negation of Selected.HasWarning.
      /// </summary>
      public override bool Validate()
      {
          Selected.Validate(App.BureauServerAPI);
          if (Selected.EmailWork.IsEmpty() && Selected.ProgramUserStatus!= BureauServer.BusinessObjects.ProgramUser.ProgramUserStatusEnum.InActive)
          {
              Selected.AddErrorDescription("EmailWork", "E-postadress saknas.");
          }
          else
          {
              if(!Selected.EmailWork.IsEmpty())
              {
                if (!Selected.EmailWork.IsValidEmail())
                {
                    Selected.AddErrorDescription("EmailWork", (String.Format("E-postadressen {0} är ofullständig eller inte giltig.", Selected.EmailWork)));
                }
                if (Selected.ProgramUserStatus == ProgramUser.ProgramUserStatusEnum.Active || Selected.OnlineUserGuid.HasValue)
                {
                    if (App.BureauServerAPI.ProgramUsers.IsEmailWorkUsed(Selected.EmailWork, Selected.ProgramUserId))
                    {
                        Selected.AddErrorDescription("EmailWork", (String.Format("E-postadressen {0} är redan angiven för en annan medarbetare. Två medarbetare kan inte ha samma e-postadress.", Selected.EmailWork)));
                    }
                }
              }
          }
          return !Selected.HasWarning;
      }

      /// <summary>
      /// Validates again before writing. On errors it returns a failed OpStatus with the error
      /// texts and sets newUniqueId to Guid.Empty instead of calling Insert. The data-affected
      /// event and the combo reset still run, with Guid.Empty as the id.
      /// </summary>
      protected override OpStatus InsertToDBCallBack(ContentControl sender, BusinessObject businessObject, out Guid newUniqueId)
      {
          ProgramUser updatedBO = businessObject as ProgramUser; 
          updatedBO.Validate(App.BureauServerAPI);
          OpStatus opStatus;
          if(updatedBO.HasError)
          {
             opStatus = new OpStatus(OpStatus.eErrorCode.Unknown, "Fel vid skapa medarbetare:\r\n" + updatedBO.GetErrorTexts());
             newUniqueId = Guid.Empty;
          }
          else
          {
             opStatus = ServerBLL.ProgramUsers.Insert(businessObject as ProgramUser, out newUniqueId);
          }
         RaiseDataAffectedEvent(sender, typeof(ProgramUser), newUniqueId);
         CustomerListSuc.ResetCachedComboSelectionProgramUser();
         return opStatus;
      }

      protected override OpStatus InsertSelectedToDBCallBack(ContentControl sender, out Guid newUniqueId)
      {
          return InsertToDBCallBack(sender, Selected, out newUniqueId);
      }

      /// <summary>
      /// Validates and then updates the user. The snapshot from CloneSelected supplies the status
      /// before editing.
      /// </summary>
      protected override OpStatus UpdateInDBCallBack(ContentControl sender, BusinessObject businessObject, int index)
      {
         ProgramUser updatedBO = businessObject as ProgramUser; 
	      ProgramUser originalBO = updatedBO.OriginalBusinessObject as ProgramUser;
         // Computed before validation: true only for a change from Active to InActive, for example
         // a user switched off in this edit.
         bool executeOnlineSynch = updatedBO.ProgramUserStatus == ProgramUser.ProgramUserStatusEnum.InActive && originalBO.ProgramUserStatus == ProgramUser.ProgramUserStatusEnum.Active;
         updatedBO.Validate(App.BureauServerAPI);
         OpStatus opStatus;
         if(updatedBO.HasError)
         {
            opStatus = new OpStatus(OpStatus.eErrorCode.Unknown, "Fel vid spara medarbetare:\r\n" + updatedBO.GetErrorTexts(), String.Empty);
         }
         else
         {
            opStatus = ServerBLL.ProgramUsers.Update(updatedBO);
         }
         // Unlike insert, events and the combo reset happen only when the update succeeded. A
         // deactivation also raises a Customer data-affected event with a null id.
         if(opStatus.IsOK.Equals(true))
         {
            RaiseDataAffectedEvent(sender, typeof(ProgramUser), updatedBO.ProgramUserId);
            CustomerListSuc.ResetCachedComboSelectionProgramUser();          
            if (executeOnlineSynch)
            {
               RaiseDataAffectedEvent(sender,  typeof(Customer), null);
            }
         }
         return opStatus;
      }

      protected override OpStatus UpdateSelectedInDBCallBack(ContentControl sender)
      {
         return UpdateInDBCallBack(sender, Selected, EntityListSelectedIndex);
      }

      public override OpStatus DeleteBusinessObjectFromDBCallBack(ContentControl sender, Guid UniqueId)
      {
         // When the bureau uses Online and the online service cannot be reached, a user linked to
         // an online account (OnlineUserGuid set) is not deleted. The returned status tells the
         // user to retry later or set the user inactive. In all other cases Delete runs, and the
         // event and combo reset follow whatever status it returns.
         if (App.CurrentSession.Bureau.UsesOnline && !Bureau.BureauUtil.OnlineUtil.OnlineAccessible())
         {
            ProgramUser pu = ServerBLL.ProgramUsers.Get(UniqueId);
            if (pu != null)
            {
               if (pu.OnlineUserGuid != null)
               {
                  return new OpStatus(OpStatus.eErrorCode.Unknown,
                     "Det gick inte att ta bort medarbetaren.\n\n" +
                     "Försök igen när ni återfått kontakten med Vismas internettjänster,\n" +
                     "eller sätt medarbetaren till Inaktiv.");
               }
            }
         }
         OpStatus opStatus = ServerBLL.ProgramUsers.Delete(UniqueId);
         RaiseDataAffectedEvent(sender, typeof(ProgramUser), UniqueId);
         CustomerListSuc.ResetCachedComboSelectionProgramUser();
         return opStatus;
      }
      #endregion

      protected void SaveSearchComboList()
      {
         // A null list leaves the previous static copy in place.
         if (BusinessObjectList != null)
         {
            SearchComboList = BusinessObjectList;
         }
      }

      public IListOfSomeBusinessObjects GetViewForSearchCombo()
      {
         return SearchComboList;
      }

      public bool ExtraUppgifter
      {
         get
         {
            return _extraUppgifter;
         }
         set
         {
            _extraUppgifter = value;
            OnPropertyChanged("ExtraUppgifter");
         }
      }

      /// <summary>
      /// When false, both PrepareSave methods clear Selected.WindowsUserName before saving.
      /// </summary>
      public bool WindowsUserNameCheck
      {
         get
         {
            return _windowsUserNameCheck;
         }
         set
         {
            _windowsUserNameCheck = value;
            OnPropertyChanged("WindowsUserNameCheck");
         }
      }

      /// <summary>
      /// Reacts only to changes of "Selected". The flag follows HasWindowsUserName, or becomes
      /// false with no selection. Setting it raises PropertyChanged with another name, so this
      /// handler does not loop.
      /// </summary>
      private void HandlePropertyChanged(object sender, PropertyChangedEventArgs e)
      {
          if (e.PropertyName == "Selected")
          {
              if (this.Selected != null)
              {
                  WindowsUserNameCheck = this.Selected.HasWindowsUserName;
              }
              else
              {
                  WindowsUserNameCheck = false;
              }
          }
      }
   }
}
