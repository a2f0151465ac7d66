/*
 * Returns the report execution timeout in milliseconds, converting a registry value given in
 * seconds. It falls back to 1800 seconds when the value is missing or not positive, so the default
 * gives 1800000.
 */
using EllaVan.CommonHelper;

namespace EllaVan.SQLReportViewer.Subscription
{
    public class SubscriptionTimeoutHelper
    {
        public static int GetReportExecutionTimeout()
        {
            var executionTimeout = 1800;

            if (!Wow64RegistryAccessor.TryGetValue(Consts.EllavanApiRegKey, Consts.ReportViewerExecutionTimeout, out executionTimeout) || executionTimeout <= 0)
            {
                executionTimeout = 1800; //by default timeout 30 minuts
            }

            return executionTimeout * 1000; //ReportExecutionTimeout in milliseconds
        }
    }
}
