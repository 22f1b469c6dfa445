namespace talnerex.SPS.MailServers.Exchange
{
    /// <summary>
    /// The WebDAV Overwrite header of a copy or move.
    /// </summary>
    public enum CopyOption
    {
        /// <summary>
        /// Overwrite: T, a resource at the destination is replaced.
        /// </summary>
        Overwrite,
        /// <summary>
        /// Overwrite: F, the request fails when the destination exists.
        /// </summary>
        DoNotOverwrite
    }
}
