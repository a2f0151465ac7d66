/*
 * Console entry point that prepares the process with TLS 1.2, tracing and a last-chance exception
 * handler, then drives one ChangeReportService Run followed by Finish.
 */
using System;
using System.Diagnostics;
using EllaVan.CommonHelper.ServicePointManager;
using EllaVan.CommonHelper.Tracing;
using EllaVan.CommonReports;
using EllaVan.ChangeReporterConfigurator;
using EllaVan.CommonHelper;
using EllaVan.SQLReportViewer;
using Ellavan.AuditCore;

internal sealed class ServiceStartup
{
    static void Main(string[] args)
    {
        try
        {
            ServicePointManagerHelper.SetSecurityProtocolTls12();

            PELVEVOTraceHelper.InitTracing(null);
            AppDomain.CurrentDomain.UnhandledException += (_, eventArgs) =>
            {
                Trace.TraceError("Error logged at the application domain level. " + "Exception: {0}", eventArgs.ExceptionObject);
                // Exit code 1 marks a crash that escaped the try block below, such as one raised
                // on another thread.
                Environment.Exit(1);
            };

            Trace.TraceInformation("Service started");
            ChangeReportService changeReportService = new ChangeReportService();

            changeReportService.Run();
            // Finish is skipped if Run throws. The catch below traces the error, and Main still
            // logs "Service finished".
            changeReportService.Finish();
        }
        catch (Exception e)
        {
            Trace.TraceError("Error: " + e);
        }

        Trace.TraceInformation("Service finished");
    }
}
