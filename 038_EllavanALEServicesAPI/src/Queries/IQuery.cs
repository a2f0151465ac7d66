/*
 * A query is itself a criteria visitor and disposable; Clause holds its criteria, Execute returns
 * all matches and ExecuteForOne a single item. IStringQuery adds overloads taking a raw query
 * string.
 */
using System.Collections.Generic;

namespace Ellavan.ALE.Services.API.Queries
{
	using System;

	public interface IQuery<TItem> : ICriteriaVisitor, IDisposable
	{
		ComposeCriteria<TItem> Clause { get; }

		IEnumerable<TItem> Execute();

		TItem ExecuteForOne();
	}
	
	public interface IStringQuery<TItem> : IQuery<TItem>
	{
		IEnumerable<TItem> Execute(string queryString);

		TItem ExecuteForOne(string queryString);
	}
}
