/*
 * Runs two cleanup passes while a heartbeat writer reports liveness. Main holds the heartbeat for
 * the whole run and sends any exception to LogFatalException. RunImpl installs the registry-based
 * resolver, exports its logs path and traces paths, then creates the logger. It cleans once,
 * switches to Teams mode with the Teams resolver, and cleans again. CleanupData works with
 * whichever resolver is set at the time it runs.
 */
using System;
using Common.Logging;
using Ellavan.AuditCore;
using Ellavan.Common.DataPathResolver;
using Ellavan.O365.Spa.Core.DataClassification;
using Ellavan.O365.Spa.Core.Teams;
using Ellavan.O365.Spa.Sit.AIC;
using Ellavan.O365.Spa.Sit.Collect.Common;
using Ellavan.Spa.Common.Core;

internal sealed class Program
{
	private static ILog _log;
	
    private static void Main(string[] args)
    {
	    try
	    {
		    using (var keepAlive = new HeartbeatWriter(ConfigServerFactory.GetInstance()))
		    {
			    RunImpl();
		    }
		}
		catch (Exception e)
	    {
		    LogFatalException(e);
		}
	}

    private static void RunImpl()
    {
	    SetProductDataPathResolver();
	    // The logger is created only after ELLAVAN_LOG_PATH is set. Exceptions thrown before this
	    // line reach Main while _log is still null, so they are written to the console.
	    _log = LogManager.GetCurrentClassLogger();
	    CleanupData();
		TeamsHelper.SetForTeams();
	    ProductConfigurationHelper.DataPathResolver = new TeamsDataPathResolver();
	    CleanupData();
    }

    private static void CleanupData()
    {
	    CertHelper.Cleanup();
        DcReceiverStorageCleaner.Clean();
        AicCleaner.CleanupAicDatabase();
        AicCleaner.CleanAicFilesAndFolders();
    }

    private static void SetProductDataPathResolver()
    {
	    ProductConfigurationHelper.DataPathResolver = RegistryDataPathResolver.CreateInstance();
	    SetLogsEnvironmentVariable();
	    LogConfigurationParameters();
    }

    public static void SetLogsEnvironmentVariable()
    {
	    // Backslashes become slashes and trailing slashes are removed, so "C:\Data\Logs\" is
	    // exported as "C:/Data/Logs".
	    string logsPath = ProductConfigurationHelper.DataPathResolver.ResolveDataPath(WellKnownDataPath.Logs).Replace('\\', '/').TrimEnd('/');
	    Environment.SetEnvironmentVariable("ELLAVAN_LOG_PATH", logsPath, EnvironmentVariableTarget.Process);
	}

    private static void LogConfigurationParameters()
    {
	    // Failures while tracing the paths are only traced as errors, so startup continues.
	    try
	    {
		    System.Diagnostics.Trace.TraceInformation("Logs and SiData path: " + ProductConfigurationHelper.DataPathResolver.GetBaseDataPath() + "\n");
		    System.Diagnostics.Trace.TraceInformation(WellKnownDataPath.Logs + " - " + ProductConfigurationHelper.DataPathResolver.ResolveDataPath(WellKnownDataPath.Logs) + "\n");
		    System.Diagnostics.Trace.TraceInformation(WellKnownDataPath.ShortTerm + " - " + ProductConfigurationHelper.DataPathResolver.ResolveDataPath(WellKnownDataPath.ShortTerm) + "\n");
		}
	    catch (Exception ex)
	    {
		    System.Diagnostics.Trace.TraceError(string.Format("{0}{1}{1} Exception {2}{1}{1}", "Cannot log path configuration parameters", Environment.NewLine, ex));
	    }
    }

    private static void LogFatalException(Exception e)
    {
	    // A null _log means the failure came before logging was set up, so the console is the only
	    // output.
	    if (_log != null)
	    {
		    _log.Fatal($@"Exception in ""UnknownLogOnAgent""",e);
		    return;
	    }
	    Console.WriteLine(@"Agent start exception " + e);
    }
}
