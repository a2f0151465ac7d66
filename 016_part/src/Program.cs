/*
 * Runs one collection pass from the command line. It first reads switches into static flags, sets
 * up the data path resolver, tracing and an assembly resolver, and takes a lock keyed by the
 * arguments. It then checks the license and loads the collection task configuration for the
 * managed object and collector named in the arguments. Omit records from that configuration are
 * registered, the usage statistics setting is read, and in run-by mode with fast collection only,
 * extender names are gathered from the configuration store. The static flags then drive a snapshot
 * job, and the merged result flags become the exit code; known failures map to specific
 * CollectResult codes.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Ellavan.AuditCore;
using Ellavan.Common.DataPathResolver;
using Ellavan.Vma.Common;
using Ellavan.Vma.Common.Configurations;
using Ellavan.Vma.Common.Logging;
using Ellavan.Vma.ChangeProcessing;


static class Program
{
    /// <summary>
    /// Combined with the two assembly names below in this_InitPaths to form the file names of the
    /// two API assemblies that must exist next to the executable.
    /// </summary>
    private static string AssemblyFileSuffix = "$p1" + ".dll";
    private static string PrimaryAssemblyName = "$p2";
    private static string SecondaryAssemblyName = "$p3";

    /// <summary>
    /// Set from the configuration manager in Main; it stays false if reading that setting throws.
    /// </summary>
    private static bool usageStatisticsEnabled = false;
    private static bool traceParameters = false;
    /// <summary>
    /// Cleared by --ignpbu or --button.
    /// </summary>
    private static bool restoreOwnerAndAuditAllowed = true; //on by default
    /// <summary>
    /// Cleared by --noscopcleaning or --button.
    /// </summary>
    private static bool scopeCleaningAllowed = true; //on by default
    private static bool runByMode = false; //'Run by' mode
    /// <summary>
    /// Also forced to true by --onlyfastcollection, even outside run-by mode.
    /// </summary>
    private static bool fastCollectionOnly = false; //if Run by mode and not -fullscanafter
    private static bool monitorMode = false;
    /// <summary>
    /// Stays null unless run-by mode and fast collection only are both on and at least one extender
    /// name was found.
    /// </summary>
    private static string[] extenderAssemblyNames = null; //extenders assembly names

    /// <summary>
    /// Set once by InitTracingAndArgs; GetDataPathResolver returns null if it is called before
    /// that.
    /// </summary>
    [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
    private static Ellavan.Common.DataPathResolver.IDataPathResolver dataPathResolver;

    [STAThread]
    private static int Main(string[] args)
    {
        // The handler only traces, so the end of the process is visible in the trace log even
        // after Main has returned.
        AppDomain.CurrentDomain.ProcessExit += delegate { Trace.TraceInformation("=== Process terminating ====="); };

        // Declared outside the try so the catch blocks can tell whether a health provider exists
        // and pick the health log or the fallback writer.
        IHealthDataProvider healthDataProvider = null;
        ExclusiveAccess exclusiveAccess = null;

        try
        {
            // Enumerable.Contains on the array needs an exact argument match, unlike the substring
            // tests used for --traceparam and --run-by=.
            Program.restoreOwnerAndAuditAllowed = args == null || !args.Contains("--ignpbu");
            Program.scopeCleaningAllowed = args == null || !args.Contains("--noscopcleaning");

            // The --button switch overrides both switches above and turns off owner/audit restore
            // and scope cleaning whatever else was passed.
            bool bUIRunMode = args != null && args.Contains("--button");
            if (bUIRunMode)
            {
                Program.scopeCleaningAllowed = false;
                Program.restoreOwnerAndAuditAllowed = false;
            }

            // Substring match: any argument containing the text counts, so --traceparam=1 also
            // turns tracing of parameters on.
            Program.traceParameters = args != null && args.Any(p => p.Contains("--traceparam"));
            Program.runByMode = args != null && args.Any(p => p.Contains("--run-by="));
            Program.monitorMode = args != null && args.Contains("--monitor");
            // Example: with --run-by=x alone this is true; adding --fullscanafter makes it false;
            // the next line sets it back to true if --onlyfastcollection is also present.
            Program.fastCollectionOnly = Program.runByMode && (args == null || !args.Contains("--fullscanafter"));

            Program.fastCollectionOnly |= args != null && args.Contains("--onlyfastcollection");

            // Must run before the configuration manager is built, because that step resolves a
            // data path through the resolver set here. Missing API assemblies throw from here and
            // reach the general catch.
            InitTracingAndArgs(args, Program.runByMode);

            // The lock key is all arguments joined with no separator, so runs with the same
            // arguments exclude each other. ["-a","b"] and ["-ab"] produce the same key "-ab" and
            // also collide.
            exclusiveAccess = new ExclusiveAccess(string.Join(string.Empty, args), CancellationToken.None, false);

            if (!exclusiveAccess.TryLock())
            {
                Trace.TraceInformation("Collector is already in use or a previous collection has not yet finished.");
                // Leaves before anything else is touched; the finally block still disposes the
                // lock object.
                return (int) CollectResult.MutexFailure;
            }

            IConfigServer configServer = GetConfigurationServer();

            //Check License
            if (!this_CheckLicense(configServer))
            {
                // A failed or throwing license check ends the run here, before any configuration
                // is read; the message goes only to the trace.
                return this_ReturnCode(CollectResult.Success, "License error");
            }

            // The id holds two GUIDs joined by '-', split below.
            string combinedMoActaGuidId = CmdLineParser.GetMapFolderId(args);

            TaskInfo collectorInfo = null;

            // The configuration manager is disposed at the end of this block, before the
            // collection runs. Later code relies only on collectorInfo and the health provider
            // taken from it.
            using (ConfigurationManager configManager = new ConfigurationManager(configServer, Program.GetDataPathResolver().ResolveDataPath(WellKnownDataPath.ShortTerm)))
            {
                //combinedMoActaGuidId is combination of two folder name and is separated by '-', because '-' is not valid symbol for guids, we can use Guid fixed length to split
                string moGuid = combinedMoActaGuidId.Substring(0, System.Guid.Empty.ToString().Length);
                // Guid.Empty formats as 36 characters, so moGuid is characters 0 to 35, character
                // 36 is the '-' separator, and actaGuid starts at 37. A shorter id makes Substring
                // throw, and the general catch handles it.
                string actaGuid = combinedMoActaGuidId.Substring(System.Guid.Empty.ToString().Length + 1);

                //LOAD CONFIGURATION
                if (!this_PrepareHealthLogData(moGuid, configManager, Program.runByMode, out healthDataProvider))
                {
                    // healthDataProvider is null on this path, so the failure has already been
                    // written through the fallback provider.
                    return this_ReturnCode(CollectResult.FailureWithWarnings, "Could not prepare Health Log");
                }

                // Not-found exceptions are rethrown to the specific catches in Main; any other
                // failure is written to the health log and returns false.
                if (!this_LoadCollectionConfiguration(moGuid, actaGuid, Program.runByMode, configManager, healthDataProvider,
                    out collectorInfo))
                {
                    return this_ReturnCode(CollectResult.FailureWithWarnings, "Could not load collect task configuration");
                }

                // The result is ignored; a failure here is only traced and the run goes on.
                this_TraceCollectorScopeItem(collectorInfo, configManager);

                // GET OMIT LIST
                try
                {
                    // The flag is passed straight to OmitStoreHelper.AddRecord: true for omit
                    // records, false for don't-omit records.
                    Action<IEnumerable<AuditConfiguration.OmitRecord>, bool> addOmitRecords = (records, checkObjType) =>
                    {
                        foreach (var rec in records)
                        {
                            // A missing type defaults to "file"; after that only file records with
                            // a non-empty path are registered, and the rest are traced and
                            // skipped.
                            if (rec.ObjectType == null)
                            {
                                rec.ObjectType = "file";
                            }

                            if (rec.ObjectType != "file" || String.IsNullOrEmpty(rec.ObjectPath))
                            {
                                Trace.TraceWarning("Addomit: Unexpected object type '" + rec.ObjectType + "' and/or path '" + rec.ObjectPath + "'. Ignored.");
                                continue;
                            }

                            // Leading separators of either kind are stripped and every separator
                            // becomes '/'. Example: \\srv\dir/x becomes srv/dir/x.
                            rec.ObjectPath = rec.ObjectPath.Replace("/", "\\").TrimStart('\\').Replace("\\", "/");

                            var addResult = OmitStoreHelper.AddRecord(null, null, null, rec.ObjectType, rec.ObjectPath, null, null, checkObjType);
                            Trace.TraceInformation("Addomit: Adding omit option {0} for '{1}'", addResult.Item1, addResult.Item2);
                        }
                    };                    

                    // Omit records are registered before don't-omit records. An exception stops
                    // the records left in both lists, is only traced, and the collection still
                    // goes ahead.
                    addOmitRecords(collectorInfo.OmitRecords, true);
                    addOmitRecords(collectorInfo.DontOmitRecords, false);
                }
                catch (Exception exception)
                {
                    Trace.TraceError("PrepareConfigurationAndLaunchTask Building Omit Collection Or Filtering failed, error: " + exception.Message);
                }

                try
                {
                    // A failure leaves usageStatisticsEnabled false.
                    Program.usageStatisticsEnabled = configManager.IsUsageStatisticsEnabled();
                }
                catch (Exception exception)
                {
                    Trace.TraceWarning("Get Usage Statuses In Configuration Manager is failed, error: " +
                                       exception.Message);
                }
            }

            // fastCollectionOnly alone is not enough: when it comes only from --onlyfastcollection
            // without --run-by=, extenders are not gathered and stay null.
            if (Program.runByMode && Program.fastCollectionOnly)
            {
                Program.extenderAssemblyNames = this_GetExtendersAssemblyNames(configServer);
            }

            // collectorInfo is non-null here because a failed load returned from Main above.
            var collectionResult = this_CollectAndPush(collectorInfo, healthDataProvider);

            return this_ReturnCode(collectionResult);
        }
        catch (ManagedObjectNotFoundException e)
        {
            // The managed-object, audited-system and scope-item handlers trace the same label but
            // return different messages; the first two only trace.
            Trace.TraceWarning("[{0}]: {1}", "Unhandled Managed Object Not Found Exception", e);
            return this_ReturnCode(CollectResult.FailureReportedToUI,
                "Managed Object Not Found Exception. " +
                "The specified Scope item does not exist, has been deleted, or lacks needed scope item credentials. " +
                "Please run Config check on the active collector level and make sure items you want to start collection from are present, " +
                "also make sure credentials assigned to these items are valid.");
        }
        catch (AuditedSystemNotFoundException e)
        {
            Trace.TraceWarning("[{0}]: {1}", "Unhandled Managed Object Not Found Exception", e);
            return this_ReturnCode(CollectResult.FailureReportedToUI,
                "Managed Object Not Found Exception. " +
                "The specified active collector does not exist or lacks needed credentials. Please run Config check on the active collector level and make sure items you want to start collection from are present, " +
                "also make sure credentials assigned to these items are valid.");
        }
        catch (ScopeItemNotFoundException e)
        {
            Trace.TraceWarning("[{0}]: {1}", "Unhandled Managed Object Not Found Exception", e);
            string message = string.Format(
                ResourceStrings.GetResourceString06(),
                e.Message);

            // A provider exists only if this_PrepareHealthLogData succeeded; otherwise the message
            // goes through the fallback provider in this_WriteEventLog.
            if (healthDataProvider != null)
            {
                this_AddLogRecord(message, healthDataProvider, Program.runByMode);
            }
            else
            {
                this_WriteEventLog(message, Program.runByMode);
            }

            return this_ReturnCode(CollectResult.FailureReportedToUI,
                "Scope item not found exception. " +
                "The monitored scope item has probably been deleted, isn’t available for collection, or lacks needed credentials. Please revise the monitored scope assigned to the specified active collector and make sure scope items you want to collect data from are valid, accessible and have necessary credentials assigned.");
        }
        catch (ApiNotMatchingException mismatchException)
        {
            // Only this case returns FailureWithNoRetryRequired; this_CollectAndPush rethrows it
            // instead of recording it.
            Trace.TraceError("[{0}]: {1}", "Unhandled Managed Object Not Found Exception", mismatchException);
            return this_ReturnCode(CollectResult.FailureWithNoRetryRequired,
                "Collector and API mismatch. " +
                "The installed version of collector does not match the version of Ellavan Auditor. " +
                "Please upgrade the collector or Ellavan Auditor.");
        }
        catch (Exception unhandledException)
        {
            // Errors from initialization, lock, path resolution and the Guid split end up here.
            // They are written to the health log or fallback and returned as FailureWithWarnings.
            var errorMessage = string.Format(ResourceStrings.GetResourceString06(), unhandledException.Message);
            if (healthDataProvider != null)
            {
                this_AddLogRecord(errorMessage, healthDataProvider, Program.runByMode);
            }
            else
            {
                this_WriteEventLog(errorMessage, Program.runByMode);
            }
            return this_ReturnCode(CollectResult.FailureWithWarnings, string.Format("Unhandled exception in the collector: {0}", unhandledException));
        }
        finally
        {
            // exclusiveAccess is still null if something failed before the lock object was built.
            if (exclusiveAccess != null)
            {
                exclusiveAccess.Dispose();
            }
        }
    }

    internal static Ellavan.Common.DataPathResolver.IDataPathResolver GetDataPathResolver() => Program.dataPathResolver;

    internal static void SetDataPathResolver(Ellavan.Common.DataPathResolver.IDataPathResolver value) => Program.dataPathResolver = value;

    private static IConfigServer GetConfigurationServer()
    {
        return Ellavan.AuditCore.ConfigServerFactory.GetInstance();
    }

    private static bool this_CheckLicense(IConfigServer configServer)
    {
        try
        {
            // Any exception from the license manager is treated as a failed check.
            return new LicenseManager(configServer).CheckLicense();
        }
        catch (Exception exception)
        {
            string errorMessage = string.Format("{0}: {1}", "License check failed", exception);
            Trace.TraceError(errorMessage);
            return false;
        }
    }

    /// <summary>
    /// Prepares the health log data provider
    /// </summary>
    /// <param name="moGuid">The managed object GUID.</param>
    /// <param name="configManager">The configuration manager.</param>
    /// <param name="healthDataProvider">The health log data results provider.</param>
    /// <returns></returns>
    private static bool this_PrepareHealthLogData(string moGuid, ConfigurationManager configManager, bool runByUI, out IHealthDataProvider healthDataProvider)
    {
        // Assigned first so the out parameter is defined on the failure path, which Main relies on
        // when it tests the provider for null.
        healthDataProvider = null;

        try
        {
            string moName = configManager.GetManagedObjectName(moGuid);

            // The provider is tied to the managed object's display name looked up from its GUID.
            healthDataProvider = AppCommon.GetHealthDataProvider(runByUI, moName);
            return true;
        }
        catch (Exception exception)
        {
            var errorMessage =
                string.Format(
                    ResourceStrings.GetResourceString03(),
                    exception.Message);
            // On failure, two records go through a provider obtained without a managed object
            // name: a general error, then a warning naming the GUID that could not be resolved.
            AppCommon.GetHealthDataProvider(runByUI, false).AppendRecord(
                EventsHelper.GetCommonErrorWithoutTargetEvent(errorMessage));

            var moSpecificErrorMessage =
                string.Format(
                    ResourceStrings.GetResourceString05(),
                    moGuid);
            AppCommon.GetHealthDataProvider(runByUI, false).AppendRecord(
                EventsHelper.GetCommonWarningWithoutMo(moSpecificErrorMessage));

            return false;
        }
    }

    /// <summary>
    /// Load config for collection
    /// </summary>
    /// <param name="moGuid">The managed object GUID.</param>
    /// <param name="configurationManager">The configuration manager.</param>
    /// <param name="healthDataProvider">The health log data results provider.</param>
    /// <param name="collectorInfo">The loaded collection task.</param>
    /// <returns></returns>
    private static bool this_LoadCollectionConfiguration(string moGuid, string actaGuid, bool runByUI,
        IConfigurationManager configurationManager, IHealthDataProvider healthDataProvider, out TaskInfo collectorInfo)
    {
        // Stays null on every failure path, so callers must check the returned flag.
        collectorInfo = null;

        try
        {
            collectorInfo = configurationManager.GetConfiguration(moGuid, actaGuid, runByUI);
            return true;
        }
        catch (ManagedObjectNotFoundException)
        {
            // The three not-found exceptions pass through unchanged so Main can map each to its
            // own message and exit code.
            throw;
        }
        catch (AuditedSystemNotFoundException)
        {
            throw;
        }
        catch (ScopeItemNotFoundException)
        {
            throw;
        }
        catch (Exception ex)
        {
            // Any other failure is traced in full, and only its message is written to the health
            // log; the method then returns false.
            var errorMessage = string.Format(
                "{0} failed ({1})", "Retrieving collector configuration",
                ex);
            Trace.TraceError(errorMessage);

            var message = string.Format(ResourceStrings.GetResourceString06(), ex.Message);

            if (collectorInfo != null && !string.IsNullOrEmpty(collectorInfo.ScopeItemName))
            {
                healthDataProvider.AppendRecord(
                    EventsHelper.GetCommonErrorEvent(message, collectorInfo.ScopeItemName));
            }
            else
            {
                healthDataProvider.AppendRecord(EventsHelper.GetCommonErrorWithoutTargetEvent(message));
            }
        }

        return false;
    }

    private static bool this_TraceCollectorScopeItem(TaskInfo collectorInfo, ConfigurationManager configManager)
    {
        try
        {
            // Only traces scope item details from the loaded task; the caller ignores the result.
            configManager.TraceScopeItem(collectorInfo.ManagedObjectGuid, collectorInfo.ScopeItemId,
                collectorInfo.ScopeItemName);
            return true;
        }
        catch (Exception exception)
        {
            var errorMessage =
                string.Format(
                    "{0}: {1}", "Failed to gather collector configuration info",
                    exception);
            Trace.TraceWarning(errorMessage);
        }

        return false;
    }

    private static string[] this_GetExtendersAssemblyNames(IConfigServer cs)
    {
        // The set removes duplicate extender names across all managed objects and scope items.
        HashSet<string> aHashSet = new HashSet<string>();

        try
        {
            // Walks configuration root, managed objects, each object's audited systems, one
            // collector node, then its scope items. Every node opened in the using chain is
            // disposed when its block ends.
            using (IACNode root = cs.RetrieveByPath(CommonConfigStorePaths.ConfigurationRootName))
            using (IACNode moRoot = root?.GetChildByName(CommonConfigStorePaths.ManagedObjectsRootName))
            {
                // If the managed objects root is missing, foreach over null throws; the catch
                // below traces it and the method returns null.
                foreach (var moNode in moRoot?.ChildrenDict)
                {
                    using (IACNode mo = moNode.Value)
                    using (IACNode auditedSystemsRootNode = mo?.GetChildByName(CommonConfigStorePaths.AuditedSystemsRootName))
                    using (IACNode adCollectorNode = auditedSystemsRootNode?.CheckChildByName(CommonConfigStorePaths.ADACollectorGuid))
                    using (adCollectorNode?.CheckChildByName(CommonConfigStorePaths.AuditedSystemStateInTimeNodeName))
                    {
                        if (adCollectorNode != null)
                        {
                            IACNode scopeRoot = adCollectorNode.CheckChildByName(CommonConfigStorePaths.ScopeItemsRootName);
                            if (scopeRoot != null)
                            {
                                // The query is lazy and is enumerated twice, once for the trace
                                // and once for the loop, so each attribute is read twice.
                                var scopeNodes = scopeRoot.ChildrenDict.Values.Select(p => (Name: p.Name, Extender: p.GetAttributeString(CommonConfigStorePaths.ScopeItemAuditItemAttribute)));

                                Trace.TraceInformation("Mo scopes: " + scopeNodes.Aggregate(string.Empty, (current, node) => current + node.Extender + "; "));

                                foreach (var node in scopeNodes)
                                {
                                    aHashSet.Add(node.Extender);
                                }
                            }
                        }
                    }
                }
            }
        }
        catch (Exception exception)
        {
            Trace.TraceInformation($"{nameof(this_GetExtendersAssemblyNames)} failed ({exception})");
        }

        // An empty set becomes null, so the snapshot job receives null rather than an empty array.
        return aHashSet.Count == 0 ? null : aHashSet.ToArray();
    }

    private static CollectResult this_CollectAndPush(TaskInfo collectorInfo, IHealthDataProvider healthDataProvider)
    {
        // CollectResult values are combined with |=, so one run can report several conditions at
        // once.
        CollectResult collectResult = CollectResult.Success;

        CancelChecker cancelChecker = null;

        try
        {
            // A missing initial snapshot is flagged but does not stop the collection.
            if (!SnapshotHelper.InitialSnapshotExists(collectorInfo.FolderName, collectorInfo.SavePath))
            {
                collectResult |= CollectResult.NoInitSnapshot;
            }

            // WatchCancellation hands out the checker that the finally block stops; the static
            // flags set in Main are passed here unchanged.
            new SnapshotJob(collectorInfo, healthDataProvider, AppCommon.WatchCancellation(true, out cancelChecker))
                .RunSnapshot(Program.monitorMode, Program.runByMode, Program.restoreOwnerAndAuditAllowed, Program.scopeCleaningAllowed, Program.fastCollectionOnly, Program.usageStatisticsEnabled, Program.traceParameters, Program.extenderAssemblyNames);

            LoggingHelper.TraceCollectionResult(healthDataProvider);
        }
        catch (ApiNotMatchingException)
        {
            throw;
        }
        catch (OperationCanceledException e)
        {
            // Cancellation is reported with the MutexFailure flag and traced, not written to the
            // health log.
            collectResult |= CollectResult.MutexFailure;
            Trace.TraceInformation("The collection has been canceled. " + e.StackTrace);
        }
        catch (Exception unhandledException)
        {
            // Other errors go to the health log and are not rethrown; their effect reaches the
            // result through the health log scan below.
            var errorMessage = string.Format(ResourceStrings.GetResourceString07(), unhandledException.Message);
            healthDataProvider.AppendRecord(EventsHelper.GetCommonErrorWithoutTargetEvent(errorMessage));
            Trace.TraceError("[{0}]: {1}", "Unhandled Exception during collection occured", unhandledException);
        }
        finally
        {
            if (cancelChecker != null)
            {
                cancelChecker.Stop();
            }
        }

        // Runs on every non-rethrown path, adding the result derived from records already in the
        // health log to the flags set above.
        collectResult |= LoggingHelper.GetCollectResult(healthDataProvider);

        return collectResult;
    }

    /// <summary>
    /// Main ignores the result; a failure to write is only traced.
    /// </summary>
    private static bool this_AddLogRecord(string msg, IHealthDataProvider healthDataProvider, bool runByUI)
    {
        try
        {
            healthDataProvider.AppendRecord(EventsHelper.GetCommonErrorWithoutTargetEvent(msg));
            return true;
        }
        catch (Exception exception)
        {
            var errorMessage =
                string.Format(
                    "{0} failed: {1}", nameof(this_AddLogRecord), exception);
            Trace.TraceError(errorMessage);
        }

        return false;
    }

    private static bool this_WriteEventLog(string msg, bool runByUI)
    {
        try
        {
            // Fallback used when no provider was prepared, under a fixed placeholder object name.
            AppCommon.GetHealthDataProvider(runByUI, "Undefined monitored object", null).AppendRecord(
                EventsHelper.GetCommonErrorWithoutTargetEvent(msg));
            return true;
        }
        catch (Exception exception)
        {
            var errorMessage =
                string.Format(
                    "{0} failed: {1}", nameof(this_WriteEventLog), exception);
            Trace.TraceError(errorMessage);
        }

        return false;
    }

    /// <summary>
    /// The message is optional; either way the detailed name and numeric value are traced before
    /// the integer becomes the exit code.
    /// </summary>
    private static int this_ReturnCode(CollectResult returnCode, string message = "")
    {
        int returnCodeInt = (int)returnCode;
        if (!string.IsNullOrEmpty(message))
            Trace.TraceInformation("Completed. Collector Result: {0} ({1}). Message: {2}", returnCode.DetailedInfo(), returnCodeInt, message);
        else
        {
            Trace.TraceInformation("Completed. Collector Result: {0} ({1})", returnCode.DetailedInfo(), returnCodeInt);
        }
        return returnCodeInt;
    }

    /// <summary>
    /// The resolver must be set before tracing, because the log path is resolved through it; paths
    /// are traced last, once tracing is running.
    /// </summary>
    private static void InitTracingAndArgs(string[] args, bool bRunByUi)
    {
        Program.this_InitDataPathResolver();

        Program.this_InitPaths(args);
        Program.this_InitResolvers(args, bRunByUi);
        Program.this_TraceExportPathes();
    }

    private static void this_InitDataPathResolver() => Program.SetDataPathResolver(RegistryDataPathResolver.CreateInstance());

    private static void this_InitResolvers(string[] args, bool bRunByUi)
    {
        try
        {
            // The trace log name depends on the arguments and on run-by mode; the log folder is a
            // product-named subfolder of Logs.
            string traceLogName = CmdLineParser.GetTraceLogName(args, bRunByUi);
            string productName = ProductInfo.Get().ProductName;
            string logPath = Program.GetDataPathResolver().ResolveDataPath(WellKnownDataPath.Logs + @"\" + productName);
            TraceHelper.InitTracing(logPath, traceLogName);
        }
        catch (Exception initEx)
        {
            // Tracing falls back to default settings so the error can still be traced; the rethrow
            // sends it to Main's general catch.
            TraceHelper.InitTracing(null, null);
            Trace.TraceError(
                string.Format("{0}: {1}", "Failed to initialize tracing", initEx));
            throw;
        }
        finally
        {
            // The arguments are traced whether or not initialization succeeded.
            CmdLineParser.TraceArgs(args);
        }
    }

    private static void this_TraceExportPathes()
    {
        try
        {
            // Each path ends with a backslash in the trace. A failure is traced and does not stop
            // the run.
            string workingDir = "Working directory: " + Program.GetDataPathResolver().GetBaseDataPath() + @"\";
            string logs = WellKnownDataPath.Logs + @" is: " +
                               Program.GetDataPathResolver().ResolveDataPath(WellKnownDataPath.Logs) + @"\";
            string shortTerm = WellKnownDataPath.ShortTerm + @" is: " +
                               Program.GetDataPathResolver().ResolveDataPath(WellKnownDataPath.ShortTerm) + @"\";


            Trace.TraceInformation(workingDir);
            Trace.TraceInformation(logs);
            Trace.TraceInformation(shortTerm);
        }
        catch (Exception exportException)
        {
            Trace.TraceError(
                $"Exception happened in trace final exported pathes {nameof(this_TraceExportPathes)}: {Environment.NewLine}{exportException}");
        }
    }

    private static void this_InitPaths(string[] args)
    {
        // API assemblies are looked up in a folder, named by the arguments, under the executable's
        // own directory.
        string executingAssemblyPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

        string apiAssembliesFolderName = CmdLineParser.GetApiAssembliesFolderName(args);

        string apiAssembliesPath = Path.Combine(executingAssemblyPath, apiAssembliesFolderName);

        string adapiPath = Path.Combine(apiAssembliesPath, string.Concat(Program.PrimaryAssemblyName, Program.AssemblyFileSuffix));
        string adapiExPath = Path.Combine(apiAssembliesPath, string.Concat(Program.SecondaryAssemblyName, Program.AssemblyFileSuffix));

        // Both files are checked before the resolver is registered, so a missing one stops the run
        // with FileNotFoundException.
        if (!File.Exists(adapiPath))
        {
            throw new FileNotFoundException("File '" + adapiPath + "' does not exist.");
        }

        if (!File.Exists(adapiExPath))
        {
            throw new FileNotFoundException("File '" + adapiExPath + "' does not exist.");
        }

        // Only requests the runtime cannot satisfy reach this handler. The secondary name is
        // tested first; since the tests are substring matches, a requested name containing both
        // names loads the secondary file.
        AppDomain.CurrentDomain.AssemblyResolve += (oSender, eArgs) =>
        {
            if (eArgs.Name.Contains(Program.SecondaryAssemblyName)) return Assembly.LoadFrom(adapiExPath);
            if (eArgs.Name.Contains(Program.PrimaryAssemblyName)) return Assembly.LoadFrom(adapiPath);
            // Returning null leaves any other assembly request to the default binding outcome.
            return null;
        };
    }
}
