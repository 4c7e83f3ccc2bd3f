/*
 * Collects text lines in two buffers that Append always fills identically, each line ending in a
 * newline; Log and PrintLog return their current contents. The headers are separate settable
 * strings.
 */
using System.Text;

namespace Util.CommonDialogSupport
{
    public class LogMessage
    {
        public string Header { get; set; }
        public string PrintDataHeader { get; set; }

        StringBuilder _log = new StringBuilder();
        StringBuilder _printLog = new StringBuilder();

        public string Log
        {
            get { return _log.ToString(); }

        }
        public string PrintLog
        {
            get { return _printLog.ToString(); }

        }
        public void Append(string text)
        {
            _printLog.AppendLine(text);
            _log.AppendLine(text);
        }
    }
}
