/*
 * Tests the WebDAV client against a local ExchangeServer: requests with credentials, forms logon,
 * content upload and download, typed properties, copy, move, delete and folder search. The
 * abstract base class starts a new server on a free loopback port for each test, since xUnit
 * creates a new class instance per test, and disposes it afterwards. It also offers helpers to
 * switch the process-wide robot setting and to read an item's content. Each WebDavTests test first
 * places items on the server, through Server.Put or Item.Save, then reads them back through Item
 * and Folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Text;
using ExchangeStandIn;
using talnerex.SPS.MailServers;
using talnerex.SPS.MailServers.Exchange;
using talnerex.SPS.MailServers.Exchange.WebDAV.Request;
using talnerex.SPS.Utility.GlobalConfiguration;
using Xunit;

namespace MailServers.Tests
{
    /// <summary>
    /// The stand-in server on a free loopback port, and a connection to it.
    /// </summary>
    public abstract class StandInTests : IDisposable
    {
        protected readonly ExchangeServer Server;
        protected readonly Connection Connection;

        protected StandInTests()
        {
            // Binding to port 0 lets the system pick a free port; the listener is stopped again so
            // the server can take that port.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Server = new ExchangeServer("127.0.0.1", port);
            Server.Start();
            // Server.Server gives the host and port from which the connection builds its URLs.
            Connection = new Connection(Server.Server, ConnectionProtocol.Default, new Credential("user", "secret", AuthenticationType.Ntlm));
        }

        public void Dispose()
        {
            Server.Dispose();
        }

        /// <summary>
        /// Runs action with the process-wide robot setting set, then restores it.
        /// </summary>
        protected static T WithRobotSetting<T>(bool storeAsMsg, Func<T> action)
        {
            // The setting lives in a process-wide singleton, so it is restored in finally even
            // when action throws.
            var robot = GlobalConfigurationProvider.Instance.EMailRobotConfiguration;
            bool before = robot.StoreAttachedMailsAsMsg;
            try
            {
                robot.StoreAttachedMailsAsMsg = storeAsMsg;
                return action();
            }
            finally
            {
                robot.StoreAttachedMailsAsMsg = before;
            }
        }

        protected byte[] Content(Item item)
        {
            // ToArray returns every byte written, whatever the stream's position after GetContent.
            MemoryStream content = new MemoryStream();
            item.GetContent(content);
            return content.ToArray();
        }
    }

    public class WebDavTests : StandInTests
    {
        private const string Inbox = "/exchange/user/Inbox";
        private const string Subject = "urn:schemas:httpmail:subject";

        [Fact]
        public void CreateRequest_SendsTheCredentialAndGivesStatusAndBody()
        {
            Server.Put(Inbox + "/a.eml", Encoding.UTF8.GetBytes("hello"));
            // Setting user and password makes the server check credentials, so the request below
            // shows that the connection sends them.
            Server.User = "user";
            Server.Password = "secret";
            Uri url = Connection.CreateUrl(Inbox + "/a.eml");
            Assert.Equal("http://" + Server.Server + Inbox + "/a.eml", url.AbsoluteUri);
            Assert.True(Connection.IsValidUrl(url));
            // A Secure connection rejects the http URL that the Default connection built.
            Assert.False(new Connection(Server.Server, ConnectionProtocol.Secure, null).IsValidUrl(url));
            // A path without a leading slash still gets one: x becomes /x.
            Assert.Equal("https://" + Server.Server + "/x", new Connection(Server.Server, ConnectionProtocol.Secure, null).CreateUrl("x").AbsoluteUri);

            Response response = Connection.CreateRequest(new RequestSettings("GET", url));
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Equal("hello", response.BodyText);

            // The credential object is the one the connection holds, so changing its password
            // affects the next request, which fails with a 401 inside a WebException.
            Connection.Credential.Password = "wrong";
            WebException refused = Assert.Throws<WebException>(() => Connection.CreateRequest(new RequestSettings("GET", url)));
            Assert.Equal(HttpStatusCode.Unauthorized, ((HttpWebResponse)refused.Response).StatusCode);
        }

        [Fact]
        public void FormsLogon_RequestsInARowSucceedAndWrongPasswordIsRefused()
        {
            // The logon page is posted to the host's default port.
            using (ExchangeServer server = new ExchangeServer("127.0.5.5", 80) { User = "user", Password = "secret", FormsLogon = true })
            {
                server.Start();
                Credential credential = new Credential("user", "secret", AuthenticationType.Formbased);
                Connection connection = new Connection("127.0.5.5", ConnectionProtocol.Default, credential);

                // Each request logs on first; a logon that kept its connection busy would stall the third.
                Item item = new Item(Inbox + "/a.eml", connection);
                item.SetContent(new MemoryStream(new byte[] { 1, 2, 3 }));
                Assert.Equal(new byte[] { 1, 2, 3 }, Content(item));
                Assert.Equal(new byte[] { 1, 2, 3 }, Content(item));

                // The same credential switched to NTLM is refused by the forms logon server with a
                // WebException, while a wrong password under forms logon fails with
                // AuthenticationException.
                credential.AuthenticationType = AuthenticationType.Ntlm;
                Assert.Throws<WebException>(() => Content(new Item(Inbox + "/a.eml", connection)));
                credential.AuthenticationType = AuthenticationType.Formbased;
                credential.Password = "wrong";
                Assert.Throws<AuthenticationException>(() => Content(new Item(Inbox + "/a.eml", connection)));
            }
        }

        [Fact]
        public void SetContent_BytesPutAreTheBytesGot()
        {
            // All 256 byte values, stored under a path containing a space, must come back
            // unchanged.
            byte[] bytes = Enumerable.Range(0, 256).Select(i => (byte)i).ToArray();
            Item item = new Item(Inbox + "/new mail.eml", Connection);
            item.SetContent(new MemoryStream(bytes));
            Assert.Equal(bytes, Content(new Item(Inbox + "/new mail.eml", Connection)));
        }

        [Fact]
        public void Properties_SavedAreReadBackTyped()
        {
            // A local name that is no XML name is escaped on the wire and unescaped when read.
            const string Named = "http://schemas.microsoft.com/mapi/id/{00062008-0000-0000-C000-000000000046}/0x820d";
            // The 250 ms part checks that the date comes back with its milliseconds.
            DateTime received = new DateTime(2024, 5, 6, 7, 8, 9, 250, DateTimeKind.Utc);
            Item item = new Item(Inbox + "/a.eml", Connection);
            item.Properties.Add(new Property<string>(Subject, "Hello <you>"));
            // The lookup later uses this name with upper-case hex digits and still finds it.
            item.Properties.Add(new Property<int>("http://schemas.microsoft.com/mapi/proptag/x0e080003", 1234));
            item.Properties.Add(new Property<bool>("urn:schemas:httpmail:read", true));
            item.Properties.Add(new Property<DateTime>("urn:schemas:httpmail:datereceived", received));
            item.Properties.Add(new Property<byte[]>(Named, new byte[] { 0, 255, 7 }));
            item.Save();

            // Six names are requested, but the last one has no value on the server and must be
            // absent, leaving five properties.
            Item loaded = new Item(Inbox + "/a.eml", Connection, Subject, "http://schemas.microsoft.com/mapi/proptag/x0e080003",
                "urn:schemas:httpmail:read", "urn:schemas:httpmail:datereceived", Named, "urn:schemas:httpmail:missing");
            loaded.Refresh();
            Property<string> subject;
            Property<int> size;
            Property<bool> read;
            Property<DateTime> date;
            Property<byte[]> binary;
            Assert.True(loaded.Properties.TryGetProperty(Subject, out subject));
            Assert.Equal("Hello <you>", subject.Value);
            Assert.True(loaded.Properties.TryGetProperty("http://schemas.microsoft.com/mapi/proptag/x0E080003", out size));
            Assert.Equal(1234, size.Value);
            Assert.True(loaded.Properties.TryGetProperty("urn:schemas:httpmail:read", out read));
            Assert.True(read.Value);
            Assert.True(loaded.Properties.TryGetProperty("urn:schemas:httpmail:datereceived", out date));
            Assert.Equal(received, date.Value);
            Assert.True(loaded.Properties.TryGetProperty(Named, out binary));
            Assert.Equal(new byte[] { 0, 255, 7 }, binary.Value);
            // Asking for the subject as an int fails even though the name exists.
            Assert.False(loaded.Properties.TryGetProperty(Subject, out size));
            Assert.Equal(5, loaded.Properties.Count);
        }

        [Fact]
        public void DefaultPropertiesToLoad_FlagsAddTheirNames()
        {
            Server.Put(Inbox + "/a.eml", new byte[0]);
            Item item = new Item(Inbox + "/a.eml", Connection, "DAV:displayname");
            // FolderInformation adds DAV:isfolder to the names given to the constructor.
            item.DefaultPropertiesToLoad = DefaultProperties.FolderInformation;
            item.Refresh();
            Property<bool> isFolder;
            Assert.True(item.Properties.TryGetProperty("DAV:isfolder", out isFolder));
            Assert.False(isFolder.Value);

            // Switching to SecurityInformation replaces the added name rather than adding to it:
            // the raw 207 multistatus body lists the item's URL and the security property but no
            // isfolder.
            item.DefaultPropertiesToLoad = DefaultProperties.SecurityInformation;
            Response response = item.GetResponse();
            Assert.Equal((HttpStatusCode)207, response.StatusCode);
            Assert.Contains("a.eml</", response.BodyText);
            Assert.Contains("x3fe0000d", response.BodyText);
            Assert.DoesNotContain("isfolder", response.BodyText);
        }

        [Fact]
        public void DeleteCopyMove_ItemIsGoneOrAtTheNewPath()
        {
            Server.Put(Inbox + "/a.eml", new byte[] { 42 });
            Server.Put(Inbox + "/a.eml/file.txt", new byte[] { 43 });
            Item item = new Item(Inbox + "/a.eml", Connection);

            // Depth.Infinity also copies the item's child file.txt.
            Item copy = item.Copy("/exchange/user/Sent/a.eml", CopyOption.Overwrite, Depth.Infinity);
            Assert.Equal("/exchange/user/Sent/a.eml", copy.Url.AbsolutePath);
            Assert.Equal(new byte[] { 42 }, Content(copy));
            Assert.Equal(new byte[] { 43 }, Content(new Item("/exchange/user/Sent/a.eml/file.txt", Connection)));
            // A second copy onto the now existing target fails with DoNotOverwrite.
            Assert.Throws<WebException>(() => item.Copy("/exchange/user/Sent/a.eml", CopyOption.DoNotOverwrite, Depth.Infinity));

            // After Move, the old Item still points at the old path, which no longer exists.
            item.Move("/exchange/user/Old/a.eml", CopyOption.Overwrite, Depth.Infinity);
            Assert.Throws<WebException>(() => Content(item));
            Assert.Equal(new byte[] { 42 }, Content(new Item("/exchange/user/Old/a.eml", Connection)));

            copy.Delete();
            Assert.Throws<WebException>(() => Content(copy));
        }

        [Theory]
        [InlineData(SearchScope.Shallow, "a.eml b.eml")]
        [InlineData(SearchScope.Deep, "a.eml b.eml c.eml")]
        public void FolderSearch_FindsTheItemsOfTheScopeWithTheirProperties(SearchScope scope, string expected)
        {
            // Each item is saved with a subject built from the last five characters of its path,
            // for example "about a.eml".
            foreach (string path in new[] { Inbox + "/a.eml", Inbox + "/b.eml", Inbox + "/Sub/c.eml" })
            {
                Item item = new Item(path, Connection);
                item.Properties.Add(new Property<string>(Subject, "about " + path.Substring(path.Length - 5)));
                item.Save();
            }
            // A file inside a.eml and a mail in another folder must not show up in either search.
            Server.Put(Inbox + "/a.eml/file.txt", new byte[1]);
            Server.Put("/exchange/user/Sent/d.eml", new byte[1]);

            Folder created = Folder.Create(Inbox + "/New", Connection);
            // Create gives a folder that still needs creating; a Folder built on an existing path
            // does not.
            Assert.True(created.FolderNeedsCreation);
            Folder folder = new Folder(Inbox, Connection);
            Assert.False(folder.FolderNeedsCreation);

            // Sorting by path makes the comparison independent of the order in which the search
            // returns items.
            List<Item> found = folder.Search(Subject).FindAll(scope).OrderBy(i => i.Url.AbsolutePath).ToList();
            Assert.Equal(expected, string.Join(" ", found.Select(i => i.Url.Segments.Last())));
            foreach (Item item in found)
            {
                Property<string> subject;
                Assert.True(item.Properties.TryGetProperty(Subject, out subject));
                // Each found item comes with the requested subject already loaded.
                Assert.Equal("about " + item.Url.Segments.Last(), subject.Value);
            }
        }
    }
}
