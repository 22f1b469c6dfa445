using System;
using System.Collections.Generic;
using talnerex.SPS.MailServers.Exchange;

namespace talnerex.SPS.MailServers
{
    /// <summary>
    /// Finds the items below a folder with a WebDAV SEARCH, loading the given properties.
    /// </summary>
    public class Searcher : ObjectBase
    {
        /// <summary>
        /// The Exchange SQL traversal of each <see cref="SearchScope"/>, by its numeric value.
        /// </summary>
        private static readonly string[] Traversals = { "shallow", "deep", "hierarchical", "softdeleted" };

        private readonly string[] _PropertiesToLoad;

        internal Searcher(Uri url, Connection connection, string[] propertiesToLoad) :
            base(url, connection)
        {
            _PropertiesToLoad = propertiesToLoad ?? new string[0];
        }

        /// <summary>
        /// Runs the search over the folder and returns the items found, with the properties to
        /// load that they have.
        /// </summary>
        public List<Item> FindAll(SearchScope scope)
        {
            string columns = _PropertiesToLoad.Length == 0 ? "DAV:href" : string.Join("\", \"", _PropertiesToLoad);
            string sql = string.Format("SELECT \"{0}\" FROM SCOPE('{1} traversal of \"{2}\"')", columns, Traversals[(int)scope], Url.AbsoluteUri);

            List<Item> items = new List<Item>();
            foreach (PropertyContainer container in Methods.Search(Url, sql))
            {
                items.Add(new Item(container.Url, Connection, container.Properties));
            }
            return items;
        }
    }
}
