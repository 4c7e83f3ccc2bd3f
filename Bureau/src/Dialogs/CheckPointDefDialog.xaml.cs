/*
 * A dialog that creates or edits a column (an Activity) of a mission, with its fields bound to
 * that Activity through DBFieldDataContext. A new column gets the next free sort key in its chosen
 * mission. An existing column keeps its mission, and the mission combo is locked. Saving closes
 * with Retry, and a confirmed delete closes with OK. For existing columns, the DBLock passed in is
 * taken on the first change or before a delete. Changing the registration type is refused while
 * the column already holds registrations.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

using BureauServer;
using BureauServer.BusinessObjects;
using static BureauServer.ServerBLL;

using Bureau.KlientDLL;

using Util.Diagnostics;

using WPFUtil.DBFieldSupport;
using WPFUtil.Dialog;
using WPFUtil.Enums;
using WPFUtil.Message;

namespace Bureau.Dialogs
{
    /// <summary>
    /// Interaction logic for CheckPointDefDialog.xaml
    /// </summary>
    public partial class CheckPointDefDialog : Dialog
    {
        /// <summary>
        /// Supplied by the caller. HandleLock reads IsLocked and registers a wait on this lock.
        /// </summary>
        private DBLock dbLockCheckPoint;

        private bool IsChangeDialog
        {
            get;
            set;
        }

        public Activity Activity
        {
            get;
            set;
        }

        /// <summary>
        /// The constructor does not set this, yet the delete path and the type-change checks look
        /// the column up by it, so the caller has to assign it.
        /// </summary>
        public Guid ActivityId
        {
            get;
            set;
        }

        public Guid MissionId
        {
            get;
            set;
        }

        /// <summary>
        /// Set only after a successful save, to the text of the name box.
        /// </summary>
        public string Column
        {
            get;
            private set;
        }

        /// <summary>
        /// Set to the selected value's ToString(), which is the mission id as text, not the mission
        /// name.
        /// </summary>
        public string Mission
        {
            get;
            set;
        }

        /// <summary>
        /// When isChangeDialog is true, activityId must have a value, or activityId.Value throws
        /// InvalidOperationException.
        /// </summary>
        public CheckPointDefDialog(bool isChangeDialog, Guid? activityId, DBLock dbLock)
        {
            try
            {
                // Stored before InitializeComponent so the lock is in place even when the
                // constructor returns early.
                this.dbLockCheckPoint = dbLock;

                InitializeComponent();
                if (!App.IsRunning || Bureau.BureauUtil.HelpUtil.IsDuringGenerateHelpIdFile) { return; }

                IsChangeDialog = isChangeDialog;
                // Tells the DB field support which table's field definitions apply to the bound
                // controls.
                DBFieldTableId = (short)BureauServer.Database.DatabaseDefinition.TableId.Activities;

                // The combo shows each mission's Name and yields its MissionId as the selected
                // value.
                comboMissions.ItemsSource = App.BureauServerAPI.Missions.GetList();
                comboMissions.DisplayMemberPath = "Name";
                comboMissions.SelectedValuePath = "MissionId";

                if (IsChangeDialog)
                {
                    Activity = App.BureauServerAPI.Activities.Get(activityId.Value);
                    // Called before the Activity becomes the binding context, so edits go into the
                    // prepared copy.
                    Activity.PrepareForEdit();

                    comboMissions.SelectedValue = Activity.MissionId;
                    // An existing column cannot be moved to another mission.
                    comboMissions.IsEnabled = false;
                }
                else
                {
                    Activity = App.BureauServerAPI.Activities.GetNew();
                }

                DBFieldDataContext = this.Activity;

                if (IsChangeDialog)
                {
                    Title = "Ändra/Ta bort kolumn";
                }
            }
            catch (Exception ex)
            {
                Debug.ExceptionAlert(ex);
                throw ex;
            }
        }

        #region Dialog implementation

        void CheckPointDefDialog_Loaded(object sender, RoutedEventArgs e)
        {
            if (!App.IsRunning) { return; }

            // A new column starts with OK disabled until PLChange sees a name and a mission, while
            // an edit starts enabled.
            this.buttonOK.IsEnabled = IsChangeDialog;

            // Raising a recalc here lets PLRecalc enable Delete and hide the short-name row.
            pLRecalcableHelper.PLRecalc_Raise_Fix(sender, e);
        }

        void OK_Click(object sender, RoutedEventArgs e)
        {
            // If no mission is selected, SelectedValue is null, the type test fails, and OK does
            // nothing.
            if (!(comboMissions.SelectedValue is Guid?)) { return; }
            this.Activity.MissionId = comboMissions.SelectedValue as Guid?;
            // A new column gets a sort key one above the highest existing one in the mission; an
            // edited column keeps its sort key.
            if (!IsChangeDialog)
            {
                this.Activity.SortKey = GetMaxSortKeyFromActivities(Activity.MissionId) + 1;
            }

            OpStatus status = App.BureauServerAPI.Activities.Save(this.Activity);
            if (!status.IsOK)
            {
                Message.Error(status.ToString());
                return;
            }

            this.Column = this.NameTextBox.Text;
            this.Mission = this.comboMissions.SelectedValue.ToString();
            // Save closes with Retry while delete closes with OK, so the two outcomes return
            // different results.
            this.CloseDialog(DialogResult.Retry);
        }

        void buttonDelete_Click(object sender, RoutedEventArgs e)
        {
            OpStatus errorInfo;
            string errorMessage = string.Empty;

            // The column is reloaded by id so that a removal by another user is caught before any
            // prompt is shown.
            Activity currentActivity = App.BureauServerAPI.Activities.Get(ActivityId);
            if (currentActivity == null)
            {
                Message.Error("Kunde inte hitta kolumnen. Den kan vara borttagen av någon annan användare.");
                return;
            }

            if (!currentActivity.ValidateBeforeDelete(App.BureauServerAPI, out errorMessage))
            {
                Message.Error(errorMessage);
                return;
            }

            // The prompt depends on existing registrations. With data present it warns that the
            // data will be deleted too and defaults to Cancel; otherwise it asks Yes/No and
            // defaults to No.
            if (App.BureauServerAPI.Activities.HasCheckPoints(ActivityId))
            {
                if (Message.Query("Det finns inmatningar gjorda i den här kolumnen. Dessa kommer också att tas bort.",
                                  MessageBoxButton.OKCancel, MessageBoxResult.Cancel) == MessageBoxResult.Cancel)
                {
                    return;
                }
            }
            else
            {
                if (Message.Query("Vill du ta bort kolumnen?",
                                  MessageBoxButton.YesNo, MessageBoxResult.No) == MessageBoxResult.No)
                {
                    return;
                }
            }

            // The lock is needed only for a stored column. If the lock cannot be obtained, the
            // delete is abandoned.
            if (!Activity.IsNew && !HandleLock()) { return; }

            errorInfo = App.BureauServerAPI.Activities.Delete(this.ActivityId);

            if (!errorInfo.IsOK)
            {
                Message.Error(errorInfo.ToString());
                return;
            }

            CloseDialog(DialogResult.OK);
        }

        /// <summary>
        /// Returns the highest SortKey among the mission's columns, or 0 when the mission has none.
        /// For example, keys 1, 3 and 7 give 7, so a new column gets 8; an empty mission gives 0
        /// and so 1.
        /// </summary>
        private int GetMaxSortKeyFromActivities(Guid? missionId)
        {
            List<Activity> activityList = App.BureauServerAPI.Activities.GetList(missionId);
            int sortKey = 0;

            foreach (Activity activity in activityList)
            {
                sortKey = Math.Max(activity.SortKey, sortKey);
            }

            return sortKey;
        }

        public override bool PLQueryChange(object sender, RoutedEventArgs e)
        {
            // These three radio buttons choose the registration type.
            if (sender == this.rbStatus ||
                sender == this.rbInfoText ||
                sender == this.rbInfoDatum)
            {
                // Ändring av registreringstyp.
                // Kolla om det finns kopplade registreringar, isåfall ska det inte vara någon typändring.
                if (!Activity.IsNew &&
                    App.BureauServerAPI.Activities.HasCheckPoints(ActivityId))
                {
                    Message.Error("Typen kan inte ändras eftersom det finns registreringar i kolumnen.");
                    return false;
                }
            }

            // Kolla ev förändring
            bool rc = base.PLQueryChange(sender, e);

            // The lock is taken on the first approved change to a stored column, while nothing is
            // modified yet. Once IsModified is true, later changes skip this step. If the lock
            // fails, the change is refused.
            if (rc && !base.IsModified &&
                !Activity.IsNew &&
                !HandleLock()) { return false; }

            return rc;
        }

        public override void PLChange(object sender, RoutedEventArgs e)
        {
            base.PLChange(sender, e);

            // Both a non-empty name and a selected mission are required.
            this.buttonOK.IsEnabled = this.NameTextBox.Text.Length > 0 && comboMissions.SelectedItem != null;
        }

        /// <summary>
        /// Hiding collapses the element and sets its grid row to height 0. Showing restores a fixed
        /// 23-pixel row.
        /// </summary>
        protected void ShowGridRow(Grid grid, FrameworkElement fwe, bool show)
        {
            int row = Grid.GetRow(fwe);
            GridLength rowHeight;
            if (show)
            {
                fwe.Visibility = Visibility.Visible;
                rowHeight = new GridLength(23);
            }
            else
            {
                fwe.Visibility = Visibility.Collapsed;
                rowHeight = new GridLength(0);
            }
            grid.RowDefinitions[row].Height = rowHeight;
        }

        public override void PLRecalc(object sender, EventArgs e)
        {
            buttonDelete.IsEnabled = IsChangeDialog;

            // The short-name row is hidden on every recalc.
            ShowGridRow(NameAndShortNameGrid, ShortName, false);
        }

        /// <summary>
        /// If the lock is already held, this returns true at once. Otherwise the result comes from
        /// registering a wait on the lock under the label "Posten".
        /// </summary>
        public virtual bool HandleLock()
        {
            if (this.dbLockCheckPoint.IsLocked)
            {
                return true;
            }

            return this.dbLockCheckPoint.AddWaitRegister("Posten");
        }

        #endregion Dialog implementation
    }
}
