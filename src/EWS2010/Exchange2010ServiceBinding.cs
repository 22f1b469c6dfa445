/*
 * Extends the Exchange service binding so that responses are read without XML normalization, and
 * lets callers keep a folder id on the binding.
 */
using System.Xml;
using System.Web.Services.Protocols;
using talnerex.SPS.Utility;

namespace talnerex.SPS.MailServers.EWS2010
{
    public class Exchange2010ServiceBinding:ExchangeServiceBinding
    {
        private BaseFolderIdType _moveToFolderId;

        /// <summary>
        /// Turning off normalization stops XmlTextReader from rejecting character references
        /// outside the valid XML range in server responses; readers of other types are returned
        /// unchanged.
        /// </summary>
        protected override XmlReader GetReaderForMessage(SoapClientMessage message, int bufferSize)
        {
            XmlReader reader = base.GetReaderForMessage(message, bufferSize);
            XmlTextReader xmlTextReader = reader as XmlTextReader;
            if (xmlTextReader != null)
            {
                xmlTextReader.Normalization = false;
            }
            return reader;
        }

        /// <summary>
        /// The binding only stores this value for callers to set and read.
        /// </summary>
        public BaseFolderIdType MoveToFolderId
        {
            get { return _moveToFolderId; }
            set { _moveToFolderId = value; }
        }
    }
}
