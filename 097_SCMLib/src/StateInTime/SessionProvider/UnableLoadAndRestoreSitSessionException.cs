using System;

namespace SCMLib.StateInTime.SessionProvider
{
    /// <summary>
    /// A state-in-time session could neither be loaded from its storage nor restored.
    /// </summary>
    public class UnableLoadAndRestoreSitSessionException : Exception
    {
        public UnableLoadAndRestoreSitSessionException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
