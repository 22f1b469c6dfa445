/*
 * Tests small shared helpers one at a time. They cover looking up a file extension for a content
 * type in the Windows registry, writing a string to a file with one byte per character, converting
 * a byte size to megabytes, picking the mailbox address for a connection, spotting auto-reply
 * headers, and reading the robot setting through its provider. Tests that touch the registry, a
 * temp file or the global configuration undo their change in finally.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using Microsoft.Win32;
using talnerex.SPS.MailServers;
using talnerex.SPS.MailServers.IMAP.Client;
using talnerex.SPS.Utility.GlobalConfiguration;
using Xunit;

namespace MailServers.Tests
{
    public class HelperTests
    {
        [Fact]
        public void RegistryExtensionResolver_ReadsExtensionOfContentType()
        {
            // A fresh GUID suffix gives a content type that no existing registry entry can use, so
            // the lookup sees only the key made here.
            string type = "application/x-test-" + Guid.NewGuid().ToString("N");
            string key = @"MIME\Database\Content Type\" + type;
            using (RegistryKey created = Registry.ClassesRoot.CreateSubKey(key))
            {
                created.SetValue("Extension", ".tst");
            }
            try
            {
                var resolver = new RegistryExtensionResolver();
                Assert.Equal(".tst", resolver.GetExtension(type));
                // A type with no registry key yields an empty string, not null.
                Assert.Equal("", resolver.GetExtension(type + "-unknown"));
            }
            finally
            {
                Registry.ClassesRoot.DeleteSubKeyTree(key);
            }
        }

        [Fact]
        public void WriteToFile_WritesOneBytePerChar()
        {
            string path = Path.GetTempFileName();
            try
            {
                FileHelper.WriteToFile(path, "A\u00e9\u0141");
                // The third character lies above 0xFF, and the test expects it to come out as
                // 0x41, the same byte as 'A'; reading back therefore gives "AéA".
                Assert.Equal(new byte[] { 0x41, 0xE9, 0x41 }, File.ReadAllBytes(path));
                Assert.Equal("A\u00e9A", Helper.NeutralEncoding.GetString(File.ReadAllBytes(path)));
            }
            finally
            {
                FileHelper.SafeDeleteFile(path);
            }
            // SafeDeleteFile must have removed the file by the time the finally block ends.
            Assert.False(File.Exists(path));
        }

        [Fact]
        public void ConvertMimeSizeToMb_GivesMegabytesAndZeroForNoSize()
        {
            // 524288 bytes is half of 1048576, so 0.5 MB; a negative size such as -1 gives 0.
            Assert.Equal(0.5, Helper.ConvertMimeSizeToMb(524288));
            Assert.Equal(0, Helper.ConvertMimeSizeToMb(-1));
        }

        /// <summary>
        /// The address is kept when the user name has no domain, or when its domain matches the
        /// address's domain ignoring case (CORP against corp); a different domain gives null.
        /// </summary>
        [Theory]
        [InlineData("user", "box@corp.com", "box@corp.com")]
        [InlineData("box@corp.com", "BOX@corp.com", "BOX@corp.com")]
        [InlineData("user@CORP.com", "box@corp.com", "box@corp.com")]
        [InlineData("user@other.com", "box@corp.com", null)]
        public void GetMailAddress_KeepsAddressOnlyForUserOfSameDomain(string user, string mail, string expected)
        {
            var connection = new Connection { Credential = new Credential(user, "pw", AuthenticationType.Ntlm), MailAddress = mail };
            Assert.Equal(expected, Helper.GetMailAddress(connection));
        }

        [Fact]
        public void IsAutoReply_RecognisesTheThreeHeaders()
        {
            Assert.True(Helper.IsAutoReply(new Dictionary<string, string[]> { { "auto-submitted", new[] { "Auto-Replied" } } }));
            Assert.False(Helper.IsAutoReply(new Dictionary<string, string[]> { { "auto-submitted", new[] { "auto-generated" } } }));
            Assert.True(Helper.IsAutoReply(new Dictionary<string, string[]> { { "X-Autorespond", new[] { "" } } }));
            Assert.True(Helper.IsAutoReply(new Dictionary<string, string[]> { { "X-Autoreply", new[] { "yes" } } }));
            Assert.False(Helper.IsAutoReply(new Dictionary<string, string[]>()));
        }

        [Fact]
        public void GlobalRobotSettingIsReadOnEachCall()
        {
            // The provider is created before the setting changes, so passing both asserts shows it
            // reads the global value on every access instead of keeping a copy.
            var provider = new GlobalConfigurationEmailRobotConfigurationProvider();
            var robot = GlobalConfigurationProvider.Instance.EMailRobotConfiguration;
            bool before = robot.StoreAttachedMailsAsMsg;
            try
            {
                robot.StoreAttachedMailsAsMsg = true;
                Assert.True(provider.StoreAttachedMailsAsMsg);
                robot.StoreAttachedMailsAsMsg = false;
                Assert.False(provider.StoreAttachedMailsAsMsg);
            }
            finally
            {
                robot.StoreAttachedMailsAsMsg = before;
            }
        }
    }
}
