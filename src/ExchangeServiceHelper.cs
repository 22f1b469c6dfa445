using System;
using System.IO;
using System.Net;
using System.Security.Authentication;
using System.Text;

namespace talnerex.SPS.MailServers
{
    /// <summary>
    /// ExchangeService Helper
    /// </summary>
    ///<remarks>The helper isn't intended to extend the service capabilities, 
    /// only usefull methods that are not directly related to the service should go here,
    /// like the formbase authentication. </remarks>
    internal class ExchangeServiceHelper
    {
        /// <summary>
        /// Performs the form based authentication.
        /// </summary>
        /// <param name="url">Url for the exchange server</param>
        /// <param name="connection">The authentication data.</param>
        /// <returns>List of authentication cookies to the given Exchange server</returns>
        internal static CookieCollection DoFormbasedAuthentication(String url, Connection connection)
        {
            
            try
            {
                // Only the scheme and host of url are used; its path is replaced by the gateway
                // logon path built below.
                Uri uri = new Uri(url);

                // Create an http request to the authentication application.
                HttpWebRequest req =
                    (HttpWebRequest)WebRequest.Create(string.Format("{0}://{1}/{2}", uri.Scheme, uri.DnsSafeHost, "CookieAuth.dll?Logon"));
                //Set up the request properties.
                req.Method = "POST";
                // A fresh container is needed, otherwise HttpWebRequest does not collect the
                // Set-Cookie headers into response.Cookies.
                req.CookieContainer = new CookieContainer();
                req.ContentType = "application/x-www-form-urlencoded";
                // The gateway answers a good logon with a redirect that carries the cookies;
                // following it would lose them.
                req.AllowAutoRedirect = false;

                // Create the post data for the request.
                var postData = string.Format("curl=Z2FewsZ2Fexchange.asmx&flags=0&forcedownlevel=0&formdir=3&trusted=4&username={0}&password={1}&SubmitCreds=Log+On",
                    WebUtility.UrlEncode(connection.Credential.Username), WebUtility.UrlEncode(connection.Credential.Password));
                // The post data is pure ASCII after URL encoding, so ContentLength in bytes equals
                // the string length.
                var byteData = Encoding.UTF8.GetBytes(postData);
                req.ContentLength = byteData.Length;

                // Set the body of the request
                Stream postStream = req.GetRequestStream();
                // The whole body must be written and the stream closed before GetResponse, or the
                // request is not sent.
                postStream.Write(byteData, 0, byteData.Length);
                postStream.Close();

                // Get the response.
                HttpWebResponse response = (HttpWebResponse)req.GetResponse();
                // Closed at once so the logon frees its connection to the host; its cookies stay readable.
                response.Close();

                // Verify the response has the authentication cookies.
                if (response.Cookies.Count < 1)
                    throw new AuthenticationException("Failed to login to ISA. Be sure your user name, domain name and password are correct.");

                return response.Cookies;

            }
            catch (AuthenticationException)
            {
                // Rethrown as is so callers can tell a rejected logon apart from transport errors,
                // which are wrapped below.
                throw;
            }
            catch (Exception ex)
            {
                // Any other failure, including a bad url or a non-success HTTP status, is wrapped
                // with the original as inner exception.
                throw new Exception("Failed to login to OWA. The following error occurred: " + ex.Message, ex);
            }
        }
    }
}
