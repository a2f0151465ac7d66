/*
 * Loads the item names configured for a managed object from SQL, running the query under a
 * database impersonation built from the stored SQL settings. Subclasses supply the query text, the
 * name of the parameter that receives the managed object name, and the result column to read. They
 * may also override AddQueryParameters to bind more values, such as the snapshot group.
 * TryLoadItems wraps the whole chain, so any failure becomes a logged warning and a false result
 * instead of an exception.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics;
using ChangeReporterConfiguration =
    EllaVan.ChangeReporterConfigurator;

namespace EllaVan.SQLReportViewer
{
    internal abstract class ConfigItemsLoaderBase : IConfigItemsLoader
    {
        /// <summary>
        /// Read on every load for both the impersonation credentials and the connection string; a
        /// null value makes every load fail and return false.
        /// </summary>
        protected ChangeReporterConfiguration.SQLReportingSettings _sqlSettings;

        public bool TryLoadItems(
            string managedObjectName, out List<string> values, Guid? snapshotGroupId)
        {
            try
            {
                values = TryLoadItemsCore(managedObjectName, snapshotGroupId);
                return true;
            }
            catch (Exception e)
            {
                Trace.TraceWarning(
                    $"An error occured during loading of monitoring plan {managedObjectName} items. {e.Message}");
                values = null;
                return false;
            }
        }

        private List<string> TryLoadItemsCore(
            string managedObjectName, Guid? snapshotGroupId)
        {
            // Impersonate runs before the connection is created, so the connection opens under the
            // impersonated identity. Undo in finally restores the identity whether the query
            // succeeds or throws.
            var impersonator = new ELMLib.Impersonation.ImpersonatorFactory().CreateDataBaseImpersonator(_sqlSettings.IsIntegratedSecurityEnabled, _sqlSettings.User, ELMLib.SecureStringServices.StringToSecureString(_sqlSettings.Password));
            impersonator.Impersonate();
            try
            {
                return LoadItemsCore(managedObjectName, snapshotGroupId);
            }
            finally
            {
                impersonator.Undo();
            }
        }

        private List<string> LoadItemsCore(
            string managedObjectName, Guid? snapshotGroupId)
        {
            var values = new List<string>();
            using (var connection = new SqlConnection(_sqlSettings.GetConnectionString(null)))
            {
                using (var command = new SqlCommand(QueryString, connection))
                {
                    AddQueryParameters(command, managedObjectName, snapshotGroupId);
                    connection.Open();
                    try
                    {
                        var reader = command.ExecuteReader();
                        while (reader.Read())
                        {
                            // Each row adds one entry, and a NULL or non-string value becomes a
                            // null entry, e.g. rows "A", NULL, "B" give "A", null, "B".
                            values.Add(reader[ItemNameQueryName] as string);
                        }
                    }
                    finally
                    {
                        connection.Close();
                    }
                }
            }

            return values;
        }

        protected abstract string MonitoringPlanQueryParameterName { get; }

        /// <summary>
        /// The base binds only the managed object name, as NVarChar, and ignores snapshotGroupId.
        /// </summary>
        protected virtual void AddQueryParameters(
            SqlCommand command, string managedObjectName, Guid? snapshotGroupId)
        {
            command.Parameters.Add(MonitoringPlanQueryParameterName, System.Data.SqlDbType.NVarChar);
            command.Parameters[MonitoringPlanQueryParameterName].Value = managedObjectName;
        }

        protected abstract string ItemNameQueryName { get; }

        protected abstract string QueryString { get; }
    }
}
