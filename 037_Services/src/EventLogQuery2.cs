using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.ALE.DomainModel.Examining.Events;
using Ellavan.ALE.Infrastructure.API.Extensions;
using Ellavan.ALE.Infrastructure.API.Logging;
using Ellavan.ALE.Infrastructure.API.Services;
using Ellavan.ALE.Infrastructure.API.Helpers;
using Ellavan.ALE.Services.API.EventLog;
using Ellavan.ALE.Services.API.Queries;
using Ellavan.ALE.Services.API.Queries.Common;

/// <summary>
/// Wraps a generic string query and exposes its results as event log items; criteria built on
/// Clause are replayed into the wrapped query's clause, with field names mapped, each time
/// Execute() runs.
/// </summary>
internal sealed class EventLogQuery2 : IStringQuery<EventLogItem>, IQuery<EventLogItem>, ICriteriaVisitor, IDisposable
{
    private readonly TimeZoneInfo _machineTime;
    private readonly IStringQuery<IQueryObject> _internalQuery;
    private readonly ICriteriaVisitor _visitor;
    private ComposeCriteria _currentCriteria;
    private readonly ComposeCriteria<EventLogItem> _clause;

    #region Constructors
    public EventLogQuery2(TimeZoneInfo machineTime, LogName logName, IStringQuery<IQueryObject> query)
    {
        _machineTime = machineTime;
        _internalQuery = query;
        _currentCriteria = query.Clause;
        _visitor = new FieldsMapperVisitor(MapFields, this);
        _clause = new ComposeCriteria<EventLogItem>(this);
        // Every query is restricted to the log given here; the trailing And lets callers append
        // criteria without starting with an operator.
        Clause.And(Criteria.Equals(EventLogItemCriteriaFields.LogName, logName.ToString()));
        Clause.AddCriteria(LogicalOperator.And);
    }
    #endregion

    #region IStringQuery<EventLogItem> implimentation
    public ComposeCriteria<EventLogItem> Clause { get { return _clause; } }

    public EventLogItem ExecuteForOne(string text)
    {
        return Execute(text).FirstOrDefault();
    }

    public IEnumerable<EventLogItem> Execute(string text)
    {
        // Text queries bypass Clause entirely, so neither the log name filter nor the field
        // mapping applies to them.
        return _internalQuery.Execute(text).Select(ConvertToEventItem);
    } 
    #endregion

    #region IQuery<EventLogItem> implementation
    public EventLogItem ExecuteForOne()
    {
        return Execute().FirstOrDefault();
    }

    public IEnumerable<EventLogItem> Execute()
    {
        // Visiting appends to the wrapped query's clause and never clears it, so each call to
        // Execute() adds the criteria again.
        Clause.Accept(_visitor);
        return _internalQuery.Execute().Select(ConvertToEventItem);
    } 
    #endregion

    #region ICriteriaVisitor implementation
    void ICriteriaVisitor.Visit(Criteria criteria)
    {
        _currentCriteria.AddCriteria(criteria);
    }

    void ICriteriaVisitor.Visit(LogicalOperator logicalOperator)
    {
        _currentCriteria.AddCriteria(logicalOperator);
    }

    /// <summary>
    /// Nested groups become new groups in the wrapped query so grouping is kept; the root is
    /// flattened into the current clause instead.
    /// </summary>
    void ICriteriaVisitor.Visit(ComposeCriteria criteria)
    {
        ComposeCriteria oldParent = _currentCriteria;
        bool isRoot = criteria == Clause;
        if (!isRoot)
        {
            ComposeCriteria tmpClause = new ComposeCriteria<IQueryObject>(_internalQuery);
            _currentCriteria.AddCriteria(tmpClause);
            _currentCriteria = tmpClause;
        }
        var internalCriterias = criteria.CriteriaList.ToList();

        // The root ends with the And added in the constructor when callers add nothing, and a
        // dangling operator would leave an incomplete expression.
        if (isRoot && internalCriterias.LastOrDefault() is LogicalOperator)
            internalCriterias.RemoveAt(internalCriterias.Count - 1);
        foreach (var internalCriteria in internalCriterias)
        {
            internalCriteria.Accept(_visitor);
        }
        // Restores the enclosing group so later siblings land at the right nesting level.
        if (!isRoot)
            _currentCriteria = oldParent;
    }

    void ICriteriaVisitor.Visit(ExpressionCriteria criteria)
    {
        throw new NotSupportedException("ALE EventLogQuery does not support 'Visit(ExpressionCriteria criteria)'");
    } 
    #endregion

    #region IDisposable implimentation
    public void Dispose()
    {
        _internalQuery.Dispose();
    }
    #endregion

    #region Private static functions
    private static Criteria MapFields(Criteria criteria)
    {
        switch (criteria.Field)
        {
            case EventLogItemCriteriaFields.ProviderName:
                return new Criteria("ProviderName", criteria.Value, criteria.Operator);
            case EventLogItemCriteriaFields.TimeCreated:
                return new Criteria("DateCreated", criteria.Value, criteria.Operator);
            case EventLogItemCriteriaFields.UserId:
                // User names are matched with Like on the account name, so only Equals can be
                // translated without changing its meaning.
                if (criteria.Operator != CriteriaOperator.Equals)
                    throw new InvalidOperationException("Then searching for 'UserId' only with Equals operator is supported.");
                return new Criteria("NTAccountName", criteria.Value, CriteriaOperator.Matches);
            case EventLogItemCriteriaFields.Id:
            case EventLogItemCriteriaFields.LogName:
                return criteria;
            default:
                throw new ArgumentException("Query doesn't support '" + criteria.Field + "' field'.");
        }
    }
    #endregion

    #region Private functions
    private EventLogItem ConvertToEventItem(IQueryObject queryObject)
    {
        Logger.Debug("Converting from IQueryObject to EventLogItem.");
        var eve = new EventLogItem
        {
            Id = queryObject.GetValue<int>(EventLogItemCriteriaFields.Id),
            AdditionalProperties = queryObject.GetValue<string[]>("DataString"),
            TimeCreated = Utils.ConvertTimeToUtc(queryObject.GetValue<DateTime>("DateCreated"), _machineTime),
            ProviderName = queryObject.GetValue<string>("ProviderName"),
        };
        return eve;
    }
    #endregion
}
