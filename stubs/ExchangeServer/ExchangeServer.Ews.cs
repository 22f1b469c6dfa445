// Stand-in: the EWS endpoint of the stand-in Exchange server; replaces Exchange's /EWS/Exchange.asmx GetAttachment.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;

namespace ExchangeStandIn
{
    public partial class ExchangeServer
    {
        private const string SoapNs = "http://schemas.xmlsoap.org/soap/envelope/";
        private const string MessagesNs = "http://schemas.microsoft.com/exchange/services/2006/messages";
        private const string TypesNs = "http://schemas.microsoft.com/exchange/services/2006/types";

        private readonly Dictionary<string, EwsAttachment> _ewsAttachments = new Dictionary<string, EwsAttachment>();

        /// <summary>
        /// The EWS endpoint's address, as a binding's Url.
        /// </summary>
        public string EwsUrl
        {
            get { return "http://" + Server + "/EWS/Exchange.asmx"; }
        }

        /// <summary>
        /// XML text written unescaped at the end of every attachment name in the next GetAttachment
        /// reply, such as "&amp;#x1;"; cleared by that reply.
        /// </summary>
        public string NextEwsRawName { get; set; }

        /// <summary>
        /// Holds a file attachment that GetAttachment returns for id.
        /// </summary>
        public void AddFileAttachment(string id, string name, string contentType, byte[] content, string contentId = null)
        {
            lock (_ewsAttachments)
            {
                _ewsAttachments[id] = new EwsAttachment { Name = name, ContentType = contentType, ContentId = contentId, Content = content };
            }
        }

        /// <summary>
        /// Holds an attached mail (its MIME text) that GetAttachment returns for id as an item
        /// attachment.
        /// </summary>
        public void AddItemAttachment(string id, string name, byte[] mimeContent)
        {
            lock (_ewsAttachments)
            {
                _ewsAttachments[id] = new EwsAttachment { Name = name, Content = mimeContent, IsItem = true };
            }
        }

        // EWS endpoint (/EWS/Exchange.asmx): answers GetAttachment only.
        private void HandleEws(HttpListenerContext context)
        {
            if (!context.Request.Url.AbsolutePath.Equals("/EWS/Exchange.asmx", StringComparison.OrdinalIgnoreCase))
            {
                context.Response.StatusCode = 404;
                return;
            }
            var request = new XmlDocument();
            request.Load(context.Request.InputStream);
            if (request.GetElementsByTagName("GetAttachment", MessagesNs).Count == 0)
            {
                context.Response.StatusCode = 400;
                return;
            }
            XmlNodeList ids = request.GetElementsByTagName("AttachmentId", TypesNs);
            string rawName;
            lock (_ewsAttachments)
            {
                rawName = NextEwsRawName;
                NextEwsRawName = null;
            }

            var body = new MemoryStream();
            using (XmlWriter w = XmlWriter.Create(body, new XmlWriterSettings { Encoding = new UTF8Encoding(false) }))
            {
                w.WriteStartElement("s", "Envelope", SoapNs);
                w.WriteStartElement("s", "Body", SoapNs);
                w.WriteStartElement("m", "GetAttachmentResponse", MessagesNs);
                w.WriteAttributeString("xmlns", "t", null, TypesNs);
                w.WriteStartElement("m", "ResponseMessages", MessagesNs);
                foreach (XmlElement idElement in ids)
                {
                    string id = idElement.GetAttribute("Id");
                    EwsAttachment attachment;
                    lock (_ewsAttachments)
                    {
                        _ewsAttachments.TryGetValue(id, out attachment);
                    }
                    w.WriteStartElement("m", "GetAttachmentResponseMessage", MessagesNs);
                    if (attachment == null)
                    {
                        w.WriteAttributeString("ResponseClass", "Error");
                        w.WriteElementString("m", "MessageText", MessagesNs, "The specified object was not found in the store.");
                        w.WriteElementString("m", "ResponseCode", MessagesNs, "ErrorItemNotFound");
                        w.WriteElementString("m", "DescriptiveLinkKey", MessagesNs, "0");
                    }
                    else
                    {
                        w.WriteAttributeString("ResponseClass", "Success");
                        w.WriteElementString("m", "ResponseCode", MessagesNs, "NoError");
                        w.WriteStartElement("m", "Attachments", MessagesNs);
                        WriteAttachment(w, id, attachment, rawName);
                        w.WriteEndElement();
                    }
                    w.WriteEndElement();
                }
                w.WriteEndDocument();
            }

            context.Response.ContentType = "text/xml; charset=utf-8";
            context.Response.ContentLength64 = body.Length;
            body.WriteTo(context.Response.OutputStream);
        }

        private static void WriteAttachment(XmlWriter w, string id, EwsAttachment attachment, string rawName)
        {
            w.WriteStartElement("t", attachment.IsItem ? "ItemAttachment" : "FileAttachment", TypesNs);
            w.WriteStartElement("t", "AttachmentId", TypesNs);
            w.WriteAttributeString("Id", id);
            w.WriteEndElement();
            w.WriteStartElement("t", "Name", TypesNs);
            w.WriteString(attachment.Name);
            if (rawName != null)
            {
                w.WriteRaw(rawName);
            }
            w.WriteEndElement();
            if (attachment.IsItem)
            {
                w.WriteStartElement("t", "Message", TypesNs);
                w.WriteStartElement("t", "MimeContent", TypesNs);
                w.WriteAttributeString("CharacterSet", "UTF-8");
                w.WriteBase64(attachment.Content, 0, attachment.Content.Length);
                w.WriteEndElement();
                w.WriteEndElement();
            }
            else
            {
                w.WriteElementString("t", "ContentType", TypesNs, attachment.ContentType);
                if (attachment.ContentId != null)
                {
                    w.WriteElementString("t", "ContentId", TypesNs, attachment.ContentId);
                }
                w.WriteStartElement("t", "Content", TypesNs);
                w.WriteBase64(attachment.Content, 0, attachment.Content.Length);
                w.WriteEndElement();
            }
            w.WriteEndElement();
        }

        private class EwsAttachment
        {
            public string Name;
            public string ContentType;
            public string ContentId;
            public byte[] Content;
            public bool IsItem;
        }
    }
}
