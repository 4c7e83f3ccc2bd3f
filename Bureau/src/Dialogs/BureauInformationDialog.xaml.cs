/*
 * Lets the user edit the bureau's settings, including its tax office and respite dates, on a copy
 * of the session's bureau object. The constructor copies App.CurrentSession.Bureau into
 * BureauWorkCopy by reflection and binds it as DataContext. It then fills the tax office list from
 * lok.dat in the bureau data directory and matches the stored tax office code against it. Edits
 * pass through PLQueryChange, which checks authority and, in multi-user mode, takes a database
 * lock on the first change. PLChange enables OK and copies the selected office into the work copy.
 * OK validates, saves through the server API and copies the work copy back into the session, and
 * closing releases the lock.
 */
#region Using directives

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Windows.Data;
using System.ComponentModel;
using System.IO;
using WPFUtil;
using WPFUtil.DataGrid;
using WPFUtil.Enums;
using WPFUtil.Message;
using WPFUtil.Validation;
using Util;
using Util.Diagnostics;
using Util.IO;
using Util.Object;


using BureauServer;
using BureauServer.BusinessObjects;
using static BureauServer.ServerBLL;
using Bureau.BureauUtil;
using BureauServer.Database;
using Bureau.KlientDLL;
using WPFUtil.Command;
using WPFUtil.Dialog;
using Util.DataTypeExtension;
using Alsavan.ManagedDBLock;
using BureauServer.Helpers;

#endregion

namespace Bureau.Dialogs
{
	public partial class BureauInformationDialog : Dialog
	{
		// BusinessObject
		private const string SC_TAX_OFFICE_CODE = "TaxOfficeCode";
		/// <summary>
		/// Field keys that OK_Click uses to attach the tax office warning and the duplicate name
		/// error to their fields.
		/// </summary>
		private const string SC_NAME = "Name";

		/// <summary>
		/// The editable copy bound to the UI; the session's bureau is overwritten from it only
		/// after a successful update in OK_Click.
		/// </summary>
		public BureauServer.BusinessObjects.Bureau BureauWorkCopy
		{
			get { return bureauWorkCopy; }
			set { bureauWorkCopy = value; }
		}

		private ObservableCollection<TaxOfficeInfo> TaxOfficeList
		{
			get { return taxOfficeList; }
		}

		/// <summary>
		/// Rows for the tax office combo; LoadTaxOfficeList puts a blank TaxOfficeInfo first, so
		/// the combo can show no office.
		/// </summary>
		private ObservableCollection<TaxOfficeInfo> taxOfficeList = new ObservableCollection<TaxOfficeInfo>();

		#region CONSTRUCTOR

		public BureauInformationDialog()
		{
			try
			{
				InitializeComponent();

                // At design time or while help ids are generated, only the XAML is built and no
                // session data is read.
                if (!App.IsRunning || HelpUtil.IsDuringGenerateHelpIdFile)
					return;
				DBFieldTableId = (short)DatabaseDefinition.TableId.Bureaus;
                                BureauWorkCopy = new BureauServer.BusinessObjects.Bureau();
				// Copying by reflection makes edits land on the work copy rather than on the
				// session's bureau.
				ObjectHelper.AssignViaReflection(BureauWorkCopy, App.CurrentSession.Bureau);
				BureauWorkCopy.PrepareForUpdate();

				DataContext = BureauWorkCopy;
				LoadTaxOfficeList();
				// Matches the stored code against the freshly loaded list so the address fields
				// follow the current lok.dat; a code missing from the file is cleared with a
				// message.
				UpdateTaxOfficeInfo(BureauWorkCopy.TaxOfficeCode);

				Closing += BureauInformationDialog_Closing;

				List<ListFieldEntry> lfEntries = new List<ListFieldEntry>();
				lfEntries.Add(new ListFieldEntry() { Hdr = "Kod", Fld = nameof(TaxOfficeInfo.TaxOfficeCode) });
				lfEntries.Add(new ListFieldEntry() { Hdr = "Skattekontor", Fld = nameof(TaxOfficeInfo.TaxOfficeName) });
				// The code is both display and value member; the drop-down shows code and name
				// columns.
				taxOfficeCode.InitCombo(TaxOfficeList, nameof(TaxOfficeInfo.TaxOfficeCode), nameof(TaxOfficeInfo.TaxOfficeCode), lfEntries);
				taxOfficeCode.ColumnUtil.InitHelper(new BureauUtil.DataGridColumnUtilHelper());
			}
			catch (Exception e)
			{
				Debug.ExceptionAlert(e);
				// Reported, then passed on to the caller, so the dialog is not created.
				throw e;
			}
		}

		#endregion //CONSTRUCTOR

		#region EVENT HANDLER FUNCTIONS

		/// <summary>
		/// A forced shutdown skips unlocking; otherwise in multi-user mode the lock taken in
		/// PLQueryChange is released on close.
		/// </summary>
		private void BureauInformationDialog_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			if (App.IsDuringForcedShutdown)
				return;

			if (App.IsMultiUser)
				HandleUnlockBureauInformation();
		}

		/// <summary>
		/// OK starts disabled here and is enabled by PLChange or by a changed respite date.
		/// </summary>
		private void BureauInformationDialog_Loaded(object sender, RoutedEventArgs e)
		{
			if (!App.IsRunning)
				return;

			// Command Binding
			CommandBindings.Add(
				new CommandBinding(
					CustomCommands.UpdateInfoFilesFromServer,
					ExecuteUpdateInfoFilesFromServer,
					CanExecuteUpdateInfoFilesFromServer
				)
			);

			taxOfficeCode.ColumnUtil.Init(taxOfficeCode, "TCCD", null);
			buttonOK.IsEnabled = false;
		}


		/// <summary>
		/// Loads taxoffices list from lok.dat file in the Bureau data directory.
		/// </summary>
		private void LoadTaxOfficeList()
		{
			try
			{
				// A missing file only shows a hint; the list then keeps its previous contents,
				// which are empty on first load.
				string fileName = Path.Combine(App.CurrentSession.DataDirectoryInfo.BureauDataDirectory, "lok.dat");
				if (!File.Exists(fileName))
					Message.Info(String.Format("Filen '{0}' finns inte! Välj Uppdatera... för att ladda hem filen.", fileName));

				if (File.Exists(fileName))
				{
					using (StreamReader sr = new StreamReader(fileName, System.Text.Encoding.Default))
					{
						// Clearing first lets a reload after a server update replace the list
						// instead of appending to it.
						TaxOfficeList.Clear();
						TaxOfficeList.Add(new TaxOfficeInfo());
						sr.ReadLine(); // Skip first line
						string line;

						while ((line = sr.ReadLine()) != null)
						{
							string[] arrLine = line.Split('\t');

							// Rows need a non-blank code and at least five tab-separated columns,
							// in the order code, name, address, zip code, city; a row with four
							// columns is skipped and columns past the fifth are ignored.
							if (line.IsEmptyTrimEnd() || arrLine[0].IsEmptyTrimEnd() || arrLine.Length < 5)
								continue;

							TaxOfficeInfo taxOfficeItem = new TaxOfficeInfo();
							taxOfficeItem.TaxOfficeCode = arrLine[0];
							taxOfficeItem.TaxOfficeName = arrLine[1];
							taxOfficeItem.TaxOfficeAddress = arrLine[2];
							taxOfficeItem.TaxOfficeZipCode = arrLine[3];
							taxOfficeItem.TaxOfficeCity = arrLine[4];

							TaxOfficeList.Add(taxOfficeItem);
						}
					}
				}
			}
			catch (Exception exception)
			{
				// Read errors are reported, and entries added before the failure stay in the list.
				Debug.ExceptionAlert(exception);
			}
		}


		/// <summary>
		/// Copies the office for prevTaxOfficeCode from TaxOfficeList into the work copy. If the
		/// code is no longer in the list, the user is told and all five fields are cleared. An
		/// empty code clears name, address, zip code and city but leaves the code. Ends by raising
		/// a change notification as an edit would.
		/// </summary>
		private void UpdateTaxOfficeInfo(string prevTaxOfficeCode)
		{
			if (!prevTaxOfficeCode.IsEmpty())
			{
				TaxOfficeInfo newTaxOffice = FindTaxOffice(prevTaxOfficeCode);
				if (newTaxOffice == null)
				{
					Message.Info(String.Format("Skattekontor {0} tar inte längre emot anståndsansökningar.\r\nVälj in ett nytt skattekontor och spara sedan byråuppgifterna.", prevTaxOfficeCode));
					BureauWorkCopy.TaxOfficeCode = String.Empty;
					BureauWorkCopy.TaxOfficeName = String.Empty;
					BureauWorkCopy.TaxOfficeAddress = String.Empty;
					BureauWorkCopy.TaxOfficeZipCode = String.Empty;
					BureauWorkCopy.TaxOfficeCity = String.Empty;
				}
				else
				{
					BureauWorkCopy.TaxOfficeCode = newTaxOffice.TaxOfficeCode;
					BureauWorkCopy.TaxOfficeName = newTaxOffice.TaxOfficeName;
					BureauWorkCopy.TaxOfficeAddress = newTaxOffice.TaxOfficeAddress;
					BureauWorkCopy.TaxOfficeZipCode = newTaxOffice.TaxOfficeZipCode;
					BureauWorkCopy.TaxOfficeCity = newTaxOffice.TaxOfficeCity;
				}

			}
			else
			{
				BureauWorkCopy.TaxOfficeName = String.Empty;
				BureauWorkCopy.TaxOfficeAddress = String.Empty;
				BureauWorkCopy.TaxOfficeZipCode = String.Empty;
				BureauWorkCopy.TaxOfficeCity = String.Empty;
			}

			pLRecalcableHelper.PLChange_Raise_Fix(this, new RoutedEventArgs());
		}


		/// <summary>
		/// Linear search by exact, case-sensitive code that returns the first match. The blank
		/// first entry is not returned, because an empty code returns null before the loop.
		/// </summary>
		private TaxOfficeInfo FindTaxOffice(string taxOfficeCode)
		{
			if (taxOfficeCode.IsEmpty())
				return null;

			foreach (TaxOfficeInfo taxOfficeItem in TaxOfficeList)
			{
				if (taxOfficeItem.TaxOfficeCode.Equals(taxOfficeCode))
					return taxOfficeItem;
			}
			return null;
		}


		private void TextBox_Loaded(object sender, RoutedEventArgs e)
		{
			var textBox = sender as TextBox;
			if (textBox != null)
			{
				textBox.ToolTip = $"Ändra skattekontorsuppgifterna genom att välja in en annan skattekontorskod.";
			}
		}


		private void OK_Click(object sender, RoutedEventArgs e)
		{
			// Validate fills the work copy's error and warning lists; the checks below add to them
			// so one dialog can show all of them.
			BureauWorkCopy.Validate(App.BureauServerAPI);

			if (BureauWorkCopy.TaxOfficeCode.IsEmpty())
			{
				BureauWorkCopy.AddWarningDescription(SC_TAX_OFFICE_CODE, "Skattekontor saknas. Skattekontor måste anges för att du ska kunna söka byråanstånd eller lämna in deklarationsfiler.");
				// IsEmpty also covers null, but only a null code resets the tax office fields and
				// TaxContact to empty strings; an empty code leaves them as they are.
				if (BureauWorkCopy.TaxOfficeCode == null)
				{
					BureauWorkCopy.TaxOfficeCode = String.Empty;
					BureauWorkCopy.TaxContact = String.Empty;
					BureauWorkCopy.TaxOfficeAddress = String.Empty;
					BureauWorkCopy.TaxOfficeCity = String.Empty;
					BureauWorkCopy.TaxOfficeName = String.Empty;
					BureauWorkCopy.TaxOfficeZipCode = String.Empty;
				}
			}

			if (BureauWorkCopy.CompanyNameExists(App.BureauServerAPI))
			{
				// This error must be raised separately because Name is an invisible field
				bureauWorkCopy.AddErrorDescription(SC_NAME, "Byrånamnet används redan.");
			}

			// Warnings stop the save as well unless the user accepts them in ShowErrorDlg;
			// returning keeps the dialog open.
			if (bureauWorkCopy.HasError || bureauWorkCopy.HasWarning)
			{
				if (!ShowErrorDlg("Sidan innehåller följande fel eller varningar"))
					return;
			}

			// On a failed update the session's bureau is not touched and the dialog stays open.
			OpStatus os = App.BureauServerAPI.Bureaus.Update(BureauWorkCopy);
			if (!os.IsOK)
			{
				Message.Error(os.ToString());
				return;
			}

			// Keep app. data up2date.
			ObjectHelper.AssignViaReflection(App.CurrentSession.Bureau, BureauWorkCopy);
            // Tells other views that selection data for IncomeTaxSendMuc changed.
            AppDataAffectedEventArgs appDataAffectedEventArgs = new AppDataAffectedEventArgs(AppDataAffectedEventArgs.DataAffectedByEnum.SelectionData, typeof(IncomeTaxSendMuc));
            PLBase.RaiseAppDataAffectedEvent(this, appDataAffectedEventArgs);
			CloseDialog(DialogResult.OK);
		}

		private void RespiteDate_Click(object sender, RoutedEventArgs e)
		{
			// The respite dialog edits the work copy through ref; OK is enabled only when it
			// returns OK and reports a change.
			RespiteDateDialog dlg = new RespiteDateDialog( ref bureauWorkCopy);
			if (dlg.ShowDialog(this) != DialogResult.OK || !dlg.DataChanged)
				return;

			buttonOK.IsEnabled = true;
		}


		private void CanExecuteUpdateInfoFilesFromServer(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = true;
		}
		#endregion

		#region PLRecalcable summary

		public override bool PLQueryChange(object sender, RoutedEventArgs e)
		{
			// Checks run in order: authority, the name field in the training database, then the
			// org number while the bureau uses online without license check. Each refusal shows a
			// message and rejects the edit.
			if (!App.HasAuthority(AuthorityItemEnum.BureauSettings))
			{
				Message.Error("Behörighet saknas för att ändra inställningen. Kontakta din Byråadministratör.");
				return false;
			}

			if (sender == name && DatabaseInfoHelper.IsTrainingDatabase(App.CurrentSession.DatabaseName))
			{
				Message.Info("Företagsnamnet i Övningsbolaget får inte ändras.");
				return false;
			}

            if (sender.Equals(orgNo) && App.CurrentSession.Bureau.UsesOnlineWithoutLicenseCheck)
            {
              Message.Error("Det går inte att ändra organisationsnummer när byrån är kopplad till Vismas internettjänster.");
              return false;
            }

			bool queryChange = base.PLQueryChange(sender, e);

			// The lock is taken only on the first change, while IsModified is still false; a
			// failed lock rejects the edit with a message.
			if (queryChange && App.IsMultiUser && !IsModified)
			{
				if (!HandleLockBureauInformation())
				{
					Message.Info("Någon annan ändrar i Byråuppgifter.\r\n");
					return false;
				}
			}

			return queryChange;
		}


		/// <summary>
		/// Hämtar filerna lok.dat och inltakt.ini från servern
		/// </summary>
		private void ExecuteUpdateInfoFilesFromServer(object sender, ExecutedRoutedEventArgs e)
		{
			// The update counts as an edit, so the same authority and lock checks as PLQueryChange
			// run first.
			if (!pLRecalcableHelper.PLQueryChange_Fix(this, new RoutedEventArgs()))
				return;

			if (Message.Query(
				"Skattekontorens adresser och kontorskoder samt datum för inlämningstakt via SRU-fil kommer att uppdateras.\r\n" +
				"Tidigare uppgifter om skattekontor och inlämningstakt kommer att skrivas över.\r\n" +
				"Kontrollera dina uppgifter om skattekontor och inlämningstakt efter uppdatering.",
				"Uppdatera skattekontor och inlämningstakt",
				MessageBoxButton.OKCancel,
				MessageBoxResult.Cancel) != MessageBoxResult.OK)
			{
				return;
			}


			string ftpDir = "https://infofiles.example/bureau";
			string ortDir = App.CurrentSession.DataDirectoryInfo.BureauDataDirectory;
			string downloadDirTemp = "downloads";
			// Files are downloaded into a downloads subfolder first, so a failed download leaves
			// the current lok.dat in place.
			downloadDirTemp = Path.Combine(ortDir, downloadDirTemp);

			string fileNameFiles = "lok.dat";
			string fileNameNewInltakt = "inltakt.ini";

			bool failMove = false;

			try
			{
				Directory.CreateDirectory(downloadDirTemp);
				// First, download to temporary folder
				string localDownloadTargetPath = Path.Combine(downloadDirTemp, fileNameFiles);
				string localDownloadTargetPathIni = Path.Combine(downloadDirTemp, fileNameNewInltakt);

				// The && stops after the first failed download, so inltakt.ini is fetched only if
				// lok.dat arrived.
				bool susccededDownload =
					UpdateInfoFilesFromServer.GetFileFromServer(ftpDir.AppendToResult(fileNameFiles, "/"), localDownloadTargetPath)
					&& UpdateInfoFilesFromServer.GetFileFromServer(ftpDir.AppendToResult(fileNameNewInltakt, "/"), localDownloadTargetPathIni)
					;

				if (!susccededDownload)
				{
					Message.Error("Något blev fel vid uppdateringen av skattekontor och inlämningsdatum.");
					File.Delete(localDownloadTargetPath);
					File.Delete(localDownloadTargetPathIni);
					if (downloadDirTemp != App.CurrentSession.DataDirectoryInfo.BureauDataDirectory)
						Directory.Delete(downloadDirTemp);
					return;
				}
				// Move file to the data folder
				string localTargetPath = Path.Combine(ortDir, fileNameFiles);
				// Deleting the old lok.dat is retried: each of the first five failures waits one
				// second, and the sixth gives up with an error; the loop also ends once the file
				// no longer exists.
				int deleteRetry = 0;
				do
				{
					try
					{
						File.Delete(localTargetPath);
					}
					catch
					{
						deleteRetry++; // Add a small time delay if file locked for a short time
						if (deleteRetry > 5)
						{
							Message.Error($"Kan inte ta bort filen {localTargetPath}.");
							failMove = true;
						}
						else
							System.Threading.Thread.Sleep(1000);
					}
				} while (!failMove && File.Exists(localTargetPath));

				if (!failMove)
				{
					try
					{
						File.Move(localDownloadTargetPath, localTargetPath);
					}
					catch
					{
						Message.Error($"Kan inte döpa om filen {localDownloadTargetPath} till {localTargetPath}.");
						failMove = true;
					}
				}

				// Respite dates come from keys Datum1 and Datum2 in section Klient of the
				// downloaded ini, which is then deleted. The tax office code is saved before the
				// reload so UpdateTaxOfficeInfo can match it again.
				if (!failMove)
				{
					string sectionName = "Klient";
					INIFileReader inlTaktFile = new INIFileReader(localDownloadTargetPathIni);

					// Raised before the dates are assigned, so the dialog is marked changed by the
					// update.
					pLRecalcableHelper.PLChange_Raise_Fix(this, new RoutedEventArgs());
					BureauWorkCopy.RespiteDate1 = inlTaktFile.GetProfileString(sectionName, "Datum1");
					BureauWorkCopy.RespiteDate2 = inlTaktFile.GetProfileString(sectionName, "Datum2");
					File.Delete(localDownloadTargetPathIni);

					string prevTaxOfficeCode = BureauWorkCopy.TaxOfficeCode;
					LoadTaxOfficeList();
					UpdateTaxOfficeInfo(prevTaxOfficeCode);

					Message.Info("Skattekontor och inlämningsdatum har uppdaterats.");

				}
			}
			catch (Exception ev)
			{
				Debug.ExceptionAlert(ev);
			}
			finally // Remove downloads folder
			{
				// Directory.Delete without recursion fails on a folder that still holds files;
				// that error is ignored and the folder stays.
				if (downloadDirTemp != App.CurrentSession.DataDirectoryInfo.BureauDataDirectory)
				{
					try
					{
						Directory.Delete(downloadDirTemp);
					}
					catch
					{
						// Fail silently
					}
				}
			}
		}

		/// <summary>
		/// Any change enables OK. For the tax office combo, the selected office's fields are copied
		/// into the work copy, and no selection clears all five.
		/// </summary>
		public override void PLChange(object sender, RoutedEventArgs e)
		{
			buttonOK.IsEnabled = true;
			base.PLChange(sender, e);

			if (sender == taxOfficeCode)
			{
				TaxOfficeInfo selectedTaxOfficeInfo = taxOfficeCode.SelectedItem as TaxOfficeInfo;
				if (selectedTaxOfficeInfo != null)
				{
					BureauWorkCopy.TaxOfficeCode = selectedTaxOfficeInfo.TaxOfficeCode;
					BureauWorkCopy.TaxOfficeName = selectedTaxOfficeInfo.TaxOfficeName;
					BureauWorkCopy.TaxOfficeAddress = selectedTaxOfficeInfo.TaxOfficeAddress;
					BureauWorkCopy.TaxOfficeZipCode = selectedTaxOfficeInfo.TaxOfficeZipCode;
					BureauWorkCopy.TaxOfficeCity = selectedTaxOfficeInfo.TaxOfficeCity;
				}
				else
				{
					BureauWorkCopy.TaxOfficeCode = string.Empty;
					BureauWorkCopy.TaxOfficeName = string.Empty;
					BureauWorkCopy.TaxOfficeAddress = string.Empty;
					BureauWorkCopy.TaxOfficeZipCode = string.Empty;
					BureauWorkCopy.TaxOfficeCity = string.Empty;
				}
			}
		}

		#endregion

		#region TaxOfficeInfo

		/// <summary>
		/// One row of lok.dat; every field starts as an empty string, which is all the blank first
		/// list entry holds.
		/// </summary>
		private class TaxOfficeInfo
		{
			public TaxOfficeInfo()
			{
				TaxOfficeCode = string.Empty;
				TaxOfficeName = string.Empty;
				TaxOfficeAddress = string.Empty;
				TaxOfficeZipCode = string.Empty;
				TaxOfficeCity = string.Empty;
			}

			public string TaxOfficeCode { get; set; }
			public string TaxOfficeName { get; set; }
			public string TaxOfficeAddress { get; set; }
			public string TaxOfficeZipCode { get; set; }
			public string TaxOfficeCity { get; set; }
		}

		#endregion

		#region PINN - Lock

		/// <summary>
		/// Backing field for BureauWorkCopy, also passed by ref to RespiteDateDialog.
		/// </summary>
		private BureauServer.BusinessObjects.Bureau bureauWorkCopy;

        private KlientDLL.DBLock dbBureauInformationLock;

		/// <summary>
		/// Creates the BureauInformation lock once and reuses it, so locking and releasing act on
		/// the same object.
		/// </summary>
		private KlientDLL.DBLock GetDBLockBureauInformation()
		{
			if (dbBureauInformationLock == null)
			{
				dbBureauInformationLock = new KlientDLL.DBLock(LockType.BureauInformation);
			}
			return dbBureauInformationLock;
		}

		/// <summary>
		/// Returns true without locking in single-user mode; otherwise the result of AddWait is
		/// returned, and false means the lock could not be taken.
		/// </summary>
		private bool HandleLockBureauInformation()
		{
			if (!App.IsMultiUser)
				return true;

			if (GetDBLockBureauInformation() == null)
				return true;

			if (GetDBLockBureauInformation().AddWait(new Guid("C1DD0F12-7E16-45EA-ACCF-D244F4CF6BCD"), "Byråuppgifter"))
				return true;

			return false;
		}


		/// <summary>
		/// Releases only when the dialog's lock is actually held.
		/// </summary>
		private void HandleUnlockBureauInformation()
		{
			if (App.IsMultiUser && GetDBLockBureauInformation() != null && GetDBLockBureauInformation().IsLocked)
				GetDBLockBureauInformation().Release();
		}
        
		#endregion

		#region BusinessObject
        /// <summary>
        /// Error state comes from the work copy's validation results.
        /// </summary>
        public override bool HasError()
        {
            return bureauWorkCopy.HasError;
        }

        public override string GetErrorTexts(bool addLineNumbers)
        {
            return bureauWorkCopy.GetErrorTexts(true);
        }
		#endregion
	}
}
