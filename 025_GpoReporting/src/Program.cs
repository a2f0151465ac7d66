/*
 * Console entry point that wraps a report generator bound to a fixed schema Guid in a factory
 * provider. It hands the command-line arguments to the library's processor and turns the outcome
 * into an exit code.
 */
using System;
using System.Diagnostics;
using GPReportingLib;
using GPReportingLib.CommandLine;
using GpoReporting;

sealed class Program
{
    private static readonly Guid SchemaId = new Guid("d07b73c8-af55-4837-8d82-0219214b466e");

    private static int Main(string[] args)
    {
        AppDomain.CurrentDomain.UnhandledException += UnhandledExceptionHandler;
        Trace.TraceInformation("2012 GPOTransformer started.");

        try
        {
            var factoryCreator = new ReportFactoryProvider(new GroupPolicyReportGenerator(SchemaId));
            CommandLineArgumentsProcessor.ProcessArguments(args, factoryCreator);
        }
        catch (Exception exception)
        {
            Trace.TraceError("Unsuccessfull completion: {0}", exception);
            // Any exception thrown while processing arguments is traced and gives exit code 1;
            // normal completion returns 0.
            return 1;
        }

        Trace.TraceInformation("Successfull completion.");
        return 0;
    }

    private static void UnhandledExceptionHandler(object sender, UnhandledExceptionEventArgs e)
    {
        Trace.TraceError("Unsuccessfull completion: {0}", e.ExceptionObject.ToString());
    }
}
