// Stand-in for the native client DLL: the customer data an import hands to KlientDLLWrapper.CreateCustomer (the fields Bureau reads and sets).
namespace Alsavan.KlientDLL
{
    public class CreateCustomerArg
    {
        public eCreateCustomerType Type { get; set; }
        public string CustomerType { get; set; }
        public string CustomerStatus { get; set; }
        public string Name { get; set; }
        public string PrivatePersonFirstName { get; set; }
        public string OrgNo { get; set; }
        public string CivilStatus { get; set; }
        public string SpousePNo { get; set; }
        public string SpouseName { get; set; }
        public string Address { get; set; }
        public string Address2 { get; set; }
        public string VisitingAddress { get; set; }
        public string Postaladdress { get; set; }
        public string BoardCity { get; set; }
        public string CountryCode { get; set; }
        public string Contact { get; set; }
        public string Phone { get; set; }
        public string Phone2 { get; set; }
        public string Mobile { get; set; }
        public string Fax { get; set; }
        public string Email { get; set; }
        public string Web { get; set; }
        public string Bankgiro { get; set; }
        public string Plusgiro { get; set; }
        public string VAT { get; set; }
        public string EAN { get; set; }
        public string LineOfTrade { get; set; }
        public string Comment { get; set; }
        public string FiscalYear { get; set; }
        public string Mission { get; set; }
        public string MissionDescr { get; set; }
        public string Responsible { get; set; }
        public int AlternativeProgram { get; set; }

        /// <summary>
        /// Takes every value of this class from other.
        /// </summary>
        public void CopyValues(CreateCustomerArg other)
        {
            foreach (System.Reflection.PropertyInfo property in typeof(CreateCustomerArg).GetProperties())
            {
                property.SetValue(this, property.GetValue(other));
            }
        }
    }
}
