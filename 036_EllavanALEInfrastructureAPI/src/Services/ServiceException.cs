namespace Ellavan.ALE.Infrastructure.API.Services
{
    using System;

    /// <summary>
    /// A service (file system, registry, serializer, remote host) failed to do its work.
    /// </summary>
    [Serializable]
    public class ServiceException : AleException
    {
        public ServiceException(string message)
            : base(message)
        {
        }

        public ServiceException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
