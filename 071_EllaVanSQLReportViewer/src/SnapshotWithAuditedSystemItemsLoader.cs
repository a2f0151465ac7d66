/*
 * Supplies the audited-system variant of a base config-items loader: it gives the SQL text, the
 * result column that holds item names, and binds the query's two parameters. Binding the product
 * code first looks up the audited system by id in the metadata reader passed to the constructor,
 * so every query run needs a non-null audited system id.
 */
using System;
using System.Data.SqlClient;
using System.Linq;
using EllaVan.ChangeReporterConfigurator;

namespace EllaVan.SQLReportViewer
{
    internal class SnapshotWithAuditedSystemItemsLoader : ConfigItemsLoaderBase
    {
        private readonly IAuditedSystemMetaDataReader _metaStoreReader;

        public SnapshotWithAuditedSystemItemsLoader(SQLReportingSettings settings, IAuditedSystemMetaDataReader metaStoreReader)
        {
            _sqlSettings = settings;
            // A null reader fails here at construction rather than at the first query.
            _metaStoreReader = metaStoreReader ?? throw new ArgumentNullException("metaStoreReader");
        }

        protected override string MonitoringPlanQueryParameterName => "@monitoringPlanName";

        protected override string ItemNameQueryName => "Audited System Name";

        /// <summary>
        /// Rows come back only where productcode equals the bound product code, and the monitoring
        /// plan name is matched against managedobjectname; the Audited System Name alias must stay
        /// equal to ItemNameQueryName.
        /// </summary>
        protected override string QueryString => @"SELECT mp.[name] AS [Monitoring Plan Name], dswi.[SourceObjectName] AS [Audited System Name] FROM dbo.[SnapshotProperties] sp LEFT JOIN (SELECT [SourceObjectName], [TypeName] FROM [DataSize_WithAttr]) dswi ON dswi.[TypeName] = 'AuditedSystem' LEFT JOIN dbo.[ManagedObjects] mo ON mo.[managedobjectname] = @monitoringPlanName LEFT JOIN dbo.[ManagedObjectAssignmentRules] mor ON mor.[ManagedObjectID] = mo.[managedobjectid] LEFT JOIN dbo.[Products] p ON p.[productid] = mor.[productid] LEFT JOIN (SELECT [managedobjectid], [managedobjectname] AS [name] FROM dbo.[ManagedObjects]) mp ON mp.[managedobjectid] = mor.[Executeas] WHERE productcode = @productCode";

        protected string ProductCodeParameterName => "@productCode";

        /// <summary>
        /// The monitoring plan parameter is added before the id is checked, so a null id throws
        /// with that parameter already on the command.
        /// </summary>
        protected override void AddQueryParameters(SqlCommand readEventsCommand, string monitoringPlanName, Guid? auditedSystemId)
        {
            readEventsCommand.Parameters.Add(MonitoringPlanQueryParameterName, System.Data.SqlDbType.NVarChar);
            readEventsCommand.Parameters[MonitoringPlanQueryParameterName].Value = monitoringPlanName;
            var productCode = GetProductCode(auditedSystemId);
            readEventsCommand.Parameters.Add(ProductCodeParameterName, System.Data.SqlDbType.Int);
            readEventsCommand.Parameters[ProductCodeParameterName].Value = productCode;
        }

        private int GetProductCode(Guid? auditedSystemId)
        {
            if (!auditedSystemId.HasValue)
            {
                throw new ArgumentNullException("The auditedSystemId is empty.");
            }

            // First throws InvalidOperationException when no metadata entry has this id; the ?? 0
            // binds zero only when the null-conditional chain yields null.
            return _metaStoreReader.ReadAuditedSystemsMetaStore().First(ads => ads.Id == auditedSystemId)?.DatabaseCollectorCode ?? 0;
        }
    }
}
