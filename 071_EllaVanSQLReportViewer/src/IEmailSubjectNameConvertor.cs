using EllaVan.ChangeReporterConfigurator;

namespace EllaVan.SQLReportViewer
{
    public interface IEmailSubjectNameConvertor
    {
        string GetEmailSubjectName(SubscriptionModel subscription);
    }
}
