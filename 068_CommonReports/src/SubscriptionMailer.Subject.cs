using EllaVan.ChangeReporterConfigurator;
using EllaVan.SQLReportViewer;

internal sealed partial class SubscriptionMailer
{
    /// <summary>
    /// The subscription's own subject, else the product name.
    /// </summary>
    private static string GetEmailSubject(string productName, SubscriptionModel subscription)
    {
        return new EmailSubjectNameConvertor(productName).GetEmailSubjectName(subscription);
    }
}
