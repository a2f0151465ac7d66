using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using Ellavan.AuditCore;
using Ellavan.IUT.Library;
using Ellavan.IUT.Library.ADInactUserTracker;
using Ellavan.IUT.Library.Events;
using Ellavan.IUT.Library.License;
using Event = Ellavan.PEA.Library.Events.Event;

/// <summary>
/// The collector program: its start shows the task profiles; the forms and reports run a
/// collection and report through it.
/// </summary>
internal class CollectorRunner
{
    private readonly IEventWriter _eventWriter;

    public CollectorRunner(IEventWriter eventWriter)
    {
        _eventWriter = eventWriter;
    }

    /// <summary>
    /// Reads the licence and the task profiles of the product's data folder, and shows them.
    /// </summary>
    [STAThread]
    public static void Main()
    {
        Globals.License = new LicenseManager(ConfigServerFactory.GetInstance());

        var tasks = new List<CTaskInfo>();
        foreach (string file in Directory.GetFiles(SharedFuncs.GetDataPath(true), "*.discovery_iut.profile"))
            tasks.Add(CTaskInfo.LoadTaskInfo(file));

        Application.EnableVisualStyles();
        Application.Run(new TaskListForm(tasks));
    }

    /// <summary>
    /// The program runs only with its window: never silent, never as a service.
    /// </summary>
    public static bool IsSilent()
    {
        return false;
    }

    public static bool IsServiceMode()
    {
        return !Environment.UserInteractive;
    }

    public static void WriteToConsole(string text)
    {
        Console.WriteLine(text);
    }

    public static void LogError(string message)
    {
        Trace.TraceError(message);
    }

    /// <summary>
    /// Collects the inactive accounts of the task without a progress window; each domain
    /// controller that could not be read is an error event.
    /// </summary>
    public bool pt(CTaskInfo task, ArrayList users, bool fullVersion, CInactiveAccFinder finder)
    {
        var failedDCs = new ArrayList();
        string template = SharedFuncs.GetReportTemplateVersionBased(fullVersion, task.templateFolder, SharedFuncs.TemplateType.TemplateReport);
        bool result = finder.CollectUsers(null, task, users, failedDCs, fullVersion, template);
        foreach (SFailedDCInfo failed in failedDCs)
            _eventWriter.WriteEvent(Event.GetTargetErrorEvent(failed.sDCName, failed.sError, null));
        return result;
    }
}
