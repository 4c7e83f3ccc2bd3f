namespace Bureau
{
using System;
using System.Windows;
using System.Collections.Generic;
using BureauServer.BusinessObjects;
using Util.DataClasses;
using WPFUtil.DBFieldSupport;

/// <summary>
/// Interaction logic for AnnualReportSendMuc.xaml
/// </summary>
public partial class AnnualReportSendMuc : global::Bureau.UserControls.MainUserControl, ISearchCombo
{
  /// <summary>
  /// The program user objects to load into the combo.
  /// </summary>
  /// <returns></returns>
  private static List<ComboBoxEntry> GetCurrentProgramUser()
  {
    // Builds a single-entry list holding only the session's own program user, for users whose
    // selection is restricted to themselves; the list is empty when there is no session user.
    List<ComboBoxEntry> list = new List<ComboBoxEntry>();
    ProgramUser programUser = App.CurrentSession.ProgramUser;
    if (programUser == null) {
      return list;
    }
    list.Insert(0,
      new ComboBoxEntry()
      {
        Id = programUser.ProgramUserId,
        Text = programUser.DisplayName
      });

    return list;
  }

  private void InitProgramUser()
  {
    ProgramUserCombo.AllowEmpty = false;
    // Selection updates are suppressed while the combo and selection are set up, and the caller's
    // lock state is restored afterwards rather than cleared.
    Boolean orgSelSetting = UserSelection.LockSelectionUpdate;
    UserSelection.LockSelectionUpdate = true;
    // Access rights default to 120 when there is no session user, so the restricted branch below
    // is taken in that case.
    ProgramUser.AccessRightsEnum accessRights = ProgramUser.AccessRightsEnum.User;

    if (App.CurrentSession.ProgramUser != null) {
      accessRights = (ProgramUser.AccessRightsEnum) App.CurrentSession.ProgramUser.AccessRights;
    }

    // With access rights 120 the user cannot choose another program user: the selection is forced
    // on, the radio buttons hidden and the combo fixed to the session user.
    if (accessRights.Equals(ProgramUser.AccessRightsEnum.User))
    {
      rbUseSelection.Visibility = Visibility.Hidden;
      rbNotUseSelection.Visibility = Visibility.Hidden;
      UserSelection.UseSelection = true;
      UserSelection.ListOfProgramUsers = GetCurrentProgramUser();
      ProgramUserCombo.IsEnabled = false;
      TxtProgramUserCombo.IsEnabled = false;
      UserSelection.ProgramUserIsActiveSelection = (Boolean) false;
      UserSelection.ProgramUser = App.CurrentSession.ProgramUser != null
        ? new Guid?(App.CurrentSession.ProgramUser.ProgramUserId)
        : null;
    }
    else
    {
      UserSelection.ListOfProgramUsers = CustomerListSuc.GetCachedComboSelectionProgramUser();
      UserSelection.ProgramUserIsActiveSelection = true;
    }

    ProgramUserCombo.SetItemsSource(UserSelection.ListOfProgramUsers);
    ProgramUserCombo.DisplayMemberPath = "Text";
    ProgramUserCombo.SelectedValuePath = "Id";

    UserSelection.LockSelectionUpdate = orgSelSetting;
  }
}

}
