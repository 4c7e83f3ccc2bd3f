/*
 * The main window's partial class shows a splash window while its XAML loads, then wires up
 * toolbar sizing, a five-part status bar, routed events that forward actions, power-mode handling
 * and a file watcher. The watcher looks for one fixed data file being renamed inside a folder
 * under the user's Documents. Its handler defers to HandleMails on the UI thread. HandleMails
 * checks the preconditions, takes a database lock, opens the file exclusively, lets the user pick
 * customers in a dialog, and inserts one mail note per chosen entry after copying that entry's
 * attachment. The splash is created before InitializeComponent so it is on screen during loading,
 * and the watcher is switched off again when the window unloads.
 */
namespace Bureau {
	// std
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Diagnostics;
	using System.IO;
	using System.Linq;
	using System.Resources;
	using System.Runtime.InteropServices;
	using System.Threading;
	using System.Windows;
	using System.Windows.Automation.Peers;
	using System.Windows.Automation.Provider;
	using System.Windows.Controls;
	using System.Windows.Data;
	using System.Windows.Documents;
	using System.Windows.Media;
	using System.Windows.Media.Imaging;

	using Microsoft.Win32;

	// util
	using Util.DataTypeExtension;
	using Util.Object;
	using Util.Diagnostics;
	using Debug = Util.Diagnostics.Debug;
	using Trace = Util.Diagnostics.Trace;

	// WPFUtil
	using WPFUtil.Controls;
	using WPFUtil.Enums;
	using WPFUtil.Message;
	using WPFUtil.Toolbar;
	using WPFUtil.WindowSupport;

	// addtional
	using 	BureauServer;
	using BureauServer.BusinessObjects;

	using Bureau.Dialogs;
	using Bureau.KlientDLL;
	using Bureau.UserControls;

	
	
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class ApplicationMainWindow : Window, INotifyPropertyChanged {

		#region declarations
		private const int hotbarCollapseWidth = 34;
		private int hotbarExpandWidth = 150;
		/// <summary>
		/// Backing value for ToolBarHeight. With the default of 32, ToolBarHeightHelpButton is 18,
		/// ToolBarRadiusHelp is 13 and ToolBarRadiusHeight is 22.
		/// </summary>
		private int _toolBarHeight = 32;
		private bool hotbarAutoHide;
        private string _helpTxt = string.Empty;

		/// <summary>
		/// Created with the window but only given a path, filter and handler in
		/// InitFileSystemWatcher; the Unloaded handler stops its events.
		/// </summary>
		private FileSystemWatcher fileSystemWatcher = new FileSystemWatcher();
		/// <summary>
		/// Set only by InitStartUpWindow. StartUpText and ShowStartupWindow do nothing while this
		/// is null.
		/// </summary>
		private Window startUpWindow = null;
		private TextBlock startUpText = null;

		private GridLength hotbarSavedWidth = new GridLength(0);

		public EditListSucBase LastGridContainterBeforeMenu;
		private bool? isVismaTimeInstalled;
		private string exportCustomersAndPersonsFile;
		private CustomerMuc exportCustomersAndPersonsCustomerMuc;
		private bool exportCustomersAndPersonsCustomerOk;
		private bool displayQueryAndGuide = true;

		#endregion declarations




		#region propertys

		/// <summary>
		/// StatBarText's setter replaces this initial value with the assigned text prefixed by
		/// '&gt;'.
		/// </summary>
		private string _statBarText = "#############################";
		private Stopwatch sw = new Stopwatch();
		private int _zoomFactor = 100;
		


		public ApplicationMainWindow Test090915 {
			get {
				return this;
			}
		}
       
		
		

		/// <summary>
		/// The setter writes the height straight onto both toolbar elements and then raises the
		/// change, so bindings in toolBarPanel (whose DataContext is this window) re-read it.
		/// </summary>
		public int ToolBarHeight {
			get {
				return _toolBarHeight;
			}
			set {
				_toolBarHeight = value;
				toolBarPanel.Height = ToolBarHeight;
				toolBar_1.Height = ToolBarHeight;


				this.OnPropertyChanged("ToolBarHeight");
			}
		}

		public string HelpTxt
		{
			get { return _helpTxt; }
			set { _helpTxt = value; }
		}

		public int ToolBarRadiusHelp { get { return this.ToolBarHeightHelpButton - 5; } }
		public int ToolBarRadiusHeight { get { return this.ToolBarHeightHelpButton + 4; } }
		/// <summary>
		/// The two radius properties above derive from this value, which itself derives from
		/// ToolBarHeight, so all three follow any height change.
		/// </summary>
		public int ToolBarHeightHelpButton { get { return this.ToolBarHeight - 14; } }


		public event PropertyChangedEventHandler PropertyChanged;

		protected void OnPropertyChanged(string propertyName) {
			if (PropertyChanged != null) {
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		#region StatusBarText
		/// <summary>
		/// Shows the part at index in the given item, or empty text when the split produced fewer
		/// parts. Index 3 (the fourth item) also collapses separators 3a and 3b when its text is
		/// empty and shows them otherwise.
		/// </summary>
		private void SetStatusBarItemContent (System.Windows.Controls.Primitives.StatusBarItem sbi, string[] sbMessages, int index) {
			string statusBarMessage = string.Empty;
			if (sbMessages.Count() > index) {
				statusBarMessage = sbMessages[index];
			}

			if (sbi != null) {
				sbi.Content = statusBarMessage;
			}
			if (index == 3) {
				Visibility statusBarVisibility = statusBarMessage.IsEmpty() ? Visibility.Collapsed : Visibility.Visible;
				statusBarSep3a.Visibility = statusBarSep3b.Visibility = statusBarVisibility;
			}
		}

		/// <summary>
		/// The text is up to five tab-separated fields, mapped in order onto sbMessage1 to
		/// sbMessage5. For example, "A\tB" sets the first two items and clears the other three. Any
		/// exception while updating is ignored, and "sbMessage" is still raised in finally.
		/// </summary>
		public string StatusBarText
		{
			get
			{
				return sbMessage1.Content.ToString() + "\t" +
					sbMessage2.Content.ToString() + "\t" +
					sbMessage3.Content.ToString() + "\t" +
					sbMessage4.Content.ToString() + "\t" +
					sbMessage5.Content.ToString();
			}
			set
			{
				string[] sbMessages = value.Split('\t');
				try
				{
					SetStatusBarItemContent(sbMessage1, sbMessages, 0);
					SetStatusBarItemContent(sbMessage2, sbMessages, 1);
					SetStatusBarItemContent(sbMessage3, sbMessages, 2);
					SetStatusBarItemContent(sbMessage4, sbMessages, 3);
					SetStatusBarItemContent(sbMessage5, sbMessages, 4);
				}
				catch
				{
				}
				finally
				{
					OnPropertyChanged("sbMessage");
				}
			}
		}
		
		#endregion StatusBarText
		

		public string StatBarText {
			get {
				return _statBarText;
			}
			set {
				// Example: assigning "Klar" stores ">Klar".
				_statBarText = ">" + value;
				this.OnPropertyChanged("StatBarText");
			}
		}
        #endregion propertys




        #region event forwarder
        #region RoutedEvent AmwExecuteMucActionEvent
            /// <summary>
            /// Handlers are kept by the routed event system under AmwExecuteMucActionEvent, not in
            /// a delegate field, so they are reached through RaiseEvent.
            /// </summary>
            public event WPFUtil.Events.ExecuteMucActionRoutedEventHandler AmwExecuteMucAction {
                add {
                    // Add the handler to the handler list.
                    AddHandler(AmwExecuteMucActionEvent, value);
                }
                remove {
                    // Remove the handler from the handler list.
                    RemoveHandler(AmwExecuteMucActionEvent, value);
                }
            }
        #endregion RoutedEvent AmwExecuteMucActionEvent
        #region RoutedEvent AmwExecuteAmwActionEvent
            public event WPFUtil.Events.ExecuteAmwActionRoutedEventHandler AmwExecuteAmwAction
            {
                add {
                    // Add the handler to the handler list.
                    AddHandler(ApplicationMainWindow.AmwExecuteAmwActionEvent, value);
                }

                remove {
                    // Remove the handler from the handler list.
                    RemoveHandler(ApplicationMainWindow.AmwExecuteAmwActionEvent, value);
                }
            }

		/// <summary>
		/// Raises the routed event from this window with the given action. The overload below also
		/// carries a data object.
		/// </summary>
		protected void AmwOnRaiseExecuteAmwAction( MainWindowAction e ) {
                // Raise the routed event
			if (ApplicationMainWindow.AmwExecuteAmwActionEvent != null) {
				RaiseEvent( new WPFUtil.Events.ExecuteAmwActionRoutedEventArgs( ApplicationMainWindow.AmwExecuteAmwActionEvent, this, e ) );
			}
		}

		protected void AmwOnRaiseExecuteAmwAction( MainWindowAction e, object data )
		{
			// Raise the routed event
			if( ApplicationMainWindow.AmwExecuteAmwActionEvent != null )
			{
				RaiseEvent( new WPFUtil.Events.ExecuteAmwActionRoutedEventArgs( ApplicationMainWindow.AmwExecuteAmwActionEvent, this, e, data ) );
			}
		}


		/// <summary>
		/// Same pattern for main-content actions: the event args carry the action, and the overload
		/// below adds a data payload.
		/// </summary>
		protected void AmwOnRaiseExecuteMucAction (WPFUtil.Enums.MainContentAction e) {
			if (ApplicationMainWindow.AmwExecuteMucActionEvent != null) {
				RaiseEvent(new WPFUtil.Events.ExecuteMucActionRoutedEventArgs(ApplicationMainWindow.AmwExecuteMucActionEvent, this, e));
			}
		}

		protected void AmwOnRaiseExecuteMucAction (WPFUtil.Enums.MainContentAction e, object data) {
			if (ApplicationMainWindow.AmwExecuteMucActionEvent != null) {
				RaiseEvent(new WPFUtil.Events.ExecuteMucActionRoutedEventArgs(ApplicationMainWindow.AmwExecuteMucActionEvent, this, e, data));
			}
		}
		#endregion RoutedEvent AmwExecuteAmwActionEvent
		#endregion event forwarder
		
		
		#region properties


		/// <summary>
		/// Always returns the shared instance held by Singleton, so every caller works on the same
		/// object.
		/// </summary>
		public static KlientDLL.KlientDLL KlientDLLInstance {
			get { return Singleton<KlientDLL.KlientDLL>.UniqueInstance; }
		}

        #endregion properties 




        #region startUpWindow
		/// <summary>
		/// Write-only. Pads the text with a leading and trailing newline and two spaces on each
		/// side. While the splash is visible, it changes an integral width by one pixel: 500
		/// becomes 501, and 501 becomes 500.
		/// </summary>
		public string StartUpText {
			set {
				if (startUpWindow != null) {
					startUpText.Text = "\n" + "  " + value + "  " + "\n";
					if (startUpWindow.IsVisible) {
						startUpWindow.Width = startUpWindow.Width + 1 - (startUpWindow.Width % 2) * 2;
					}
				}
			}
		}

		public bool StartUpWindowVisible {
			get {
				return (startUpWindow != null) && startUpWindow.IsVisible;
			}
		}

		/// <summary>
		/// Does nothing when no splash window has been created.
		/// </summary>
		public void ShowStartupWindow (bool visible) {
			if (startUpWindow != null) { 
				if (!visible)
					startUpWindow.Hide();
				else
					startUpWindow.Show();
			}
		}

		/// <summary>
		/// Marked Conditional("DEBUG"), so calls to it are removed from release builds; its body is
		/// empty either way.
		/// </summary>
		[Conditional("DEBUG")]
		private void TraceCraschFinder (string str) {
		}

		// Create startupwindow (splash)

		private void InitStartUpWindow (string text) {
			// The splash is disabled and cannot be resized, so it takes no input while the main
			// window loads.
			startUpWindow = new Window();
			startUpWindow.IsEnabled = false;
			startUpWindow.ResizeMode = ResizeMode.NoResize;

			Grid startGrid = new Grid();
			startGrid.Margin = new Thickness(0);
			// WPF accepts a transparent window only with WindowStyle.None, which is set further
			// down before Show is called.
			startUpWindow.AllowsTransparency = true;

			System.Windows.Controls.Image startUpImage = new System.Windows.Controls.Image();
			startUpImage.VerticalAlignment = VerticalAlignment.Top;


			// The image is loaded from the application's resources through a pack URI; its pixel
			// size later sets the window's size.
			BitmapImage btmp = new BitmapImage(new Uri("pack://application:,,,/Resources/Images/bureau_splash.png", UriKind.RelativeOrAbsolute));
			startUpImage.Source = btmp;
			startGrid.Children.Add(startUpImage);

			startUpText = new TextBlock();
			startUpText.TextWrapping = TextWrapping.Wrap;
			startGrid.Children.Add(startUpText);
			startUpWindow.Content = startGrid;

			startUpWindow.Margin = new Thickness(0);
			startUpWindow.SizeToContent = SizeToContent.Manual;
			startUpWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
			startUpWindow.WindowStyle = WindowStyle.None;
			startUpWindow.ShowInTaskbar = false;
			WindowSupport.DisableMinimizeAndMaximizeButton(startUpWindow);
			startUpWindow.Background = Brushes.Transparent;
			startUpWindow.Height = btmp.PixelHeight;
			startUpWindow.Width = btmp.PixelWidth;
			// This sets padded default text, but the direct Text assignment further down replaces
			// it with the unpadded argument before Show.
			this.StartUpText = "Nordvik Byråstöd laddas...";
			startUpText.Background = Brushes.Transparent;
			// The margin places the text at a fixed offset over the image.
			startUpText.Margin = new Thickness (292, 197, 0, 0);
			startUpText.FontSize = 9;
			startUpText.Text = text;
			startUpWindow.Show();
			WindowSupport.InvalidateWindow(this);

		}
		#endregion startUpWindow

		#region Constructor
		#region ApplicationMainWindow()
		/// <summary>
		/// Order matters: the splash window first, then InitializeComponent, then code that uses
		/// named elements. If App.IsRunning is false after initialisation, the constructor returns
		/// early and none of the handlers, the watcher or the help delegate are set up. Exceptions
		/// are reported with Debug.ExceptionAlert and then rethrown.
		/// </summary>
		public ApplicationMainWindow() {
			int PerfObjectId1 = Trace.PerformanceTestStart( "ApplicationMainWindow()" );
			int PerfObjectId2 = Trace.PerformanceTestStart( "ApplicationMainWindow() InitializeComponent()" );

			InitStartUpWindow ("Laddar huvudfönstrets innehåll...");



			try {
				InitializeComponent();
				this.SetStartSize();
				if (!App.IsRunning) {
					return;
				}
			}
			catch (Exception ex) {
                Debug.ExceptionAlert(ex);
                throw ex;
			}
			try {
				Trace.PerformanceTestStop(PerfObjectId2);
				SetTitle();

                WPFUtil.Message.Default.Title = Application.Current.MainWindow.Title;


				ShowAndEnableMenuItems();

				// Lets toolbar bindings resolve ToolBarHeight and its derived properties against
				// this window.
				toolBarPanel.DataContext = this;
				HotBarShow(true);
				ApplySkinFromMenuItem(this.vismaSkinMenuItem);
				this.Closing += ApplicationMainWindow_Closing;
				this.Closed += ApplicationMainWindow_Closed;
				this.Unloaded += ApplicationMainWindow_Unloaded;

				this.InitFileSystemWatcher();
				// SystemEvents is static, so this subscription reaches beyond the window; see
				// SystemEvents_PowerModeChanged.
				Microsoft.Win32.SystemEvents.PowerModeChanged += SystemEvents_PowerModeChanged;

				Trace.PerformanceTestStop(PerfObjectId1);
                // Registers a class handler for the copying event on every TextBox in the process,
                // including events already marked handled.
                System.Windows.EventManager.RegisterClassHandler(typeof(TextBox), DataObject.CopyingEvent, new DataObjectCopyingEventHandler(DragDropSupport.HandleDataObjectCopyingEvent), true);
			}
			catch ( Exception ex ) {
                Debug.ExceptionAlert( ex );
                throw ex;
			}

            // From here the help support calls ShowMucHelp, and edits in HelpTbTxt are pushed to
            // their source as they are typed.
            HelpSupport.ShowHelpMethodDelegate = ShowMucHelp;
            HelpTbTxt.TextChanged += UpdatingBindingTextBox_TextChanged;

        }
        #endregion

        /// <summary>
        /// used to update the source of the binding immediately, instead of on focus lost.
        /// </summary>
        void UpdatingBindingTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Looks up the Text binding of HelpTbTxt and writes the current text to its source on
            // every change.
            System.Windows.Data.BindingExpression be = BindingOperations.GetBindingExpression(HelpTbTxt, TextBox.TextProperty);
            be.UpdateSource();
        }

		/// <summary>
		/// Stops watching and detaches the handler, so no further renames can schedule HandleMails
		/// after the window unloads.
		/// </summary>
		private void ApplicationMainWindow_Unloaded (object sender, RoutedEventArgs e) {
			this.fileSystemWatcher.EnableRaisingEvents = false;
			this.fileSystemWatcher.Renamed -= this.HandleFileSystemWatcher_Renamed;
		}

		/// <summary>
		/// On suspend, the SQL connection of the main server API is reset, and that of the
		/// alternate server when one exists. Resume is only traced.
		/// </summary>
		private void SystemEvents_PowerModeChanged (object sender, PowerModeChangedEventArgs varPowerModeChangedEventArgs) {
			PowerModes c = varPowerModeChangedEventArgs.Mode;
			switch (c) {
				case PowerModes.Resume:
					Trace.Write ("Windows is resuming operation");
					break;
				case PowerModes.Suspend:
					Trace.Write ("Windows is suspending");
					App.BureauServerAPI.SessionData.ResetSQLConnection();
					if (App.AltServerBLLObject != null) {
						App.AltServerBLLObject.SessionData.ResetSQLConnection();
					}
					break;
			}
		}

		#region mail functions
		/// <summary>
		/// Creates the drop folder if needed and watches only for the single file name from
		/// GetOutLookIntegrationDir. Only Renamed is handled, so the file must arrive by being
		/// renamed into that name. Errors are reported and swallowed, so the window still opens
		/// without the mail drop.
		/// </summary>
		private void InitFileSystemWatcher () {
			try {
				string dirName;
				string fileName;

				GetOutLookIntegrationDir(out dirName, out fileName);
				if (!System.IO.Directory.Exists(dirName)) {
					System.IO.Directory.CreateDirectory(dirName);
				}

				// File and directory name changes are enough to raise Renamed; content writes are
				// not watched.
				fileSystemWatcher.NotifyFilter = NotifyFilters.FileName| NotifyFilters.DirectoryName;

				fileSystemWatcher.Path = dirName;
				fileSystemWatcher.Filter = fileName;
				fileSystemWatcher.Renamed += this.HandleFileSystemWatcher_Renamed;
				fileSystemWatcher.IncludeSubdirectories = false;
				fileSystemWatcher.EnableRaisingEvents = true;
            }
			catch (Exception ex) {
                Debug.ExceptionAlert(ex);
			}
		}

		private void GetOutLookIntegrationDir (out string dirName, out string fileName) {

			// Resolves to the user's Documents folder, then a fixed subfolder, then the entry
			// assembly's product name, then DropCorrNote. The same pair is used both to set up the
			// watcher and to open the file.
			dirName = Path.Combine (Environment.GetFolderPath(Environment.SpecialFolder.Personal), "BRANELIA\\" + Util.Assembly.AssemblyInfo.EntryAssemblyProduct + "\\DropCorrNote");
			fileName = @"CorrInfo.dat";
		}

		/// <summary>
		/// Stamps the note with the current user and inserts it, storing the new id on success. On
		/// failure it deletes newFileName, when that is not empty, and shows the status text as an
		/// error.
		/// </summary>
		private void SaveNote (Note note, string newFileName) {
			note.ProgramUserId = App.BureauServerAPI.SessionData.ProgramUser.ProgramUserId;
			Guid newID;
			OpStatus retVal = App.BureauServerAPI.Notes.Insert (note, out newID);
			if (retVal.IsOK) {
				note.NoteId = newID;
			}
			else {
				if (!newFileName.IsEmpty()) {
					File.Delete (newFileName);
				}
				WPFUtil.Message.Message.Error (retVal.ToString());
			}
		}
		
		/// <summary>
		/// Upprättar registeranteckningar som härrör från e-post som släppts på fönstret.
		/// </summary>

		private void HandleMails()
		{
			// Brings the window to the front before any check or dialog, so messages appear over
			// it.
			WindowSupport.SetForegroundWindow(this);
			if (!CanHandleMails(true))
				return;
			string dirName, fileName;
			// Waits for an update lock on the register. If it cannot be taken, the method returns
			// before touching the file.
			DBLock dBLock = new DBLock(Alsavan.ManagedDBLock.LockType.Update);
			if (!dBLock.AddWait(Guid.NewGuid(), "Registret"))
				return;
			FileStream stream = null;
			try
			{
				this.GetOutLookIntegrationDir(out dirName, out fileName);
				// FileShare.None opens the file exclusively while the dialog reads it. If opening
				// throws, finally still releases the lock.
				stream = new FileStream(System.IO.Path.Combine(dirName, fileName),
										System.IO.FileMode.Open, System.IO.FileAccess.Read,
										FileShare.None);
				NoteSelectCustomersDialog dialog = new NoteSelectCustomersDialog(stream);
				if (dialog.ShowDialog(this) == WPFUtil.Enums.DialogResult.Ok)
				{
					// Entries without a CustomerId are skipped. For each other entry, the
					// attachment is copied into that customer's Attachments directory, and the
					// note records the file name the copy reports back. If the copy fails, no note
					// is inserted.
					foreach (NoteSelectCustomersDialog.NoteSelectCustomersEntry entry in dialog.GetList())
					{
						string retFullFileName;
						if (entry.CustomerId != null)
						{
							retFullFileName = String.Empty;

							Customer customer = App.BureauServerAPI.Customers.Get(entry.CustomerId.Value);
							string attachmentsDirectory = App.CurrentSession.DataDirectoryInfo.BureauCustomerDirectory(customer.CustomerNo, "Attachments");
							Note note = new Note();
							note.Type = Note.TypeEnum.Mail;
							note.Date = entry.Date;
							note.Sender = entry.Sender;
							note.Receiver = entry.Receiver;
							note.Text = entry.Text;
							note.CustomerId = entry.CustomerId;
							note.ProgramUserId = App.BureauServerAPI.SessionData.ProgramUser.ProgramUserId;

							string destFileName = System.IO.Path.Combine(attachmentsDirectory, System.IO.Path.GetFileName(entry.FileName));
							bool ok = DragDropSupport.CopyFile(entry.FileName, destFileName, true, out retFullFileName);
							
							if (ok)
							{
								note.AttachedFile = System.IO.Path.GetFileName(retFullFileName);
								Guid newId;
								OpStatus retVal = App.BureauServerAPI.Notes.Insert(note, out newId);
								if (retVal.IsOK)
								{
									note.NoteId = newId;
								}
								else
								{
									if (!entry.FileName.IsEmpty())
									{
										File.Delete(entry.FileName);
									}
									Message.Error(retVal.ToString());
								}
							}
						}
					}
					// Raised once after the loop, whenever the dialog returned Ok, so customer
					// views can refresh.
					PLBase.RaiseAppDataAffectedEvent(this, new AppDataAffectedEventArgs(AppDataAffectedEventArgs.DataAffectedByEnum.RestoreBackup, typeof(Customer)));
					Message.Info("E-postmeddelandena har sparats i Nordvik Byråstöd.");
				}
			}
			finally
			{
				// Runs on every exit once the lock is held: the lock is released and the stream is
				// closed if it was opened.
				dBLock.Release();
				if (stream != null)
					stream.Close();
			}
		}

		/// <summary>
		/// Metoden är byggd i samband med införandet av metoden för drag & drop av e-post.
		/// Kod från WPFUtil.ShowHelp använd för att verifiera om hjälpfönster skall visas.
		/// </summary>
		private bool CanHandleMails(bool showMessage)
		{
			// Counts processes with this process's name in the same session. With more than one,
			// the error is shown even when showMessage is false.
			Process thisProc = Process.GetCurrentProcess();
			List<Process> procList = Process.GetProcessesByName(thisProc.ProcessName).ToList().FindAll(p => p.SessionId == thisProc.SessionId);
			Process[] arr = procList.ToArray();
			if (arr.Length > 1)
			{
				Message.Error("Nordvik Byråstöd får bara vara startad en gång för det ska gå att exportera e-post");
				return false;
			}
			// The remaining checks (server database, logged in, no modal dialog open) show their
			// message only when showMessage is true.
			if (!App.CurrentSession.ServerDatabase)
			{
				if (showMessage)
					Message.Error("Ändringen är inte tillåten i en utcheckad byrå.");
				return false;
			}
			if (!App.IsLoggedIn)
			{
				if (showMessage)
					Message.Error("Du måste vara inloggad för att kunna arkivera e-post.");
				return false;
			}
			if (WindowSupport.ModalDialogIsOpen())
			{
				if (showMessage)
					Message.Error("Du måste stänga aktuellt fönster i Nordvik Byråstöd för att kunna arkivera e-post.");
				return false;
			}
			return true;
		}

		/// <summary>
		/// The watcher raises this on a worker thread. BeginInvoke moves HandleMails onto the
		/// window's dispatcher at Background priority, behind pending UI work, so its dialogs and
		/// messages run on the UI thread.
		/// </summary>
		private void HandleFileSystemWatcher_Renamed(object sender, FileSystemEventArgs e)
		{
			// Potentiellt problem som uppstår i WPF när man använder MsgBox i eventet Renamed.
			// Felet som uppstod var att inga event skickades vidare speciellt ej lokaliseringsevent och exempelvis ChangeBureauTO.
			// Acceptabel lösning med Dispatcher.BeginInvoke.
			Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, (SendOrPostCallback) delegate(object o)
			{
				HandleMails();
			}, null);
		}
		#endregion
		#endregion
	}
}
