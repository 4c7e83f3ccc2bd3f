using System;
using System.IO;
using Microsoft.Win32;

namespace BureauServer
{
	/// <summary>
	/// The application's folders, as the application settings name them. A configured folder that
	/// does not exist reads as empty, and is kept in LastInvalid... for the caller's message.
	/// </summary>
	public class AppDirUtil
	{
		// The installer records the data folder in the registry (ClientDataPath); a setting may name another.
		private string _serverBaseDataDirectory = AppInfo.Setting("ServerBaseDataDirectory").Length > 0 ? AppInfo.Setting("ServerBaseDataDirectory") : InstalledValue("ClientDataPath");
		private string _serverAppDataDirectory = AppInfo.Setting("ServerAppDataDirectory");

		public static string ProgramFileDirectory
		{
			get { return AppContext.BaseDirectory; }
		}

		public static string ApplicationDocumentTemplateDirectory
		{
			get { return Path.Combine(ProgramFileDirectory, "Templates"); }
		}

		public string LastInvalidServerBaseDataDirectory { get; private set; }

		public string LastInvalidServerAppDataDirectory { get; private set; }

		public string ServerBaseDataDirectory
		{
			get { return Existing(_serverBaseDataDirectory, d => LastInvalidServerBaseDataDirectory = d); }
			set { _serverBaseDataDirectory = value; }
		}

		public string ServerAppDataDirectory
		{
			get { return Existing(_serverAppDataDirectory, d => LastInvalidServerAppDataDirectory = d); }
		}

		public string ServerCommonDataDirectory
		{
			get { return AppInfo.Setting("ServerCommonDataDirectory"); }
		}

		public string CheckOutBaseDataDirectory
		{
			get { return AppInfo.Setting("CheckOutBaseDataDirectory"); }
		}

		public string CheckOutCommonDataDirectory
		{
			get { return AppInfo.Setting("CheckOutCommonDataDirectory"); }
		}

		public string WorkplaceInstallPath
		{
			get { return AppInfo.Setting("WorkplaceInstallPath"); }
		}

		public string ServerBackupBeforeConvertDirectory
		{
			get { return ServerBaseDataDirectory.Length == 0 ? string.Empty : Path.Combine(ServerBaseDataDirectory, "BackupBeforeConvert"); }
		}

		/// <summary>
		/// The administration program's common files, as its installation records them; no record
		/// is read, so the path is empty.
		/// </summary>
		public string GetRegistryPathAdminCommonFiles()
		{
			return string.Empty;
		}

		private static string InstalledValue(string name)
		{
			try
			{
				using (RegistryKey key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).OpenSubKey(@"SOFTWARE\RenvaFen\Galbemex Bureau"))
					return key == null ? string.Empty : key.GetValue(name) as string ?? string.Empty;
			}
			catch (PlatformNotSupportedException)
			{
				return string.Empty; // no registry on this machine
			}
		}

		private static string Existing(string directory, Action<string> setInvalid)
		{
			if (string.IsNullOrEmpty(directory) || Directory.Exists(directory))
				return directory ?? string.Empty;
			setInvalid(directory);
			return string.Empty;
		}
	}
}
