/*
 * Runs the login dialog. It lists server or checked-out bureau databases in a combo box and
 * preselects one. It then checks the database version, signature and password, licence count and
 * data directory, and takes a multi-user login lock. The dialog closes with OK only when every
 * check passes. The radio buttons set LoginType, and PLRecalc then re-initialises App's server API
 * and swaps the combo's ItemsSource between the server and local lists. Choosing an old-format
 * database converts it instead of logging in, with a staged rollback on failure. Any close other
 * than a successful OK resets App's shared session data.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Bureau.BureauUtil;
using Bureau.Settings;
using BureauInterop.Klient;
using BureauServer;
using BureauServer.BusinessObjects;
using BureauServer.ConvertDatabase;
using BureauServer.Helpers;
using Util;
using Util.CommonDialogSupport;
using Util.Diagnostics;
using Util.IO;
using Util.DataTypeExtension;
using WPFUtil.DBFieldSupport;
using WPFUtil.Message;
using WPFUtil.Dialog;
using WPFUtil.CommonDialogs;

namespace Bureau.Dialogs
{
	/// <summary>
	/// Interaction logic for LoginDialog.xaml
	/// </summary>
	public partial class LoginDialog : Dialog
	{
		/// <summary>
		/// Records how far a conversion got, so the failure handler in ConvertOldDatabase can undo
		/// the steps in reverse. Each rollback branch moves step one value back and then falls into
		/// the next branch.
		/// </summary>
		private enum ConvertStep
		{
			None,
			SQLBackupDone,
			CreateTablesDone,
			ConvertTablesDone,
			RenameSalaryDatabasesDone
		}

		/// <summary>
		/// Values take positions 0 to 6 because HandleOK_Click casts the integer from the
		/// login-lock call straight to this enum. LockOK must stay at 0, which is also what a
		/// single-user session casts.
		/// </summary>
		public enum LockStatus
		{
			LockOK,
			NoSignature,
			NoUsers,
			ExclusiveLocked,
			AlreadyLocked,
			DatabaseError,
			IllegalLockId
		}

		/// <summary>
		/// Set during OK handling to true when the chosen bureau has no program users; in that case
		/// an empty signature is accepted.
		/// </summary>
		private bool _emptyDatabase;
		public bool EmptyDatabase
		{
			get { return _emptyDatabase; }
			set { _emptyDatabase = value; }
		}

		/// <summary>
		/// Server or checked-out mode. The setter raises change notification for bound controls,
		/// but the database list is swapped only through PLRecalc.
		/// </summary>
		private LoginSettings.LoginTypeEnum loginType;
		public LoginSettings.LoginTypeEnum LoginType
		{
			get { return loginType; }
			set
			{
				loginType = value;
				OnPropertyChanged("LoginType");
			}
		}

		public bool ServerDatabaseIsSelected
		{
			get { return (LoginType == LoginSettings.LoginTypeEnum.Server); }
		}

		public bool HasLocalDatabases
		{
			get
			{
				return ((LocalDatabaseInfoList != null) && (LocalDatabaseInfoList.Count > 0));
			}
		}


		/// <summary>
		/// Server database list. After HandleDatabaseInfoList it ends with the more-information
		/// placeholder entry.
		/// </summary>
		private List<DatabaseInfoHelper.DatabaseInfo> _databaseInfoList;
		private List<DatabaseInfoHelper.DatabaseInfo> DatabaseInfoList
		{
			get { return _databaseInfoList; }
			set
			{
				_databaseInfoList = value;
				OnPropertyChanged("DatabaseInfoList");
			}
		}

		/// <summary>
		/// Checked-out databases read through the alternate server API. It has no placeholder entry
		/// and is empty when check-in/out isn't possible.
		/// </summary>
		private List<DatabaseInfoHelper.DatabaseInfo> _LocalDatabaseInfoList;
		private List<DatabaseInfoHelper.DatabaseInfo> LocalDatabaseInfoList
		{
			get { return _LocalDatabaseInfoList; }
			set
			{
				_LocalDatabaseInfoList = value;
				OnPropertyChanged("LocalDatabaseInfoList");
			}
		}

		/// <summary>
		/// Switches App to the alternate server API just long enough to read the database list,
		/// then switches back. The Init and Exit calls must stay paired around GetDatabases so
		/// later calls use the default API again.
		/// </summary>
		private List<DatabaseInfoHelper.DatabaseInfo> GetLocalDatabases()
		{
			bool getAsUser;
			List<DatabaseInfoHelper.DatabaseInfo> list = new List<DatabaseInfoHelper.DatabaseInfo>();

			if (AppInfo.IsCheckInOutPossible)
			{
				App.InitAltBureauServerAPI(false);
				list = DatabaseInfoHelper.GetDatabases(out getAsUser, false, false);
				App.ExitAltBureauServerAPI();
			}

			return list;
		}

		public LoginDialog(List<DatabaseInfoHelper.DatabaseInfo> databaseInfoList)
			: base()
		{
			try
			{
				InitializeComponent();

                // Stops here when the app isn't really running or help IDs are being generated, so
                // no database access happens in those cases.
                if (!App.IsRunning || HelpUtil.IsDuringGenerateHelpIdFile)
                    return;

                password.MaxLength = 20;

				HandleDatabaseInfoList(databaseInfoList, GetLocalDatabases());

				bureauCombo.DisplayMemberPath = "DisplayName";
				bureauCombo.SelectedValuePath = "DatabaseName";

				// Default to Server
				LoginType = LoginSettings.LoginTypeEnum.Server;

				// Update UI
				PLRecalc(rbServer, new EventArgs());

				// LoginType is set to Server just above, and PLRecalc with rbServer as sender
				// re-initialises the server API and shows the server list before the default
				// bureau is picked.
				DefaultSelectedBureau();

				DBFieldDataContext = this;
			}
			catch (Exception exc)
			{
				// Reports the failure, then rethrows so no half-built dialog is returned to the
				// caller.
				Debug.ExceptionAlert(exc);
				throw exc;
			}
		}

		/// <summary>
		/// Points the combo at the list for the current mode and reapplies the default selection,
		/// because the previous selection may not exist in the new list.
		/// </summary>
		private void ShowDatabases()
		{
			if (ServerDatabaseIsSelected)
			{
				bureauCombo.ItemsSource = DatabaseInfoList;
			}
			else
			{
				bureauCombo.ItemsSource = LocalDatabaseInfoList;
			}

			DefaultSelectedBureau();
		}

		/// <summary>
		/// Appends the placeholder entry to the passed server list, which changes the caller's list
		/// object. It then stores both lists and redisplays them. ItemsSource is cleared first so
		/// the combo isn't bound to the old list while the properties change.
		/// </summary>
		private void HandleDatabaseInfoList(List<DatabaseInfoHelper.DatabaseInfo> databaseInfoList, List<DatabaseInfoHelper.DatabaseInfo> localDatabaseInfoList)
		{
			bureauCombo.ItemsSource = null;

			// Add an item for "<More Information>" at the end of list

			DatabaseInfoHelper.DatabaseInfo moreInfo = new DatabaseInfoHelper.DatabaseInfo();

			moreInfo.BureauName = "<Mer information...>";
			// bureauCombo_SelectionChanged watches for this DatabaseName and opens the information
			// dialog instead of selecting a bureau.
			moreInfo.DatabaseName = "<MoreInformation>";
			moreInfo.Active = true;

			databaseInfoList.Add(moreInfo);
			DatabaseInfoList = databaseInfoList;
			LocalDatabaseInfoList = localDatabaseInfoList;
			ShowDatabases();
		}

		private void LoginDialog_Loaded(object sender, RoutedEventArgs e)
		{
			if (!App.IsRunning)
				return;

			// Prefills the last used signature. Focus goes to the signature box when it is empty,
			// otherwise straight to the password box.
			signature.Text = ((App) Application.Current).LocalSettings.LoginSettings.LastUsedSignature;

			if (signature.Text.IsEmpty())
			{
				signature.Focus();
			}
			else
			{
				password.Focus();
			}

			// Login with a checked out database?
			groupBoxLoginToServer.Visibility = AppInfo.IsCheckInOutPossible ? Visibility.Visible : Visibility.Collapsed;

			// Start options force one mode and disable the other radio button. Otherwise
			// checked-out mode is enabled only when local databases exist, and the dialog falls
			// back to Server when there are none.
			if (AppInfo.StartWithoutLocal)
			{
				LoginType = LoginSettings.LoginTypeEnum.Server;
				rbCheckedOut.IsEnabled = false;
			}
			else if (AppInfo.StartWithoutServer)
			{
				LoginType = LoginSettings.LoginTypeEnum.CheckedOut;
				rbServer.IsEnabled = false;
			}
			else
			{
				rbCheckedOut.IsEnabled = HasLocalDatabases;

				if ((!HasLocalDatabases) && (LoginType == LoginSettings.LoginTypeEnum.CheckedOut))
				{
					LoginType = LoginSettings.LoginTypeEnum.Server;
				}
			}
			// Runs again because LoginType may have changed above.
			PLRecalc(rbServer, new EventArgs());
		}

		/// <summary>
		/// A single DB command-line value wins; otherwise the last used database name is taken.
		/// Only the part before the first '$' is kept, and in checked-out mode the server name is
		/// appended with backslashes turned into '$'. Example: 'B1$X' with server 'SRV\SQL' gives
		/// 'B1' for Server and 'B1$SRV$SQL' for checked out.
		/// </summary>
		private void DefaultSelectedBureau()
		{
			string selectedBureau;
			Collection<string> CLDatabase = AppInfo.CommandLineArgs["DB"];

			if ((CLDatabase != null) && (CLDatabase.Count == 1))
			{
				selectedBureau = CLDatabase[0];
			}
			else
			{
				selectedBureau = LoginUtil.GetLastDatabaseName();
			}

			//Använd bara titlar före $
			if (!selectedBureau.IsEmpty())
			{
				selectedBureau = selectedBureau.Split('$')[0];
			}

			if (LoginType != LoginSettings.LoginTypeEnum.Server)
			{
				selectedBureau = string.Format("{0}${1}", selectedBureau, AppInfo.ServerDatabaseServer.Replace('\\', '$'));
			}

			// If no item has this value, nothing is selected and SelectedIndex becomes -1, which
			// the check below handles.
			bureauCombo.SelectedValue = selectedBureau;

			//övningsbolag ska alltid myntas
			DefaultInTrainingDatabase(selectedBureau);

			// In the server list, more than one item means at least one real database besides the
			// trailing placeholder, so the first item is chosen. A lone placeholder is never
			// auto-selected.
			if (bureauCombo.SelectedIndex == -1 && bureauCombo.Items.Count > 1)
			{
				bureauCombo.SelectedIndex = 0;
			}
		}

		/// <summary>
		/// Returns true only after the dialog has been closed with OK. The steps run in order:
		/// validate the selection, then either convert an old database or set the session's
		/// database name. Next it adds missing bureau fields, reads the bureau and checks its
		/// version, verifies the credentials and licence count, checks the data directory and takes
		/// the login lock. Checked-out mode additionally requires local mission data.
		/// </summary>
		private bool HandleOK_Click()
		{
			// Starts as NoSignature, so a failure before any lock attempt ends in the generic
			// wrong-signature-or-password message.
			LockStatus lockResult = LockStatus.NoSignature;

			if (bureauCombo.SelectedItem == null)
				return false;

			// Checked here too because the Return-key handler calls into this path, not only the
			// button.
			if (!buttonOK.IsEnabled)
				return false;

			bool ok = false;
			bool exitLogin = false;

			bool useOldDatabase = ((DatabaseInfoHelper.DatabaseInfo)bureauCombo.SelectedItem).OldDatabase;
			string selectedBureau = ((DatabaseInfoHelper.DatabaseInfo)bureauCombo.SelectedItem).DatabaseName;

			if (!App.BureauServerAPI.IsValidDatabase(selectedBureau))
			{
				Message.Error("Byrån finns inte."); return false;
			}

			// An old database is converted instead of opened. Login stops if the conversion fails;
			// on success selectedBureau is cleared.
			if (useOldDatabase)
			{
				if (!ConvertOldDatabase(selectedBureau))
					return false;

				// We don't want to open the converted bureau now...
				selectedBureau = null;
			}
			else
			{
				App.CurrentSession.SetDatabaseName(selectedBureau);
			}

			using (new WPFUtil.Cursor.WaitCursor())
			{
				App.BureauServerAPI.AddBureauFieldsIfNeededYYMMDD(App.CurrentSession.DatabaseName); // Must be handled before reading Bureau!

				// A null bureau is traced and skips the whole version switch, so ok stays false
				// and the NoSignature message follows.
				BureauServer.BusinessObjects.Bureau bureau = App.BureauServerAPI.Bureaus.Get(Guid.Empty);
				if (bureau == null)
				{
					Trace.Write("LoginDialog.HandleOK_Clicked: App.BureauServerAPI.Bureaus.Get(Guid.Empty) returned null");
				}

				if (bureau != null) // Fult, men vi har felrapport på NRE här :-(
				{
					ServerBLL.DBVersionEnum dbVersion = App.BureauServerAPI.CheckDBVersion(bureau.BureauId);

					// NotSupported and Newer end the login with exitLogin set, which suppresses
					// the lock-failure message. NotFullySupported only warns, then continues like
					// Current and Updateable.
					switch (dbVersion)
					{
						case ServerBLL.DBVersionEnum.NotSupported:
							Message.Error("Byrån är skapad med en så tidig betaversion att den inte längre går att använda.");
							exitLogin = true;
							break;
						case ServerBLL.DBVersionEnum.NotFullySupported:
						case ServerBLL.DBVersionEnum.Current:
						case ServerBLL.DBVersionEnum.Updateable:
							if (dbVersion == ServerBLL.DBVersionEnum.NotFullySupported)
							{
								Message.Warning("Byrån är skapad med en betaversion och konverteringen skapar inte alla index etc som en nyskapad byrå får.\nDu kan logga in i byrån men om du vill fortsätta jobba med byrån bör du ta en säkerhetskopia och sedan skapa en ny byrå utifrån säkerhetskopian.");
							}

							EmptyDatabase = !App.BureauServerAPI.ProgramUsers.HasProgramUsers(bureau.BureauId);

							// Continues with a non-empty signature, or with an empty one only when
							// the bureau has no program users. Example: an empty signature in a
							// bureau with users skips this block, lockResult stays NoSignature,
							// and the generic error is shown.
							if (!signature.Text.IsEmpty() || EmptyDatabase && signature.Text.IsEmpty())
							{
								// Null when the signature matches no user; a null user never sets
								// lockSigsOk.
								ProgramUser programUser = App.BureauServerAPI.ProgramUsers.GetProgramUserBySignature(bureau.BureauId, signature.Text);

								bool lockSigsOk = false;

								if (EmptyDatabase && signature.Text.IsEmpty())
								{
									// Inloggning med tom signatur i tom databas
									lockSigsOk = true;
								}
								else if (programUser != null)
								{
									// Accepted when the user is active and either the password
									// matches, or the password is empty and the user's Windows
									// user name equals the current one, ignoring case.
									if ((programUser.ProgramUserStatus == ProgramUser.ProgramUserStatusEnum.Active) &&
										 PasswordHelper.IsEqual(bureau, programUser, password.Password))
									{
										// Om man anger rätt signatur (används både för att logga in i databasen och byrå-appen)
										lockSigsOk = true;
									}
									else if (password.Password.IsEmpty() && (programUser.ProgramUserStatus == ProgramUser.ProgramUserStatusEnum.Active) && programUser.WindowsUserName.Equals(Environment.UserName, StringComparison.OrdinalIgnoreCase))
									{
										// Om man anger rätt windowsanvändare i datorn som man är inloggad i och lämnar tom lösenord framåt signaturen
										// (används endast för att logga in i byrå-appen och inte för databasen))
										lockSigsOk = true;
									}
								}

								// Kolla att kundnumret inte gör att man har för många aktiva medarbetare! (Se JIRA PSO-92). 
								if (lockSigsOk)
								{
									// Counts the bureau's program users and compares the count
									// with the licensed maximum. Going over it in a non-training
									// database shows a countdown query, and choosing Cancel ends
									// the login.
									int howManyProgramUsers = ((List<ProgramUser>)App.BureauServerAPI.ProgramUsers.GetProgramUsersByBureauId(bureau.BureauId, false)).Count;
									bool maxProgramUsers = (howManyProgramUsers > AppInfo.LicenseInfo.MaxUsers);

                                    // Kolla att inloggning inte sker i övningsbolag
                                    // Om kunden valt att ta bort alla anställda i kundens utbildningsbolag
                                    // tex (5000, 000001, 5050) kan man inte "rädda" kundanst genom att
                                    // logga in i det.
                                    bool trainingOk = DatabaseInfoHelper.IsTrainingDatabase(App.CurrentSession.DatabaseName);

                                    if (maxProgramUsers && !trainingOk)
									{
										MessageBoxResult differenceYesNo = Message.CountDownQuery(string.Format("Antalet medarbetare med statusen Aktiv medarbetare är större än antalet licenser som ni har. Ändra antalet aktiva medarbetare eller kontakta Ralverel 0000-00 00 01. Uppge ditt kundnr: {0}\n\nEfter att nedräkningen är klar kan du starta programmet genom att välja OK.", AppInfo.LicenseInfo.CustomerNo), Default.Title, 20);
										if (differenceYesNo == MessageBoxResult.Cancel)
										{
											lockSigsOk = false;
											exitLogin = true;
										}
									}
								}

								// Stored on the session before the directory check, even when the
								// earlier checks failed. The failure paths below call
								// ResetSessionData.
								App.CurrentSession.Bureau = bureau;
								App.CurrentSession.ProgramUser = programUser;

								string bureauDataDirectory = App.CurrentSession.DataDirectoryInfo.BureauDataDirectoryNoCreate;

								// A missing data directory is created only for a training
								// database. Otherwise login stops, and the missing-directory
								// handler shows its own error, which is why exitLogin is set.
								if ((!Directory.Exists(bureauDataDirectory)) &&
									(!CreateTrainingDataDirectoryIfMissing(App.CurrentSession.DatabaseName, bureauDataDirectory)))
								{
									// Kan inte öppna databasen om byråns datakatalog inte finns!
									ok = false;
									exitLogin = true;
									lockSigsOk = false;
									HandleBureauDataDirectoryMissing(selectedBureau, bureauDataDirectory, ServerDatabaseIsSelected);
								}
								else if (lockSigsOk)
								{
									// The interop database must be initialised before a lock is
									// requested. If that fails, the method returns at once.
									if (!ApplicationMainWindow.InitKlientDLLDatabase())
										return false;

									// An empty-signature login into an empty bureau counts as
									// LockOK and a null user as NoSignature. Otherwise multi-user
									// mode uses the interop lock result, and single-user mode
									// casts 0, which is LockOK.
									if ((programUser == null) && EmptyDatabase && signature.Text.IsEmpty())
										// Inloggning med tom signatur i tom databas
										lockResult = LockStatus.LockOK;
									else if (programUser == null)
										lockResult = LockStatus.NoSignature;
									else
										lockResult = (LockStatus)(App.IsMultiUser ? ApplicationMainWindow.KlientDLLInstance.UserLock_LoginLock(programUser.ProgramUserId) : 0);

									lockSigsOk = (lockResult == LockStatus.LockOK);
								}

								if (lockSigsOk) // ok
								{
									// Ctrl counts as the right Ctrl key, or the left one without
									// right Alt. This keeps AltGr, which Windows reports as left
									// Ctrl plus right Alt, from counting.
									bool ctrl = Keyboard.IsKeyDown(Key.LeftCtrl) && !Keyboard.IsKeyDown(Key.RightAlt) || Keyboard.IsKeyDown(Key.RightCtrl);
									bool shift = ((Keyboard.IsKeyDown(Key.LeftShift) || (Keyboard.IsKeyDown(Key.RightShift))));

									// A checked-out login needs local mission data for the user
									// unless Ctrl+Shift is held. Without it, the mode switches
									// back to Server and the dialog stays open.
									if ((LoginType == LoginSettings.LoginTypeEnum.CheckedOut) &&
										(!(ctrl && shift)) &&
										(!App.BureauServerAPI.CheckOuts.HasLocalMissionData(App.CurrentSession.ProgramUser.ProgramUserId)))
									{
										App.BureauServerAPI.ResetSessionData();
										Message.Info("Den utcheckade databasen innehåller inte någon kund. Logga in på servern för att arbeta.");
										LoginType = LoginSettings.LoginTypeEnum.Server;
										PLRecalc(rbServer, new EventArgs());
										return false;
									}

									ok = true;
									// Set before CloseDialog so Dialog_Closing doesn't treat this
									// close as a cancel and reset the session.
									_fixCloseWithOK = true;
									CloseDialog(WPFUtil.Enums.DialogResult.OK);
								}
							}
							break;

						case ServerBLL.DBVersionEnum.Newer:
							Message.Error("Byråns databas har uppdaterats till en senare version. Du måste installera en nyare version av programmet för att kunna logga in i byrån.");
							exitLogin = true;
							break;
					}
				}

				// Resets session data whenever the login didn't succeed or was ended.
				if (!ok || exitLogin)
				{
					App.BureauServerAPI.ResetSessionData();
				}

				// The lock-status message appears only for plain failures, because exitLogin cases
				// have already shown their own message.
				if (!ok && !exitLogin)
				{
					Trace.Write(string.Format("Login failed: lock={0}", lockResult));

					switch (lockResult)
					{
						case LockStatus.LockOK:
							break;
						case LockStatus.ExclusiveLocked:
							Message.Error("Byrån är för tillfället låst för inloggning. Försök igen om en stund.");
							signature.SelectAll();
							signature.Focus();
							break;
						case LockStatus.AlreadyLocked:
							Message.Error(string.Format("Inloggningen misslyckades på grund av att signaturen '{0}' redan är inloggad.", signature.Text));
							signature.SelectAll();
							signature.Focus();
							break;
						case LockStatus.DatabaseError:
						case LockStatus.IllegalLockId:
						// NoSignature, NoUsers, DatabaseError and IllegalLockId all end here with
						// the generic message and focus on the password.
						default:
							Message.Error("Felaktig signatur eller fel lösenord.");
							password.SelectAll();
							password.Focus();
							break;
					}
				}
			}

			return ok;
		}

		/// <summary>
		/// Returns false for an empty or non-training name. For a training database it creates the
		/// directory, logs any error, and returns whether the directory exists afterwards.
		/// </summary>
		public static bool CreateTrainingDataDirectoryIfMissing(string databaseName, string bureauDataDirectory)
		{
			if (databaseName.IsEmpty() ||
				!DatabaseInfoHelper.IsTrainingDatabase(databaseName))
			{
				return false;
			}

			try
			{
				Directory.CreateDirectory(bureauDataDirectory);

				Trace.Write(string.Format("Övningsbolagets datakatalog '{0}' saknades och har skapats.", bureauDataDirectory));
			}
			catch (Exception e)
			{
				Trace.ExceptionWrite(string.Format("Det gick inte att skapa övningsbolagets datakatalog '{0}'", bureauDataDirectory), e);
			}
			return Directory.Exists(bureauDataDirectory);
		}

		/// <summary>
		/// Reports the missing directory. When Ctrl+Shift is held and a server database is
		/// selected, it offers to use the default folder under the server base data directory.
		/// Confirming clears the stored DataPath and resets the session's directory info, so that
		/// default path is used from then on.
		/// </summary>
		public static void HandleBureauDataDirectoryMissing(string databaseName, string bureauDataDirectory, bool serverDatabaseIsSelected)
		{
			string error = string.Format("Kan inte öppna byrån.\n\nByråns datakatalog '{0}' saknas.", bureauDataDirectory);
			Trace.Write(error);
			Message.Error(error);

			bool ctrl = Keyboard.IsKeyDown(Key.LeftCtrl) && !Keyboard.IsKeyDown(Key.RightAlt) || Keyboard.IsKeyDown(Key.RightCtrl);
			bool shift = (Keyboard.IsKeyDown(Key.LeftShift) || (Keyboard.IsKeyDown(Key.RightShift)));

			if (ctrl && shift)
			{
				if (serverDatabaseIsSelected)
				{
					// Ta reda på sökvägen som kan ha använts i tidigare DB-design:
					string bureauDataDirectoryDBDesign1 = System.IO.Path.Combine(AppInfo.AppDirUtil.ServerBaseDataDirectory, databaseName);

					// Asked only when the default path differs from the current one; the query
					// defaults to Cancel.
					if ((!bureauDataDirectoryDBDesign1.StrEq(bureauDataDirectory)) &&
						(Message.Query(string.Format(
							"Sökvägen till byråns datakatalog har tidigare varit '{0}'." +
														 " Lämpligast är att byråns datakatalog istället flyttas till '{1}'." +
														 "\n\nOm du väljer att lägga data i datakatalogen '{1}' så måste denna nya inställning " +
														 "lagras i byråns databas. Tryck OK för att göra det eller Avbryt för att återgå.",
													 bureauDataDirectory,
													 bureauDataDirectoryDBDesign1),
							MessageBoxButton.OKCancel, MessageBoxResult.Cancel
						) == System.Windows.MessageBoxResult.OK)
						)
					{
						((Galbemex_BureauAppSettings)App.CurrentSession.Galbemex_BureauAppSettings).DataPath = "";

						App.CurrentSession.ResetDataDirectoryInfo();

						string message = string.Format("Uppgiften om byråns datakatalog har ändrats. Nordexa Byråstöd förväntar sig från och med nu att byråns datakatalog är '{0}'. Om byråns datakatalog finns på annan plats så måste den kopieras eller flyttas så att sökvägen till den blir '{0}'.",
										bureauDataDirectoryDBDesign1);
						Trace.Write(message);
						Message.Info(message);
					}
				}
			}
		}

		/// <summary>
		/// Shows the startup window while logging in and hides it again when login fails. On
		/// success the dialog has already closed.
		/// </summary>
		private void OK_Click(object sender, RoutedEventArgs e)
		{
			ApplicationMainWindow mainWindow = Application.Current.MainWindow as ApplicationMainWindow;
			mainWindow.ShowStartupWindow(true);

			// Handle OK_Click()
			if (HandleOK_Click())
			{
				// Bra och exit fönster
				return;
			}
			else
			{
				// Make the start up window invisible except when splash screen is turned on.
				mainWindow.ShowStartupWindow(false);
				// Dåligt, do nothing
			}
		}

		/// <summary>
		/// Converts an old-format database into a new bureau database and returns whether it
		/// worked. It first checks for a server session, version 4.5 or later, an administrator's
		/// signature and password, and user confirmation; a failed check throws to the outer catch.
		/// It then locks the old database exclusively, takes an SQL backup, and creates and
		/// initialises a new database under a unique name. Finally it converts the tables, renames
		/// the salary databases and deletes the old database.
		/// </summary>
		private bool ConvertOldDatabase(string databaseName)
		{
			bool status = false;
			uint lockId = 0;
			string klientDatabaseRootDirectory = string.Empty;

			using (new WPFUtil.Cursor.WaitCursor())
			{
				try
				{
					if (!App.CurrentSession.ServerDatabase)
					{
						throw new Exception("Du kan endast konvertera företag på servern.");
					}

					BureauServer.Helpers.DatabaseInfoHelper.DatabaseInfoOld databaseInfo = DatabaseInfoHelper.GetBureauMoreInfoOld(databaseName);

					if (databaseInfo.Version.CompareTo("4.5") < 0)
					{
						throw new Exception("Du försöker konvertera ett företag från en äldre version av Nordexa Klient.\r\nFör att kunna konvertera ditt företag till Nordexa Byråstöd måste det först konverteras till minst version 4.5 av Nordexa Klient. Kontakta vår supportavdelning på telefon 0000-00 00 02 så hjälper de dig med detta.");
					}

					if (!DatabaseInfoHelper.IsUserAllowedToConvertDatabase(databaseName, signature.Text, password.Password))
					{
						throw new Exception("För att konvertera en databas måste du ange signatur och lösenord för en aktiv byråadministratör.");
					}

					if (Message.Query(string.Format("Vill du konvertera {0}?\r\n\r\nEfter konverteringen kan du inte längre öppna byrån i Nordexa Klient.", ((DatabaseInfoHelper.DatabaseInfo)bureauCombo.SelectedItem).BureauName), MessageBoxButton.OKCancel, MessageBoxResult.Cancel) == MessageBoxResult.Cancel)
					{
						// An empty message marks a user cancel, so the outer catch shows no error
						// for it.
						throw new Exception(string.Empty);
					}

					string databaseNameOld = databaseName;
					string databaseNameNew = string.Empty;
					ConvertStep step = ConvertStep.None;
					string backupFile = string.Empty;

					Util.CommonDialogSupport.LogMessage convertLogMessage = new LogMessage();

					// Conversion logs go to a ConvertLog folder under the server base data
					// directory, which is created if needed.
					string convertLogDir = System.IO.Path.Combine(AppInfo.AppDirUtil.ServerBaseDataDirectory, "ConvertLog");
					DirectoryUtil.CreateDirectoryIfNotExists(convertLogDir);

					try
					{
						(System.Windows.Application.Current.MainWindow as ApplicationMainWindow).StartUpText = "Konverterar Nordexa Klient-databas...";

						// Falls back to the default folder under the server base data directory
						// when the interop returns no path. Either way the directory must exist.
						klientDatabaseRootDirectory = KlientInterop.GetKlientDataPath(App.CurrentSession.DatabaseServerInstance, databaseNameOld);

						if (klientDatabaseRootDirectory.IsEmpty())
						{
							klientDatabaseRootDirectory = System.IO.Path.Combine(AppInfo.AppDirUtil.ServerBaseDataDirectory, databaseNameOld);
						}

						if (!Directory.Exists(klientDatabaseRootDirectory))
						{
							throw new Exception("Det gick inte att hämta sökvägen till byråns datakataloger. Konverteringen kan därför inte utföras.\r\nKontrollera att Nordexa Byråstöd har samma standard datakatalog som Nordexa Klient.");
						}

						// A lock id of 0 means the lock failed. A non-zero id is released in the
						// finally block unless it was already released after renaming.
						lockId = KlientInterop.LockKlient46Exclusive(App.CurrentSession.DatabaseServerInstance, databaseNameOld, klientDatabaseRootDirectory);

						if (lockId == 0)
						{
							throw new Exception("Det gick inte att låsa Nordexa Klient 4.6-databasen exklusivt. Konverteringen kan därför inte utföras.");
						}

						if (KlientInterop.LonDatabaseConnectionExist(App.CurrentSession.DatabaseServerInstance, databaseNameOld))
						{
							throw new Exception("En eller flera Lön-databaser används från Nordexa Klient 4.6. Konverteringen kan därför inte utföras.");
						}

						// The backup is the first step that needs undoing, so step is advanced
						// only after it succeeds.
						backupFile = KlientInterop.DoKlientDatabaseSQLBackup(App.CurrentSession.DatabaseServerInstance, databaseNameOld, AppInfo.AppDirUtil.ServerBackupBeforeConvertDirectory);

						if (backupFile.IsEmpty())
						{
							throw new Exception("Det gick inte att ta en säkerhetskopia av databasen. Konverteringen kan därför inte utföras.");
						}
						step = ConvertStep.SQLBackupDone;

						// Försöker få ett unikt kortnamn, för att i alla fall ha ett kort namn som fungerar i flerbyråverison, 
						// om det blir fel som gör att databasen inte kan döpas om efter konverteringen. 
						databaseNameNew = DatabaseInfoHelper.GetUniqueDBName(App.BureauServerAPI);

						if (databaseNameNew.IsEmpty())
						{
							throw new Exception("Det gick inte att hämta ett nytt unikt databasnamn. Konverteringen kan därför inte utföras.");
						}

						// Session data is reset before the tables are created and again before the
						// session switches to the new database name.
						App.BureauServerAPI.ResetSessionData();

						if (!App.BureauServerAPI.CreateDatabaseTables(databaseNameNew))
						{
							throw new Exception("Det gick inte att skapa den nya databasen. Konverteringen kan därför inte utföras.");
						}
						step = ConvertStep.CreateTablesDone;

						App.BureauServerAPI.ResetSessionData();
						App.CurrentSession.SetDatabaseName(databaseNameNew);

						// InitBureau runs once with false; then DataPath is set to the old data
						// root and it runs again with true, so the second pass sees that path.
						if (!App.InitBureau(Guid.Empty, false))
						{
							throw new Exception("Det gick inte att initiera den nyskapade byrån. Konverteringen kan därför inte utföras.");
						}

						((Galbemex_BureauAppSettings)App.CurrentSession.Galbemex_BureauAppSettings).DataPath = klientDatabaseRootDirectory;

						if (!App.InitBureau(Guid.Empty, true))
						{
							throw new Exception("Det gick inte att initiera den nyskapade byrån. Konverteringen kan därför inte utföras.");
						}

						ConvertDatabase dbConvert = new ConvertDatabase(databaseNameOld, signature.Text, convertLogMessage, App.BureauServerAPI, backupFile);

						string errorMessage = string.Empty;
						try
						{
							// Don't let the trigger for check integration to be executed during convert
							App.CurrentSession.Bureau.CheckIntegrationAdmin = false;
							App.CurrentSession.Bureau.CheckIntegrationTime = false;

							// Each stage runs in a ProgressDialog, and its success is read from
							// dbConvert.Status afterwards. A cancelled first stage leaves
							// errorMessage empty, so no error box is shown.
							ProgressDialog progressDialog = new ProgressDialog(dbConvert.DoConvert, ProgressDialog.ThreadingType.OneThread);
							progressDialog.Title = "Nordexa Byråstöd konvertering";
							progressDialog.ShowDialog(this);
							status = dbConvert.Status;
							if (status)
							{
								step = ConvertStep.ConvertTablesDone;

								progressDialog = new ProgressDialog(dbConvert.DoRenameSalaryDatabases, ProgressDialog.ThreadingType.OneThread);
								progressDialog.Title = "Nordexa Byråstöd konvertering";
								progressDialog.ShowDialog(this);
								status = dbConvert.Status;
								if (status)
								{
									step = ConvertStep.RenameSalaryDatabasesDone;

									// Don't need to control locked database, unlock database
									KlientInterop.UnlockKlient46Exclusive(lockId);
									// Zeroed so the finally block doesn't unlock a second time.
									lockId = 0;

									// Failing to delete the old database is only logged, and the
									// conversion still counts as successful.
									if (!BureauServer.Helpers.DatabaseInfoHelper.DeleteDatabase(App.BureauServerAPI, databaseNameOld))
									{
										string messageString = string.Format("Det gick inte att ta bort den gamla databasen {0}.", databaseNameOld);
										Trace.Write(messageString);
										convertLogMessage.Append(messageString);
									}

									progressDialog = new ProgressDialog(dbConvert.DoRemoveOldSalaryDatabases, ProgressDialog.ThreadingType.OneThread);
									progressDialog.Title = "Nordexa Byråstöd konvertering";
									progressDialog.ShowDialog(this);
								}
							}
							else
							{
								if (!progressDialog.Canceled)
								{
									errorMessage = "Det gick inte att konvertera 4.6-databasen. Konverteringen avbryts.";
								}
							}
						}
						finally
						{
							// Set integration trigger to active
							App.CurrentSession.Bureau.CheckIntegrationAdmin = true;
							App.CurrentSession.Bureau.CheckIntegrationTime = true;
						}

						// Throwing here sends a failed stage to the rollback handler below.
						if (!status)
						{
							throw new Exception(errorMessage);
						}

						App.NewDatabaseHandleFolders();

                        // The log file name combines the bureau name, the old and new database
                        // names, and the date and time with ':' replaced, then is made file-name
                        // safe.
                        File.WriteAllText(System.IO.Path.Combine(convertLogDir, DirectoryUtil.MakeValidFileName($"{(bureauCombo.SelectedItem as DatabaseInfoHelper.DatabaseInfo).BureauName} ({databaseNameOld}, {databaseNameNew}) {DateTimeExtension.ToStringISODate(DateTime.Now)} {DateTime.Now.ToShortTimeString().Replace(':', '.')}.log")), dbConvert.LogMessage.Log.ToString());

						Dialog window = new LogMessageDialog(dbConvert.LogMessage) { Title = "Konverteringsinformation" };
						window.ShowDialog(this);
					}
					catch (Exception exc)
					{
						// Rollback walks down from the step reached. After table conversion, the
						// backup is kept and a restore from it is attempted. Once tables exist,
						// the new database is deleted. The backup file is deleted only when the
						// tables were never converted. A failure after RenameSalaryDatabasesDone
						// matches none of these branches.
						Debug.ExceptionAlert(exc);

						bool dbBackupFileRemove = true;

						if (step == ConvertStep.ConvertTablesDone)
						{
							dbBackupFileRemove = false;

							if (KlientInterop.DoRestoreLon600DatabasesFromSQLBackup(App.CurrentSession.DatabaseServerInstance, backupFile))
							{
								string messageString = string.Format("Det gick inte att återställa SQL-säkerhetskopian {0}.", backupFile);
								Trace.Write(messageString);
								convertLogMessage.Append(messageString);
							}

							step = ConvertStep.CreateTablesDone;
						}

						if (step == ConvertStep.CreateTablesDone)
						{
							if (!BureauServer.Helpers.DatabaseInfoHelper.DeleteDatabase(App.BureauServerAPI, databaseNameNew))
							{
								string messageString = string.Format("Det gick inte att ta bort den skapade databasen {0}.", databaseNameNew);
								Trace.Write(messageString);
								convertLogMessage.Append(messageString);
							}

							step = ConvertStep.SQLBackupDone;
						}

						if (step == ConvertStep.SQLBackupDone && dbBackupFileRemove)
						{
							try
							{
								if (File.Exists(backupFile))
								{
									File.Delete(backupFile);
								}
							}
							catch (Exception exc2)
							{
								Debug.ExceptionAlert(exc2);

								string messageString = string.Format("Det gick inte att ta bort SQL-säkerhetskopian {0}.", backupFile);
								Trace.Write(string.Concat(messageString, "\r\n", exc2.ToString()));
								convertLogMessage.Append(messageString);
							}
						}

						// Resets the session so it doesn't stay on the new database name.
						App.BureauServerAPI.ResetSessionData();

						// The collected log is written and shown only when something was appended
						// to it.
						if (!convertLogMessage.Log.IsEmpty())
						{
                            File.WriteAllText(System.IO.Path.Combine(convertLogDir, DirectoryUtil.MakeValidFileName($"{(bureauCombo.SelectedItem as DatabaseInfoHelper.DatabaseInfo).BureauName} ({databaseNameOld}, {databaseNameNew}) {DateTimeExtension.ToStringISODate(DateTime.Now)} {DateTime.Now.ToShortTimeString().Replace(':', '.')}.log")), convertLogMessage.Log.ToString());

							Dialog window = new LogMessageDialog(convertLogMessage) { Title = "Konverteringsinformation" };
							window.ShowDialog(this);
						}

						if (!exc.Message.IsEmpty())
						{
							Message.Error(exc.Message);
						}

						// The trace is also copied into the conversion log folder, under a name of
						// the same pattern.
						Trace.Copy(System.IO.Path.Combine(convertLogDir, DirectoryUtil.MakeValidFileName(string.Format("Nordexa Bureau {0} ({1}, {2}) {3} {4}.log", ((DatabaseInfoHelper.DatabaseInfo)bureauCombo.SelectedItem).BureauName, databaseNameOld, databaseNameNew, DateTimeExtension.ToStringISODate(DateTime.Now), DateTime.Now.ToShortTimeString().Replace(':', '.')))));
					}
					finally
					{
						if (lockId != 0)
						{
							KlientInterop.UnlockKlient46Exclusive(lockId);
						}
					}

					return status;
				}
				catch (Exception exc)
				{
					// Catches failed preconditions and anything thrown outside the inner handler.
					// An empty message, which means a cancel, shows nothing.
					App.BureauServerAPI.ResetSessionData();

					if (!exc.Message.IsEmpty())
					{
						Message.Error(exc.Message);
					}

					return false;
				}
			}
		}

		/// <summary>
		/// Resets session data; Dialog_Closing also calls this for every close not marked as OK.
		/// </summary>
		private void buttonCancel_Click(object sender, RoutedEventArgs e)
		{
			App.BureauServerAPI.ResetSessionData();
		}

		private void buttonMoreInfo_Click(object sender, RoutedEventArgs e)
		{
			new LoginInfoDialog().ShowDialog(this);
		}

		/// <summary>
		/// Only forwards to the base, as PLChange below does too.
		/// </summary>
		public override bool PLQueryChange(object sender, RoutedEventArgs e)
		{
			if (!base.PLQueryChange(sender, e))
			{
				return false;
			}

			return true;
		}

		public override void PLChange(object sender, RoutedEventArgs e)
		{
			base.PLChange(sender, e);
		}

		/// <summary>
		/// Reacts only to the two mode radio buttons. It re-initialises App's default server API
		/// for the selected mode, then reloads the combo.
		/// </summary>
		public override void PLRecalc(object sender, EventArgs e)
		{
			if (sender == rbServer || sender == rbCheckedOut)
			{
				App.InitDefaultBureauServerAPI(ServerDatabaseIsSelected);

				ShowDatabases();
			}
		}

		/// <summary>
		/// True only when HandleOK_Click closes the dialog with OK.
		/// </summary>
		bool _fixCloseWithOK = false;

		/// <summary>
		/// During a forced shutdown nothing is reset.
		/// </summary>
		private void Dialog_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			if (App.IsDuringForcedShutdown)
				return;

			if (!_fixCloseWithOK)
			{
				buttonCancel_Click(sender, new RoutedEventArgs());
			}
		}

		/// <summary>
		/// For a training database, fills in the training signature as both signature and password,
		/// overwriting anything typed.
		/// </summary>
		private void DefaultInTrainingDatabase(string selectedBureau)
		{
			// if a training database is choosen get default sig-password and in the databasefield
			if (selectedBureau != null && DatabaseInfoHelper.IsTrainingDatabase(selectedBureau))
			{
				signature.Text = DatabaseInfoHelper.GetTrainingSignature();
				password.Password = DatabaseInfoHelper.GetTrainingSignature();
			}
		}
		/// <summary>
		/// Blocks re-entry while the handler sets SelectedValue or ItemsSource, since those raise
		/// SelectionChanged again.
		/// </summary>
		private bool stopRec = false;

		private void bureauCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (stopRec) return;

			stopRec = true;

			string selectedBureau = null;

			if (bureauCombo.SelectedValue != null)
			{
				selectedBureau = bureauCombo.SelectedValue.ToString();
			}

			// if a training database is choosen get default sig-password and in the databasefield
			DefaultInTrainingDatabase(selectedBureau);

			// The placeholder entry opens the information dialog. OK there reloads the lists and
			// selects the database it named, adding that database if the list lacks it. Cancel
			// reloads and reapplies the default selection.
			if (selectedBureau != null && selectedBureau.Equals("<MoreInformation>"))
			{
				LoginInfoDialog dlg = null;

				using (new WPFUtil.Cursor.WaitCursor())
				{
					dlg = new LoginInfoDialog();
				}

				if ((dlg.ShowDialog(this)).Equals(WPFUtil.Enums.DialogResult.OK))
				{
					RefreshDatabaseInfoList();

					bureauCombo.SelectedValue = dlg.DatabaseName;

					if (bureauCombo.SelectedIndex == -1)
					{
						// Inserts before the last position so the placeholder stays last. Example:
						// three databases plus the placeholder give Count 4, so the new entry goes
						// to index 3.
						int insertBeforeLastIndex = ((List<DatabaseInfoHelper.DatabaseInfo>)bureauCombo.ItemsSource).Count - 1;
						DatabaseInfoHelper.DatabaseInfo db = new DatabaseInfoHelper.DatabaseInfo();

						db.DatabaseName = dlg.DatabaseName;
						db.BureauName = dlg.BureauName;
						db.Active = dlg.Active;
						db.OldDatabase = dlg.OldDatabase;

						// ItemsSource is detached while the List is changed, because a plain List
						// doesn't notify the combo.
						bureauCombo.ItemsSource = null;
						DatabaseInfoList.Insert(insertBeforeLastIndex, db);
						OnPropertyChanged("DatabaseInfoList");
						bureauCombo.ItemsSource = DatabaseInfoList;

						bureauCombo.SelectedIndex = insertBeforeLastIndex;
					}
				}
				else
				{
					RefreshDatabaseInfoList();
					DefaultSelectedBureau();
				}
			}

			stopRec = false;
		}

		private void RefreshDatabaseInfoList()
		{
			bool getAsUser;

			// Reloads the server list, with flags that differ from the local-list call, and the
			// local list, then rebinds both through HandleDatabaseInfoList.
			List<DatabaseInfoHelper.DatabaseInfo> databaseInfoList = DatabaseInfoHelper.GetDatabases(out getAsUser, false, true);
			HandleDatabaseInfoList(databaseInfoList, GetLocalDatabases());
		}



		/// <summary>
		/// Return in the password box runs the OK logic directly when OK is enabled, moving focus
		/// to the button first.
		/// </summary>
		private void password_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			if ((e.Key == Key.Return) && (buttonOK.IsEnabled))
			{
				buttonOK.Focus();
				OK_Click(this, new RoutedEventArgs());
				e.Handled = true;
			}
		}

		/// <summary>
		/// Holding Ctrl+Shift+Delete while pressing Return deletes the selected bureau, unless the
		/// interop reports its data directory as in use. The session gets just enough data to
		/// resolve that directory.
		/// </summary>
		private void LoginDialog_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Return)
			{
				bool ctrl = Keyboard.IsKeyDown(Key.LeftCtrl) && !Keyboard.IsKeyDown(Key.RightAlt) || Keyboard.IsKeyDown(Key.RightCtrl);
				bool shift = (Keyboard.IsKeyDown(Key.LeftShift) || (Keyboard.IsKeyDown(Key.RightShift)));
				bool delete = (Keyboard.IsKeyDown(Key.Delete));

				if (ctrl && shift && delete)
				{
					try
					{
						string databaseName = ((DatabaseInfoHelper.DatabaseInfo)bureauCombo.SelectedItem).DatabaseName;
						App.BureauServerAPI.SessionData.SetDatabaseName(databaseName);
						App.BureauServerAPI.SessionData.Bureau = new BureauServer.BusinessObjects.Bureau();

						string bureauDataDirectory = App.BureauServerAPI.SessionData.DataDirectoryInfo.BureauDataDirectory;

						if (ApplicationMainWindow.KlientDLLInstance.IsDatabaseInUse(bureauDataDirectory))
						{
							Message.Info("Det går inte att ta bort byrån eftersom det finns andra medarbetare inloggade i den.");
						}
						else
						{
							ApplicationMainWindow.DeleteBureau(App.BureauServerAPI, databaseName, bureauDataDirectory);
						}
					}
					finally
					{
						// Whatever happens, the key is marked handled, the session is reset, both
						// lists are reloaded and the API is re-initialised for the current mode.
						e.Handled = true;
						App.BureauServerAPI.ResetSessionData();
						RefreshDatabaseInfoList();
						App.InitDefaultBureauServerAPI(ServerDatabaseIsSelected);

						ShowDatabases();
					}
				}
			}
		}
	}
}
