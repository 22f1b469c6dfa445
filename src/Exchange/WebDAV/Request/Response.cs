using System.Net;
using System.Text;

namespace talnerex.SPS.MailServers.Exchange.WebDAV.Request
{
    /// <summary>
    /// What the server answered to a request.
    /// </summary>
    public class Response
    {
        internal Response(HttpStatusCode statusCode, WebHeaderCollection headers, byte[] body)
        {
            StatusCode = statusCode;
            Headers = headers;
            Body = body;
        }

        public HttpStatusCode StatusCode { get; private set; }

        public WebHeaderCollection Headers { get; private set; }

        public byte[] Body { get; private set; }

        public string BodyText
        {
            get { return Encoding.UTF8.GetString(Body); }
        }
    }
}
