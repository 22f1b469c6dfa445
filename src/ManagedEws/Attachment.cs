/*
 * Wraps one mail attachment for download, either around an attachment object from an Exchange
 * server through the managed EWS API or around bytes already in memory. The first constructor
 * keeps the server object and its metadata but fetches no content. Download picks its source when
 * called: stored bytes if any, otherwise it loads the server attachment, turning an attached email
 * into MSG bytes through MsgAttachementProcessor, and then writes the file.
 */
using System;
using System.IO;
using MailBee.Mime;
using talnerex.SPS.Utility;
using Microsoft.Exchange.WebServices.Data;
using GlobalConfigurationProvider = talnerex.SPS.Utility.GlobalConfiguration.GlobalConfigurationProvider;
using MSExchangeAttachment = Microsoft.Exchange.WebServices.Data.Attachment;
using MSExchangeItem = Microsoft.Exchange.WebServices.Data.Item;

namespace talnerex.SPS.MailServers.ManagedEws
{
	sealed class Attachment : IAttachment
    {
        private readonly ExchangeService _service;
        private readonly byte[] _content;
        /// <summary>
        /// Copied from the global configuration once, as each instance is constructed, so later
        /// configuration changes do not reach an existing instance.
        /// </summary>
        private readonly bool _storeAttachmentAsMsg = GlobalConfigurationProvider.Instance.EMailRobotConfiguration.StoreAttachedMailsAsMsg;
        /// <summary>
        /// Only this constructor sets EwsAttachment, and it leaves _content null, so Download must
        /// fetch from the server.
        /// </summary>
        public Attachment(MSExchangeAttachment mxAttachment, ExchangeService service)
        {
            _service = service;
            EwsAttachment = mxAttachment;
            Name = mxAttachment.Name;
            CID = mxAttachment.ContentId;
            MimeType = mxAttachment.ContentType;
            ContentLocation = mxAttachment.ContentLocation;
        }

        /// <summary>
        /// EwsAttachment stays null here, so MsgAttachementProcessor.ProcessMsgAttachments passes
        /// such an attachment through unchanged.
        /// </summary>
        public Attachment(string name, byte[] content, string contentType, string contentId, string contentLocation, ExchangeService service)
        {
            _service = service;
            _content = content;
            Name = name;
            MimeType = contentType;
            CID = contentId;
            ContentLocation = contentLocation;
        }

        public MSExchangeAttachment EwsAttachment { get; }

        #region IAttachment Members

        public string Name { get; }

        public string CID { get; }

        public string MimeType { get; }

        public string ContentLocation { get; }

        /// <summary>
        /// Downloads the attachment to the specified file.
        /// </summary>
        /// <param name="downloadLocation">The file path to use for downloading.</param>
        /// <returns>True if the stored attachment is a msg;false otherwise</returns>
        public bool Download(string downloadLocation)
        {
            // Becomes true only for an attached email stored as MSG; bytes given to the second
            // constructor report false even when they hold an MSG file.
            bool isMsg = false;
            // Load the FileAttachment into memory and save it.
            byte[] cont = null;
            if (_content == null)
            {
                if (EwsAttachment is FileAttachment)
                {
                    var att = (FileAttachment) EwsAttachment;
                    att.Load();
                    cont = att.Content;
                }else
                {
                    var exAttachment = EwsAttachment as ItemAttachment;
                    if (exAttachment != null)
                    {
                        // As for a file, the attached item is fetched from the server only here.
                        exAttachment.Load();
                        MSExchangeItem mail = exAttachment.Item;
                        if (mail is EmailMessage)
                        {
                            if (_storeAttachmentAsMsg)
                            {
                                cont = MsgAttachementProcessor.GetProcessedMsgAttachment(mail.MimeContent.Content);
                                isMsg = true;
                            }else
                            {

                                // An attached email that is not stored as MSG ends here, before
                                // anything is written.
                                throw new Exception("Unhandled Bug");

                            }
                        }

                    }
                }
            }else
            {
                cont = _content;
            }
            // Null when an item attachment holds no email message or stored content is null; then
            // no file is created. WriteAllBytes replaces an existing file.
            if (cont != null)
            {
                File.WriteAllBytes(downloadLocation, cont);
            }
            return isMsg;
        }


        #endregion
    }
}
