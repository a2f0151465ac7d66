/*
 * Caches the wrapped provider's audit archive settings and container list. Both are fetched again
 * only on the first getter call after Refresh has marked the cache stale, and the constructor
 * marks it stale so the first call loads. Failures are traced and swallowed, leaving the flag set
 * so the next getter retries. Meanwhile the old values are returned, or null before any load.
 */
using SCMLib.ConfigurationManagement;
using SCMLib.StateInTime.Library.Common.Configuration;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace SCMLib.StateInTime.Library.Common.ConfigurationProvider
{
    public class LazyCachingConfigurationProvider : ConfigurationProviderWrapper, IRefrashableConfigurationProvider
    {
        bool isStateRefreshRequired = false;
        IAuditArchiveSettings cachedAuditArchiveSettings;
        IEnumerable<IContainerConfiguration> cachedConfiguration;

        public LazyCachingConfigurationProvider(IConfigurationProvider target) : base(target)
        {
            Refresh();
        }

        public void Refresh()
        {
            isStateRefreshRequired = true;
        }

        public override IAuditArchiveSettings GetAuditArchiveSettings()
        {
            Refreshif();
            return cachedAuditArchiveSettings;
        }

        public override IEnumerable<IContainerConfiguration> GetConfiguration()
        {
            Refreshif();
            return cachedConfiguration;
        }

        void Refreshif()
        {
            try
            {
                if (isStateRefreshRequired)
                {
                    cachedAuditArchiveSettings = this.target.GetAuditArchiveSettings();
                    // ToArray takes a snapshot so callers enumerating later do not go back to the
                    // target. If this call throws, the settings above are already replaced while
                    // the list stays old.
                    cachedConfiguration = this.target.GetConfiguration().ToArray();

                    isStateRefreshRequired = false;
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError($"Failed to get configuration: {ex}");
            }            
        }
    }
}
