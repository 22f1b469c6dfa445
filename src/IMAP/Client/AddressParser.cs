using System;
using System.Collections.Generic;

namespace talnerex.SPS.MailServers.IMAP.Client
{
    public static class AddressParser
    {
        public static List<EmailAddress> ParseAddresses(string s)
        {
            s = IMAP.Decode(s);
            var result = new List<EmailAddress>();
            // RFC2822 defines many grammars for addresses, so parsing is quite
            // difficult. The following implementation is tolerant to wrong
            // submitted strings, mainly wrong designed recepients list, and tries
            // to parse them as righ as it can, it searchs somehow between commas to
            // get all the submitted addresses and some items with wrong format (I'm
            // not constructing a standard compilant gramar compilant, because some
            // servers returns invalid address formats, but they returns a parsable one)
            string delimiter = s.IndexOf(">") == -1 ? "," : ">,";
            // With ">," as delimiter the split consumes each closing bracket, so "A <a@x>, B
            // <b@y>" yields "A <a@x" and " B <b@y>"; ParseAddress copes with the missing ">".
            string[] ss = s.Split(new[] { delimiter }, StringSplitOptions.None);
            if (ss.Length > 1)
            {
                foreach (string item in ss)
                {
                    result.Add(ParseAddress(item));
                }
            }
            else
            {
                result.Add(ParseAddress(s));
            }

            return result;
        }

        public static EmailAddress ParseAddress(string s)
        {
            var result = new EmailAddress();
            s = s.Trim();

            string name, address;
            if (!ProcessAddressWithQuotedName(s, out name, out address))
            {
                ProcessAddressWithoutQuotedName(s, out name, out address);
            }

            // Extract address part
            int idxOpen = address.IndexOf("<");
            int idxClose = address.IndexOf(">");
            if (idxOpen >= 0 && idxClose >= 0)
            {
                result.Address = address.Substring(idxOpen + 1, idxClose - idxOpen - 1);
            }
            else
            {
                // Reached when a bracket is missing, for example an item whose ">" the split
                // removed, or a bare address with none.
                result.Address = address.Replace("<", "").Replace(">", "").Trim();
            }

            // Extract name part
            if (string.IsNullOrEmpty(name))
            {
                // Without a name, the address doubles as the display name.
                result.DisplayName = result.Address;
            }
            else
            {
                result.DisplayName = name.Trim();
            }

            // Cleanup
            result.Address = result.Address.Replace("\"", "").Trim();
            result.DisplayName = result.DisplayName.Replace("\"", "").Replace("<", "").Replace(">", "").Trim();

            return result;
        }

        private static bool ProcessAddressWithQuotedName(string s, out string name, out string address)
        {
            name = null;
            address = null;
            if (!s.StartsWith("\"")) return false;

            var lastChar = '"';
            var index = 0;
            for (var i = 1; i < s.Length; i++)
            {
                // A quote preceded by a backslash is escaped and does not end the name.
                if (s[i] == '"' && lastChar != '\\')
                {
                    index = i;
                    break;
                }

                lastChar = s[i];
            }

            // No closing quote found, so the caller falls back to splitting at "<".
            if (index > 0)
            {
                // Doubled backslashes are collapsed before escaped quotes are unescaped.
                name = s.Substring(1, index - 1)
                        .Replace("\\\\", "\\")
                        .Replace("\\\"", "\"");
                // The remainder after the closing quote, such as " <a@x>", still holds the
                // address.
                address = s.Substring(index + 1);
                return true;
            }

            return false;
        }

        private static void ProcessAddressWithoutQuotedName(string s, out string name, out string address)
        {
            name = null;
            address = s;
            var i = s.IndexOf("<");
            if (i >= 0)
            {
                name = s.Remove(i);
                address = s.Substring(i);
            }
        }
    }
}
