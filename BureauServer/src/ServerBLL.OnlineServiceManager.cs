/*
 * Supplies a fixed catalogue of online services as a business object list. A static field
 * initializer builds the list once, and GetBOList hands out that same instance on every call, so
 * nothing reads a database or the session. Each entry ties a service id and an ApplEnum value to
 * display names, an optional relative URL, and the mission and application it is connected to.
 */
using System;
using BureauServer.BusinessObjects;

namespace BureauServer
{
    public partial class ServerBLL
    {
        /// <summary>
        /// Does not derive from BLLBase and keeps no per-instance state; every instance returns the
        /// same static data.
        /// </summary>
        public class OnlineServiceManager
        {
            /// <summary>
            /// The serverBLL argument is accepted but not stored, so a null value does not throw
            /// and has no effect.
            /// </summary>
            public OnlineServiceManager(ServerBLL serverBLL)
            {
            }

            /// <summary>
            /// Returns the shared static list itself rather than a copy, so a caller that adds,
            /// removes or edits entries changes what every later caller sees.
            /// </summary>
            public ListOfOnlineServices GetBOList()            {
                // The static initializer has run before this field can be read, so the result is
                // not null.
                return listOfOnlineServices;
            }

            /// <summary>
            /// Nine entries in a fixed order; InputGesture is empty in all of them. The two entries
            /// with a null RelativeUrl are the Salaries ones, and the rest are Accounting. Two URLs
            /// are format strings with {0} and {1} placeholders that also repeat their entry's own
            /// ServiceGuid, so changing such a ServiceGuid means changing the URL as well. Two
            /// other entries share one URL, and four have ConnectedApplication set to Unknown.
            /// </summary>
            static ListOfOnlineServices listOfOnlineServices = new ListOfOnlineServices {
                    new OnlineService { ServiceGuid = new Guid("dd741254-9e7d-460d-b6a7-6d4551695fad"), 
                                        Service = ApplEnum.ResaStampla, 
                                        Name = "Anställd", 
                                        ShortName = "Anställd", 
                                        InputGesture = string.Empty, 
                                        RelativeUrl = null ,
                                        ConnectedMission = MissionEnum.Salaries,
                                        ConnectedApplication = ApplEnum.Lon600
                    },
                    
                    new OnlineService { ServiceGuid = new Guid("9352e0fc-0f67-4da4-9128-76d47394b574"), 
                                        Service = ApplEnum.Kundfaktura, 
                                        Name = "Galbemex Kundfaktura", 
                                        ShortName = "Kundfaktura", 
                                        InputGesture = string.Empty, 
                                        RelativeUrl = "Modules/Collaboration/MessageStore/MessageLogg.aspx?consultantId={0}&clientId={1}&collaborationServiceId=9352e0fc-0f67-4da4-9128-76d47394b574",
                                        ConnectedMission = MissionEnum.Accounting,
                                        ConnectedApplication = ApplEnum.Admin
 
                    },
                    new OnlineService { ServiceGuid = new Guid("14363d2f-3da3-4a44-938f-7ffdedef47ae"), 
                                        Service = ApplEnum.Ekonomioversikt, 
                                        Name = "Ekonomiöversikt, Budget & Prognos", 
                                        ShortName = "Ekonomiövers", 
                                        InputGesture = string.Empty, 
                                        RelativeUrl = "SingleSignOnRedirect.aspx?sitename=avocado",
                                        ConnectedMission = MissionEnum.Accounting,
                                        ConnectedApplication = ApplEnum.Unknown
                    },
                    new OnlineService { ServiceGuid = new Guid("bcc8b37f-af33-435e-af0a-b33d2477ff14"), 
                                        Service = ApplEnum.Tegner, 
                                        Name = "Bokföring & Fakturering", 
                                        ShortName = "eEkonomi", 
                                        InputGesture = string.Empty, 
                                        RelativeUrl = "SingleSignOnRedirect.aspx?sitename=tegner",
                                        ConnectedMission = MissionEnum.Accounting,
                                        ConnectedApplication = ApplEnum.Unknown
                    },
                    new OnlineService { ServiceGuid = new Guid("4ed4d376-9f4f-48c1-90de-0c6a9b39aec3"), 
                                        Service = ApplEnum.Webbfaktura, 
                                        Name = "Galbemex Webbfakturering", 
                                        ShortName = "Webbfaktura", 
                                        InputGesture = string.Empty, 
                                        RelativeUrl = "Modules/Collaboration/MessageStore/MessageLogg.aspx?consultantId={0}&clientId={1}&collaborationServiceId=4ed4d376-9f4f-48c1-90de-0c6a9b39aec3",
                                        ConnectedMission = MissionEnum.Accounting,
                                        ConnectedApplication = ApplEnum.Admin
                    },
                    new OnlineService { ServiceGuid = new Guid("0C841D69-95DA-4560-8747-0E1F7661FB88"), 
                                        Service = ApplEnum.MobilScanner, 
                                        Name = "Scanner", 
                                        ShortName = "Galbemex Scanner", 
                                        InputGesture = string.Empty, 
                                        RelativeUrl = "mobilscanner",
                                        ConnectedMission = MissionEnum.Accounting,
                                        ConnectedApplication = ApplEnum.Unknown
                    },
                    new OnlineService { ServiceGuid = new Guid("F3288148-68E5-4E85-A02C-B526756DA3B1"), 
                                        Service = ApplEnum.eEFakturering, 
                                        Name = "Galbemex eEkonomi Fakturering", 
                                        ShortName = "eFakturering", 
                                        InputGesture = string.Empty, 
                                        RelativeUrl = "SingleSignOnRedirect.aspx?sitename=tegner",
                                        ConnectedMission = MissionEnum.Accounting,
                                        ConnectedApplication = ApplEnum.Admin
                    },
                    new OnlineService { ServiceGuid = new Guid("9423D840-5D43-481C-96AA-8A0D756E36A7"), 
                                        Service = ApplEnum.AutoInvoice, 
                                        Name = "Digitala fakturor & dokument", 
                                        ShortName = "Digitala fakt", 
                                        InputGesture = string.Empty, 
                                        RelativeUrl = "autoinvoice",
                                        ConnectedMission = MissionEnum.Accounting,
                                        ConnectedApplication = ApplEnum.Unknown
                    },
                    new OnlineService { ServiceGuid = new Guid("F7A0A222-EA27-437A-AD1C-095D7D3D184A"), 
                                        Service = ApplEnum.CompanyExpense, 
                                        Name = "Resor & Utlägg", 
                                        ShortName = "Utlägg", 
                                        InputGesture = string.Empty, 
                                        RelativeUrl = null ,
                                        ConnectedMission = MissionEnum.Salaries,
                                        ConnectedApplication = ApplEnum.Lon600
                    },

              };
        }
    }
}
