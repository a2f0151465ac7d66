/*
 * Converts enabled ELMLib rules and their enabled filters into EventCollectorLib filters on a
 * caller-supplied Filters template, then registers the log names those filters use and commits the
 * template. ConvertToNative drives the loop, AddRuleAsFilters builds and fills each native filter,
 * and AssignUser reformats the user name. Alert filters take their start time from a per-computer
 * last-alert map shared through a field. ConvertToNative loads that map from a file under
 * configuration storage before any filter is built and saves it after commit, so AddRuleAsFilters
 * depends on being called from there.
 */
using System;
using System.Collections.Generic;
using ELMLib;
using EventCollectorLib;
using RepositoryLib;

namespace EventManager
{
    /// <summary>
    /// Converts filters represented in .Net object to filters for Event collecting service (collect).
    /// </summary>
    public class FilterConverter
    {
        private readonly string fProfile;
        private readonly bool fFullVersion;
        private readonly string fComputer;
        /// <summary>
        /// Maps a monitored computer name to its last alert time; reloaded at the start of every
        /// ConvertToNative call.
        /// </summary>
        private Dictionary<string, DateTime> _lastTimeAlert;
        private string _fileName;

        /// <summary>
        /// Creates new instance of <see cref="FilterConverter">FilterConverter</see> class.
        /// </summary>
        /// <param name="bFullVersion">Edition of product is full version of product.</param>
        /// <param name="computer">Name of monitored computer.</param>
        /// <param name="profile">ELM Profile full path (configstorage/...).</param>
        public FilterConverter(bool bFullVersion, string computer, string profile)
        {
            fFullVersion = bFullVersion;
            fComputer = computer;
            fProfile = profile;
        }

        /// <summary>
        /// Makes rules (ELMLib) -> filters (event collecting service) conversion.
        /// </summary>
        /// <param name="rules">Collection of rules to apply.</param>
        /// <param name="filtersTemplate">Empty filters template with log names.</param>
        public void ConvertToNative(ICollection<Rule> rules, Filters filtersTemplate)
        {
            // The profile is resolved against the configuration storage path on every call, so the
            // same profile always reads and writes the same file.
            _fileName = System.IO.Path.Combine(ProductInfo.GetProductInfo().ConfigurationStorage, fProfile);
            _lastTimeAlert = LastTimeAlertKeeper.Load(_fileName);

            // Distinct log names of enabled filters, kept in order of first appearance.
            var appliedLogNames = new List<string>();

            foreach (var rule in rules)
            {
                if (!rule.Enabled)
                    continue;

                // Chosen once per rule: Alert rules give AlertedFilter, and Duplication rules are
                // switched to IncludingFilter inside the filter loop.
                var filterCollectionType = FilterCollectionType.DuplicateFilter;
                if (rule.Type == RuleType.Alert)
                    filterCollectionType = FilterCollectionType.AlertedFilter;

                foreach (var f in rule.IncludingFilters)
                {
                    if (!f.Enabled)
                        continue;

                    if (!appliedLogNames.Contains(f.EventLog))
                        appliedLogNames.Add(f.EventLog);
                    if (rule.Type == RuleType.Duplication)
                        filterCollectionType = FilterCollectionType.IncludingFilter;

                    var res = AddRuleAsFilters(filtersTemplate, f, filterCollectionType);
                    // A false result skips only the remaining filters of this rule; the outer loop
                    // still processes later rules.
                    if (!res)
                        break;
                }
            }
            // Logs are added after all filters are built, each name once even if several filters
            // share it.
            foreach (var logName in appliedLogNames)
            {
                //adding actual log names
                var log = filtersTemplate.AddLog();
                log.Name = logName;
            }    

            filtersTemplate.UseFilter = true;

            filtersTemplate.Commit();
            // Save receives the in-memory map, which includes entries added during this
            // conversion, together with a fresh load of the file's current contents.
            LastTimeAlertKeeper.Save(_lastTimeAlert,LastTimeAlertKeeper.Load(_fileName), _fileName);
        }

        // Adds a rule as a filter to template of filters.
        private bool AddRuleAsFilters(Filters filters, ELMLib.Filter f, FilterCollectionType fType)
        {
            EventCollectorLib.Filter filter = null;
            
            if (fType== FilterCollectionType.IncludingFilter)
            {
                filter = filters.AddIncludingFilterEx(IncludingFilterType.Default);
            }
            else if (fType==FilterCollectionType.ExcludingFilter)
            {
                filter = filters.AddExcludingFilterEx(IncludingFilterType.Default);
            }
            else if (fType == FilterCollectionType.AlertedFilter)
            {
                filter = filters.AddIncludingFilterEx(IncludingFilterType.AlertingFilter);
            }
            filter.Computer = f.Computer;
            // For example, a filter GUID G on computer PC1 gives the description "G (actual on
            // PC1)".
            filter.Description = string.Format("{0} (actual on {1})", f.GUID, fComputer);
            filter.DisplayName = f.Name;
            filter.EventLog = f.EventLog;
            // Event IDs are joined with commas: ids 4624 and 4625 give "4624,4625", and an empty
            // list gives "*".
            string s = string.Empty;
            foreach (var id in f.EventID)
            {
                s += id.ToString() + ",";
            }
            s = s.TrimEnd(',');
            filter.EventID = s.Length > 0 ? s : "*";
            filter.EventType = Convert.ToUInt32(f.EventType);
            filter.Flags = (uint)f.Flags;
            filter.Level = f.Level;
            filter.Keywords = (long)f.Keywords;
            // if analyzer filter- set analyzer flag and time from!
            if (fType == FilterCollectionType.AlertedFilter)
            {
                // Bit 1 marks the filter for analytics.
                filter.Flags |= 1; //IEC_LF_ANALYTICS
                // The start time comes from the last alert for this computer; on first use the
                // current UTC time is stored so later conversions reuse the same start.
                if (_lastTimeAlert.ContainsKey(fComputer))
                    filter.DateFrom = Repository.TimeToDWORD(_lastTimeAlert[fComputer]);
                else
                {
                    _lastTimeAlert.Add(fComputer, DateTime.Now.ToUniversalTime());
                    filter.DateFrom = Repository.TimeToDWORD(DateTime.Now.ToUniversalTime());
                }
            }

            var flags = (uint)f.Flags;
            // flagsBools[i] is true when bit 2^i of the rule flags is set, covering bits 1 through
            // 256.
            var flagsBools = new[]
            {
                Funcs.IsFlag(flags, 1u),
                Funcs.IsFlag(flags, 2u),
                Funcs.IsFlag(flags, 4u),
                Funcs.IsFlag(flags, 8u),
                Funcs.IsFlag(flags, 16u),
                Funcs.IsFlag(flags, 32u),
                Funcs.IsFlag(flags, 64u),
                Funcs.IsFlag(flags, 128u),
                Funcs.IsFlag(flags, 256u)
            };
            //------------------ only for fullversion------------------------
            if (!fFullVersion)
            {
                // for free version computername is not specified
                filter.Computer = "[all]";
            }
            // Only the full version copies category, source, user and GUID; insertion strings are
            // applied only when bit 256 (flagsBools[8]) is set.
            if (fFullVersion)
            {
                filter.EventCategory = Convert.ToUInt32(f.EventCategory);
                filter.EventSource = f.Source;
                AssignUser(filter, f);
                filter.Guid = f.GUID.ToString();
                // Strings are cleared first so that only this rule's insertion strings end up on
                // the filter.
                filter.Strings = null;
                if (flagsBools[8] && f.InsertionStrings != null)
                    for (int i = 0; i < f.InsertionStrings.Count; i++)
                        filter.SetString((uint)f.InsertionStrings[i].Index, f.InsertionStrings[i].String);
            }
            else
            {
                // The non-full version rebuilds Flags from bits 1, 2, 4, 8, 128 and 1024 of the
                // rule only, which also replaces the analytics bit set above. For example, rule
                // flags 0x1FF give 0x8F.
                filter.Flags = 0;
                filter.Flags |= flagsBools[0] ? 1u : 0u; // current value is ok - do not check timestamps
                filter.Flags |= flagsBools[1] ? 2u : 0u; // SID is ok
                filter.Flags |= flagsBools[2] ? 4u : 0u; // Wildcard symbols ok
                filter.Flags |= flagsBools[3] ? 8u : 0u; //User data is ok
                filter.Flags |= flagsBools[7] ? 128u : 0u; // Analyzer significance
                filter.Flags |= Funcs.IsFlag(flags, 1024u) ? 1024u : 0u;
            }

            return true;
        }

        /// <summary>
        /// Assigns User name to filter.
        /// </summary>
        /// <param name="target">Filter to apply rule.</param>
        /// <param name="filter">Rule-filter.</param>
        private void AssignUser(EventCollectorLib.Filter target, ELMLib.Filter filter)
        {
            string[] s;
            // A name such as "alice@DOMAIN" becomes "DOMAIN\alice"; if the split throws for any
            // reason, the raw value is used instead.
            if (filter.User.Contains("@"))
            {
                try
                {
                    s = filter.User.Split('@');
                    target.User = s[1] + @"\" + s[0];
                }
                catch
                {
                    target.User = filter.User;
                }
            }
            else
            {
                target.User = filter.User;
            }
        }
    }
}
