namespace talnerex.SPS.MailServers
{
    /// <summary>
    /// An attachment of a mail, whatever server or format it comes from.
    /// </summary>
    public interface IAttachment
    {
        string Name { get; }

        string CID { get; }

        string MimeType { get; }

        string ContentLocation { get; }

        /// <summary>
        /// Writes the attachment's content to the file at downloadLocation.
        /// </summary>
        bool Download(string downloadLocation);
    }
}
