/*
 * Passes every getter call through to the wrapped provider and traces what differs from the
 * previous call's result. Each call fetches fresh data, and the cached fields hold only the last
 * result for comparison. Errors while tracing are caught and logged, but errors from the target
 * itself reach the caller.
 */
using SCMLib.StateInTime.Library.Common.Configuration;
using SCMLib.StateInTime.Library.Common.Helper;
using SCMLib.StateInTime.Library.EllavanLogging;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SCMLib.StateInTime.Library.Common.ConfigurationProvider
{
    public class LoggingChangesConfigurationProviderWrapper : ConfigurationProviderWrapper
    {
        IAuditArchiveSettings cachedAuditArchiveSettings;
        IEnumerable<IContainerConfiguration> cachedConfiguration;
        private readonly ITraceLogger traceLogger;

        public LoggingChangesConfigurationProviderWrapper(IConfigurationProvider target, ITraceLogger trace) : base(target)
        {          
            this.traceLogger = trace ?? throw new ArgumentNullException("trace");
        }

        public override IAuditArchiveSettings GetAuditArchiveSettings()
        {
            var cached = cachedAuditArchiveSettings;
            // The old value is kept in a local before the field is replaced, because the
            // comparison reads the new value from the field.
            cachedAuditArchiveSettings = this.target.GetAuditArchiveSettings();

            LogIfAuditArchiveSettingsInChanged(cached);

            return cachedAuditArchiveSettings;
        }

        public override IEnumerable<IContainerConfiguration> GetConfiguration()
        {
            var cached = cachedConfiguration;
            cachedConfiguration = this.target.GetConfiguration().ToArray();

            LogifConfigurationIsChanged(cached);

            return cachedConfiguration;
        }

        private void LogIfAuditArchiveSettingsInChanged(IAuditArchiveSettings prev)
        {
            try
            {
                // Logs when the new value is non-null and unequal to the previous, or when the
                // previous is non-null and unequal to the new. Checking both directions covers a
                // null on either side. On the first call prev is null, so a non-null result is
                // logged; null twice logs nothing.
                if (cachedAuditArchiveSettings?.Equals(prev) == false || (prev != null && !prev.Equals(cachedAuditArchiveSettings)))
                {
                    var created = ReflectionLogger.GetObjectPublicPropertiesDescription(cachedAuditArchiveSettings, typeof(IAuditArchiveSettings));
                    traceLogger.TraceInformation("The audit archive settings has changed to: " + Environment.NewLine + created);
                }
            }
            catch (Exception ex)
            {
                traceLogger.TraceError($"Failed to trace the audit archive settings changed: {ex}");
            }
        }

        private void LogifConfigurationIsChanged(IEnumerable<IContainerConfiguration> prev)
        {
            try
            {
                // Containers are matched by Id. Removed ones are previous containers whose Id is
                // gone, added ones are new Ids, and changed ones share an Id but fail Equals. On
                // the first call prev is null, so removed is null, changed is empty and every
                // container is reported as added.
                var removed = prev?.Where(a => cachedConfiguration?.Any(b => b.Id == a.Id) != true)?.ToList();
                var added = cachedConfiguration?.Where(a => prev?.Any(b => b.Id == a.Id) != true)?.ToList();
                var changed = cachedConfiguration?.Where(a => prev?.Any(b => b.Id == a.Id) == true && (prev?.FirstOrDefault(b => b.Id == a.Id)?.Equals(a) != true))?.ToList();

                // Changed and removed containers are traced with all public properties, added ones
                // only by Id.
                changed?.Select(at => ReflectionLogger.GetObjectPublicPropertiesDescription(at, typeof(IContainerConfiguration))).ToList().ForEach(s => traceLogger.TraceInformation("Configuration container was changed: " + Environment.NewLine + s));
                removed?.Select(at => ReflectionLogger.GetObjectPublicPropertiesDescription(at, typeof(IContainerConfiguration))).ToList().ForEach(s => traceLogger.TraceInformation("Configuration container was removed: " + Environment.NewLine + s));
                added?.Select(a => a.Id).ToList().ForEach(id => traceLogger.TraceInformation($"The new configuration container with Id={id} was added."));
            }
            catch (Exception ex)
            {
                traceLogger.TraceError($"Failed to trace the configuration changed: {ex}");
            }
        }
    }
}
