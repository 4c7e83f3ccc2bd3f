/*
 * Presents person records for a list-and-form screen on top of PLBase, in the same way PLCustomer
 * does for customers but without grouping or save-time prompts. The list is loaded from the server
 * using PersonListSelection and the displayed column captions. A single edited row is refreshed
 * through a server helper. Insert, update and delete go straight to the server and then raise a
 * data-affected event for Person. The last loaded list is kept in a static field shared across
 * instances and handed out for search combos.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

using Util.CommonDialogSupport;
using Util.Object;

using WPFUtil.Cursor;

using BureauServer;
using BureauServer.BusinessObjects;
using BureauServer.Selections;

namespace Bureau
{
	public class PLPerson : PLBase
	{
		#region constructors ...

		public PLPerson()
			: base()
		{
			this.PropertyChanged += new PropertyChangedEventHandler(HandlePropertyChanged);
		}

		#endregion constructors ...

		#region Properties ...

		public PersonListSelection PersonListSelection { get { return personListSelection; } set { personListSelection = value; } }
		PersonListSelection personListSelection = new BureauServer.Selections.PersonListSelection();




		internal ListOfPersons PersonList { get { return BusinessObjectList as ListOfPersons; } }

		/// <summary>
		/// Typed view of the base list; the 'as' cast gives null when the base list is not a
		/// ListOfPersons.
		/// </summary>
		ListOfPersons BusinessObjectList { get { return base.BusinessObjectList as ListOfPersons; } set { base.BusinessObjectList = value; } }

		/// <summary>
		/// Direct cast, so a non-Person selection throws InvalidCastException.
		/// </summary>
		public Person Selected { get { return (Person)this.SelectedBase; } set { this.SelectedBase = value; } }


		#endregion Properties ...

		#region Public methods ...

		public Person GetPersonFromList(int ix)
		{
			return BusinessObjectList[ix];
		}

		#endregion Public methods ...

		#region Protected methods ...

		protected override BusinessObject CloneSelected()
		{
			return Selected.PrepareForUpdate();
		}

		protected override BusinessObject GetBusinessObjectFromDB(Guid UniqueId)
		{
			return ServerBLL.Persons.Get(UniqueId);
		}

		protected override void UpdateBusinessObjectListEntry()
		{
			List<String> colNames, colDisp;
			this.GetListOfColumnsToDisplay(out colNames, out colDisp);
			// The server helper refreshes the entry in place, given the list, the selected index
			// and the display captions.
			ServerBLL.Persons.UpdateBusinessObjectListEntry(BusinessObjectList, EntityListSelectedIndex, colDisp);
		}


		protected override void UpdateBusinessObjectListFromDB()
		{
			using (new WaitCursor())
			{
				List<string> colNames, colDisp;
				GetListOfColumnsToDisplay(out colNames, out colDisp);

				// Only the display captions go with the filter, and no grouping pass follows.
				BusinessObjectList = ServerBLL.Persons.GetBOList(PersonListSelection, colDisp);

				SaveSearchComboList();
			}
		}


		public override bool PrepareSaveBeforeValidate(ListFormMucBase muc)
		{
			return base.PrepareSaveBeforeValidate(muc);
		}

		public override bool Validate()
		{
			return Selected.Validate(App.BureauServerAPI);
		}

		protected override OpStatus InsertToDBCallBack(System.Windows.Controls.ContentControl sender, BusinessObject businessObject, out Guid newUniqueId)
		{
			// The event is raised after the insert whether or not the status is OK.
			OpStatus opStatus = ServerBLL.Persons.Insert((Person)businessObject, out newUniqueId);
			RaiseDataAffectedEvent(sender, typeof(Person), newUniqueId);
			return opStatus;
		}

		protected override OpStatus InsertSelectedToDBCallBack(System.Windows.Controls.ContentControl sender, out Guid newUniqueId)
		{
			return InsertToDBCallBack(sender, this.Selected, out newUniqueId);
		}

		protected override OpStatus UpdateInDBCallBack(System.Windows.Controls.ContentControl sender, BusinessObject businessObject, int index)
		{
			// The event uses the person's own id and is raised whatever status the update returns.
			OpStatus opStatus = ServerBLL.Persons.Update((Person)businessObject);
			RaiseDataAffectedEvent(sender, typeof(Person), ((Person)businessObject).PersonId);
			return opStatus;
		}

		protected override OpStatus UpdateSelectedInDBCallBack(System.Windows.Controls.ContentControl sender)
		{
			return UpdateInDBCallBack(sender, this.Selected, EntityListSelectedIndex);
		}

		// Keep this method public since other subsystems need it also ...
		public override OpStatus DeleteBusinessObjectFromDBCallBack(System.Windows.Controls.ContentControl sender, Guid UniqueId)
		{
			// The data-affected event fires even when the delete status is not OK.
			var opStatus = ServerBLL.Persons.Delete(UniqueId);
			RaiseDataAffectedEvent(sender, typeof(Person), UniqueId);

			return opStatus;
		}


		#endregion Protected methods ...


		#region Combolist for search

		protected void SaveSearchComboList()
		{
			// A null list leaves the previously saved combo list in place.
			if (this.BusinessObjectList != null)
			{
				SearchComboList = this.BusinessObjectList;
			}
		}

		/// <summary>
		/// Static, so every PLPerson instance shares and overwrites one list.
		/// </summary>
		static IListOfSomeBusinessObjects SearchComboList;
	
		/// <summary>
		/// Returns the list from the most recent load by any instance, or null before any load.
		/// </summary>
		public IListOfSomeBusinessObjects GetViewForSearchCombo()
		{
			return SearchComboList;
		}

		#endregion


		void HandlePropertyChanged(object sender, PropertyChangedEventArgs e)
		{
		}
	}
}
