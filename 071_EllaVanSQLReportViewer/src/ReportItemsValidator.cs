using EllaVan.ChangeReporterConfigurator;

namespace EllaVan.SQLReportViewer
{
    /// <summary>
    /// Provides set of methods used to validate item objects.
    /// </summary>
    internal class ReportItemsValidator : ItemsValidatorBase
    {
        /// <summary>
        /// Initializes a new instance of the ReportItemsValidator.
        /// </summary>
        /// <param name="configItemsLoader">The loader object used to return items list.</param>
        public ReportItemsValidator(IConfigItemsLoader configItemsLoader)
        {
            // The base class takes the loader through this field instead of a base constructor.
            _configItemsLoader = configItemsLoader;
        }

        public override string ParameterItemsConfigName
        {
            get { return "reports"; }
        }

        public override string MonitoringPlanConfigName
        {
            // Returned as written for the base class to use; both this and
            // ParameterItemsConfigName are fixed keys.
            get { return "rpt_report:ReportName!"; }
        }
    }
}
