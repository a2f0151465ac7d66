using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mail;
using System.Text;
using Ellavan.AuditCore;
using Ellavan.SQLA.Collector.Mail;
using Ellavan.SQLA.Common.ErrorReporting;
using Ellavan.SQLA.Common.ErrorReporting.Common;
using Ellavan.SQLA.Helper.CS.License;
using Ellavan.SQLA.Library.ServerSessions.Version2;
using CancellationToken = Ellavan.Spa.Common.CancellationToken;

/// <summary>
/// Builds the collector's notification mail (the run's report, or the licence expiry notice) as
/// plain text and sends it to the recipients through the SMTP server of the configuration server's
/// /_CONFIGURATION/Common/SmtpSettings node (SmtpServer, SmtpPort, SmtpFromAddress). A failed send
/// is reported through the event writer.
/// </summary>
internal sealed class LicenseMailSender : IDisposable
{
    private const string SmtpSettingsPath = "/_CONFIGURATION/Common/SmtpSettings";

    private readonly XsltPack pack;
    private readonly string managedObjectGuid;
    private readonly EventWriter eventWriter;
    private readonly List<string> recipients;
    private readonly AuditNodeBuffer data;
    private readonly CancellationToken cancel;
    private readonly StringBuilder body = new StringBuilder();
    private string subject;

    public LicenseMailSender(XsltPack pack, string managedObjectGuid, EventWriter eventWriter, IEnumerable<string> recipients,
        CancellationToken cancel)
        : this(pack, managedObjectGuid, eventWriter, recipients, null, cancel)
    {
    }

    public LicenseMailSender(XsltPack pack, string managedObjectGuid, EventWriter eventWriter, IEnumerable<string> recipients,
        AuditNodeBuffer data, CancellationToken cancel)
    {
        this.pack = pack;
        this.managedObjectGuid = managedObjectGuid;
        this.eventWriter = eventWriter;
        this.recipients = recipients.ToList();
        this.data = data;
        this.cancel = cancel;
    }

    public void AddNotification(TaskInfo task, ILicenseInfoProvider license)
    {
        subject = "SQL auditing: the license of " + task.ManagmentObjectName + " has expired";
        body.AppendLine("Managed object: " + task.ManagmentObjectName + " (" + managedObjectGuid + ")");
        body.AppendLine("Data is not collected until a valid license is installed.");
    }

    public void AddLicenseInfo(TaskInfo task, ILicenseInfoProvider license)
    {
        body.AppendLine("License: " + license.Type);
        body.AppendLine("Expired: " + license.IsExpired + ", unavailable: " + license.IsUnavailable);
    }

    public void Prepare(TaskInfo task, ILicenseInfoProvider license)
    {
        subject = "SQL auditing report: " + task.ManagmentObjectName;
        body.AppendLine("Managed object: " + task.ManagmentObjectName + " (" + managedObjectGuid + ")");
        if (license.IsEvaluation)
            body.AppendLine("Evaluation license, days left: " + license.DaysLeft);
    }

    /// <summary>
    /// Adds the activity records gathered in the run and its errors and warnings.
    /// </summary>
    public void AddReport(TaskInfo task, ILicenseInfoProvider license, bool summaryOnly, IList<Event> events)
    {
        if (data != null && !summaryOnly)
        {
            body.AppendLine("Changes:");
            foreach (IACNode node in data.EnumerateNodes())
            {
                cancel.ThrowIfCancellationRequested();
                using (node)
                    body.AppendLine("  " + string.Join("; ", node.AttributesDict.Select(a => a.Key + "=" + a.Value.GetString())));
            }
        }
        foreach (var ev in events ?? new List<Event>())
            body.AppendLine((ev.Type == 2 ? "Error: " : ev.Type == 1 ? "Warning: " : string.Empty) + ev.Target + " " + ev.Message);
    }

    public void CreateAndSendNotification()
    {
        Send();
    }

    public void Send()
    {
        cancel.ThrowIfCancellationRequested();
        try
        {
            using (IACNode smtp = ConfigServerFactory.GetInstance().RetrieveByPath(SmtpSettingsPath))
            using (var client = new SmtpClient(smtp.GetAttributeString("SmtpServer"), smtp.GetAttributeInt32("SmtpPort", 25)))
            using (var message = new MailMessage())
            {
                message.From = new MailAddress(smtp.GetAttributeString("SmtpFromAddress"));
                foreach (var recipient in recipients)
                    message.To.Add(recipient);
                message.Subject = subject ?? pack.ToString();
                message.Body = body.ToString();
                if (message.To.Count > 0)
                    client.Send(message);
            }
        }
        catch (Exception ex)
        {
            eventWriter?.WriteErrorEvent("Sending the notification mail failed.", ex);
        }
    }

    public void Dispose()
    {
    }
}
