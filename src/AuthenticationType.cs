namespace talnerex.SPS.MailServers
{
    /// <summary>
    /// How a <see cref="Credential"/> logs on to the server.
    /// </summary>
    public enum AuthenticationType
    {
        /// <summary>
        /// Windows integrated logon; the credential goes with every request.
        /// </summary>
        Ntlm,
        /// <summary>
        /// The forms logon page of the gateway; its cookies go with every request.
        /// </summary>
        Formbased
    }
}
