using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

using log4net;
using talnerex.SPS.MailServers.Exchange;
using talnerex.SPS.MailServers.Exchange.WebDAV.Request;
using talnerex.SPS.Instrumentation;

namespace talnerex.SPS.MailServers
{
    /// <summary>
    /// Provides a encapsulation for the <see cref="Attachment"/> items operations 
    /// against both the Exchange Server and the Item.
    /// </summary>
    public class AttachmentCollection : ObjectBase, IAttachmentCollection, IEnumerable
    {
        private static readonly ILog log = LoggerManager.GetLogger();

        List<Attachment> _Attachments;

        #region constructors
        internal AttachmentCollection(Uri url, Connection connection) : base (url, connection)
        {
            _Attachments = new List<Attachment>();
        }
        #endregion

        #region public properties
        /// <summary>
        /// Gets the number of element(s) contained in the <see cref="AttachmentCollection"/> instance.
        /// </summary>
        public int Count
        {
            get { return _Attachments.Count; }
        }

        /// <summary>
        /// Gets the <see cref="Attachment"/> at given index position.
        /// </summary>
        public IAttachment this[int index]
        {
            get { return _Attachments[index]; }
        }
        #endregion



        #region private methods
        private void AddInternal(string name, Stream stream)
        {
            int replaceIndex;
            // The name is appended escaped, so '/', '#' or '?' in it cannot change the target URL.
            var url = new Uri(Url.AbsoluteUri + "/" + Uri.EscapeDataString(name));

            // Upload happens first; if Put throws, the local list is left unchanged.
            this.Methods.Put(url, stream);
            replaceIndex = -1;

            // Names are compared ignoring case in the current culture; a match replaces the entry
            // instead of adding a duplicate.
            for (int i = 0; i < _Attachments.Count; i++)
                if (_Attachments[i].Name.Equals(name, StringComparison.CurrentCultureIgnoreCase))
                {
                    replaceIndex = i;
                    break;
                }

            // The new entry gets the attachment's own URL built above.
            if (replaceIndex != -1)
                _Attachments[replaceIndex] = new Attachment(url, name, stream.CanSeek ? (int)stream.Length : 0, this.Connection);
            else
                _Attachments.Add(new Attachment(url, name, stream.CanSeek ? (int)stream.Length : 0, this.Connection));
        }

        #endregion

        #region public methods
        /// <summary>
        /// Adds the existing attachment in Exchange mailbox using the URL to 
        /// the associated message or form.
        /// </summary>
        /// <remarks>
        /// To ensure that the attachment is properly added to the new parent, 
        /// you should either call this method within the context of an object
        /// revision control version number or use batched execution for both
        /// adding the attachment and accessing its URL. 
        /// </remarks>
        /// <param name="name">Name of the file.</param>
        /// <param name="stream">Stream of the file to being added.</param>
        public void Add(string name, Stream stream)
        {
            AddInternal(name, stream);
        }

        /// <summary>
        /// Refreshes this instance.
        /// </summary>
        private void RefreshInternal()
        {
            try
            {
                // The list is cleared first, so calling Refresh twice lists each attachment once.
                _Attachments.Clear();
                foreach (PropertyContainer container in this.Methods.X_MS_EnumAtts(Url))
                    _Attachments.Add(new Attachment(container, this.Connection));
            }
            catch (Exception x0)
            {
                // Errors are logged at debug level and rethrown, so the caller knows the list is
                // empty or partial.
                if (log.IsDebugEnabled)
                    log.DebugFormat("Refresh attachments failed because of error: {0}", x0.Message);
                throw;
            }
        }

        /// <summary>
        /// Populates this instance, refreshing items from the Exchange Server.
        /// </summary>
        public void Refresh()
        {
            RefreshInternal();
        }

        /// <summary>
        /// Removes the specified attachment from the Exchange server mailbox.
        /// </summary>
        /// <param name="attachment"></param>
        public void Remove(IAttachment attachment)
        {
            RemoveInternal(attachment);
        }

        private void RemoveInternal(IAttachment attachment_)
        {
            // Attachments of another IAttachment type become null and fail the membership check
            // below.
            Attachment attachment = attachment_ as Attachment;
            if (!_Attachments.Contains(attachment))
                throw new InvalidOperationException("The specified attachment is not an element of this AttachmentCollection instance");

            // The server delete comes first, so on failure the entry stays in the list.
            this.Methods.Delete(attachment.Url);
            _Attachments.Remove(attachment);
        }

        /// <summary>
        /// Removes the <see cref="Attachment"/> entry at given index position.
        /// </summary>
        /// <param name="index"></param>
        public void RemoveAt(int index)
        {
            Remove(this[index]);
        }
        #endregion

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _Attachments.GetEnumerator();
        }

        #endregion
    }
}
