/*
 * Shows a read-only dialog of system information. The constructor fills text fields with the OS
 * version, program folder, database server and IP, database names, and data, settings, config,
 * export and log paths. The Loaded handler then attaches context menus to those fields. Each menu
 * has a copy item, and most add an item that passes the field's current text to explorer.exe, so
 * the fields must be filled before Loaded runs. Two click handlers build tab-separated
 * customer/database lists, which need a login, and send them to a printed grid.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BureauServer.BusinessObjects;
using BureauServer.Helpers;
using Bureau.ExternalAppControl;
using Bureau.KlientDLL;
using Util;
using Util.DataClasses;
using Util.Diagnostics;
using Util.SystemUtil;
using WPFUtil.Dialog;
using WPFUtil.Enums;
using WPFUtil.Message;

namespace Bureau.Dialogs
{
	/// <summary>
	/// Interaction logic for SystemInformationDialog.xaml
	/// </summary>
	public partial class SystemInformationDialog : Dialog
	{
		public SystemInformationDialog()
		{
			try
			{
				this.InitializeComponent();

				// When the app is not running, the dialog keeps only its XAML content and all
				// fields stay empty.
				if (!App.IsRunning)
					return;

				this.operationSystem.Text = new WinVersion().GetVersionInfo();

				this.programPath.Text = BureauServer.AppDirUtil.ProgramFileDirectory;

				NetworkUtility networkUtility = new NetworkUtility();
				// Shows the server instance, then " - ", then the first IP address resolved for
				// the database machine name.
				this.databaseServer.Text = App.CurrentSession.DatabaseServerInstance + " - " + networkUtility.GetFirstIPAddressFromName(App.CurrentSession.DatabaseMachineName);
				// Stays empty when not logged in, and this empty value also feeds the local
				// database name below.
				string databaseName = string.Empty;
				if (App.IsLoggedIn)
					databaseName = App.CurrentSession.DatabaseName;
				this.databaseName.Text = databaseName;

				if (App.CheckOutPossible)
				{
					// The local name is the database name, a '$', then the server name with each
					// backslash turned into '$'. For example, "Db1" on "HOST\SQL" gives
					// "Db1$HOST$SQL".
					this.localDatabaseName.Text = string.Format("{0}${1}", databaseName, BureauServer.AppInfo.ServerDatabaseServer.Replace('\\', '$'));
				}
				else
				{
					this.localDatabaseLabel.Visibility = Visibility.Collapsed;
					this.localDatabaseName.Visibility = Visibility.Collapsed;
				}

				if (App.IsLoggedIn)
					this.dataFolder.Text = App.CurrentSession.DataDirectoryInfo.BureauDataDirectory;
				else
					this.dataFolder.Text = string.Empty;

				this.iniPath.Text = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);

				// PerUserRoamingAndLocal resolves to the per-user local config file for this
				// executable, and only its path is shown.
				Configuration configuration = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal);
				this.userConfigPath.Text = configuration.FilePath;

				this.exportedFilesPath.Text = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

				// The log folder is the "Branelia" subfolder of the roaming application data folder
				// shown as the settings folder.
				this.loggPath.Text = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Branelia");
            }
            catch (Exception exception)
			{
				// Shows the exception before rethrowing it, so a failed construction still reaches
				// the caller.
				Debug.ExceptionAlert(exception);
				throw exception;
			}
		}

		private void SystemInformationDialog_Loaded(object sender, RoutedEventArgs e)
		{
			if (!App.IsRunning)
				return;

			// One menu instance, holding only the copy item, is shared by the four non-path
			// fields.
			var copyDataContexMenu = new ContextMenu();
			copyDataContexMenu.Items.Add(CreateCopyMenuItem());
			this.operationSystem.ContextMenu = copyDataContexMenu;
			this.databaseServer.ContextMenu = copyDataContexMenu;
			this.databaseName.ContextMenu = copyDataContexMenu;
			this.localDatabaseName.ContextMenu = copyDataContexMenu;

			// Each path field gets its own menu, because the open item stores the field's text as
			// it is at load time. Later changes to the text do not reach the menu.
			this.programPath.ContextMenu = CreateOpenMenu(this.programPath.Text);
			this.dataFolder.ContextMenu = CreateOpenMenu(this.dataFolder.Text);
			this.iniPath.ContextMenu = CreateOpenMenu(this.iniPath.Text);
			this.exportedFilesPath.ContextMenu = CreateOpenMenu(this.exportedFilesPath.Text);
			this.loggPath.ContextMenu = CreateOpenMenu(this.loggPath.Text);
			// The config file path goes to explorer.exe through the same handler as the folders,
			// with only a different header.
			this.userConfigPath.ContextMenu = CreateOpenFileMenu(this.userConfigPath.Text);
			this.securityLink.ContextMenu = CreateOpenSecurityCenterMenu();
		}

		private ContextMenu CreateOpenMenu(string url)
		{
			var openMenu = new ContextMenu { Items = { CreateCopyMenuItem() } };

			var openCatalogMenuItem = new MenuItem();
			openCatalogMenuItem.Header = "Öppna mapp";
			openCatalogMenuItem.CommandParameter = url;
			openCatalogMenuItem.Click += this.OpenCatalog_Click;

			openMenu.Items.Add(openCatalogMenuItem);

			return openMenu;
		}

		private ContextMenu CreateOpenFileMenu(string url)
		{
			var openMenu = new ContextMenu { Items = { CreateCopyMenuItem() } };

			var openCatalogMenuItem = new MenuItem();
			openCatalogMenuItem.Header = "Öppna fil";
			openCatalogMenuItem.CommandParameter = url;
			openCatalogMenuItem.Click += this.OpenCatalog_Click;

			openMenu.Items.Add(openCatalogMenuItem);

			return openMenu;
		}

		private ContextMenu CreateOpenSecurityCenterMenu()
		{
			var openMenu = new ContextMenu { Items = { CreateCopyMenuItem() } };

			var openCatalogMenuItem = new MenuItem();
			openCatalogMenuItem.Header = "Öppna Säkerhetscenter";
			openCatalogMenuItem.Click += this.OpenSecutityCenter_Click;

			openMenu.Items.Add(openCatalogMenuItem);

			return openMenu;
		}

		private MenuItem CreateCopyMenuItem()
		{
			var menuItem = new MenuItem();
			// Relies on WPF's built-in Copy command, so no click handler is attached here.
			menuItem.Command = ApplicationCommands.Copy;
			menuItem.Header = "Kopiera";
			return menuItem;
		}


		private void OpenSecutityCenter_Click(object sender, RoutedEventArgs e)
		{
			// Starts the Windows Control Panel with the Security Center applet.
			System.Diagnostics.Process.Start("control.exe", "wscui.cpl");
		}

		private void OpenCatalog_Click(object sender, RoutedEventArgs e)
		{
			// The path comes from the CommandParameter set by CreateOpenMenu or
			// CreateOpenFileMenu.
			var menuItem = sender as MenuItem;
			var url = menuItem.CommandParameter as string;
			System.Diagnostics.Process.Start("explorer.exe", url);
		}

		private void OK_Click(object sender, RoutedEventArgs e)
		{
			this.CloseDialog(DialogResult.OK);
		}

		/// <summary>
		/// Adds no checks of its own and only reports the base result.
		/// </summary>
		public override bool PLQueryChange(object sender, RoutedEventArgs e)
		{
			if (!base.PLQueryChange(sender, e))
				return false;

			return true;
		}

		public override void PLChange(object sender, RoutedEventArgs e)
		{
			base.PLChange(sender, e);
		}

		/// <summary>
		/// The dialog has nothing to recalculate.
		/// </summary>
		public override void PLRecalc(object sender, EventArgs e) { }

		private void salaryDatabasesInfo_Click(object sender, RoutedEventArgs e)
		{
			if (App.IsLoggedIn)
			{
				// Returns the payroll databases for the current database as text, with "<Kund
				// saknas>" passed in as a second argument.
				StringBuilder info = DatabaseInfoHelper.GetLon600Databases(App.CurrentSession.DatabaseName, "<Kund saknas>");

				// Create column definition for print grid.
				var coldefs = new List<ColDef> {
					new ColDef { Hdr = "Kundnummer", Width = 215 },
					new ColDef { Hdr = "Lönedatabasnamn", Width = 385 }
				};

				string data = info.ToString();
				// Converts CRLF line breaks to single '\n' before printing, the same way as the
				// accounting list below.
				data = data.Replace("\r\n", "\n");

				// The two column definitions above must match the tab-separated fields in each
				// line.
				Print.PrintDataGrid(coldefs, data, false, "Lönedatabaser", "#ordning#", string.Empty, string.Empty, string.Empty, "Antal: %d", false, string.Empty, Print.OutputDeviceEnum.Printer, true);
			}
			else
			{
				WPFUtil.Message.Message.Error("Du måste vara inloggad för att se lönedatabaserna.");
				return;
			}
		}

		private void bravarelDatabasesInfo_Click(object sender, RoutedEventArgs e)
		{
			if (App.IsLoggedIn)
			{
				List<CustomerApplicationData> companySystemData = null;
				try
				{
					// If the server call fails, the user sees an error, the exception is traced,
					// and nothing is printed.
					companySystemData = App.BureauServerAPI.CustomerApplicationsData.GetCustomerApplicationDataList();
				}
				catch (Exception ex)
				{
					WPFUtil.Message.Message.Error("Fel vid databasanrop");
					Trace.ExceptionWrite("Fel vid databasanrop:\n", ex);
					return;
				}

				StringBuilder info = new StringBuilder();

				// Sorts by Application ascending, then by customer number using an ordinal,
				// case-insensitive comparison. For example, (1,"b"), (1,"A"), (0,"z") becomes
				// (0,"z"), (1,"A"), (1,"b").
				companySystemData.Sort((c1, c2) => c1.Application > c2.Application ? 1 : c1.Application == c2.Application ? string.Compare(c1.Customer.CustomerNo, c2.Customer.CustomerNo, StringComparison.OrdinalIgnoreCase) : -1);

				foreach (var applicationData in companySystemData)
				{
					string companyDatabaseName = string.Empty;
					ExternalAppControl.ExternalAppControl.ExternalAppOperationStatus appOpStatus = ExternalAppControl.ExternalAppControl.GetCompanySystemInfo(applicationData, out companyDatabaseName);

					if(!appOpStatus.IsOperationOK)
					{
						// On failure the error text takes the place of the database name, so the
						// customer still gets a row.
						companyDatabaseName = appOpStatus.ErrorText;
						Trace.WriteRaw("Error in SystemInformationDialog operation: bravarelDatabasesInfo_Click: " + appOpStatus.ErrorText);
					}

					// The tab separates the customer number column from the database name column
					// defined below.
					info.AppendLine(string.Format("{0}\t{1}", applicationData.Customer.CustomerNo, companyDatabaseName));
				}

				// Create column definition for print grid.
				var coldefs = new List<ColDef> {
					new ColDef { Hdr = "Kundnummer", Width = 110 },
					new ColDef { Hdr = "Redovisningsdatabasnamn", Width = 490 }
				};

				string data = info.ToString();
				data = data.Replace("\r\n", "\n");

				Print.PrintDataGrid(coldefs, data, false, "Redovisningsdatabaser", "#ordning#", string.Empty, string.Empty, string.Empty, "Antal: %d", false, string.Empty, Print.OutputDeviceEnum.Printer, true);
			}
			else
			{
				WPFUtil.Message.Message.Error("Du måste vara inloggad för att se Redovisningsdatabaserna.");
				return;
			}
		}
	}
}
