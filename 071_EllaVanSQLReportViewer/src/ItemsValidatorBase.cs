/*
 * Narrows the item values of a report's items parameter to those configured for its managed
 * object. ValidateItems finds the parameter named by ParameterItemsConfigName, reads the managed
 * object name and loads the allowed items through the loader. It then drops every value not among
 * them, ignoring case, and removes the parameter when nothing remains. Each missing piece ends the
 * run with a trace error and leaves the parameters unchanged. Any exception is logged, never
 * rethrown.
 */
using EllaVan.ChangeReporterConfigurator;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace EllaVan.SQLReportViewer
{
    internal abstract partial class ItemsValidatorBase : IManagedObjectItemsValidator
    {
        /// <summary>
        /// Must be set before ValidateItems runs; a null loader raises an exception that
        /// ValidateItems catches and logs.
        /// </summary>
        protected IConfigItemsLoader _configItemsLoader;

        public abstract string ParameterItemsConfigName { get; }
        public abstract string MonitoringPlanConfigName { get; }

        public void ValidateItems(
            List<ReportParameter> reportParameters, Guid? snapshotGroupId = null)
        {
            try
            {
                ValidateItemsCore(reportParameters, snapshotGroupId);
            }
            catch (Exception ex)
            {
                Trace.TraceError($"Error occured while the items validation. {ex.Message}");
            }
        }

        private void ValidateItemsCore(
            List<ReportParameter> reportParameters, Guid? snapshotGroupId)
        {
            var parameterItemsConfig = GetParameterItemsConfig(reportParameters);
            if (parameterItemsConfig == null)
            {
                Trace.TraceError("Configuration set does not contains Parameter items config");
                return;
            }
            
            var managedObjectName = GetManagedObjectName(reportParameters);
            if (managedObjectName == null)
            {
                Trace.TraceError($"Report parameters does not contains {MonitoringPlanConfigName} parameter");
                return;
            }

            // A false result means the load failed, not that no items exist; an empty list still
            // proceeds and removes every value.
            if (!_configItemsLoader.TryLoadItems(managedObjectName, out var parameterValues, snapshotGroupId))
            {
                Trace.TraceError($"Configuration set does not contains {MonitoringPlanConfigName} items config");
                return;
            }

            RemoveInvalidItemNames(parameterItemsConfig, parameterValues);
            RemoveEmptyParameter(reportParameters, parameterItemsConfig);
        }

        private ReportParameter GetParameterItemsConfig(List<ReportParameter> reportParameters)
        {
            return reportParameters.FirstOrDefault(IsParameterItemsConfig);
        }

        private void RemoveInvalidItemNames(
            ReportParameter parameterItemsConfig,
            List<string> monitoringPlanconfigValues)
        {
            // Filters in place, comparing each value against every loaded name; e.g. values "a",
            // "B", "c" against loaded "A", "b" keep "a" and "B".
            parameterItemsConfig.Values.RemoveAll(
                parameterValue => !monitoringPlanconfigValues.Any(
                    configValue => string.Equals(parameterValue, configValue, StringComparison.OrdinalIgnoreCase)));
        }

        private void RemoveEmptyParameter(
            List<ReportParameter> reportParameters,
            ReportParameter parameterItemsConfig)
        {
            // When nothing matched, for instance because the loaded list was empty, the whole
            // parameter is removed from the list.
            if (parameterItemsConfig.Values.Count == 0)
            {
                reportParameters.Remove(parameterItemsConfig);
            }
        }

        private bool IsParameterItemsConfig(ReportParameter reportParameter) =>
            string.Equals(reportParameter.Name, ParameterItemsConfigName, StringComparison.OrdinalIgnoreCase);

        private bool IsMonitoringPlanConfig(ReportParameter reportParameter) =>
            string.Equals(reportParameter.Name, MonitoringPlanConfigName, StringComparison.OrdinalIgnoreCase);
    }
}
