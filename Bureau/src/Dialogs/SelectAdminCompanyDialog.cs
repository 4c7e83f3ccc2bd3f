/*
 * Lets the user pick an admin company from a folder. The company list comes from KlientInterop as
 * newline-separated lines, each holding a name and a directory separated by a tab, and is shown in
 * a grid whose first row is a "no company" placeholder. Setting CurrentDirectory reloads the list
 * and recomputes the row to preselect, which the Loaded handler applies after adding the columns.
 * OK validates the chosen path through KlientInterop unless the placeholder row is selected.
 * Static helpers turn a stored company path back into its display name.
 */
namespace Bureau.Dialogs {
	using System;
	using System.IO;
	using System.Linq;
	using System.Windows;
	using System.Collections.Generic;
	using System.Windows.Controls;

	using WinFormsUtil.CommonDialogs;

	using WPFUtil.DataGrid;
	using WPFUtil.Dialog;
	using WPFUtil.Enums;

	using BureauServer.BusinessObjects;

	using Util;
	using Util.Diagnostics;
	using Util.Assembly;
	using Util.DataTypeExtension;

	using BureauInterop.Klient;

	/// <summary>
	/// Interaction logic for SelectAdminCompanyDialog.xaml.
	/// </summary>
	public partial class SelectAdminCompanyDialog : Dialog {
		/// <summary>
		/// One grid row, bound by the column Fld names; an empty DirectoryName marks the
		/// placeholder row.
		/// </summary>
		public class AdminCompanyEntry {
			private string _companyName;
			private string _directoryName;

			public AdminCompanyEntry(string companyName, string directory) {
				CompanyName = companyName;
				DirectoryName = directory;
			}

			public string CompanyName { get { return _companyName; } set { _companyName = value; } }
			public string DirectoryName { get { return _directoryName; } set { _directoryName = value; } }
		}

		List<ListFieldEntry> selectCompanyFldList;

		private string _currentDirectory;
		/// <summary>
		/// Assigning this refreshes the path text, calls KlientInterop to reload the grid and
		/// overwrites _selectedIx, so each assignment replaces the rows and the preselection.
		/// </summary>
		public string CurrentDirectory {
			set {
				_currentDirectory = value;
				CurrentDirectoryText.Text = CurrentDirectory;
				SelectCompanyDataGrid.ItemsSource = GetAdminCompanies(CurrentDirectory, _startCompanyDirectory, ref _selectedIx);
			}
			get { return _currentDirectory; }
		}

		/// <summary>
		/// OK is enabled only while some row is selected.
		/// </summary>
		private void EnableCtrls() {
			buttonOK.IsEnabled = SelectCompanyDataGrid.SelectedIndex != -1;
		}

		private string _startCompanyDirectory;
		/// <summary>
		/// -1 means no matching company was found; Loaded then falls back to row 0, the
		/// placeholder.
		/// </summary>
		private int _selectedIx = -1;

		public SelectAdminCompanyDialog(BureauServer.BusinessObjects.Bureau BureauIn) {
			try {
				InitializeComponent();

				if (!App.IsRunning || BureauUtil.HelpUtil.IsDuringGenerateHelpIdFile) {
					return;
				}

				SelectCompanyDataGrid.SelectionChanged += new SelectionChangedEventHandler(SelectCompanyDataGrid_SelectionChanged);
				SelectCompanyDataGrid.AutoGenerateColumns = false;

				string startCompanyPath = string.Empty;

				if (!BureauIn.CompanyPathAdmin.IsEmpty()) {
					// The stored path is split into the folder to list and the company directory
					// to preselect. For a company folder C:\A\B, startCompanyPath becomes C:\A and
					// _startCompanyDirectory becomes B.
					string startCompanyPathTemp = Path.GetDirectoryName(Path.GetFullPath(BureauIn.CompanyPathAdmin).AppendToResult(string.Empty, @"\"));
					startCompanyPath = Path.GetDirectoryName(startCompanyPathTemp);
					_startCompanyDirectory = Path.GetFileName(startCompanyPathTemp);
				}
				else {
					startCompanyPath = string.Empty;
					_startCompanyDirectory = string.Empty;
				}

				// Without a stored company path, the listing starts in the default folder from the
				// registry.
				if (startCompanyPath.IsEmpty()) {
					CurrentDirectory = BureauSettingsDialog.GetRegistryKeyAdmin("DefaultCompanyPath");
				}
				else {
					CurrentDirectory = startCompanyPath;
				}

				// Enable controls
				EnableCtrls();
			}
			catch(Exception excp) {
				Debug.ExceptionAlert(excp);
				throw excp;
			}
		}

		/// <summary>
		/// Returns empty when nothing or the placeholder row is selected; otherwise returns the
		/// company directory joined to CurrentDirectory.
		/// </summary>
		public string GetSelectedCompanyPathAdmin() {
			if (SelectCompanyDataGrid.SelectedIndex == -1) {
				return string.Empty;
			}

			AdminCompanyEntry selectedCompany = SelectCompanyDataGrid.SelectedValue as AdminCompanyEntry;

			if (selectedCompany.DirectoryName.IsEmpty()) {
				return string.Empty;
			}

			return Path.Combine(CurrentDirectory, selectedCompany.DirectoryName);
		}

		public string GetSelectedCompanyName() {
			if (SelectCompanyDataGrid.SelectedIndex == -1) {
				return string.Empty;
			}

			AdminCompanyEntry selectedCompany = SelectCompanyDataGrid.SelectedValue as AdminCompanyEntry;

			return selectedCompany.CompanyName;
		}

		protected void SelectCompanyDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e) {
			EnableCtrls();
		}

		/// <summary>
		/// True only when the last backslash-separated segment is not empty: "C:\A\B" gives true,
		/// and "C:\A\" gives false.
		/// </summary>
		public static bool IsCompanySelected(string companyPath) {
			if (companyPath.IsEmpty()) {
				return false;
			}

			string[] directoryParts = companyPath.Split('\\');

			return directoryParts[directoryParts.Count() - 1] != string.Empty;
		}

		public static string GetAdminCompanyName(string companyPath) {
			if (companyPath.IsEmpty()) {
				return "<Inget företag valt>";
			}

			// Uses the same split as the constructor. startCompanyDirectory stays null, so no
			// preselection is computed.
			companyPath = Path.GetDirectoryName(Path.GetFullPath(companyPath).AppendToResult(string.Empty, @"\"));
			string directory = Path.GetDirectoryName(companyPath);
			string company = Path.GetFileName(companyPath);
			string startCompanyDirectory = null;
			int selectedIx = -1;

			List<AdminCompanyEntry> list = GetAdminCompanies(directory, startCompanyDirectory, ref selectedIx);

			if (list == null) {
				Trace.Write("GetAdminCompanyName failed: list is null.");
				return string.Empty;
			}

			// Returns the name of the first entry whose directory matches the company folder under
			// StrEq, or empty if none matches.
			foreach(AdminCompanyEntry companyIter in list) {
				if (!companyIter.DirectoryName.StrEq(company)) {
					continue;
				}

				return companyIter.CompanyName;
			}

			return string.Empty;
		}

		/// <summary>
		/// Resets selectedIx and returns an empty list without the placeholder if KlientInterop
		/// throws or returns nothing. Otherwise the placeholder is row 0 and the n-th returned line
		/// maps to index n. For example, "N1\tdirA\nN2\tdirB" with startCompanyDirectory "dirB"
		/// yields the rows placeholder, N1 and N2, with selectedIx 2. Lines without exactly one tab
		/// add no row.
		/// </summary>
		private static List<AdminCompanyEntry> GetAdminCompanies(string directory, string startCompanyDirectory, ref int selectedIx) {
			List<AdminCompanyEntry> companyList = new List<AdminCompanyEntry>();
			selectedIx = -1;

			string companies;

			try {
				Trace.Write("GetAdminCompanies start ...");
				companies = KlientInterop.GetAdminCompanies(AssemblyInfo.EntryAssemblyProduct, directory);
				Trace.Write("GetAdminCompanies done return companies: " + companies);
			}
			catch(Exception excp) {
				Trace.Write("GetAdminCompanies exception:" + excp.Message);
				Debug.ExceptionAlert(excp);
				return companyList;
			}

			if (companies.IsEmpty()) {
				return companyList;
			}

			string[] listCompanies = companies.Split('\n');
			int companyIx = 1;
			companyList.Add(new AdminCompanyEntry("<Inget företag valt>", ""));

			foreach(string companyDirectory in listCompanies) {
				string[] nameAndDirectory = companyDirectory.Split('\t');

				if (nameAndDirectory.Length == 2) {
					if (startCompanyDirectory != null && startCompanyDirectory.StrEq(nameAndDirectory[1])) {
						selectedIx = companyIx;
					}
					companyList.Add(new AdminCompanyEntry(nameAndDirectory[0], nameAndDirectory[1]));
				}

				companyIx++;
			}

			return companyList;
		}

		private void SelectAdminCompanyDialog_Loaded(object sender, RoutedEventArgs e) {
			try {
				if (!App.IsRunning) {
					return;
				}

				// The columns are added here, so the preselection below takes effect only once
				// they exist.
				selectCompanyFldList = new List<ListFieldEntry> {
					new ListFieldEntry { Hdr = "Företag", Fld = "CompanyName", PixWidth = 150, ReadOnly = true },
					new ListFieldEntry { Hdr = "Katalog", Fld = "DirectoryName", PixWidth = 150, ReadOnly = true }
				};

				WPFUtil.DataGrid.Columns.Add(SelectCompanyDataGrid, selectCompanyFldList);
				SelectCompanyDataGrid.SelectedIndex = _selectedIx;

				if (SelectCompanyDataGrid.SelectedIndex == -1) {
					SelectCompanyDataGrid.SelectedIndex = 0;
				}
			}
			catch(Exception excp) {
				Debug.ExceptionAlert(excp);
				throw excp;
			}
		}

		private void OK_Click(object sender, RoutedEventArgs e) {
			// Row 0 is the placeholder and closes with OK without validation. An invalid path
			// returns early, so the dialog stays open.
			if (SelectCompanyDataGrid.SelectedIndex != 0) {
				Trace.Write("IsValidAdminCompanyPath start ...");
				string companyPath = GetSelectedCompanyPathAdmin();

				if (!KlientInterop.IsValidAdminCompanyPath(AssemblyInfo.EntryAssemblyProduct, companyPath)) {
					Trace.Write("IsValidAdminCompanyPath done. Path:" + companyPath + " returns error");
					return;
				}
				else {
					Trace.Write("IsValidAdminCompanyPath done Path:" + companyPath + " returns OK");
				}
			}

			CloseDialog(WPFUtil.Enums.DialogResult.OK);
		}

		/// <summary>
		/// The folder browser starts in CurrentDirectory, or in the registry default if that is
		/// empty. Confirming goes through the CurrentDirectory setter, which reloads the list.
		/// </summary>
		private void SelectDir_Click(object sender, RoutedEventArgs e) {
			FolderBrowserDialog dlg = new FolderBrowserDialog();

			dlg.Description = "Välj katalog:";

			if (CurrentDirectory.IsEmpty()) {
				dlg.SelectedPath = BureauSettingsDialog.GetRegistryKeyAdmin("DefaultCompanyPath");
			}
			else {
				dlg.SelectedPath = CurrentDirectory;
			}

			if (dlg.ShowDialog() == WinFormsUtil.CommonDialogs.DialogResult.OK) {
				CurrentDirectory = dlg.SelectedPath;
			}
		}

		/// <summary>
		/// Defers entirely to the base class.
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
