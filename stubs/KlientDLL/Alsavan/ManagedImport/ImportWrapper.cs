// Stand-in for the native client DLL: the import of customers from the bureau's other programs, which Bureau's Import derives from.
// The virtuals are the callbacks the native import makes into Bureau; the import itself runs in the native DLL, which can't be had here, so it answers failure.
using System;
using System.Collections.Generic;

namespace Alsavan.ManagedImport
{
    public class ImportWrapper : IDisposable
    {
        public ImportWrapper(Guid bureauId)
        {
        }

        /// <summary>
        /// Imports from the source with the given settings. Returns false: the stand-in has no native import.
        /// </summary>
        public bool DoImport(int importSource, string settings)
        {
            return false;
        }

        public virtual string GetNextCustomerNoFromApp() { return null; }
        public virtual string GetMissionGuidFromApp(string missionCodeVer46) { return null; }
        public virtual void GetApplicationIdFromMissionGuid(string missionId, ref short applicationId1, ref short applicationId2) { }
        public virtual short GetDefaultRespiteType() { return 0; }
        public virtual short GetDefaultRSVMedia() { return 0; }
        public virtual void DoPreviewDiffsInApp(List<string> diffLinesToPrint) { }

        public void Dispose()
        {
            GC.SuppressFinalize(this);
        }
    }
}
