/*
 * Writes a running status for the SharePoint Online collector node to the config server,
 * refreshing its time once per timeout until the cancellation token is signalled. The status
 * writer is disposed when the loop ends.
 */
using System;
using Ellavan.AuditCore;
using Ellavan.AuditCore.ConfigServer;
using Ellavan.O365.Spa.Core.Configurations.Interfaces.Nodes;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core.Configurations.Nodes;

internal sealed class SharePointCollectorTask
{
    private readonly string _sectionName;
    private readonly IConfigServer _configServer;
    private readonly CancellationToken _cancellationToken;
    private TimeSpan _timeout;

    public SharePointCollectorTask(string sectionName, IConfigServer configServer, CancellationToken cancellationToken)
    {
        _sectionName = sectionName;
        _configServer = configServer;
        _cancellationToken = cancellationToken;

        // The timeout starts at zero, so unless SetTimeout is called before Run, statuses are
        // written back to back with no wait between them.
        SetTimeout(TimeSpan.FromMinutes(0));
    }

    public TimeSpan GetTimeout()
    {
        return _timeout;
    }

    public void SetTimeout(TimeSpan value)
    {
        _timeout = value;
    }

    public void Run()
    {
        using (var host = new CollectorStatusNodeWriter(_configServer, _sectionName, SharePointOnlineCollectorNode.Name))
        {
            var collectorStatus = new CollectorStatus
                {
                    State = Ellavan.O365.Spa.Core.Configurations.Interfaces.CollectorStatus.RunningState,
                };

            // WaitOne returns true once cancellation is signalled, which ends the loop. With a
            // 30-second timeout it returns false every 30 seconds and one update is written. If
            // the token is already cancelled, no status is written.
            while (!_cancellationToken.WaitHandle.WaitOne(GetTimeout()))
            {
                collectorStatus.Time = DateTime.UtcNow;
                host.UpdateStatus(collectorStatus, true, false);
            }
        }
    }
}
