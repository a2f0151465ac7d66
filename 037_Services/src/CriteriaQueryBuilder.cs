/*
 * Turns a sequence of Criteria and logical operators into one query string. Each AddCriteria call
 * writes a finished term into the current set buffer. AddLogicalOperator only pushes onto a stack,
 * and the operator is used later when EndSet or BuildQuery wraps a buffer with a StringDecoder
 * prefix, the operator text and a closing ')'. EndSet moves the finished set into the result, and
 * BuildQuery flushes any set still open before wrapping the whole result. The expected order is
 * criteria and operators for each set, then EndSet, then BuildQuery once at the end.
 */
using System;
using System.Collections.Generic;
using System.Text;

using Ellavan.ALE.Services.API.Queries;
using Ellavan.ALE.Services.API.Queries.Common;

internal sealed class CriteriaQueryBuilder : IStringQueryBuilder
{
    private readonly StringBuilder _result;
    private readonly StringBuilder _currentSetBuilder;
    /// <summary>
    /// Operators are popped last-in first-out, one per finished set, so the most recently added
    /// operator wraps the next set to end. With an empty stack a set is appended unwrapped.
    /// </summary>
    private Stack<LogicalOperatorType> _operators;

    public CriteriaQueryBuilder()
    {
        _result = new StringBuilder();
        _currentSetBuilder = new StringBuilder();
        _operators = new Stack<LogicalOperatorType>();
    }

    public void AddCriteria(Criteria criteria)
    {
        AppendCriteria(criteria);
    }

    public void AddLogicalOperator(LogicalOperatorType operationType)
    {
        _operators.Push(operationType);
    }

    /// <summary>
    /// Appends the open set unwrapped, then pops at most one remaining operator to wrap everything
    /// collected so far. Any further operators stay on the stack.
    /// </summary>
    public string BuildQuery()
    {
        _result.Append(_currentSetBuilder.ToString());
        FinishCurrentSet(_result);
        return _result.ToString();
    }

    public void EndSet()
    {
        // Wrapping happens before the set joins the result, so the prefix lands at the start of
        // this set only. Clearing afterwards lets the next criteria start a fresh set.
        FinishCurrentSet(_currentSetBuilder);
        _result.Append(_currentSetBuilder.ToString());
        _currentSetBuilder.Clear();
    }

    /// <summary>
    /// Sets begin implicitly after the previous EndSet, so nothing is needed here.
    /// </summary>
    public void StartSet()
    {
    }

    /// <summary>
    /// Copies the value one character at a time, replacing each of *, (, ) and \ with its
    /// StringDecoder replacement and keeping every other character. An empty value gives an empty
    /// string.
    /// </summary>
    private static string EscapeSearchString(string value)
    {
        StringBuilder result = new StringBuilder();
        foreach (char symbol in value)
        {
            switch (symbol)
            {
                case '*':
                    result.Append(StringDecoder.GetString(1751749639));
                    break;

                case '(':
                    result.Append(StringDecoder.GetString(1751749885));
                    break;

                case ')':
                    result.Append(StringDecoder.GetString(1751749867));
                    break;

                case '\\':
                    result.Append(StringDecoder.GetString(1751749857));
                    break;

                default:
                    result.Append(symbol);
                    break;
            }
        }

        return result.ToString();
    }

    /// <summary>
    /// Any operator other than And or Or throws NotImplementedException naming the value.
    /// </summary>
    private static string ToString(LogicalOperatorType operationType)
    {
        switch (operationType)
        {
            case LogicalOperatorType.And:
                return StringDecoder.GetString(1751749855);

            case LogicalOperatorType.Or:
                return StringDecoder.GetString(1751749847);

            default:
                throw new NotImplementedException(
                    string.Format(StringDecoder.GetString(1751749839), operationType));
        }
    }

    private static string ToString(CriteriaOperator @operator)
    {
        switch (@operator)
        {
            case CriteriaOperator.Equals:
                return StringDecoder.GetString(1751749798);

            case CriteriaOperator.NotEquals:
                return StringDecoder.GetString(1751749790);

            case CriteriaOperator.More:
                return StringDecoder.GetString(1751749781);

            case CriteriaOperator.Less:
                return StringDecoder.GetString(1751749773);

            case CriteriaOperator.MoreOrEquals:
                return StringDecoder.GetString(1751749764);

            case CriteriaOperator.Matches:
                return StringDecoder.GetString(1751750012);

            case CriteriaOperator.LessOrEquals:
                return StringDecoder.GetString(1751749764);

            default:
                throw new NotImplementedException(
                    string.Format(StringDecoder.GetString(1751749995), @operator));
        }
    }

    /// <summary>
    /// Inserts the prefix and operator at index 0 and appends ')', so the whole buffer becomes one
    /// group. Does nothing when no operator is pending.
    /// </summary>
    private void FinishCurrentSet(StringBuilder builder)
    {
        if (_operators.Count > 0)
        {
            builder.Insert(0, StringDecoder.GetString(1751749945) + ToString(_operators.Pop()));
            builder.Append(')');
        }
    }

    private void AppendCriteria(Criteria criteria)
    {
        // This check runs first, so under this operator even bool or DateTime values go through
        // ToString and escaping. The result is enclosed on both sides by the same StringDecoder
        // string.
        if (criteria.Operator == CriteriaOperator.LessOrEquals)
        {
            AppendCriteria(criteria, StringDecoder.GetString(1751749937) + EscapeSearchString(criteria.Value.ToString()) + StringDecoder.GetString(1751749937));
            return;
        }

        if (criteria.Value is bool)
        {
            // bool.ToString gives True or False, which is written here as TRUE or FALSE.
            AppendCriteria(criteria, criteria.Value.ToString().ToUpper());
            return;
        }

        if (criteria.Value is DateTime)
        {
            var dateTime = (DateTime)criteria.Value;
            // ToFileTime shifts local or unspecified times to UTC and gives a count of
            // 100-nanosecond ticks, so the term holds a long integer.
            AppendCriteria(criteria, dateTime.ToFileTime().ToString());
            return;
        }

        // A null value becomes an empty string instead of throwing. Any other value is escaped.
        AppendCriteria(criteria, criteria.Value == null ? string.Empty : EscapeSearchString(criteria.Value.ToString()));
    }

    private void AppendCriteria(Criteria criteria, string value)
    {
        // Each term is the prefix, field, operator text, value and a closing StringDecoder string.
        // Consecutive terms are joined with no separator.
        _currentSetBuilder.Append(StringDecoder.GetString(1751749945) + criteria.Field + ToString(criteria.Operator) + value + StringDecoder.GetString(1751749929));
    }
}
