/*
 * Builds a query condition string step by step from criteria and logical operators, in the order
 * an IStringQueryBuilder caller supplies them. Two flags carry state between calls: _isSetStarted
 * decides whether a criterion is written directly or wrapped in its own set, and
 * _isFirstCriteriaInQuery gives the first criterion after StartSet a WHERE or AND prefix. EndSet
 * closes a set with a parenthesis, and BuildQuery returns the text built so far.
 */
using Ellavan.ALE.Services.API.Queries;
using Ellavan.ALE.Services.API.Queries.Common;
using System;
using System.Globalization;
using System.Text;

internal sealed class QueryStringBuilder : IStringQueryBuilder
{
    private readonly StringBuilder _content;
    private bool _isSetStarted;
    private bool _isFirstCriteriaInQuery;

    public QueryStringBuilder()
    {
        this._content = new StringBuilder();
    }

    public void AddCriteria(Criteria criteria)
    {
        this.AddCriteriaCore(criteria);
    }

    public void AddLogicalOperator(LogicalOperatorType operatorType)
    {
        this.AddLogicalOperatorCore(operatorType);
    }

    public void StartSet()
    {
        this._isSetStarted = true;
        this._isFirstCriteriaInQuery = true;
    }

    public void EndSet()
    {
        this._content.Append(")");
        this._isSetStarted = false;
    }

    public string BuildQuery()
    {
        var result = this._content.ToString();
        // An empty result becomes 0 = 1, a condition that no row satisfies.
        return string.IsNullOrEmpty(result) ? "0 = 1" : result;
    }

    private static string GetOperator(CriteriaOperator oper)
    {
        switch (oper)
        {
            case CriteriaOperator.Equals:
                return "=";
            case CriteriaOperator.NotEquals:
                return "<>";
            case CriteriaOperator.More:
                return ">";
            case CriteriaOperator.Less:
                return "<";
            case CriteriaOperator.LessOrEquals:
                return "<=";
            case CriteriaOperator.MoreOrEquals:
                return ">=";
            case CriteriaOperator.Matches:
                return "LIKE";
            default:
                // Any operator outside this list throws ArgumentException.
                throw new ArgumentException($"Not supported criteria operator '{oper}'");
        }
    }

    private void AddCriteriaCore(Criteria criteria)
    {
        if (this._isFirstCriteriaInQuery)
        {
            // Only a TimeWritten criterion opens with WHERE; any other first criterion of a set is
            // joined with AND.
            if (criteria.Field == "TimeWritten")
            {
                this._content.Append(" WHERE ");
            }
            else
            {
                this._content.Append(" AND ");
            }

            this._isFirstCriteriaInQuery = false;
        }

        switch (criteria.Field)
        {
            case "TimeGenerated":
                // TimeGenerated is compared as $time against the value's year, month and day
                // followed by 000000.000000-000, which drops the time of day. A value that is not
                // IFormattable throws on the cast.
                this.AddCriteria("$time", criteria.Operator, $"'{((IFormattable)criteria.Value).ToString("yyyyMMdd", CultureInfo.InvariantCulture)}000000.000000-000'");

                break;
            case "TimeWritten":
                if (this._isSetStarted)
                {
                    // Inside a set, a TimeWritten criterion writes only its value, with no field
                    // or operator.
                    this._content.Append(string.Format("{0}", criteria.Value));
                    break;
                }

                this.AddCriteria(criteria.Field, criteria.Operator, criteria.Value);
                break;
            default:
                this.AddCriteria(criteria.Field, criteria.Operator, criteria.Value);
                break;
        }
    }

    private void AddCriteria(object field, CriteriaOperator oper, object value)
    {
        if (this._isSetStarted)
        {
            this.AddCriteriaValue(field, oper, value);
        }
        else
        {
            // Outside a set the criterion is wrapped in its own set. For example, EventCode Equals
            // 4624 on a fresh builder recurses through StartSet and AddCriteriaCore and appends "
            // AND EventCode = 4624)".
            this.StartSet();
            this.AddCriteriaCore(new Criteria(field as string, value as IComparable, oper));
            this.EndSet();
        }
    }

    private void AddCriteriaValue(object field, CriteriaOperator oper, object value)
    {
        this._content
            .AppendFormat("{0} {1} {2}",
            field,
            GetOperator(oper),
            value);
    }

    private void AddLogicalOperatorCore(LogicalOperatorType operatorType)
    {
        this._content.Append(" ").Append(operatorType.ToString().ToLower()).Append(" ");
    }
}
