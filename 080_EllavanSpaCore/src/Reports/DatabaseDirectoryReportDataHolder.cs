/*
 * A directory report holder that also returns database changes. It reads them from the same
 * storage as the base entries, but matches files by its own name template.
 */
using System.Collections.Generic;
using Ellavan.Spa.Common.Data;
using Common.Logging;
using Ellavan.Spa.Common.Data.Audit;
using System.Runtime.Serialization.Json;
using Ellavan.Spa.Core.Reports.Database;

namespace Ellavan.Spa.Core.Reports
{
    public class DatabaseDirectoryReportDataHolder : DirectoryReportDataHolder, IDatabaseReportData<string, long>
    {
        readonly FileSystemObjectNameGenerator.FileParameters databaseChangesFileNameTemplate;

        public DatabaseDirectoryReportDataHolder(string folder,
            FileSystemObjectNameGenerator.FileParameters auditEventFileTemplate,
            FileSystemObjectNameGenerator.FileParameters securityEventFileTemplate,
            FileSystemObjectNameGenerator.FileParameters viewEventFileTemplate,
            FileSystemObjectNameGenerator.FileParameters snapshotChangesFileNameTemplate,
            FileSystemObjectNameGenerator.FileParameters databaseChangesFileNameTemplate,
            DataSetAccessorFactory dataSetAccessorFactory) : base(folder, auditEventFileTemplate, securityEventFileTemplate, viewEventFileTemplate, snapshotChangesFileNameTemplate, dataSetAccessorFactory)
        {
            // Kept apart from the snapshot template handed to the base, so database change files
            // are picked out separately from snapshot changes.
            this.databaseChangesFileNameTemplate = databaseChangesFileNameTemplate;
        }
        
        public IEnumerable<DataStorageItem<string, DatabaseChange, long>> GetDatabaseChanges()
        {
            var storage = this.GetDataStorage();

            // Builds the storage again on each call, selects the files that match the database
            // template, and reads them as DatabaseChange items with the JSON serializer and the
            // default text traits.
            return storage.GetDataAccessors(databaseChangesFileNameTemplate, GetJsonObjectSerializer<DatabaseChange>(), DataSetUtils.GetDefaultTextTraits());
        }
    }
}
