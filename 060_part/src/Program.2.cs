/*
 * Runs the agent process. It resolves a log folder, parses the task description, sets up tracing
 * and exception handlers, starts a watcher, and then passes the task to a data processor or to the
 * SitManager interop depending on the run mode. A check done once in the static constructor
 * decides whether collector paths get a prefix, and any exception from that check is kept and
 * traced later. Bad arguments or an unknown run mode set exit code 0x57; other failures are traced
 * and swallowed, and the finally block closes the stop event and stops the watcher.
 */
#region Using

using PrivaLio;
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Ellavan.Common.DataPathResolver;
using FSCR = FSCRLib;

#endregion

// ReSharper disable CheckNamespace
static class InteropRunner
// ReSharper restore CheckNamespace
{
    #region Fields

    private static bool VServerHasClusterServiceFileName = false;

    private static Exception VServerHasClusterServiceFileNameException;


    #endregion Fields

    /// <summary>
    /// Catches everything, because an exception escaping a static constructor would leave the type
    /// unusable. The error is kept in a field because tracing is not yet initialised at this point.
    /// </summary>
    static InteropRunner()
    {
        try
        {
            VServerHasClusterServiceFileName = VServerClusterServiceFileNameExists();
        }
        catch (Exception ex)
        {
            VServerHasClusterServiceFileNameException = ex;
        }
    }


    #region Methods

    internal static void Execute(string[] args)
    {
        EventWaitHandle stopEvent = null;

        try
        {
            FSCR.Impl.Interoperability.InteropInfo interopInfo = null;

            IDataPathResolver dataPathResolver = null;

            // Falls back to the default resolver when the registry-based one cannot be created, so
            // a log path can still be resolved.
            try
            {
                dataPathResolver = RegistryDataPathResolver.CreateInstance();
            }
            catch (Exception)
            {
                dataPathResolver = DefaultDataPathResolver.Instance;
            }

            // The log folder is the Logs data path combined with the name of the library's own
            // directory.
            string localAppDataFolderPath = dataPathResolver.ResolveDataPath(FSCR.Funcs.Combine(WellKnownDataPath.Logs, new DirectoryInfo(
                FSCR.Funcs.GetPathWithNameCaseInfo(FSCR.Funcs.FscrLibDirectory)).Name));

            FSCR.Globals.TraceLogPath = localAppDataFolderPath;

            // GetInfoProcessType runs inside this try, so an unknown run mode or a collector task
            // without TaskInfo also ends here with 0x57. For RunMode Collector with PersistentName
            // "P1", the file becomes EllaVan_FSA_Agent_<process file name>_Collector_P1.log.
            try
            {
                interopInfo = FSCR.TaskInfo.TaskInfoLoader.LoadTaskInfoFromArgs3();
                TraceHelper.InitTracing(localAppDataFolderPath, string.Format(CultureInfo.InvariantCulture, "EllaVan_FSA_Agent_{0}_{1}.log", FSCR.Funcs.ProcessFileName, GetInfoProcessType(interopInfo)));
            }
            catch (Exception ex)
            {
                TraceHelper.InitTracing();
                Trace.TraceInformation("ArgumentFormatWrong, {0}", ex);
                Environment.ExitCode = 0x57;
                return;
            }

            // Registry settings are optional: on failure the current level and error limit are
            // traced and the run continues.
            try
            {
                FSCR.Tracer.InitFromRegistry();
                Trace.TraceInformation("Trace level: {0}, Error limit: {1}", FSCR.Tracer.Level, FSCR.Tracer.AccessErrorLimit);
            }
            catch (Exception ex)
            {
                Trace.TraceInformation("Failed to get trace level from the registry, {0}", ex);
                Trace.TraceInformation("Trace level is: {0}, Error limit is : {1}", FSCR.Tracer.Level, FSCR.Tracer.AccessErrorLimit);
            }


            AppDomain.CurrentDomain.UnhandledException += ExceptionHandlers.CurrentDomain_UnhandledException;
            Application.ThreadException += ExceptionHandlers.Application_ThreadException;

            FSCR.Tracer.TraceInfo("=== Started ===");

            var watcher = FSCR.Watcher.CreateInstance();
            watcher.Start();

            stopEvent = FSCR.TaskInfo.TaskInfoLoader.ReadStopEvent();

            // Without a stop event from the task info, a never-signalled ManualResetEvent is
            // substituted, so the processor always gets a handle and the finally block has one to
            // close.
            if (stopEvent == null)
            {
                FSCR.Tracer.TraceFormatInfo("Event is null, no need to wait");

                stopEvent = new ManualResetEvent(false);
            }

            FSCR.Tracer.TraceFormatInfo("VServerClusterAware: {0}", VServerHasClusterServiceFileName);

            if (VServerHasClusterServiceFileNameException != null)
            {
                FSCR.Tracer.TraceFormatInfo("VServerClusterAware Exception: {0}", VServerHasClusterServiceFileNameException);
            }

            switch (interopInfo.RunMode)
            {
                case FSCR.Impl.Interoperability.RunMode.Collector:
                case FSCR.Impl.Interoperability.RunMode.HistoricalDataCollector:
                case FSCR.Impl.Interoperability.RunMode.NetSessionCollector:

                    // The as-cast assumes each collector run mode carries an ExtendedTaskInfo. A
                    // missing TaskInfo raises ArgumentException, which the outer catch traces.
                    var collectorTaskInfo = interopInfo as FSCR.Impl.Interoperability.ExtendedTaskInfo;

                    if (collectorTaskInfo.TaskInfo == null)
                    {
                        throw new ArgumentException(FSCR.ResourcesEx.STR_LORVERA_FSCR_NA91);
                    }

                    FSCR.Tracer.TraceFormatInfo(FSCR.ResourcesEx.STR_LORVERA_FSCR_NA104, collectorTaskInfo.TaskInfo.UnescapedProfileName);

                    var processor = new FSCR.Impl.Interoperability.DataProcessor();

                    // When the check is true, the local save path and, if present, the result path
                    // both get the prefix before the processor runs.
                    if (VServerHasClusterServiceFileName)
                    {
                        collectorTaskInfo.TaskInfo.LocalSavePath = FSCR.UFunctions.FileInfoU.AddPrefix(collectorTaskInfo.TaskInfo.LocalSavePath);

                        if (collectorTaskInfo.ResultPath != null)
                        {
                            collectorTaskInfo.ResultPath = FSCR.UFunctions.FileInfoU.AddPrefix(collectorTaskInfo.ResultPath);
                        }
                    }

                    processor.Run(collectorTaskInfo, stopEvent);

                    break;

                case FSCR.Impl.Interoperability.RunMode.SitManager:
                case FSCR.Impl.Interoperability.RunMode.SitManagerInstall:
                case FSCR.Impl.Interoperability.RunMode.SitManagerUninstall:

                    FSCR.Tracer.TraceFormatInfo("Found sit start up args {0}", interopInfo.RawArgs);

                    FSCR.Impl.Interoperability.SitManagerInterop.Perform(interopInfo);

                    break;

                // An unrecognised mode is traced and reported through exit code 0x57 without
                // throwing.
                default:

                    Trace.TraceInformation("ArgumentFormatWrong, {0}", interopInfo.RunMode);

                    Environment.ExitCode = 0x57;

                    break;
            }
        }
        catch (Exception e)
        {
            // A "{0}" placeholder is appended to the resource text so the exception is written
            // after it.
            var message = FSCRLib.Properties.Resources.ErrorOccuredPleaseSend + " {0}";
            FSCR.Tracer.TraceFormatInfo(message, e);
        }
        finally
        {
            if (stopEvent != null)
            {
                stopEvent.Close();
            }

            // The watcher is obtained again through CreateInstance rather than reusing the local
            // from the try block. It is stopped, and the finish line traced, only when IsAlive
            // reports it running.
            var watcher = FSCR.Watcher.CreateInstance();

            if (watcher.IsAlive)
            {
                watcher.Stop();
                FSCRLib.Tracer.TraceFormatInfo("==== Finished ====\r\n");
            }
        }
    }

    /// <summary>
    /// Looks up two static properties, Is64BitProcess and Is64BitOperatingSystem, on the type
    /// resolved from "System.String, mscorlib". Returns false when the type or either property
    /// cannot be found; otherwise returns true only when both properties report false.
    /// </summary>
    private static bool VServerClusterServiceFileNameExists()
    {
        var systemXmlType = Type.GetType("System.String, mscorlib");
        Type.GetType("System.ServiceProcess.ServiceController");

        // Avoid dependency of compilation on System.Xml and
        // System.ServiceProcess assemblies (do not add any
        // reference to the project).
        if (systemXmlType == null)
        {
            return false;
        }

        // ReSharper disable PossibleNullReferenceException

        var is64BitPropertyInfo =
            systemXmlType.GetProperty("Is64BitProcess", BindingFlags.Public | BindingFlags.Static);


        var is64BitOsPropertyInfo =
            systemXmlType.GetProperty("Is64BitOperatingSystem", BindingFlags.Static | BindingFlags.Public);

        // ReSharper restore PossibleNullReferenceException

        if (is64BitPropertyInfo == null || is64BitOsPropertyInfo == null)
        {
            return false;
        }

        // ReSharper disable PossibleNullReferenceException

        var result = !(bool)is64BitPropertyInfo.GetValue(null)
                     && !(bool)is64BitOsPropertyInfo.GetValue(null);

        // ReSharper restore PossibleNullReferenceException

        return result;
    }

    

    /// <summary>
    /// Builds the suffix of the log file name: run mode plus persistent name for the collector
    /// modes, and "SitManager" for the three SitManager modes. It throws ArgumentException for a
    /// collector task without TaskInfo or for any other mode.
    /// </summary>
    private static string GetInfoProcessType(FSCRLib.Impl.Interoperability.InteropInfo interopInfo)
    {
        switch (interopInfo.RunMode)
        {
            case FSCRLib.Impl.Interoperability.RunMode.Collector:
            case FSCRLib.Impl.Interoperability.RunMode.HistoricalDataCollector:
            case FSCRLib.Impl.Interoperability.RunMode.NetSessionCollector:

                var collectorTaskInfo = interopInfo as FSCRLib.Impl.Interoperability.ExtendedTaskInfo;

                if (collectorTaskInfo.TaskInfo == null)
                {
                    throw new ArgumentException();
                }

                return string.Format("{0}_{1}", interopInfo.RunMode.ToString(), collectorTaskInfo.PersistentName);

            case FSCRLib.Impl.Interoperability.RunMode.SitManager:
            case FSCRLib.Impl.Interoperability.RunMode.SitManagerInstall:
            case FSCRLib.Impl.Interoperability.RunMode.SitManagerUninstall:

                return "SitManager";

            default:

                throw new ArgumentException();
        }
    }

    #endregion
}
