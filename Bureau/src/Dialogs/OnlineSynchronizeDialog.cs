/*
 * Lists synchronization log files from the sync log folder in a read-only grid and opens a file's
 * text in a log dialog on double-click. The constructor builds the columns and fills ItemsSource
 * once. FillSyncLogList takes each row's date, status and sign from the file name itself, so the
 * grid depends on the naming scheme of the files in that folder.
 */
namespace Bureau.Dialogs {
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Input;

	using Bureau.BureauUtil;

	using WPFUtil.Message;
	using WPFUtil.DataGrid;
	using WPFUtil.Enums;
	using WPFUtil.CommonDialogs;
	using WPFUtil.Dialog;

	using Util;
	using Util.CommonDialogSupport;
	using Util.DataTypeExtension;
	using Util.DataTypes;
	using Util.Diagnostics;

	/// <summary>
	/// Interaction logic for OnlineSynchronizeDialog.xaml.
	/// </summary>
	public partial class OnlineSynchronizeDialog : Dialog {
		/// <summary>
		/// One grid row; its property names must match the Fld strings in SyncFldList, because the
		/// columns bind by name.
		/// </summary>
		public class SynchronizeInfo {
			private string _logDate;
			private string _logSign;
			private string _logStatus;
			private string _logFile;

			public string LogDate { get { return _logDate; } set { _logDate = value; } }
			public string LogSign { get { return _logSign; } set { _logSign = value; } }
			public string LogStatus { get { return _logStatus; } set { _logStatus = value; } }
			public string LogFile { get { return _logFile; } set { _logFile = value; } }
		}

		public List<SynchronizeInfo> SyncList;
		private List<ListFieldEntry> SyncFldList;

		public OnlineSynchronizeDialog() {
			try {
				InitializeComponent();

				if (!App.IsRunning || HelpUtil.IsDuringGenerateHelpIdFile) {
					return;
				}

				// The grid is display-only: columns are defined explicitly and the user can
				// neither add, delete nor reorder them.
				SyncDataGrid.AutoGenerateColumns = false;
				SyncDataGrid.CanUserAddRows = false;
				SyncDataGrid.CanUserDeleteRows = false;
				SyncDataGrid.CanUserReorderColumns = false;
				SyncDataGrid.ToolTip = "Dubbelklicka för att öppna filen.";
				SyncDataGrid.ContextMenu = new ContextMenu();

				// Each Fld value names a SynchronizeInfo property, so renaming either side leaves
				// that column empty.
				SyncFldList = new List<ListFieldEntry> {
					new ListFieldEntry { Hdr = "Datum/klockslag", Fld = "LogDate", PixWidth = 150, ReadOnly = true },
					new ListFieldEntry { Hdr = "Sign", Fld = "LogSign", PixWidth = 50, ReadOnly = true },
					new ListFieldEntry { Hdr = "Status", Fld = "LogStatus", PixWidth = 60, ReadOnly = true },
					new ListFieldEntry { Hdr = "Loggfil", Fld = "LogFile", PixWidth = 265, ReadOnly = true }
				};

				WPFUtil.DataGrid.Columns.Add(SyncDataGrid, SyncFldList);

				SyncDataGrid.ItemsSource = FillSyncLogList();
			}
			catch(Exception excp) {
				Debug.ExceptionAlert(excp);
				throw excp;
			}
		}

		private void OnlineSynchronizeDialog_Loaded(object sender, RoutedEventArgs e) {
			if (!App.IsRunning) {
				return;
			}
		}

		/// <summary>
		/// Each file name must have exactly four space-separated parts: date, time, status and sign
		/// plus extension. For example, "D T S X.log" gives LogDate "D T", LogStatus "S" and
		/// LogSign "X".
		/// </summary>
		private List<SynchronizeInfo> FillSyncLogList() {
			List<SynchronizeInfo> list = new List<SynchronizeInfo>();
			String[] files = System.IO.Directory.GetFiles(OnlineUtil.GetSyncLogPath());

			// för senast skrivna loggfil först
			Array.Reverse(files);

			foreach (string filePath in files) {
				SynchronizeInfo synchInfo = new SynchronizeInfo();
				// Only the name relative to the log folder is kept; the double-click handler later
				// combines it with the folder again to open the file.
				synchInfo.LogFile = filePath.Replace(OnlineUtil.GetSyncLogPath() + @"\", string.Empty);

				string[] parts = synchInfo.LogFile.Split(' ');
				// At the first name without four parts an error is shown and the loop stops, so
				// rows added before it remain and all later files are left out.
				if (parts.Count() != 4) {
					Message.Error("Ett eller flera filnamn har ändrats och listan med loggfiler är ofullständig.");
					break;
				}

				synchInfo.LogDate = parts[0] + " " + parts[1];
				synchInfo.LogStatus = parts[2];
				// Cutting at the last '.' drops the extension from the sign.
				synchInfo.LogSign = parts[3].Remove(parts[3].LastIndexOf('.'));

				list.Add(synchInfo);
			}

			return list;
		}

		/// <summary>
		/// Reads the chosen file line by line into a LogMessage and opens the log dialog only if
		/// some text was read. Any exception while reading is shown as an error message rather than
		/// passed on.
		/// </summary>
		private void SyncDatagridRow_MouseDoubleClick(Object sender, MouseButtonEventArgs e) {
			DataGrid dg = sender as DataGrid;

			if (dg != null && dg.CurrentItem != null) {
				SynchronizeInfo synchInfo = dg.CurrentItem as SynchronizeInfo;

				try {
					LogMessage logMessage = new LogMessage();
					System.IO.StreamReader sr = new System.IO.StreamReader(System.IO.Path.Combine(OnlineUtil.GetSyncLogPath(), synchInfo.LogFile));
					string line = sr.ReadLine();

					while (line != null) {
						logMessage.Append(line);
						line = sr.ReadLine();
					}

					sr.Close();

					if (logMessage.Log.Length > 0) {
						LogMessageDialog dlg = new LogMessageDialog(logMessage) { ButtonOKText = "Stäng" };
						dlg.ShowDialog(this);
					}
				}
				catch(Exception excp) {
					Message.Error(excp.ToString());
				}
			}
		}

		private void OK_Click(object sender, RoutedEventArgs e) {
			CloseDialog(DialogResult.OK);
		}

		/// <summary>
		/// Defers entirely to the base class; the dialog adds no checks of its own.
		/// </summary>
		public override bool PLQueryChange(object sender, RoutedEventArgs e) {
			if (!base.PLQueryChange(sender, e)) {
				return false;
			}

			return true;
		}

		public override void PLChange(object sender, RoutedEventArgs e) {
			base.PLChange(sender, e);
		}

		/// <summary>
		/// Nothing here needs recalculation.
		/// </summary>
		public override void PLRecalc(object sender, EventArgs e) {
		}
	}
}
