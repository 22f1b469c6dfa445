using System.Net;

namespace ExchangeStandIn
{
    public partial class ExchangeServer
    {
        // EWS endpoint (/EWS/Exchange.asmx): filled by issue 3.
        private void HandleEws(HttpListenerContext context)
        {
            context.Response.StatusCode = 501;
        }
    }
}
