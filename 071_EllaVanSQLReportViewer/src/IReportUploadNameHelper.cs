namespace EllaVan.SQLReportViewer
{
    public interface IReportUploadNameHelper
    {
        string GetAttachmentFileName();

        string GetUploadFileName();
    }
}
