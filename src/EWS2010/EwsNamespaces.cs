namespace talnerex.SPS.MailServers
{
    /// <summary>
    /// XML namespaces of the Exchange web service (EWS) messages and types, shared by the 2007 and
    /// 2010 proxies.
    /// </summary>
    internal static class EwsNamespaces
    {
        public const string Messages = "http://schemas.microsoft.com/exchange/services/2006/messages";

        public const string Types = "http://schemas.microsoft.com/exchange/services/2006/types";

        public const string GetAttachmentAction = Messages + "/GetAttachment";
    }
}
