using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

namespace talnerex.SPS.MailServers.EWS
{
    /// <summary>
    /// SOAP client of the Exchange 2007 web service (EWS) at Url; only GetAttachment is used.
    /// </summary>
    [WebServiceBinding(Name = "ExchangeServiceBinding", Namespace = EwsNamespaces.Messages)]
    public class Exchange2007ServiceBinding : SoapHttpClientProtocol
    {
        /// <summary>
        /// Sends the EWS GetAttachment request and returns the parsed reply.
        /// </summary>
        [SoapDocumentMethod(EwsNamespaces.GetAttachmentAction, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
        [return: XmlElement("GetAttachmentResponse", Namespace = EwsNamespaces.Messages)]
        public GetAttachmentResponseType GetAttachment([XmlElement("GetAttachment", Namespace = EwsNamespaces.Messages)] GetAttachmentType request)
        {
            return (GetAttachmentResponseType)Invoke("GetAttachment", new object[] { request })[0];
        }
    }
}
