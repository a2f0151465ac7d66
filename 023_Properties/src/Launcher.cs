using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Ellavan.AuditCore;
using Ellavan.PEA.Library;
using Ellavan.PEA.Library.Events;
using Ellavan.PEA.Library.License;

/// <summary>
/// The notifier's program: it reads the licence and the tasks of the product's data folder, and
/// shows them; given a task's command line (CmdLineParser's), it runs that task.
/// </summary>
internal static class Launcher
{
    public static int TraceLevel
    {
        get { return Program.TraceLevel; }
    }

    [STAThread]
    public static void Main(string[] args)
    {
        Program.License = new LicenseManager(ConfigServerFactory.GetInstance());

        if (args.Length > 0)
        {
            CTaskInfo task = CTaskInfo.GetDefault();
            if (CmdLineParser.ParseParams(args, ref task))
                new NotificationSender(task, new EventWriter()).SendNotifications();
            return;
        }

        string folder = null;
        CollectorPathsProviderHelper.ExecuteAction(provider => folder = provider.ResolveDataPath(Program.RootRegKeyName));
        Directory.CreateDirectory(folder);
        var tasks = new List<CTaskInfo>();
        foreach (string file in Directory.GetFiles(folder, "*.xml"))
            tasks.Add(CTaskInfo.LoadTaskInfo(file));

        Application.EnableVisualStyles();
        Application.Run(new TaskListForm(tasks));
    }
}
