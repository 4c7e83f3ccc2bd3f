/*
 * Holds an application code and a customer as one value, set by the constructor and changeable
 * through public setters.
 */
namespace Bureau.ExternalAppControl {
    using System.Xml.Serialization;
    using BureauServer.BusinessObjects;

    public class StartMenuData {

        public StartMenuData(ApplEnum applicationCode, Customer customer) {
            this.ApplicationCode = applicationCode;
            this.Customer = customer;
        }

        public ApplEnum ApplicationCode { get; set; }
        public Customer Customer { get; set; }
    }
}
