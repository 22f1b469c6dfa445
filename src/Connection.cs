using System;
using talnerex.SPS.MailServers.Exchange.WebDAV.Request;

namespace talnerex.SPS.MailServers
{
    /// <summary>
    /// Defines the source where and how the connection is made.
    /// </summary>
    public class Connection
    {
        private string _server;
        private ConnectionProtocol _connectionProtocol;
        private Credential _credential;
        private string _mailAddress;

        #region constructors

        /// <summary>
        /// Creates a connection using the distributed protocol.
        /// Use the MailAddress property to define your personal account email address
        /// </summary>
        /// <param name="server">The Exchange Server fully qualified domain name or IP address</param>
        /// <param name="protocol">Define the Protocol to use to connect to the exchange</param>
        /// <param name="credential">The Account credentials to use </param>
        public Connection(string server, ConnectionProtocol protocol, Credential credential)
        {
            // Values are stored as given, without checks; a null credential here fails later in
            // helpers that read Username.
            _server = server;
            _connectionProtocol = protocol;
            _credential = credential;
        }

        /// <summary>
        /// Creates a connection using the distributed protocol.
        /// Use the MailAddress property to define your personal account email address
        /// </summary>
        public Connection()
        {
            // The parameterless form always has a credential, with empty username and password and
            // Ntlm authentication.
            Credential = new Credential();
        }
        #endregion

        #region private properties
        /// <summary>
        /// Built on each read from the current protocol and server, so changing either property
        /// takes effect at once.
        /// </summary>
        private Uri BaseUrl
        {
            get
            {
                string protocol;

                switch (ConnectionProtocol)
                {
                    case ConnectionProtocol.Default:
                        protocol = "http";
                        break;

                    case ConnectionProtocol.Secure:
                        protocol = "https";
                        break;

                    default:
                        // Only the two known protocol values are mapped; any other enum value
                        // makes every URL operation throw.
                        throw new NotSupportedException("The specified protocol type (" + ConnectionProtocol.ToString() + ") is not supported.");
                }

                return new Uri(string.Format("{0}://{1}", protocol, Server));
            }
        }

        #endregion

        #region public properties
        /// <summary>
        /// Gets or sets the server.
        /// </summary>
        /// <value>The server.</value>
        public string Server
        {
            get { return _server; }
            set { _server = value; }
        }

        /// <summary>
        /// Gets or sets the connection protocol.
        /// </summary>
        /// <value>The connection protocol.</value>
        public ConnectionProtocol ConnectionProtocol
        {
            get { return _connectionProtocol; }
            set { _connectionProtocol = value; }
        }

        /// <summary>
        /// Gets or sets the credential.
        /// </summary>
        /// <value>The credential.</value>
        public Credential Credential
        {
            get { return _credential; }
            set { _credential = value; }
        }

        /// <summary>
        /// Gets or sets the mail address.
        /// </summary>
        /// <value>The mail address.</value>
        public string MailAddress
        {
            get { return _mailAddress; }
            set { _mailAddress = value; }
        }
        #endregion

        #region public methods

        /// <summary>
        /// Creates the request.
        /// </summary>
        /// <param name="requestInfo">The request info.</param>
        /// <returns></returns>
        public Response CreateRequest(RequestSettings requestInfo)
        {
            // The request is built against this connection, so its server, protocol and credential
            // apply.
            return Request.Create(requestInfo, this);
        }

        /// <summary>
        /// Creates an URL for the specified resource, this will use the connection server and protocol.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns>An URI like protocol://server/path</returns>
        public Uri CreateUrl(string path)
        {
            if (path.StartsWith("/"))
                path = path.Substring(1);

            return new Uri(BaseUrl, path);
        }

        /// <summary>
        /// Determines whether the given URL is valid for the current connection.
        /// </summary>
        /// <param name="url">The URL.</param>
        /// <returns>
        /// 	<c>true</c> if the URL is valid for the current connection; otherwise, <c>false</c>.
        /// </returns>
        public bool IsValidUrl(Uri url)
        {
            // True only for URLs under the same scheme and host, so an http URL is invalid on a
            // Secure connection.
            return BaseUrl.IsBaseOf(url);
        }
        #endregion
    }
}
