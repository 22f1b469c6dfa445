using System;

namespace talnerex.SPS.MailServers.Exchange
{
    /// <summary>
    /// Groups of property names loaded along with the listed ones.
    /// </summary>
    [Flags]
    public enum DefaultProperties
    {
        None = 0,
        /// <summary>
        /// DAV:isfolder
        /// </summary>
        FolderInformation = 1,
        /// <summary>
        /// The security descriptor and access properties.
        /// </summary>
        SecurityInformation = 2
    }
}
