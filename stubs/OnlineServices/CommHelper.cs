// Stand-in for the online portal's client helpers: the service directory (URLs built from the configured base),
// the portal password store of this session and the compression of uploaded files. No portal is reached.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;

namespace Galbemex.Online.Comm
{
    /// <summary>
    /// Every call to a portal service ends here: the portal is not reachable from this program.
    /// </summary>
    public static class PortalNotReachable
    {
        public static WebException Exception(string service)
        {
            return new WebException(string.Format("Tjänsten {0} kan inte nås.", service), WebExceptionStatus.ConnectFailure);
        }
    }

    /// <summary>
    /// The addresses of the portal's services, built from the base address the program is configured with.
    /// </summary>
    public class OnlineServiceDirectory
    {
        private static readonly OnlineServiceDirectory instance = new OnlineServiceDirectory();

        public static OnlineServiceDirectory Instance
        {
            get { return instance; }
        }

        public string BaseUrl { get; private set; }
        public string Country { get; private set; }

        internal void Set(string baseUrl, string country)
        {
            BaseUrl = baseUrl.TrimEnd('/');
            Country = country;
        }

        /// <summary>
        /// The address of the service with the given id ("BaseUrl.Min-sida", ...): the base address followed by the
        /// id. False while no base address is set.
        /// </summary>
        public bool GetOnlineUriFromId(string id, out string uri)
        {
            uri = string.Empty;
            if (string.IsNullOrEmpty(BaseUrl) || string.IsNullOrEmpty(id))
                return false;
            uri = BaseUrl + "/" + Country + "/" + id;
            return true;
        }
    }

    public class CommHelper
    {
        private static readonly Dictionary<string, string> passwords = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private static readonly Dictionary<string, DateTime> loginChecked = new Dictionary<string, DateTime>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Points the service directory at the configured base address. Without one there is no directory.
        /// </summary>
        public void SetServiceDirctory(string baseUrl, string country)
        {
            if (string.IsNullOrEmpty(baseUrl))
                throw new ArgumentException("Adressen till tjänstekatalogen saknas.", "baseUrl");
            OnlineServiceDirectory.Instance.Set(baseUrl, country);
        }

        public string TeldaLinBaseUrl
        {
            get
            {
                string uri;
                return OnlineServiceDirectory.Instance.GetOnlineUriFromId("BaseUrl.TeldaLin", out uri) ? uri : string.Empty;
            }
        }

        #region Portal passwords of this session

        public bool IsPasswordSet(string email)
        {
            return email != null && passwords.ContainsKey(email);
        }

        public string GetPassword(string email)
        {
            string password;
            return email != null && passwords.TryGetValue(email, out password) ? password : string.Empty;
        }

        /// <summary>
        /// Keeps the password for this session; remember is the user's wish to keep it, which needs a store this
        /// stand-in does not have.
        /// </summary>
        public void SetPassword(string email, string password, bool remember)
        {
            passwords[email] = password;
        }

        public void DeletePassword(string email)
        {
            passwords.Remove(email);
            loginChecked.Remove(email);
        }

        public bool IsLoginCheckedToday(string email)
        {
            DateTime day;
            return loginChecked.TryGetValue(email, out day) && day == DateTime.Today;
        }

        public void SetLoginCheckedToday(string email)
        {
            loginChecked[email] = DateTime.Today;
        }

        #endregion

        /// <summary>
        /// GZip of the data, as files are sent to the portal.
        /// </summary>
        public byte[] CompressData(byte[] data)
        {
            using (MemoryStream output = new MemoryStream())
            {
                using (GZipStream zip = new GZipStream(output, CompressionLevel.Optimal))
                {
                    zip.Write(data, 0, data.Length);
                }
                return output.ToArray();
            }
        }
    }

    /// <summary>
    /// The address of a help or support page of the portal, with its query built from the properties that are set.
    /// </summary>
    public class FormattedService
    {
        private readonly string service;
        private readonly string product;

        public FormattedService(string service, string product)
        {
            this.service = service;
            this.product = product;
        }

        public string Suffix { get; set; }
        public string Prod1 { get; set; }
        public string Prod2 { get; set; }
        public string Prod3 { get; set; }
        public string Productcode { get; set; }
        public string Source { get; set; }
        public string Lang { get; set; }
        public string Country { get; set; }
        public string Variant { get; set; }
        public string Version { get; set; }
        public string Cshid { get; set; }
        public string CustomerNo { get; set; }
        public string Query { get; set; }

        /// <summary>
        /// Empty while the service directory has no base address.
        /// </summary>
        public string GetFormattedUri()
        {
            string uri;
            if (!OnlineServiceDirectory.Instance.GetOnlineUriFromId("Service." + service + "." + product + (Suffix ?? string.Empty), out uri))
                return string.Empty;

            List<string> query = new List<string>();
            Add(query, "prod1", Prod1);
            Add(query, "prod2", Prod2);
            Add(query, "prod3", Prod3);
            Add(query, "productcode", Productcode);
            Add(query, "source", Source);
            Add(query, "lang", Lang);
            Add(query, "country", Country);
            Add(query, "variant", Variant);
            Add(query, "version", Version);
            Add(query, "cshid", Cshid);
            Add(query, "customerno", CustomerNo);
            Add(query, "q", Query);
            return query.Count == 0 ? uri : uri + "?" + string.Join("&", query);
        }

        private static void Add(List<string> query, string name, string value)
        {
            if (!string.IsNullOrEmpty(value))
                query.Add(name + "=" + value);
        }
    }
}
