/*
 * Tracks one anti-virus risk counter across configuration snapshots. Start clears the counter and
 * loads the accepted product names from settings, keeping the built-in name when settings return
 * null. For each snapshot, StartSnapshot adds to the total, Inspect is fed configuration objects,
 * and FinishSnapshot settles the outcome. A snapshot counts as risky when a matching object type
 * is found but its name is not accepted, or when no accepted name turned up. GetResult hands back
 * the single counter after the run.
 */
namespace SCMLib.RiskAssessment.Calculators
{
    using SCMLib.StateInTime.Library.EllavanLogging;
    using SCMLib.StaticReports.DataBase;
    using SCMLib.StaticReports.DataBase.ConfRep.Inspector;

    using System.Collections.Generic;
    using System.Linq;

    internal class AntiVirusRiskCalculator : IRiskCalculator, IConfRepObjectValueInspector
    {
        private ITraceLogger traceLogger;
        private IRiskSettings settings;
        private RiskCounter avCounter = new RiskCounter(af.xh(-1182945421));
        private string[] arguments = new string[] { af.xh(-1182998938) };
        private string snapshotId;
        private string snapshotDateTime;

        public AntiVirusRiskCalculator(IRiskSettings settings, ITraceLogger traceLogger)
        {
            this.settings = settings;
            this.traceLogger = traceLogger;
        }

        public void Start()
        {
            this.avCounter.Clear();
            // A null from settings keeps the previous array, so the defaults survive a missing
            // setting.
            this.arguments = this.settings.GetRiskCounterParameters(this.avCounter.Name, af.xh(-1182945530)) ?? this.arguments;
        }

        public void Finish()
        {
        }

        public void StartSnapshot(string snapshotId, string snapshotDateTime)
        {
            this.snapshotId = snapshotId;
            this.snapshotDateTime = snapshotDateTime;
            this.avCounter.CountTotalValue();
        }

        public void FinishSnapshot(string snapshotId, string snapshotDateTime)
        {
            // When no object of the watched types was seen, the snapshot is only logged and no
            // risk is counted.
            if (!this.avCounter.IsMaxValueCounted)
            {
                this.traceLogger.TraceInformation(af.xh(-1182945317) + snapshotDateTime + af.xh(-1182945281));
                return;
            }
            // Reaching here means a watched object was seen but no accepted name matched, so the
            // risk is counted now.
            if (!this.avCounter.IsValueCounted)
            {
                this.avCounter.CountValueOnce();
                this.traceLogger.TraceInformation(this.avCounter.Name + af.xh(-1182945519));
                return;
            }

            this.avCounter.IsValueCounted = true;
        }

        public IEnumerable<RiskCounter> GetResult()
        {
            return new RiskCounter[] { this.avCounter };
        }

        public bool Inspect(IConfRepObjectValue2 confRepObjectValue)
        {
            // Once an accepted name has matched, every later object is accepted without further
            // checks.
            if (this.avCounter.IsValueCounted)
            {
                return true;
            }

            var confRepCompObject = confRepObjectValue.ConfRepObject;
            if (confRepCompObject.ObjectType == af.xh(-1182945388))
            {
                this.avCounter.CountMaxValueOnce();
                // Ordinal comparison is exact and case-sensitive, so a name differing only in
                // letter case does not match.
                if (this.arguments.Any(x => string.CompareOrdinal(x, confRepCompObject.ObjectName) == 0))
                {
                    this.avCounter.IsValueCounted = true;
                }
                else
                {
                    this.avCounter.CountValueOnce();
                    this.traceLogger.TraceInformation(this.avCounter.Name + af.xh(-1182945519));
                }

                return true;
            }

            // For this second type, a non-matching name counts no risk here and returns false,
            // leaving FinishSnapshot to count it if nothing else matches.
            if (confRepCompObject.ObjectType == af.xh(-1183051021))
            {
                this.avCounter.CountMaxValueOnce();
                if (this.arguments.Any(x => string.CompareOrdinal(x, confRepCompObject.ObjectName) == 0))
                {
                    this.avCounter.IsValueCounted = true;
                    return true;
                }
            }

            return false;
        }
    }
}
