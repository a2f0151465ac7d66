/*
 * Keeps a state-in-time session as "SitSession.xml" in a storage container, together with the
 * numbered server session files and snapshot files it lists. Every read goes through
 * GetSitSessionUnsync, which either reloads the XML on each call or keeps the first loaded object.
 * Every change reads the session, applies a lambda and rewrites the whole XML file. If the XML
 * cannot be loaded, the session list is rebuilt from the ".session" files on disk; if that finds
 * nothing, the folder is renamed with ".err" and an exception is thrown.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SCMLib.StateInTime.SessionProvider
{



public class SitSessionProvider : ISitSessionProvider
{
    /// <summary>
    /// Assigned only when _cacheSitSession is true. Once loaded it is never cleared, so later reads
    /// and updates reuse this one object.
    /// </summary>
    private StateInTimeSession _sitSession;
    private readonly bool _cacheSitSession;
    private readonly string _containerId;
    private readonly SCMLib.StateInTime.Library.Common.Storage.IStorage _sitSessionStorage;


    public SitSessionProvider(string containerId, SCMLib.StateInTime.Library.Common.Storage.IStorage sitSessionStorage, bool cacheSitSession)
    {
            // Only the storage is checked; containerId is stored as given, even if null.
            if (sitSessionStorage == null)
                throw new System.ArgumentNullException(nameof(sitSessionStorage));

            _containerId = containerId;
            _cacheSitSession = cacheSitSession;
            _sitSessionStorage = sitSessionStorage;
        }

    public string Name
    {
        get
        {
            return _sitSessionStorage.Name;
        }
    }

        public string ContainerId
    {
        get
        {
            return _containerId;
        }
    }

        public StateInTimeSessionState State
    {

        get
        {
            // With caching off, each read of State parses the XML again.
            return GetSitSessionUnsync().State;
        }
        set
        {
            // The setter loads the session, changes only State, and rewrites the complete XML
            // file.
            UpdateSitSession(obj => { obj.State = value; return obj; });
        }
    }

        public System.DateTime CreationTime
    {

        get
        {
            return GetSitSessionUnsync().CreationTime;
        }
        set
        {
            UpdateSitSession(obj => { obj.CreationTime = value; return obj; });
        }
    }

        public void Delete()
        {
            _sitSessionStorage.Delete();
        }

        /// <summary>
        /// In each of the three mismatch cases the given provider is still deleted and an error is
        /// logged. The list entry is removed only when an entry with the same index exists.
        /// </summary>
        public void DeleteServerSession(IServerSessionProvider serverSessionProvider)
        {
            var serverSessionFromSitSessionProvider =
                serverSessionProvider as IServerSessionFromSitSessionsProvider;

            if (serverSessionFromSitSessionProvider == null)
            {
                // This provider did not come from a SiT session, so there is no list entry to
                // remove; only its own data is deleted.
                serverSessionProvider.Delete();
                // The logger is read from the thread's named data slot "TraceLogger". When that
                // slot holds no ITraceLogger, nothing is logged.
                var traceLogger = System.Threading.Thread.GetData(System.Threading.Thread.GetNamedDataSlot("TraceLogger")) as SCMLib.StateInTime.Library.EllavanLogging.ITraceLogger;

                if (traceLogger != null)
                    traceLogger.TraceError($"Deleted SitSession server session [{serverSessionProvider}] that doesn't linked with SitSession [{this}]");
                return; // null or not sit session
            }

            // Entries are matched by the number parsed from their file name. GetIndex throws if
            // any listed name is not "<digits>.session".
            var sitSessionServerSession = GetSitSessionUnsync().ServerSessionFiles.FirstOrDefault(
                obj => SitSessionProvider.GetIndex(obj.FileName) == serverSessionFromSitSessionProvider.SitSessionIndex);

            if (sitSessionServerSession == null)
            {
                serverSessionProvider.Delete();
                var traceLogger = System.Threading.Thread.GetData(System.Threading.Thread.GetNamedDataSlot("TraceLogger")) as SCMLib.StateInTime.Library.EllavanLogging.ITraceLogger;
                if (traceLogger != null)
                    traceLogger.TraceError($"Deleted SitSession server session [{serverSessionFromSitSessionProvider}, SitSession index:{serverSessionFromSitSessionProvider.SitSessionIndex}] that doesn't link with SitSession [{this}]");

                return; // maybe wrong index in name
            }

            // Same index but a different server name, compared case-insensitively: the provider
            // and the entry are both dropped.
            if (!serverSessionFromSitSessionProvider.ServerName.Equals(sitSessionServerSession.ServerName, System.StringComparison.InvariantCultureIgnoreCase))
            {
                serverSessionProvider.Delete();
                UpdateSitSession(obj => { obj.ServerSessionFiles.Remove(sitSessionServerSession); return obj; });

                (System.Threading.Thread.GetData(System.Threading.Thread.GetNamedDataSlot("TraceLogger")) as SCMLib.StateInTime.Library.EllavanLogging.ITraceLogger)?.TraceError(
                    $"Method  DeleteServerSession find server session [{serverSessionProvider}] with other index [{ sitSessionServerSession }. Wrong SitSession [{this}] or server session]");
                return;
            }

            // Normal case: the index and server name both match.
            serverSessionFromSitSessionProvider.Delete();
            UpdateSitSession(obj => { obj.ServerSessionFiles.Remove(sitSessionServerSession); return obj; });
        }

        /// <summary>
        /// Requires a non-null ItemName and at least one snapshot stream.
        /// GetSystemSnapshotFileStreams is called twice, once to check and once to copy, so it must
        /// return fresh streams on each call.
        /// </summary>
        public IServerSessionProvider AddServerSession(IServerSessionProvider serverSessionProvider)
    {
            if (serverSessionProvider.ItemName == null)
                throw new System.NullReferenceException(nameof(serverSessionProvider) + "." + nameof(serverSessionProvider.ItemName));

            // Only the first stream is opened, then disposed at once; it is used only to reject
            // providers that have no snapshots.
            using (var snapshotStreams = serverSessionProvider.GetSystemSnapshotFileStreams().FirstOrDefault())
                    {
                        if (snapshotStreams == null)
                            throw new System.ArgumentException($"Try add {nameof(serverSessionProvider)} without snapshots");
                    }

            // The list entry is written to the XML before the server session file exists. For
            // existing files 0000000000.session and 0000000002.session, index is 1.
            int index = CalculateNextIndex(GetSitSessionUnsync());
            string serverSessionPath = GenerateServerSessionFileName(index);
            UpdateSitSession(obj =>
            {
                obj.ServerSessionFiles.Add(
                    new SCMLib.NMC.NmcSessions.ServerSessionFile(serverSessionProvider.ServerName, serverSessionPath));
                return obj;
            });
            var node = new SCMLib.ServerAnalysis.BaseNode();
            SCMLib.ServerAnalysis.ServerData.InitServerData(node);
            node.ServerData.ServerName =  serverSessionProvider.ServerName;


            // The server session is first saved with no snapshots. Each snapshot saved below
            // appends to it and saves it again.
            var newServerSessionOld = new SCMLib.ServerSessions.Version4.ServerSession
            {
                Node = node,
                MonitoringPlanItemName = serverSessionProvider.ItemName,
                MonitoringPlanItemType = serverSessionProvider.ItemType
            };

            newServerSessionOld.SessionTime.End = serverSessionProvider.SessionEndTime;

            SaveServerSession(newServerSessionOld, serverSessionPath);

            // Each stream is disposed in the finally block, even when saving it throws.
            foreach (var systemSnapshotFile in serverSessionProvider.GetSystemSnapshotFileStreams())
            {
                try
                {
                    SaveSystemSnapShotFile(systemSnapshotFile, newServerSessionOld, serverSessionPath, index);
                }
                finally
                {
                    systemSnapshotFile.Dispose();
                }
            }

            // The returned provider refers to the new file by its path and index in the same
            // storage.
            return new ServerSessionProvider(ContainerId, serverSessionPath, _sitSessionStorage, index);
        }

    /// <summary>
    /// Adds the snapshot to the server session's list, saves the session file, then copies the
    /// stream. The snapshot file name is built from the server session index and a per-extension
    /// counter.
    /// </summary>
    private void SaveSystemSnapShotFile(SystemSnapshotFileStream systemSnapshotFileAndStream,
        SCMLib.ServerSessions.Version4.ServerSession serverSession, string serverSessionFilePath, int serverSessionIndex)
    {
            string fileExt = Path.GetExtension(systemSnapshotFileAndStream.SystemSnapshotFile.FileName);
            // Counts only existing snapshots with the same extension, ignoring case. For index 3
            // with one ".xml" snapshot already present, the new file is
            // "0000000003_0000000001.xml".
            int count = serverSession.SystemSnapshots.Count(obj => fileExt.Equals(Path.GetExtension(obj.FileName), System.StringComparison.OrdinalIgnoreCase));

            string systemSnapshotFilePath = GenerateSystemSnapshotFilePath(serverSessionIndex, count, fileExt);
            serverSession.SystemSnapshots.Add(new SCMLib.ServerSessions.SystemSnapshotFile(systemSnapshotFilePath, systemSnapshotFileAndStream.SystemSnapshotFile.FileType,
                systemSnapshotFileAndStream.SystemSnapshotFile.Count));
            SaveServerSession(serverSession, serverSessionFilePath);

            SaveSystemSnapShotStream(systemSnapshotFilePath, systemSnapshotFileAndStream);
    }

        private void UpdateSitSession(System.Func<StateInTimeSession, StateInTimeSession> updateAction)
        {
            // With caching on, the lambda changes the cached object in place before it is saved.
            StateInTimeSession updateRes = updateAction(GetSitSessionUnsync());
            UpdateSitSession(updateRes);
        }

        private StateInTimeSession GetSitSessionUnsync()
        {
            if (!_cacheSitSession)
                return LoadSitSession();


            if (_sitSession == null)
                _sitSession = LoadSitSession();
            return _sitSession;
        }

    private StateInTimeSession LoadSitSession()
    {
        StateInTimeSession sitSession;
        try
        {

            // A missing XML file gives a new empty session in memory. It is not written until some
            // update happens.
            sitSession = CheckSitSessionExists() ? LoadSitSession2() : CreateNewSitSession();
        }
        catch (System.InvalidOperationException ex)
        {
            var traceLogger = System.Threading.Thread.GetData(System.Threading.Thread.GetNamedDataSlot("TraceLogger")) as SCMLib.StateInTime.Library.EllavanLogging.ITraceLogger;

            if (traceLogger != null)
                traceLogger.TraceWarning("Error load SiT session from " + _sitSessionStorage.Path + ", trying restore session");


            StateInTimeSession restoredSitSession;
            // if can't restore then need throw exception


            if (RestoreSitSession(traceLogger, out restoredSitSession))
            {
                if (traceLogger != null)
                    traceLogger.TraceInformation("Error load SiT session from " + _sitSessionStorage.Path + ", was restored from server sessions");

                return restoredSitSession;
            }

            // The session folder is renamed with an ".err" suffix before throwing, so a later load
            // at this path no longer finds this content.
            System.IO.Directory.Move(_sitSessionStorage.Path, _sitSessionStorage.Path + ".err");
            throw new UnableLoadAndRestoreSitSessionException("Unable load SiT session from " + _sitSessionStorage.Path, ex);
        }

        return sitSession;
    }

    private bool RestoreSitSession(SCMLib.StateInTime.Library.EllavanLogging.ITraceLogger traceLogger,
        out StateInTimeSession sitSession)
    {
            // CreationTime starts at the current UTC time and is lowered to the earliest session
            // start time found.
            sitSession = new StateInTimeSession { CreationTime = System.DateTime.UtcNow };

            // Takes stored file names ending with ".session" (case-sensitive) and loads each one
            // from the storage path.
            foreach (var serverSessionFileName in _sitSessionStorage.GetFileStorage().GetExistingFiles().Where(obj =>
                obj.EndsWith(".session") && !obj.Equals("SitSession.xml", System.StringComparison.OrdinalIgnoreCase)))
            {
                var serverSession = SCMLib.ServerSessions.ServerSessionLoader.LoadFromFile(Path.Combine(_sitSessionStorage.Path, serverSessionFileName));
                // A file the loader returns null for is skipped and not added to the list.
                if (serverSession == null)
                    continue; // for unsupported session


                if (traceLogger != null)
                    traceLogger.TraceInformation("Add in SiT session info about server session  " + serverSessionFileName + " for restore SiT session");

                sitSession.ServerSessionFiles.Add(
                            new SCMLib.NMC.NmcSessions.ServerSessionFile(serverSession.ServerName, serverSessionFileName));

                // Example: if the current time is 10:00 and a session started at 08:00,
                // CreationTime becomes 08:00.
                sitSession.CreationTime = new System.DateTime(System.Math.Min(
                            serverSession.SessionTime.Start.Ticks, sitSession.CreationTime.Ticks));
            }

            // The rebuilt session is saved with the overload that takes a session object, not the
            // lambda overload, so saving does not load again. If no files were found, nothing is
            // written and false is returned.
            if (sitSession.ServerSessionFiles.Count > 0)
            {
                UpdateSitSession(sitSession);
                return true;
            }

            return false;
        }

    private StateInTimeSession CreateNewSitSession()
    {
            return new StateInTimeSession();
        }

        private StateInTimeSession LoadSitSession2()
        {
            using (System.IO.Stream fileStream = _sitSessionStorage.GetFileStorage().OpenRead("SitSession.xml"))
            {
                // CheckSitSession turns a null load result into InvalidOperationException, which
                // makes LoadSitSession try a restore.
                return CheckSitSession(SCMLib.StateInTime.StateInTimeSessionLoader.LoadFromStream(fileStream));
            }
        }

        private void UpdateSitSession(StateInTimeSession sitSession)
        {
            // The old file is deleted before the new one is written. If writing fails, no XML
            // remains, and the next load starts an empty session.
            DeleteSitSession();
            using (System.IO.Stream fileStream = _sitSessionStorage.GetFileStorage().OpenWrite("SitSession.xml"))
            {
                SCMLib.StateInTime.StateInTimeSessionLoader.SaveToStream(sitSession, fileStream);
            }
        }

        private void SaveServerSession(SCMLib.ServerSessions.Version4.ServerSession serverSession, string filePath)
        {
            using (System.IO.Stream fileStream = _sitSessionStorage.GetFileStorage().OpenWrite(filePath))
            {
                SCMLib.ServerSessions.ServerSessionLoader.SaveToStream(serverSession, fileStream);
            }
        }

        private void SaveSystemSnapShotStream(string filePath, System.IO.Stream stream)
        {
            // The data is written to a ".tmp" file first. The existing target is deleted and the
            // temporary file renamed, so the target never holds a partial copy.
            string tmp = filePath + ".tmp";
            using (System.IO.Stream fileStream = _sitSessionStorage.GetFileStorage().OpenWrite(tmp))
            {
                stream.CopyTo(fileStream);
            }

            if (_sitSessionStorage.GetFileStorage().IsFileExists(filePath))
                _sitSessionStorage.GetFileStorage().DeleteFile(filePath);

            _sitSessionStorage.GetFileStorage().RenameFile(tmp, filePath);
        }

        private void DeleteSitSession()
        {
            if (CheckSitSessionExists())
                _sitSessionStorage.GetFileStorage().DeleteFile("SitSession.xml");
        }

        private bool CheckSitSessionExists()
    {
            return _sitSessionStorage.GetFileStorage().IsFileExists("SitSession.xml");
    }

        private StateInTimeSession CheckSitSession(StateInTimeSession sitSession)
        {
            if (sitSession == null)
                    throw new System.InvalidOperationException($"Can't Load SiT session from [{_sitSessionStorage.Path}/SitSession.xml]");
            return sitSession;
        }

        /// <summary>
        /// Returns the lowest free index starting at 0, after sorting and removing duplicates.
        /// Examples: no entries gives 0, {1,2} gives 0, {0,1,3} gives 2, {0,1,2} gives 3.
        /// </summary>
        private static int CalculateNextIndex(StateInTimeSession sitSession)
        {
            List<int> indexes = sitSession.ServerSessionFiles.Select(obj => GetIndex(obj.FileName)).ToList();

            List<int> sortedIndex = indexes.OrderBy(obj => obj).Distinct().ToList();
            if (sortedIndex.Count > 0 && sortedIndex.First() == 0)
            {
                for (int i = 0; i < sortedIndex.Count - 1; ++i)
                {
                    if (sortedIndex[i + 1] != sortedIndex[i] + 1)
                        return sortedIndex[i] + 1;
                }

                return sortedIndex.Last() + 1;
            }

            return 0;
        }

        private static string GenerateServerSessionFileName(int indexServerSession)
        {
            // Zero-padded to ten digits, so index 5 gives "0000000005.session" and names sort by
            // index.
            return $"{indexServerSession:D10}.session";
        }

        private static string GenerateSystemSnapshotFilePath(int serverSessionIndex, int SystemSnapshotIndex, string ext)
        {
            return $"{serverSessionIndex:D10}_{SystemSnapshotIndex:D10}{ext}";
        }

        private static int GetIndex(string name)
        {
            // Removes every ".session" in the name and parses the rest. Any other name throws a
            // FormatException from int.Parse.
            return int.Parse(name.Replace(".session", string.Empty));
        }

        public IEnumerable<IServerSessionProvider> GetServerSessionProviders()
        {
            // ToList runs the enumeration at once, so broken entries are removed and deleted
            // during this call, not later when the result is used.
            return GetServerSessionProvidersEnumerator().ToList();
        }

        private IEnumerable<IServerSessionProvider> GetServerSessionProvidersEnumerator()
        {
            // The list is copied because the loop may remove entries from the session while
            // iterating.
            foreach (var serverSession in GetSitSessionUnsync().ServerSessionFiles.ToList())
            {
                ServerSessionProvider serverSessionProvider;
                try
                {
                    // Both GetIndex and the ServerSessionProvider constructor can throw for a
                    // broken entry. The catch below removes that entry from the XML, then deletes
                    // its file.
                    serverSessionProvider = new ServerSessionProvider(ContainerId, serverSession.FileName, _sitSessionStorage, GetIndex(serverSession.FileName));
                }
                catch (System.Exception e)
                {
                    var traceLogger = System.Threading.Thread.GetData(System.Threading.Thread.GetNamedDataSlot("TraceLogger")) as SCMLib.StateInTime.Library.EllavanLogging.ITraceLogger;

                    if (traceLogger != null)
                    {
                        traceLogger.TraceError($"Session [{serverSession}] in SiT session [{this}] is wrong: {e.Message}. Trying remove from SiT session");
                    }


                    try
                    {
                        UpdateSitSession(obj => { obj.ServerSessionFiles.Remove(serverSession); return obj; });
                    }
                    catch (System.Exception removeException)
                    {
                        // When a logger is present, a failed removal is logged and the entry is
                        // skipped. With no logger, the error is rethrown with both messages.
                        if (traceLogger != null)
                        {
                            traceLogger.TraceError($"Error remove from wrong session [{serverSession}] in SiT session [{this}]. Error: {removeException.Message}");
                            continue;
                        }


                        throw new System.Exception(
                            $"Error getServerSessionProviders for [{serverSession}] in SiT session [{this}]: {e.Message}. Error remove from SiT session: {removeException.Message}");
                    }

                    try
                    {
                        if (_sitSessionStorage.GetFileStorage().IsFileExists(serverSession.FileName))
                            _sitSessionStorage.GetFileStorage().DeleteFile(serverSession.FileName);
                    }
                    catch (System.Exception deleteException)
                    {
                        // As with removal: log and skip when a logger exists, otherwise throw.
                        if (traceLogger != null)
                        {
                            traceLogger.TraceError(
                                        $"Error delete wrong session [{serverSession}] in SiT session [{this}]. Error: {deleteException.Message}");
                            continue;
                        }


                        throw new System.Exception(
                            $"Error getServerSessionProviders for [{serverSession}] in SiT session [{this}]: {e.Message}.  Error delete SiT session: {deleteException.Message}");
                    }


                    // Without a trace logger, any broken entry ends the enumeration with an
                    // exception, even after cleanup succeeded.
                    if (traceLogger == null)
                        throw new System.Exception(
                            $"Error getServerSessionProviders for [{serverSession}] in SiT session [{this}]: {e.Message}");
                    continue;
                }


                yield return serverSessionProvider;
            }
        }

        public override string ToString()
        {
            // CreationTime and State each call GetSitSessionUnsync, so with caching off,
            // formatting this string reads the XML twice.
            return string.Format("[Container: {0}, SessionName: {1}, CreationTime: {2}, State: {3}]", ContainerId, Name,
                CreationTime, State);
    }
}
}
