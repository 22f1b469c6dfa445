// Stand-in replacing the EWS Managed API (Microsoft.Exchange.WebServices.Data), written from its callers in src: objects hold their own data.
namespace Microsoft.Exchange.WebServices.Data
{
    /// <summary>
    /// The connection to an Exchange server; the objects below already hold their data, so it has no members.
    /// </summary>
    public class ExchangeService
    {
    }

    /// <summary>
    /// An attachment of an item, with its content held in memory.
    /// </summary>
    public abstract class Attachment
    {
        protected Attachment(string name, string contentType, string contentId, string contentLocation)
        {
            Name = name;
            ContentType = contentType;
            ContentId = contentId;
            ContentLocation = contentLocation;
        }

        public string Name { get; }

        public string ContentType { get; }

        public string ContentId { get; }

        public string ContentLocation { get; }

        /// <summary>
        /// Loads the attachment's content; here the content is already held, so there is nothing to fetch.
        /// </summary>
        public void Load()
        {
        }
    }

    public class FileAttachment : Attachment
    {
        public FileAttachment(string name, string contentType, string contentId, string contentLocation, byte[] content)
            : base(name, contentType, contentId, contentLocation)
        {
            Content = content;
        }

        public byte[] Content { get; }
    }

    public class ItemAttachment : Attachment
    {
        public ItemAttachment(string name, string contentType, string contentId, string contentLocation, Item item)
            : base(name, contentType, contentId, contentLocation)
        {
            Item = item;
        }

        public Item Item { get; }
    }

    /// <summary>
    /// An item of a mailbox, with its MIME content.
    /// </summary>
    public class Item
    {
        public Item(MimeContent mimeContent)
        {
            MimeContent = mimeContent;
        }

        public MimeContent MimeContent { get; }
    }

    public class EmailMessage : Item
    {
        public EmailMessage(MimeContent mimeContent)
            : base(mimeContent)
        {
        }
    }

    /// <summary>
    /// The raw MIME text of an item.
    /// </summary>
    public class MimeContent
    {
        public MimeContent(byte[] content)
        {
            Content = content;
        }

        public byte[] Content { get; }
    }
}
