/*
 * Exercises Exchange attachments over WebDAV against the in-memory server and Connection from the
 * base class. The constructor stores a mail with three child attachments and saves content id and
 * location properties on one of them. Load builds a fresh Item so each lookup reads the listing
 * back from the server. The tests cover listing, adding and removing, downloading to a stream with
 * and without a failing GET, and downloading to a file. They also cover unpacking an attached
 * mail, whose result depends on the robot setting.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using talnerex.SPS.MailServers;
using talnerex.SPS.MailServers.Exchange;
using Xunit;

namespace MailServers.Tests
{
    public class AttachmentTests : StandInTests
    {
        /// <summary>
        /// Attachments live at child URLs under this item path.
        /// </summary>
        private const string Mail = "/exchange/user/Inbox/a.eml";
        private const string Mapi = "http://schemas.microsoft.com/mapi/proptag/";

        private static readonly byte[] Pdf = Encoding.ASCII.GetBytes("%PDF-1.4 data");

        /// <summary>
        /// A multipart mail with a plain "Inner text" body and a base64 a.pdf part; stored as
        /// forward.eml so unpacking has inner parts to find.
        /// </summary>
        private static readonly byte[] AttachedMail = Encoding.ASCII.GetBytes(string.Join("\r\n",
            "From: Ann <ann@corp.com>", "Subject: Inner", "MIME-Version: 1.0", "Content-Type: multipart/mixed; boundary=\"XYZ\"", "",
            "--XYZ", "Content-Type: text/plain", "", "Inner text",
            "--XYZ", "Content-Type: application/pdf; name=\"a.pdf\"", "Content-Transfer-Encoding: base64",
            "Content-Disposition: attachment; filename=\"a.pdf\"", "", "JVBERi0x", "--XYZ--", ""));

        public AttachmentTests()
        {
            // The item's own content is a single byte, so a later test can show that removing
            // attachments leaves it untouched.
            Server.Put(Mail, new byte[] { 1 });
            Server.Put(Mail + "/report.pdf", Pdf);
            Server.Put(Mail + "/logo.png", new byte[] { 137, 80 });
            Server.Put(Mail + "/forward.eml", AttachedMail);
            // The server lists content id and location as they were set on the attachment.
            Item logo = new Item(Mail + "/logo.png", Connection);
            // These properties are saved on the attachment's URL and later read back as CID and
            // ContentLocation.
            logo.Properties.Add(new Property<string>(Mapi + "x3712001f", "logo@corp"));
            logo.Properties.Add(new Property<string>(Mapi + "x3713001f", "http://corp.com/logo.png"));
            logo.Save();
        }

        private Attachment Load(string name)
        {
            Item item = new Item(Mail, Connection);
            item.Attachments.Refresh();
            return item.Attachments.Cast<Attachment>().Single(a => a.Name == name);
        }

        [Fact]
        public void Attachments_ListAddAndRemoveAsTheServerDoes()
        {
            Item item = new Item(Mail, Connection);
            AttachmentCollection attachments = item.Attachments;
            // Refreshing twice still gives three entries, so a refresh replaces the list rather
            // than appending to it.
            attachments.Refresh();
            attachments.Refresh();
            Assert.Equal(3, attachments.Count);
            Attachment logo = attachments.Cast<Attachment>().Single(a => a.Name == "logo.png");
            Assert.Equal(2, logo.Size);
            Assert.Equal("image/png", logo.MimeType);
            Assert.Equal("logo@corp", logo.CID);
            Assert.Equal("http://corp.com/logo.png", logo.ContentLocation);
            // Reads through the collection's indexer, at the position where report.pdf sits in the
            // listing.
            Assert.Equal("application/pdf", ((Attachment)attachments[attachments.Cast<Attachment>().ToList().FindIndex(a => a.Name == "report.pdf")]).MimeType);

            // A name with URL characters is stored under that name.
            attachments.Add("notes #2.txt", new MemoryStream(new byte[] { 5, 6 }));
            // The added attachment is appended after the three listed ones, at index 3.
            Assert.Equal(4, attachments.Count);
            Attachment notes = (Attachment)attachments[3];
            Assert.Equal("notes #2.txt", notes.Name);
            Assert.Equal(2, notes.Size);
            // Load reads from the server, so this shows the add reached the server under the
            // unescaped name.
            Assert.Equal(2, Load("notes #2.txt").Size);

            // The added entry has its own URL: removing it leaves the item and the other attachments.
            attachments.Remove(notes);
            attachments.RemoveAt(0);
            Assert.Equal(2, attachments.Count);
            // Content comes from the base class; the item still holds its one byte after both
            // removals.
            Assert.Equal(new byte[] { 1 }, Content(item));
            Item reloaded = new Item(Mail, Connection);
            reloaded.Attachments.Refresh();
            Assert.Equal(attachments.Cast<Attachment>().Select(a => a.Name), reloaded.Attachments.Cast<Attachment>().Select(a => a.Name));
            // Removing an attachment that is already gone throws instead of doing nothing.
            Assert.Throws<InvalidOperationException>(() => attachments.Remove(notes));
            // A failed listing is reported, not shown as an empty list.
            Assert.Throws<WebException>(() => new Item("/exchange/user/Inbox/gone.eml", Connection).Attachments.Refresh());
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void DownloadStream_GetsTheBytesAlsoThroughPropFindWhenGetFails(bool failGet)
        {
            // When set, the server fails GET on attachments, so the download has to take its
            // PROPFIND path instead.
            Server.FailAttachmentGet = failGet;
            MemoryStream content = new MemoryStream();
            Load("report.pdf").Download(content);
            // The stream stays open for the caller.
            Assert.Equal(Pdf.Length, content.Length);
            Assert.Equal(Pdf, content.ToArray());
            if (failGet)
            {
                // An attached mail has no binary data property, so the GET error stands.
                Assert.Throws<WebException>(() => Load("forward.eml").Download(new MemoryStream()));
            }
        }

        [Fact]
        public void DownloadFile_PlainAttachmentIsWrittenAndAttachedMailStoredAsMsg()
        {
            string path = Path.GetTempFileName();
            try
            {
                // A plain attachment is written as is, and Download returns false.
                Assert.False(Load("report.pdf").Download(path));
                Assert.Equal(Pdf, File.ReadAllBytes(path));

                // With the robot setting on, the attached mail is written as a .msg and Download
                // returns true.
                Assert.True(WithRobotSetting(true, () => Load("forward.eml").Download(path)));
                // Compares the file's first four bytes with a fixed signature.
                Assert.Equal(new byte[] { 0xD0, 0xCF, 0x11, 0xE0 }, File.ReadAllBytes(path).Take(4));
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void DownloadFile_AttachedMailIsUnpackedIntoItsParts()
        {
            string path = Path.GetTempFileName();
            try
            {
                Message message = new Message();
                Attachment attachment = Load("forward.eml");
                // Linking the attachment to a Message gives the unpacked inner parts somewhere to
                // go.
                attachment.Message = message;
                // With the robot setting off, the attachment is renamed to its subject plus .txt
                // and its text body goes to the file. Its a.pdf part joins the linked message.
                Assert.False(WithRobotSetting(false, () => attachment.Download(path)));
                Assert.Equal("Inner.txt", attachment.Name);
                Assert.StartsWith("Inner text", File.ReadAllText(path));
                Assert.Equal("a.pdf", message.Attachments.Single().Name);

                // A second download writes the same inner part and adds nothing.
                WithRobotSetting(false, () => attachment.Download(path));
                Assert.StartsWith("Inner text", File.ReadAllText(path));
                // a.pdf is not added a second time.
                Assert.Single(message.Attachments);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void CheckMSGAttachment_UnpacksAnAttachedMailOnly()
        {
            Message message = new Message();
            Attachment mail = Load("forward.eml");
            Attachment pdf = Load("report.pdf");
            mail.Message = message;
            pdf.Message = message;
            // The lambda returns 0 only because WithRobotSetting expects a result.
            WithRobotSetting(false, () =>
            {
                mail.CheckMSGAttachment();
                pdf.CheckMSGAttachment();
                return 0;
            });
            Assert.Equal("Inner.txt", mail.Name);
            // A non-mail attachment keeps its name and adds nothing to the message.
            Assert.Equal("report.pdf", pdf.Name);
            Assert.Equal("a.pdf", message.Attachments.Single().Name);
        }
    }
}
