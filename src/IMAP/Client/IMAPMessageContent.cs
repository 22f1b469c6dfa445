using System.IO;

namespace talnerex.SPS.MailServers.IMAP.Client
{
    /// <summary>
    /// One parsed section of a mail: text parts keep TextData, the others BinaryData. MessageRFC822
    /// sets the public properties by header name, so any public property added here receives the
    /// value of a header or parameter of that name.
    /// </summary>
    public class IMAPMessageContent : IAttachment
    {
        public string ContentType { get; set; }

        public string ContentTransferEncoding { get; set; }

        /// <summary>
        /// Empty rather than null without a Content-Disposition header, since the parser lower-cases
        /// it unchecked.
        /// </summary>
        public string ContentDisposition { get; set; } = string.Empty;

        public string ContentDescription { get; set; }

        public string ContentId { get; set; }

        public string ContentFilename { get; set; }

        /// <summary>
        /// The raw filename= parameter, quotes included.
        /// </summary>
        public string FileName { get; set; }

        public string Charset { get; set; }

        public string TextData { get; set; }

        public byte[] BinaryData { get; set; }

        // The IAttachment members are explicit so that no header can hit them.
        string IAttachment.Name
        {
            get { return !string.IsNullOrEmpty(ContentFilename) ? ContentFilename : FileName; }
        }

        string IAttachment.CID
        {
            get { return ContentId; }
        }

        string IAttachment.MimeType
        {
            get { return ContentType; }
        }

        string IAttachment.ContentLocation
        {
            get { return null; }
        }

        /// <summary>
        /// Writes BinaryData; false, as for other attachments whose bytes are already loaded.
        /// </summary>
        bool IAttachment.Download(string downloadLocation)
        {
            File.WriteAllBytes(downloadLocation, BinaryData);
            return false;
        }
    }
}
