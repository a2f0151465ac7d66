/*
 * Reads two XML rule sets from the resources "ruleset" and "SitRuleset" and turns each into a
 * RuleDictionary for lookups. Both use one shared serializer. The first call to GetRuleHSet or
 * GetSitRuleHSet deserializes and stores the result, and later calls return that stored
 * dictionary. GetRuleSet and GetSitRuleSet deserialize again on every call.
 */
using System;
using System.Collections.Generic;
using SCMLib.Properties;
using System.Xml.Serialization;

namespace SCMLib.EventAnalysis.Rules
{
    [Serializable]
    public class RuleSet
    {
        /// <summary>
        /// A single static serializer serves both rule sets, since they share the RuleSet shape.
        /// </summary>
        private static XmlSerializer s_xs = new XmlSerializer(typeof(RuleSet));
        private static RuleDictionary cachedDictionary = null;
        private static RuleDictionary ceachedSitDictionary = null;
        /// <summary>
        /// A public field, so XmlSerializer reads the rules into it.
        /// </summary>
        public List<Rule> rules = new List<Rule>();

        public static RuleDictionary GetRuleHSet()
        {
            // The cached value is read once into a local, so the null check and the return work on
            // the same instance.
            RuleDictionary ruleHSet = cachedDictionary;
            if (ruleHSet == null)
            {
                ruleHSet = new RuleDictionary(GetRuleSet().rules);
                cachedDictionary = ruleHSet;
            }
            return ruleHSet;
        }

        public static RuleDictionary GetSitRuleHSet()
        {
            RuleDictionary rulingHSet = ceachedSitDictionary;
            if (rulingHSet == null)
            {
                rulingHSet = new RuleDictionary(GetSitRuleSet().rules);
                ceachedSitDictionary = rulingHSet;
            }
            return rulingHSet;
        }

        internal static RuleSet GetRuleSet()
        {
            return XmlHelper.XmlDeserialize<RuleSet>(GetString(), s_xs);
        }

        internal static RuleSet GetSitRuleSet()
        {
            return XmlHelper.XmlDeserialize<RuleSet>(GetSitString(), s_xs);
        }

        private static string GetString()
        {
            return Resources.ruleset.ToString();
        }

        private static string GetSitString()
        {
            return Resources.SitRuleset.ToString();
        }
    }
}
