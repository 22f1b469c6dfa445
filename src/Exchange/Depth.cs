namespace talnerex.SPS.MailServers.Exchange
{
    /// <summary>
    /// The WebDAV Depth header: how far below a folder a request reaches.
    /// </summary>
    public enum Depth
    {
        /// <summary>
        /// Depth: 0, the resource only.
        /// </summary>
        Zero,
        /// <summary>
        /// Depth: 1, the resource and its immediate children.
        /// </summary>
        One,
        /// <summary>
        /// Depth: infinity, the resource and all below it.
        /// </summary>
        Infinity
    }
}
