/*
 * Customer-category editing view built on `EditListMucBase`. The constructor creates a new
 * presentation-layer object and a `CustomerCategoryListSuc` around it, and hands both to the base
 * under the title "Kundkategorier". The getters expose the XAML buttons, combo box, headline and
 * content areas to the base. The delete prompt and the export title are supplied as properties.
 * `CheckDuplicates` checks that the `Category` of each new or changed row is unique. It compares
 * against the server records merged with the local edits, and adds one error per offending row to
 * `ErrorDescriptions`.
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
using Bureau.BureauUtil;
using Util.Diagnostics;

namespace Bureau
{
    /// <summary>
    /// Interaction logic for CustomerCategoryMuc.xaml
    /// </summary>
    public partial class CustomerCategoryMuc : EditListMucBase
    {   
        #region Surrounding properties
        private PLCustomerCategory plCustomerCategory { get { return (PLCustomerCategory)pLBase; } }

        private CustomerCategoryListSuc listSuc { get { return (CustomerCategoryListSuc)sucList; } }  

        /// <summary>
        /// Reads `Selected.Category`, so it relies on an item being selected whenever the base asks
        /// for the question.
        /// </summary>
        protected override string DeleteQuestion { get { return "Vill du ta bort '" + plCustomerCategory.Selected.Category + "' från kundkategoriregistret?"; } }

        protected override string ExportListTitle { get { return "Kundkategorier"; } }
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
        /// Each view gets its own presentation-layer object and list control; they are reached
        /// later through `pLBase` and `sucList`.
        /// </summary>
        public CustomerCategoryMuc()
        : base("Kundkategorier", new CustomerCategoryListSuc(new PLCustomerCategory()))
        {

        }

        protected override void Initialize()
        {
            InitializeComponent();
        }

        private void CustomerCategoryMuc_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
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
            // Server records (the `true` argument is passed to `GetBOList`) are kept only if no
            // local row and no entry in the delete list has the same unique id. A deleted
            // category's name is therefore free for reuse, and an edited record is represented
            // only by its local version.
            var serverBO = plCustomerCategory.ServerBLL.CustomerCategories.GetBOList(true).Where(r => (plCustomerCategory.BusinessObjectList as ObservableCollectionOfCustomerCategories).Where(bo => bo.GetUniqueId() == r.GetUniqueId()).FirstOrDefault() == null && (plCustomerCategory.DeleteList as ListOfCustomerCategories).Where(dobj => dobj.GetUniqueId() == r.GetUniqueId()).FirstOrDefault() == null).ToList();

            // Appends every local row, so the comparison set is untouched server records plus the
            // current local state.
            serverBO.AddRange(plCustomerCategory.BusinessObjectList as ObservableCollectionOfCustomerCategories);

            int row = 0;
            // `row` counts every item, including the skipped empty placeholder, so that messages
            // use the item's position in the list.
            foreach (CustomerCategory bo in plCustomerCategory.BusinessObjectList)
            {
                ++row;

                if (!bo.IsEmptyNewItem)
                {
                    // Unchanged rows are not checked themselves, but they can still be the match
                    // that another row collides with.
                    if (bo.IsNew
                    || bo.IsBusinessObjectModified)
                    {
                        CustomerCategory existingBO = serverBO.Where(r =>
                        {
                            if (!r.IsEmptyNewItem)
                            {
                                // A candidate counts if it is a different record, or if both
                                // objects are new but distinct instances. The second case still
                                // catches two new rows whose unique ids compare equal. The object
                                // never matches itself.
                                if (r.GetUniqueId() != bo.GetUniqueId() || (bo.IsNew && r.IsNew && bo != r))
                                {
                                    // Names are compared with `StrEq`.
                                    return r.Category.StrEq(bo.Category);
                                }
                            }

                            return false;
                        }).FirstOrDefault();

                        // Only the first match is used, so each row gets at most one error.
                        // Example: new rows 2 and 5 are both "VIP". Row 2 finds row 5 and row 5
                        // finds row 2, giving two errors.
                        if (existingBO != null)
                        {
                            string message = string.Empty;
                            // When the colliding record is inactive, the message adds that names
                            // must be unique against inactive records too. If the filter combo box
                            // is at index 1, it also adds the hint to choose 'Alla'.
                            if (!existingBO.Active)
                            {
                                message = "\n\nTänk på att namnet måste vara unikt i förhållande till de som markerats som inaktiva.";
                                if (activeComboBox.SelectedIndex == 1) { message += "\nDu kan se alla kundkategorier, inklusive de som är inaktiva genom att välja urvalet 'Alla'."; }
                            }

                            // The row number, as a string, is the first argument to
                            // `ErrorDescription`, and the severity is `Error`.
                            ErrorDescriptions.Add(new ErrorDescription(row.ToString(), ErrorDescription.ErrorSeverity.Error, string.Format("Rad {0}: '{1}' förekommer flera gånger i kundkategoriregistret.{2}", row, bo.Category, message)));
                        }
                    }
                }
            }
        }
    }
}
