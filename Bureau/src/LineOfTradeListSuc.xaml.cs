/*
 * Line-of-trade list control for WPF, working inside the shared edit-list framework of
 * `EditListSucBase`. The constructor passes the `LineOfTrade` lock type and the presentation-layer
 * object to the base. The overrides expose this control's count label, surrounding grid and data
 * grid. `Initialize` defines a name column and an active checkbox column before the XAML is
 * loaded. `PLChange` promotes an edited placeholder row to a real, active row and requests a new
 * blank one.
 */
using Util;
using Util.Diagnostics;
using WPFUtil.DataGrid;
using BureauServer.Database;
using static BureauServer.Database.DatabaseDefinition;
using Bureau.UserControls;
using System.Windows;
using BureauServer.BusinessObjects;
using Bureau.BureauUtil;
using System.Windows.Controls;

namespace Bureau
{
    /// <summary>
    /// Interaction logic for LineOfTradeListSuc.xaml.
    /// </summary>
    public partial class LineOfTradeListSuc : EditListSucBase
    {
        #region Get plEditListBase
        /// <summary>
        /// Null whenever `PLEditListBase` is not a `PLLineOfTrade`, because of the `as` cast.
        /// </summary>
        public PLLineOfTrade plLineOfTrade { get { return this.PLEditListBase as PLLineOfTrade; } }
        #endregion Get plEditListBase

        #region overrides and virtuals
        protected override System.Windows.Controls.Label GetNoOfLabelXamlObject()
        {
            return noOfLinesOfTradeLabel;
        }

        protected override System.Windows.Controls.Grid GetSurroundingGridXamlObject()
        {
            return surroundingGrid;
        }

        protected override System.Windows.Controls.DataGrid GetDataGridXamlObject()
        {
            return lineOfTradeDataGrid;
        }
        #endregion overrides and virtuals

        #region Constructors and Init
        public LineOfTradeListSuc(PLLineOfTrade plLineOfTrade)
            : base(Alsavan.ManagedDBLock.LockType.LineOfTrade, plLineOfTrade)
        {
            // Any exception is shown through `Debug.ExceptionAlert` and rethrown to the caller.
            try
            {
                this.PLEditListBase = plLineOfTrade;
            }
            catch (System.Exception exc)
            {
                Debug.ExceptionAlert(exc);
                throw;
            }
        }

        protected override void Initialize()
        {
            // The `LinesOfTrade` table definition provides the maximum input length for the name
            // column, looked up by its field name.
            DbTableDefinition d = DatabaseDefinition.GetDbTableDefinition(DatabaseDefinition.TableId.LinesOfTrade);

            // The name column's width is a `DataGridLength` of 220 instead of `PixWidth`. The
            // `Active` column is a checkbox with no length limit.
            FldList = new System.Collections.Generic.List<ListFieldEntry>
               {
                  new ListFieldEntry { Hdr = "Bransch", Fld = "LineOfTradeName", Width = new System.Windows.Controls.DataGridLength(220), MaxLength = d.GetTextBoxMaxInputLength("LineOfTradeName"), LoadedEventHandler = DataGridTextBox_Loaded },
                  new ListFieldEntry { Hdr = "Aktiv", Fld = "Active", ColumnControl = ColumnControl.CheckBox , LoadedEventHandler = DataGridCheckBox_Loaded}
               };

            InitializeComponent();
        }
        #endregion

        private void LineOfTradeListSuc_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Base loading is skipped when the app is not running or while the help-id file is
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
            get { return lineOfTradeDataGrid; }
        }

        /// <summary>
        /// After the base handling, only the selected row is examined. A null or non-`LineOfTrade`
        /// selection does nothing.
        /// </summary>
        public override void PLChange(object sender, RoutedEventArgs e)
        {
            base.PLChange(sender, e);
            LineOfTrade occ = ListDataGrid.SelectedItem as LineOfTrade;

            if (occ != null)
            {
                // An edited placeholder row becomes active and is no longer marked as empty.
                // `AddEmptyNewItem` then supplies a new blank row for further input.
                if (occ.IsEmptyNewItem)
                {
                    occ.Active = true;
                    occ.IsEmptyNewItem = false;
                    plLineOfTrade.AddEmptyNewItem();
                }
            }
        }
    }
}
