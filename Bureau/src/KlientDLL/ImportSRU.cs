/*
 * Lets the SRU import base class update and look up customers through the server API.
 * UpdateCustomer loads a customer by number, sets active state, civil status and spouse number,
 * and adds the income tax mission with the current user as responsible and bureau defaults when it
 * is missing; it then saves and shows any failure as an error message. GetCustomerNoAndSpousePNo
 * succeeds only when a personal or organisation number matches exactly one customer.
 */
using Alsavan.ManagedImportSRU;
using System;
using System.Windows;
using BureauServer.BusinessObjects;
using System.Collections.Generic;

namespace Bureau.KlientDLL
{
    public class ImportSRU : ImportSRUWrapper
    {
        public ImportSRU()
        {
        }

        public override bool UpdateCustomer(string CustomerNo, bool active, string CivilStatus, string SpousePNo)
        {
            List<Customer> customerList = App.BureauServerAPI.Customers.GetCustomerFromCustomerNo(CustomerNo, true);
            if (customerList == null)
                return false; //Ska inte hända efter guard i Alsavan.ManagedImportSRU.ImportSru

            int custCount = customerList.Count; //Ska alltid vara 1, p.g.a guard (se Ovan)
            // Only the first match is used, and an empty list would throw at index 0;
            // PrepareForUpdate is called before any property is changed.
            Customer cust = customerList[0];
            cust.PrepareForUpdate();

            cust.CustomerStatus = active ? Customer.CustomerStatusEnum.Active : Customer.CustomerStatusEnum.NotActive;

            Customer.CivilStatusEnum civilStatusAppEnum = Customer.CivilStatusEnum.NotUsed;
            // Codes "-", "O", "R" and "G" are recognised; any other value keeps NotUsed, the same
            // as "-".
            if (CivilStatus.Equals("-"))
                civilStatusAppEnum = Customer.CivilStatusEnum.NotUsed;
            else if (CivilStatus.Equals("O"))
                civilStatusAppEnum = Customer.CivilStatusEnum.Unmarried;
            else if (CivilStatus.Equals("R"))
                civilStatusAppEnum = Customer.CivilStatusEnum.Partnership;
            else if (CivilStatus.Equals("G"))
                civilStatusAppEnum = Customer.CivilStatusEnum.Married;
            cust.CivilStatus = civilStatusAppEnum;

            if (cust.MissionSelections != null)
            {
                // Only a customer without the mission gets one, so an existing responsible,
                // respite type and media stay unchanged.
                if (cust.MissionSelections.IncomeTaxes.HasMission == false)
                {
                    cust.MissionSelections.IncomeTaxes.HasMission = true;
                    cust.MissionSelections.IncomeTaxes.Responsible = new CustomerMissionSelections.RoleInfo(null, App.CurrentSession.ProgramUser.ProgramUserId, App.CurrentSession.ProgramUser.Signature, App.CurrentSession.ProgramUser.OnlineUserGuid, ProgramUser.RoleTypeEnum.Responsible);

                    // Sole traders and private persons get bureau or individual respite depending
                    // on DefaultCollectiveRespite; all other customers get ManualSignature.
                    if (cust.IsEnskildFirmaOrPrivatperson)
                        cust.RespiteType = App.CurrentSession.Bureau.DefaultCollectiveRespite ? Customer.RespiteTypeEnum.BureauRespite : Customer.RespiteTypeEnum.IndividualRespite;
                    else
                        cust.RespiteType = BureauServer.BusinessObjects.Customer.RespiteTypeEnum.ManualSignature;
                    cust.RSVMedia = App.CurrentSession.Bureau.DefaultTaxOnADB ? Customer.RSVMediaEnum.SRU : Customer.RSVMediaEnum.PaperForm;
                    cust.ApplicationSelections.Applications[ApplEnum.Skatt].UsesApplication = true;
                }
            }
            cust.SpousePNo = SpousePNo;
            cust.IntegrateWithOtherApps = true;
            // A failed update shows the status text and returns false; true comes back only when
            // IsOK holds.
            BureauServer.OpStatus updateStatus = App.BureauServerAPI.Customers.Update(cust);
            if (!updateStatus.IsOK)
            {
                WPFUtil.Message.Message.Error(updateStatus.ToString());
                return false;
            }

            return true;
        }

        public override bool GetCustomerNoAndSpousePNo(string orgNo, CustomerNoAndSpousePNo customerNoAndSpousePNo)
        {
            List<Customer> customers = App.BureauServerAPI.Customers.GetCustomerFromPersonalNo(orgNo, false);
            if (customers == null)
                return false;
            // Zero or several matches both return false and leave the output object unchanged.
            if (customers.Count != 1)
                return false;

            Customer customer = customers[0];
            customerNoAndSpousePNo.CustomerNo = customer.CustomerNo;
            customerNoAndSpousePNo.SpousePNo = customer.SpousePNo;
            return true;
        }
    }
}
