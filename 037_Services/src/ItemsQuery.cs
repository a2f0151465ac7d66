using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.ALE.Services.API.Queries;
using Ellavan.ALE.Services.API.Queries.Common;

/// <summary>
/// A query over the items a reader gives: the clause is checked against each item in memory, from
/// left to right, each operator joining the result so far with the next criteria.
/// </summary>
internal sealed class ItemsQuery<TItem> : IQuery<TItem>
{
    private readonly IItemsReader<TItem> _reader;
    private readonly ComposeCriteria<TItem> _clause;

    public ItemsQuery(IItemsReader<TItem> reader)
    {
        _reader = reader;
        _clause = new ComposeCriteria<TItem>(this);
    }

    public ComposeCriteria<TItem> Clause => _clause;

    public IEnumerable<TItem> Execute()
    {
        return _reader.GetAllItems().Where(item => Matches(_clause, item)).ToList();
    }

    public TItem ExecuteForOne()
    {
        return Execute().FirstOrDefault();
    }

    public void Dispose()
    {
    }

    /// <summary>
    /// An empty set matches every item.
    /// </summary>
    private static bool Matches(ComposeCriteria set, object item)
    {
        bool? result = null;
        LogicalOperator pending = null;
        foreach (var criteria in set.CriteriaList)
        {
            var logicalOperator = criteria as LogicalOperator;
            if (logicalOperator != null)
            {
                pending = logicalOperator;
                continue;
            }

            bool value = Check(criteria, item);
            result = result == null ? value : pending.Calculate(result.Value, value);
        }

        return result ?? true;
    }

    private static bool Check(ICriteria criteria, object item)
    {
        var set = criteria as ComposeCriteria;
        if (set != null)
            return Matches(set, item);
        var expression = criteria as ExpressionCriteria;
        if (expression != null)
            return expression.CheckItem(item);
        throw new NotSupportedException("Items of " + typeof(TItem).Name + " are filtered by expressions only.");
    }

    #region ICriteriaVisitor: the clause is evaluated above, not visited

    void ICriteriaVisitor.Visit(Criteria criteria)
    {
    }

    void ICriteriaVisitor.Visit(ComposeCriteria composeCriteria)
    {
    }

    void ICriteriaVisitor.Visit(LogicalOperator logicalOperator)
    {
    }

    void ICriteriaVisitor.Visit(ExpressionCriteria expressionCriteria)
    {
    }

    #endregion
}
