/*
 * Reads an XML file of supported agent versions and turns its entries into version ranges.
 * TryLoadSupportedAgentVersions relies on TryGetSupporteAgentVersions, which returns null when the
 * file is absent or an I/O or access error is logged. Otherwise each entry becomes a
 * Range<Version>, with a blank bound taken as the running product's version.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Common.Logging;
using Ellavan.Spa.Common;
using PrivaLio.AgentsUpgrade;

namespace Ellavan.Spa.Core
{
    public static class AgentManagerHelper
    {
        private static readonly ILog my = LogManager.GetCurrentClassLogger();

        public static IEnumerable<Range<Version>> TryLoadSupportedAgentVersions(string fileName)
        {
            my.InfoFormat(CultureInfo.InvariantCulture, "Trying to load supported agent versions from '{0}' file.", (object) fileName);

            var versions = TryGetSupporteAgentVersions(fileName);
            // Select is deferred, so Parse runs only when the caller enumerates the result, and a
            // malformed version string throws then, not here.
            if (versions != null)
                return versions.Versions.Select(x => new Range<Version>
                {
                    Min = Parse(x.MinVersionString),
                    Max = Parse(x.MaxVersionString)
                });

            return null;
        }

        private static Version Parse(string x)
        {
            // For example, an empty MaxVersionString caps the range at the current product
            // version.
            if (string.IsNullOrEmpty(x))
                return ProductInfo.Get().Version;

            var version = new Version(x);
            return version;
        }

        public static SupportedAgentVersions TryGetSupporteAgentVersions(string fileName)
        {
            SupportedAgentVersions versions = null;
            Exception ex = null;

            // Exceptions other than these two propagate to the caller.
            try
            {
                if (!File.Exists(fileName))
                {
                    my.Info("File with supported agent versions has not been found.");
                    return null;
                }
                var supportedAgentVersions = XmlUtils.LoadObject<SupportedAgentVersions>(fileName);
                versions = supportedAgentVersions;
            }
            catch (IOException ioex)
            {
                ex = ioex;
            }
            catch (UnauthorizedAccessException uaex) 
            {
                ex = uaex;
            }

            if (ex != null)
            {
                my.Error("Failed to add API subscription", ex);
                return null;
            }

            return versions;
        }
    }
}
