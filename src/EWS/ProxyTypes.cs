using System.Xml.Serialization;

namespace talnerex.SPS.MailServers.EWS
{
    // Exchange 2007 copies of the EWS2010 proxy types (the code names both namespaces): the EWS
    // GetAttachment request and reply, only the members this library uses.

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
        [XmlArrayItem("FileAttachment", typeof(FileAttachmentType), Namespace = EwsNamespaces.Types)]
        [XmlArrayItem("ItemAttachment", typeof(ItemAttachmentType), Namespace = EwsNamespaces.Types)]
        public AttachmentType[] Attachments { get; set; }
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
