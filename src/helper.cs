using System;
using System.Collections.Generic;
using System.Security.Permissions;
using System.Text;
using talnerex.SPS.MailServers.IMAP;

namespace talnerex.SPS.MailServers
{
    public static class Helper
    {
        /// <summary>
        /// Message class compared against items to recognise out-of-office templates.
        /// </summary>
        public static readonly string OutOfOfficeMessageClass = "IPM.Note.Rules.OofTemplate.Microsoft";
        public static readonly string UndeliverableMessageClass = "REPORT.IPM.Note.NDR";

        private static Encoding _neutralEncoding;

        public static Encoding NeutralEncoding
        {
            get
            {
                // Lazy creation is not locked, so two threads may each build an instance; the
                // encoding holds no state, so either works.
                return _neutralEncoding ?? (_neutralEncoding = new NeutralByteEncoding());
            }
        }

        private class NeutralByteEncoding : Encoding
        {
            [SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.Infrastructure)]
            public override int GetByteCount(char[] chars, int index, int count)
            {
                // One byte per char, so the count is the char count.
                return count;
            }

            [SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.Infrastructure)]
            public override int GetBytes(char[] chars, int charIndex, int charCount, byte[] bytes, int byteIndex)
            {
                for (int i = 0; i < charCount; i++)
                {
                    bytes[byteIndex + i] = (byte)chars[charIndex + i];
                }
                return charCount;
            }

            [SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.Infrastructure)]
            public override int GetCharCount(byte[] bytes, int index, int count)
            {
                return count;
            }

            [SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.Infrastructure)]
            public override int GetChars(byte[] bytes, int byteIndex, int byteCount, char[] chars, int charIndex)
            {
                for (int i = 0; i < byteCount; i++)
                {
                    chars[charIndex + i] = (char)bytes[byteIndex + i];
                }
                return byteCount;
            }

            [SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.Infrastructure)]
            public override int GetMaxByteCount(int charCount)
            {
                return charCount;
            }

            [SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.Infrastructure)]
            public override int GetMaxCharCount(int byteCount)
            {
                return byteCount;
            }
        }

        /// <summary>
        /// Converts the mail size from bytes to megabytes.
        /// </summary>
        /// <param name="mimeSize">Size of the mail in bytes.</param>
        /// <returns>Mail Size in megabytes.</returns>
        public static double ConvertMimeSizeToMb(double mimeSize)
        {
            // Zero or negative sizes give 0 instead of a negative value.
            if (mimeSize <= 0 )
                return 0;
            // 1 048 576 bytes give 1.0; 524 288 give 0.5.
            return mimeSize / (1024d * 1024d);
        }

        /// <summary>
        /// Gets the mail address from conection object.
        /// </summary>
        /// <param name="connection">The connection containing the mail address.</param>
        /// <returns></returns>
        public static string GetMailAddress(Connection connection)
        {
            string mailAddress = connection.MailAddress;
            string user = connection.Credential.Username;

            // Username must not be null here; the Credential constructor makes null into an empty
            // string.
            int indexOfUser = user.IndexOf('@');
            if (indexOfUser < 0) //No domain on user property
                return mailAddress; //Asume our connection has the domain

            if (user.Equals(mailAddress, StringComparison.InvariantCultureIgnoreCase)) //user and mail are equals
                return mailAddress; //Asume our connection has the domain

            // A mail address without '@' makes IndexOf return -1, so the whole address is taken as
            // its domain.
            string mailDomain = mailAddress.Substring(mailAddress.IndexOf('@') + 1);

            if (user.Substring(indexOfUser + 1).Equals(mailDomain, StringComparison.InvariantCultureIgnoreCase)) //domain are equals
                return mailAddress; //Asume our connection has the domain
            
            // Null tells the caller that the user belongs to another domain than the mail address.
            return null; //Return null indicate that the mail address must be obtained from "http://schemas.microsoft.com/exchange/submission-reply-to"
        }

        public static bool IsAutoReply(IDictionary<string, string[]> headers)
        {
            string autoSubmitted;
            // Auto-submitted is compared without case; the other two headers count by presence
            // alone, whatever their value.
            if ((TryGetValue(headers, "auto-submitted", out autoSubmitted) && autoSubmitted.Equals("auto-replied", StringComparison.OrdinalIgnoreCase))
                || headers.ContainsKey("X-Autorespond") || headers.ContainsKey("X-Autoreply"))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Tries the get value.
        /// </summary>
        /// <param name="dict">The dict.</param>
        /// <param name="key">The key.</param>
        /// <param name="entry">The entry.</param>
        /// <returns></returns>
        internal static bool TryGetValue(IDictionary<string, string[]> dict, string key, out string entry)
        {
            string[] values;
            // Only the first value counts; a present key with a null or empty array reads as
            // missing.
            if (dict.TryGetValue(key, out values) && values != null && values.Length > 0)
            {
                entry = values[0];
                return true;
            }
            entry = null;
            return false;
        }
    }
}
