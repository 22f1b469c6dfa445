// Stand-in replacing MailBee.NET's MailBee.Mime.Attachment and its collection, written from their callers in src; parts are MimeKit's.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MimeKit;
using MimeKit.Tnef;

namespace MailBee.Mime
{
    /// <summary>
    /// One non-body part of a mail: a file, an attached mail (message/rfc822) or a TNEF part.
    /// </summary>
    public class Attachment
    {
        private readonly MimeEntity _part;

        internal Attachment(MimeEntity part)
        {
            _part = part;
        }

        /// <summary>
        /// The file name from Content-Disposition, else the Content-Type name; empty when neither is there.
        /// </summary>
        public string Filename => _part.ContentDisposition?.FileName ?? _part.ContentType.Name ?? "";

        /// <summary>
        /// The file name exactly as Content-Disposition gives it; empty when it gives none.
        /// </summary>
        public string FilenameOriginal => _part.ContentDisposition?.FileName ?? "";

        /// <summary>
        /// The name parameter of Content-Type; empty when there is none.
        /// </summary>
        public string Name => _part.ContentType.Name ?? "";

        /// <summary>
        /// The media type, e.g. "application/pdf".
        /// </summary>
        public string ContentType => _part.ContentType.MimeType;

        public string ContentID => _part.ContentId ?? "";

        public string ContentLocation => _part.ContentLocation?.ToString() ?? "";

        public bool IsMessageInside => _part is MessagePart;

        public bool IsTnef => _part is TnefPart;

        /// <summary>
        /// The decoded content; for an attached mail its whole MIME text.
        /// </summary>
        public byte[] GetData()
        {
            using (var stream = new MemoryStream())
            {
                if (_part is MessagePart message)
                {
                    message.Message?.WriteTo(stream);
                }
                else
                {
                    ((MimePart)_part).Content?.DecodeTo(stream);
                }
                return stream.ToArray();
            }
        }

        /// <summary>
        /// The attached mail; null when the part is not one.
        /// </summary>
        public MailMessage GetEncapsulatedMessage()
        {
            var message = (_part as MessagePart)?.Message;
            return message == null ? null : new MailMessage(message);
        }

        /// <summary>
        /// The files packed in a TNEF part (winmail.dat); empty for any other part.
        /// </summary>
        public AttachmentCollection GetAttachmentsFromTnef()
        {
            var tnef = _part as TnefPart;
            var files = tnef == null ? Enumerable.Empty<MimeEntity>() : tnef.ExtractAttachments();
            return new AttachmentCollection(files.Select(p => new Attachment(p)));
        }
    }

    /// <summary>
    /// The attachments of a mail, in the order of its parts.
    /// </summary>
    public class AttachmentCollection : IEnumerable<Attachment>
    {
        private readonly List<Attachment> _items;

        internal AttachmentCollection(IEnumerable<Attachment> items)
        {
            _items = items.ToList();
        }

        /// <summary>
        /// Removes the first attachment with this file name, if any.
        /// </summary>
        public void Remove(string filename)
        {
            var found = _items.FirstOrDefault(a => a.Filename == filename);
            if (found != null)
            {
                _items.Remove(found);
            }
        }

        /// <summary>
        /// Adds the file's bytes as an attachment named targetFilename, its type taken from that name.
        /// </summary>
        public void Add(string filename, string targetFilename)
        {
            var part = new MimePart(MimeTypes.GetMimeType(targetFilename))
            {
                Content = new MimeContent(new MemoryStream(File.ReadAllBytes(filename))),
                ContentDisposition = new ContentDisposition(ContentDisposition.Attachment),
                FileName = targetFilename
            };
            _items.Add(new Attachment(part));
        }

        public IEnumerator<Attachment> GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
