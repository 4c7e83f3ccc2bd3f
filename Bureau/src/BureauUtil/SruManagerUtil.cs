/*
 * Prepares Swedish Tax Agency SRU files through SruManagerWrapper, using the bureau details of
 * App.CurrentSession. InitSru must succeed before any file work: it copies and checks the bureau
 * data, makes sure both folders exist and calls the wrapper's Init. CreateRespiteFile then writes
 * one respite form into a temporary file and hands it to HandleFiloverforing, while
 * CreateIncomeTaxFile only initialises and calls HandleFiloverforing. Every failure is shown to
 * the user through Message.Error and reported as a false return.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Bureau.BureauUtil;
using ManagedSruManager;
using BureauServer.BusinessObjects;
using System.Xml.Serialization;
using Util.DataTypeExtension;
using Util.IO;
using Util.Assembly;
using Util.Diagnostics;
using WPFUtil.Message;
using Util.DataTypes;

namespace Bureau.BureauUtil
{
    public class SruManagerUtil
    {
        /// <summary>
        /// Phone and fax are cut to this length by SubstringSafe, so a 20-character number keeps
        /// its first 15 characters.
        /// </summary>
        private const int _maxSruTelephonLength = 15;

        /// <summary>
        /// Returns false as soon as a check fails, after showing an error, and true only when Init
        /// returns SRU_OK.
        /// </summary>
        private bool InitSru(string sruFilesPath, string exportPath, bool isRespite)
        {
            SruInitData initData = new SruInitData();
            SruManagerWrapper sruManager = new SruManagerWrapper();

            // Adds a trailing backslash, so C:\Export becomes C:\Export\ before it is stored as
            // the export path.
            if (exportPath.EndsWith("\\") == false)
            {
                exportPath = exportPath + "\\";
            }

            initData.Id = OrgNo.GetOrgNoForSave(App.CurrentSession.Bureau.OrgNo);
            initData.Name = App.CurrentSession.Bureau.Name.Trim();
            initData.Adress = App.CurrentSession.Bureau.Address.Trim();
            // Spaces are removed so a postcode typed as "123 45" becomes "12345" and can pass the
            // five-character checks below.
            initData.Zip = App.CurrentSession.Bureau.ZipCode.Trim().Replace(" ", string.Empty);
            initData.Town = App.CurrentSession.Bureau.City.Trim();
            initData.Department = App.CurrentSession.Bureau.TaxOfficeCode.Trim();
            initData.Contact = App.CurrentSession.Bureau.TaxContact.Trim();
            initData.Email = App.CurrentSession.Bureau.Email.Trim();
            initData.Phone = App.CurrentSession.Bureau.Phone.Trim().SubstringSafe(0, _maxSruTelephonLength);
            initData.Fax = App.CurrentSession.Bureau.Fax.Trim().SubstringSafe(0, _maxSruTelephonLength);

            // Missing name, town or id, or a postcode shorter than five characters, counts as
            // incomplete data and gets its own message.
            if (initData.Name.IsEmpty() ||
                initData.Zip.Length < 5 ||
                initData.Town.IsEmpty() ||
                initData.Id.IsEmpty())
            {
                Message.Error("Byråuppgifterna är ofullständiga. Organisationsnummer, namn, postnummer och ort måste ha giltiga värden. Komplettera dem under Arkiv - Byråunderhåll - Byråuppgifter.");
                return false;
            }
            else if ((initData.Zip.Length != 5) || (!initData.Id.IsOrgNo()))
            {
                // Reached only with a postcode of at least five characters; a six-character
                // postcode, an id failing IsOrgNo, or both add a line each, joined by a newline.
                string invalidValues = string.Empty;

                if (initData.Zip.Length != 5)
                {
                    invalidValues = "Postnumret måste vara ett femsiffrigt svenskt postnummer.";
                }
                if (!initData.Id.IsOrgNo())
                {
                    if (!invalidValues.IsEmpty())
                    {
                        invalidValues += "\n";
                    }
                    invalidValues += "Organisationsnumret måste vara ett giltigt svenskt organisationsnummer.";
                }

                Message.Error($"Byråuppgifterna är felaktiga:\n{invalidValues}\nKorrigera uppgiften under Arkiv - Byråunderhåll - Byråuppgifter.");
                return false;
            }

            // The product code depends on whether a respite file is being made; no alternative
            // export path is set.
            initData.Product = isRespite ? "ANST" : "SRU";
            initData.Program = "Byråstöd version " + AssemblyInfo.DisplayEntryAssemblyVersion;
            initData.SruFilesPath = sruFilesPath;
            initData.ExportPath = exportPath;
            initData.AltExportPath = "";

            // An empty result from CreateDirectoryIfNotExists is treated as failure to create the
            // folder.
            if (DirectoryUtil.CreateDirectoryIfNotExists(initData.SruFilesPath).IsEmpty())
            {
                Message.Error($"Kan inte skapa mappen {initData.SruFilesPath}.");
                return false;
            }

            if (DirectoryUtil.CreateDirectoryIfNotExists(initData.ExportPath).IsEmpty())
            {
                Message.Error($"Kan inte skapa mappen {initData.ExportPath}.");
                return false;
            }

            // Init is reached only after every check above has passed.
            eSruStatus status = sruManager.Init(initData);
            return (status == eSruStatus.SRU_OK);
        }

        /// <summary>
        /// Uses a fixed SRUTMP folder under the user's Documents folder, deleting its files if it
        /// exists or creating it if not; if either step throws, the exception goes to
        /// Debug.ExceptionAlert and an empty string is returned.
        /// </summary>
        public string GetSruTmpDirectory()
        {
            string tmpDir = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            tmpDir += @"\SPCS\Galbemex Klient\SRUTMP\";
            try
            {
                if (Directory.Exists(tmpDir))
                {
                    DirectoryUtil.RemoveFiles(tmpDir);
                }
                else
                {
                    Directory.CreateDirectory(tmpDir);
                }
            }
            catch (Exception exc)
            {
                Debug.ExceptionAlert(exc);
                return string.Empty;
            }
            return tmpDir;
        }

        /// <summary>
        /// Checked in CreateRespiteFile before any file is written; 5001 customers would be refused
        /// with an error.
        /// </summary>
        public int MaxNoOfRespitesInFile { get { return 5000; } }

        /// <summary>
        /// https://help.skatteverket.se/rattastod/visaattgora/skapafil?anvandartyp=ekofk&guideid=d51d00f5-2748-4e5f-8535-86de5f5cb4ef&section=sru-filspecifikation
        /// https://www.skatteverket.se/download/18.3f4496fd161733624a68d72f/1540381047626/Filspecifikation+SRU-fil+avseende+respit+for+juridisk+person+-+6.pdf
        /// </summary>        
        public bool CreateRespiteFile(List<Customer> customers, string path, out bool bFileSizeExceeded)
        {
            // Builds one ANST form in Tmp.sru: header fields from the bureau and logged-in user,
            // field 4 once per customer org number, then field 15 with the customer count.
            SruManagerWrapper sruManager = new SruManagerWrapper();
            int numberOfExcepted = 0;
            int numberOfNotExcepted = 0;
            bool bOk = false;

            // The temp folder must exist first because InitSru receives it as the SRU files path.
            string tmpDir = GetSruTmpDirectory();
            bFileSizeExceeded = false;
            if (tmpDir.IsEmpty())
            {
                Message.Error("Kan ej skapa temporärkatalog för att spara SRU-filen.");
                return false;
            }

            string blanketterFile = tmpDir.AppendToResult(@"Tmp.sru", "\\");
            if (!InitSru(tmpDir, path, true))
            {
                return false;
            }

            // This check runs after InitSru, so the folders are already created even when too many
            // customers are given.
            if (customers.Count > MaxNoOfRespitesInFile)
            {
                Message.Error($"Skatteverket tillåter endast {MaxNoOfRespitesInFile} deklaranter per SRU-fil.");
                return false;
            }

            // Because && short-circuits, each call runs only if every earlier one returned SRU_OK;
            // an invalid bureau org number also skips the whole form and leaves bOk false.
            eSruStatus status = sruManager.NewSruFile(blanketterFile, true);
            if (status == eSruStatus.SRU_OK &&
                OrgNo.IsValidOrgNo(App.CurrentSession.Bureau.OrgNo) &&
                sruManager.AddForm("ANST", 0, "", OrgNo.GetOrgNoForSave(App.CurrentSession.Bureau.OrgNo)) == eSruStatus.SRU_OK &&
                sruManager.SetFormNameTag(App.CurrentSession.Bureau.Name) == eSruStatus.SRU_OK &&
                sruManager.AddFormData("1", App.CurrentSession.Bureau.TaxOfficeCode) == eSruStatus.SRU_OK &&
                sruManager.AddFormData("2", $"{App.CurrentSession.ProgramUser.FirstName} {App.CurrentSession.ProgramUser.LastName}".Trim()) == eSruStatus.SRU_OK &&
                sruManager.AddFormData("3", "1") == eSruStatus.SRU_OK)
            {
                foreach (Customer customer in customers)
                {
                    // Both counters grow by one per customer, so their sum written as field 15
                    // equals the number of customers processed.
                    if ((SRUMediaType)(customer.RSVMedia) == SRUMediaType.v610)
                    {
                        numberOfExcepted++;
                    }
                    else
                    {
                        numberOfNotExcepted++;
                    }
                    // On failure the loop stops with status not SRU_OK, so field 15, FinishForm
                    // and FinishSruFile are all skipped.
                    status = sruManager.AddFormData("4", customer.OrgNo);
                    if (status != eSruStatus.SRU_OK)
                    {
                        break;
                    }
                }
                if (status == eSruStatus.SRU_OK &&
                    sruManager.AddFormData("15", (numberOfExcepted + numberOfNotExcepted).ToString()) == eSruStatus.SRU_OK &&
                    sruManager.FinishForm() == eSruStatus.SRU_OK &&
                    sruManager.FinishSruFile() == eSruStatus.SRU_OK)
                {
                    // bFileSizeExceeded is passed by reference to the wrapper, so its value here
                    // can differ from the false set at the start.
                    if (sruManager.HandleFiloverforing(ref bFileSizeExceeded) != eSruStatus.SRU_OK)
                    {
                        Message.Error("Misslyckades med att skapa BLANKETTER.ANST.");
                    }
                    else
                    {
                        bOk = true;
                    }
                }
            }

            try
            {
                // A partial Tmp.sru is deleted only on failure; any error while deleting is
                // ignored so the cleanup below still runs.
                if (!bOk && File.Exists(blanketterFile))
                {
                    File.Delete(blanketterFile);
                }
            }
            catch
            {

            }

            // The temp folder and its contents are removed whether or not the file was made.
            DirectoryUtil.RemoveDirectoriesAndFiles(tmpDir);

            return bOk;
        }

        /// <summary>
        /// Writes no forms itself: it initialises as a non-respite run with the given folders and
        /// then calls HandleFiloverforing.
        /// </summary>
        public bool CreateIncomeTaxFile(string sruPath, string exportPath, out bool bFileSizeExceeded)
        {
            SruManagerWrapper sruManager = new SruManagerWrapper();

            bFileSizeExceeded = false;
            if (!InitSru(sruPath, exportPath, false))
            {
                return false;
            }

            if (sruManager.HandleFiloverforing(ref bFileSizeExceeded) != eSruStatus.SRU_OK)
            {
                Message.Error("Misslyckades med att skapa BLANKETTER.SRU.");
                return false;
            }

            return true;
        }
    }
}
