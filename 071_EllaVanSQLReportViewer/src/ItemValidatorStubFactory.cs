/*
 * Returns a no-op validator for any report type and flag, so no items are filtered.
 */
namespace EllaVan.SQLReportViewer
{
    public class ItemValidatorStubFactory : IItemValidatorFactory
    {
        public IManagedObjectItemsValidator GetValidator(ReportType reportType, bool hasAuditedSystem)
        {
            return new ItemsValidatorStub();
        }
    }
}
