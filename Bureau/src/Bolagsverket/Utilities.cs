/*
 * Reads a whole text file into one string; if reading fails, the exception message is passed to
 * XBRL_Log and the exception is thrown again to the caller.
 */
using System;
using System.IO;

namespace Bureau.Bolagsverket
{
    class Utilities
    {
        internal static void XBRL_Log(string logStr)
        {
        }
        public static string ReadDocument(string documentFileName)
        {
            string Decl;
            try
            {
                // A StreamReader given only a path reads UTF-8 unless a byte order mark says
                // otherwise.
                using (System.IO.StreamReader r = new System.IO.StreamReader(documentFileName))
                { Decl = r.ReadToEnd(); };
                return Decl;
            }
            catch (Exception e)
            {
                XBRL_Log("Exception in Bureau.Bolagsverket.Utilities.ReadDocument: " + e.Message);
                throw e;
            }
        }
    }
}
