/*
 * Resets audit tracking when the provider is switched on. When a new common configuration enables
 * a provider that was disabled, it clones the audit configuration, stamps each monitored site's
 * last audit, security and view event times with the current UTC time, stores and flushes that
 * copy, and only then passes the common configuration to the base class.
 */
using System;

using Ellavan.Spa.Core.Configurations;
using Ellavan.Spa.Services.Interfaces;

using Ellavan.Spa.Services.SpaService.Tasks.BackgroundTaskManager;

namespace Ellavan.Spa.Services.SpaService
{
    internal class ConfigurationProxy : ManagedObjectConfigurationProxy
    {
        private readonly IBackgroundTaskManager backgroundTaskManager;

        public ConfigurationProxy(IBackgroundTaskManager backgroundTaskManager, IManagedObjectConfiguration configuration)
            : base(configuration)
        {
            this.backgroundTaskManager = backgroundTaskManager;
        }

        protected override void SetCommonConfiguration(CommonConfiguration value)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            // Read before the base setter runs, so this is the previous state.
            bool wasEnabled = this.GetCommonConfiguration().IsProviderEnabled;

            // Only the disabled-to-enabled transition stamps; re-enabling an already enabled
            // provider changes nothing.
            if (value.IsProviderEnabled && !wasEnabled)
            {
                AuditConfiguration auditConfiguration = this.GetAuditConfiguration().Clone();

                ConfigurationProxy.SetLastEventTime(auditConfiguration, DateTime.UtcNow);
                this.SetAuditConfiguration(auditConfiguration);

                this.FlushAuditConfigurationCore();
            }

            base.SetCommonConfiguration(value);
        }

        private static void SetLastEventTime(AuditConfiguration configuration, DateTime time)
        {
            // With no monitored configuration or no farm, the clone is saved unchanged.
            var farm = configuration.MonitoredConfiguration?.Farm;

            if (farm != null)
            {
                foreach (var webApp in farm.WebApps)
                {
                    foreach (var site in webApp.Sites)
                    {
                        site.LastAuditEventTime = time;
                        site.LastSecurityEventTime = time;
                        site.LastViewEventTime = time;
                    }
                }
            }
        }
    }
}
