/*
 * Runs one change-report pass. Run logs the start and holds an InterProcessWatchdog, built from
 * the config server's notification sender status, while the work runs. The work loads the
 * change-reporter configuration and hands its subscriptions to the base-class processing.
 * ServiceStartup calls Finish after Run to log the end.
 */
using System.Collections.Generic;
using System.Threading;
using EllaVan.ChangeReporterConfigurator;
using EllaVan.CommonHelper;
using EllaVan.CommonReports;
using EllaVan.SQLReportViewer;
using Ellavan.AuditCore;

internal sealed class ChangeReportService : CommonReportsService
{
    private readonly CancellationToken _cancellationToken;
    private readonly IEventLogger _eventLogger = new EllavanEventLogger();

    public ChangeReportService() : base(new SubscriptionDataReader())
    {

    }

    private CancellationToken CancellationToken
    {
        get { return _cancellationToken; }
    }

    protected IEventLogger GetEventLogger()
    {
        return _eventLogger;
    }

    public void Run()
    {
        GetEventLogger().LogStart();
        // The using block disposes the watchdog as soon as InternalStart returns or throws, so the
        // watchdog covers only the processing.
        using (var watchdog = new InterProcessWatchdog(new NotificationSenderStatus(ConfigServerFactory.GetInstance())))
        {
            InternalStart();
        }
    }

    public void Finish()
    {
        GetEventLogger().LogEnd();
    }

    private void InternalStart()
    {
        ChangeReporterConfigurator changeReporterConfigurator;

        // If the configuration fails to load, nothing is processed and Run returns normally.
        if (TryLoadConfiguration(GetEventLogger(), null, out changeReporterConfigurator))
            base.InternalStart(changeReporterConfigurator, GetSubscriptions(changeReporterConfigurator), CancellationToken, GetEventLogger());
    }

    private IEnumerable<SubscriptionModel> GetSubscriptions(ChangeReporterConfigurator changeReporterConfigurator)
    {
        return changeReporterConfigurator.Configuration.Subscriptions.Subscriptions;
    }
}
