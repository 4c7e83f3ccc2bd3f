/*
 * Customer-category list control for WPF, working inside the shared edit-list framework that
 * `EditListSucBase` provides. The constructor passes the `Base` lock type and the
 * presentation-layer object to the base. The overrides give the base this control's XAML elements:
 * the count label, the surrounding grid and the data grid. `Initialize` defines the editable
 * columns before the XAML is loaded. When a row that was the blank placeholder gets edited,
 * `PLChange` turns it into a real, active row and asks for a new blank one.
 */
using Util;
using Util.Diagnostics;
using WPFUtil.DataGrid;
using BureauServer.Database;
using static BureauServer.Database.DatabaseDefinition;
using Bureau.UserControls;
using System.Windows;
using Bureau.BureauUtil;
using BureauServer.BusinessObjects;

namespace Bureau
{
    /// <summary>
    /// Interaction logic for CustomerCategoryListSuc.xaml.
    /// </summary>
    public partial class CustomerCategoryListSuc : EditListSucBase
    {
        #region Get plEditListBase
        /// <summary>
        /// Casts with `as`, so this is null if `PLEditListBase` holds an object of any other type.
        /// </summary>
        public PLCustomerCategory plCustomerCategory { get { return this.PLEditListBase as PLCustomerCategory; } }
        #endregion Get plEditListBase

        #region overrides and virtuals
        protected override System.Windows.Controls.Label GetNoOfLabelXamlObject()
        {
            return noOfCustomerCategoryLabel;
        }

        protected override System.Windows.Controls.Grid GetSurroundingGridXamlObject()
        {
            return surroundingGrid;
        }

        protected override System.Windows.Controls.DataGrid GetDataGridXamlObject()
        {
            return customerCategoryDataGrid;
        }
        #endregion overrides and virtuals

        #region Constructors and Init
        public CustomerCategoryListSuc(PLCustomerCategory plCustomerCategory)
            : base(Alsavan.ManagedDBLock.LockType.Base, plCustomerCategory)
        {
            // Failures are reported through `Debug.ExceptionAlert` and then rethrown, so
            // construction still fails for the caller.
            try
            {
                this.PLEditListBase = plCustomerCategory;
            }
            catch (System.Exception exc)
            {
                Debug.ExceptionAlert(exc);
                throw;
            }
        }

        /// <summary>
        /// `FldList` is built before `InitializeComponent` is called, so the column definitions
        /// already exist when the XAML is loaded.
        /// </summary>
        protected override void Initialize()
        {
            // The `CustomerCategories` table definition supplies each text column's maximum input
            // length, looked up by the same field name as `Fld`.
            DbTableDefinition d = DatabaseDefinition.GetDbTableDefinition(DatabaseDefinition.TableId.CustomerCategories);

            // Three columns: two text boxes sized in pixels, and an `Active` checkbox column with
            // no width or length limit.
            FldList = new System.Collections.Generic.List<ListFieldEntry>
               {
                  new ListFieldEntry { Hdr = "Kategorikod", Fld = "Category", PixWidth = 120, MaxLength = d.GetTextBoxMaxInputLength("Category"), LoadedEventHandler = DataGridTextBox_Loaded },
                  new ListFieldEntry { Hdr = "Beskrivning", Fld = "Description", PixWidth = 200, MaxLength = d.GetTextBoxMaxInputLength("Description"), LoadedEventHandler = DataGridTextBox_Loaded},
                  new ListFieldEntry { Hdr = "Aktiv", Fld = "Active", ColumnControl = ColumnControl.CheckBox, LoadedEventHandler = DataGridCheckBox_Loaded }
               };

            InitializeComponent();
        }
        #endregion

        private void CustomerCategoryListSuc_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Skips all base loading when the app is not running or while the help-id file is
                // being generated.
                if (!App.IsRunning || HelpUtil.IsDuringGenerateHelpIdFile )
                {
                    return;
                }
                EditListSucBase_Loaded(sender, e);
            }
            catch (System.Exception exc)
            {
                Debug.ExceptionAlert(exc);
                throw;
            }
        }

        public override ExtDataGrid ListDataGrid
        {
            get { return customerCategoryDataGrid; }
        }

        /// <summary>
        /// Runs the base change handling first, then looks only at the currently selected row.
        /// </summary>
        public override void PLChange(object sender, RoutedEventArgs e)
        {
            base.PLChange(sender, e);
            // `as` yields null when nothing is selected or the selection is not a
            // `CustomerCategory`; in that case nothing more happens.
            CustomerCategory occ = ListDataGrid.SelectedItem as CustomerCategory;

            if (occ != null)
            {
                // Example: the user types into the blank placeholder row, so `IsEmptyNewItem` is
                // true. The row becomes `Active`, loses its placeholder flag, and a fresh empty
                // item is added, leaving a blank row available again.
                if (occ.IsEmptyNewItem)
                {
                    occ.Active = true;
                    occ.IsEmptyNewItem = false;
                    plCustomerCategory.AddEmptyNewItem();
                }
            }
        }
    }
}
