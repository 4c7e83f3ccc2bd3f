/*
 * Line-of-trade editing view on top of `EditListMucBase`. The constructor builds a new
 * `PLLineOfTrade` with its `LineOfTradeListSuc` and passes them to the base together with a title.
 * The XAML getters give the base its buttons, filter combo box, headline and content areas. The
 * delete prompt quotes the selected `LineOfTradeName`. `CheckDuplicates` flags each new or
 * modified row whose name collides with a server record or another local row. It reports each
 * collision as a row-numbered error in `ErrorDescriptions`.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Bureau.UserControls;
using BureauServer.BusinessObjects;
using Util;
using Util.DataClasses;
using Util.DataTypeExtension;
using Util.Diagnostics;

namespace Bureau
{
    /// <summary>
    /// Interaction logic for LineOfTradeMuc.xaml
    /// </summary>
    public partial class LineOfTradeMuc : EditListMucBase
    {
        #region Surrounding properties
        private PLLineOfTrade plLineOfTrade { get { return (PLLineOfTrade)pLBase; } }

        private LineOfTradeListSuc listSuc { get { return (LineOfTradeListSuc)sucList; } }  
        
        /// <summary>
        /// Depends on `Selected` being non-null when the base requests the question.
        /// </summary>
        protected override string DeleteQuestion { get { return "Vill du ta bort '" + plLineOfTrade.Selected.LineOfTradeName + "' från branschregistret?"; } }

        protected override string ExportListTitle { get { return "Branscher"; } }
        #endregion

        #region xaml object getters for virtual functions defined in base class
        protected override System.Windows.Controls.ContentControl GetListSucXamlObject()
        {
            return listContentControl;
        }

        protected override System.Windows.Controls.Grid GetGridSucXamlObject()
        {
            return contentControlGrid;
        }

        protected override System.Windows.Controls.Button GetSaveButtonXamlObject()
        {
            return saveButton;
        }

        protected override System.Windows.Controls.ComboBox GetActiveComboBoxXamlObject()
        {
            return activeComboBox;
        }

        protected override System.Windows.Controls.Label GetHeadLineXamlObject()
        {
            return headline;
        }

        protected override System.Windows.Controls.Button GetQuitBtnXamlObject()
        {
            return quitBTN;
        }

        protected override System.Windows.Controls.Button GetCancelButtonXamlObject()
        {
            return cancelButton;
        }
        #endregion

        /// <summary>
        /// The view creates and owns its own presentation-layer object and list control, which the
        /// base exposes as `pLBase` and `sucList`.
        /// </summary>
        public LineOfTradeMuc()
        : base("Brancher", new LineOfTradeListSuc(new PLLineOfTrade()))
        {

        }

        protected override void Initialize()
        {
            InitializeComponent();
        }
        
        private void LineOfTradeMuc_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Does nothing when the app is not running; otherwise the base loading runs.
                if (!App.IsRunning) { return; }
                EditList_Loaded(sender, e);
            }
            catch (Exception ex)
            {
                Debug.ExceptionAlert(ex);
                throw;
            }
        }
 
        protected override void CheckDuplicates()
        {
            // Server records stay in the set only if no local row and no delete-list entry has the
            // same unique id. Deleted names can be reused, and edited records are compared only in
            // their local form.
            var serverBO = plLineOfTrade.ServerBLL.LinesOfTrade.GetBOList(true).Where(r => (plLineOfTrade.BusinessObjectList as ObservableCollectionOfLinesOfTrade).Where(bo => bo.GetUniqueId() == r.GetUniqueId()).FirstOrDefault() == null && (plLineOfTrade.DeleteList as ListOfLinesOfTrade).Where(dobj => dobj.GetUniqueId() == r.GetUniqueId()).FirstOrDefault() == null).ToList();

            // Adds all local rows, so the set holds untouched server records plus every local row.
            serverBO.AddRange(plLineOfTrade.BusinessObjectList as ObservableCollectionOfLinesOfTrade);

            int row = 0;
            // `row` is advanced before the placeholder is skipped, so row numbers in messages
            // count every item in the list.
            foreach (LineOfTrade bo in plLineOfTrade.BusinessObjectList)
            {
                ++row;

                if (!bo.IsEmptyNewItem)
                {
                    // Only new or modified rows are checked; unchanged rows take part only as
                    // possible matches.
                    if (bo.IsNew
                    || bo.IsBusinessObjectModified)
                    {
                        LineOfTrade existingBO = serverBO.Where(r =>
                        {
                            if (!r.IsEmptyNewItem)
                            {
                                // A match must be another record, or two distinct new instances,
                                // which catches new rows with equal unique ids. The row itself is
                                // never a match.
                                if (r.GetUniqueId() != bo.GetUniqueId() || (bo.IsNew && r.IsNew && bo != r))
                                {
                                    return r.LineOfTradeName.StrEq(bo.LineOfTradeName);
                                }
                            }

                            return false;
                        }).FirstOrDefault();

                        // Example: an existing name "Bygg" is typed into a new row 3. The
                        // untouched server record matches, and one error is added for row 3.
                        if (existingBO != null)
                        {
                            string message = string.Empty;
                            // An inactive match adds a note that inactive names also count. With
                            // the filter combo box at index 1, it also adds the hint about
                            // selecting 'Alla'.
                            if (!existingBO.Active)
                            {
                                message = "\n\nTänk på att namnet måste vara unikt i förhållande till de som markerats som inaktiva.";
                                if (activeComboBox.SelectedIndex == 1) { message += "\nDu kan se alla branscher, inklusive de som är inaktiva genom att välja urvalet 'Alla'."; }
                            }

                            ErrorDescriptions.Add(new ErrorDescription(row.ToString(), ErrorDescription.ErrorSeverity.Error, string.Format("Rad {0}: '{1}' förekommer flera gånger i branschregistret.{2}", row, bo.LineOfTradeName, message)));
                        }
                    }
                }
            }
        }
    }
}
