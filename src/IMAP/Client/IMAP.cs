using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace talnerex.SPS.MailServers.IMAP.Client
{
    /// <summary>
    /// The IMAP client's decoding helpers used by the mail parser.
    /// </summary>
    public class IMAP : IMAPBase
    {
        private static readonly Regex EncodedWord = new Regex(@"=\?([^?\s]+)\?([BbQq])\?([^?\s]*)\?=");

        /// <summary>
        /// Decodes the RFC 2047 encoded words in s; the whitespace between two adjacent encoded words is
        /// dropped and their bytes joined, so a character split across them survives. Words in an
        /// unknown charset and all other text stay as they are.
        /// </summary>
        public static string Decode(string s)
        {
            if (string.IsNullOrEmpty(s))
            {
                return s;
            }

            var result = new StringBuilder();
            var bytes = new List<byte>();
            Encoding pending = null;
            int last = 0;
            foreach (Match word in EncodedWord.Matches(s))
            {
                // RFC 2231 allows a language after "*", as in "utf-8*en".
                Encoding encoding = GetEncoding(word.Groups[1].Value.Split('*')[0]);
                if (encoding == null)
                {
                    continue;
                }

                string between = s.Substring(last, word.Index - last);
                bool adjacent = pending != null && between.Trim().Length == 0;
                if (!adjacent || !pending.Equals(encoding))
                {
                    if (pending != null)
                    {
                        result.Append(pending.GetString(bytes.ToArray()));
                    }
                    bytes.Clear();
                }
                if (!adjacent)
                {
                    result.Append(between);
                }

                string text = word.Groups[3].Value;
                bytes.AddRange(char.ToUpper(word.Groups[2].Value[0]) == 'B'
                    ? Convert.FromBase64String(text)
                    : DecodeQuotedPrintable(text.Replace('_', ' ')));
                pending = encoding;
                last = word.Index + word.Length;
            }

            if (pending != null)
            {
                result.Append(pending.GetString(bytes.ToArray()));
            }
            return result.Append(s.Substring(last)).ToString();
        }

        /// <summary>
        /// The encoding of a charset name, quotes and spaces trimmed; null when empty or unknown.
        /// </summary>
        public static Encoding GetEncoding(string charset)
        {
            string name = (charset ?? string.Empty).Trim(' ', '\t', '"', '\'');
            if (name.Length == 0)
            {
                return null;
            }

            try
            {
                return Encoding.GetEncoding(name);
            }
            catch (Exception e) when (e is ArgumentException || e is NotSupportedException)
            {
                return null;
            }
        }

        /// <summary>
        /// Decodes =XX escapes and drops soft line breaks ("=" before CRLF or LF); every other
        /// character gives its own low byte.
        /// </summary>
        public static byte[] DecodeQuotedPrintable(string s)
        {
            var bytes = new List<byte>(s.Length);
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] == '=')
                {
                    if (i + 1 < s.Length && s[i + 1] == '\n')
                    {
                        i++;
                        continue;
                    }
                    if (i + 2 < s.Length && s[i + 1] == '\r' && s[i + 2] == '\n')
                    {
                        i += 2;
                        continue;
                    }
                    if (i + 2 < s.Length && Uri.IsHexDigit(s[i + 1]) && Uri.IsHexDigit(s[i + 2]))
                    {
                        bytes.Add(Convert.ToByte(s.Substring(i + 1, 2), 16));
                        i += 2;
                        continue;
                    }
                }
                bytes.Add((byte)s[i]);
            }
            return bytes.ToArray();
        }

        /// <summary>
        /// Adds every parsed section that carries bytes to the message's attachments; text sections
        /// stay only in the parts list.
        /// </summary>
        public static void ProcessBodyParts(IMAPMessage message)
        {
            foreach (IMAPMessageContent part in message._bodyParts)
            {
                if (part.BinaryData != null)
                {
                    message.Attachments.Add(part);
                }
            }
        }
    }
}
