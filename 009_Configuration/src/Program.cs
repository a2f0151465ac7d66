/*
 * Entry point that either runs a one-off command-line operation or hosts the Windows service. With
 * the debug flag it first waits for a debugger. With the command-line mark it hands all arguments
 * to Forcer; otherwise it runs the service through SyncHelper.ExecuteWithMutex under a fixed name.
 * Any exception that escapes either path is only traced.
 */
using System;
using System.Diagnostics;
using System.ServiceProcess;
using Ellavan.Common.Sit.Tracer;
using Ellavan.SQLA.Common.Helpers;
using Ellavan.SQLA.Sit.Manager;

internal static class Program
{
    private static readonly string InstanceName = "SqlaServiceHostInstance";

    static void Main(string[] args)
    {
        try
        {
            var arguments = new CommandLineArguments(args);
            if (arguments.ShouldWaitForDebugger())
                DebugHelper.WaitDebugger();

            if (arguments.IsCommandLineMode())
            {
                // ReSharper disable once CoVariantArrayConversion
                Forcer.ForceOperationsCommandLine(args, new TracerStub());
            }
            else
            {
                SyncHelper.ExecuteWithMutex(RunService, InstanceName);
            }
        }
        catch (Exception ex)
        {
            Trace.TraceError($"Service - Main failed with Exception: {ex}");
        }
    }

    private static void RunService()
    {
        var servicesToRun = new ServiceBase[]
        {
            new SqlaHostService
            {
                // Turns off the automatic event-log entries that ServiceBase writes on start and
                // stop.
                AutoLog = false
            }
        };

        ServiceBase.Run(servicesToRun);
    }
}
