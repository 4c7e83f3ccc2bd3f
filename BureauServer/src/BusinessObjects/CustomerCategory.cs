/*
 * Holds one customer category of a bureau: its key, bureau id, name, description and active flag.
 * Each property setter raises OnPropertyChanged under its own property name. SetDefaultValues,
 * IsEmpty and Validate override the base BusinessObject behaviour. GetUniqueId and SetUniqueId
 * expose CustomerCategoryId as the object's key, and Clone builds a copy through ObjectHelper's
 * reflection assignment.
 */
using System;
using System.Collections.Generic;

using Util.DataTypeExtension;
using Util.Object;

namespace BureauServer.BusinessObjects
{
    public class CustomerCategory : BusinessObject, ICloneable
    {
        /// <summary>
        /// Plain flag kept apart from IsEmpty; setting it raises no property change.
        /// </summary>
        private Boolean _isEmptyNewItem = false;
        private Guid _bureauId;
        private Guid _customerCategoryId;  // Primary key
        private String _category;
        private String _description;
        private Boolean _active;

        public List<Customer> Customers;


        /// <summary>
        /// Sets Active before handing over to the base defaults, so a new category starts active.
        /// </summary>
        public override void SetDefaultValues()
        {
            Active = true;

            base.SetDefaultValues();
        }

        public override bool IsEmpty
        {
            get
            {
                // A category counts as empty only when both Category and Description are empty by
                // the IsEmpty extension, so a description alone makes it non-empty.
                return (Category.IsEmpty() && Description.IsEmpty());
            }
        }

        /// <summary>
        /// Clears earlier validation results first, so errors from a previous run do not carry
        /// over. When Category is empty by IsEmptyTrimEnd, it adds an error keyed to the Category
        /// property. The result is read from HasWarning.
        /// </summary>
        public override Boolean Validate(ServerBLL serverBLL)
        {
            ResetValidation();

            if (Category.IsEmptyTrimEnd())
            {
                AddErrorDescription("Category", "Kategori måste anges.");
            }

            return (HasWarning == false);
        }

        public override Guid GetUniqueId()
        {
            return CustomerCategoryId;
        }

        public override void SetUniqueId(Guid id)
        {
            CustomerCategoryId = id;
        }

        public Boolean IsEmptyNewItem
        {
            get { return _isEmptyNewItem; }
            set { _isEmptyNewItem = value; }
        }

        public object Clone()
        {
            CustomerCategory customerCategory = new CustomerCategory();

            ObjectHelper.AssignViaReflection(customerCategory, this);

            return customerCategory;
        }

        public Guid BureauId
        {
            get { return _bureauId; }
            set { _bureauId = value; OnPropertyChanged("BureauId"); }
        }

        public Guid CustomerCategoryId
        {
            get { return _customerCategoryId; }
            set { _customerCategoryId = value; OnPropertyChanged("CustomerCategoryId"); }
        }

        public String Category
        {
            get { return _category; }
            set { _category = value; OnPropertyChanged("Category"); }
        }

        public String Description
        {
            get { return _description; }
            set { _description = value; OnPropertyChanged("Description"); }
        }

        public Boolean Active
        {
            get { return _active; }
            set { _active = value; OnPropertyChanged("Active"); }
        }
    }
}
