/*
 * Provides a dialog that merges one program user's checked customer roles into another user chosen
 * from a combo box. The constructor fills the combo box with every user except the source, and
 * each new selection fetches that user with roles and folds the source's checked entries into them
 * through InheritRole. The embedded work-items control holds this dialog as its container and
 * reads the merged roles back through ProgramUserRoles when refreshed. No destination exists until
 * a selection is made, so ProgramUserRoles stays null until then.
 */
using BureauServer.BusinessObjects;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using WPFUtil.DBFieldSupport;
using WPFUtil.DataGrid;
using WPFUtil.DataGridColumnUtil;
using WPFUtil.Dialog;
using WPFUtil.PLRecalcableSupport;

namespace Bureau.Dialogs
{
   /// <summary>
   /// Copy customer permissions from one user to another
   /// </summary>
   [SuppressMessage("Reliability", "CA2000:Dispose objects before losing scope",
     Justification = "Applies to all 'new' instances preceding the InitializeComponent-statement")]
   public partial class ProgramUserMoveWorkItemsDialog : Dialog, IProgramUserWorkItemsUserControlContainer
   {
      #region CodeFields

      /// <summary>
      /// User whose checked customer-role entries are merged; set only when the app is running.
      /// </summary>
      protected ProgramUser sourceProgramUser;
      /// <summary>
      /// Selected user receiving the merged roles; null until the combo box has a selection.
      /// </summary>
      protected ProgramUser destProgramUser;

      #endregion CodeFields

      #region Constructors

      public ProgramUserMoveWorkItemsDialog (ProgramUser moveFromProgramUser)
      {
         try
         {
                InitializeComponent();
                // Leaves the dialog with only its components when the app is not running or help
                // IDs are being generated, so no server calls are made and both users stay null.
                if (!App.IsRunning || Bureau.BureauUtil.HelpUtil.IsDuringGenerateHelpIdFile)
               {
                    return;
                }

                this.sourceProgramUser = moveFromProgramUser;

                // The control reads roles and settings through this dialog, so it must be wired
                // before any refresh.
                workItemsUserCtrl.IUserControlContainer = this;

                ListOfProgramUsers pUList = App.BureauServerAPI.ProgramUsers.GetSelBOList();
                // The source is taken out of the choices by matching its unique id to the source's
                // ProgramUserId, so it cannot be picked as its own destination.
                _ = pUList.Remove(pUList.Find(p => p.GetUniqueId() == this.sourceProgramUser.ProgramUserId));

                this.programUserComboBox.InitCombo(pUList,
                    "DisplayName", "ProgramUserId", new List<ListFieldEntry>
                    {
                  new() {Hdr = "Signatur", Fld = "Signature"},
                  new() {Hdr = "Förnamn",  Fld = "FirstName"},
                  new() {Hdr = "Efternamn",Fld = "LastName"},
                    });

                // The column helper is set here, before the Init call in the Loaded handler uses
                // the column utility.
                this.programUserComboBox.ColumnUtil.InitHelper(new Bureau.BureauUtil.DataGridColumnUtilHelper());
            }
         catch (System.Exception e)
         {
            Util.Diagnostics.Debug.ExceptionAlert(e);
            throw e;
         }
      }

      #endregion Constructors

      #region EventHandlers

      private void ProgramUserMoveWorkItemsDialog_Loaded(object sender, RoutedEventArgs e)
      {
            // Skips column setup when the app is not running, matching the constructor's early
            // return.
            if (!App.IsRunning)
            {
                return;
            }

            this.programUserComboBox.ColumnUtil.Init(programUserComboBox, "PUCD");
      }

      #endregion EventHandlers

      #region IProgramUserWorkItemsUserControlContainer Members

      public PLRecalcableHelper PLRecalcableHelper
      {
         get => this.pLRecalcableHelper;
      }

      public List<ProgramUser.ProgramUserCustomerRoles> ProgramUserRoles
      {
         get
         {
            return this.destProgramUser == null ? null : this.destProgramUser.ProgramUserRoles;
         } // get
      } // ProgramUserRoles - IProgramUserWorkItemsUserControlContainer

      public bool IsDataGridCheckMarkRequired
      {
         get { return false; } // get
      } // IsDataGridCheckMarkRequired - IProgramUserWorkItemsUserControlContainer

      #endregion IProgramUserWorkItemsUserControlContainer Members

      #region Functions

      private void OK_Click(object sender, RoutedEventArgs e)
      {
            if (this.destProgramUser != null)
            {
                if (this.sourceProgramUser.ProgramUserId == this.destProgramUser.ProgramUserId)
                {
                    return;
                }
            }
            else
            {
                return;
            }
        }

        /// <summary>
        /// Returns the role the destination keeps for one work area. For a new entry the previous
        /// role counts as NotUsed, since its value was copied from the source. Example: source
        /// Responsible, existing destination Participant gives InheritedResponsiblePrevParticipant;
        /// existing NotUsed gives InheritedResponsible. A source Participant gives
        /// InheritedParticipant unless the destination is already Participant. In every other case,
        /// including a null source role, the previous destination value is returned unchanged.
        /// </summary>
        private ProgramUser.ExtRoleTypeEnum? InheritRole(ProgramUser.ExtRoleTypeEnum? sourceR, ProgramUser.ExtRoleTypeEnum? prevDestR, bool bNew)
        {
            ProgramUser.ExtRoleTypeEnum prevDestRoleValue = !bNew && prevDestR.HasValue ? prevDestR.Value : ProgramUser.ExtRoleTypeEnum.NotUsed;

            if (sourceR.HasValue)
            {
                if (sourceR.Value == ProgramUser.ExtRoleTypeEnum.Responsible &&
                    prevDestRoleValue != ProgramUser.ExtRoleTypeEnum.Responsible)
                {
                    return prevDestRoleValue == ProgramUser.ExtRoleTypeEnum.Participant ?
                              ProgramUser.ExtRoleTypeEnum.InheritedResponsiblePrevParticipant :
                              ProgramUser.ExtRoleTypeEnum.InheritedResponsible;
                }
                else
               if (sourceR.Value == ProgramUser.ExtRoleTypeEnum.Participant &&
                    prevDestRoleValue != ProgramUser.ExtRoleTypeEnum.Participant)
                {
                    return ProgramUser.ExtRoleTypeEnum.InheritedParticipant;
                }
            }

            return prevDestR;
        } // InheritRole

        private void AddProgramUserRoles()
        {
            foreach (ProgramUser.ProgramUserCustomerRoles sourcePucr in this.sourceProgramUser.ProgramUserRoles)
            {
                // Only entries whose check mark is set on the source are merged; unchecked ones
                // leave the destination untouched.
                if (sourcePucr.CheckMark)
                {
                    // Entries are matched per customer; an existing match is changed in place, so
                    // only new entries need adding at the end.
                    ProgramUser.ProgramUserCustomerRoles destPucr = this.destProgramUser.ProgramUserRoles.Find(p => p.CustomerId == sourcePucr.CustomerId);
                    bool bNewDestPUCR = destPucr == null;

                    if (bNewDestPUCR)
                    {
                        // A copy of the source's entry is used, so the role updates below leave
                        // the giver's own entry as it was.
                        destPucr = new ProgramUser.ProgramUserCustomerRoles();
                        Util.Object.ObjectHelper.AssignViaReflection(destPucr, sourcePucr);
                    }

                    // Each work area is inherited on its own, so one customer entry can mix
                    // inherited and kept roles.
                    destPucr.Accounting = this.InheritRole(sourcePucr.Accounting, destPucr.Accounting, bNewDestPUCR);
                    destPucr.Salaries = this.InheritRole(sourcePucr.Salaries, destPucr.Salaries, bNewDestPUCR);
                    destPucr.VATAndEmploymentTaxes = this.InheritRole(sourcePucr.VATAndEmploymentTaxes, destPucr.VATAndEmploymentTaxes, bNewDestPUCR);

                    destPucr.AnnualAccounting = this.InheritRole(sourcePucr.AnnualAccounting, destPucr.AnnualAccounting, bNewDestPUCR);
                    destPucr.CorpGroupAccounting = this.InheritRole(sourcePucr.CorpGroupAccounting, destPucr.CorpGroupAccounting, bNewDestPUCR);

                    destPucr.Auditing = this.InheritRole(sourcePucr.Auditing, destPucr.Auditing, bNewDestPUCR);
                    destPucr.IncomeTaxes = this.InheritRole(sourcePucr.IncomeTaxes, destPucr.IncomeTaxes, bNewDestPUCR);

                    destPucr.StatementOfIncome = this.InheritRole(sourcePucr.StatementOfIncome, destPucr.StatementOfIncome, bNewDestPUCR);
                    destPucr.ContractInsurance = this.InheritRole(sourcePucr.ContractInsurance, destPucr.ContractInsurance, bNewDestPUCR);
                    destPucr.StatementOfRevenue = this.InheritRole(sourcePucr.StatementOfRevenue, destPucr.StatementOfRevenue, bNewDestPUCR);
                    destPucr.StatementOfInterest = this.InheritRole(sourcePucr.StatementOfInterest, destPucr.StatementOfInterest, bNewDestPUCR);
                    destPucr.DividendLimitSmallCompany = this.InheritRole(sourcePucr.DividendLimitSmallCompany, destPucr.DividendLimitSmallCompany, bNewDestPUCR);

                    // Added after the role updates so the new entry enters the list with its
                    // inherited roles already set.
                    if (bNewDestPUCR)
                    {
                        destProgramUser.ProgramUserRoles.Add(destPucr);
                    }
                }
            } // for all source CUT
        } // AddProgramUserRoles

        private void programUserComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.programUserComboBox.SelectedValue is System.Guid programUserId)
            {
                // A fresh copy of the selected user is fetched each time, so merges made for an
                // earlier selection do not carry over.
                this.destProgramUser = App.BureauServerAPI.ProgramUsers.GetCompleteWithProgramUserRoles(programUserId);
                this.AddProgramUserRoles();
                // Refresh runs after the merge so the control shows the destination's combined
                // roles.
                this.workItemsUserCtrl.Refresh(sender, e);
            }
        }


        #endregion Functions
    }
}
