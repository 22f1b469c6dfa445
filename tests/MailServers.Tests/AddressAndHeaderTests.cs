/*
 * Checks how AddressParser.ParseAddresses splits and decodes address lists, and how
 * AttachmentMessageHeader prints itself and decides whether it is empty. The address tests assert
 * on the parsed Address and DisplayName values. The header tests assert on the rendered text and
 * on IsEmpty.
 */
using System.Linq;
using talnerex.SPS.MailServers.IMAP.Client;
using Xunit;

namespace MailServers.Tests
{
    public class AddressAndHeaderTests
    {
        [Fact]
        public void ParseAddresses_SplitsBracketedList()
        {
            // The comma inside the quoted name "Doe, John" must not split the list, and the quotes
            // are dropped from the display name.
            var list = AddressParser.ParseAddresses("Ann Lee <ann@corp.com>, \"Doe, John\" <john@corp.com>");
            Assert.Equal(new[] { "ann@corp.com", "john@corp.com" }, list.Select(a => a.Address));
            Assert.Equal(new[] { "Ann Lee", "Doe, John" }, list.Select(a => a.DisplayName));
        }

        /// <summary>
        /// The cases cover escaped quotes inside a quoted name, and a bracketed or padded bare
        /// address whose display name falls back to the address. They also cover RFC 2047 B and Q
        /// encoded words; in the Q case the two adjacent words join without the space between them,
        /// and the underscore becomes a space.
        /// </summary>
        [Theory]
        [InlineData("\"Say \\\"Hi\\\"\" <hi@corp.com>", "hi@corp.com", "Say Hi")]
        [InlineData("<box@corp.com>", "box@corp.com", "box@corp.com")]
        [InlineData(" box@corp.com ", "box@corp.com", "box@corp.com")]
        [InlineData("=?utf-8?B?SsO8cmdlbg==?= <j@corp.com>", "j@corp.com", "J\u00fcrgen")]
        [InlineData("=?iso-8859-1?Q?J=FCr?= =?iso-8859-1?Q?gen_M?= <j@corp.com>", "j@corp.com", "J\u00fcrgen M")]
        public void ParseAddress_ReadsQuotedBareAndEncodedForms(string text, string address, string name)
        {
            // Single() also asserts that each input yields exactly one address.
            EmailAddress parsed = AddressParser.ParseAddresses(text).Single();
            Assert.Equal(address, parsed.Address);
            Assert.Equal(name, parsed.DisplayName);
        }

        [Fact]
        public void ParseAddresses_SplitsBareListAtCommas()
        {
            var list = AddressParser.ParseAddresses("a@corp.com,b@corp.com");
            Assert.Equal(new[] { "a@corp.com", "b@corp.com" }, list.Select(a => a.Address));
            // With no name given, each display name is the address itself.
            Assert.Equal(new[] { "a@corp.com", "b@corp.com" }, list.Select(a => a.DisplayName));
        }

        [Fact]
        public void HeaderToString_ListsSetFieldsUnderEnglishLabels()
        {
            // Leading colons and spaces and trailing spaces are trimmed from values. Lines come
            // out in the order To, From, Subject whatever order they were set in, and ContentType
            // is not printed. Even an empty header yields the banner.
            var header = new AttachmentMessageHeader { From = ": Ann <ann@corp.com>", To = " bob@corp.com", Subject = ":Hi ", ContentType = "text/plain" };
            Assert.Equal("\r\n\r\n---------- Forwarded message ----------\r\nTo: bob@corp.com\r\nFrom: Ann <ann@corp.com>\r\nSubject: Hi\r\n\r\n",
                header.ToString());
            Assert.Equal("\r\n\r\n---------- Forwarded message ----------\r\n\r\n", new AttachmentMessageHeader().ToString());
        }

        [Fact]
        public void HeaderIsEmpty_IgnoresCharsetDispositionAndFilename()
        {
            var header = new AttachmentMessageHeader { Charset = "utf-8", ContentDisposition = "attachment", Filename = "a.txt" };
            // Charset, ContentDisposition and Filename do not count toward IsEmpty; setting
            // ContentTransferEncoding does.
            Assert.True(header.IsEmpty);
            header.ContentTransferEncoding = ": base64";
            Assert.False(header.IsEmpty);
        }
    }
}
