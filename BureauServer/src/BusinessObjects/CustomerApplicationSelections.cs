/*
 * Holds one customer's choice of programs and online services and the program users attached to
 * each. CustomerApplicationSelections lazily builds a ListOfCustomerApplicationInfo with one
 * CustomerApplicationInfo per fixed program, followed by one per online service, and an ApplEnum
 * indexer locates each entry by position. Each entry merges the roles from the customer's
 * MissionSelections with its own ProgramUsers to produce display text, authorization and invite
 * state. It cascades PropertyChanged so that bound views refresh. GetBusinessObjectLists flattens
 * the used entries into CustomerApplication and CustomerApplicationProgramUser objects. Session
 * flags in ServerBLL.ServerObject.SessionData steer the display, enablement and invite results.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Util;
using Util.DataTypeExtension;
using static BureauServer.ServerBLL;

namespace BureauServer.BusinessObjects
{
  /// <summary>
  /// Wraps the per-customer list of entries and adds bulk operations over it: a missing-user check
  /// and fill-in, setup from a backup module code, cloning and conversion to business objects.
  /// </summary>
  public class CustomerApplicationSelections : ICloneable
  {
    /// <summary>
    /// Backing field for Applications. It stays null until first read, and Clone fills it directly.
    /// </summary>
    private ListOfCustomerApplicationInfo applications;
    #region Public properties

    /// <summary>
    /// Passed to every CustomerApplicationInfo this object creates. The entries read its
    /// MissionSelections, CustomerId and standard applications.
    /// </summary>
    private Customer Customer { get; set; }

    /// <summary>
    /// Used only by Clone, which assigns Customer and applications itself.
    /// </summary>
    private CustomerApplicationSelections()
    {
    }
    public CustomerApplicationSelections(Customer customer)
    {
      this.Customer = customer;
    }

    /// <summary>
    /// The list is built on first access and reused afterwards. Building it reads the server's
    /// current online services, so services added later do not show up in an existing instance.
    /// </summary>
    public ListOfCustomerApplicationInfo Applications
    {
      get
      {
        if (this.applications == null)
        {
          this.applications = new ListOfCustomerApplicationInfo(this.Customer);
        }

        return this.applications;
      }
    }

    /// <summary>
    /// Replaces the destination's program users with copies of the source's. Each copy's
    /// CustomerApplicationProgramUserId is set to null, so AddToBusinessObjectList gives it a new
    /// Guid instead of reusing the source's row id. Because List.Clear and Add raise no
    /// notification, ProgramUsers is raised by hand. Through HandlePropertyChanged this also
    /// refreshes DisplayProgramUsers and IsInviteButtonEnabled.
    /// </summary>
    public static void CopyCommonApplicationInfo(CustomerApplicationInfo srcApplicationInfo, CustomerApplicationInfo destApplicationInfo)
    {
      destApplicationInfo.ProgramUsers.Clear();
      foreach (var capu in srcApplicationInfo.ProgramUsers)
      {
        var destCapu = (CustomerApplicationProgramUserInfo)capu.Clone();
        destCapu.CustomerApplicationProgramUserId = null;
        destApplicationInfo.ProgramUsers.Add(destCapu);
      }
      destApplicationInfo.OnPropertyChanged("ProgramUsers");
    }

    /// <summary>
    /// Metoden anropas från frmMain när man först öppnar upp ett nytt kundkort eller ny kund (Skapa kund)
    /// </summary>
    public object Clone()
    {
      // The copy shares the same Customer reference. The list copy constructor clones every entry,
      // so changing entries or their program users in the copy leaves this instance untouched.
      CustomerApplicationSelections customerApplicationSelections = new CustomerApplicationSelections();
      customerApplicationSelections.Customer = this.Customer;
      customerApplicationSelections.applications = new ListOfCustomerApplicationInfo(this.Applications);
      return customerApplicationSelections;
    }

    /// <summary>
    /// True as soon as one used entry shows an empty participant text. When the bureau's
    /// NoParticipantCheck is set, DisplayProgramUsers returns "&lt;Alla&gt;", so this result is
    /// false. A used online service under a bureau without Online shows "" and counts as missing.
    /// </summary>
    public bool IsAnyProgramUserMissing
    {
      get
      {
        foreach (CustomerApplicationInfo app in this.Applications)
        {
          if (app.UsesApplication && app.DisplayProgramUsers.IsEmpty())
          {
            return true;
          }
        }
        return false;
      }
    }

    /// <summary>
    /// Fills every gap that IsAnyProgramUserMissing would report by attaching the signed-in program
    /// user. One CustomerApplicationProgramUserInfo instance is created up front and added to each
    /// qualifying entry, so those entries share it. Its null id means it gets a new Guid when
    /// saved.
    /// </summary>
    public void SetMissingProgramUser()
    {
      CustomerApplicationProgramUserInfo capu = new CustomerApplicationProgramUserInfo(null, ServerBLL.ServerObject.SessionData.ProgramUser.ProgramUserId, ServerBLL.ServerObject.SessionData.ProgramUser.Signature, ServerBLL.ServerObject.SessionData.ProgramUser.OnlineUserGuid);
      foreach (CustomerApplicationInfo app in this.Applications)
      {
        if (app.UsesApplication && app.DisplayProgramUsers.IsEmpty())
        {
          // An entry can show no participants while ProgramUsers already holds this user, for
          // example an online service when the bureau has no Online. This check stops a duplicate
          // from being added.
          if (app.ProgramUsers.Find(delegate(CustomerApplicationProgramUserInfo capu2) { return capu2.ProgramUserId == ServerBLL.ServerObject.SessionData.ProgramUser.ProgramUserId; }) == null)
          {
            app.ProgramUsers.Add(capu);
          }
        }
      }
    }

    /// <summary>
    /// Sätt rätt Program i Program/Tjänster fönstret, för att följa med i början när öppnar ett backup.
    /// </summary>
    /// <param name="module"></param>
    public bool SetApplicationFromBackupModule(string module, int alternativeProgram, ProgramUser missionResponsiblePU)
    {
      // Maps a backup module code, refined by alternativeProgram for "BF" and "BL", to a fixed
      // program. For example, "BF" with 2 gives Compact, and "BL" with 1 gives LonSpecial. An
      // unknown code, or an unlisted alternative such as "BL" with 5, leaves Unknown.
      ApplEnum applEnum = ApplEnum.Unknown;
      switch (module) 
      {
        case "BF":
          if (alternativeProgram == 0)
            applEnum = ApplEnum.Admin;
          else if (alternativeProgram == 1)
            applEnum = ApplEnum.Bravarel;
          else if (alternativeProgram == 2)
            applEnum = ApplEnum.Compact;
          else if (alternativeProgram == 3)
            applEnum = ApplEnum.Firma;
          break;
        case "BL":
          if (alternativeProgram == 0)
            applEnum = ApplEnum.Lon600;
          else if (alternativeProgram == 1)
            applEnum = ApplEnum.LonSpecial;
          break;
        case "BR":
          applEnum = ApplEnum.Anlaggning;
          break;
        case "BS":
          applEnum = ApplEnum.Bokslut;
          break;
        case "K_":
          applEnum = ApplEnum.Koncern;
          break;
        case "KA":
          applEnum = ApplEnum.Analys;
          break;
        case "RE":
          applEnum = ApplEnum.Revision;
          break;
        case "SK":
          applEnum = ApplEnum.Skatt;
          break;
      }
      // Unrecognised input returns false before any entry is touched. missionResponsiblePU is
      // dereferenced only after this point.
      if (applEnum == ApplEnum.Unknown)
      {
        return false;
      }

      // Every code mapped above is one of the thirteen fixed entries, so the indexer finds it
      // without throwing.
      CustomerApplicationInfo appInfo = this.Applications[applEnum];
      appInfo.UsesApplication = true;
      // The mission responsible is attached only if not already listed. The new entry has a null
      // id, so it is treated as unsaved.
      if (appInfo.ProgramUsers.Find(delegate(CustomerApplicationProgramUserInfo capu) { return capu.ProgramUserId == missionResponsiblePU.ProgramUserId; }) == null)
      {
        appInfo.ProgramUsers.Add(new CustomerApplicationProgramUserInfo(null, missionResponsiblePU.ProgramUserId, missionResponsiblePU.Signature, missionResponsiblePU.OnlineUserGuid));
      }
      return true;
    }

    /// <summary>
    /// Both output lists are created fresh on every call. Each entry appends its own rows, and
    /// unused entries add nothing.
    /// </summary>
    public void GetBusinessObjectLists(out List<CustomerApplication> customerApplications, out List<CustomerApplicationProgramUser> capus)
    {
      customerApplications = new List<CustomerApplication>();
      capus = new List<CustomerApplicationProgramUser>();
      foreach (CustomerApplicationInfo info in this.Applications)
      {
        info.AddToBusinessObjectList(ref customerApplications, ref capus);
      }
    }
    #endregion
    

    #region CustomerApplicationProgramUserInfo class
    /// <summary>
    /// One program user attached to one program entry. A null CustomerApplicationProgramUserId
    /// marks a user that has not been saved yet.
    /// </summary>
    public class CustomerApplicationProgramUserInfo : ICloneable
    {
      public CustomerApplicationProgramUserInfo(Guid? customerApplicationProgramUserId, Guid programUserId, string signature, Guid? onlineUserId)
      {
        this.CustomerApplicationProgramUserId = customerApplicationProgramUserId;
        this.ProgramUserId = programUserId;
        this.Signature = signature;
        this.OnlineUserGuid = onlineUserId;
      }
      public Guid? CustomerApplicationProgramUserId { get; set; }
      public Guid ProgramUserId { get; set; }
      public string Signature { get; set; }
      public Guid? OnlineUserGuid { get; set; }

      public object Clone()
      {
        // Copies all four values, including the stored id. Callers that need an unsaved copy, such
        // as CopyCommonApplicationInfo, clear the id afterwards.
        return new CustomerApplicationProgramUserInfo(this.CustomerApplicationProgramUserId, this.ProgramUserId, this.Signature, this.OnlineUserGuid);
      }
    }
    #endregion

    #region CustomerApplicationInfo class
    public class CustomerApplicationInfo : ICloneable, INotifyPropertyChanged
    {
      /// <summary>
      /// A display name and input gesture for one fixed program code, read only through the static
      /// lookups below.
      /// </summary>
      public class GalbemexApplication
      {
        public GalbemexApplication(string name, string inputGesture, ApplEnum applicationCode)
        {
          this.Name = name;
          this.InputGesture = inputGesture;
          this.ApplicationCode = applicationCode;
        }
        public string Name { get; private set; }
        public string InputGesture { get; private set; }
        public ApplEnum ApplicationCode { get; private set; }
      }
      /// <summary>
      /// Static table shared by every instance. The lookups take the first row whose
      /// ApplicationCode matches.
      /// </summary>
      private static List<GalbemexApplication> galbemexApplications = new List<GalbemexApplication> {
        new GalbemexApplication("Galbemex Administration", "", ApplEnum.Admin),
        new GalbemexApplication("Galbemex Bravarel Ekonomi", "", ApplEnum.Bravarel),
        new GalbemexApplication("Galbemex Compact", "", ApplEnum.Compact),
        new GalbemexApplication("Galbemex Enskild Firma", "", ApplEnum.Firma),
        new GalbemexApplication("Galbemex Lön 600", "", ApplEnum.Lon600),
        new GalbemexApplication("Galbemex Lön Special", "", ApplEnum.LonSpecial),
        new GalbemexApplication("Galbemex Anläggningsregister", "", ApplEnum.Anlaggning),
        new GalbemexApplication("Galbemex Bokslut", "", ApplEnum.Bokslut),
        new GalbemexApplication("Galbemex Koncern", "", ApplEnum.Koncern),
        new GalbemexApplication("Galbemex Analys", "", ApplEnum.Analys),
        new GalbemexApplication("Galbemex Revision", "", ApplEnum.Revision), 
        new GalbemexApplication("Galbemex Skatt Proffs", "", ApplEnum.Skatt), 
        new GalbemexApplication("Galbemex Skatt Proffs fg årsver.", "", ApplEnum.SkattLastYear)
      };

      public static List<GalbemexApplication> GalbemexApplications { get { return galbemexApplications; } }

      /// <summary>
      /// Linear search of the table. Codes with no row, such as online service codes, get
      /// string.Empty.
      /// </summary>
      public static string GetGalbemexApplicationName(ApplEnum applicationCode)
      {
        foreach (GalbemexApplication app in GalbemexApplications)
        {
          if (app.ApplicationCode.Equals(applicationCode))
          {
            return app.Name;
          }
        }
        return string.Empty;
      }

      /// <summary>
      /// Same search as GetGalbemexApplicationName, but returns the gesture. Online services take
      /// theirs from OnlineService in ApplicationInputGesture instead.
      /// </summary>
      private static string GetApplicationInputGesture(ApplEnum applicationCode)
      {
        foreach (GalbemexApplication app in GalbemexApplications)
        {
          if (app.ApplicationCode.Equals(applicationCode))
          {
            return app.InputGesture;
          }
        }

        return string.Empty;
      }
      //Behövs för att uppdatera InvitesForm's ToolTip text på Inbjud-knappen (IsMissionApp)
      private Customer Customer { get; set; }

      /// <summary>
      /// customer must be non-null, because its MissionSelections is dereferenced here. The
      /// instance subscribes to its own PropertyChanged so that changes to one property can be
      /// re-raised for the properties derived from it. ProgramUsers starts empty and
      /// UsesApplication starts false.
      /// </summary>
      public CustomerApplicationInfo(Customer customer, Guid? customerApplicationId, ApplEnum application, OnlineService onlineService)
      {
        this.Customer = customer;
        this.CustomerApplicationId = customerApplicationId;
        this.Application = application;
        this.onlineService = onlineService;
        this.ProgramUsers = new List<CustomerApplicationProgramUserInfo>();
        PropertyChanged += new PropertyChangedEventHandler(HandlePropertyChanged);

        if (this.Customer.MissionSelections != null)
        {
          this.Customer.MissionSelections.Accounting.PropertyChanged += new PropertyChangedEventHandler(HandleMissionSelections_PropertyChangedEvent);
          this.Customer.MissionSelections.Salaries.PropertyChanged += new PropertyChangedEventHandler(HandleMissionSelections_PropertyChangedEvent);
          this.Customer.MissionSelections.AnnualAccounting.PropertyChanged += new PropertyChangedEventHandler(HandleMissionSelections_PropertyChangedEvent);
          this.Customer.MissionSelections.CorpGroupAccounting.PropertyChanged += new PropertyChangedEventHandler(HandleMissionSelections_PropertyChangedEvent);
          this.Customer.MissionSelections.Auditing.PropertyChanged += new PropertyChangedEventHandler(HandleMissionSelections_PropertyChangedEvent);
          this.Customer.MissionSelections.IncomeTaxes.PropertyChanged += new PropertyChangedEventHandler(HandleMissionSelections_PropertyChangedEvent);
        }
      }
      /// <summary>
      /// Fixed programs are created with a null OnlineService. Entries made from the server's
      /// online services carry one.
      /// </summary>
      public bool IsApplication
      {
        get
        {
          return (this.OnlineService == null);
        }
      }

      public bool IsOnlineService
      {
        get { return (this.OnlineService != null); }
      }

      /// <summary>
      /// Set only by the constructor, so an entry never switches between fixed program and online
      /// service.
      /// </summary>
      OnlineService onlineService;
      public OnlineService OnlineService
      {
        get { return this.onlineService; }
      }

      /// <summary>
      /// Null until the entry has been saved. AddToBusinessObjectList then generates a Guid for the
      /// business object but does not store it back here.
      /// </summary>
      public Guid? CustomerApplicationId { get; set; }

      public ApplEnum Application { get; set; }
      bool usesApplication;

      /// <summary>
      /// The setter raises its notifications even when the value does not change.
      /// HandlePropertyChanged then raises DisplayProgramUsers as well and raises the other three
      /// names a second time.
      /// </summary>
      public bool UsesApplication
      {
        get { return this.usesApplication; }
        set
        {
          this.usesApplication = value;
          this.OnPropertyChanged("UsesApplication");
          this.OnPropertyChanged("IsEnabled");
          this.OnPropertyChanged("NotUsesApplication");
          this.OnPropertyChanged("IsInviteButtonEnabled");
        }
      }
      public bool NotUsesApplication
      {
        get { return !this.UsesApplication; }
      }

      List<CustomerApplicationProgramUserInfo> _programUsers;
      /// <summary>
      /// Only replacing the whole list raises ProgramUsers. Adding to or removing from the list
      /// does not, so callers that edit it raise the notification themselves.
      /// </summary>
      public List<CustomerApplicationProgramUserInfo> ProgramUsers
      {
        get { return this._programUsers; }
        set { this._programUsers = value; this.OnPropertyChanged("ProgramUsers"); }
      }

      /// <summary>
      /// Online services supply their own name. Fixed programs look theirs up in the static table.
      /// </summary>
      public string ApplicationName
      {
        get
        {
          if (IsOnlineService)
          {
            return this.OnlineService.Name;
          }

          return GetGalbemexApplicationName(Application);
        }
      }

      public string ApplicationInputGesture
      {
        get
        {
          if (IsOnlineService)
          {
            return this.OnlineService.InputGesture;
          }

          return GetApplicationInputGesture(Application);
        }
      }

      /// <summary>
      /// Hämta CusomerAplicationProgramUserId, samt om programanvändaren skall vara med som deltagare.
      /// </summary>
      public void GetRoleInfo(Guid programUserId, out Guid? customerApplicationProgramUserId, out bool authorizedToStartApplication, bool IncludeParticipants)
      {
        customerApplicationProgramUserId = null;
        authorizedToStartApplication = false;
        if (IsAuthorizedToStartApplication(programUserId, ref customerApplicationProgramUserId))
        {
          authorizedToStartApplication = true;
        }

        if (IncludeParticipants)
        {
          List<CustomerMissionSelections.RoleInfo> customerOnAplications = GetApplicationRoles();
          foreach (CustomerMissionSelections.RoleInfo info in customerOnAplications.OrderBy(p => p.Signature).ToList())
          {
            if (info.ProgramUserId == programUserId)
            {
              authorizedToStartApplication = true;
              break;
            }
          }
        }
      }
      /// <summary>
      /// Checks ProgramUsers only and ignores mission roles.
      /// </summary>
      public void GetRoleInfo(Guid programUserId, out Guid? customerApplicationProgramUserId, out bool authorizedToStartApplication)
      {
        GetRoleInfo(programUserId, out customerApplicationProgramUserId, out authorizedToStartApplication, false);
      }

      /// <summary>
      /// Returns on the first ProgramUsers entry with the given id and leaves the ref value
      /// unchanged when none matches.
      /// </summary>
      private bool IsAuthorizedToStartApplication(Guid programUserId, ref Guid? customerApplicationProgramUserId)
      {
        foreach (CustomerApplicationProgramUserInfo capu in this.ProgramUsers)
        {
          if (capu.ProgramUserId == programUserId)
          {
            customerApplicationProgramUserId = capu.CustomerApplicationProgramUserId;
            return true;
          }
        }
        return false;
      }

      /// <summary>
      /// Removes only the first matching entry and raises no notification.
      /// </summary>
      private void RemoveProgramUser(Guid programUserId)
      {
        CustomerApplicationProgramUserInfo removeCapu = null;
        foreach (CustomerApplicationProgramUserInfo capu in this.ProgramUsers)
        {
          if (capu.ProgramUserId == programUserId)
          {
            removeCapu = capu;
            break;
          }
        }

        if (removeCapu != null)
        {
          this.ProgramUsers.Remove(removeCapu);
        }
      }

      /// <summary>
      /// NoParticipantCheck wins over everything and shows "&lt;Alla&gt;". Otherwise, a used entry
      /// lists the signatures of GetApplicationRoles in Signature order, passing ", " as separator
      /// to AppendToResult. A used online service under a bureau without Online shows "". An unused
      /// online service shows "Samarbete saknas" only when the bureau uses Online, and ""
      /// otherwise.
      /// </summary>
      public string DisplayProgramUsers
      {
        get
        {
          string ret = string.Empty;
          if (ServerBLL.ServerObject.SessionData.Bureau.NoParticipantCheck)
          {
            ret = "<Alla>";
          }
          else
          {
            if (this.UsesApplication)
            {
              if (this.IsOnlineService && !ServerBLL.ServerObject.SessionData.Bureau.UsesOnline)
              {
                return "";
              }
              // Here NoParticipantCheck is false and UsesApplication is true, so IsEnabled holds
              // and GetMissionRoles contributes the mission roles.
              List<CustomerMissionSelections.RoleInfo> allApplications = this.GetApplicationRoles();
              foreach (CustomerMissionSelections.RoleInfo info in allApplications.OrderBy(p => p.Signature).ToList())
              {
                ret = ret.AppendToResult(info.Signature, ", ");
              }
            }
            else if (this.IsOnlineService && ServerBLL.ServerObject.SessionData.Bureau.UsesOnline)
            {
              ret = "Samarbete saknas";
            }
            else
            {
              ret = "";
            }
          }
          return ret;
        }
      }

      /// <summary>
      /// Avgör om program är ett uppdrag
      /// Detta används i InviteForm.cs som bestämmer om inbjudanstexten skall innehålla ett helt uppdragsnamn eller endast ett kort programnamn.
      /// </summary>
      public bool IsMissionApp(MissionEnum mission)
      {
        if (IsOnlineService)
        {
          return OnlineService.ConnectedMission == mission;
        }
        else
        {
          switch (mission)
          {
            case MissionEnum.Accounting:
              return
                this.Application == ApplEnum.Admin ||
                this.Application == ApplEnum.Compact ||
                this.Application == ApplEnum.Bravarel ||
                this.Application == ApplEnum.Firma;
            case MissionEnum.Salaries:
              return
                this.Application == ApplEnum.LonSpecial ||
                this.Application == ApplEnum.Lon600;
            case MissionEnum.AnnualAccounting:
              return
                this.Application == ApplEnum.Bokslut;
            case MissionEnum.CorpGroupAccounting:
              return
                this.Application == ApplEnum.Koncern;
            case MissionEnum.Auditing:
              return
                this.Application == ApplEnum.Revision;
            case MissionEnum.IncomeTaxes:
              return
                this.Application == ApplEnum.Skatt;
          }

          //MissionEnum.NotUsed returneras implicit som icke mission.
          return false;
        }
      }

      /// <summary>
      /// Starts from the mission roles and then appends each ProgramUsers entry not already present
      /// as a Participant. A user who is also a mission responsible therefore keeps the Responsible
      /// role.
      /// </summary>
      public List<CustomerMissionSelections.RoleInfo> GetApplicationRoles()
      {
        List<CustomerMissionSelections.RoleInfo> allProgramUsers = GetMissionRoles();

          foreach (CustomerApplicationProgramUserInfo c in this.ProgramUsers)
          {
            if (!ExistsInList(allProgramUsers, c.ProgramUserId))
            {
              allProgramUsers.Add(new CustomerMissionSelections.RoleInfo(null, c.ProgramUserId, c.Signature, c.OnlineUserGuid, ProgramUser.RoleTypeEnum.Participant));
            }
          }

          return allProgramUsers;
      }

      /// <summary>
      /// Returns an empty list when IsEnabled is false, and for Anlaggning, Analys and any code not
      /// listed below. Each other code pulls roles from the mission group it belongs to, which
      /// requires Customer.MissionSelections to be non-null on those paths.
      /// </summary>
      public List<CustomerMissionSelections.RoleInfo> GetMissionRoles()
      {
        List<CustomerMissionSelections.RoleInfo> allProgramUsers = new List<CustomerMissionSelections.RoleInfo>();

        if (IsEnabled)
        {
          switch (this.Application)
          {
            case ApplEnum.Anlaggning:
            case ApplEnum.Analys:
              break;
            case ApplEnum.Admin:
            case ApplEnum.Compact:
            case ApplEnum.Bravarel:
            case ApplEnum.Firma: //mission finns ej längre, skall gå att lägga ärenden
            case ApplEnum.Kundfaktura:
            case ApplEnum.Ekonomioversikt:
            case ApplEnum.Tegner:
            case ApplEnum.Webbfaktura:
            case ApplEnum.MobilScanner:
            case ApplEnum.eEFakturering:
            case ApplEnum.AutoInvoice:
              CombineRoles(ref allProgramUsers, this.Customer.MissionSelections.Accounting);
              break;
            case ApplEnum.LonSpecial:
            case ApplEnum.Lon600:
            case ApplEnum.ResaStampla:
            case ApplEnum.CompanyExpense:
              CombineRoles(ref allProgramUsers, this.Customer.MissionSelections.Salaries);
              break;
            case ApplEnum.Bokslut:
              CombineRoles(ref allProgramUsers, this.Customer.MissionSelections.AnnualAccounting);
              break;
            case ApplEnum.Koncern:
              CombineRoles(ref allProgramUsers, this.Customer.MissionSelections.CorpGroupAccounting);
              break;
            case ApplEnum.Revision:
              CombineRoles(ref allProgramUsers, this.Customer.MissionSelections.Auditing);
              break;
            case ApplEnum.Skatt:
              CombineRoles(ref allProgramUsers, this.Customer.MissionSelections.IncomeTaxes);
              break;
          }
        }
        return allProgramUsers;
      }

      /// <summary>
      /// Adds nothing when the mission is not selected. Otherwise it adds the responsible first,
      /// then each participant, and skips any ProgramUserId already in the list. The roles added
      /// are new RoleInfo objects, not the mission's own instances.
      /// </summary>
      private void CombineRoles(ref List<CustomerMissionSelections.RoleInfo> allProgramUsers, CustomerMissionSelections.CustomerMissionInfo missionInfo)
      {
        if (!missionInfo.HasMission)
        {
          return;
        }
        //Ansvarig/Deltagare
        if (missionInfo.Responsible != null && !ExistsInList(allProgramUsers, missionInfo.Responsible.ProgramUserId))
        {
          allProgramUsers.Add(new CustomerMissionSelections.RoleInfo(null, missionInfo.Responsible.ProgramUserId, missionInfo.Responsible.Signature, missionInfo.Responsible.OnlineUserGuid, ProgramUser.RoleTypeEnum.Responsible));
        }

        foreach (CustomerMissionSelections.RoleInfo rInfo in missionInfo.Participants)
        {
          if (!ExistsInList(allProgramUsers, rInfo.ProgramUserId))
          {
            allProgramUsers.Add(new CustomerMissionSelections.RoleInfo(null, rInfo.ProgramUserId, rInfo.Signature, rInfo.OnlineUserGuid, ProgramUser.RoleTypeEnum.Participant));
          }
        }
      }

      /// <summary>
      /// Linear scan by ProgramUserId. The merges that call it for each item are therefore
      /// quadratic in the number of users, which is fine for small lists.
      /// </summary>
      internal bool ExistsInList(List<CustomerMissionSelections.RoleInfo> allProgramUsers, Guid programUserId)
      {
        foreach (CustomerMissionSelections.RoleInfo info in allProgramUsers)
        {
          if (info.ProgramUserId.Equals(programUserId))
          {
            return true;
          }
        }

        return false;
      }
      /// <summary>
      /// Customer Specifik inställning, räknar vi med/utan program.
      /// </summary>
      public bool IsEnabled
      {
        get { return !ServerBLL.ServerObject.SessionData.Bureau.NoParticipantCheck && this.UsesApplication; }
      }

      /// <summary>
      /// Är knappen Inbjud enabled
      /// </summary>
      public bool IsInviteButtonEnabled
      {
        get
        {
          if (!ServerBLL.ServerObject.SessionData.Bureau.UsesOnline)
          {
            //Även om användaren har rättigheter spelar det ingen roll om Byrån ej använder Online. 
            //Två aktörer är beroende av detta. UI och Server.
            return false;
          }

          if (!ServerBLL.AuthorityManager.HasAuthority((ProgramUser.AccessRightsEnum)ServerBLL.ServerObject.SessionData.ProgramUser.AccessRights, ServerBLL.AuthorityItemEnum.FullInviteRightToOnline))
          {
            //Kollar FullInviteRightToOnline-Rättighet (Bureau.Full, Huvudadmin och Allt). Dessa får ALLTID bjuda in i alla program
            //om ej rättighet finns, kolla om programanvändaren är med på minst ett uppdrag
            if (!this.Customer.UserIsAuthorizedToWorkWithCustomer(ServerBLL.ServerObject.SessionData.ProgramUser.ProgramUserId, true))
            {
              return false; //aktuell användare är ej med på något uppdrag
            }
          }

          // A fixed program has no online service to invite to.
          if (this.IsApplication)
          {
            return false;
          }

          // The indexer throws NotImplementedException if ConnectedApplication is not one of the
          // list's entries.
          if (this.OnlineService.ConnectedApplication != ApplEnum.Unknown)
          {
            // Admin, Bravarel and Lon600 can be ticked here while a different program is the
            // customer's standard. For example, a service tied to Bravarel stays disabled while
            // StandardAccountingApplication is Admin, even if Bravarel is used.
            if (this.Customer.ApplicationSelections.Applications[onlineService.ConnectedApplication].UsesApplication)
            {
              //Galbemex Administration och Galbemex Bravarel ekonomi är lite separat
              //Eftersom dom kan vara valda både i uppdragslistan, och programvalet.
              if ((onlineService.ConnectedApplication == ApplEnum.Admin &&
                  this.Customer.StandardAccountingApplication != ApplEnum.Admin) ||
                  (onlineService.ConnectedApplication == ApplEnum.Bravarel &&
                  this.Customer.StandardAccountingApplication != ApplEnum.Bravarel) ||
                  (this.OnlineService.ConnectedApplication == ApplEnum.Lon600 &&
                  this.Customer.StandardSalariesApplication != ApplEnum.Lon600))
              {//Galbemex Admin & Galbemex Bravarel ekonomi ska ej vara enable om inte valt i Uppdragslistan customer.StandardAccountingApplication
                return false;
              }
              return true;
            }

            return false;
          }
          else
          {
            // A service with neither a connected program nor a connected mission (NotUsed) is
            // always invitable once the earlier checks pass.
            return (this.OnlineService.ConnectedMission == MissionEnum.NotUsed) ||
                     this.Customer.MissionSelections.GetMissionInfo(this.OnlineService.ConnectedMission).HasMission;
          }
        }
      }

      #region PropertyChanged

      public event PropertyChangedEventHandler PropertyChanged;

      /// <summary>
      /// Public so that outside code, such as CopyCommonApplicationInfo after editing the list, can
      /// raise notifications on this instance.
      /// </summary>
      public void OnPropertyChanged(string propertyName)
      {
        if (PropertyChanged != null)
          PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
      }

      /// <summary>
      /// Re-raises the derived property names when a source property changes. None of the names it
      /// raises matches a case here, so the cascade stops after one level and cannot recurse. The
      /// NoParticipantCheck case runs only if that name is raised on this object.
      /// </summary>
      void HandlePropertyChanged(object sender, PropertyChangedEventArgs e)
      {
        switch (e.PropertyName)
        {
          case "NoParticipantCheck":
            this.OnPropertyChanged("DisplayProgramUsers");
            this.OnPropertyChanged("IsEnabled");
            this.OnPropertyChanged("NotUsesApplication");
            this.OnPropertyChanged("IsInviteButtonEnabled");
            break;
          case "UsesApplication":
            this.OnPropertyChanged("DisplayProgramUsers");
            this.OnPropertyChanged("IsEnabled");
            this.OnPropertyChanged("NotUsesApplication");
            this.OnPropertyChanged("IsInviteButtonEnabled");
            break;
          case "ProgramUsers":
            this.OnPropertyChanged("DisplayProgramUsers");
            this.OnPropertyChanged("IsInviteButtonEnabled");
            break;
        }
      }
      private void HandleMissionSelections_PropertyChangedEvent(Object sender, PropertyChangedEventArgs e)
      {
        switch (e.PropertyName)
        {
          case "DisplayResponsible":
          case "DisplayParticipants":
            break;
        }
      }

      #endregion

      #region Clone
      /// <summary>
      /// Built through the constructor, so the clone subscribes to its own events again. Its
      /// program users are cloned with their ids kept, so the clone maps to the same stored rows.
      /// Setting UsesApplication raises events only on the new object.
      /// </summary>
      public object Clone()
      {
        CustomerApplicationInfo clone = new CustomerApplicationInfo(this.Customer, this.CustomerApplicationId, this.Application, this.OnlineService);
        clone.UsesApplication = this.UsesApplication;
        foreach (CustomerApplicationProgramUserInfo capu in this.ProgramUsers)
        {
          clone.ProgramUsers.Add((CustomerApplicationProgramUserInfo)capu.Clone());
        }
        return clone;
      }

      /// <summary>
      /// Copies the flag and moves the same CustomerApplicationProgramUserInfo instances into dest,
      /// so both entries share them. Only the UsesApplication chain of notifications is raised, not
      /// ProgramUsers.
      /// </summary>
      public static void Copy(CustomerApplicationInfo dest, CustomerApplicationInfo src)
      {
        dest.UsesApplication = src.UsesApplication;

        dest.ProgramUsers.Clear();
        foreach (var capu in src.ProgramUsers)
        {
          dest.ProgramUsers.Add(capu);
        }
      }
      #endregion
      #region BO-Hantering
      /// <summary>
      /// Only used entries produce rows. A program user who already holds a mission role for this
      /// program is left out, because that role covers the user. For example, with mission
      /// responsible A and ProgramUsers A and B, only B becomes a CustomerApplicationProgramUser
      /// row.
      /// </summary>
      internal void AddToBusinessObjectList(ref List<CustomerApplication> customerApplications, ref List<CustomerApplicationProgramUser> capus)
      {
        if (this.UsesApplication)
        {
          CustomerApplication appBO = new CustomerApplication();
          appBO.Application = this.Application;
          // An unsaved entry gets a fresh Guid on each call, because the value is not written
          // back. Its program user rows take this same id as CustomerApplicationId, so parent and
          // child rows match within one call.
          appBO.CustomerApplicationId = (this.CustomerApplicationId.HasValue ? this.CustomerApplicationId.Value : Guid.NewGuid());
          appBO.CustomerId = this.Customer.CustomerId;
          customerApplications.Add(appBO);

          List<CustomerMissionSelections.RoleInfo> allProgramUsers = GetMissionRoles();
          foreach (CustomerApplicationProgramUserInfo capuInfo in this.ProgramUsers)
          {
            if (!ExistsInList(allProgramUsers, capuInfo.ProgramUserId))
            {
              CustomerApplicationProgramUser capu = new CustomerApplicationProgramUser();
              capu.CustomerApplicationId = appBO.CustomerApplicationId;
              capu.CustomerApplicationProgramUserId = (capuInfo.CustomerApplicationProgramUserId.HasValue ? capuInfo.CustomerApplicationProgramUserId.Value : Guid.NewGuid());
              capu.ProgramUserId = capuInfo.ProgramUserId;
              capus.Add(capu);
            }
          }
        }
      }
      #endregion
    }
    #endregion
    #region ListOfCustomerApplicationInfo class
    /// <summary>
    /// Positions matter. The thirteen fixed programs occupy indexes 0 to 12, and online services
    /// follow from index 13, which the ApplEnum indexer relies on.
    /// </summary>
    public class ListOfCustomerApplicationInfo : List<CustomerApplicationInfo>
    {
      /// <summary>
      /// The ApplEnum indexer computes positions with arithmetic, so the fixed programs must appear
      /// in ascending ApplEnum order starting at value 1.
      /// </summary>
      public ListOfCustomerApplicationInfo(Customer customer)
      {
        //DO NOT CHANGE ORDER OF ADDED APPLICATIONS HERE

        //View zero index is offsetted in this[] function
        /*00*/ this.Add(new CustomerApplicationInfo(customer, null, ApplEnum.Admin, null));
        /*01*/ this.Add(new CustomerApplicationInfo(customer, null, ApplEnum.Compact, null));
        /*02*/ this.Add(new CustomerApplicationInfo(customer, null, ApplEnum.LonSpecial, null));
        /*03*/ this.Add(new CustomerApplicationInfo(customer, null, ApplEnum.Lon600, null));
        /*04*/ this.Add(new CustomerApplicationInfo(customer, null, ApplEnum.Anlaggning, null));
        /*05*/ this.Add(new CustomerApplicationInfo(customer, null, ApplEnum.Bokslut, null));
        /*06*/ this.Add(new CustomerApplicationInfo(customer, null, ApplEnum.Koncern, null));
        /*07*/ this.Add(new CustomerApplicationInfo(customer, null, ApplEnum.Analys, null));
        /*08*/ this.Add(new CustomerApplicationInfo(customer, null, ApplEnum.Revision, null));
        /*09*/ this.Add(new CustomerApplicationInfo(customer, null, ApplEnum.Skatt, null));
        /*10*/ this.Add(new CustomerApplicationInfo(customer, null, ApplEnum.Bravarel, null));
        /*11*/ this.Add(new CustomerApplicationInfo(customer, null, ApplEnum.Firma, null));
        /*12*/ this.Add(new CustomerApplicationInfo(customer, null, ApplEnum.SkattLastYear, null));

        // The indexer maps value 1001 to index 13, 1002 to index 14, and so on. It finds these
        // entries correctly only if GetBOList returns services in ascending ApplEnum order from
        // 1001 without gaps.
        foreach (OnlineService os in ServerBLL.ServerObject.OnlineServices.GetBOList())
        {
          this.Add(new CustomerApplicationInfo(customer, null, os.Service, os));
        }
        //Packa upp vyn i CustomerApplicationSelectionsUserControl.LoadFrom (för bg, och eventuellt annan som vi ser då)
      }

      /// <summary>
      /// Predefine applications are placed at the start of the collection. Service applications are placed correctly in the ListOfCustomerApplicationInfo constructor.
      /// </summary>
      public CustomerApplicationInfo this[ApplEnum applEnum]
      {
        get
        {
          // Fixed values map to value minus one, so value 1 gives index 0. Service values map to
          // value minus 1001 plus 13, so value 1001 gives 1000, then 1000 − 1000 + 13 = 13, the
          // first service entry.
          int index = (short)applEnum - 1;
          if (index >= 1000)
          {
            index = index - 1000 + 13;
          }

          // A negative index, or one beyond the entries actually loaded, throws
          // NotImplementedException, for example a service code when that service is not among the
          // server's online services.
          if (index < 0 || index >= this.Count)
            throw new NotImplementedException(string.Format("ApplEnum.{0} ej hanterad i ListOfCustomerApplicationInfo", applEnum.ToString()));

          return base[index];
        }
      }

      /// <summary>
      /// Shortcuts over the indexer. The properties for online service codes throw when that
      /// service was not loaded.
      /// </summary>
      public CustomerApplicationInfo Admin { get { return this[ApplEnum.Admin]; } }
      public CustomerApplicationInfo Bravarel { get { return this[ApplEnum.Bravarel]; } }
      public CustomerApplicationInfo Compact { get { return this[ApplEnum.Compact]; } }
      public CustomerApplicationInfo Firma { get { return this[ApplEnum.Firma]; } }
      public CustomerApplicationInfo LonSpecial { get { return this[ApplEnum.LonSpecial]; } }
      public CustomerApplicationInfo Lon600 { get { return this[ApplEnum.Lon600]; } }
      public CustomerApplicationInfo Analys { get { return this[ApplEnum.Analys]; } }
      public CustomerApplicationInfo Anlaggning { get { return this[ApplEnum.Anlaggning]; } }
      public CustomerApplicationInfo Bokslut { get { return this[ApplEnum.Bokslut]; } }
      public CustomerApplicationInfo Koncern { get { return this[ApplEnum.Koncern]; } }
      public CustomerApplicationInfo Revision { get { return this[ApplEnum.Revision]; } }
      public CustomerApplicationInfo Skatt { get { return this[ApplEnum.Skatt]; } }
      public CustomerApplicationInfo ResaStampla { get { return this[ApplEnum.ResaStampla]; } }
      public CustomerApplicationInfo CompanyExpense { get { return this[ApplEnum.CompanyExpense]; } }
      public CustomerApplicationInfo Kundfaktura { get { return this[ApplEnum.Kundfaktura]; } }
      public CustomerApplicationInfo Ekonomioversikt { get { return this[ApplEnum.Ekonomioversikt]; } }
      public CustomerApplicationInfo Tegner { get { return this[ApplEnum.Tegner]; } }
      public CustomerApplicationInfo Webbfaktura { get { return this[ApplEnum.Webbfaktura]; } }
      public CustomerApplicationInfo MobilScanner { get { return this[ApplEnum.MobilScanner]; } }
      public CustomerApplicationInfo eEFakturering { get { return this[ApplEnum.eEFakturering]; } }
      public CustomerApplicationInfo AutoInvoice { get { return this[ApplEnum.AutoInvoice]; } }

      /// <summary>
      /// Deep copy that keeps the source's order, so the indexer arithmetic still holds for the
      /// copy. It does not read the server's online services again.
      /// </summary>
      public ListOfCustomerApplicationInfo(ListOfCustomerApplicationInfo listOfCustomerApplicationInfo)
      {
        foreach (CustomerApplicationInfo info in listOfCustomerApplicationInfo)
        {
          this.Add((CustomerApplicationInfo)info.Clone());
        }
      }
    }
    #endregion
  }
}
