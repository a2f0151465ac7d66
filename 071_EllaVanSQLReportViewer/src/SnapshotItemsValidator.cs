namespace EllaVan.SQLReportViewer
{
    /// <summary>
    /// Keeps only the audited systems of a snapshot report that the monitoring plan holds.
    /// </summary>
    internal class SnapshotItemsValidator : ItemsValidatorBase
    {
        public SnapshotItemsValidator(IConfigItemsLoader configItemsLoader)
        {
            _configItemsLoader = configItemsLoader;
        }

        public override string ParameterItemsConfigName
        {
            get { return "AuditedSystems"; }
        }

        public override string MonitoringPlanConfigName
        {
            get { return "MonitoringPlan"; }
        }
    }
}
