using System.Xml.Serialization;

namespace talnerex.SPS.MailServers.EWS2010
{
    // The EWS GetAttachment request and reply, as the XmlSerializer reads and writes them; only the
    // members this library uses.

    [XmlType(Namespace = EwsNamespaces.Messages)]
    public class GetAttachmentType
    {
        public AttachmentResponseShapeType AttachmentShape { get; set; }

        [XmlArrayItem("AttachmentId", Namespace = EwsNamespaces.Types)]
        public RequestAttachmentIdType[] AttachmentIds { get; set; }
    }

    [XmlType(Namespace = EwsNamespaces.Types)]
    public class AttachmentResponseShapeType
    {
        public bool IncludeMimeContent { get; set; }

        /// <summary>
        /// IncludeMimeContent is sent only when this is true.
        /// </summary>
        [XmlIgnore]
        public bool IncludeMimeContentSpecified { get; set; }
    }

    [XmlType(Namespace = EwsNamespaces.Types)]
    [XmlInclude(typeof(AttachmentIdType))]
    public class RequestAttachmentIdType
    {
        [XmlAttribute]
        public string Id { get; set; }
    }

    [XmlType(Namespace = EwsNamespaces.Types)]
    public class AttachmentIdType : RequestAttachmentIdType
    {
    }

    /// <summary>
    /// Only the type of Exchange2010ServiceBinding.MoveToFolderId.
    /// </summary>
    public class BaseFolderIdType
    {
    }

    [XmlType(Namespace = EwsNamespaces.Messages)]
    public class GetAttachmentResponseType
    {
        public ArrayOfResponseMessagesType ResponseMessages { get; set; }
    }

    [XmlType(Namespace = EwsNamespaces.Messages)]
    public class ArrayOfResponseMessagesType
    {
        [XmlElement("GetAttachmentResponseMessage")]
        public AttachmentInfoResponseMessageType[] Items { get; set; }
    }

    /// <summary>
    /// One response message per requested id; Attachments is null in an error message.
    /// </summary>
    [XmlType(Namespace = EwsNamespaces.Messages)]
    public class AttachmentInfoResponseMessageType
    {
        [XmlAttribute]
        public ResponseClassType ResponseClass { get; set; }

        public string MessageText { get; set; }

        [XmlArrayItem("FileAttachment", typeof(FileAttachmentType), Namespace = EwsNamespaces.Types)]
        [XmlArrayItem("ItemAttachment", typeof(ItemAttachmentType), Namespace = EwsNamespaces.Types)]
        public AttachmentType[] Attachments { get; set; }
    }

    [XmlType(Namespace = EwsNamespaces.Types)]
    public enum ResponseClassType
    {
        Success,
        Warning,
        Error
    }

    [XmlType(Namespace = EwsNamespaces.Types)]
    public class AttachmentType
    {
        public AttachmentIdType AttachmentId { get; set; }

        public string Name { get; set; }

        public string ContentType { get; set; }

        public string ContentId { get; set; }

        public string ContentLocation { get; set; }
    }

    [XmlType(Namespace = EwsNamespaces.Types)]
    public class FileAttachmentType : AttachmentType
    {
        public byte[] Content { get; set; }
    }

    [XmlType(Namespace = EwsNamespaces.Types)]
    public class ItemAttachmentType : AttachmentType
    {
        [XmlElement("Item", typeof(ItemType))]
        [XmlElement("Message", typeof(MessageType))]
        public ItemType Item { get; set; }
    }

    [XmlType(Namespace = EwsNamespaces.Types)]
    public class ItemType
    {
        public MimeContentType MimeContent { get; set; }
    }

    [XmlType(Namespace = EwsNamespaces.Types)]
    public class MessageType : ItemType
    {
    }

    [XmlType(Namespace = EwsNamespaces.Types)]
    public class MimeContentType
    {
        /// <summary>
        /// The item's MIME text, base64 encoded.
        /// </summary>
        [XmlText]
        public string Value { get; set; }
    }
}
