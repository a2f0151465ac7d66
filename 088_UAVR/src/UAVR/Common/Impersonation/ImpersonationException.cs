using System;

namespace UAVR.Common.Impersonation
{
    public class ImpersonationException : Exception
    {
        public ImpersonationException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
