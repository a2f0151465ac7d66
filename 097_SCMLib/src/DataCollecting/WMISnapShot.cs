/*
 * Collects a configuration snapshot of one server and writes it as lines of text into a zip file.
 * WMISnapShot only holds settings; each SaveSnapshot call builds a SnapshotSession that opens the
 * zip writer, builds the list of data providers, and drains them into the writer either one after
 * another or on one background thread per provider. All writes go through the same writer, and
 * each write is done under a lock on that writer object. Per-error throttling state and the error
 * listeners are shared by every provider of a session. SnapshotOptions is filled by the caller
 * through Options before SaveSnapshot.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using Ellavan.WSA.Common;
using EllaVan.Parsers;
using SCMLib;
using SCMLib.DataCollecting.FileShares;
using SCMLib.EventAnalysis.Rules;
using SCMLib.Impersonation;
using SCMLib.Impl;
using SCMLib.StateInTime.Library.Common.ContextLock;
using SCMLib.StateInTime.Library.Common.Lock;
using SCMLib.Streams.Util;
using SCMLib.Streams.Util.Writers;
using SCMLib.TaskInfo.Version3;
using SCMLib.Omits;
using SCMLib.ServerAnalysis;
using SCMLib.ServerSessions;
using SCMLib.ServerSessions.Listeners;

namespace SCMLib.DataCollecting
{
    /// <summary>
    /// Keeps the target node, audit scope, credential, omit list, custom registry keys and two
    /// error listeners, and passes them unchanged to a new SnapshotSession on every SaveSnapshot
    /// call.
    /// </summary>
    public class WMISnapShot
    {
        private string snapshotFileName;
        
        private readonly IErrorListener TaskErrorListner;
        
        private readonly IErrorListener AACErrorListner;
        
        /// <summary>
        /// Audit scope flags; CreateProviderChain ANDs them with each report flag to decide which
        /// object patterns take part in provider selection.
        /// </summary>
        private AuditType scopeFlags;
        
        private BaseNode node;
        
        private OmitCollectList omitCollectList;
        
        private CustomRegistryKeyList regKeysLst;
        
        private NetworkCredential credential;
        
        /// <summary>
        /// Created once and never replaced; callers adjust it through Options before SaveSnapshot,
        /// and the session receives this same instance rather than a copy.
        /// </summary>
        private readonly SnapshotOptions _options = new SnapshotOptions();

        public WMISnapShot(string snapshotFullFileName, BaseNode node, AuditType conf, NetworkCredential cred,
            OmitCollectList ocl, CustomRegistryKeyList crkl, IErrorListener iel, IErrorListener aacIel)
        {
            snapshotFileName = snapshotFullFileName;
            this.node = node;
            TaskErrorListner = iel;
            AACErrorListner = aacIel;
            scopeFlags = conf;
            omitCollectList = ocl;
            regKeysLst = crkl;
            credential = cred;
        }

        public SnapshotOptions Options
        {
            get { return _options; }
        }

        /// <summary>
        /// Runs one full collection synchronously on the calling thread; the session reports its
        /// own general failures, so mostly cancellation and failures while building the session
        /// reach the catch blocks here.
        /// </summary>
        public void SaveSnapshot(ICancellationToken ict)
        {
            Tracer.TraceInfo("WMISnapShot.SaveSnapshot(...) - Enter");
            try
            {
                SnapshotSession session = new SnapshotSession(snapshotFileName, node, scopeFlags, credential,
                    omitCollectList, regKeysLst, Options, TaskErrorListner, AACErrorListner);
                session.Run(ict);
            }
            catch (OperationCanceledException)
            {
                // Cancellation is rethrown without being traced as a failure.
                throw;
            }
            catch (Exception ex)
            {
                Tracer.TraceFormatInfo("WMISnapShot.SaveSnapshot(...) - Exception occured: {0}", ex);
                throw;
            }
            // Reached only when the session returns normally; both catch blocks rethrow.
            Tracer.TraceInfo("WMISnapShot.SaveSnapshot(...) - Exit");
        }

        /// <summary>
        /// Single-use worker for one snapshot: its constructor precomputes the pattern map from the
        /// audit set, and Run writes the whole file and disposes the writer.
        /// </summary>
        private sealed class SnapshotSession
        {
            private BaseNode node;

            private AuditType scopeFlags;

            private OmitCollectList omitCollectList;

            private CustomRegistryKeyList regKeysLst;

            private NetworkCredential credential;

            private readonly IErrorListener TaskErrorListner;

            private readonly IErrorListener AACErrorListner;

            private SnapshotOptions _options;

            /// <summary>
            /// Maps each report flag to the regex masks of its category; only flags also present in
            /// the audit scope contribute patterns.
            /// </summary>
            private Dictionary<ReportFlags, LinkedList<ObjectRegexMask>> ObjPathsVsFlags;

            private string snapshotFileName = string.Empty;

            /// <summary>
            /// Keyed by error source (the provider's ToString), then by error code, holding the
            /// remaining count used to throttle repeated errors from the same source.
            /// </summary>
            private Dictionary<string, IDictionary<int, int>> ErrCntVsWmiErrCodeInErrSourceCntDict 
                = new Dictionary<string, IDictionary<int, int>>();

            public SnapshotSession(string snapshotFullFileName, BaseNode node, AuditType conf, NetworkCredential cred,
                OmitCollectList ocl, CustomRegistryKeyList crkl, SnapshotOptions options, IErrorListener iel, IErrorListener aacIel)
            {
                omitCollectList = ocl;
                regKeysLst = crkl;
                credential = cred;
                _options = options;
                this.node = node;
                scopeFlags = conf;
                snapshotFileName = snapshotFullFileName;
                // Built here so that Run only needs the precomputed map, not the audit set itself.
                ObjPathsVsFlags = ExtractObjVsFlags(options.AuditSetValue);
                TaskErrorListner = iel;
                AACErrorListner = aacIel;
            }

            /// <summary>
            /// Static, so every session in the process shares it; CreateProviderChain wraps it with
            /// the server name as context.
            /// </summary>
            private static readonly IContextLock<string> SoftwareContextLock = new CriticalSectionContextLock<string>();

            public void Run(ICancellationToken ict)
            {
                ManageSnapshot(ict);
            }

            /// <summary>
            /// Turns audit categories into a flag-to-pattern map. Masks that are not
            /// ObjectRegexMask are dropped, and if two categories carry the same flags, the later
            /// category's list replaces the earlier one.
            /// </summary>
            private static Dictionary<ReportFlags, LinkedList<ObjectRegexMask>> ExtractObjVsFlags(AuditSet auditSetRules)
            {
                Dictionary<ReportFlags, LinkedList<ObjectRegexMask>> objVsFlags = new Dictionary<ReportFlags, LinkedList<ObjectRegexMask>>();
                try
                {
                    foreach (AuditSet.Category cat in auditSetRules.Categories)
                    {
                        // Any exception, including the NullReferenceException from a null audit
                        // set, is only traced, and the map built up to that point is still
                        // returned.
                        objVsFlags[cat.flags] = new LinkedList<ObjectRegexMask>();
                        foreach (ObjectMask mask in cat.masks)
                        {// Add it in regex list.
                            if (mask is ObjectRegexMask maskData)
                            {
                                objVsFlags[cat.flags].AddLast(maskData);
                            }
                        }
                    }
                }
                catch (Exception exc)
                {
                    Tracer.TraceFormatInfo(string.Format(@"WMISnapShot.ExtractObjVsFlags(...) - Not processed 'ScopeReports' section: {0}", exc));
                }
                return objVsFlags;
            }

            private bool AddAndTraceError(string message, int errorCode, RecordBuilder recordBuilder, 
                string errSource, ICancellationToken cancellationToken)
            {
                return AddAndTraceError(message, errorCode, recordBuilder, errSource, TaskErrorListner, cancellationToken);
            }

            private bool AddAndTraceServerInfoError(string message, int errorCode, RecordBuilder recordBuilder,
                string errSource, ICancellationToken cancellationToken)
            {
                return AddAndTraceError(message, errorCode, recordBuilder, errSource, AACErrorListner, cancellationToken);
            }

            /// <summary>
            /// Records an error with throttling and returns whether the caller should also trace
            /// the exception text. Per source and code, the first three occurrences are reported,
            /// the fourth adds one warning instead, and later ones are dropped. The result is true
            /// when an error was added; when suppressed it is true only at trace level 100 or
            /// higher.
            /// </summary>
            private bool AddAndTraceError(string message, int errorCode, RecordBuilder recordBuilder, string errSource,
                IErrorListener errListener, ICancellationToken cancellationToken)
            {
                // Nothing is recorded or counted once cancellation is requested, and false stops
                // the caller from tracing.
                if (cancellationToken.IsCancellationRequested)
                    return false;

                IDictionary<int, int> errCntVsWmiErrCodeDict;

                // Only finding or creating the per-source dictionary is done under this lock.
                lock (ErrCntVsWmiErrCodeInErrSourceCntDict)
                { // Dictionary 'ErrCntVsWmiErrCodeInErrSourceCntDict' is accessed in multithreaded mode.
                    // Check counters. Error number of this type for errSource.
                    if (!ErrCntVsWmiErrCodeInErrSourceCntDict.TryGetValue(errSource, out errCntVsWmiErrCodeDict))
                    { // Create a new one.
                        errCntVsWmiErrCodeDict = new Dictionary<int, int>();
                        ErrCntVsWmiErrCodeInErrSourceCntDict.Add(errSource, errCntVsWmiErrCodeDict);
                    }
                }

                // Code 0 always falls to the else branch and is reset to 2, so errors without a
                // code are never throttled.
                if (errorCode != 0 && errCntVsWmiErrCodeDict.ContainsKey(errorCode))
                { // Determine the counter value.

                    // Trace for one code: first call sets 2 and reports; second 2→1, third 1→0,
                    // both report; fourth sees 0, adds the warning and moves to -1; fifth and
                    // later see -1 and only return the trace-level test.
                    if (errCntVsWmiErrCodeDict[errorCode] <= 0)
                    { // Add it to errors.
                        if (errCntVsWmiErrCodeDict[errorCode] == 0)
                        {
                            Error ogErr = new Error(SeverityLevel.Warning, node.ServerData.ServerName,
                                string.Format(Properties.Resources.ErrTooMuchErrors, errSource));
                            TaskErrorListner.Add(ogErr);

                            errCntVsWmiErrCodeDict[errorCode]--;
                        }

                        // The "too many errors" warning always goes to the task listener, even
                        // when the handler in use is the AAC one.
                        return Tracer.TraceLevel >= (uint)Tracer.Level.Level100;
                    }
                    errCntVsWmiErrCodeDict[errorCode]--;
                }
                else
                {
                    // First sighting of this code for this source: two more full reports remain
                    // before the warning.
                    errCntVsWmiErrCodeDict[errorCode] = 2;
                }
                // Add error
                errListener.Add(new Error(SeverityLevel.Error, node.ServerData.ServerName, message));
                return true;
            }

            /// <summary>
            /// Builds every candidate provider, then keeps only those with a WMI class that matches
            /// at least one collected pattern. Rejected providers are disposed here; kept ones are
            /// disposed by DumpSnapshot. With no patterns at all, every provider is disposed and
            /// the result is empty.
            /// </summary>
            private IEnumerable<ServerInfoProvider> CreateProviderChain(OmitCollectList omitCollectList, ICancellationToken cancellationToken)
            {
                // Both handlers capture the token, so any provider error after cancellation is
                // ignored by AddAndTraceError.
                ErrorHandler handler = (message, errorCode, recordBuilder, errSource) => 
                    AddAndTraceError(message, errorCode, recordBuilder, errSource, cancellationToken);
                ErrorHandler aacHandler = (message, errorCode, recordBuilder, errSource) => 
                    AddAndTraceServerInfoError(message, errorCode, recordBuilder, errSource, cancellationToken);

                List<ServerInfoProvider> providers = new List<ServerInfoProvider>();

                NetworkCredential cred = null;
                // With local WMI the credential is withheld from the WMI-based providers; the
                // service-account check below still uses it.
                if (!_options.IsWmiLocal) cred = credential;
                
                providers.Add(new DNSDataProvider2(node.ServerData.ServerName, cred, handler, omitCollectList,
                    _options, cancellationToken));

                ICollection<string> addedJsonRegeKeys = new List<string>();
                // keysToCollect and keysToSkip go to the registry provider; a non-empty
                // keysToCollect also adds one fixed pattern to the selection list.
                var (keysToCollect, keysToSkip) = 
                    RegKeyHelper.CollectRegistryKeys(scopeFlags, _options.AuditSetValue, regKeysLst.GetRegistryKeys(node.ServerData.ServerName));

                if (keysToCollect.Count > 0)
                {
                    addedJsonRegeKeys.Add(".*private\\.configs.*");
                }

                var isServiceAccount = ImpersonateHelper.IsServiceAccount(credential);
                providers.Add(new RegistryDataProvider_New(node.ServerData.ServerName, handler, aacHandler, omitCollectList,
                    _options, keysToCollect, keysToSkip, isServiceAccount, cancellationToken));

                // add rules monitored by configs
                foreach (ReportFlags currentflag in ObjPathsVsFlags.Keys)
                {
                    // Pattern groups count only when their report flag overlaps the audit scope;
                    // overlap on one bit is enough.
                    if ((scopeFlags & (AuditType)currentflag) != AuditType.None)
                    { // Scope is set
                        foreach (ObjectRegexMask maskData in ObjPathsVsFlags[currentflag])
                        { // Add this regular expression.
                                addedJsonRegeKeys.Add(maskData.objectName);
                        }
                    }
                }

                // The software provider and the wrapped general-settings WMI provider get the same
                // wrapper, tying them to one context of the shared static lock.
                ContextLockWrapper<string> swLock = 
                    new ContextLockWrapper<string>(node.ServerData.ServerName, SoftwareContextLock);

                providers.Add(new TerminalServicesDataProvider(node.ServerData.ServerName, cred, handler, omitCollectList, cancellationToken));
                providers.Add(new LocalUsersAndGroupsDataProvider(node.ServerData, handler, omitCollectList, _options, cancellationToken));
                providers.Add(new SoftwareInstallationRemovalProvider_New(node.ServerData.ServerName, handler, aacHandler, 
                    omitCollectList, _options, swLock, cancellationToken));
                providers.Add(new WMIDataProvider(node.ServerData.ServerName, cred, handler, Properties.Resources.HardwareAndSystemDrivesClassList, 
                    omitCollectList, cancellationToken));
                providers.Add(new WMIDataProvider(node.ServerData.ServerName, cred, handler, Properties.Resources.ServicesClassList, 
                    omitCollectList, cancellationToken));
                providers.Add(new ServerInfoProviderGetDataLockWrapper(
                    new WMIDataProvider(node.ServerData.ServerName, cred, handler, Properties.Resources.GeneralComputerSettingsClassList, omitCollectList, cancellationToken), swLock));
                providers.Add(new ScheduledTaskDataProvider(node.ServerData.ServerName, handler, omitCollectList, isServiceAccount, cancellationToken));
                providers.Add(new FileShareDataProvider(node.ServerData.ServerName, handler, omitCollectList, _options, cancellationToken));
                providers.Add(new WindowsUpdateInfoProvider(node.ServerData.ServerName, handler, _options, 
                    cred, omitCollectList, cancellationToken));
                providers.Add(new AntiVirusInfoProvider(node.ServerData.ServerName, _options, cred, omitCollectList, 
                        handler, cancellationToken));

                // Selection keeps the original provider order, which is also the write order in
                // single-threaded mode.
                List<ServerInfoProvider> resultProviders = new List<ServerInfoProvider>();
                foreach (ServerInfoProvider sip in providers)
                { // Validate WMI reader.
                    bool isRequired = false;
                    foreach (var str in sip.WMIClassList)
                    {
                        // The match text is the part of the namespace after its first backslash,
                        // then a backslash and the class, e.g. root\cimv2 with Win32_Service gives
                        // cimv2\Win32_Service, tested case-insensitively against each pattern.
                        var resStrForAddJsonCheck = sip.NameSpace.Split('\\')[1] + @"\" + str;
                        foreach (string addedRegExp in addedJsonRegeKeys)
                        {
                            if (System.Text.RegularExpressions.Regex.IsMatch(resStrForAddJsonCheck, addedRegExp, System.Text.RegularExpressions.RegexOptions.IgnoreCase))
                            {
                                resultProviders.Add(sip);
                                isRequired = true;
                                break;
                            }
                        }
                        if (isRequired)
                        {
                            break;
                        }
                    }

                    // A provider with no matching class never runs and is released here.
                    if (!isRequired)
                    { // Close the provider.
                        sip.Dispose();
                    }
                }
                return resultProviders;
            }

            /// <summary>
            /// Creates the writer, builds the provider chain and dumps it. Any failure other than
            /// cancellation is traced and reported as one general failure for the server instead of
            /// propagating. The writer is always disposed.
            /// </summary>
            private void ManageSnapshot(ICancellationToken ict)
            {
                ZipWriter<string> writer = null;
                try
                {
                    writer = CreateSnapshotDumpFile();
                    IEnumerable<ServerInfoProvider> providerChain = CreateProviderChain(omitCollectList, ict);

                    // Multi-threaded mode gives each provider its own thread; otherwise providers
                    // run in chain order on this thread.
                    if (_options.IsMultiThreaded)
                        DumpMS(providerChain, writer, ict);
                        
                    else
                    {
                        foreach (ServerInfoProvider provider in providerChain)
                            DumpSnapshot(provider, writer, ict);
                    }
                }
                catch (OperationCanceledException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    // The cancellation check comes before reporting, so a failure that happens
                    // during cancellation is not reported as an error.
                    ict.ThrowIfCancellationRequested();

                    String exText = string.Format(@"{0}{1}{0}{0}{0}{2}{0}{0}", Environment.NewLine, ex.ToString(), node.ServerData.ServerName);
                    Error e = new Error(SeverityLevel.Error, node.ServerData.ServerName, string.Format(SCMLib.Properties.Resources.GeneralFailure, ex.Message, node.ServerData.ServerName));
                    Tracer.TraceFormatInfo(exText);
                    TaskErrorListner.Add(e);
                }
                finally
                {
                    // Takes the same lock DumpSnapshot holds around each write, so disposal cannot
                    // interleave with a write from a provider thread that is still running.
                    if (writer != null)
                        lock (writer)
                            writer.Dispose();
                }
            }

            /// <summary>
            /// Runs one provider and writes each record as one line. A failing write reports an
            /// error and moves on to the next record. A failure in Init, audit setup or reading
            /// data stops this provider, reports it, and writes an inconsistent record for each of
            /// its classes. The provider is disposed in every case.
            /// </summary>
            private void DumpSnapshot(ServerInfoProvider provider, IOutputConveyer<string> conveyer, 
                ICancellationToken cancellationToken)
            {
                using (provider)
                    try
                    {
                        Tracer.TraceFormatInfo(@"WMISnapShot.DumpSnapshot(...) - Running network provider {0} on {1}.", provider.ToString(), node.ServerData.ServerName);

                        // Init must come before audit setup and before GetData.
                        provider.Init();

                        if (_options.ConfigureObjectAudit)
                            provider.SetupAuditConfiguration();

                        foreach (RecordBuilder attrCont in provider.GetData())
                        {
                            try
                            {
                                // The lock on the shared writer serializes lines from parallel
                                // providers; cancellation is checked inside it so nothing is
                                // written after cancelling.
                                lock (conveyer)
                                {
                                    cancellationToken.ThrowIfCancellationRequested();
                                    conveyer.Write(attrCont.ToString());
                                }
                            }
                            catch (OperationCanceledException)
                            {
                                throw;
                            }
                            catch (Exception ex)
                            {
                                // The RecordBuilder built for the report uses the provider's first
                                // class as context.
                                cancellationToken.ThrowIfCancellationRequested();

                                string exText = string.Format(@"{0}{1}{0}{0}{0}{2}{0}{0}", Environment.NewLine, ex.ToString(), node.ServerData.ServerName);

                                if (AddAndTraceError(string.Format(SCMLib.Properties.Resources.EntryWriteFail, ex.Message, node.ServerData.ServerName),
                                    ServerInfoProvider.GetVaildErrorCodeFromException(ex), new RecordBuilder(node.ServerData.ServerName, provider.NameSpace, provider.WMIClassList[0]),
                                    provider.ToString(), cancellationToken))
                                    Tracer.TraceInfo(exText);
                            }
                        }

                        Tracer.TraceFormatInfo(@"WMISnapShot.DumpSnapshot(...) - Finish network provider {0} data retrieval on {1}.", provider.ToString(), node.ServerData.ServerName);
                    }
                    catch (OperationCanceledException)
                    {
                        throw;
                    }
                    catch (Exception ex)
                    {
                        cancellationToken.ThrowIfCancellationRequested();

                        String exText = string.Format(@"{0}{1}{0}{0}{0}{2} ({3}){0}{0}", Environment.NewLine, ex.ToString(), provider.ToString(),
                            node.ServerData.ServerName);
                        if (AddAndTraceError(string.Format(SCMLib.Properties.Resources.DataProvFail, ex.Message, provider.ToString(), node.ServerData.ServerName),
                            ServerInfoProvider.GetVaildErrorCodeFromException(ex), new RecordBuilder(node.ServerData.ServerName, provider.NameSpace, provider.WMIClassList[0]),
                            provider.ToString(), cancellationToken))
                            Tracer.TraceFormatInfo(exText);

                        // The inconsistent records are written under the writer lock and skipped
                        // after cancellation; they follow any records this provider already wrote.
                        lock (conveyer)
                        {
                            if (!cancellationToken.IsCancellationRequested)
                                WriteInconsistent(conveyer, provider);
                        }
                    }
            }

            /// <summary>
            /// Writes one record per class in the provider's list, each built with the extra true
            /// argument, so every class of a failed provider still has an entry in the file.
            /// </summary>
            private void WriteInconsistent(IOutputConveyer<string> conveyer, ServerInfoProvider NetProvider)
            {
                foreach (string cls in NetProvider.WMIClassList)
                    conveyer.Write(new RecordBuilder(node.ServerData.ServerName, NetProvider.NameSpace, cls, true).ToString());
            }

            /// <summary>
            /// Opens the zip at the snapshot path with a single entry named after the file, then
            /// writes the opening tag as its first line; the caller owns disposal.
            /// </summary>
            private ZipWriter<string> CreateSnapshotDumpFile()
            {
                ZipWriter<string> writer = new ZipWriter<string>(snapshotFileName, new StringBinaryProvider());
                writer.PutEntry(Path.GetFileName(snapshotFileName));
                writer.Write("<snapshot>");
                return writer;
            }

            /// <summary>
            /// Starts one background thread per provider, all sharing the writer and the token,
            /// then waits for them through ThreadHelper.JoinAll with the token.
            /// </summary>
            private void DumpMS(IEnumerable<ServerInfoProvider> providers, IOutputConveyer<string> conveyer,
                ICancellationToken cancellationToken)
            {
                List<Thread> thrs = new List<Thread>();
                using (IEnumerator<ServerInfoProvider> enumer = providers.GetEnumerator())
                {
                    // Read once on the calling thread and set again in each worker, so trace
                    // output from the workers carries the same source id.
                    string ctxName = Tracer.ThreadLocalSourceId;
                    while (enumer.MoveNext())
                    {
                        ServerInfoProvider provider = enumer.Current;
                        // provider is declared inside the loop, so each lambda captures its own
                        // provider rather than the last one.
                        Thread thr = new Thread(() =>
                            {
                                try
                                {
                                    Tracer.ThreadLocalSourceId = ctxName;
                                    DumpSnapshot(provider, conveyer, cancellationToken);
                                }
                                catch (OperationCanceledException)
                                {
                                    // Swallowing keeps an exception from ending the process when
                                    // it leaves a thread.
                                    return; // need to be absorbed to not crush whole application.
                                }
                                catch (Exception ex)
                                {
                                    if (cancellationToken.IsCancellationRequested) return;
                                    String exText = String.Format(@"{0}{1}{0}{0}{0}{2}{0}{0}", Environment.NewLine, ex,
                                        node.ServerData.ServerName);

                                    Error e = new Error(SeverityLevel.Error, node.ServerData.ServerName,
                                        String.Format(SCMLib.Properties.Resources.GeneralFailure, ex.Message, node.ServerData.ServerName));
                                    Tracer.TraceFormatInfo(exText);
                                    TaskErrorListner.Add(e);
                                }
                            }
                        );
                        // Background threads do not keep the process alive if it exits while
                        // collection is still running.
                        thr.IsBackground = true;
                        thrs.Add(thr);
                        thr.Start();
                    }
                }
                ThreadHelper.JoinAll(thrs, cancellationToken);
            }
        }

        /// <summary>
        /// Caller-set switches for one snapshot run; only CheckObjectAudit has a non-default
        /// initial value.
        /// </summary>
        public class SnapshotOptions
        {
            public SnapshotOptions()
            {
                CheckObjectAudit = true;
            }

            public bool IsLocal { get; set; }

            public bool IsWmiLocal { get; set; }

            /// <summary>
            /// Starts as an empty list; the setter replaces the list itself and does not copy it.
            /// </summary>
            private List<string> emptyList = new List<string>();
            public List<string> Privileges
            {
                get { return emptyList; }
                set { emptyList = value; }
            }

            public IIdentityTranslator IdentityTranslator { get; set; }

            public string TempPath { get; set; }

            public bool IsMultiThreaded { get; set; }

            public bool ConfigureObjectAudit { get; set; }

            public bool CheckObjectAudit { get; set; }

            public SoftwareProviderSettings SoftwareProviderSettings { get; set; }

            public AuditSet AuditSetValue { get; set; }
        }
    }

    /// <summary>
    /// Encodes each string written to the zip as one line in the dump-file encoding.
    /// </summary>
    internal sealed class StringBinaryProvider : IBinaryProvider<string>
    {
        public byte[] ToByteArray(string value)
        {
            // Appending the newline here makes every Write call, such as "<snapshot>" or one
            // record, a separate line in the entry.
            return Globals.EncodingDumpFile.GetBytes(value + Environment.NewLine);
        }
    }
}
