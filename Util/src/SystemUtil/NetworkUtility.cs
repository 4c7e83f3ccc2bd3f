using System;
using System.Net;
using System.Net.Sockets;
using Util.Diagnostics;

namespace Util.SystemUtil
{
    public class NetworkUtility
    {
        /// <summary>
        /// The first IPv4 address (else the first address) that the host name resolves to, or an
        /// empty string when it cannot be resolved.
        /// </summary>
        public string GetFirstIPAddressFromName(string hostName)
        {
            try
            {
                IPAddress[] addresses = Dns.GetHostAddresses(hostName);
                foreach (IPAddress address in addresses)
                {
                    if (address.AddressFamily == AddressFamily.InterNetwork)
                        return address.ToString();
                }
                return addresses.Length > 0 ? addresses[0].ToString() : string.Empty;
            }
            catch (Exception e)
            {
                Trace.ExceptionWrite("GetFirstIPAddressFromName " + hostName, e);
                return string.Empty;
            }
        }
    }
}
