// Temporary, issue 5 phase A only: the type Item.cs names, until src/AttachmentCollection.cs (which needs the
// RFC 822 parser of issue 4) comes into the build in phase B; this file is deleted then.
using System;

namespace talnerex.SPS.MailServers
{
    public class AttachmentCollection
    {
        internal AttachmentCollection(Uri url, Connection connection)
        {
        }
    }
}
