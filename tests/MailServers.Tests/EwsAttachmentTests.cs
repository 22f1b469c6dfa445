/*
 * Checks that an EWS 2010 attachment known only by its id gets its content from the local
 * ExchangeServer when downloaded. Each test registers an attachment on the server, builds an
 * attachment object aimed at the server's EWS URL, downloads it to a temporary file and compares
 * the bytes. For an attached mail, the process-wide robot setting decides between a .msg file and
 * an exception.
 */
using System;
using System.IO;
using ExchangeStandIn;
using talnerex.SPS.MailServers;
using talnerex.SPS.MailServers.EWS2010;
using Xunit;
using AttachmentType = talnerex.SPS.MailServers.EWS2010.AttachmentType;
using Ews2010Attachment = talnerex.SPS.MailServers.EWS2010.Attachment;
using MsgFile = MsgReader.Outlook.Storage.Message;

namespace MailServers.Tests
{
    public class EwsAttachmentTests : StandInTests
    {
        /// <summary>
        /// Holds nothing but the id and a binding aimed at the server, so any content must come
        /// back from the server during Download.
        /// </summary>
        private static Ews2010Attachment ServerHeld(ExchangeServer server, string id)
        {
            var held = new AttachmentType { AttachmentId = new AttachmentIdType { Id = id } };
            return new Ews2010Attachment(held, new Exchange2010ServiceBinding { Url = server.EwsUrl });
        }

        /// <summary>
        /// Downloads to a temp file; gives whether it was stored as a .msg, and the file's bytes.
        /// </summary>
        private static bool Download(IAttachment attachment, out byte[] content)
        {
            string path = Path.GetTempFileName();
            try
            {
                bool isMsg = attachment.Download(path);
                content = File.ReadAllBytes(path);
                return isMsg;
            }
            finally
            {
                // Runs in finally, so the temp file is removed even when Download throws.
                File.Delete(path);
            }
        }

        private static void AssertInnerNoteMsg(byte[] msg)
        {
            using (MsgFile inner = TestMails.ReadMsg(msg))
            {
                Assert.Equal("Inner note", inner.Subject);
                Assert.Equal(TestMails.Csv, Assert.Single(TestMails.Files(inner)).Data);
            }
        }

        /// <summary>
        /// Runs once without a raw name and once with the given one; either way a file attachment
        /// must be reported as not being a .msg.
        /// </summary>
        [Theory]
        [InlineData(null)]
        [InlineData("&#x1;")]
        public void Download_OfServerHeldFile_WritesItsBytes(string rawName)
        {
            Server.AddFileAttachment("f1", "report.pdf", "application/pdf", TestMails.Report);
            Server.NextEwsRawName = rawName;
            Assert.False(Download(ServerHeld(Server, "f1"), out byte[] content));
            Assert.Equal(TestMails.Report, content);
        }

        [Fact]
        public void Download_OfServerHeldMail_GivesMsgWhenSettingIsOnAndThrowsWhenOff()
        {
            Server.AddItemAttachment("m1", "Inner note", TestMails.Bytes(TestMails.Inner()));
            byte[] msg = null;
            Assert.True(WithRobotSetting(true, () => Download(ServerHeld(Server, "m1"), out msg)));
            AssertInnerNoteMsg(msg);

            // With the setting off, the same attachment fails with this exception message instead
            // of producing a file.
            var error = Assert.Throws<Exception>(() => WithRobotSetting(false,
                () => ServerHeld(Server, "m1").Download(Path.Combine(Path.GetTempPath(), "never-written.msg"))));
            Assert.Equal("Unhandled Bug", error.Message);
        }
    }
}
