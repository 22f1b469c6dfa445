/*
 * Tests the conversion of MIME mails into Outlook .msg files and into attachment lists for the EWS
 * 2007, EWS 2010 and managed EWS paths. TestMails builds the MIME text: an outer mail with
 * alternative text and HTML bodies, a PDF, and an attached mail that carries a CSV. The tests load
 * that text, run MsgAttachementProcessor and read the results with MsgReader, checking names, MIME
 * types, content IDs and content. In .msg mode an attached mail becomes one .msg file; otherwise
 * it is turned into its files followed by an HTML summary.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.Exchange.WebServices.Data;
using talnerex.SPS.MailServers;
using talnerex.SPS.MailServers.EWS;
using talnerex.SPS.MailServers.EWS2010;
using Xunit;
using MailMessage = MailBee.Mime.MailMessage;
using MsgFile = MsgReader.Outlook.Storage.Message;
using MsgFileAttachment = MsgReader.Outlook.Storage.Attachment;

namespace MailServers.Tests
{
    /// <summary>
    /// Mails as MIME text: an outer mail with text and HTML bodies, a file and an attached mail,
    /// whose own attachment is named by Content-Type only.
    /// </summary>
    internal static class TestMails
    {
        /// <summary>
        /// Fixed contents that the tests compare downloaded bytes against.
        /// </summary>
        internal static readonly byte[] Report = Encoding.ASCII.GetBytes("%PDF-1.4 report");
        internal static readonly byte[] Csv = Encoding.ASCII.GetBytes("a;b\r\n1;2\r\n");

        internal static string Inner()
        {
            return "From: Bob <bob@example.com>\r\nTo: ann@example.com\r\nSubject: Inner note\r\n"
                + "Date: Mon, 01 Jun 2020 10:00:00 +0000\r\nMIME-Version: 1.0\r\n"
                + "Content-Type: multipart/mixed; boundary=\"in\"\r\n\r\n"
                + "--in\r\nContent-Type: text/plain\r\n\r\nInner body\r\n"
                + "--in\r\nContent-Type: text/csv; name=\"data.csv\"\r\nContent-Transfer-Encoding: base64\r\n\r\n"
                + Convert.ToBase64String(Csv) + "\r\n--in--\r\n";
        }

        /// <summary>
        /// The boundary parameter lets one Outer mail be nested in another with distinct
        /// delimiters; the alternative part uses "alt-" plus the same boundary. The attached mail
        /// is inserted as raw text inside a message/rfc822 part.
        /// </summary>
        internal static string Outer(string subject, string attachedMail, string boundary = "out")
        {
            return "From: \"Ann Lee\" <ann@example.com>\r\nTo: Bob <bob@example.com>\r\nCc: dora@example.com\r\n"
                + "Subject: " + subject + "\r\nDate: Tue, 02 Jun 2020 11:30:00 +0000\r\nMIME-Version: 1.0\r\n"
                + "Content-Type: multipart/mixed; boundary=\"" + boundary + "\"\r\n\r\n"
                + "--" + boundary + "\r\nContent-Type: multipart/alternative; boundary=\"alt-" + boundary + "\"\r\n\r\n"
                + "--alt-" + boundary + "\r\nContent-Type: text/plain\r\n\r\nOuter text\r\n"
                + "--alt-" + boundary + "\r\nContent-Type: text/html\r\n\r\n<p>Outer html</p>\r\n"
                + "--alt-" + boundary + "--\r\n"
                + "--" + boundary + "\r\nContent-Type: application/pdf\r\nContent-Disposition: attachment; filename=\"report.pdf\"\r\n"
                + "Content-ID: <report@example.com>\r\nContent-Transfer-Encoding: base64\r\n\r\n" + Convert.ToBase64String(Report) + "\r\n"
                + "--" + boundary + "\r\nContent-Type: message/rfc822\r\nContent-Disposition: attachment; filename=\"mail.eml\"\r\n\r\n"
                + attachedMail + "\r\n--" + boundary + "--\r\n";
        }

        internal static byte[] Bytes(string mime)
        {
            // ASCII is enough because every generated mail is plain ASCII, with binary content
            // carried as base64.
            return Encoding.ASCII.GetBytes(mime);
        }

        internal static MsgFile ReadMsg(byte[] msg)
        {
            return new MsgFile(new MemoryStream(msg));
        }

        internal static MsgFileAttachment[] Files(MsgFile msg)
        {
            return msg.Attachments.OfType<MsgFileAttachment>().ToArray();
        }

        /// <summary>
        /// Downloads through IAttachment; held content is never reported as a .msg.
        /// </summary>
        internal static byte[] Download(IAttachment attachment)
        {
            string path = Path.GetTempFileName();
            try
            {
                // Attachments handed out from content already held must never be reported as .msg,
                // even when they are .msg files.
                Assert.False(attachment.Download(path));
                return File.ReadAllBytes(path);
            }
            finally
            {
                File.Delete(path);
            }
        }
    }

    public class MsgAttachmentTests
    {
        /// <summary>
        /// Each theory runs once per name; Expand maps the three names to the three overloads.
        /// </summary>
        public static TheoryData<string> Kinds => new TheoryData<string> { "2007", "2010", "managed" };

        private static List<IAttachment> Expand(string kind, bool attachmentAsMsg)
        {
            var mail = new MailMessage();
            // MailBee parses the MIME text first, and the test fails early if it cannot.
            Assert.True(mail.LoadMessage(TestMails.Bytes(TestMails.Outer("Quarterly report", TestMails.Inner()))));
            switch (kind)
            {
                case "2007":
                    return MsgAttachementProcessor.GetAttachmentsFromMessage(mail, attachmentAsMsg, new Exchange2007ServiceBinding());
                case "2010":
                    // The 2010 overload takes an extra flag, passed as false here.
                    return MsgAttachementProcessor.GetAttachmentsFromMessage(mail, attachmentAsMsg, false, new Exchange2010ServiceBinding());
                default:
                    return MsgAttachementProcessor.GetAttachmentsFromMessage(mail, attachmentAsMsg, new ExchangeService());
            }
        }

        [Fact]
        public void GetProcessedMsgAttachment_GivesMsgWithTheAttachedMailAsItsOwnMsg()
        {
            // Recipients are taken from both To and Cc, in that order. The attached mail becomes a
            // .msg named after its subject rather than after mail.eml.
            byte[] msg = MsgAttachementProcessor.GetProcessedMsgAttachment(TestMails.Bytes(TestMails.Outer("Quarterly report", TestMails.Inner())));
            using (MsgFile outer = TestMails.ReadMsg(msg))
            {
                Assert.Equal("Quarterly report", outer.Subject);
                Assert.Equal("ann@example.com", outer.Sender.Email);
                Assert.Equal(new[] { "bob@example.com", "dora@example.com" }, outer.Recipients.Select(r => r.Email));
                Assert.Contains("Outer text", outer.BodyText);
                MsgFileAttachment[] files = TestMails.Files(outer);
                Assert.Equal(new[] { "report.pdf", "Inner note.msg" }, files.Select(f => f.FileName));
                Assert.Equal(TestMails.Report, files[0].Data);
                using (MsgFile inner = TestMails.ReadMsg(files[1].Data))
                {
                    Assert.Equal("Inner note", inner.Subject);
                    Assert.Equal(TestMails.Csv, TestMails.Files(inner).Single(f => f.FileName == "data.csv").Data);
                }
            }
        }

        [Fact]
        public void GetProcessedMsgAttachment_KeepsAttachedMailsOfTheSameFileName()
        {
            // A second message/rfc822 part with the same file name, mail.eml, is spliced in before
            // the closing delimiter; naming each .msg after its subject keeps both.
            string second = "\r\n--out\r\nContent-Type: message/rfc822\r\nContent-Disposition: attachment; filename=\"mail.eml\"\r\n\r\n"
                + TestMails.Inner().Replace("Inner note", "Second note") + "\r\n--out--\r\n";
            byte[] msg = MsgAttachementProcessor.GetProcessedMsgAttachment(TestMails.Bytes(TestMails.Outer("Two", TestMails.Inner()).Replace("\r\n--out--\r\n", second)));
            using (MsgFile outer = TestMails.ReadMsg(msg))
            {
                Assert.Equal(new[] { "report.pdf", "Inner note.msg", "Second note.msg" }, TestMails.Files(outer).Select(f => f.FileName));
            }
        }

        [Fact]
        public void GetProcessedMsgAttachment_TurnsMailsNestedTwoDeepIntoMsgFiles()
        {
            // The middle mail uses its own boundaries so its delimiters cannot close the top
            // mail's parts.
            string middle = TestMails.Outer("Middle", TestMails.Inner(), "mid");
            byte[] msg = MsgAttachementProcessor.GetProcessedMsgAttachment(TestMails.Bytes(TestMails.Outer("Top", middle)));
            using (MsgFile top = TestMails.ReadMsg(msg))
            using (MsgFile mid = TestMails.ReadMsg(TestMails.Files(top).Single(f => f.FileName == "Middle.msg").Data))
            using (MsgFile inner = TestMails.ReadMsg(TestMails.Files(mid).Single(f => f.FileName == "Inner note.msg").Data))
            {
                // Only the top level's direct files are listed; the innermost mail sits inside
                // Middle.msg, not beside it.
                Assert.Equal(new[] { "report.pdf", "Middle.msg" }, TestMails.Files(top).Select(f => f.FileName));
                Assert.Equal("Inner note", inner.Subject);
                Assert.Equal(TestMails.Csv, TestMails.Files(inner).Single().Data);
            }
        }

        [Theory]
        [MemberData(nameof(Kinds))]
        public void GetAttachmentsFromMessage_MsgMode_GivesTheFileAndTheAttachedMailAsMsg(string kind)
        {
            List<IAttachment> attachments = Expand(kind, true);
            Assert.Equal(new[] { "report.pdf", "Inner note.msg" }, attachments.Select(a => a.Name));
            Assert.Equal("application/pdf", attachments[0].MimeType);
            // The content ID comes back without the angle brackets of the Content-ID header.
            Assert.Equal("report@example.com", attachments[0].CID);
            Assert.Equal(TestMails.Report, TestMails.Download(attachments[0]));
            using (MsgFile inner = TestMails.ReadMsg(TestMails.Download(attachments[1])))
            {
                Assert.Equal("Inner note", inner.Subject);
                Assert.Equal(new[] { "data.csv" }, TestMails.Files(inner).Select(f => f.FileName));
            }
        }

        /// <summary>
        /// The attached mail's files come first, then its summary once, in its place.
        /// </summary>
        [Theory]
        [MemberData(nameof(Kinds))]
        public void GetAttachmentsFromMessage_HtmlMode_GivesTheAttachedMailAsSummaryAndItsFiles(string kind)
        {
            List<IAttachment> attachments = Expand(kind, false);
            // The attached mail's plain-text body does not appear as a file; its CSV comes first
            // and its summary follows once.
            Assert.Equal(new[] { "report.pdf", "data.csv", "Inner note.html" }, attachments.Select(a => a.Name));
            Assert.Equal(TestMails.Csv, TestMails.Download(attachments[1]));
            Assert.Equal("text/csv", attachments[1].MimeType);
            string summary = Encoding.UTF8.GetString(TestMails.Download(attachments[2]));
            Assert.Contains("Inner note", summary);
            Assert.Contains("Inner body", summary);
        }

        [Theory]
        [MemberData(nameof(Kinds))]
        public void Download_OfHandedOutAttachment_ReplacesTheFileWithTheHeldContent(string kind)
        {
            IAttachment report = Expand(kind, true)[0];
            string path = Path.GetTempFileName();
            try
            {
                // Filling the file with 100 zero bytes first shows that Download replaces the
                // whole content instead of appending or overwriting only its start.
                File.WriteAllBytes(path, new byte[100]);
                Assert.False(report.Download(path));
                Assert.Equal(TestMails.Report, File.ReadAllBytes(path));
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void GetAttachmentsFromMessage_OfRawMail_StartsWithASummaryThatPrefersTheHtmlBody()
        {
            // This overload takes raw MIME bytes and puts a summary of the outer mail itself
            // first.
            IList<IAttachment> attachments = MsgAttachementProcessor.GetAttachmentsFromMessage(
                TestMails.Bytes(TestMails.Outer("Quarterly report", TestMails.Inner())), new ExchangeService());
            Assert.Equal(new[] { "Quarterly report.html", "report.pdf", "data.csv", "Inner note.html" }, attachments.Select(a => a.Name));
            // The summary carries no MIME type.
            Assert.Null(attachments[0].MimeType);

            string outer = Encoding.UTF8.GetString(TestMails.Download(attachments[0]));
            Assert.StartsWith("<html>", outer);
            foreach (string part in new[] { "Subject:", "Quarterly report", "From:", "ann@example.com", "To:", "bob@example.com", "Cc:", "dora@example.com", "Date:", "<p>Outer html</p>" })
            {
                Assert.Contains(part, outer);
            }
            // With an HTML body present, the plain-text body is left out of the summary.
            Assert.DoesNotContain("Outer text", outer);

            string inner = Encoding.UTF8.GetString(TestMails.Download(attachments[3]));
            Assert.Contains("Inner body", inner);
            // The inner mail has no Cc header, so its summary leaves the Cc line out.
            Assert.DoesNotContain("Cc:", inner);
        }
    }
}
