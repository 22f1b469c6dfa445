/*
 * Feeds raw mail lines to MessageRFC822 and checks the IMAPMessage it builds: decoded subject,
 * body parts and attachments. Most tests build a multipart/mixed mail with Mixed, parse it as a
 * stand-alone mail through Parse, and read each attachment back by downloading it into a temp
 * file. The tests cover transfer encodings, encoded words, nested mails stored according to the
 * robot setting, TNEF streams replaced by their files, and IMAP FETCH replies parsed into an
 * existing message. The nested-mail test swaps the static configuration provider and puts it back
 * in finally.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Text;
using talnerex.SPS.MailServers;
using talnerex.SPS.MailServers.IMAP.Client;
using Xunit;

namespace MailServers.Tests
{
    public class MessageRFC822Tests
    {
        /// <summary>
        /// Text parts are written back line by line with the platform newline, so expected text
        /// ends in NL rather than a fixed CRLF.
        /// </summary>
        private static readonly string NL = Environment.NewLine;

        /// <summary>
        /// A fixed-value provider that lets a test choose whether attached mails become .msg files
        /// without touching the global configuration.
        /// </summary>
        private class RobotSetting : EmailRobotConfigurationProvider
        {
            public bool Value;

            public override bool StoreAttachedMailsAsMsg
            {
                get { return Value; }
            }
        }

        private static IMAPMessage Parse(params string[] lines)
        {
            // The line-list constructor treats the lines as one complete mail; no IMAP connection
            // is involved.
            return new MessageRFC822(new ArrayList(lines)).Process();
        }

        /// <summary>
        /// Lines carry no terminators: each part string is split on '\n', so "A\nB" becomes two
        /// lines. Every part is preceded by the --XYZ delimiter, the list ends with --XYZ--, and
        /// the header block ends with an empty line.
        /// </summary>
        private static string[] Mixed(string subject, params string[] parts)
        {
            var lines = new[] { "From: Ann <ann@corp.com>", "Subject: " + subject, "MIME-Version: 1.0",
                "Content-Type: multipart/mixed; boundary=\"XYZ\"", "" };
            foreach (string part in parts)
            {
                lines = lines.Concat(new[] { "--XYZ" }).Concat(part.Split('\n')).ToArray();
            }
            return lines.Concat(new[] { "--XYZ--" }).ToArray();
        }

        /// <summary>
        /// Single throws unless exactly one attachment has the name, so every lookup also rules out
        /// duplicates.
        /// </summary>
        private static IAttachment Single(IMAPMessage message, string name)
        {
            return message.Attachments.Single(a => a.Name == name);
        }

        private static byte[] Bytes(IAttachment attachment)
        {
            string path = Path.GetTempFileName();
            try
            {
                attachment.Download(path);
                return File.ReadAllBytes(path);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void Process_DecodesQuotedPrintableTextAndBase64Attachment()
        {
            IMAPMessage message = Parse(Mixed("Report",
                "Content-Type: text/plain; charset=utf-8\nContent-Transfer-Encoding: quoted-printable\n\nGr=C3=BC=C3=9Fe, a long=\n line",
                "Content-Type: application/pdf; name=\"a.pdf\"\nContent-Transfer-Encoding: base64\nContent-Disposition: attachment; filename=\"a.pdf\"\n\nJVBERi0x"));

            Assert.Equal("Report", message.Subject);
            // Inside a stand-alone (attached) mail every part is a file; the text one is named after the subject.
            IAttachment text = Single(message, "Report.txt");
            Assert.Equal("text/plain", text.MimeType);
            // The trailing = on the first body line is a soft break, so the two lines join into "a
            // long line", followed by just one NL.
            Assert.Equal("Gr\u00fc\u00dfe, a long line" + NL, Encoding.UTF8.GetString(Bytes(text)));
            IAttachment pdf = Single(message, "a.pdf");
            Assert.Equal("application/pdf", pdf.MimeType);
            Assert.Equal(Encoding.ASCII.GetBytes("%PDF-1"), Bytes(pdf));
        }

        [Fact]
        public void Process_DecodesEncodedWordsInSubjectAndFileName()
        {
            // The subject mixes a Q-encoded word, plain text and two B-encoded words split over a
            // folded line; the expected result shows no space inserted between the two folded
            // words. The file name is a Q-encoded word in ISO-8859-1.
            IMAPMessage message = Parse(Mixed("=?utf-8?Q?Gr=C3=BC=C3=9Fe?= aus =?utf-8?B?S8O2?=\n =?utf-8?B?bG4=?=",
                "Content-Type: application/octet-stream\nContent-Transfer-Encoding: base64\n" +
                "Content-Disposition: attachment; filename=\"=?iso-8859-1?Q?d=E4ta.bin?=\"\n\nAAEC"));

            Assert.Equal("Gr\u00fc\u00dfe aus K\u00f6ln", message.Subject);
            Assert.Equal(new byte[] { 0, 1, 2 }, Bytes(Single(message, "d\u00e4ta.bin")));
        }

        [Theory]
        [InlineData("7bit")]
        [InlineData("binary")]
        public void Process_KeepsSevenBitAndBinaryPartsAsTheyAre(string encoding)
        {
            IMAPMessage message = Parse(Mixed("Raw",
                "Content-Type: application/octet-stream\nContent-Transfer-Encoding: " + encoding +
                "\nContent-Disposition: attachment; filename=\"raw.dat\"\n\nline one\nline two"));

            // Both encodings leave each line as it is, each followed by NL.
            Assert.Equal("line one" + NL + "line two" + NL, Encoding.ASCII.GetString(Bytes(Single(message, "raw.dat"))));
        }

        [Theory]
        [InlineData(false, "noname.eml")]
        [InlineData(true, "Inner.msg")]
        public void Process_StoresNestedMailPerRobotSetting(bool asMsg, string name)
        {
            // The provider is static and shared by every parser, so it is restored in finally for
            // the tests that follow.
            EmailRobotConfigurationProvider before = MessageRFC822.EmailRobotConfigurationProvider;
            MessageRFC822.EmailRobotConfigurationProvider = new RobotSetting { Value = asMsg };
            try
            {
                IMAPMessage message = Parse(Mixed("Outer",
                    "Content-Type: message/rfc822\nContent-Transfer-Encoding: 7bit\nContent-Disposition: attachment\n\n" +
                    "From: Bob <bob@corp.com>\nSubject: Inner\nContent-Type: text/plain\n\ninner text"));

                // In .msg mode the file is named after the inner mail's subject; otherwise the
                // part, which has no file name, gets noname.eml.
                byte[] bytes = Bytes(Single(message, name));
                if (asMsg)
                {
                    // An Outlook .msg is an OLE compound file.
                    Assert.Equal(new byte[] { 0xD0, 0xCF, 0x11, 0xE0 }, bytes.Take(4));
                }
                else
                {
                    // The .eml keeps the nested mail's lines joined by CRLF, with no line ending
                    // after the last one.
                    Assert.Equal("From: Bob <bob@corp.com>\r\nSubject: Inner\r\nContent-Type: text/plain\r\n\r\ninner text",
                        Encoding.UTF8.GetString(bytes));
                }
            }
            finally
            {
                MessageRFC822.EmailRobotConfigurationProvider = before;
            }
        }

        [Fact]
        public void Process_TakesAnAttachedMailSectionWithoutLinesAsAnOrdinaryPart()
        {
            // The first part has headers but no body lines; it must still yield an empty file and
            // not swallow the text part after it.
            IMAPMessage message = Parse(Mixed("Outer",
                "Content-Type: message/rfc822\nContent-Disposition: attachment; filename=\"empty.eml\"\n",
                "Content-Type: text/plain\n\nouter text"));

            Assert.Empty(Bytes(Single(message, "empty.eml")));
            Assert.Equal("outer text" + NL, Encoding.UTF8.GetString(Bytes(Single(message, "Outer.txt"))));
        }

        /// <summary>
        /// Writes one TNEF attribute: a level byte, the tag, the value length, the value, then a
        /// checksum. The checksum is the byte sum cut to 16 bits by the cast; for a value {1, 2} it
        /// is 3. BinaryWriter writes the numbers little-endian.
        /// </summary>
        private static void Attribute(BinaryWriter writer, byte level, int tag, byte[] value)
        {
            writer.Write(level);
            writer.Write(tag);
            writer.Write(value.Length);
            writer.Write(value);
            writer.Write((ushort)value.Sum(b => b));
        }

        [Fact]
        public void Process_ReplacesWinmailDatByTheFilesInside()
        {
            // A TNEF stream: signature, key, version, then one attached file (render data, title, data).
            var tnef = new MemoryStream();
            var writer = new BinaryWriter(tnef);
            writer.Write(0x223E9F78);
            writer.Write((ushort)1);
            Attribute(writer, 1, 0x00089006, BitConverter.GetBytes(0x00010000));
            Attribute(writer, 2, 0x00069002, new byte[14]);
            Attribute(writer, 2, 0x00018010, Encoding.ASCII.GetBytes("inner.txt\0"));
            Attribute(writer, 2, 0x0006800F, Encoding.ASCII.GetBytes("inside tnef"));

            // The TNEF bytes go in as base64 in an ordinary application/ms-tnef attachment named
            // winmail.dat.
            IMAPMessage message = Parse(Mixed("Tnef",
                "Content-Type: application/ms-tnef; name=\"winmail.dat\"\nContent-Transfer-Encoding: base64\n" +
                "Content-Disposition: attachment; filename=\"winmail.dat\"\n\n" + Convert.ToBase64String(tnef.ToArray())));

            Assert.DoesNotContain(message.Attachments, a => a.Name == "winmail.dat");
            Assert.Equal("inside tnef", Encoding.ASCII.GetString(Bytes(Single(message, "inner.txt"))));
        }

        [Fact]
        public void Process_ReadsTheCharsetParameterInAnyCase()
        {
            // Unlike the tests above, the parser here fills an existing message from an IMAP reply
            // that starts with the FETCH line and ends with the closing parenthesis and the tagged
            // OK line.
            var fetched = new IMAPMessage { Uid = 8, ContentType = "multipart/mixed; boundary=\"=_NextPart_1\"" };
            // Charset is written with a capital C and no space after the semicolon; the base64
            // body must still be decoded as UTF-8.
            var reply = new ArrayList { "* 1 FETCH (UID 8 BODY[] {200}", "Subject: Hi", "Content-Type: multipart/mixed; boundary=\"=_NextPart_1\"", "",
                "--=_NextPart_1", "Content-Type: text/plain;Charset=utf-8", "Content-Transfer-Encoding: base64", "",
                Convert.ToBase64String(Encoding.UTF8.GetBytes("Gr\u00fc\u00dfe")), "--=_NextPart_1--", ")", "A1 OK FETCH completed" };

            IMAPMessage message = new MessageRFC822(new IMAP(), fetched, reply, false).Process();

            Assert.Equal("Gr\u00fc\u00dfe", message.BodyParts.Single().TextData);
        }

        [Fact]
        public void Process_ReadsImapFetchReply()
        {
            var fetched = new IMAPMessage { Uid = 7, ContentType = "multipart/mixed; boundary=\"XYZ\"" };
            var reply = new ArrayList { "* 1 FETCH (UID 7 BODY[] {300}" };
            reply.AddRange(Mixed("Fetched",
                "Content-Type: text/plain; charset=iso-8859-1\nContent-Transfer-Encoding: quoted-printable\n\nK=F6ln",
                "Content-Type: text/html; charset=\"utf-8\"\nContent-Transfer-Encoding: base64\n\nPGI+S8O2bG48L2I+",
                "Content-Type: image/png; name=\"p.png\"\nContent-Transfer-Encoding: base64\nContent-ID: <p1>\n" +
                "Content-Disposition: inline; filename=\"p.png\"\n\niVBORw=="));
            reply.Add(")");
            reply.Add("A1 OK FETCH completed");

            // Process returns the fetched message itself; ProcessBodyParts then runs on it as a
            // separate step.
            IMAPMessage message = new MessageRFC822(new IMAP(), fetched, reply, false).Process();
            IMAP.ProcessBodyParts(message);

            Assert.Same(fetched, message);
            // Plain text gets a trailing NL, the base64 HTML part does not, and the image part has
            // no text.
            Assert.Equal(new[] { "K\u00f6ln" + NL, "<b>K\u00f6ln</b>", null }, message.BodyParts.Select(p => p.TextData));
            IAttachment image = message.Attachments.Single();
            // Here the content ID keeps its angle brackets.
            Assert.Equal(new object[] { "p.png", "image/png", "<p1>" }, new object[] { image.Name, image.MimeType, image.CID });
            Assert.Equal(new byte[] { 0x89, 0x50, 0x4E, 0x47 }, Bytes(image));
        }
    }
}
