/*
 * Starts a restore wizard from the command line. Main parses the arguments into StartupOptions,
 * sets up tracing with the server and task GUIDs, logs the version, path and arguments, and stops
 * if the options are invalid. It then claims a named single-instance lock for the task.
 * WizardLauncher checks the license and shows the wizard, either with its own message loop or as a
 * dialog owned by a window handle passed in. Any exception is traced and shown in a message box,
 * and the static single-instance object is disposed in Main's finally.
 */
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.Tracing;
using SCMLib.StateInTime.Library.Common.Threading;
using Ellavan.AuditCoreHelpers.LicenseHelper;
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Reflection;
using System.Resources;
using System.Globalization;
using System.Drawing;

internal sealed class Program
{
    /// <summary>
    /// Kept static so CreateSingleInstance can set it and Main's finally block can dispose it after
    /// the wizard closes.
    /// </summary>
    private static SingleInstance singleInstance;
    private static void Main(string[] args)
    {
        StartupOptions options = null;
        try
        {
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(OnUnhandledException);
            // Arguments are parsed before tracing starts because InitTracing needs the server and
            // task GUIDs; a bad parent-handle number throws here and lands in the catch below.
            options = ParseArguments(args);
            Guid productGuid = new Guid(a.ak(-1229085851));
            AdTraceHelper.InitTracing(productGuid, options.GetServerGuid(), string.Empty, options.GetTaskGuid(), string.Empty, null);
            Trace.TraceInformation(Environment.NewLine + Environment.NewLine);
            string version = ((AssemblyFileVersionAttribute)System.Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(AssemblyFileVersionAttribute))).Version;
            Trace.TraceInformation(a.ak(-1229085874) + version);
            Trace.TraceInformation(a.ak(-1229085908) + Assembly.GetExecutingAssembly().Location);
            string commandLine = string.Empty;
            // Each argument is followed by the same separator, and the joined text is trimmed
            // before it is traced.
            foreach (string arg in args)
            {
                commandLine = commandLine + arg + a.ak(-1229085943);
            }
            Trace.TraceInformation(a.ak(-1229085935) + commandLine.Trim());
            // Invalid options are only traced; no window or message box is shown for them.
            if (!options.IsValid())
            {
                Trace.TraceError(a.ak(-1229085720));
                return;
            }
            // The lock name is built from the task GUID, so a second process for the same task
            // exits in CreateSingleInstance while other tasks can still run.
            EnsureSingleInstance(options.GetTaskGuid().ToString(a.ak(-1229085734)), options.IsInteractive());
            WizardLauncher launcher = new WizardLauncher(options.GetServerGuid(), options.GetTaskGuid());
            launcher.RunWizard(options);
            return;
        }
        catch (Exception ex)
        {
            string message = a.ak(-1229085790) + ex.Message;
            Trace.TraceInformation(message + a.ak(-1229086114) + ex.StackTrace + a.ak(-1229086114));
            MessageBox.Show(message, a.ak(-1229086170), MessageBoxButtons.OK, MessageBoxIcon.Hand);
            return;
        }
        finally
        {
            if (singleInstance != null)
            {
                singleInstance.Dispose();
            }
        }
    }
    /// <summary>
    /// Sets valid to true first, then clears it for any bad argument. A GUID that fails to parse
    /// also stops the loop, but an unknown argument only marks the options invalid and the loop
    /// goes on. An empty args array gives valid options with both GUIDs left as Guid.Empty.
    /// </summary>
    private static StartupOptions ParseArguments(string[] args)
    {
        StartupOptions options = new StartupOptions();
        options.SetValid(true);
        options.SetArguments(args);
        string[] items = args;
        for (int index = 0; index < items.Length; index++)
        {
            string arg = items[index];
            if (arg.IndexOf(a.ak(-1229086155)) == 0)
            {
                // Everything after the first 11 characters is read as the GUID. The Guid
                // constructor throws on bad text, and the catch turns that into invalid options.
                string taskGuid = arg.Substring(11);
                try
                {
                    options.SetTaskGuid(new Guid(taskGuid));
                    continue;
                }
                catch
                {
                    options.SetValid(false);
                    break;
                }
            }
            if (arg.IndexOf(a.ak(-1229086201)) == 0)
            {
                string serverGuid = arg.Substring(11);
                try
                {
                    options.SetServerGuid(new Guid(serverGuid));
                    continue;
                }
                catch
                {
                    options.SetValid(false);
                    break;
                }
            }
            if (arg.Equals(a.ak(-1229086183), StringComparison.OrdinalIgnoreCase))
            {
                options.SetSilent(true);
                continue;
            }
            if (arg.IndexOf(a.ak(-1229085979)) == 0)
            {
                // The text after the first 8 characters becomes the handle number, for example a
                // suffix of 4567 gives 4567. Convert.ToInt32 is not guarded here, so bad or
                // overflowing text throws out of ParseArguments.
                options.SetParentHandle(Convert.ToInt32(arg.Substring(8)));
                continue;
            }
            // This argument is accepted so that it does not invalidate the options, but it sets
            // nothing.
            if (arg.Equals(a.ak(-1229085966), StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }
            if (arg.Equals(a.ak(-1229086013), StringComparison.OrdinalIgnoreCase))
            {
                options.SetInteractive(true);
                continue;
            }
            options.SetValid(false);
        }
        return options;
    }
    /// <summary>
    /// Picks the lock-name prefix by mode, then builds the lock.
    /// </summary>
    private static void EnsureSingleInstance(string taskId, bool interactive)
    {
        if (!interactive)
        {
            CreateSingleInstance(a.ak(-1229085993), taskId);
            return;
        }
        CreateSingleInstance(a.ak(-1229086080), taskId);
    }
    private static void CreateSingleInstance(string prefix, string taskId)
    {
        singleInstance = new SingleInstance(string.Format(a.ak(-1229086355), prefix, taskId));
        // If the lock cannot be taken, the process ends at once with exit code 0 and no wizard is
        // shown.
        if (!singleInstance.TryMakeSingleInstance(0))
        {
            Environment.Exit(0);
        }
    }
    private static void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
    {
        // Traces the sender and the full exception text, then whether the runtime is terminating.
        Trace.TraceError(a.ak(-1229086341) + sender.ToString() + Environment.NewLine + e.ExceptionObject.ToString());
        Trace.TraceInformation(e.IsTerminating.ToString());
    }
}
internal sealed class ValueHolder
{
    private string text;
    private int number;
    public string GetText()
    {
        return text;
    }
    public void SetText(string value)
    {
        text = value;
    }
    public int GetNumber()
    {
        return number;
    }
    public void SetNumber(int value)
    {
        number = value;
    }
}
/// <summary>
/// The constructor's defaults are invalid, parent handle -1, empty GUIDs, not silent, not
/// interactive and an empty argument array. RunWizard reads -1 as "no parent window".
/// </summary>
internal sealed class StartupOptions
{
    private bool valid;
    private int parentHandle;
    private Guid taskGuid = Guid.Empty;
    private Guid serverGuid = Guid.Empty;
    private bool silent;
    private bool interactive;
    private string[] arguments;
    public StartupOptions()
    {
        SetValid(false);
        SetParentHandle(-1);
        SetSilent(false);
        SetArguments(new string[0]);
        SetInteractive(false);
    }
    public bool IsValid()
    {
        return valid;
    }
    public void SetValid(bool value)
    {
        valid = value;
    }
    public int GetParentHandle()
    {
        return parentHandle;
    }
    public void SetParentHandle(int value)
    {
        parentHandle = value;
    }
    public Guid GetTaskGuid()
    {
        return taskGuid;
    }
    public void SetTaskGuid(Guid value)
    {
        taskGuid = value;
    }
    public Guid GetServerGuid()
    {
        return serverGuid;
    }
    public void SetServerGuid(Guid value)
    {
        serverGuid = value;
    }
    public bool IsSilent()
    {
        return silent;
    }
    public void SetSilent(bool value)
    {
        silent = value;
    }
    public bool IsInteractive()
    {
        return interactive;
    }
    public void SetInteractive(bool value)
    {
        interactive = value;
    }
    public string[] GetArguments()
    {
        return arguments;
    }
    public void SetArguments(string[] value)
    {
        arguments = value;
    }
}
/// <summary>
/// Wraps a raw handle so it can be passed where WinForms expects an IWin32Window owner. Dispose
/// passes the handle to CloseHandle once, zeroes it, and the disposed flag makes further calls do
/// nothing.
/// </summary>
internal sealed class WindowHandleOwner : IWin32Window, IDisposable
{
    [DllImport("Kernel32", EntryPoint = "CloseHandle")]
    private static extern bool CloseHandle(IntPtr handle);
    private bool disposed;
    private IntPtr handle;
    public IntPtr Handle
    {
        get
        {
            return handle;
        }
    }
    public void SetHandle(IntPtr value)
    {
        handle = value;
    }
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }
    private void Dispose(bool disposing)
    {
        if (!disposed)
        {
            CloseHandle(handle);
            handle = IntPtr.Zero;
            disposed = true;
        }
    }
}
[global::System.Diagnostics.DebuggerNonUserCodeAttribute(), global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
internal sealed class AppResources
{
    private static ResourceManager resourceManager;
    private static CultureInfo resourceCulture;
    /// <summary>
    /// The ResourceManager is created on the first call and reused after that. GetIcon passes the
    /// current resourceCulture, which stays null until SetResourceCulture is called.
    /// </summary>
    internal static ResourceManager GetResourceManager()
    {
        if (resourceManager == null)
        {
            resourceManager = new ResourceManager(a.ak(-1229086380), typeof(AppResources).Assembly);
        }
        return resourceManager;
    }
    internal static CultureInfo GetResourceCulture()
    {
        return resourceCulture;
    }
    internal static void SetResourceCulture(CultureInfo value)
    {
        resourceCulture = value;
    }
    internal static Icon GetIcon()
    {
        return (Icon)GetResourceManager().GetObject(a.ak(-1229086431), resourceCulture);
    }
}
internal sealed class WizardLauncher
{
    private LicenseManager licenseManager;
    private Guid taskGuid = Guid.Empty;
    private Guid serverGuid = Guid.Empty;
    public WizardLauncher(Guid serverGuid, Guid taskGuid)
    {
        // The license is checked against the same product GUID that Main uses for tracing.
        licenseManager = new LicenseManager(new Guid(a.ak(-1229085851)));
        this.serverGuid = serverGuid;
        this.taskGuid = taskGuid;
    }
    public void RunWizard(StartupOptions options)
    {
        // Both calls are made before any form is created; SetCompatibleTextRenderingDefault throws
        // once a window already exists.
        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);
        // Any one of expired, unavailable or freeware blocks the wizard: the user sees a message
        // box and the method returns.
        bool notLicensed = licenseManager.Expired || licenseManager.Unavailable || licenseManager.Freeware;
        if (notLicensed)
        {
            MessageBox.Show(a.ak(-1229086422), a.ak(-1229086170), MessageBoxButtons.OK, MessageBoxIcon.Hand);
            return;
        }

        // Task information is loaded only for the single audited-system GUID in the list. Because
        // unlicensed runs have already returned, !notLicensed is always true here.
        ADCR.RestoreWizard.Wizard wizard = new ADCR.RestoreWizard.Wizard((IEnumerable<CTaskInfo>)new Ellavan.ADA.ConfigFileEngine.TaskInfoConfigServerNewSchemaStorage((IEnumerable<Guid>)new List<Guid>
        {
            Ellavan.ADA.ActiveDirectory.ActiveDirectorySettings.ActiveDirectoryAuditedSystemGuid
        }).Load(), !notLicensed);
        if (wizard != null)
        {
            wizard.InitializePages();
            // With no parent handle (-1), Application.Run gives the wizard its own message loop
            // until it closes.
            if (options.GetParentHandle() == -1)
            {
                Application.Run(wizard);
                return;
            }
            // Otherwise the wizard is shown modally, owned by the given window handle. It is
            // disposed after ShowDialog returns, and the owner wrapper is disposed in finally even
            // if showing the dialog throws.
            IntPtr parentHandle = new IntPtr(options.GetParentHandle());
            WindowHandleOwner owner = new WindowHandleOwner();
            try
            {
                owner.SetHandle(parentHandle);
                wizard.ShowDialog(owner);
                wizard.Dispose();
            }
            finally
            {
                if (owner != null)
                {
                    owner.Dispose();
                }
            }
        }
    }
}
