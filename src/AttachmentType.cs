namespace talnerex.SPS.MailServers
{
    /// <summary>
    /// Defines the <see cref="Attachment"/> types.
    /// </summary>
    public abstract class AttachmentType
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AttachmentType"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="content">The content.</param>
        /// <param name="contentId">The content id.</param>
        /// <param name="contentLocation">The content location.</param>
        public AttachmentType(string name, byte[] content, string contentId, string contentLocation)
        { }
    }
}
