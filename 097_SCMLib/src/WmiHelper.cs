namespace SCMLib
{
    /// <summary>
    /// Names the collection uses for what it reads from a server.
    /// </summary>
    internal static class WmiHelper
    {
        internal static class EventLog
        {
            internal static class LogNames
            {
                /// <summary>
                /// The channel the event trace session's records are read from.
                /// </summary>
                public const string Etw = Properties.LogNames.Etw;
            }
        }
    }
}
