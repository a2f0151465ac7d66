/*
 * Holds an event-processing threshold taken from a property of a farm solution and refreshes it
 * lazily whenever it is read. A refresh happens once the refresh time has passed or more than
 * 40000 reads have accumulated. A stored value of zero turns processing off. Values that are
 * missing, unparsable, or from 1 to 999 fall back to 200000.
 */
using System;

using Ellavan.Spa.Common;

namespace Ellavan.SharePoint.Audit.EventReceivers
{
    using Common;
    using Microsoft.SharePoint.Administration;

    internal class EventsThreshold
    {
        private DateTime nextUpdateTime;
        private int updateCount;
        /// <summary>
        /// Volatile so that threads reading without the lock see the value Update writes.
        /// </summary>
        private volatile int thresholdValue;

        private readonly int DefaultThresholdValue = 200000;
        private readonly int MinThresholdValue = 1000;
        private readonly int MaxUpdateCount = 40000;
        /// <summary>
        /// Milliseconds, so refreshes are spaced at least ten minutes apart by time.
        /// </summary>
        private readonly int UpdateInterval = 600000;
        private readonly object syncObj = new object();

        public EventsThreshold()
        {
            // Starting at the current time makes the first read after construction trigger a
            // refresh.
            nextUpdateTime = DateTime.UtcNow;
            updateCount = 0;
            thresholdValue = DefaultThresholdValue;
        }

        public bool NeedProcess
        {
            get
            {
                UpdateIfNeed();
                return (thresholdValue != 0);
            }
        }

        public int ThresholdValue
        {
            get
            {
                UpdateIfNeed();
                return thresholdValue;
            }
        }

        private void UpdateIfNeed()
        {
            // Incremented outside the lock; it only paces refreshes.
            updateCount++;
            DateTime currentTime = DateTime.UtcNow;

            if (updateCount > MaxUpdateCount || currentTime > nextUpdateTime)
            {
                bool needUpdate = false;
                lock (syncObj)
                {
                    // The check is repeated under the lock so that only one thread claims the
                    // refresh. Update then runs outside the lock, so other readers do not wait on
                    // the farm lookup.
                    if (updateCount > MaxUpdateCount || currentTime > nextUpdateTime)
                    {
                        // The counter is reduced rather than reset: 40003 becomes 3. A
                        // time-triggered refresh at 500 leaves -39500, so the next count-triggered
                        // refresh needs about 80000 more reads.
                        updateCount -= MaxUpdateCount;
                        nextUpdateTime = currentTime.AddMilliseconds(UpdateInterval);
                        needUpdate = true;
                    }
                }

                if (needUpdate)
                {
                    Update();
                }
            }
        }

        private void Update()
        {
            try
            {
                LogHelper.WriteLog("Start update thresholdValue");

                var spObjectManager = new SharePointObjectManager(SharePointObjectManager.GetLocalFarm());
                SPSolution solution = spObjectManager.FindSolution(GlobalParameters.SolutionId);
                if (solution == null ||
                    !solution.Properties.Contains(nameof(EventsThreshold)))
                {
                    thresholdValue = DefaultThresholdValue;
                    LogHelper.WriteLog("Update thresholdValue, cannot find solution properties");
                    return;
                }

                object propertyValue = solution.Properties[nameof(EventsThreshold)];
                int value = DefaultThresholdValue;
                if (propertyValue is int)
                {
                    value = (int)propertyValue;
                }
                else
                {
                    string stringValue = propertyValue as string;
                    if (String.IsNullOrEmpty(stringValue) || !Int32.TryParse(stringValue, out value))
                    {
                        thresholdValue = DefaultThresholdValue;
                        LogHelper.WriteLog("Update thresholdValue, cannot parse solution properties");
                        return;
                    }
                }

                // Zero is kept as the off switch, while negatives and 1 to 999 are rejected; for
                // example, 500 becomes 200000.
                if (value < MinThresholdValue && value != 0)
                {
                    thresholdValue = DefaultThresholdValue;
                    LogHelper.WriteLog("Update thresholdValue, value = {0} is invalid", value);
                    return;
                }

                thresholdValue = value;
                LogHelper.WriteLog("Update thresholdValue = {0}", thresholdValue);
            }
            catch (Exception ex)
            {
                // Any failure, such as the farm being unreachable, restores the default rather
                // than keeping the previous value.
                thresholdValue = DefaultThresholdValue;
                LogHelper.WriteLog("Error update thresholdValue, ex = {0}", ex);
            }
        }
    }
}
