namespace EllaVan.SQLReportViewer
{
    public interface IItemValidatorFactory
    {
        IManagedObjectItemsValidator GetValidator(ReportType reportType, bool hasAuditedSystem);
    }
}
