/*
 * Writes unhandled exceptions to Tracer, with one handler for UI thread exceptions and one for app
 * domain exceptions; the second also logs whether the runtime is terminating.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using FSCRLib;

internal static class ExceptionHandlers
{
    internal static void ThreadExceptionHandler(object sender, ThreadExceptionEventArgs e)
    {
        // Placeholder {1} appears twice, putting a newline before "args:" and before the
        // exception.
        Tracer.TraceFormatInfo("UnhandledException. sender:{0} {1}args:{1}{2}", sender, Environment.NewLine, e.Exception);
    }

    internal static void UnhandledExceptionHandler(object sender, UnhandledExceptionEventArgs e)
    {
        Tracer.TraceFormatInfo("UnhandledException. sender:{0} {1}args:{1}{2}", sender, Environment.NewLine, e.ExceptionObject);
        Tracer.TraceInfo(e.IsTerminating);
    }
}
