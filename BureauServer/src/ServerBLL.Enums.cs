using System.Transactions;
using System.ServiceModel;
using BureauServer.BusinessObjects;
using BureauServer.DAL;
using Util.DataTypeExtension;
using Util.Transactions;


namespace BureauServer
{
    public partial class ServerBLL
    {
        /// <summary>
        /// Used internally in ServerBLL to loop through reports with category 'FuncAuthorize'
        /// and set various business logic based on if the user (ProgramUserDefaultCompany) has permission
        /// for the specified function (ProgramFunctionId).
        /// </summary>
        public enum AuthorityItemEnum
        {
            /// <summary>
            /// The numeric values are explicit, so existing members keep their numbers when new
            /// ones are added.
            /// </summary>
            BureauSettings = 0,
            ProgramPaths = 1,
            BureauInformation = 2,
            DocumentTemplate = 3,
            PersonalSettings = 4, // This is the only one of these authority items that doesn't affect the middle tier
            UserFieldDefinitions = 5,
            CreateBureau = 6,
            DeleteBureau = 7,
            ExportImportCustomers = 8,
            GetStartedWizard = 9,
            Restore = 10,
            RestoreCheckOut = 11,
            NewProgramUser = 12,
            UpdateOtherProgramUser = 13,
            ChangePasswordOther = 14,
            DeleteProgramUser = 15,
            ChangeProgramUserStatus = 16,
            ChangeOwnaccessRights = 17,
            LinkSettingsVO = 18,
            NewCustomer = 19,
            DeleteCustomer = 20,
            UpdateCustomerMissionStart = 21,
            CanReceiveItems = 22,
            CanReceiveSRU = 23,
            FullInviteRightToOnline = 24,
            IsAllowToChangesPersonConnectedToCustomer = 25,
            DeletePerson = 26,
            CanWorkNonPrivateList = 27,
            CreateUpdateDeleteNewCheckListColumn = 28,
            CreateCancelRespite = 29,
            CancelIncomeTaxSend = 30,
            CancelAnnualReportSend = 31,
            ShowCustomerCategory = 32,
            ShowLinesOfTrade = 33,
            ShowPosts = 34,
            AdvancedGalbemexOnline = 35,
        };

        /// <summary>
        /// The members rise from unsupported to newer, so code may compare them by their order.
        /// </summary>
        public enum DBVersionEnum
        {
            NotSupported = 0,
            NotFullySupported = 1,
            Updateable = 2,
            Current = 3,
            Newer = 4
        }
    }
}
