/*
 * Chooses which item loader to build for a validator: a report or snapshot loader, each in a plain
 * or audited-system variant selected by a flag. Every call returns a new loader that shares the
 * settings given at construction. Only the snapshot audited-system variant also receives the
 * metadata reader.
 */
using SQLReportingSettings =
    EllaVan.ChangeReporterConfigurator.SQLReportingSettings;
using IAuditedSystemMetaDataReader =
    EllaVan.ChangeReporterConfigurator.IAuditedSystemMetaDataReader;
using System;

namespace EllaVan.SQLReportViewer
{
    internal class ConfigItemsLoaderFactory
    {
        private readonly SQLReportingSettings _sqlSettings;
        private readonly IAuditedSystemMetaDataReader _auditedSystemMetaDataReader;

        public ConfigItemsLoaderFactory (
            SQLReportingSettings sqlSettings, 
            IAuditedSystemMetaDataReader auditedSystemMetaDataReader)
        {
            // Both arguments are checked up front so every loader built later gets non-null
            // dependencies.
            if (sqlSettings == null)
            {
                throw new ArgumentNullException(nameof(sqlSettings));
            }

            if (auditedSystemMetaDataReader == null)
            {
                throw new ArgumentNullException(nameof(auditedSystemMetaDataReader));
            }

            _sqlSettings = sqlSettings;
            _auditedSystemMetaDataReader = auditedSystemMetaDataReader;
        }
        
        public IConfigItemsLoader GetReportItemsLoader(bool hasAuditedSystem)
        {
            if (hasAuditedSystem)
            {
                return new ReportWithAuditedSystemItemsLoader(_sqlSettings);
            }
            
            return new ReportItemsLoader(_sqlSettings);
        }

        public IConfigItemsLoader GetSnapshotItemsLoader(bool hasAuditedSystem)
        {
            if (hasAuditedSystem)
            {
                return new SnapshotWithAuditedSystemItemsLoader(_sqlSettings, _auditedSystemMetaDataReader);
            }

            return new SnapshotItemsLoader(_sqlSettings);
        }
    }
}
