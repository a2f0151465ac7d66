/*
 * Flags snapshots whose operating system is not in an allowed list. Start takes the list from
 * settings, or the defaults when settings return null, and turns it into one case-insensitive
 * regular expression. It also logs that expression and clears the counter. Each snapshot adds to
 * the total. Inspect looks for one specific object, reads its operating-system property, and
 * counts a risk when the value fails the expression. A snapshot with no such object is only logged
 * and is not counted as risky.
 */
namespace SCMLib.RiskAssessment.Calculators
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text.RegularExpressions;

    using SCMLib.StateInTime.Library.EllavanLogging;
    using SCMLib.StaticReports.DataBase;
    using SCMLib.StaticReports.DataBase.ConfRep.Inspector;

    internal class ApplicableOsRiskCalculator : IRiskCalculator, IConfRepObjectValueInspector
    {
        private RiskCounter osCounter = new RiskCounter(af.xh(-1182945354));
        private string riskCounterUid = af.xh(-1182945723);
        private string[] defaultParameters = { af.xh(-1182945681), af.xh(-1182945668), af.xh(-1182945779), af.xh(-1182945774), af.xh(-1182945747) };
        private string osRegexPattern;
        private ITraceLogger traceLogger;
        private IRiskSettings settings;

        public ApplicableOsRiskCalculator(IRiskSettings settings, ITraceLogger traceLogger)
        {
            this.settings = settings;
            this.traceLogger = traceLogger;
        }

        public void Start()
        {
            this.defaultParameters = this.settings.GetRiskCounterParameters(this.osCounter.Name, this.riskCounterUid) ?? this.defaultParameters;
            // An empty list leaves the pattern null, and Inspect then treats every
            // operating-system value as not allowed.
            if (this.defaultParameters.Length > 0)
            {
                // Each item is escaped before joining, for example "a.b" becomes "a\.b", so dots
                // and other metacharacters match literally. Trailing '|' characters are then
                // trimmed.
                this.osRegexPattern = this.defaultParameters.Aggregate(
                    string.Empty,
                    (current, item) => current + Regex.Escape(item) + af.xh(-1182991958)).ToString().TrimEnd(new char[] { '|' });
                this.osRegexPattern = af.xh(-1182945732) + this.osRegexPattern + af.xh(-1182945589);
            }

            // Unescape makes the logged pattern readable, and a null pattern is logged as empty
            // text.
            this.traceLogger.TraceInformation(af.xh(-1182945600) + Regex.Unescape(this.osRegexPattern ?? string.Empty) + af.xh(-1183014309));

            this.osCounter.Clear();
        }

        public void StartSnapshot(string snapshotId, string snapshotDateTime)
        {
            this.osCounter.CountTotalValue();
        }

        public void FinishSnapshot(string snapshotId, string snapshotDateTime)
        {
            if (!this.osCounter.IsMaxValueCounted)
            {
                this.traceLogger.TraceInformation(af.xh(-1182945317) + snapshotDateTime + af.xh(-1182945649));
            }
        }

        public bool Inspect(IConfRepObjectValue2 confRepObjectValue)
        {
            var confRepCompObject = confRepObjectValue.ConfRepObject;
            if (!this.osCounter.IsValueCounted)
            {
                // Only an object whose type and name both equal the same value is examined.
                if (confRepCompObject.ObjectType == af.xh(-1182945608) && confRepCompObject.ObjectName == af.xh(-1182945608))
                {
                    this.osCounter.CountMaxValueOnce();
                    // When no property has the wanted original name, the value is null and no risk
                    // is counted for this snapshot.
                    var osPattern = confRepObjectValue.PropertyValues.FirstOrDefault(x => x.ObjectProperty.ObjectOriginalPropertyName == af.xh(-1182945372))?.Value;
                    if (osPattern != null)
                    {
                        if (this.osRegexPattern == null
                            || !Regex.IsMatch(osPattern, this.osRegexPattern, RegexOptions.IgnoreCase))
                        {
                            this.traceLogger.TraceInformation(this.osCounter.Name + af.xh(-1182946998) + osPattern + af.xh(-1183014309));
                            this.osCounter.CountValueOnce();
                        }
                    }
                }
            }

            // Returns true once a risk has been counted, and every later call returns true without
            // inspecting.
            return this.osCounter.IsValueCounted;
        }

        public void Finish()
        {
        }

        public IEnumerable<RiskCounter> GetResult()
        {
            List<RiskCounter> list = new System.Collections.Generic.List<RiskCounter>();
            list.Add(this.osCounter);
            return list;
        }
    }
}
