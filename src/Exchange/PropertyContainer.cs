using System;
using System.Collections.Generic;

namespace talnerex.SPS.MailServers.Exchange
{
    /// <summary>
    /// One resource of a multistatus answer: its URL and properties.
    /// </summary>
    internal class PropertyContainer
    {
        internal PropertyContainer(Uri url, IEnumerable<Property> properties)
        {
            Url = url;
            Properties = properties;
        }

        public Uri Url { get; private set; }

        public IEnumerable<Property> Properties { get; private set; }
    }
}
