using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.SQLA.EventsLibrary.Common;
using Ellavan.SQLA.Helper.CS.Configuration;
using AD_Utils = PrivaLio.AD_Utils;

namespace Ellavan.SQLA.EventsLibrary.Event.Filters
{
    /// <summary>
    /// Decides whether an event is kept: include filters keep what they match, omit and exclude
    /// filters keep what they don't.
    /// </summary>
    public interface IEventFilter
    {
        bool IsMatch(SqlEvent ev);
    }

    public enum FilterOperator
    {
        And,
        Or
    }

    /// <summary>
    /// Combines filters: And keeps what every one keeps (no filters keep all), Or what any keeps
    /// (no filters keep nothing).
    /// </summary>
    public sealed class MultipleEventFilter : IEventFilter
    {
        private readonly List<IEventFilter> filters;
        private readonly FilterOperator filterOperator;

        public MultipleEventFilter(IEnumerable<IEventFilter> filters, FilterOperator filterOperator)
        {
            this.filters = filters.Where(f => f != null).ToList();
            this.filterOperator = filterOperator;
        }

        public bool IsMatch(SqlEvent ev)
        {
            return filterOperator == FilterOperator.And ? filters.All(f => f.IsMatch(ev)) : filters.Any(f => f.IsMatch(ev));
        }
    }

    public sealed class IncludeDbEventFilter : IEventFilter
    {
        public string DbName { get; set; }

        public bool IsMatch(SqlEvent ev)
        {
            return string.Equals(ev.DatabaseName, DbName, StringComparison.OrdinalIgnoreCase);
        }
    }

    /// <summary>
    /// Matches a read of a table the rule names (wildcards; an empty part matches any).
    /// </summary>
    public class IncludeReadAccessFilter : IEventFilter
    {
        public string DbName { get; set; }

        public string SchemaName { get; set; }

        public string TableName { get; set; }

        public virtual bool IsMatch(SqlEvent ev)
        {
            return AD_Utils.IsInWildcards(ev.DatabaseName ?? string.Empty, Pattern(DbName))
                && AD_Utils.IsInWildcards(ev.SchemaName ?? string.Empty, Pattern(SchemaName))
                && AD_Utils.IsInWildcards(ev.ObjectName ?? string.Empty, Pattern(TableName));
        }

        private static string Pattern(string pattern)
        {
            return string.IsNullOrEmpty(pattern) ? "*" : pattern;
        }
    }

    public sealed class ExcludeReadAccessFilter : IncludeReadAccessFilter
    {
        public override bool IsMatch(SqlEvent ev)
        {
            return !base.IsMatch(ev);
        }
    }

    public sealed class OmitAccountFilter : IEventFilter
    {
        public string Domain { get; set; }

        public string Account { get; set; }

        public bool IsMatch(SqlEvent ev)
        {
            bool omitted = string.IsNullOrEmpty(Domain)
                ? AD_Utils.IsInWildcards(ev.Account ?? string.Empty, Account) || AD_Utils.IsInWildcards(ev.LoginName ?? string.Empty, Account)
                : AD_Utils.IsInWildcards(ev.NTDomainName ?? string.Empty, Domain) && AD_Utils.IsInWildcards(ev.NTUserName ?? string.Empty, Account);
            return !omitted;
        }
    }

    public sealed class OmitWorkstationFilter : IEventFilter
    {
        public string Workstation { get; set; }

        public bool IsMatch(SqlEvent ev)
        {
            return !AD_Utils.IsInWildcards(ev.HostName ?? string.Empty, Workstation);
        }
    }

    public sealed class OmitApplicationNameFilter : IEventFilter
    {
        public string ApplicationName { get; set; }

        public bool IsMatch(SqlEvent ev)
        {
            return !AD_Utils.IsInWildcards(ev.ApplicationName ?? string.Empty, ApplicationName);
        }
    }

    public sealed class OmitDatabaseNameFilter : IEventFilter
    {
        public string DatabaseName { get; set; }

        public bool IsMatch(SqlEvent ev)
        {
            return !AD_Utils.IsInWildcards(ev.DatabaseName ?? string.Empty, DatabaseName);
        }
    }

    /// <summary>
    /// Matches an event of the account, application and workstation a console rule names (an
    /// empty part matches any).
    /// </summary>
    public sealed class IncludeUIFilter : IEventFilter
    {
        public IOmitValue OmitValue { get; set; }

        public bool IsMatch(SqlEvent ev)
        {
            return Matches(ev.Account, OmitValue.Who) && Matches(ev.ApplicationName, OmitValue.Application)
                && Matches(ev.HostName, OmitValue.Workstation);
        }

        private static bool Matches(string value, string pattern)
        {
            return string.IsNullOrEmpty(pattern) || AD_Utils.IsInWildcards(value ?? string.Empty, pattern);
        }
    }
}
