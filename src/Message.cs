using System.Collections.Generic;

namespace talnerex.SPS.MailServers
{
    /// <summary>
    /// A mail and the attachments it carries.
    /// </summary>
    public class Message
    {
        private readonly List<IAttachment> _attachments = new List<IAttachment>();

        public List<IAttachment> Attachments
        {
            get { return _attachments; }
        }
    }
}
