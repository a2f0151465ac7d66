/*
 * Runs one notification pass for a single task. A CExpPassFinder that shares the event writer
 * collects the users to warn, the admins to inform and report data for each manager. One CMailer
 * then sends the user mail, the expiring-account mail, the manager reports and the admin mail.
 * Only the collection step and the user mail sit inside a try that catches
 * InvalidOperationException alone. Manager and admin mail are sent after it in every case, using
 * the manager data and the admin list that the finder filled.
 */
using System;
using System.Collections;
using System.Diagnostics;
using Ellavan.PEA.Library;
using Ellavan.PEA.Library.Events;

internal sealed class NotificationSender
{
    protected CTaskInfo TaskInfo;
    /// <summary>
    /// Filled by CollectUsers through an out argument and read afterwards by SendMailToManagers.
    /// </summary>
    private Hashtable _managersReporsInfo;
    private readonly IEventWriter _eventWriter;

    public NotificationSender(CTaskInfo taskInfo, IEventWriter eventWriter)
    {
        TaskInfo = taskInfo;
        _eventWriter = eventWriter;

    }

    public void SendNotifications()
    {
        Trace.TraceInformation("Start task: {0}");

        var expPassFinder = new CExpPassFinder()
        {
            EventWriter = _eventWriter
        };
        var usersNotify = new ArrayList();
        var adminsNotify = new ArrayList();

        var mailer = new CMailer(_eventWriter);
        try
        {
            // Users are e-mailed only when CollectUsers returns true.
            if (expPassFinder.CollectUsers(TaskInfo, ref usersNotify, ref adminsNotify, out _managersReporsInfo, out var usersWithExpiringAccounts))
            {
                if (Launcher.TraceLevel > 1)
                    Trace.TraceInformation(" Send mail to users with expiring passwords");
                mailer.SendMailToUsers(TaskInfo, usersNotify, null);
                mailer.SendMailToUsersWithExpiringAccounts(TaskInfo, usersWithExpiringAccounts, null);
                if (Launcher.TraceLevel > 2)
                    Trace.TraceInformation(" Send mail to users is done");
            }
        }

        catch (InvalidOperationException e)
        {
            // Records the failure on the same mailer that sends the manager and admin mail below,
            // and reports it as a target error for the task's domain.
            mailer.StrSentErrors.Add(e.Message);
            mailer.ZeroUsrNotify = false;
            Trace.TraceError(" Cannot create collector to query data : " + e);
            _eventWriter.WriteEvent(Event.GetTargetErrorEvent(TaskInfo.StrDomainName, e.Message, null));
        }
            
        if (Launcher.TraceLevel > 1)
            Trace.TraceInformation(" Send reports to managers");
        mailer.SendMailToManagers(TaskInfo, _managersReporsInfo, string.Empty);
        mailer.SendMailToAdmins(TaskInfo, adminsNotify, string.Empty);
        
        if (Launcher.TraceLevel > 2)
            Trace.TraceInformation(" Sending reports to managers is done for " + TaskInfo.MPName);

        Trace.TraceInformation("End task: {0}");
    }
}
