namespace talnerex.SPS.MailServers.Exchange.WebDAV.Request
{
    public enum ConnectionProtocol
    {
        /// <summary>
        /// http
        /// </summary>
        Default,
        /// <summary>
        /// https
        /// </summary>
        Secure
    }
}
