using System.Web;

namespace Ellavan.SharePoint.Audit.EventReceivers
{
    /// <summary>
    /// The address of the client that made a request: the first address a proxy forwarded it for,
    /// else the request's own host address.
    /// </summary>
    internal static class ClientIP
    {
        public static string ClientIPFromRequest(HttpRequest request)
        {
            var forwardedFor = request.Headers["X-Forwarded-For"];
            if (!string.IsNullOrEmpty(forwardedFor))
            {
                return forwardedFor.Split(',')[0].Trim();
            }
            return request.UserHostAddress;
        }
    }
}
