using EllaVan.ChangeReporterConfigurator;

namespace EllaVan.SQLReportViewer
{
    public interface ISubscriptionReportRenderer
    {
        void Process(SubscriptionModel subscription, Report report);

        ReportContainsDataResult ContainsData(SubscriptionModel subscription, Report report);

        string RenderReport(SubscriptionModel subscription, Report report);

        byte[] RenderReport(SubscriptionModel subscription, Report report, out string extension);
    }
}
