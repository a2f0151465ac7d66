/*
 * Filters change events after an upgrade, dropping or trimming those that the embedded omit list
 * marks for the version upgraded from. The constructor selects the matching upgrade actions once.
 * Mangle then runs every entry of every selected action over each event in order. Each entry trims
 * details from the same event object, so later entries see earlier removals, and processing stops
 * at the first entry that suppresses the event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SCMLib.DatabaseManagement;
using SCMLib.EventAnalysis.Streams;

namespace SCMLib.WMIObjects
{
    public class OmitUpgradeFilter : AlteringFilter<ExtChange>
    {
        private List<UpgradeAction> upgradeActions;

        public OmitUpgradeFilter(Version from)
        {
            this.upgradeActions =
                UpgradeOmits.GetUpgradeOmits().UpgradeList
                 .Where(a => a.FromVersion.Any(v => IsSameVersion(from, v)))
                 .ToList();
        }

        protected override bool Mangle(ref ExtChange t)
        {
            if (upgradeActions == null) return true;
            foreach (var ua in upgradeActions)
            {
                foreach (var entry in ua.Entries)
                {
                    ScEvent scc = t.Change;
                    if (!entry.Mangle(ref scc)) return false;
                }
            }
            return true;
        }

        private bool IsSameVersion(Version a, Version b)
        {
            return
                a.Major == b.Major
                && a.Minor == b.Minor
                && ((b.Build == -1) || a.Build == b.Build)
                && ((b.Revision == -1) || a.Revision == b.Revision);
        }

        /// <summary>
        /// Nothing to clear, since the selected actions stay the same from one event to the next.
        /// </summary>
        protected override void Reset()
        {
        }
    }
}
