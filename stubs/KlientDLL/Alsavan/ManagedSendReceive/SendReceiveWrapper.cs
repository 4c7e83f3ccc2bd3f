// Stand-in for the native client DLL: sending and receiving customer data to and from the bureau's other programs, which Bureau's SendReceive derives from.
// The transfers and the reading of the programs' files run in the native DLL, which can't be had here, so each answers failure and reads nothing.
using System;
using Alsavan.KlientDLL;
using Alsavan.ManagedBackup;
using Alsavan.ManagedImportSRU;

namespace Alsavan.ManagedSendReceive
{
    public class SendReceiveWrapper : IDisposable
    {
        public bool ReadAdmDescr(string path, CreateCustomerArg arg) { return false; }
        public bool ReadSkattDescr(string path, ref int skattYear, ref string isAssociation, CreateCustomerArg arg) { return false; }
        public bool ShowKopplingstabell() { return false; }
        public bool SendLon() { return false; }
        public bool SendBokslut() { return false; }
        public bool SendKoncern() { return false; }
        public bool SendRevisionsunderlag() { return false; }
        public bool SendRevisionsakt() { return false; }
        public bool ReceiveAdmBup() { return false; }
        public bool ReceiveFirma(BackupWrapper backup) { return false; }
        public bool ReceiveLonBup() { return false; }
        public bool ReceiveLon(BackupWrapper backup) { return false; }
        public bool ReceiveAnlBup() { return false; }
        public bool ReceiveBokslut() { return false; }
        public bool ReceiveKoncern() { return false; }
        public bool ReceiveRevisionsunderlag() { return false; }
        public bool ReceiveRevisionsakt() { return false; }
        public bool ReceiveFaktura() { return false; }
        public bool ImportSIE(string fileName) { return false; }
        public bool TransferSkatt() { return false; }
        public bool ImportSRU(ImportSRUWrapper importSRU) { return false; }

        public void Dispose()
        {
            GC.SuppressFinalize(this);
        }
    }
}
