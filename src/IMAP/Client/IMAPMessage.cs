using System.Collections.Generic;

namespace talnerex.SPS.MailServers.IMAP.Client
{
    /// <summary>
    /// A mail parsed by MessageRFC822: its sections, and as Attachments those that carry bytes.
    /// </summary>
    public class IMAPMessage : Message
    {
        internal readonly List<IMAPMessageContent> _bodyParts = new List<IMAPMessageContent>();

        public string ContentType { get; set; }

        public string ContentTransferEncoding { get; set; }

        public string Subject { get; set; }

        /// <summary>
        /// True when the lines hold only the body, the headers having come with the envelope.
        /// </summary>
        public bool EnvelopAction { get; set; }

        public long Uid { get; set; }

        /// <summary>
        /// The whole mail as MailBee parsed it, kept once a nested mail or TNEF part needed it.
        /// </summary>
        public MailBee.Mime.MailMessage Message { get; set; }

        public bool MsgProcessed { get; set; }

        /// <summary>
        /// The parsed sections, text and binary, in mail order.
        /// </summary>
        public IList<IMAPMessageContent> BodyParts
        {
            get { return _bodyParts; }
        }
    }
}
