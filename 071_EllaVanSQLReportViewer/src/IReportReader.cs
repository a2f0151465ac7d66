using EllaVan.ChangeReporterConfigurator;

namespace EllaVan.SQLReportViewer
{
    public interface IReportReader
    {
        /// <summary>
        /// Returns null when the subscription's report is not in the reports folder.
        /// </summary>
        Report TryRead(SubscriptionModel subscription);
    }
}
