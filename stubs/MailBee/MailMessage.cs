// Stand-in replacing MailBee.NET's MailBee.Mime.MailMessage, written from its callers in src; parsing is MimeKit's.
using System;
using System.IO;
using System.Linq;
using MimeKit;

namespace MailBee.Mime
{
    /// <summary>
    /// A parsed mail: headers, the text and HTML bodies, and every other part as an attachment.
    /// </summary>
    public class MailMessage
    {
        private TextPart _textBody;
        private TextPart _htmlBody;

        public MailMessage()
            : this(new MimeMessage())
        {
        }

        internal MailMessage(MimeMessage mime)
        {
            Load(mime);
        }

        internal MimeMessage Mime { get; private set; }

        public AttachmentCollection Attachments { get; private set; }

        public string Subject => Mime.Subject ?? "";

        public EmailAddress From => new EmailAddress(Mime.From.Mailboxes.FirstOrDefault());

        public EmailAddressCollection To => new EmailAddressCollection(Mime.To);

        public EmailAddressCollection Cc => new EmailAddressCollection(Mime.Cc);

        /// <summary>
        /// The Date header in local time; DateTime.MinValue when the mail has none.
        /// </summary>
        public DateTime Date => Mime.Date == DateTimeOffset.MinValue ? DateTime.MinValue : Mime.Date.LocalDateTime;

        public string BodyPlainText => _textBody?.Text ?? "";

        public string BodyHtmlText => _htmlBody?.Text ?? "";

        /// <summary>
        /// Parses the raw MIME bytes; returns false (and keeps the previous content) when they do
        /// not parse as a mail.
        /// </summary>
        public bool LoadMessage(byte[] data)
        {
            MimeMessage mime;
            try
            {
                mime = MimeMessage.Load(new MemoryStream(data));
            }
            catch (FormatException)
            {
                return false;
            }
            Load(mime);
            return true;
        }

        /// <summary>
        /// The first inline plain and HTML text parts are the bodies; every other leaf part, attached
        /// mails and TNEF parts included, is an attachment.
        /// </summary>
        private void Load(MimeMessage mime)
        {
            Mime = mime;
            var parts = mime.BodyParts.ToList();
            _textBody = parts.OfType<TextPart>().FirstOrDefault(p => !p.IsAttachment && p.IsPlain);
            _htmlBody = parts.OfType<TextPart>().FirstOrDefault(p => !p.IsAttachment && p.IsHtml);
            Attachments = new AttachmentCollection(parts.Where(p => p != _textBody && p != _htmlBody).Select(p => new Attachment(p)));
        }
    }
}
