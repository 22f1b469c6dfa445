namespace talnerex.SPS.MailServers.IMAP.Client
{
    /// <summary>
    /// A mail address and the name shown for it.
    /// </summary>
    public class EmailAddress
    {
        public string Address { get; set; }

        public string DisplayName { get; set; }
    }
}
