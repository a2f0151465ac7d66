/*
 * Accumulates a textual filter query in the order its methods are called. StartSet and EndSet add
 * parentheses, and logical operators are written in lower case between spaces.
 */
using System;
using System.Text;
using Ellavan.ALE.Services.API.Queries;
using Ellavan.ALE.Services.API.Queries.Common;

internal sealed class StringQueryBuilder : IStringQueryBuilder
{
	private readonly StringBuilder _query;

	public StringQueryBuilder()
	{
		_query = new StringBuilder();
	}


	#region IStringQueryBuilder implementation

	public void AddCriteria(Criteria criteria)
	{
		// Field and value are appended as given, without quoting; for example Name, Equals and 'x'
		// give Name = 'x'.
		_query.Append(string.Format("{0} {1} {2}", criteria.Field, ParseOperator(criteria.Operator), criteria.Value));
	}


	public void AddLogicalOperator(LogicalOperatorType logicalOperator)
	{
		_query.Append(" " + logicalOperator.ToString().ToLower() + " ");
	}


	public void StartSet()
	{
		_query.Append('(');
	}


	public void EndSet()
	{
		_query.Append(')');
	}


	/// <summary>
	/// The buffer is not cleared, so each call returns everything appended so far.
	/// </summary>
	public string BuildQuery()
	{
		return _query.ToString();
	}

	#endregion IStringQueryBuilder implementation
	
	#region Private methods

	private static string ParseOperator(CriteriaOperator @operator)
	{
		switch (@operator)
		{
			case CriteriaOperator.Equals:
				return "=";

			case CriteriaOperator.NotEquals:
				return "!=";

			case CriteriaOperator.Matches:
				return "CONTAINS";
		}

		throw new NotImplementedException(string.Format(@"!!! make parser for CriteriaOperator {0} !!!", @operator));
	}

	#endregion Private methods
}
