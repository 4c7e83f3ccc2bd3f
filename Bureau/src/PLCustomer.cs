/*
 * Presents customer records for a list-and-form screen on top of PLBase. It loads the customer
 * list from the server with the current filter and display columns, refreshes one row after an
 * edit, and links customers to their group parent by parent customer id so a grid can show parents
 * with their members. Saving runs through the base class hooks: PrepareSaveBeforeValidate fixes up
 * the selected customer and asks the user about missing assignments, Validate hands off to the
 * customer, and the insert, update and delete callbacks call the server and then raise a
 * data-affected event. The last loaded list is kept in a static field, shared by every PLCustomer,
 * for search combos.
 */
namespace Bureau
{
	using System;
	using System.Collections.Generic;

	using Util.CommonDialogSupport;
	using Util.DataTypes;
	using Util.Diagnostics;
	using Util.Object;

	using WPFUtil.Cursor;
	using WPFUtil.Message;

	using BureauServer;
	using BureauServer.BusinessObjects;
	using BureauServer.Selections;

	public class PLCustomer : PLBase
	{
		#region constructors ...

		public PLCustomer()
			: base()
		{
		}

		#endregion constructors ...

		#region Properties ...

		static ListOfCustomers prestandaTestCusts;

		// 20: minor effects on 1000 items
		int step = 20;

		/// <summary>
		/// Filter passed to the server by UpdateBusinessObjectListFromDB; changing it takes effect
		/// only on the next reload.
		/// </summary>
		public CustomerListSelection CustomerListSelection { get { return _customerListSelection; } set { _customerListSelection = value; } }
		CustomerListSelection _customerListSelection = new BureauServer.Selections.CustomerListSelection();

		bool forceCollaborationSynk;
		/// <summary>
		/// One-shot flag: a read that finds it set clears it and returns true. After
		/// PrepareSaveAfterValidate sets it, the first reader sees true and every later read sees
		/// false until it is set again.
		/// </summary>
		public bool ForceCollaborationSynk
		{
			get
			{
				if (forceCollaborationSynk)
				{
					forceCollaborationSynk = false;
					return true;
				}
				return forceCollaborationSynk;
			}
			set { forceCollaborationSynk = value; }
		}

		public override bool PrepareSaveAfterValidate(ListFormMucBase muc)
		{
			// Only bureaus that use online collaboration request a sync on save.
			if (App.CurrentSession.Bureau.UsesOnline)
				ForceCollaborationSynk = true;

			return base.PrepareSaveAfterValidate(muc);
		}



		internal ListOfCustomers CustomerList { get { return BusinessObjectList as ListOfCustomers; } }

		/// <summary>
		/// Typed view of the base list; the 'as' cast gives null when the base list is not a
		/// ListOfCustomers.
		/// </summary>
		ListOfCustomers BusinessObjectList { get { return base.BusinessObjectList as ListOfCustomers; } set { base.BusinessObjectList = value; } }

		/// <summary>
		/// Direct cast, so a non-Customer selection throws InvalidCastException here.
		/// </summary>
		public Customer Selected { get { return (Customer)this.SelectedBase; } set { this.SelectedBase = value; } }

		public bool IsHandleCollaborationsLinkEnabled
		{
			get { return App.CurrentSession.Bureau.UsesOnline; }
		}
		#endregion Properties ...

		#region Public methods ...

		/// <summary>
		/// The index is passed straight to the list with no range check.
		/// </summary>
		public Customer GetCustomerFromList(int ix)
		{
			return BusinessObjectList[ix];
		}

		public Customer FindCustomerInList(Guid customerId)
		{
			return (Customer)base.FindBusinessObjectInList(customerId);
		}

		#endregion Public methods ...

		#region Protected methods ...

		protected override BusinessObject CloneSelected()
		{
			return Selected.PrepareForUpdate();
		}

		protected override BusinessObject GetBusinessObjectFromDB(Guid UniqueId)
		{
			return ServerBLL.Customers.GetForFormSuc(UniqueId);
		}

		/// <summary>
		/// Re-reads the customer at the selected row from the server with the same display columns.
		/// It then rebuilds the customer's grouping fields against the rows already loaded and puts
		/// it back in place of the old entry, so the refreshed row keeps its place in the grouped
		/// view.
		/// </summary>
		protected override void UpdateBusinessObjectListEntry()
		{
			try
			{
				List<String> colNames, colDisp;
				this.GetListOfColumnsToDisplay(out colNames, out colDisp);

				ListOfCustomers custs = ServerBLL.Customers.GetBOList(colNames, colDisp, BusinessObjectList[EntityListSelectedIndex].CustomerId);
				// Takes the first result. An empty result throws here, and the catch reports and
				// rethrows it.
				Customer c = custs[0];

				if (c.GroupParentCustomerId.HasValue)
				{
					// A parent that is not among the loaded rows, for example because it was
					// filtered out, makes this customer the head of its own group instead.
					Customer parent = BusinessObjectList.Find(cp => cp.CustomerId.Equals(c.GroupParentCustomerId));
					if (parent != null)
					{
						c.GroupParent = parent;
						c.IsGroupMember = true;
					}
					else
					{
						c.GroupParent = c;
						c.IsGroupMember = false;
					}
					// A customer that has a parent id is not marked as a parent here, even if
					// other rows point to it.
					c.IsGroupParent = false;
				}
				else
				{
					c.GroupParent = c;
					c.IsGroupMember = false;

					// A top-level customer counts as a parent when any loaded row names it as its
					// group parent. Rows with no parent id compare unequal and don't count.
					c.IsGroupParent = BusinessObjectList.Exists(cChild => cChild.GroupParentCustomerId.Equals(c.CustomerId));
				}

				BusinessObjectList[EntityListSelectedIndex] = c;
			}
			catch (Exception ex)
			{
				// Alerts, then rethrows, so the caller still sees the failure.
				Debug.ExceptionAlert(ex);
				throw ex;
			}

		}

		// OBS: Obsolete, används ej
		void OldPrepareBusinessObjectListForGroupedSorting(IProgressContext progressContext)
		{
			try
			{
				int iCount = 0;
				double totalCount = (double)(2 * this.BusinessObjectList.Count); // Förbered ett two-step based progress update

				// Step 1 of 2: Skapa en lista för snabb id-uppslagntning
				progressContext.UpdateStatus("### Förbereder listan fÃ¶r gruppering ...");

				Dictionary<Guid, Customer> idCustomerList = new Dictionary<Guid, Customer>(BusinessObjectList.Count);

				foreach (Customer cs in BusinessObjectList)
				{
					idCustomerList.Add(cs.CustomerId, cs);

					progressContext.UpdateProgress((double)(iCount++) / totalCount);
				}


				// Step 2 of 2: Uppdatera attributen i Customer som hanterar gruppering
				
				foreach (Customer c in BusinessObjectList)
				{
					if (!c.GroupParentCustomerId.HasValue)
					{
						c.GroupParent = c;
						c.IsGroupMember = false;
					}
					else
					{
						Customer groupParent;
						if (idCustomerList.TryGetValue((Guid)c.GroupParentCustomerId, out groupParent))
						{
							// Anslut till förälder
							c.GroupParent = groupParent;
							c.IsGroupMember = true;

							// Gör den hittade förälder till GroupParent, så vi syns i Grid:en
							groupParent.IsGroupParent = true;
							groupParent.IsGroupParentExpanded = Customer.GroupParentExpanded.ExpandedFrozen;
						}
						else
						{
							// Saknas förälder
							c.GroupParent = c;
							c.IsGroupMember = false;
						}
					}

					progressContext.UpdateProgress((double)(iCount++) / totalCount);
				}
			}
			catch (Exception ex)
			{
				Debug.ExceptionAlert(ex);
				Trace.Write(ex.Message);
				WPFUtil.Message.Message.Error("Gruppering av poster misslyckades.");
			}

			progressContext.Finish();
		}

		/// <summary>
		/// Runs grouping without a progress context, so no status or progress is reported and
		/// Finish is not called.
		/// </summary>
		public void DoGroupBusinessObjectList()
		{
			PrepareBusinessObjectListForGroupedSorting(null);
		}

		/// <summary>
		/// Links every customer in the list to its group parent in two passes, reporting progress
		/// as a fraction of twice the list length. The first pass builds an id lookup. The second
		/// pass sets GroupParent and IsGroupMember and marks each parent it finds as a
		/// frozen-expanded group parent. An exception is logged and shown as an error message
		/// rather than thrown, and a supplied progress context is finished either way.
		/// </summary>
		void PrepareBusinessObjectListForGroupedSorting(IProgressContext progressContext)
		{
			bool DO_PROGRESS_REPORTING = true;

			// Progress is reported only when the running counter is a multiple of this rate. With
			// 20 and 500 customers, totalCount is 1000 and updates happen at counts 0, 20, …, 980:
			// 50 updates, the last at 0.98.
			int progressStepRate = this.step;

			try
			{
				int iCount = 0;

				// Doubled because each customer is visited once in each pass and the counter runs
				// on across both passes.
				double totalCount = (double)(2 * this.BusinessObjectList.Count); // Förbered ett two-step based progress update

				// Step 1 of 2: Skapa en lista för snabb id-uppslagntning
				if ((progressContext != null) && DO_PROGRESS_REPORTING)
				{
					progressContext.UpdateStatus("Förbereder listan för gruppering ...");
				}

				Customer tmpCustomer;
				Dictionary<Guid, Customer> idCustomerList = new Dictionary<Guid, Customer>(BusinessObjectList.Count);



				foreach (Customer cs in BusinessObjectList)
				{
					// A duplicate id shows an info message naming the customer number. The Add
					// below then throws for the same key, which ends grouping through the catch
					// with the error message.
					if (idCustomerList.TryGetValue(cs.CustomerId, out tmpCustomer))
					{
						Message.Info(string.Format("Kundnummer {0} förekommer mer än en gång i listan. Kontrollera kundens räkenskapsår.", cs.CustomerNo));
					}

					idCustomerList.Add(cs.CustomerId, cs);

					if ((progressContext != null) && DO_PROGRESS_REPORTING && ((iCount % progressStepRate) == 0))
					{
						progressContext.UpdateProgress((double)(iCount) / totalCount);
					}

					iCount++;
				}

				// Step 2 of 2: Uppdatera attributen i Customer som hanterar gruppering

				foreach (Customer c in BusinessObjectList)
				{
					// A customer without a parent id heads its own group.
					if (!c.GroupParentCustomerId.HasValue)
					{
						c.GroupParent = c;
						c.IsGroupMember = false;
					}
					else
					{
						Customer groupParent;
						// A parent id that matches no loaded customer makes the customer its own
						// group head rather than a member.
						if (idCustomerList.TryGetValue((Guid)c.GroupParentCustomerId, out groupParent))
						{
							// Anslut till förälder
							c.GroupParent = groupParent;
							c.IsGroupMember = true;

							// Gör den hittade förälder till GroupParent, så vi syns i Grid:en
							groupParent.IsGroupParent = true;
							groupParent.IsGroupParentExpanded = Customer.GroupParentExpanded.ExpandedFrozen;
						}
						else
						{
							// Saknas förälder
							c.GroupParent = c;
							c.IsGroupMember = false;
						}
					}

					if ((progressContext != null) && DO_PROGRESS_REPORTING && ((iCount % progressStepRate) == 0))
					{
						progressContext.UpdateProgress((double)(iCount) / totalCount);
					}

					iCount++;
				}
			}
			catch (Exception ex)
			{
				Debug.ExceptionAlert(ex);
				Trace.Write(ex.Message);
				WPFUtil.Message.Message.Error("Gruppering av poster misslyckades.");
			}

			// Finish is called only when a context was supplied, including after a failure.
			if (progressContext != null)
			{
				progressContext.Finish();
			}

		}


		/// <summary>
		/// Reloads the whole list under a wait cursor, timed by a performance trace. The grouping
		/// pass runs only when the current screen is a CustomerMuc and the user's group-customers
		/// setting is on. The new list then replaces the shared search combo list.
		/// </summary>
		protected override void UpdateBusinessObjectListFromDB()
		{
			int _tid = Trace.PerformanceTestStart("PLCustomer.UpdateBusinessObjectListFromDB() #### ");
			using (new WaitCursor())
			{
				List<string> colNames, colDisp;
				GetListOfColumnsToDisplay(out colNames, out colDisp);

				BusinessObjectList = ServerBLL.Customers.GetBOList(CustomerListSelection, colNames, colDisp);

				if (App.CurrentMuc is CustomerMuc && App.ProgramUserAppSettings.GetGroupCustomers(ProgramUserAppSettings.GroupCustomersLabel))
				{
					PrepareBusinessObjectListForGroupedSorting(null);
				}
				PLCustomer.prestandaTestCusts = BusinessObjectList;

				SaveSearchComboList();
			}

			Trace.PerformanceTestStop(_tid);
		}


		/// <summary>
		/// Before validation, this copies the mother org number typed or picked in the form onto
		/// the selected customer. It then asks how to handle missions without a responsible and
		/// programs without a user, and finally clears fields that don't apply. Cancel returns
		/// false and stops the save. The field clearing at the end also runs when muc is null.
		/// </summary>
		public override bool PrepareSaveBeforeValidate(ListFormMucBase muc)
		{

			if (muc != null)
			{
				CustomerFormSuc customerFormSuc = (muc as CustomerMuc).formContentControl.Content as CustomerFormSuc;
				// The mother org number step runs only when the form content is a CustomerFormSuc.
				if (customerFormSuc != null)
				{
					string motherOrgNoBeforeValidation = null;
					// A customer picked in the combo supplies its OrgNo; otherwise the combo's
					// text box text is used. With neither, the value stays null and nothing is
					// changed.
					if (customerFormSuc.MotherOrgNo.SelectedItem is Customer)
					{
						motherOrgNoBeforeValidation = (customerFormSuc.MotherOrgNo.SelectedItem as Customer).OrgNo;
					}
					else if (customerFormSuc.MotherOrgNo.GetComboDialogTextBox() != null)
					{
						motherOrgNoBeforeValidation = customerFormSuc.MotherOrgNo.GetComboDialogTextBox().Text;
					}

					// Only a changed value is written, and it is normalised through
					// OrgNo.GetOrgNoForSave first.
					if ((motherOrgNoBeforeValidation != null) && (!Selected.MotherOrgNo.Equals(motherOrgNoBeforeValidation)))
					{
						Selected.MotherOrgNo = OrgNo.GetOrgNoForSave(motherOrgNoBeforeValidation);
					}
				}

				if (Selected.MissionSelections.IsAnyResponsibleMissing)
				{
					// Yes (the default) calls SetMissingResponsible, No leaves the missions as
					// they are, and Cancel aborts the save.
					switch (Message.Query("Ansvarig saknas för ett eller flera uppdrag.\r\nSka inloggad användare användas som ansvarig för dessa uppdrag?", "Spara kund", System.Windows.MessageBoxButton.YesNoCancel, System.Windows.MessageBoxResult.Yes))
					{
						case System.Windows.MessageBoxResult.Cancel:
							return false;
						case System.Windows.MessageBoxResult.Yes:
							Selected.MissionSelections.SetMissingResponsible();
							break;
						case System.Windows.MessageBoxResult.No:
							break;
					}
				}
				if (Selected.ApplicationSelections.IsAnyProgramUserMissing)
				{
					// Same three-way choice for programs without a user: Yes calls
					// SetMissingProgramUser, No keeps them, Cancel aborts.
					switch (Message.Query("Medarbetare saknas för ett eller flera program.\r\nSka inloggad användare få tillgång till programmet?", "Spara kund", System.Windows.MessageBoxButton.YesNoCancel, System.Windows.MessageBoxResult.Yes))
					{
						case System.Windows.MessageBoxResult.Cancel:
							return false;
						case System.Windows.MessageBoxResult.Yes:
							Selected.ApplicationSelections.SetMissingProgramUser();
							break;
						case System.Windows.MessageBoxResult.No:
							break;
					}
				}

			}

			// The order matters. Switching SKD type off first means the next check also clears the
			// SKD program user, since only eSKDBureau keeps it.
			if (Selected.MissionSelections.VATAndEmploymentTaxes.HasMission == false)
				Selected.SkdType = Customer.SkdTypeEnum.NotUsed;
			if (Selected.SkdType != Customer.SkdTypeEnum.eSKDBureau)
				Selected.SkdProgramUserId = null;
			// An unmarried customer gets an empty spouse personal number, not null.
			if (Selected.CivilStatus == Customer.CivilStatusEnum.Unmarried)
				Selected.SpousePNo = String.Empty;
			return base.PrepareSaveBeforeValidate(muc);
		}

		public override bool Validate()
		{
			return Selected.Validate(App.BureauServerAPI);
		}

		/// <summary>
		/// IntegrateWithOtherApps is set only for the server insert and cleared afterwards, so the
		/// object in memory does not keep the flag. The data-affected event is raised whatever
		/// status comes back.
		/// </summary>
		protected override OpStatus InsertToDBCallBack(System.Windows.Controls.ContentControl sender, BusinessObject businessObject, out Guid newUniqueId)
		{
			((Customer)businessObject).IntegrateWithOtherApps = true;
			OpStatus opStatus = ServerBLL.Customers.Insert((Customer)businessObject, out newUniqueId);
			((Customer)businessObject).IntegrateWithOtherApps = false;
			RaiseDataAffectedEvent(sender, typeof(Customer), newUniqueId);
			return opStatus;
		}

		protected override OpStatus InsertSelectedToDBCallBack(System.Windows.Controls.ContentControl sender, out Guid newCustomerId)
		{
			return InsertToDBCallBack(sender, this.Selected, out newCustomerId);
		}

		/// <summary>
		/// Same pattern as the insert: the integration flag is set only for the server call, and
		/// the event is raised whatever the status.
		/// </summary>
		protected override OpStatus UpdateInDBCallBack(System.Windows.Controls.ContentControl sender, BusinessObject businessObject, int index)
		{
			((Customer)businessObject).IntegrateWithOtherApps = true;
			OpStatus opStatus = ServerBLL.Customers.Update((Customer)businessObject);
			((Customer)businessObject).IntegrateWithOtherApps = false;
			RaiseDataAffectedEvent(sender, typeof(Customer), ((Customer)businessObject).CustomerId);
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
			var opStatus = ServerBLL.Customers.Delete(UniqueId);
			RaiseDataAffectedEvent(sender, typeof(Customer), UniqueId);
			return opStatus;
		}


		/// <summary>
		/// Saves only a new respite type. It copies every property of the original onto a fresh
		/// Customer by reflection, sets MissionSelections to null, prepares the copy for update,
		/// and sends it to the server. The original gets the new value, and the event is raised,
		/// only on an OK status. On failure the status text is shown and the original is unchanged.
		/// </summary>
		public static void SaveChangedRespiteType(ref Customer customerOri, Customer.RespiteTypeEnum respiteType)
		{
			// create new customer, copy and save ...
			Customer customerChanged = new Customer();
			ObjectHelper.AssignViaReflection(customerChanged, customerOri);
			customerChanged.MissionSelections = null;
			customerChanged.PrepareForUpdate();
			customerChanged.RespiteType = respiteType;

			OpStatus opStat = App.BureauServerAPI.Customers.Update(customerChanged);
			if (!opStat.IsOK)
			{
				Message.Error(opStat.ToString());
				return;
			}
			customerOri.RespiteType = customerChanged.RespiteType;
			// The method is static, so a new PLBase instance raises the event, with the current
			// muc as sender.
			new PLBase().RaiseDataAffectedEvent(App.CurrentMuc, typeof(Customer), customerOri.CustomerId);
		}


		/// <summary>
		/// Same copy-and-update pattern as SaveChangedRespiteType, but for the VAT period. This one
		/// sets IntegrateWithOtherApps on the copy and raises no data-affected event.
		/// </summary>
		public static void SaveChangedVATYear(ref BureauServer.BusinessObjects.Customer customerOri, Customer.VATPeriodEnum vatPeriod, Guid guid)
		{
			// create new customer, copy and save ...
			Customer customerChanged = new Customer();
			ObjectHelper.AssignViaReflection(customerChanged, customerOri);
			customerChanged.MissionSelections = null;
			customerChanged.PrepareForUpdate();
			customerChanged.VATPeriod = vatPeriod;
			customerChanged.IntegrateWithOtherApps = true;

			OpStatus opStat = App.BureauServerAPI.Customers.Update(customerChanged);
			if (!opStat.IsOK)
			{
				Message.Error(opStat.ToString());
				return;
			}
			customerOri.VATPeriod = customerChanged.VATPeriod;
		}

		#endregion Protected methods ...


		#region Combolist for search

		/// <summary>
		/// A null list leaves the previously saved combo list in place.
		/// </summary>
		protected void SaveSearchComboList()
		{
			if (BusinessObjectList != null)
			{
				SearchComboList = BusinessObjectList;
			}
		}

		/// <summary>
		/// Static, so every PLCustomer instance reads and overwrites the same list.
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

	}
}
