/*
 * Builds the tree of selectable checklist columns: a fixed first node of company-information
 * columns, then one node per mission returned by
 * ServerBLL.ServerObject.Missions.GetListWithActivities, each holding one column per activity. The
 * nested Mission and Column classes are view models implementing INotifyPropertyChanged. A Column
 * reads its Color, IsExpanded and IsEnabled from its parent Mission, so
 * Mission.SetEnableIfCompatible and the Refresh methods re-raise notifications that make bound
 * views read them again. The colour objects are static fields on Mission that are assigned from
 * outside and returned unchanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace BureauServer.BusinessObjects
{

    //-----------------------------------------------------------------------------------
    public class MissionColumnTreeData
    {
        //-----------------------------------------------------------------------------------

        public static List<Mission> MissionColumnTree() {

            // The company-info node is added first, so index 0 of the result is that node; its
            // columns come from fixed column types, with display names from
            // CheckListColumn.ColumnName.
            List<Mission> missionCols = new List<Mission>();
            Mission mission;
            List<Column> colItems = new List<Column>();
            Column colItem;


            //First We have node company Info;
            mission = new Mission("Företagsuppgifter");
            colItems = new List<Column>();  
            colItem = new Column(mission, CheckListColumn.ColumnName(CheckListColumn.ColumnTypeEnum.CustomerNo), CheckListColumn.ColumnTypeEnum.CustomerNo);
            colItems.Add(colItem);
            colItem = new Column(mission, CheckListColumn.ColumnName(CheckListColumn.ColumnTypeEnum.OrgNo), CheckListColumn.ColumnTypeEnum.OrgNo);
            colItems.Add(colItem);
            colItem = new Column(mission, CheckListColumn.ColumnName(CheckListColumn.ColumnTypeEnum.CustomerName), CheckListColumn.ColumnTypeEnum.CustomerName);
            colItems.Add(colItem);
            colItem = new Column(mission, CheckListColumn.ColumnName(CheckListColumn.ColumnTypeEnum.Signature), CheckListColumn.ColumnTypeEnum.Signature);
            colItems.Add(colItem);
            colItem = new Column(mission, CheckListColumn.ColumnName(CheckListColumn.ColumnTypeEnum.FiscalYear), CheckListColumn.ColumnTypeEnum.FiscalYear);
            colItems.Add(colItem);
            colItem = new Column(mission, CheckListColumn.ColumnName(CheckListColumn.ColumnTypeEnum.FiscalYearEndDate), CheckListColumn.ColumnTypeEnum.FiscalYearEndDate);
            colItems.Add(colItem);
            colItem = new Column(mission, CheckListColumn.ColumnName(CheckListColumn.ColumnTypeEnum.IncomeTaxesSubmitPeriod), CheckListColumn.ColumnTypeEnum.IncomeTaxesSubmitPeriod);
            colItems.Add(colItem);
            colItem = new Column(mission, CheckListColumn.ColumnName(CheckListColumn.ColumnTypeEnum.SkdType), CheckListColumn.ColumnTypeEnum.SkdType);
            colItems.Add(colItem);
            // Momsperiod måste ju vara innan de som gäller handläggning
            colItem = new Column(mission, CheckListColumn.ColumnName(CheckListColumn.ColumnTypeEnum.VATPeriod), CheckListColumn.ColumnTypeEnum.VATPeriod);
            colItems.Add(colItem);
            colItem = new Column(mission, CheckListColumn.ColumnName(CheckListColumn.ColumnTypeEnum.PeriodicSummaryType), CheckListColumn.ColumnTypeEnum.PeriodicSummaryType);
            colItems.Add(colItem);
            colItem = new Column(mission, CheckListColumn.ColumnName(CheckListColumn.ColumnTypeEnum.PeriodicSummaryPeriod), CheckListColumn.ColumnTypeEnum.PeriodicSummaryPeriod);
            colItems.Add(colItem);

            // Columns is replaced with this list; the Columns getter only creates a list when none
            // is set.
            mission.Columns = colItems;
            missionCols.Add(mission);

            // Mission here means the business object in the enclosing namespace, written out in
            // full because the nested Mission class shadows that name; nodes keep the order in
            // which GetListWithActivities returns missions.
            foreach (BureauServer.BusinessObjects.Mission CoreMission in ServerBLL.ServerObject.Missions.GetListWithActivities()) {

                // The core record's code is cast to MissionEnum, the value that
                // SetEnableIfCompatible later compares.
                mission = new Mission(CoreMission.Name, (MissionEnum)CoreMission.MissionCode, CoreMission.MissionId);
                colItems = new List<Column>();
                foreach (Activity Act in CoreMission.Activities) {
                    // Activity columns carry the activity id, the user-defined flag and the
                    // activity type; a mission with no activities still gets a node, with an empty
                    // column list.
                    colItem = new Column(mission, Act.Name, Act.ShortName ,CheckListColumn.ColumnTypeEnum.Activity, Act.ActivityId, Act.UserDefined, Act.ActivityType);
                    colItems.Add(colItem);
                }
                mission.Columns = colItems;
                missionCols.Add(mission);
            }

            return missionCols;

        }

        /// <summary>
        /// One checkable column in the tree. Besides its own flags, what it shows comes from the
        /// parent Mission, which must be set before Color, IsExpanded, IsEnabled or DisplayName is
        /// read.
        /// </summary>
        public class Column : INotifyPropertyChanged
        {
            #region Eventhandling för NotifyPropertyChanged
            public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

            /// <summary>
            /// Raises PropertyChanged only when a handler is attached; with none, the call does
            /// nothing.
            /// </summary>
            void OnPropertyChanged(String propertyName)
            {
                if (PropertyChanged != null)
                    PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
            #endregion

            private bool _isChecked;

            /// <summary>
            /// Mission.IsAnyActivityChecked reads this flag across all columns of a node.
            /// </summary>
            public bool IsChecked {
                get { return _isChecked; }
                set {
                    _isChecked = value;
                    OnPropertyChanged("IsChecked");
                }
            }


            private string _name;

            /// <summary>
            /// The setter raises no event, so a renamed column shows its new text only after
            /// Refresh raises DisplayName.
            /// </summary>
            public string Name {
                get { return _name; }
                set { _name = value; }
            }

            public string ShortName { get; set; }

            public Activity.ActivityTypeEnum ActivityType {get; set;}
            
           
            public Guid? ActivityId { get; set; }
            public Mission Mission { get; set; }
            public bool IsUserDefined { get; set; }
            public CheckListColumn.ColumnTypeEnum ColumnType { get; set; }

            //Needed to write ut (...) and * as prefix and suffix to columns
            public string DisplayName {
                get
                {
                    // The star is added before the parentheses wrap the name, so a user-defined
                    // column named Audit in a disabled mission shows as (Audit*).
                    string displayName = this.Name;
                    if (IsUserDefined) displayName += "*";
                    if (!IsEnabled) displayName = "(" + displayName + ")";
                    return displayName;
                }
            }

            private bool _isSelected;

            public bool IsSelected {
                get { return _isSelected; }
                set {
                    System.Console.WriteLine("Column.isSelected ändras till" + value.ToString());
                    _isSelected = value;
                    OnPropertyChanged("IsSelected");
                }
            }

            /// <summary>
            /// Picked from the parent mission's IsPeriodDisabled and the static colours on Mission.
            /// The setter discards values, so only the getter matters.
            /// </summary>
            public object Color {
                get { if (this.Mission.IsPeriodDisabled) { return Mission.NotSelectableColor; } else { return Mission.SelectableColor; } }
                set { }
            }

            /// <summary>
            /// IsExpanded and IsEnabled mirror the parent mission, and their setters discard
            /// values, so changes must be made on the Mission and announced through Refresh.
            /// </summary>
            public bool IsExpanded {
                get { return this.Mission.IsExpanded; }
                set {}
            }

            public bool IsEnabled {
                get { return this.Mission.IsEnabled; }
                set {}
            }

            #region ---Some constructors --------------------------------------------------
            //-----------------------------------------------------------------------------------
            public Column()
            {
                // This constructor leaves Mission null, so Mission must be assigned before any
                // mission-derived property is read.
                IsChecked = false;
            }

            //-----------------------------------------------------------------------------------
            public Column(Mission mission, string name, string shortName ,CheckListColumn.ColumnTypeEnum columnType, Guid ActvityId, bool userDefined, Activity.ActivityTypeEnum activityType)
            {
                // Activity column: the caller supplies IsUserDefined so that DisplayName can add
                // its star.
                Name = name;
                ShortName = shortName;
                ActivityId = ActvityId;
                IsChecked = false;
                this.Mission = mission;
                ColumnType = columnType;
                IsUserDefined = userDefined;
                this.ActivityType = activityType;
            }

            //-----------------------------------------------------------------------------------
            public Column(Mission mission, string name, CheckListColumn.ColumnTypeEnum columnType)
            {
                // Fixed company-info column: the short name repeats the name, there is no activity
                // id, ActivityType is None and IsUserDefined stays false.
                Name = name;
                ShortName = name;
                ActivityId = null;
                IsChecked = false;
                this.Mission = mission;
                ColumnType = columnType;
                ActivityType = Activity.ActivityTypeEnum.None;
            }

            /// <summary>
            /// Announces only values derived from the parent mission; call it after the mission's
            /// enabled or period-disabled state changes. IsExpanded is not among them.
            /// </summary>
            public void Refresh() {
                this.OnPropertyChanged("IsEnabled");
                this.OnPropertyChanged("DisplayName");
                this.OnPropertyChanged("Color");
            }

            #endregion

        }

        /// <summary>
        /// Tree node for one mission; it holds the columns shown under it, and DisplayMissionName
        /// returns the same text as Name.
        /// </summary>
        public class Mission : INotifyPropertyChanged
        {
            /// <summary>
            /// Shared by every Mission and Column and returned unchanged by the Color getters.
            /// While unassigned, they are null, so Color yields null.
            /// </summary>
            public static object SelectableColor;
            public static object NotSelectableColor;
            public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

            void OnPropertyChanged(String propertyName)
            {
                if (PropertyChanged != null)
                    PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }

            private string _name;
            /// <summary>
            /// The setter raises no event; Refresh announces DisplayMissionName, which reads the
            /// same field.
            /// </summary>
            public string Name {
                get { return _name; }
                set { _name = value; }
            }

            public string DisplayMissionName {
                get { return _name; }
            }

            public MissionEnum Code {
                get;
                set;
            }

            public Guid MissionId {
                get;
                set;
            }

            public bool IsAnyActivityChecked {
                get {
                    // The method returns true as soon as one column is checked. For a node with no
                    // columns the loop never runs and the result is false.
                    foreach (Column item in this.Columns)
                        if (item.IsChecked) return true;

                    return false;
                }
            }


            private bool _isPeriodDisabled;
            public bool IsPeriodDisabled {
                get { return _isPeriodDisabled; }
                set {
                    _isPeriodDisabled = value;
                    this.OnPropertyChanged("IsPeriodDisabled");
                }
            }

            public object Color {
                // Same choice as Column.Color, but read from this node's field.
                get { if (this._isPeriodDisabled) { return NotSelectableColor; } else { return SelectableColor; } }
                set { }
            }

            /// <summary>
            /// Starts true, so every node is enabled until it is set otherwise.
            /// </summary>
            bool _isEnabled = true;
            public bool IsEnabled {
                get { return _isEnabled; }
                set {
                    _isEnabled = value;
                    this.OnPropertyChanged("IsEnabled");
                }
            }

            private bool _isExpanded;
            public bool IsExpanded {
                get { return _isExpanded; }
                set {
                    _isExpanded = value;
                    this.OnPropertyChanged("IsExpanded");
                }
            }

            private bool _isSelected;

            public bool IsSelected {
                get { return _isSelected; }
                set {
                    _isSelected = value;
                    this.OnPropertyChanged("IsSelected");
                }
            }



            /// <summary>
            /// Marks this node selectable or not by comparing its own code with the given one. The
            /// given code is tested against the groups in order, and the first group it belongs to
            /// decides: this node stays selectable only if its own code is in that same group.
            /// Example: if the given code is in the accounting-or-salaries group, a node whose code
            /// is also in that group gets false and every other node gets true. A NotUsed code on
            /// either side makes the node selectable.
            /// </summary>
            public void SetEnableIfCompatible(MissionEnum missionCode) {
                // Starts as disabled, so a given code that is in none of the groups below leaves
                // this node not selectable.
                _isPeriodDisabled = true;

                // All missions are possible for Arsbokslut = NotUsed
                if ((this.Code == MissionEnum.NotUsed) || (missionCode == MissionEnum.NotUsed)) {
                    _isPeriodDisabled = false;
                    //If verksamhet
                } else if (BureauServer.BusinessObjects.Mission.IsAccountingOrSalaries(missionCode)) {
                    _isPeriodDisabled = !BureauServer.BusinessObjects.Mission.IsAccountingOrSalaries(this.Code);
                    //if Moms och pa ska aktivera red för alla uppdrag av typen Moms och PA
                } else if (BureauServer.BusinessObjects.Mission.IsVATAndEmploymentTaxes(missionCode)) {
                    _isPeriodDisabled = !BureauServer.BusinessObjects.Mission.IsVATAndEmploymentTaxes(this.Code);
                    //Om Årsredovisning aktivera red för alla uppdrag av typen År1
                } else if (BureauServer.BusinessObjects.Mission.IsYearPeriod1(missionCode)) {
                    _isPeriodDisabled = !BureauServer.BusinessObjects.Mission.IsYearPeriod1(this.Code);
                    //Om Skatteredovsining aktivera red för alla uppdrag av typen År2
                } else if (BureauServer.BusinessObjects.Mission.IsYearPeriod2(missionCode)) {
                    _isPeriodDisabled = !BureauServer.BusinessObjects.Mission.IsYearPeriod2(this.Code);
                } else if (BureauServer.BusinessObjects.Mission.IsReko(missionCode)) {
                    _isPeriodDisabled = !BureauServer.BusinessObjects.Mission.IsReko(this.Code);
                }

                // The field is written directly, so no IsPeriodDisabled event is raised here.
                // Refreshing each column makes its Color, IsEnabled and DisplayName read the new
                // state.
                foreach (Column item in this.Columns) item.Refresh();
            }

            public bool IsCompanyInfo {
                // True for any node whose code is NotUsed, including the company-info node built
                // by the one-argument constructor.
                get { return (this.Code == MissionEnum.NotUsed); }
            }

            /// <summary>
            /// Raises change events for values that bound views read from this node; IsExpanded and
            /// IsPeriodDisabled are not among them.
            /// </summary>
            public void Refresh()
            {
                this.OnPropertyChanged("IsEnabled");
                this.OnPropertyChanged("DisplayMissionName");
                this.OnPropertyChanged("Color");
                this.OnPropertyChanged("IsSelected");
            }

            #region ---Some constructors --------------------------------------------------

            public Mission() { Code = MissionEnum.NotUsed; }

            //-----------------------------------------------------------------------------------

            public Mission(string missionName, MissionEnum missionCode, Guid missionId)
            {
                Name = missionName;
                Code = missionCode;
                MissionId = missionId;

            }

            //-----------------------------------------------------------------------------------
            //First spetial constructor
            public Mission(string missionName)
            {
                // Used for the company-info node; MissionId keeps its default, Guid.Empty.
                Name = missionName;
                Code = MissionEnum.NotUsed;
            }

            private List<Column> _columns;
            public List<Column> Columns {
                // The getter never returns null: a missing or null-assigned list is replaced by a
                // new empty one on first read.
                get {
                    if (_columns == null)
                        _columns = new List<Column>();
                    return _columns;
                }
                set { _columns = value; }
            }

            #endregion
        }
    }

}
