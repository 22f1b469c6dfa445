// Stand-in: a plain stand-in of an Exchange server (WebDAV store, forms logon page, EWS endpoint),
// holding its mailbox in memory, for the tests and the example. It listens on a loopback address
// and a port that the caller chooses. Not a real Exchange server.
using System;
using System.Net;
using System.Threading;

namespace ExchangeStandIn
{
    public partial class ExchangeServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private Thread _thread;

        /// <param name="host">A loopback address, such as 127.0.0.1.</param>
        /// <param name="port">The port to listen on.</param>
        public ExchangeServer(string host, int port)
        {
            Host = host;
            Port = port;
            _listener.Prefixes.Add(string.Format("http://{0}:{1}/", host, port));
        }

        public string Host { get; private set; }

        public int Port { get; private set; }

        /// <summary>
        /// host:port, as a Connection's Server.
        /// </summary>
        public string Server
        {
            get { return Host + ":" + Port; }
        }

        public void Start()
        {
            _listener.Start();
            _thread = new Thread(Listen) { IsBackground = true };
            _thread.Start();
        }

        public void Dispose()
        {
            _listener.Close();
        }

        private void Listen()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(_ => Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            try
            {
                string path = context.Request.Url.AbsolutePath;
                if (path.StartsWith("/EWS/", StringComparison.OrdinalIgnoreCase))
                {
                    HandleEws(context);
                }
                else if (path.Equals("/CookieAuth.dll", StringComparison.OrdinalIgnoreCase))
                {
                    HandleLogon(context);
                }
                else
                {
                    HandleWebDav(context);
                }
            }
            catch (Exception ex)
            {
                try
                {
                    context.Response.StatusCode = 500;
                    byte[] text = System.Text.Encoding.UTF8.GetBytes(ex.ToString());
                    context.Response.OutputStream.Write(text, 0, text.Length);
                }
                catch (Exception)
                {
                }
            }
            finally
            {
                try
                {
                    context.Response.Close();
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
