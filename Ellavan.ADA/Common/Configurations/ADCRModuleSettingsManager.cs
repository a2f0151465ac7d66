using System;
using System.Diagnostics;
using System.Threading;
using Ellavan.AuditCore;

namespace Ellavan.ADA.Common.Configurations
{
    /// <summary>
    /// A container's threading settings in the configuration server:
    /// /ManagedObjects/{container}/AuditedSystems/{audited system}/ThreadingSettings, attributes
    /// MinThreads, MaxThreads (the pool's worker and completion threads) and WaitIntervalMinutes (how
    /// far back a run's analysis reaches). Missing values keep the pool as it is and a day's interval.
    /// </summary>
    public static class ADCRModuleSettingsManager
    {
        public static void ApplyContainerThreadingSettings(Guid containerId, Guid auditSystemId, out TimeSpan waitInterval)
        {
            waitInterval = TimeSpan.FromDays(1);
            string path = string.Format("/ManagedObjects/{0}/AuditedSystems/{1}/ThreadingSettings", containerId, auditSystemId);
            using (IACNode settings = ConfigServerFactory.GetInstance().RetrieveByPathIfExists(path))
            {
                if (settings == null)
                {
                    Trace.TraceInformation("No threading settings at [{0}]", path);
                    return;
                }

                int maxThreads = settings.GetAttributeInt32("MaxThreads", 0);
                int minThreads = settings.GetAttributeInt32("MinThreads", 0);
                // The maximum first: the minimum may not exceed the current maximum.
                if (maxThreads > 0)
                {
                    ThreadPool.SetMaxThreads(maxThreads, maxThreads);
                }
                if (minThreads > 0)
                {
                    ThreadPool.SetMinThreads(minThreads, minThreads);
                }
                int minutes = settings.GetAttributeInt32("WaitIntervalMinutes", 0);
                if (minutes > 0)
                {
                    waitInterval = TimeSpan.FromMinutes(minutes);
                }
                Trace.TraceInformation("Threading settings of [{0}]: min {1}, max {2}, interval {3}", containerId, minThreads, maxThreads, waitInterval);
            }
        }
    }
}
