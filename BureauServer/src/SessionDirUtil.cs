/*
 * Resolves, and mostly creates on demand, the folder layout for one bureau database: a base folder
 * chosen by whether the database is checked out, a bureau folder under it or at a configured data
 * path, and per-customer folders for applications, documents, attachments and SIE files. The base,
 * bureau and common folders are resolved once and cached in fields. Every customer path is rebuilt
 * from BureauDataDirectory, which creates the bureau folder on each access. It also builds and
 * recognises an audit folder tree: one base-act folder with fixed subfolders, and year-act folders
 * named by prefix and four-digit year, each holding activity subfolders.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Xml.Serialization;
using Util;
using Util.DataTypeExtension;
using BureauServer.BusinessObjects;

using Util.IO;

namespace BureauServer
{
	public class SessionDirUtil
	{
      private const string RekoGrundAktSubDirName = "Grundakt";
      /// <summary>
      /// Year-act folders are named this prefix plus a four-digit year, e.g. "Årsakt 2023", so the
      /// length checks below expect the prefix length plus 4, which is 11 characters.
      /// </summary>
      private const string RekoArsAktSubDirPrefix = "Årsakt ";
      /// <summary>
      /// Empty file placed in each year's system-documentation subfolder when the year folder is
      /// built.
      /// </summary>
      public static string RekoSysDocFileName = "Samlingsplan.bif";
      public static string YearAct = "Årsakt";
      public static string RekoSystemDoc = "Systemdokumentation";

		private AppDirUtil appDirUtil;
      private string databaseName;
      private bool checkedOutDatabase;
      private ServerBLL serverBLLObject;

      private string baseDataDirectory;
      private string defaultBureauDataDirectory;
      private string bureauDataDirectory;

      /// <summary>
      /// Subfolders of the base-act folder; their positions are the indexes GetIxRekoGrundActMap
      /// returns.
      /// </summary>
      private string[] _rekoSubMaps = new string[] { "Avtal", "Bolagshandlingar" };

      /// <summary>
      /// Pairs a year-act subfolder name with the activity id that IsRekoYearSubMap reports for
      /// paths in that subfolder.
      /// </summary>
      private class RekoSubYearMapEntry
      {
         public string mapName;
         public Guid activityId;

         public RekoSubYearMapEntry(string mapName, Guid activityId)
         {
            this.mapName = mapName;
            this.activityId = activityId;
         }
      }

      /// <summary>
      /// Subfolders created in every year-act folder; array position is the index
      /// GetIxRekoYearActMap returns.
      /// </summary>
      private RekoSubYearMapEntry[] _rekoSubYearMaps =
         new RekoSubYearMapEntry[]
          {new RekoSubYearMapEntry("Kundriskanalys", Activity.RekoRisk),
            new RekoSubYearMapEntry("Kunskap om verksamheten", Activity.RekoKnowledge),
            new RekoSubYearMapEntry("Planering", Activity.RekoPlan),
            new RekoSubYearMapEntry("Uppdragsbrev", Activity.RekoMissionLetter),
            new RekoSubYearMapEntry("Systemdokumentation", Activity.RekoSystemDoc),
            new RekoSubYearMapEntry("Behandlingshistorik", Activity.RekoHistory)
          };

		public SessionDirUtil(AppDirUtil appDirUtil, string databaseName, bool checkedOutDatabase, ServerBLL serverBLL)
		{
         this.appDirUtil = appDirUtil;
         this.databaseName = databaseName;
         this.checkedOutDatabase = checkedOutDatabase;
         this.serverBLLObject = serverBLL;
         // Must stay last: GetDefaultBureauDataDirectory reads BaseDataDirectory, which needs
         // appDirUtil and checkedOutDatabase already set.
         this.defaultBureauDataDirectory = GetDefaultBureauDataDirectory(databaseName);
		}

      public string BaseDataDirectory
		{
			get
			{
				// Resolved on first access and cached; the folder is not created here.
				if (this.baseDataDirectory == null)
				{
					if (this.checkedOutDatabase)
					{
						this.baseDataDirectory = this.appDirUtil.CheckOutBaseDataDirectory;
					}
					else
					{
						this.baseDataDirectory = this.appDirUtil.ServerBaseDataDirectory;
					}
				}

				return this.baseDataDirectory;
			}
		}

      public string BureauDataDirectoryNoCreate
      {
         get
         {
            if (this.bureauDataDirectory == null)
            {
               // A checked-out database uses the default path under the base folder and creates
               // it. A server database uses the configured DataPath when it is non-empty and
               // otherwise the default, without creating it here. The first result is cached, so a
               // later change to DataPath is not seen by this instance.
               if (this.checkedOutDatabase)
               {
                  this.bureauDataDirectory = DirectoryUtil.CreateDirectoryIfNotExists(this.defaultBureauDataDirectory);
               }
               else
               {
                  if (this.serverBLLObject.SessionData.Galbemex_BureauAppSettings.DataPath.IsEmpty())
                  {
                     this.bureauDataDirectory = this.defaultBureauDataDirectory;
                  }
                  else
                  {
                     this.bureauDataDirectory = this.serverBLLObject.SessionData.Galbemex_BureauAppSettings.DataPath;
                  }
               }
            }

            return this.bureauDataDirectory;
         }
      }
      public string BureauDataDirectory
      {
         get
         {
            // Ensures the folder exists on every access; all customer paths below go through here,
            // so even path-only methods create the bureau folder.
            return DirectoryUtil.CreateDirectoryIfNotExists(this.BureauDataDirectoryNoCreate);
         }
      }

      /// <summary>
      /// Cache for CommonDataDirectory; the folder is created only when the value is first
      /// resolved, not on later reads.
      /// </summary>
      public string commonDataDirectory;
      public string CommonDataDirectory
		{
			get
			{
				if (this.commonDataDirectory == null)
				{
					if (this.checkedOutDatabase)
					{
						this.commonDataDirectory = this.appDirUtil.CheckOutCommonDataDirectory;
					}
					else
					{
						this.commonDataDirectory = this.appDirUtil.ServerCommonDataDirectory;
					}

					DirectoryUtil.CreateDirectoryIfNotExists(this.commonDataDirectory);
				}

				return this.commonDataDirectory;
			}
		}

		public string BureauCommonFilesDirectory
		{
			get
			{
				// Each getter in this chain creates its folder, so reading a template folder also
				// creates the shared-files folder above it.
				return DirectoryUtil.CreateDirectoryIfNotExists(@Path.Combine(this.BureauDataDirectory, @"Gemensamma filer"));
			}
		}

		public string BureauDocumentTemplateDirectory
		{
			get
			{
				return DirectoryUtil.CreateDirectoryIfNotExists(@Path.Combine(this.BureauCommonFilesDirectory, @"Malldokument"));
			}
		}

		public string BureauImportTemplateDirectory
		{
			get
			{
				return DirectoryUtil.CreateDirectoryIfNotExists(@Path.Combine(this.BureauCommonFilesDirectory, @"Importmallar"));
			}
		}

      public string BureauCustomerDirectory(string CustomerNo)
      {
         // An empty subDir makes Path.Combine return CustomerNo alone, so this gives the customer
         // root folder, created if needed.
         return this.BureauCustomerDirectory(CustomerNo, string.Empty);
      }

      public string GetFullAttachFileName(string CustomerNo, string fileName)
      {
         // An empty file name returns an empty string before any folder is touched; otherwise the
         // attachments folder is created and hidden first.
         if (fileName.IsEmpty())
         {
            return string.Empty;
         }

         return Path.Combine(this.BureauCustomerDirectory(CustomerNo, "Attachments"), fileName);
      }

      public string BureauCustomerDirectory(string CustomerNo, string subDir)
		{
         string dirName = DirectoryUtil.CreateDirectoryIfNotExists(Path.Combine(this.BureauDataDirectory, Path.Combine(CustomerNo, subDir)), out bool dirCreated);
   
			// Only the Attachments subfolder is hidden; the attribute is written only when
			// missing, and other attributes are kept.
			if (subDir.Equals("Attachments"))
			{
				DirectoryInfo dirInfo = new DirectoryInfo(dirName);
				if ((dirInfo.Attributes & FileAttributes.Hidden) == 0)
				{
					dirInfo.Attributes = dirInfo.Attributes | FileAttributes.Hidden;
				}
			}

			return dirName;
		}

      public string GetApplicationDirectory(string CustomerNo, ApplEnum applEnum)
      {
			return this.GetApplicationDirectory(CustomerNo, applEnum, true);
		}

      public string GetApplicationDirectory(string CustomerNo, ApplEnum applEnum, bool createIfNotExists)
		{
         // An empty customer number, or an application without a case below, returns an empty
         // string and creates nothing.
         if (CustomerNo.IsEmpty())
         {
            return string.Empty;
         }
			
			string fullAppDir;
         string appDir;
         switch (applEnum)
         {
            case ApplEnum.Admin:
               appDir = "Bokf\\Admin";
               break;

            case ApplEnum.Bravarel:
               appDir = "Bokf\\Bravarel";
               break;

            case ApplEnum.Compact:
               appDir = "Bokf\\Compact";
               break;

            case ApplEnum.Firma:
               appDir = "Bokf\\Firma";
               break;

            case ApplEnum.LonSpecial:
               appDir = "Lön\\Lön special";
               break;

            case ApplEnum.Lon600:
               appDir = "Lön\\Lön 600";
               break;
            case ApplEnum.Analys:
               appDir = "Analys";
               break;
            case ApplEnum.Anlaggning:
               appDir = "Anläggn";
               break;
            case ApplEnum.Bokslut:
               appDir = "Bokslut";
               break;
            case ApplEnum.Koncern:
               appDir = "Koncern";
               break;
            case ApplEnum.Revision:
               appDir = "Revision";
               break;
            case ApplEnum.Skatt:
            // Both tax variants share one folder.
            case ApplEnum.SkattLastYear:
               appDir = "Skatt";
               break;

            default:
               return string.Empty;
         }

			// E.g. customer "123" with Lon600 gives <bureau>\123\Lön\Lön 600. With
			// createIfNotExists false that path is returned unchecked, though BureauDataDirectory
			// still creates the bureau folder.
			fullAppDir = Path.Combine(this.BureauDataDirectory, Path.Combine(CustomerNo, appDir));
         if (createIfNotExists)
         {
				fullAppDir = DirectoryUtil.CreateDirectoryIfNotExists(fullAppDir);
         }

         return fullAppDir;
		}

      /// <summary>
      /// Maps each application to its top-level group folder, e.g. Admin, Bravarel, Compact and Firma
      /// all map to Bokf. The folder is always created.
      /// </summary>
      public string GetApplicationBaseDirectory(string CustomerNo, ApplEnum applEnum)
      {
			if (CustomerNo.IsEmpty())
			{
				return string.Empty;
			}
			
			string appDir;
         switch (applEnum)
         {
            case ApplEnum.Admin:
               appDir = "Bokf";
               break;

            case ApplEnum.Bravarel:
               appDir = "Bokf";
               break;

            case ApplEnum.Compact:
               appDir = "Bokf";
               break;

            case ApplEnum.Firma:
               appDir = "Bokf";
               break;

            case ApplEnum.LonSpecial:
               appDir = "Lön";
               break;

            case ApplEnum.Lon600:
               appDir = "Lön";
               break;
            case ApplEnum.Analys:
               appDir = "Analys";
               break;
            case ApplEnum.Anlaggning:
               appDir = "Anläggn";
               break;
            case ApplEnum.Bokslut:
               appDir = "Bokslut";
               break;
            case ApplEnum.Koncern:
               appDir = "Koncern";
               break;
            case ApplEnum.Revision:
               appDir = "Revision";
               break;
            case ApplEnum.Skatt:
            case ApplEnum.SkattLastYear:
               appDir = "Skatt";
               break;

            // Applications without a case return an empty string and create nothing.
            default:
               return string.Empty;
         }

			return DirectoryUtil.CreateDirectoryIfNotExists(Path.Combine(this.BureauDataDirectory, Path.Combine(CustomerNo, appDir)));
		}

      public string GetCustomerDirectory(string customerNo)
		{
			return this.GetCustomerDirectory(customerNo, true);
		}

      public string GetCustomerDirectory(string customerNo, bool createIfNotExists)
		{
         if (customerNo.IsEmpty())
         {
            return string.Empty;
         }

         string customerDirectory =
            Path.Combine(this.BureauDataDirectory, customerNo);

         // With createIfNotExists false the path is returned whether or not it exists.
         if (createIfNotExists)
         {
            return DirectoryUtil.CreateDirectoryIfNotExists(customerDirectory);
         }
         else
         {
            return customerDirectory;
         }
      }

      public string GetCustomerDocumentShowPart(string CustomerNo, string path)
		{
         // Removes the customer folder part from path and prefixes an ellipsis, e.g.
         // <bureau>\123\Dokument\a.doc becomes ...\Dokument\a.doc; the lookup creates the customer
         // folder if it is missing.
         string basedir = path.Replace(this.GetCustomerDirectory(CustomerNo), string.Empty);

         return "..." + basedir;
      }

      public int GetIxRekoYearActMap(string fileName)
      {
         // Linear search by StrEq; returns -1 when no year-act subfolder has that name.
         for (int fix = 0; fix < this._rekoSubYearMaps.GetLength(0); fix++)
         {
            if (fileName.StrEq(this._rekoSubYearMaps[fix].mapName))
            {
               return fix;
            }
         }

         return -1;
      }

		public int GetIxRekoGrundActMap(string fileName)
		{
			// Same lookup over the base-act subfolders, returning -1 when none match.
			for (int fix = 0; fix < this._rekoSubMaps.GetLength(0); fix++)
			{
				if (fileName.StrEq(this._rekoSubMaps[fix]))
				{
					return fix;
				}
			}

			return -1;
		}

      public void CreateRekoDirectory(Customer customer, string CustomerNo, int Year)
      {
         // Creates the base-act folder and each fixed subfolder. A Year of -1 stops there, and any
         // other value also builds that year's folder.
         string customerDirectory =
               DirectoryUtil.CreateDirectoryIfNotExists(
                     Path.Combine(this.BureauDataDirectory, Path.Combine(CustomerNo, RekoGrundAktSubDirName)), out _);

         foreach (string mapName in this._rekoSubMaps)
         {
            DirectoryUtil.CreateDirectoryIfNotExists(
                              Path.Combine(customerDirectory, mapName), out _);
         }

         if (Year != -1)
         {
            this.CreateEmptyYearMap(customer, CustomerNo, Year);
         }
      }

      private void CreateEmptyYearMap(Customer customer, string CustomerNo)
      {
         CreateEmptyYearMap(customer, CustomerNo, DateTime.Now.Year);
      }

      /// <summary>
      /// Update year map if needed. Needed if deleted 
      /// </summary>
      public void UpdateRekoYearMap(Customer customer, string dirPath, string CustomerNo)
      {
         // Acts only when dirPath is a year-act folder directly under the customer folder; the
         // year parsed from its name is passed on to rebuild the standard subfolders.
         if (this.IsCustomerRekoDirectoryYearAkt(dirPath, CustomerNo))
         {
            FileInfo dirInfo = new FileInfo(dirPath);
            string mapName = dirInfo.Name;
            int yearFromDir = this.GetYearFromRekoYearDir(mapName);

            if (yearFromDir != -1)
            {
               CreateEmptyYearMap(customer, CustomerNo, yearFromDir);
            }
         }
      }

      private void CreateEmptyYearMap(Customer customer, string customerNo, int year)
      {
         // The static ServerObject's session decides; for other sessions nothing is created or
         // recorded.
         if (ServerBLL.ServerObject.SessionData.ServerDatabase)
         {
            var yearMapName = GetYearMapName(customerNo, year);

            // The year is recorded in the database only when its folder does not exist yet, that
            // is, before its first creation.
            if (!new DirectoryInfo(yearMapName).Exists)
            {
               // se till att redan existerande katalogstruktur markeras i databasen
               this.serverBLLObject.Customers.UpdateLatestRekoYear(customer, year);
            }

            foreach (RekoSubYearMapEntry mapEntry in this._rekoSubYearMaps)
            {
               var yearMapSubName = Path.Combine(yearMapName, mapEntry.mapName);
               DirectoryUtil.CreateDirectoryIfNotExists(yearMapSubName, out _);
               // Only the system-documentation subfolder also gets the empty RekoSysDocFileName
               // file.
               if (mapEntry.activityId.Equals(Activity.RekoSystemDoc))
               {
                  DirectoryUtil.CreateEmptyFileIfNotExists(Path.Combine(yearMapSubName, RekoSysDocFileName), out _);
               }
            }
         }
      }

      private string GetShortYearMapName(string CustomerNo, int Year)
      {
         // Only the year goes into the name, e.g. 2023 gives "Årsakt 2023".
         return string.Format("{0}{1}",
                              RekoArsAktSubDirPrefix,
                              Year);
      }

      private string GetYearMapName(string CustomerNo, int Year)
      {
         var fileNameFullPath = GetShortYearMapName(CustomerNo, Year);
         return Path.Combine(this.BureauDataDirectory, Path.Combine(CustomerNo, fileNameFullPath));
      }

      public bool CopyYearMap(string CustomerNo, int FromYear, int ToYear)
      {
         // Copying a year onto itself returns false without touching the disk; otherwise the
         // result of CopyDirectory is returned.
         if (FromYear == ToYear)
         {
            return false;
         }

         string sourceDirFullPath = this.GetYearMapName(CustomerNo, FromYear);
         string destDirFullPath = this.GetYearMapName(CustomerNo, ToYear);

         return Util.IO.DirectoryUtil.CopyDirectory(sourceDirFullPath, destDirFullPath, true);
      }

      public void CreateRekoCurrentYearMapsIfNotExists(Customer customer, string CustomerNo)
      {
         this.CreateRekoDirectory(customer, CustomerNo, System.DateTime.Now.Year);
      }

      public void CreateRekoMapsIfNotExistsWithYear(Customer customer, string CustomerNo, int Year)
      {
         this.CreateRekoDirectory(customer, CustomerNo, Year);
      }

      public bool IsCustomerDocumentDirectory(string dirPath, string CustomerNo)
      {
         return dirPath.Equals(this.GetCustomerDocumentDirectory(CustomerNo));
      }

      public bool IsCustomerRekoDirectoryGrundAkt(string dirPath, string CustomerNo)
      {
         FileInfo dirOk = new FileInfo(dirPath);
         string dirName = dirOk.Name;
         // FileInfo is used only to split the path; a match needs the parent to be exactly the
         // customer folder under BureauDataDirectory.
         if (!dirOk.DirectoryName.StrEq(Path.Combine(this.BureauDataDirectory, CustomerNo)))
         {
            return false;
         }

         return dirName.StrEq(RekoGrundAktSubDirName);
      }

      public bool IsCustomerRekoDirectoryYearAkt(string dirPath, string CustomerNo)
      {
         FileInfo dirOk = new FileInfo(dirPath);
         string dirName = dirOk.Name;
         if (!dirOk.DirectoryName.StrEq(Path.Combine(this.BureauDataDirectory, CustomerNo)))
         {
            return false;
         }

         // Rejects names that are not exactly the prefix plus four characters, or that do not
         // start with the prefix, ignoring case under the current culture.
         if (dirName.Length != RekoArsAktSubDirPrefix.Length + 4 ||
             !dirName.StartsWith(RekoArsAktSubDirPrefix, true, null))
         {
            return false;
         }

         int yearFromDir = GetYearFromRekoYearDir(dirName);

         // The years 2000 and 2099 are rejected; only 2001 to 2098 count.
         return yearFromDir > 2000 && yearFromDir < 2099;
      }

      public bool IsCustomerRekoDirectory(string dirPath, string customerNo)
      {
         bool isYearActDummy = false;

         return IsCustomerRekoDirectory(dirPath, customerNo, out isYearActDummy);
      }

      public bool IsCustomerRekoDirectory(string dirPath, string customerNo, out bool isYearAct)
      {
         isYearAct = false;
         // Checks, in order, for a year-act folder, the base-act folder, then a known subfolder
         // one level inside either; isYearAct is true only for the year-act folder itself.
         if (this.IsCustomerRekoDirectoryYearAkt(dirPath, customerNo))
         {
            isYearAct = true;
            return true;
         }

         if (this.IsCustomerRekoDirectoryGrundAkt(dirPath, customerNo))
         {
            return true;
         }

         FileInfo dirOk = new FileInfo(dirPath);
         string dirName = dirOk.Name;
         string parentDir = dirOk.DirectoryName;

         if (this.IsCustomerRekoDirectoryGrundAkt(parentDir, customerNo))
         {
            foreach (string alKStr in this._rekoSubMaps)
            {
               if (dirName.StrEq(alKStr))
               {
                  return true;
               }
            }
         }

         if (this.IsCustomerRekoDirectoryYearAkt(parentDir, customerNo))
         {
            foreach (RekoSubYearMapEntry yearMapEntry in this._rekoSubYearMaps)
            {
               if (dirName.StrEq(yearMapEntry.mapName))
               {
                  return true;
               }
            }
         }

         return false;
      }

      public int GetYearFromRekoYearDir(string dir)
      {
         // E.g. "Årsakt 2023" has 11 characters, its last four parse to 2023, and that year is
         // returned; "Årsakt 1999" or a non-numeric tail gives -1. The prefix itself is not
         // checked here.
         if (dir.Length != RekoArsAktSubDirPrefix.Length + 4)
         {
            return -1;
         }

         int yearFromDir;
         if (!int.TryParse(dir.Substring(RekoArsAktSubDirPrefix.Length, 4), out yearFromDir))
         {
            return -1;
         }

         if (yearFromDir > 2000 && yearFromDir < 2099)
         {
            return yearFromDir;
         }

         return -1;
      }

      public string GetNextRekoYear(string CustomerNo)
      {
         int Year;
         return this.GetNextRekoYear(CustomerNo, out Year);
      }

      public string GetNextRekoYear(string CustomerNo, out int Year)
      {
         // Scans only the direct subfolders; Directory.GetDirectories throws if the customer
         // folder does not exist.
         string[] dirs = Directory.GetDirectories(Path.Combine(this.BureauDataDirectory,
                                                               CustomerNo));

         int highestFoundYear = -1;
         foreach (string dir in dirs)
         {
            FileInfo dirOk = new FileInfo(dir);

            if (this.IsCustomerRekoDirectoryYearAkt(dir, CustomerNo))
            {
               int yearFromReko = this.GetYearFromRekoYearDir(dirOk.Name);

               if (yearFromReko > highestFoundYear)
               {
                  highestFoundYear = yearFromReko;
               }
            }
         }

         // The next year follows the highest year found, e.g. folders for 2021 and 2022 give 2023;
         // when none are found, the current year is used.
         if (highestFoundYear != -1)
         {
            Year = (highestFoundYear + 1);
         }
         else
         {
            Year = DateTime.Now.Year;
         }

         string shortYearMapName = GetShortYearMapName(CustomerNo, Year);

         return shortYearMapName;
      }

      public string[] GetYearActs(string CustomerNo)
      {
         List<string> yearActList = new List<string>();

         // Returns folder names, not full paths, in the order the file system lists them.
         string[] dirs = Directory.GetDirectories(Path.Combine(this.BureauDataDirectory, CustomerNo));
         foreach (string dir in dirs)
         {
            FileInfo dirOk = new FileInfo(dir);

            if (this.IsCustomerRekoDirectoryYearAkt(dir, CustomerNo))
            {
               yearActList.Add(dirOk.Name);
            }
         }

         return yearActList.ToArray();
      }

      public bool IsRekoYearSubMap(string dirPath, string customerNo)
      {
         Guid? activityGuid;
         int year;
         return IsRekoYearSubMap(dirPath, customerNo, out activityGuid, out year);
      }

      public bool IsRekoYearSubMap(string dirPath, string customerNo, out Guid? activityGuid, out int year)
      {
         activityGuid = null;
         year = -1;

         // Length of "<customer folder>\Årsakt YYYY\": e.g. customer folder D:\B\123 (8
         // characters) gives 8+1+7+4+1 = 21, and the first 20 characters must form a year-act
         // folder. The lookup also creates the customer folder.
         int actMapNameLength = (this.GetCustomerDirectory(customerNo) + "\\" + RekoArsAktSubDirPrefix).Length +
                                4 + 1;
         if (!this.IsCustomerRekoDirectoryYearAkt(dirPath.SubstringSafe(0, actMapNameLength - 1), customerNo))
         {
            return false;
         }

         foreach (RekoSubYearMapEntry alKStr in this._rekoSubYearMaps)
         {
            var mapName = alKStr.mapName;

            // A match needs the whole path to be the year folder plus exactly one known subfolder
            // name, e.g. 21 + 9 characters for Planering.
            if (dirPath.Length == (actMapNameLength + mapName.Length))
            {
               if (dirPath.EndsWith(mapName))
               {
                  activityGuid = alKStr.activityId;
                  // Offset actMapNameLength - 12 is where the year folder name starts, e.g. 21 -
                  // 12 = 9, and the 11 characters read there are "Årsakt 2023".
                  year = this.GetYearFromRekoYearDir(dirPath.Substring(actMapNameLength - (RekoArsAktSubDirPrefix.Length + 4 + 1),
                                                                       RekoArsAktSubDirPrefix.Length + 4));
                  return true;
               }
            }
         }

         return false;
      }

      public string GetCustomerDocumentDirectory(string CustomerNo)
      {
         if (CustomerNo.IsEmpty())
         {
            return string.Empty;
         }

         // The Dokument folder is created on each call.
         return
            DirectoryUtil.CreateDirectoryIfNotExists(
                  Path.Combine(this.BureauDataDirectory, Path.Combine(CustomerNo, "Dokument")), out bool dirCreated);
      }

      public string GetCustomerCalcDirectory(string CustomerNo)
      {
         if (CustomerNo.IsEmpty())
         {
            return string.Empty;
         }

         // Only the path is built; the Kalkyler folder itself is not created.
         return Path.Combine(this.BureauDataDirectory, Path.Combine(CustomerNo, "Kalkyler"));
      }

		#region SIELager

		public string GetCustomerSIEDirectory(string CustomerNo)
		{
			if (CustomerNo.IsEmpty())
			{
				return string.Empty;
			}

			// Creates the SIE-Lager folder if it is missing.
			return DirectoryUtil.CreateDirectoryIfNotExists(Path.Combine(this.BureauDataDirectory, Path.Combine(CustomerNo, "SIE-Lager")));
		}

		#endregion

		private string GetDefaultBureauDataDirectory(string databaseName)
      {
         // Until BureauDataDirectory is checked out the defaultBureauDataDirectory is used instead
         // Note: BaseDataDirectory must exist when calling GetDefaultBureauDataDirectory

         string baseDirectory = this.BaseDataDirectory;
         // A base folder that is empty after trimming is returned unchanged, without the database
         // name appended.
         if (!baseDirectory.IsEmptyTrimEnd())
         {
            baseDirectory = Path.Combine(baseDirectory, databaseName);
         }
         return baseDirectory;
      }
   }
}
