/*
 * Builds an INI-style parameter file for an external program, encoded as Windows-1252, describing
 * one customer, the signed-in user, the bureau and related companies. WriteParamFile creates a
 * private SimpleIniFileWriter and passes it through a fixed chain of Handle methods; each one
 * selects a section and appends key=value lines, and small Get helpers turn customer enums and
 * names into short codes and display strings. Most keys go to the Klient section, while board
 * members, the bureau, the parent company and each subsidiary get sections of their own. A
 * reopened section keeps appending to its earlier buffer, so the order of the calls fixes the key
 * order inside each section. Any exception on the way is traced and gives a false result instead
 * of a file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows;
using static BureauServer.AppInfo;
using BureauServer.BusinessObjects;
using Util;
using Util.Assembly;
using Util.DataTypeExtension;
using Util.DataTypes;
using Util.Diagnostics;

namespace Bureau.ExternalAppControl
{
    /// <summary>
    /// Holds only static helpers; the one piece of shared state is writtenSubsidiaries, which
    /// WriteParamFile resets before each subsidiary pass.
    /// </summary>
    public class ParamFile
    {
        #region SimpleIniFileWriter

        /// <summary>
        /// Collects the INI text in memory, one StringBuilder per section, and writes it all at
        /// once; nothing touches the disk until WriteIniFile is called.
        /// </summary>
        private class SimpleIniFileWriter
        {
            /// <summary>
            /// Maps each section name to its buffer; every buffer already begins with its own
            /// [name] header line, so the file is just the values concatenated.
            /// </summary>
            private Dictionary<string, StringBuilder> _sections = 
                new Dictionary<string, StringBuilder>();
            /// <summary>
            /// The section currently being written; Write appends here, so SetSection must be
            /// called first or Write fails on a null buffer.
            /// </summary>
            private StringBuilder _buffer;

            /// <summary>
            /// Reopening an existing section makes it current again, and later writes go after its
            /// earlier lines, so a section is never split or repeated; Klient, then Styrelse 1,
            /// then Klient again still yields a single [Klient] block.
            /// </summary>
            public void SetSection(string section)
            {
                if (!_sections.TryGetValue(section, out _buffer))
                {
                    _buffer = new StringBuilder();
                    _buffer.AppendLine("[" + section + "]");
                    _sections.Add(section, _buffer);
                }
            }

            /// <summary>
            /// Emits key=value and a line break, with no escaping and no check for repeated keys,
            /// so writing the same key twice in one section produces two lines.
            /// </summary>
            public void Write(string key, string value)
            {
                _buffer.Append(key);
                _buffer.Append('=');
                _buffer.Append(value);
                _buffer.AppendLine();
            }

            public void Write(string key, int value)
            {
                Write(key, value.ToString());
            }

            /// <summary>
            /// Formatting of the decimal, including the null case, is left to ToStringISO.
            /// </summary>
            public void Write(string key, decimal? value)
            {
                Write(key, value.ToStringISO());
            }

            /// <summary>
            /// Booleans become 1 or 0, so true writes Key=1.
            /// </summary>
            public void Write(string key, bool value)
            {
                Write(key, Convert.ToInt32(value).ToString());
            }

            /// <summary>
            /// A null Guid still writes the key, with an empty value, instead of leaving it out.
            /// </summary>
            public void Write(string key, Guid? value)
            {
                Write(key, value.HasValue ? value.ToString() : string.Empty);
            }

            /// <summary>
            /// Sections are concatenated in the dictionary's enumeration order. The method returns
            /// true whenever WriteAllText does not throw; a failure surfaces as an exception, which
            /// WriteParamFile catches.
            /// </summary>
            public bool WriteIniFile(string path)
            {
                StringBuilder fileContent = new StringBuilder();
                foreach (StringBuilder buffer in _sections.Values)
                    fileContent.Append(buffer);

                // Ordning har betydelse, så använd enkel textfil med 1252 (ANSI) formatering.
                File.WriteAllText(path, fileContent.ToString(), Encoding.GetEncoding(1252));
                return true;
            }
        }

        #endregion SimpleIniFileWriter

        /// <summary>
        /// Name of the main section; most handlers call SetSection with it before writing, because
        /// an earlier handler may have left another section current.
        /// </summary>
        private const string klientSection = "Klient";
        /// <summary>
        /// Customer ids already written as subsidiaries during one HandleSubsidiaries pass,
        /// including its recursion; only the keys are consulted. WriteParamFile replaces it with an
        /// empty dictionary before each pass.
        /// </summary>
        private static Dictionary<Guid, string> writtenSubsidiaries;

        /// <summary>
        /// Adds a trailing backslash when it is missing, so a path ending in Data becomes one
        /// ending in Data\, and a path that already ends in a backslash is returned as is; an empty
        /// path stays empty rather than becoming a lone backslash.
        /// </summary>
        private static string AppendBackSlash(string path)
        {
            if (path.IsEmpty())
                return path;

            if (path[path.Length - 1].Equals('\\'))
                return path;

            return path + "\\";
        }

        /// <summary>
        /// Uses the organisation-number display format when the stored number validates as one,
        /// otherwise the personal-number format; a value that passes neither check is returned as
        /// stored.
        /// </summary>
        private static string GetOrgNo(Customer customer)
        {
            string str = customer.OrgNo;
            if (str.IsOrgNo())
                str = OrgNo.GetOrgNoForDisplay(str);
            else if (str.IsPersonalNo())
                str = OrgNo.GetPersonalNoForDisplay(str);
            return str;
        }

        /// <summary>
        /// Puts the last name first: with a non-empty first name the result is the last name, a
        /// comma and a space, then the first name; otherwise it is just the last name.
        /// </summary>
        private static string GetName(string firstName, string lastName)
        {
            string result = lastName;
            if (!firstName.IsEmpty())
            {
                result = result.AppendToResult(firstName, ", ");
            }

            return result;
        }

        /// <summary>
        /// Joins the two parts with a single space through AppendToResult; it is also reused for
        /// zip code plus city.
        /// </summary>
        private static string GetNameFirstSpaceLast(string firstName, string lastName)
        {
            return firstName.AppendToResult(lastName, " ");
        }

        /// <summary>
        /// Sole traders and private persons are shown by their personal name, falling back to the
        /// company name when no last name is stored; every other customer type uses the company
        /// name.
        /// </summary>
        private static string GetCustomerName(Customer customer)
        {
            string result = string.Empty;
            if (customer.IsEnskildFirmaOrPrivatperson)
            {
                if (customer.LastName.IsEmpty())
                {
                    result = customer.CompanyName;
                }
                else
                {
                    result = GetName(customer.FirstName, customer.LastName);
                }
            }
            else
            {
                result = customer.CompanyName;
            }

            return result;
        }

        /// <summary>
        /// One-letter customer type code; an unlisted type returns an empty string, which GetFtgTyp
        /// then treats as belonging to neither group.
        /// </summary>
        private static string GetKundTyp(Customer customer)
        {
            switch (customer.CustomerType)
            {
                case Customer.CustomerTypeEnum.AB:
                    return "A";
                case Customer.CustomerTypeEnum.HB:
                    return "H";
                case Customer.CustomerTypeEnum.Stiftelse:
                    return "S";
                case Customer.CustomerTypeEnum.EnskildFirma:
                    return "E";
                case Customer.CustomerTypeEnum.Privatperson:
                    return "P";
            }

            return "";
        }

        /// <summary>
        /// One-letter civil status code; NotUsed gives a dash, and an unlisted value gives an empty
        /// string.
        /// </summary>
        private static string GetCivilStatus(Customer customer)
        {
            switch (customer.CivilStatus)
            {
                case Customer.CivilStatusEnum.NotUsed:
                    return "-";
                case Customer.CivilStatusEnum.DecedentEstate:
                    return "D";
                case Customer.CivilStatusEnum.Unmarried:
                    return "O";
                case Customer.CivilStatusEnum.Married:
                    return "G";
                case Customer.CivilStatusEnum.CohabitationWithChild:
                    return "E";
                case Customer.CivilStatusEnum.Partnership:
                    return "R";
                case Customer.CivilStatusEnum.Cohabitation:
                    return "S";
            }

            return "";
        }

        /// <summary>
        /// Returns the company-type letter and passes a related value out through str. Type codes
        /// A, H and S return themselves, with the parent company's organisation number. For E and P
        /// the civil status decides: O returns O with nothing, D returns D with the death year, G,
        /// S, E or R return G with the spouse's personal number, and any other status returns G
        /// with nothing. An empty type code leaves both results empty.
        /// </summary>
        private static string GetFtgTyp(Customer customer, out string str)
        {
            string kundTyp = GetKundTyp(customer);
            string civilStatus = GetCivilStatus(customer);
            string ftgTyp = string.Empty;
            str = string.Empty;
            char[] chTyp1 = new char[] { 'A', 'H', 'S' };
            char[] chTyp2 = new char[] { 'E', 'P' };
            char[] chSpouse = new char[] { 'G', 'S', 'E', 'R' };

            // IndexOfAny on a one-character code works as a test of membership in the listed
            // letters.
            if (kundTyp.IndexOfAny(chTyp1) >= 0)
            {
                ftgTyp = kundTyp;
                str = OrgNo.GetOrgNoForDisplay(customer.MotherOrgNo);    // Visa ev. moderbolaget.
            }
            else if (kundTyp.IndexOfAny(chTyp2) >= 0)
            {
                if (civilStatus.Equals("O"))
                {
                    ftgTyp = civilStatus;
                    str = string.Empty;
                }
                else if (civilStatus.Equals("D"))
                {
                    ftgTyp = civilStatus;
                    str = customer.DeathYear.ToString();
                }
                else if (civilStatus.IndexOfAny(chSpouse) >= 0)
                {
                    ftgTyp = "G";
                    str = OrgNo.GetPersonalNoForDisplay(customer.SpousePNo);
                }
                else
                {
                    ftgTyp = "G";
                    str = string.Empty;
                }
            }

            return ftgTyp;
        }

        /// <summary>
        /// Declaration media code; NotUsed and unlisted values both give an empty string.
        /// </summary>
        private static string GetRSVMedia(Customer customer)
        {
            switch (customer.RSVMedia)
            {
                case Customer.RSVMediaEnum.NotUsed: return "";
                case Customer.RSVMediaEnum.PaperForm: return "B";
                case Customer.RSVMediaEnum.SRU: return "S";
                case Customer.RSVMediaEnum.ELDA: return "E";
            }

            return "";
        }

        /// <summary>
        /// Builds a '&gt;'-separated string of server instance, database name, bureau id,
        /// accounting program path and server base data directory; when no accounting program
        /// applies, the path part is empty and two separators end up next to each other.
        /// </summary>
        private static string BuildComDatabaseInfo(Customer customer, ApplEnum applEnum)
        {
            string info = App.CurrentSession.DatabaseServerInstance + ">" + 
                App.CurrentSession.DatabaseName + ">" + App.CurrentSession.Bureau.BureauId.ToString();

            ApplEnum usedApplEnum = ApplEnum.Unknown;
            // Only the path is used here; the substituted application handed back through
            // usedApplEnum is discarded.
            string accountingExePath = GetAccountingExePath(customer, applEnum, out usedApplEnum);
            info += ">" + accountingExePath;
            return info + ">" + AppDirUtil.ServerBaseDataDirectory;
        }

        /// <summary>
        /// Opens the Klient section, so it has to run first: that makes Klient the first section
        /// created and puts these identity keys at its top.
        /// </summary>
        private static void HandleBaseInfo1(ref SimpleIniFileWriter iniFileWriter, string startParam, Customer customer, ApplEnum applEnum)
        {
            iniFileWriter.SetSection(klientSection);
            iniFileWriter.Write("Version", "1");
            iniFileWriter.Write("StartParam", startParam);
            iniFileWriter.Write("KlientExe", AssemblyInfo.EntryAssemblyLocation);
            iniFileWriter.Write("KlientVer", "5.0");

            // Bokföringsprogram ska inte visa versionen med det gröna Beta-meddelandet.
            string bureauVersion = AssemblyInfo.DisplayEntryAssemblyVersion;
            // The replacement looks for the exact text " ß"; if that text is absent, the version
            // passes through unchanged.
            if (applEnum == ApplEnum.Admin) 
                bureauVersion = bureauVersion.Replace(" ß", "");

            iniFileWriter.Write("BureauVer", bureauVersion);
            iniFileWriter.Write("ComServer", "MiriVia.COMServer");
            string comDatabaseInfo = BuildComDatabaseInfo(customer, applEnum);
            iniFileWriter.Write("ComDatabaseInfo", comDatabaseInfo);
            iniFileWriter.Write("Produktnamn", AssemblyInfo.EntryAssemblyProduct);
            iniFileWriter.Write("KlientData", AppendBackSlash(App.CurrentSession.DataDirectoryInfo.BureauDataDirectory));
            iniFileWriter.Write("KundNr", customer.CustomerNo);
            iniFileWriter.Write("GUID", customer.OnlineCompanyGuid);
            // BasDir points at the customer's own directory and ends in a backslash.
            iniFileWriter.Write("BasDir", AppendBackSlash(App.CurrentSession.DataDirectoryInfo.GetCustomerDirectory(customer.CustomerNo)));
            iniFileWriter.Write("OrgNr", GetOrgNo(customer));
        }

        /// <summary>
        /// Writes the signing mode, the fiscal year periods, name and address, the type codes and
        /// the related number that GetFtgTyp hands back. It can return early, so anything added
        /// after the final block would be skipped for some customer types.
        /// </summary>
        private static void HandleBaseInfo2(ref SimpleIniFileWriter iniFileWriter, Customer customer)
        {
            iniFileWriter.SetSection(klientSection);

            if (customer.CustomerType != Customer.CustomerTypeEnum.Privatperson &&
                customer.CustomerType != Customer.CustomerTypeEnum.EnskildFirma)
            {
                // DeklSign is written only for company types whose respite type is electronic (E)
                // or manual (M) signature; every other combination leaves the key out.
                if (customer.RespiteType == Customer.RespiteTypeEnum.ElectronicSignature ||
                    customer.RespiteType == Customer.RespiteTypeEnum.ManualSignature)
                {
                    iniFileWriter.Write("DeklSign", (customer.RespiteType == Customer.RespiteTypeEnum.ElectronicSignature) ? "E" : "M");
                }
            }

            DateTime now = DateTime.Today;

            string ftgTyp;

            // Takes the last fiscal year, in list order, that ended strictly before today, which
            // means a completed year; a year ending today does not count.
            FiscalYear fiscalYear = customer.FiscalYears.FindLast(fy => fy.EndDate < now);
            string strRakar, strRakarLong;
            if (fiscalYear != null)
            {
                string startDate = fiscalYear.StartDate.ToStringISODate();
                string endDate = fiscalYear.EndDate.ToStringISODate();
                // SubstringSafe at positions 5 and 8 takes two characters each, which in an ISO
                // date are month and day, so a year running from July 1 to June 30 gives
                // 0701-0630; RakarLong keeps both full dates joined by a dash.
                strRakar = $"{startDate.SubstringSafe(5, 2)}{startDate.SubstringSafe(8, 2)}" +
                    $"-{endDate.SubstringSafe(5, 2)}{endDate.SubstringSafe(8, 2)}";
                strRakarLong = $"{startDate}-{endDate}";
            }
            else
            {
                // Without a completed fiscal year, a calendar-year period is assumed and the long
                // form is left empty.
                strRakar = "0101-1231";
                strRakarLong = string.Empty;
            }
            iniFileWriter.Write("Rakar", strRakar);
            iniFileWriter.Write("RakarLong", strRakarLong);

            // Same formatting as above, but for the current fiscal year; only the start date is
            // checked for presence.
            if (customer.CurrentFiscalYearStartDate != null)
            {
                string startDate = customer.CurrentFiscalYearStartDate.ToStringISODate();
                string endDate = customer.CurrentFiscalYearEndDate.ToStringISODate();
                strRakar = $"{startDate.SubstringSafe(5, 2)}{startDate.SubstringSafe(8, 2)}" +
                    $"-{endDate.SubstringSafe(5, 2)}{endDate.SubstringSafe(8, 2)}";
                strRakarLong = $"{startDate}-{endDate}";
            }
            else
            {
                strRakar = "0101-1231";
                strRakarLong = string.Empty;
            }

            iniFileWriter.Write("NuvRakar", strRakar);
            iniFileWriter.Write("NuvRakarLong", strRakarLong);
            iniFileWriter.Write("Namn", GetCustomerName(customer));
            iniFileWriter.Write("Adress", customer.Address);
            iniFileWriter.Write("Adress2", customer.Address2);
            iniFileWriter.Write("Postnummer", customer.ZipCode);
            iniFileWriter.Write("Ort", customer.City);
            iniFileWriter.Write("Postadress", customer.ZipCode + " " + customer.City);
            iniFileWriter.Write("Landskod", (customer.Country != null ? customer.Country.CountryCode : string.Empty));
            iniFileWriter.Write("KundTyp", GetKundTyp(customer));
            iniFileWriter.Write("CivilStatus", GetCivilStatus(customer));
            // The returned letter becomes FtgTyp, while the out value (parent organisation number,
            // spouse's personal number or death year) lands in the local ftgTyp used below.
            iniFileWriter.Write("FtgTyp", GetFtgTyp(customer, out ftgTyp));

            // FtgNamn is written for companies and sole traders; private persons get no such key.
            if (customer.IsABOrHBOrStiftelse || customer.IsEnskildFirma)
                iniFileWriter.Write("FtgNamn", customer.CompanyName);

            // Companies get OrgNr2 set to the parent's organisation number and stop here.
            if (customer.IsABOrHBOrStiftelse)
            {
                iniFileWriter.Write("OrgNr2", ftgTyp);
                return;
            }
            
            if (customer.IsEnskildFirmaOrPrivatperson)
            {
                // Married, partnered or cohabiting persons get the spouse's personal number in
                // both keys and stop; a decedent estate instead gets the death year as DodsboAr.
                if (customer.IsGiftOrPartnerOrSambo)
                {
                    iniFileWriter.Write("MakeMakaPersonNr", ftgTyp);
                    iniFileWriter.Write("OrgNr2", ftgTyp);
                    return;
                }

                if (customer.IsDodsbo)
                {
                    iniFileWriter.Write("DodsboAr", ftgTyp);
                }
            }
        }

        /// <summary>
        /// Integer code written as VATPeriod; Quarter is 2 and TwoMonths is 3, and unlisted values
        /// give 0.
        /// </summary>
        private static int GetVATPeriodInt(Customer.VATPeriodEnum vatPeriod)
        {
            switch (vatPeriod)
            {
                case Customer.VATPeriodEnum.NotUsed:
                    return 0;
                case Customer.VATPeriodEnum.OneMonth:
                    return 1;
                case Customer.VATPeriodEnum.Quarter:
                    return 2;
                case Customer.VATPeriodEnum.TwoMonths:
                    return 3;
                case Customer.VATPeriodEnum.Year:
                    return 4;
            }

            return 0;
        }

        /// <summary>
        /// Writes contact persons, phone and web details, VAT data, the signed-in user and that
        /// user's role on the customer's assignment for this application, then share and employee
        /// figures.
        /// </summary>
        private static void HandleBaseInfo3(ref SimpleIniFileWriter iniFileWriter, Customer customer, ApplEnum applEnum)
        {
            iniFileWriter.SetSection(klientSection);

            string value = string.Empty;
            // Only persons flagged as contacts are joined, each as last name, comma, first name,
            // with '; ' between them; if there are none, Kontakt is left out entirely.
            foreach (CustomerPerson customerPerson in customer.CustomerPersons)
            {
                if (customerPerson.Contact)
                {
                    string name = GetName(customerPerson.FirstName, customerPerson.LastName);
                    value = value.AppendToResult(name, "; ");
                }
            }

            if (!value.IsEmpty())
                iniFileWriter.Write("Kontakt", value);

            // The main contact block is written if either name is present, and then all five keys
            // appear even when some are empty.
            if (!customer.CustomerPersonsContactFirstName.IsEmpty() || !customer.CustomerPersonsContactLastName.IsEmpty())
            {
                iniFileWriter.Write("HuvudkontaktFNamn", customer.CustomerPersonsContactFirstName);
                iniFileWriter.Write("HuvudkontaktENamn", customer.CustomerPersonsContactLastName);
                iniFileWriter.Write("HuvudkontaktTelefon", customer.CustomerPersonsContactPhone);
                iniFileWriter.Write("HuvudkontaktMobil", customer.CustomerPersonsContactPhoneMobile);
                iniFileWriter.Write("HuvudkontaktEpost", customer.CustomerPersonsContactEmail);
            }

            iniFileWriter.Write("Besoksadress", customer.VisitingAddress);
            iniFileWriter.Write("Telefon", customer.Phone);
            iniFileWriter.Write("Telefon2", customer.Phone2);
            iniFileWriter.Write("Fax", customer.Fax);

            // The mobile phone is written only for sole traders and private persons.
            if (customer.IsEnskildFirmaOrPrivatperson)
                iniFileWriter.Write("MobilTelefon", customer.PhoneMobile);

            iniFileWriter.Write("EPost", customer.Email);
            iniFileWriter.Write("Web", customer.HomePage);
            iniFileWriter.Write("Kategori", customer.SortKey);
            iniFileWriter.Write("KlientKategori", (customer.CustomerCategory != null ? customer.CustomerCategory.Category : string.Empty));
            iniFileWriter.Write("KreditGrans", customer.CreditLimit);
            iniFileWriter.Write("BankGiro", customer.BG);
            iniFileWriter.Write("PlusGiro", customer.PG);
            iniFileWriter.Write("KortNamn", customer.ShortName);
            iniFileWriter.Write("Bransch", (customer.LineOfTrade != null ? customer.LineOfTrade.LineOfTradeName : string.Empty));

            // VAT, VAT period, EAN and district code are skipped for private persons.
            if (!customer.IsPrivatperson)
            {
                iniFileWriter.Write("VAT", customer.VAT);
                iniFileWriter.Write("VATPeriod", GetVATPeriodInt(customer.VATPeriod));
                iniFileWriter.Write("EAN", customer.EAN);
                iniFileWriter.Write("Distriktskod", customer.DistrictCode);
            }

            iniFileWriter.Write("Signatur", App.CurrentSession.ProgramUser.Signature);
            iniFileWriter.Write("AnvandarNamn", GetNameFirstSpaceLast(App.CurrentSession.ProgramUser.FirstName, App.CurrentSession.ProgramUser.LastName));
            // HandlaggarTyp is always written exactly once: A for an administrator, D for a
            // project manager or when the bureau turns off participant checks, and otherwise P. P
            // is also written when the application has no assignment type or the customer has no
            // such assignment.
            MissionEnum missionEnum = Mission.ApplEnumToMissionEnum(applEnum, true);
            if (missionEnum != MissionEnum.NotUsed)
            {
                CustomerMissionSelections.CustomerMissionInfo missionInfo = customer.MissionSelections.GetMissionInfo(missionEnum);
                if (missionInfo != null)
                {
                    Guid? programRoleGuid;
                    bool isAdministrator;
                    bool isProjectManager;
                    missionInfo.GetRoleInfo(App.CurrentSession.ProgramUser.ProgramUserId, out programRoleGuid,
                        out isAdministrator, out isProjectManager);
                    if (isAdministrator)
                    {
                        iniFileWriter.Write("HandlaggarTyp", "A");
                    }
                    else if (isProjectManager || App.CurrentSession.Bureau.NoParticipantCheck)
                    {
                        iniFileWriter.Write("HandlaggarTyp", "D");
                    }
                    else
                    {
                        iniFileWriter.Write("HandlaggarTyp", "P");
                    }

                    // Ansvarig is written only when a responsible user is set and that user can
                    // still be loaded from the server.
                    if (missionInfo.Responsible != null)
                    {
                        ProgramUser programUser = App.BureauServerAPI.ProgramUsers.Get(missionInfo.Responsible.ProgramUserId);
                        if (programUser != null)
                        {
                            iniFileWriter.Write("Ansvarig", GetNameFirstSpaceLast(programUser.FirstName, programUser.LastName));
                        }
                    }
                }
                else
                    iniFileWriter.Write("HandlaggarTyp", "P");
            }
            else
                iniFileWriter.Write("HandlaggarTyp", "P");

            // The GUID key is written only for users with an online identity, while the flag below
            // reports the same condition as 1 or 0.
            if (App.CurrentSession.ProgramUser.OnlineUserGuid != null)
                iniFileWriter.Write("AnvandarGUID", App.CurrentSession.ProgramUser.OnlineUserGuid);

            iniFileWriter.Write("AnvandarEpost", App.CurrentSession.ProgramUser.EmailWork);
            iniFileWriter.Write("GalbemexOnlineAnvandare", (App.CurrentSession.ProgramUser.OnlineUserGuid != null));

            iniFileWriter.Write("AntalA", customer.StocksA);
            iniFileWriter.Write("AntalB", customer.StocksB);
            iniFileWriter.Write("NominelltA", customer.NomValueA);
            iniFileWriter.Write("NominelltB", customer.NomValueB);
            iniFileWriter.Write("RosterA", (customer.VotesA != null ? customer.VotesA.Value : (decimal?)null));
            iniFileWriter.Write("RosterB", (customer.VotesB != null ? customer.VotesB.Value : (decimal?)null));
            iniFileWriter.Write("KvinnorNuv", customer.FemaleEmpl);
            iniFileWriter.Write("ManNuv", customer.MaleEmpl);
            iniFileWriter.Write("StyrelseOrt", customer.BoardSite);
        }

        private static void HandleAccountingInfo(ref SimpleIniFileWriter iniFileWriter, Customer customer)
        {
        }

        /// <summary>
        /// Klientnr gets a fresh non-negative random integer on every call, so it differs between
        /// files generated for the same customer.
        /// </summary>
        private static void HandleBaseInfo4(ref SimpleIniFileWriter iniFileWriter, ApplEnum applEnum, Customer customer)
        {
            iniFileWriter.SetSection(klientSection);

            Random rand = new Random();
            iniFileWriter.Write("Klientnr", rand.Next());

            // DeklTyp is written only for the Skatt application.
            if (applEnum.Equals(ApplEnum.Skatt))
                iniFileWriter.Write("DeklTyp", GetRSVMedia(customer));

            // BokslutXBRL is 1 only when the annual report type is XBRL.
            iniFileWriter.Write("BokslutXBRL", (customer.AnnualReportType == Customer.AnnualReportTypeEnum.XBRL));
        }

        /// <summary>
        /// With no spouse nothing is written; otherwise the spouse's keys carry the suffix 2 inside
        /// the Klient section.
        /// </summary>
        private static void HandleSpouse(ref SimpleIniFileWriter iniFileWriter, Customer spouse)
        {
            if (spouse != null)
            {
                iniFileWriter.SetSection(klientSection);

                iniFileWriter.Write("KundNr2", spouse.CustomerNo);
                iniFileWriter.Write("Namn2", GetCustomerName(spouse));
                iniFileWriter.Write("EPost2", spouse.Email);
                iniFileWriter.Write("DeklTyp2", GetRSVMedia(spouse));

                // make path...
                string path = App.CurrentSession.DataDirectoryInfo.GetApplicationDirectory(spouse.CustomerNo, ApplEnum.Skatt);
                // Applies the same trailing-backslash rule as AppendBackSlash, inline.
                if (!path.IsEmpty() && !path.EndsWith("\\"))
                    path = path + "\\";

                // write path to SkattDir...
                iniFileWriter.Write("SkattDir2", path);
            }
        }

        /// <summary>
        /// Metoden tittar på <paramref name="applEnum" /> och <paramref name="customer" /> och ger
        /// normalt tillbaka applEnum, men skriver ut den använda enumen, om den inkommande
        /// applEnum inte är ett bokföringsprogram.
        /// </summary>
        /// <param name="customer"></param>
        /// <param name="applEnum"></param>
        /// <param name="usedApplEnum">Om metoden ber aplikationen att använda något annat program än det som anges
        /// av <paramref name="applEnum" />, returneras detta i det här fältet. Annars samma ApplEnum som <paramref name="applEnum" />.</param>
        /// <returns>Programåtkomst (exe-peken) till applEnum. Eller standardbokföringsprogrammet, om applEnum inte är ett bokföringsprogram.</returns>
        private static string GetAccountingExePath(Customer customer, ApplEnum applEnum, out ApplEnum usedApplEnum)
        {
            // Admin, Compact, Bravarel and Firma are used as given; any other application is
            // swapped for the customer's standard accounting program, and if that is Unknown the
            // path stays empty.
            string accountingExePath = string.Empty;

            usedApplEnum = applEnum;
            if (usedApplEnum != ApplEnum.Admin && usedApplEnum != ApplEnum.Compact &&
                usedApplEnum != ApplEnum.Bravarel && usedApplEnum != ApplEnum.Firma)
            {
                usedApplEnum = customer.StandardAccountingApplication;
            }

            if (usedApplEnum != ApplEnum.Unknown)
            {
                // Without a running WPF application, the COM server's placeholder path is returned
                // instead of a configured one; the cast assumes the running application is App.
                if (Application.Current != null)
                {
                    accountingExePath = ((App)Application.Current).LocalSettings.PathSettings.GetProgramPath(usedApplEnum);
                }
                else
                {
                    // För testprogram som använder Bureau-klassen.
                    accountingExePath = MiriVia.COMServer.COMAccountingExePathPlaceHolder;
                }
            }

            return accountingExePath;
        }

        /// <summary>
        /// Writes the accounting program's exe, its data directory and, for Bravarel, its
        /// connection data; all three keys are always written, left empty when the user may not
        /// start the program.
        /// </summary>
        private static void HandleBokforing(ref SimpleIniFileWriter iniFileWriter, Customer customer, ApplEnum applEnum)
        {
            iniFileWriter.SetSection(klientSection);

            ApplEnum usedApplEnum = applEnum;
            string accountingExePath = GetAccountingExePath(customer, applEnum, out usedApplEnum);
            // A program start counts only when an application was resolved and either the bureau
            // skips participant checks or the current user has a program start for that
            // application on this customer.
            bool hasAccountingProgramStart = (usedApplEnum != ApplEnum.Unknown &&
                (App.CurrentSession.Bureau.NoParticipantCheck || customer.HasProgramStart(App.CurrentSession.ProgramUser.ProgramUserId, usedApplEnum)));

            if (!hasAccountingProgramStart)
                accountingExePath = string.Empty;

            // Write namn/path...
            iniFileWriter.Write("BokforingExe", accountingExePath);

            // The variable is reused for the directory and cleared first, so a denied start writes
            // an empty BokforingDir.
            accountingExePath = string.Empty;
            if (hasAccountingProgramStart)
            {
                accountingExePath = App.CurrentSession.DataDirectoryInfo.GetApplicationDirectory(customer.CustomerNo, usedApplEnum);
            }

            // Write path to BokforingDir...
            iniFileWriter.Write("BokforingDir", accountingExePath);

            string connectInfo = string.Empty;
            if (hasAccountingProgramStart && usedApplEnum == ApplEnum.Bravarel)
            {
                // Get connect string...
                try
                {
                    // A null ApplicationData becomes empty; any exception from the lookup is
                    // traced and connectInfo stays empty, so the key is still written.
                    connectInfo = (App.BureauServerAPI.CustomerApplicationsData.Get(usedApplEnum, customer)).ApplicationData;
                    if (connectInfo == null)
                        connectInfo = string.Empty;
                }
                catch (Exception ex)
                {
                    Trace.ExceptionWrite("Exception in HandleBokforing():", ex);
                }
            }

            iniFileWriter.Write("BokforingConnectInfo", connectInfo);
        }

        /// <summary>
        /// Turns the board post into a fixed Swedish label; unlisted posts give an empty string.
        /// </summary>
        private static string GetStyrelseuppdrag(CustomerPerson cp)
        {
            switch (cp.Post)
            {
                case CustomerPerson.PostEnum.NoPost: return "Inget uppdrag";
                case CustomerPerson.PostEnum.ChairMan: return "Styrelseordf.";
                case CustomerPerson.PostEnum.BoardMember: return "Styrelseled.";
                case CustomerPerson.PostEnum.DeputyBoardMember: return "Styrelsesuppleant";
                case CustomerPerson.PostEnum.EmployeeRepresentative: return "Arbetstagarerepr";
                case CustomerPerson.PostEnum.AuthorizedAuditor: return "Aukt. rev.";
                case CustomerPerson.PostEnum.ApprovedAuditor: return "Godk. rev.";
                case CustomerPerson.PostEnum.DeputyAuditor: return "Rev. supp.";
                case CustomerPerson.PostEnum.AccountAuditor: return "Redovisningskonsult";
            }

            return string.Empty;
        }

        /// <summary>
        /// AntalStyrelse counts every customer person, not only those with a board post, and each
        /// person gets a numbered section of their own.
        /// </summary>
        private static void HandleStyrelse(ref SimpleIniFileWriter iniFileWriter, Customer customer)
        {
            iniFileWriter.SetSection(klientSection);
            iniFileWriter.Write("AntalStyrelse", customer.CustomerPersons.Count);

            int i = 0;
            foreach (CustomerPerson cp in customer.CustomerPersons)
            {
                i++;
                // Numbering starts at 1 in collection order, so three persons give sections
                // Styrelse 1 to Styrelse 3; the last one stays current, which is why the next
                // handler selects Klient again.
                iniFileWriter.SetSection(string.Format("Styrelse {0}", i));
                iniFileWriter.Write("PersonNr", OrgNo.GetPersonalNoForDisplay(cp.PersonalNo));
                iniFileWriter.Write("Namn", GetNameFirstSpaceLast(cp.FirstName, cp.LastName));
                iniFileWriter.Write("Fornamn", cp.FirstName);
                iniFileWriter.Write("Efternamn", cp.LastName);
                iniFileWriter.Write("Adress", cp.Address);
                // Zip code and city are joined with a space.
                iniFileWriter.Write("Postadress", GetNameFirstSpaceLast(cp.ZipCode, cp.City));
                iniFileWriter.Write("Telefon", cp.Phone);
                iniFileWriter.Write("Fax", cp.Fax);
                iniFileWriter.Write("EPost", cp.Email);
                iniFileWriter.Write("VD", cp.CEO);
                iniFileWriter.Write("vVD", cp.ViceCEO);
                iniFileWriter.Write("Ekonomiansvarig", cp.FinanceManager);
                iniFileWriter.Write("Firmatecknare", cp.Authorized2Sign);
                iniFileWriter.Write("Agare", cp.CompanyOwner);
                iniFileWriter.Write("Styrelseuppdrag", GetStyrelseuppdrag(cp));
                iniFileWriter.Write("AntalA", cp.StocksA);
                iniFileWriter.Write("AntalB", cp.StocksB);
                iniFileWriter.Write("Roster", cp.Votes);
            }
        }

        /// <summary>
        /// Tells the external program whether the database is on a server (S) or local (L), and
        /// whether the customer data and the assignment are read-only (R) or writable (W).
        /// </summary>
        private static void HandleDatabaseInfo(ref SimpleIniFileWriter iniFileWriter, bool customerReadOnly, bool missionReadOnly, Customer customer)
        {
            iniFileWriter.SetSection(klientSection);

            iniFileWriter.Write("DatabasTyp", (App.CurrentSession.ServerDatabase ? "S" : "L"));
            iniFileWriter.Write("KlientLasSkriv", (customerReadOnly ? "R" : "W"));
            iniFileWriter.Write("LasSkriv", (missionReadOnly ? "R" : "W"));
            // The salary database name is derived from the customer id and the current database
            // name.
            iniFileWriter.Write("LonDatabas", BureauServer.ConvertDatabase.ConvertDatabase.CreateNewSalaryDatabaseName(customer.CustomerId, App.CurrentSession.DatabaseName));
            iniFileWriter.Write("SQLServer", App.CurrentSession.DatabaseServerInstance);

            // The local salary base data folder is given only for a local database.
            if (!App.CurrentSession.ServerDatabase)
            {
                iniFileWriter.Write("LocalLonBaseDataDir", Path.Combine(App.CurrentSession.DataDirectoryInfo.CommonDataDirectory, "Galbemex Lön local"));
            }
        }

        /// <summary>
        /// Bureau details go to a separate Byra section.
        /// </summary>
        private static void HandleByra(ref SimpleIniFileWriter iniFileWriter)
        {
            iniFileWriter.SetSection("Byra");
            iniFileWriter.Write("OrgNr", App.CurrentSession.Bureau.OrgNo);
            iniFileWriter.Write("Namn", App.CurrentSession.Bureau.Name);
            iniFileWriter.Write("Adress", App.CurrentSession.Bureau.Address);
            iniFileWriter.Write("Postadress", GetNameFirstSpaceLast(App.CurrentSession.Bureau.ZipCode, App.CurrentSession.Bureau.City));
            iniFileWriter.Write("Besoksadress", App.CurrentSession.Bureau.VisitingAddress);
            iniFileWriter.Write("Telefon", App.CurrentSession.Bureau.Phone);
            iniFileWriter.Write("Fax", App.CurrentSession.Bureau.Fax);
            iniFileWriter.Write("EPost", App.CurrentSession.Bureau.Email);
            iniFileWriter.Write("GUID", App.CurrentSession.Bureau.OnlineBureauGuid);
        }

        /// <summary>
        /// Only the first related customer whose organisation number equals this customer's
        /// MotherOrgNo is used. It is linked from Klient through Moder and described in a section
        /// named by its customer number. A match needs identical strings.
        /// </summary>
        private static void HandleMother(ref SimpleIniFileWriter iniFileWriter, Customer customer, List<Customer> relatedCustomerList)
        {
            if (!customer.MotherOrgNo.IsEmpty())
            {
                foreach (Customer mother in relatedCustomerList)
                {
                    if (mother.OrgNo.Equals(customer.MotherOrgNo))
                    {
                        iniFileWriter.SetSection(klientSection);
                        iniFileWriter.Write("Moder", mother.CustomerNo);
                        // This section is named by the bare customer number, whereas subsidiary
                        // sections carry a '*' prefix.
                        iniFileWriter.SetSection(mother.CustomerNo);
                        iniFileWriter.Write("OrgNr", OrgNo.GetOrgNoForDisplay(mother.OrgNo));
                        iniFileWriter.Write("FtgNamn", mother.CompanyName);
                        iniFileWriter.Write("Namn", GetCustomerName(mother));
                        iniFileWriter.Write("KundTyp", GetKundTyp(mother));
                        iniFileWriter.Write("CivilStatus", GetCivilStatus(mother));
                        string str;
                        iniFileWriter.Write("FtgTyp", GetFtgTyp(mother, out str));
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Lists related customers as DotterN keys in motherSection, numbered from 1, skipping the
        /// one whose organisation number equals this customer's MotherOrgNo and any already
        /// written. Each child is described in a section named '*' plus its customer number, and
        /// the method then recurses with that section as the parent to find the child's own
        /// subsidiaries. writtenSubsidiaries makes sure each customer id is written only once per
        /// file, which also keeps the recursion from revisiting a customer.
        /// </summary>
        private static void HandleSubsidiaries(ref SimpleIniFileWriter iniFileWriter, string motherSection, Customer customer, List<Customer> relatedCustomerList)
        {
            // <DotterN>=A00030
            // Beteckningen A00030 innebär en länk till en annan sektion som kan innehålla information om dotterbolaget
            int i = 1;
            string str = string.Empty;
            foreach (Customer child in relatedCustomerList)
            {
                // Inte blir man sin egen dotter.
                // Undvik dubbletter.
                if (!child.OrgNo.Equals(customer.MotherOrgNo) && !writtenSubsidiaries.TryGetValue(child.CustomerId, out str))
                {
                    // i advances only for children that are actually written, so the keys stay
                    // consecutive even when some customers are skipped.
                    string key = string.Format("Dotter{0}", i++);
                    string value = child.CustomerNo;
                    // The child is recorded before recursing, so a descendant list that contains
                    // this child again will not write it a second time.
                    writtenSubsidiaries.Add(child.CustomerId, str);

                    // Marker dotterkunden med * anger att  Galbemex Proceedautomatiken söker i klientens info-fil.
                    value = '*' + value;
                    // The section is selected again on every pass, because the child's section and
                    // the recursive call leave another section current.
                    iniFileWriter.SetSection(motherSection);
                    iniFileWriter.Write(key, value);
                    iniFileWriter.SetSection(value);
                    iniFileWriter.Write("OrgNr", OrgNo.GetOrgNoForDisplay(child.OrgNo));
                    iniFileWriter.Write("FtgNamn", child.CompanyName);
                    iniFileWriter.Write("Namn", GetCustomerName(child));
                    iniFileWriter.Write("KundTyp", GetKundTyp(child));
                    iniFileWriter.Write("CivilStatus", GetCivilStatus(child));
                    string str2;
                    iniFileWriter.Write("FtgTyp", GetFtgTyp(child, out str2));

                    // Hitta "barnbarnsbolag" (mindre troligt).
                    HandleSubsidiaries(ref iniFileWriter, value, child, App.BureauServerAPI.Customers.GetCustomerStructureList(child.MotherOrgNo, child.OrgNo));
                }
            }

            // Both count keys get the number written at this level: two written children leave i
            // at 3, so 2 is written. With no children the counts are still written, as 0.
            iniFileWriter.SetSection(motherSection);
            iniFileWriter.Write("AntalDotterbolag", i - 1);
            iniFileWriter.Write("AntalDotterföretag", i - 1);
        }

        /// <summary>
        /// Returns true once the file is written and false on any exception, which is traced. The
        /// handler order sets the key order within Klient, because each handler appends to the same
        /// section buffer.
        /// </summary>
        public static bool WriteParamFile(ApplEnum applEnum,
                                                            string path,
                                                            // Startparam skickas ner för att ApplEnum behöver komma ner till skrivaren.
                                                            string startParam,
                                                            Customer customer,
                                                            Customer spouse,
                                                            bool customerReadOnly,
                                                            bool missionReadOnly,
                                                            List<Customer> relatedCustomerList)
        {
            try
            {
                var iniFileWriter = new SimpleIniFileWriter();

                HandleBaseInfo1(ref iniFileWriter, startParam, customer, applEnum);
                HandleBaseInfo2(ref iniFileWriter, customer);
                HandleBaseInfo3(ref iniFileWriter, customer, applEnum);
                HandleAccountingInfo(ref iniFileWriter, customer);
                HandleBaseInfo4(ref iniFileWriter, applEnum, customer);
                HandleSpouse(ref iniFileWriter, spouse);
                HandleBokforing(ref iniFileWriter, customer, applEnum);
                HandleStyrelse(ref iniFileWriter, customer);
                HandleDatabaseInfo(ref iniFileWriter, customerReadOnly, missionReadOnly, customer);
                HandleByra(ref iniFileWriter);
                HandleMother(ref iniFileWriter, customer, relatedCustomerList);

                // Cleared here so that subsidiaries recorded for an earlier file are not skipped
                // in this one; HandleSubsidiaries needs the dictionary to be non-null.
                writtenSubsidiaries = new Dictionary<Guid,string>();
                HandleSubsidiaries(ref iniFileWriter, klientSection, customer, relatedCustomerList);

                return iniFileWriter.WriteIniFile(path);
            }
            catch (Exception ex)
            {
                Trace.ExceptionWrite("Error in WriteParamFile", ex);
                return false;
            }
        }        
    }
}
