/*
 * Overrides the configurator's specific step to set the log4net global property logDir to a
 * server.log file path under the resolved logs data directory, in a UAVR web subfolder.
 */
using log4net;
using Ellavan.Common.DataPathResolver;
using Ellavan.UAVR.Common.Helpers;
using System.IO;

namespace UAVR.Common
{
    public class ServerLogConfigurator : LogConfigurator
    {
        public override void SpecificConfigure()
        {
            // The segments are joined with DIRSEPARATOR before resolving, then Path.Combine
            // appends the file name.
            GlobalContext.Properties["logDir"] = Path.Combine(Ellavan.UAVR.Common.Helpers.FileLocations.DataPathResolver.ResolveDataPath($"{WellKnownDataPath.Logs}{FileLocations.DIRSEPARATOR}UAVR{FileLocations.DIRSEPARATOR}2.6{FileLocations.DIRSEPARATOR}web"), "server.log");
        }
    }
}
