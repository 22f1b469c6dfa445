/*
 * Names the stages of a request: none, initializing, form-based authentication, sending the
 * request and receiving the response. The values run from 0 to 4 in declaration order.
 */
namespace talnerex.SPS.MailServers.Exchange.WebDAV.Request
{
    public enum RequestStatus
    {
        //------------------------------------------------------------------- 
        // RequestStatus
        //
        //  Represents the various states of the request
        //
        //-------------------------------------------------------------------
        None,
        Initializing,
        PerformingFormbasedAuthentication,
        SendingRequest,
        ReceivingResponse
    }
}
