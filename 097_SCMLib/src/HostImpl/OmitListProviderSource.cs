/*
 * Hands out an omit list provider for each monitoring plan display name, plus one global provider;
 * Reload clears the cache and drops the global provider.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SCMLib.Omits;
using SCMLib.ServerSessions.Listeners;

namespace SCMLib.HostImpl
{
    public class OmitListProviderSource
    {
        /// <summary>
        /// Keyed by display name, ignoring case.
        /// </summary>
        Dictionary<string, OmitListProvider> omitListerProviderCache
            = new Dictionary<string, OmitListProvider>(StringComparer.OrdinalIgnoreCase);

        GlobalOmitListProvider globalOmitListProvider;
        public IGlobalOmitListProvider GlobalOmitListProvider
        {
            get { return globalOmitListProvider ?? (globalOmitListProvider = new GlobalOmitListProvider()); }
        }

        public void Reload()
        {
            omitListerProviderCache.Clear();
            globalOmitListProvider = null;
        }

        public IOmitListProvider GetOmitListProvider(string mpDisplayName, IEnumerable<string> extraOmits, IErrorListener iel)
        {
            OmitListProvider p;
            if (!omitListerProviderCache.TryGetValue(mpDisplayName, out p))
            {
                // Select is lazy, so this rewrite runs again each time the provider enumerates the
                // extra omits. Lines starting with the marker get the escaped display name in
                // place of their first character.
                var strings = extraOmits.Select(
                    t => t.StartsWith("##SIECA_OBJ##") ? OmitParser.EscapeColumnString(mpDisplayName, new OmitReportEntry.ColumnBehavior(), 0) + t.Substring(1) : t);
                p = new OmitListProvider(mpDisplayName, iel, strings);
            }

            return p;
        }
    }
}
