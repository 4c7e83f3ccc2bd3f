// Stand-in for the online portal's service proxies (portal, employees, collaborations, login links, SIE upload,
// system information): the requests and answers the program builds and reads. Every call answers that the portal
// is not reachable (a WebException, as an unreachable web service gives).
using System;
using System.Collections.Generic;

namespace Galbemex.Online.Comm.Portal
{
    public class GetRelatedCustomersOrgNoRequest
    {
        public string UserName { get; set; }
        public string Password { get; set; }
        public string OrgNo { get; set; }
    }

    public class RelatedCustomer
    {
        public Guid CustomerGuid { get; set; }
    }

    public class GetRelatedCustomersOrgNoResponse
    {
        public RelatedCustomer[] CustomerData { get; set; }
    }

    public class Portal
    {
        public GetRelatedCustomersOrgNoResponse GetRelatedCustomersOrgNo(GetRelatedCustomersOrgNoRequest request)
        {
            throw PortalNotReachable.Exception("Portal");
        }
    }
}

namespace Galbemex.Online.Comm.EmployeeManagement
{
    public class CredentialsDto
    {
        public string UserName { get; set; }
        public string Password { get; set; }
        public Guid CompanyId { get; set; }
    }

    public class Credentials2Dto
    {
        public Guid UserId { get; set; }
        public string Password { get; set; }
        public Guid CompanyId { get; set; }
    }

    public class ManageEmployeeApplicationItem
    {
        public Guid ApplicationId { get; set; }
        public string ApplicationRoleName { get; set; }
        public bool HasErrors { get; set; }
        public string ErrorMessage { get; set; }
    }

    public class ManageEmployeeRequestItem
    {
        public string Firstname { get; set; }
        public string Lastname { get; set; }
        public string GlobalRole { get; set; }
        public DateTime LastUpdate { get; set; }
        public string MobileNumber { get; set; }
        public Guid? UserId { get; set; }
        public string Username { get; set; }
        public bool IsActive { get; set; }
        public ManageEmployeeApplicationItem[] Applications { get; set; }
    }

    public class ManageEmployeeResponseItem
    {
        public string Firstname { get; set; }
        public string Lastname { get; set; }
        public string MobileNumber { get; set; }
        public Guid? UserId { get; set; }
        public string Username { get; set; }
        public bool HasChanges { get; set; }
        public string ErrorMessage { get; set; }
        public ManageEmployeeApplicationItem[] Applications { get; set; }
    }

    public class ManageEmployeesRequest
    {
        public CredentialsDto Credentials1 { get; set; }
        public Credentials2Dto Credentials2 { get; set; }
        public ManageEmployeeRequestItem[] Employee { get; set; }
    }

    public class EmployeeManagement
    {
        public ManageEmployeeResponseItem[] ManageEmployees(ManageEmployeesRequest request)
        {
            throw PortalNotReachable.Exception("EmployeeManagement");
        }
    }
}

namespace Galbemex.Online.Comm.CollaborationService
{
    public class CredentialsDto
    {
        public string UserName { get; set; }
        public string Password { get; set; }
        public Guid CompanyId { get; set; }
    }

    public class Credentials2Dto
    {
        public Guid UserId { get; set; }
        public string Password { get; set; }
        public Guid CompanyId { get; set; }
    }

    public class CollaborationServiceAndConsults
    {
        public Guid CollaborationServiceId { get; set; }
        public Guid[] ConsultantUserIDs { get; set; }
    }

    public class CustomerData
    {
        public Guid ClientCustomerId { get; set; }
        public CollaborationServiceAndConsults[] CollaborationServiceAndConsults { get; set; }
    }

    public class ConnectUsersToCollaborationServiceRequest
    {
        public CredentialsDto Credentials1 { get; set; }
        public Credentials2Dto Credentials2 { get; set; }
        public Guid ConsultantCustomerId { get; set; }
        public bool Replace { get; set; }
        public CustomerData[] Customers { get; set; }
    }

    public class GetCustomerCollaborationsRequest
    {
        public CredentialsDto Credentials1 { get; set; }
        public Credentials2Dto Credentials2 { get; set; }
        public Guid[] ServiceIDs { get; set; }
        public Guid? CustomerGuid { get; set; }
        public string CustomerOrgNo { get; set; }
    }

    public class CollaborationInfo
    {
        public Guid ServiceId { get; set; }
        public string Messege { get; set; }
        public string[] Notifications { get; set; }
    }

    public class Customer
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string OrgNo { get; set; }
        public CollaborationInfo[] Collaborations { get; set; }
    }

    public class GetCustomerCollaborationsResponse
    {
        public Customer[] Customers { get; set; }
    }

    public class CollaborationService
    {
        public void ConnectUsersToCollaborationService(ConnectUsersToCollaborationServiceRequest request)
        {
            throw PortalNotReachable.Exception("CollaborationService");
        }

        public GetCustomerCollaborationsResponse GetCustomerCollaborations(GetCustomerCollaborationsRequest request)
        {
            throw PortalNotReachable.Exception("CollaborationService");
        }
    }
}

namespace Galbemex.Online.Comm.LoginToken
{
    public class GetSingleUseLinkRequest
    {
        public Guid? CustomerId { get; set; }
        public string FinalURL { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
    }

    public class GetPasswordExpiredRequest
    {
        public string UserName { get; set; }
        public string Password { get; set; }
    }

    public class PasswordExpiredResponse
    {
        /// <summary>Days until the password stops being valid.</summary>
        public int Result { get; set; }
    }

    public class LoginToken
    {
        public string GetSingleUseLink(GetSingleUseLinkRequest request)
        {
            throw PortalNotReachable.Exception("LoginToken");
        }

        public PasswordExpiredResponse GetPasswordExpiredDays(GetPasswordExpiredRequest request)
        {
            throw PortalNotReachable.Exception("LoginToken");
        }
    }
}

namespace Galbemex.Online.Comm.SIEUploadService
{
    public enum ResponseStatus
    {
        Ok = 0,
        Error = 1,
        AuthenticationError = 2,
        Busy = 3
    }

    public class CredentialsDTO
    {
        public string Username { get; set; }
        public string Password { get; set; }
        public string CustomerId { get; set; }
    }

    public class SIEFileUpload
    {
        public CredentialsDTO Credentials { get; set; }
        public string FileContent { get; set; }
        public DateTime ShowToDate { get; set; }
        public bool ShowToDateSpecified { get; set; }
        public string UploadID { get; set; }
        public string UserFullName { get; set; }
        public string CompanyName { get; set; }
        public string CorporateIdentityNumber { get; set; }
        public string CustomerID { get; set; }
        public string OriginalFilename { get; set; }
    }

    public class UploadService
    {
        public void UploadSIEFile(SIEFileUpload upload, out ResponseStatus status, out bool isOK)
        {
            throw PortalNotReachable.Exception("UploadService");
        }
    }
}

namespace Galbemex.Online.Comm.SystemInformation
{
    public class SystemInformation
    {
        public string GetGalbemexOnlineVersionString()
        {
            throw PortalNotReachable.Exception("SystemInformation");
        }
    }
}

namespace Galbemex.Online.Comm.Sms
{
    public class SendSmsRequest
    {
        public string UserName { get; set; }
        public string Password { get; set; }
        public Guid CompanyId { get; set; }
        public string Sender { get; set; }
        public string[] Receivers { get; set; }
        public string Message { get; set; }
    }

    public class SmsService
    {
        public void SendSms(SendSmsRequest request)
        {
            throw PortalNotReachable.Exception("Sms");
        }
    }
}
