/*
 * Starts tracing, runs one configuration upload and maps the outcome to the exit code: 0 on
 * success, 1 if any exception escapes.
 */
using EllaVan.CommonHelper.Tracing;
using System;
using System.Diagnostics;

internal sealed class Program {
    private static int Main(string[] args) {
        return Program.Run();
    }
    static int Run() {
        int exitCode;
        try {
            string traceName = null;
            PELVEVOTraceHelper.InitTracing(traceName);
            var uploader = new ConfigurationUploader();
            uploader.UploadConfiguration();
            exitCode = 0;
        }
        catch (Exception ex) {
            // The full text with stack trace goes to tracing, while the console gets only the
            // message.
            var details = ex.ToString();
            Console.Write(ex.Message);
            Trace.TraceError(details);
            exitCode = 1;
        }
        return exitCode;
    }
}
