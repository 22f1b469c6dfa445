/*
 * Turns attached emails either into Outlook MSG bytes or into flat lists of an HTML rendering plus
 * the inner attachments, for the 2007 and 2010 SOAP bindings and the managed EWS API.
 * GetProcessedMsgAttachment parses MIME with MailBee, converts nested messages to MSG recursively
 * through temp files and emits MSG bytes. The GetAttachmentsFromMessage overloads walk a parsed
 * message's attachments and wrap each result in the attachment class matching the binding. The
 * ProcessMsg methods fetch attachments held on the server and replace each with in-memory
 * attachments built this way.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using MailBee.Mime;
using MailBee.OutlookMsg;
using talnerex.SPS.MailServers.EWS;
using talnerex.SPS.MailServers.EWS2010;
using talnerex.SPS.MailServers.ManagedEws;
using talnerex.SPS.Utility;
using ExchangeService = Microsoft.Exchange.WebServices.Data.ExchangeService;
using EmailMessage = Microsoft.Exchange.WebServices.Data.EmailMessage;
using FileAttachment = Microsoft.Exchange.WebServices.Data.FileAttachment;
using ItemAttachment = Microsoft.Exchange.WebServices.Data.ItemAttachment;
using MimeContent = Microsoft.Exchange.WebServices.Data.MimeContent;
using GlobalConfigurationProvider = talnerex.SPS.Utility.GlobalConfiguration.GlobalConfigurationProvider;

namespace talnerex.SPS.MailServers
{
    public class MsgAttachementProcessor
    {
        /// <summary>
        /// Takes MIME bytes and returns the same message as MSG bytes. Every nested message, at any
        /// depth, is first converted by a recursive call, so an email attached inside an attached
        /// email ends up as an MSG inside an MSG. Each level deletes its own temp files in its
        /// finally block.
        /// </summary>
        public static byte[] GetProcessedMsgAttachment(byte[] content)
        {
            MailMessage msg = new MailMessage();
            msg.LoadMessage(content);
            List<KeyValuePair<string, string>> iAttachements = new List<KeyValuePair<string, string>>();
            Dictionary<string, string> tmpSubjects = new Dictionary<string, string>();
            byte[] content1 = null;
            try
            {
                foreach (MailBee.Mime.Attachment attachment in msg.Attachments)
                {
                    if (attachment.IsMessageInside)
                    {

                        byte[] contentInSide = attachment.GetData();
                        string tmpFileName = Path.GetTempFileName();
                        // Pairs of attachment file name and temp path; two nested messages may share a
                        // file name.
                        iAttachements.Add(new KeyValuePair<string, string>(attachment.Filename, tmpFileName));
                        // Keyed by temp path, which is unique per file, so the lookup in the
                        // second loop still works when file names repeat. The value becomes the
                        // new attachment's name, e.g. subject "Report" gives "Report.msg".
                        tmpSubjects.Add(tmpFileName, attachment.GetEncapsulatedMessage().Subject +".msg");
                        byte[] cont = GetProcessedMsgAttachment(contentInSide);
                        // FileMode.Create overwrites the empty file that GetTempFileName already
                        // created.
                        using (Stream messageSream = new FileStream(tmpFileName,FileMode.Create))
                        {
                            messageSream.Write(cont, 0, cont.Length);
                            messageSream.Flush();
                            messageSream.Close();
                        }
                }
                }
                // The attachment collection is changed only here, after the loop above has
                // finished enumerating it.
                foreach (KeyValuePair<string, string> pair in iAttachements)
                {
                    msg.Attachments.Remove(pair.Key);
                    // Re-adds the converted inner message from its temp file under the
                    // subject-based name.
                    msg.Attachments.Add(pair.Value, tmpSubjects[pair.Value]);

                }

                using (Stream messageSream = new MemoryStream())
                {
                    // The temp files must still exist here because this conversion reads the
                    // attachments added from them.
                    MsgConvert.MailMessageToMsg(msg, messageSream);
                    content1 = (byte[])ConvertStreamToArray(messageSream);
                
                }
            }
            finally
            {
                // Temp files can only go once the conversion above has read them back into the message
                // file, or when any step fails.
                foreach (KeyValuePair<string, string> pair in iAttachements)
                {
                    FileHelper.SafeDeleteFile(pair.Value);
                }
            }

            return content1;
        }

        /// <summary>
        /// Renders a message as a simple HTML page: localized labels for subject, from, to, Cc
        /// (only when present) and date, then the body. Header values are HTML-encoded.
        /// </summary>
        private static byte[] MailMessageToHtml(MailMessage message)
        {
            byte[] content;
            using (Stream messageStream = new MemoryStream())
            {
                StreamWriter writer = new StreamWriter(messageStream); 
                writer.WriteLine("<html>");
                writer.WriteLine(MsgAttachementProcessor.GetPageString("Subject") + ":");
                writer.WriteLine(WebUtility.HtmlEncode(message.Subject));
                writer.WriteLine("<br>");
                writer.WriteLine(MsgAttachementProcessor.GetPageString("From") + ":");
                writer.WriteLine(WebUtility.HtmlEncode(message.From.AsString));
                writer.WriteLine("<br>");
                writer.WriteLine(MsgAttachementProcessor.GetPageString("To") + ":");
                writer.WriteLine(WebUtility.HtmlEncode(message.To.AsString));
                writer.WriteLine("<br>");
                if (message.Cc.Count > 0)
                {
                    writer.WriteLine(MsgAttachementProcessor.GetPageString("Cc") + ":");
                    writer.WriteLine(WebUtility.HtmlEncode(message.Cc.AsString));
                    writer.WriteLine("<br>");
                }
                writer.WriteLine(MsgAttachementProcessor.GetPageString("Date") + ":");
                writer.WriteLine(message.Date.ToString());
                writer.WriteLine("<br>");
                writer.WriteLine("<br>");
                // An HTML body is written as is; otherwise the plain-text body is encoded so its
                // characters cannot be read as markup.
                if (!String.IsNullOrEmpty(message.BodyHtmlText))
                {
                    writer.WriteLine(message.BodyHtmlText);
                }else
                {
                    writer.WriteLine(WebUtility.HtmlEncode(message.BodyPlainText));
                    
                }
                writer.WriteLine("</html>");
                // Closing flushes the writer into the stream; MemoryStream.ToArray still returns
                // the data after the stream is closed.
                writer.Close();
                content = MsgAttachementProcessor.ConvertStreamToArray(messageStream);
            }
            return content;
        }
    

        /// <summary>
        /// Looks up a label by id in the resources registered for this class.
        /// </summary>
        private static string GetPageString(string id)
        {
            return WebUI.Resources.GRM.GetString(typeof(MsgAttachementProcessor), id);
        }

        /// <summary>
        /// The stream must be a MemoryStream; any other type fails the cast with
        /// InvalidCastException.
        /// </summary>
        public static byte[] ConvertStreamToArray(Stream stream)
        {
            return ((MemoryStream) stream).ToArray();
        }

        /// <summary>
        /// Assumes the 2007 binding, so exchangeBinding must be an Exchange2007ServiceBinding.
        /// </summary>
        public static List<IAttachment> GetAttachmentsFromMessage(MailMessage message, bool attachmentAsMsg, object exchangeBinding)
        {
            return GetAttachmentsFromMessage(message, attachmentAsMsg, true, exchangeBinding);
        }

        /// <summary>
        /// Returns one in-memory attachment per attachment of the message. With attachmentAsMsg
        /// false, a nested message becomes an HTML page, and its own attachments, flattened
        /// recursively, are added just before that page. With attachmentAsMsg true, the nested
        /// message becomes a single MSG that keeps its attachments inside.
        /// </summary>
        public static List<IAttachment> GetAttachmentsFromMessage(MailMessage message, bool attachmentAsMsg, bool isExchange2007, object exchangeBinding)
        {
            List<IAttachment> attachemenList = new List<IAttachment>();
            foreach (MailBee.Mime.Attachment at in message.Attachments)
            {
                var content = at.GetData();
                var data = content;
                // Falls back from Filename to FilenameOriginal to Name; e.g. an empty Filename
                // with FilenameOriginal "a.pdf" gives "a.pdf".
                var name = string.IsNullOrEmpty(at.Filename)
                               ? string.IsNullOrEmpty(at.FilenameOriginal) ? at.Name : at.FilenameOriginal
                               : at.Filename;
                if (at.IsMessageInside)
                {
                    var mail = at.GetEncapsulatedMessage();
                    if (!attachmentAsMsg)
                    {
                        name = mail.Subject + ".html";
                        data = MailMessageToHtml(mail);
                        // Recursion always passes false, so messages nested deeper are also
                        // flattened to HTML.
                        attachemenList.AddRange(GetAttachmentsFromMessage(mail, false, isExchange2007, exchangeBinding));
                    }
                    else
                    {
                        name = mail.Subject + ".msg";
                        data = GetProcessedMsgAttachment(at.GetData());
                    }
                }
                // isExchange2007 decides which binding type exchangeBinding is cast to; a binding
                // of the other type throws InvalidCastException.
                if (isExchange2007)
                {
                    var att = new EWS.Attachment(name, data, at.ContentType, at.ContentID, at.ContentLocation, ((Exchange2007ServiceBinding)exchangeBinding));
                    attachemenList.Add(att);
                }
                else
                {
                    var att = new EWS2010.Attachment(name, data, at.ContentType, at.ContentID, at.ContentLocation, ((Exchange2010ServiceBinding)exchangeBinding));
                    attachemenList.Add(att);
                }
            }
            return attachemenList;
        }

        /// <summary>
        /// Same walk as the binding version, but every result is a managed EWS attachment bound to
        /// the given service.
        /// </summary>
        public static List<IAttachment> GetAttachmentsFromMessage(MailMessage message, bool attachmentAsMsg, ExchangeService service)
        {
            List<IAttachment> attachemenList = new List<IAttachment>();
            foreach (MailBee.Mime.Attachment at in message.Attachments)
            {
                var content = at.GetData();
                var data = content;
                var name = string.IsNullOrEmpty(at.Filename)
                               ? string.IsNullOrEmpty(at.FilenameOriginal) ? at.Name : at.FilenameOriginal
                               : at.Filename;
                if (at.IsMessageInside)
                {
                    var mail = at.GetEncapsulatedMessage();
                    if (attachmentAsMsg)
                    {
                        name = mail.Subject + ".msg";
                        data = GetProcessedMsgAttachment(content);
                    }
                    else
                    {
                        name = mail.Subject + ".html";
                        data = MailMessageToHtml(mail);
                        attachemenList.AddRange(GetAttachmentsFromMessage(mail, false, service));
                    }
                }
                var att = new ManagedEws.Attachment(name, data, at.ContentType, at.ContentID, at.ContentLocation, service);
                attachemenList.Add(att);
            }
            return attachemenList;
        }

        /// <summary>
        /// Used for an attached email fetched through managed EWS: the first entry is the whole
        /// message rendered as HTML, with no content type, CID or location, followed by its
        /// flattened attachments.
        /// </summary>
        public static List<IAttachment> GetAttachmentsFromMessage(byte[] content, ExchangeService service)
        {
            List<IAttachment> attachemenList = new List<IAttachment>();
            var mail = new MailMessage();
            mail.LoadMessage(content);

            attachemenList.Add(new ManagedEws.Attachment(mail.Subject + ".html", MailMessageToHtml(mail), null, null, null, service));
            attachemenList.AddRange(GetAttachmentsFromMessage(mail, false, service));
            return attachemenList;
        }


        /// <summary>
        /// Unlike the public overloads, the first entry is the HTML rendering of the whole message,
        /// and nested messages are always flattened to HTML, never converted to MSG.
        /// </summary>
        private static List<IAttachment> GetAttachmentsFromMessage(byte[] content, bool isExchange2007, object exchangeBinding)
        {
            List<IAttachment> attachemenList = new List<IAttachment>();
            MailMessage msg = new MailMessage();
            msg.LoadMessage(content);
            if (isExchange2007)
            {
                var at = new EWS.Attachment(msg.Subject + ".html", MailMessageToHtml(msg), null, null, ((Exchange2007ServiceBinding)exchangeBinding));
                attachemenList.Add(at);
             }else
            {
                var at = new EWS2010.Attachment(msg.Subject + ".html", MailMessageToHtml(msg), null, null, ((Exchange2010ServiceBinding)exchangeBinding));
                attachemenList.Add(at);
                
            }
            foreach (MailBee.Mime.Attachment at in msg.Attachments)
            {
                // Uses Filename alone, without the fallbacks used by the public overloads.
                var name = at.Filename;
                var contenta = at.GetData();
                var data = contenta;
                if (at.IsMessageInside)
                {
                    var mail = at.GetEncapsulatedMessage();
                    name = mail.Subject + ".html";
                    data = MailMessageToHtml(mail);
                    attachemenList.AddRange(GetAttachmentsFromMessage(mail, false, isExchange2007, exchangeBinding));

                }
                if (isExchange2007)
                {
                    var att = new EWS.Attachment(name, data, at.ContentType, at.ContentID, at.ContentLocation, ((Exchange2007ServiceBinding)exchangeBinding));
                    attachemenList.Add(att);
                }
                else
                {
                    var att = new EWS2010.Attachment(name, data, at.ContentType, at.ContentID, at.ContentLocation, ((Exchange2010ServiceBinding)exchangeBinding));
                    attachemenList.Add(att);
                }
            }
            return attachemenList;

        }

        /// <summary>
        /// Expands server-held attachments for the 2007 binding. Each attachment with an
        /// EwsAttachment is fetched with one GetAttachment request: a file attachment is replaced
        /// by an in-memory copy of its content, an attached email by its HTML page and flattened
        /// attachments, and any other attached item is dropped. Attachments without EwsAttachment
        /// are kept unchanged.
        /// </summary>
        internal static IList<IAttachment> ProcessMsg2007Attachements(IList<IAttachment> attachments, Exchange2007ServiceBinding exchangeServiceBinding)
        {
            List<IAttachment> res = new List<IAttachment>();
            // The foreach casts every element to EWS.Attachment, so a list holding any other
            // attachment type throws InvalidCastException.
            foreach (EWS.Attachment attachment in attachments)
            {
                if (attachment.EwsAttachment != null)
                {
                    var resp = new EWS.AttachmentResponseShapeType();
                    // The MIME content is requested so that an attached item arrives with its
                    // message source, which is decoded below.
                    resp.IncludeMimeContent = true;
                    resp.IncludeMimeContentSpecified = true;

                    var request = new EWS.GetAttachmentType();
                    request.AttachmentIds = new EWS.RequestAttachmentIdType[] { attachment.EwsAttachment.AttachmentId };
                    request.AttachmentShape = resp;
                    EWS.GetAttachmentResponseType getAttachmentResponse = exchangeServiceBinding.GetAttachment(request);
                    EWS.AttachmentInfoResponseMessageType attResp = (EWS.AttachmentInfoResponseMessageType)getAttachmentResponse.ResponseMessages.Items[0];

                    if ((getAttachmentResponse.ResponseMessages.Items != null) && (getAttachmentResponse.ResponseMessages.Items.Length != 0))
                    {
                        if (attResp.Attachments[0] is EWS.FileAttachmentType)
                        {
                            var attFile = (EWS.FileAttachmentType)attResp.Attachments[0];
                            var attachemnt = new EWS.Attachment(attFile.Name, attFile.Content, attFile.ContentType, attFile.ContentId, attFile.ContentLocation, exchangeServiceBinding);
                            res.Add(attachemnt);
                        }
                        else if (attResp.Attachments[0] is EWS.ItemAttachmentType)
                        {
                            var att = (EWS.ItemAttachmentType)attResp.Attachments[0];
                            EWS.ItemType item = att.Item;
                            // EWS returns MIME content as base64 text.
                            Byte[] cont = Convert.FromBase64String(item.MimeContent.Value);

                            if (item is EWS.MessageType)
                            {
                                res.AddRange(GetAttachmentsFromMessage(cont, true, exchangeServiceBinding));

                            }
                        }
                    }
                }else
                {
                    res.Add(attachment);
                }
            }
            return res;
        }

        /// <summary>
        /// Same as the 2007 version for the 2010 binding, except that a response of class Error
        /// throws with the server's message text.
        /// </summary>
        internal static IList<IAttachment> ProcessMsg2010Attachements(IList<IAttachment> attachments, Exchange2010ServiceBinding exchangeServiceBinding)
        {
            List<IAttachment> res = new List<IAttachment>();
            foreach (EWS2010.Attachment attachment in attachments)
            {
                if (attachment.EwsAttachment != null)
                {
                    var resp = new EWS2010.AttachmentResponseShapeType();
                    resp.IncludeMimeContent = true;
                    resp.IncludeMimeContentSpecified = true;

                    var request = new EWS2010.GetAttachmentType();
                    request.AttachmentIds = new EWS2010.RequestAttachmentIdType[] { attachment.EwsAttachment.AttachmentId };
                    request.AttachmentShape = resp;
                    EWS2010.GetAttachmentResponseType getAttachmentResponse = exchangeServiceBinding.GetAttachment(request);
                    EWS2010.AttachmentInfoResponseMessageType attResp = (EWS2010.AttachmentInfoResponseMessageType)getAttachmentResponse.ResponseMessages.Items[0];
                    if (attResp.ResponseClass == EWS2010.ResponseClassType.Error)
                        throw new Exception(attResp.MessageText);

                    if ((getAttachmentResponse.ResponseMessages.Items != null) && (getAttachmentResponse.ResponseMessages.Items.Length != 0))
                    {
                        if (attResp.Attachments[0] is EWS2010.FileAttachmentType)
                        {
                            var attFile = (EWS2010.FileAttachmentType)attResp.Attachments[0];
                            var attachemnt = new EWS2010.Attachment(attFile.Name, attFile.Content, attFile.ContentType, attFile.ContentId, attFile.ContentLocation, exchangeServiceBinding);
                            res.Add(attachemnt);
                        }
                        else if (attResp.Attachments[0] is EWS2010.ItemAttachmentType)
                        {
                            var att = (EWS2010.ItemAttachmentType)attResp.Attachments[0];
                            EWS2010.ItemType item = att.Item;
                            Byte[] cont = Convert.FromBase64String(item.MimeContent.Value);

                            if (item is EWS2010.MessageType)
                            {
                                // Passes false so the private overload builds 2010 attachment
                                // objects.
                                res.AddRange(GetAttachmentsFromMessage(cont, false, exchangeServiceBinding));

                            }
                        }
                    }
                }else
                {
                    res.Add(attachment);
                }
            }
            return res;
        }

        /// <summary>
        /// Managed EWS counterpart of the ProcessMsg methods above: file attachments become
        /// in-memory copies, attached emails become an HTML page plus flattened attachments, other
        /// attached items are dropped, and attachments not backed by the server pass through.
        /// </summary>
        internal static IList<IAttachment> ProcessMsgAttachments(IList<IAttachment> attachments, ExchangeService service)
        {
            var res = new List<IAttachment>();
            foreach (var attachment in attachments)
            {
                // Attachments of any other type come out as null from the cast and take the else
                // branch, which keeps them as they are.
                var exAttachment = attachment as talnerex.SPS.MailServers.ManagedEws.Attachment;
                if (exAttachment?.EwsAttachment != null)
                {
                    // Fetches the attachment's content from the server; before this call Content
                    // and Item are not filled in.
                    exAttachment.EwsAttachment.Load();
                    if (exAttachment.EwsAttachment is FileAttachment)
                    {
                        var attFile = (exAttachment.EwsAttachment as FileAttachment);
                        res.Add(new talnerex.SPS.MailServers.ManagedEws.Attachment(attFile.Name, attFile.Content, attFile.ContentType, attFile.ContentId, attFile.ContentLocation, service));
                    }
                    else 
                    {
                        var attachemnt = exAttachment.EwsAttachment as ItemAttachment;
                        if (attachemnt != null && attachemnt.Item is EmailMessage)
                        {
                            // The attached email's raw MIME bytes are parsed again by MailBee in
                            // the byte-array overload.
                            res.AddRange(GetAttachmentsFromMessage(attachemnt.Item.MimeContent.Content, service));
                        }
                    }
                }
                else
                {
                    res.Add(attachment);
                }
            }
            return res;

        }
    }
}
