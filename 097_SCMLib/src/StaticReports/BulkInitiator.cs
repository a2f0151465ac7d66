/*
 * Stands for one participant in a bulk operation on the SQL Server instance and database named in
 * its reporting settings. InitBulkOperation registers it with the provider and Dispose unregisters
 * it, so the expected order is init, work, then dispose. The provider decides whether this client
 * actually runs the start or end step. The context is rebuilt from the settings on every call.
 */
using System;

using SCMLib.StateInTime.Helpers;
using SCMLib.StateInTime.Library.Common.Configuration;
using SCMLib.StateInTime.Library.EllavanLogging;

namespace SCMLib.StaticReports
{
    public class BulkInitiator : IBulkInitiator, IDisposable
    {
        private readonly ITraceLogger _logger;
        private readonly IReportingSettings _settings;
        private readonly BulkStateManagerProvider _provider;

        public BulkInitiator(IReportingSettings reportingSettings, BulkStateManagerProvider parentProvider, ITraceLogger logger)
        {
            if (reportingSettings == null)
                throw new ArgumentNullException("reportingSettings");

            if (parentProvider == null)
                throw new ArgumentNullException("parentProvider");

            if (logger == null)
                throw new ArgumentNullException("logger");

            _logger = logger;
            _provider = parentProvider;
            _settings = reportingSettings;
        }

        public void InitBulkOperation()
        {
            // If this is the first client for the context, the provider runs
            // ExecuteInitBulkOperation inside its lock before recording the client.
            _provider.AddBulkStateClient(this, CreateCurrentContext());
        }

        public void Dispose()
        {
            // The context is built again from the current settings; if the server or database
            // values have changed since init, the key differs and removal does nothing.
            _provider.RemoveBulkStateClient(this, CreateCurrentContext());
        }

        internal void ExecuteInitBulkOperation()
        {
            _logger.TraceInformation(string.Format("Bulk initialization has started. Context: {0} ", CreateCurrentContext()));
            // This runs while the provider holds its lock, so adds and removes for any context
            // wait until it returns.
            FactoriesAndHelpers.InitBulkOperation(_settings, _logger);
            _logger.TraceInformation(string.Format("Bulk initialization completed. Context: {0} ", CreateCurrentContext()));
        }

        internal void ExecuteEndBulkOperation()
        {
            _logger.TraceInformation(string.Format("Bulk ending has started. Context: {0} ", CreateCurrentContext()));
            FactoriesAndHelpers.EndBulkOperation(_settings, _logger);
            _logger.TraceInformation(string.Format("Bulk ending completed. Context: {0} ", CreateCurrentContext()));
        }

        /// <summary>
        /// A new instance is enough to find the dictionary entry, because BulkStateContext compares
        /// by value.
        /// </summary>
        private BulkStateContext CreateCurrentContext()
        {
            var context = new BulkStateContext(_settings.SqlServerInstance, _settings.Database);
            return context;
        }
    }
}
