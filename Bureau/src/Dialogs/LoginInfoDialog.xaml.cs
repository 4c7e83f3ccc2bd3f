namespace Bureau.Dialogs
{
  using Bureau.BureauUtil;
  using BureauServer;
  using BureauServer.BusinessObjects;
  using BureauServer.Helpers;
  using System;
  using System.Collections.Generic;
  using System.Collections.ObjectModel;
  using System.Data.SqlClient;
  using Stopwatch = System.Diagnostics.Stopwatch;
  using System.Linq;
  using System.Windows;

  using SystemCol = System.Windows.Controls;

  using Util;
  using Util.DataTypeExtension;
  using Util.Diagnostics;

  using WPFUtil;
  using WPFUtil.CommonDialogs;
  using WPFUtil.DataGrid;
  using WPFUtil.Enums;
  using WPFUtil.Message;

  /// <summary>
  /// Interaction logic for LoginInfoDialog.xaml
  /// </summary>
  public partial class LoginInfoDialog : WPFUtil.Dialog.Dialog
  {
        private bool _isDataModified = false;        
        private DataBaseInfoGetter dbInfoGetter;

        /// <summary>
        /// Time since the user answered Cancel to the save query; null when no such answer is
        /// pending.
        /// </summary>
        private Stopwatch sinceLastQueryCancel;

        /// <summary>
        /// Marks a massive update of database (bureau active flag) has been done so GUI needs to be updated.
        /// </summary>
        public bool IsDataModified
        {
            get
            {
                return _isDataModified;
            }

            set
            {
                _isDataModified = value;
            }
        }

        /// <summary>
        /// Selected bureau.
        /// </summary>
        public string BureauName { get; set; }

        /// <summary>
        /// Database name for the bureau
        /// </summary>
        public string DatabaseName { get; set; }

        /// <summary>
        /// Indicates whether bureau is old.
        /// </summary>
        public bool OldDatabase { get; set; }

        /// <summary>
        /// Indicates whether bureau is active.
        /// </summary>
        public bool Active { get; set; }

    /// <summary>
    /// Initializes a new instance of the LoginInfoDialog class.
    /// </summary>
    public LoginInfoDialog()
    {
      try
      {
        this.InitializeComponent();

        // At design time or while help IDs are generated, the closing handler is not attached.
        if (!App.IsRunning || HelpUtil.IsDuringGenerateHelpIdFile)
        {
          return; // No data, not even init parts
        }

        this.Closing += this.LoginInfoDialog_Closing;
      }
      catch (Exception ex)
      {
        Debug.ExceptionAlert(ex);
        // The exception is rethrown after the alert, so construction still fails for the caller.
        throw(ex);
      }
    }

    /// <summary>
    /// Gets the databaseinformation for all databases.
    /// </summary>
    private void GetDatabaseInfoData()
    {
        this.dbInfoGetter = new DataBaseInfoGetter();
        // Runs the reader behind a progress dialog. The list is filled on that path, and the grid
        // is bound only after the dialog closes.
        var progressDialog = new ProgressDialog(this.dbInfoGetter.GetDatabaseInfoData, ProgressDialog.ThreadingType.TransAPI, this.Owner, 300);
        progressDialog.Title = "Hämtar information";
        progressDialog.ShowDialog(this);
        if (progressDialog.Canceled)
        {
          Message.Info("Inläsningen av byråuppgifter avbröts. Endast det som lästes in kommer att visas.");
        }

        // Whatever was read before a cancel is still bound and shown.
        this.infoDataGrid.ItemsSource = this.dbInfoGetter.bureauMoreInfoList;

        this.infoDataGrid.CanUserAddRows = false;
        this.infoDataGrid.CanUserDeleteRows = false;

        var structureInfo = new List<ListFieldEntry>()
                              {
                                  new ListFieldEntry() { Hdr = "Namn", Fld = "Name", ReadOnly = true, MinWidth = 150, Width = 150, HeaderHorizontalAlignment = System.Windows.HorizontalAlignment.Left, HorizontalAlignment = System.Windows.HorizontalAlignment.Left },
                                  new ListFieldEntry() { Hdr = "Senast ändrad", Fld = "DisplayLastChanged", ReadOnly = true, HeaderHorizontalAlignment = System.Windows.HorizontalAlignment.Left, HorizontalAlignment = System.Windows.HorizontalAlignment.Left },
                                  new ListFieldEntry() { Hdr = "Antal kunder", Fld = "NumberOfCustomers", ReadOnly = true, HeaderHorizontalAlignment=System.Windows.HorizontalAlignment.Right, HorizontalAlignment=System.Windows.HorizontalAlignment.Right},
                                  new ListFieldEntry() { Hdr = "Aktiva medarbetare", Fld = "NumberOfProgramUsers", ReadOnly = true, HeaderHorizontalAlignment=System.Windows.HorizontalAlignment.Right, HorizontalAlignment=System.Windows.HorizontalAlignment.Right},
                                  new ListFieldEntry() { Hdr = "Version", Fld = "Version", ReadOnly = true, HeaderHorizontalAlignment=System.Windows.HorizontalAlignment.Left, HorizontalAlignment=System.Windows.HorizontalAlignment.Left},
                                  new ListFieldEntry() { Hdr = "Aktiv", Fld = "ActiveInMoreInfoDialog", Width = new SystemCol.DataGridLength(45), ReadOnly = false, ColumnControl = ColumnControl.CheckBox }
                              };

        Columns.Add(this.infoDataGrid, structureInfo);
    }

    private void LoginInfoDialog_Loaded(object sender, RoutedEventArgs e)
    {
      // Without a running app no data is loaded, so the grid stays unbound.
      if (!App.IsRunning)
      {
        return; // No data, not even init parts
      }

      this.GetDatabaseInfoData();
    }

    /// <summary>
    /// Trap when cancel button is pressed
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void buttonClose_Click(object sender, RoutedEventArgs e)
    {
        this.Cancel_Click(sender, e);
    }

    /// <summary>
    /// Trap when open button is pressed
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void buttonOpen_Click(object sender, RoutedEventArgs e)
        {
            BureauMoreInfo bmi = infoDataGrid.SelectedItem as BureauMoreInfo;
            if (bmi == null)
            {
                Message.Error("En byrå måste väljas i listan.");
                return;
            }

            // Old databases may be opened even when inactive, because opening one is the way it
            // gets converted.
            if (!bmi.Active && !bmi.OldDatabase)
            {
                Message.Error("Vald byrå är inte aktiv och kan därför inte öppnas. Aktivera byrån genom att klicka i kryssrutan efter byrånamnet.");
                return;
            }

            if (IsDataModified)
            {
                // Flags are written before the dialog closes with Ok, so the chosen database is
                // opened with the saved active states.
                this.SaveBureauActiveFlags(); // Store flags before open for log on to new databasename
                if (IsDataModified)
                    return;
            }

            this.DatabaseName = bmi.DatabaseName;
            this.BureauName = bmi.Name;
            this.Active = bmi.Active;
            this.OldDatabase = bmi.OldDatabase;

            this.CloseDialog(DialogResult.Ok);
        }

    // Trap that a change will take place
    public override bool PLQueryChange(object sender, RoutedEventArgs e)
    {
      BureauMoreInfo bmi = infoDataGrid.SelectedItem as BureauMoreInfo;
      // Old databases cannot be toggled at all, and this check runs before the active-count check
      // for both checkbox and cell clicks.
      if (bmi != null && bmi.OldDatabase)
      {
        Message.Error("Det går inte att aktivera en gammal byrå, den måste konverteras först. Konvertera byrån genom att markera den, klicka på ”Öppna” och logga sedan in i den valda byrån.\n");
        return false;
      }

      if ((sender is SystemCol.CheckBox) || (sender is SystemCol.DataGridCell))
      {
        if (bmi != null)
        {
          // Blocks switching off the only active bureau. With one active, non-old bureau and the
          // selected one active, the count is 1 and the change is refused.
          if ((bmi.Active) && (GetNoOfActiveBureaus() <= 1))
          {
            Message.Error("Det går inte att avaktivera byrån. Det krävs minst en aktiv byrå.");
            return false;
          }
        }
      }

      if (!base.PLQueryChange(sender, e))
      {
        return false;
      }

      // We may continue
      return true;
    }

    // Trap that a change was made
    public override void PLChange(object sender, RoutedEventArgs e)
    {
      // Redefine
      base.PLChange(sender, e);
    }

    // Trap that a change was made
    public override void PLRecalc(object sender, EventArgs e)
        {
            BureauMoreInfo bmi = infoDataGrid.SelectedItem as BureauMoreInfo;
            if (bmi != null)
            {
                // Check that we do not inactivate last active bureau
                if (GetNoOfActiveBureaus() == 0) // 0 since bureau is not marked as active (checkbox not activated yet)
                {
                    Message.Error("Det går inte att avaktivera byrån. Det krävs minst en aktiv byrå.");
                    bmi.Active = true; // set it back so we keep an active bureau
                    (sender as SystemCol.CheckBox).IsChecked = true; // set it back so it looks as if active					
                }
                else
                {
                    // Only rows marked here are written by SaveBureauActiveFlags; a row that was
                    // reverted above stays unmarked.
                    bmi.isActiveFlagModified = true;
                }
            }

            // Set even when no row is selected, so closing will still ask about saving.
            IsDataModified = true;
        }
  
        private int GetNoOfActiveBureaus()
        {
            // Counts only bureaus that are active and not old, so old databases never help satisfy
            // the one-active rule.
            int no = 0;
            foreach (BureauMoreInfo bmi in dbInfoGetter.bureauMoreInfoList)
            {
                if ((bmi.Active) && (bmi.OldDatabase == false))
                {
                    no++;
                }
            }

            return no;
        }

    /// <summary>
    /// Checkb mouse click in celldata, not restricted to the CheckBox itself
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void DataGridCell_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
      this.Handle_DataGridCell_PreviewMouseLeftButtonDown_SCE(sender, e);
    } 

    /// <summary>
    /// Update provided BureauMoreInfo and store new active flag in database
    /// </summary>
    /// <param name="bmi"></param>
    private void SaveBureauActive(SqlConnection saConnection, BureauMoreInfo bmi)
    {
        string companyName = bmi.Name;
        // The company name is passed by ref and may be changed by the helper, and the new value is
        // written both to the row and to the Bureaus table below.
        DatabaseInfoHelper.UpdateCompanyName(App.CurrentSession.DatabaseServerInstance, bmi.DatabaseName, ref companyName, bmi.Active);
        bmi.Name = companyName;

        // Update record in bureau table
        string sql =
            "USE [" + (bmi.DatabaseName ?? string.Empty).Replace("]", "]]") + "] \n" +
            "UPDATE Bureaus SET Active=" + (bmi.Active ? "1" : "0") + ", Name='" + bmi.Name.ProcessSingleQuote() + "' \n" +
            "WHERE Bureaus.BureauId = (SELECT TOP 1 BureauId FROM Bureaus) \n";

        // SQL errors are passed on to SaveBureauActiveFlags, which reports them and keeps
        // IsDataModified set.
        try
        {
            ServerBLL.ExecuteSQL(saConnection, sql);
        }
        catch (SqlException)
        {
            throw;
        }

        this.IsDataModified = false;
    }

    /// <summary>
    /// Handle that dialog is about to close
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void LoginInfoDialog_Closing(object sender, System.ComponentModel.CancelEventArgs e)
    {
      if (App.IsDuringForcedShutdown)
      {
        return; // No querying whenever visual environment is closed
      }

      // A second close attempt within 500 ms of a Cancel answer in the save query is swallowed,
      // and the stopwatch is cleared, so the next attempt after that is queried normally.
      if ((this.sinceLastQueryCancel != null) && this.sinceLastQueryCancel.ElapsedMilliseconds < 500)
      {
        this.sinceLastQueryCancel = null; // OK to close window
        e.Cancel = true;
        return;
      }
      else
      {
        this.sinceLastQueryCancel = null; // OK to close window
      }

      // OK to close but we might have modified data to be saved
      if (this.IsDataModified)
      {
        MessageBoxResult result = Message.Query("Du har valt att avbryta. Vill du spara de ändringar du har gjort?", System.Windows.MessageBoxButton.YesNoCancel, System.Windows.MessageBoxResult.Yes);

        switch (result)
        {
          case MessageBoxResult.Yes:
            this.SaveBureauActiveFlags();
            e.Cancel = this.IsDataModified;
            break;

          case MessageBoxResult.No:
            // Discarding the changes clears the flag, but the rows keep their toggled values for
            // the rest of this dialog.
            this.IsDataModified = false;
            break;

          case MessageBoxResult.Cancel:
          default:
            // Cancel, and any other answer, keeps the dialog open and starts the 500 ms window
            // checked above.
            e.Cancel = true;

            // You may ask twice
            this.sinceLastQueryCancel = Stopwatch.StartNew();

            break;
        }
      }
    }

    /// <summary>
    /// Store new active flags in database
    /// </summary>
    private void SaveBureauActiveFlags()
    {
      // Close and exit
      using (new WPFUtil.Cursor.WaitCursor())
      {
        SqlConnection saConnection = null;
        try
        {
            saConnection = ServerBLL.GetSAConnection(App.BureauServerAPI.SessionData.DatabaseServerInstance);

            // The cast assumes ItemsSource is still the ObservableCollection that
            // GetDatabaseInfoData assigned.
            foreach (BureauMoreInfo bmi in (ObservableCollection<BureauMoreInfo>)infoDataGrid.ItemsSource)
            {
                // Store only modified
                if (bmi.isActiveFlagModified)
                {
                    this.SaveBureauActive(saConnection, bmi);
                }
            }
        }
            catch (Exception ex)
            {
              Trace.ExceptionWrite("Error in SaveBureauActiveFlags", ex);
              Message.Error("Fel vid sparande av byråuppgifter. Kontrollera databasuppkoppling.");
              this.IsDataModified = true;
              return;
            }
            finally
            {
              ServerBLL.CloseConnection(saConnection);
            }

            // Cleared after a successful save, so the close query is not repeated.
            this.IsDataModified = false;
        }
    }

        private class DataBaseInfoGetter
        {
            public ObservableCollection<BureauMoreInfo> bureauMoreInfoList;
            /// <summary>
            /// Gets the databaseinformation for all databases
            /// </summary>
            public void GetDatabaseInfoData(Util.CommonDialogSupport.IProgressContext progressContext)
            {
                progressContext.UpdateStatus("Läser in information om tillgängliga byråer ...");

                this.bureauMoreInfoList = new ObservableCollection<BureauMoreInfo>();

                // Old databases will have NumberOfCustomers as 0 and LastChangedDate as minDate
                var databases = DatabaseInfoHelper.GetAllDatabases(); // Old databases will have NumberOfCustomers as 0 and LastChangedDate as minDate

                // When the database list is null, an error is shown and the list stays empty, but
                // progress still finishes.
                if (databases == null)
                {
                    Message.Error("Fel vid hämtning av byråuppgifter. Kontrollera databasuppkoppling.");
                }
                else
                {
                    int index = 1;
                    SqlConnection saConnection = null;
                    try
                    {
                        saConnection = ServerBLL.GetSAConnection(AppInfo.ServerDatabaseServer);

                        foreach (var database in databases)
                        {
                            progressContext.UpdateStatus("Läser in information om respektive byrå ...");

                            BureauMoreInfo bureauMoreInfo = new BureauMoreInfo();

                            if (!database.OldDatabase)
                            {
                                // Session data is reset and pointed at each database in turn,
                                // because GetBureauMoreInfo reads from the current session's
                                // database.
                                App.BureauServerAPI.ResetSessionData();
                                App.CurrentSession.SetDatabaseName(database.DatabaseName);

                                try
                                {
                                    bureauMoreInfo = App.BureauServerAPI.Bureaus.GetBureauMoreInfo(saConnection, Guid.Empty);
                                }
                                catch (Exception ex)
                                {
                                    Trace.ExceptionWrite("Error in GetBureauMoreInfo", ex);
                                    bureauMoreInfo = null;
                                }

                                if (bureauMoreInfo == null)
                                {
                                    Message.Error("Fel vid hämtning av byråuppgifter. Kontrollera databasuppkoppling. Kontrollera också så att alla tidigare skapade byråer har konverterats.");
                                }
                            }
                            else
                            {
                                try
                                {
                                    bureauMoreInfo = DatabaseInfoHelper.GetBureauMoreInfoOld(saConnection, database.DatabaseName);
                                }
                                catch
                                {
                                    Trace.Write("Error in GetBureauMoreInfoOld: check Connectionstring MiriVia.DatabaseServerInstance.");
                                    bureauMoreInfo = null;
                                }

                                if (bureauMoreInfo == null)
                                {
                                    Message.Error("Fel vid hämtning av byråuppgifter från tidigare versioner. Kontrollera databasuppkoppling. Kontrollera också så att alla tidigare skapade byråer har konverterats.");
                                }
                            }

                            // Databases whose info could not be read are left out of the list, so
                            // the grid may show fewer rows than there are databases.
                            if (bureauMoreInfo != null)
                            {
                                this.bureauMoreInfoList.Add(bureauMoreInfo);
                            }

                            // Progress runs from 1/Count to 1. For example, with 4 databases it
                            // reports 0.25, 0.5, 0.75 and 1, including databases whose info was
                            // null.
                            progressContext.UpdateProgress((double)index++ / databases.Count);
                        }
                    }
                    catch (Exception ex)
                    {
                        Trace.ExceptionWrite("Error in GetDatabaseInfoData", ex);
                    }
                    finally
                    {
                        ServerBLL.CloseConnection(saConnection);
                    }
                }

                // Resets the session again so it does not stay pointed at the last database that
                // was read.
                App.BureauServerAPI.ResetSessionData();

                progressContext.Finish();
            }
        }
    
    }  
}
