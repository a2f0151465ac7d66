/*
 * Imports an FSCR session into alien snapshots, one server session at a time. ImportFscrSession
 * first fills an account table from AD user snapshots read under impersonation, builds an
 * ImportConverter from it, then for each server session prepares ImportInfo and sends its first
 * file system snapshot, or an empty list, through ConvertSnapshot to AlienSnapshot.ConvertToAlien.
 * The impersonation provider from the constructor and the converter created during import are
 * shared fields released by Dispose. OnSave listeners live in one delegate field updated by
 * compare-and-swap.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using FSCRLib.DataCollectors;
using FSCRLib.Sessions;
using FSCRLib.Sessions.FSCRSessions.Version2;
using FSCRLib.ServerAnalysis;
using FSCRLib.ServerSessions;
using FSCRLib.ServerSessions.Version2;
using FSCRLib.ShareAnalysis;
using FSCRLib.Streams.Util;
using FSCRLib.Streams.Util.Readers;
using FSCRLib.StaticReports.DataBase;

namespace FSCRLib.StaticReports.Interoperability
{
    public class ImportHelper3: IDisposable
    {
        /// <summary>
        /// The credentials are kept only inside the impersonation provider, which this object owns
        /// and disposes; the converter is not created until ImportFscrSession runs.
        /// </summary>
        public ImportHelper3(LogonCredentials cred, SitImportOptions opt, string tempDir)
        {
            _ipcp = new ImpersonationContextProvider(cred);

            _tempDir = tempDir;
            
            _options = opt;
        }
        
        public void AddListener(IObjectImportListener2 ioil) { AddOnSaveEventWithLock(ioil.OnSave); }
        
        private delegate void OnSaveDelegate(IDictionary<string, long> param0);
        
        /// <summary>
        /// Combines the current delegate with the new one and retries with CompareExchange until no
        /// other thread changed the field in between, so concurrent subscriptions are not lost.
        /// </summary>
        private void AddOnSaveEventWithLock(OnSaveDelegate value)
        {
            OnSaveDelegate comparand;
            OnSaveDelegate value2;
            do
            {
                comparand = OnSaveEvent;
                value2 = (OnSaveDelegate)Delegate.Combine(comparand, value);
            }while(Interlocked.CompareExchange(ref OnSaveEvent, value2, comparand) != comparand);
        }
        
        /// <summary>
        /// Same retry loop using Delegate.Remove; removing a handler that is not subscribed leaves
        /// the list unchanged.
        /// </summary>
        private void RemoveOnSaveEventWithLock(OnSaveDelegate value)
        {
            OnSaveDelegate comparand;
            OnSaveDelegate value2;
            do
            {
                comparand = OnSaveEvent;
                value2 = (OnSaveDelegate)Delegate.Remove(comparand, value);
            }while(Interlocked.CompareExchange(ref OnSaveEvent, value2, comparand) != comparand);
        }
        
        protected virtual void RaiseSnapshotImportedEventEvent(IDictionary<string,long> counters)
        {
            if (OnSaveEvent != null)
            {
                OnSaveEvent(counters);
            }
        }
        
        public void ImportFscrSession(string serverSessionDir, FscrSession session, bool processDacl,
          bool processSacl, bool processDaclWithShareLevel, string itemId, string itemName, string resultDir)
        {
            if (session == null)
            {
                throw new ArgumentNullException(v.mv(912316155));
            }
            
            AccountTable accountTable = new AccountTable();
            
            new ServerSessionHelper(true, new ServerAnalysis.ErrorTracer());
            // This loop only builds the account table: it skips every server session when no ACL
            // processing is requested, and otherwise reads the first server session's AD user
            // snapshots and stops.
            foreach (ServerSession serverSession in session.ServerSessions)
            {
                string path = Funcs.Combine(serverSessionDir, serverSession.ServerName);
                if (!processDacl && !processSacl && !processDaclWithShareLevel)
                {
                    continue;
                }
                foreach (string adUsersSnapshot in serverSession.AdUsersSnapshots)
                {
                    string accountTablePath = Funcs.Combine(path, adUsersSnapshot);
                    // Each snapshot file is read under the impersonated identity, and its account
                    // keys go to Replace in the order the snapshots are listed.
                    using (ImpersonationContext ic = _ipcp.GetImpersonationContext())
                    {
                        accountTable.Replace(AccountTableIo.ReadAccountTable(accountTablePath).Keys);
                    }
                }
                break;
            }

            // The converter is built once per call from the account table and used by every server
            // session below; ConvertSnapshot depends on it being set here.
            SurrogateSidProvider surrogateSidProvider = new SurrogateSidProvider(accountTable);
            _converter = new ImportConverter(surrogateSidProvider);
            _converter.InitAclProcessor(_options.DaclOptions);
            Tracer.TraceFormatInfo(v.mv(912315238), processDacl | processSacl | processDaclWithShareLevel, session.StartTime);
            Tracer.TraceInfo(v.mv(912315181));
            // collectCounters is one object for the whole session; convertInfo below is the same
            // reference, so ItemId is overwritten on it for each server session.
            ConvertInfo collectCounters = new ConvertInfo();
            collectCounters.ItemName = itemName;
            collectCounters.ManagedObjectDisplayName = session.TaskInfo.UnescapedProfileName;
            collectCounters.ManagedObjectId = session.TaskInfo.ProfileIdString;
            collectCounters.Timestamp = session.StartTime;

            foreach (ServerSession serverSession2 in session.ServerSessions)
            {
                HashSet20<BaseNode> hashSet20 = new HashSet20<BaseNode>();
                hashSet20.Put(serverSession2.Node);
                ImportInfo importInfo = new ImportInfo();
                importInfo.Accounts = accountTable;
                importInfo.Node = serverSession2.Node;
                importInfo.ProcessDacl = processDacl;
                importInfo.ProcessSacl = processSacl;
                importInfo.ProcessDaclWithShareLevel = processDaclWithShareLevel;
                importInfo.ServerNodes = hashSet20;
                importInfo.SessionDate = session.StartTime;

                ConvertInfo convertInfo = collectCounters;
                string itemId2 = itemId;
                // Without a caller-supplied id, each server session gets its own new GUID; with
                // one, all server sessions share it.
                if (itemId == null)
                {
                    itemId2 = Guid.NewGuid().ToString();
                }
                convertInfo.ItemId = itemId2;

                string workingDirectory = Funcs.Combine(serverSessionDir, serverSession2.ServerName);
                // Only the first file system snapshot of a server is converted; a server with none
                // still goes through conversion, with an empty input and its share paths.
                if (serverSession2.FileSystemSnapshots.Count > 0)
                {
                    FileSystemSnapshotFile fileSystemSnapshotFile = serverSession2.FileSystemSnapshots[0];
                    Tracer.TraceFormatInfo(v.mv(912315331), serverSession2.ServerName, fileSystemSnapshotFile.Count);
                    SnapshotReader item = new SnapshotReader(workingDirectory, fileSystemSnapshotFile);
                    ConvertSnapshot(item, serverSession2.SharePaths, importInfo, collectCounters, resultDir);
                }
                else
                {
                    Tracer.TraceFormatInfo(v.mv(912315280), serverSession2.ServerName);
                    ReaderToConveyer<FSObject> item2 = new ReaderToConveyer<FSObject>(new List<FSObject>());
                    ConvertSnapshot(item2, serverSession2.SharePaths, importInfo, collectCounters, resultDir);
                }
                _converter.ClearAclProcessor();
            }
        }
        
        private void ConvertSnapshot(IInputProvider<FSObject> input, ICollection<SharePath> shares, ImportInfo info,
          ConvertInfo collectCounters, string resultDir)
        {
            // Reads from the input go through an ImpersonatedInput built on the same impersonation
            // provider used for the account snapshots.
            IInputProvider<FSObject> input2 = new ImpersonatedInput<FSObject>(input, _ipcp);

            AlienSnapshot alienSnapshot = null;
            // The converter and import info reach AlienSnapshot only when plain or share-level
            // DACL processing is requested; other imports use the temp-directory-only constructor.
            if (info.ProcessDacl || info.ProcessDaclWithShareLevel)
            {
                alienSnapshot = new AlienSnapshot(_tempDir, _converter, info);
            }
            else
            {
                alienSnapshot = new AlienSnapshot(_tempDir);
            }

            alienSnapshot.ConvertToAlien(input2, collectCounters, shares, resultDir);
        }
        
        /// <summary>
        /// Releases the converter, if an import created one, and the impersonation provider.
        /// </summary>
        public void Dispose() { Dispose(true); GC.SuppressFinalize(this); }
        
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_converter != null)
                {
                    _converter.Dispose();
                }
                
                if (_ipcp != null)
                {
                    _ipcp.Dispose();
                }
            }
        }
        
        private ImportConverter _converter;
        private SitImportOptions _options;
        private ImpersonationContextProvider _ipcp;
        private string _tempDir;
        private OnSaveDelegate OnSaveEvent;
    }
}
