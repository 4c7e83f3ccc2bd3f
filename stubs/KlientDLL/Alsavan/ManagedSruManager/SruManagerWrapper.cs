// Stand-in for the native client DLL: its SRU file writer (income tax and respite files for the tax agency).
// It runs in the native DLL, which can't be had here, so each step answers SRU_ERROR and no file is written.
namespace ManagedSruManager
{
    public enum eSruStatus
    {
        SRU_OK = 0,
        SRU_ERROR = 1
    }

    /// <summary>
    /// The media code of a customer's tax filing; 610 is the paper form.
    /// </summary>
    public enum SRUMediaType
    {
        v610 = 610
    }

    /// <summary>
    /// The sender, program and folders of an SRU file.
    /// </summary>
    public class SruInitData
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Adress { get; set; }
        public string Zip { get; set; }
        public string Town { get; set; }
        public string Department { get; set; }
        public string Contact { get; set; }
        public string Email { get; set; }
        public string Phone { get; set; }
        public string Fax { get; set; }
        public string Product { get; set; }
        public string Program { get; set; }
        public string SruFilesPath { get; set; }
        public string ExportPath { get; set; }
        public string AltExportPath { get; set; }
    }

    public class SruManagerWrapper
    {
        public eSruStatus Init(SruInitData initData) { return eSruStatus.SRU_ERROR; }
        public eSruStatus NewSruFile(string fileName, bool overwrite) { return eSruStatus.SRU_ERROR; }
        public eSruStatus AddForm(string formName, int period, string date, string orgNo) { return eSruStatus.SRU_ERROR; }
        public eSruStatus SetFormNameTag(string name) { return eSruStatus.SRU_ERROR; }
        public eSruStatus AddFormData(string fieldCode, string value) { return eSruStatus.SRU_ERROR; }
        public eSruStatus FinishForm() { return eSruStatus.SRU_ERROR; }
        public eSruStatus FinishSruFile() { return eSruStatus.SRU_ERROR; }
        public eSruStatus HandleFiloverforing(ref bool fileSizeExceeded) { return eSruStatus.SRU_ERROR; }
    }
}
