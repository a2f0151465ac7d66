/*
 * Decides whether a file event should be audited. FilterRegistry keeps a list of rules, each
 * pairing a FilterMatcher with the FilterType values it carries. ShouldAudit runs every rule's
 * matcher on the event and returns true only when at least one matching rule carries Audit and
 * none carries SkipAudit. FilterMatcher tests the event against one FilterCriteria in a fixed
 * order, where a null or empty list skips that check and each Excluded flag inverts it, and it
 * counts the first failing check in PortStatistics. Path and process patterns are turned into
 * case-insensitive regular expressions built for each comparison.
 */
using Microsoft.Win32.SafeHandles;
using System;
using System.Runtime.ConstrainedExecution;
using System.Collections.Generic;
using System.Security.Principal;
using System.Text.RegularExpressions;
using System.Globalization;
using DriverFilter.CommonTypes;

static class FilterRegistry
{
    #region Fields
    /// <summary>
    /// Rules are evaluated in the order added, but every matching rule is visited, so order does
    /// not change the result.
    /// </summary>
    private static List<FilterRegistry.FilterRule> filterRulesList = new List<FilterRegistry.FilterRule>();
    #endregion Fields

    #region Methods
    internal static void ClearFilters()
    {
        filterRulesList.Clear();
    }

    internal static void AddFilter(FilterRegistry.FilterRule item)
    {
        filterRulesList.Add(item);
    }

    internal static bool ShouldAudit(EventRecordBase data)
    {
        // For example, rule A carrying Audit and rule B carrying SkipAudit both matching gives
        // false, A matching alone gives true, and an empty list gives false.
        bool needPassEvent = false;
        bool needSkipEvent = false;
        foreach (FilterRegistry.FilterRule r in filterRulesList)
        {
            // Null rules and rules without a matcher are logged and skipped rather than ending the
            // whole decision.
            if (r == null || r.Matcher == null)
            {
                Logger.WriteLog(StringDecoder.ResolveString(-1547227011), StringDecoder.ResolveString(-1547227105));
                continue;
            }

            if (r.Matcher.Matches(data) == false)
            {
                continue;
            }

            if (r.FilterTypes.Contains(FilterType.Audit))
            {
                needPassEvent = true;
            }

            if (r.FilterTypes.Contains(FilterType.SkipAudit))
            {
                needSkipEvent = true;
            }
        }

        return needPassEvent && (needSkipEvent == false);
    }
    #endregion Methods

    #region Classes
    internal sealed class FilterRule
    {
        #region Fields
        internal FilterMatcher Matcher;

        /// <summary>
        /// Starts empty, so a rule with no types can match yet sets neither flag in ShouldAudit.
        /// </summary>
        internal List<FilterType> FilterTypes = new List<FilterType>();
        #endregion Fields

        internal FilterRule(FilterMatcher.FilterCriteria criteria)
        {
            Matcher = new FilterMatcher(criteria);
        }
    }
    #endregion Classes
}

internal sealed class FilterMatcher
{
    #region Fields
    private FilterMatcher.FilterCriteria criteria;
    #endregion Fields

    internal FilterMatcher(FilterMatcher.FilterCriteria criteria)
    {
        this.criteria = criteria;
    }

    #region Methods
    private bool CheckAccessMask(int accessMask)
    {
        // A null or empty list, or an access mask of -1, skips the check and passes.
        if (criteria.AccessMasks != null && criteria.AccessMasks.Count > 0 && accessMask != -1)
        {
            // matched starts true and the loop stops at the first filter whose condition holds.
            // Nothing sets it back to true, so if the first filter fails it stays false: masks
            // [Contains 0x1, Contains 0x2] against 0x2 end false.
            bool matched = true;
            foreach (AccessMaskFilter filter in criteria.AccessMasks)
            {
                switch (filter.Condition)
                {
                    case AccessMaskCondition.Contains:
                        if ((accessMask & (int)filter.Mask) == 0)
                            matched = false;
                        break;
                    case AccessMaskCondition.Equal:
                        if (accessMask != (int)filter.Mask)
                            matched = false;
                        break;
                    case AccessMaskCondition.NotContains:
                        if ((accessMask & (int)filter.Mask) != 0)
                            matched = false;
                        break;
                    case AccessMaskCondition.NotEqual:
                        if (accessMask == (int)filter.Mask)
                            matched = false;
                        break;
                }

                if (matched)
                    break;
            }

            // Passes when matched differs from the Excluded flag. Matched with Excluded false
            // passes, matched with Excluded true fails, and unmatched with Excluded true passes.
            if ((matched ^ criteria.AccessMasksExcluded) == false)
                return false;
        }

        return true;
    }

    private bool CheckDeviceType(DeviceType deviceType)
    {
        if (criteria.DeviceTypes != null && criteria.DeviceTypes.Count > 0)
        {
            // DeviceType.All in the list matches any device type.
            bool matched = criteria.DeviceTypes.Contains(deviceType) ||
                criteria.DeviceTypes.Contains(DeviceType.All);
            if ((matched ^ criteria.DeviceTypesExcluded) == false)
                return false;
        }

        return true;
    }

    private bool CheckEventId(EventId eventId)
    {
        // An event id of 0 always fails, even when no id list is set.
        if (eventId == 0)
            return false;

        if (criteria.EventIds != null && criteria.EventIds.Count > 0)
        {
            if ((criteria.EventIds.Contains(eventId) ^ criteria.EventIdsExcluded) == false)
                return false;
        }

        return true;
    }

    private bool CheckPath(string path)
    {
        if (criteria.PathPatterns != null && criteria.PathPatterns.Count > 0)
        {
            // With patterns set, a null or empty path fails outright, even when
            // PathPatternsExcluded is true.
            if (string.IsNullOrEmpty(path))
                return false;

            bool matched = false;
            foreach (string pattern in criteria.PathPatterns)
            {
                if (IsPatternMatch(path, pattern))
                {
                    matched = true;
                    break;
                }
            }

            if ((matched ^ criteria.PathPatternsExcluded) == false)
                return false;
        }

        return true;
    }

    private bool CheckProcessName(string processName)
    {
        if (criteria.ProcessNames != null && criteria.ProcessNames.Count > 0)
        {
            bool matched = false;
            foreach (string name in criteria.ProcessNames)
            {
                // An empty process name ends the loop as unmatched, so with ProcessNamesExcluded
                // true the check then passes.
                if (string.IsNullOrEmpty(processName))
                {
                    matched = false;
                    break;
                }

                // Names compare whole and case-insensitively, so a name differing only in letter
                // case still matches.
                if (string.Compare(processName, name, StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    matched = true;
                    break;
                }
            }

            if ((matched ^ criteria.ProcessNamesExcluded) == false)
                return false;
        }

        return true;
    }

    private bool CheckProcessPath(string processPath)
    {
        if (criteria.ProcessPatterns != null && criteria.ProcessPatterns.Count > 0)
        {
            bool matched = false;
            foreach (string pattern in criteria.ProcessPatterns)
            {
                // Same rule as for process names: an empty path ends the loop unmatched, which
                // passes only when the list is excluded.
                if (string.IsNullOrEmpty(processPath))
                {
                    matched = false;
                    break;
                }

                if (IsPatternMatch(processPath, pattern))
                {
                    matched = true;
                    break;
                }
            }

            if ((matched ^ criteria.ProcessPatternsExcluded) == false)
                return false;
        }

        return true;
    }

    private bool CheckUserName(string userName)
    {
        // The user name is compared with ExactPaths entries by ordinal, case-insensitive equality.
        if (criteria.ExactPaths != null && criteria.ExactPaths.Count > 0)
        {
            bool matched = false;
            foreach (string item in criteria.ExactPaths)
            {
                if (string.Compare(userName, item, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    matched = true;
                    break;
                }
            }

            if ((matched ^ criteria.ExactPathsExcluded) == false)
                return false;
        }

        return true;
    }

    private bool CheckUserSid(SecurityIdentifier userSid)
    {
        // A null SID skips the check and passes, unlike the empty-name cases above.
        if (criteria.SecurityIds != null && criteria.SecurityIds.Count > 0 && userSid != null)
        {
            bool matched = false;
            foreach (SecurityIdentifier sid in criteria.SecurityIds)
            {
                if (userSid.CompareTo(sid) == 0)
                {
                    matched = true;
                    break;
                }
            }

            if ((matched ^ criteria.SecurityIdsExcluded) == false)
                return false;
        }

        return true;
    }

    internal bool Matches(EventRecordBase data)
    {
        bool result;
        try
        {
            // A root path equal to one fixed string, compared case-insensitively, is rejected
            // while Logger2 reports enabled, before any criteria are looked at.
            if (string.Compare(data.GetRootPath(), StringDecoder.ResolveString(-1547223897), StringComparison.InvariantCultureIgnoreCase) == 0 &&
                Logger2.IsEnabled())
            {
                PortStatistics.IncrementCounter28();
                result = false;
            }
            else if (CheckAccessMask(data.GetStatus()) == false)
            {
                PortStatistics.IncrementCounter20();
                result = false;
            }
            else if (CheckDeviceType(data.GetDeviceType()) == false)
            {
                PortStatistics.IncrementCounter21();
                result = false;
            }
            else if (CheckEventId(data.GetEventType()) == false)
            {
                PortStatistics.IncrementCounter22();
                result = false;
            }
            else if (CheckPath(data.GetRootPath()) == false &&
                CheckPath(data.GetVolumePath()) == false &&
                CheckPath(data.GetPath()) == false)
            {
                PortStatistics.IncrementCounter23();
                result = false;
            }
            else if (CheckProcessName(data.GetProcessName()) == false)
            {
                PortStatistics.IncrementCounter24();
                result = false;
            }
            else if (CheckProcessPath(data.GetProcessPath()) == false)
            {
                PortStatistics.IncrementCounter25();
                result = false;
            }
            else if (CheckUserName(data.GetUserName()) == false)
            {
                PortStatistics.IncrementCounter26();
                result = false;
            }
            else if (CheckUserSid(data.GetUserSid()) == false)
            {
                PortStatistics.IncrementCounter27();
                result = false;
            }
            else
            {
                result = true;
            }
        }
        catch (Exception ex)
        {
            Logger.WriteLog(StringDecoder.ResolveString(-1547227084), StringDecoder.ResolveString(-1547225083) + ex.ToString());
            // An exception from any accessor or check is logged and treated as no match.
            result = false;
        }

        return result;
    }

    private static string EscapeChar(int code)
    {
        // Spaces in the formatted result are replaced with '0' characters.
        return string.Format(CultureInfo.InvariantCulture, StringDecoder.ResolveString(-1547227090), code).Replace(' ', '0');
    }

    private static string PatternToRegex(string pattern)
    {
        // The Replace calls run in sequence, so each one also sees text produced by the earlier
        // ones. The last one turns '?' into '.', which matches any single character in a regex.
        string regexText = pattern
            .Replace(StringDecoder.ResolveString(-1547224738), EscapeChar(92))
            .Replace(StringDecoder.ResolveString(-1547226914), EscapeChar(93))
            .Replace(StringDecoder.ResolveString(-1547226914), EscapeChar(91))
            .Replace(StringDecoder.ResolveString(-1547226938), EscapeChar(94))
            .Replace(StringDecoder.ResolveString(-1547226930), EscapeChar(36))
            .Replace(StringDecoder.ResolveString(-1547226890), EscapeChar(40))
            .Replace(StringDecoder.ResolveString(-1547226882), EscapeChar(41))
            .Replace(StringDecoder.ResolveString(-1547226906), EscapeChar(123))
            .Replace(StringDecoder.ResolveString(-1547226898), EscapeChar(125))
            .Replace(StringDecoder.ResolveString(-1547226986), EscapeChar(43))
            .Replace(StringDecoder.ResolveString(-1547226978), EscapeChar(124))
            .Replace(StringDecoder.ResolveString(-1547227002), EscapeChar(35))
            .Replace(StringDecoder.ResolveString(-1547226994), StringDecoder.ResolveString(-1547226954))
            .Replace(StringDecoder.ResolveString(-1547226952), StringDecoder.ResolveString(-1547226976))
            .Replace('?', '.');
        return regexText;
    }

    private static bool IsPatternMatch(string value, string pattern)
    {
        // A null or empty value or pattern never matches.
        if (string.IsNullOrEmpty(value) || string.IsNullOrEmpty(pattern))
            return false;

        string regexText = PatternToRegex(pattern);
        // A new Regex is built on every comparison, with the converted pattern placed between two
        // fixed strings and letter case ignored.
        Regex regex = new Regex(StringDecoder.ResolveString(-1547226938) + regexText + StringDecoder.ResolveString(-1547226930),
            RegexOptions.IgnoreCase);
        return regex.IsMatch(value);
    }
    #endregion Methods

    #region Structs
    /// <summary>
    /// Each list pairs with an Excluded flag. A null or empty list disables that check, and a true
    /// flag makes the check pass when nothing in the list matches.
    /// </summary>
    internal struct FilterCriteria
    {
        #region Fields
        internal List<DeviceType> DeviceTypes;

        internal bool DeviceTypesExcluded;

        internal List<EventId> EventIds;

        internal bool EventIdsExcluded;

        internal List<string> PathPatterns;

        internal bool PathPatternsExcluded;

        internal List<SecurityIdentifier> SecurityIds;

        internal bool SecurityIdsExcluded;

        /// <summary>
        /// Compared against the event's user name by CheckUserName, not against a path.
        /// </summary>
        internal List<string> ExactPaths;

        internal bool ExactPathsExcluded;

        internal List<string> ProcessNames;

        internal bool ProcessNamesExcluded;

        internal List<string> ProcessPatterns;

        internal bool ProcessPatternsExcluded;

        /// <summary>
        /// Evaluated by CheckAccessMask against the value returned by the event's GetStatus.
        /// </summary>
        internal List<AccessMaskFilter> AccessMasks;

        internal bool AccessMasksExcluded;
        #endregion Fields
    }
    #endregion Structs
}
