using System;
using BureauServer.BusinessObjects;
using System.ServiceModel;

namespace Bureau.Bolagsverket.AnnualReportService
{
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class AnnualReportServiceClient : System.ServiceModel.ClientBase<Bureau.Bolagsverket.AnnualReportService.IAnnualReportService>, Bureau.Bolagsverket.AnnualReportService.IAnnualReportService
    {

        public AnnualReportServiceClient()
        {
        }

        public AnnualReportServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) :
            base(binding, remoteAddress)
        {
        }

        public AnnualReportServiceResponse CheckAnnualReport(AnnualReportServiceCallerInfo callerInfo, System.Guid bureauReference, string companyReference, string annualReport, string auditReport, string submissionInformation)
        {
            return base.Channel.CheckAnnualReport(callerInfo, bureauReference, companyReference, annualReport, auditReport, submissionInformation);
        }

        public AnnualReportServiceResponse CreatePDFPresentation(AnnualReportServiceCallerInfo callerInfo, System.Guid bureauReference, string companyReference, string annualReport, string auditReport, string submissionInformation)
        {
            return base.Channel.CreatePDFPresentation(callerInfo, bureauReference, companyReference, annualReport, auditReport, submissionInformation);
        }

        public AnnualReportServiceResponse SubmitAnnualReport(AnnualReportServiceCallerInfo callerInfo, System.Guid bureauReference, string companyReference, string annualReport, string auditReport, string submissionInformation, bool checkFirst)
        {
            return base.Channel.SubmitAnnualReport(
                callerInfo, bureauReference, companyReference, annualReport, auditReport, submissionInformation, checkFirst);
        }
    }
}
