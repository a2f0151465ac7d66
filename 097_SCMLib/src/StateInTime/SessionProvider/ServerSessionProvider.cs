/*
 * Loads one server session from a session file in storage as soon as it is constructed, then
 * exposes that session's item name, item type, server name and end time, and gives access to the
 * snapshot files the session lists. The constructor validates its arguments, reads the file
 * through ServerSessionLoader, and throws if the file is missing or the loader returns null. Both
 * snapshot enumerations run lazily, so each file's existence is checked only when enumeration
 * reaches it. Delete removes the listed snapshot files first and the session file last.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using SCMLib.Impersonation;
using SCMLib.ServerSessions;
using SCMLib.ServerSessions.Version4;
using SCMLib.StateInTime.Helpers;
using SCMLib.StateInTime.Library.Common.FileStorage;
using SCMLib.StateInTime.Library.Common.Storage;

namespace SCMLib.StateInTime.SessionProvider
{
    public class ServerSessionProvider : IServerSessionFromSitSessionsProvider, IServerSessionProvider
    {
        /// <summary>
        /// Defaults to -1 when the caller passes no index; it is only exposed and printed by
        /// ToString, never used to locate files.
        /// </summary>
        private readonly int _sitSessionIndex;

        /// <summary>
        /// Not validated, so it may be null; it is only exposed and printed.
        /// </summary>
        private readonly string _containerId;

        private readonly string _serverSessionFile;

        private readonly IStorage _serverSessionStorage;

        private readonly ServerSession _serverSession;

        public ServerSessionProvider(string containerId, string serverSessionFile,
            IStorage serverSessionStorage, int sitSessionIndex = -1)
        {
            if (serverSessionStorage == null)
            {
                throw new ArgumentNullException(nameof(serverSessionStorage));
            }

            if (string.IsNullOrEmpty(serverSessionFile))
            {
                throw new ArgumentException(@"Server session file can't be null or empty string.",
                    nameof(serverSessionFile));
            }

            _containerId = containerId;

            _sitSessionIndex = sitSessionIndex;

            _serverSessionFile = serverSessionFile;
            _serverSessionStorage = serverSessionStorage;

            // InitializeSession reads _serverSessionFile and _serverSessionStorage, so both must
            // be assigned before this call.
            _serverSession = InitializeSession();

            // Turns a null result from the loader into an InvalidOperationException that names the
            // file and the storage path.
            CheckInitialization();
        }

        public int SitSessionIndex => _sitSessionIndex;

        public string ItemName => _serverSession.MonitoringPlanItemName;

        public string ItemType => _serverSession.MonitoringPlanItemType;

        public string ServerName => _serverSession.ServerName;

        public string ContainerId => _containerId;

        public DateTime SessionEndTime => _serverSession.SessionTime.End;

        /// <summary>
        /// Each file is deleted only if it still exists, so a second call does not throw on files
        /// that are already gone.
        /// </summary>
        public void Delete()
        {
            foreach (var fileMetadata in _serverSession.SystemSnapshots)
            {
                DeleteFromStorage(fileMetadata.FileName);
            }

            DeleteFromStorage(_serverSessionFile);
        }

        /// <summary>
        /// Lazy iterator: a missing snapshot file throws InvalidOperationException only when
        /// enumeration reaches it, after the earlier readers have already been yielded.
        /// </summary>
        public System.Collections.Generic.IEnumerable<ItemServerSnapshotReader> GetSystemSnapshotReaders()
        {
            foreach (var systemShapshotMetadata in _serverSession.SystemSnapshots)
            {
                CheckStorageHasFile(systemShapshotMetadata.FileName);

                yield return new ItemServerSnapshotReader(
                    ItemName.FormatItemDatabaseDisplayName(ItemType),
                    ServerName,
                    _serverSessionStorage.Path,
                    systemShapshotMetadata,
                    null);
            }
        }

        /// <summary>
        /// Each yielded stream is opened here and never disposed here, so the caller must dispose
        /// it; a missing file throws midway, as in GetSystemSnapshotReaders.
        /// </summary>
        public System.Collections.Generic.IEnumerable<SystemSnapshotFileStream> GetSystemSnapshotFileStreams()
        {
            foreach (var metadata in _serverSession.SystemSnapshots)
            {
                CheckStorageHasFile(metadata.FileName);

                yield return new SystemSnapshotFileStream(
                    metadata,
                    _serverSessionStorage.GetFileStorage().OpenRead(metadata.FileName));
            }
        }

        public override string ToString()
        {
            // Doubled braces produce literal braces, and {4:u} writes the end time in the
            // universal sortable form, for example { containerId="c1" itemName="db" ...
            // sitSessionId="-1" }.
            return string.Format(@"{{ containerId=""{0}"" itemName=""{1}"" itemType=""{2}"" serverName=""{3}"" sessionEndDate=""{4:u}"" sitSessionId=""{5}"" }}", ContainerId, ItemName, ItemType, ServerName, SessionEndTime, SitSessionIndex);
        }

        /// <summary>
        /// Fails early with the storage path in the message if the file is absent; the using
        /// disposes the stream after loading, and a null result is left for CheckInitialization to
        /// reject.
        /// </summary>
        private ServerSession InitializeSession()
        {
            ServerSession result = null;
            CheckStorageHasFile(_serverSessionFile);

            using (FileStream fileStream = _serverSessionStorage.GetFileStorage().OpenRead(_serverSessionFile))
            {
                ServerSession serverSession = ServerSessionLoader.LoadFromStream(fileStream);
                result = serverSession;
            }

            return result;
        }

        private void DeleteFromStorage(string file)
        {
            if (IsStorageHasFile(file))
            {
                _serverSessionStorage.GetFileStorage().DeleteFile(file);
            }
        }

        private void CheckStorageHasFile(string file)
        {
            if (!IsStorageHasFile(file))
            {
                throw new InvalidOperationException(@"File """ + file + @""" not found in storage " + _serverSessionStorage.Path + @".");
            }
        }

        private void CheckInitialization()
        {
            if (_serverSession == null)
            {
                throw new InvalidOperationException(@"Failed to initialize server session from file """ + _serverSessionFile + @""" from storage " + _serverSessionStorage.Path + @".");
            }
        }

        private bool IsStorageHasFile(string file)
        {
            return _serverSessionStorage.GetFileStorage().IsFileExists(file);
        }
    }
}
