using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ellavan.Common.SitLib.Management;
using Ellavan.Common.SitLib.Management.Database;
using Ellavan.Common.SitLib.Management.Snapshot;
using Ellavan.Vma.Common;

namespace Ellavan.Vma.SitProcessing.Sessions
{
    /// <summary>
    /// The short-term SIT folder as the collector's SIT runs leave it: one folder per collection,
    /// one per scope item in it, and the snapshots (with their event files) in that. A collected
    /// session is one snapshot; the state of a collection is the latest snapshot of each item.
    /// </summary>
    public sealed class StorageSessionHandler : IStorageSessionHandler
    {
        private readonly string sitPath;

        public StorageSessionHandler(string sitPath)
        {
            this.sitPath = sitPath;
        }

        private IEnumerable<string> GetItemFolders(SitCollection collection)
        {
            string collectionPath = Path.Combine(sitPath, collection.Id.ToString());
            return Directory.Exists(collectionPath) ? Directory.GetDirectories(collectionPath) : Enumerable.Empty<string>();
        }

        public SitSession[] GetSessions(SitCollection collection)
        {
            return GetItemFolders(collection)
                .SelectMany(folder => Directory.GetFiles(folder, "*." + SnapshotHelper.GetSnapshotFileExt()))
                .Where(file => !SnapshotHelper.ContainsTempMark(file))
                .OrderBy(Path.GetFileName, StringComparer.Ordinal)
                .Select(file => new SitSession(collection, SessionType.Real, Path.GetFileNameWithoutExtension(file), new[] { file }))
                .ToArray();
        }

        public SitSession GetStateSession(SitCollection collection, SessionType type)
        {
            string[] files = type == SessionType.ZeroState
                ? new string[0]
                : GetItemFolders(collection).Select(SnapshotHelper.GetLatestSnapshot).Where(file => file != null).ToArray();
            if (type == SessionType.State && files.Length == 0)
                throw new InvalidOperationException($"No snapshot of {collection.Name} in {sitPath}");
            return new SitSession(collection, type, type + " " + DateTime.UtcNow.ToString("o"), files);
        }

        /// <summary>
        /// Deletes the session's snapshots and the files stored with them.
        /// </summary>
        public void RemoveSession(SitSession session)
        {
            foreach (string file in session.Files)
                foreach (string storageFile in StorageHelper.GetStorageFiles(file).ToList())
                    File.Delete(storageFile);
        }
    }
}
