using EllaVan.ChangeReporterConfigurator;

namespace EllaVan.SQLReportViewer
{
    public interface IReportToFileServerUploader
    {
        /// <summary>
        /// Returns the path of the uploaded file.
        /// </summary>
        string UploadReport(string reportFile, SubscriptionModel subscription, IReportUploadNameHelper uploadNameHelper);
    }
}
