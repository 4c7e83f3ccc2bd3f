/*
 * Represents one row of a customer-creation wizard. Each row holds the inherited customer data, a
 * boolean import flag for each ApplEnum value that IsDataImported handles, a list of source paths
 * and a checked state, and raises PropertyChanged so a bound view refreshes. Every row keeps a
 * reference to the shared list of all rows. Duplicate detection, spouse lookup and the status text
 * in Information are all worked out by scanning that list for rows whose OrgNo matches.
 * Information combines the checked state, whether another row with the same OrgNo has a non-empty
 * CustomerId, and a path count from GetNoOfPaths, which may read the file system. Two static
 * comparers sort rows by OrgNo, breaking ties by CustomerNo or by newest LastEdited.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Util.DataTypes;
using Util.DataTypeExtension;

namespace Alsavan.KlientDLL
{
    /// <summary>
    /// Klass för de uppgifter som krävs för att skapa en kund
    /// </summary>
    public class CreateCustomerWizardArg : CreateCustomerArg, INotifyPropertyChanged
    {
        /// <summary>
        /// Backing field for IsChecked; set it only through the property so the change
        /// notifications fire.
        /// </summary>
        private bool _isChecked;
        /// <summary>
        /// The list of all wizard rows, this one included, shared by reference. Rows added to it
        /// later are seen by every lookup, and each lookup scans it linearly.
        /// </summary>
        private List<CreateCustomerWizardArg> List { get; set; }
        /// <summary>
        /// Paths starts empty and ProgramCustomerName starts as an empty string, so DisplayName
        /// falls back to Name until a program name is set.
        /// </summary>
        public CreateCustomerWizardArg(List<CreateCustomerWizardArg> surroundingList)
        {
            Paths = new List<string>();
            List = surroundingList;
            ProgramCustomerName = string.Empty;
        }
        public string CustomerNo { get; set; }
        public Guid CustomerId { get; set; }
        /// <summary>
        /// True when another row in the shared list has the same OrgNo and a non-empty CustomerId;
        /// this row's own CustomerId is not considered.
        /// </summary>
        public bool Update { get { return HasDatabaseDuplicate; } }
        public bool AdminImport { get; set; }
        public bool LonSpecialImport { get; set; }
        public bool Lon600Import { get; set; }
        public bool AnlaggningImport { get; set; }
        public bool BokslutImport { get; set; }
        public bool KoncernImport { get; set; }
        public bool AnalysImport { get; set; }
        public bool SkattImport { get; set; }
        public bool AdminRegisterImport { get; set; }
        public DateTime LastEdited { get; set; }
        /// <summary>
        /// Empty when LastEdited still holds its default DateTime.MinValue; otherwise the ISO date
        /// followed by the current culture's short time.
        /// </summary>
        public string DisplayLastEdited { get { return LastEdited == DateTime.MinValue ? string.Empty : LastEdited.ToStringISODate() + " " + LastEdited.ToShortTimeString(); } }

        /// <summary>
        /// Läser av om kunden är vald i processen för nyhantering av kund
        /// </summary>
        public bool IsChecked
        {
            get
            {
                return _isChecked;
            }

            set
            {
                _isChecked = value;
                // Information is also raised because its text depends on IsChecked.
                OnPropertyChanged("IsChecked");
                OnPropertyChanged("Information");

                // With joint taxation, the spouse row's path count depends on whether this row is
                // checked, so the first row whose OrgNo matches SpousePNo is told to refresh its
                // Information as well.
                if (!SpousePNo.IsEmpty())
                {
                    CreateCustomerWizardArg spousePNo = List.Find(delegate(CreateCustomerWizardArg c) 
                    { return Util.DataTypes.OrgNo.Equals(SpousePNo, c.OrgNo); });

                    if (spousePNo != null)
                    {
                        spousePNo.OnPropertyChanged("Information");
                    }
                }
                
            }
        }
        /// <summary>
        /// Namn för kunden
        /// </summary>
        public string ProgramCustomerName { get; set; }
        /// <summary>
        /// True when some other checked row shares this OrgNo. For example, if rows A and B have
        /// the same OrgNo and only A is checked, B reports the duplicate message but A does not.
        /// </summary>
        private bool HasCheckedDuplicate
        {
            get
            {
                return List.Count(c => c != this &&  c.IsChecked && Util.DataTypes.OrgNo.Equals(c.OrgNo, this.OrgNo)) > 0;
            }
        }
        private bool HasDatabaseDuplicate
        {
            get
            {
                return List.Count(c => c != this && Util.DataTypes.OrgNo.Equals(c.OrgNo, this.OrgNo) && !c.CustomerId.Equals(Guid.Empty)) > 0;
            }
        }

        private string ExistingCustomerNameAndNo
        {
            get
            {
                // Exists and First use the same predicate, so First cannot throw here. If several
                // rows match, the earliest in list order supplies the text. Information only reads
                // this when Update is true, which uses the same condition.
                if (List.Exists(c => c != this && Util.DataTypes.OrgNo.Equals(c.OrgNo, this.OrgNo) && !c.CustomerId.Equals(Guid.Empty)))
                {
                    CreateCustomerWizardArg customerWizardArg = List.First(c => c != this && Util.DataTypes.OrgNo.Equals(c.OrgNo, this.OrgNo) && !c.CustomerId.Equals(Guid.Empty)); 
                    return string.Format("{0}-{1} ({2})", customerWizardArg.CustomerNo, customerWizardArg.Name, customerWizardArg.DisplayOrgNo);
                }

               return string.Empty;
            }
        }

        /// <summary>
        /// Läser av uppgifter för aktuell kund (Import i steg 3)
        /// </summary>
        public string Information
        {
            get
            {
                // The flags are tested in a fixed order (Anlaggning, Bokslut, Koncern, Skatt), so
                // if several are set, the first one decides the text; any other flag gets the
                // generic message.
                if (IsChecked)
                {
                    int noOfPaths = GetNoOfPaths();
                    if (AnlaggningImport)
                    {
                        if (Update)
                            return string.Format("{0} anläggningsregister läggs till: {1}", noOfPaths, ExistingCustomerNameAndNo);
                        else
                            return string.Format("Kunden skapas och {0} anläggningsregister läggs till", noOfPaths);
                    }
                    else if (BokslutImport)
                    {
                        if (Update)
                            return string.Format("{0} bokslut läggs till: {1}", noOfPaths, ExistingCustomerNameAndNo);
                        else
                            return string.Format("Kunden skapas och {0} bokslut läggs till", noOfPaths);
                    }
                    else if (KoncernImport)
                    {
                        if (Update)
                            return string.Format("{0} koncernbokslut läggs till: {1}", noOfPaths, ExistingCustomerNameAndNo);
                        else
                            return string.Format("Kunden skapas och {0} koncernbokslut läggs till", noOfPaths);
                    }
                    else if (SkattImport)
                    {
                        if (Update)
                        {
                            // For Skatt, a count of zero is shown as joint taxation with
                            // SpousePNo. GetNoOfPaths returns zero when the tax data is stored on
                            // the spouse, and also when Paths is empty.
                            if (noOfPaths == 0)
                                return string.Format("{0} sambesk. med {1}", ExistingCustomerNameAndNo, SpousePNo);
                            else
                                return string.Format("{0} skattfiler läggs till: {1}", noOfPaths, ExistingCustomerNameAndNo);
                        }
                        else
                        {
                            if (noOfPaths == 0)
                                return string.Format("Kunden skapas, sambesk. med {0}", SpousePNo);
                            else
                                return string.Format("Kunden skapas och {0} skattfiler läggs till", noOfPaths);
                        }
                    }
                    else
                    {
                        if (Update)
                            return string.Format("Befintlig kund: {0}", ExistingCustomerNameAndNo);
                        else
                            return "Kunden skapas";
                    }
                }
                else
                {
                    // A missing OrgNo takes precedence over the duplicate message; any other
                    // unchecked row is reported as deselected.
                    if (!IsChecked && !HasOrgNo)
                        return "Orgnr saknas, kund tas ej med";
                    else if (!IsChecked && HasCheckedDuplicate)
                        return "Dubblett, tas ej med";
                    else
                        return "Kunden bortvald";
                }
            }
        }
        /// <summary>
        /// En eller flera sökvägar för programmet
        /// </summary>
        public List<string> Paths { get; set; }

        private int GetNoOfPaths()
        {
            // Applications other than the ones handled below count every entry in Paths.
            int noOfPaths = Paths.Count;

            // Counts only paths whose lower-cased text ends in ".anl". For example, "a.ANL" and
            // "b.txt" give 1.
            if (AnlaggningImport)
                noOfPaths = Paths.Count(p => p.ToLower().EndsWith(".anl"));
            else if (SkattImport)
            {
                //När sambeskattning finns används skatteuppgifterna från makens orgnr
                if (!SpousePNo.IsEmpty())
                {
                    CreateCustomerWizardArg spousePNo = List.Find(delegate(CreateCustomerWizardArg c) 
                    { return Util.DataTypes.OrgNo.Equals(SpousePNo, c.OrgNo); });

                    // The spouse row must exist and be checked. When GetStoragePerson(OrgNo,
                    // SpousePNo) returns 1, the result is 0. Otherwise, each spouse path not
                    // already in this row's Paths is added. For example, own {x} and spouse {x, y}
                    // give 2.
                    if (spousePNo != null && spousePNo.IsChecked)
                    {
                        if (BureauServer.BusinessObjects.Customer.GetStoragePerson(OrgNo, SpousePNo) == 1)
                        {
                            // Sambeskatt lagras på makes orgnr, skatter tas bara med 1 gång.
                            // Visa samma värde som i genomskattefilsträdet
                            return 0;
                        }

                        foreach (string path in spousePNo.Paths)
                        {
                            if (!Paths.Contains(path))// Inte förväntat men skyddat ändå
                                noOfPaths++;
                        }
                    }
                }
            }
            else if(BokslutImport || KoncernImport)
            {
                //I en sökväg kan flera bokslut finnas
                noOfPaths = 0;
                // Each path counts as many results as its immediate subdirectories that contain
                // the marker file, starting from zero.
                foreach (string path in Paths)
                {
                    // Directory.GetDirectories throws if a path does not exist, and it lists only
                    // the first level of subdirectories.
                    string[] subDirectorys = Directory.GetDirectories(path);

                    foreach (string subDirectory in subDirectorys)
                    {
                        // && binds tighter than ||, so each flag is paired with its own file. A
                        // subdirectory counts once even if both flags are set and both files
                        // exist. The path is joined with backslashes.
                        if (BokslutImport && File.Exists(subDirectory + "\\BIN\\BlkData.bin") || KoncernImport && File.Exists(subDirectory + "\\BIN\\KoncData.bin"))
                        {
                            noOfPaths++;
                        }
                    }
                }
            }

            return noOfPaths;
        }
        /// <summary>
        /// Returnerar det namn som ska visas
        /// </summary>
        public string DisplayName
        {
            get
            {
                // Name is used when ProgramCustomerName is null or empty; both branches go through
                // the same SubstringSafe(0, 50) call.
                if (String.IsNullOrEmpty(ProgramCustomerName))
                    return Name.SubstringSafe(0, 50);
                else
                    return ProgramCustomerName.SubstringSafe(0, 50); //Gör substring även här för att det är samma sträng som i kunddvalsfönstret
            }
        }

        /// <summary>
        /// Returnerar orgnr som ska visas
        /// </summary>
        public string DisplayOrgNo
        {
            get
            {
                // The getter returns the formatted display form, while the setter stores the value
                // exactly as typed.
                return Util.DataTypes.OrgNo.GetOrgNoForDisplay(OrgNo);
            }
            set
            {
                // HasOrgNo and Information are derived from OrgNo, so they are notified along with
                // it.
                OrgNo = value;
                OnPropertyChanged("OrgNo");
                OnPropertyChanged("HasOrgNo");
                OnPropertyChanged("Information");
            }
        }

        public bool HasOrgNo
        {
            get
            {
                return !OrgNo.IsEmpty();
            }
        }

        /// <summary>
        /// The editable OrgNo field is shown only while OrgNo is empty; ShowTextOrgNo is always its
        /// inverse.
        /// </summary>
        public bool ShowEditOrgNo
        {
            get
            {
                return OrgNo.IsEmpty();
            }
        }

        public bool ShowTextOrgNo
        {
            get
            {
                return !ShowEditOrgNo;
            }
        }

        public bool IsDataImported(BureauServer.BusinessObjects.ApplEnum appEnum)
        {
            // Maps each ApplEnum case to its flag and returns false for any other value.
            // SetIsDataImported mirrors this switch, so a new flag needs a case in both.
            switch (appEnum)
            {
                case BureauServer.BusinessObjects.ApplEnum.Admin:
                    return AdminImport;
                case BureauServer.BusinessObjects.ApplEnum.LonSpecial:
                    return LonSpecialImport;
                case BureauServer.BusinessObjects.ApplEnum.Lon600:
                    return Lon600Import;
                case BureauServer.BusinessObjects.ApplEnum.Anlaggning:
                    return AnlaggningImport;
                case BureauServer.BusinessObjects.ApplEnum.Bokslut:
                    return BokslutImport;
                case BureauServer.BusinessObjects.ApplEnum.Koncern:
                    return KoncernImport;
                case BureauServer.BusinessObjects.ApplEnum.Analys:
                    return AnalysImport;
                case BureauServer.BusinessObjects.ApplEnum.Skatt:
                    return SkattImport;
                case BureauServer.BusinessObjects.ApplEnum.AdminHogerRegister:
                    return AdminRegisterImport;
                default:
                    return false;
            }
        }

        public void SetIsDataImported(BureauServer.BusinessObjects.ApplEnum appEnum, bool value)
        {
            switch (appEnum)
            {
                case BureauServer.BusinessObjects.ApplEnum.Admin:
                    AdminImport = value;
                    break;
                case BureauServer.BusinessObjects.ApplEnum.LonSpecial:
                    LonSpecialImport = value;
                    break;
                case BureauServer.BusinessObjects.ApplEnum.Lon600:
                    Lon600Import = value;
                    break;
                case BureauServer.BusinessObjects.ApplEnum.Anlaggning:
                    AnlaggningImport = value;
                    break;
                case BureauServer.BusinessObjects.ApplEnum.Bokslut:
                    BokslutImport = value;
                    break;
                case BureauServer.BusinessObjects.ApplEnum.Koncern:
                    KoncernImport = value;
                    break;
                case BureauServer.BusinessObjects.ApplEnum.Analys:
                    AnalysImport = value;
                    break;
                case BureauServer.BusinessObjects.ApplEnum.Skatt:
                    SkattImport = value;
                    break;
                case BureauServer.BusinessObjects.ApplEnum.AdminHogerRegister:
                    AdminRegisterImport = value;
                    break;
                default:
                    //Okänt program, ska ej hända
                    break;
            }
        }

        /// <summary>
        /// A null OrgNo sorts before any non-null one, and two nulls are equal. Equal OrgNo values
        /// fall back to string.Compare on CustomerNo, which also accepts nulls. For example, rows
        /// with the same OrgNo and CustomerNo "10" and "2" order "10" first, because the comparison
        /// is by string.
        /// </summary>
        public static int CompareOrgNoThenCustomerNo(CreateCustomerWizardArg xObj, CreateCustomerWizardArg yObj)
        {
            string orgNo = xObj.OrgNo;
            string pyOrgNo = yObj.OrgNo;

            if (orgNo == null)
            {
                if (pyOrgNo == null)
                {
                    return 0;
                }
                return -1;
            }
            if (pyOrgNo == null)
            {
                return 1;
            }
            if (0 == orgNo.CompareTo(pyOrgNo))
            {
                return string.Compare(xObj.CustomerNo, yObj.CustomerNo) ;
            }
            else
            {
                return orgNo.CompareTo(pyOrgNo);
            }
        }

        public static int CompareOrgNoThenLastEdited(CreateCustomerWizardArg xObj, CreateCustomerWizardArg yObj)
        {
            // Both values are compared in display form. When they are equal, y is compared to x,
            // so the row edited most recently sorts first.
            string orgNo = Util.DataTypes.OrgNo.GetOrgNoForDisplay(xObj.OrgNo);
            string pyOrgNo = Util.DataTypes.OrgNo.GetOrgNoForDisplay(yObj.OrgNo);

            if(Util.DataTypes.OrgNo.Equals(orgNo, pyOrgNo))
            {
                return yObj.LastEdited.CompareTo(xObj.LastEdited);
            }
            else
                return orgNo.CompareTo(pyOrgNo);
        }

        #region INPC
        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string propertyName)
        {
            // The handler is copied to a local first so that an unsubscribe between the null check
            // and the call cannot leave a null delegate to invoke.
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
        public void CopyWizardArgValues(CreateCustomerWizardArg other)
        {
            // The base class values are copied first, then AssignViaReflection copies from other.
            // Paths is replaced last with a new empty list, so this row starts with no paths
            // whatever the copy put there.
            CopyValues(other);

            Util.Object.ObjectHelper.AssignViaReflection(this, other);
            Paths = new List<string>();
        }
    }
}
