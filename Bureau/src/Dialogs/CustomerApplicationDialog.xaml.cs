/*
 * A dialog that edits which program users are authorized to start one application of a customer.
 * Each grid row is a RoleEntry built from all program users sorted by signature, with role and
 * authorization read from a clone of the customer. Users found in the application's mission roles
 * become disabled rows that are shown as authorized. On OK, the enabled authorized rows replace
 * that application's program users in the clone, and common info is copied to the other checked
 * applications. Each application is then passed to CustomerApplicationInfo.Copy together with the
 * Customer's matching one. Reloads rebuild the rows and flag the parent form when the data has
 * changed.
 */
using Bureau.BureauUtil;
using Bureau.UserControls;
using BureauServer.BusinessObjects;
using static BureauServer.ServerBLL;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using WPFUtil.DataGrid;
using WPFUtil.Dialog;
using WPFUtil.Enums;
using WPFUtil.Message;
using WPFUtil.PLRecalcableSupport;

namespace Bureau.Dialogs
{
	/// <summary>
	/// Interaction logic for CustomerApplicationDialog.xaml
	/// </summary>
	public partial class CustomerApplicationDialog : Dialog
	{
		/// <summary>
		/// This is the business object being edited; DataReloadedEventHandler replaces it with the
		/// reloaded instance.
		/// </summary>
		public  Customer Customer { get; set; }
        
		/// <summary>
		/// This clone is recreated on every FillDialogData call, and OK_Click changes it rather
		/// than Customer while it assembles the new program-user lists.
		/// </summary>
		private Customer workCopy { get; set; }

        /// <summary>
        /// This is the application whose users are listed. With ApplEnum.Unknown, FillDialogData
        /// builds no rows.
        /// </summary>
        private ApplEnum _selectedApplicationCode;
       
        /// <summary>
        /// Each instance is one grid row. Only IsAuthorized raises PropertyChanged, because the
        /// Programstart check box is the only column that edits a row.
        /// </summary>
        public class RoleEntry : INotifyPropertyChanged
        {
            // Constructor
			public RoleEntry(Guid programUserId, string signature, string displayName,Guid? onlineUserId, Guid? roleId, bool isAuthorized, bool isEnabled)
			{
				this.ProgramUserId		= programUserId;
                this.Signature			= signature;
                this.DisplayName		= displayName;
                this.RoleId				= roleId;
                this.IsAuthorized		= isAuthorized;
                this.IsEnabled			= isEnabled;
                this.OnlineUserId = onlineUserId;
            }

            /// <summary>
            /// This is a field-by-field comparison that FillDialogData uses to tell whether a
            /// rebuilt row matches the row shown at the same position. Nullable Guids compare by
            /// value, and two nulls count as equal.
            /// </summary>
            public bool IsEqualData(RoleEntry other)
            {
                return this.ProgramUserId.Equals(other.ProgramUserId) && 
                       this.Signature == other.Signature && 
                       this.DisplayName == other.DisplayName && 
                       this.RoleId.Equals(other.RoleId) &&
                       this.IsAuthorized == other.IsAuthorized &&
                       this.IsEnabled == other.IsEnabled &&
                       this.OnlineUserId == other.OnlineUserId;
            }

            public event PropertyChangedEventHandler PropertyChanged;

			protected void OnPropertyChanged(string propertyName)
			{
                if (this.PropertyChanged != null)
                    this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}

			public Guid? OnlineUserId { get; set; }
            public Guid ProgramUserId {

                get { return this._programUserId; }
				set { this._programUserId = value; }
            }

            public string Signature {

				get { return this._signature; }
                set { this._signature = value; }
            }

            public string DisplayName {

                get { return this._displayName; }
                set { this._displayName = value; }
            }

            public Guid? RoleId {

                get { return this._roleId; }
                set { this._roleId = value; }
            }

            public bool IsAuthorized {

                get { return this._isAuthorized; }
                set 
				{
					this._isAuthorized = value;
                    this.OnPropertyChanged("IsAuthorized");
                }
            }

            public bool IsEnabled { get; set; }

			#region Private fields

            private Guid  _programUserId;
            private string _signature;
            private string  _displayName;
            private Guid? _roleId;
            private bool _isAuthorized;

			#endregion
		}

        /// <summary>
        /// These are the rows bound to the grid. They are replaced only when FillDialogData finds a
        /// difference, and OK_Click reads them to validate and save.
        /// </summary>
        public List<RoleEntry> roleList;
        /// <summary>
        /// These are the applications that may receive the current application's common info on OK.
        /// Only entries whose check box is ticked are used.
        /// </summary>
        public List<ApplicationEntry> applicationList = new List<ApplicationEntry>();
                                 

        /// <summary>
        /// This pairs an application code with a check box. Selected reads and writes the box
        /// directly, so an indeterminate (null) box reads as false.
        /// </summary>
        public class ApplicationEntry
        {
            public ApplicationEntry(CheckBox checkBox, ApplEnum applicationCode, bool selected)
            {
                this.ApplicationCode = applicationCode;
                this.applicationCheckBox = checkBox;
                this.Selected = selected;
            }

            public ApplEnum ApplicationCode { get; set; }
            public bool Selected 
            { 
                get 
                {
                    if (applicationCheckBox.IsChecked != null)
                        return applicationCheckBox.IsChecked.Value;
                    else
                        return false;
                } 
                set
                {
                    applicationCheckBox.IsChecked = value;
                } 
            }

            private CheckBox applicationCheckBox {get;set;}

        }

        public CustomerApplicationDialog(Customer customer, ApplEnum application)
		{
			try
			{
                InitializeComponent();
                // At design time the constructor returns from inside the try, which also skips the
                // column setup and FillDialogData below.
                if (!App.IsRunning || HelpUtil.IsDuringGenerateHelpIdFile)
                    return;

                this.Customer = customer;
                this._selectedApplicationCode = application;
                this.IsPLRecalcableSubDialog = true;

                // The header text is a format template: {0} takes the application name, {1} the
                // customer's display name and {2} a line break. With an empty name, the template
                // is left unformatted.
                string applName =Customer.ApplicationSelections.Applications[_selectedApplicationCode].ApplicationName;
                
                if(applName.Length > 0)
                    header.Text = string.Format(header.Text.ToString(), applName, Customer.DisplayName, "\r\n");
            }
			#region Exception-handling
			catch(NotImplementedException) 
			{
			}
            catch (Exception ex)
			{
				Util.Diagnostics.Debug.ExceptionAlert(ex);
				throw ex;
			}
			#endregion

            #region Make fields columns

            // Only the Programstart column is editable. Its check box cells call
            // CellControl_Loaded, which disables them on rows of mission users.
            List<ListFieldEntry> listFields = new List<ListFieldEntry>() 
            {
                new ListFieldEntry() { Hdr = "Signatur", Fld = "Signature", Width = new DataGridLength(60), ReadOnly =  true }, 
                new ListFieldEntry() { Hdr = "Namn", Fld = "DisplayName", Width = new DataGridLength(200), ReadOnly =  true },
                new ListFieldEntry() { Hdr = "Programstart", Fld = "IsAuthorized", ColumnControl = WPFUtil.DataGrid.ColumnControl.CheckBox, UpdImmediately=false, LoadedEventHandler = CellControl_Loaded },
            };


            WPFUtil.DataGrid.Columns.Add(this.dataGrid, listFields);

            #endregion

            // When ItemsSource holds no List<RoleEntry> yet, roles is null, the comparison fails
            // and the new rows are bound.
            this.FillDialogData();
        }


        /// <summary>
        /// The method returns true when the freshly built rows equal the shown rows position by
        /// position and in count. In that case the grid keeps its current list. Otherwise it binds
        /// the new list and returns false.
        /// </summary>
        private bool FillDialogData()
        {
            this.workCopy = (Customer)this.Customer.Clone();

			List<RoleEntry> roles = this.dataGrid.ItemsSource as List<RoleEntry>;

            bool isEqualData = true;
            List<RoleEntry> roleData = new List<RoleEntry>();
            int rows = 0;

            if (this._selectedApplicationCode != ApplEnum.Unknown)
			{
                // Sorting by signature keeps the row order stable across reloads, which the
                // position-wise comparison below depends on.
                SortedList<string, ProgramUser> programUsers = App.BureauServerAPI.ProgramUsers.GetSortedList(false, p => p.Signature);

				CustomerApplicationSelections.CustomerApplicationInfo customerApplicationInfo = this.workCopy.ApplicationSelections.Applications[this._selectedApplicationCode];

				List<CustomerMissionSelections.RoleInfo> customerMissionRoles = customerApplicationInfo.GetMissionRoles();

				foreach (KeyValuePair<string, ProgramUser> programUser in programUsers)
                {
                    
                    ProgramUser programUserObj = programUser.Value;
                    
					Guid? roleId = null;
					bool isAuthorized = false;

					// When GetRoleInfo sets nothing for the user, the preset values give a row
					// with no role that is not authorized.
					customerApplicationInfo.GetRoleInfo(programUserObj.ProgramUserId, out roleId, out isAuthorized);


					// Mission users get disabled rows that are forced to authorized whatever is
					// stored. For example, a mission user with isAuthorized false becomes
					// IsEnabled false and IsAuthorized true.
					bool isEnabled = this.IsMissionProgramUser(customerMissionRoles, programUserObj.ProgramUserId) == false;

                    // Enabled row if is personal program user

                    RoleEntry roleEntry = new RoleEntry(programUserObj.ProgramUserId, programUserObj.Signature, programUserObj.DisplayName, programUserObj.OnlineUserGuid, roleId, isEnabled == false ? true : isAuthorized, isEnabled);
                    // Once false, this stays false. A null shown list, a new row past the shown
                    // count, or any differing field ends the match.
                    isEqualData = isEqualData && (roles != null && rows < roles.Count && roles[rows].IsEqualData(roleEntry));

                    roleData.Add(roleEntry);
                    rows++;
				}
            }

            // This catches a shown list that is longer than the rebuilt one, for example 5 shown
            // rows against 4 built.
            isEqualData = isEqualData && (roles != null && rows == roles.Count);

            if (!isEqualData)
            {
                this.roleList = roleData;
                this.dataGrid.ItemsSource = this.roleList;
            }

            return isEqualData;
		}
        /// <summary>
        /// A reload that is not a Customer closes the dialog. Changed data only sets the flag that
        /// makes the parent form's reload step report false.
        /// </summary>
        public void DataReloadedEventHandler(BusinessObject businessObject)
        {
            if ((businessObject is Customer) == false)
            {
                FormSucBase.DoReturnFalseInReloadSelectedFirstInPLQueryChange = true;
                this.ForceClose();
                return;
            }

            this.Customer = businessObject as Customer;

            if (FillDialogData() == false)
                FormSucBase.DoReturnFalseInReloadSelectedFirstInPLQueryChange = true;
        }

		private void CustomerApplicationDialog_Loaded(object sender, RoutedEventArgs e)
		{
			if(!App.IsRunning) return; //if running WPF designer

			this.dataGrid.BeginningEdit += new EventHandler<DataGridBeginningEditEventArgs>(Handle_BeginningEdit);
			this.dataGrid.CellEditEnding += new EventHandler<DataGridCellEditEndingEventArgs>(Handle_CellEditEnding);
		}

        /// <summary>
        /// This runs as each Programstart check box loads. It walks up to the cell and its row, and
        /// disables both for rows whose IsEnabled is false, so a mission user's tick cannot be
        /// changed.
        /// </summary>
        private void CellControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (sender is FrameworkElement)
            {
                FrameworkElement currentCell = sender as FrameworkElement;

                DependencyObject parent = currentCell.Parent;

                if (parent is DataGridCell)
                {
                    DataGridCell cell = parent as DataGridCell;

                    DataGridRow row = PLRecalcableHelper.FindVisualParent<DataGridRow>(cell);

                    if (row != null && row.Item is CustomerApplicationDialog.RoleEntry && ((CustomerApplicationDialog.RoleEntry)row.Item).IsEnabled == false)
                    {
                        cell.IsEnabled = false;
                        currentCell.IsEnabled = false;
                    }
                }
            }
        }

		#region Private methods
		private void Handle_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
		{

		}

		private void Handle_BeginningEdit(object sender, DataGridBeginningEditEventArgs e)
		{
			string bindingPath = WPFUtil.DataGrid.Columns.GetBindingPathFromCurrentCell(sender);


		}

        /// <summary>
        /// This is a linear scan that returns true at the first role whose ProgramUserId matches.
        /// An empty list gives false.
        /// </summary>
        private bool IsMissionProgramUser(List<CustomerMissionSelections.RoleInfo> allProgramUsers, Guid programUserId)
        {
            foreach (CustomerMissionSelections.RoleInfo roleInfo in allProgramUsers)
                if (roleInfo.ProgramUserId.Equals(programUserId))
                    return true;

            return false;
        }
		
		#endregion

        private void dataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }


        private void OK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                
				// Without a server database, the dialog closes with OK and writes nothing to the
				// work copy or Customer.
				if (!App.CurrentSession.ServerDatabase)
                {

                    this.CloseDialog(DialogResult.OK);
                    return;
                }

				bool validRow = false;

				// At least one ticked row is required, and the forced ticks on disabled mission
				// rows count. Failing that, an error is shown and the dialog stays open.
				foreach (RoleEntry programUserRow in roleList)
				{                    
                    if (programUserRow.IsAuthorized)
                    {
                        validRow = true;
                        break;
                    }
                }

                if (!validRow)
                {
                    Message.Error("Medarbetare saknas för programmet.");
                    return;
                }
                
                // When the parent is a CustomerFormSuc and the current user may change content,
                // the parent is put into editing before Customer is modified.
                IPLRecalcable parent = this.GetIPLRecalcableParent(this);

                if (parent != null && parent as CustomerFormSuc!= null && App.CurrentSession.ServerDatabase)
                {
                    CustomerFormSuc customerFormSuc = parent as CustomerFormSuc;

                    if (customerFormSuc.CurrentUserCanChangeContent())
                        customerFormSuc.GetPLBaseFix().Handle_StartEditing(this, new RoutedEventArgs());

                }

                // Save program users and roles to current application
				CustomerApplicationSelections.CustomerApplicationInfo currentAppInfo = this.workCopy.ApplicationSelections.Applications[this._selectedApplicationCode];

				// Save Program users and its roles

				currentAppInfo.ProgramUsers.Clear();
                // Only rows that are both authorized and enabled are saved, so mission users are
                // left out even though they show as ticked.
                foreach (RoleEntry programUserRow in this.roleList)
                {
                    if (programUserRow.IsAuthorized && programUserRow.IsEnabled)
                    {
						currentAppInfo.ProgramUsers.Add(new CustomerApplicationSelections.CustomerApplicationProgramUserInfo(programUserRow.RoleId, programUserRow.ProgramUserId, programUserRow.Signature, programUserRow.OnlineUserId));
                    }
                }

                foreach(ApplicationEntry applicationEntry in applicationList)
                {
                    // Copy common data from current application to other selected applications 
                    if (applicationEntry.Selected && applicationEntry.ApplicationCode != this._selectedApplicationCode)
                    {
                        CustomerApplicationSelections.CustomerApplicationInfo otherAppInfo = this.workCopy.ApplicationSelections.Applications[applicationEntry.ApplicationCode];

                        CustomerApplicationSelections.CopyCommonApplicationInfo(currentAppInfo, otherAppInfo);
                    }
                }

                // Applications are paired by index over Customer's count, which relies on the work
                // copy, cloned from Customer, having the same order.
                for (int i = 0; i < this.Customer.ApplicationSelections.Applications.Count; i++)
                    CustomerApplicationSelections.CustomerApplicationInfo.Copy(this.Customer.ApplicationSelections.Applications[i], this.workCopy.ApplicationSelections.Applications[i]);
                
				// Trigger property change notify in business object
                this.Customer.ApplicationSelections.Applications[this._selectedApplicationCode].OnPropertyChanged("ProgramUsers");

                foreach (ApplicationEntry applicationEntry in applicationList)
                {
                    if (applicationEntry.Selected && applicationEntry.ApplicationCode != this._selectedApplicationCode)
                    {
                        this.Customer.ApplicationSelections.Applications[applicationEntry.ApplicationCode].OnPropertyChanged("ProgramUsers");
                    }
                }


            }
            #region Exception-handling
            catch (NotImplementedException)
            {
            }
            catch (Exception ex)
            {
                Util.Diagnostics.Debug.ExceptionAlert(ex);
                throw ex;
            }
            #endregion
            
			// This is reached after a successful save and also after a swallowed
			// NotImplementedException.
			this.CloseDialog(DialogResult.OK);
        }

        private void dataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
			
        }

        private void dataGrid_KeyDown(object sender, KeyEventArgs e)
        {
			
               
               
        }

        /// <summary>
        /// When nothing cancels the change and the customer has a bureau id, a user with the plain
        /// User access right who lacks the UpdateCustomerMissionStart authority gets an info
        /// message. The returned value is not altered.
        /// </summary>
        public override bool  PLQueryChange (object sender, RoutedEventArgs e)
        {
            

            bool cancel = base.PLQueryChange(sender, e);

            if (cancel == false && this.Customer != null && this.Customer.BureauId != Guid.Empty)
            {
                
                if(App.CurrentSession.ProgramUser.AccessRights.Equals((short)ProgramUser.AccessRightsEnum.User) && !App.HasAuthority(AuthorityItemEnum.UpdateCustomerMissionStart, this.Customer) )
                    Message.Info("Du har inte tillräcklig behörighet för att ändra medarbetare på programstart.");
                
            }
            return cancel;
        }

        public override void PLChange(object sender, RoutedEventArgs e)
        {
            base.PLChange(sender, e);
        }

        public override void PLRecalc(object sender, EventArgs e)
        {
			
        }

        public override bool PLDataModified()
        {
            return base.PLDataModified();
        }

        public override bool PLDataExist()
        {
			return base.PLDataExist();
        }

        public override void PLStartEditing(object sender, RoutedEventArgs e)
		{
			base.PLStartEditing(sender, e);
		}

        private void DataGridCell_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Handle_DataGridCell_PreviewMouseLeftButtonDown_SCE(sender, e);
        }
    }
}
