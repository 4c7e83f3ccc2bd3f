// Stand-in for the native client DLL: the import of customers from SRU files, which Bureau's ImportSRU derives from.
// The native import calls these virtuals back into Bureau; it runs in the native DLL, which can't be had here.
namespace Alsavan.ManagedImportSRU
{
    public class ImportSRUWrapper
    {
        public virtual bool UpdateCustomer(string CustomerNo, bool active, string CivilStatus, string SpousePNo) { return false; }
        public virtual bool GetCustomerNoAndSpousePNo(string orgNo, CustomerNoAndSpousePNo customerNoAndSpousePNo) { return false; }
    }

    /// <summary>
    /// What GetCustomerNoAndSpousePNo hands back for the person it finds.
    /// </summary>
    public class CustomerNoAndSpousePNo
    {
        public string CustomerNo { get; set; }
        public string SpousePNo { get; set; }
    }
}
