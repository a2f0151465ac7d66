/*
 * Starts tracing for the PELVEVO plan. InitTracing hands a callback to
 * CollectorPathsProviderHelper.ExecuteAction, and the callback asks the ICollectorPathsProvider it
 * receives for the short-term and logs folders. Container tracing is then set up with settings
 * that LoadCommon reads from the short-term folder or builds as defaults.
 */
using System;
using System.Diagnostics;

namespace EllaVan.CommonHelper.Tracing
{
    public class PELVEVOTraceHelper
    {
        public static void InitTracing(string suffix = null)
        {
            try
            {
                Action<ICollectorPathsProvider> action = (pp => InitPELVEVOTracing(pp, suffix));
                CollectorPathsProviderHelper.ExecuteAction(action);
            }
            catch (Exception ex)
            {
                Trace.TraceError("[InitTracing] error: {0}", ex.ToString());
            }
        }

        private static void InitPELVEVOTracing(ICollectorPathsProvider provider, string suffix)
        {
            // Both trace folders come from the provider for the PELVEVO plan id.
            var planId = new Guid(Plan.PELVEVO_GUID);
            var shortTermPath = provider.GetShortTermPath(planId);

            var logsPath = provider.GetLogsPath(planId);
            // Settings are passed as a lambda, so LoadCommon runs only when InitContainerTracing
            // invokes it; the plan id and name arguments stay empty here.
            TraceInitializationHelper.InitContainerTracing(Guid.Empty, string.Empty, shortTermPath, logsPath,
                () => LoadCommon(shortTermPath), suffix);
        }

        public static TracingSettings LoadCommon(string staPath)
        {
            TracingSettings settings;
            if (TracingSettingsXmlFileStorage.TryLoad(staPath, out settings))
                return settings; //Load settings from common file
            else
            {
                settings = TracingSettingsFactory.CreateDefaultTracingSettings();
                return settings;
            }
        }
    }
}
