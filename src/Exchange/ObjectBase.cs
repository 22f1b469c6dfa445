using System;

namespace talnerex.SPS.MailServers.Exchange
{
    /// <summary>
    /// A resource on the Exchange server: its URL, the connection it is reached through and the
    /// WebDAV methods bound to that connection.
    /// </summary>
    public abstract class ObjectBase
    {
        private readonly Uri _Url;
        private readonly Connection _Connection;
        private readonly WebDavMethods _Methods;

        protected ObjectBase(Uri url, Connection connection)
        {
            _Url = url;
            _Connection = connection;
            _Methods = new WebDavMethods(connection);
        }

        /// <summary>
        /// The path is made a URL on the connection's server.
        /// </summary>
        protected ObjectBase(string path, Connection connection) :
            this(connection.CreateUrl(path), connection)
        {
        }

        /// <summary>
        /// Gets the URL of the resource.
        /// </summary>
        public Uri Url
        {
            get { return _Url; }
        }

        /// <summary>
        /// Gets the connection the resource is reached through.
        /// </summary>
        public Connection Connection
        {
            get { return _Connection; }
        }

        internal WebDavMethods Methods
        {
            get { return _Methods; }
        }
    }
}
