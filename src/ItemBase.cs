using System;
using System.Collections.Generic;

using talnerex.SPS.MailServers.Exchange;
using talnerex.SPS.MailServers.Exchange.WebDAV.Request;


namespace talnerex.SPS.MailServers
{
    /// <summary>
    /// Summary description for ItemsBase.
    /// </summary>
    public abstract class ItemBase : ObjectBase
    {
        #region private properties
        private PropertyCollection _Properties;
        private List<String> _PropertiesToLoad;
        private DefaultProperties _DefaultPropertiesToLoad;
        #endregion

        #region public properties
        /// <summary>
        /// Gets which property names to load from the Exchange server.
        /// </summary>
        public IList<String> PropertiesToLoad
        {
            get { return _PropertiesToLoad; }
        }

        /// <summary>
        /// Gets or sets the default properties to load.
        /// </summary>
        /// <value>The default properties to load.</value>
        public DefaultProperties DefaultPropertiesToLoad
        {
            get
            {
                return _DefaultPropertiesToLoad;
            }
            set
            {
                _DefaultPropertiesToLoad = value;
            }
        }
        #endregion

        #region public methods
        /// <summary>
        /// Returns a <see cref="System.String"/> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String"/> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            return Url.ToString();
        }

        #endregion

        #region constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ItemBase"/> class.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="connection">The connection.</param>
        /// <param name="propertiesToLoad">The properties to load.</param>
        protected ItemBase(string path, Connection connection, params string[] propertiesToLoad) :
            base(path, connection)
        {
            _Properties = new PropertyCollection();
            // Copied so later changes to the caller's array do not affect this list; a null array
            // throws here.
            _PropertiesToLoad = new List<string>(propertiesToLoad);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ItemBase"/> class.
        /// </summary>
        /// <param name="url">The URL.</param>
        /// <param name="connection">The connection.</param>
        /// <param name="properties">The properties.</param>
        protected ItemBase(Uri url, Connection connection, IEnumerable<Property> properties) : 
            base(url, connection)
        {
            // Items built from fetched properties start with no names to load, so Refresh then
            // asks for no extra properties.
            _PropertiesToLoad = new List<string>();
            _Properties = new PropertyCollection();
            _Properties.AddRange(properties);
        }

        #endregion

        #region public methods

        /// <summary>
        /// Saves the current <see cref="ItemBase"/> instance to the Exchange mailbox server.
        /// </summary>
        public void Save()
        {
            // Sends every property currently in the collection, not only changed ones.
            this.Methods.PropPatch(Url, Properties);
        }

        /// <summary>
        /// Populates the current instance with the properties listed in <see cref="PropertiesToLoad"/>.
        /// </summary>
        public void Refresh()
        {
            RefreshOperationInternal();
        }

        private void RefreshOperationInternal()
        {
            List<string> combinedProperties = GetPropertiesToLoad();
            // The property collection is replaced whole, so unsaved local changes are lost.
            _Properties = Methods.PropFind(Url, combinedProperties.ToArray());
        }

        /// <summary>
        /// Gets the server response for the properties listed in <see cref="PropertiesToLoad"/>.
        /// </summary>
        public Response GetResponse()
        {
            List<string> combinedProperties = GetPropertiesToLoad();
            return Methods.GetResponsePropFind(combinedProperties.ToArray(), Url);
        }

        private List<string> GetPropertiesToLoad()
        {
            List<string> combinedProperties = new List<string>(this.PropertiesToLoad);
            // The default properties are added only when names were listed; an empty list stays
            // empty, whatever DefaultPropertiesToLoad holds.
            if (combinedProperties.Count > 0)
            {

                // DefaultPropertiesToLoad is a flag set; each set flag adds its own property
                // names.
                if ((this.DefaultPropertiesToLoad & DefaultProperties.FolderInformation) != 0)
                {
                    combinedProperties.Add("DAV:isfolder");
                }
                if ((this.DefaultPropertiesToLoad & DefaultProperties.SecurityInformation) != 0)
                {
                    combinedProperties.Add("http://schemas.microsoft.com/exchange/ntsecuritydescriptor");
                    combinedProperties.Add("http://schemas.microsoft.com/mapi/proptag/x3fe0000d");
                    combinedProperties.Add("http://schemas.microsoft.com/mapi/proptag/x0e270102");
                }
            }

            // Duplicates are not removed when a listed name matches one of the defaults.
            return combinedProperties;
        }

        /// <summary>
        /// Deletes the current <see cref="ItemBase"/> instance from server mailbox.
        /// </summary>
        public void Delete()
        {
            this.Methods.Delete(Url);
        }

        /// <summary>
        /// Gets a collection of Exchange properties related to the current <see cref="ItemBase"/> instance.
        /// </summary>
        /// <value>The properties.</value>
        public PropertyCollection Properties
        {
            get { return _Properties; }
        }

        /// <summary>
        /// Copies the specified item <see cref="ItemBase"/> to specified destination folder.
        /// </summary>
        /// <param name="path">The destination folder path.</param>
        /// <param name="option">Copy method flags.</param>
        /// <param name="scope">Depth for subfolders.</param>
        /// <returns></returns>
        public Item Copy(string path, CopyOption option, Depth scope)
        {
            // path is taken relative to the connection's server, and a leading slash is ignored.
            return Methods.Copy(Url, this.Connection.CreateUrl(path), option, scope);
        }

        /// <summary>
        /// Moves the item to specified folder.
        /// </summary>
        /// <param name="path">The destination folder path.</param>
        /// <param name="option">Copy method flags.</param>
        /// <param name="scope">Depth for subfolders.</param>
        public void Move(string path, CopyOption option, Depth scope)
        {
            // After a move this instance still points at the old URL.
            Methods.Move(Url, this.Connection.CreateUrl(path), option, scope);
        }

        #endregion

    }
}
