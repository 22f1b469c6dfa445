using System;
using System.Net;

namespace talnerex.SPS.MailServers.Exchange.WebDAV.Request
{
    /// <summary>
    /// What one request sends: its method, URL, headers and body.
    /// </summary>
    public class RequestSettings
    {
        private readonly WebHeaderCollection _headers = new WebHeaderCollection();

        public RequestSettings(string method, Uri url)
        {
            Method = method;
            Url = url;
        }

        public string Method { get; set; }

        public Uri Url { get; set; }

        public WebHeaderCollection Headers
        {
            get { return _headers; }
        }

        public string ContentType { get; set; }

        public byte[] Body { get; set; }
    }
}
