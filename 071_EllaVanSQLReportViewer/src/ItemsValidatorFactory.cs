/*
 * Maps a report type to a validator. Regular and snapshot reports get a validator over the
 * matching item loader, with the audited-system flag only picking the loader variant, and any
 * other type gets the no-op stub.
 */
using EllaVan.ChangeReporterConfigurator;

namespace EllaVan.SQLReportViewer
{
    public class ItemsValidatorFactory : IItemValidatorFactory
    {
        private readonly ConfigItemsLoaderFactory _configItemsLoaderFactory;

        public ItemsValidatorFactory(
            SQLReportingSettings sqlSettings, 
            IAuditedSystemMetaDataReader auditedSystemMetaDataReader)
        {
            // Throws ArgumentNullException here if either argument is null, since the loader
            // factory checks both.
            _configItemsLoaderFactory = 
                new ConfigItemsLoaderFactory(sqlSettings, auditedSystemMetaDataReader);
        }

        public IManagedObjectItemsValidator GetValidator(ReportType reportType, bool hasAuditedSystem)
        {
            switch (reportType)
            {
                case ReportType.Regular: return new ReportItemsValidator(
                    _configItemsLoaderFactory.GetReportItemsLoader(hasAuditedSystem));
                case ReportType.Snapshot: return new SnapshotItemsValidator(
                    _configItemsLoaderFactory.GetSnapshotItemsLoader(hasAuditedSystem));
            }

            return new ItemsValidatorStub();
        }
    }
}
