using System;
using System.Collections.Generic;
using SCMLib.RiskAssessment.Calculators;

namespace SCMLib.RiskAssessment
{
    /// <summary>
    /// The risk counters collected for one source (an item of a plan on a computer) at one time.
    /// </summary>
    [Serializable]
    public class RiskResult
    {
        /// <summary>
        /// Orders results by source, ordinally, so a source can be found by binary search.
        /// </summary>
        public static readonly IComparer<RiskResult> Order = new SourceComparer();

        public string Source { get; set; }

        public DateTime CollectionTime { get; set; }

        public RiskCounter[] Counters { get; set; } = new RiskCounter[0];

        /// <summary>
        /// The source of an item's result on a computer: "item\computer"; with an empty computer
        /// name, the prefix every computer's result of the item starts with.
        /// </summary>
        public static string FormatSource(string itemName, string computerName)
        {
            return itemName + "\\" + computerName;
        }

        public RiskResult Clone()
        {
            var copy = (RiskResult)MemberwiseClone();
            copy.Counters = (RiskCounter[])Counters.Clone();
            return copy;
        }

        private sealed class SourceComparer : IComparer<RiskResult>
        {
            public int Compare(RiskResult x, RiskResult y)
            {
                return string.CompareOrdinal(x?.Source, y?.Source);
            }
        }
    }

    /// <summary>
    /// The risk results of a plan waiting in the upload queue, and the file they are kept in.
    /// </summary>
    internal class RiskResultsKeeper
    {
        public RiskResults RiskResults { get; set; }

        public string MonitoringPlan { get; set; }

        public string FileName { get; set; }

        /// <summary>
        /// Set while an upload of the results is under way.
        /// </summary>
        public bool InSend { get; set; }

        public int FailedUploadAttempts { get; set; }
    }
}
