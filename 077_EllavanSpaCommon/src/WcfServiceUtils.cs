using System;
using System.ServiceModel;

namespace Ellavan.Spa.Common
{
    /// <summary>
    /// Releases a service a resource wrapper holds: a WCF channel is closed (aborted where it is
    /// faulted or the close fails), any other disposable is disposed.
    /// </summary>
    public static class WcfServiceUtils
    {
        public static void DisposeService<T>(T service, bool disposing) where T : class
        {
            var channel = service as ICommunicationObject;
            if (channel != null)
            {
                try
                {
                    if (channel.State == CommunicationState.Faulted)
                    {
                        channel.Abort();
                    }
                    else
                    {
                        channel.Close();
                    }
                }
                catch (CommunicationException)
                {
                    channel.Abort();
                }
                catch (TimeoutException)
                {
                    channel.Abort();
                }
                return;
            }

            var disposable = service as IDisposable;
            if (disposable != null)
            {
                disposable.Dispose();
            }
        }
    }
}
