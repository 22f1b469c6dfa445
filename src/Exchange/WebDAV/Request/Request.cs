using System.IO;
using System.Net;

namespace talnerex.SPS.MailServers.Exchange.WebDAV.Request
{
    /// <summary>
    /// Sends a request with the connection's credential.
    /// </summary>
    internal static class Request
    {
        /// <summary>
        /// Sends the request and reads the whole answer; a status outside 2xx throws a WebException.
        /// </summary>
        public static Response Create(RequestSettings requestInfo, Connection connection)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(requestInfo.Url);
            request.Method = requestInfo.Method;
            request.Headers.Add(requestInfo.Headers);
            if (requestInfo.ContentType != null)
            {
                request.ContentType = requestInfo.ContentType;
            }

            Credential credential = connection.Credential;
            if (credential.AuthenticationType == AuthenticationType.Formbased)
            {
                request.CookieContainer = new CookieContainer();
                request.CookieContainer.Add(ExchangeServiceHelper.DoFormbasedAuthentication(requestInfo.Url.AbsoluteUri, connection));
            }
            else
            {
                request.Credentials = new NetworkCredential(credential.Username, credential.Password);
            }

            if (requestInfo.Body != null)
            {
                request.ContentLength = requestInfo.Body.Length;
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(requestInfo.Body, 0, requestInfo.Body.Length);
                }
            }

            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            using (Stream stream = response.GetResponseStream())
            using (MemoryStream body = new MemoryStream())
            {
                stream.CopyTo(body);
                return new Response(response.StatusCode, response.Headers, body.ToArray());
            }
        }
    }
}
