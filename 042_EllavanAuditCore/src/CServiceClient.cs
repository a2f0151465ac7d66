using System;
using System.Runtime.InteropServices;
using Ellavan.AuditCore.Internal;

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
    /// statistics upload, AD queries) through the service's native client library. Written from
    /// 094's callers; a handler the service refuses, or a request it fails, throws its code as Hrx.
    /// </summary>
    public static class CServiceClient
    {
        public static IRequestProcessor OpenACService(string handlerName)
        {
            using (ComponentsLib.Initialize())
            {
                ComponentBaseHandle hHandler;
                _ = (Hrx)NativeMethods.AcsOpenHandler(handlerName, out hHandler);
                return new RequestProcessor(hHandler);
            }
        } // CServiceClient.OpenACService

        sealed class RequestProcessor : IRequestProcessor
        {
            public RequestProcessor(ComponentBaseHandle hHandler)
            {
                m_hdlCLInit = ComponentsLib.GetInitReference();
                m_hHandler = hHandler;
            }

            public IACNode ProcessRequest(IACNode request)
            {
                ACNodeHandle hResponse;
                _ = (Hrx)NativeMethods.AcsProcessRequest(m_hHandler, NodeUtils.GetHandle(request), out hResponse);
                return ACNodeFactory.MakeNodeWrap(hResponse, true);
            }

            public void Dispose()
            {
                // The handler goes back before the library reference taken with it.
                m_hHandler.Dispose();
                m_hdlCLInit.Dispose();
            }

            readonly CompLibInitHandle m_hdlCLInit;
            readonly ComponentBaseHandle m_hHandler;
        } // class RequestProcessor

        static class NativeMethods
        {
            [DllImport("ACServiceClient.dll", CharSet = CharSet.Unicode)]
            public static extern int AcsOpenHandler(string handlerName, out ComponentBaseHandle hHandler);

            [DllImport("ACServiceClient.dll")]
            public static extern int AcsProcessRequest(ComponentBaseHandle hHandler, ACNodeHandle hRequest, out ACNodeHandle hResponse);
        } // class NativeMethods
    } // class CServiceClient
}
