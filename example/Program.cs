using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using ExchangeStandIn;
using talnerex.SPS.MailServers;
using talnerex.SPS.MailServers.Exchange.WebDAV.Request;
using talnerex.SPS.MailServers.IMAP.Client;
using talnerex.SPS.Utility.GlobalConfiguration;

namespace Example
{
    /// <summary>
    /// Stores a mail with an attached mail and a file on the stand-in server, lists and downloads
    /// its attachments, and parses the mail.
    /// </summary>
    internal static class Program
    {
        private const string Inner =
            "From: Ann <ann@example.com>\r\nTo: bob@example.com\r\nSubject: Minutes\r\nMIME-Version: 1.0\r\n" +
            "Content-Type: text/plain; charset=us-ascii\r\n\r\nThe minutes of the meeting.\r\n";

        private const string Mail =
            "From: Bob <bob@example.com>\r\nTo: ann@example.com\r\nSubject: Quarter report\r\nMIME-Version: 1.0\r\n" +
            "Content-Type: multipart/mixed; boundary=\"b1\"\r\n\r\n" +
            "--b1\r\nContent-Type: text/plain; charset=us-ascii\r\n\r\nThe report and the minutes.\r\n" +
            "--b1\r\nContent-Type: text/csv; name=\"report.csv\"\r\nContent-Disposition: attachment; filename=\"report.csv\"\r\n" +
            "Content-Transfer-Encoding: base64\r\n\r\ncXVhcnRlcix0b3RhbAoxLDQyCg==\r\n--b1--\r\n";

        private static int Main()
        {
            int port = FreePort();
            using (var server = new ExchangeServer("127.0.0.1", port))
            {
                server.Start();
                var connection = new Connection(server.Server, ConnectionProtocol.Default, new Credential("bob", "secret", AuthenticationType.Ntlm));

                var item = new Item("/exchange/bob/Inbox/report.eml", connection);
                item.SetContent(new MemoryStream(Encoding.ASCII.GetBytes(Mail)));
                item.Attachments.Add("minutes.eml", new MemoryStream(Encoding.ASCII.GetBytes(Inner)));
                item.Attachments.Add("report.csv", new MemoryStream(Encoding.ASCII.GetBytes("quarter,total\n1,42\n")));
                Console.WriteLine("Stored {0}", item.Url);

                item.Attachments.Refresh();
                Console.WriteLine("Attachments: {0}", item.Attachments.Count);
                GlobalConfigurationProvider.Instance.EMailRobotConfiguration.StoreAttachedMailsAsMsg = true;
                string folder = Path.Combine(Path.GetTempPath(), "mailservers-example");
                Directory.CreateDirectory(folder);
                foreach (talnerex.SPS.MailServers.Attachment attachment in item.Attachments)
                {
                    string path = Path.Combine(folder, attachment.Name);
                    bool converted = attachment.Download(path);
                    Console.WriteLine("  {0} ({1}, {2} bytes): downloaded {3} bytes{4}", attachment.Name, attachment.MimeType,
                        attachment.Size, new FileInfo(path).Length, converted ? ", stored as .msg" : "");
                }

                var content = new MemoryStream();
                item.GetContent(content);
                var lines = new ArrayList(Encoding.ASCII.GetString(content.ToArray()).Split(new[] { "\r\n" }, StringSplitOptions.None));
                IMAPMessage message = new MessageRFC822(lines).Process();
                Console.WriteLine("Parsed: subject \"{0}\", {1} attachment(s)", message.Subject, message.Attachments.Count);
                foreach (IAttachment attachment in message.Attachments)
                {
                    Console.WriteLine("  {0} ({1})", attachment.Name, attachment.MimeType);
                }
            }
            return 0;
        }

        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
