/*
 * Wraps an Exchange Web Services attachment and writes its bytes to a file. The bytes come from
 * one of two places. The first constructor copies only metadata from an AttachmentType and keeps
 * the service binding, so the bytes are fetched later. The other constructors take the bytes in
 * memory. Download sends a GetAttachment request only when no bytes were supplied. It uses file
 * attachment bytes directly and runs attached mails through MsgAttachementProcessor. It reports
 * whether the written file came from that conversion.
 */
using System;
using System.IO;
using talnerex.SPS.Utility.GlobalConfiguration;

namespace talnerex.SPS.MailServers.EWS2010
{
    /// <summary>
    /// An attachment of an Exchange mail that contains basic
    /// details about the attachment
    /// </summary>
    public class Attachment : IAttachment
    {
        private string _name;
        private string _contentId;
        private string _contentLocation;
        /// <summary>
        /// Set only by the first constructor; the in-memory constructors leave it null, and
        /// Download then uses _loadedContent instead of the attachment id.
        /// </summary>
        private AttachmentType _ewsAttachment;
        /// <summary>
        /// Bytes supplied at construction; when present, Download writes them without contacting
        /// the server.
        /// </summary>
        private byte[] _loadedContent;
        private Exchange2010ServiceBinding _service;
        private string _contentType;

        // <summary>
        // Initializes a new instance of the <see cref="Attachment"/> class.
        // </summary>
        // <param name="ewsAttachment"></param>
        // <param name="service"></param>
        public Attachment(AttachmentType ewsAttachment, Exchange2010ServiceBinding service)
        {
            // Only metadata is copied here; the attachment bytes are not requested until Download
            // is called.
            _ewsAttachment = ewsAttachment;
            _name = ewsAttachment.Name;
            _contentId = ewsAttachment.ContentId;
            _contentLocation = ewsAttachment.ContentLocation;
            _service = service;
            _contentType = ewsAttachment.ContentType;

        }

        /// <summary>
        /// Delegates to the five-argument constructor and then adds the MIME type, which that
        /// constructor does not set.
        /// </summary>
        public Attachment(string name, byte[] content, string contentType, string contentId, string contentLocation, Exchange2010ServiceBinding service)
            :this(name, content, contentId, contentLocation, service)
        {
            _contentType = contentType;
        }

        /// <summary>
        /// Without a content type argument, MimeType returns null for attachments built through
        /// this overload.
        /// </summary>
        public Attachment(string name, byte[] content, string contentId, string contentLocation, Exchange2010ServiceBinding service)
        {
            _name = name;
            _contentId = contentId;
            _loadedContent = content;
            _contentLocation = contentLocation;
            _service = service;
        }

        /// <summary>
        /// Gets the name of the file that this attachment refers to.
        /// </summary>
        public String Name
        {
            get { return _name; }
        }

        public String MimeType
        {
            get { return _contentType;}
        }

        /// <summary>
        /// Gets the atual ews xml attachment.
        /// </summary>
        public AttachmentType EwsAttachment
        {
            get { return _ewsAttachment; }
        }

        public string CID
        {
            get { return _contentId; }
        }

        /// <summary>
        /// Returns true only when the written bytes came from an attached mail converted by
        /// MsgAttachementProcessor; file attachments and preloaded content return false.
        /// </summary>
        public bool Download(string downloadLocation)
        {
            var isMsgFile = false;
            byte[] content = null;
            if (_loadedContent == null)
            {
                var shape = new AttachmentResponseShapeType();
                shape.IncludeMimeContent = true;
                // IncludeMimeContentSpecified must accompany IncludeMimeContent so the XML
                // serializer actually sends the flag.
                shape.IncludeMimeContentSpecified = true;
                var req = new GetAttachmentType();
                // Only one id is requested, so only the first response message is read below.
                req.AttachmentIds = new[] {_ewsAttachment.AttachmentId};
                req.AttachmentShape = shape;
                var response = _service.GetAttachment(req);
                if (response.ResponseMessages.Items != null && response.ResponseMessages.Items.Length > 0)
                {
                    var att = (AttachmentInfoResponseMessageType) response.ResponseMessages.Items[0];
                    // An error message holds no attachment; the server's reason is thrown instead.
                    if (att.ResponseClass == ResponseClassType.Error)
                        throw new Exception(att.MessageText);
                    // A FileAttachmentType carries raw bytes, while an ItemAttachmentType carries
                    // an item whose MIME content arrives base64-encoded.
                    if (att.Attachments[0] is FileAttachmentType)
                    {
                        content = ((FileAttachmentType) att.Attachments[0]).Content;
                    }
                    else if (att.Attachments[0] is ItemAttachmentType)
                    {
                        var item = ((ItemAttachmentType) att.Attachments[0]).Item;
                        // Decoded before the item type is checked; an item that is not a
                        // MessageType leaves content null, so no file is written.
                        var raw = Convert.FromBase64String(item.MimeContent.Value);
                        if (item is MessageType)
                        {
                            if (GlobalConfigurationProvider.Instance.EMailRobotConfiguration.StoreAttachedMailsAsMsg)
                            {
                                // With the configuration flag set, the decoded MIME is handed to
                                // MsgAttachementProcessor and the result is flagged as a msg file
                                // for the caller.
                                content = MsgAttachementProcessor.GetProcessedMsgAttachment(raw);
                                isMsgFile = true;
                            }
                            else
                            {
                                throw new Exception("Unhandled Bug");
                            }
                        }
                    }
                }
            }
            else
                content = _loadedContent;

            // Null content, for example from an empty response list, skips writing and the method
            // returns false.
            if (content != null)
            {
                // FileMode.Create overwrites any existing file at downloadLocation.
                using (Stream theStream = new FileStream(downloadLocation, FileMode.Create))
                {
                    theStream.Write(content, 0, content.Length);
                    theStream.Flush();
                    theStream.Close();
                }
            }
            return isMsgFile;
        }

        public string ContentLocation
        {
            get { return _contentLocation; }
        }
    }
}
