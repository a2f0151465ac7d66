using EllaVan.ChangeReporterConfigurator;

namespace EllaVan.SQLReportViewer
{
    /// <summary>
    /// Loads the names of the audited systems that have state snapshots in a monitoring plan.
    /// </summary>
    internal class SnapshotItemsLoader : ConfigItemsLoaderBase
    {
        public SnapshotItemsLoader(SQLReportingSettings sqlSettings)
        {
            _sqlSettings = sqlSettings;
        }

        protected override string MonitoringPlanQueryParameterName => "@monitoringPlanName";

        protected override string ItemNameQueryName => "Audited System Name";

        protected override string QueryString => @"SELECT mp.[name] AS [Monitoring Plan Name], dswi.[SourceObjectName] AS [Audited System Name] FROM dbo.[SnapshotProperties] sp LEFT JOIN (SELECT [SourceObjectName], [TypeName] FROM [DataSize_WithAttr]) dswi ON dswi.[TypeName] = 'AuditedSystem' LEFT JOIN dbo.[ManagedObjects] mo ON mo.[managedobjectname] = @monitoringPlanName LEFT JOIN dbo.[ManagedObjectAssignmentRules] mor ON mor.[ManagedObjectID] = mo.[managedobjectid] LEFT JOIN (SELECT [managedobjectid], [managedobjectname] AS [name] FROM dbo.[ManagedObjects]) mp ON mp.[managedobjectid] = mor.[Executeas]";
    }
}
