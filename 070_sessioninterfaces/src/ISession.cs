using System;

namespace sessioninterfaces
{
    /// <summary>
    /// A stored session: SessionManager names its file after the time it was generated and its
    /// provider.
    /// </summary>
    public interface ISession
    {
        DateTime DateTimeGenerated { get; }
        eSessionProvider Provider { get; }
    }
}
