// Stand-in replacing MailBee.NET's MailBee.Mime.EmailAddress and EmailAddressCollection, written from their callers in src.
using MimeKit;

namespace MailBee.Mime
{
    /// <summary>
    /// One address of a mail header.
    /// </summary>
    public class EmailAddress
    {
        private readonly MailboxAddress _address;

        internal EmailAddress(MailboxAddress address)
        {
            _address = address;
        }

        /// <summary>
        /// The address as a header shows it, e.g. "Ann" &lt;ann@example.com&gt;; empty when there is none.
        /// </summary>
        public string AsString => _address?.ToString() ?? "";
    }

    /// <summary>
    /// The addresses of one mail header (To, Cc).
    /// </summary>
    public class EmailAddressCollection
    {
        private readonly InternetAddressList _addresses;

        internal EmailAddressCollection(InternetAddressList addresses)
        {
            _addresses = addresses;
        }

        public int Count => _addresses.Count;

        /// <summary>
        /// The addresses as a header shows them, separated by commas.
        /// </summary>
        public string AsString => _addresses.ToString();
    }
}
