/*
 * Builds the event filter for one event processor on one server by combining database include
 * filters, read-access rules and two kinds of omit filters into And and Or composites.
 * CreateFilter parses the processor's event type and tries the omit filter derived from the
 * OmitResolver, where a failure is only reported as a warning. It then builds the UI include
 * filter from the task and picks a builder by event type. Data-change events are limited to the
 * server's databases, Select and Execute to the configured read rules, and every other type to the
 * server's databases; parts that come back null are left out of the composite.
 */
using System;
using System.Collections.Generic;
using Ellavan.SQLA.EventsLibrary.Common;
using Ellavan.SQLA.EventsLibrary.Event.Filters;
using Ellavan.SQLA.Helper.CS.Configuration;
using Ellavan.SQLA.Common;
using Ellavan.SQLA.Library.ServerSessions.Version2;
using System.Diagnostics;
using System.Linq;
using Ellavan.SQLA.Common.Utils;
using Ellavan.SQLA.Common.ErrorReporting;
using Ellavan.SQLA.Common.ScopeProvider;


internal sealed class EventFilterBuilder
{
    private readonly TaskInfo _taskInfo;
    private readonly OmitResolver _omitResolver;
    private readonly EventWriter _eventWriter;
    public EventFilterBuilder(TaskInfo taskInfo,OmitResolver omitResolver,EventWriter eventWriter)
    {
        _taskInfo = taskInfo;
        _omitResolver = omitResolver;
        _eventWriter = eventWriter;
    }
    public IEventFilter CreateFilter(EventProcessor aProcessor,IServer server)
    {
        // Enum.Parse throws if the processor's type string names no EventType member, and that
        // exception is not caught here.
        var type = (EventType)Enum.Parse(typeof(EventType), aProcessor.EventType);
        IEventFilter omitFilter = null;
        try
        {
            var filter = MakeOmitDataFilter(server.Name, type);
            omitFilter = filter;
        }
        catch (Exception ex)
        {
            // The processor still gets a filter, just without the database omits, so a resolver
            // failure does not stop filter setup.
            Trace.TraceWarning($"Omits were not applied from database for event {type} {server}");
            TraceEventErrors.WriteWarningEvent(0, ex, _eventWriter);
        }
        var uiOmitFilter = MakeOmitUiFilter(type);
        switch (type)
        {
            case EventType.Insert:
            case EventType.Update:
            case EventType.Delete:
            case EventType.Truncate:
                return MakeChangeDdmlEventFilter(omitFilter, uiOmitFilter, server, aProcessor);
            case EventType.Select:
            case EventType.Execute:
                return MakeReadsEventFilter(omitFilter, uiOmitFilter, server);
            // SQLServerStart shares the default branch and gets only the database and omit parts.
            case EventType.SQLServerStart:
            default:
                return MakeOmitEventFilter(omitFilter, uiOmitFilter, server);
        }
    }

    private IEventFilter MakeChangeDdmlEventFilter(IEventFilter omitFilter, IEventFilter uiOmitFilter, IServer server, EventProcessor aProcessor)
    {
        var dbFilters = new List<IEventFilter>();
        // Master is added only when the processor sets CollectMasterAg and the server's IsAgMember
        // is true; for example, with databases Sales and HR on such a server, the database part
        // passes events from master, Sales or HR.
        if (aProcessor.CollectMasterAg && server.IsAgMember)
        {
            dbFilters.Add(new IncludeDbEventFilter { DbName = Constants.MasterDatabase });
        }
        foreach (var db in server.Databases)
        {
            dbFilters.Add(new IncludeDbEventFilter { DbName = db });
        }
        var dbMultipleFilter = new MultipleEventFilter(dbFilters, FilterOperator.Or);
        var filters = new List<IEventFilter> { dbMultipleFilter };
        if (omitFilter != null)
            filters.Add(omitFilter);
        if (uiOmitFilter != null)
            filters.Add(uiOmitFilter);
        // The database Or is always the first And member, and null omit filters are skipped, so
        // with neither omit filter the result is an And over the database filter alone.
        return new MultipleEventFilter(filters, FilterOperator.And);
    }

    /// <summary>
    /// Same shape as the data-change filter, but master is never added.
    /// </summary>
    private IEventFilter MakeOmitEventFilter(IEventFilter omitFilter, IEventFilter uiOmitFilter, IServer server)
    {
        var dbFilters = new List<IEventFilter>();
        foreach (var db in server.Databases)
        {
            dbFilters.Add(new IncludeDbEventFilter { DbName = db });
        }
        var dbMultipleFilter = new MultipleEventFilter(dbFilters, FilterOperator.Or);
        var filters = new List<IEventFilter> { dbMultipleFilter };
        if (omitFilter != null)
            filters.Add(omitFilter);
        if (uiOmitFilter != null)
            filters.Add(uiOmitFilter);
        return new MultipleEventFilter(filters, FilterOperator.And);
    }

    private IEventFilter MakeReadsEventFilter(IEventFilter omitFilter, IEventFilter uiOmitFilter, IServer server)
    {
        var readsFilter = MakeReadsRulesFilter(server);
        var result = new List<IEventFilter>();
        if (omitFilter != null)
            result.Add(omitFilter);
        if (uiOmitFilter != null)
            result.Add(uiOmitFilter);
        if (readsFilter != null)
            result.Add(readsFilter);
        // Returns null instead of an And when HasListItems reports nothing to combine, so a null
        // filter can reach the caller of CreateFilter.
        if (!CollectionHelper.HasListItems(result))
            return null;
        return new MultipleEventFilter(result, FilterOperator.And);
    }

    private IEventFilter MakeReadsRulesFilter(IServer server)
    {
        var readsConfig = _taskInfo.ReadsConfig;
        // A disabled reads config means no rule filter at all, not an empty one.
        if (!readsConfig.Enabled)
            return null;
        var rules = readsConfig.RuleList;
        var included = new List<IEventFilter>();
        foreach (var rule in rules.IncludeList)
        {
            // An include rule applies only when its Server matches this server and at least one of
            // the server's databases matches its DbName, so a rule whose DbName matches none of
            // the server's databases is ignored even if its Server matches.
            var isIn = AD_Utils.IsInWildcards(server.Name, rule.Server) &&
                       server.Databases.Any(x => AD_Utils.IsInWildcards(x, rule.DbName));
            if  (isIn)
                included.Add(new IncludeReadAccessFilter
                {
                    DbName = rule.DbName,
                    SchemaName = rule.SchemaName,
                    TableName = rule.Table
                });
        }
        var multipleFilter = new MultipleEventFilter(included, FilterOperator.Or);
        if (!rules.UseExclude)
        {
            return multipleFilter;
        }

        var excluded = new List<IEventFilter>();
        foreach (var rule in rules.ExcludeList)
        {
            // Exclude rules are checked against the server name only, unlike include rules.
            var isIn = AD_Utils.IsInWildcards(server.Name, rule.Server);
            if (isIn)
                excluded.Add(new ExcludeReadAccessFilter
                {
                    DbName = rule.DbName,
                    SchemaName = rule.SchemaName,
                    TableName = rule.Table
                });
        }
        // Excludes are joined with And among themselves and then with the include Or, so an event
        // must pass the include part and every applicable exclude filter.
        var multipleExcludeFilter = new MultipleEventFilter(excluded, FilterOperator.And);
        return new MultipleEventFilter( new[] { multipleFilter, multipleExcludeFilter }, FilterOperator.And);
    }

    private IEventFilter MakeOmitDataFilter(string serverName, EventType evType)
    {
        var commonOmits = _omitResolver.GetOmitElements(serverName, evType);
        var result = new List<IEventFilter>();
        // Each omit element becomes an Or of the fields it sets (Account, Workstation,
        // ApplicationName, DatabaseName), and the elements are then joined with And; an element
        // with all four fields null adds an empty Or.
        foreach (var commonOmit in commonOmits)
        {
            Trace.TraceInformation($"Add omit {evType} {commonOmit}");
            var filter = new List<IEventFilter>();
            if (commonOmit.Account != null)
            {
                filter.Add(MakeOmitAccount(commonOmit.Account));
            }
            if (commonOmit.Workstation != null)
            {
                filter.Add(new OmitWorkstationFilter { Workstation = commonOmit.Workstation });
            }

            if (commonOmit.ApplicationName != null)
            {
                filter.Add(new OmitApplicationNameFilter { ApplicationName = commonOmit.ApplicationName });
            }

            if (commonOmit.DatabaseName != null)
            {
                filter.Add(new OmitDatabaseNameFilter { DatabaseName = commonOmit.DatabaseName });
            }

            result.Add(new MultipleEventFilter(filter, FilterOperator.Or));
        }
        return new MultipleEventFilter(result,FilterOperator.And);
    }

    private IEventFilter MakeOmitUiFilter(EventType type)
    {
        var uISpecificOmit = _taskInfo.UIOmit;
        // Returns null when the UI include list is switched off, so the UI part drops out of every
        // composite.
        if (!uISpecificOmit.UseInclude)
            return null;
        var includes = new List<IEventFilter>();
        foreach (var omitValue in OmitResolver.GetExcludeValues(type,uISpecificOmit.IncludeList))
        {
            Trace.TraceInformation($"Add UI omit {type} {omitValue}");
            // Null values from GetExcludeValues are logged but not turned into filters.
            if (omitValue != null)
                includes.Add(new IncludeUIFilter {OmitValue = omitValue});
        }
        return new MultipleEventFilter(includes,FilterOperator.Or);
    }

    private static IEventFilter MakeOmitAccount(string account)
    {
        var p = account.Split('\\');
        if (p.Length > 1)
            return new OmitAccountFilter
            {
                Domain = p[0],
                Account = p[1]
            };
        return new OmitAccountFilter
        {
            Account = account
        };
    }
}
