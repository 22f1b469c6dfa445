using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using System.Text;
using talnerex.SPS.MailServers.Exchange;
using talnerex.SPS.MailServers.IMAP;
using talnerex.SPS.MailServers.IMAP.Client;
using talnerex.SPS.Utility.GlobalConfiguration;

namespace talnerex.SPS.MailServers
{
    /// <summary>
    /// Defines an attachment of an item in the Exchange mailbox.
    /// </summary>
    public class Attachment : ObjectBase, IAttachment
    {
        #region private properties
        public Message Message { get; set; }

        private string _Name;
        private int _Size;
        private string _MimeType;
        private string _ContentDisposition;
        //IsMSGProcessed is flag to indicate .msg attachment processed or not in download and Attachments;
        private bool _isMSGProcessed = false;
        private IAttachment _MSGAttachment = null;

        private PropertyCollection _Properties;
        private string _cid;
        private string _contentLocation;

        #endregion

        #region public properties

        /// <summary>
        /// Gets the content disposition.
        /// </summary>
        /// <value>The content disposition.</value>
        public string ContentDisposition
        {
            get { return _ContentDisposition; }
        }

        /// <summary>
        /// Gets the type of the MIME.
        /// </summary>
        /// <value>The type of the MIME.</value>
        public string MimeType
        {
            get { return _MimeType; }
        }

        /// <summary>
        /// Gets the Item properties collection.
        /// </summary>
        /// <value>The properties.</value>
        public PropertyCollection Properties
        {
            get { return _Properties; }
        }

        /// <summary>
        /// Gets or sets the size.
        /// </summary>
        /// <value>The size.</value>
        public int Size
        {
            get { return _Size; }
            set { _Size = value; }
        }

        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name
        {
            get
            {
                // Once an attached e-mail has been unpacked, the name of its first inner
                // attachment is shown instead of the outer one.
                return _MSGAttachment == null ? _Name : _MSGAttachment.Name;
            }
        }

        /// <summary>
        /// Content id
        /// </summary>
        public string CID
        {
            get { return _cid; }
        }

        /// <summary>
        /// Content location
        /// </summary>
        public string ContentLocation
        {
            get { return _contentLocation; }
        }

        #endregion

        #region constructors
        internal Attachment(Uri url, string name, int size, Connection connection) :
            base(url, connection)
        {
            _Name = name;
            _Size = size;

        }

        internal Attachment(PropertyContainer container, Connection connection) :
            base(container.Url, connection)
        {
            _Properties = new PropertyCollection();
            _Properties.AddRange(container.Properties);

            Property<int> size; Property<string> name;

            // Name sources are tried in this fixed order; the first present one wins, and "unknown
            // name" is used when none is.
            if (Properties.TryGetProperty<string>("urn:schemas:httpmail:attachmentfilename", out name))
                _Name = name.Value;
            else if (Properties.TryGetProperty<string>("http://schemas.microsoft.com/mapi/proptag/x3707001f", out name))
                _Name = name.Value;
            else if (Properties.TryGetProperty<string>("http://schemas.microsoft.com/mapi/proptag/x3704001f", out name))
                _Name = name.Value;
            else if (Properties.TryGetProperty<string>("urn:schemas:contacts:cn", out name)) // fuer altbacken versendete Online-Bewerbungen (im Anhang &lt;vcard&gt;...&lt;/vcard&gt;)
                _Name = name.Value;
            else
                _Name = "unknown name";

            if (Properties.TryGetProperty<string>("http://schemas.microsoft.com/mapi/proptag/x3713001f", out name))
            {
                _contentLocation = name.Value;
            }
            if (Properties.TryGetProperty<string>("http://schemas.microsoft.com/mapi/proptag/x3712001f", out name))
            {
                _cid = name.Value;
            }
            // Missing size reads as 0, missing disposition and MIME type as empty strings, never
            // null.
            _Size = Properties.TryGetProperty<int>("http://schemas.microsoft.com/mapi/proptag/x0E200003", out size) ? size.Value : 0;
            _ContentDisposition = Properties.TryGetProperty<string>("http://schemas.microsoft.com/mapi/proptag/x3716001e", out name) ? name.Value : "";
            _MimeType = Properties.TryGetProperty<string>("http://schemas.microsoft.com/mapi/proptag/x370e001f", out name) ? name.Value : "";
        }
        #endregion

        #region public methods

        /// <summary>
        /// Downloads the attachment to the given output stream.
        /// </summary>
        /// <param name="outputStream">The output stream.</param>
        public void Download(Stream outputStream)
        {
            // GET is tried first; PROPFIND on the binary data property is the fallback for servers
            // that refuse GET.
            bool sucess = false;
            Exception getException = null;
            long start = outputStream.CanSeek ? outputStream.Position : 0;
            try
            {
                //Try to download using GET method.
                Methods.Get(Url, outputStream);
                sucess = true;
            }
            catch (Exception x0)
            {
                getException = x0;
                // A failed GET may already have written part of the data; a seekable outputStream
                // is cut back to where it started before the fallback writes the whole.
                if (outputStream.CanSeek)
                    outputStream.SetLength(start);
                Trace.Write( string.Format("Exchange client download through WEVDAV - GET failed. Error message: {0}", x0.Message));
            }

            if (!sucess)
            {
                try
                {
                    //In case of GET is not supported, try to use PROPFIND. 
                    DownloadWithPropFind(outputStream);
                    sucess = true;
                }
                catch (Exception x0)
                {
                    Trace.Write(string.Format("Exchange client download through WEVDAV - PropFind failed. Error message: {0}", x0.Message));
                }
            }

            // Only the GET error is rethrown; the PROPFIND error is written to the trace and
            // dropped.
            if (!sucess)
            {
                //Unable donwload attachment from Webdav, then throw the GET exception;
                throw getException;
            }
        }

        /// <summary>
        /// Downloads the attachment with prop find.
        /// </summary>
        /// <param name="outputStream">The output stream.</param>
        public void DownloadWithPropFind(Stream outputStream)
        {
            //Try to use propfind to download the attachment.
            const string PR_ATTACH_DATA_BIN_PROP = "http://schemas.microsoft.com/mapi/proptag/x37010102";
            List<string> ListToLoad = new List<string>();
            ListToLoad.Add(PR_ATTACH_DATA_BIN_PROP);

            PropertyCollection Props = Methods.PropFind(Url, ListToLoad.ToArray());
            // A missing or null property is a failure, so Download does not return with an empty
            // stream.
            Props.TryGetProperty<byte[]>(PR_ATTACH_DATA_BIN_PROP, out Property<byte[]> ContentProp);

            if (ContentProp != null && ContentProp.Value != null)
            {
                BinaryWriter bw = new BinaryWriter(outputStream);
                bw.Write(ContentProp.Value);
                // Flushed, not closed: closing the writer would also close the caller's outputStream.
                bw.Flush();
            }
            else
                throw new InvalidOperationException("The attachment's binary data property was not returned.");
        }

        /// <summary>
        /// Downloads the specified download location.
        /// </summary>
        /// <param name="downloadLocation">The download location.</param>
        public bool Download(string downloadLocation)
        {
            // The global setting decides whether attached e-mails are kept whole as converted
            // files or unpacked into their inner attachments.
            bool storE_ATTACHED_MAILS_AS_MSG = GlobalConfigurationProvider.Instance.EMailRobotConfiguration.StoreAttachedMailsAsMsg;
            // Attached e-mails are recognised only by a ".eml" ending of the URL path, whatever
            // the letter case.
            bool isAttachmentEMail = Url.AbsolutePath.Trim().ToLower().EndsWith(".eml");

            if (storE_ATTACHED_MAILS_AS_MSG)
            {
                byte[] retval = null;
                byte[] processedRetVal = null;

                // Downloaded to memory first because the bytes may be converted before they reach
                // the file; the whole attachment is held in memory.
                using (Stream tempStream = new MemoryStream())
                {
                    Download(tempStream);

                    retval = MsgAttachementProcessor.ConvertStreamToArray(tempStream);
                }

                processedRetVal = isAttachmentEMail ? MsgAttachementProcessor.GetProcessedMsgAttachment(retval) : retval;

                using (Stream ms = new FileStream(downloadLocation, FileMode.Create))
                {
                    ms.Write(processedRetVal, 0, processedRetVal.Length);
                    ms.Flush();
                    ms.Close();
                }

                // True only when an attached e-mail was stored whole; every other path returns
                // false.
                if (isAttachmentEMail)
                {
                    return true;
                }
            }
            else
            {
                // First download of this attachment; later calls go straight to the inner
                // attachment picked the first time.
                if (_MSGAttachment == null)
                {
                    using (FileStream fStream = new FileStream(downloadLocation, FileMode.Create, FileAccess.Write))
                    {
                        Download(fStream);
                        fStream.Close();
                    }

                    // The .eml is unpacked only once per instance; the flag is set before parsing
                    // so a repeat call does not add the inner attachments again.
                    if (isAttachmentEMail && !_isMSGProcessed)
                    {
                        // The .eml just saved is read back, and the first inner attachment is then
                        // written over that same file.
                        var buffer = GetMessageChars(downloadLocation);

                        ArrayList messageContent = new ArrayList();
                        List<int> bufferLinesPositions = new List<int>();
                        ReadMessageContent(buffer, messageContent, bufferLinesPositions);
                        _isMSGProcessed = true;

                        var message = new MessageRFC822(messageContent) { MessageChars = buffer, MessageLinesPositions = bufferLinesPositions };
                        IMAPMessage msg = message.Process();
                        List<IAttachment> attachmentsToAdd = new List<IAttachment>();
                        foreach (IAttachment attachment in msg.Attachments)
                        {
                            // The first inner attachment stands in for this one; the rest are
                            // added to the parent message as separate attachments.
                            if (_MSGAttachment == null)
                            {
                                _MSGAttachment = attachment;
                                _MSGAttachment.Download(downloadLocation);
                            }
                            else
                            {
                                attachmentsToAdd.Add(attachment);
                            }
                        }
                        if (attachmentsToAdd.Count > 0)
                        {
                            foreach (IAttachment att in attachmentsToAdd)
                            {
                                // Message must be set for an e-mail with more than one inner
                                // attachment, or this line throws.
                                Message.Attachments.Add(att);
                            }
                        }
                    }
                }
                else
                {
                    _MSGAttachment.Download(downloadLocation);
                }
            }
            return false;
        }

        /// <summary>
        /// CheckMSGAttachment
        /// </summary>
        public void CheckMSGAttachment()
        {
            // Unpacks an attached e-mail early, using a temporary file, so Name and the parent's
            // attachment list already show its contents.
            if (Url.AbsolutePath.Trim().ToLower().EndsWith(".eml") && !_isMSGProcessed)
            {
                string temp = System.IO.Path.GetTempFileName();
                try
                {
                    Download(temp);
                }
                finally
                {
                    File.Delete(temp);
                }
            }
        }

        /// <summary>
        /// Gets the message chars.
        /// </summary>
        /// <param name="downloadLocation">The download location.</param>
        /// <returns></returns>
        private char[] GetMessageChars(string downloadLocation)
        {
            // Encoding.Default is the system ANSI code page, so non-ASCII bytes depend on the
            // machine's settings.
            StreamReader streamReader = new StreamReader(downloadLocation, Encoding.Default);
            // The array is sized in bytes; with a multi-byte default encoding fewer chars are read,
            // and it is cut to those.
            int streamSize = (int)streamReader.BaseStream.Length;
            char[] tmpCharArray = new char[streamSize];
            int read = streamReader.ReadBlock(tmpCharArray, 0, streamSize);
            streamReader.Close();
            Array.Resize(ref tmpCharArray, read);
            return tmpCharArray;
        }

        /// <summary>
        /// Reads message lines from buffer
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="messageContent"></param>
        /// <param name="bufferLinesPositions"></param>
        private static void ReadMessageContent(char[] buffer, IList messageContent, List<int> bufferLinesPositions)
        {
            // An empty buffer holds no line.
            if (buffer.Length == 0)
                return;
            int i = 0;
            int lineFirstch = 0;
            do
            {
                char ch = buffer[i];
                // CR, LF and CRLF each end one line; line strings never hold the break characters.
                if ((ch == '\n') || (ch == '\r'))
                {
                    string lineStr = new string(buffer, lineFirstch, (i - lineFirstch));
                    // Each line's starting offset in buffer is kept next to its text so the parser
                    // can map lines back to positions.
                    bufferLinesPositions.Add(lineFirstch);
                    lineFirstch = i + 1;
                    if (ch == '\r')
                    {
                        if (lineFirstch < buffer.Length)
                        {
                            if (buffer[lineFirstch] == '\n')
                            {
                                // A CR followed by LF counts as a single break, so no empty line
                                // is added between them.
                                lineFirstch++;
                            }
                        }
                    }
                    messageContent.Add(lineStr);
                    i = lineFirstch;
                    continue;
                }
                i++;
            }
            while (i < buffer.Length);
            // Text after the last break is the last line of a message without a final line break.
            if (lineFirstch < buffer.Length)
            {
                bufferLinesPositions.Add(lineFirstch);
                messageContent.Add(new string(buffer, lineFirstch, buffer.Length - lineFirstch));
            }
        }
        #endregion
    }
}
