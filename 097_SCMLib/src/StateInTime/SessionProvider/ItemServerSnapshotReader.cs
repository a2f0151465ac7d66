/*
 * Snapshot file reader that also carries an item name and a server name. The base reader is always
 * given AuditType.AllSettings.
 */
using System;


using SCMLib.ServerSessions;
using SCMLib.EventAnalysis; 

namespace SCMLib.StateInTime.SessionProvider
{
    /// <summary>Generic functionality for search snapshot files</summary>

    public class ItemServerSnapshotReader : SnapshotFileReader
    {
        private readonly string _itemName;
        private readonly string _serverName; 

        
        /// <summary>
        /// The names are stored unvalidated. The other arguments, including the optional
        /// fileOpenWrapper, go straight to the base constructor.
        /// </summary>
        public ItemServerSnapshotReader(string itemName, string serverName, string snapshotDir, SystemSnapshotFile fssf, Action<Action> fileOpenWrapper = null)
            : base(snapshotDir, fssf, SCMLib.TaskInfo.Version3.AuditType.AllSettings, fileOpenWrapper)
        {
            _itemName = itemName;
            _serverName = serverName; 
        }

        public string ItemName
        { get { return _itemName; } }

        public string ServerName
        { get { return _serverName; } }
    }
}
