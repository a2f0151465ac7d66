/*
 * Turns a set of rules into a native Filters object for one server. For each rule, BuildFilters
 * replaces every enabled all-logs filter with one clone per log the server reports. It then
 * registers the logs the filters use in the shared LogsInfoManager and drops the all-logs
 * placeholders. A COM failure while querying the server is recorded as a CollectReportEx in the
 * shared report collection and makes BuildFilters return null; other failures are only traced.
 * Server queries and the final conversion run under the supplied impersonation token, and the
 * shared collections are locked while they are changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EventCollectorLib;
using ELMLib;
using ELMLib.Impersonation;
using EventManager;
using System.Runtime.InteropServices;
using System.IO;
using PrivaLio;
using Filter = ELMLib.Filter;

internal sealed class RuleFilterBuilder
{
    private readonly ICollection<Rule> m_rules;
    private readonly string m_server;
    private readonly int m_id;
    private readonly bool m_logonAs;
    private readonly string m_protocol;
    private readonly LogsInfoManager m_loc;
    private readonly ICollection<CollectReportEx> m_reportCollection;
    private readonly IImpersonationToken m_impToken;

    public RuleFilterBuilder(ICollection<Rule> rules, string server, int id,
        bool logonAs, string protocol, LogsInfoManager loc,
        ICollection<CollectReportEx> collection, IImpersonationToken impToken)
    {
        m_rules = rules;
        m_server = server;
        m_id = id;
        m_logonAs = logonAs;
        m_protocol = protocol;
        m_loc = loc;
        m_reportCollection = collection;
        m_impToken = impToken;
    }

    public Filters BuildFilters()
    {
        Rule rule = null;
        bool flag = false;
        foreach (Rule tmpRule in m_rules)
        {
            rule = tmpRule;
            // The edits below go to the list that IncludingFilters returned. Their order matters:
            // the clones must exist before CheckLogsEnabled matches them to server logs, and
            // before the placeholders are removed.
            List<Filter> filters = rule.IncludingFilters;
            flag = CheckAllRule(ref filters);
            
            // A COM failure in either check ends the loop at once, so later rules are not
            // processed and the method returns null.
            if (flag)
                break;
            flag = CheckLogsEnabled(ref filters);
            RemoveDisabledFilters(ref filters);

            if (flag)
                break;
        }

        if (flag)
            return null;

        // The template file is placed under the user-level USERPROFILE path. For example, protocol
        // rpc with id 7 gives ELMTEMPFILES\ELMrpc7.mng.
        string tempFile = Environment.GetEnvironmentVariable("USERPROFILE", EnvironmentVariableTarget.User);
        tempFile = Path.Combine(tempFile, "ELMTEMPFILES\\ELM" + m_protocol + m_id + ".mng");

        XmlUtility.WriteToFile(Messages.GetMessage096(), tempFile);
        Filters filters1 = new FiltersClass();

        // The Filters object is initialized from the file just written and then filled from
        // m_rules by FilterConverter. The converter also receives whether the product is the full
        // version.
        filters1.Init(tempFile);
        FilterConverter converter =
            new FilterConverter(ProductInfo.GetProductInfo().IsFullVersion, m_server, m_protocol);
        using (ImpersonationContext impersonation = new ImpersonationContext(m_impToken))
        {
            converter.ConvertToNative(m_rules, filters1);
        }
        return filters1;
    }

    /// <summary>
    /// Removes enabled filters that target all logs.
    /// </summary>
    private void RemoveDisabledFilters(ref List<Filter> filters)
    {
		// Iterates over a copy because removing items from a list while enumerating it throws.
		// Disabled all-logs filters are kept.
		List<Filter> removingFilters = new List<Filter>(filters);

        foreach (Filter filter in removingFilters)
        {
            bool defaultLogName = filter.Enabled ? filter.EventLog == Tags.TagAllLogCaption : false;

            if (defaultLogName)
            {
                filters.Remove(filter);
            }
        }
    }


    /// <summary>
    /// Adds a copy of each enabled "all logs" filter for every log present on the server.
    /// </summary>
    private bool CheckAllRule(ref List<Filter> filters)
    {
        Filter filter = null;

		bool flag = false;

        try
        {
            // Loops over a snapshot so that clones can be appended to filters without invalidating
            // the enumerator, and the clones are not revisited. For example, one enabled all-logs
            // filter on a server with three logs appends three clones, each with EventLog set to
            // one log's Key, while the original stays until RemoveDisabledFilters runs.
            List<Filter> perLogNameFilters = new List<Filter>(filters);

            foreach (Filter cur in perLogNameFilters)
            {
                bool allLogs = cur.Enabled ? cur.EventLog == Tags.TagAllLogCaption : false;

                if (!allLogs)
                    continue;

				Tracer.TraceInfo(0, EncodedStringTable.GetString(-1020375335) + m_server + EncodedStringTable.GetString(-1020375366) + m_logonAs);
				List<KeyValuePair<string, string>> logNames = new List<KeyValuePair<string, string>>();
				
				// The server is queried once for each enabled all-logs filter, each time under the
				// impersonation token.
				using (ImpersonationContext impersonation = new ImpersonationContext(m_impToken))
				{
					logNames = EventCollectorEx.GetLogNames(m_server, m_logonAs, false);
				}

                foreach (KeyValuePair<string, string> name in logNames)
                {
                    filter = (Filter)cur.Clone();
                    filter.EventLog = name.Key;
                    filters.Add(filter);
				}
            }
        }
        catch (COMException ex)
        {
            Tracer.TraceError(0, EncodedStringTable.GetString(-1020375405) + m_server + EncodedStringTable.GetString(-1020375194) + ex.Message);
            // The error is reported with error code -1 and Tags.Service as the log. Returning true
            // then makes BuildFilters abandon the whole build.
            CollectReportEx newReport = new CollectReportEx
            {
                m_bLastEventFound = false,
                m_iErrorCode = -1,
                m_strErrorText = ex.Message,
                m_strEventLog = Tags.Service,
                m_strServer = m_server,
                m_tm = DateTime.Now,
            };
            // The report collection is shared, so it is locked while the report is added.
            lock (m_reportCollection)
            {
                m_reportCollection.Add(newReport);
            }
			flag = true;               
        }
        catch (Exception ex)
        {
            // Other exceptions are only traced. flag stays false, so BuildFilters carries on with
            // whatever clones were added before the error.
            Tracer.TraceError(0, EncodedStringTable.GetString(-1020375405) + m_server + EncodedStringTable.GetString(-1020375194) + ex.Message);
        }

        return flag;
    }


    /// <summary>
    /// Registers the logs of the enabled filters for the server.
    /// </summary>
    private bool CheckLogsEnabled(ref List<Filter> filters)
    {
        bool flag = false;
        try
        {
            // When every enabled filter names a default log, the server is not queried. Each
            // enabled filter's EventLog is registered as both the name and the value, and the
            // method returns false.
            if (AreDefaultLogsOnly(filters))
            {
                Tracer.TraceInfo(1, "Adding per log name filters information to loc container...");

                foreach (Filter filter in filters)
                {
                    if (!filter.Enabled)
                        continue;

                    using (ImpersonationContext impersonation = new ImpersonationContext(m_impToken))
                    {
                        // m_loc is shared, so each registration runs under its lock inside an
                        // impersonation context.
                        lock (this.m_loc)
                        {
                            m_loc.GetInfo(m_server).AddLog(filter.EventLog, filter.EventLog);
                        }
                    }
                }
                return false;
            }

            Tracer.TraceInfo(0, EncodedStringTable.GetString(-1020375257) + m_server);
            List<KeyValuePair<string, string>> logNames = new List<KeyValuePair<string, string>>();

            using (ImpersonationContext impersonation = new ImpersonationContext(m_impToken))
            {
                logNames = EventCollectorEx.GetLogNames(m_server, m_logonAs, true);
            }

            // Enabled filters, including any all-logs placeholders still in the list, are matched
            // case-insensitively against each log's Key or Value. On a match, the filter's
            // EventLog is rewritten to the Key and the pair is registered; a filter that matches
            // no log is left unchanged and is not registered.
            foreach (Filter filter in filters)
            {
                if (!filter.Enabled)
                    continue;

                foreach (KeyValuePair<string, string> name in logNames)
                {
                    if (filter.EventLog.ToLower() == name.Value.ToLower() || filter.EventLog.ToLower() == name.Key.ToLower())
                    {
                        filter.EventLog = name.Key;
                        using (ImpersonationContext impersonation = new ImpersonationContext(m_impToken))
                        {
                            lock (this.m_loc)
                            {
                                m_loc.GetInfo(m_server).AddLog(name.Key, name.Value);
                            }
                        }
                    }
                }
            }
        }
        catch (COMException ex)
        {
            Tracer.TraceError(0, EncodedStringTable.GetString(-1020375047) + m_server + EncodedStringTable.GetString(-1020375194) + ex.Message);
            CollectReportEx newReport = new CollectReportEx
            {
                m_bLastEventFound = false,
                m_iErrorCode = -1,
                m_strErrorText = ex.Message,
                m_strEventLog = Tags.Service,
                m_strServer = m_server,
                m_tm = DateTime.Now,
            };
            lock (m_reportCollection)
            {
                m_reportCollection.Add(newReport);
            }
            // As in CheckAllRule, a COM error returns true, which stops BuildFilters and makes it
            // return null.
            flag = true;
        }
        catch (Exception ex)
        {
            Tracer.TraceError(0, EncodedStringTable.GetString(-1020375047) + m_server + EncodedStringTable.GetString(-1020375194) + ex.Message);
        }

        return flag;
    }

    /// <summary>
    /// Checks whether every enabled filter targets one of the default logs.
    /// </summary>
    private bool AreDefaultLogsOnly(IEnumerable<Filter> filters)
    {
        // Names are compared case-insensitively with Rule.DefaultLogNames. When no filter is
        // enabled, All is vacuously true, so CheckLogsEnabled takes the default path and registers
        // nothing.
        List<string> defaultLogNames = Rule.DefaultLogNames.ToList();

        return filters.Where(cur => cur.Enabled)
            .All(cur => defaultLogNames.Any(x => x.Equals(cur.EventLog, StringComparison.InvariantCultureIgnoreCase)));
    }
}
