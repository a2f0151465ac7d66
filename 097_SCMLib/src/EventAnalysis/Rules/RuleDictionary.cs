/*
 * Builds a lookup of rules keyed by object name and property name, where both parts of the key
 * match without regard to letter case, so a caller asking for ("pump", "SPEED") finds the rule
 * stored as ("Pump", "Speed").
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SCMLib.EventAnalysis.Rules
{
    public class RuleDictionary
    {
        private readonly Dictionary<(string ObjectName, string PropertyName), Rule> _ruleDict;

        public RuleDictionary(List<Rule> rules)
        {
            // ToDictionary throws if two rules share a key under this comparer, for example
            // ("Pump", "Speed") and ("PUMP", "speed").
            _ruleDict = rules.ToDictionary(
                r => (r.ObjectName, r.PropertyName),
                new RuleComparer()
            );
        }

        public bool TryGetValue((string ObjectName, string PropertyName) key, out Rule rule)
        {
            return _ruleDict.TryGetValue(key, out rule);
        }

        private sealed class RuleComparer : IEqualityComparer<(string ObjectName, string PropertyName)>
        {
            public bool Equals((string ObjectName, string PropertyName) x, (string ObjectName, string PropertyName) y) =>
                string.Equals(x.ObjectName, y.ObjectName, StringComparison.OrdinalIgnoreCase) &&
                string.Equals(x.PropertyName, y.PropertyName, StringComparison.OrdinalIgnoreCase);

            /// <summary>
            /// Equal keys give equal hashes because each part is hashed case-insensitively before
            /// the two are combined.
            /// </summary>
            public int GetHashCode((string ObjectName, string PropertyName) key) =>
                StringComparer.OrdinalIgnoreCase.GetHashCode(key.ObjectName) ^
                StringComparer.OrdinalIgnoreCase.GetHashCode(key.PropertyName);
        }
    }
}
