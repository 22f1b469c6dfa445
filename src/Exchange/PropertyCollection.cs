using System;
using System.Collections.Generic;

namespace talnerex.SPS.MailServers.Exchange
{
    /// <summary>
    /// The properties of a resource.
    /// </summary>
    public class PropertyCollection : List<Property>
    {
        /// <summary>
        /// Finds the property with the given name and value type. Names match ignoring case, as
        /// the hexadecimal MAPI tags may be written in either case.
        /// </summary>
        public bool TryGetProperty<T>(string name, out Property<T> property)
        {
            property = Find(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase)) as Property<T>;
            return property != null;
        }
    }
}
