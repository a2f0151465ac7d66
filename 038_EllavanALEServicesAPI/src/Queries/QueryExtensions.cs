/*
 * Fluent helpers that append criteria to a ComposeCriteria and return the same instance, so calls
 * chain. Each first calls CheckLogicalOperatorState, which inserts the And or Or node only when
 * the list already has entries, keeping the list as criterion, operator, criterion. The Set
 * variants nest a child ComposeCriteria, either built by a callback or passed in ready-made.
 */
using System.Linq;

namespace Ellavan.ALE.Services.API.Queries
{
	using System;
	using System.Linq.Expressions;

	public static class QueryExtensions
	{
		#region Public Methods and Operators

		/// <summary>
		/// The lambda is wrapped in an ExpressionCriteria so a visitor can reach it later.
		/// </summary>
		public static ComposeCriteria<TItem> And<TItem>(
			this ComposeCriteria<TItem> composeCriteria, Expression<Func<TItem, bool>> criteria)
		{
			CheckLogicalOperatorState(composeCriteria, LogicalOperator.And);

			composeCriteria.AddCriteria(new ExpressionCriteria(criteria));

			return composeCriteria;
		}

		public static ComposeCriteria<TItem> Or<TItem>(
			this ComposeCriteria<TItem> composeCriteria, Expression<Func<TItem, bool>> criteria)
		{
			CheckLogicalOperatorState(composeCriteria, LogicalOperator.Or);

			composeCriteria.AddCriteria(new ExpressionCriteria(criteria));

			return composeCriteria;
		}

		public static ComposeCriteria<TItem> And<TItem>(this ComposeCriteria<TItem> composeCriteria, Criteria criteria)
		{
			CheckLogicalOperatorState(composeCriteria, LogicalOperator.And);

			composeCriteria.AddCriteria(criteria);

			return composeCriteria;
		}

		public static ComposeCriteria<TItem> Or<TItem>(this ComposeCriteria<TItem> composeCriteria, Criteria criteria)
		{
			CheckLogicalOperatorState(composeCriteria, LogicalOperator.Or);

			composeCriteria.AddCriteria(criteria);

			return composeCriteria;
		}

		public static ComposeCriteria<TItem> AndSet<TItem>(
			this ComposeCriteria<TItem> composeCriteria, Action<ComposeCriteria<TItem>> buildComposeCriteria)
		{
			CheckLogicalOperatorState(composeCriteria, LogicalOperator.And);

			// The child is created with the parent's GetQuery() result and added before the
			// callback runs, so it stays in the parent's list even if the callback adds nothing to
			// it.
			var newCompositeCriteria = new ComposeCriteria<TItem>(composeCriteria.GetQuery());

			composeCriteria.AddCriteria(newCompositeCriteria);

			buildComposeCriteria(newCompositeCriteria);

			return composeCriteria;
		}

		public static ComposeCriteria<TItem> AndSet<TItem>(
			this ComposeCriteria<TItem> composeCriteria, ComposeCriteria<TItem> newCompositeCriteria)
		{
			// The ready-made set is appended as it stands; its contents are not touched here.
			CheckLogicalOperatorState(composeCriteria, LogicalOperator.And);

			composeCriteria.AddCriteria(newCompositeCriteria);

			return composeCriteria;
		}

		public static ComposeCriteria<TItem> OrSet<TItem>(
			this ComposeCriteria<TItem> composeCriteria, Action<ComposeCriteria<TItem>> buildComposeCriteria)
		{
			CheckLogicalOperatorState(composeCriteria, LogicalOperator.Or);

			var newCompositeCriteria = new ComposeCriteria<TItem>(composeCriteria.GetQuery());

			composeCriteria.AddCriteria(newCompositeCriteria);

			buildComposeCriteria(newCompositeCriteria);

			return composeCriteria;
		}

		public static ComposeCriteria<TItem> OrSet<TItem>(
			this ComposeCriteria<TItem> composeCriteria, ComposeCriteria<TItem> newCompositeCriteria)
		{
			CheckLogicalOperatorState(composeCriteria, LogicalOperator.Or);

			composeCriteria.AddCriteria(newCompositeCriteria);

			return composeCriteria;
		}

		static void CheckLogicalOperatorState<TItem>(ComposeCriteria<TItem> composeCriteria, LogicalOperator o)
		{
			// Example: on an empty clause, And(x => a) adds only a; a following Or(x => b) adds Or
			// then b, giving [a, Or, b]. The operator of the first call is therefore dropped.
			if (composeCriteria.CriteriaList.Any())
			{
				composeCriteria.AddCriteria(o);
			}
		}

		#endregion
	}
}
