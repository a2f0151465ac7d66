/*
 * Runs one collector process. Run picks a mode from ExtendedTaskInfo: it either drains the pending
 * upload queue or collects server data, and it turns the outcome into the process exit code. In
 * collection mode, ProcessData opens an optional output pipe, ties the caller's cancel event to a
 * cancellation token and builds the error listeners. CollectServerData then runs the servers
 * through a ServerMonitor, which is handed a shared list of DataSaver objects. That list later
 * drives the domain-account snapshot files, the session built for the database import, pruning of
 * old sessions and the auto-config signal node.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;
using Microsoft.Win32.SafeHandles;
using FSCRLib.AuditArchive;
using FSCRLib.DatabaseManagement.NG;
using FSCRLib.DataCollectors;
using FSCRLib.Impl.ThreadManagement;
using FSCRLib.Omits;
using FSCRLib.ServerAnalysis;
using FSCRLib.ServerSessions;
using FSCRLib.ShareAnalysis;
using FSCRLib.SCOM;
using FSCRLib.Sessions;
using FSCRLib.Sessions.FSCRSessions.Version2;
using FSCRLib.Streams.Util;
using FSCRLib.StaticReports.DataBase;
using FSCRLib.StaticReports.Interoperability;
using FSCRLib.TaskInfo;
using FSCRLib.TaskInfo.Version2;

namespace FSCRLib.Impl.Interoperability
{
    public class DataProcessor
    {
        internal const string ServerDirRootName = "s";
        /// <summary>
        /// Folder under LocalSavePath that holds the temporary directories of a database import;
        /// CleanTempPath deletes and recreates it on each import.
        /// </summary>
        internal const string TempDirRootName = "t";

        /// <summary>
        /// The exit code stays 0 on success and for any RunMode other than the three handled here.
        /// It becomes 234 when the upload queue could not be drained and 1 when an exception
        /// escapes. It is assigned after the try, so every path out sets it.
        /// </summary>
        public void Run(ExtendedTaskInfo eti, EventWaitHandle cancelEvent)
        {
            Tracer.TraceFormatInfo("Starting up Ellavan Server Collector");
            int nExit = 0;
            var taskInfo = eti.TaskInfo;
            try
            {
                // Applied before either mode runs, so later connections made through
                // ServicePointManager in this process use the configured protocols.
                SetSslProtocols(taskInfo.SslProtocolMask);

                if (RunMode.UploadQueue == eti.RunMode)
                {
                    var errorListener = new ErrorTracer();
                    var oldStyleOmitsProvider = new OmitListProvider(taskInfo.UnescapedProfileName,
                        taskInfo.DoNotFollowDfsLinks, eti.OmitStoreList, eti.OmitCollectList, errorListener);
                    // UploadPendingData returns false while records remain queued, for example
                    // when the uploader thread ended early.
                    if (!UploadPendingData(taskInfo, oldStyleOmitsProvider, errorListener))
                        nExit = 234;
                }
                else if (RunMode.Default == eti.RunMode || RunMode.Sit == eti.RunMode)
                {
                    // Sit mode turns the database session import on and default mode turns it off,
                    // whatever value the task info carried in.
                    taskInfo.SessionImport = RunMode.Sit == eti.RunMode;
                    taskInfo.SitZeroSessionUpdateInterval = 0;
                    ProcessData(eti, cancelEvent);
                }
            }
            catch (Exception e)
            {
                Tracer.TraceFormatInfo("Ellavan Server Collector failed with exception {0}", e);
                nExit = 1;
            }
            Environment.ExitCode = nExit;
        }

        /// <summary>
        /// Without a PipeName, both pipe and output stay null and are passed on as null to
        /// HealthLog and CollectServerData.
        /// </summary>
        private void ProcessData(ExtendedTaskInfo eti, EventWaitHandle cancelEvent)
        {
            var taskInfo = eti.TaskInfo;
            Tracer.TraceFormatInfo("Started with parameters: {0}", taskInfo.RawAuditedSystemConfiguration);
            AcNodePipeStreamOutput pipe = null;
            IOutputConveyer<Ellavan.AuditCore.IACNode> output = null;
            if (null != eti.PipeName)
            {
                pipe = new AcNodePipeStreamOutput("NSC", ShareHelper.GetPathPart(eti.PipeName));
                output = new ThreadSafeOutput<Ellavan.AuditCore.IACNode>(pipe);
                // The first flush of the new pipe goes through HangingMethodWrapper rather than
                // being called directly.
                var flushPipe = new HangingMethodWrapper(delegate { pipe.Flush(); }, 60);
                flushPipe.Execute();
            }
            // A using block on a null pipe is legal and disposes nothing, so the no-pipe case
            // needs no separate branch.
            using (pipe)
            using (var token = new ThreadManagement.CancellationTokenSource())
            {
                // The token's wait handle is pointed at the caller's cancel event, so signalling
                // that event is seen through the token. ownsHandle is false, so disposing the
                // token source leaves the caller's event open.
                token.Token.WaitHandle.SafeWaitHandle = new SafeWaitHandle(cancelEvent.SafeWaitHandle.DangerousGetHandle(), false);
                var errorsToList = new ErrorToScom(new HealthLog(output), taskInfo.UnescapedProfileName, DateTime.UtcNow);

                var errors = new List<Error>();

                var oldStyleOmitsProvider = new OmitListProvider(taskInfo.UnescapedProfileName, taskInfo.DoNotFollowDfsLinks, eti.OmitStoreList, eti.OmitCollectList, new ErrorsToList5(errorsToList.GetOutputForErrorWoTarget()));

                // errors is handed to CreateErrorOutput here and read again after collection to
                // choose the finish message.
                var finalErrorsToList = new ErrorsToList5(Impl.DataProcessor.CreateErrorOutput(errors, errorsToList.GetOutputForErrorWoTarget(), oldStyleOmitsProvider));
                CollectServerData(eti, output, oldStyleOmitsProvider, token.Token, errorsToList, finalErrorsToList);

                if (0 != errors.Count)
                {
                    string strErrors = string.Empty;
                    // Texts are joined with a trailing newline each, so errors "A" and "B" give
                    // "A", NewLine, "B", NewLine.
                    foreach (var error in errors)
                        strErrors += error.Text + Environment.NewLine;
                    Tracer.TraceFormatInfo(string.Format(Properties.Resources36.STR_ERR_FINISHED, strErrors));
                }
                else
                    Trace.TraceInformation(Properties.Resources36.STR_INFO_FINISHED);
            }
        }

        /// <summary>
        /// The accounts found in ad will be written to a file for every good monitored server session.
        /// After having collected all sessions write to a fscr session the fscr session will be saved in a local file and database.
        /// </summary>
        private void CollectServerData(ExtendedTaskInfo eti, IOutputConveyer<Ellavan.AuditCore.IACNode> ehd, IOmitListProvider oldStyleOmitsProvider, ICancellationToken cancel, IErrorListener errorsToList, IErrorListener finalErrorsToList)
        {
            var taskInfo = eti.TaskInfo;

            // serverErrorList is the same listener as finalErrorsToList; the empty-server warning
            // below goes through it.
            var serverErrorList = finalErrorsToList;

            Tracer.TraceFormatInfo("UseAgent {0}", taskInfo.UseAgent);
            Tracer.TraceFormatInfo("HDD_MODE_TYPE {0}", (int)taskInfo.ProcMode);
            Tracer.TraceFormatInfo("SessionExport {0}", taskInfo.SessionImport);
            Tracer.TraceFormatInfo("DaclCollection {0}", taskInfo.DaclReporting);
            Tracer.TraceFormatInfo("SaclCollection {0}", taskInfo.SaclReporting);
            Tracer.TraceFormatInfo("DaclWithShareLevelCollection {0}", taskInfo.DaclWithShareLevelReporting);
            Tracer.TraceInfo("Settings from ExtendedTaskInfo");


            // The task's own ThreadLimits replace the defaults only when set; MaxThreads then caps
            // the ServerMonitor.
            var limits = ThreadLimits.DefaultThreadLimits;
            if (null != taskInfo.ThreadLimits)
                limits = taskInfo.ThreadLimits;

            int nMaxThreads = limits.MaxThreads;

            #region collect server stuff

            var unused = new ServerHelper();
            var dataSavers = new List<DataSaver>();

            // collect data from managed objects
            Dictionary<string, CredentialInfo> serverAndCredentialInfo;
            Dictionary<string, BaseEntry> directories;
            // InitServers splits the task's EntryList into a credential map keyed by server and a
            // directory map; both maps feed NodeServerInfoProvider below.
            Impl.DataProcessor.InitServers(taskInfo.EntryList, finalErrorsToList, out serverAndCredentialInfo, out directories);

            // executed anytime and on host comp
            IList<string> serverList = new List<string>();
            {
                // The managed object keys are converted to UNC paths before the server names are
                // extracted from them.
                serverList = ShareHelper.GetServerList(ShareHelper.ConvertToUncPath(serverAndCredentialInfo.Keys));
                // An empty server list only adds a warning, and the run continues with no servers.
                if (0 == serverList.Count)
                    serverErrorList.Add(new ReportError(SeverityLevel.Warning, Funcs.MachineName, ResourcesEx.STR_ERROR_NO_SUITABLE_OBJ_IN_MO));
                var disp = new ItemDisplayInfoProvider(new ItemDisplayInfo(eti.ItemType, eti.ItemName));
                // Events collected from the servers pass through iMac, which converts each one
                // into nodes written to ehd.
                var iMac = new FsEvent2AcNodeOutput(new AcNodeConverter(4, ConfServer.CollectorConfigLoader.CollectorGuid, taskInfo.UnescapedProfileName, taskInfo.ProfileId, oldStyleOmitsProvider.GetOmitReportList(), disp), ehd);
                // ServerMonitor receives dataSavers; later steps read that list for the saved
                // server sessions.
                var serverMonitor = new ServerMonitor(cancel, nMaxThreads, dataSavers, finalErrorsToList);
                {
                    var serverClassProvider = new NodeServerInfoProvider(directories, serverAndCredentialInfo);
                    var infoCollectorFactory = new NodeInfoCollectorFactory(serverClassProvider);

                    ServerProvider serverProvider = null;
                    UserProcessor userProcessor = null;
                    // Domain accounts are gathered only when the session is imported and at least
                    // one of DACL, SACL or share-level DACL reporting is on. userProcessor stays
                    // null otherwise, and later code dereferences it only under this same flag.
                    bool needProcessDomainAccountsFoundInAudit = taskInfo.SessionImport && (taskInfo.DaclReporting || taskInfo.SaclReporting || taskInfo.DaclWithShareLevelReporting);
                    try
                    {
                        serverProvider = new ServerProvider(serverList, taskInfo, iMac, errorsToList, oldStyleOmitsProvider, infoCollectorFactory, serverClassProvider, finalErrorsToList);
                        serverProvider.SitOnly = RunMode.Sit == eti.RunMode;
                        serverProvider.UseShortDirTree = true;
                        if (needProcessDomainAccountsFoundInAudit)
                        {
                            // The task's account builds both the server type provider and the
                            // impersonation token for the accounts thread.
                            var prioritizedCred = new NetworkCredential(taskInfo.UserAccount, taskInfo.UserPassword);
                            userProcessor = new UserProcessor(serverClassProvider.GetServerTypeProvider(prioritizedCred), finalErrorsToList);
                            RunServersWithUserProcessor(serverMonitor, serverProvider, userProcessor, Impl.DataProcessor.CreateToken(prioritizedCred), cancel);
                        }
                        else
                            RunServersSimple(serverMonitor, serverProvider);
                    }
                    finally
                    {
                        // This dispose also covers an exception thrown while the provider is built
                        // or while the servers run.
                        if (null != serverProvider)
                            serverProvider.Dispose();
                    }

                    // On cancellation the method returns before the account files, session
                    // creation, import and pruning.
                    if (cancel.IsCancellationRequested)
                        return;

                    if (needProcessDomainAccountsFoundInAudit)
                    {
                        Tracer.TraceFormatInfo("Processing domain accounts collected in monitored server audit: {0} accounts",
                            userProcessor.AccountTableSize);
                        // Each saved server session gets its own copy of the accounts file. The
                        // file is named from that session's start time and placed in its save
                        // directory.
                        foreach (var ds in dataSavers)
                        {
                            var adAccountFileName =
                                ServerSessionData.ConstructAdUserSnapshotName(ds.Session.StartTime);
                            string adAccountFilePath = Funcs.Combine(ds.SaveToDir, adAccountFileName);
                            try
                            {
                                userProcessor.WriteUsersToFile(adAccountFilePath);
                                // The snapshot is recorded in the session data only after the file
                                // was written. A failed write is only traced and is not reported
                                // to the error listeners.
                                ds.SessionData.AddAdUsersSnapshot(adAccountFileName);
                            }
                            catch (Exception e)
                            {
                                Tracer.TraceFormatInfo("Failed writing AD accounts file '{0}' for server '{1}': {2}",
                                    adAccountFilePath, ds.ServerName, e);
                            }
                        }
                    }

                    if (cancel.IsCancellationRequested) return;
                    FscrSession fscrSession;
                    {
                        // The session is built from every data saver and is given an empty error
                        // list.
                        fscrSession = SessionHelper.CreateFscrSession(dataSavers, taskInfo, new List<Error>().AsReadOnly());
                        // ImportToDataBase catches its own errors, so the pruning below runs even
                        // when the import fails.
                        if (taskInfo.SessionImport)
                            ImportToDataBase(fscrSession, taskInfo, oldStyleOmitsProvider, eti.ItemId,
                                eti.ItemName, eti.ResultPath, finalErrorsToList);
                        //3. Garbage Collecter
                        bool queueDataPresent = false;
                        foreach (var saver in dataSavers)
                        {
                            // Each saver's directory is pruned by RemoveSessionsByCount with a
                            // count of 2, whether or not the import ran.
                            ServerProcessor.RemoveSessionsByCount(new ServerSessionHelper(false, finalErrorsToList),
                                saver.SaveToDir, 2);
                            queueDataPresent |= saver.AuditAutoConfigRunning;
                        }
                        // One signal node is written for the whole run, not one per saver, when
                        // any saver reported auto-config running; it is disposed after the write.
                        if (queueDataPresent)
                        {
                            using (var node = CreateAutoConfigSignalNode())
                                ehd.Write(node);
                        }
                    }
                }
            }
            #endregion
        }

        /// <summary>
        /// Builds a signal node carrying the upload flag; the caller owns the returned node and
        /// must dispose it. If adding the attribute throws, the half-built node is disposed before
        /// the exception is rethrown.
        /// </summary>
        private static Ellavan.AuditCore.IACNode CreateAutoConfigSignalNode()
        {
            Ellavan.AuditCore.IACNode result = null;
            Ellavan.AuditCore.IACNode data = null;
            try
            {
                data = Ellavan.AuditCore.ACNodeFactory.CreateNode(NegotiationTypes.cnstSignalNodeId, NegotiationTypes.cnstSignalNodeId);
                result = data;
                data.CreateAttribute(NegotiationTypes.cnstSignalUploadId, true);
                return result;
            }
            catch (Exception)
            {
                if (null != data)
                    data.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Runs all servers on serverMonitor, then disposes serverProvider even if Run throws.
        /// </summary>
        private void RunServersSimple(ServerMonitor serverMonitor, ServerProvider serverProvider)
        {
            try
            {
                serverMonitor.Run(serverProvider);
            }
            finally
            {
                if (null != serverProvider)
                    serverProvider.Dispose();
            }
            Tracer.TraceFormatInfo("Sessions for all servers created");
        }

        /// <summary>
        /// userProcessor is registered as a listener on serverProvider before any server runs, so
        /// it sees the resource nodes from every server. Its thread is started inside an
        /// impersonation context for the given token. After the servers finish, Stop is requested
        /// and Join is polled once a second until the thread ends. If cancellation is requested
        /// first, the method returns without waiting further.
        /// </summary>
        private void RunServersWithUserProcessor(ServerMonitor serverMonitor, ServerProvider serverProvider, UserProcessor userProcessor, ImpersonationToken impToken, ICancellationToken cancel)
        {
            serverProvider.AddResourceNodeListener(userProcessor);
            using (new ImpersonationContext(impToken))
            {
                Tracer.TraceFormatInfo("Starting domain accounts processing thread");
                userProcessor.Start();
            }
            RunServersSimple(serverMonitor, serverProvider);
            Tracer.TraceFormatInfo("Waiting domain accounts processing thread");
            userProcessor.Stop();
            while (!cancel.IsCancellationRequested)
                if (userProcessor.Join(1000)) break;
            Tracer.TraceFormatInfo("Domain accounts processing done");
        }

        /// <summary>
        /// gets all uploadable data and tries to send this to AD
        /// </summary>
        private bool UploadPendingData(CTaskInfo taskInfo, IOmitListProvider omitProvider, IErrorListener scomErrorList)
        {
            AuditArchiveBulkWriter bulkWriter = null;
            FsEventUploader mo = null;
            try
            {
                bulkWriter = new AuditArchiveBulkWriter(4, ConfServer.CollectorConfigLoader.CollectorGuid, taskInfo.UnescapedProfileName, taskInfo.ProfileId, omitProvider.GetOmitReportList(), new DummyItemInfoProvider());
                // The uploader reads queued datasets from the DATASETS_FOLDER under this profile's
                // full-edition managed-object output directory and writes them through bulkWriter.
                mo = new FsEventUploader(Funcs.Combine(FSSnapFunctions.GetManagedObjectOutDir(taskInfo.LocalSavePath, taskInfo.ProfileIdString, EditionType.FullEdition), Ellavan.AuditCore.AuditCoreConst.DATASETS_FOLDER),
                                         taskInfo.AcOutputOptions,
                                         bulkWriter,
                                         new ServerAnalysis.ServerErrorListener(Funcs.MachineName, scomErrorList));
                Tracer.TraceFormatInfo("Init: In queue {0}, Total {1}, FileOffset {2} File {3}", mo.Uploader.QueueSize, mo.Uploader.FullSize, mo.Uploader.ReaderOffset, mo.Uploader.ReaderFile);
                Tracer.TraceFormatInfo("Bulk limits: Size {0} DelayMs {1} MaxCount {2} Multiplier {3}", taskInfo.AcOutputOptions.BulkSize, taskInfo.AcOutputOptions.RetryOnBusyDelayMs, taskInfo.AcOutputOptions.RetryOnBusyMaxCount, taskInfo.AcOutputOptions.RetryOnBusyMultiplier);

                mo.Uploader.Start();
                Tracer.TraceFormatInfo("Writing {0} records", mo.Uploader.FullSize);
                while (0 != mo.Uploader.FullSize && mo.Uploader.IsAlive)
                {
                    // Joining the current thread with a timeout just blocks for that time, so this
                    // polls once a second until the queue is empty or the uploader thread has
                    // died.
                    System.Threading.Thread.CurrentThread.Join(1000);
                }

                mo.Uploader.CheckCounters();
                Tracer.TraceFormatInfo("Will stop writing: In queue {0}, Total {1}, FileOffset {2} File {3}, FileCount {4}", mo.Uploader.QueueSize, mo.Uploader.FullSize, mo.Uploader.ReaderOffset, mo.Uploader.ReaderFile, mo.Uploader.UploadCounter);
                if (mo.Uploader.IsAlive) // external signal can kill uploader
                {
                    // Only a live uploader is stopped, and it is given up to 30 seconds to finish.
                    mo.Uploader.Stop();
                    mo.Uploader.Join(30000);
                }
                // Success means nothing is left to upload; an uploader that died with records
                // still queued yields false.
                return 0 == mo.Uploader.FullSize;
            }
            finally
            {
                // mo is disposed before bulkWriter, which it writes through.
                if (null != mo)
                    mo.Dispose();
                if (null != bulkWriter)
                    bulkWriter.Dispose();
            }
        }

        /// <summary>
        /// Imports the fscr session into the database. On error the error is traced and
        /// reported to the error listener.
        /// </summary>
        private static void ImportToDataBase(FscrSession fscrSession, CTaskInfo taskInfo, IOmitListProvider omitProvider, string managedObjectId, string itemName, string resultPath, IErrorListener serverErrorList)
        {
            ImportHelper3 importHelper = null;
            TempPathCleaner tempPathCleaner = null;
            IDisposable tokenDisposable = null;
            try
            {
                tempPathCleaner = null;
                Tracer.TraceFormatInfo("Session import...");
                Tracer.TraceFormatInfo("SitStoreNullMask {0}", taskInfo.SitStoreNullMask);
                Tracer.TraceFormatInfo("SitIncludeOwnership {0}", taskInfo.SitIncludeOwnership);

                var options = new SitImportOptions();
                options.DaclOptions.EnableS4uDebugMode = taskInfo.SitEnableS4uDebugMode;
                // The omit token-group list is resolved to SIDs for this profile before it is
                // stored in the DACL options.
                options.DaclOptions.OmitTokenGroups = omitProvider.GetOmitTokeGroupsList().GetSidList(taskInfo.UnescapedProfileName);
                options.DaclOptions.StoreNullMask = taskInfo.SitStoreNullMask;
                options.DaclOptions.IncludeOwnership = taskInfo.SitIncludeOwnership;
                options.BulkLimits = taskInfo.SitBulkLimits;

                string tempRoot = Funcs.Combine(taskInfo.LocalSavePath, TempDirRootName);
                // The whole temp root is deleted and recreated, which removes leftovers of earlier
                // imports; each import then works in a new, randomly named subdirectory.
                CleanTempPath(tempRoot);
                tempPathCleaner = new TempPathCleaner(Funcs.Combine(taskInfo.LocalSavePath, TempDirRootName, System.IO.Path.GetRandomFileName()));
                System.IO.Directory.CreateDirectory(tempPathCleaner.TempDir);
                // due to types ambiguity it is not possible to use 'using' for such initialization
                // ReSharper disable UseObjectOrCollectionInitializer
                importHelper = new ImportHelper3(null, options, tempPathCleaner.TempDir);
                importHelper.AddListener(new ObjectImportTracer(TimeSpan.FromMinutes(2)));
                // ReSharper restore UseObjectOrCollectionInitializer
                importHelper.ImportFscrSession(Funcs.Combine(taskInfo.LocalSavePath, DbEventListener.DBErrorDir),
                    fscrSession, taskInfo.DaclReporting, taskInfo.SaclReporting,
                    taskInfo.DaclWithShareLevelReporting, managedObjectId, itemName, resultPath);

                Tracer.TraceFormatInfo("Session import done");
            }
            catch (Exception e)
            {
                // The full exception goes to the trace, while the listener gets only its message
                // at Error severity; nothing is rethrown.
                Tracer.TraceFormatInfo(Properties.Resources.STR_ERR_STORING_SNAPSHOT_TO_DB, e);
                serverErrorList.Add(new ReportError(SeverityLevel.Error, Funcs.MachineName,
                    string.Format(Properties.Resources.STR_ERR_STORING_SNAPSHOT_TO_DB, e.Message)));
            }
            finally
            {
                // importHelper is disposed before tempPathCleaner, whose directory the helper was
                // given.
                if (null != importHelper)
                    importHelper.Dispose();
                if (null != tempPathCleaner)
                    tempPathCleaner.Dispose();
                var disposable = tokenDisposable as IDisposable;
                if (null != disposable)
                    disposable.Dispose();
            }
        }

        /// <summary>
        /// Returns the same ItemDisplayInfo for every item value, so all events converted in one
        /// run carry the task's item type and name.
        /// </summary>
        private sealed class ItemDisplayInfoProvider : FSCRLib.AuditArchive.IItemDisplayInfoProvider
        {
            private ItemDisplayInfo data;
            public ItemDisplayInfoProvider(ItemDisplayInfo data)
            {
                this.data = data;
            }

            public ItemDisplayInfo GetDisplayInfo(string itemValue)
            {
                return data;
            }
        }

        /// <summary>
        /// Pair of item type and item value text, set once in the constructor and only read
        /// afterwards.
        /// </summary>
        public class ItemDisplayInfo
        {
            private string _itemType;
            private string _itemValueString;

            public ItemDisplayInfo(string itemType, string itemValueString)
            {
                _itemType = itemType;
                _itemValueString = itemValueString;
            }

            public string ItemType { get { return _itemType; } }
            public string ItemValueString { get { return _itemValueString; } }
        }

        /// <summary>
        /// Deletes eventDir with its contents if it exists, then recreates it. A failed delete is
        /// only traced; CreateDirectory still runs, and any exception it throws reaches the caller.
        /// </summary>
        private static void CleanTempPath(string eventDir)
        {
            Exception lastException = null;
            try
            {
                if (Directory.Exists(eventDir))
                    Directory.Delete(eventDir, true);
            }
            catch (Exception e)
            {
                lastException = e;
                Tracer.TraceFormatInfo("Failed recreating temporary directory '{0}': {1}", eventDir, lastException);
            }
            // ignoring exception
            Directory.CreateDirectory(eventDir);
        }

        /// <summary>
        /// A nonzero mask is cast straight to SecurityProtocolType, so 3072 selects only Tls12. A
        /// zero mask starts from SystemDefault and ORs in every member the enum defines. The result
        /// is set process-wide on ServicePointManager.
        /// </summary>
        public static void SetSslProtocols(int sslProtoMask)
        {
            SecurityProtocolType sslProto = SecurityProtocolType.SystemDefault;
            if (0 != sslProtoMask)
                sslProto = (SecurityProtocolType)sslProtoMask;
            else
                foreach (SecurityProtocolType proto in Enum.GetValues(typeof(SecurityProtocolType)))
                    sslProto |= proto;
            ServicePointManager.SecurityProtocol = sslProto;
        }
    }
}
