using System;

namespace Ellavan.AuditCore
{
    /// <summary>
    /// A request channel to one of the AuditCore service's handlers.
    /// </summary>
    public interface IRequestProcessor : IDisposable
    {
        IACNode ProcessRequest(IACNode request);
    }

    /// <summary>
    /// Client of the AuditCore Windows service, which takes requests for its named handlers (usage
    /// statistics upload, AD queries) over its RPC interface. Written from 094's callers. The
    /// service and its RPC interface are not here, so
    /// opening a handler stops with NotSupportedException, which the callers report.
    /// </summary>
    public static class CServiceClient
    {
        public static IRequestProcessor OpenACService(string handlerName)
        {
            throw new NotSupportedException("The AuditCore service (handler " + handlerName + ") is reached over its RPC interface, which is not available here.");
        }
    }
}
