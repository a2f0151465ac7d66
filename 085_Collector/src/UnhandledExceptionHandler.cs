/*
 * Installs process-wide handlers that log any unhandled exception and end the process with exit
 * code -1.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;

internal sealed class UnhandledExceptionHandler
{
    public UnhandledExceptionHandler()
    {
        // CatchException routes Windows Forms UI-thread exceptions to ThreadException, while other
        // threads' exceptions reach the AppDomain event; the mode must be set before any window is
        // created.
        Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
        Application.ThreadException += new ThreadExceptionEventHandler(OnThreadException);
        AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(OnUnhandledException);
    }

    private void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
    {
        Trace.TraceError(string.Format(StringTable.jk(-128509871), e.ExceptionObject));
        Environment.Exit(-1);
    }

    private void OnThreadException(object sender, ThreadExceptionEventArgs e)
    {
        Trace.TraceError(string.Format(StringTable.jk(-128509947), e.Exception));
        Environment.Exit(-1);
    }
}
