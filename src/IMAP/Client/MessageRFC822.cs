/*
 * Parses the lines of a fetched message (an ArrayList of strings, one per line) into the body
 * parts of an IMAPMessage. Process walks the lines once and uses _boundaryList to spot MIME
 * boundary lines. At each section start, ProcessHeaderData reads the part's headers into an
 * IMAPMessageContent. ProcessThroughBodySection then collects body lines up to the next boundary
 * or the end of the FETCH response. AddBodyPart decodes those lines by transfer encoding and
 * appends the result to _message._bodyParts. Nested message/rfc822 parts are kept apart and handed
 * to MailBee, decoded as a whole, or parsed by a second MessageRFC822. Most parsing state sits in
 * instance fields shared by these methods, so the order of calls matters.
 */
using log4net;
using MailBee.Mime;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using talnerex.SPS.Config;
using talnerex.SPS.Instrumentation;

namespace talnerex.SPS.MailServers.IMAP.Client
{
    public class MessageRFC822
    {
        #region Fields

        /// <summary>
        /// Character offset in MessageChars where each line of _requestResult starts, indexed like
        /// _requestResult. It is read only when MessageChars is set, to find where a binary part
        /// begins and ends.
        /// </summary>
        public List<int> MessageLinesPositions;

        /// <summary>
        /// Raw characters of the whole response. When it is non-null, binary-encoded parts are cut
        /// from it by offset rather than rebuilt from the joined lines.
        /// </summary>
        public char[] MessageChars;

        /// <summary>
        /// Boundary markers now recognised, each stored with "--" in front. An empty-string entry
        /// is a placeholder that ListContainsString matches only against an empty line, so the
        /// blank line after the headers opens a section.
        /// </summary>
        private List<string> _boundaryList = new List<string>();
        
        /// <summary>
        /// Static, so one provider serves every instance; its StoreAttachedMailsAsMsg decides how
        /// nested messages are stored in AddBodyPart.
        /// </summary>
        private static EmailRobotConfigurationProvider _emailRobotConfigurationProvider =
            new GlobalConfigurationEmailRobotConfigurationProvider();

        /// <summary>
        /// Name stem for an unnamed attachment part when the collected header has no subject; see
        /// the attachment branch of ProcessHeaderData.
        /// </summary>
        public static string LastSubject;

        private static readonly ILog log = LoggerManager.GetLogger();

        /// <summary>
        /// Used only for logging and for building nested parsers; null for the line-list
        /// constructor, so every log call is guarded.
        /// </summary>
        private IMAP _imap;
        /// <summary>
        /// Target message; parts found by this parser, and by any nested parser given the same
        /// message, are added to its _bodyParts.
        /// </summary>
        private IMAPMessage _message;
        /// <summary>
        /// Lines being parsed. The loop in Process stops at a tagged "OK ... completed" or "OK
        /// Success" line, and GetMailViaMailBee drops the first line.
        /// </summary>
        private ArrayList _requestResult;
        /// <summary>
        /// True for an attached or standalone message: its own header lines are read through
        /// ProcessMessageAttachmentHeader, its parts default to attachment disposition, and the
        /// FETCH end-line checks are skipped.
        /// </summary>
        private bool _isAttachment;
        /// <summary>
        /// True while the current line opens a part whose headers and body must be read.
        /// </summary>
        private bool _withinSection;
        /// <summary>
        /// Set on every line by UpdateIndicatorPlainText: true unless the effective content type
        /// contains "multipart".
        /// </summary>
        private bool _plainText;
        /// <summary>
        /// Together with the next two fields, this holds the state of ParseAttachmentFilename while
        /// a file name is spread over several lines.
        /// </summary>
        private bool _startedParsingAttachementName;
        private bool _finishedParsingAttachementName;
        /// <summary>
        /// Text of the file name gathered so far, quotes and all, until ParseAttachmentFilename
        /// finishes and clears it.
        /// </summary>
        private string _attachementNameCollector;
        /// <summary>
        /// Header fields gathered from lines outside a section. It is set to null after each part
        /// and recreated on demand.
        /// </summary>
        private AttachmentMessageHeader _attachmentMessageHeader;
        /// <summary>
        /// True for a multipart container part; AddBodyPart skips it, since its inner parts are
        /// found through their own boundaries.
        /// </summary>
        private bool _isGarbageSection;
        /// <summary>
        /// True for a message/rfc822 part; its body lines go to _contentMessageRFC822 instead of
        /// _contentString.
        /// </summary>
        private bool _isMessageRFC822Section;
        /// <summary>
        /// Body lines of the current message/rfc822 part; reset to null at each section.
        /// </summary>
        private ArrayList _contentMessageRFC822;
        /// <summary>
        /// Body text of the current non-nested part, one AppendLine per line; rebuilt by
        /// ProcessThroughBodySection.
        /// </summary>
        private StringBuilder _contentString;
        /// <summary>
        /// Set when the body ran past the last line without meeting a boundary or end line; parts
        /// of a non-attachment message are then not added.
        /// </summary>
        private bool _hardEndOfMsg;
        /// <summary>
        /// True when built from a bare line list: header fields are pre-read and
        /// IMAP.ProcessBodyParts runs at the end of Process.
        /// </summary>
        private bool _IsIndependentProcessing;
        /// <summary>
        /// Only set for binary content transfer encoding
        /// </summary>
        private int? _startPositionBinaryData;
        /// <summary>
        /// Exclusive end offset in MessageChars of the current binary part, computed in Process
        /// after the body is read.
        /// </summary>
        private int _endPositionBinaryData;

        #endregion

        #region Properties

        /// <summary>
        /// A part is added unless it is a multipart container, or it belongs to a non-attachment
        /// message whose lines ran out. For example, _isAttachment false with _hardEndOfMsg true
        /// gives false, while _isAttachment true passes whatever _hardEndOfMsg holds.
        /// </summary>
        private bool AllowAddBodyPart
        {
            get { return !_isGarbageSection && (!_isAttachment && !_hardEndOfMsg || _isAttachment); }
        }

        /// <summary>
        /// Replacing it changes the configuration for every instance, including nested parsers.
        /// </summary>
        public static EmailRobotConfigurationProvider EmailRobotConfigurationProvider
        {
            get { return _emailRobotConfigurationProvider; }
            set { _emailRobotConfigurationProvider = value; }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Parses lines fetched for message. isAttachment makes the parser read the part's own
        /// headers from the lines and skip the top-level boundary setup in Process.
        /// </summary>
        public MessageRFC822(IMAP imap, IMAPMessage message, ArrayList requestResult, bool isAttachment)
        {
            _imap = imap;
            _message = message;
            _requestResult = requestResult;
            _isAttachment = isAttachment;
        }

        /// <summary>
        /// Parses a standalone message from its lines alone. There is no IMAP connection, so
        /// nothing is logged, and header fields are read in Process before parsing.
        /// </summary>
        public MessageRFC822(ArrayList message)
        {
            _message = new IMAPMessage();
            _requestResult = message;
            _isAttachment = true;
            _IsIndependentProcessing = true;
        }

        #endregion

        #region Processing

        /// <summary>
        /// Drives the whole parse and returns the same _message instance it was given or created,
        /// now filled with body parts.
        /// </summary>
        public IMAPMessage Process()
        {
            if (_IsIndependentProcessing)
            {
                // Content type, transfer encoding and subject are taken from the header lines
                // before the first empty line; a boundary parameter there also fills
                // _boundaryList.
                PreFillMessageInformation();
            }
            if (_imap != null)
            {
                _imap.Log(IMAPBase.LogTypeEnum.INFO, string.Format("Process _message.ContentType {0}", _message.ContentType));
                _imap.Log(IMAPBase.LogTypeEnum.INFO, string.Format("Process _message.ContentTransferEncoding {0}", _message.ContentTransferEncoding));
                _imap.Log(IMAPBase.LogTypeEnum.INFO, string.Format("Process _message.Subject{0}", _message.Subject));
            }
            // Without envelope data, the empty placeholder makes the blank line after the headers
            // start the first section. With envelope data, the first line is already treated as
            // inside a section.
            _withinSection = false;

            if (!_message.EnvelopAction)
            {
                _boundaryList.Add("");
            }
            else
            {
                _withinSection = true;
            }


            // Only a top-level message takes its boundary from Content-Type here. The list is
            // cleared first, so the placeholder is dropped and only the real boundary remains.
            if ((_message.ContentType != null) && (!_isAttachment) &&
                _message.ContentType.ToLower().Contains("boundary"))
            {
                _boundaryList.Clear();
                GetNewBoundary(_message.ContentType);

                if (_message.EnvelopAction)
                {
                    // With envelope data and a single boundary, the boundary is kept only if some
                    // line carries it. When it is kept, reading waits for its first occurrence;
                    // when it is dropped, the list is empty, no line matches, and the whole body
                    // becomes one section starting at the first line.
                    if (_boundaryList.Count == 1)
                    {
                        var boundaryToken = _boundaryList[0];
                        var found = false;
                        //need to check whether the boundary previously found is correct
                        foreach (string line in _requestResult)
                        {
                            if (line.Contains(boundaryToken))
                            {
                                found = true;
                                break;
                            }
                        }

                        if (!found)
                        {
                            //Do not use any boundary as it is incorrectly defined
                            _boundaryList.Clear();
                        }
                        else
                        {
                            _withinSection = false;
                        }
                    }
                    else
                    {
                        // Several boundaries: drop those found on no line, falling back to the
                        // placeholder.
                        CheckBoundaryUsage();
                    }
                }
                else
                {
                    CheckBoundaryUsage();
                }
            }

            _plainText = false;
            // Fresh header collector for lines met before the first section.
            _attachmentMessageHeader = new AttachmentMessageHeader();

            for (int i = 0; i < _requestResult.Count; i++)
            {
                string line = _requestResult[i].ToString();

                // The tagged completion line ends the message; nothing after it is parsed.
                if (line.Contains("OK Success") || line.Contains("OK FETCH completed") ||
                    line.Contains("OK UID FETCH completed"))
                {
                    break;
                }

                // For an attachment, ProcessMessageAttachmentHeader returns true for every
                // non-empty line while no real boundary is known, so such header lines are
                // consumed here. An empty line, or any line once a boundary is set, falls through
                // to the boundary test.
                if (_isAttachment)
                {
                    if (_attachmentMessageHeader == null)
                    {
                        _attachmentMessageHeader = new AttachmentMessageHeader();
                    }
                    if (ProcessMessageAttachmentHeader(line, _attachmentMessageHeader))
                    {
                        continue;
                    }
                }

                // Recomputed each line because the collected header may have changed its content
                // type.
                UpdateIndicatorPlainText();

                if ((!ListContainsString(_boundaryList, line)) && (!_withinSection))
                {
                    // Plain-text lines outside a section may still be header lines, so they go on
                    // into the collected header.
                    if (_plainText)
                    {
                        ProcessMessageAttachmentHeader(line, _attachmentMessageHeader);
                    }
                }
                else
                {
                    // A boundary line opens a section unless it ends in "--", which marks the
                    // closing delimiter. All-dash boundaries are let through because every such
                    // line ends in dashes. For example, with boundary "--abc", "--abc" opens a
                    // section and "--abc--" does not.
                    if ((ListContainsString(_boundaryList, line) && (BoundaryAllDashes(_boundaryList.ToArray()))) ||
                        !line.EndsWith("--"))
                    {
                        _withinSection = true;
                    }

                    // Removing the empty placeholder once a section is reached keeps blank lines
                    // in the body that follows from being taken for boundaries.
                    _boundaryList.RemoveAll(String.IsNullOrEmpty);
                    if (_withinSection)
                    {
                        IMAPMessageContent content = new IMAPMessageContent();
                        // Advances i past the part's header lines and fills content from them.
                        ProcessHeaderData(ref i, line, content);

                        // A multipart part only wraps other parts; its nested boundary was added
                        // while its headers were read.
                        _isGarbageSection = (content.ContentType != null) &&
                                            (content.ContentType.ToLower().Contains("multipart"));
                        // Matched case-sensitively, unlike the multipart test above it.
                        _isMessageRFC822Section = (content.ContentType != null)
                                                  && (content.ContentType.IndexOf("message/rfc822") >= 0);

                        // Per-section state is reset before the body is read, so nothing carries
                        // over from the previous part.
                        _contentMessageRFC822 = null;
                        _hardEndOfMsg = false;

                        bool isBinaryAttachment = (content.ContentTransferEncoding != null) && 
                            (content.ContentTransferEncoding.ToLower().Equals("binary"));

                        // Leaves i on the last body line, one before the next boundary, so the
                        // loop's increment lands on that boundary.
                        ProcessThroughBodySection(ref i, isBinaryAttachment);

                        if (isBinaryAttachment && MessageChars != null)
                        {
                            // End offset is the start of the last line read plus its length; a
                            // last line at offset 100 with 20 characters gives 120.
                            _endPositionBinaryData = MessageLinesPositions[i] +
                                                     _requestResult[i].ToString().Length;
                        }

                        if (_message.EnvelopAction && string.IsNullOrEmpty(content.ContentTransferEncoding) && !string.IsNullOrEmpty(_message.ContentTransferEncoding))
                        {
                            content.ContentTransferEncoding = _message.ContentTransferEncoding;
                        }

                        AddBodyPart(content);
                        _withinSection = false;
                        // The next section collects its header lines afresh.
                        _attachmentMessageHeader = null;
                    }
                }
            }

            if (_IsIndependentProcessing)
            {
                // Runs only for standalone messages; otherwise the caller deals with the parts.
                IMAP.ProcessBodyParts(_message);
            }

            return _message;
        }

        /// <summary>
        /// Removes each boundary found on no line of _requestResult, then restores the empty
        /// placeholder if nothing is left. The placeholder itself is always kept, because every
        /// string contains the empty string.
        /// </summary>
        private void CheckBoundaryUsage()
        {
            var boundariesToRemove = new List<string>();
            foreach (var boundaryToken in _boundaryList)
            {
                var found = false;
                //need to check whether the boundary previously found is correct
                foreach (string line in _requestResult)
                {
                    if (line.Contains(boundaryToken))
                    {
                        found = true;
                        break;
                    }
                }

                if (!found)
                {
                    boundariesToRemove.Add(boundaryToken);
                }
            }
            _boundaryList.RemoveAll(boundariesToRemove.Contains);
            if (_boundaryList.Count == 0)
            {
                _boundaryList.Add("");
            }
        }

        /// <summary>
        /// Reads header lines up to and including the first empty line, copies three fields onto
        /// the message, then drops the collector so Process starts with a new one.
        /// </summary>
        private void PreFillMessageInformation()
        {
            _attachmentMessageHeader = new AttachmentMessageHeader();

            for (int i = 0; i < _requestResult.Count; i++)
            {
                string line = _requestResult[i].ToString();
                ProcessMessageAttachmentHeader(line, _attachmentMessageHeader);
                if (String.IsNullOrEmpty(line))
                {
                    break;
                }
            }

            _message.ContentType = _attachmentMessageHeader.ContentType;
            _message.ContentTransferEncoding = _attachmentMessageHeader.ContentTransferEncoding;
            _message.Subject = _attachmentMessageHeader.Subject;
            _attachmentMessageHeader = null;
        }

        /// <summary>
        /// The effective content type is the attachment header's when it is set for an attachment
        /// or is multipart, and the message's otherwise. An empty type, or any type that is not
        /// multipart, counts as plain text. For example, ": multipart/mixed; ..." gives false and
        /// ": text/html" gives true.
        /// </summary>
        private void UpdateIndicatorPlainText()
        {
            var contentType = _message.ContentType;
            if (_imap != null)
            {
                _imap.Log(IMAPBase.LogTypeEnum.INFO,
                    string.Format("UpdateIndicatorPlainText _message.ContentType {0}", _message.ContentType));
            }
            if (_isAttachment && (!String.IsNullOrEmpty(_attachmentMessageHeader.ContentType)))
            {
                contentType = _attachmentMessageHeader.ContentType;
            }
            if (_attachmentMessageHeader != null && !string.IsNullOrEmpty(_attachmentMessageHeader.ContentType) && 
                _attachmentMessageHeader.ContentType.ToLower().Contains("multipart"))
            {
                contentType = _attachmentMessageHeader.ContentType;
                _plainText = false;
            }

            if (string.IsNullOrEmpty(contentType))
            {
                if (_imap != null)
                {
                    _imap.Log(IMAPBase.LogTypeEnum.INFO,
                        string.Format("UpdateIndicatorPlainText String.IsNullOrEmpty(contentType)"));
                }
                _plainText = true;
            }
            else if (contentType.ToLower().Contains("multipart"))
            {
                _plainText = false;
            }
            else
            {
                if (_imap != null)
                {
                    _imap.Log(IMAPBase.LogTypeEnum.INFO,
                        string.Format("UpdateIndicatorPlainText ELSE (String.IsNullOrEmpty(contentType)"));
                }
                _plainText = true;
            }
        }
        /// <summary>
        /// Stores one finished section on _message according to its kind and transfer encoding,
        /// then clears the binary start offset for the next section. Nested messages follow their
        /// own path; other parts resolve a charset and decode _contentString.
        /// </summary>
        private void AddBodyPart(IMAPMessageContent content)
        {
            if (AllowAddBodyPart)
            {
                // Nested message with at least one collected line.
                if (_isMessageRFC822Section && _contentMessageRFC822 != null && _contentMessageRFC822.Count > 0)
                {
                    if (_emailRobotConfigurationProvider.StoreAttachedMailsAsMsg)
                    {
                        // The whole fetched message is loaded into MailBee, and each embedded
                        // message attachment comes back as a .msg part, labelled with this
                        // section's type and description.
                        List<IMAPMessageContent> messagesContent = ProcessMsgContent();

                        foreach (IMAPMessageContent msgContent in messagesContent)
                        {
                            msgContent.ContentType = content.ContentType;
                            msgContent.ContentDescription = content.ContentDescription;

                            _message._bodyParts.Add(msgContent);
                        }

                        if (_imap != null)
                        {
                            _imap.Log(IMAPBase.LogTypeEnum.INFO,
                                      string.Format("Added content section of type {0}",
                                                    content.ContentType));
                        }
                    }
                    else
                    {
                        // error handling when processing message inside message (deepness 1 only)
                        try
                        {
                            // A part with no transfer encoding is not stored on this path. A
                            // decoding exception, such as an invalid base64 line, lands in the
                            // catch, which parses the lines as a nested message instead.
                            if (content.ContentTransferEncoding != null)
                            {
                                if (content.ContentTransferEncoding.ToLower().Equals("base64"))
                                {
                                    // Each line is decoded on its own and the bytes are joined, so
                                    // every line must be a complete base64 string.
                                    content.BinaryData = _contentMessageRFC822.Cast<string>().
                                        SelectMany(s => Convert.FromBase64String(s)).ToArray();
                                }
                                else if (content.ContentTransferEncoding.ToLower().Equals("7bit") ||
                                    "attachment".Equals(content.ContentDisposition, StringComparison.InvariantCultureIgnoreCase))
                                {
                                    // 7bit lines, or any part marked as an attachment, are
                                    // rejoined with CRLF and stored as UTF-8 bytes.
                                    content.BinaryData = Encoding.UTF8.GetBytes(string.Join("\r\n", _contentMessageRFC822.Cast<String>()));
                                }
                                // An unnamed nested message falls back to its content filename,
                                // else to "noname.eml".
                                if (String.IsNullOrEmpty(content.FileName))
                                {
                                    if (!string.IsNullOrEmpty(content.ContentFilename))
                                    {
                                        content.FileName = content.ContentFilename;
                                    }
                                    else
                                    {
                                        content.FileName = "noname.eml";
                                        content.ContentFilename = "noname.eml";
                                    }
                                }
                                _message._bodyParts.Add(content);
                            }
                        }
                        catch (Exception)
                        {
                            // nested message 
                            MessageRFC822 message = new MessageRFC822(_imap, _message, _contentMessageRFC822, true);
                            message.Process();
                        }
                    }
                }
                else
                {
                    // Charset search order: the collected header's charset line, then the part's
                    // Content-Type, then the charset parsed into content. Each of the first two
                    // goes through GetCharset, so "text/plain; charset=utf-8" gives "utf-8".
                    string charset = null;

                    if (_attachmentMessageHeader != null && !string.IsNullOrEmpty(_attachmentMessageHeader.Charset))
                    {
                        charset = GetCharset(_attachmentMessageHeader.Charset);
                    }

                    if (string.IsNullOrEmpty(charset))
                    {
                        charset = GetCharset(content.ContentType);
                    }

                    if (string.IsNullOrEmpty(charset))
                    {
                        charset = content.Charset;
                    }

                    // May be null when the charset is empty or unknown; textEncoder covers that
                    // case for decoded text.
                    Encoding encoder = IMAP.GetEncoding(charset);
                    // Base64 and binary text in a missing or unknown charset falls back to iso-8859-1.
                    Encoding textEncoder = encoder ?? Encoding.GetEncoding("iso-8859-1");
                    if (_imap != null)
                    {
                        _imap.Log(IMAPBase.LogTypeEnum.INFO, string.Format("Message charset: {0}", charset));
                        _imap.Log(IMAPBase.LogTypeEnum.INFO, string.Format("Message ContentTransferEncoding: {0}", content.ContentTransferEncoding));
                        _imap.Log(IMAPBase.LogTypeEnum.INFO, string.Format("Message.ContentType: {0}", content.ContentType));
                    }

                    string data = _contentString.ToString();
                    if (content.ContentTransferEncoding != null &&
                             content.ContentTransferEncoding.ToLower().Equals("base64"))
                    {
                        try
                        {
                            // Blocks separated by blank lines are decoded separately and joined.
                            content.BinaryData = GetBytesFromMultipartBase64(data);

                            // If attachment => simply associate attachment data
                            // Otherwise, store it as text

                            // Do not store inline content as attachments
                            if (content.ContentType != null &&
                                (content.ContentDisposition.ToLower().Contains("attachment") ||
                                 (!string.IsNullOrEmpty(content.ContentFilename) && content.ContentDisposition.ToLower().Contains("inline"))))
                            {
                                // If unsupported content type by Outlook (application/ms-tnef) => process as bodyParts
                                // No ";" after the type: the header parsing has cut the parameters off.
                                if (content.ContentDisposition.ToLower().Contains("attachment") && content.ContentType.Contains("application/ms-tnef"))
                                {
                                    List<IMAPMessageContent> messagesContent = ProcessTnefContent(content.ContentFilename);

                                    if (messagesContent.Count > 0)
                                    {
                                        foreach (IMAPMessageContent tnefContent in messagesContent)
                                        {
                                            tnefContent.ContentDescription = content.ContentDescription;
                                            _message._bodyParts.Add(tnefContent);
                                        }
                                        return;
                                    }
                                }
                            }
                            // Otherwise, text file => simply concatenate file as string
                            else if (content.ContentType != null &&
                                ((content.ContentType.Contains("text/plain")) ||
                                  (content.ContentType.Contains("text/html"))))
                            {
                                content.TextData += textEncoder.GetString(content.BinaryData);
                                content.BinaryData = null;
                            }
                        }
                        catch
                        {
                            // Invalid base64 still leaves a part, carrying only this marker text.
                            content.TextData += "Failed to decode data - Invalid Format";
                        }
                    }

                    else if (content.ContentTransferEncoding != null &&
                             content.ContentTransferEncoding.ToLower().Equals("7bit"))
                    {
                        // If attachment or inline content => simply convert binary data
                        if (content.ContentDisposition.ToLower().Contains("attachment") ||
                                (!string.IsNullOrEmpty(content.ContentFilename) && content.ContentDisposition.ToLower().Contains("inline")))
                        {
                            try
                            {
                                content.BinaryData = Encoding.ASCII.GetBytes(data);
                            }
                            catch
                            {
                                content.TextData += "Failed to decode data - Invalid Format";
                            }
                        }
                        // Otherwise, regular type of content so simply insert as text
                        else
                        {
                            string text = data;
                            content.TextData = text;
                        }
                    }

                    else if (content.ContentTransferEncoding != null &&
                             content.ContentTransferEncoding.ToLower().Equals("binary"))
                    {
                        // With raw characters available, the bytes are cut from MessageChars
                        // between the recorded offsets and encoded with Encoding.Default;
                        // otherwise the joined lines are used.
                        if (_startPositionBinaryData != null && MessageChars != null && MessageChars.Length > 0)
                        {
                            content.BinaryData = Encoding.Default
                                .GetBytes(
                                    MessageChars, 
                                    _startPositionBinaryData.Value, 
                                    _endPositionBinaryData - _startPositionBinaryData.Value);

                            // Text parts are decoded in their charset, then re-encoded as
                            // ISO-8859-1.
                            if (content.ContentType != null &&
                                (content.ContentType.Contains("text/plain") ||
                                 content.ContentType.Contains("text/html")))
                            {
                                // Convert to string using specified encoding
                                string text = textEncoder.GetString(content.BinaryData);

                                // Convert back to bytes to discard encoding
                                content.BinaryData = Encoding.GetEncoding("ISO-8859-1").GetBytes(text);
                            }
                        }
                        else
                        {
                            content.BinaryData = Encoding.Default.GetBytes(data);
                        }

                        // Only store non binary attachment --> soit attachement soit blob de données
                        if (content.ContentType != null &&
                            (!content.ContentDisposition.ToLower().Contains("attachment") &&
                             (String.IsNullOrEmpty(content.ContentFilename) || !content.ContentDisposition.ToLower().Contains("inline"))
                             && ((content.ContentType.Contains("text/plain")) || (content.ContentType.Contains("text/html")))
                            )
                           )
                        {
                            content.TextData += textEncoder.GetString(content.BinaryData);
                            content.BinaryData = null;
                        }
                    }
                    else
                    {
                        bool quotedPrintable =
                            (content.ContentTransferEncoding != null &&
                             content.ContentTransferEncoding.ToLower().Equals("quoted-printable"));
                        string addedData = "";
                        // For text parts of an attachment message, the collected header text is
                        // put in front of the body.
                        if (_isAttachment && content.ContentType != null)
                        {
                            if (content.ContentType.Contains("text/plain") || content.ContentType.Contains("text/html"))
                            {
                                addedData = _attachmentMessageHeader.ToString();
                            }
                        }

                        if (_imap != null)
                        {
                            _imap.Log(IMAPBase.LogTypeEnum.INFO, string.Format("Content string before decode {0}", _contentString));
                        }

                        // Quoted-printable is decoded by IMAP.DecodeQuotedPrintable. Anything else
                        // is cast one char to one byte, which keeps only the low 8 bits of each
                        // char.
                        byte[] value =
                            quotedPrintable
                                ? IMAP.DecodeQuotedPrintable(data)
                                : Array.ConvertAll(data.ToCharArray(), c => (byte)c);

                        if (_imap != null)
                        {
                            _imap.Log(IMAPBase.LogTypeEnum.INFO, string.Format("Content string after decode {0}", Encoding.Default.GetString(value)));
                        }

                        // Every part of an attachment message, plus attachments and named inline
                        // parts, keeps the bytes undecoded.
                        if (_isAttachment ||
                            (content.ContentDisposition.ToLower().Contains("attachment")) ||
                            (!string.IsNullOrEmpty(content.ContentFilename) && content.ContentDisposition.ToLower().Contains("inline")))
                        {
                            content.BinaryData = value;
                        }
                        else
                        {
                            // With no usable charset, ISO-8859-1 is used and a warning shows the
                            // part type and its first 32 characters.
                            if (encoder == null)
                            {
                                // The E-Mail could not set the correct encoding, so fallback is iso-8859-1
                                encoder = Encoding.GetEncoding("iso-8859-1");
                                var contentPreview = data.Length > 32
                                                             ? data.Substring(0, 32) + "..."
                                                             : data;
                                var messageContentType = string.IsNullOrEmpty(content.ContentType)
                                                             ? "<no content type>"
                                                             : content.ContentType;
                                if (_imap != null)
                                {
                                    _imap.Log(IMAPBase.LogTypeEnum.WARN,
                                        "Fallback encoding is used for section: " +
                                        messageContentType + " \"" + contentPreview + "...\"");
                                }
                            }
                            string text = addedData + encoder.GetString(value);
                            content.TextData = text;

                            // A plain-text message part with no type of its own is labelled
                            // text/plain.
                            if (_plainText && (string.IsNullOrEmpty(content.ContentType)))
                            {
                                content.ContentType = "text/plain";
                            }
                        }
                    }

                    _message._bodyParts.Add(content);
                    if (_imap != null)
                    {
                        _imap.Log(IMAPBase.LogTypeEnum.INFO,
                            string.Format("Added content section of type {0}",
                                content.ContentType));
                    }
                }
            }
            // Cleared so a later binary section starts its offset anew in GetValue.
            _startPositionBinaryData = null;
        }
        // messages saved as msg
        private List<IMAPMessageContent> ProcessMsgContent()
        {
            // Works at most once per message: MsgProcessed stops later nested sections from adding
            // the same .msg parts again. It returns an empty list when MailBee could not load the
            // message or when the message was already processed.
            var importantContent = new List<IMAPMessageContent>();

            GetMailViaMailBee();

            if (!_message.MsgProcessed && _message.Message != null)
            {
                foreach (MailBee.Mime.Attachment attachment in _message.Message.Attachments)
                {
                    if (attachment.IsMessageInside)
                    {
                        var processedAttachementBytes =
                            MsgAttachementProcessor.GetProcessedMsgAttachment(attachment.GetData());
                        IMAPMessageContent content = new IMAPMessageContent();
                        content.BinaryData = processedAttachementBytes;
                        // Each converted message is named after its subject with ".msg" added.
                        content.ContentFilename = attachment.GetEncapsulatedMessage().Subject + ".msg";
                        importantContent.Add(content);
                    }
                }
                _message.MsgProcessed = true;
            }
            return importantContent;
        }

        /// <summary>
        /// Loads the fetched lines, minus the first, into a MailBee MailMessage and caches it on
        /// _message.Message. The lines are joined with Environment.NewLine and encoded as ASCII. A
        /// failure is only logged and Message stays null, so both callers then return no parts.
        /// </summary>
        private void GetMailViaMailBee()
        {
            // additional handling 
            if (_message.Message == null)
            {
                try
                {
                    var messageBody = string.Join(Environment.NewLine, _requestResult.Cast<string>().Skip(1));
                    var bytes = Encoding.ASCII.GetBytes(messageBody);
                    var mail = new MailBee.Mime.MailMessage();
                    if (mail.LoadMessage(bytes))
                    {
                        _message.Message = mail;
                    }
                }
                catch (Exception e)
                {
                    log.Warn("MSG attachment processing was skipped", e);
                }
            }
        }

        // tnef content with mailbee is much richer than in messageRFC822 class
        // in such situations we shall not use messageRFC822 as there are shortcommings identified
        private List<IMAPMessageContent> ProcessTnefContent(string fileName)
        {
            // Expands each TNEF attachment whose file name equals fileName exactly into parts
            // carrying its data, type, content id and file name; the list is empty when nothing
            // matches.
            List<IMAPMessageContent> attachments = new List<IMAPMessageContent>();
            GetMailViaMailBee();

            if (_message.Message != null)
            {
                foreach (MailBee.Mime.Attachment attachment in _message.Message.Attachments)
                {
                    if (attachment.IsTnef && attachment.Filename.Equals(fileName))
                    {
                        foreach (MailBee.Mime.Attachment tnefAttachment in attachment.GetAttachmentsFromTnef())
                        {
                            IMAPMessageContent content = new IMAPMessageContent();
                            content.BinaryData = tnefAttachment.GetData();
                            content.ContentType = tnefAttachment.ContentType;
                            content.ContentId = tnefAttachment.ContentID;
                            content.ContentFilename = tnefAttachment.Filename;
                            attachments.Add(content);
                        }
                    }
                }
            }
            return attachments;
        }

        /// <summary>
        /// True only if every character of every boundary is '-'. An empty array, or empty strings,
        /// also give true, so the lone placeholder counts as all dashes. For example, {"--"} gives
        /// true and {"--abc"} gives false.
        /// </summary>
        private static bool BoundaryAllDashes(String[] boundary)
        {
            for (int i = 0; i < boundary.Length; i++)
            {
                for (int j = 0; j < boundary[i].Length; j++)
                {
                    if (boundary[i][j] != '-')
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Steps i through body lines, passing each to GetValue. It stops before the next boundary
        /// line, at the last end-of-FETCH line, or when the lines run out, which sets
        /// _hardEndOfMsg.
        /// </summary>
        private void ProcessThroughBodySection(ref int i, bool isBinaryAttachment)
        {
            // End-of-FETCH markers for this message: a line starting with " UID n" or ")", or a
            // line ending in " UID n)".
            string XUid = string.Format(" UID {0}", _message.Uid);
            string XUid2 = XUid + ")";

            _contentString = new StringBuilder();

            if (isBinaryAttachment)
            {
                _startPositionBinaryData = null;
            }

            while (true)
            {
                // Checks that one more line exists before advancing.
                if ((i + 1) <= (_requestResult.Count - 1))
                {
                    string x = _requestResult[++i].ToString();
                    if (!ListContainsString(_boundaryList, x))
                    {
                        // A marker line ends the body only if it is the last marker in the
                        // response, found by scanning backwards from the end. A positive j marks a
                        // line that is dropped; a negative j marks a line ending in " UID n)",
                        // whose text before that suffix is kept. With Uid 42, a final line "abc
                        // UID 42)" adds "abc" and stops.
                        if (!_isAttachment && 
                            ((x.StartsWith(")") || x.StartsWith(XUid)) || x.EndsWith(XUid2)))
                        {
                            int j = 0;
                            for (int k = _requestResult.Count - 1; k > 0; k--)
                            {
                                string y = _requestResult[k].ToString();
                                if ((y.StartsWith(")") || y.StartsWith(XUid)))
                                {
                                    j = k;
                                    break;
                                }
                                if (y.EndsWith(XUid2))
                                {
                                    j = -k;
                                    break;
                                }
                            }

                            if (i == Math.Abs(j))
                            {
                                if (j >= 0)
                                {
                                    break;
                                }
                                else
                                {
                                    x = x.Substring(0, x.IndexOf(XUid2, StringComparison.Ordinal));
                                    GetValue(i, isBinaryAttachment, x);
                                    break;
                                }
                            }
                        }
                    }
                    else
                    {
                        // Steps back so the caller's loop reaches the boundary line itself.
                        i--;
                        break;
                    }

                    // Marker lines that are not the last one are kept as ordinary body text.
                    GetValue(i, isBinaryAttachment, x);
                }
                else
                {
                    _hardEndOfMsg = true;
                    break;
                }
            }
        }

        /// <summary>
        /// Adds one body line to the text body or to the nested-message lines. For a binary part,
        /// the first line also records its start offset in MessageChars.
        /// </summary>
        private void GetValue(int i, bool isBinaryAttachment, String line)
        {
            if (!_isMessageRFC822Section)
            {
                _contentString.AppendLine(line);
            }
            else
            {
                if (_contentMessageRFC822 == null)
                {
                    _contentMessageRFC822 = new ArrayList();
                }
                _contentMessageRFC822.Add(line);
            }
            if (isBinaryAttachment && _startPositionBinaryData == null && MessageChars != null)
            {
                _startPositionBinaryData = MessageLinesPositions[i];
            }
        }

        /// <summary>
        /// Reads a part's headers into content, starting at the boundary line at i and leaving i on
        /// the last header line read. Header lines are read when the message is not plain text,
        /// when an attachment's collected header is still empty, or when the line contains
        /// "=_NextPart". Otherwise, fields come from the message and the collected header.
        /// </summary>
        private void ProcessHeaderData(ref int i, string line, IMAPMessageContent content)
        {
            bool needHeaderProcessing = (_isAttachment && _attachmentMessageHeader.IsEmpty) ||
                                        ((!string.IsNullOrEmpty(line)) && line.Contains("=_NextPart"));
            if (_imap != null)
            {
                _imap.Log(IMAPBase.LogTypeEnum.INFO, string.Format("ProcessHeaderData _plainText - {0}", _plainText));
                _imap.Log(IMAPBase.LogTypeEnum.INFO, string.Format("ProcessHeaderData needHeaderProcessing - {0}", needHeaderProcessing));
                _imap.Log(IMAPBase.LogTypeEnum.INFO, string.Format("ProcessHeaderData needHeaderProcessing - {0}", needHeaderProcessing));
                _imap.Log(IMAPBase.LogTypeEnum.INFO, string.Format("ProcessHeaderData xline {1}. {0}", line, i));
            }
            if ((!_plainText) || needHeaderProcessing)
            {
                // If the starting line is empty, no header lines are read at all.
                while (!string.IsNullOrEmpty(line))
                {
                    line = _requestResult[++i].ToString();

                    if (line.ToLower().Contains("boundary="))
                    {
                        // A nested multipart header adds its boundary, so its inner parts are
                        // found later.
                        GetNewBoundary(line);
                    }
                    if (_imap != null)
                    {
                        _imap.Log(IMAPBase.LogTypeEnum.INFO, string.Format("ProcessHeaderData lie {1}. {0}", line, i));
                    }
                    if (needHeaderProcessing)
                    {
                        if (_attachmentMessageHeader == null)
                        {
                            _attachmentMessageHeader = new AttachmentMessageHeader();
                        }
                        // Each ';'-separated piece is fed to the header collector on its own, so
                        // parameters such as charset= land in their own fields.
                        string[] lineParts = line.Split(';');

                        for (int il = 0; il < lineParts.Length; il++)
                        {
                            string linePart = lineParts[il];
                            ProcessMessageAttachmentHeader(linePart, _attachmentMessageHeader);
                        }
                    }

                    // Each name/value pair sets the content property of the same name, with dashes
                    // removed and case ignored, and the value trimmed. "Content-Type: text/plain"
                    // sets ContentType to "text/plain". ContentDescription is left alone once a
                    // file name is known.
                    foreach (KeyValuePair<string, string> pair in GetNameValue(line))
                    {
                        PropertyInfo[] properties = content.GetType().GetProperties();
                        for (int z = 0; z < properties.Length; z++)
                        {
                            PropertyInfo property = properties[z];
                            if (property.Name.ToLower().Equals(pair.Key.ToLower()))
                            {
                                if (!(!string.IsNullOrEmpty(content.ContentFilename) &&
                                    property.Name.ToLower().Equals("contentdescription")))
                                {
                                    property.SetValue(content, pair.Value.Trim(), null);
                                    break;
                                }
                            }
                        }
                        if (pair.Key.ToLower().Contains("charset"))
                        {
                            // Any key containing "charset" also sets Charset, using the untrimmed
                            // value.
                            content.Charset = pair.Value;
                        }
                    }
                    ParseNameOfAttachment(line, content);
                    // Header reading stops when the next two lines are both empty, or when fewer
                    // than three lines follow i; with 10 lines and i at 7, 9 < 9 fails and reading
                    // stops.
                    if (i + 2 < _requestResult.Count - 1)
                    {
                        string s1 = _requestResult[i + 1].ToString();
                        string s2 = _requestResult[i + 2].ToString();
                        if (((s1.Equals("")) && (s2.Equals(""))))
                        {
                            break;
                        }
                    }
                    else
                    {
                        break;
                    }
                }
            }
            else
            {
                // Plain text without header processing: the message's type comes first, and fields
                // from the collected header override it where set.
                content.ContentType = _message.ContentType;
                if (_attachmentMessageHeader != null)
                {
                    if (string.IsNullOrEmpty(content.ContentTransferEncoding) && !string.IsNullOrEmpty(_attachmentMessageHeader.ContentTransferEncoding))
                    {
                        content.ContentTransferEncoding = _attachmentMessageHeader.ContentTransferEncoding;
                    }
                    if (!string.IsNullOrEmpty(_attachmentMessageHeader.ContentDisposition))
                    {
                        content.ContentDisposition = _attachmentMessageHeader.ContentDisposition;
                    }
                    if (!string.IsNullOrEmpty(_attachmentMessageHeader.ContentType))
                    {
                        content.ContentType = _attachmentMessageHeader.ContentType;
                    }
                    if (!string.IsNullOrEmpty(_attachmentMessageHeader.Filename))
                    {
                        content.ContentFilename = _attachmentMessageHeader.Filename;
                    }
                }
            }
            // Attachment parts default to "attachment" disposition. A part with no id, file name
            // or description is named after the collected subject, or LastSubject, plus an
            // extension chosen from its type.
            if (_isAttachment)
            {
                if (string.IsNullOrEmpty(content.ContentDisposition))
                {
                    content.ContentDisposition = "attachment";
                    if (string.IsNullOrEmpty(content.ContentId) && string.IsNullOrEmpty(content.ContentFilename) &&
                        string.IsNullOrEmpty(content.ContentDescription))
                    {
                        string extension =
                            GetAttachmentExtension(!string.IsNullOrEmpty(content.ContentType)
                                                       ? content.ContentType
                                                       : _attachmentMessageHeader.ContentType);
                        content.ContentFilename =
                            (!string.IsNullOrEmpty(_attachmentMessageHeader.Subject)
                                 ? _attachmentMessageHeader.Subject
                                 : LastSubject) + extension;
                    }
                }
                // Type and encoding missing from the part's own headers are taken from the
                // collected header.
                if (string.IsNullOrEmpty(content.ContentType))
                {
                    if (!string.IsNullOrEmpty(_attachmentMessageHeader.ContentType))
                    {
                        content.ContentType = _attachmentMessageHeader.ContentType;
                    }
                }
                if (string.IsNullOrEmpty(content.ContentTransferEncoding))
                {
                    if (!string.IsNullOrEmpty(_attachmentMessageHeader.ContentTransferEncoding))
                    {
                        content.ContentTransferEncoding = _attachmentMessageHeader.ContentTransferEncoding;
                    }
                }
            }
        }

        /// <summary>
        /// Takes a file name from this line, else from the collected header. Setting a name clears
        /// the description, which ProcessHeaderData then no longer overwrites.
        /// </summary>
        private void ParseNameOfAttachment(String line, IMAPMessageContent content)
        {
            string attachmentName = ParseAttachmentFilename(line);

            if (string.IsNullOrEmpty(attachmentName) && _attachmentMessageHeader != null && !string.IsNullOrEmpty(_attachmentMessageHeader.Filename))
            {
                attachmentName = _attachmentMessageHeader.Filename;
            }
            if (!string.IsNullOrEmpty(attachmentName))
            {
                content.ContentFilename = attachmentName;
                content.ContentDescription = null;
            }
        }

        /// <summary>
        /// Works as a small state machine across lines. A line holding filename= or name= only
        /// starts collecting and returns null. Encoded-word lines, or lines inside an unclosed
        /// quote, are appended. The name is returned on the first later line that does neither,
        /// after trimming. "filename=" is checked first because it also contains "name="; the
        /// tab-prefixed forms are tried before the plain ones.
        /// </summary>
        private string ParseAttachmentFilename(string line)
        {
            const string filenameStartString1 = "\tfilename=";
            const string filenameStartString2 = "\tname=";
            const string filenameStartString3 = "filename=";
            const string filenameStartString4 = "name=";

            // Check for filename
            if (line.Contains(filenameStartString3))
            {
                _startedParsingAttachementName = true;
                _finishedParsingAttachementName = false;
                int openingQuote = line.IndexOf(filenameStartString1);

                if (openingQuote != -1)
                {
                    line = GetCorrectLinePart(line, openingQuote);
                    openingQuote = line.IndexOf(filenameStartString1);

                    _attachementNameCollector =
                        IMAP.Decode(line.Substring(openingQuote + filenameStartString1.Length,
                                                   line.Length - filenameStartString1.Length - openingQuote));
                }
                else
                {
                    openingQuote = line.IndexOf(filenameStartString3);
                    line = GetCorrectLinePart(line, openingQuote);
                    openingQuote = line.IndexOf(filenameStartString3);

                    _attachementNameCollector =
                        IMAP.Decode(line.Substring(openingQuote + filenameStartString3.Length,
                                                   line.Length - filenameStartString3.Length - openingQuote));
                }
            }
            // Start collecting for next lines if necessary
            else if (line.Contains(filenameStartString4))
            {
                _startedParsingAttachementName = true;
                _finishedParsingAttachementName = false;
                int openingQuote = line.IndexOf(filenameStartString2);

                if (openingQuote != -1)
                {
                    line = GetCorrectLinePart(line, openingQuote);
                    openingQuote = line.IndexOf(filenameStartString2);

                    _attachementNameCollector =
                        IMAP.Decode(line.Substring(openingQuote + filenameStartString2.Length,
                                                   line.Length - filenameStartString2.Length - openingQuote));
                }
                else
                {
                    openingQuote = line.IndexOf(filenameStartString4);
                    line = GetCorrectLinePart(line, openingQuote);
                    openingQuote = line.IndexOf(filenameStartString4);

                    _attachementNameCollector =
                        IMAP.Decode(line.Substring(openingQuote + filenameStartString4.Length,
                                                   line.Length - filenameStartString4.Length - openingQuote));
                }
            }
            else
            {
                // Check if we should keep collecting
                if ((line.Trim().StartsWith("=?")) || (line.Trim().StartsWith("\"=?")) ||
                    (_attachementNameCollector != null && _attachementNameCollector.Trim().StartsWith("\"") &&
                     !_attachementNameCollector.Trim().EndsWith("\"")))
                {
                    // Collection ends once the gathered text contains ';'; the name is returned on
                    // a later line.
                    if (_startedParsingAttachementName && !_finishedParsingAttachementName)
                    {
                        if (line.Trim().StartsWith("=?") || line.Trim().StartsWith("\"=?"))
                        {
                            _attachementNameCollector += IMAP.Decode(line.Trim());
                        }
                        else
                        {
                            _attachementNameCollector += line;
                        }

                        int quotIndex = _attachementNameCollector.IndexOf(";");

                        _finishedParsingAttachementName = (quotIndex != -1);
                        return null;
                    }
                }

                // Finished
                if (_startedParsingAttachementName)
                {
                    // Finishing: cut at the first ';', then strip one trailing and one leading
                    // quote, and reset the state. For example, "\"a.pdf\"; size=10" gives "a.pdf".
                    int quotingIndex = _attachementNameCollector.IndexOf(";");

                    if (quotingIndex != -1)
                    {
                        _attachementNameCollector = _attachementNameCollector.Substring(0, quotingIndex);
                    }

                    if (_attachementNameCollector.EndsWith("\""))
                    {
                        _attachementNameCollector = _attachementNameCollector.Substring(0,
                                                                                        _attachementNameCollector
                                                                                            .Length - 1);
                    }

                    if (_attachementNameCollector.StartsWith("\""))
                    {
                        _attachementNameCollector = _attachementNameCollector.Substring(1,
                                                                                        _attachementNameCollector
                                                                                            .Length - 1);
                    }

                    string result = _attachementNameCollector;

                    _attachementNameCollector = string.Empty;
                    _startedParsingAttachementName = false;
                    _finishedParsingAttachementName = false;

                    return result;
                }
            }
            return null;
        }

        /// <summary>
        /// Keeps the side of the first ';' that holds idx: the text before it when idx lies
        /// earlier, otherwise everything after it. For "attachment; filename=a.txt" with idx 12 the
        /// result is " filename=a.txt".
        /// </summary>
        private string GetCorrectLinePart(string line, int idx)
        {
            int pos = line.IndexOf(';');
            if (pos != -1)
            {
                if (pos > idx)
                {
                    line = line.Substring(0, pos);
                }
                else
                {
                    line = line.Substring(pos + 1, line.Length - pos - 1);
                }
            }
            return line;
        }

        /// <summary>
        /// Later checks win over earlier ones. Any other type, or none, gives ".txt";
        /// "multipart/mixed" gives ".msg" and "image/png" gives ".txt".
        /// </summary>
        private string GetAttachmentExtension(string contentType)
        {
            string result = "";
            if (!string.IsNullOrEmpty(contentType))
            {
                if (contentType.ToLower().Contains("text/plain"))
                {
                    result = ".txt";
                }
                if (contentType.ToLower().Contains("text/html"))
                {
                    result = ".htm";
                }
                if (contentType.ToLower().Contains("multipart/mixed"))
                {
                    result = ".msg";
                }
            }
            return result == "" ? ".txt" : result;
        }

        /// <summary>
        /// Adds the boundary= value from a header line with "--" in front, after removing empty
        /// placeholders. The value ends at the first quote, or else the first space, after its
        /// first character; otherwise it runs to the end of the line. Quotes are then removed and
        /// anything from ';' on is cut. "boundary=\"abc\"" and "boundary=abc; x=y" both give
        /// "--abc".
        /// </summary>
        private void GetNewBoundary(String line)
        {
            _boundaryList.RemoveAll(String.IsNullOrEmpty);
            string xline = (string) line;
            int boundaryIndex = xline.ToLower().IndexOf("boundary");
            if (boundaryIndex != -1)
            {
                string newBoundary = "--";
                int startBoundary = xline.IndexOf("=", boundaryIndex) + 1;
                int endBoundary = xline.Length > startBoundary ? xline.IndexOf("\"", startBoundary + 1) : -1;
                int endBoundary1 = xline.Length > startBoundary ? xline.IndexOf(" ", startBoundary + 1) : -1;
                if (endBoundary != -1)
                {
                    newBoundary += xline.Substring(startBoundary, endBoundary - startBoundary).Replace("\"", "");
                }
                else if (endBoundary1 != -1)
                {
                    newBoundary += xline.Substring(startBoundary, endBoundary1 - startBoundary).Replace("\"", "");
                }
                else
                {
                    newBoundary += xline.Substring(startBoundary).Replace("\"", "");
                }
                // Fix for outlook attachments of .eml files in msg
                if (newBoundary.Contains(";"))
                {
                    newBoundary = newBoundary.Substring(0, newBoundary.IndexOf(";"));
                }
                _boundaryList.Add(newBoundary);
            }
        }

        /// <summary>
        /// Matches the line's start, ignoring case, against header names and stores the rest of the
        /// original line, which still holds the separator; "Content-Type: text/plain" stores ":
        /// text/plain". Matching is by prefix alone. Returns true for a non-empty line while no
        /// real boundary is known, and such a line can also set the boundary.
        /// </summary>
        private bool ProcessMessageAttachmentHeader(String line, AttachmentMessageHeader attachmentMessageHeader)
        {
            string currentLine = line.ToLower();
            if (_imap != null)
            {
                _imap.Log(IMAPBase.LogTypeEnum.INFO,
                    string.Format("ProcessMessageAttachmentHeader currentLine {0}", currentLine));
            }
            // An encoded-word line right after a subject header continues the subject.
            if ((currentLine.Trim().StartsWith("=?")) && (!string.IsNullOrEmpty(attachmentMessageHeader.LastProcessedHeader))
                    && (attachmentMessageHeader.LastProcessedHeader.Equals("subject")))
            {
                attachmentMessageHeader.Subject += IMAP.Decode(line);
                if (_imap != null)
                {
                    _imap.Log(IMAPBase.LogTypeEnum.INFO,
                        string.Format("ProcessMessageAttachmentHeader attachmentMessageHeader.Subject {0}",
                            attachmentMessageHeader.Subject));
                }
            }
            if (currentLine.StartsWith("from"))
            {
                attachmentMessageHeader.From = line.Substring("from".Length);
                attachmentMessageHeader.LastProcessedHeader = "from";
                if (_imap != null)
                {
                    _imap.Log(IMAPBase.LogTypeEnum.INFO,
                        string.Format("ProcessMessageAttachmentHeader attachmentMessageHeader.From {0}",
                            attachmentMessageHeader.From));
                }
            }
            if (currentLine.StartsWith("to"))
            {
                attachmentMessageHeader.To = line.Substring("to".Length);
                attachmentMessageHeader.LastProcessedHeader = "to";
                if (_imap != null)
                {
                    _imap.Log(IMAPBase.LogTypeEnum.INFO,
                        string.Format("ProcessMessageAttachmentHeader attachmentMessageHeader.To {0}",
                            attachmentMessageHeader.To));
                }
            }
            if (currentLine.StartsWith("date"))
            {
                attachmentMessageHeader.Date = line.Substring("date".Length);
                attachmentMessageHeader.LastProcessedHeader = "date";
            }
            if (currentLine.StartsWith("subject"))
            {
                attachmentMessageHeader.Subject = IMAP.Decode(line.Substring("subject".Length));
                attachmentMessageHeader.LastProcessedHeader = "subject";
                if (_imap != null)
                {
                    _imap.Log(IMAPBase.LogTypeEnum.INFO,
                        string.Format("ProcessMessageAttachmentHeader attachmentMessageHeader.Subject {0}",
                            attachmentMessageHeader.Subject));
                }
            }
            if (currentLine.StartsWith("content-type"))
            {
                attachmentMessageHeader.ContentType = line.Substring("content-type".Length);
                attachmentMessageHeader.LastProcessedHeader = "content-type";
                if (_imap != null)
                {
                    _imap.Log(IMAPBase.LogTypeEnum.INFO,
                        string.Format("ProcessMessageAttachmentHeader attachmentMessageHeader.ContentType {0}",
                            attachmentMessageHeader.ContentType));
                }
            }
            if (currentLine.StartsWith("content-disposition"))
            {
                attachmentMessageHeader.ContentDisposition = line.Substring("content-disposition".Length);
                attachmentMessageHeader.LastProcessedHeader = "content-disposition";
                if (_imap != null)
                {
                    _imap.Log(IMAPBase.LogTypeEnum.INFO,
                        string.Format("ProcessMessageAttachmentHeader attachmentMessageHeader.ContentDisposition {0}",
                            attachmentMessageHeader.ContentDisposition));
                }
            }
            if (currentLine.StartsWith("content-transfer-encoding"))
            {
                attachmentMessageHeader.ContentTransferEncoding = line.Substring("content-transfer-encoding".Length);
                attachmentMessageHeader.LastProcessedHeader = "content-transfer-encoding";
                if (_imap != null)
                {
                    _imap.Log(IMAPBase.LogTypeEnum.INFO,
                        string.Format("ProcessMessageAttachmentHeader attachmentMessageHeader.ContentTransferEncoding {0}",
                            attachmentMessageHeader.ContentTransferEncoding));
                }
            }
            if (currentLine.StartsWith("charset"))
            {
                // The whole line is kept; GetCharset later pulls out the value after "charset=".
                attachmentMessageHeader.Charset = line;
                attachmentMessageHeader.LastProcessedHeader = "charset";
                if (_imap != null)
                {
                    _imap.Log(IMAPBase.LogTypeEnum.INFO,
                        string.Format("ProcessMessageAttachmentHeader attachmentMessageHeader.Charset {0}",
                            attachmentMessageHeader.Charset));
                }
            }

            // Filename state advances on every line passed here, even on lines that match no
            // header.
            string attachmentFilename = ParseAttachmentFilename(line);
            if (!String.IsNullOrEmpty(attachmentFilename))
            {
                attachmentMessageHeader.Filename = attachmentFilename;
                attachmentMessageHeader.LastProcessedHeader = "filename";
            }

            bool setWithinSection = false;
            if (!String.IsNullOrEmpty(line))
            {
                // Only the first boundary line found before any section replaces the placeholder;
                // CheckBoundaryUsage then drops it if no line carries it.
                if (_boundaryList.Count == 0 || (_boundaryList.Count == 1 && String.IsNullOrEmpty(_boundaryList[0])))
                {
                    if ((line.ToLower().Contains("boundary")))
                    {
                        _boundaryList.Clear();
                        GetNewBoundary(line);
                        CheckBoundaryUsage();
                    }

                    setWithinSection = true;
                }
            }
            return setWithinSection;
        }

        /// <summary>
        /// Returns an empty string when the text has no "charset=" in any case. The search ignores
        /// case, but the value keeps its case and any quotes.
        /// </summary>
        private string GetCharset(string charsetData)
        {
            string charset = string.Empty;
            if (!string.IsNullOrEmpty(charsetData) && charsetData.ToLower().Contains("charset="))
            {
                const string charsetStart = "charset=";

                int start = charsetData.ToLower().IndexOf(charsetStart) + charsetStart.Length;
                if (start > 0)
                {
                    // The value runs up to the next ";" or, if there is none, to the end. For
                    // example, "text/plain; Charset=utf-8; x" gives "utf-8"; the name is found
                    // in any case.
                    int end = charsetData.IndexOf(";", start) - start;
                    if (end > 0)
                    {
                        charset = charsetData.Substring(start, end);
                    }
                    else
                    {
                        charset = charsetData.Substring(start);
                    }
                }
            }
            return charset;
        }

        /// <summary>
        /// An empty entry matches only an empty line; any other entry matches any line that
        /// contains it, so boundary "--abc" also matches "--abc--".
        /// </summary>
        private bool ListContainsString(List<string> source, string str)
        {
            foreach (string s in source)
            {
                if (s.Equals(""))
                {
                    if (str.Equals(""))
                    {
                        return true;
                    }
                    continue;
                }

                if (str.Contains(s))
                {
                    return true;
                }
            }

            return false;
        }

        #region Static methods

        /// <summary>
        /// Splits on ';' and takes each piece's name before ':' or, failing that, before '=', with
        /// dashes removed and the name trimmed. A name repeated with ':' makes Dictionary.Add
        /// throw; a name repeated with '=' keeps its first value. "Content-Type: text/plain;
        /// charset=utf-8" gives ContentType and charset.
        /// </summary>
        private static Dictionary<String, String> GetNameValue(String s)
        {
            Dictionary<String, String> result = new Dictionary<string, string>();
            foreach (String pair in s.Split(';'))
            {
                int index = pair.IndexOf(":");
                if (index != -1)
                {
                    String name = pair.Substring(0, index).Replace("-", "").Trim();
                    String value = pair.Substring(index + 1, pair.Length - index - 1);
                    result.Add(name, value);
                }
                else
                {
                    index = pair.IndexOf("=");
                    if (index != -1)
                    {
                        String name = pair.Substring(0, index).Replace("-", "").Trim();
                        String value = pair.Substring(index + 1, pair.Length - index - 1);
                        if (!result.ContainsKey(name))
                        {
                            result.Add(name, value);
                        }
                    }
                }
            }
            return result;
        }

        private static byte[] GetBytesFromMultipartBase64(string str)
        {
            List<byte> result = new List<byte>();

            // Blocks are split at blank lines and each is decoded alone. Convert.FromBase64String
            // skips the single line breaks inside a block and throws FormatException on an invalid
            // block, which AddBodyPart catches.
            foreach (string s in str.Split(new string[] { "\r\n\r\n" }, StringSplitOptions.RemoveEmptyEntries))
            {
                result.AddRange(Convert.FromBase64String(s));
            }

            return result.ToArray();
        }

        #endregion

        #endregion
    }
}
