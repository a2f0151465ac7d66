using System;
using EllaVan.ChangeReporterConfigurator;

namespace EllaVan.SQLReportViewer
{
    /// <summary>
    /// What a subscription sender knows of each subscription's runs: the data window of its
    /// report, whether it is due and enabled, and where its last run is recorded.
    /// </summary>
    public interface ISubscriptionDataReader
    {
        bool SendErrorsByEmail { get; }

        SubscriptionDateTimeInterval ReadDataInterval(SubscriptionModel subscription);

        bool RunLosted(SubscriptionModel subscription);

        bool Enabled(SubscriptionModel subscription);

        void Update(SubscriptionsRoot subscriptionsRoot, SubscriptionModel subscription, DateTime lastRun);
    }
}
