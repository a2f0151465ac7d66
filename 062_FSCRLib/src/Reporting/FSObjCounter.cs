/*
 * Counts file-system events by outcome. The constructor stores the event sequence and sets every
 * counter to zero. RefreshCount then enumerates the sequence again and sorts each event into one
 * of four buckets by IsAccess and IsSuccess. GetNumOf sums the buckets whose flags are all set in
 * its argument, so the counts stay zero until RefreshCount has run.
 */
using System.Collections.Generic;

using FSCRLib.DatabaseManagement.NG;
using FSCRLib.TaskInfo;

namespace FSCRLib.Reporting
{
    /// <summary>
    /// Counter for FS entities
    /// </summary>
    public class FSObjCounter :IFSObjCounter
    {
        /// <summary>
        /// The sequence is kept rather than copied, so each RefreshCount sees its current contents
        /// and enumerates it again.
        /// </summary>
        private IEnumerable<FsEvent> fsEvents = null;
        private Dictionary<ReportOptions, int> resultCount = new Dictionary<ReportOptions, int>();

        public FSObjCounter(IEnumerable<FsEvent> ifsor)
        {
            fsEvents = ifsor;
            InitiateMap();
        }

        /// <summary>
        /// Init counters state
        /// </summary>
        private void InitiateMap()
        {
            // All five keys are filled here so the indexing in RefreshCount and GetNumOf never
            // meets a missing key.
            resultCount.Clear();
            resultCount[ReportOptions.Access] = 0;
            resultCount[ReportOptions.Changes] = 0;
            resultCount[ReportOptions.FailedAccess] = 0;
            resultCount[ReportOptions.FailedChanges] = 0;
            resultCount[ReportOptions.None] = 0;
        }
        /// <summary>
        /// Trying to count all entities.
        /// </summary>
        public void RefreshCount()
        {
            InitiateMap();
            foreach (FsEvent fs in fsEvents)
            {
                // Example: a successful access, a failed access and a successful change give
                // Access 1, FailedAccess 1 and Changes 1.
                if (fs.IsAccess)
                    if (fs.IsSuccess)
                        resultCount[ReportOptions.Access]++;
                    else
                        resultCount[ReportOptions.FailedAccess]++;
                else
                    if (fs.IsSuccess)
                        resultCount[ReportOptions.Changes]++;
                    else
                        resultCount[ReportOptions.FailedChanges]++;
            }
           
        }
        /// <summary>
        /// Trying to get number of entities according to ReportOptions enum.
        /// </summary>
        /// <param name="reportOptions">Access, changes, failed access etc.</param>
        public int GetNumOf(ReportOptions reportOptions)
        {
            int count = 0;
            // With the three events above, passing Access combined with FailedAccess returns 2.
            if ((reportOptions & ReportOptions.Access) == ReportOptions.Access)
                count += resultCount[ReportOptions.Access];
            if ((reportOptions & ReportOptions.Changes) == ReportOptions.Changes)
                count += resultCount[ReportOptions.Changes];
            if ((reportOptions & ReportOptions.FailedAccess) == ReportOptions.FailedAccess)
                count += resultCount[ReportOptions.FailedAccess];
            if ((reportOptions & ReportOptions.FailedChanges) == ReportOptions.FailedChanges)
                count += resultCount[ReportOptions.FailedChanges];
            // The None counter is set to zero and RefreshCount never increments it, so it adds
            // nothing to the sum.
            if ((reportOptions & ReportOptions.None) == ReportOptions.None)
                count += resultCount[ReportOptions.None];
            return count;
        }
    }
}
