using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

using talnerex.SPS.MailServers.Exchange;

namespace talnerex.SPS.MailServers
{
    /// <summary>
    /// Defines a generic <see cref="Item"/> in the Exchange mailbox.
    /// </summary>
    public class Item : ItemBase
    {
        #region private properties
        private AttachmentCollection _Attachments;
        #endregion


        #region constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="Item"/> class.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="connection">The connection.</param>
        /// <param name="propertiesToLoad">The properties to load.</param>
        public Item(string path, Connection connection, params string[] propertiesToLoad) :
            base(path, connection, propertiesToLoad)
        {
            // The attachment collection is created empty; call Attachments.Refresh to load it from
            // the server.
            Initialize();
        }

        private void Initialize()
        {
            _Attachments = new AttachmentCollection(Url, this.Connection);
        }

        /// <summary>
        /// Built from properties already fetched, for example from a search result, with no further
        /// server call.
        /// </summary>
        internal Item(Uri url, Connection connection, IEnumerable<Property> propertiesToLoad) : 
            base (url, connection, propertiesToLoad)
        {
            Initialize();
        }

        #endregion

        #region public properties

        /// <summary>
        /// Gets the item attachments.
        /// </summary>
        /// <value>The attachments.</value>
        public AttachmentCollection Attachments
        {
            get { return _Attachments; }
        }

        #endregion

        #region public methods

        /// <summary>
        /// Gets the content of the mail item.
        /// </summary>
        /// <param name="outputStream"></param>
        public void GetContent(Stream outputStream)
        {

            // Writes the raw item content from the server into outputStream.
            this.Methods.Get(Url, outputStream);
        }

        /// <summary>
        /// Sets the body/message of the mail item.
        /// </summary>
        /// <param name="stream"></param>
        public void SetContent(Stream stream)
        {               
            // Replaces the whole item content on the server with the stream.
            this.Methods.Put(Url, stream );            
        }
        #endregion
    }
}
