using System.Collections.Generic;
using System.Linq;
using EllaVan.ChangeReporterConfigurator;

namespace EllaVan.SQLReportViewer
{
    internal abstract partial class ItemsValidatorBase
    {
        /// <summary>
        /// The first value of the monitoring plan parameter, or null when the parameter is absent.
        /// </summary>
        private string GetManagedObjectName(List<ReportParameter> reportParameters)
        {
            var monitoringPlanConfig = reportParameters.FirstOrDefault(IsMonitoringPlanConfig);
            return monitoringPlanConfig?.Values.FirstOrDefault();
        }
    }
}
