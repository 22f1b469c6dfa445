// Stand-in replacing MailBee.NET's MailBee.OutlookMsg.MsgConvert, written from its caller in src; the .msg is written by MsgKit.
using System;
using System.IO;
using System.Linq;
using MailBee.Mime;
using MsgKit;

namespace MailBee.OutlookMsg
{
    public class MsgConvert
    {
        /// <summary>
        /// Writes the mail as an Outlook .msg: sender, To and Cc, subject, date, text and HTML
        /// bodies, and every attachment (attached mails as their MIME text) by name and bytes.
        /// </summary>
        public static void MailMessageToMsg(MailMessage message, Stream stream)
        {
            var mime = message.Mime;
            var from = mime.From.Mailboxes.FirstOrDefault();
            using (var email = new Email(new Sender(from?.Address ?? "", from?.Name ?? ""), message.Subject))
            {
                foreach (var to in mime.To.Mailboxes)
                {
                    email.Recipients.AddTo(to.Address, to.Name ?? "");
                }
                foreach (var cc in mime.Cc.Mailboxes)
                {
                    email.Recipients.AddCc(cc.Address, cc.Name ?? "");
                }
                if (mime.Date != DateTimeOffset.MinValue)
                {
                    email.SentOn = mime.Date.UtcDateTime;
                }
                email.BodyText = message.BodyPlainText;
                if (message.BodyHtmlText.Length > 0)
                {
                    email.BodyHtml = message.BodyHtmlText;
                }
                foreach (var attachment in message.Attachments)
                {
                    email.Attachments.Add(new MemoryStream(attachment.GetData()), attachment.Filename);
                }
                email.Save(stream);
            }
        }
    }
}
