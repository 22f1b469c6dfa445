using System;
using System.IO;

namespace talnerex.SPS.MailServers.EWS
{
    /// <summary>
    /// Exchange 2007 counterpart of EWS2010.Attachment for attachments whose content is already
    /// read; EwsAttachment stays null, so Download never calls the server.
    /// </summary>
    public class Attachment : IAttachment
    {
        private readonly byte[] _content;

        public Attachment(string name, byte[] content, string contentType, string contentId, string contentLocation, Exchange2007ServiceBinding service)
            : this(name, content, contentId, contentLocation, service)
        {
            MimeType = contentType;
        }

        /// <summary>
        /// Leaves the MIME type null. The service is not kept: the content is already held.
        /// </summary>
        public Attachment(string name, byte[] content, string contentId, string contentLocation, Exchange2007ServiceBinding service)
        {
            Name = name;
            _content = content;
            CID = contentId;
            ContentLocation = contentLocation;
        }

        public String Name { get; }

        public String MimeType { get; }

        public string CID { get; }

        public string ContentLocation { get; }

        /// <summary>
        /// The server-held attachment this refers to; null for held content.
        /// </summary>
        public AttachmentType EwsAttachment { get; }

        /// <summary>
        /// Writes the held content (nothing when there is none); never an attached mail stored as
        /// a message file, so always false.
        /// </summary>
        public bool Download(string downloadLocation)
        {
            if (_content != null)
            {
                // Overwrites an existing file at the target path.
                File.WriteAllBytes(downloadLocation, _content);
            }
            return false;
        }
    }
}
