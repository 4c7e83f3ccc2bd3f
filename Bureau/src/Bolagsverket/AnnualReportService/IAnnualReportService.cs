using System;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace Bureau.Bolagsverket.AnnualReportService
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name = "Classification", Namespace = "http://schemas.datacontract.org/2004/07/Visma.Online.Services.Bolagsverket")]
    public enum Classification
    {

        [System.Runtime.Serialization.EnumMemberAttribute()]
        TechnicalError,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        Error,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        Information,
    }


    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName = "Bolagsverket.AnnualReportService.IAnnualReportService")]
    public interface IAnnualReportService
    {
        [OperationContract(Action = "http://tempuri.org/IAnnualReportService/CheckAnnualReport", ReplyAction = "http://tempuri.org/IAnnualReportService/CheckAnnualReportResponse")]
        AnnualReportServiceResponse CheckAnnualReport(AnnualReportServiceCallerInfo callerInfo, Guid bureauReference, string companyReference, string annualReport, string auditReport, string submissionInformation);

        [OperationContract(Action = "http://tempuri.org/IAnnualReportService/CreatePDFPresentation", ReplyAction = "http://tempuri.org/IAnnualReportService/CreatePDFPresentationResponse")]
        AnnualReportServiceResponse CreatePDFPresentation(AnnualReportServiceCallerInfo callerInfo, Guid bureauReference, string companyReference, string annualReport, string auditReport, string submissionInformation);

        [OperationContract(Action = "http://tempuri.org/IAnnualReportService/SubmitAnnualReport", ReplyAction = "http://tempuri.org/IAnnualReportService/SubmitAnnualReportResponse")]
        AnnualReportServiceResponse SubmitAnnualReport(AnnualReportServiceCallerInfo callerInfo, Guid bureauReference, string companyReference, string annualReport, string auditReport, string submissionInformation,bool checkFirst);
    }
}
