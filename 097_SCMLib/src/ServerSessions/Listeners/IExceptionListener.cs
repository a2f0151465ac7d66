using System;

namespace SCMLib.ServerSessions.Listeners
{
    /// <summary>
    /// Receives the exceptions a reader meets and goes on after (a bad omit line, a broken record).
    /// </summary>
    public interface IExceptionListener
    {
        void OnError(Exception ex);
    }
}
