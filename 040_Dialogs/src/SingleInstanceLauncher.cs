/*
 * Entry point that checks one version argument against the entry assembly's version, then acts on
 * whether processes with a fixed name are running. If some are and the mutex is held elsewhere, it
 * kills a process named by an environment variable. It then shows a dialog for a newer version and
 * brings a matching instance forward. If the mutex is free, it kills and shows the dialog only for
 * a newer version. With no instances running, it deletes a marker file in the runtime directory
 * for a newer version.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Principal;
using System.Threading;

public sealed class SingleInstanceLauncher
{
    private static readonly string markerFileName = b.au(964785337);

    private static string GetMarkerFilePath()
    {
        // Builds a new PathProvider on each call and places the marker in its runtime directory.
        return Path.Combine(new PathProvider().RuntimeDirectory(), markerFileName);
    }

    public static void Main(string[] args)
    {
        if (args.Length != 1)
            throw new ArgumentException(b.au(964785502));

        // Parsing happens before any process is touched, so a malformed version throws
        // ArgumentException and leaves everything as it was.
        bool isNewer = IsNewerVersion(args[0]);
        var processes = GetRunningInstances();

        if (processes.Length != 0)
        {
            var guard = new SingleInstanceGuard();
            try
            {
                if (!guard.TryAcquire())
                {
                    try
                    {
                        KillProcessFromEnvironment();
                        if (isNewer)
                            ShowUpdateDialog();
                        var process = FindOwnInstance(processes);
                        if (process != null)
                            ActivateWindow(process);
                    }
                    catch (Exception ex) when (!(ex is ArgumentException))
                    {
                        // The filter lets ArgumentException propagate. Other exceptions are logged
                        // under the current directory, because the empty directory selects it, and
                        // are rethrown only if logging fails.
                        if (!ErrorLogger.LogException(ex, string.Empty))
                            throw;
                    }
                    return;
                }
                if (isNewer)
                {
                    KillProcessFromEnvironment();
                    ShowUpdateDialog();
                }
            }
            finally
            {
                // Dispose runs on every path out of the try, including the early return above.
                if (guard != null)
                {
                    ((IDisposable)guard).Dispose();
                }
            }
        }
        else
        {
            try
            {
                // A failure to check for or delete the marker is logged, and rethrown only if
                // logging fails.
                if (isNewer && File.Exists(GetMarkerFilePath()))
                    File.Delete(GetMarkerFilePath());
            }
            catch (SystemException ex)
            {
                if (!ErrorLogger.LogException(ex, string.Empty))
                    throw;
            }
        }
    }

    private static void ActivateWindow(Process process)
    {
        try
        {
            // Any exception from restoring the window is swallowed, so activation never stops
            // Main.
            WindowRestorer.RestoreWindow(process);
        }
        catch
        {
        }
    }

    private static bool IsNewerVersion(string version)
    {
        var currentVersion = Assembly.GetEntryAssembly().GetName().Version;
        if (currentVersion.ToString() != version)
        {
            try
            {
                return new Version(version) > currentVersion;
            }
            catch (SystemException)
            {
                throw new ArgumentException(b.au(964785520));
            }
        }
        return false;
    }

    private static void ShowUpdateDialog()
    {
        var thread = new Thread(() =>
            new App.Dialogs.MessageDialog
            {
                Text = App.Dialogs.DialogStrings.GetDialogText(),
                Button = System.Windows.MessageBoxButton.OK, Indicator = System.Windows.MessageBoxImage.Exclamation,
                WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen
            }.ShowDialog());
        // WPF windows need a single-threaded apartment. Join blocks Main until the dialog closes.
        thread.SetApartmentState(ApartmentState.STA);
        thread.Start();
        thread.Join();
    }

    private static Process[] GetRunningInstances() => Process.GetProcessesByName(b.au(964785429));

    private static Process FindOwnInstance(Process[] processes)
    {
        // A single process is returned without checking its user. Otherwise the result is the
        // first process whose session user matches the current SID, or null when the current
        // identity can't be read.
        if (processes.Length == 1)
            return processes[0];
        SecurityIdentifier currentUser;
        try
        {
            currentUser = WindowsIdentity.GetCurrent().User;
        }
        catch (SecurityException)
        {
            return null;
        }
        return processes.FirstOrDefault(process => GetProcessUserSid(process) == currentUser);
    }

    private static SecurityIdentifier GetProcessUserSid(Process process)
    {
        string userName;
        // Joins the session's domain and user name with a separator and translates the result to a
        // SID. An empty part or a failed translation gives null, and null never matches the
        // current user.
        int sessionId = process.SessionId;
        userName = QuerySessionString(sessionId, WtsNative.ae.WTSUserName);
        if (string.IsNullOrEmpty(userName)) return null;
        string accountName;
        string domainName = QuerySessionString(sessionId, WtsNative.ae.WTSDomainName);
        if (string.IsNullOrEmpty(domainName)) return null;
        accountName = domainName + b.au(964785416) + userName;
        try
        {
            return (SecurityIdentifier)new NTAccount(accountName).Translate(typeof(SecurityIdentifier));
        }
        catch (SystemException)
        {
            return null;
        }
    }

    private static string QuerySessionString(int sessionId, WtsNative.ae infoClass)
    {
        IntPtr buffer;
        int bytesReturned;

        if (!WtsNative.WTSQuerySessionInformation(IntPtr.Zero, sessionId, infoClass, out buffer, out bytesReturned) && bytesReturned > 1)
        {
            return null;
        }

        // The native buffer is copied into a managed ANSI string before it is freed.
        string value = Marshal.PtrToStringAnsi(buffer);
        WtsNative.WTSFreeMemory(buffer);

        return value;
    }

    private static void KillProcessFromEnvironment()
    {
        string processName = Environment.GetEnvironmentVariable(b.au(964785456));
        if (!string.IsNullOrEmpty(processName))
        {
            // The variable may hold a path with an extension. Only the bare name is kept, so
            // C:\Tools\x.exe becomes x.
            processName = Path.GetFileNameWithoutExtension(processName);
            var process = g.bn(Process.GetProcessesByName(processName));
            if (process != null)
                process.Kill();
        }
    }
}
