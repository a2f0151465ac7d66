/*
 * Sends a license-expired notification mail to the task's enabled admin addresses and writes trace
 * messages before and after. The sender is built from the license-expired template and is given
 * the notification and license details. It then sends the mail and is disposed by the using block.
 */
using CancellationToken = Ellavan.Spa.Common.CancellationToken;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Ellavan.SQLA.Collector.Mail;
using Ellavan.SQLA.Common;
using Ellavan.SQLA.Common.ErrorReporting;
using Ellavan.SQLA.Helper.CS.License;
using Ellavan.SQLA.Library.ServerSessions.Version2;

internal static class LicenseMailer
{
    /// <summary>
    /// Sends notification about expired license 
    /// </summary>
    public static void SendLicenseExpiredMail(
        TaskInfo task,
        ILicenseInfoProvider sqlaInformation,
        EventWriter eventWriter,
        CancellationToken cancelToken)
    {
        Trace.TraceInformation(Constants.LICENSE_EXPIRED);

        // Disabled admin entries are filtered out. The query is lazy, so it runs only when the
        // sender enumerates it.
        IEnumerable<string> recipients = task.LstAdminAddrs.Where(code => code.Enabled).Select(code => code.Address);

        using (var notifier = new LicenseMailSender(
            XsltPack.LicenseExpired,
            task.ManagedObjectGuid,
            eventWriter,
            recipients,
            cancelToken
        ))
        {
            // Both content parts are added before CreateAndSendNotification. The using block
            // disposes the sender even if sending throws, but then the second trace line is not
            // written.
            notifier.AddNotification(task, sqlaInformation);
            notifier.AddLicenseInfo(task, sqlaInformation);
            notifier.CreateAndSendNotification();
        }

        Trace.TraceInformation(Constants.LICENSE_EXPIRATION_NOTIFICATION_SENT);
    }
}
