using Ellavan.Common.SitLib.Management.Database;

namespace Ellavan.Common.SitLib.Management.Snapshot
{
    /// <summary>
    /// A session of one collection: its kind, name and the snapshot files it is made of (none for a
    /// zero state).
    /// </summary>
    public sealed class SitSession
    {
        public SitSession(SitCollection collection, SessionType type, string name, string[] files)
        {
            Collection = collection;
            Type = type;
            Name = name;
            Files = files;
        }

        public SitCollection Collection { get; }

        public SessionType Type { get; }

        public string Name { get; }

        public string[] Files { get; }
    }

    /// <summary>
    /// Where the SIT runs leave their sessions.
    /// </summary>
    public interface IStorageSessionHandler
    {
        /// <summary>The collected sessions of a collection, oldest first.</summary>
        SitSession[] GetSessions(SitCollection collection);

        /// <summary>The current state of a collection: the latest snapshot of each of its items.</summary>
        SitSession GetStateSession(SitCollection collection, SessionType type);

        void RemoveSession(SitSession session);
    }

    /// <summary>
    /// Where a collection's sessions are stored.
    /// </summary>
    public interface IDatabaseSessionHandler
    {
        void SaveSession(SitSession session);
    }
}
